/// <summary>
/// One ban: its kind, the banned address or name, the text shown to the banned client and the
/// lift date on the App.GetTimestamp() scale.
/// </summary>
internal sealed class BanEntry
{
    public BanType Kind;
    public string Value;
    public string Reason;
    private double liftDate;

    public BanEntry(BanType pType, string pValue, string pReason, double pLiftDate)
    {
        Kind = pType;
        Value = pValue;
        Reason = pReason;
        liftDate = pLiftDate;
    }

    public bool IsExpired()
    {
        return liftDate <= App.GetTimestamp();
    }
}
