/// <summary>
/// An offer with id, name, rank, slots and price, plus template ids parsed from a comma-separated
/// string. HasMultipleTemplates is true for more than one id. GetSingleTemplate looks up the first
/// id only when there is a single one. WritePacket throws NotImplementedException for
/// multi-template offers. Otherwise it writes id, name, rank, slots, a fixed 1, the template's
/// notes and level, an empty string, price and -1. Example: "4,9" yields two ids, so WritePacket
/// throws.
/// </summary>
internal sealed class DropTable
{
    public uint Id;

    public System.Collections.Generic.List<uint> TemplateIds;

    public string Name;
    public int Rank;
    public int Slots;
    public int Price;

    /// <summary>
    /// pTemplateIds is a comma-separated list of template IDs; uint.Parse throws on empty or
    /// non-numeric parts.
    /// </summary>
    public DropTable(uint pId, string pName, string pTemplateIds, int pRank, int pSlots, int pPrice)
    {
        Id = pId;
        Name = pName;
        TemplateIds = new System.Collections.Generic.List<uint>();
        foreach (var fTemplateId in pTemplateIds.Split(','))
            TemplateIds.Add(uint.Parse(fTemplateId));
        Rank = pRank;
        Slots = pSlots;
        Price = pPrice;
    }

    public bool HasMultipleTemplates()
    {
        if (TemplateIds.Count > 1)
            return true;

        return false;
    }

    public ItemTemplate GetSingleTemplate()
    {
        if (HasMultipleTemplates())
            return null;

        return App.GetHost().GetServers().Find(TemplateIds[0]);
    }

    public void WritePacket(PacketWriter pPacket)
    {
        if (HasMultipleTemplates())
            throw new System.NotImplementedException(StringTable.Resolve(-1508953397) + Id + StringTable.Resolve(-1508953573));

        pPacket.WriteUInt(Id);
        pPacket.WriteSeparatedString(Name);
        pPacket.WriteInt(Rank);
        pPacket.WriteInt(Slots);
        pPacket.WriteInt(1);
        pPacket.WriteSeparatedString(GetSingleTemplate().Notes);
        pPacket.WriteInt(GetSingleTemplate().Level);
        pPacket.WriteSeparatedString(string.Empty);
        pPacket.WriteInt(Price);
        pPacket.WriteInt(-1);
    }
}
