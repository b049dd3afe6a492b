// Stand-in for the engine's SystemInfo and the Android bridge: this machine's figures, no GPU; no Java side, the bridge reads a plain phone's settings.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public sealed class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";

		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceUniqueIdentifier { get { return unsupportedIdentifier; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

		// No graphics device: the engine's null renderer reports these.
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static int maxTextureSize { get { return 16384; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsVibration { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
	}

	// The phone behind the Android bridge, a plain one: the settings that its system services report, by property name.
	// Its user may change them; an app's notifications are allowed until he turns them off.
	public static class AndroidDevice
	{
		public static readonly Dictionary<string, object> settings = new Dictionary<string, object> { { "notificationsEnabled", true } };
	}

	// Without an Android runtime the bridge keeps only what is set on it; a getter (isX, areX, getX, no arguments)
	// reads the phone's setting x, other calls do nothing and answer the type's default (a plain bridge object where
	// one is asked for).
	public class AndroidJavaObject : IDisposable
	{
		readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();
		static readonly Dictionary<string, Dictionary<string, object>> s_staticFields = new Dictionary<string, Dictionary<string, object>>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public string className { get; private set; }

		static T Answer<T>(string name)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
			if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(name);
			if (typeof(T) == typeof(string)) return (T)(object)"";
			return default(T);
		}

		Dictionary<string, object> Statics()
		{
			lock (s_staticFields)
			{
				Dictionary<string, object> d;
				if (!s_staticFields.TryGetValue(className ?? "", out d)) s_staticFields[className ?? ""] = d = new Dictionary<string, object>();
				return d;
			}
		}

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return args.Length == 0 ? Setting<T>(methodName) : Answer<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return args.Length == 0 ? Setting<T>(methodName) : Answer<T>(methodName); }

		static T Setting<T>(string getter)
		{
			Match m = Regex.Match(getter, "^(is|are|get)([A-Z])(.*)$");
			object v;
			if (m.Success && AndroidDevice.settings.TryGetValue(m.Groups[2].Value.ToLowerInvariant() + m.Groups[3].Value, out v) && v is T) return (T)v;
			return Answer<T>(getter);
		}

		public T Get<T>(string fieldName)
		{
			object v;
			return m_fields.TryGetValue(fieldName, out v) && v is T ? (T)v : Answer<T>(fieldName);
		}

		public void Set<T>(string fieldName, T val) { m_fields[fieldName] = val; }

		public T GetStatic<T>(string fieldName)
		{
			object v;
			Dictionary<string, object> d = Statics();
			lock (s_staticFields)
				if (d.TryGetValue(fieldName, out v) && v is T) return (T)v;
			return Answer<T>(fieldName);
		}

		public void SetStatic<T>(string fieldName, T val)
		{
			Dictionary<string, object> d = Statics();
			lock (s_staticFields) d[fieldName] = val;
		}

		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
