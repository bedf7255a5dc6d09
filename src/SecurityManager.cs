using System.Collections.Generic;

/// <summary>
/// Security view for citizen sessions: BuildUserBanPacket() lists the user bans in force, and
/// LogCitizenLogin(session) writes an audit line for each citizen login, numbered from start-up.
/// </summary>
internal sealed class SecurityManager
{
    private object auditLock;

    private int citizenLogins;

    public void Initialize()
    {
        this.auditLock = new object();
        this.citizenLogins = 0;
    }

    public void Start()
    {
        App.GetLoggingService().LogEvent("Security manager started");
    }

    /// <summary>
    /// Packet 15: the count of user bans in force, then the banned name and the reason of each. IP
    /// bans and expired entries are left out.
    /// </summary>
    public PacketWriter BuildUserBanPacket()
    {
        List<BanEntry> bans = new List<BanEntry>();
        List<BanEntry> entries = App.GetHost().GetBlockList().Entries;
        lock (entries)
        {
            foreach (BanEntry ban in entries)
            {
                if (ban.Kind == BanType.User && !ban.IsExpired())
                {
                    bans.Add(ban);
                }
            }
        }
        PacketWriter packet = new PacketWriter(15u);
        packet.WriteInt(bans.Count);
        foreach (BanEntry ban in bans)
        {
            packet.WriteSeparatedString(ban.Value);
            packet.WriteSeparatedString(ban.Reason);
        }
        return packet;
    }

    public void LogCitizenLogin(Session session)
    {
        int number;
        lock (this.auditLock)
        {
            this.citizenLogins++;
            number = this.citizenLogins;
        }
        App.GetLoggingService().LogEvent("Citizen login #" + number + ": " + session.GetCharacter().ItemName + " from " + session.GetConnection().GetRemoteAddress());
    }
}
