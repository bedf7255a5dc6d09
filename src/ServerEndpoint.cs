/// <summary>
/// Host, port and credentials for the MySQL server.
/// </summary>
sealed class ServerEndpoint
{
    public string Host;

    public uint Port;

    public string UserId;

    public string Password;

    public ServerEndpoint(string w, uint x, string y, string z)
    {
        this.Host = w;
        this.Port = x;
        this.UserId = y;
        this.Password = z;
    }
}
