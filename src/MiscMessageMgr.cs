using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Texts the code asks for by a key (e.g. "popup_ok"). A table of the loc folder (NAME.csv, lines
/// "key,locId" after a header) gives each key its LocID, whose text LocMgr has in the current
/// language. Before the table is read, the pre-config texts (PreConfigLocMgr) answer; a key that
/// nothing knows comes back as itself.
/// </summary>
public class MiscMessageMgr
{
	public const string MISC_MESSAGES = "misc_messages";

	private readonly string m_tableName;
	private readonly Dictionary<string, LocID> m_ids = new Dictionary<string, LocID>();
	private bool m_preConfigLoaded;

	public MiscMessageMgr(string tableName)
	{
		m_tableName = tableName;
	}

	/// <summary>
	/// Reads the key table again (at start and after a language change).
	/// </summary>
	public void Load()
	{
		m_ids.Clear();
		m_preConfigLoaded = false;
		string path = Path.Combine(LocMgr.LocFolder, m_tableName + ".csv");
		if (!File.Exists(path))
		{
			DBG.Log("No message table " + path, DBG.LogSeverity.WARN, DBG.Category.Localization);
			return;
		}
		using (StreamReader reader = new StreamReader(IOUtil.OpenRead(path)))
		{
			reader.ReadLine(); // header
			string line;
			int lineNum = 1;
			while ((line = reader.ReadLine()) != null)
			{
				lineNum++;
				string[] parts = line.Split(',');
				int id;
				if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out id))
				{
					DBG.Log(m_tableName + " line " + lineNum + " is an invalid format", DBG.LogSeverity.WARN, DBG.Category.Localization);
					continue;
				}
				m_ids[parts[0].Trim()] = (LocID)id;
			}
		}
	}

	public string GetWithLoc(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		LocID id;
		if (m_ids.TryGetValue(key, out id))
		{
			string text = LocMgr.instance.Get(id);
			if (text.Length > 0)
			{
				return text;
			}
		}
		if (!m_preConfigLoaded)
		{
			PreConfigLocMgr.instance.Load(LocMgr.instance.Language);
			m_preConfigLoaded = true;
		}
		string preConfig;
		if (PreConfigLocMgr.instance.TryGetValue(key, out preConfig))
		{
			return preConfig;
		}
		return key;
	}

	/// <summary>
	/// The text of the key with its {0}, {1}... filled from the arguments.
	/// </summary>
	public string GetWithLoc(string key, params object[] args)
	{
		return string.Format(GetWithLoc(key), args);
	}
}
