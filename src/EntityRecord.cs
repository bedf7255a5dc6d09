using System.Data;

/// <summary>
/// The stored values of one zone: Id, Name, CategoryId, UnitCount (the number of units in it),
/// MaxUnits (the most it takes), TypeName (its zone type, a SettingDefinition name) and MapMaxX,
/// MapMaxY (the extent of its grid). It is filled from a database row, from a loaded Zone, or with
/// only an id, and written into listings.
/// </summary>
internal sealed class EntityRecord
{
    public uint Id;
    public string Name;
    public string zx;
    public string zy;
    public int CategoryId;
    public int aaa;
    public int aab;
    public string aac;
    public int UnitCount;
    public int MaxUnits;
    public bool aaf;
    public string TypeName;
    public bool aah;
    public bool aai;
    public int aaj;
    public int aak;
    public string aal;
    public int MapMaxX;
    public int MapMaxY;
    public bool aao;
    public bool aap;
    public bool aaq;

    public void SetId(uint id)
    {
        Id = id;
    }

    /// <summary>
    /// Reads the columns in field order, Id at 0 to aaq at 21.
    /// </summary>
    public void LoadFromRow(DataRow row)
    {
        Id = (uint)row[0];
        Name = (string)row[1];
        zx = (string)row[2];
        zy = (string)row[3];
        CategoryId = (int)row[4];
        aaa = (int)row[5];
        aab = (int)row[6];
        aac = (string)row[7];
        UnitCount = (int)row[8];
        MaxUnits = (int)row[9];
        aaf = App.ParseBool(row[10].ToString());
        TypeName = (string)row[11];
        aah = App.ParseBool(row[12].ToString());
        aai = App.ParseBool(row[13].ToString());
        aaj = (int)row[14];
        aak = (int)row[15];
        aal = (string)row[16];
        MapMaxX = (int)row[17];
        MapMaxY = (int)row[18];
        aao = App.ParseBool(row[19].ToString());
        aap = App.ParseBool(row[20].ToString());
        aaq = App.ParseBool(row[21].ToString());
    }

    /// <summary>
    /// Copies the zone's values; UnitCount becomes the number of units in it now.
    /// </summary>
    public void CopyFromZone(Zone zone)
    {
        Id = zone.Id;
        Name = zone.Name;
        zx = zone.zx;
        zy = zone.zy;
        CategoryId = zone.CategoryId;
        aaa = zone.aaa;
        aab = zone.aab;
        aac = zone.aac;
        lock (zone.Units)
        {
            UnitCount = zone.Units.Count;
        }
        MaxUnits = zone.MaxUnits;
        aaf = zone.aaf;
        TypeName = zone.TypeName;
        aah = zone.aah;
        aai = zone.aai;
        aaj = zone.aaj;
        aak = zone.aak;
        aal = zone.aal;
        MapMaxX = zone.GetMap().MaxX;
        MapMaxY = zone.GetMap().MaxY;
        aao = zone.aao;
        aap = zone.aap;
        aaq = zone.aaq;
    }

    /// <summary>
    /// Writes the fields in order; live follows UnitCount and tells whether that count comes from a
    /// loaded zone.
    /// </summary>
    public void WriteTo(PacketWriter packet, bool live)
    {
        packet.WriteUInt(Id);
        packet.WriteSeparatedString(Name);
        packet.WriteSeparatedString(zx);
        packet.WriteSeparatedString(zy);
        packet.WriteInt(CategoryId);
        packet.WriteInt(aaa);
        packet.WriteInt(aab);
        packet.WriteSeparatedString(aac);
        packet.WriteInt(UnitCount);
        packet.WriteBool(live);
        packet.WriteInt(MaxUnits);
        packet.WriteBool(aaf);
        packet.WriteSeparatedString(TypeName);
        packet.WriteBool(aah);
        packet.WriteBool(aai);
        packet.WriteInt(aaj);
        packet.WriteInt(aak);
        packet.WriteSeparatedString(aal);
        packet.WriteInt(MapMaxX);
        packet.WriteInt(MapMaxY);
        packet.WriteBool(aao);
        packet.WriteBool(aap);
        packet.WriteBool(aaq);
    }

    /// <summary>
    /// True when the zone is full: as many units as it takes, or more.
    /// </summary>
    public bool IsFull()
    {
        return UnitCount >= MaxUnits;
    }

    public ZoneMap CreateMap()
    {
        return new ZoneMap(MapMaxX, MapMaxY);
    }
}
