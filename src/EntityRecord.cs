using System.Data;

/// <summary>
/// The stored values of one zone: zv is its id, zw its name, zz its category, aad the number of
/// units in it, aae the most it takes, aag its zone type (a SettingDefinition name) and aam, aan
/// the extent of its grid. It is filled from a database row, from a loaded Zone, or with only an
/// id, and written into listings.
/// </summary>
internal sealed class EntityRecord
{
    public uint zv;
    public string zw;
    public string zx;
    public string zy;
    public int zz;
    public int aaa;
    public int aab;
    public string aac;
    public int aad;
    public int aae;
    public bool aaf;
    public string aag;
    public bool aah;
    public bool aai;
    public int aaj;
    public int aak;
    public string aal;
    public int aam;
    public int aan;
    public bool aao;
    public bool aap;
    public bool aaq;

    public void aar(uint id)
    {
        zv = id;
    }

    /// <summary>
    /// Reads the columns in field order, zv at 0 to aaq at 21.
    /// </summary>
    public void aar(DataRow row)
    {
        zv = (uint)row[0];
        zw = (string)row[1];
        zx = (string)row[2];
        zy = (string)row[3];
        zz = (int)row[4];
        aaa = (int)row[5];
        aab = (int)row[6];
        aac = (string)row[7];
        aad = (int)row[8];
        aae = (int)row[9];
        aaf = App.ParseBool(row[10].ToString());
        aag = (string)row[11];
        aah = App.ParseBool(row[12].ToString());
        aai = App.ParseBool(row[13].ToString());
        aaj = (int)row[14];
        aak = (int)row[15];
        aal = (string)row[16];
        aam = (int)row[17];
        aan = (int)row[18];
        aao = App.ParseBool(row[19].ToString());
        aap = App.ParseBool(row[20].ToString());
        aaq = App.ParseBool(row[21].ToString());
    }

    /// <summary>
    /// Copies the zone's values; aad becomes the number of units in it now.
    /// </summary>
    public void aar(Zone zone)
    {
        zv = zone.zv;
        zw = zone.zw;
        zx = zone.zx;
        zy = zone.zy;
        zz = zone.zz;
        aaa = zone.aaa;
        aab = zone.aab;
        aac = zone.aac;
        lock (zone.Units)
        {
            aad = zone.Units.Count;
        }
        aae = zone.aae;
        aaf = zone.aaf;
        aag = zone.aag;
        aah = zone.aah;
        aai = zone.aai;
        aaj = zone.aaj;
        aak = zone.aak;
        aal = zone.aal;
        aam = zone.aor().td;
        aan = zone.aor().te;
        aao = zone.aao;
        aap = zone.aap;
        aaq = zone.aaq;
    }

    /// <summary>
    /// Writes the fields in order; live follows aad and tells whether that count comes from a
    /// loaded zone.
    /// </summary>
    public void aar(PacketWriter packet, bool live)
    {
        packet.WriteUInt(zv);
        packet.WriteSeparatedString(zw);
        packet.WriteSeparatedString(zx);
        packet.WriteSeparatedString(zy);
        packet.WriteInt(zz);
        packet.WriteInt(aaa);
        packet.WriteInt(aab);
        packet.WriteSeparatedString(aac);
        packet.WriteInt(aad);
        packet.WriteBool(live);
        packet.WriteInt(aae);
        packet.WriteBool(aaf);
        packet.WriteSeparatedString(aag);
        packet.WriteBool(aah);
        packet.WriteBool(aai);
        packet.WriteInt(aaj);
        packet.WriteInt(aak);
        packet.WriteSeparatedString(aal);
        packet.WriteInt(aam);
        packet.WriteInt(aan);
        packet.WriteBool(aao);
        packet.WriteBool(aap);
        packet.WriteBool(aaq);
    }

    /// <summary>
    /// True when the zone is full: as many units as it takes, or more.
    /// </summary>
    public bool aar()
    {
        return aad >= aae;
    }

    public ZoneMap atq()
    {
        return new ZoneMap(aam, aan);
    }
}
