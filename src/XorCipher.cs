/// <summary>
/// Decodes data in place and returns the same array. Each byte is XORed with key[1], with a value
/// chained from the previous encoded byte, and with a pseudo-random stream seeded from key[0],
/// key[2] and the length. The key needs at least three bytes.
/// </summary>
internal static class XorCipher
{
	public static byte[] Decrypt(byte[] key, byte[] data)
	{
		byte b = key[1];
		int num = data.Length;
		byte b2 = (byte)(num + 11 ^ (uint)(b + 7));
		uint num2 = (key[0] | ((uint)key[2] << 8)) + ((uint)b2 << 3);
		ushort num3 = 0;
		for (int i = 0; i < num; i++)
		{
			if ((i & 1) == 0)
			{
				num2 = num2 * 214013 + 2531011;
				num3 = (ushort)(num2 >> 16);
			}
			byte b3 = (byte)num3;
			num3 >>= 8;
			byte b4 = data[i];
			data[i] = (byte)(b4 ^ b ^ (uint)((b2 + 3) & 0xFF) ^ b3);
			b2 = b4;
		}
		return data;
	}
}
