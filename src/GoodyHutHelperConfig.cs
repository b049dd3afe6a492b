using System.Collections.Generic;

/// <summary>
/// A goody hut that citizens explore up to maxExplorations times, each time for the next ramping
/// reward (or a weighted one), or that can be sold.
/// </summary>
public class GoodyHutHelperConfig
{
	public int ageRequirement;

	public int numCitizens;

	public int maxExplorations;

	public int maxHealth;

	public bool cleanUp;

	public bool isMystery;

	public bool hasWeights;

	public TagEnum bonusCollectible;

	public int bonusAmount;

	public TagEnum sellResource;

	public int sellPrice;

	public List<RampingReward> rampingRewards;

	public GoodyHutHelperConfig(BXmlNode config)
	{
		ageRequirement = Util.BXmlInt(config, "ageRequirement", 0);
		numCitizens = Util.BXmlInt(config, "numCitizens", 0);
		maxExplorations = Util.BXmlInt(config, "maxExplorations", 1);
		maxHealth = Util.BXmlInt(config, "maxHealth", 0);
		cleanUp = Util.BXmlBool(config, "cleanUp", false);
		isMystery = Util.BXmlBool(config, "isMystery", false);
		bonusCollectible = Util.BXmlTagEnum(config, "bonusCollectible", TagEnum.NULL);
		bonusAmount = Util.BXmlInt(config, "bonusAmount", 0);
		sellResource = Util.BXmlTagEnum(config, "sellResource", TagEnum.NULL);
		sellPrice = Util.BXmlInt(config, "sellPrice", 0);
		rampingRewards = new List<RampingReward>();
		hasWeights = false;
		foreach (BXmlNode child in config.FindChildren("reward"))
		{
			RampingReward reward = new RampingReward(child);
			hasWeights = hasWeights || reward.weight > 0;
			rampingRewards.Add(reward);
		}
	}
}
