using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Keeps track of what asset bundles are cached on the device, and what versions they are.
/// </summary>
public static class AssetBundleCache {
	
	//----------------------------------------------------------------------------------
	public struct CacheRecord
	{
		public string Name;
		public string Path;
		public string DecompressedChecksum;
		public string ContentChecksum;
	}
	
	/// <summary>
	/// One record per bundle Name. All access goes through LOCK.
	/// </summary>
	static Dictionary<string, CacheRecord> m_cachedRecords = new Dictionary<string, CacheRecord>();
	
	//----------------------------------------------------------------------------------
	const string ROOT_NODE = "AssetBundles";
	const string ASSET_NODE = "AssetBundle";
	public const string NAME_NODE = "Name";
	public const string PATH_NODE = "Path";
	const string DECOMPRESSED_CHECKSUM_NODE = "DecompressedChecksum";
	const string CONTENT_CHECKSUM_NODE = "ContentChecksum";
	public static string XML_PATH;
	public static string BXML_PATH;
	/// <summary>
	/// Reused by every Save and only touched while LOCK is held.
	/// </summary>
	static BXmlDocument m_tempBXmlDocument = new BXmlDocument(); // Keep a single instance of this and reset it, to save on allocations
	
	/// <summary>
	/// Load the asset bundle cache from disk.
	/// </summary>
	public static void Initialize() {
        lock (LOCK)
        {
            // Must run before Save, because Save writes to BXML_PATH.
            XML_PATH = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + "AssetBundleCache.xml";
            // Replace changes every ".xml" in the path. For example, "AssetBundleCache.xml"
            // becomes "AssetBundleCache.bxml".
            BXML_PATH = XML_PATH.Replace(".xml", ".bxml");
            BXmlDocument bxmlDoc = new BXmlDocument();
            // The binary file takes precedence. The XML file is read only when no .bxml exists.
            if (File.Exists(BXML_PATH))
            {
                using (FileStream fs = IOUtil.OpenRead(BXML_PATH))
                {
                    bxmlDoc.Load(fs);
                }
            }
            else if (File.Exists(XML_PATH))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps external entities and DTDs from being fetched.
                doc.XmlResolver = null;
                doc.Load(XML_PATH);
                bxmlDoc.Load(doc);
                dirty = true; // We want to save as bxml instead of xml
            }
            else
            {
                // With no file, the cache starts empty and is marked dirty so that an empty file
                // gets written.
                bxmlDoc.Reset(ROOT_NODE);
                dirty = true;
            }

            LoadCacheRecords(bxmlDoc);
            // The nested locks in LoadCacheRecords and Save are fine, since C# lock is re-entrant
            // on the same thread.
            Save(); // Update the BXML in the cache it if is missing or out of date
        }
	}
	
	private static void LoadCacheRecords(BXmlDocument bxml) {
        lock (LOCK)
        {
            // Replaces the dictionary, discarding any records loaded earlier.
            m_cachedRecords = new Dictionary<string, CacheRecord>();
            BXmlNode root = bxml.Root;
            if (root.IsValid && root.HasChildren)
            {
                foreach (BXmlNode assetBundleRecord in root.Children)
                {
                    BXmlNode pathRecord = assetBundleRecord.FindChild(PATH_NODE);
                    BXmlNode nameRecord = assetBundleRecord.FindChild(NAME_NODE);
                    BXmlNode decompressedChecksumRecord = assetBundleRecord.FindChild(DECOMPRESSED_CHECKSUM_NODE);
                    BXmlNode contentChecksumRecord = assetBundleRecord.FindChild(CONTENT_CHECKSUM_NODE);

                    // Entries missing Path, Name or DecompressedChecksum are skipped.
                    // ContentChecksum is optional and defaults to empty. Each value is stored as
                    // the name of the field's first child node, which matches how Save writes it.
                    if (pathRecord.IsValid && decompressedChecksumRecord.IsValid && nameRecord.IsValid)
                    {
                        string contentChecksum = string.Empty;
                        if (contentChecksumRecord.IsValid)
                        {
                            BXmlNode contentChecksumHashNode = contentChecksumRecord.FirstChild;
                            contentChecksum = contentChecksumHashNode.Name;
                        }

                        var assetBundleCache = new CacheRecord
                        {
                            Name = nameRecord.FirstChild.Name,
                            Path = pathRecord.FirstChild.Name,
                            DecompressedChecksum = decompressedChecksumRecord.FirstChild.Name,
                            ContentChecksum = contentChecksum
                        };
                        // A repeated Name overwrites the earlier entry.
                        m_cachedRecords[assetBundleCache.Name] = assetBundleCache;
                    }
                }
            }
        }
	}
	
	/// <summary>
	/// Check if the given version of the given asset bundle is downloaded.
	/// </summary>
	public static bool IsDownloaded( AssetBundleModel assetBundleModel )
	{
        lock (LOCK)
        {
            CacheRecord cachedModel;
            if (!m_cachedRecords.TryGetValue(assetBundleModel.Name, out cachedModel))
            {
                return false; // If we didn't find it in the cache, it isn't downloaded
            }

            // A content checksum match counts only when both sides are non-empty. Otherwise the
            // decompressed checksums decide. For example, a cached "" against a model's "x" falls
            // through to that comparison.
            if (string.IsNullOrEmpty(cachedModel.DecompressedChecksum))
            {
                return false; // No checksum means we haven't downloaded it yet
            }
            else if (!string.IsNullOrEmpty(cachedModel.ContentChecksum) &&
                    !string.IsNullOrEmpty(assetBundleModel.ContentChecksum) &&
                    cachedModel.ContentChecksum == assetBundleModel.ContentChecksum)
            {
                return true;
            }
            else
            {
                return cachedModel.DecompressedChecksum == assetBundleModel.DecompressedChecksum;
            }
		}
	}
	
	/// <summary>
	/// Checks if the cache record of the given assetBundle is the current format
	/// </summary>
	public static bool IsFormatUpToDate( AssetBundleModel assetBundleModel )
	{
        lock (LOCK)
        {
            CacheRecord cachedModel;
            if (!m_cachedRecords.TryGetValue(assetBundleModel.Name, out cachedModel))
            {
                return false; // If we didn't find it in the cache, it is not the right format
            }

            // Records written without a ContentChecksum fail this check even when they are
            // downloaded.
            if (string.IsNullOrEmpty(cachedModel.Name))
            {
                return false;
            }
            if (string.IsNullOrEmpty(cachedModel.Path))
            {
                return false;
            }
            if (string.IsNullOrEmpty(cachedModel.DecompressedChecksum))
            {
                return false;
            }
            if (string.IsNullOrEmpty(cachedModel.ContentChecksum))
            {
                return false;
            }

			return true;
		}
	}
	
	/// <summary>
	/// Gets the entire list of cached asset bundles that are downloaded, so that we can verify them.
	/// </summary>
	public static CacheRecord[] GetCachedAssetBundleRecords() {
        lock (LOCK)
        {
            // Returns a copy. CacheRecord is a struct, so changing the array does not affect the
            // cache.
            CacheRecord[] records = new CacheRecord[m_cachedRecords.Count];
            m_cachedRecords.Values.CopyTo(records, 0);
            return records;
        }
	}
	
	/// <summary>
	/// Marks the given version of asset bundle as invalid, if it is in the cache.
	/// </summary>
	public static void Invalidate( AssetBundleModel assetBundleModel, bool printMessage ) {
		Invalidate( assetBundleModel.Name, printMessage );
	}
	
	/// <summary>
	/// Marks the given version of asset bundle as invalid, if it is in the cache.
	/// </summary>
	public static void Invalidate( string assetBundleModelName, bool printMessage )
	{
		lock (LOCK)
        {
            // Removes the record rather than flagging it. The cache is marked dirty only if
            // something was removed, and nothing is saved until Save is called.
            if (m_cachedRecords.Remove(assetBundleModelName))
            {
                if (printMessage)
                {
                    DBG.Log("Invalidating " + assetBundleModelName);
                }
                dirty = true;
            }
        }
	}
	
	/// <summary>
	/// Validates the given asset bundle version in the cache.  This will add it to the cache.
	/// </summary>
	public static void Validate( AssetBundleModel assetBundleModel )
	{
        lock (LOCK)
        {
            // An existing record is kept even if its checksums differ. UpdateEntireModel replaces
            // them.
            if (m_cachedRecords.ContainsKey(assetBundleModel.Name))
            {
                return; // We are valid already
            }

            var assetBundleCache = new CacheRecord
            {
                Name = assetBundleModel.Name,
                Path = assetBundleModel.Path,
                DecompressedChecksum = assetBundleModel.DecompressedChecksum,
                ContentChecksum = assetBundleModel.ContentChecksum
            };
            m_cachedRecords[assetBundleCache.Name] = assetBundleCache;
            dirty = true;
        }
	}
	
	/// <summary>
	/// Assigns a new path to this asset bundle.  Used when decompressing it to a new location.
	/// </summary>
	public static void UpdatePath( AssetBundleModel assetBundleModel )
	{
		lock (LOCK)
        {
            CacheRecord cachedModel;
            if (m_cachedRecords.TryGetValue(assetBundleModel.Name, out cachedModel))
            {
                cachedModel.Path = assetBundleModel.Path;
                // CacheRecord is a struct, so the modified copy must be written back. Names with
                // no record are ignored.
                m_cachedRecords[assetBundleModel.Name] = cachedModel;
                dirty = true;
            }
        }
	}
	
	/// <summary>
	/// Updates the entire cached asset bundle entry
	/// </summary>
	public static void UpdateEntireModel( AssetBundleModel assetBundleModel )
	{
        lock (LOCK)
        {
            CacheRecord cachedModel;
            if (m_cachedRecords.TryGetValue(assetBundleModel.Name, out cachedModel))
            {
                cachedModel.Path = assetBundleModel.Path;
                cachedModel.DecompressedChecksum = assetBundleModel.DecompressedChecksum;
                cachedModel.ContentChecksum = assetBundleModel.ContentChecksum;
                m_cachedRecords[assetBundleModel.Name] = cachedModel;
                dirty = true;
            }
        }
	}
	
	/// <summary>
	/// Saves the asset bundle cache to disk, if anything has changed since the last save.
	/// </summary>
	public static void Save()
	{
        lock (LOCK)
        {
            if (!dirty)
            {
                return; // Don't save if there have been no changes
            }

            // Cleared before writing, so a failed write is not retried until another change marks
            // the cache dirty.
            dirty = false;
            try
            {
                m_tempBXmlDocument.Reset(ROOT_NODE);
                foreach (var record in m_cachedRecords.Values)
                {
                    BXmlNode assetBundleNode = m_tempBXmlDocument.Root.AppendChild(ASSET_NODE, false);
                    assetBundleNode.AppendChild(PATH_NODE, false).AppendChild(record.Path, true);
                    assetBundleNode.AppendChild(NAME_NODE, false).AppendChild(record.Name, true);
                    assetBundleNode.AppendChild(DECOMPRESSED_CHECKSUM_NODE, false).AppendChild(record.DecompressedChecksum, true);
                    assetBundleNode.AppendChild(CONTENT_CHECKSUM_NODE, false).AppendChild(record.ContentChecksum, true);
                }
                IOUtil.EnsureFileDirectoryExists(BXML_PATH);
                using (FileStream fileStream = IOUtil.OpenWrite(BXML_PATH))
                {
                    m_tempBXmlDocument.Save(fileStream, false);
                    // Runs later on the main thread, outside LOCK, after the file has been
                    // written.
                    MainThreadQueue.Enqueue(() =>
                    {
                        IOUtil.DeviceSetNoBackup(BXML_PATH);
                    });
                }
            }
            catch (Exception ex)
            {
                DBG.Log("Couldn't save asset bundle cache: " + BXML_PATH + "!\n" + ex, DBG.LogSeverity.ERROR, DBG.Category.System);
            }
        }
	}
	
	/// <summary>
	/// Read and written only inside LOCK.
	/// </summary>
	static bool dirty;
    static readonly object LOCK = new object();
    static Action OnSaveComplete;
}
