/// <summary>
/// Pairs a name with an integer value in two public, mutable fields.
/// </summary>
internal sealed class NamedValue
{
    public string Name;
    public int Value;

    public NamedValue(string pName, int pValue)
    {
        Name = pName;
        Value = pValue;
    }
}
