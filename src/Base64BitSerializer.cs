/*
 * Packs bits and bytes into a string of 6-bit characters, least significant bit first, and unpacks
 * them again; an instance either reads a string or appends to a StringBuilder. Bits that don't yet
 * fill a character wait in a shared buffer, so bit and byte calls can interleave, and FlushWrite
 * must follow the last write or trailing bits are lost.
 */
using System;
using System.Text;

/// <summary>
/// A BitSerializer implementation that converts data to or from Base64-encoded bytes.
/// As you serialize/deserialize data, individual bits are read/written until there are
/// enough to fill a Base64 character.
/// </summary>
public class Base64BitSerializer : BitSerializer {
    private const string BASE64_CODES = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-=";
    private string mInput;
    private StringBuilder mOutput;

    public Base64BitSerializer(string input)
        : base(Mode.Reading) {
        mInput = input;
    }

    public Base64BitSerializer(StringBuilder output)
        : base(Mode.Writing) {
        mOutput = output;
    }

    const int BITS_PER_ENCODED_BYTE = 6;
    int mInputReadIndex;

    /// <summary>
    /// Pending bits sit in the low mBitsInBuffer positions; after every read or write call fewer
    /// than six remain.
    /// </summary>
    int mBitBuffer, mBitsInBuffer;

    public override int GetBitsRemaining() {
        if (IsReading()) {
            // Unread characters count six bits each, plus pending bits; writers report 0.
            return (mInput.Length - mInputReadIndex) * BITS_PER_ENCODED_BYTE + mBitsInBuffer;
        }
        return 0;
    }

    protected override void WriteByte(int b) {
        // The low bits of b complete the pending character. For example, with 4 bits pending, 2
        // bits finish it, the next 6 form a second character, and none are left pending.
        int bitsNeeded = BITS_PER_ENCODED_BYTE - mBitsInBuffer;

        // write into buffer
        mBitBuffer |= (0xff & ((b & (((1 << bitsNeeded) - 1))) << mBitsInBuffer));
        mOutput.Append(BASE64_CODES[mBitBuffer & 0x3f]);

        int overflow = (8 - bitsNeeded);

        if (overflow >= BITS_PER_ENCODED_BYTE) {
            mBitBuffer = 0xff & ((b >> (BITS_PER_ENCODED_BYTE - mBitsInBuffer)) & 0x3f);
            mOutput.Append(BASE64_CODES[mBitBuffer & 0x3f]);
            overflow -= BITS_PER_ENCODED_BYTE;
        }

        // Keeps the top overflow bits of b pending; when overflow is 0, the shift by 8 leaves
        // nothing.
        mBitBuffer = 0xff & (b >> (8 - overflow));
        mBitsInBuffer = overflow;
    }

    protected override void WriteBit(bool bit) {
        if (bit) {
            mBitBuffer |= 0xff & (1 << mBitsInBuffer);
        }
        mBitsInBuffer++;
        if (mBitsInBuffer >= BITS_PER_ENCODED_BYTE) {
            mOutput.Append(BASE64_CODES[(mBitBuffer) & 0x3f]);
            mBitBuffer >>= BITS_PER_ENCODED_BYTE;
            mBitsInBuffer -= BITS_PER_ENCODED_BYTE;
        }
    }

    protected override int ReadByte() {
        // Pending bits form the low part of the result. For example, with none pending, one
        // character gives 6 bits and a second gives 2, leaving its other 4 pending.
        int overflow = 8 - mBitsInBuffer;
        int value = ReadBase64Byte();
        int ret = 0xff & (mBitBuffer | (value << mBitsInBuffer));
        mBitBuffer = 0xff & (value >> overflow);
        mBitsInBuffer = Math.Max(0, BITS_PER_ENCODED_BYTE - overflow);
        overflow -= BITS_PER_ENCODED_BYTE;
        if (overflow > 0) {
            value = ReadBase64Byte();
            ret = 0xff & (ret | (value << (8 - overflow)));
            mBitBuffer = 0xff & (value >> overflow);
            mBitsInBuffer = BITS_PER_ENCODED_BYTE - overflow;
        }
        return ret;
    }

    protected override int ReadBit() {
        if (mBitsInBuffer == 0) {
            mBitBuffer = ReadBase64Byte();
            mBitsInBuffer = BITS_PER_ENCODED_BYTE;
        }
        int ret = mBitBuffer & 1;
        mBitBuffer >>= 1;
        mBitsInBuffer--;
        return ret;
    }

    protected override void FlushWrite() {
        // The partial character's unused high bits are zero.
        if (mBitsInBuffer > 0) {
            mOutput.Append(BASE64_CODES[(mBitBuffer) & 0x3f]);
            mBitsInBuffer = 0;
        }
    }

    int ReadBase64Byte() {
        int value = BASE64_CODES.IndexOf(mInput[mInputReadIndex++]);
        // Characters outside the table throw here; reading past the end of mInput throws from the
        // indexer.
        if (value == -1) {
            throw new Exception("Invalid Base64 string");
        }
        return 0xff & value;
    }
}
