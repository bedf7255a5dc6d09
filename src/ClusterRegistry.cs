/*
 * Keeps two in-memory lists for one registry id: spawned units and group entries. Each list
 * mirrors rows in the database, and changes go out to the session whose character id equals
 * RegistryId. Reload fills both lists from two table reads, and every later add or remove updates
 * the list, runs a query and usually sends a packet to that session. Each list is guarded by
 * locking on the list object itself, so readers and writers of the same list do not interleave.
 * The Clear and Refresh methods always go through Reload, so both lists are rebuilt even when only
 * one kind was cleared.
 */
using System;
using System.Collections.Generic;
using System.Data;

internal sealed class ClusterRegistry
{
    /// <summary>
    /// Lock on this list before reading or changing it. Reload, Find, Add, Remove and BuildSnapshot
    /// all take this lock.
    /// </summary>
    private List<SpawnedEntity> units;
    private List<GroupEntry> groups;
    public uint RegistryId;

    /// <summary>
    /// Both lists start empty. Nothing is read from the database until Reload or a Refresh with
    /// reload set to true is called.
    /// </summary>
    public ClusterRegistry(uint registryId)
    {
        RegistryId = registryId;
        units = new List<SpawnedEntity>();
        groups = new List<GroupEntry>();
    }

    public int GetUnitCount()
    {
        return units.Count;
    }

    public int GetGroupCount()
    {
        return groups.Count;
    }

