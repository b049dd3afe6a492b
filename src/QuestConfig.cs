using System.Collections.Generic;

/// <summary>
/// A quest: the lifetime stat it counts, the goal (by age when goals are given), its rewards, and
/// for a timed quest the seconds it may take. Event quests are named event_main and
/// event_quest1..5; the main one counts the others.
/// </summary>
public class QuestConfig
{
	public TagEnum name;

	public LocID displayNameID;

	public LocID descriptionID;

	public LocID summaryID;

	public LocID failedID;

	public TagEnum lifetimeStat;

	public TagEnum category;

	public TagEnum difficulty;

	public int minAge;

	public int amount;

	// goal by the player's age (index = age); 0 where none is given
	public int[] ageAmounts;

	public double availableTime;

	public List<DeltaConfig> rewards;

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public static QuestConfig GetByXml(BXmlNode node)
	{
		QuestConfig questConfig = new QuestConfig();
		questConfig.name = Util.BXmlTagEnumNoEdit(node, "name");
		questConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		questConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		questConfig.summaryID = Util.BXmlLocID(node, "summary", "summaryID");
		questConfig.failedID = Util.BXmlLocID(node, "failed", "failedID");
		questConfig.lifetimeStat = Util.BXmlTagEnum(node, "lifetimeStat", TagEnum.NULL);
		questConfig.category = Util.BXmlTagEnum(node, "category", TagEnum.NULL);
		questConfig.difficulty = Util.BXmlTagEnum(node, "difficulty", TagEnum.NULL);
		questConfig.minAge = Util.BXmlInt(node, "minAge", 0);
		questConfig.amount = Util.BXmlInt(node, "amount", 0);
		questConfig.availableTime = Util.BXmlDouble(node, "availableTime", 0.0);
		questConfig.ageAmounts = new int[GlobalVars.NUM_AGES + 1];
		foreach (BXmlNode goal in node.FindChildren("goal"))
		{
			int age = Util.BXmlInt(goal, "age", 0);
			if (age >= 0 && age < questConfig.ageAmounts.Length)
			{
				questConfig.ageAmounts[age] = Util.BXmlInt(goal, "amount", 0);
			}
		}
		questConfig.rewards = DeltaConfig.GetManyByXml(node.FindChildren("reward"));
		return questConfig;
	}
}
