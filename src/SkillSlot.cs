/// <summary>
/// Mutable holder for one skill's name, level and visibility flag, stored exactly as given.
/// </summary>
internal sealed class SkillSlot
{
	public string Name;

	public int Level;

	public bool Visible;

	public SkillSlot(string name, int level, bool visible)
	{
		this.Name = name;
		this.Level = level;
		this.Visible = visible;
	}
}
