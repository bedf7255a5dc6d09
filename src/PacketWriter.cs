/*
 * Builds an outgoing message as a numeric opcode plus a growing byte body, with helpers that
 * append strings, integers and flags in the forms given by PacketCodec and IntPacker. Reset must
 * run, directly or through the opcode constructor, before any write, because the parameterless
 * constructor leaves the body null. ToBytes produces the framed bytes: the two-byte encoded
 * opcode, the body, then a final byte of 1.
 */
using System.Collections.Generic;
using System.Text;

internal sealed class PacketWriter
{
	private uint opcode;

	private List<byte> body;

	public PacketWriter()
	{
	}

	public PacketWriter(uint opcode)
	{
		this.Reset(opcode);
	}

	public uint GetOpcode()
	{
		return this.opcode;
	}

	public string GetHeaderText()
	{
		return App.GetEncoding().GetString(PacketCodec.Encode(this.opcode, 2));
	}

	public int Length()
	{
		return this.body.Count;
	}

	public override string ToString()
	{
		return this.GetHeaderText() + App.GetEncoding().GetString(this.body.ToArray());
	}

	public string GetBodyText()
	{
		return App.GetEncoding().GetString(this.body.ToArray());
	}

	public void ClearBody()
	{
		this.body.Clear();
	}

	public void Reset(uint opcode)
	{
		this.opcode = opcode;
		this.body = new List<byte>();
	}

	public void WriteByte(byte value)
	{
		this.body.Add(value);
	}

	public void WriteBytes(byte[] value)
	{
		if (value == null || value.Length == 0)
		{
			return;
		}
		this.body.AddRange(value);
	}

	/// <summary>
	/// Null or empty strings append nothing, so a separated string with no text writes only its
	/// terminator byte 2.
	/// </summary>
	public void WriteString(string value, Encoding encoding)
	{
		if (value == null || value.Length == 0)
		{
			return;
		}
		this.WriteBytes(encoding.GetBytes(value));
	}

	public void WriteString(string value)
	{
		this.WriteString(value, App.GetEncoding());
	}

	public void WriteSeparatedString(string value)
	{
		this.WriteStringAndByte(value, 2);
	}

	public void WriteStringAndByte(string value, byte terminator)
	{
		this.WriteString(value);
		this.WriteByte(terminator);
	}

	public void WriteInt(int value)
	{
		this.WriteBytes(IntPacker.Pack(value));
	}

	public void WriteAsciiInt(int value)
	{
		this.WriteString(value.ToString(), Encoding.ASCII);
	}

	public void WriteUInt(uint value)
	{
		this.WriteInt((int)value);
	}

	public void WriteAsciiUInt(uint value)
	{
		this.WriteAsciiInt((int)value);
	}

	public void WriteBool(bool value)
	{
		if (value)
		{
			this.body.Add(73);
			return;
		}
		this.body.Add(72);
	}

	public byte[] ToBytes()
	{
		// The array holds the body plus two header bytes plus the trailing 1, so a 4-byte body
		// gives 7 bytes.
		byte[] bytes = new byte[this.Length() + 3];
		byte[] header = PacketCodec.Encode(this.opcode, 2);
		bytes[0] = header[0];
		bytes[1] = header[1];
		for (int i = 0; i < this.Length(); i++)
		{
			bytes[i + 2] = this.body[i];
		}
		
		bytes[bytes.Length - 1] = 1;
		return bytes;
	}
}
