/// <summary>
/// Holds the host, port, user id and password that ConnectionPool copies into its MySQL connection
/// string.
/// </summary>
sealed class ServerEndpoint
{
    public string Host;

    public uint Port;

    public string UserId;

    public string Password;

    public ServerEndpoint(string host, uint port, string userId, string password)
    {
        this.Host = host;
        this.Port = port;
        this.UserId = userId;
        this.Password = password;
    }
}
