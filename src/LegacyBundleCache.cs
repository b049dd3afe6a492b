/*
 * Keeps a name-keyed table of cached asset bundles, each with a path, a decompressed checksum and
 * an optional content checksum, persisted as a binary XML file. Initialize builds the cache
 * folders and loads the table, falling back from the binary file to a plain XML file and then to
 * an empty table. It returns the storage folder. Invalidate drops entries, and Save rewrites the
 * binary file only when something changed. Every public method runs under one shared lock.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public static class LegacyBundleCache
{
	public struct CacheRecord
	{
		public string Name;
		public string Path;
		public string DecompressedChecksum;
		public string ContentChecksum;
	}
	
	public static string XML_PATH;
	public static string BXML_PATH;
	
	private const string ROOT_NODE = "AssetBundles";
	private const string ASSET_NODE = "AssetBundle";
		
	public const string NAME_NODE = "Name";
	public const string PATH_NODE = "Path";
	private const string DECOMPRESSED_CHECKSUM_NODE = "DecompressedChecksum";
	private const string CONTENT_CHECKSUM_NODE = "ContentChecksum";
	
	private static Dictionary<string, CacheRecord> m_cachedRecords = new Dictionary<string, CacheRecord>();
	
	/// <summary>
	/// True when the in-memory table differs from the binary file. Loading from XML or starting
	/// empty sets it, so the first Save writes the binary form.
	/// </summary>
	private static bool dirty;
	
	/// <summary>
	/// Reused and reset by every Save, so saves rely on LOCK to stay serialized.
	/// </summary>
	private static BXmlDocument m_tempBXmlDocument = new BXmlDocument();
	
	private static readonly object LOCK = new object();

	public static string Initialize()
	{
		lock (LOCK)
		{
			string cacheFolder = IOUtil.PersistentDataPath.Replace('/', Path.DirectorySeparatorChar)
				+ ROOT_NODE + Path.DirectorySeparatorChar;
			string branchFolder = cacheFolder
				+ Main.GetInstance().buildVersion.AssetBundlesBranch + Path.DirectorySeparatorChar;
			string platformFolder = branchFolder
				+ Application.platform.ToBuildTargetString() + Path.DirectorySeparatorChar;
			
			// On Android the path gains an extra folder named after the device compression
			// setting.
			if (Application.platform == RuntimePlatform.Android)
			{
				platformFolder += ScalabilityMgr.GetDeviceCompression().ToString() + Path.DirectorySeparatorChar;
			}

			// Bundles are stored in an SD or HD subfolder, but the cache file itself stays one
			// level up, in the platform folder.
			string storageFolder = platformFolder + (ScalabilityMgr.IsLowEndDevice() ? "SD" : "HD") + Path.DirectorySeparatorChar;
			
			XML_PATH = platformFolder + "AssetBundleCache.xml";
			// Swaps the extension, giving AssetBundleCache.bxml beside the XML path.
			BXML_PATH = XML_PATH.Replace(".xml", ".bxml");

			BXmlDocument bxml = new BXmlDocument();
            if (File.Exists(BXML_PATH))
			{
				using (var stream = IOUtil.OpenRead(BXML_PATH))
				{
					bxml.Load(stream);
				}
			}
            else if (File.Exists(XML_PATH))
			{
				XmlDocument xml = new XmlDocument();
				xml.Load(XML_PATH);
				bxml.Load(xml);
				dirty = true;
			}
			else
			{
				bxml.Reset(ROOT_NODE);
				dirty = true;
			}

			LoadCacheRecords(bxml);

			return storageFolder;
		}
	}

	private static void LoadCacheRecords(BXmlDocument bxml)
	{
		lock (LOCK)
		{
			// Replaces the dictionary rather than clearing it. C# locks are reentrant, so calling
			// this from inside Initialize's lock is fine.
			m_cachedRecords = new Dictionary<string, CacheRecord>();

			BXmlNode rootNode = bxml.Root;
			if (rootNode.IsValid && rootNode.HasChildren)
			{
				foreach (BXmlNode assetBundleNode in rootNode.Children)
				{
					BXmlNode pathNode = assetBundleNode.FindChild(PATH_NODE);
					BXmlNode nameNode = assetBundleNode.FindChild(NAME_NODE);
					BXmlNode decompressedChecksumNode = assetBundleNode.FindChild(DECOMPRESSED_CHECKSUM_NODE);
					BXmlNode contentChecksumNode = assetBundleNode.FindChild(CONTENT_CHECKSUM_NODE);

					// Entries missing a path, name or decompressed checksum are skipped, and a
					// missing content checksum becomes an empty string. Each value is the name of
					// the node's first child, the same shape Save writes.
					if (pathNode.IsValid && decompressedChecksumNode.IsValid && nameNode.IsValid)
					{
						string contentChecksum = string.Empty;
						if (contentChecksumNode.IsValid)
						{
							contentChecksum = contentChecksumNode.FirstChild.Name;
						}
						
						CacheRecord record = new CacheRecord
						{
							Name = nameNode.FirstChild.Name,
							Path = pathNode.FirstChild.Name,
							DecompressedChecksum = decompressedChecksumNode.FirstChild.Name,
							ContentChecksum = contentChecksum
						};
						
						// A repeated bundle name overwrites the earlier record.
						m_cachedRecords[record.Name] = record;
					}
				}
			}
		}
	}

	public static CacheRecord[] GetCachedAssetBundleRecords()
	{
		lock (LOCK)
		{
			// Returns a copy, so callers can iterate it without holding the lock.
			CacheRecord[] records = new CacheRecord[m_cachedRecords.Count];
			m_cachedRecords.Values.CopyTo(records, 0);
			return records;
		}
	}
	
	public static void Invalidate(string assetBundleModelName, bool printMessage)
	{
		lock (LOCK)
		{
			// dirty is set only when a record was actually removed; unknown names are ignored.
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
	
	public static void Save()
	{
		lock (LOCK)
		{		
			if (!dirty)
			{
				return;		
			}
			
			// Cleared before writing, so if the write throws, the error is only logged and nothing
			// is rewritten until another change marks the cache dirty.
			dirty = false;
			
			try
			{
				m_tempBXmlDocument.Reset(ROOT_NODE);
				
				foreach(var record in m_cachedRecords.Values)
				{
					BXmlNode assetBundleNode = m_tempBXmlDocument.Root.AppendChild(ASSET_NODE, false);
					
					assetBundleNode.AppendChild(PATH_NODE, false).AppendChild(record.Path, true);
					assetBundleNode.AppendChild(NAME_NODE, false).AppendChild(record.Name, true);
					assetBundleNode.AppendChild(DECOMPRESSED_CHECKSUM_NODE, false).AppendChild(record.DecompressedChecksum, true);
					assetBundleNode.AppendChild(CONTENT_CHECKSUM_NODE, false).AppendChild(record.ContentChecksum, true);
				}
				
				IOUtil.EnsureFileDirectoryExists(BXML_PATH);
				using (var stream = IOUtil.OpenWrite(BXML_PATH))
				{
					m_tempBXmlDocument.Save(stream, false);
					
					// Marking the file as excluded from device backup is deferred to the
					// main-thread queue.
					MainThreadQueue.Enqueue(() => {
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
}		
