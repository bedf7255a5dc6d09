/*
 * Loads a companion record by id and keeps its enabled flag, tier and three skill slots in memory.
 * Enable, Disable and SetSkill write each change to the database before updating the fields. Each
 * skill column holds comma-separated text that ParseSkill splits into name, level and flag,
 * replacing an unknown name with a default name. ToStatusString renders the enabled flag, the tier
 * and the skill slot chosen by Tier as one delimited string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

internal sealed class Companion
{
	public bool Enabled;

	public int Tier;

	public List<SkillSlot> Skills;

	public uint Id;

	/// <summary>
	/// Throws ArgumentException when the query built from id returns no row. The three skill
	/// columns are parsed in order, so Skills[0], Skills[1] and Skills[2] hold slots 1, 2 and 3.
	/// </summary>
	public Companion(uint id)
	{
		this.Id = id;
		DataRow dataRow = null;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			dataRow = db.ReadDataRow(StringTable.Resolve(-1508957680) + id.ToString() + StringTable.Resolve(-1508944519));
		}
		if (dataRow == null)
		{
			throw new ArgumentException();
		}
		Enabled = App.ParseBool(dataRow[StringTable.Resolve(-1508939273)].ToString());
		Tier = (int)dataRow[StringTable.Resolve(-1508957283)];
		Skills = new List<SkillSlot>();
		Skills.Add(ParseSkill((string)dataRow[StringTable.Resolve(-1508957304)]));
		Skills.Add(ParseSkill((string)dataRow[StringTable.Resolve(-1508957189)]));
		Skills.Add(ParseSkill((string)dataRow[StringTable.Resolve(-1508957206)]));
	}

	public void Enable()
	{
		Enabled = true;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.ExecuteQuery(StringTable.Resolve(-1508957225) + Id.ToString() + StringTable.Resolve(-1508944519));
		}
	}

	public void Disable()
	{
		Enabled = false;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.ExecuteQuery(StringTable.Resolve(-1508957427) + Id.ToString() + StringTable.Resolve(-1508944519));
		}
	}

	/// <summary>
	/// Does nothing for unknown names or for levels outside 0 to 255. Callers must pass slot 1 to
	/// 3, because GetSkill indexes Skills[slot - 1] after the database write.
	/// </summary>
	public void SetSkill(int slot, string name, int level, bool visible)
	{
		if (!IsValidSkillName(name) || !IsValidLevel(level))
		{
			return;
		}
		string column;
		switch (slot)
		{
		case 1:
			column = StringTable.Resolve(-1508954959);
			break;
		case 2:
			column = StringTable.Resolve(-1508954945);
			break;
		case 3:
			column = StringTable.Resolve(-1508957365);
			break;
		default:
			column = StringTable.Resolve(-1508954959);
			break;
		}
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.ExecuteQuery(StringTable.Resolve(-1508954965) + column + StringTable.Resolve(-1508942251) + name + StringTable.Resolve(-1508945256) + level.ToString() + StringTable.Resolve(-1508945256) + App.FormatBool(visible).ToString() + StringTable.Resolve(-1508954887) + Id.ToString() + StringTable.Resolve(-1508944519));
		}
		this.GetSkill(slot).Name = name;
		this.GetSkill(slot).Level = level;
		this.GetSkill(slot).Visible = visible;
	}

	/// <summary>
	/// Expects at least three comma-separated parts; fewer parts, or a level that is not an
	/// integer, throw. For example, parts A, 5 and B give A's name if it is valid (otherwise the
	/// default), level 5 and ParseBool(B).
	/// </summary>
	public SkillSlot ParseSkill(string data)
	{
		char[] separator = new char[1]
		{
			','
		};
		string[] parts = data.Split(separator);
		if (!this.IsValidSkillName(parts[0]))
		{
			parts[0] = StringTable.Resolve(-1508954909);
		}
		return new SkillSlot(parts[0], int.Parse(parts[1]), App.ParseBool(parts[2]));
	}

	/// <summary>
	/// Takes a 1-based slot number, so slot 1 reads Skills[0]. A null entry yields a new default
	/// slot with level 255, and that slot is not stored in Skills.
	/// </summary>
	public SkillSlot GetSkill(int slot)
	{
		slot--;
		if (Skills[slot] != null)
		{
			return Skills[slot];
		}
		return new SkillSlot(StringTable.Resolve(-1508954909), 255, false);
	}

	/// <summary>
	/// Accepts exactly the seven names in the shared table, with case-sensitive matching; null or
	/// any other name returns false. The table is built on first use and kept in
	/// LookupTables.ModeIndexMap.
	/// </summary>
	public bool IsValidSkillName(string name)
	{
		string key;
		if ((key = name) != null)
		{
			if (LookupTables.ModeIndexMap == null)
			{
				Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
				dictionary.Add(StringTable.Resolve(-1508954909), 0);
				dictionary.Add(StringTable.Resolve(-1508954927), 1);
				dictionary.Add(StringTable.Resolve(-1508954937), 2);
				dictionary.Add(StringTable.Resolve(-1508955083), 3);
				dictionary.Add(StringTable.Resolve(-1508955093), 4);
				dictionary.Add(StringTable.Resolve(-1508955111), 5);
				dictionary.Add(StringTable.Resolve(-1508955121), 6);
				LookupTables.ModeIndexMap = dictionary;
			}
			int index;
			if (LookupTables.ModeIndexMap.TryGetValue(key, out index))
			{
				switch (index)
				{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The range is inclusive: 0 and 255 pass, while -1 and 256 fail.
	/// </summary>
	public bool IsValidLevel(int level)
	{
		if (level < 0 || level > 255)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses Tier as the slot number, so Tier must be 1 to 3. The fields come out in this order: 2
	/// or 1 for enabled, the tier, 2 or 1 for visible, the skill name and the level, with the same
	/// separator between each.
	/// </summary>
	public string ToStatusString()
	{
		SkillSlot skill = this.GetSkill(Tier);
		StringBuilder stringBuilder = new StringBuilder();
		if (Enabled)
		{
			stringBuilder.Append(2);
		}
		else
		{
			stringBuilder.Append(1);
		}
		stringBuilder.Append(StringTable.Resolve(-1508945256));
		stringBuilder.Append(Tier);
		stringBuilder.Append(StringTable.Resolve(-1508945256));
		if (skill.Visible)
		{
			stringBuilder.Append(2);
		}
		else
		{
			stringBuilder.Append(1);
		}
		stringBuilder.Append(StringTable.Resolve(-1508945256));
		stringBuilder.Append(skill.Name);
		stringBuilder.Append(StringTable.Resolve(-1508945256));
		stringBuilder.Append(skill.Level);
		return stringBuilder.ToString();
	}
}
