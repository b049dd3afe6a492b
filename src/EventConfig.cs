using System;

/// <summary>
/// The running event's dates and art, as the server sends them; Main.gameConfig.eventConfig is null
/// while no event runs.
/// </summary>
public class EventConfig
{
	public DateTime preDate;

	public DateTime startDate;

	public DateTime endDate;

	public DateTime rewardDate;

	public string hudIconName;

	public string title;

	// the art of the event's tiers
	public string sprite;

	/// <summary>
	/// The config's event (its eventConfig section): the dates (UTC), the HUD icon, the title and
	/// the tiers' art.
	/// </summary>
	public static EventConfig GetByXml(BXmlNode node)
	{
		EventConfig config = new EventConfig();
		config.preDate = Util.BXmlDateTime(node, "preDate");
		config.startDate = Util.BXmlDateTime(node, "startDate");
		config.endDate = Util.BXmlDateTime(node, "endDate");
		config.rewardDate = Util.BXmlDateTime(node, "rewardDate");
		config.hudIconName = Util.BXmlString(node, "hudIconName");
		config.title = Util.BXmlString(node, "title");
		config.sprite = Util.BXmlString(node, "sprite");
		return config;
	}
}
