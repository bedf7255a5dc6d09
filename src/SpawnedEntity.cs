/// <summary>
/// An instance of an item template, with instance id, template id and display name. WriteSpawnData
/// writes: instance id, 0, uppercased template notes, instance id again, level, then a code of 3,
/// 2, 4 or 0 chosen by which of three substrings appears first in the template's Code. It then
/// writes the display name, the CanSell, CanTrade and IsUnique flags, a value from the spawn values
/// table, and -1. Templates with one particular notes value get an extra empty string and -1.
/// GetTemplate repeats the lookup by TemplateId on each call.
/// </summary>
internal sealed class SpawnedEntity
{
    public uint InstanceId;
    public uint TemplateId;
    public string DisplayName;

    public SpawnedEntity(uint pInstanceId, uint pTemplateId, string pDisplayName)
    {
        InstanceId = pInstanceId;
        TemplateId = pTemplateId;
        DisplayName = pDisplayName;
    }

    public void WriteSpawnData(PacketWriter pPacket, bool pFullInfo)
    {
        pPacket.WriteUInt(InstanceId);
        pPacket.WriteInt(0);
        pPacket.WriteSeparatedString(GetTemplate().Notes.ToUpper());
        pPacket.WriteUInt(InstanceId);
        pPacket.WriteInt(GetTemplate().Level);

        if (GetTemplate().Code.Contains(StringTable.Resolve(-1508953824)))
            pPacket.WriteInt(3);
        else if (GetTemplate().Code.Contains(StringTable.Resolve(-1508945500)))
            pPacket.WriteInt(2);
        else if (GetTemplate().Code.Contains(StringTable.Resolve(-1508945528)))
            pPacket.WriteInt(4);
        else pPacket.WriteInt(0);

        pPacket.WriteSeparatedString(DisplayName);
        pPacket.WriteBool(GetTemplate().CanSell);
        pPacket.WriteBool(GetTemplate().CanTrade);
        pPacket.WriteBool(GetTemplate().IsUnique);
        pPacket.WriteInt(App.GetHost().GetTemplates().GetSpawnValues().GetValue(this));
        pPacket.WriteInt(-1);

        if (GetTemplate().Notes.ToLower() == StringTable.Resolve(-1508946571))
        {
            pPacket.WriteSeparatedString(string.Empty);
            pPacket.WriteInt(-1);
        }
    }

    public ItemTemplate GetTemplate()
    {
        return App.GetHost().GetServers().Find(TemplateId);
    }
}
