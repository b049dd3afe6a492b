/*
 * Holds one expedition, built by GetByXml from its node with every reward child parsed into an
 * array. Get finds an expedition by id through a linear scan of the game config's list and returns
 * null when no id matches. The bonus methods read the player's shipping tech stats each time they
 * are called, so the stored values stay as configured and only the returned results change.
 */
using System.Collections.Generic;

/// <summary>
/// An expedition that a port of levels startPortLevel to endPortLevel can send out: citizens
/// away for timeSec seconds, bringing back its rewards. Shipping techs lower the citizens and the
/// time and raise the resource rewards.
/// </summary>
public class ExpeditionConfig
{
	public int id;

	public string displayName;

	public string spriteName;

	public int startPortLevel;

	public int endPortLevel;

	public int citizens;

	public int timeSec;

	public ExpeditionRewardConfig[] rewards;

	private LocID displayNameID;

	private LocID descriptionID;

	public static ExpeditionConfig Get(int id)
	{
		foreach (ExpeditionConfig expedition in Main.gameConfig.expeditions)
		{
			if (expedition.id == id)
			{
				return expedition;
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

	public int GetCitizensWithBonus(PlayerModel pm)
	{
		// The tech bonus is subtracted with a floor of one citizen: 3 citizens with a bonus of 5
		// gives Max(1, -2) = 1.
		return System.Math.Max(1, citizens - pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_CITIZEN_BONUS));
	}

	public double GetTimeInSecWithBonus(PlayerModel pm)
	{
		int bonus = pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS);
		// The bonus is a percent cut of the time: 3600 seconds with a bonus of 25 gives 3600 * 75
		// / 100.0 = 2700.
		return (double)timeSec * (100 - bonus) / 100.0;
	}

	public string GetRewardSpriteName(int index)
	{
		// An index past the last reward yields an empty name instead of throwing.
		return index < rewards.Length ? rewards[index].spriteName : string.Empty;
	}

	/// <summary>
	/// "amount name" of a reward, resource rewards raised by the shipping tech's percent.
	/// </summary>
	public string GetRewardWithBonusDisplayName(PlayerModel pm, int index)
	{
		if (index >= rewards.Length)
		{
			return string.Empty;
		}
		ExpeditionRewardConfig reward = rewards[index];
		int amount = reward.GetAmount();
		// RESOURCE is also the type GetByXml gives a reward node that has no type, so such rewards
		// get the bonus too.
		if (reward.GetRewardType() == "RESOURCE")
		{
			// Collectible items take the trade good bonus; every other resource takes the resource
			// bonus.
			TagEnum bonusTag = Util.IsCollectible(reward.item) ? TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS : TagEnum.TECH_SHIPPING_EXPEDITION_RESOURCE_REWARD_BONUS;
			// Integer math truncates: 250 with a bonus of 10 gives 275, but 7 with a bonus of 10
			// gives 770 / 100 = 7.
			amount = amount * (100 + pm.GetTotalStat(bonusTag)) / 100;
		}
		return NumericFormatter.ToDelimitedString(amount) + " " + reward.GetDisplayName();
	}

	public static ExpeditionConfig GetByXml(BXmlNode node)
	{
		ExpeditionConfig expeditionConfig = new ExpeditionConfig();
		expeditionConfig.id = Util.BXmlInt(node, "id", 0);
		expeditionConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		expeditionConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		expeditionConfig.displayName = Util.BXmlString(node, "displayName", string.Empty);
		expeditionConfig.spriteName = Util.BXmlString(node, "spriteName", string.Empty);
		expeditionConfig.startPortLevel = Util.BXmlInt(node, "startPortLevel", 1);
		// Without endPortLevel the range has no upper limit, and without startPortLevel it starts
		// at level 1.
		expeditionConfig.endPortLevel = Util.BXmlInt(node, "endPortLevel", int.MaxValue);
		expeditionConfig.citizens = Util.BXmlInt(node, "citizens", 1);
		expeditionConfig.timeSec = Util.BXmlInt(node, "timeSec", 0);
		List<ExpeditionRewardConfig> rewards = new List<ExpeditionRewardConfig>();
		foreach (BXmlNode child in node.FindChildren("reward"))
		{
			rewards.Add(ExpeditionRewardConfig.GetByXml(child));
		}
		expeditionConfig.rewards = rewards.ToArray();
		return expeditionConfig;
	}
}
