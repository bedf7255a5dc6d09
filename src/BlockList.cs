/*
 * Keeps bans in memory and in the database, and turns a match into an exception. Load rebuilds
 * Entries from a query. ThrowIfBlocked walks Entries under a lock and throws AppException on the
 * first live match. AddBlock appends to Entries, inserts a row, runs one update query per affected
 * character id, then sends the session an error and disconnects it. Every touch of Entries here
 * locks on the list object itself.
 */
using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// Ban entries loaded from the database. The query concatenates the current App.GetTimestamp() value.
/// </summary>
internal sealed class BlockList
{
    /// <summary>
    /// The list is both the data and the lock object, so any outside code that reads or changes it
    /// should lock on this same list.
    /// </summary>
    public List<BanEntry> Entries;

    public BlockList()
    {
        Entries = new List<BanEntry>();
    }

    public void Load()
    {
        // The list is emptied before the query runs, so until rows are added again ThrowIfBlocked
        // finds nothing to match.
        lock (Entries) Entries.Clear();

        DataTable fBans = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fBans = fDb.ReadTable(StringTable.Resolve(-1508953974) + App.GetTimestamp() + StringTable.Resolve(-1508942356));
        }
        // A null table leaves the list empty.
        if (fBans == null)
            return;

        foreach (DataRow fRow in fBans.Rows)
        {
            // Only the one matching type text yields a user ban, so any other value in that column
            // is treated as an IP ban.
            BanType fType = BanType.Ip;
            if ((string)fRow[StringTable.Resolve(-1508953914)] == StringTable.Resolve(-1508954060))
                fType = BanType.User;

            // Row columns are passed in the order AddBlock uses for BanEntry: value, reason, lift
            // date. A column holding DBNull or another type makes the cast throw
            // InvalidCastException partway through the loop.
            lock (Entries) Entries.Add(new BanEntry(fType, (string)fRow[StringTable.Resolve(-1508954071)], (string)fRow[StringTable.Resolve(-1508954083)],
                (double)fRow[StringTable.Resolve(-1508954096)]));
        }
    }

    /// <summary>
    /// Throws AppException with the entry's Reason for the first matching ban; entries for which
    /// IsExpired() is true are skipped. Returns normally when nothing matches.
    /// </summary>
    public void ThrowIfBlocked(Session pChar) //Checar Ban
    {
        bool fLock = false;
        List<BanEntry> fPending = Entries;
        try
        {
            // The lock is taken through the ref flag, and finally releases it only if it was
            // taken; the exception thrown inside the loop still passes through finally.
            System.Threading.Monitor.Enter(fPending = Entries, ref fLock);

            foreach (BanEntry fBan in Entries)
            {
                if (fBan.IsExpired())
                    continue;

                // IP matches need exact string equality with the remote address, while user
                // matches compare names case-insensitively and are skipped when the session has no
                // character.
                if (fBan.Kind == BanType.Ip && pChar.GetConnection().GetRemoteAddress() == fBan.Value)
                {
                    throw new AppException(fBan.Reason);
                }
                else if (pChar.GetCharacter() != null && fBan.Kind == BanType.User && pChar.GetCharacter().ItemName.ToLower() == fBan.Value.ToLower())
                {
                    throw new AppException(fBan.Reason);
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
    public void AddBlock(Session pChar, string pNote, double pLiftDate, string pReason, bool pIp)
    {
        // GetCharacter() is dereferenced here even for an IP ban, so the session must have a
        // character in both cases.
        BanType fType = BanType.User; //Characterban
        string fValue = pChar.GetCharacter().ItemName;
        string fTypeText = StringTable.Resolve(-1508954060);
        // Example: a timestamp of 1000 with pLiftDate 3600 stores a lift date of 4600.
        double fLiftDate = App.GetTimestamp() + pLiftDate;

        if (pIp)
        {
            fType = BanType.Ip; //IpBan
            fValue = pChar.GetConnection().GetRemoteAddress();
            fTypeText = StringTable.Resolve(-1508954105);
        }

        // Adding to memory first makes ThrowIfBlocked see the ban before the insert completes.
        lock (Entries) Entries.Add(new BanEntry(fType, fValue, pReason, fLiftDate));
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            // Values go in this order: type text, value, reason, lift date, note, then the current
            // date as a long date string. Text values pass through EscapeSql.
            fDb.ExecuteQuery(StringTable.Resolve(-1508953986) 
                + fTypeText + StringTable.Resolve(-1508945590) + EscapeSql(fValue) + StringTable.Resolve(-1508945590) + EscapeSql(pReason) + StringTable.Resolve(-1508945590)
                + fLiftDate + StringTable.Resolve(-1508945590) + EscapeSql(pNote) + StringTable.Resolve(-1508945590) + System.DateTime.Now.ToLongDateString() + StringTable.Resolve(-1508945239));
        }

        if (pIp) //Ban todas as contas logadas naquele ip
        {
            // For an IP ban, rows matching the escaped address are read, and the update query runs
            // once per row id, each on its own pooled session.
            DataTable fChars = null;
            using (DbSession fDb1 = App.GetDbPoolService().Acquire())
            {
                fChars = fDb1.ReadTable(StringTable.Resolve(-1508953685) + EscapeSql(fValue) + StringTable.Resolve(-1508942356));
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

        // The error carrying the reason is sent before the session is disconnected.
        pChar.SendError(StringTable.Resolve(-1508953795) + pReason);
        pChar.Disconnect();
    }

    private static string EscapeSql(string pValue)
    {
        // A null value stays null, and concatenating it adds nothing to the query. Any other value
        // is escaped by MySqlHelper.EscapeString.
        return pValue == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(pValue);
    }
}
