/*
 * Hands out pooled DbSession objects under a lock on the pool. It grows the slot arrays when free
 * slots keep running out and lends a one-off unpooled session in between. Acquire reserves a slot,
 * MarkAvailable frees one by its 1-based number, and Grow assigns those numbers while copying
 * existing slots and their flags into fresh arrays. A reaper thread started by the constructor
 * closes sessions idle for a minute, and Acquire reopens closed ones on demand. Shutdown stops the
 * reaper, destroys every session and nulls the arrays.
 */
using System;
using System.Data;
using System.Threading;

/// <summary>
/// Pool of DbSession objects that grows on demand; Available[i] true means slot i is free to hand
/// out, false means it is currently lent.
/// </summary>
sealed class ConnectionPool
{
    public ServerEndpoint Endpoint;

    public DatabaseSettings Settings;

    public DbSession[] Connections;

    public bool[] Available;

    public int MissCount;

    public Thread CleanupThread;

    public ConnectionPool(ServerEndpoint endpoint, DatabaseSettings settings)
    {
        this.Endpoint = endpoint;
        this.Settings = settings;
        this.Connections = new DbSession[0];
        this.Available = new bool[0];
        this.MissCount = 0;
        this.StartReaper();
    }

    public string BuildConnectionString()
    {
        MySql.Data.MySqlClient.MySqlConnectionStringBuilder connectionStringBuilder = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder();
        connectionStringBuilder.Server = this.Endpoint.Host;
        connectionStringBuilder.Port = this.Endpoint.Port;
        connectionStringBuilder.UserID = this.Endpoint.UserId;
        connectionStringBuilder.Password = this.Endpoint.Password;
        connectionStringBuilder.Database = this.Settings.DatabaseName;
        connectionStringBuilder.MinimumPoolSize = this.Settings.MinPoolSize;
        connectionStringBuilder.MaximumPoolSize = this.Settings.MaxPoolSize;

        return connectionStringBuilder.ToString();
    }

    public void CloseAll()
    {
        // Locking on the pool itself: Grow swaps in new arrays, so a lock on an array would not
        // exclude callers that read the other one.
        lock (this)
        {
            for (int i = 0; i < this.Connections.Length; i++)
            {
                this.Connections[i].Destroy();
                this.Connections[i] = null;
            }
        }
    }

