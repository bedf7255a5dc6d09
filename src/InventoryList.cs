/*
 * Keeps a per-owner list of named integer values that is loaded from and saved to the database,
 * and serialises it into a packet. Lookups compare names case-insensitively, and AddEntry skips
 * names already present, so each name appears once. Load clears the list and re-adds every row
 * without saving. Only entries with a value above zero count as active. SetValue and ResetValues
 * change memory only.
 */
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
		int count = 0;
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				if (entry.Value > 0)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the live list rather than a copy, so changes made through it bypass the lock and the
	/// database.
	/// </summary>
	public List<NamedValue> GetEntries()
	{
		return entries;
	}

	/// <summary>
	/// Lowercases both names on every comparison and returns the first match, or null if there is
	/// none.
	/// </summary>
	public NamedValue Find(string name)
	{
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				if (name.ToLower() == entry.Name.ToLower())
				{
					return entry;
				}
			}
		}
		return null;
	}

	public bool Contains(string name)
	{
		if (Find(name) != null)
		{
			return true;
		}
		return false;
	}

	public void Add(string name, bool save)
	{
		this.AddEntry(name, 0, save);
	}

	/// <summary>
	/// A name already present, in any letter case, leaves both the list and the database untouched.
	/// With save true, the row is inserted before the entry is added in memory.
	/// </summary>
	public void AddEntry(string name, int value, bool save)
	{
		if (Contains(name))
		{
			return;
		}
		if (save)
		{
			using (DbSession db = App.GetDbPoolService().Acquire())
			{
				db.ExecuteQuery(StringTable.Resolve(-1508961893) + ownerId.ToString() + StringTable.Resolve(-1508945590) + MySqlHelper.EscapeString(name) + StringTable.Resolve(-1508945590) + value.ToString() + StringTable.Resolve(-1508945239));
			}
		}
		entries.Add(new NamedValue(name, value));
	}

	public void SetValue(string name, int value)
	{
		NamedValue entry = Find(name);
		if (entry != null)
		{
			entry.Value = value;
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

	/// <summary>
	/// Deletes the database row, then removes the first case-insensitive match from memory. An
	/// unknown name does nothing.
	/// </summary>
	public void Remove(string name)
	{
		if (Contains(name))
		{
			using (DbSession db = App.GetDbPoolService().Acquire())
			{
				db.ExecuteQuery(StringTable.Resolve(-1508961839) + MySqlHelper.EscapeString(name) + StringTable.Resolve(-1508942460) + ownerId.ToString() + StringTable.Resolve(-1508944519));
			}
			entries.Remove(Find(name));
		}
	}

	/// <summary>
	/// If the query returns no table, the list stays empty after the Clear.
	/// </summary>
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

	/// <summary>
	/// The packet holds the total count and every name, then the count of entries above zero,
	/// followed by the value and name of each. For example, entries A=0 and B=3 give 2, A, B, then
	/// 1, 3, B.
	/// </summary>
	public PacketWriter BuildPacket()
	{
		List<NamedValue> activeEntries = new List<NamedValue>();
		PacketWriter packet = new PacketWriter(229u);
		packet.WriteInt(this.CountEntries());
		lock (entries)
		{
			foreach (NamedValue entry in entries)
			{
				packet.WriteSeparatedString(entry.Name);
				if (entry.Value > 0)
				{
					activeEntries.Add(entry);
				}
			}
		}
		packet.WriteInt(activeEntries.Count);
		foreach (NamedValue activeEntry in activeEntries)
		{
			packet.WriteInt(activeEntry.Value);
			packet.WriteSeparatedString(activeEntry.Name);
		}
		return packet;
	}
}
