using System;

/// <summary>
/// One catalog record: an item listing or, when Count is positive, a counted entry.
/// </summary>
internal sealed class RecordEntry
{
	private int id;

	public int Index;

	public string Name;

	public string Text;

	public TextSlot Kind;

	public uint ItemId;

	public int Count;

	public int GroupId;

	public RecordEntry(int id, int index, string name, string text, TextSlot kind, uint itemId, int count, int groupId)
	{
		this.id = id;
		this.Index = index;
		this.Name = name;
		this.Text = text;
		this.Kind = kind;
		this.ItemId = itemId;
		this.Count = count;
		this.GroupId = groupId;
	}

	public int GetId()
	{
		return this.id;
	}

	public bool HasCount()
	{
		return this.Count > 0;
	}

	/// <summary>
	/// A counted record uses a fresh EntityRecord, so its fields are defaults rather than a
	/// looked-up item.
	/// </summary>
	public EntityRecord GetItem()
	{
		if (this.HasCount())
		{
			return new EntityRecord();
		}
		return App.GetHost().GetEntityCache().LoadEntity(this.ItemId);
	}

	public void WriteTo(PacketWriter packet)
	{
		packet.WriteInt(this.GetId());
		if (this.HasCount())
		{
			packet.WriteSeparatedString(this.Name);
		}
		else
		{
			// Without a count, the item's Name is sent where a counted record sends its Name.
			packet.WriteSeparatedString(this.GetItem().Name);
		}
		packet.WriteSeparatedString(this.GetItem().zx);
		packet.WriteInt(this.Index);
		packet.WriteSeparatedString(this.Name);
		// Text goes in this slot only for First, and in the later slot only for Second, so it is
		// sent once at most.
		packet.WriteSeparatedString((this.Kind == TextSlot.First) ? this.Text : string.Empty);
		if (!this.HasCount())
		{
			packet.WriteUInt(0u);
			packet.WriteInt(this.GetItem().UnitCount);
			packet.WriteInt(3);
			packet.WriteSeparatedString((this.Kind == TextSlot.Second) ? this.Text : string.Empty);
			packet.WriteUInt(1337u);
			packet.WriteInt(0);
			packet.WriteSeparatedString(this.GetItem().TypeName);
			packet.WriteInt(this.GetItem().MaxUnits);
			packet.WriteUInt(this.ItemId);
			return;
		}
		// Counted records end with 0, 4 and the count in place of the item fields.
		packet.WriteInt(0);
		packet.WriteInt(4);
		packet.WriteInt(this.Count);
	}
}
