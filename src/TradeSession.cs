/*
 * Runs a two-party trade within one zone as a small stage machine. In stage 1 each side adds or
 * removes tradable items and accepts; any offer change clears both accepts, and when both accept
 * the stage becomes 2. In stage 2 both must confirm, after which the items are exchanged and the
 * trade closes. While the trade is open, each unit carries a marker property, which Close or
 * Cancel removes. Every change is broadcast as a packet to both players.
 */
using System;
using System.Collections.Generic;

internal sealed class TradeSession
{
	private List<TradeParticipant> participants;

	private int stage;

	private uint zoneId;

	private uint firstId;

	private uint secondId;

	/// <summary>
	/// Looks up both units immediately, so each must already exist in the zone, or the Properties
	/// access throws. The marker is set only when it is missing, and the opening packet lists both
	/// ids.
	/// </summary>
	public TradeSession(uint firstId, uint secondId, uint zoneId)
	{
		this.firstId = firstId;
		this.secondId = secondId;
		this.participants = new List<TradeParticipant>(2);
		this.participants.Add(new TradeParticipant(firstId, zoneId));
		this.participants.Add(new TradeParticipant(secondId, zoneId));
		stage = 1;
		this.zoneId = zoneId;
		foreach (TradeParticipant participant in this.participants)
		{
			if (!participant.GetUnit().Properties.ContainsKey(StringTable.Resolve(-1508961604)))
			{
				participant.GetUnit().SetProperty(StringTable.Resolve(-1508961604), string.Empty);
				participant.GetUnit().NeedsUpdate = true;
			}
		}
		PacketWriter packet = new PacketWriter(104u);
		packet.WriteUInt(firstId);
		packet.WriteBool(true);
		packet.WriteUInt(secondId);
		packet.WriteBool(true);
		Broadcast(packet);
	}

