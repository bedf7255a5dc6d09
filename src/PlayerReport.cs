/// <summary>
/// A player report with reporter id and name, subject, severity and detail lines. Its creation time
/// is stamped as a short local time string when constructed. The details list is kept by reference.
/// BuildPacket writes packet 370 in this order: the given session's character id and name, reporter
/// id, severity, reporter name, subject, time, then the detail count. Each detail follows, written
/// while the list is locked on itself.
/// </summary>
internal sealed class PlayerReport
{
    public string ReporterName;
    public string Subject;

    public int Severity;
    public System.Collections.Generic.List<string> Details;

    public string CreatedAt;
    public uint ReporterId;

    public PlayerReport(uint pReporterId, string pReporterName, string pSubject, int pSeverity, System.Collections.Generic.List<string> pDetails)
    {
        ReporterId = pReporterId;
        ReporterName = pReporterName;
        Subject = pSubject;
        Severity = pSeverity;
        Details = pDetails;
        CreatedAt = System.DateTime.Now.ToShortTimeString();
    }

    public PacketWriter BuildPacket(Session pChar)
    {
        PacketWriter fPacket = new PacketWriter(370);
        fPacket.WriteSeparatedString(pChar.GetCharacter().ItemId.ToString());
        fPacket.WriteSeparatedString(pChar.GetCharacter().ItemName);
        fPacket.WriteSeparatedString(ReporterId.ToString());
        fPacket.WriteInt(Severity);
        fPacket.WriteSeparatedString(ReporterName);
        fPacket.WriteSeparatedString(Subject);
        fPacket.WriteSeparatedString(CreatedAt);
        fPacket.WriteInt(Details.Count);

        bool fLock = false;
        System.Collections.Generic.List<string> fPending = Details;
        try
        {
            System.Threading.Monitor.Enter(fPending = Details, ref fLock);
            foreach (string fDetail in Details)
                fPacket.WriteSeparatedString(fDetail);
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return fPacket;
    }
}
