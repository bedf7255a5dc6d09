sealed class ServerRef
{
    public uint Id;

    public uint Group;

    public uint ServerId;

    public uint Priority;

    public ServerRef(uint t, uint u, uint v, uint w)
    {
        this.Id = t;
        this.Group = u;
        this.ServerId = v;
        this.Priority = w;
    }

    /// <summary>
    /// Looks up this entry's ServerId in the host's server directory each call; nothing is cached.
    /// </summary>
    public ItemTemplate GetServer()
    {
        return App.GetHost().GetServers().Find(this.ServerId);
    }
}

sealed class QuotaCounter
{
    public uint Id;

    public string Label;

    public string Target;

    public int Hits;

    public int Limit;

    public QuotaCounter(uint r, string s, string t, int u, int v)
    {
        this.Id = r;
        this.Label = s;
        this.Target = t;
        this.Hits = u;
        this.Limit = v;
    }

    /// <summary>
    /// A Limit of zero or below means unlimited, so the counter never reports reached.
    /// </summary>
    public bool IsLimitReached()
    {
        if (this.Limit <= 0)
            return false;

        if (this.Hits >= this.Limit)
            return true;

        return false;
    }

    public void NotifyLimit()
    {
        // The in-memory count rises before the database write, so a failed write leaves the two
        // out of step.
        this.Hits++;

        using (DbSession conn = App.GetDbPoolService().Acquire())
            conn.ExecuteQuery(StringTable.Resolve(-1508952003) + this.Id + StringTable.Resolve(-1508942356));
    }
}
