/*
 * Builds an achievement definition from one BXml node. GetByXml is its only entry point, and it
 * fills every field from the node's values and its tier children.
 */
using System.Collections.Generic;

/// <summary>
/// An achievement: the lifetime stat it counts and its tiers. A streak counts into
/// streakTempCounter and keeps its best in streakPermanentCounter.
/// </summary>
public class AchievementConfig
{
	public TagEnum name;

	public LocID displayNameID;

	public TagEnum lifetimeStat;

	public bool isStreak;

	public TagEnum streakTempCounter;

	public TagEnum streakPermanentCounter;

	public List<AchievementTierConfig> tiers;

	public static AchievementConfig GetByXml(BXmlNode node)
	{
		AchievementConfig achievementConfig = new AchievementConfig();
		achievementConfig.name = Util.BXmlTagEnumNoEdit(node, "name");
		achievementConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		achievementConfig.lifetimeStat = Util.BXmlTagEnumNoEdit(node, "lifetimeStat");
		achievementConfig.isStreak = Util.BXmlBool(node, "isStreak", false);
		// When the node leaves them out, both streak counters fall back to TagEnum.NULL and
		// isStreak falls back to false.
		achievementConfig.streakTempCounter = Util.BXmlTagEnum(node, "streakTempCounter", TagEnum.NULL);
		achievementConfig.streakPermanentCounter = Util.BXmlTagEnum(node, "streakPermanentCounter", TagEnum.NULL);
		achievementConfig.tiers = new List<AchievementTierConfig>();
		// Tiers keep the order of their tier children and are not sorted by number here. An
		// achievement with no tier children gets an empty list, not null.
		foreach (BXmlNode child in node.FindChildren("tier"))
		{
			achievementConfig.tiers.Add(AchievementTierConfig.GetByXml(child));
		}
		return achievementConfig;
	}
}
