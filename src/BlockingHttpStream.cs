/*
 * Turns a streaming HTTP download into a forward-only, read-only Stream. The HTTP callback queues
 * incoming fragments under a lock on the queue. ReadByte takes fragments from the queue one at a
 * time and polls every 10 ms until data arrives, the request finishes or fails, or 30 seconds pass
 * with no new data. Download must be called before any read or any use of Length.
 */
using System;
using System.IO;

using System.Collections.Generic;

using System.Threading;

using BestHTTP;

public class BlockingHttpStream : Stream
{   
    /// <summary>
    /// Measured with Environment.TickCount from the last time data arrived, not from the start of
    /// the read.
    /// </summary>
    private const int TIMEOUT_LENGTH = 30000; // millis

    private HTTPRequest Request;

    /// <summary>
    /// Shared by the HTTP callback and the reading thread, and touched only inside lock(Data).
    /// </summary>
    private Queue<byte[]> Data;
    /// <summary>
    /// Only the reading thread uses this; FragmentPosition is the next index to return from it.
    /// </summary>
    private byte[] CurrentFragment;
    private int FragmentPosition;

    /// <summary>
    /// TotalSize stays 0 until the request reports its download length.
    /// </summary>
    private int TotalPosition;
    private int TotalSize;

    private int TotalReceived;
    public int ReceivedBytes
    {
        get { return TotalReceived; }
    }

    private int LastReceiveTime;

    /// <summary>
    /// Volatile because the callback writes it and the reader polls it.
    /// </summary>
    private volatile bool Finished;

    public BlockingHttpStream()
    {
        this.Data = new Queue<byte[]>();
    }

    public void Download(string uri)
    {
        LastReceiveTime = Environment.TickCount;

        Request = new HTTPRequest(new Uri(uri), this.ReceiveData);
        Request.UseStreaming = true;
        Request.StreamFragmentSize = 1024;
        Request.DisableCache = true;
        Request.Send();
    }

    private void ReceiveData(HTTPRequest request, HTTPResponse response)
    {
        this.TotalSize = request.DownloadLength;

        List<byte[]> fragments = response.GetStreamedFragments();
        // A callback with no fragments can still mark the end of the download.
        if (fragments == null && request.State == HTTPRequestStates.Finished)
            this.Finished = true;
        if (fragments == null)
        {
            return;                        
        }

        lock (this.Data)
        {
            int count = 0;
            foreach (byte[] fragment in fragments)
            {
                this.Data.Enqueue(fragment);
                this.TotalReceived += fragment.Length;
                count += fragment.Length;
            }
            // Finished is set inside the same lock as the last enqueue, and the reader drains the
            // queue before it checks Finished, so no final bytes are lost.
            if (request.State == HTTPRequestStates.Finished)
                this.Finished = true;
        }

        LastReceiveTime = Environment.TickCount;
    }


    public override void Flush()
    {
        throw new NotImplementedException();
    }

    
    public override int ReadByte()
    {
        while (Request.Exception == null)
        {
            if (this.CurrentFragment == null)
            {
                lock (this.Data)
                {
                    if (this.Data.Count > 0)
                    {
                        this.CurrentFragment = this.Data.Dequeue();
                        continue; // The continue will make sure this.CurrentFragment won't be null, and forces a lock on this.Data
                    }
                    // End of stream is reported only when the queue is empty and the request has
                    // finished.
                    if (this.Finished)
                        return -1;
                }
            }
            else
            {
                ++this.TotalPosition;
                byte b = this.CurrentFragment[this.FragmentPosition++];
                // Clearing the exhausted fragment makes the next call dequeue a new one.
                if (this.FragmentPosition >= this.CurrentFragment.Length)
                {
                    this.CurrentFragment = null;
                    this.FragmentPosition = 0;
                }
                return b;
            }

            // Any arriving data pushes this deadline forward, so a slow but steady download never
            // times out.
            if (Environment.TickCount >= LastReceiveTime + TIMEOUT_LENGTH)
                throw new Exception("BlockingHttpStream timed out");

            Thread.Sleep(10);
        }

        // Once the request has an exception, it is thrown even if queued fragments remain unread.
        throw Request.Exception;
    }

    /// <summary>
    /// Fills count bytes, blocking as needed; it returns a short read only once the download has finished.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
		// Reads byte by byte through ReadByte, so each byte can block and time out on its own.
		for( int i = 0; i < count; i++)
		{
			int b = ReadByte();
			if (b < 0)
				return i;
			buffer[offset + i] = (byte)b;
		}
        
        return count;
    }


    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotImplementedException();
    }

    public override void SetLength(long value)
    {
        throw new NotImplementedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotImplementedException();
    }


    public override bool CanRead
    {
        get { return true; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override long Length
    {
        get 
        {
            // Blocks until the download length is known; a response whose length stays 0 waits
            // here until the 30-second timeout or a request exception.
            while (this.TotalSize == 0)
            {
                Thread.Sleep(10);

                if (Environment.TickCount >= LastReceiveTime + TIMEOUT_LENGTH)
                    throw new Exception("BlockingHttpStream timed out");

                if (Request.Exception != null)
                    throw Request.Exception;
            }

            return this.TotalSize;
        }
    }

    public override long Position
    {
        get 
        { 
            return this.TotalPosition; 
        }
        set 
        {
            throw new NotImplementedException();
        }
    }
}
