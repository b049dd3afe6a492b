using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The localised text table (LocID to string) for the current language. English is the base
/// (loc/en.bytes, LocSerializer's format); another language overwrites it from loc/LANG.csv. The
/// merged table is kept as a cache in the persistent data folder, and is read through a
/// LocStorageFile so that only the strings in use stay in memory.
/// </summary>
public class LocMgr
{
	public const string DEFAULT_LANGUAGE = "en";
	private const string LEET_LANGUAGE = "1337";
	private const string LANGUAGE_PREF = "language";

	private static readonly string[] s_allLanguages = new string[]
	{
		"en", "fr", "de", "es", "it", "pt", "ru", "tr", "nl", "ja", "ko", "zh-Hans", "zh-Hant", "th", LEET_LANGUAGE
	};

	private static readonly Dictionary<string, string> s_displayNames = new Dictionary<string, string>
	{
		{ "en", "English" }, { "fr", "Français" }, { "de", "Deutsch" }, { "es", "Español" }, { "it", "Italiano" },
		{ "pt", "Português" }, { "ru", "Русский" }, { "tr", "Türkçe" }, { "nl", "Nederlands" }, { "ja", "日本語" },
		{ "ko", "한국어" }, { "zh-Hans", "简体中文" }, { "zh-Hant", "繁體中文" }, { "th", "ไทย" }, { LEET_LANGUAGE, "1337" }
	};

	private static LocMgr m_instance;

	private readonly List<string> m_languages = new List<string>();
	private string m_language = DEFAULT_LANGUAGE;
	private LocStorageFile m_storage;
	private int m_loadGeneration;
	private readonly Dictionary<LocID, string> m_registered = new Dictionary<LocID, string>(LocIDComparer.Instance);
	private readonly Dictionary<string, LocID> m_registeredIds = new Dictionary<string, LocID>();
	private int m_nextRegisteredId = int.MaxValue;

	public CultureInfo cultureInfo = CultureInfo.InvariantCulture;

	public static LocMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new LocMgr();
			}
			return m_instance;
		}
	}

	public static string LocFolder
	{
		get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(GameConfig.DefaultFolder)), "loc"); }
	}

	/// <summary>
	/// The languages the game has text for: English, and each language with a loc/LANG.csv.
	/// </summary>
	public List<string> Languages
	{
		get { return m_languages; }
	}

	public string Language
	{
		get { return m_language; }
	}

	public static bool Is1337(string language)
	{
		return language == LEET_LANGUAGE;
	}

	public static bool IsAsianLanguage(string language)
	{
		return language == "ja" || language == "ko" || language == "th" || (language != null && language.StartsWith("zh"));
	}

	/// <summary>
	/// Finds the languages and loads the player's one (or English).
	/// </summary>
	public void Init()
	{
		m_languages.Clear();
		foreach (string language in s_allLanguages)
		{
			if (language == DEFAULT_LANGUAGE || File.Exists(Path.Combine(LocFolder, language + ".csv")))
			{
				m_languages.Add(language);
			}
		}
		string saved = PlayerPrefs.GetString(LANGUAGE_PREF, DEFAULT_LANGUAGE);
		Load(m_languages.Contains(saved) ? saved : DEFAULT_LANGUAGE);
	}

	public string GetCurrentLanguage()
	{
		return m_language;
	}

	public string GetLanguageDisplayName(string language)
	{
		string name;
		return language != null && s_displayNames.TryGetValue(language, out name) ? name : language;
	}

	public CultureInfo GetCultureInfo()
	{
		return cultureInfo;
	}

	/// <summary>
	/// Switches to the language at this index of Languages; the table loads in the background,
	/// then onLoaded runs.
	/// </summary>
	public void ChangeLanguage(int index, Action onLoaded = null)
	{
		if (index < 0 || index >= m_languages.Count)
		{
			return;
		}
		PlayerPrefs.SetString(LANGUAGE_PREF, m_languages[index]);
		Load(m_languages[index], onLoaded);
	}

	private void Load(string language, Action onLoaded = null)
	{
		m_language = language;
		cultureInfo = MakeCulture(language);
		int generation = ++m_loadGeneration;
		string source = LocFolder;
		string cacheFolder = IOUtil.PersistentDataPath;
		ThreadPool.QueueUserWorkItem(delegate
		{
			Directory.CreateDirectory(cacheFolder);
			Dictionary<LocID, string> table = LoadTable(source, cacheFolder, language);
			LocStorageFile storage = new LocStorageFile(Path.Combine(cacheFolder, "loc_" + language + ".store"));
			storage.StoreDictionary(table);
			MainThreadQueue.Enqueue(delegate
			{
				if (generation != m_loadGeneration)
				{
					storage.Dispose();
					return;
				}
				if (m_storage != null)
				{
					m_storage.Dispose();
				}
				m_storage = storage;
				if (Main.GetInstance() != null && Main.GetInstance().miscMessagesMgr != null)
				{
					Main.GetInstance().miscMessagesMgr.Load();
				}
				if (onLoaded != null)
				{
					onLoaded();
				}
			});
		});
	}

	/// <summary>
	/// The merged table of a language: the cache when it is newer than its sources, else English
	/// with the language's CSV over it (then written back as the cache).
	/// </summary>
	private static Dictionary<LocID, string> LoadTable(string source, string cacheFolder, string language)
	{
		string english = Path.Combine(source, DEFAULT_LANGUAGE + ".bytes");
		string csv = Path.Combine(source, language + ".csv");
		string cache = Path.Combine(cacheFolder, "loc_" + language + ".bytes");
		if (language == DEFAULT_LANGUAGE)
		{
			return File.Exists(english) ? LocSerializer.LoadDictionary(english) : new Dictionary<LocID, string>(LocIDComparer.Instance);
		}
		if (File.Exists(cache) && File.GetLastWriteTimeUtc(cache) >= File.GetLastWriteTimeUtc(csv)
			&& File.GetLastWriteTimeUtc(cache) >= File.GetLastWriteTimeUtc(english))
		{
			return LocSerializer.LoadDictionary(cache);
		}
		Dictionary<LocID, string> table = File.Exists(english) ? LocSerializer.LoadDictionary(english) : new Dictionary<LocID, string>(LocIDComparer.Instance);
		if (LocSerializer.LoadCSVIntoEnglish(csv, table))
		{
			LocSerializer.SaveDictionary(cache, table);
		}
		return table;
	}

	private static CultureInfo MakeCulture(string language)
	{
		if (Is1337(language))
		{
			return CultureInfo.InvariantCulture;
		}
		try
		{
			return CultureInfo.GetCultureInfo(language);
		}
		catch (CultureNotFoundException)
		{
			return CultureInfo.InvariantCulture;
		}
	}

	/// <summary>
	/// Gives a text written straight into the config data (instead of a loc id) an id of its own,
	/// counted down from the top of the id range; the same text gets the same id.
	/// </summary>
	public LocID RegisterText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return LocID.EMPTY;
		}
		LocID id;
		if (!m_registeredIds.TryGetValue(text, out id))
		{
			id = (LocID)m_nextRegisteredId--;
			m_registeredIds[text] = id;
			m_registered[id] = text;
		}
		return id;
	}

	/// <summary>
	/// The text of an id in the current language; empty while the table loads or for an unknown id.
	/// </summary>
	public string Get(LocID id)
	{
		string text;
		if (m_registered.TryGetValue(id, out text))
		{
			return text;
		}
		if (id == LocID.EMPTY || m_storage == null || !m_storage.TryGetValue(id, out text) || text == null)
		{
			return string.Empty;
		}
		return text;
	}
}
