/*
 * Pins the wire format byte for byte: PacketWriter output, IntPacker's variable-length integers
 * and PacketCodec's fixed-width headers, with round trips where a decoder exists.
 */
using Xunit;

public class PacketTests
{
    [Fact]
    public void ToBytesWritesHeaderBodyAndTrailingByte()
    {
        PacketWriter packet = new PacketWriter(35u);
        packet.WriteInt(5);
        packet.WriteBool(true);
        packet.WriteBool(false);
        packet.WriteSeparatedString("ab");
        packet.WriteSeparatedString("");

        Assert.Equal(new byte[] { 64, 99, 0x51, 0x41, 73, 72, (byte)'a', (byte)'b', 2, 2, 1 }, packet.ToBytes());
    }

    [Theory]
    [InlineData(0, new byte[] { 0x48 })]
    [InlineData(-5, new byte[] { 0x55, 0x41 })]
    [InlineData(300, new byte[] { 0x58, 0x4B, 0x41 })]
    public void IntPackerPacksAndUnpacks(int value, byte[] packed)
    {
        Assert.Equal(packed, IntPacker.Pack(value));
        int length;
        // Unpack also reports the bytes it consumed, which must equal the packed length for a
        // reader to continue after it.
        Assert.Equal(value, IntPacker.Unpack(packed, out length));
        Assert.Equal(packed.Length, length);
    }

    [Fact]
    public void PacketCodecEncodesAndDecodesHeaders()
    {
        // The second Encode argument is the output width: two bytes for 519 and three for 4101.
        Assert.Equal(new byte[] { 72, 71 }, PacketCodec.Encode(519u, 2));
        Assert.Equal(new byte[] { 65, 64, 69 }, PacketCodec.Encode(4101u, 3));
        Assert.Equal(4101, PacketCodec.DecodeInt(new byte[] { 65, 64, 69 }));
        Assert.Equal(519u, PacketCodec.DecodeUInt(new byte[] { 72, 71 }));
    }
}
