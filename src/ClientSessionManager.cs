/*
 * Every dictionary read and write happens under a lock on the dictionary, while socket closing and
 * registry calls run outside it. Close removes the entry before closing, so a repeated Close for
 * one id just returns.
 */
using System.Collections.Generic;

/// <summary>
/// Keeps the open client connections by id; each new connection gets its Session in the host's
/// session registry.
/// </summary>
internal sealed class ClientSessionManager
{
    private readonly Dictionary<uint, ClientSession> connections = new Dictionary<uint, ClientSession>();

    public void Add(ClientSession connection)
    {
        lock (this.connections)
        {
            // Add throws on a duplicate id, and the registry entry is then not made.
            this.connections.Add(connection.GetId(), connection);
        }
        App.GetHost().GetSessionRegistry().AddSession(connection.GetId());
    }

    public ClientSession Find(uint id)
    {
        ClientSession connection;
        lock (this.connections)
        {
            this.connections.TryGetValue(id, out connection);
        }
        return connection;
    }

    public void Close(uint id)
    {
        ClientSession connection;
        lock (this.connections)
        {
            if (!this.connections.TryGetValue(id, out connection))
            {
                return;
            }
            this.connections.Remove(id);
        }
        connection.Close();
    }

    public void CloseAll()
    {
        List<uint> ids;
        lock (this.connections)
        {
            // Ids are copied under the lock so Close can take the lock again for each one.
            ids = new List<uint>(this.connections.Keys);
        }
        foreach (uint id in ids)
        {
            this.Close(id);
        }
    }
}
