/// <summary>
/// Plain name and integer pair.
/// </summary>
internal sealed class NamedValue
{
    public string Name;
    public int Value;

    public NamedValue(string pUserName, int pDelay)
    {
        Name = pUserName;
        Value = pDelay;
    }
}
