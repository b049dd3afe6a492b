/// <summary>
/// One flavor text of the config: its id and the localized text it shows.
/// </summary>
public class FlavorTextConfig
{
	public string id;

	private LocID textID;

	public string GetText()
	{
		return LocMgr.instance.Get(textID);
	}

	public static FlavorTextConfig GetByXml(BXmlNode node)
	{
		FlavorTextConfig flavorTextConfig = new FlavorTextConfig();
		flavorTextConfig.id = Util.BXmlString(node, "id", string.Empty);
		flavorTextConfig.textID = Util.BXmlLocID(node, "text", "textID");
		return flavorTextConfig;
	}
}
