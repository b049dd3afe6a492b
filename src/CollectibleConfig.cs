/// <summary>
/// A collectible (trade goods, national treasures, ...): its tag and localized name and text.
/// </summary>
public class CollectibleConfig
{
	public TagEnum tag;

	private LocID displayNameID;

	private LocID descriptionID;

	/// <summary>
	/// Scans the loaded collectibles in order and returns the first whose tag matches, so a
	/// duplicated tag resolves to its earlier entry; null when none match.
	/// </summary>
	public static CollectibleConfig Get(TagEnum tag)
	{
		foreach (CollectibleConfig collectible in Main.gameConfig.collectibles)
		{
			if (collectible.tag == tag)
			{
				return collectible;
			}
		}
		return null;
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetDescription()
	{
		return LocMgr.instance.Get(descriptionID);
	}

	/// <summary>
	/// The tag comes from the name attribute; name and description are kept as localization ids and
	/// resolved through LocMgr on each GetDisplayName or GetDescription call.
	/// </summary>
	public static CollectibleConfig GetByXml(BXmlNode node)
	{
		CollectibleConfig collectibleConfig = new CollectibleConfig();
		collectibleConfig.tag = Util.BXmlTagEnumNoEdit(node, "name");
		collectibleConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		collectibleConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		return collectibleConfig;
	}
}
