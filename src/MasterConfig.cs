using System.Collections.Generic;

/// <summary>
/// A master of the university and the cells of its skill tree; a master that is not available is
/// not offered.
/// </summary>
public class MasterConfig
{
	public int id;

	public string name;

	public bool available;

	public List<MasteryNodeConfig> nodeConfigs;

	private LocID displayNameID;

	public bool IsAvailable()
	{
		return available;
	}

	public string GetDisplayedName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public static MasterConfig GetByXml(BXmlNode node)
	{
		MasterConfig masterConfig = new MasterConfig();
		masterConfig.id = Util.BXmlInt(node, "id", 0);
		masterConfig.name = Util.BXmlString(node, "name", string.Empty);
		masterConfig.available = Util.BXmlBool(node, "available", true);
		masterConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		masterConfig.nodeConfigs = new List<MasteryNodeConfig>();
		foreach (BXmlNode child in node.FindChildren("node"))
		{
			masterConfig.nodeConfigs.Add(MasteryNodeConfig.GetByXml(child));
		}
		return masterConfig;
	}
}
