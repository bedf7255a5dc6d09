/*
 * Keeps live Zone objects in a dictionary and setting definitions read from the database, and runs
 * a background thread that drives the zones. Each pass of that thread ticks every zone with
 * IsTicking set, then removes the ids queued by MarkForRemoval, then applies the PendingUpdates
 * queued by EnqueueUpdate. Callers on other threads only add to those queues, so removals and
 * updates run on the maintenance thread after the tick pass. LoadEntity returns an EntityRecord
 * copied from a live Zone or read from a database row, and RegisterEntity builds the Zone from
 * that record.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;

sealed class EntityCache
{
    /// <summary>
    /// Guarded by locking the dictionary itself, which the tick pass, FindById, RegisterEntity and
    /// RemoveEntity all do.
    /// </summary>
    Dictionary<uint, Zone> entities;
    Dictionary<string, SettingDefinition> settings;
    /// <summary>
    /// Filled under its own lock by EnqueueUpdate, then drained and cleared by the maintenance loop
    /// on each pass.
    /// </summary>
    List<PendingUpdate> pendingUpdates;

    Thread maintenanceThread;

    public readonly int MaxLevel = 15;

    /// <summary>
    /// Ids waiting to be removed on the maintenance thread; MarkForRemoval fills it and each pass
    /// empties it.
    /// </summary>
    List<uint> removalQueue;
    public EntityCache()
    {
        entities = new Dictionary<uint, Zone>();
        settings = new Dictionary<string, SettingDefinition>();
        pendingUpdates = new List<PendingUpdate>();
        // The thread is started by the constructor, so the maintenance loop runs as soon as a
        // cache exists.
        maintenanceThread = new Thread(new ThreadStart(this.RunMaintenanceLoop));
        maintenanceThread.Name = StringTable.Resolve(-1508952666);
        maintenanceThread.Priority = ThreadPriority.AboveNormal;
        maintenanceThread.Start();

        removalQueue = new List<uint>();

    }
    public int CountEntries()
    {
        return entities.Count;
    }
    public void EnqueueUpdate(PendingUpdate update)
    {
        lock (pendingUpdates)
        {
            pendingUpdates.Add(update);
        }
    }
    /// <summary>
    /// A type of zero or less returns every object that has Category set; objects whose Category is
    /// null are never returned.
    /// </summary>
    public List<Zone> FindByType(int type)
    {
        List<Zone> zones = new List<Zone>();
        
        //Search all Worldobjects and return ones with type=ObjectType
        lock (entities)
        {
            foreach (Zone zone in entities.Values)
            {
                if (zone.Category != null)
                {
                    // A positive type keeps only matching ids; for example, type 3 keeps zones
                    // whose Category.Id is 3.
                    if (type > 0 && zone.Category.Id != type)
                        continue;
                    zones.Add(zone);
                }
            }
        }

        return zones;
    }
    public void RunMaintenanceLoop()
    {
        // The first pass waits five seconds after the thread starts.
        Thread.Sleep(5000);
        while (true)
        {
            DateTime passStart = DateTime.Now;
            try
            {
                //Tick all objects which should be ticked
                lock (entities)
                {
                    foreach (KeyValuePair<uint, Zone> entry in entities)
                    {
                        Zone zone = entry.Value;
                        // MarkForRemoval clears IsTicking, so objects waiting in the removal queue
                        // stop being ticked before they are removed.
                        if (zone.IsTicking)
                        {
                            zone.Tick();
                        }
                    }
                }
                // The removalQueue lock is taken first and RemoveEntity then takes the entities
                // lock; MarkForRemoval takes them in the same order, which must be kept.
                lock (removalQueue)
                {
                    foreach (uint zoneId in removalQueue)
                    {
                        RemoveEntity(zoneId);
                    }
                    removalQueue.Clear();
                }
                // Updates run after removals, so a pass never applies an update before the
                // removals it queued behind.
                lock (pendingUpdates)
                {
                    foreach (PendingUpdate update in pendingUpdates)
                    {
                        update.Apply();
                    }
                    pendingUpdates.Clear();
                }
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException is caught and logged; because Clear is then
                // skipped, a queue's entries are processed again on the next pass, and other
                // exceptions end the loop.
                App.GetLoggingService().LogEvent(StringTable.Resolve(-1508952688), LogLevel.Error);
            }
            finally
            {
                // Each pass is paced to about 500 ms; for example, a pass of 120 ms sleeps 380 ms,
                // and a pass over 500 ms sleeps 0.
                double sleepMs = 500.0 - (DateTime.Now - passStart).TotalMilliseconds;
                if (sleepMs < 0.0)
                    sleepMs = 0.0;
                if (sleepMs > 500.0)
                    sleepMs = 500.0;
                Thread.Sleep((int)Math.Floor(sleepMs));
            }
        }
    }
    /// <summary>
    /// The dictionary is cleared before the read, so a null table leaves no settings; Add throws on
    /// a duplicate name.
    /// </summary>
    public void LoadSettings()
    {
        DataTable dataTable = null;
        settings.Clear();

        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable(StringTable.Resolve(-1508952603));
        }

        if (dataTable == null)
            return;

        foreach (DataRow dataRow in dataTable.Rows)
        {
            // The first column is both the key and the first constructor argument, and each cast
            // throws if a column holds another type or DBNull.
            settings.Add((string)dataRow[StringTable.Resolve(-1508946189)], new SettingDefinition((string)dataRow[StringTable.Resolve(-1508946189)], (int)dataRow[StringTable.Resolve(-1508952827)], (int)dataRow[StringTable.Resolve(-1508952712)], (double)dataRow[StringTable.Resolve(-1508952721)], (int)dataRow[StringTable.Resolve(-1508952734)], (string)dataRow[StringTable.Resolve(-1508952749)], (string)dataRow[StringTable.Resolve(-1508952765)], App.ParseBool(dataRow[StringTable.Resolve(-1508939468)].ToString())));
        }

    }
    /// <summary>
    /// Returns null for an unknown key instead of throwing.
    /// </summary>
    public SettingDefinition GetSettings(string key)
    {
        if (settings.ContainsKey(key))
            return settings[key];
        return null;
    }
    /// <summary>
    /// A found record is loaded twice, once for the test and once for the result; an unknown id
    /// gets a blank record with only its id set.
    /// </summary>
    public EntityRecord GetOrLoad(uint objectGuid)
    {
        if (this.LoadEntity(objectGuid) != null)
            return this.LoadEntity(objectGuid);

        EntityRecord gObject = new EntityRecord();
        gObject.SetId(objectGuid);
        return gObject;
    }
    /// <summary>
    /// A live zone wins over the database, and null is returned only when neither has the id.
    /// </summary>
    public EntityRecord LoadEntity(uint objectGuid)
    {
        EntityRecord gObject = new EntityRecord();
        if (Contains(objectGuid))
        {
            gObject.CopyFromZone(FindById(objectGuid));
        }
        else
        {
            DataRow dataRow = null;
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dataRow = dbSession.ReadDataRow(StringTable.Resolve(-1508952404) + objectGuid + StringTable.Resolve(-1508944519));
            }

            if (dataRow == null)
                return null;

            gObject.LoadFromRow(dataRow);
        }
        return gObject;
    }
    public bool Contains(uint objectGuid)
    {
        if (FindById(objectGuid) != null)
            return true;
        return false;
    }
    /// <summary>
    /// Does nothing when the id is already live or has no record.
    /// </summary>
    public void RegisterEntity(uint objectGuid)
    {
        if (Contains(objectGuid))
            return;
        EntityRecord gObject = this.LoadEntity(objectGuid);
        if (gObject == null)
            return;
        Zone worldObject = new Zone(gObject.Id, gObject.Name, gObject.zx, gObject.zy, gObject.CategoryId, gObject.aac, gObject.aab, gObject.MaxUnits, gObject.aaf, gObject.TypeName, gObject.aah, gObject.aai, gObject.aaj, gObject.aak, gObject.aal, gObject.CreateMap(), gObject.aaa, gObject.aao, gObject.aap, gObject.aaq);
        lock (entities)
        {
            // Keyed by GetId(), while Contains and FindById compare GetId() too; Add throws if that
            // key is already present.
            entities.Add(worldObject.GetId(), worldObject);
        }

        // The category is assigned and ticking started only after the zone is in the dictionary.
        worldObject.AssignCategory();
        worldObject.StartTicking();
        App.GetLoggingService().LogEvent(StringTable.Resolve(-1508952443) + worldObject.GetName() + StringTable.Resolve(-1508952342) + objectGuid + StringTable.Resolve(-1508952360), LogLevel.Info);
    }
    /// <summary>
    /// IsTicking is cleared at once, so the next tick pass skips the zone while it waits for
    /// removal.
    /// </summary>
    public void MarkForRemoval(uint objectGuid)
    {
        if (!Contains(objectGuid))
            return;
        lock (removalQueue)
        {
            this.FindById(objectGuid).IsTicking = false;
            removalQueue.Add(objectGuid);
        }
    }
    /// <summary>
    /// Does nothing for an id that is not live.
    /// </summary>
    public void RemoveEntity(uint objectGuid)
    {
        Zone worldObject = this.FindById(objectGuid);
        if (worldObject == null)
            return;
        lock (entities)
        {
            // Unload() runs inside the lock so no tick reaches the object between teardown and
            // removal.
            worldObject.Unload();
            entities.Remove(objectGuid);
        }
        App.GetLoggingService().LogEvent(StringTable.Resolve(-1508952368) + worldObject.GetName() + StringTable.Resolve(-1508952342) + objectGuid + StringTable.Resolve(-1508952360), LogLevel.Info);
    }
    /// <summary>
    /// Linear scan over all objects comparing GetId(), not a key lookup.
    /// </summary>
    public Zone FindById(uint objectGuid)
    {
        lock (entities)
        {
            foreach (Zone current in entities.Values)
            {
                if (current.GetId() == objectGuid)
                    return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks the type against loaded settings, the restricted flag against the character's right,
    /// and the name length, sending a notice and returning null on the first failure.
    /// </summary>
    public EntityRecord CreateEntity(Session account, string objectName, string objectType)
    {
        objectName = App.RemoveControlChars(objectName);

        if (!settings.ContainsKey(objectType))
        {
            account.SendNotice(StringTable.Resolve(-1508952525));
            return null;
        }
        else if (settings[objectType].Restricted && !account.GetCharacter().HasRight(StringTable.Resolve(-1508952471)))
        {
            account.SendNotice(StringTable.Resolve(-1508952507));
            return null;
        }

        // Names shorter than 3 characters after App.RemoveControlChars are refused.
        if (objectName.Length < 3)
        {
            account.SendNotice(StringTable.Resolve(-1508952182));
            return null;
        }

        //save object in the database
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter(StringTable.Resolve(-1508944994), objectName);
            dbSession.AddParameter(StringTable.Resolve(-1508952102), objectType);
            dbSession.AddParameter(StringTable.Resolve(-1508935871), account.GetCharacter().ItemName);
            dbSession.ExecuteQuery(StringTable.Resolve(-1508952114));
        }

        //we have to read out ObjectGuid
        uint zoneId = 0;
        // The new id is read back by name and owner, and the unboxing cast requires that column to
        // arrive as uint.
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.AddParameter(StringTable.Resolve(-1508944994), objectName);
            dbSession.AddParameter(StringTable.Resolve(-1508935871), account.GetCharacter().ItemName);
            zoneId = (uint)dbSession.ReadDataRow(StringTable.Resolve(-1508952223))[0];
        }

        return LoadEntity(zoneId);
    }
}
