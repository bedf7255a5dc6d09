/*
 * Holds one record's loaded fields together with four sub-registries (buffs, inventory, clusters,
 * roster), each created with ItemId. RefreshAll fills them and four id or tag lists from the
 * database. The session is not stored: it is looked up by ItemId whenever a packet or notice must
 * go out. Zone presence is kept in ActiveZoneId, which ActivateZone and DeactivateZone write to
 * the database and then push to any open report. Close runs only once, tracked by IsClosed, and
 * afterwards the report and buff registry are released.
 */
using System;
using System.Collections.Generic;
using System.Data;

internal sealed class ItemRecord
{
    public uint ItemId;
    public string ItemName;
    public string Category;
    public string Subcategory;
    public uint PermissionLevel;
    public string Region;
    public string NameKey;
    public string CategoryKey;
    public int Level;
    public int Rank;
    public double Rating;
    public bool IsPaused;
    public int MinValue;
    public int MaxValue;
    public int Step;
    public uint CurrentZoneId;
    public bool IsInZone;
    /// <summary>
    /// Zero means the record is in no zone. IsActive and GetActiveZone both test this value.
    /// </summary>
    public uint ActiveZoneId;
    public uint ParentId;
    public bool IsDirty;
    public uint LastSeenId;
    public string Email;
    public string Phone;
    public string DisplayName;

    public List<uint> ZoneIds;
    public List<uint> PageIds;
    public List<string> Tags;
    public Dictionary<uint, int> Counts;
    public List<uint> Pending;

    /// <summary>
    /// Set to null by Close, so GetBuffs returns null after Close.
    /// </summary>
    private BuffRegistry buffs;
    /// <summary>
    /// Stays null until OpenReport creates it, and Close sets it back to null.
    /// </summary>
    private ItemReport report;
    private InventoryList inventory;
    private ClusterRegistry clusters;
    private RosterManager roster;

    public int Bonus;
    public bool IsLoaded;
    public bool IsClosed;
    public bool IsLocked;
    public bool IsVisible;
    public bool IsEnabled;

    /// <summary>
    /// The key strings are lowercased here, so callers comparing against NameKey or CategoryKey
    /// must use lowercase. The report stays null, and the zone fields start at zero.
    /// </summary>
    public ItemRecord(uint itemId, string itemName, string category, string subcategory, uint permissionLevel, string region, string nameKey, string categoryKey, int level, int rank, double rating, bool isPaused, uint parentId, int minValue, int maxValue, int step, int bonus, bool isVisible, bool isEnabled)
    {
        ItemId = itemId;
        ItemName = itemName;
        Category = category;
        Subcategory = subcategory;
        PermissionLevel = permissionLevel;
        Region = region;
        // ToLower needs both nameKey and categoryKey to be non-null. Otherwise the constructor
        // throws before the sub-registries exist.
        NameKey = nameKey.ToLower();
        CategoryKey = categoryKey.ToLower();
        Level = level;
        Rank = rank;
        Rating = rating;
        IsPaused = isPaused;
        CurrentZoneId = 0;
        IsInZone = false;
        ActiveZoneId = 0;
        ParentId = parentId;

        ZoneIds = new List<uint>();
        PageIds = new List<uint>();
        Tags = new List<string>();
        Counts = new Dictionary<uint, int>();
        Pending = new List<uint>();

        MinValue = minValue;
        MaxValue = maxValue;
        Step = step;
        Bonus = bonus;
        IsLocked = false;
        IsVisible = isVisible;
        IsEnabled = isEnabled;
        IsDirty = false;
        LastSeenId = 0;

        // Each sub-registry receives ItemId as its own key. Clusters, for example, uses it as
        // RegistryId and finds its owner session by that id.
        buffs = new BuffRegistry(itemId);
        inventory = new InventoryList(itemId);
        clusters = new ClusterRegistry(itemId);
        roster = new RosterManager(itemId);

        IsLoaded = false;
        IsClosed = false;

        // Construction is logged at Info level with the item name followed by a fixed suffix.
        App.GetLoggingService().LogEvent(itemName + StringTable.Resolve(-1508962419), LogLevel.Info);
    }

