/*
 * Tracks one side of a trade: the character id, the zone id, a ready flag and the offered items.
 * GetUnit returns null when the zone is not found; otherwise both GetUnit and GetPlayer look up by
 * id again on every call.
 */
using System.Collections.Generic;

internal sealed class TradeParticipant
{
	public uint Id;

	private uint zoneId;

	private bool ready;

	public List<SpawnedEntity> offers;

	public TradeParticipant(uint id, uint zoneId)
	{
		this.Id = id;
		this.zoneId = zoneId;
		this.ready = false;
		this.offers = new List<SpawnedEntity>();
	}

	public bool IsReady()
	{
		return this.ready;
	}

	public void SetReady(bool value)
	{
		this.ready = value;
	}

	public UnitState GetUnit()
	{
		Zone zone = App.GetHost().GetEntityCache().FindById(this.zoneId);
		if (zone == null)
		{
			return null;
		}
		return zone.GetUnit(this.Id);
	}

	public Session GetPlayer()
	{
		return App.GetHost().GetSessionRegistry().FindSessionByCharacterId(this.Id);
	}
}
