using System;
using System.Collections.Generic;

/// <summary>
/// A loaded zone: the values of its EntityRecord, the units in it keyed by UnitId and its open
/// trades. EntityCache ticks it while IsTicking is set; each tick moves, idles and stops the dances
/// of its units and then sends the status of every unit marked NeedsUpdate.
/// </summary>
internal sealed class Zone
{
    // Chat goes to the whole zone; this only limits which units turn toward a speaker and which
    // units a bot answers.
    public const int HearingRange = 8;

    public uint Id;
    public string Name;
    public string zx;
    public string zy;
    public int CategoryId;
    public int aaa;
    public int aab;
    public string aac;
    public int MaxUnits;
    public bool aaf;
    public string TypeName;
    public bool aah;
    public bool aai;
    public int aaj;
    public int aak;
    public string aal;
    public bool aao;
    public bool aap;
    public bool aaq;

    public ZoneCategory Category;
    public bool IsTicking;
    public Dictionary<uint, UnitState> Units;
    public List<TradeSession> Trades;

    private ZoneMap map;
    private int lastSlot;

    public Zone(uint id, string name, string zx, string zy, int categoryId, string aac, int aab, int maxUnits, bool aaf, string typeName, bool aah, bool aai, int aaj, int aak, string aal, ZoneMap map, int aaa, bool aao, bool aap, bool aaq)
    {
        this.Id = id;
        this.Name = name;
        this.zx = zx;
        this.zy = zy;
        this.CategoryId = categoryId;
        this.aac = aac;
        this.aab = aab;
        this.MaxUnits = maxUnits;
        this.aaf = aaf;
        this.TypeName = typeName;
        this.aah = aah;
        this.aai = aai;
        this.aaj = aaj;
        this.aak = aak;
        this.aal = aal;
        this.map = map;
        this.aaa = aaa;
        this.aao = aao;
        this.aap = aap;
        this.aaq = aaq;
        Category = null;
        IsTicking = false;
        Units = new Dictionary<uint, UnitState>();
        Trades = new List<TradeSession>();
        lastSlot = 0;
    }

    public uint GetId()
    {
        return Id;
    }

    public string GetName()
    {
        return Name;
    }

    public ZoneMap GetMap()
    {
        return map;
    }

    /// <summary>
    /// First step after the zone enters the cache: a positive CategoryId puts it in that category,
    /// so FindByType lists it.
    /// </summary>
    public void AssignCategory()
    {
        if (CategoryId > 0)
        {
            Category = new ZoneCategory(CategoryId);
        }
    }

    /// <summary>
    /// Last step after the zone enters the cache: from now on the maintenance thread ticks it.
    /// </summary>
    public void StartTicking()
    {
        IsTicking = true;
    }

    /// <summary>
    /// Teardown before the zone leaves the cache: every player is sent out of it and all units and
    /// trades are dropped.
    /// </summary>
    public void Unload()
    {
        foreach (UnitState unit in GetUnits())
        {
            Session owner = unit.GetOwner();
            if (owner != null)
            {
                RemoveSession(owner, true, false);
            }
        }
        lock (Units)
        {
            Units.Clear();
        }
        lock (Trades)
        {
            Trades.Clear();
        }
    }

    public void Tick()
    {
        foreach (UnitState unit in GetUnits())
        {
            unit.IdleTicks++;
            if (unit.IsIdle() && !unit.IsAsleep)
            {
                unit.IsAsleep = true;
                PacketWriter packet = new PacketWriter(486u);
                packet.WriteInt(unit.Slot);
                packet.WriteBool(true);
                SendToAll(packet);
            }
            if (unit.DanceTimer > 0)
            {
                unit.DanceTimer--;
                if (unit.DanceTimer == 0)
                {
                    unit.Dance(0);
                }
            }
            Walk(unit);
        }
        UpdateUnits();
    }

