// Stand-in for the engine's Application: data paths, platform, quit request, log callbacks.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		[ThreadStatic] static bool s_inLogCallback;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_inLogCallback) return;
			s_inLogCallback = true;
			try
			{
				LogCallback a = logMessageReceived, b = logMessageReceivedThreaded;
				if (a != null) a(condition, stackTrace, type);
				if (b != null) b(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[Exception] in log callback: " + e);
			}
			finally
			{
				s_inLogCallback = false;
			}
		}

		[Obsolete("use logMessageReceived")]
		public static void RegisterLogCallback(LogCallback handler) { logMessageReceived += handler; }

		static string Dir(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		// $GAME_DATA_DIR, or the folder PersistentData under the current directory.
		public static string persistentDataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return Dir(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData") : Path.GetFullPath(env));
			}
		}

		public static string temporaryCachePath { get { return Dir(Path.Combine(persistentDataPath, "Cache")); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		/// <summary>
		/// These flags are fixed here: Linux player, batch mode, not the editor. Unity reports the
		/// platform and mode actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static bool isBatchMode { get { return true; } }
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static string identifier { get; set; } = "com.game.app";
		public static string bundleIdentifier { get { return identifier; } }
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "";
		public static string cloudProjectId { get { return ""; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		/// <summary>
		/// This is always English and reachability always local network, unlike Unity, which asks
		/// the device.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static void Quit() { EngineHost.QuitRequested = true; }
		/// <summary>
		/// exitCode is dropped and only the quit flag is set, unlike Unity, which hands the code to
		/// the process exit.
		/// </summary>
		public static void Quit(int exitCode) { EngineHost.QuitRequested = true; }

		// No browser here.
		public static void OpenURL(string url) { }
	}
}
