using System;

public sealed class AppException : Exception
{
    public AppException(string message) : base(message)
    {
    }
}

/// <summary>
/// Account details read from the live session when the account is online, otherwise from the
/// database or left empty.
/// </summary>
sealed class AccountHandle
{
    private uint accountId;
    public bool IsLocked;

    public AccountHandle(uint z)
    {
        this.accountId = z;
        this.IsLocked = false;
    }

    public uint GetAccountId()
    {
        return this.accountId;
    }

    /// <summary>
    /// Online accounts are served from memory; otherwise one pooled query per call.
    /// </summary>
    public string GetLogin()
    {
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        if (tagLoggedInService != null)
        {
            return tagLoggedInService.GetCharacter().ItemName;
        }
        else
        {
            using (DbSession conn = App.GetDbPoolService().Acquire())
                return conn.ReadString(StringTable.Resolve(-1508938282) + this.accountId + StringTable.Resolve(-1508944519));
        }
    }

    public string GetEmail()
    {
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        if (tagLoggedInService != null)
        {
            return tagLoggedInService.GetCharacter().Email;
        }
        else
        {
            using (DbSession conn = App.GetDbPoolService().Acquire())
                return conn.ReadString(StringTable.Resolve(-1508938460) + this.accountId + StringTable.Resolve(-1508944519));
        }
    }

    /// <summary>
    /// Phone and display name are only known while online; offline they are empty.
    /// </summary>
    public string GetPhone()
    {
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        if (tagLoggedInService != null)
        {
            return tagLoggedInService.GetCharacter().Phone;
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetDisplayName()
    {
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        if (tagLoggedInService != null)
        {
            return tagLoggedInService.GetCharacter().DisplayName;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Reversed from the other getters: the company is read only for offline accounts and is empty
    /// while online.
    /// </summary>
    public string GetCompany()
    {
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        if (tagLoggedInService == null)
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
        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);

        // A session whose connection has already dropped counts as inactive.
        if (tagLoggedInService != null && !tagLoggedInService.GetCharacter().GetConnection().IsDisconnected)
        {
            return true;
        }

        return false;
    }

    public bool IsAdmin()
    {
        if (!IsActive())
            return false;

        Session tagLoggedInService = App.GetHost().GetAccounts().FindSessionByCharacterId(this.accountId);
        if (tagLoggedInService == null)
            return false;

        if (tagLoggedInService.GetCharacter().HasAdminRights())
            return true;

        return false;
    }

    /// <summary>
    /// The two layouts put the same fields in different orders and fill different padding slots, so
    /// the reader must know which flag was used; an offline account may cost several database
    /// queries per record.
    /// </summary>
    public void WriteRecord(PacketWriter writer, bool flag)
    {
        if (flag)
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
