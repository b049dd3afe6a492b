using System;
using System.Collections;
using System.IO;
using SevenZip.Compression.LZMA;
using UnityEngine;

/// <summary>
/// Wrapper stream that handles reading/writing values via the LZMA algorithm.
/// </summary>
/// <remarks>
/// Microsoft's Stream class is designed with the assumption that all
/// operations will complete as soon as they're called.  Such behavior
/// is not desirable for this type of decoding.
/// Instead of using Stream.Write, we invoke some methods directly,
/// such as WriteByte, Read, Flush, etc.
/// </remarks>
public class LZMADecoderStream : Stream {

	/// <summary>
	/// Upper bound on decoder steps per call, so a decoder that makes no progress throws instead of
	/// hanging.
	/// </summary>
	const int cMAXIMUM_LOOP_ITERATIONS = 1000000;
	MemoryStream dataPreview;

	MemoryStream bufferedStream;
	IEnumerator decoderState;
	SevenZip.Compression.LZMA.Decoder decoder;

	public LZMADecoderStream(SevenZip.Compression.LZMA.Decoder decoder = null, int dataPreviewSize = 256) {
		this.decoder = decoder ?? new SevenZip.Compression.LZMA.Decoder();
		// Fixed 1024-byte exposable buffer: it cannot grow, and GetBuffer is needed later to move
		// leftover bytes.
		this.bufferedStream = new MemoryStream(new byte[1024], 0, 1024, true, true);
		// Keeps only the first dataPreviewSize downloaded bytes; later bytes are not recorded.
		this.dataPreview = new MemoryStream(new byte[dataPreviewSize], 0, dataPreviewSize, true);
		this.decoderState = null;
	}

	public LZMADecoderStream(SevenZip.Compression.LZMA.Decoder decoder, Stream outputStream) : this(decoder, 256) {
		this.SetOutputStream(outputStream);
	}

	public override bool CanRead {
		get { return false; }
	}

	public override bool CanSeek {
		get { return false; }
	}

	public override bool CanWrite {
		get { return true; }
	}

	public override long Length {
		get { throw new NotSupportedException(); }
	}

	public override long Position {
		get { throw new NotSupportedException(); }
		set { throw new NotSupportedException(); }
	}

	public int DownloadedBytes {
		get;
		private set;
	}

	public int ProcessedBytes {
		get;
		private set;
	}

	public byte[] DataPreview {
		get { return dataPreview.ToArray(); }
	}

	/// <summary>
	/// Must be called before any write; resets counters and buffers and starts a new decode into
	/// outputStream.
	/// </summary>
	public void SetOutputStream(Stream outputStream) {
		// Reset properties
		bufferedStream.Position = 0;
		bufferedStream.SetLength(0);
		this.DownloadedBytes = 0;
		this.ProcessedBytes = 0;
		dataPreview.Position = 0;
		dataPreview.SetLength(0);

		// (Re)create state
		this.decoderState = decoder.GetDecodingEnumerator(bufferedStream, outputStream);
	}

	// Handles incoming data incrementally
	public override void Write(byte[] buffer, int offset, int count) {
		if (decoderState == null) throw new Exception("Invalid decoder state.  Please call SetOutputStream().");

		this.DownloadedBytes += count;

		// Keep the first N bytes in the buffer in case we need them in the future
		int previewCount = Mathf.Min(dataPreview.Capacity - (int)dataPreview.Position, count);
		dataPreview.Write(buffer, offset, previewCount);

		// Copy everything to the end of the buffer, which saves us from writing byte-
		// by-byte below.  This allows us to batch our count (memset vs. for-loop?)
		while (count > 0)
		{
			// Append data as much as possible
			int remainingCapacity = bufferedStream.Capacity - (int)bufferedStream.Length;
			int writeCount = Mathf.Min(count, remainingCapacity);
			// The read position marks the decoder's unconsumed input, so appending must restore it
			// afterwards.
			long bookmarkPosition = bufferedStream.Position;
			bufferedStream.Position = bufferedStream.Length;
			bufferedStream.Write(buffer, offset, writeCount);
			bufferedStream.Position = bookmarkPosition;

			offset += writeCount;
			count -= writeCount;

			// Drain when the buffer fills up
			if (bufferedStream.Length == bufferedStream.Capacity)
				this.DrainStream();
		}
	}

