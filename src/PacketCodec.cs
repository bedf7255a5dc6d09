/// <summary>
/// The 2- and 3-byte numbers of the frame headers: each byte is 64 plus 6 bits of the value, most
/// significant first.
/// </summary>
internal static class PacketCodec
{
    public static byte[] Encode(uint value, int length)
    {
        byte[] bytes = new byte[length];
        for (int i = 0; i < length; i++)
        {
            bytes[length - 1 - i] = (byte)(64 + ((value >> (6 * i)) & 63));
        }
        return bytes;
    }

    public static int DecodeInt(byte[] bytes)
    {
        return (int)PacketCodec.DecodeUInt(bytes);
    }

    public static uint DecodeUInt(byte[] bytes)
    {
        uint value = 0u;
        foreach (byte b in bytes)
        {
            value = (value << 6) | (uint)(b & 63);
        }
        return value;
    }
}
