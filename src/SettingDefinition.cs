/// <summary>
/// One zone type that players may create, loaded by EntityCache.LoadSettings and keyed by Name.
/// When Restricted is set, only characters with the required right may create zones of this type.
/// </summary>
internal sealed class SettingDefinition
{
    public string Name;
    public int EntryX;
    public int EntryY;
    public double EntryZ;
    public int EntryRotation;
    public string Layout;
    public string Fixtures;
    public bool Restricted;

    public SettingDefinition(string name, int entryX, int entryY, double entryZ, int entryRotation, string layout, string fixtures, bool restricted)
    {
        Name = name;
        EntryX = entryX;
        EntryY = entryY;
        EntryZ = entryZ;
        EntryRotation = entryRotation;
        Layout = layout;
        Fixtures = fixtures;
        Restricted = restricted;
    }
}
