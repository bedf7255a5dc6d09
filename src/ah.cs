/// <summary>
/// A guild: its id and name.
/// </summary>
internal sealed class ah
{
    private uint id;
    public string sh;

    public ah(uint pId, string pName)
    {
        id = pId;
        sh = pName;
    }

    public uint si()
    {
        return id;
    }
}
