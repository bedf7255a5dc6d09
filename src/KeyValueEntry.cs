/// <summary>
/// Cached item row: its id and text.
/// </summary>
internal sealed class KeyValueEntry
{
    public uint Key;
    public string Value;

    public KeyValueEntry(uint pKey, string pValue)
    {
        Key = pKey;
        Value = pValue;
    }
}
