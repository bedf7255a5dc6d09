/// <summary>
/// Holds instance and template IDs. Every GetTemplate call looks the template up again.
/// </summary>
internal sealed class SpawnedEntity
{
    public uint InstanceId;
    public uint TemplateId;
    public string DisplayName;

    public SpawnedEntity(uint pAvatarId, uint pAvatarHairId, string pAvatarName)
    {
        InstanceId = pAvatarId;
        TemplateId = pAvatarHairId;
        DisplayName = pAvatarName;
    }

    public void WriteSpawnData(PacketWriter pPartyList, bool pFullInfo)
    {
        pPartyList.WriteUInt(InstanceId);
        pPartyList.WriteInt(0);
        pPartyList.WriteSeparatedString(GetTemplate().Notes.ToUpper());
        pPartyList.WriteUInt(InstanceId);
        pPartyList.WriteInt(GetTemplate().Level);

        // Category code: 3, 2 or 4 by the first matching substring in Code, otherwise 0. The order
        // of the checks decides overlapping matches.
        if (GetTemplate().Code.Contains(StringTable.Resolve(-1508953824)))
            pPartyList.WriteInt(3);
        else if (GetTemplate().Code.Contains(StringTable.Resolve(-1508945500)))
            pPartyList.WriteInt(2);
        else if (GetTemplate().Code.Contains(StringTable.Resolve(-1508945528)))
            pPartyList.WriteInt(4);
        else pPartyList.WriteInt(0);

        pPartyList.WriteSeparatedString(DisplayName);
        pPartyList.WriteBool(GetTemplate().CanSell);
        pPartyList.WriteBool(GetTemplate().CanTrade);
        pPartyList.WriteBool(GetTemplate().IsUnique);
        pPartyList.WriteInt(App.GetHost().GetTemplates().atf().mc(this));
        pPartyList.WriteInt(-1);

        // One template kind adds an extra empty string and -1; the client must expect these
        // fields.
        if (GetTemplate().Notes.ToLower() == StringTable.Resolve(-1508946571))
        {
            pPartyList.WriteSeparatedString(string.Empty);
            pPartyList.WriteInt(-1);
        }
    }

    public ItemTemplate GetTemplate()
    {
        return App.GetHost().GetServers().Find(TemplateId);
    }
}
