using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// Ban entries loaded from the database. The query concatenates the current App.GetTimestamp() value.
/// </summary>
internal sealed class BlockList
{
    public List<ae> Entries;

    public BlockList()
    {
        Entries = new List<ae>();
    }

    public void Load()
    {
        lock (Entries) Entries.Clear();

        DataTable fBans = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fBans = fDb.ReadTable(StringTable.Resolve(-1508953974) + App.GetTimestamp() + StringTable.Resolve(-1508942356));
        }
        if (fBans == null)
            return;

        foreach (DataRow fRow in fBans.Rows)
        {
            aa fType = aa.aIp;
            // Rows default to an IP ban; only the matching type string makes a user ban.
            if ((string)fRow[StringTable.Resolve(-1508953914)] == StringTable.Resolve(-1508954060))
                fType = aa.aUser;

            lock (Entries) Entries.Add(new ae(fType, (string)fRow[StringTable.Resolve(-1508954071)], (string)fRow[StringTable.Resolve(-1508954083)],
                (double)fRow[StringTable.Resolve(-1508954096)]));
        }
    }

    /// <summary>
    /// Throws AppException with the entry's rs for the first matching ban; entries for which ru()
    /// is true are skipped. Returns normally when nothing matches.
    /// </summary>
    public void ThrowIfBlocked(Session pChar) //Checar Ban
    {
        bool fLock = false;
        List<ae> fPending = Entries;
        try
        {
            System.Threading.Monitor.Enter(fPending = Entries, ref fLock);

            foreach (ae fBan in Entries)
            {
                if (fBan.ru())
                    continue;

                // The IP check runs even when no character is loaded. The name check needs a
                // character and ignores case.
                if (fBan.rq == aa.aIp && pChar.GetConnection().aoh() == fBan.rr)
                {
                    throw new AppException(fBan.rs);
                }
                else if (pChar.GetCharacter() != null && fBan.rq == aa.aUser && pChar.GetCharacter().ItemName.ToLower() == fBan.rr.ToLower())
                {
                    throw new AppException(fBan.rs);
                }
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
    }

    /// <summary>
    /// pLiftDate is relative and is added to the current App.GetTimestamp() value. The entry is added in
    /// memory before the database insert.
    /// </summary>
    public void AddBlock(Session pChar, string pReason, double pLiftDate, string pRecipient, bool pIp)
    {
        aa fType = aa.aUser; //Characterban
        string fName = pChar.GetCharacter().ItemName;
        string fDbName = StringTable.Resolve(-1508954060);
        double fLiftDate = App.GetTimestamp() + pLiftDate;

        if (pIp)
        {
            fType = aa.aIp; //IpBan
            fName = pChar.GetConnection().aoh();
            fDbName = StringTable.Resolve(-1508954105);
        }

        lock (Entries) Entries.Add(new ae(fType, fName, pRecipient, fLiftDate));
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fDb.ExecuteQuery(StringTable.Resolve(-1508953986) 
                + fDbName + StringTable.Resolve(-1508945590) + EscapeSql(fName) + StringTable.Resolve(-1508945590) + EscapeSql(pRecipient) + StringTable.Resolve(-1508945590)
                + fLiftDate + StringTable.Resolve(-1508945590) + EscapeSql(pReason) + StringTable.Resolve(-1508945590) + System.DateTime.Now.ToLongDateString() + StringTable.Resolve(-1508945239));
        }

        // For IP bans, every character row returned for that address is updated; otherwise only
        // this character is updated.
        if (pIp) //Ban todas as contas logadas naquele ip
        {
            DataTable fChars = null;
            using (DbSession fDb1 = App.GetDbPoolService().Acquire())
            {
                fChars = fDb1.ReadTable(StringTable.Resolve(-1508953685) + EscapeSql(fName) + StringTable.Resolve(-1508942356));
            }
            if (fChars != null)
            {
                foreach (DataRow fRow in fChars.Rows)
                {
                    using (DbSession fDb1 = App.GetDbPoolService().Acquire())
                    {
                        fDb1.ExecuteQuery(StringTable.Resolve(-1508953602) + (uint)fRow[StringTable.Resolve(-1508946189)] + StringTable.Resolve(-1508944519));
                    }
                }
            }
        }
        else
        {
            //Ban somente do char atingido
            using (DbSession fDb1 = App.GetDbPoolService().Acquire())
            {
                fDb1.ExecuteQuery(StringTable.Resolve(-1508953602) + pChar.GetCharacter().ItemId + StringTable.Resolve(-1508944519));
            }
        }

        // The error goes out before Disconnect so the client receives it.
        pChar.SendError(StringTable.Resolve(-1508953795) + pRecipient);
        pChar.Disconnect();
    }

    private static string EscapeSql(string pValue)
    {
        return pValue == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(pValue);
    }
}
