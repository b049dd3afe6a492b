/*
 * Reads legacy bundle entries from XML, each with name, version and contentHashV3. GetManyByXml
 * indexes them by name for lookup.
 */
using System.Collections.Generic;

public class LegacyBundleConfig
{
	public string name;
	public string version;
	public string contentHashV3;

	public LegacyBundleConfig() {}

	public static LegacyBundleConfig GetByXml(BXmlNode node)
	{
		LegacyBundleConfig ret = new LegacyBundleConfig();
		ret.name = Util.BXmlString(node, "name");
		ret.version = Util.BXmlString(node, "version");
		ret.contentHashV3 = Util.BXmlString(node, "contentHashV3");

		return ret;
	}
	
	public static Dictionary<string, LegacyBundleConfig> GetManyByXml(BXmlNodeIterator nodes)
	{
		Dictionary<string, LegacyBundleConfig> ret = new Dictionary<string, LegacyBundleConfig>();
		
		foreach(BXmlNode node in nodes)
		{
			LegacyBundleConfig cfg = GetByXml(node);
			// Indexer assignment lets a later node with the same name replace the earlier one,
			// while a null name would throw.
			ret[cfg.name] = cfg;
		}
		
		return ret;
	}
}
