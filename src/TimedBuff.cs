/// <summary>
/// Expiry is an int on the same scale as App.GetTimestamp(); Extend adds pSeconds directly.
/// </summary>
internal sealed class TimedBuff
{
    private string name;
    private int activatedAt;
    private int expiry;

    public TimedBuff(string pCode, int pActivatedAt, int pExpireDate)
    {
        name = pCode;
        activatedAt = pActivatedAt;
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

    public void Extend(int pSeconds)
    {
        expiry += pSeconds;
    }
}
