/*
 * Caches guilds and their members from the database and builds client packets from them.
 * LoadGuilds fills Guilds by id. LoadMembers fills Members by id and also files members with post
 * 1 into Leaders and post 2 into Officers. The packet builders iterate these collections while
 * locking each one on itself; the loaders take no locks. Member counts per guild come from
 * scanning Members for a matching Parent.
 */
using System.Data;

internal sealed class GuildDirectory
{
    /// <summary>
    /// Keyed by guild id.
    /// </summary>
    public System.Collections.Generic.Dictionary<uint, Guild> Guilds;
    /// <summary>
    /// Keyed by member id. A record's Parent is the guild id that CountMembers and
    /// BuildGuildDetailPacket compare against.
    /// </summary>
    public System.Collections.Generic.Dictionary<uint, NameRecord> Members;

    /// <summary>
    /// Officers and Leaders hold the same NameRecord objects as Members, and ClearMembers empties
    /// all three together.
    /// </summary>
    public System.Collections.Generic.List<NameRecord> Officers;
    public System.Collections.Generic.List<NameRecord> Leaders;

    public GuildDirectory()
    {
        Guilds = new System.Collections.Generic.Dictionary<uint, Guild>();
        Members = new System.Collections.Generic.Dictionary<uint, NameRecord>();
        Officers = new System.Collections.Generic.List<NameRecord>();
        Leaders = new System.Collections.Generic.List<NameRecord>();
    }

    public void LoadGuilds()
    {
        Guilds.Clear();

        DataTable fClans = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fClans = fDb.ReadTable(StringTable.Resolve(-1508950550));
        }
        if (fClans == null)
            return;

