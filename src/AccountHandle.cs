/// <summary>
/// Describes one account, preferring a live session from the host's session registry and falling
/// back to a single-string database read on a pooled DbSession. Login and email come from the
/// session's character when online and from the database otherwise. Phone and display name are
/// empty offline, while company is read from the database only offline and is empty online. IsAdmin
/// requires IsActive (a session whose connection is not disconnected) and then repeats the lookup.
/// WriteRecord emits one of two field orders chosen by forList, and each getter it calls does its
/// own lookup, so an offline account costs three database reads.
/// </summary>
sealed class AccountHandle
{
    private uint accountId;
    public bool IsLocked;

    public AccountHandle(uint accountId)
    {
        this.accountId = accountId;
        this.IsLocked = false;
    }

    public uint GetAccountId()
    {
        return this.accountId;
    }

    public string GetLogin()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session != null)
        {
            return session.GetCharacter().ItemName;
        }
        else
        {
            using (DbSession conn = App.GetDbPoolService().Acquire())
                return conn.ReadString(StringTable.Resolve(-1508938282) + this.accountId + StringTable.Resolve(-1508944519));
        }
    }

    public string GetEmail()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session != null)
        {
            return session.GetCharacter().Email;
        }
        else
        {
            using (DbSession conn = App.GetDbPoolService().Acquire())
                return conn.ReadString(StringTable.Resolve(-1508938460) + this.accountId + StringTable.Resolve(-1508944519));
        }
    }

    public string GetPhone()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session != null)
        {
            return session.GetCharacter().Phone;
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetDisplayName()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session != null)
        {
            return session.GetCharacter().DisplayName;
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetCompany()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session == null)
        {
            using (DbSession conn = App.GetDbPoolService().Acquire())
                return conn.ReadString(StringTable.Resolve(-1508938379) + this.accountId + StringTable.Resolve(-1508944519));
        }
        else
        {
            return string.Empty;
        }
    }

    public bool IsActive()
    {
        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);

        if (session != null && !session.GetCharacter().GetConnection().IsDisconnected)
        {
            return true;
        }

        return false;
    }

    public bool IsAdmin()
    {
        if (!IsActive())
            return false;

        Session session = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.accountId);
        if (session == null)
            return false;

        if (session.GetCharacter().HasAdminRights())
            return true;

        return false;
    }

    public void WriteRecord(PacketWriter writer, bool forList)
    {
        if (forList)
        {
            writer.WriteUInt(this.accountId);
            writer.WriteSeparatedString(this.GetLogin());
            writer.WriteSeparatedString(this.GetDisplayName());
            writer.WriteBool(this.IsActive());
            writer.WriteBool(this.IsAdmin());
            writer.WriteSeparatedString(string.Empty);
            writer.WriteBool(false);
            writer.WriteSeparatedString(this.GetPhone());
            writer.WriteSeparatedString(this.GetCompany());
            writer.WriteSeparatedString(this.GetEmail());
        }
        else
        {
            writer.WriteUInt(this.accountId);
            writer.WriteSeparatedString(this.GetLogin());
            writer.WriteBool(true);
            writer.WriteBool(this.IsActive());
            writer.WriteBool(this.IsAdmin());
            writer.WriteSeparatedString(this.GetPhone());
            writer.WriteBool(false);
            writer.WriteSeparatedString(this.GetDisplayName());
            writer.WriteSeparatedString(this.GetCompany());
            writer.WriteSeparatedString(this.GetEmail());
        }
    }
}
