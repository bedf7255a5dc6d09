/// <summary>
/// An item placed in a zone at (X, Y) facing Rotation, with its state text and the units it holds;
/// the StateBehavior classes act on it. Units walk to the cell in front of the item (GetPosition),
/// a held unit is parked on the item's own cell (GetHoldPosition), and the item's target is the
/// cell behind it.
/// </summary>
internal sealed class ActorContext
{
    // Cell offsets for facings 0 to 7, clockwise from -Y, as DirectionHelper numbers them.
    private static readonly int[] FacingX = { 0, 1, 1, 1, 0, -1, -1, -1 };
    private static readonly int[] FacingY = { -1, -1, 0, 1, 1, 1, 0, -1 };

    public uint Id;
    public string Status;
    public int X;
    public int Y;
    public int Rotation;
    public uint HeldUnitId;
    public uint TargetUnitId;
    public int Range;
    public bool IsActive;
    public int Timer;

    private readonly ItemTemplate definition;
    private readonly Zone zone;

    public ActorContext(uint id, ItemTemplate definition, Zone zone, int x, int y, int rotation, string status)
    {
        Id = id;
        this.definition = definition;
        this.zone = zone;
        X = x;
        Y = y;
        Rotation = rotation;
        Status = status;
        HeldUnitId = 0u;
        TargetUnitId = 0u;
        Range = 0;
        IsActive = false;
        Timer = 0;
    }

    public Zone GetZone()
    {
        return zone;
    }

    public ItemTemplate GetDefinition()
    {
        return definition;
    }

    public GridPoint GetPosition()
    {
        return new GridPoint(X + FacingX[Rotation], Y + FacingY[Rotation]);
    }

    public GridPoint GetHoldPosition()
    {
        return new GridPoint(X, Y);
    }

    public GridPoint GetTarget()
    {
        return new GridPoint(X - FacingX[Rotation], Y - FacingY[Rotation]);
    }

    /// <summary>
    /// Sets whether the item is in use and, when broadcast is set, sends its state to the zone.
    /// </summary>
    public void SetActive(bool active, bool broadcast)
    {
        IsActive = active;
        if (broadcast)
        {
            BroadcastStatus();
        }
    }

    /// <summary>
    /// Stores the delay, in zone ticks, in Timer.
    /// </summary>
    public void SetTimer(int ticks)
    {
        Timer = ticks;
    }

    /// <summary>
    /// Puts the item to rest, with no timed step pending, and sends its state to the zone.
    /// </summary>
    public void Reset()
    {
        IsActive = false;
        Timer = 0;
        BroadcastStatus();
    }

    /// <summary>
    /// Sends the item's id and state text to everyone in its zone (packet 488).
    /// </summary>
    public void BroadcastStatus()
    {
        PacketWriter packet = new PacketWriter(488u);
        packet.WriteUInt(Id);
        packet.WriteSeparatedString(Status);
        zone.SendToAll(packet);
    }
}
