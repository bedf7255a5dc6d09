using System;
using System.Data;
using MySql.Data.MySqlClient;

/// <summary>
/// One MySQL connection lent out by ConnectionPool. Parameters added with AddParameter go on the
/// next statement and are then cleared. Disposing gives the slot back to the pool; slot 0 is the
/// unpooled session and is closed instead.
/// </summary>
internal sealed class DbSession : IDisposable
{
    private readonly uint slot;

    private readonly ConnectionPool pool;

    private readonly MySqlConnection connection;

    private readonly MySqlCommand command;

    private DateTime lastUsed;

    public DbSession(uint slot, ConnectionPool pool)
    {
        this.slot = slot;
        this.pool = pool;
        this.connection = new MySqlConnection(pool.BuildConnectionString());
        this.command = this.connection.CreateCommand();
        this.lastUsed = DateTime.Now;
    }

    public void Open()
    {
        this.connection.Open();
        this.MarkUsed();
    }

    public ConnectionState GetState()
    {
        return this.connection.State;
    }

    public int GetIdleSeconds()
    {
        return (int)(DateTime.Now - this.lastUsed).TotalSeconds;
    }

    public void CloseIdle()
    {
        this.connection.Close();
    }

    public void MarkUsed()
    {
        this.lastUsed = DateTime.Now;
    }

    public void Destroy()
    {
        this.command.Dispose();
        this.connection.Dispose();
    }

    public void Dispose()
    {
        this.command.Parameters.Clear();
        if (this.slot == 0u)
        {
            this.Destroy();
            return;
        }
        this.pool.MarkAvailable(this.slot);
    }

    public void AddParameter(string name, object value)
    {
        this.command.Parameters.AddWithValue(name, value);
    }

    public void ExecuteQuery(string sql)
    {
        this.Prepare(sql);
        try
        {
            this.command.ExecuteNonQuery();
        }
        finally
        {
            this.command.Parameters.Clear();
        }
    }

    /// <summary>
    /// Returns null when the query gives no rows.
    /// </summary>
    public DataTable ReadTable(string sql)
    {
        this.Prepare(sql);
        DataTable table = new DataTable();
        try
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(this.command))
            {
                adapter.Fill(table);
            }
        }
        finally
        {
            this.command.Parameters.Clear();
        }
        return table.Rows.Count > 0 ? table : null;
    }

    public DataRow ReadDataRow(string sql)
    {
        DataTable table = this.ReadTable(sql);
        return table == null ? null : table.Rows[0];
    }

    /// <summary>
    /// The first column of the first row as text, or null when there is no row.
    /// </summary>
    public string ReadString(string sql)
    {
        this.Prepare(sql);
        try
        {
            object value = this.command.ExecuteScalar();
            return value == null || value is DBNull ? null : value.ToString();
        }
        finally
        {
            this.command.Parameters.Clear();
        }
    }

    private void Prepare(string sql)
    {
        this.command.CommandText = sql;
        this.MarkUsed();
    }
}
