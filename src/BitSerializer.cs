/*
 * Reads or writes integers, single bits and fixed-point numbers through one set of Sync calls, so
 * one routine can serialize and deserialize a structure depending on the mode fixed at
 * construction. In Writing mode a Sync method writes its argument and returns it. In Reading mode
 * it ignores the argument and returns the value read. Values go least significant first: whole
 * bytes through ReadByte/WriteByte, then leftover bits one at a time. Subclasses supply that
 * transport and FlushWrite, which Dispose calls when writing.
 */
using System;

public abstract class BitSerializer : IDisposable
{
	public enum Mode
	{
		Reading,
		Writing
	}

	protected const int BITS_PER_BYTE = 8;

	private Mode mMode;

	protected BitSerializer(Mode mode)
	{
		mMode = mode;
	}

	public bool IsReading()
	{
		return mMode == Mode.Reading;
	}

	public bool IsWriting()
	{
		return mMode == Mode.Writing;
	}

	public void Dispose()
	{
		if (IsWriting())
		{
			FlushWrite();
		}
	}

	public int SyncSignedInt(int bits, int value)
	{
		if (IsReading())
		{
			value = ReadInt(bits);
		}
		else
		{
			WriteInt(bits, value);
		}
		return value;
	}

	public uint SyncUnsignedInt(int bits, uint value)
	{
		if (IsReading())
		{
			value = ReadUnsignedInt(bits);
		}
		else
		{
			WriteUnsignedInt(bits, value);
		}
		return value;
	}

	public int SyncUnsignedInt(int bits, int value)
	{
		return (int)SyncUnsignedInt(bits, (uint)value);
	}

	public bool SyncBit(bool value)
	{
		if (IsReading())
		{
			value = ReadUnsignedInt(1) == 1;
		}
		else
		{
			WriteUnsignedInt(1, (!value) ? 0u : 1u);
		}
		return value;
	}

	public float SyncFixed(int intBits, int fracBits, float value)
	{
		// The float is quantized to a multiple of 1/2^fracBits and the quantized value is returned
		// in both modes, so writer and reader end up with the same number; e.g. intBits 4,
		// fracBits 4 and 1.3 become round(20.8) = 21, sent in 8 bits, returned as 21/16 = 1.3125.
		float scale = 1 << fracBits;
		int fixedValue = (int)Math.Round(value * scale);
		fixedValue = SyncSignedInt(intBits + fracBits, fixedValue);
		value = fixedValue / scale;
		return value;
	}

	protected abstract void FlushWrite();

	protected abstract void WriteByte(int b);

	protected abstract void WriteBit(bool bit);

	protected abstract int ReadByte();

	protected abstract int ReadBit();

	public abstract int GetBitsRemaining();

	private int ReadInt(int bits)
	{
		if (bits > 32 || bits < 1)
		{
			throw new ArgumentException();
		}
		int totalBits = bits;
		int value = 0;
		int shift = 0;
		while (bits >= 8)
		{
			value |= ReadByte() << shift;
			shift += 8;
			bits -= 8;
		}
		while (bits > 0)
		{
			value |= ReadBit() << shift++;
			bits--;
		}
		return SignExpand(totalBits, value);
	}

	private uint ReadUnsignedInt(int bits)
	{
		if (bits > 32 || bits < 1)
		{
			throw new ArgumentException();
		}
		int value = 0;
		int shift = 0;
		while (bits >= 8)
		{
			value |= ReadByte() << shift;
			shift += 8;
			bits -= 8;
		}
		while (bits > 0)
		{
			value |= ReadBit() << shift++;
			bits--;
		}
		return (uint)value;
	}

	private void WriteInt(int bits, int value)
	{
		// Accepts -2^(bits-1) through 2^(bits-1)-1, e.g. -8..7 for 4 bits; anything else throws
		// ArgumentException.
		if (bits > 32 || bits < 1 || (long)value < ~((1 << bits - 1) - 1) || (long)value > (1 << bits - 1) - 1)
		{
			throw new ArgumentException();
		}
		value = SignContract(bits, value);
		while (bits >= 8)
		{
			WriteByte(255 & value);
			value >>= 8;
			bits -= 8;
		}
		while (bits > 0)
		{
			WriteBit((value & 1) == 1);
			value >>= 1;
			bits--;
		}
	}

	private void WriteUnsignedInt(int bits, uint value)
	{
		if (bits > 32 || bits < 1 || (long)value > (1L << bits) - 1L)
		{
			throw new ArgumentException();
		}
		while (bits >= 8)
		{
			WriteByte((int)(255 & value));
			value >>= 8;
			bits -= 8;
		}
		while (bits > 0)
		{
			WriteBit((value & 1) == 1);
			value >>= 1;
			bits--;
		}
	}

	private static int SignContract(int bits, int value)
	{
		int signBit = value & (1 << bits - 1);
		int result = value;
		if (signBit != 0)
		{
			int mask = (int)((1L << bits) - 1L);
			int topBit = 1 << bits - 1;
			// Packs the value into the low bits as two's complement: for bits 4 and -3, (15 & -8)
			// + (15 & -11) = 8 + 5 = 13, binary 1101.
			return (mask & -(value & topBit)) + (mask & (value & ~topBit));
		}
		return result;
	}

	private static int SignExpand(int bits, int value)
	{
		int signBit = value & (1 << bits - 1);
		int result = value;
		if (signBit != 0)
		{
			int topBit = 1 << bits - 1;
			// Reverses SignContract: 13 with bits 4 gives -8 + 5 = -3.
			return -(value & topBit) + (value & ~topBit);
		}
		return result;
	}
}
