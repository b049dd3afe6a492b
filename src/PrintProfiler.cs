/*
 * Exposes a profiling API whose methods and scope structs are all empty. BeginNamedSample returns
 * null, GetTime returns 0.0, and every other member, including the constructors and Dispose of
 * both scope structs, does nothing, so calling code records no timings.
 */
using System;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

public static class PrintProfiler
{
	public static void StaticInit()
	{
	}

	public static void BeginSample(string name)
	{
	}

	public static void EndSample()
	{
	}

	public static PrintProfileSample BeginNamedSample(string name)
	{
		// Because this returns null, callers end up passing a null sample to EndNamedSample.
		return null;
	}

	public static void EndNamedSample(ref PrintProfileSample sample)
	{
	}

	public static double GetTime()
	{
		return 0.0;
	}

	public static void PrintProfileLog(bool clearFinishedSamples = true)
	{
	}
}

public struct PrintProfileScope : IDisposable
{
	public PrintProfileScope(string name)
	{
	}

	public void Dispose()
	{
	}
}

public struct PrintProfileNamedScope : IDisposable
{
	public PrintProfileNamedScope(string name)
	{
	}

	public void Dispose()
	{
	}
}
