/*
 * Builds a map from each collection's name to the asset configs listed under it, reading the
 * collection and asset children of an XML node. Every asset gets hasImage set to true and takes
 * its name attribute as its assetName.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayCollectionHelperConfig
{
	public DisplayCollectionHelperConfig(BXmlNode xml)
	{
		this.assetConfigs = new Dictionary<string, List<DisplayAssetConfig>>();
		using (IEnumerator<BXmlNode> enumerator = xml.FindChildren("collection").GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BXmlNode bxmlNode = enumerator.Current;
				string key = Util.BXmlString(bxmlNode, "name", string.Empty);
				// A collection whose name repeats adds to the list that is already there instead
				// of replacing it, and a missing name falls back to the empty-string key.
				if (!this.assetConfigs.ContainsKey(key))
				{
					this.assetConfigs[key] = new List<DisplayAssetConfig>();
				}
				using (IEnumerator<BXmlNode> enumerator2 = bxmlNode.FindChildren("asset").GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						BXmlNode item = enumerator2.Current;
						DisplayAssetConfig displayAssetConfig = new DisplayAssetConfig();
						displayAssetConfig.hasImage = true;
						displayAssetConfig.assetName = Util.BXmlString(item, "name", string.Empty);
						this.assetConfigs[key].Add(displayAssetConfig);
					}
				}
			}
		}
	}

	public Dictionary<string, List<DisplayAssetConfig>> assetConfigs;
}
