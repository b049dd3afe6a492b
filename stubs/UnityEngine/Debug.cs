// Stand-in for the engine's Debug log: messages go to the console (errors and warnings to standard error).
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public class Debug
	{
		/// <summary>
		/// This is always true here, while Unity gives true only in the Editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void Write(LogType type, string text, string stackTrace)
		{
			string line;
			switch (type)
			{
				case LogType.Warning: line = "[Warning] " + text; break;
				case LogType.Error:
				case LogType.Assert: line = "[Error] " + text; break;
				case LogType.Exception: line = "[Exception] " + text; break;
				default: line = text; break;
			}
			if (type == LogType.Log) Console.Out.WriteLine(line);
			else Console.Error.WriteLine(line);
			Application.RaiseLog(text, stackTrace ?? "", type);
		}

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		/// <summary>
		/// Each overload that takes a context ignores it here, while Unity links the message to
		/// that object in the Editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, Str(message), null); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Str(message), null); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception == null ? "Null" : exception.ToString(), exception == null ? null : exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		public static void LogAssertion(object message) { Write(LogType.Assert, Str(message), null); }

		public static void Assert(bool condition)
		{
			if (!condition) Write(LogType.Assert, "Assertion failed", null);
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition) Write(LogType.Assert, Str(message), null);
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition) Write(LogType.Assert, message, null);
		}

		public static void AssertFormat(bool condition, string format, params object[] args)
		{
			if (!condition) Write(LogType.Assert, string.Format(format, args), null);
		}

		/// <summary>
		/// The draw methods and Break do nothing here, while Unity draws the lines in the Scene
		/// view and Break pauses the Editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
	}
}
