using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

internal sealed class InventoryList
{
	private List<NamedValue> entries;

	private uint ownerId;

	public InventoryList(uint ownerId)
	{
		entries = new List<NamedValue>();
		this.ownerId = ownerId;
	}

	public int CountEntries()
	{
		return entries.Count;
	}

	public int CountActive()
	{
		int num = 0;
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				if (entry.Value > 0)
				{
					num++;
				}
			}
		}
		return num;
	}

	public List<NamedValue> GetEntries()
	{
		return entries;
	}

	public NamedValue Find(string text)
	{
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				if (text.ToLower() == entry.Name.ToLower())
				{
					return entry;
				}
			}
		}
		return null;
	}

	public bool Contains(string text)
	{
		if (Find(text) != null)
		{
			return true;
		}
		return false;
	}

	public void Add(string text, bool extra)
	{
		this.AddEntry(text, 0, extra);
	}

	public void AddEntry(string text, int num, bool extra)
	{
		if (Contains(text))
		{
			return;
		}
		if (extra)
		{
			using (DbSession db = App.GetDbPoolService().Acquire())
			{
				db.ExecuteQuery(StringTable.Resolve(-1508961893) + ownerId.ToString() + StringTable.Resolve(-1508945590) + MySqlHelper.EscapeString(text) + StringTable.Resolve(-1508945590) + num.ToString() + StringTable.Resolve(-1508945239));
			}
		}
		entries.Add(new NamedValue(text, num));
	}

	public void SetValue(string text, int num)
	{
		NamedValue entry = Find(text);
		if (entry != null)
		{
			entry.Value = num;
		}
	}

	public void ResetValues()
	{
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				entry.Value = 0;
			}
		}
	}

	public void Remove(string text)
	{
		if (Contains(text))
		{
			using (DbSession db = App.GetDbPoolService().Acquire())
			{
				db.ExecuteQuery(StringTable.Resolve(-1508961839) + MySqlHelper.EscapeString(text) + StringTable.Resolve(-1508942460) + ownerId.ToString() + StringTable.Resolve(-1508944519));
			}
			entries.Remove(Find(text));
		}
	}

	public void Load()
	{
		entries.Clear();
		DataTable dataTable = null;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			dataTable = db.ReadTable(StringTable.Resolve(-1508962016) + ownerId.ToString() + StringTable.Resolve(-1508942356));
		}
		if (dataTable == null)
		{
			return;
		}
		foreach (DataRow dataRow in dataTable.Rows)
		{
			this.AddEntry((string)dataRow[StringTable.Resolve(-1508961956)], (int)dataRow[StringTable.Resolve(-1508961971)], false);
		}
	}

	public PacketWriter BuildPacket()
	{
		List<NamedValue> list = new List<NamedValue>();
		PacketWriter packet = new PacketWriter(229u);
		packet.WriteInt(this.CountEntries());
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				packet.WriteSeparatedString(entry.Name);
				if (entry.Value > 0)
				{
					list.Add(entry);
				}
			}
		}
		packet.WriteInt(list.Count);
		foreach (NamedValue entry2 in list)
		{
			packet.WriteInt(entry2.Value);
			packet.WriteSeparatedString(entry2.Name);
		}
		return packet;
	}
}
