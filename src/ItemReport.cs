using System.Collections.Generic;
using System.Data;

/// <summary>
/// One character's account report: the accounts it lists (Load) and the accounts waiting to be
/// added (LoadPendingAccounts). Refresh sends the owner's own record to every listed account that
/// is online.
/// </summary>
internal sealed class ItemReport
{
    private uint ownerId;

    private List<AccountHandle> accounts;

    private List<AccountHandle> pendingAccounts;

    /// <summary>
    /// Set when the owner's record must go out on the next refresh even if its zone is unchanged.
    /// </summary>
    public bool IsUpdated;

    private uint sentZoneId;

    public ItemReport(uint ownerId)
    {
        this.ownerId = ownerId;
        this.accounts = new List<AccountHandle>();
        this.pendingAccounts = new List<AccountHandle>();
        this.IsUpdated = false;
        this.sentZoneId = 0;
    }

    public void Load()
    {
        this.accounts = this.ReadAccounts("SELECT account_id FROM report_accounts WHERE owner_id = @owner");
    }

    public void LoadPendingAccounts()
    {
        this.pendingAccounts = this.ReadAccounts("SELECT account_id FROM report_items WHERE owner_id = @owner");
    }

    private List<AccountHandle> ReadAccounts(string sql)
    {
        List<AccountHandle> list = new List<AccountHandle>();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter("@owner", this.ownerId);
            dataTable = dbSession.ReadTable(sql);
        }
        if (dataTable != null)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(new AccountHandle((uint)row[0]));
            }
        }
        return list;
    }

    public List<AccountHandle> GetAccounts()
    {
        return this.accounts;
    }

    /// <summary>
    /// Packet 12: the account count, then each account's full record.
    /// </summary>
    public PacketWriter GetEntriesPacket()
    {
        PacketWriter packet = new PacketWriter(12u);
        lock (this.accounts)
        {
            packet.WriteInt(this.accounts.Count);
            foreach (AccountHandle account in this.accounts)
            {
                account.WriteRecord(packet, true);
            }
        }
        return packet;
    }

    /// <summary>
    /// Packet 13: the count of waiting accounts, then the id and login of each.
    /// </summary>
    public PacketWriter GetPendingPacket()
    {
        PacketWriter packet = new PacketWriter(13u);
        lock (this.pendingAccounts)
        {
            packet.WriteInt(this.pendingAccounts.Count);
            foreach (AccountHandle account in this.pendingAccounts)
            {
                packet.WriteUInt(account.GetAccountId());
                packet.WriteSeparatedString(account.GetLogin());
            }
        }
        return packet;
    }

    /// <summary>
    /// Packet 14 carries the owner's record to each listed account that is online. An unforced
    /// refresh goes out only when the owner's zone differs from the one last sent or IsUpdated is
    /// set; IsUpdated is cleared once the record has gone out.
    /// </summary>
    public void Refresh(bool force)
    {
        Session owner = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.ownerId);
        uint zoneId = 0;
        if (owner != null && owner.GetCharacter() != null)
        {
            zoneId = owner.GetCharacter().ActiveZoneId;
        }
        if (!force && !this.IsUpdated && zoneId == this.sentZoneId)
        {
            return;
        }
        this.sentZoneId = zoneId;
        this.IsUpdated = false;

        PacketWriter packet = new PacketWriter(14u);
        new AccountHandle(this.ownerId).WriteRecord(packet, false);
        lock (this.accounts)
        {
            foreach (AccountHandle account in this.accounts)
            {
                Session other = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(account.GetAccountId());
                if (other != null)
                {
                    other.Send(packet);
                }
            }
        }
    }
}
