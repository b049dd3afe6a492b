/*
 * Loads troop definitions from XML and answers stat lookups about troops by type, nation and
 * level. GetByXml groups each troop's level entries by their nation and sorts each group by level.
 * The static getters find the troop in Main.gameConfig.troops, choose a nation's level list (that
 * nation, then DEFAULT, then any nation), and pick the matching level or clamp to the lowest or
 * highest one. Many of them go through LevelStat, so an unknown troop or level gives a fixed
 * fallback instead of throwing. "WithBonuses" values are scaled by Bonus, which reads the current
 * player's stat totals.
 */
using System.Collections.Generic;

/// <summary>
/// A troop (attacker, defender, general, mercenary, ...) and its stats per level, kept per nation
/// for troops whose nations differ; a nation without levels of its own uses the DEFAULT ones.
/// The "WithBonuses" stats are raised by the player's stat named in the troop's data for that
/// bonus, in percent.
/// </summary>
public class TroopConfig
{
	/// <summary>
	/// Read from the node's "name" attribute, with no default.
	/// </summary>
	public TagEnum entityId;

	// mercenary, general, bonus_troop, ... (GetType)
	public TagEnum type;

	// type_air for air units (GetTroopCategory)
	public TagEnum category;

	public bool isSiege;

	public bool infoWinShowDeployedUnits;

	public bool infoWinShowCastOnDeathUnits;

	public bool hasRangeRadiusGraphic;

	// the number of levels (of the DEFAULT nation)
	public int maxLevel;

	// the levels of the DEFAULT nation, in order
	public List<TroopLevelConfig> troopLevelConfigs;

	/// <summary>
	/// Names the player stat whose total raises damage in GetDamageWithBonuses; NULL means damage
	/// gets no bonus.
	/// </summary>
	public TagEnum attackBonusStat;

	/// <summary>
	/// Names the player stat that shortens the time between attacks in GetAttackSpeedWithBonuses;
	/// NULL leaves it unchanged.
	/// </summary>
	public TagEnum attackSpeedBonusStat;

	/// <summary>
	/// Names the player stat that raises max health in GetMaxHealthWithBonusesAtHome; NULL leaves
	/// it unchanged.
	/// </summary>
	public TagEnum healthBonusStat;

	/// <summary>
	/// Names the player stat that widens the attack radius in GetAttackRadiusWithBonuses; NULL
	/// leaves it unchanged.
	/// </summary>
	public TagEnum rangeBonusStat;

	/// <summary>
	/// HasTag checks these first, then falls back to the entity config's own tags.
	/// </summary>
	public List<TagEnum> tags;

	/// <summary>
	/// Keyed by each level node's own nation tag. GetByXml sorts each list by ascending level, but
	/// levels need not be contiguous, because GetLevelConfig matches on the level value and not on
	/// the list index.
	/// </summary>
	public Dictionary<TagEnum, List<TroopLevelConfig>> levelsByNation;

	/// <summary>
	/// This and the next three IDs are resolved to text through GetText; an unknown troop gives an
	/// empty string.
	/// </summary>
	private LocID descriptionID;

	private LocID preferredTargetDescID;

	private LocID weaknessDescID;

	private LocID damageBonusDescID;

