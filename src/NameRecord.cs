/// <summary>
/// Holds an id with a label, a path and a parent id; only the id is read-only.
/// </summary>
internal sealed class NameRecord
{
	private uint id;

	public string Label;

	public string Path;

	public uint Parent;

	public NameRecord(uint id, string label, string path, uint parent)
	{
		this.id = id;
		this.Label = label;
		this.Path = path;
		this.Parent = parent;
	}

	public uint GetId()
	{
		return this.id;
	}

}
