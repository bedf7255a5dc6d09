/// <summary>
/// Counts hits against a limit, where a limit of zero or below means unlimited: with Limit 3,
/// IsLimitReached becomes true once Hits reaches 3. RecordHit raises Hits in memory, then runs a
/// query keyed by Id on a pooled connection.
/// </summary>
sealed class QuotaCounter
{
    public uint Id;

    public string Label;

    public string Target;

    public int Hits;

    public int Limit;

    public QuotaCounter(uint id, string label, string target, int hits, int limit)
    {
        this.Id = id;
        this.Label = label;
        this.Target = target;
        this.Hits = hits;
        this.Limit = limit;
    }

    public bool IsLimitReached()
    {
        if (this.Limit <= 0)
            return false;

        if (this.Hits >= this.Limit)
            return true;

        return false;
    }

    public void RecordHit()
    {
        this.Hits++;

        using (DbSession conn = App.GetDbPoolService().Acquire())
            conn.ExecuteQuery(StringTable.Resolve(-1508952003) + this.Id + StringTable.Resolve(-1508942356));
    }
}
