/*
 * Builds a display-asset description from the attributes of one XML node, or one per node for a
 * whole sequence. GetByXml copies the attributes it recognises into fields and ignores any other
 * attribute name. The two offset attributes are gathered separately and joined into one vector. It
 * also resolves the image configuration when an asset name is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisplayAssetConfig
{
	public int size;

	public bool blinks;

	public bool blips;

	public Vector3 offset;

	public bool flipH;

	public bool random;

	public float depthSortOffset;

	public bool hasImage;

	public ImageConfig imageConfig;

	public string state = string.Empty;

	public string layer = string.Empty;

	public string type = string.Empty;

	public string assetName = string.Empty;

	public static DisplayAssetConfig GetByXml(BXmlNode node)
	{
		DisplayAssetConfig displayAssetConfig = new DisplayAssetConfig();
		// Offsets are kept in locals so that either attribute may appear in any order or be
		// missing; each missing one stays 0.
		float x = 0f;
		float y = 0f;
		// Size is 1 even when the node has no "size" attribute, not the int default of 0.
		displayAssetConfig.size = 1;
		foreach (BXmlAttribute attribute in node.Attributes)
		{
			string value = attribute.Value;
			switch (attribute.Name)
			{
			case "state":
				displayAssetConfig.state = value;
				break;
			case "layer":
				displayAssetConfig.layer = value;
				break;
			case "type":
				displayAssetConfig.type = value;
				break;
			case "assetName":
				displayAssetConfig.assetName = value;
				break;
			case "size":
				displayAssetConfig.size = Util.ParseInt(value, 1);
				break;
			case "blinks":
				displayAssetConfig.blinks = Util.ParseBool(value, false);
				break;
			case "blips":
				displayAssetConfig.blips = Util.ParseBool(value, false);
				break;
			case "random":
				displayAssetConfig.random = Util.ParseBool(value, false);
				break;
			case "offsetX":
				x = Util.ParseFloat(value, 0f);
				break;
			case "offsetY":
				y = Util.ParseFloat(value, 0f);
				break;
			case "flipH":
				displayAssetConfig.flipH = Util.ParseBool(value, false);
				break;
			}
		}
		// z is always 0, so offsetX="2" with no offsetY gives (2, 0, 0).
		displayAssetConfig.offset = new Vector3(x, y, 0f);
		// hasImage is true only for a non-empty assetName; otherwise imageConfig stays null and
		// must not be read.
		if (displayAssetConfig.assetName == string.Empty)
		{
			displayAssetConfig.hasImage = false;
		}
		else
		{
			displayAssetConfig.hasImage = true;
			displayAssetConfig.imageConfig = ImageConfig.Get(displayAssetConfig.assetName);
		}
		return displayAssetConfig;
	}

	public static List<DisplayAssetConfig> GetManyByXml(BXmlNodeIterator nodes)
	{
		// The list is presized to the iterator's count, and the output keeps the node order.
		List<DisplayAssetConfig> list = new List<DisplayAssetConfig>(nodes.Count());
		foreach (BXmlNode item in nodes)
		{
			DisplayAssetConfig byXml = GetByXml(item);
			list.Add(byXml);
		}
		return list;
	}
}
