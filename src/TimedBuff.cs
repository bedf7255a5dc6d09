/// <summary>
/// Expiry is an int on the same scale as App.GetTimestamp(); Extend adds pDays directly.
/// </summary>
internal sealed class TimedBuff
{
    private string name;
    private int mapId;
    private int expiry;

    public TimedBuff(string pCode, int pGameMapId, int pExpireDate)
    {
        name = pCode;
        mapId = pGameMapId;
        expiry = pExpireDate;
    }

    public string GetName()
    {
        return name;
    }

    public int GetExpiry()
    {
        return expiry;
    }

    public bool IsActive()
    {
        // The buff is inactive when expiry is at or before now, so exactly now counts as expired.
        if (expiry <= App.GetTimestamp())
            return false;

        return true;
    }

    public void Extend(int pDays)
    {
        expiry += pDays;
    }
}
