using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Disk-backed loc table: strings live in the file, and only offsets plus already-read strings are
/// kept in memory.
/// </summary>
public class LocStorageFile : IDisposable {
	FileStream fileStream;
	BinaryReader reader;
	BinaryWriter writer;

	Dictionary<LocID, string> cache;
	SortedList<LocID, int> fileOffsets;

	public LocStorageFile(string filePath) {
		try {
			// Open file for read/write(use fileshare.read/write to allow other applications to still open and read the properties).
			// Note: if we don't share read/write, win7 throws exceptions in reading preview images for explorer if the loc exists when explorer opens.
			// Note: I chose 4K internal buffer as it is the standard nt cluster size(reading an odd amount would read into the next part, so let's pad to the next 4K upper size).
			// Note: RandomAccess is set for reading purposes, as we have many strings and we need to seek quickly between, and shouldn't perform linear access
			fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.RandomAccess);
			reader = new BinaryReader(fileStream, Encoding.UTF8); // File stays OPEN after disposal.
			writer = new BinaryWriter(fileStream, Encoding.UTF8); // File stays OPEN after disposal.

			cache = new Dictionary<LocID, string>(LocIDComparer.Instance);
			fileOffsets = new SortedList<LocID, int>(LocIDComparer.Instance);

			// Make sure to not back it up to iCloud or similar services
			IOUtil.DeviceSetNoBackup(filePath);
		} catch (Exception e) {
			DBG.Log("[Localization] Error creating storage file " + filePath + ": " + e, DBG.LogSeverity.ERROR, DBG.Category.Localization);
			// A null stream marks the object as unusable; every public method checks it first.
			fileStream = null; // Signal that we can no longer use the file
		}
	}

	public void Dispose() {
		if (fileStream != null) {
			try {
				// Disposing the stream alone is enough, since reader and writer wrap the same
				// stream.
				fileStream.Dispose();
			} catch (Exception e) {
				DBG.Log("[Localization] Error disposing storage file: " + e, DBG.LogSeverity.ERROR, DBG.Category.Localization);
			}
			fileStream = null; // Signal that we can no longer use the file
			reader = null;
			writer = null;

			cache = null;
			fileOffsets = null;
		}
	}

	public void StoreDictionary(Dictionary<LocID, string> locs) {
		if (fileStream == null) { return; }

		using (ScopeProfiler performance = new ScopeProfiler("LocMgr.StoreDictionary", ProfileCategory.General)) {
			try {
				// Clear read cache
				cache.Clear();
				fileOffsets.Clear();
				// Reserving capacity up front avoids repeated growth while adding one offset per
				// id.
				if (fileOffsets.Capacity < locs.Count) { fileOffsets.Capacity = locs.Count; }

				// We only want to store each unique value once, as a large number of loc IDs will have the same lang string
				Dictionary<string, int> stringOffsetLut = new Dictionary<string, int>(locs.Count / 2);

				// Reserialize the strings, but with unique strings only.
				// Note: We may have lots of duplicate strings across languages in English(as an example) or between different keys, so only store data once.
				if (fileStream.Position != 0) { fileStream.Position = 0; }
				foreach (string sharedString in locs.Values) {
					if (!stringOffsetLut.ContainsKey(sharedString)) {
						// Offset is taken before the write, so it points at the length-prefixed
						// string that ReadString later expects.
						stringOffsetLut.Add(sharedString, (int)fileStream.Position);
						writer.Write(sharedString);
					}
				}
				// Flush before any read, or buffered string data may not yet be in the file when
				// offsets are used.
				writer.Flush();

				// Sort our key listing so we can store the references in id order
				List<LocID> keys = new List<LocID>(locs.Keys);
				// Adding keys in sorted order lets SortedList append at the end instead of
				// inserting in the middle.
				keys.Sort(LocIDComparer.Instance);

				// Write the string's position to the sorted table cache so we can reference offsets for reading
				foreach (LocID id in keys) {
					string lStr = locs[id];
					int dataOffset = stringOffsetLut[lStr];
					fileOffsets.Add(id, dataOffset);
				}
			} catch (Exception e) {
				// Failure is reported through the main thread; the table may be left partly
				// filled.
				MainThreadQueue.Enqueue(() => Main.GetInstance().OnLocLoadFailed(e)); // We must do this on the main thread to avoid Unity Serializer requirement issues
			}
		}
	}

	// This is not thread safe with the internal reading functions, and relies on StoreDictionary being called first.
	public Dictionary<LocID, string> GetCacheDictionary() {
		if (fileStream == null) { return null; }
		return cache;
	}

	/// <summary>
	/// Reads a specific LocID string, and if not already cached, it will cache it down.
	/// This uses a binary seek on the disk to avoid using a berzillion megs of ram.
	/// </summary>
	public bool TryGetValue(LocID locID, out string value) {
		// We want to try and ensure that no exception in calling this function will throw back to the caller.
		if (fileStream == null) {
			value = string.Empty;
			// Returns true with an empty string so callers treat a failed file as loaded but
			// blank.
			return true; // This is a catch to signal that the data was initialized, but empty when the file loaded failed
		}

		// If it's in the established cache then it's pretty fast and obvious
		if (cache.TryGetValue(locID, out value)) { return true; }

		// If it has a stored offset, we read it from the file and cache it
		if (fileOffsets.ContainsKey(locID)) {
			using (ScopeProfiler performance = new ScopeProfiler("LocMgr.ReadFileStore", ProfileCategory.General)) {
				try {
					// Seek and read share one stream position, so concurrent calls would corrupt
					// each other.
					fileStream.Position = fileOffsets[locID];
					value = reader.ReadString();
					cache.Add(locID, value);
				} catch (Exception e) {
					DBG.Log("[Localization] Error reading storage file: " + e, DBG.LogSeverity.ERROR, DBG.Category.Localization);
				}
			}
			// Still returns true after a read error; value then holds whatever the cache lookup
			// left, normally null.
			return true;
		}

		// Didn't find the ID, so we can't do anything.
		return false;
	}
}
