/*
 * Builds a skill from one XML node and answers per-level questions about it. GetByXml reads the
 * fields, the requirement children and the level children; maxLevel is set from the level count.
 * Each per-level getter goes through GetLevel, which clamps the asked level into the list's range.
 * Get finds a built skill by id in Main.gameConfig.masterySkills, so GetByXml results must already
 * be stored there.
 */
using System.Collections.Generic;
using Modifiers;

/// <summary>
/// A skill of a master: researched level by level at the university for a cost and a time, each
/// level giving a bonus to target. Requirements name other skills (id and level) that must be
/// researched first.
/// </summary>
public class MasterySkillConfig
{
	public class Level
	{
		public int cost;

		public double researchTime;

		public int xp;

		public float bonus;
	}

	public int id;

	public int masterId;

	public TagEnum target;

	public EModMathType mathType;

	public EModCategory category;

	public bool isCapstone;

	public int maxLevel;

	public int reqLeaderLv;

	public int reqUnivLevel;

	public int civilianCost;

	public string spriteA;

	public bool showBonusInfoBar;

	public Dictionary<int, int> requirements;

	private TagEnum costType;

	private List<Level> levels;

	private LocID displayNameID;

	private LocID descriptionID;

	/// <summary>
	/// When no skill has this id, TryGetValue leaves the out value at its default, so callers get
	/// null and must check for it.
	/// </summary>
	public static MasterySkillConfig Get(int id)
	{
		MasterySkillConfig masterySkillConfig;
		Main.gameConfig.masterySkills.TryGetValue(id, out masterySkillConfig);
		return masterySkillConfig;
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetDescription()
	{
		return LocMgr.instance.Get(descriptionID);
	}

	public TagEnum GetCostType()
	{
		return costType;
	}

	public bool ShouldShowBonusInfoBar()
	{
		return showBonusInfoBar;
	}

	/// <summary>
	/// Levels are 1-based, so level n reads index n-1, clamped into range: with three levels, level
	/// 0 reads the first entry and level 5 the third. With no levels a fresh Level is returned, so
	/// cost, time, xp and bonus all read zero.
	/// </summary>
	private Level GetLevel(int level)
	{
		if (levels.Count == 0)
		{
			return new Level();
		}
		return levels[UnityEngine.Mathf.Clamp(level - 1, 0, levels.Count - 1)];
	}

	/// <summary>
	/// Level 0 or below gives no bonus here, while the other getters clamp level 0 to the first
	/// level's values.
	/// </summary>
	public float GetLevelBonus(int level)
	{
		return level > 0 ? GetLevel(level).bonus : 0f;
	}

	public int GetLevelCostAmount(int level)
	{
		return GetLevel(level).cost;
	}

	public double GetLevelResearchTime(int level)
	{
		return GetLevel(level).researchTime;
	}

	public int GetLevelXPReward(int level)
	{
		return GetLevel(level).xp;
	}

	/// <summary>
	/// No stat of the game lowers mastery research, so this is the configured time.
	/// </summary>
	public double GetLevelResearchTimeWithBonus(PlayerModel pm, int level)
	{
		return GetLevelResearchTime(level);
	}

	public int GetCitizenCostWithBonus(PlayerModel pm)
	{
		return civilianCost;
	}

	public static MasterySkillConfig GetByXml(BXmlNode node)
	{
		MasterySkillConfig masterySkillConfig = new MasterySkillConfig();
		masterySkillConfig.id = Util.BXmlInt(node, "id", 0);
		masterySkillConfig.masterId = Util.BXmlInt(node, "masterId", 0);
		masterySkillConfig.target = Util.BXmlTagEnum(node, "target", TagEnum.NULL);
		// Both strings are turned into enums by ModifierDataConfig, falling back to "percent_add"
		// and "none" when the attribute is absent.
		masterySkillConfig.mathType = ModifierDataConfig.StringToModMathType(Util.BXmlString(node, "mathType", "percent_add"));
		masterySkillConfig.category = ModifierDataConfig.StringToModCategory(Util.BXmlString(node, "category", "none"));
		masterySkillConfig.isCapstone = Util.BXmlBool(node, "isCapstone", false);
		masterySkillConfig.reqLeaderLv = Util.BXmlInt(node, "reqLeaderLv", 0);
		masterySkillConfig.reqUnivLevel = Util.BXmlInt(node, "reqUnivLevel", 0);
		masterySkillConfig.civilianCost = Util.BXmlInt(node, "civilianCost", 0);
		masterySkillConfig.spriteA = Util.BXmlString(node, "spriteA", string.Empty);
		masterySkillConfig.showBonusInfoBar = Util.BXmlBool(node, "showBonusInfoBar", true);
		// A skill with no costType attribute is paid in gold.
		masterySkillConfig.costType = Util.BXmlTagEnum(node, "costType", TagEnum.GOLD);
		masterySkillConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		masterySkillConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		masterySkillConfig.requirements = new Dictionary<int, int>();
		// Keyed by the required skill's id; a missing level means level 1, and a skill listed
		// twice keeps only its last level.
		foreach (BXmlNode child in node.FindChildren("requirement"))
		{
			masterySkillConfig.requirements[Util.BXmlInt(child, "skill", 0)] = Util.BXmlInt(child, "level", 1);
		}
		masterySkillConfig.levels = new List<Level>();
		foreach (BXmlNode child in node.FindChildren("level"))
		{
			Level level = new Level();
			level.cost = Util.BXmlInt(child, "cost", 0);
			level.researchTime = Util.BXmlDouble(child, "researchTime", 0.0);
			level.xp = Util.BXmlInt(child, "xp", 0);
			level.bonus = Util.BXmlFloat(child, "bonus", 0f);
			masterySkillConfig.levels.Add(level);
		}
		// The maximum is the number of level children, so a skill with none has maxLevel 0 and
		// every level getter returns zeros.
		masterySkillConfig.maxLevel = masterySkillConfig.levels.Count;
		return masterySkillConfig;
	}
}
