/*
 * Holds three lookup tables loaded from the database: items by id, names mapped to a minimum
 * level, and key-to-value pairs. LoadItems and LoadIds each clear their tables before refilling
 * them, so a reload replaces rather than merges. Queries answer whether a level reaches a name's
 * threshold and list every name a level or a value qualifies for, and GetNamesFor combines both
 * for an item record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

internal sealed class ItemCatalog
{
	private Dictionary<uint, KeyValueEntry> items;

	private Dictionary<string, uint> levels;

	private Dictionary<string, string> values;

	public ItemCatalog()
	{
		this.items = new Dictionary<uint, KeyValueEntry>();
		this.levels = new Dictionary<string, uint>();
		this.values = new Dictionary<string, string>();
	}

	public void LoadItems()
	{
		this.ClearItems();
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			dataTable = dbSession.ReadTable(StringTable.Resolve(-1508961481));
		}
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				// Dictionary.Add throws on a repeated id, so the table must hold each id once; a
				// throw leaves the rows read so far loaded.
				this.items.Add((uint)dataRow[StringTable.Resolve(-1508946189)], new KeyValueEntry((uint)dataRow[StringTable.Resolve(-1508946189)], (string)dataRow[StringTable.Resolve(-1508946956)]));
			}
		}
	}

	public void LoadIds()
	{
		this.ClearIds();
		DataTable levelTable = null;
		DataTable valueTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			levelTable = dbSession.ReadTable(StringTable.Resolve(-1508961527));
			valueTable = dbSession.ReadTable(StringTable.Resolve(-1508961426));
		}
		if (levelTable != null)
		{
			foreach (DataRow levelRow in levelTable.Rows)
			{
				// Level names are lowercased on load, so ContainsName and IsLevelReached find a
				// name only when it is passed in lowercase; two names equal after lowercasing make
				// Add throw.
				this.levels.Add(levelRow[StringTable.Resolve(-1508961462)].ToString().ToLower(), (uint)levelRow[StringTable.Resolve(-1508959041)]);
			}
		}
		if (valueTable != null)
		{
			foreach (DataRow valueRow in valueTable.Rows)
			{
				this.values.Add((string)valueRow[StringTable.Resolve(-1508961462)], (string)valueRow[StringTable.Resolve(-1508959056)]);
			}
		}
	}

	/// <summary>
	/// An unknown name returns false; otherwise level 5 against a threshold of 3 gives true, and
	/// level 2 gives false.
	/// </summary>
	public bool IsLevelReached(uint level, string name)
	{
		if (!this.ContainsName(name))
		{
			return false;
		}
		return level >= this.levels[name];
	}

	/// <summary>
	/// A missing key gives false rather than throwing; the value comparison is ordinal and
	/// case-sensitive.
	/// </summary>
	public bool HasValue(string value, string key)
	{
		return this.values.ContainsKey(key) && this.values[key] == value;
	}

	public KeyValueEntry GetItem(uint id)
	{
		if (!this.ContainsItem(id))
		{
			return null;
		}
		return this.items[id];
	}

	public List<string> GetNamesFor(ItemRecord record)
	{
		List<string> list = new List<string>();
		// Names reached by PermissionLevel are listed first, then names whose value matches any
		// entry from GetBuffNames; a name can appear in both.
		list.AddRange(this.GetNamesUpTo(record.PermissionLevel));
		foreach (string value in record.GetBuffs().GetBuffNames())
		{
			list.AddRange(this.GetKeysWithValue(value));
		}
		return list;
	}

	public List<string> GetNamesUpTo(uint level)
	{
		List<string> list = new List<string>();
		bool lockTaken = false;
		try
		{
			Monitor.Enter(this.levels, ref lockTaken);
			foreach (KeyValuePair<string, uint> keyValuePair in this.levels)
			{
				// Every name whose threshold is at or below the level is added, in dictionary
				// enumeration order; for level 3 with thresholds a=1, b=3, c=4 the result is a and
				// b.
				if (level >= keyValuePair.Value && !list.Contains(keyValuePair.Key))
				{
					list.Add(keyValuePair.Key);
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(this.levels);
			}
		}
		return list;
	}

	public List<string> GetKeysWithValue(string value)
	{
		List<string> list = new List<string>();
		bool lockTaken = false;
		try
		{

            Monitor.Enter(this.levels, ref lockTaken);
			foreach (KeyValuePair<string, string> keyValuePair in this.values)
			{
				if (keyValuePair.Value == value)
				{
					list.Add(keyValuePair.Key);
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(this.levels);
			}
		}
		return list;
	}

	public bool ContainsItem(uint id)
	{
		return this.items.ContainsKey(id);
	}

	public bool ContainsName(string name)
	{
		return this.levels.ContainsKey(name);
	}

	public void ClearItems()
	{
		this.items.Clear();
	}

	public void ClearIds()
	{
		this.levels.Clear();
		this.values.Clear();
	}


}
