using System;
using UnityEngine;

/// <summary>
/// Debug logging and asserts. Messages go to the engine log when ProfileSettings.LogToUnity is
/// on.
/// </summary>
public static class DBG
{
	public enum LogSeverity
	{
		INFO,
		WARN,
		ERROR,
		SEVERE
	}

	public enum Category
	{
		General,
		System,
		Server,
		Player,
		Localization
	}

	public static void Log(string message)
	{
		Log(message, LogSeverity.INFO, Category.General);
	}

	public static void Log(string message, LogSeverity severity)
	{
		Log(message, severity, Category.General);
	}

	public static void Log(string message, LogSeverity severity, Category category)
	{
		if (!ProfileSettings.LogToUnity)
		{
			return;
		}
		string line = "[" + category + "] " + message;
		switch (severity)
		{
		case LogSeverity.INFO:
			Debug.Log(line);
			break;
		case LogSeverity.WARN:
			Debug.LogWarning(line);
			break;
		default:
			Debug.LogError("[" + severity + "] " + line);
			break;
		}
	}

	public static void Assert(bool condition)
	{
		Assert(condition, "Assertion failed");
	}

	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			Log(message + Environment.NewLine + Environment.StackTrace, LogSeverity.ERROR);
		}
	}

	/// <summary>
	/// Records a player action (a button press, a window step) in the debug log.
	/// </summary>
	public static void AddEventHistory(string eventName)
	{
		Log("event: " + eventName, LogSeverity.INFO, Category.Player);
	}
}
