/// <summary>
/// An image of the UI: a sprite of an atlas (collection; empty means the HUD atlas).
/// </summary>
public class UIImageConfig
{
	public string id;

	public string spriteName;

	public string collection;

	public static UIImageConfig Get(string id)
	{
		UIImageConfig uiImageConfig;
		Main.gameConfig.uiImages.TryGetValue(id, out uiImageConfig);
		return uiImageConfig;
	}

	public static UIImageConfig Get(TagEnum id)
	{
		return Get(id.ToString());
	}

	public static UIImageConfig GetByXml(BXmlNode node)
	{
		UIImageConfig uiImageConfig = new UIImageConfig();
		uiImageConfig.id = Util.BXmlString(node, "id", string.Empty);
		uiImageConfig.spriteName = Util.BXmlString(node, "spriteName", uiImageConfig.id);
		uiImageConfig.collection = Util.BXmlString(node, "collection", string.Empty);
		return uiImageConfig;
	}
}