    /// <summary>
    /// ActiveZoneId is unsigned, so the test against 1 means non-zero.
    /// </summary>
    public bool IsActive()
    {
        if (ActiveZoneId >= 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when ActiveZoneId is zero. Otherwise the entity cache lookup decides the
    /// result.
    /// </summary>
    public Zone GetActiveZone()
    {
        if (ActiveZoneId <= 0)
        {
            return null;
        }
        return App.GetHost().GetEntityCache().FindById(ActiveZoneId);
    }

    /// <summary>
    /// Each loader replaces its own data from the database. Clusters.Reload rebuilds both its unit
    /// and group lists.
    /// </summary>
    public void RefreshAll()
    {
        buffs.LoadFromDatabase();
        inventory.Load();
        clusters.Reload();
        roster.Load();
        LoadCounts();
        LoadZoneIds();
        LoadPageIds();
        LoadTags();
    }

    /// <summary>
    /// Returns true as soon as either the permission level reaches the right or one of the current
    /// buffs carries it. For example, a level below the right plus one matching buff name still
    /// gives true.
    /// </summary>
    public bool HasRight(string right)
    {
        if (App.GetHost().GetItemCatalog().IsLevelReached(PermissionLevel, right))
        {
            return true;
        }

        foreach (string buffName in GetBuffs().GetBuffNames())
        {
            if (App.GetHost().GetItemCatalog().HasValue(buffName, right))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cleared first, so a read that returns no table leaves the list empty. Each row's column is
    /// unboxed to uint.
    /// </summary>
    public void LoadZoneIds()
    {
        ZoneIds.Clear();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable(StringTable.Resolve(-1508962309) + ItemId + StringTable.Resolve(-1508942356));
        }
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow dataRow in dataTable.Rows)
        {
            ZoneIds.Add((uint)dataRow[StringTable.Resolve(-1508947389)]);
        }
    }

    public void LoadPageIds()
    {
        PageIds.Clear();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable(StringTable.Resolve(-1508962500) + ItemId + StringTable.Resolve(-1508942356));
        }
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow dataRow in dataTable.Rows)
        {
            PageIds.Add((uint)dataRow[StringTable.Resolve(-1508962559)]);
        }
    }

