/*
 * Manages one owner's roster entries, kept both in a list and in the database, and reports each
 * change to the owner's session. Load rebuilds the list and deletes expired rows. AddEntry,
 * RemoveEntry and ActivateEntry write to the database, change the list, then reply through the
 * session handler's shared response. SelectEntry broadcasts a packet to the owner's zone. The
 * session and zone are looked up from ownerId on every call, and the list is locked on itself for
 * its reads and writes.
 */
using System.Data;

/// <summary>
/// Buddy entries for one owner. SelectedEntryId of -1 means nothing is selected.
/// </summary>
internal sealed class RosterManager
{
    /// <summary>
    /// The list is also the lock object. Monitor is reentrant, so RemoveExpiredEntries can call
    /// RemoveEntry while already holding it.
    /// </summary>
    private System.Collections.Generic.List<RosterEntry> entries;
    /// <summary>
    /// Used as the key in database queries and to find the session through
    /// FindSessionByCharacterId.
    /// </summary>
    private uint ownerId;
    public int SelectedEntryId;

    public RosterManager(uint pId)
    {
        entries = new System.Collections.Generic.List<RosterEntry>();
        ownerId = pId;
        SelectedEntryId = -1;
    }
    
    /// <summary>
    /// Reads Count without a lock. BuildSnapshotPacket calls it while holding the lock.
    /// </summary>
    public int EntryCount()
    {
        return entries.Count;
    }

    /// <summary>
    /// Entries for which HasExpired() is true are deleted from the database while loading and never
    /// enter the list.
    /// </summary>
    public void Load()
    {
        // Cleared before the query, so a null table leaves the list empty.
        lock (entries) entries.Clear();
        DataTable fTable = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
            fTable = fDb.ReadTable(StringTable.Resolve(-1508940596) + ownerId + StringTable.Resolve(-1508942356));

        if (fTable == null)
            return;

        foreach (DataRow fRow in fTable.Rows)
        {
            // Arguments are in the same order AddEntry passes them: entry id, duration, a flag
            // parsed by App.ParseBool, then a double.
            RosterEntry fBuddy = new RosterEntry((int)fRow[StringTable.Resolve(-1508940775)], (int)fRow[StringTable.Resolve(-1508940791)],
                App.ParseBool(fRow[StringTable.Resolve(-1508940684)].ToString()), (double)fRow[StringTable.Resolve(-1508940703)]);
            if (fBuddy.HasExpired())
            {
                // Each expired row gets its own pooled session and delete query.
                using (DbSession fDb = App.GetDbPoolService().Acquire())
                    fDb.ExecuteQuery(StringTable.Resolve(-1508940721) + ownerId + StringTable.Resolve(-1508940386) + fBuddy.Id + StringTable.Resolve(-1508944519));
                continue;
            }
            lock (entries) entries.Add(fBuddy);
        }
    }

    public void AddEntry(int pEntryId, int pDuration)
    {
        // No duplicate check is made, so adding an existing id creates a second entry, and
        // FindEntry returns whichever comes first in the list.
        using (DbSession fDb = App.GetDbPoolService().Acquire())
            fDb.ExecuteQuery(StringTable.Resolve(-1508940416) + ownerId + StringTable.Resolve(-1508945590) + pEntryId + StringTable.Resolve(-1508945590) + pDuration + StringTable.Resolve(-1508940517));

        // New entries start with the flag false and the double 0.
        lock (entries) entries.Add(new RosterEntry(pEntryId, pDuration, false, 0d));

        // GetResponse() is reset and filled in place before SendResponse() sends it, so these four
        // calls must stay in this order.
        GetOwnerSession().GetHandler().GetResponse().Reset(461u);
        GetOwnerSession().GetHandler().GetResponse().WriteInt(pEntryId);
        GetOwnerSession().GetHandler().GetResponse().WriteInt(pDuration);
        GetOwnerSession().GetHandler().SendResponse();
    }

    /// <summary>
    /// Only online entries for which HasExpired() is true are removed. Any other entry returns
    /// without a change.
    /// </summary>
    public void RemoveEntry(int pEntryId)
    {
        // Only entries with Active set are searched.
        RosterEntry fBuddy = FindEntry(pEntryId, true);
        if (fBuddy == null || !fBuddy.HasExpired())
            return;

        using (DbSession fDb = App.GetDbPoolService().Acquire())
            fDb.ExecuteQuery(StringTable.Resolve(-1508940721) + ownerId + StringTable.Resolve(-1508940386) + pEntryId + StringTable.Resolve(-1508940534));

        lock (entries) entries.Remove(fBuddy);

        // Sent only after the row is deleted and the entry is removed from the list.
        GetOwnerSession().GetHandler().GetResponse().Reset(463u);
        GetOwnerSession().GetHandler().GetResponse().WriteInt(pEntryId);
        GetOwnerSession().GetHandler().SendResponse();

        // Any current selection is cleared, even when it was a different entry. SelectEntry(-1)
        // passes HasEntry's -1 rule and broadcasts -1.
        if (SelectedEntryId >= 0)
            SelectEntry(-1);
    }

