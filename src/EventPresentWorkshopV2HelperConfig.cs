/*
 * Reads present workshop settings from an XML node: respawn time, box title and sprite names, a
 * guitar pick icon, and one Present per config child. Each Present pairs a cost tag, with its
 * amount wrapped using Present.presentCoefficients, with a reward name.
 */
using System.Collections.Generic;

public class EventPresentWorkshopV2HelperConfig
{
	public EventPresentWorkshopV2HelperConfig(BXmlNode config)
	{
		this.presents = new List<Present>();
		this.respawnTimeSeconds = Util.BXmlDouble(config, "respawnTime", 0.0);
		this.boxTitleId = Util.BXmlString(config, "boxTitleId", string.Empty);
		this.guitarPickId = Util.BXmlEnum<GuitarPick.Icon>(config, "guitarPickId", GuitarPick.Icon.Event_Present_Workshop);
		this.boxBaseSprite = Util.BXmlString(config, "boxBaseSprite", string.Empty);
		this.boxTopOpen = Util.BXmlString(config, "boxTopOpen", string.Empty);
		this.boxTopClosed = Util.BXmlString(config, "boxTopClosed", string.Empty);
		foreach (BXmlNode bxmlNode in config.FindChildren("config"))
		{
			// The cost name and amount both come from the cost child, and an absent amount is
			// wrapped as 0.
			KeyValuePair<TagEnum, FuzzedInt> keyValuePair = new KeyValuePair<TagEnum, FuzzedInt>(Util.BXmlTagEnum(bxmlNode.FindChild("cost"), "name", TagEnum.NULL), FuzzedInt.Create(ref Present.presentCoefficients, Util.BXmlInt(bxmlNode.FindChild("cost"), "amount", 0)));
			string reward = Util.BXmlString(bxmlNode.FindChild("reward"), "name", string.Empty);
			Present item = new Present(keyValuePair, reward);
			this.presents.Add(item);
		}
	}

	public Present GetPresent(int level)
	{
		// Levels are one-based: level 1 returns the present built from the first config child.
		return this.presents[level - 1];
	}

	public List<Present> presents;

	public double respawnTimeSeconds;

	public string boxTitleId;

	public GuitarPick.Icon guitarPickId;

	public string boxBaseSprite;

	public string boxTopOpen;

	public string boxTopClosed;
}