    public void LoadTags()
    {
        Tags.Clear();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable(StringTable.Resolve(-1508962447) + ItemId + StringTable.Resolve(-1508942356));
        }
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow dataRow in dataTable.Rows)
        {
            Tags.Add((string)dataRow[StringTable.Resolve(-1508962493)]);
        }
        // Every load that yields five or more tags reports one unit of progress for job 7 to the
        // session. Reloading therefore reports again.
        if (Tags.Count >= 5)
        {
            App.GetHost().GetJobs().AddProgress(GetSession(), 7u, 1);
        }
    }

    public void LoadCounts()
    {
        Counts.Clear();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable(StringTable.Resolve(-1508964171) + ItemId + StringTable.Resolve(-1508942356));
        }
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow dataRow in dataTable.Rows)
        {
            // Dictionary.Add throws ArgumentException on a repeated key. Rows must have unique
            // keys, or Counts ends up partly filled.
            Counts.Add((uint)dataRow[StringTable.Resolve(-1508964126)], (int)dataRow[StringTable.Resolve(-1508964151)]);
        }
    }

    /// <summary>
    /// Repeated calls return at once because IsClosed is checked first.
    /// </summary>
    public void Close()
    {
        if (IsClosed)
        {
            return;
        }
        App.GetLoggingService().LogEvent(ItemName + StringTable.Resolve(-1508964303), LogLevel.Info);
        // IsClosed is set before the database write and the zone removal, so a nested call during
        // those steps returns early.
        IsClosed = true;
        var dateTime = DateTime.Now;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.ExecuteQuery(StringTable.Resolve(-1508964322) +
                                   dateTime.ToString() +
                                   StringTable.Resolve(-1508964233) +
                                   ItemId +
                                   StringTable.Resolve(-1508944519));
        }
        if (IsActive())
        {
            // The zone is fetched again from the cache by ActiveZoneId, and this record's session
            // is removed from it with both flags false.
            App.GetHost().GetEntityCache().FindById(ActiveZoneId).RemoveSession(GetSession(), false, false);
        }
        if (report != null)
        {
            // IsUpdated is set and a forced refresh runs before the report is dropped, so its
            // final state is pushed once.
            report.IsUpdated = true;
            report.Refresh(true);
            report = null;
        }
        if (buffs != null)
        {
            // The buffs are cleared before the reference is dropped. From then on GetBuffs returns
            // null.
            buffs.ClearBuffs();
            buffs = null;
        }
    }

    /// <summary>
    /// The database row is written before ActiveZoneId changes. An open report is refreshed without
    /// force and then sees the new zone.
    /// </summary>
    public void ActivateZone(uint zoneId)
    {
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.ExecuteQuery(StringTable.Resolve(-1508964272) +
                                   ItemId +
                                   StringTable.Resolve(-1508945590) +
                                   zoneId +
                                   StringTable.Resolve(-1508945590) +
                                   App.GetTimestamp() +
                                   StringTable.Resolve(-1508963861) +
                                   DateTime.Now.Hour +
                                   StringTable.Resolve(-1508945590) +
                                   DateTime.Now.Minute +
                                   StringTable.Resolve(-1508945239));
        }
        ActiveZoneId = zoneId;
        if (report != null)
        {
            report.Refresh(false);
        }
    }

    public void DeactivateZone()
    {
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dbSession.ExecuteQuery(StringTable.Resolve(-1508963879) +
                                   App.GetTimestamp() +
                                   StringTable.Resolve(-1508964059) +
                                   ActiveZoneId +
                                   StringTable.Resolve(-1508942460) +
                                   ItemId +
                                   StringTable.Resolve(-1508964081));
        }
        ActiveZoneId = 0;
        if (report != null)
        {
            report.Refresh(false);
        }
    }

    /// <summary>
    /// Only one report exists at a time. The two packets go out after both loads, and a forced
    /// refresh follows.
    /// </summary>
    public void OpenReport()
    {
        if (GetReport() != null)
        {
            return;
        }
        report = new ItemReport(ItemId);
        report.Load();
        report.LoadPendingAccounts();
        GetSession().Send(report.GetEntriesPacket());
        GetSession().Send(report.GetPendingPacket());
        report.Refresh(true);
    }

    /// <summary>
    /// The client response is always sent. The Level value is written to the database only when
    /// save is true.
    /// </summary>
    public void ApplyLevel(bool save)
    {
        GetSession().GetHandler().GetResponse().Reset(6u);
        GetSession().GetHandler().GetResponse().WriteSeparatedString(Level + StringTable.Resolve(-1508964003));
        GetSession().GetHandler().SendResponse();
        if (save)
        {
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.ExecuteQuery(StringTable.Resolve(-1508964012) +
                                       Level +
                                       StringTable.Resolve(-1508945216) +
                                       ItemId +
                                       StringTable.Resolve(-1508944519));
            }
        }
    }

    public void ApplyDefaultBonus(bool save)
    {
        ApplyBonus(save, 0);
    }

    /// <summary>
    /// Rank and amount go to the client, but only Rank and Rating are saved. The amount is never
    /// stored. ApplyDefaultBonus passes 0 as the amount.
    /// </summary>
    public void ApplyBonus(bool save, int amount)
    {
        GetSession().GetHandler().GetResponse().Reset(438u);
        GetSession().GetHandler().GetResponse().WriteInt(Rank);
        GetSession().GetHandler().GetResponse().WriteInt(amount);
        GetSession().GetHandler().SendResponse();
        if (save)
        {
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.ExecuteQuery(StringTable.Resolve(-1508963663) +
                                       Rank +
                                       StringTable.Resolve(-1508963702) +
                                       Rating +
                                       StringTable.Resolve(-1508945216) +
                                       ItemId +
                                       StringTable.Resolve(-1508944519));
            }
        }
    }

    /// <summary>
    /// The notice goes out only on a real change of state, so calling Pause while already paused
    /// does nothing. Resume follows the same rule.
    /// </summary>
    public void Pause()
    {
        if (!IsPaused)
        {
            GetSession().SendNotice(StringTable.Resolve(-1508963614));
            IsPaused = true;
        }
    }

    public void Resume()
    {
        if (IsPaused)
        {
            GetSession().SendNotice(StringTable.Resolve(-1508963785));
            IsPaused = false;
        }
    }

    /// <summary>
    /// Each call looks the session up by ItemId as a character id. GetConnection and every send in
    /// this class go through it.
    /// </summary>
    private Session GetSession()
    {
        return App.GetHost().GetSessionRegistry().FindSessionByCharacterId(ItemId);
    }

    public ClientSession GetConnection()
    {
        return GetSession().GetConnection();
    }

    /// <summary>
    /// Equivalent to HasRight with the literal right name, so both the level check and the buff
    /// check apply.
    /// </summary>
    public bool HasAdminRights()
    {
        return HasRight("admin");
    }

    public BuffRegistry GetBuffs()
    {
        return buffs;
    }

    public ItemReport GetReport()
    {
        return report;
    }

    public InventoryList GetInventory()
    {
        return inventory;
    }

    public ClusterRegistry GetClusters()
    {
        return clusters;
    }

    public RosterManager GetRoster()
    {
        return roster;
    }
}
