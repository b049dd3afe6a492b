/// <summary>
/// A tip shown while loading, to players of ages minAge to maxAge, with an optional image.
/// </summary>
public class LoadingTipConfig
{
	public int minAge;

	public int maxAge;

	public string image;

	private LocID textID;

	public string GetText()
	{
		return LocMgr.instance.Get(textID);
	}

	public static LoadingTipConfig GetByXml(BXmlNode node)
	{
		LoadingTipConfig loadingTipConfig = new LoadingTipConfig();
		loadingTipConfig.minAge = Util.BXmlInt(node, "minAge", 1);
		loadingTipConfig.maxAge = Util.BXmlInt(node, "maxAge", GlobalVars.NUM_AGES);
		loadingTipConfig.image = Util.BXmlString(node, "image", string.Empty);
		loadingTipConfig.textID = Util.BXmlLocID(node, "text", "textID");
		return loadingTipConfig;
	}
}
