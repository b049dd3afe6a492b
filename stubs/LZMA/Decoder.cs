// Stand-in for the LZMA SDK decoder (SevenZip.Compression.LZMA.Decoder): a step-wise LZMA decoder.
using System;
using System.Collections;
using System.IO;

namespace SevenZip.Compression.LZMA
{
	/// <summary>
	/// Decodes the .lzma format (5 property bytes, 8-byte little-endian unpacked size, -1 when
	/// unknown, then the range-coded data). GetDecodingEnumerator hands back one step per decoded
	/// symbol, so a step reads only a few input bytes and the caller can feed input as it arrives.
	/// </summary>
	public class Decoder
	{
		private const int kNumStates = 12;
		private const int kNumPosBitsMax = 4;
		private const int kNumLenToPosStates = 4;
		private const int kEndPosModelIndex = 14;
		private const int kNumFullDistances = 1 << (kEndPosModelIndex >> 1);
		private const int kNumAlignBits = 4;
		private const int kMatchMinLen = 2;
		private const uint kTopValue = 1u << 24;
		private const int kNumBitModelTotalBits = 11;
		private const ushort kBitModelTotal = 1 << kNumBitModelTotalBits;
		private const int kNumMoveBits = 5;

		private Stream m_in;
		private uint m_range;
		private uint m_code;

		private byte[] m_window;
		private int m_windowPos;
		private int m_flushedPos;
		private Stream m_out;

		private class LenDecoder
		{
			public ushort[] choice = new ushort[2];
			public ushort[][] low = new ushort[1 << kNumPosBitsMax][];
			public ushort[][] mid = new ushort[1 << kNumPosBitsMax][];
			public ushort[] high = new ushort[1 << 8];

			public LenDecoder()
			{
				for (int i = 0; i < low.Length; i++)
				{
					low[i] = new ushort[1 << 3];
					mid[i] = new ushort[1 << 3];
				}
			}

			public void Reset()
			{
				Init(choice);
				Init(high);
				for (int i = 0; i < low.Length; i++)
				{
					Init(low[i]);
					Init(mid[i]);
				}
			}
		}

		public Decoder()
		{
		}

