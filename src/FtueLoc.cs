/*
 * Extracts the localisation files shipped inside the app into persistent storage whenever the
 * packaged version text differs from the stored one. Sync reads the language ids from the
 * "languages" XML resource. For each language except en-us, it gunzips the matching Resources/Loc
 * asset into a .part file and then renames it to .csv. The stored version is written only after
 * every language succeeds, so any failure leaves the old version in place and the next Sync
 * repeats the whole extraction.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class FtueLoc
{
	// compares version, if different, extract assets
	public static void Sync()
	{
		// first check if the application version of the loc is different from the local version
		string pkgLocVersion = GetPackagedVersion();

		// Any difference counts, not only a newer version. A missing stored file also counts,
		// because it reads as an empty string.
		if (GetCurrentVersion() != pkgLocVersion)
		{
			// retrieve list of language
			// open manifest
			List<string> languageIds = new List<string>();

			XmlDocument xml = new XmlDocument();
			TextAsset lang = (TextAsset)Resources.Load("languages");
			xml.LoadXml(lang.text);

			XmlNodeList nodes = xml.SelectNodes("languages/language");

			foreach (XmlNode node in nodes)
			{
				// Each language element needs an id attribute. A missing one throws here, outside
				// the per-language try, and ends Sync.
				string id = node.Attributes["id"].Value;

				languageIds.Add(id);
			}

			// destination dir
			string outputPath = Application.persistentDataPath + "/Loc";
			if (!Directory.Exists(outputPath))
				Directory.CreateDirectory(outputPath);

			// for each language
			foreach (string languageId in languageIds)
			{
				// skip default
				if (languageId == "en-us")
					continue;

				// On failure the method returns, so SetCurrentVersion is skipped and every
				// language is extracted again on the next call.
				try
				{
					// For example, an id of fr-fr gives persistentDataPath/Loc/fr-fr, with .part
					// or .csv appended.
					string basePath = outputPath + "/" + languageId;
					// remove existing file if any
					if (File.Exists(basePath + ".csv"))
						File.Delete(basePath + ".csv");

					// remove existing file if any
					if (File.Exists(basePath + ".part"))
						File.Delete(basePath + ".part");

					// load compressed language file from Resources/Loc
					TextAsset asset = Resources.Load<TextAsset>("Loc/" + languageId);

					byte[] bytes = asset.bytes;
					byte[] uncompressedBytes = Util.DecompressGZIP(bytes);

					// write to destination
					using (FileStream destStream = IOUtil.OpenWrite(basePath + ".part"))
					{
						destStream.Write(uncompressedBytes, 0, uncompressedBytes.Length);
					}

					Resources.UnloadAsset(asset);
					// The data is written to .part first and then renamed, so a .csv only exists
					// once it is complete. File.Move throws if the target exists, which is why the
					// old .csv was deleted above.
					File.Move(basePath + ".part", basePath + ".csv");
					IOUtil.DeviceSetNoBackup(basePath + ".csv");
				}
				catch (Exception e)
				{
					DBG.Log("[Loc] Exception while trying to extract loc name: " + e.ToString(),DBG.LogSeverity.ERROR);

					return;
				}
			}

			// This is reached only when every language was extracted without an exception.
			Resources.UnloadAsset(lang);

			// modify version to latest on success
			SetCurrentVersion(pkgLocVersion);
		}
	}

	/// <summary>
	/// Read errors are logged rather than thrown and give the same empty result as a missing file.
	/// </summary>
	private static string GetCurrentVersion()
	{
		string storedVersionFile = Application.persistentDataPath + "/Loc/loc_content_version.txt";

		try
		{
			if (File.Exists(storedVersionFile))
				return File.ReadAllText(storedVersionFile);
		}
		catch (Exception e)
		{
			DBG.Log("[Bundles] Exception while trying to read loc_content_version.txt: " + e.ToString(),DBG.LogSeverity.ERROR);
		}

		return String.Empty;
	}

	/// <summary>
	/// A failed write is only logged, so the stored version stays old and the next Sync extracts
	/// again.
	/// </summary>
	private static void SetCurrentVersion(string version)
	{
		string storedVersionFile = Application.persistentDataPath + "/Loc/loc_content_version.txt";

		try
		{
			File.WriteAllText(storedVersionFile, version);
			IOUtil.DeviceSetNoBackup(storedVersionFile);
		}
		catch (Exception e)
		{
			DBG.Log("[Bundles] Exception while trying to write loc_content_version.txt: " + e.ToString(),DBG.LogSeverity.ERROR);
		}
	}
	
	
	/// <summary>
	/// The versions are compared as raw text, so a whitespace-only change still triggers
	/// extraction.
	/// </summary>
	private static string GetPackagedVersion()
	{
		TextAsset packagedVersion = Resources.Load<TextAsset>("Loc/loc_version");
		if (packagedVersion == null)
			return String.Empty;

		string s = packagedVersion.text;
		Resources.UnloadAsset(packagedVersion);

		return s;
	}
}
