/// <summary>
/// Database name plus the driver pool bounds passed into the MySQL connection string.
/// </summary>
sealed class DatabaseSettings
{
    public string DatabaseName;

    public uint MinPoolSize;

    public uint MaxPoolSize;

    public DatabaseSettings(string s, uint v, uint w)
    {
        this.DatabaseName = s;
        this.MinPoolSize = v;
        this.MaxPoolSize = w;
    }
}