	public bool AllReady()
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				if (!participant.IsReady())
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool IsParticipant(uint id)
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				if (participant.Id == id)
				{
					return true;
				}
			}
		}
		return false;
	}

	public TradeParticipant FindParticipant(uint id)
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				if (participant.Id == id)
				{
					return participant;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Ignored unless the item exists, its template allows trading, the offerer has not accepted,
	/// the stage is 1 and the item is not already offered. Clearing both accepts first means each
	/// side must accept again after any change.
	/// </summary>
	public void AddOffer(uint id, SpawnedEntity item)
	{
		TradeParticipant participant = FindParticipant(id);
		if (participant != null && item != null && item.GetTemplate().CanTrade && !participant.IsReady() && stage == 1 && !participant.offers.Contains(item))
		{
			ClearAccepts();
			lock (participant.offers) participant.offers.Add(item);
			this.SendOffers();
		}
	}

	/// <summary>
	/// Applies the same checks as AddOffer except tradability and duplicates, so removing an item
	/// that was never offered still clears the accepts and resends the list.
	/// </summary>
	public void RemoveOffer(uint id, SpawnedEntity item)
	{
		TradeParticipant participant = FindParticipant(id);
		if (participant != null && item != null && !participant.IsReady() && stage == 1)
		{
			ClearAccepts();
			lock (participant.offers) participant.offers.Remove(item);
			this.SendOffers();
		}
	}

	/// <summary>
	/// Broadcasts this side's ready state. When both are ready it moves to stage 2 and clears the
	/// flags, so Confirm starts with nobody ready. For example: A accepts and 109 goes out for A; B
	/// accepts, 109 goes out for B, then 111, and the stage becomes 2.
	/// </summary>
	public void Accept(uint id)
	{
		TradeParticipant participant = FindParticipant(id);
		if (participant == null || stage != 1)
		{
			return;
		}
		participant.SetReady(true);
		PacketWriter packet = new PacketWriter(109u);
		packet.WriteUInt(id);
		packet.WriteBool(true);
		Broadcast(packet);
		if (AllReady())
		{
			Broadcast(new PacketWriter(111u));
			stage++;
			ClearAccepts();
		}
	}

	/// <summary>
	/// Allowed only in stage 1 while not everyone is ready; once both have accepted, the stage has
	/// already advanced.
	/// </summary>
	public void CancelAccept(uint id)
	{
		TradeParticipant participant = FindParticipant(id);
		if (participant != null && stage == 1 && !AllReady())
		{
			participant.SetReady(false);
			PacketWriter packet = new PacketWriter(109u);
			packet.WriteUInt(id);
			packet.WriteBool(false);
			Broadcast(packet);
		}
	}

	/// <summary>
	/// Sets the stage to 999 before exchanging, so no later Accept, Confirm or offer call is
	/// accepted. Close still runs even if the exchange stops early.
	/// </summary>
	public void Confirm(uint id)
	{
		TradeParticipant participant = FindParticipant(id);
		if (participant == null || stage != 2)
		{
			return;
		}
		participant.SetReady(true);
		PacketWriter packet = new PacketWriter(109u);
		packet.WriteUInt(id);
		packet.WriteBool(true);
		Broadcast(packet);
		if (AllReady())
		{
			stage = 999;
			this.ExchangeItems();
			this.Close();
		}
	}

	public void ClearAccepts()
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				participant.SetReady(false);
			}
		}
	}

	/// <summary>
	/// For each participant the packet holds the id, the offer count, then a fixed field sequence
	/// per item. Items whose lowercased template notes match one resolved string get an extra -1,
	/// so item records vary in length.
	/// </summary>
	public void SendOffers()
	{
		PacketWriter packet = new PacketWriter(108u);
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				packet.WriteUInt(participant.Id);
				packet.WriteInt(participant.offers.Count);
				lock (participant.offers)
				{
					foreach (SpawnedEntity item in participant.offers)
					{
						packet.WriteUInt(item.InstanceId);
						packet.WriteSeparatedString(item.GetTemplate().Notes.ToLower());
						packet.WriteUInt(item.InstanceId);
						packet.WriteInt(item.GetTemplate().Level);
						packet.WriteBool(true);
						packet.WriteBool(true);
						packet.WriteSeparatedString(string.Empty);
						packet.WriteBool(false);
						packet.WriteBool(false);
						packet.WriteBool(false);
						if (item.GetTemplate().Notes.ToLower() == StringTable.Resolve(-1508946571))
						{
							packet.WriteInt(-1);
						}
					}
				}
			}
		}
		this.Broadcast(packet);
	}

	/// <summary>
	/// First checks that every offered item is still in its owner's clusters. If any item is
	/// missing, both players get the same notice and nothing moves. Only after that are the items
	/// moved across and both sides refreshed, which requires both players' sessions to be found.
	/// </summary>
	public void ExchangeItems()
	{
		List<SpawnedEntity> firstOffers = this.FindParticipant(this.firstId).offers;
		List<SpawnedEntity> secondOffers = this.FindParticipant(this.secondId).offers;
		foreach (SpawnedEntity item in firstOffers)
		{
			if (this.FindParticipant(this.firstId).GetPlayer().GetCharacter().GetClusters().FindUnit(item.InstanceId) == null)
			{
				this.FindParticipant(this.firstId).GetPlayer().SendNotice(StringTable.Resolve(-1508961610));
				this.FindParticipant(this.secondId).GetPlayer().SendNotice(StringTable.Resolve(-1508961610));
				return;
			}
		}
		foreach (SpawnedEntity item in secondOffers)
		{
			if (this.FindParticipant(this.secondId).GetPlayer().GetCharacter().GetClusters().FindUnit(item.InstanceId) == null)
			{
				this.FindParticipant(this.firstId).GetPlayer().SendNotice(StringTable.Resolve(-1508961610));
				this.FindParticipant(this.secondId).GetPlayer().SendNotice(StringTable.Resolve(-1508961610));
				return;
			}
		}
		foreach (SpawnedEntity item in firstOffers)
		{
			this.FindParticipant(this.firstId).GetPlayer().GetCharacter().GetClusters().RemoveUnit(item.InstanceId);
			this.FindParticipant(this.secondId).GetPlayer().GetCharacter().GetClusters().AddUnit(item.InstanceId, item.TemplateId, item.DisplayName);
		}
		foreach (SpawnedEntity item in secondOffers)
		{
			this.FindParticipant(this.secondId).GetPlayer().GetCharacter().GetClusters().RemoveUnit(item.InstanceId);
			this.FindParticipant(this.firstId).GetPlayer().GetCharacter().GetClusters().AddUnit(item.InstanceId, item.TemplateId, item.DisplayName);
		}
		this.FindParticipant(this.firstId).GetPlayer().GetCharacter().GetClusters().RefreshUnits(false);
		this.FindParticipant(this.secondId).GetPlayer().GetCharacter().GetClusters().RefreshUnits(false);
	}

	/// <summary>
	/// Removes the markers from units that are still present, tells both players the trade ended,
	/// and removes this session from its zone's trade list.
	/// </summary>
	public void Close()
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				if (participant.GetUnit() != null)
				{
					participant.GetUnit().RemoveProperty(StringTable.Resolve(-1508961604));
					participant.GetUnit().NeedsUpdate = true;
				}
			}
		}
		Broadcast(new PacketWriter(112u));
		this.GetZone().Trades.Remove(this);
	}

	/// <summary>
	/// Unlike Close, this sends packet 110 naming the canceller and does not touch the zone's trade
	/// list.
	/// </summary>
	public void Cancel(uint id)
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				if (participant.GetUnit() != null)
				{
					participant.GetUnit().RemoveProperty(StringTable.Resolve(-1508961604));
					participant.GetUnit().NeedsUpdate = true;
				}
			}
		}
		PacketWriter packet = new PacketWriter(110u);
		packet.WriteUInt(id);
		Broadcast(packet);
	}

	/// <summary>
	/// Sends the same packet object to each participant in list order.
	/// </summary>
	public void Broadcast(PacketWriter packet)
	{
		lock (participants)
		{
			foreach (TradeParticipant participant in participants)
			{
				participant.GetPlayer().Send(packet);
			}
		}
	}

	private Zone GetZone()
	{
		return App.GetHost().GetEntityCache().FindById(zoneId);
	}
}
