/// <summary>
/// Built from party-style constructor arguments. CreatedAt is the local short time at construction.
/// </summary>
internal sealed class PlayerReport
{
    public string ReporterName;
    public string Subject;

    public int Severity;
    public System.Collections.Generic.List<string> Details;

    public string CreatedAt;
    public uint ReporterId;

    public PlayerReport(uint pPartyId, string pLeader, string pAccessMode, int pSize, System.Collections.Generic.List<string> pMembers)
    {
        ReporterId = pPartyId;
        ReporterName = pLeader;
        Subject = pAccessMode;
        Severity = pSize;
        Details = pMembers;
        CreatedAt = System.DateTime.Now.ToShortTimeString();
    }

    /// <summary>
    /// Packet 370 field order: character id, character name, ReporterId, Severity, name, subject,
    /// time, then the detail count and each detail.
    /// </summary>
    public PacketWriter BuildPacket(Session pChar)
    {
        PacketWriter fInvite = new PacketWriter(370);
        fInvite.WriteSeparatedString(pChar.GetCharacter().ItemId.ToString());
        fInvite.WriteSeparatedString(pChar.GetCharacter().ItemName);
        fInvite.WriteSeparatedString(ReporterId.ToString());
        fInvite.WriteInt(Severity);
        fInvite.WriteSeparatedString(ReporterName);
        fInvite.WriteSeparatedString(Subject);
        fInvite.WriteSeparatedString(CreatedAt);
        // The count is read outside the lock, so it can differ from the number of entries written
        // if Details changes in between.
        fInvite.WriteInt(Details.Count);

        bool fLock = false;
        System.Collections.Generic.List<string> fPending = Details;
        try
        {
            System.Threading.Monitor.Enter(fPending = Details, ref fLock);
            foreach (string fMember in Details)
                fInvite.WriteSeparatedString(fMember);
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return fInvite;
    }
}