	public static TroopConfig GetByXml(BXmlNode node)
	{
		// Builds a config from one troop node: scalar attributes first, then the tag children,
		// then the level children grouped by nation. The DEFAULT view and maxLevel are filled
		// last, because they depend on the sorted groups.
		TroopConfig troopConfig = new TroopConfig();
		troopConfig.entityId = Util.BXmlTagEnumNoEdit(node, "name");
		troopConfig.type = Util.BXmlTagEnum(node, "type", TagEnum.NULL);
		troopConfig.category = Util.BXmlTagEnum(node, "category", TagEnum.NULL);
		troopConfig.isSiege = Util.BXmlBool(node, "isSiege", false);
		troopConfig.infoWinShowDeployedUnits = Util.BXmlBool(node, "infoWinShowDeployedUnits", false);
		troopConfig.infoWinShowCastOnDeathUnits = Util.BXmlBool(node, "infoWinShowCastOnDeathUnits", false);
		troopConfig.hasRangeRadiusGraphic = Util.BXmlBool(node, "hasRangeRadiusGraphic", false);
		troopConfig.attackBonusStat = Util.BXmlTagEnum(node, "attackBonusStat", TagEnum.NULL);
		troopConfig.attackSpeedBonusStat = Util.BXmlTagEnum(node, "attackSpeedBonusStat", TagEnum.NULL);
		troopConfig.healthBonusStat = Util.BXmlTagEnum(node, "healthBonusStat", TagEnum.NULL);
		troopConfig.rangeBonusStat = Util.BXmlTagEnum(node, "rangeBonusStat", TagEnum.NULL);
		troopConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		troopConfig.preferredTargetDescID = Util.BXmlLocID(node, "preferredTargetDesc", "preferredTargetDescID");
		troopConfig.weaknessDescID = Util.BXmlLocID(node, "weaknessDesc", "weaknessDescID");
		troopConfig.damageBonusDescID = Util.BXmlLocID(node, "damageBonusDesc", "damageBonusDescID");
		troopConfig.tags = new List<TagEnum>();
		foreach (BXmlNode child in node.FindChildren("tag"))
		{
			troopConfig.tags.Add(Util.BXmlTagEnumNoEdit(child, "value"));
		}
		troopConfig.levelsByNation = new Dictionary<TagEnum, List<TroopLevelConfig>>();
		// Several level nodes may share a nation. A nation seen for the first time gets a new list
		// before its level is added.
		foreach (BXmlNode child in node.FindChildren("level"))
		{
			TroopLevelConfig levelConfig = TroopLevelConfig.GetByXml(child);
			if (!troopConfig.levelsByNation.ContainsKey(levelConfig.nation))
			{
				troopConfig.levelsByNation[levelConfig.nation] = new List<TroopLevelConfig>();
			}
			troopConfig.levelsByNation[levelConfig.nation].Add(levelConfig);
		}
		// Sorting puts the lowest level first and the highest last, which the clamping in
		// GetLevelConfig relies on.
		foreach (List<TroopLevelConfig> levels in troopConfig.levelsByNation.Values)
		{
			levels.Sort((a, b) => a.level.CompareTo(b.level));
		}
		// If no DEFAULT levels exist, GetLevels hands back another nation's list, so this list and
		// maxLevel describe that nation instead.
		troopConfig.troopLevelConfigs = troopConfig.GetLevels(TagEnum.DEFAULT);
		// maxLevel is a count of entries, not the highest level number. Levels 1, 2 and 5 give 3.
		troopConfig.maxLevel = troopConfig.troopLevelConfigs.Count;
		return troopConfig;
	}

	public static TroopConfig Get(TagEnum type)
	{
		TroopConfig troopConfig;
		// TryGetValue leaves the result null for a type that was never loaded, so every caller
		// must handle null.
		Main.gameConfig.troops.TryGetValue(type, out troopConfig);
		return troopConfig;
	}

	/// <summary>
	/// Returns the nation's list, else the DEFAULT list, else the first list the dictionary yields,
	/// else a new empty list. It never returns null. A troop with levels only for nation X, asked
	/// for DEFAULT, gets X's list.
	/// </summary>
	private List<TroopLevelConfig> GetLevels(TagEnum nation)
	{
		List<TroopLevelConfig> levels;
		if (levelsByNation.TryGetValue(nation, out levels) || levelsByNation.TryGetValue(TagEnum.DEFAULT, out levels))
		{
			return levels;
		}
		foreach (List<TroopLevelConfig> any in levelsByNation.Values)
		{
			return any;
		}
		return new List<TroopLevelConfig>();
	}

	public int GetMaxLevel()
	{
		// Counts entries in the DEFAULT (or fallback) list, so gaps in level numbers make this
		// smaller than the highest level.
		return GetLevels(TagEnum.DEFAULT).Count;
	}

	/// <summary>
	/// The highest level of the troop; 0 for an unknown troop.
	/// </summary>
	public static int GetMaxLevel(TagEnum type)
	{
		TroopConfig troopConfig = Get(type);
		return troopConfig == null ? 0 : troopConfig.GetMaxLevel();
	}

