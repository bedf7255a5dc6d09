using System.Collections.Generic;

/// <summary>
/// Security view for citizen sessions: so() lists the user bans in force, and so(session) writes an audit
/// line for each citizen login, numbered from start-up.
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
    public PacketWriter so()
    {
        List<ae> bans = new List<ae>();
        List<ae> entries = App.GetHost().GetSessions().Entries;
        lock (entries)
        {
            foreach (ae ban in entries)
            {
                if (ban.rq == aa.aUser && !ban.ru())
                {
                    bans.Add(ban);
                }
            }
        }
        PacketWriter packet = new PacketWriter(15u);
        packet.WriteInt(bans.Count);
        foreach (ae ban in bans)
        {
            packet.WriteSeparatedString(ban.rr);
            packet.WriteSeparatedString(ban.rs);
        }
        return packet;
    }

    public void so(Session session)
    {
        int number;
        lock (this.auditLock)
        {
            this.citizenLogins++;
            number = this.citizenLogins;
        }
        App.GetLoggingService().LogEvent("Citizen login #" + number + ": " + session.GetCharacter().ItemName + " from " + session.GetConnection().aoh());
    }
}
