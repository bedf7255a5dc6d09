/// <summary>
/// Ties an id and group to a server id and priority, and GetServer looks up ServerId through the
/// host on every call instead of storing the template.
/// </summary>
sealed class ServerRef
{
    public uint Id;

    public uint Group;

    public uint ServerId;

    public uint Priority;

    public ServerRef(uint id, uint group, uint serverId, uint priority)
    {
        this.Id = id;
        this.Group = group;
        this.ServerId = serverId;
        this.Priority = priority;
    }

    public ItemTemplate GetServer()
    {
        return App.GetHost().GetServers().Find(this.ServerId);
    }
}
