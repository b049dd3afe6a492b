/// <summary>
/// An event building: how long it lasts by default, and the category name shown for it.
/// </summary>
public class EventBuildingHelperConfig
{
	public double defaultDuration;

	private LocID categoryDisplayNameID;

	public string CategoryDisplayName
	{
		get
		{
			return LocMgr.instance.Get(categoryDisplayNameID);
		}
	}

	public EventBuildingHelperConfig(BXmlNode config)
	{
		defaultDuration = Util.BXmlDouble(config, "defaultDuration", 0.0);
		categoryDisplayNameID = Util.BXmlLocID(config, "categoryDisplayName", "categoryDisplayNameID");
	}
}
