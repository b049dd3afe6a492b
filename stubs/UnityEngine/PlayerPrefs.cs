// Stand-in for the engine's PlayerPrefs: kept as JSON in persistentDataPath/PlayerPrefs.json; Save writes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Nothing in this stub throws this exception, unlike Unity, where setting a value can throw it
	/// when the stored preferences exceed their platform's size limit.
	/// </summary>
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_store;
		static string s_path;
		static readonly object s_lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Get()
		{
			string path = FilePath;
			if (s_store == null || s_path != path)
			{
				s_path = path;
				s_store = null;
				if (File.Exists(path))
				{
					try { s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)); }
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
				}
				if (s_store == null) s_store = new Store();
			}
			return s_store;
		}

		internal static void Reload()
		{
			lock (s_lock) s_store = null;
		}

		static void RemoveKey(Store s, string key)
		{
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { lock (s_lock) { Store s = Get(); RemoveKey(s, key); s.ints[key] = value; } }
		public static void SetFloat(string key, float value) { lock (s_lock) { Store s = Get(); RemoveKey(s, key); s.floats[key] = value; } }
		public static void SetString(string key, string value) { lock (s_lock) { Store s = Get(); RemoveKey(s, key); s.strings[key] = value ?? ""; } }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { lock (s_lock) { int v; return Get().ints.TryGetValue(key, out v) ? v : defaultValue; } }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { lock (s_lock) { float v; return Get().floats.TryGetValue(key, out v) ? v : defaultValue; } }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { lock (s_lock) { string v; return Get().strings.TryGetValue(key, out v) ? v : defaultValue; } }

		public static bool HasKey(string key)
		{
			lock (s_lock)
			{
				Store s = Get();
				return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key) { lock (s_lock) RemoveKey(Get(), key); }

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				Store s = Get();
				s.ints.Clear();
				s.floats.Clear();
				s.strings.Clear();
			}
		}

		/// <summary>
		/// Changes reach the file only through this call; Unity also writes preferences to disk
		/// when the application quits, which this stub never does.
		/// </summary>
		public static void Save()
		{
			lock (s_lock)
			{
				Store s = Get();
				File.WriteAllText(s_path, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
			}
		}
	}
}
