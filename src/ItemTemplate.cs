/*
 * Carries one item definition's fields as passed to the constructor, which also parses the
 * comma-separated requirements text into a list of integers. Only the id is kept private and
 * exposed through GetId; every other field is public and writable.
 */
using System;
using System.Collections.Generic;

internal sealed class ItemTemplate
{
	private uint id;

	public int Level;

	public string Title;

	public string Code;

	public string Notes;

	public int Width;

	public int Length;

	public double Weight;

	public bool IsEnabled;

	public bool IsHidden;

	public bool IsFixed;

	public bool CanSell;

	public bool CanTrade;

	public bool IsStackable;

	public bool IsQuest;

	public bool IsUnique;

	public string Tooltip;

	public List<int> Requirements;

	public int Cooldown;

	public ItemTemplate(uint id, int level, string title, string code, string notes, int width, int length, double weight, bool isEnabled, bool isHidden, bool isFixed, bool canSell, bool canTrade, bool isStackable, bool isQuest, bool isUnique, string tooltip, int cooldown, string requirements)
	{
		this.id = id;
		this.Level = level;
		this.Title = title;
		this.Code = code;
		this.Notes = notes;
		this.Width = width;
		this.Length = length;
		this.Weight = weight;
		this.IsEnabled = isEnabled;
		this.IsHidden = isHidden;
		this.IsFixed = isFixed;
		this.CanSell = canSell;
		this.CanTrade = canTrade;
		this.IsStackable = isStackable;
		this.IsQuest = isQuest;
		this.IsUnique = isUnique;
		this.Tooltip = tooltip;
		this.Cooldown = cooldown;
		this.Requirements = new List<int>();
		// "4,7" yields [4, 7]; an empty string splits into one empty piece, so int.Parse throws,
		// as it does for any non-numeric piece, and null text throws on Split.
		string[] array = requirements.Split(new char[]
		{
			','
		});
		for (int i = 0; i < array.Length; i++)
		{
			this.Requirements.Add(int.Parse(array[i]));
		}
	}

	public uint GetId()
	{
		return this.id;
	}


}
