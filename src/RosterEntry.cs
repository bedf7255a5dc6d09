/// <summary>
/// Roster entry: Duration is its length in seconds, counted from the stamp taken when Active is set
/// by Activate. Entries that are not yet active never expire.
/// </summary>
internal sealed class RosterEntry
{
    public int Id;
    public int Duration;
    public bool Active;
    private double stamp;

    public RosterEntry(int pId, int pDuration, bool pActive, double pStamp)
    {
        Id = pId;
        Duration = pDuration;
        Active = pActive;
        stamp = pStamp;
    }

    public bool HasExpired()
    {
        if (!Active)
            return false;

        return stamp + Duration <= App.GetTimestamp();
    }

    public void Activate()
    {
        Active = true;
        stamp = App.GetTimestamp();
    }

    /// <summary>
    /// Seconds left: the full length while inactive, otherwise what remains after the stamp.
    /// </summary>
    public int GetTimeLeft()
    {
        if (!Active)
            return Duration;

        return (int)(stamp + Duration - App.GetTimestamp());
    }
}
