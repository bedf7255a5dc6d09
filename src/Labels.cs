/// <summary>
/// Returns one fixed string from the string table through GetLabel.
/// </summary>
internal sealed class Labels
{
	public Labels()
	{
	}

	public static string GetLabel()
	{
		return StringTable.Resolve(-1508961630);
	}
}