    /// <summary>
    /// Deletes the unit rows bound to RegistryId, then calls RefreshUnits(true). That calls Reload,
    /// which rebuilds the group list as well, and then sends the refresh response to the owner.
    /// </summary>
    public void ClearUnits()
    {
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter(StringTable.Resolve(-1508943128), RegistryId);
            dbSession.ExecuteQuery(StringTable.Resolve(-1508963830));
        }
        RefreshUnits(true);
    }

    /// <summary>
    /// Deletes the group rows for RegistryId, then reloads both lists and sends the owner a full
    /// group snapshot built from the reloaded groups.
    /// </summary>
    public void ClearGroups()
    {
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter(StringTable.Resolve(-1508943128), RegistryId);
            dbSession.ExecuteQuery(StringTable.Resolve(-1508963759));
        }
        RefreshGroups(true);
    }

    /// <summary>
    /// Rebuilds units and then groups, each under its own lock. The two locks are never held
    /// together.
    /// </summary>
    public void Reload()
    {
        lock (units)
        {
            // The list is cleared before the read. If the read returns no table, the list stays
            // empty instead of keeping stale entries.
            units.Clear();
            DataTable table = null;
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.AddParameter(StringTable.Resolve(-1508943128), RegistryId);
                table = dbSession.ReadTable(StringTable.Resolve(-1508963443));
            }
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // The columns are unboxed straight to uint and string. A column whose stored
                    // type differs from these, for example a signed int, throws
                    // InvalidCastException, and the units list is left partly filled.
                    units.Add(new SpawnedEntity((uint)row[StringTable.Resolve(-1508946189)], (uint)row[StringTable.Resolve(-1508946198)], (string)row[StringTable.Resolve(-1508944199)]));
                }
            }
        }

        lock (groups)
        {
            groups.Clear();
            DataTable table = null;
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.AddParameter(StringTable.Resolve(-1508943128), RegistryId);
                table = dbSession.ReadTable(StringTable.Resolve(-1508963392));
            }
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // The group directory builds each GroupEntry from its row. This class only
                    // collects the results.
                    groups.Add(App.GetHost().GetGuildDirectory().CreateGroup(row));
                }
            }
        }
    }

    /// <summary>
    /// The response is reset with packet id 101 and sent with no unit data written after the id.
    /// </summary>
    public void RefreshUnits(bool reload)
    {
        if (reload)
        {
            Reload();
        }
        GetOwner().GetHandler().GetResponse().Reset(101u);
        GetOwner().GetHandler().SendResponse();
    }

    /// <summary>
    /// Sends the group snapshot from BuildGroupSnapshot to the owner, after an optional full
    /// Reload.
    /// </summary>
    public void RefreshGroups(bool reload)
    {
        if (reload)
        {
            Reload();
        }
        GetOwner().Send(BuildGroupSnapshot());
    }

    /// <summary>
    /// Linear scan under the groups lock. It returns the first entry with a matching Id, or null
    /// when none matches.
    /// </summary>
    public GroupEntry FindGroup(uint groupId)
    {
        lock (groups)
        {
            foreach (GroupEntry group in groups)
            {
                if (group.Id == groupId)
                {
                    return group;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan under the units lock. It returns the first unit with a matching InstanceId, or
    /// null when none matches.
    /// </summary>
    public SpawnedEntity FindUnit(uint instanceId)
    {
        lock (units)
        {
            foreach (SpawnedEntity unit in units)
            {
                if (unit.InstanceId == instanceId)
                {
                    return unit;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Adds the unit to memory and inserts its row while still holding the units lock. The name is
    /// bound as a query parameter, and the three ids are concatenated into the query text.
    /// </summary>
    public void AddUnit(uint instanceId, uint templateId, string name)
    {
        lock (units)
        {
            units.Add(new SpawnedEntity(instanceId, templateId, name));
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.AddParameter(StringTable.Resolve(-1508944199), name);
                dbSession.ExecuteQuery(StringTable.Resolve(-1508943852) +
                                       instanceId +
                                       StringTable.Resolve(-1508945590) +
                                       RegistryId +
                                       StringTable.Resolve(-1508945590) +
                                       templateId +
                                       StringTable.Resolve(-1508949887));
            }
        }
    }

    /// <summary>
    /// Nothing checks whether a group with the same Id is already present. A duplicate is added
    /// again, and FindGroup returns the earlier one.
    /// </summary>
    public void AddGroup(GroupEntry group)
    {
        // A null group is ignored.
        if (group == null)
        {
            return;
        }
        // IsNew is cleared before the group becomes visible in the list and before it is
        // serialized for the owner.
        group.IsNew = false;
        lock (groups) groups.Add(group);
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter(StringTable.Resolve(-1508963463), group.Id);
            dbSession.ExecuteQuery(StringTable.Resolve(-1508963475));
        }
        // Packet 603 carries only this one group, unlike the full list that BuildGroupSnapshot
        // sends.
        PacketWriter packet = new PacketWriter(603u);
        group.Serialize(packet);
        GetOwner().Send(packet);
    }

    /// <summary>
    /// Removes only the first group whose Id matches. The owner is notified with packet 604 only
    /// when a group was actually removed.
    /// </summary>
    public bool TryRemoveGroup(uint groupId)
    {
        lock (groups)
        {
            foreach (GroupEntry group in groups)
            {
                if (group.Id == groupId)
                {
                    // Returning right after Remove keeps the foreach from calling MoveNext on a
                    // list it has just changed. List's enumerator would throw
                    // InvalidOperationException there.
                    groups.Remove(group);
                    PacketWriter packet = new PacketWriter(604u);
                    packet.WriteUInt(groupId);
                    GetOwner().Send(packet);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The database delete runs only when the group was found in memory. A group that is not loaded
    /// keeps its row.
    /// </summary>
    public void DeleteGroup(uint groupId, uint ownerId)
    {
        if (TryRemoveGroup(groupId))
        {
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.AddParameter(StringTable.Resolve(-1508946632), ownerId);
                dbSession.AddParameter(StringTable.Resolve(-1508943188), groupId);
                dbSession.ExecuteQuery(StringTable.Resolve(-1508952933));
            }
        }
    }

    /// <summary>
    /// The response with the instance id is sent before the unit leaves the list. It is sent even
    /// if no such unit exists.
    /// </summary>
    public void RemoveUnit(uint instanceId)
    {
        GetOwner().GetHandler().GetResponse().Reset(99u);
        GetOwner().GetHandler().GetResponse().WriteUInt(instanceId);
        GetOwner().GetHandler().SendResponse();
        lock (units)
        {
            // FindUnit takes the units lock again on the same thread, which Monitor allows. When
            // it returns null, Remove changes nothing, yet the delete query still runs.
            units.Remove(FindUnit(instanceId));
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.ExecuteQuery(StringTable.Resolve(-1508953025) + instanceId + StringTable.Resolve(-1508944519));
            }
        }
    }

    /// <summary>
    /// The unit count is written both before and after the unit data. Both counts are read under
    /// the same lock, so they are always equal.
    /// </summary>
    public PacketWriter BuildSnapshot()
    {
        PacketWriter packet = new PacketWriter(140u);
        lock (units)
        {
            packet.WriteInt(GetUnitCount());
            foreach (SpawnedEntity unit in units)
            {
                unit.WriteSpawnData(packet, true);
            }
            packet.WriteInt(GetUnitCount());
        }
        return packet;
    }

    /// <summary>
    /// Writes the group count followed by each serialized group, all under one lock so the count
    /// matches the entries written.
    /// </summary>
    public PacketWriter BuildGroupSnapshot()
    {
        PacketWriter packet = new PacketWriter(600u);
        lock (groups)
        {
            packet.WriteInt(groups.Count);
            foreach (GroupEntry group in groups)
            {
                group.Serialize(packet);
            }
        }
        return packet;
    }

    /// <summary>
    /// Looks the owner up each time by RegistryId as a character id. The session is not cached
    /// here.
    /// </summary>
    private Session GetOwner()
    {
        return App.GetHost().GetSessionRegistry().FindSessionByCharacterId(RegistryId);
    }
}