	/// <summary>
	/// The stats of a level, clamped to the levels there are; null for an unknown troop.
	/// </summary>
	public static TroopLevelConfig GetLevelConfig(TagEnum type, TagEnum nation, int level)
	{
		TroopConfig troopConfig = Get(type);
		if (troopConfig == null)
		{
			return null;
		}
		// The nation falls back as in GetLevels. An empty list means the troop has no levels at
		// all.
		List<TroopLevelConfig> levels = troopConfig.GetLevels(nation);
		if (levels.Count == 0)
		{
			return null;
		}
		for (int i = 0; i < levels.Count; i++)
		{
			if (levels[i].level == level)
			{
				return levels[i];
			}
		}
		// Clamps a missing level. With levels 1, 2 and 3, asking for 0 gives level 1 and asking
		// for 7 gives level 3. With a gap, as in levels 1 and 3, asking for 2 is not below 1, so
		// it gives level 3.
		return level < levels[0].level ? levels[0] : levels[levels.Count - 1];
	}

	/// <summary>
	/// Applies the selector only when a level config exists; otherwise returns the caller's
	/// fallback. This is why the getters below return 0, 1, NULL or null for unknown troops.
	/// </summary>
	private static T LevelStat<T>(TroopLevelConfig levelConfig, System.Func<TroopLevelConfig, T> stat, T none)
	{
		return levelConfig != null ? stat(levelConfig) : none;
	}

	public static TroopLevelConfig GetLevelConfig(TagEnum type, int level)
	{
		return GetLevelConfig(type, TagEnum.DEFAULT, level);
	}

	public static TroopLevelConfig GetDualAttack(TagEnum type, TagEnum nation, int level)
	{
		// The selected value is itself a level config, so this returns null when the troop, the
		// level or the dual attack is absent.
		return LevelStat(GetLevelConfig(type, nation, level), l => l.dualAttack, null);
	}

	public static bool HasNation(TagEnum type, TagEnum nation, int level)
	{
		TroopConfig troopConfig = Get(type);
		// True only when level entries were tagged with exactly this nation. A nation served by
		// the DEFAULT fallback does not count.
		return troopConfig != null && troopConfig.levelsByNation.ContainsKey(nation);
	}

	public static bool HasTag(TagEnum type, TagEnum tag)
	{
		TroopConfig troopConfig = Get(type);
		if (troopConfig != null && troopConfig.tags.Contains(tag))
		{
			return true;
		}
		EntityConfig entityConfig = EntityConfig.Get(type);
		return entityConfig != null && entityConfig.HasTag(tag);
	}

	public static TagEnum GetType(TagEnum type)
	{
		TroopConfig troopConfig = Get(type);
		return troopConfig != null ? troopConfig.type : TagEnum.NULL;
	}

	public static TagEnum GetTroopCategory(TagEnum type)
	{
		TroopConfig troopConfig = Get(type);
		return troopConfig != null ? troopConfig.category : TagEnum.NULL;
	}

	public static bool IsAir(TagEnum type)
	{
		return GetTroopCategory(type) == TagEnum.type_air;
	}

	public static bool IsFactoryUnit(TagEnum type)
	{
		// Goes through HasTag, so the oil_barracks_troop tag counts whether it is on the troop or
		// on the entity config.
		return HasTag(type, TagEnum.oil_barracks_troop);
	}

	public static bool IsSiege(TagEnum type)
	{
		TroopConfig troopConfig = Get(type);
		return troopConfig != null && troopConfig.isSiege;
	}

	public static bool IsStealth(TagEnum type)
	{
		// Uses DEFAULT-nation stats at the level the player currently has.
		TroopLevelConfig levelConfig = GetLevelConfig(type, GetUpgradeLevel(type));
		return levelConfig != null && levelConfig.stealth;
	}

	public static int GetDeployCountUndectable(TagEnum type)
	{
		return LevelStat(GetLevelConfig(type, GetUpgradeLevel(type)), l => l.deployCountUndetectable, 0);
	}

	public static bool IsHybrid(TagEnum type, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(type, nation, level);
		return levelConfig != null && levelConfig.isHybrid;
	}

	public static bool IsMeleeRangeDescription(TagEnum type, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(type, level);
		return levelConfig != null && levelConfig.isMeleeRangeDescription;
	}

	/// <summary>
	/// The level the player has the troop at (1 when the player has none).
	/// </summary>
	public static int GetUpgradeLevel(TagEnum type)
	{
		// Needs the player model to exist, since it is dereferenced without a check. Any level of
		// zero or below becomes 1.
		int level = Main.GetInstance().pm.GetTroopLevel(type);
		return level > 0 ? level : 1;
	}