	public override void WriteByte(byte value) {
		if (decoderState == null) throw new Exception("Invalid decoder state.  Please call SetOutputStream().");

		this.DownloadedBytes += 1;

		// Keep the first N bytes in the buffer in case we need them in the future
		if (dataPreview.Position < dataPreview.Capacity)
			dataPreview.WriteByte(value);

		// Append data
		long bookmarkPosition = bufferedStream.Position;
		bufferedStream.Position = bufferedStream.Length;
		bufferedStream.WriteByte(value);
		bufferedStream.Position = bookmarkPosition; // Move our position back, to preserve our state

		// Don't let our buffer overflow. Underflow=unused/acceptable
		if (bufferedStream.Length == bufferedStream.Capacity)
			this.DrainStream();
	}

	// This only flushes the output steam - not the input stream.  MUST CALL FIRST.
	// This behavior helps maintain this method's non-dependence on Type.
	public override void Flush() {
		if (decoderState == null) throw new Exception("Invalid decoder state.  Please call SetOutputStream().");

		// Runs the decoder to completion over whatever input remains; afterwards SetOutputStream
		// must be called again.
		long positionStart = bufferedStream.Position;
		int bookkeeper = 0;
		while (decoderState.MoveNext())
		{
			if (bookkeeper++ >= cMAXIMUM_LOOP_ITERATIONS)
				throw new NotImplementedException("The Decoder isn't making any progress.");
		}

		this.ProcessedBytes += (int)(bufferedStream.Position - positionStart);
		bufferedStream.Position = 0;
		bufferedStream.SetLength(0);
		decoderState = null;
	}

	// This assumes:
	// 1) The method will only be called when the buffer is full.
	// 2) There is enough data to move the decoder through a full loop once.
	// 3) It's better to process data every buffer-size bytes, because
	//    this requires us to write twice per buffer-full of bytes.
	//    We benefit from calling this method as soon as we "can"
	//    When called, the buffer will contain leftover data that can't be processed.
	private void DrainStream() {
		// Only step the decoder while at least 128 unread bytes remain, so a single step cannot
		// run out of input mid-symbol.
		int decodingCheckPointSize = 128;
		long positionStart = bufferedStream.Position;

		int bookkeeper = 0;
		while (bufferedStream.Length - bufferedStream.Position >= decodingCheckPointSize)
		{
			// Prevent infinite loops and errors due to state machines incorrectly "failing" and removing items
			if (bookkeeper++ >= cMAXIMUM_LOOP_ITERATIONS)
				throw new NotImplementedException("The Decoder isn't making any progress.");

			if (!decoderState.MoveNext())
				throw new NotImplementedException("The Decoder ended before all data was processed.");
			this.ProcessedBytes += (int)(bufferedStream.Position - positionStart);

			// One step consuming more than the 128-byte margin means it may have read past the
			// available data.
			if (bufferedStream.Position - positionStart > decodingCheckPointSize)
				throw new NotImplementedException("The decoder advanced further than should be possible.");

			positionStart = bufferedStream.Position;
			// Note: Stream.Position remains at the start of the leftover data
		}

		// Efficiently move the remaining data to the start of the buffer (and free'ing up the back-end for more writes)
		long sourceStart = bufferedStream.Position;
		long moveByteCount = bufferedStream.Length - bufferedStream.Position;

		// We have to get the underlying buffer and manually move through it.
		byte[] data = bufferedStream.GetBuffer();
		// Write copies within the same array; the source lies at or after the target, so a forward
		// copy does not overwrite unread bytes.
		bufferedStream.Position = 0; // Move to front; 
		bufferedStream.Write(data, (int)sourceStart, (int)moveByteCount); // Copy data, which effectively drains it;
		bufferedStream.Position = 0; // reset to orig position
		// Shrinks the length to just the leftover bytes, freeing the rest of the buffer for new
		// input.
		bufferedStream.SetLength(moveByteCount);
	}

	public override int Read(byte[] buffer, int offset, int count) {
		throw new NotSupportedException();
	}

	public override int ReadByte() {
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin) {
		throw new NotSupportedException();
	}

	public override void SetLength(long value) {
		throw new NotSupportedException();
	}
}
