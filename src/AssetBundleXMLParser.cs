using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the asset bundle index: the binary copy (LOCAL_BXML_PATH) when it loads, else the text
/// index (LOCAL_XML_PATH), converted to a fresh binary copy first.
/// </summary>
public static class AssetBundleXMLParser
{
	public static Exception ParseIndexMetaData(out BXmlDocument document, out AssetBundleDownloader.Error error)
	{
		document = new BXmlDocument();
		error = AssetBundleDownloader.Error.MALFORMED_INDEX_FILE;
		try
		{
			if (LoadBinary(document))
			{
				return null;
			}
			if (!File.Exists(AssetBundleDownloader.LOCAL_XML_PATH))
			{
				error = AssetBundleDownloader.Error.ASSET_BUNDLES_ARE_UNAVAILABLE;
				return new FileNotFoundException("No asset bundle index", AssetBundleDownloader.LOCAL_XML_PATH);
			}
			Exception exception = AssetBundleDownloader.GenerateBXmlFile(AssetBundleDownloader.LOCAL_XML_PATH, AssetBundleDownloader.LOCAL_BXML_PATH);
			if (exception != null)
			{
				return exception;
			}
			if (!LoadBinary(document))
			{
				return new InvalidDataException("Unreadable asset bundle index: " + AssetBundleDownloader.LOCAL_BXML_PATH);
			}
			return null;
		}
		catch (Exception exception2)
		{
			return exception2;
		}
	}

	private static bool LoadBinary(BXmlDocument document)
	{
		if (!File.Exists(AssetBundleDownloader.LOCAL_BXML_PATH))
		{
			return false;
		}
		using (FileStream stream = File.OpenRead(AssetBundleDownloader.LOCAL_BXML_PATH))
		{
			return document.Load(stream);
		}
	}

	/// <summary>
	/// One model per bundle element of the index (an element with a Name child), in order.
	/// </summary>
	public static Exception GetAssetBundleModelsFromXml(BXmlNode root, out List<AssetBundleModel> models)
	{
		models = new List<AssetBundleModel>();
		try
		{
			foreach (BXmlNode node in root.Children)
			{
				if (!node.IsTextNode && node.FindChild("Name").IsValid)
				{
					models.Add(new AssetBundleModel(node));
				}
			}
		}
		catch (Exception exception)
		{
			return exception;
		}
		return null;
	}
}