	public static bool UnitAtMaxLevel(TagEnum type)
	{
		TroopConfig troopConfig = Get(type);
		// An unknown troop counts as maxed. Otherwise the player's level is compared against the
		// entry count of the DEFAULT (or fallback) list.
		return troopConfig == null || GetUpgradeLevel(type) >= troopConfig.GetMaxLevel();
	}

	// names and descriptions

	public static string GetDisplayName(TagEnum type, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(type, nation, level);
		// Without level data, the display name falls back to the enum's own name.
		return levelConfig != null ? levelConfig.GetDisplayName() : type.ToString();
	}

	public static string GetDisplayName(TagEnum type, int level)
	{
		return GetDisplayName(type, TagEnum.DEFAULT, level);
	}

	public static string GetDisplayName(TagEnum type, TagEnum nation)
	{
		return GetDisplayName(type, nation, GetUpgradeLevel(type));
	}

	public static string GetDisplayName(TagEnum type)
	{
		return GetDisplayName(type, TagEnum.DEFAULT, GetUpgradeLevel(type));
	}

	private static string GetText(TagEnum type, System.Func<TroopConfig, LocID> id)
	{
		TroopConfig troopConfig = Get(type);
		// Looks up the troop-wide localization ID chosen by the selector; none of these texts
		// depend on nation or level.
		return troopConfig != null ? LocMgr.instance.Get(id(troopConfig)) : string.Empty;
	}

	public static string GetDescription(TagEnum type)
	{
		return GetText(type, t => t.descriptionID);
	}

	public static string GetDescription(TagEnum type, TagEnum nation, int level)
	{
		// Gives the same troop-wide description whatever nation and level are passed.
		return GetDescription(type);
	}

	public static string GetPreferredTargetDesc(TagEnum type, TagEnum nation, int level)
	{
		return GetText(type, t => t.preferredTargetDescID);
	}

	public static string GetWeaknessDesc(TagEnum type, TagEnum nation, int level)
	{
		return GetText(type, t => t.weaknessDescID);
	}

	public static string GetDamageBonusDesc(TagEnum type, TagEnum nation, int level)
	{
		return GetText(type, t => t.damageBonusDescID);
	}

	// costs

