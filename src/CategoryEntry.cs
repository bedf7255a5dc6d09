/// <summary>
/// Catalog entry: id, name and the row's third value.
/// </summary>
internal sealed class CategoryEntry
{
    public int Id;
    public string Name;
    public int Value;

    public CategoryEntry(int pId, string pName, int pValue)
    {
        Id = pId;
        Name = pName;
        Value = pValue;
    }
}