		/// <summary>
		/// Reads the header from inStream, then decodes into outStream one symbol per MoveNext.
		/// The enumerator ends when the unpacked size is reached or the end marker is read.
		/// </summary>
		public IEnumerator GetDecodingEnumerator(Stream inStream, Stream outStream)
		{
			m_in = inStream;
			m_out = outStream;

			byte[] header = new byte[13];
			for (int i = 0; i < header.Length; i++)
				header[i] = ReadInputByte();
			int d = header[0];
			if (d >= 9 * 5 * 5)
				throw new InvalidDataException("LZMA: bad properties byte.");
			int lc = d % 9;
			d /= 9;
			int lp = d % 5;
			int pb = d / 5;
			uint dictSize = BitConverter.ToUInt32(header, 1);
			long outSize = BitConverter.ToInt64(header, 5);
			yield return null;

			long windowSize = Math.Max(dictSize, 4096u);
			if (outSize >= 0 && outSize < windowSize)
				windowSize = Math.Max(outSize, 1);
			m_window = new byte[windowSize];
			m_windowPos = 0;
			m_flushedPos = 0;

			ushort[] literalProbs = new ushort[0x300 << (lc + lp)];
			ushort[] isMatch = new ushort[kNumStates << kNumPosBitsMax];
			ushort[] isRep = new ushort[kNumStates];
			ushort[] isRepG0 = new ushort[kNumStates];
			ushort[] isRepG1 = new ushort[kNumStates];
			ushort[] isRepG2 = new ushort[kNumStates];
			ushort[] isRep0Long = new ushort[kNumStates << kNumPosBitsMax];
			ushort[][] posSlot = new ushort[kNumLenToPosStates][];
			for (int i = 0; i < kNumLenToPosStates; i++)
			{
				posSlot[i] = new ushort[1 << 6];
				Init(posSlot[i]);
			}
			ushort[] posDecoders = new ushort[kNumFullDistances - kEndPosModelIndex];
			ushort[] align = new ushort[1 << kNumAlignBits];
			LenDecoder lenDecoder = new LenDecoder();
			LenDecoder repLenDecoder = new LenDecoder();
			Init(literalProbs);
			Init(isMatch);
			Init(isRep);
			Init(isRepG0);
			Init(isRepG1);
			Init(isRepG2);
			Init(isRep0Long);
			Init(posDecoders);
			Init(align);
			lenDecoder.Reset();
			repLenDecoder.Reset();

			// Range decoder start: one zero byte, then the first four code bytes.
			m_range = 0xFFFFFFFF;
			m_code = 0;
			for (int i = 0; i < 5; i++)
				m_code = (m_code << 8) | ReadInputByte();
			yield return null;

			int state = 0;
			uint rep0 = 0, rep1 = 0, rep2 = 0, rep3 = 0;
			long total = 0;
			uint pbMask = (1u << pb) - 1;
			uint lpMask = (1u << lp) - 1;
			byte prevByte = 0;

			while (outSize < 0 || total < outSize)
			{
				uint posState = (uint)total & pbMask;
				if (DecodeBit(isMatch, (state << kNumPosBitsMax) + (int)posState) == 0)
				{
					int probBase = 0x300 * (int)((((uint)total & lpMask) << lc) + ((uint)prevByte >> (8 - lc)));
					uint symbol = 1;
					if (state >= 7)
					{
						uint matchByte = GetByte(rep0);
						do
						{
							uint matchBit = (matchByte >> 7) & 1;
							matchByte <<= 1;
							uint bit = DecodeBit(literalProbs, probBase + (int)(((1 + matchBit) << 8) + symbol));
							symbol = (symbol << 1) | bit;
							if (matchBit != bit)
								break;
						}
						while (symbol < 0x100);
					}
					while (symbol < 0x100)
						symbol = (symbol << 1) | DecodeBit(literalProbs, probBase + (int)symbol);
					prevByte = (byte)symbol;
					PutByte(prevByte);
					total++;
					state = state < 4 ? 0 : (state < 10 ? state - 3 : state - 6);
					yield return null;
					continue;
				}

				int len;
				if (DecodeBit(isRep, state) == 1)
				{
					if (total == 0)
						throw new InvalidDataException("LZMA: repeat before any data.");
					if (DecodeBit(isRepG0, state) == 0)
					{
						if (DecodeBit(isRep0Long, (state << kNumPosBitsMax) + (int)posState) == 0)
						{
							// Short repeat: one byte from distance rep0.
							state = state < 7 ? 9 : 11;
							prevByte = GetByte(rep0);
							PutByte(prevByte);
							total++;
							yield return null;
							continue;
						}
					}
					else
					{
						uint distance;
						if (DecodeBit(isRepG1, state) == 0)
						{
							distance = rep1;
						}
						else
						{
							if (DecodeBit(isRepG2, state) == 0)
							{
								distance = rep2;
							}
							else
							{
								distance = rep3;
								rep3 = rep2;
							}
							rep2 = rep1;
						}
						rep1 = rep0;
						rep0 = distance;
					}
					len = DecodeLen(repLenDecoder, posState) + kMatchMinLen;
					state = state < 7 ? 8 : 11;
				}
				else
				{
					rep3 = rep2;
					rep2 = rep1;
					rep1 = rep0;
					int lenIndex = DecodeLen(lenDecoder, posState);
					len = lenIndex + kMatchMinLen;
					state = state < 7 ? 7 : 10;
					int slot = (int)DecodeTree(posSlot[Math.Min(lenIndex, kNumLenToPosStates - 1)], 6);
					if (slot < 4)
					{
						rep0 = (uint)slot;
					}
					else
					{
						int numDirectBits = (slot >> 1) - 1;
						rep0 = (uint)((2 | (slot & 1)) << numDirectBits);
						if (slot < kEndPosModelIndex)
						{
							rep0 += DecodeReverse(posDecoders, (int)rep0 - slot - 1, numDirectBits);
						}
						else
						{
							rep0 += DecodeDirect(numDirectBits - kNumAlignBits) << kNumAlignBits;
							rep0 += DecodeReverse(align, 0, kNumAlignBits);
						}
					}
					if (rep0 == 0xFFFFFFFF)
					{
						// End marker.
						break;
					}
				}

				// A distance reaching past the bytes decoded so far, or past the window, raises
				// InvalidDataException here, whereas the LZMA SDK throws its own
				// DataErrorException for the same case.
				if (rep0 >= total || rep0 >= m_window.Length)
					throw new InvalidDataException("LZMA: match distance out of range.");
				for (int i = 0; i < len && (outSize < 0 || total < outSize); i++)
				{
					PutByte(GetByte(rep0));
					total++;
				}
				prevByte = GetByte(0);
				yield return null;
			}

			FlushWindow();
			m_out.Flush();
			m_in = null;
			m_out = null;
			m_window = null;
		}

