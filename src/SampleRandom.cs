/*
 * Derived classes supply Next(), and the other outputs are computed from it: Sample divides it by
 * 2^31, and NextDouble, the ranged Next overloads and NextBytes build on that. NextInt and
 * NextDoubleRaw still reach the base generator.
 */
using System;

public abstract class SampleRandom : Random
{
	public SampleRandom()
	{
	}

	public SampleRandom(int seed) : base(seed)
	{
	}

	public abstract override int Next();

	protected int NextInt()
	{
		return base.Next();
	}

	protected uint NextUInt()
	{
		return SampleRandom.ReinterpretAsUInt(this.NextInt());
	}

	protected double NextDoubleRaw()
	{
		return base.NextDouble();
	}

	public override int Next(int maxValue)
	{
		return this.Next(0, maxValue);
	}

	/// <summary>
	/// Example: Next(10, 20) with Sample() = 0.5 gives 10 + (int)(10 * 0.5) = 15.
	/// </summary>
	public override int Next(int minValue, int maxValue)
	{
		// The scaled sample is truncated, so maxValue itself is never returned.
		return minValue + (int)((maxValue - minValue) * this.Sample());
	}

	public override double NextDouble()
	{
		return this.Sample();
	}

	public override void NextBytes(byte[] buffer)
	{
		int i;
		// Each Next() value fills four bytes, low byte first. Any 1 to 3 trailing bytes come from
		// one extra call, and that call is made even when no bytes are left over.
		for (i = 0; i <= buffer.Length - 4; i += 4)
		{
			int value = this.Next();
			buffer[i] = Convert.ToByte(value & 255);
			buffer[i + 1] = Convert.ToByte((value & 65280) >> 8);
			buffer[i + 2] = Convert.ToByte((value & 16711680) >> 16);
			buffer[i + 3] = Convert.ToByte((value & 4278190080L) >> 24);
		}
		int next = this.Next();
		for (int j = 0; j < buffer.Length % 4; j++)
		{
			buffer[i + j] = Convert.ToByte((next & 255 << 8 * j) >> 8 * j);
		}
	}

	protected override double Sample()
	{
		// A non-negative Next() maps into [0, 1); for example 1073741824 gives 0.5.
		return Convert.ToDouble(this.Next()) / 2147483648.0;
	}

	protected static uint ReinterpretAsUInt(int value)
	{
		return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
	}

	protected static int ReinterpretAsInt(uint value)
	{
		return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
	}

	protected static int ReinterpretLowBitsAsInt(ulong value)
	{
		return BitConverter.ToInt32(BitConverter.GetBytes(value & 2147483647UL), 0);
	}
}
