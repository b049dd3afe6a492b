/*
 * Parses UI asset entries, each giving an asset's name, its type and the bundle that holds it.
 * GetManyByXml gathers them into a map keyed by asset name, so a caller can find an asset's bundle
 * from its name.
 */
using System;
using System.Collections.Generic;

public class UIAssetConfig
{
    public enum AssetType
    {
        atlas,
        image,
        font,
        prefab,
        loadingScreen
    }

    public AssetType type;
    public string name;
    public string bundle;

    public UIAssetConfig() { }

    public static UIAssetConfig GetByXml(BXmlNode node)
    {
        UIAssetConfig ret = new UIAssetConfig();
        // The type text must spell an AssetType member exactly, for example "loadingScreen", or
        // Enum.Parse throws.
        ret.type = (AssetType)Enum.Parse(typeof(AssetType), Util.BXmlString(node, "type"));
        ret.name = Util.BXmlString(node, "name");
        ret.bundle = Util.BXmlString(node, "bundle");

        return ret;
    }

    public static Dictionary<string, UIAssetConfig> GetManyByXml(BXmlNodeIterator nodes)
    {
        Dictionary<string, UIAssetConfig> ret = new Dictionary<string, UIAssetConfig>();

        foreach (BXmlNode node in nodes)
        {
            UIAssetConfig cfg = UIAssetConfig.GetByXml(node);
            ret[cfg.name] = cfg;
        }

        return ret;
    }
}
