/*
 * Declares a disposable struct for using blocks; its constructor, Dispose and Stop are all empty,
 * so wrapped code records nothing.
 */
using System;

public struct ScopeProfiler : IDisposable
{
	public ScopeProfiler(string name, ProfileCategory profilerCategory = ProfileCategory.General, bool uncommonUserEnableOption = true, ProfileLoggingFlags rareLoggingFlags = (ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
	{
	}

	public void Dispose()
	{
	}

	public void Stop()
	{
	}
}
