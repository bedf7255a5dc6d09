/// <summary>
/// A group held in a ClusterRegistry. IsNew is cleared once the group is added to a registry.
/// </summary>
internal sealed class GroupEntry
{
    public uint Id;
    public bool IsNew;

    public GroupEntry(uint pId, bool pIsNew)
    {
        Id = pId;
        IsNew = pIsNew;
    }

    public void Serialize(PacketWriter pPacket)
    {
        pPacket.WriteUInt(Id);
    }
}
