/// <summary>
/// Roster entry: vu is its length in seconds, counted from the stamp taken when vv is set by arq.
/// Entries that are not yet active never expire.
/// </summary>
internal sealed class bb
{
    public int vt;
    public int vu;
    public bool vv;
    private double stamp;

    public bb(int pId, int pLength, bool pActive, double pStamp)
    {
        vt = pId;
        vu = pLength;
        vv = pActive;
        stamp = pStamp;
    }

    public bool arp()
    {
        if (!vv)
            return false;

        return stamp + vu <= App.GetTimestamp();
    }

    public void arq()
    {
        vv = true;
        stamp = App.GetTimestamp();
    }

    /// <summary>
    /// Seconds left: the full length while inactive, otherwise what remains after the stamp.
    /// </summary>
    public int vx()
    {
        if (!vv)
            return vu;

        return (int)(stamp + vu - App.GetTimestamp());
    }
}
