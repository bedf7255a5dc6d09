/*
 * Tracks timed buffs for one owner id in a dictionary keyed by buff code and mirrors them in the
 * database. LoadFromDatabase adds rows without clearing. ApplyBuff either extends an existing buff
 * and updates its row, or inserts a row and then adds a new buff. FindBuff and IsBuffActive read
 * the dictionary directly. Writers and GetBuffNames lock on buffs.Values.
 */
using System.Data;

internal sealed class BuffRegistry
{
    private uint ownerId;
    /// <summary>
    /// ApplyBuff lowercases keys, but LoadFromDatabase keys by the row value as read, so lookups
    /// match only the exact case stored.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, TimedBuff> buffs;

    public BuffRegistry(uint pId)
    {
        ownerId = pId;
        buffs = new System.Collections.Generic.Dictionary<string, TimedBuff>();
    }

    public System.Collections.Generic.List<string> GetBuffNames()
    {
        System.Collections.Generic.List<string> fNames = new System.Collections.Generic.List<string>();

        System.Collections.Generic.Dictionary<string, TimedBuff>.ValueCollection fCol = buffs.Values;
        bool fLock = false;
        try
        {
            // Locking on Values works because Dictionary returns the same cached collection object
            // on each access, the same object the other methods lock.
            System.Threading.Monitor.Enter(fCol = buffs.Values, ref fLock);
            foreach (TimedBuff fBuff in buffs.Values)
            {
                fNames.Add(fBuff.GetName());
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fCol);
        }
        return fNames;
    }

    /// <summary>
    /// The dictionary is not cleared first, and Dictionary.Add throws ArgumentException on a
    /// duplicate code, so a second load needs ClearBuffs before it.
    /// </summary>
    public void LoadFromDatabase()
    {
        DataTable fTable = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fTable = fDb.ReadTable(StringTable.Resolve(-1508934739) + ownerId + StringTable.Resolve(-1508942356));
        }
        if (fTable != null)
        {
            foreach (DataRow fRow in fTable.Rows)
            {
                lock (buffs.Values) buffs.Add((string)fRow[StringTable.Resolve(-1508934668)], new TimedBuff((string)fRow[StringTable.Resolve(-1508934668)], (int)fRow[StringTable.Resolve(-1508934686)], (int)fRow[StringTable.Resolve(-1508934716)]));
            }
        }
    }

    public void ClearBuffs()
    {
        lock (buffs.Values) buffs.Clear();
    }

    /// <summary>
    /// These lookups take no lock.
    /// </summary>
    public TimedBuff FindBuff(string pCode)
    {
        if (buffs.ContainsKey(pCode))
            return buffs[pCode];

        return null;
    }

    /// <summary>
    /// Expired buffs stay in the dictionary. They only report inactive once their expiry is at or
    /// below the current timestamp.
    /// </summary>
    public bool IsBuffActive(string pCode)
    {
        if (!buffs.ContainsKey(pCode))
            return false;

        if (buffs[pCode].IsActive())
            return true;

        return false;
    }

    /// <summary>
    /// Extends an existing buff by pSeconds, or creates one expiring pSeconds after the current
    /// App.GetTimestamp() value. Memory and database are updated together.
    /// </summary>
    public void ApplyBuff(string pCode, int pSeconds)
    {
        pCode = pCode.ToLower();
        if (buffs.ContainsKey(pCode))
        {
            TimedBuff fBuff = buffs[pCode];
            // Extend adds to the stored expiry even if it has already passed. Example: expiry 500
            // at time 1000, extended by 60, becomes 560 and stays inactive.
            fBuff.Extend(pSeconds);

            using (DbSession fDb = App.GetDbPoolService().Acquire())
            {
                fDb.ExecuteQuery(StringTable.Resolve(-1508934867) + fBuff.GetExpiry() + StringTable.Resolve(-1508934796) + ownerId + StringTable.Resolve(-1508934818) + EscapeSql(pCode) + StringTable.Resolve(-1508944519));
            }
        }
        else
        {
            // The timestamp is cast to int. Example: at time 1000 with pSeconds 60, the row stores
            // 1000 and 1060.
            int fActivatedAt = (int)App.GetTimestamp();
            int fExpireDate = (int)App.GetTimestamp() + pSeconds;
            TimedBuff fBuff = new TimedBuff(pCode, fActivatedAt, fExpireDate);

            using (DbSession fDb = App.GetDbPoolService().Acquire())
            {
                fDb.ExecuteQuery(StringTable.Resolve(-1508940610) + ownerId + StringTable.Resolve(-1508945590) + EscapeSql(pCode) + StringTable.Resolve(-1508945590) + fActivatedAt + StringTable.Resolve(-1508945590) + fExpireDate + StringTable.Resolve(-1508945239));
            }
            // The buff enters memory only after the insert query has run. Its name is already
            // lowercase, so ToLower keeps the key the same as pCode.
            lock (buffs.Values) buffs.Add(fBuff.GetName().ToLower(), fBuff);
        }
    }

    private static string EscapeSql(string pValue)
    {
        return pValue == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(pValue);
    }
}
