/// <summary>
/// One ban: its kind, the banned address or name, the text shown to the banned client and the
/// lift date on the App.GetTimestamp() scale.
/// </summary>
internal sealed class ae
{
    public aa rq;
    public string rr;
    public string rs;
    private double liftDate;

    public ae(aa pType, string pValue, string pReason, double pLiftDate)
    {
        rq = pType;
        rr = pValue;
        rs = pReason;
        liftDate = pLiftDate;
    }

    public bool ru()
    {
        return liftDate <= App.GetTimestamp();
    }
}
