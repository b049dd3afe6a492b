/*
 * Records timing and memory measurements. A BXmlScopedStat in a using block takes a baseline when
 * it is built. On Dispose it adds a BXmlStat with the elapsed seconds and the memory or
 * stream-position change to a BXmlStats list, whose ToString joins all entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


public class BXmlStats
{
	List<BXmlStat> stats = new List<BXmlStat>();


	public BXmlStats()
	{
	}


	public void AddStat( BXmlStat stat )
	{
		stats.Add( stat );
	}


	public override string ToString()
	{
		return BXmlHelper.ToStringEnumerable<BXmlStat>( stats );
	}
}


public class BXmlStat
{
	string title;
	double elapsedTime;
	long elapsedMemory;


	public BXmlStat( string title, double elapsedTime, long elapsedMemory )
	{
		this.title = title;
		this.elapsedTime = elapsedTime;
		this.elapsedMemory = elapsedMemory;
	}


	public override string ToString()
	{
		// 0.0123 seconds and 2048 bytes print as "12ms, 2KB"; shifting right by 10 divides by 1024
		// and drops the remainder.
		return string.Format( "{0}: {1:N0}ms, {2:N0}KB", title, elapsedTime * 1000d, elapsedMemory >> 10 );
	}
}


/// <summary>
/// measures the time and memory (or stream growth when a stream is given) spent inside a using block
/// </summary>
public struct BXmlScopedStat : IDisposable
{
	BXmlStats output;
	string title;
	Stream stream;
	long startMemory;
	Stopwatch stopwatch;


	public BXmlScopedStat( BXmlStats output, string title, Stream stream )
	{
		this.output = output;
		this.title = title;
		this.stream = stream;
		stopwatch = new Stopwatch();
		if( stream == null )
		{
			// Collecting first keeps earlier garbage out of the baseline; the end reading does not
			// collect, so it includes garbage made inside the block.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		startMemory = stream != null ? stream.Position : GC.GetTotalMemory( false );
		stopwatch.Start();
	}


	public void Dispose()
	{
		stopwatch.Stop();
		long endMemory = stream != null ? stream.Position : GC.GetTotalMemory( false );
		output.AddStat( new BXmlStat( title, stopwatch.Elapsed.TotalSeconds, endMemory - startMemory ) );
	}
}
