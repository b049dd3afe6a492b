using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Writes and reads the compact loc table: a count-prefixed list of unique strings, then a
/// count-prefixed list of (id, string index) pairs.
/// </summary>
public static class LocSerializer {
	public static void SaveDictionary(string filePath, Dictionary<LocID, string> entries) {
		using (ScopeProfiler performance = new ScopeProfiler("LocMgr.SaveDictionary", ProfileCategory.General)) {
			try {
				// We only want to store each unique value once, as a large number of loc IDs will have the same lang string
				Dictionary<string, int> stringLut = new Dictionary<string, int>(entries.Count / 2);
				// Index in this list is the value stored per entry, so strings must be added in
				// the same order their indices are assigned.
				List<string> strings = new List<string>(entries.Count / 2);
				foreach (string sharedString in entries.Values) {
					if (!stringLut.ContainsKey(sharedString)) {
						strings.Add(sharedString);
						stringLut.Add(sharedString, strings.Count - 1);
					}
				}

				// Write the file
				using (BinaryWriter writer = new BinaryWriter(IOUtil.OpenWrite(filePath))) {
					// String table goes first because the loader needs it fully built before
					// entries can refer to it by index.
					writer.Write(strings.Count);
					foreach (string s in strings) { writer.Write(s); }

					writer.Write(entries.Count);
					foreach (KeyValuePair<LocID, string> entry in entries) {
						// Every value was added to the lookup above, so this lookup cannot miss.
						int sIndex = stringLut[entry.Value];
						writer.Write((int)entry.Key);
						writer.Write(sIndex);
					}
				}

				// Make sure to not back it up to iCloud or similar services
				IOUtil.DeviceSetNoBackup(filePath);

			} catch (Exception e) {
				// Failures are logged and swallowed; a partial file may be left behind and the
				// caller is not told.
				DBG.Log("[Localization] Error Saving Loc Dictionary: " + e, DBG.LogSeverity.ERROR, DBG.Category.Localization);
			}
		}
	}

	public static Dictionary<LocID, string> LoadDictionary(string filePath) {
		using (ScopeProfiler performance = new ScopeProfiler("LocMgr.LoadDictionary", ProfileCategory.General)) {
			try {
				using (BinaryReader reader = new BinaryReader(IOUtil.OpenRead(filePath))) {
					// Must mirror SaveDictionary's layout exactly: string count, strings, entry
					// count, then id/index pairs.
					int stringCount = reader.ReadInt32();
					List<string> strings = new List<string>(stringCount);
					for (int i = 0; i < stringCount; i++) {
						string str = reader.ReadString();
						strings.Add(str);
					}

					int entryCount = reader.ReadInt32();
					Dictionary<LocID, string> locs = new Dictionary<LocID, string>(entryCount, LocIDComparer.Instance);
					for (int i = 0; i < entryCount; i++) {
						LocID id = (LocID)reader.ReadInt32();
						int stringIndex = reader.ReadInt32();
						// An index outside the string list throws and sends the whole load to the
						// empty-dictionary fallback.
						string str = strings[stringIndex];
						// Add throws on a repeated id, which also falls back to an empty
						// dictionary.
						locs.Add(id, str);
					}

					return locs;
				}
			} catch (Exception e) {
				DBG.Log("[Localization] Error Loading Loc Dictionary: " + e, DBG.LogSeverity.ERROR, DBG.Category.Localization);
				// On any failure the caller gets an empty table with the same comparer, never
				// null.
				return new Dictionary<LocID, string>(LocIDComparer.Instance);
			}
		}
	}

	/// <summary>
	/// Overwrites existing English values from the CSV; returns false on an unreadable file or a
	/// line without a comma.
	/// </summary>
	public static bool LoadCSVIntoEnglish(string filePath, Dictionary<LocID, string> locs) {
		using (ScopeProfiler performance = new ScopeProfiler("LocMgr.LoadCSV", ProfileCategory.General)) {
			try {
				char[] splitChars = new char[] { ',' };
				Dictionary<string, string> sharedStrings = new Dictionary<string, string>(1000);
				using (StreamReader reader = new StreamReader(filePath)) {
					// Parse records
					string line;
					// Counts file lines from 1 for the header so log messages match spreadsheet
					// row numbers.
					int y = 1;
					reader.ReadLine(); // skip header
					while ((line = reader.ReadLine()) != null) {
						y++;

						// This only reads the ID, and the english version of every lang.
						string[] parts = line.Split(splitChars, 2);
						if (parts.Length != 2) {
							DBG.Log("[Localization] Line " + y + " for file " + filePath + " is an invalid format!.", DBG.LogSeverity.WARN, DBG.Category.Localization);
							return false;
						}

						try {
							// A non-numeric id throws FormatException, caught below so only that
							// line is skipped.
							LocID locID = (LocID)int.Parse(parts[0]);

							// If there isn't already a Loc value for this locID, then we don't allow it (we don't want other languages CSV loc missing keys)
							if (!locs.ContainsKey(locID)) { continue; }

							// All local field in excel records are wrapped in double-quotes, and CSV escapes internal quotes.
							// This means quotes have to be at least 3 characters. the min '""X""'
							string langStr = parts[1];
							// Example: a field of length 2 is just the two wrapping quotes and
							// becomes empty.
							if (langStr.Length < 3) {
								langStr = string.Empty;
								DBG.Log("[Localization] Line " + y + " for file " + filePath + " is empty!.", DBG.LogSeverity.WARN, DBG.Category.Localization);
							} else {
								langStr = langStr.Substring(1, langStr.Length - 2); // Strip the wrapping quotes
							}

							langStr = langStr.Replace(@"\n", "\n"); // Replace the new line chars with actual new line characters
							langStr = langStr.Replace(@"\""", "\""); // Replace the escaped quote chars with actual quote characters
							langStr = langStr.Replace(@"\u00A0", "\u00A0"); // Replace the escaped NBSP chars with actual nbsp chars
							langStr = GetSharedString(sharedStrings, langStr); // Share common strings (helps with memory, and caching when we save back out)
							locs[locID] = langStr;
						} catch (FormatException e) {
							DBG.Log("[Localization] Error on line " + y + " for file " + filePath + " " + e, DBG.LogSeverity.WARN, DBG.Category.Localization);
						}
					}
				}

				return true;
			} catch (Exception e) {
				DBG.Log("[Localization] Exception parsing CSV " + filePath + " " + e, DBG.LogSeverity.WARN, DBG.Category.Localization);
				return false;
			}
		}
	}

	/// <summary>
	/// Returns the first instance seen of an equal string so duplicates share one object.
	/// </summary>
	static string GetSharedString(Dictionary<string, string> sharedStrings, string newString) {
		string val;
		if (sharedStrings.TryGetValue(newString, out val)) { return val; }
		sharedStrings.Add(newString, newString);
		return newString;
	}
}