    public void SelectEntry(int pEntryId)
    {
        // If the entry, the zone or the owner's unit is missing, SelectedEntryId keeps its old
        // value and nothing is sent.
        if (!HasEntry(pEntryId, true))
            return;

        Zone fZone = GetZone();
        if (fZone == null)
            return;

        UnitState fUnit = fZone.GetUnit(GetOwnerSession().GetCharacter().ItemId);
        if (fUnit == null)
            return;

        SelectedEntryId = pEntryId;

        // Sends the owner's unit slot and the entry id to everyone in the zone.
        PacketWriter fPacket = new PacketWriter(485);
        fPacket.WriteInt(fUnit.Slot);
        fPacket.WriteInt(pEntryId);
        fZone.SendToAll(fPacket);
    }

    /// <summary>
    /// Skips missing entries, entries for which HasExpired() is true, and entries with Active set.
    /// It stamps the current App.GetTimestamp() value, calls Activate() and sends packet 462.
    /// </summary>
    public void ActivateEntry(int pEntryId)
    {
        RosterEntry fBuddy = FindEntry(pEntryId, false);
        if (fBuddy == null || fBuddy.HasExpired() || fBuddy.Active)
            return;

        // The database is stamped with the current timestamp before Activate changes the entry in
        // memory.
        using (DbSession fDb = App.GetDbPoolService().Acquire())
            fDb.ExecuteQuery(StringTable.Resolve(-1508940445) + App.GetTimestamp() + StringTable.Resolve(-1508934796) + ownerId + StringTable.Resolve(-1508940386) + pEntryId + StringTable.Resolve(-1508944519));

        fBuddy.Activate();

        GetOwnerSession().GetHandler().GetResponse().Reset(462u);
        GetOwnerSession().GetHandler().GetResponse().WriteInt(fBuddy.Id);
        GetOwnerSession().GetHandler().GetResponse().WriteInt(fBuddy.Duration);
        GetOwnerSession().GetHandler().SendResponse();
    }

    /// <summary>
    /// -1 always counts as present. With pActiveOnly set, only entries with Active set are considered.
    /// </summary>
    public bool HasEntry(int pEntryId, bool pActiveOnly)
    {
        // This rule is what lets SelectEntry(-1) pass and clear the selection.
        if (pEntryId == -1)
            return true;

        bool fLock = false;
        System.Collections.Generic.List<RosterEntry> fPending = entries;
        try
        {
            System.Threading.Monitor.Enter(fPending = entries, ref fLock);
            foreach (RosterEntry fBuddies in entries)
            {
                if (pActiveOnly && !fBuddies.Active)
                    continue;

                // An expired entry never matches, even with the right id.
                if (!fBuddies.HasExpired() && fBuddies.Id == pEntryId)
                {
                    return true;
                }
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return false;
    }

    /// <summary>
    /// Unlike HasEntry, this does not exclude entries for which HasExpired() is true, and -1 gets
    /// no special case.
    /// </summary>
    public RosterEntry FindEntry(int pEntryId, bool pActiveOnly)
    {
        // Returns the first match in list order. Returning from inside try still runs finally, so
        // the lock is released.
        bool fLock = false;
        System.Collections.Generic.List<RosterEntry> fPending = entries;
        try
        {
            System.Threading.Monitor.Enter(fPending = entries, ref fLock);
            foreach (RosterEntry fBuddies in entries)
            {
                if (pActiveOnly && !fBuddies.Active)
                    continue;

                if (fBuddies.Id == pEntryId)
                {
                    return fBuddies;
                }
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return null;
    }

    public PacketWriter BuildSnapshotPacket()
    {
        PacketWriter fBuddyList = new PacketWriter(460);

        bool fLock = false;
        System.Collections.Generic.List<RosterEntry> fPending = entries;
        try
        {
            System.Threading.Monitor.Enter(fPending = entries, ref fLock);
            // The count is written inside the lock so it matches the number of entries written
            // after it.
            fBuddyList.WriteInt(EntryCount());
            foreach (RosterEntry fBuddy in entries)
            {
                fBuddyList.WriteInt(fBuddy.Id);
                fBuddyList.WriteInt(fBuddy.Duration);
                // The wire flag is the inverse of Active.
                fBuddyList.WriteBool(!fBuddy.Active);
                fBuddyList.WriteInt(fBuddy.GetTimeLeft());
            }
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
        return fBuddyList;
    }

    public void RemoveExpiredEntries()
    {
        bool fLock = false;
        System.Collections.Generic.List<int> fExpiredIds;
        System.Collections.Generic.List<RosterEntry> fPending = entries;
        try
        {
            System.Threading.Monitor.Enter(fPending = entries, ref fLock);

            // Ids are collected first because removing from entries while iterating over it would
            // throw InvalidOperationException.
            fExpiredIds = new System.Collections.Generic.List<int>();
            foreach (RosterEntry fBuddy in entries)
            {
                if (fBuddy.HasExpired())
                    fExpiredIds.Add(fBuddy.Id);
            }

            foreach (int fEntryId in fExpiredIds)
                RemoveEntry(fEntryId);
        }
        finally
        {
            if (fLock)
                System.Threading.Monitor.Exit(fPending);
        }
    }

    private Session GetOwnerSession()
    {
        // Finds the session whose character id equals ownerId.
        return App.GetHost().GetSessionRegistry().FindSessionByCharacterId(ownerId);
    }

    private Zone GetZone()
    {
        // Resolves the zone from the owner's character's ActiveZoneId through the entity cache.
        return App.GetHost().GetEntityCache().FindById(GetOwnerSession().GetCharacter().ActiveZoneId);
    }
}