    public void Shutdown()
    {
        this.StopReaper();

        lock (this)
        {
            // Sessions left null by CloseAll throw NullReferenceException on Destroy; the
            // exception is caught so the remaining sessions are still destroyed.
            for (int i = 0; i < this.Connections.Length; i++)
            {
                try
                {
                    this.Connections[i].Destroy();
                    this.Connections[i] = null;
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        this.Endpoint = null;
        this.Settings = null;
        this.Connections = null;
        this.Available = null;
    }

    public void StartReaper()
    {
        if (this.CleanupThread != null) return;

        this.CleanupThread = new Thread(new ThreadStart(this.ReapIdle));
        this.CleanupThread.Name = StringTable.Resolve(-1508952060);
        this.CleanupThread.Priority = ThreadPriority.Lowest;

        this.CleanupThread.Start();
    }

    public void StopReaper()
    {
        if (this.CleanupThread == null) return;

        try
        {
            this.CleanupThread.Abort();
        }
        catch (ThreadAbortException)
        {
        }
        this.CleanupThread = null;
    }

    /// <summary>
    /// Every 10 seconds, closes any open session idle for 60 seconds or more but keeps it in its
    /// slot so Acquire can reopen it. Other errors are logged and the loop continues. An abort
    /// still ends the loop, because the runtime rethrows ThreadAbortException after its catch
    /// block.
    /// </summary>
    public void ReapIdle()
    {
        while (true)
        {
            try
            {
                lock (this)
                {
                    for (int i = 0; i < this.Connections.Length; i++)
                    {
                        if (this.Connections[i] != null && this.Connections[i].GetState() != ConnectionState.Closed && this.Connections[i].GetIdleSeconds() >= 60)
                        {
                            this.Connections[i].CloseIdle();
                        }
                    }
                }

                Thread.Sleep(10000);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                App.GetLoggingService().LogEvent(StringTable.Resolve(-1508951945) + ex.Message);
            }
        }
    }

    public DbSession Acquire()
    {
        lock (this)
        {
            lock (this.Available)
            {
                for (uint i = 0u; i < this.Connections.Length; i += 1u)
                {
                    if (this.Available[(int)i])
                    {
                        // Any free slot resets the miss streak, even one that then fails to open.
                        this.MissCount = 0;

                        // A slot closed by the reaper is reopened here. An open failure is only
                        // logged, and because the state check below then fails, the loop moves on
                        // to the next free slot.
                        if (this.Connections[(int)i].GetState() == ConnectionState.Closed)
                        {
                            try
                            {
                                this.Connections[(int)i].Open();
                            }
                            catch (Exception ex)
                            {
                                App.GetLoggingService().LogEvent(StringTable.Resolve(-1508951621) + ex.Message, LogLevel.Diagnostic);
                            }
                        }

                        if (this.Connections[(int)i].GetState() == ConnectionState.Open)
                        {
                            this.Available[(int)i] = false;
                            this.Connections[(int)i].MarkUsed();

                            return this.Connections[(int)i];
                        }
                    }
                }
            }

            this.MissCount++;

            // Growth happens once misses reach half of Length plus one, rounded down. With 4 slots
            // the threshold is 2, so the first miss lends a temporary session and the second grows
            // the pool. An empty pool has threshold 0 and grows on its first call.
            if (this.MissCount >= (this.Connections.Length + 1) / 2)
            {
                this.MissCount = 0;
                // Adding 1.3f and casting to uint gives one extra slot: 4 slots give 5.3, which
                // becomes 5. The recursive call re-enters locks this thread already holds and
                // normally finds the new slot free.
                this.Grow((uint)(this.Connections.Length + 1.3f));
                return this.Acquire();
            }
            else
            {
                // Slot number 0 matches no array entry, since Grow numbers slots from 1. An open
                // failure here is not caught and reaches the caller.
                DbSession connection = new DbSession(0u, this);
                connection.Open();

                return connection;
            }
        }
    }

    public void Grow(uint size)
    {
        lock (this)
        {
            lock (this.Available)
            {
                if (this.Connections.Length == size)
                {
                    return;
                }
                // Shrinking destroys the sessions past the new size before the remaining ones are
                // copied.
                if (size < this.Connections.Length)
                {
                    for (uint j = size; j < this.Connections.Length; j += 1u)
                    {
                        this.Connections[(int)j].Destroy();
                        this.Connections[(int)j] = null;
                    }
                }
                DbSession[] newConnections = new DbSession[(int)size];
                bool[] newAvailable = new bool[(int)size];
                for (uint k = 0u; k < size; k += 1u)
                {
                    if (k < this.Connections.Length)
                    {
                        newConnections[(int)k] = this.Connections[(int)k];
                        newAvailable[(int)k] = this.Available[(int)k];
                    }
                    else
                    {
                        // New slots get number k+1, the 1-based number MarkAvailable expects, and
                        // start free; Acquire opens them if they are closed.
                        newConnections[(int)k] = new DbSession(k + 1u, this);
                        newAvailable[(int)k] = true;
                    }
                }
                this.Connections = newConnections;
                this.Available = newAvailable;
            }
        }
    }

    /// <summary>
    /// Returns a 1-based slot number to the free state; MarkAvailable(2) frees Available[1].
    /// </summary>
    public void MarkAvailable(uint slot)
    {
        lock (this)
        {
            lock (this.Available)
            {
                if (this.Connections.Length >= slot - 1u)
                {
                    this.Available[(int)(slot - 1u)] = true;
                }
            }
        }
    }
}
