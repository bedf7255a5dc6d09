public static class IntPacker
{
    /// <summary>
    /// Packs a signed int into 1 to 6 bytes, each with 0x40 added. The first byte carries the 2 low
    /// value bits, the sign in bit 2 and the total byte count in bits 3 to 5. Example: 5 gives 0x51
    /// 0x41.
    /// </summary>
    public static byte[] Pack(int pVal)
    {
        byte[] fArray = new byte[6];
        int fIndex = 0, fByteCount = 1;
        int fStartIndex = fIndex;

        int fSignBit = pVal >= 0 ? 0x0 : 0x4;
        pVal = System.Math.Abs(pVal);

        fArray[fIndex++] = (byte)(0x40 + (pVal & 0x3));
        pVal >>= 2;

        while (pVal != 0)
        {
            fByteCount++;
            fArray[fIndex++] = (byte)(0x40 + (pVal & 0x3F));
            pVal >>= 6;
        }

        // The byte count is merged into the first byte only after the loop, because it is not
        // known until every 6-bit group has been written.
        fArray[fStartIndex] |= (byte)((fByteCount << 3) | fSignBit);
        byte[] packedBytes = new byte[fByteCount];

        for (int i = 0; i < fByteCount; i++)
        {
            packedBytes[i] = fArray[i];
        }

        return packedBytes;
    }

    public static int Unpack(byte[] pByteArray, out int pByteNum)
    {
        int fIndex = 0, fValue = 0;
        // Reads the layout written by Pack; pByteNum returns how many input bytes were consumed.
        bool fSign = (pByteArray[fIndex] & 0x4) == 0x4;

        pByteNum = (pByteArray[fIndex] >> 3) & 0x7;
        fValue = pByteArray[fIndex] & 0x3;
        fIndex++;

        int fShift = 2;
        for (int i = 1; i < pByteNum; i++, fIndex++)
        {
            fValue |= ((pByteArray[fIndex] & 0x3F) << fShift);
            // Shift for the next group: 2 bits from the first byte plus 6 per continuation byte,
            // so 2, 8, 14, and so on.
            fShift = 2 + 6 * i;
        }

        if (fSign)
        {
            fValue *= -1;
        }

        return fValue;
    }
}