    /// <summary>
    /// Takes up a pending move and then walks one cell toward the goal, diagonals included. A unit
    /// held by an item (IsFrozen) is moved even though it may not walk by itself. Another unit in
    /// the next cell ends the walk.
    /// </summary>
    private void Walk(UnitState unit)
    {
        if (unit.HasPendingMove)
        {
            unit.HasPendingMove = false;
            if (unit.CanMove || unit.IsFrozen)
            {
                unit.GoalX = unit.PendingX;
                unit.GoalY = unit.PendingY;
                unit.IsWalking = true;
            }
        }
        if (!unit.IsWalking)
        {
            return;
        }
        if (unit.PosX == unit.GoalX && unit.PosY == unit.GoalY)
        {
            unit.IsWalking = false;
            unit.NeedsUpdate = true;
            return;
        }
        int nextX = unit.PosX + Math.Sign(unit.GoalX - unit.PosX);
        int nextY = unit.PosY + Math.Sign(unit.GoalY - unit.PosY);
        if (IsOccupied(nextX, nextY))
        {
            unit.ResetMovement(true);
            return;
        }
        unit.BodyRotation = DirectionHelper.GetDirection(unit.PosX, unit.PosY, nextX, nextY);
        unit.HeadRotation = unit.BodyRotation;
        unit.PosX = nextX;
        unit.PosY = nextY;
        unit.NeedsUpdate = true;
    }

    /// <summary>
    /// Sends one packet with the status of every unit marked NeedsUpdate and clears the marks;
    /// nothing is sent when no unit is marked.
    /// </summary>
    public void UpdateUnits()
    {
        PacketWriter packet = new PacketWriter(483u);
        bool changed = false;
        foreach (UnitState unit in GetUnits())
        {
            if (unit.NeedsUpdate)
            {
                unit.NeedsUpdate = false;
                unit.WriteStatus(packet);
                changed = true;
            }
        }
        if (changed)
        {
            SendToAll(packet);
        }
    }

    /// <summary>
    /// After an item changed, every unit is marked so its status goes out with the next tick.
    /// </summary>
    public void MarkAllForUpdate()
    {
        foreach (UnitState unit in GetUnits())
        {
            unit.NeedsUpdate = true;
        }
    }