        foreach (DataRow fRow in fClans.Rows)
        {
            // A duplicate id in the rows makes Dictionary.Add throw ArgumentException, leaving
            // Guilds partly filled.
            Guilds.Add((uint)fRow[StringTable.Resolve(-1508946189)], new Guild((uint)fRow[StringTable.Resolve(-1508946189)], (string)fRow[StringTable.Resolve(-1508944994)]));
        }
    }

    public Guild FindGuild(uint pId)
    {
        if (Guilds.ContainsKey(pId))
            return Guilds[pId];
        return null;
    }

    public void ClearGuilds()
    {
        Guilds.Clear();
    }

    public void LoadMembers()
    {
        // Clearing all three collections first keeps Leaders and Officers consistent with Members.
        // With a null table they all stay empty.
        ClearMembers();

        DataTable fMembers = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fMembers = fDb.ReadTable(StringTable.Resolve(-1508950588));
        }
        if (fMembers == null)
            return;

        NameRecord fMember;
        int fPostId;
        foreach (DataRow fRow in fMembers.Rows)
        {
            fMember = new NameRecord((uint)fRow[StringTable.Resolve(-1508946189)], (string)fRow[StringTable.Resolve(-1508950748)],
                (string)fRow[StringTable.Resolve(-1508950760)], (uint)fRow[StringTable.Resolve(-1508950771)]);
            Members.Add((uint)fRow[StringTable.Resolve(-1508946189)], fMember);

            // The post goes through ToString and int.Parse, so DBNull (an empty string) or
            // non-numeric text throws FormatException. Posts other than 1 and 2 leave the member
            // only in Members.
            fPostId = int.Parse(fRow[StringTable.Resolve(-1508950781)].ToString());
            if (fPostId == 1)
            {
                Leaders.Add(fMember);
            }
            else if (fPostId == 2)
            {
                Officers.Add(fMember);
            }
        }
    }

    public NameRecord FindMember(uint pId)
    {
        if (Members.ContainsKey(pId))
            return Members[pId];
        return null;
    }

    public void ClearMembers()
    {
        Members.Clear();
        Officers.Clear();
        Leaders.Clear();
    }

    /// <summary>
    /// Linear scan over all members. Example: Parents 4, 4 and 7 give CountMembers(4) = 2 and
    /// CountMembers(9) = 0.
    /// </summary>
    public int CountMembers(uint pId)
    {
        int fTotal = 0;

        bool fLock = false;
        System.Collections.Generic.Dictionary<uint, NameRecord> fMembers = Members;
        try
        {
            System.Threading.Monitor.Enter(fMembers = Members, ref fLock);
            foreach (NameRecord fMember in Members.Values)
            {
                if (fMember.Parent == pId)
                    fTotal++;
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fMembers);
        }
        return fTotal;
    }

    public PacketWriter BuildLeaderPacket()
    {
        // Layout: officer count, an id and label per officer, then leader count, an id and label
        // per leader. Each count is read before that list's lock is taken.
        PacketWriter fPacket = new PacketWriter(518);
        fPacket.WriteInt(Officers.Count);

        bool fLock = false;
        System.Collections.Generic.List<NameRecord> fPending = Officers;
        try
        {
            // fLock is reset before each Enter because Monitor.Enter throws ArgumentException when
            // the ref flag is already true.
            fLock = false;
            System.Threading.Monitor.Enter(fPending = Officers, ref fLock);

            foreach (NameRecord fMember in Officers)
            {
                fPacket.WriteUInt(fMember.GetId());
                fPacket.WriteSeparatedString(fMember.Label);
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }

        fPacket.WriteInt(Leaders.Count);
        try
        {
            fLock = false;
            System.Threading.Monitor.Enter(fPending = Leaders, ref fLock);

            foreach (NameRecord fMember in Leaders)
            {
                fPacket.WriteUInt(fMember.GetId());
                fPacket.WriteSeparatedString(fMember.Label);
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return fPacket;
    }

    public PacketWriter BuildGuildListPacket()
    {
        // Layout: guild count, then id, name and member count per guild. CountMembers takes the
        // Members lock while the Guilds lock is held.
        PacketWriter fClanList = new PacketWriter(519);
        fClanList.WriteInt(Guilds.Count);

        bool fLock = false;
        System.Collections.Generic.Dictionary<uint, Guild> fClans = Guilds;
        try
        {
            System.Threading.Monitor.Enter(fClans = Guilds, ref fLock);
            foreach (Guild qClan in Guilds.Values)
            {
                fClanList.WriteUInt(qClan.GetId());
                fClanList.WriteSeparatedString(qClan.Name);
                fClanList.WriteInt(CountMembers(qClan.GetId()));
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fClans);
        }
        return fClanList;
    }

    public PacketWriter BuildMemberPacket(NameRecord pMember)
    {
        // Carries the member's id and Path.
        PacketWriter fPacket = new PacketWriter(520);
        fPacket.WriteUInt(pMember.GetId());
        fPacket.WriteSeparatedString(pMember.Path);
        return fPacket;
    }

    public PacketWriter BuildSearchPacket(string pText)
    {
        DataTable fTable = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            // The search text is passed as a separate argument to AddParameter, not concatenated, before the
            // query runs on the same session.
            fDb.AddParameter(StringTable.Resolve(-1508958502), pText);
            fTable = fDb.ReadTable(StringTable.Resolve(-1508950675));
        }

        PacketWriter fResult = new PacketWriter(521);
        // With no table the packet holds a single false instead of a count, a different shape from
        // the found case, even though both use packet 521.
        if (fTable == null)
        {
            fResult.WriteBool(false);
            return fResult;
        }

        fResult.WriteInt(fTable.Rows.Count);
        foreach (DataRow fRow in fTable.Rows)
        {
            fResult.WriteUInt((uint)fRow[StringTable.Resolve(-1508946189)]);
            fResult.WriteSeparatedString((string)fRow[StringTable.Resolve(-1508950748)]);
        }
        return fResult;
    }

    public PacketWriter BuildGuildDetailPacket(Guild pClan)
    {
        // The count comes from CountMembers, which uses the same Parent filter as the loop below.
        // It equals the number of id and label pairs written as long as Members does not change
        // between the two locks.
        PacketWriter fPacket = new PacketWriter(522);
        fPacket.WriteUInt(pClan.GetId());
        fPacket.WriteSeparatedString(string.Empty);
        fPacket.WriteInt(CountMembers(pClan.GetId()));

        bool fLock = false;
        System.Collections.Generic.Dictionary<uint, NameRecord> fMembers = Members;
        try
        {
            System.Threading.Monitor.Enter(fMembers = Members, ref fLock);
            foreach (NameRecord qMember in Members.Values)
            {
                if (qMember.Parent == pClan.GetId())
                {
                    fPacket.WriteUInt(qMember.GetId());
                    fPacket.WriteSeparatedString(qMember.Label);
                }
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fMembers);
        }
        return fPacket;
    }

    /// <summary>
    /// Builds a group from a row whose first column is its id. A loaded group is already held by
    /// its owner, so it is not new.
    /// </summary>
    public GroupEntry CreateGroup(DataRow pRow)
    {
        // The first column must hold a uint, or the cast throws InvalidCastException.
        return new GroupEntry((uint)pRow[0], false);
    }
}
