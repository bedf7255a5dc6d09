/// <summary>
/// A guild: its id and name.
/// </summary>
internal sealed class Guild
{
    private uint id;
    public string Name;

    public Guild(uint pId, string pName)
    {
        id = pId;
        Name = pName;
    }

    public uint GetId()
    {
        return id;
    }
}
