/*
 * Tracks one unit's live state in a zone and turns it into packets for the clients there. A move
 * request only records a pending target through MoveTo. ResetMovement clears the path and goal,
 * and NeedsUpdate marks that the status must be sent again. WriteUserData and WriteStatus
 * serialize the unit, and Speak broadcasts chat, runs chat commands and logs speech for units
 * without a Profile. The zone and the owner session are looked up from host caches on every call,
 * by ZoneId and UnitId.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

/// <summary>
/// Live state of one unit in a zone: position, facing, path, dance and the properties sent to
/// clients. Many branches depend on whether Profile is set.
/// </summary>
internal sealed class UnitState
{
    public uint UnitId;
    public int Slot;
    public uint ZoneId;
    public int IdleTicks;
    public int PosX;
    public int PosY;
    public double PosZ;
    public int DanceId;
    public int DanceTimer;
    public int HeadRotation;
    public int BodyRotation;
    public bool CanMove;
    public bool IsFrozen;
    public int GoalX;
    public int GoalY;
    public bool PathChanged;
    public int NextX;
    public int NextY;
    public double NextZ;
    public BotProfile Profile;
    public BotInstance Instance;
    public GroupEntry Inventory;
    public bool IsWalking;
    public bool NeedsUpdate;
    public bool IsAsleep;
    public Dictionary<string, string> Properties;
    public int Stage;
    public List<GridPoint> Path;
    public int PathIndex;
    public bool HasPendingMove;
    public int PendingX;
    public int PendingY;
    /// <summary>
    /// Starts at -1, not 0. CarryItem overwrites it and flags an update.
    /// </summary>
    public int CarryItemId;
    public bool IsSilenced;

    /// <summary>
    /// NeedsUpdate starts true, so the unit's first status is marked to be sent. Path and
    /// Properties start empty.
    /// </summary>
    public UnitState(uint unitId, uint zoneId, int slot)
    {
        UnitId = unitId;
        ZoneId = zoneId;
        Slot = slot;
        IdleTicks = 0;
        PosX = 0;
        PosY = 0;
        PosZ = 0.0;
        HeadRotation = 0;
        BodyRotation = 0;
        NeedsUpdate = true;
        Properties = new Dictionary<string, string>();
        Path = new List<GridPoint>();
        PathIndex = 0;
        CarryItemId = -1;
        IsFrozen = false;
        CanMove = true;
        IsSilenced = false;
    }

    /// <summary>
    /// Returns a new GridPoint built from PosX and PosY. PosZ is not included.
    /// </summary>
    public GridPoint GetPosition()
    {
        return new GridPoint(PosX, PosY);
    }

    /// <summary>
    /// IsBot is checked first, so Profile.IsActive is called only when Profile is non-null.
    /// </summary>
    public bool CanAct()
    {
        return IsBot() && Profile.IsActive();
    }

    /// <summary>
    /// Any Stage of 1 or more counts. Zero and negative values do not.
    /// </summary>
    public bool HasStage()
    {
        if (Stage >= 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false whenever Profile is set. Otherwise the unit counts as idle at 1800 or more
    /// ticks.
    /// </summary>
    public bool IsIdle()
    {
        if (IsBot())
        {
            return false;
        }
        if (IdleTicks >= 1800)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Units with a Profile always report false here, whatever their Properties hold.
    /// </summary>
    public bool HasFlag()
    {
        if (IsBot())
        {
            return false;
        }
        if (Properties.ContainsKey(StringTable.Resolve(-1508961604)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when Profile is non-null. Every `!IsBot()` branch in this class therefore
    /// means "no Profile".
    /// </summary>
    public bool IsBot()
    {
        if (Profile != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The sleep packet with false is broadcast only when the unit was asleep. Calling this on an
    /// awake unit only zeroes IdleTicks.
    /// </summary>
    public void ResetIdle()
    {
        IdleTicks = 0;
        if (IsAsleep)
        {
            IsAsleep = false;
            PacketWriter packet = new PacketWriter(486u);
            packet.WriteInt(Slot);
            packet.WriteBool(false);
            GetZone().SendToAll(packet);
        }
    }

    /// <summary>
    /// Units without a Profile need a non-null session whenever logging is reached, because the log
    /// row reads session.GetCharacter().
    /// </summary>
    public void Speak(Session session, string message, bool shout)
    {
        ResetIdle();
        // If the owner's character is paused, the message is dropped after a notice. Nothing is
        // broadcast, and no command runs.
        if (!IsBot() && GetOwner().GetCharacter().IsPaused)
        {
            GetOwner().SendNotice(StringTable.Resolve(-1508945421));
            return;
        }
        // A message with the prefix runs as a command with its first character removed. It is
        // broadcast only if the handler returns false or no session was given.
        if (message.StartsWith(StringTable.Resolve(-1508941940)) && session != null && ChatCommandHandler.TryExecute(session, message.Substring(1)))
        {
            return;
        }
        // Packet 26 is used instead of 24 when shout is true. The body has the same layout either
        // way.
        uint opcode = 24u;
        if (shout)
        {
            opcode = 26u;
        }
        PacketWriter packet = new PacketWriter(opcode);
        packet.WriteInt(Slot);
        packet.WriteSeparatedString(message);
        packet.WriteInt(GetEmotion(message));
        // NotifyNearby runs with the unit's position before the chat packet reaches the whole
        // zone.
        GetZone().NotifyNearby(PosX, PosY, UnitId);
        GetZone().SendToAll(packet);
        if (!IsBot())
        {
            GetZone().HandleSpeech(this, message, shout);
        }
        if (!IsBot())
        {
            // The message is bound as a parameter. The zone name and character name go through
            // MySqlHelper.EscapeString before being concatenated into the query.
            using (DbSession dbSession = App.GetDbPoolService().Acquire())
            {
                dbSession.AddParameter(StringTable.Resolve(-1508945442), message);
                object[] parts = new object[15];
                parts[0] = StringTable.Resolve(-1508945613);
                parts[1] = session.GetCharacter().ItemId;
                parts[2] = StringTable.Resolve(-1508945590);
                parts[3] = MySqlHelper.EscapeString(GetZone().GetName());
                parts[4] = StringTable.Resolve(-1508945590);
                parts[5] = DateTime.Now.Hour;
                parts[6] = StringTable.Resolve(-1508945590);
                parts[7] = DateTime.Now.Minute;
                parts[8] = StringTable.Resolve(-1508945590);
                parts[9] = App.GetTimestamp();
                parts[10] = StringTable.Resolve(-1508945220);
                parts[11] = MySqlHelper.EscapeString(session.GetCharacter().ItemName);
                parts[12] = StringTable.Resolve(-1508945590);
                parts[13] = DateTime.Now.ToLongDateString();
                parts[14] = StringTable.Resolve(-1508945239);
                dbSession.ExecuteQuery(string.Concat(parts));
            }
        }
    }

    /// <summary>
    /// The message is lowercased, then the word groups are tested in order, and the first group
    /// that matches wins. A message with words from both group 1 and group 4 returns 1, and no
    /// match returns 0.
    /// </summary>
    public int GetEmotion(string message)
    {
        message = message.ToLower();
        if (message.Contains(StringTable.Resolve(-1508953071)) || message.Contains(StringTable.Resolve(-1508953080)) || message.Contains(StringTable.Resolve(-1508953085)) ||
            message.Contains(StringTable.Resolve(-1508952966)) || message.Contains(StringTable.Resolve(-1508952979)))
        {
            return 1;
        }
        if (message.Contains(StringTable.Resolve(-1508952988)) || message.Contains(StringTable.Resolve(-1508952994)))
        {
            return 2;
        }
        if (message.Contains(StringTable.Resolve(-1508953007)))
        {
            return 3;
        }
        if (message.Contains(StringTable.Resolve(-1508953016)) || message.Contains(StringTable.Resolve(-1508953021)) || message.Contains(StringTable.Resolve(-1508952646)) ||
            message.Contains(StringTable.Resolve(-1508952660)))
        {
            return 4;
        }
        return 0;
    }

    /// <summary>
    /// Clears walking, the pending move, the goal and the next step, and removes one status
    /// property. NeedsUpdate is set only when refresh is true.
    /// </summary>
    public void ResetMovement(bool refresh)
    {
        IsWalking = false;
        HasPendingMove = false;
        // A new list is assigned instead of clearing the old one, so any code still holding the
        // old path is unaffected.
        Path = new List<GridPoint>();
        Properties.Remove(StringTable.Resolve(-1508946000));
        GoalX = 0;
        GoalY = 0;
        PathChanged = false;
        NextX = 0;
        NextY = 0;
        NextZ = 0.0;
        if (refresh)
        {
            NeedsUpdate = true;
        }
    }

    public void MoveTo(GridPoint point)
    {
        MoveTo(point.X, point.Y);
    }

    /// <summary>
    /// Records the target and sets HasPendingMove. No path is computed, and the position does not
    /// change here.
    /// </summary>
    public void MoveTo(int x, int y)
    {
        ResetIdle();
        HasPendingMove = true;
        PendingX = x;
        PendingY = y;
    }

    /// <summary>
    /// Sets IsFrozen to false and CanMove to true, and does nothing else.
    /// </summary>
    public void ClearMoveFlags()
    {
        IsFrozen = false;
        CanMove = true;
    }

    public void SetPosition(int x, int y, double z)
    {
        PosX = x;
        PosY = y;
        // The third coordinate is stored in PosZ, and that is the value written as height in the
        // packets.
        PosZ = z;
    }

    /// <summary>
    /// A positive danceId sets the timer to 240. Zero or a negative id sets it to 0. The id is
    /// broadcast to the zone in either case.
    /// </summary>
    public void Dance(int danceId)
    {
        DanceId = danceId;
        if (danceId > 0)
        {
            DanceTimer = 240;
        }
        else
        {
            DanceTimer = 0;
        }
        PacketWriter packet = new PacketWriter(482u);
        packet.WriteInt(Slot);
        packet.WriteInt(danceId);
        GetZone().SendToAll(packet);
    }

    /// <summary>
    /// The unit is handed item n to carry.
    /// </summary>
    public void CarryItem(int itemId)
    {
        // NeedsUpdate is set so the new carried item goes out with the next status.
        CarryItemId = itemId;
        NeedsUpdate = true;
    }

    public void SetRotation(int rotation)
    {
        SetRotation(rotation, false);
    }

    /// <summary>
    /// Nothing changes while walking or while the blocking property is set. Otherwise HeadRotation
    /// first takes the old BodyRotation, and difference is the old body value minus the requested
    /// one.
    /// </summary>
    public void SetRotation(int rotation, bool headOnly)
    {
        if (Properties.ContainsKey(StringTable.Resolve(-1508946005)) || IsWalking)
        {
            return;
        }
        int difference = BodyRotation - rotation;
        HeadRotation = BodyRotation;
        // In head-only mode the body stays put. For body values 0, 2, 4 or 6, the head turns one
        // step toward the request. For example, body 2 with request 0 gives difference 2, so the
        // head becomes 1. For any other body value the head simply matches the body.
        if (Properties.ContainsKey(StringTable.Resolve(-1508946019)) || headOnly)
        {
            if (BodyRotation == 2 || BodyRotation == 4)
            {
                if (difference > 0)
                {
                    HeadRotation = BodyRotation - 1;
                }
                else if (difference < 0)
                {
                    HeadRotation = BodyRotation + 1;
                }
            }
            else if (BodyRotation == 0 || BodyRotation == 6)
            {
                if (difference > 0)
                {
                    HeadRotation = BodyRotation - 1;
                }
                else if (difference < 0)
                {
                    HeadRotation = BodyRotation + 1;
                }
            }
        }
        else if (difference <= -2 || difference >= 2)
        {
            // A gap of two or more turns the whole body. For example, body 0 with request 6 gives
            // difference -6, so both values become 6.
            HeadRotation = rotation;
            BodyRotation = rotation;
        }
        else
        {
            // A gap of -1, 0 or 1 moves only the head. For example, body 4 with request 5 leaves
            // the body at 4 and sets the head to 5.
            HeadRotation = rotation;
        }
        // Set after every call that gets past the first check, even if neither rotation changed.
        NeedsUpdate = true;
    }

    public void SetProperty(string key, string value)
    {
        Properties[key] = value;
    }

    public void RemoveProperty(string key)
    {
        if (Properties.ContainsKey(key))
        {
            Properties.Remove(key);
        }
    }

    /// <summary>
    /// Replaces the dictionary instead of clearing it.
    /// </summary>
    public void ClearProperties()
    {
        Properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// A silenced unit writes nothing, so the caller's packet gets no entry for it.
    /// </summary>
    public void WriteUserData(PacketWriter packet)
    {
        if (IsSilenced)
        {
            return;
        }
        // Units without a Profile take every identity field from the owner's character. The owner
        // session must be found for this branch.
        if (!IsBot())
        {
            packet.WriteUInt(GetOwner().GetCharacter().ItemId);
            packet.WriteSeparatedString(GetOwner().GetCharacter().ItemName);
            packet.WriteSeparatedString(GetOwner().GetCharacter().Region);
            packet.WriteSeparatedString(GetOwner().GetCharacter().NameKey);
            packet.WriteInt(Slot);
            packet.WriteInt(PosX);
            packet.WriteInt(PosY);
            // The decimal comma is swapped for a dot, so the height is always written with a dot
            // even when the current culture formats it with a comma.
            packet.WriteSeparatedString(PosZ.ToString().Replace(',', '.'));
            packet.WriteInt(2);
            packet.WriteInt(1);
            packet.WriteSeparatedString(GetOwner().GetCharacter().CategoryKey.ToLower());
            packet.WriteInt(-1);
            packet.WriteInt(-1);
            packet.WriteInt(-1);
            packet.WriteSeparatedString(string.Empty);
            return;
        }
        // Units with a Profile take their identity from Instance and Profile, so both must be set.
        packet.WriteInt(Instance.Id);
        packet.WriteSeparatedString(Profile.Figure);
        packet.WriteSeparatedString(Profile.Gender);
        packet.WriteSeparatedString(Profile.Motto);
        packet.WriteInt(Slot);
        packet.WriteInt(PosX);
        packet.WriteInt(PosY);
        packet.WriteSeparatedString(PosZ.ToString().Replace(',', '.'));
        packet.WriteInt(4);
        // The name check chooses 2 or 3. When the name matches, an extra 0 follows, so the two
        // cases differ in length.
        packet.WriteInt(Profile.Name.ToLower() == StringTable.Resolve(-1508943547) ? 2 : 3);
        if (Profile.Name.ToLower() == StringTable.Resolve(-1508943547))
        {
            packet.WriteInt(0);
        }
    }

    /// <summary>
    /// Writes the slot, position and the two rotations, then the properties as key-value pairs,
    /// each closed by the same separator. Properties come out in dictionary enumeration order.
    /// </summary>
    public void WriteStatus(PacketWriter packet)
    {
        if (IsSilenced)
        {
            return;
        }
        packet.WriteInt(Slot);
        packet.WriteInt(PosX);
        packet.WriteInt(PosY);
        packet.WriteSeparatedString(PosZ.ToString().Replace(',', '.'));
        packet.WriteInt(HeadRotation);
        packet.WriteInt(BodyRotation);
        packet.WriteString(StringTable.Resolve(-1508961877));
        foreach (KeyValuePair<string, string> property in Properties)
        {
            packet.WriteString(property.Key);
            packet.WriteString(StringTable.Resolve(-1508941881));
            packet.WriteString(property.Value);
            packet.WriteString(StringTable.Resolve(-1508961877));
        }
        packet.WriteSeparatedString(StringTable.Resolve(-1508961877));
    }

    /// <summary>
    /// Returns null when Profile is set. Otherwise the session is looked up by UnitId.
    /// </summary>
    public Session GetOwner()
    {
        if (IsBot())
        {
            return null;
        }
        return App.GetHost().GetSessionRegistry().FindSessionByCharacterId(UnitId);
    }

    /// <summary>
    /// The zone is looked up from the entity cache on each call, never stored.
    /// </summary>
    private Zone GetZone()
    {
        return App.GetHost().GetEntityCache().FindById(ZoneId);
    }
}
