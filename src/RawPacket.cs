using System;

/// <summary>
/// One frame from a client: its opcode and body, read front to back.
/// </summary>
internal sealed class RawPacket
{
    private readonly uint opcode;

    private readonly byte[] body;

    private int position;

    public RawPacket(uint opcode, byte[] body)
    {
        this.opcode = opcode;
        this.body = body;
    }

    public uint GetOpcode()
    {
        return this.opcode;
    }

    /// <summary>
    /// Reads an int in the IntPacker layout.
    /// </summary>
    public int ReadInt()
    {
        byte[] rest = new byte[this.body.Length - this.position];
        Array.Copy(this.body, this.position, rest, 0, rest.Length);
        int length;
        int value = IntPacker.Unpack(rest, out length);
        this.position += length;
        return value;
    }

    /// <summary>
    /// Reads text up to the separator byte 2 (or the end of the body) and skips the separator.
    /// </summary>
    public string ReadString()
    {
        int end = Array.IndexOf(this.body, (byte)2, this.position);
        if (end < 0)
        {
            end = this.body.Length;
        }
        string text = App.GetEncoding().GetString(this.body, this.position, end - this.position);
        this.position = Math.Min(end + 1, this.body.Length);
        return text;
    }
}