	public static int GetBuildCostAmount(TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.buildCostAmount, 0);
	}

	public static TagEnum GetBuildCostType(TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.buildCostType, TagEnum.NULL);
	}

	public static double GetBuildTime(TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.buildTime, 0.0);
	}

	/// <summary>
	/// The housing space one troop takes.
	/// </summary>
	public static int GetQueueCost(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.popValue, 0);
	}

	public static int GetQueueCost(TagEnum type, int level)
	{
		return GetQueueCost(type, TagEnum.DEFAULT, level);
	}

	public static int GetQueueCost(PlayerModel pm, TagEnum type, int level)
	{
		// Uses the player's nation, so nation-specific housing costs apply.
		return GetQueueCost(type, pm.GetNation(), level);
	}

	public static int GetMercenaryCost(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.mercValue, 0);
	}

	public static int GetMercenaryCost(TagEnum type, int level)
	{
		return GetMercenaryCost(type, TagEnum.DEFAULT, level);
	}

	public static int GetMercenaryCost(TagEnum type)
	{
		return GetMercenaryCost(type, TagEnum.DEFAULT, GetUpgradeLevel(type));
	}

	/// <summary>
	/// The cost of researching the troop's next level.
	/// </summary>
	private static TroopLevelConfig GetNextLevelConfig(TagEnum type)
	{
		// At the top level, the request for the next level is clamped back to the top one. With
		// levels 1 to 5 and the player at 5, asking for 6 returns level 5's config.
		return GetLevelConfig(type, GetUpgradeLevel(type) + 1);
	}

	public static int GetResearchCostAmount(TagEnum type)
	{
		return LevelStat(GetNextLevelConfig(type), l => l.researchCostAmount, 0);
	}

	public static TagEnum GetResearchCostType(TagEnum type)
	{
		return LevelStat(GetNextLevelConfig(type), l => l.researchCostType, TagEnum.NULL);
	}

	public static int GetResearchCostPercentDiscount(TagEnum type)
	{
		TroopLevelConfig levelConfig = GetNextLevelConfig(type);
		if (levelConfig == null || levelConfig.originalResearchCostAmount <= 0)
		{
			return 0;
		}
		// Integer arithmetic truncates. Original 1000 and current 750 give 100 - 75 = 25. Original
		// 1000 and current 333 give 100 - 33 = 67.
		return 100 - levelConfig.researchCostAmount * 100 / levelConfig.originalResearchCostAmount;
	}

	// stats

	private static float Bonus(TagEnum type, System.Func<TroopConfig, TagEnum> stat)
	{
		TroopConfig troopConfig = Get(type);
		// The multiplier is 1 when the troop is unknown, has no stat for this bonus, or there is
		// no player model yet.
		if (troopConfig == null || stat(troopConfig) == TagEnum.NULL || Main.GetInstance().pm == null)
		{
			return 1f;
		}
		// A stat total of 20 gives (100 + 20) / 100 = 1.2.
		return (100f + Main.GetInstance().pm.GetTotalStat(stat(troopConfig))) / 100f;
	}

	public static int GetMaxHealth(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.maxHealth, 0);
	}

	public static int GetMaxHealthWithBonusesAtHome(TagEnum type, TagEnum nation, int level)
	{
		// The cast truncates. Health 150 with a 15 percent bonus gives 172.5, which becomes 172.
		return (int)(GetMaxHealth(type, nation, level) * Bonus(type, t => t.healthBonusStat));
	}

	public static int GetMaxHealthWithBonusesAtHome(TagEnum type, int level)
	{
		return GetMaxHealthWithBonusesAtHome(type, TagEnum.DEFAULT, level);
	}

	public static int GetMaxLevelMaxHealthWithBonusesAtHome(TagEnum type, TagEnum nation)
	{
		TroopConfig troopConfig = Get(type);
		// Passes the entry count as the level. With levels numbered 1 to n this is the top one;
		// otherwise GetLevelConfig's clamping decides which entry is used.
		return troopConfig != null ? GetMaxHealthWithBonusesAtHome(type, nation, troopConfig.GetLevels(nation).Count) : 0;
	}

	public static int GetFlatHPBonus(PlayerModel pm, TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.flatHPBonus, 0);
	}

	public static int GetFlatDamageBonus(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.flatDamageBonus, 0);
	}

	public static float GetDamageWithBonuses(TroopLevelConfig levelConfig, TagEnum type)
	{
		return levelConfig != null ? levelConfig.damage * Bonus(type, t => t.attackBonusStat) : 0f;
	}

	public static float GetDamageWithBonuses(TagEnum type, TagEnum nation, int level)
	{
		return GetDamageWithBonuses(GetLevelConfig(type, nation, level), type);
	}

	public static float GetDamageWithBonuses(TagEnum type, int level)
	{
		return GetDamageWithBonuses(GetLevelConfig(type, level), type);
	}

	public static float GetMaxLevelDamageWithBonuses(TagEnum type, TagEnum nation)
	{
		TroopConfig troopConfig = Get(type);
		return troopConfig != null ? GetDamageWithBonuses(type, nation, troopConfig.GetLevels(nation).Count) : 0f;
	}

	public static float GetAttackSpeed(TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.attackSpeed, 0f);
	}

	/// <summary>
	/// Seconds between attacks, shortened by the attack speed bonus.
	/// </summary>
	public static float GetAttackSpeedWithBonuses(TroopLevelConfig levelConfig, TagEnum type)
	{
		// Divides rather than multiplies, because the value is seconds between attacks. 2 seconds
		// with a 25 percent bonus gives 2 / 1.25 = 1.6 seconds.
		return levelConfig != null ? levelConfig.attackSpeed / Bonus(type, t => t.attackSpeedBonusStat) : 0f;
	}

	public static float GetAttackSpeedWithBonuses(TagEnum type, TagEnum nation, int level)
	{
		return GetAttackSpeedWithBonuses(GetLevelConfig(type, nation, level), type);
	}

	public static float GetMaxLevelAttackSpeed(TagEnum type, TagEnum nation)
	{
		TroopConfig troopConfig = Get(type);
		if (troopConfig == null)
		{
			return 0f;
		}
		// Like GetMaxLevelMaxHealthWithBonusesAtHome, uses the entry count as the level, and
		// applies no bonus.
		return LevelStat(GetLevelConfig(type, nation, troopConfig.GetLevels(nation).Count), l => l.attackSpeed, 0f);
	}

	public static float GetAttackRadiusWithBonuses(TroopLevelConfig levelConfig, TagEnum type)
	{
		return levelConfig != null ? levelConfig.attackRadius * Bonus(type, t => t.rangeBonusStat) : 0f;
	}

	public static float GetAttackRadiusWithBonuses(TagEnum type, int level)
	{
		return GetAttackRadiusWithBonuses(GetLevelConfig(type, level), type);
	}

	public static int GetMultiAttackCountWithBonuses(TroopLevelConfig levelConfig, TagEnum type)
	{
		return levelConfig != null ? levelConfig.multiAttackCount : 0;
	}

	public static float GetDamageBonusModifier(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.damageBonusModifier, 1f);
	}

	public static float GetDamageBonusModifierWithBonuses(TagEnum type, int level, TroopLevelConfig levelConfig)
	{
		// Reads only the passed level config; the type and level arguments do not affect the
		// result.
		return levelConfig != null ? levelConfig.damageBonusModifier : 1f;
	}

	public static float GetDamageBonusModifierWithBonuses(TagEnum type, int level)
	{
		return GetDamageBonusModifierWithBonuses(type, level, GetLevelConfig(type, level));
	}

	public static float GetPreferredDamageBonusModifierOnDefense(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.preferredDamageBonusModifierOnDefense, 1f);
	}

	public static float GetSplashRadius(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.splashRadius, 0f);
	}

	public static float GetMoveSpeed(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.moveSpeed, 0f);
	}

	public static float GetDefenseMoveSpeedMultiplier(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.defenseMoveSpeedMultiplier, 1f);
	}

	// deploying units (transports, helicopters, ...)

	public static int GetNumUnitsDeployedPerUse(TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.numUnitsDeployedPerUse, 0);
	}

	public static int HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(TagEnum type, TagEnum nation, int level)
	{
		// Reads the same field as GetNumUnitsDeployedPerUse, but for the given nation instead of
		// DEFAULT.
		return LevelStat(GetLevelConfig(type, nation, level), l => l.numUnitsDeployedPerUse, 0);
	}

	public static TagEnum GetDeployedUnitName(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.deployedUnitName, TagEnum.NULL);
	}

	public static int GetDeployedUnitLevel(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.deployedUnitLevel, 0);
	}

	public static float GetFirstDeployInSecondsWithBonuses(PlayerModel pm, TagEnum type, int level)
	{
		// Returns the DEFAULT-nation level value, or 0 when the troop or level is unknown.
		return LevelStat(GetLevelConfig(type, level), l => l.firstDeployInSeconds, 0f);
	}

	public static float GetDeployCooldownInSecondsWithBonuses(PlayerModel pm, TagEnum type, int level)
	{
		return LevelStat(GetLevelConfig(type, level), l => l.deployCooldownInSeconds, 0f);
	}

	public static List<GeneralDefenderData> GetGeneralDefenders(TagEnum type, TagEnum nation, int level)
	{
		// The empty fallback list is built on every call, even when a level is found. Callers
		// without level data each get their own fresh empty list.
		return LevelStat(GetLevelConfig(type, nation, level), l => l.generalDefenders, new List<GeneralDefenderData>());
	}

	// auras

	public static float GetAuraRadius(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraRadius, 0f);
	}

	public static float GetAuraDelay(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraDelay, 0f);
	}

	public static float GetAuraDuration(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraDuration, 0f);
	}

	public static float GetAuraHealAmountFlat(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraHealAmountFlat, 0f);
	}

	public static float GetAuraBuffAmountPercentage(TagEnum type, TagEnum nation, int level)
	{
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraBuffAmountPercentage, 0f);
	}

	public static TagEnum GetAuraEffectType(TagEnum type, TagEnum nation, int level)
	{
		// Unknown troops or levels report troop_aura_type_none rather than NULL.
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraEffectType, TagEnum.troop_aura_type_none);
	}

	public static string GetAuraParticleType(TagEnum type, TagEnum nation, int level)
	{
		// Returns null, not an empty string, when there is no level data.
		return LevelStat(GetLevelConfig(type, nation, level), l => l.auraParticleType, null);
	}
}
