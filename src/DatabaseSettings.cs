/// <summary>
/// Holds the database name and the minimum and maximum pool sizes that ConnectionPool writes into
/// its connection string.
/// </summary>
sealed class DatabaseSettings
{
    public string DatabaseName;

    public uint MinPoolSize;

    public uint MaxPoolSize;

    public DatabaseSettings(string databaseName, uint minPoolSize, uint maxPoolSize)
    {
        this.DatabaseName = databaseName;
        this.MinPoolSize = minPoolSize;
        this.MaxPoolSize = maxPoolSize;
    }
}
