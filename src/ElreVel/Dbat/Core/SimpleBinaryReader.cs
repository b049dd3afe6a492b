/*
 * Static helpers that read from a Stream: a 32-bit integer assembled from four single-byte reads,
 * one byte, or an exact number of bytes into a buffer.
 */
using System;
using System.IO;

namespace ElreVel.Dbat.Core
{
  public struct SimpleBinaryReader
  {
    public static Int32 ReadInt32(Stream s)
    {
      Byte[] bytes = new Byte[4];
      bytes[0] = (Byte) s.ReadByte();
      bytes[1] = (Byte) s.ReadByte();
      bytes[2] = (Byte) s.ReadByte();
      bytes[3] = (Byte) s.ReadByte();
      // BitConverter follows the host's byte order, so on a little-endian machine the bytes 01 00
      // 00 00 give 1.
      return BitConverter.ToInt32(bytes, 0);
    }

    public static Int32 ReadByte(Stream s)
    {
      return (Byte) s.ReadByte();
    }

    public static Boolean ReadBytes(Stream s, Byte[] buffer, Int32 offset, Int32 count)
    {
      // Stream.Read may return fewer bytes than asked, so this loops; a result of 0 ends it with
      // false and a partly filled buffer.
      while (count > 0)
      {
        Int32 amount = s.Read(buffer, offset, count);
        if (amount <= 0)
        {
          return false;
        }
        offset += amount;
        count -= amount;
      }
      return true;
    }
  }
}