    public UnitState GetUnit(uint unitId)
    {
        lock (Units)
        {
            UnitState unit;
            if (Units.TryGetValue(unitId, out unit))
            {
                return unit;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends the packet to the owner of every unit; bots have no owner and get nothing.
    /// </summary>
    public void SendToAll(PacketWriter packet)
    {
        foreach (UnitState unit in GetUnits())
        {
            Session owner = unit.GetOwner();
            if (owner != null)
            {
                owner.Send(packet);
            }
        }
    }

    /// <summary>
    /// Puts a unit for the session's character into the next slot, on the entry cell of the zone
    /// type named by TypeName when that type is known. The newcomer gets the user data of every
    /// unit and the others get the newcomer's (packet 489).
    /// </summary>
    public void AddSession(Session session)
    {
        UnitState unit = new UnitState(session.GetCharacter().ItemId, Id, ++lastSlot);
        SettingDefinition type = App.GetHost().GetEntityCache().GetSettings(TypeName);
        if (type != null)
        {
            unit.SetPosition(type.EntryX, type.EntryY, type.EntryZ);
            unit.BodyRotation = type.EntryRotation;
            unit.HeadRotation = type.EntryRotation;
        }
        PacketWriter newcomer = new PacketWriter(489u);
        unit.WriteUserData(newcomer);
        SendToAll(newcomer);
        lock (Units)
        {
            Units.Add(unit.UnitId, unit);
        }
        PacketWriter everyone = new PacketWriter(489u);
        foreach (UnitState present in GetUnits())
        {
            present.WriteUserData(everyone);
        }
        session.Send(everyone);
    }

    /// <summary>
    /// Takes the session's unit out of the zone and tells the others (packet 484 with its slot),
    /// then tells the session when notifyUser is set (packet 487 with the kicked flag) and closes
    /// the character's stay in the zone.
    /// </summary>
    public void RemoveSession(Session session, bool notifyUser, bool kicked)
    {
        uint unitId = session.GetCharacter().ItemId;
        UnitState unit = GetUnit(unitId);
        if (unit != null)
        {
            lock (Units)
            {
                Units.Remove(unitId);
            }
            PacketWriter packet = new PacketWriter(484u);
            packet.WriteInt(unit.Slot);
            SendToAll(packet);
        }
        if (notifyUser)
        {
            PacketWriter packet = new PacketWriter(487u);
            packet.WriteBool(kicked);
            session.Send(packet);
        }
        session.GetCharacter().DeactivateZone();
    }

    /// <summary>
    /// Players within hearing of the speaker at (x, y) turn their heads toward it.
    /// </summary>
    public void NotifyNearby(int x, int y, uint unitId)
    {
        foreach (UnitState unit in GetUnits())
        {
            if (unit.UnitId != unitId && !unit.IsBot() && GetDistance(unit.PosX, unit.PosY, x, y) <= HearingRange)
            {
                unit.SetRotation(DirectionHelper.GetDirection(unit.PosX, unit.PosY, x, y), true);
            }
        }
    }

    /// <summary>
    /// Bots that can act and hear the line (a shout reaches the whole zone) turn to face the
    /// speaker.
    /// </summary>
    public void HandleSpeech(UnitState unit, string message, bool shout)
    {
        foreach (UnitState bot in GetUnits())
        {
            if (bot.CanAct() && (shout || GetDistance(bot.PosX, bot.PosY, unit.PosX, unit.PosY) <= HearingRange))
            {
                bot.SetRotation(DirectionHelper.GetDirection(bot.PosX, bot.PosY, unit.PosX, unit.PosY));
            }
        }
    }

    /// <summary>
    /// Steps between two cells when diagonal steps count as one.
    /// </summary>
    public int GetDistance(int x1, int y1, int x2, int y2)
    {
        return Math.Max(Math.Abs(x1 - x2), Math.Abs(y1 - y2));
    }

    /// <summary>
    /// True when the two cells are the same or touch, diagonals included.
    /// </summary>
    public bool IsInRange(int x1, int y1, int x2, int y2)
    {
        return GetDistance(x1, y1, x2, y2) <= 1;
    }

    /// <summary>
    /// True when no unit stands within range steps of (x, y); with diagonal a diagonal step counts
    /// as one, otherwise as two.
    /// </summary>
    public bool IsClearOfUnits(int x, int y, int range, bool diagonal)
    {
        foreach (UnitState unit in GetUnits())
        {
            int distance = diagonal ? GetDistance(x, y, unit.PosX, unit.PosY) : Math.Abs(x - unit.PosX) + Math.Abs(y - unit.PosY);
            if (distance <= range)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when a unit stands on (x, y).
    /// </summary>
    public bool IsOccupied(int x, int y)
    {
        foreach (UnitState unit in GetUnits())
        {
            if (unit.PosX == x && unit.PosY == y)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The cells an item of length by width at (x, y) covers besides (x, y) itself, numbered from
    /// 0. Facing 2 or 6 lays the length along Y, any other facing along X.
    /// </summary>
    public Dictionary<int, Point3> GetFootprintCells(int length, int width, int x, int y, int rotation)
    {
        int sizeX = length;
        int sizeY = width;
        if (rotation == 2 || rotation == 6)
        {
            sizeX = width;
            sizeY = length;
        }
        Dictionary<int, Point3> cells = new Dictionary<int, Point3>();
        for (int i = 0; i < sizeX; i++)
        {
            for (int j = 0; j < sizeY; j++)
            {
                if (i != 0 || j != 0)
                {
                    cells.Add(cells.Count, new Point3(x + i, y + j, 0));
                }
            }
        }
        return cells;
    }

    private List<UnitState> GetUnits()
    {
        lock (Units)
        {
            return new List<UnitState>(Units.Values);
        }
    }
}

/// <summary>
/// The category a zone is listed under; Id is the category's id.
/// </summary>
internal sealed class ZoneCategory
{
    public int Id;

    public ZoneCategory(int id)
    {
        this.Id = id;
    }
}

/// <summary>
/// The extent of a zone's grid: cells run from 0 to MaxX along X and from 0 to MaxY along Y.
/// </summary>
internal sealed class ZoneMap
{
    public int MaxX;
    public int MaxY;

    public ZoneMap(int maxX, int maxY)
    {
        this.MaxX = maxX;
        this.MaxY = maxY;
    }
}
