/// <summary>
/// Catalog entry: id, name and the row's third value.
/// </summary>
internal sealed class aq
{
    public int ug;
    public string uh;
    public int Value;

    public aq(int pId, string pName, int pValue)
    {
        ug = pId;
        uh = pName;
        Value = pValue;
    }
}
