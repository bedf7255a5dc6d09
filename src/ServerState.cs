using System;
using System.Collections.Generic;

/// <summary>
/// Per-session request handling: a table of handlers by opcode, and one response packet that is
/// filled in place and sent. Requests: 1 keep-alive reply, 2 ticket login, 3 enter a zone.
/// </summary>
internal sealed class ServerState
{
    private Session session;

    private PacketWriter response;

    private Dictionary<uint, Action<RawPacket>> handlers;

    public ServerState(Session session)
    {
        this.session = session;
        this.response = new PacketWriter();
        this.handlers = new Dictionary<uint, Action<RawPacket>>();
    }

    /// <summary>
    /// Runs the handler registered for the packet's opcode; other opcodes are ignored.
    /// </summary>
    public void HandlePacket(RawPacket packet)
    {
        Action<RawPacket> handler;
        if (this.handlers.TryGetValue(packet.GetOpcode(), out handler))
        {
            handler(packet);
        }
    }

    public void RegisterKeepAliveHandler()
    {
        this.handlers[1u] = this.ReceiveKeepAlive;
    }

    public void RegisterTicketHandler()
    {
        this.handlers[2u] = this.ReceiveTicket;
    }

    public void RegisterEnterZoneHandler()
    {
        this.handlers[3u] = this.ReceiveEnterZone;
    }

    private void ReceiveKeepAlive(RawPacket packet)
    {
        this.session.IsResponding = true;
    }

    private void ReceiveTicket(RawPacket packet)
    {
        this.session.Login(packet.ReadString());
    }

    private void ReceiveEnterZone(RawPacket packet)
    {
        this.EnterZone((uint)packet.ReadInt(), packet.ReadString());
    }

    /// <summary>
    /// Enters the zone with this id, loading it first if it is not cached; the character leaves the
    /// zone it is in. Nothing happens when the zone cannot be loaded.
    /// </summary>
    public void EnterZone(uint zoneId, string text)
    {
        ItemRecord character = this.session.GetCharacter();
        if (character == null)
        {
            return;
        }
        EntityCache zones = App.GetHost().GetEntityCache();
        zones.RegisterEntity(zoneId);
        Zone zone = zones.FindById(zoneId);
        if (zone == null)
        {
            return;
        }
        if (character.IsActive())
        {
            character.GetActiveZone().RemoveSession(this.session, false, false);
        }
        zone.AddSession(this.session);
        character.ActivateZone(zoneId);
    }

    public void SendInventory()
    {
        this.session.Send(this.session.GetCharacter().GetInventory().BuildPacket());
    }

    public void SendUnitSnapshot()
    {
        this.session.Send(this.session.GetCharacter().GetClusters().BuildSnapshot());
    }

    public void SendRank()
    {
        this.session.GetCharacter().ApplyDefaultBonus(false);
    }

    public void SendZoneList()
    {
        this.session.Send(App.GetHost().GetRecordRepository().BuildMembersPacket(this.session));
    }

    public void OpenReport()
    {
        this.session.GetCharacter().OpenReport();
    }

    public void Release()
    {
        this.handlers.Clear();
        this.response = null;
        this.session = null;
    }

    public PacketWriter GetResponse()
    {
        return this.response;
    }

    public void SendResponse()
    {
        this.session.Send(this.response);
    }
}
