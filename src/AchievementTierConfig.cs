using System.Collections.Generic;

/// <summary>
/// One tier of an achievement: reach amount of the achievement's stat (or of alternateStat) to
/// complete it and claim its rewards.
/// </summary>
public class AchievementTierConfig
{
	public int number;

	public int amount;

	public TagEnum alternateStat;

	public List<DeltaConfig> rewards;

	public static AchievementTierConfig GetByXml(BXmlNode node)
	{
		AchievementTierConfig achievementTierConfig = new AchievementTierConfig();
		achievementTierConfig.number = Util.BXmlInt(node, "number", 0);
		achievementTierConfig.amount = Util.BXmlInt(node, "amount", 0);
		achievementTierConfig.alternateStat = Util.BXmlTagEnum(node, "alternateStat", TagEnum.NONE);
		achievementTierConfig.rewards = DeltaConfig.GetManyByXml(node.FindChildren("reward"));
		return achievementTierConfig;
	}
}
