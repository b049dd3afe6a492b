/*
 * Wraps a MemoryStream and forwards each Stream member to it. Initialize builds a new inner stream
 * over a slice of a byte array. Callers keep the same wrapper object, and after the swap its
 * position starts at 0 and its length equals the slice's count.
 */
using System;
using System.IO;

namespace ElreVel.Dbat.Core
{
	/// <summary>
	/// A memory stream whose buffer can be swapped in place by Initialize, so the readers and
	/// writers already made over it keep working on the new data.
	/// </summary>
	public class DbatMemoryStream : Stream
	{
		private MemoryStream m_stream;

		public DbatMemoryStream()
		{
			m_stream = new MemoryStream();
		}

		public DbatMemoryStream(byte[] buffer, bool writable)
		{
			// publiclyVisible is passed as true, so GetBuffer works for this buffer, as it does
			// for the expandable stream made by the parameterless constructor.
			m_stream = new MemoryStream(buffer, 0, buffer.Length, writable, true);
		}

		public void Initialize(byte[] buffer, int index, int count, bool writable, bool publiclyVisible)
		{
			// The old inner stream is dropped without being disposed. With publiclyVisible false,
			// GetBuffer throws until the next Initialize.
			m_stream = new MemoryStream(buffer, index, count, writable, publiclyVisible);
		}

		public byte[] GetBuffer()
		{
			// Returns the whole array, which can be longer than Length.
			return m_stream.GetBuffer();
		}

		public int Capacity
		{
			get { return m_stream.Capacity; }
		}

		public override bool CanRead { get { return m_stream.CanRead; } }
		public override bool CanSeek { get { return m_stream.CanSeek; } }
		public override bool CanWrite { get { return m_stream.CanWrite; } }
		public override long Length { get { return m_stream.Length; } }

		public override long Position
		{
			get { return m_stream.Position; }
			set { m_stream.Position = value; }
		}

		public override void Flush()
		{
			m_stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return m_stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return m_stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			m_stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			m_stream.Write(buffer, offset, count);
		}

		public void WriteTo(Stream stream)
		{
			m_stream.WriteTo(stream);
		}
	}
}