		private static void Init(ushort[] probs)
		{
			for (int i = 0; i < probs.Length; i++)
				probs[i] = kBitModelTotal >> 1;
		}

		private byte ReadInputByte()
		{
			int b = m_in.ReadByte();
			// Input that runs out raises EndOfStreamException in this stub, whereas the LZMA SDK's
			// range decoder casts ReadByte's -1 to a byte and goes on decoding as if it had read
			// 0xFF bytes.
			if (b < 0)
				throw new EndOfStreamException("LZMA: input ended early.");
			return (byte)b;
		}

		private void Normalize()
		{
			if (m_range < kTopValue)
			{
				m_range <<= 8;
				m_code = (m_code << 8) | ReadInputByte();
			}
		}

		private uint DecodeBit(ushort[] probs, int index)
		{
			uint prob = probs[index];
			uint bound = (m_range >> kNumBitModelTotalBits) * prob;
			uint bit;
			if (m_code < bound)
			{
				m_range = bound;
				probs[index] = (ushort)(prob + ((kBitModelTotal - prob) >> kNumMoveBits));
				bit = 0;
			}
			else
			{
				m_range -= bound;
				m_code -= bound;
				probs[index] = (ushort)(prob - (prob >> kNumMoveBits));
				bit = 1;
			}
			Normalize();
			return bit;
		}

		private uint DecodeDirect(int numBits)
		{
			uint result = 0;
			for (int i = 0; i < numBits; i++)
			{
				m_range >>= 1;
				uint bit = 0;
				if (m_code >= m_range)
				{
					m_code -= m_range;
					bit = 1;
				}
				result = (result << 1) | bit;
				Normalize();
			}
			return result;
		}

		private uint DecodeTree(ushort[] probs, int numBits)
		{
			uint m = 1;
			for (int i = 0; i < numBits; i++)
				m = (m << 1) | DecodeBit(probs, (int)m);
			return m - (1u << numBits);
		}

		private uint DecodeReverse(ushort[] probs, int offset, int numBits)
		{
			uint m = 1;
			uint symbol = 0;
			for (int i = 0; i < numBits; i++)
			{
				uint bit = DecodeBit(probs, offset + (int)m);
				m = (m << 1) | bit;
				symbol |= bit << i;
			}
			return symbol;
		}

		private int DecodeLen(LenDecoder ld, uint posState)
		{
			if (DecodeBit(ld.choice, 0) == 0)
				return (int)DecodeTree(ld.low[posState], 3);
			if (DecodeBit(ld.choice, 1) == 0)
				return 8 + (int)DecodeTree(ld.mid[posState], 3);
			return 16 + (int)DecodeTree(ld.high, 8);
		}

		/// <summary>
		/// The byte distance+1 back from the end of the output so far.
		/// </summary>
		private byte GetByte(uint distance)
		{
			long pos = m_windowPos - (long)distance - 1;
			if (pos < 0)
				pos += m_window.Length;
			return m_window[pos];
		}

		private void PutByte(byte b)
		{
			m_window[m_windowPos++] = b;
			if (m_windowPos == m_window.Length)
			{
				FlushWindow();
				m_windowPos = 0;
				m_flushedPos = 0;
			}
		}

		private void FlushWindow()
		{
			int count = m_windowPos - m_flushedPos;
			if (count > 0)
				m_out.Write(m_window, m_flushedPos, count);
			m_flushedPos = m_windowPos;
		}
	}
}
