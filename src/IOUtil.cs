using System.IO;
using UnityEngine;

/// <summary>
/// File access for the game's own files in the persistent data folder.
/// </summary>
public static class IOUtil
{
	/// <summary>
	/// The persistent data folder, ending in '/'.
	/// </summary>
	public static string PersistentDataPath
	{
		get
		{
			string path = Application.persistentDataPath;
			return path.EndsWith("/") ? path : path + "/";
		}
	}

	public static void EnsureFileDirectoryExists(string filePath)
	{
		string directory = Path.GetDirectoryName(filePath);
		if (!string.IsNullOrEmpty(directory))
		{
			Directory.CreateDirectory(directory);
		}
	}

	public static FileStream OpenRead(string filePath)
	{
		return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
	}

	public static FileStream OpenWrite(string filePath)
	{
		EnsureFileDirectoryExists(filePath);
		return new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
	}

	/// <summary>
	/// Keeps the file out of device cloud backups; desktop files have no such flag.
	/// </summary>
	public static void DeviceSetNoBackup(string filePath)
	{
	}

	/// <summary>
	/// A value the game keeps in the local profile (player prefs).
	/// </summary>
	public static string ReadValueFromLocalProfile(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}
}
