internal sealed class DropTable
{
    public uint Id;

    public System.Collections.Generic.List<uint> TemplateIds;

    public string Name;
    public int Rank;
    public int Slots;
    public int Price;

    /// <summary>
    /// pGameMode is a comma-separated list of template IDs; uint.Parse throws on empty or
    /// non-numeric parts.
    /// </summary>
    public DropTable(uint pId, string pPlayMode, string pGameMode, int pPartySize, int pMapSelMode, int pArenaTypeId)
    {
        Id = pId;
        Name = pPlayMode;
        TemplateIds = new System.Collections.Generic.List<uint>();
        foreach (var info in pGameMode.Split(','))
            TemplateIds.Add(uint.Parse(info));
        Rank = pPartySize;
        Slots = pMapSelMode;
        Price = pArenaTypeId;
    }

    public bool HasMultipleTemplates()
    {
        if (TemplateIds.Count > 1)
            return true;

        return false;
    }

    /// <summary>
    /// Returns null when there is more than one template. An empty list throws at index 0.
    /// </summary>
    public ItemTemplate GetSingleTemplate()
    {
        if (HasMultipleTemplates())
            return null;

        return App.GetHost().GetServers().Find(TemplateIds[0]);
    }

    public void WritePacket(PacketWriter pList)
    {
        // Only single-template tables can be written; multiple templates throw.
        if (HasMultipleTemplates())
            throw new System.NotImplementedException(StringTable.Resolve(-1508953397) + Id + StringTable.Resolve(-1508953573));

        pList.WriteUInt(Id);
        pList.WriteSeparatedString(Name);
        pList.WriteInt(Rank);
        pList.WriteInt(Slots);
        pList.WriteInt(1);
        pList.WriteSeparatedString(GetSingleTemplate().Notes);
        pList.WriteInt(GetSingleTemplate().Level);
        pList.WriteSeparatedString(string.Empty);
        pList.WriteInt(Price);
        pList.WriteInt(-1);
    }
}
