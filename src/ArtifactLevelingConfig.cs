/*
 * Parses the artifact leveling XML into one object through the static GetByXml, which fills in
 * per-level xp and food, gold and oil costs, renown level and quality modifiers, legendary sell
 * payouts, and the resource each category or legendary artifact uses. The getters then answer
 * lookups and return a fixed fallback when a key was not configured. An instance made with new
 * leaves the dictionaries null, so the dictionary getters depend on GetByXml having filled them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtifactLevelingConfig
{
	public int maxLevel;
	public double levelMod;
	public double levelWorthMod;
	public Dictionary<ArtifactQuality, double> qualityMods;
	public Dictionary<ArtifactQuality, double> qualityWorthMods;

	public Dictionary<ArtifactCategory, TagEnum> levelCostTypes;
	public Dictionary<int, TagEnum> legendaryLevelCostTypes;
	public Dictionary<TagEnum, Dictionary<int, int>> levelCostAmounts;

	// Private data
	private Dictionary<int, int> m_levels;
	public Dictionary<TagEnum, LegendaryConfigSell> legendarySellConfig;

	/// <summary>
	/// Returns the xp stored for the next level, so level 3 looks up key 4; if there is no entry at
	/// level + 1, it returns 0.
	/// </summary>
	public int GetNextLevelResourceCost(int level)
	{
		if (m_levels.ContainsKey(level + 1))
			return m_levels[level + 1];
		else
			return 0;
	}
	
	public int GetMaxLevel()
	{
		return maxLevel;
	}

	public double GetQualityMod(ArtifactQuality quality)
	{
		if (qualityMods.ContainsKey(quality))
			return qualityMods[quality];
		else
			return 0;
	}
	
	/// <summary>
	/// A quality that is not listed yields 1.0 here, rather than the 0 that GetQualityMod returns.
	/// </summary>
	public double GetQualityWorthMod(ArtifactQuality quality)
	{
		if (qualityWorthMods.ContainsKey(quality))
			return qualityWorthMods[quality];
		else
			return 1.0;
	}



	public static ArtifactLevelingConfig GetByXml(BXmlNode node)
	{
		ArtifactLevelingConfig config = new ArtifactLevelingConfig();
		config.maxLevel = Util.BXmlInt(node, "maxLevel", 0);
		config.m_levels = new Dictionary<int, int>();
		config.levelCostAmounts = new Dictionary<TagEnum, Dictionary<int, int>>();
		// The three resource tables are created up front so each config row can add its level to
		// all three without a check.
		config.levelCostAmounts.Add(TagEnum.FOOD, new Dictionary<int, int>());
		config.levelCostAmounts.Add(TagEnum.GOLD, new Dictionary<int, int>());
		config.levelCostAmounts.Add(TagEnum.OIL, new Dictionary<int, int>());
		foreach (BXmlNode child in node.FindChildren("config"))
		{
			int level = Util.BXmlInt(child, "level", 0);
			int xp = Util.BXmlInt(child, "xp", 0);
			int food = Util.BXmlInt(child, "food", 0);
			int gold = Util.BXmlInt(child, "gold", 0);
			int oil = Util.BXmlInt(child, "oil", 0);

			// Each level may appear only once, because a repeated level makes Dictionary.Add
			// throw. Absent attributes store 0, so a row with only level and xp has no resource
			// cost.
			config.m_levels.Add(level, xp);
			config.levelCostAmounts[TagEnum.FOOD].Add(level, food);
			config.levelCostAmounts[TagEnum.GOLD].Add(level, gold);
			config.levelCostAmounts[TagEnum.OIL].Add(level, oil);
		}

		BXmlNode renownNode = node.FindChild("renownConfig");
		BXmlNode levelModNode =	renownNode.FindChild("levelMod");
		config.levelMod = Util.BXmlDouble(levelModNode, "amount", 0.0);
		config.levelWorthMod = Util.BXmlDouble(levelModNode, "worthAmount", 0.0);
		config.qualityMods = new Dictionary<ArtifactQuality, double>();
		config.qualityWorthMods = new Dictionary<ArtifactQuality, double>();
		foreach (BXmlNode child in renownNode.FindChild("qualityMod").FindChildren("mod"))
		{
			// Matching ignores case, but a missing or unknown quality string makes Enum.Parse
			// throw.
			ArtifactQuality quality = (ArtifactQuality)System.Enum.Parse(typeof(ArtifactQuality), Util.BXmlString(child, "quality", string.Empty), true);
			double qualityMod = Util.BXmlDouble(child, "amount", 0.0);
			config.qualityMods.Add(quality, qualityMod);
			
			// Every listed quality gets a worth entry even when worthAmount is absent; in that
			// case it stores 0, not the 1.0 fallback of GetQualityWorthMod.
			double qualityWorthMod = Util.BXmlDouble(child, "worthAmount", 0.0);
			config.qualityWorthMods.Add(quality, qualityWorthMod);
		}

		// Config for figuring out the sell price of a legendary artifact
		config.legendarySellConfig = new Dictionary<TagEnum, LegendaryConfigSell>();
		BXmlNode legendarySellConfig = node.FindChild("legendarySellConfig");
		foreach (BXmlNode child in legendarySellConfig.FindChildren("payout"))
		{
			LegendaryConfigSell legendaryConfig = new LegendaryConfigSell();
			legendaryConfig.levelMod = Util.BXmlDouble(child, "levelMod", 0.0);
			legendaryConfig.qualityMod = Util.BXmlDouble(child, "qualityMod", 0.0);
			legendaryConfig.legendaryBonus = Util.BXmlDouble(child, "legendaryBonus", 0.0);
			legendaryConfig.tierMod = Util.BXmlDouble(child, "tierMod", 0.0);
			// The payout's type string becomes the key, so two payouts with the same type make Add
			// throw.
			config.legendarySellConfig.Add(Tag.GetTagFromString(Util.BXmlString(child, "type", string.Empty)), legendaryConfig);
		}

		// Per config level resource use config
		BXmlNode resourcelevelingConfig = node.FindChild("resourceLevelConfig");
		config.levelCostTypes = new Dictionary<ArtifactCategory, TagEnum>();
		BXmlNode resourceCat = resourcelevelingConfig.FindChild("categoryResource");
		foreach (BXmlNode child in resourceCat.FindChildren("category"))
		{
			ArtifactCategory category = (ArtifactCategory)System.Enum.Parse(typeof(ArtifactCategory), Util.BXmlString(child, "type", string.Empty), true);
			TagEnum type = Util.BXmlTagEnumNoEdit(child, "resource");
			config.levelCostTypes.Add(category, type);
		}
		config.legendaryLevelCostTypes = new Dictionary<int, TagEnum>();
		BXmlNode resourceLeg = resourcelevelingConfig.FindChild("legendaryResource");
		foreach (BXmlNode child in resourceLeg.FindChildren("artifact"))
		{
			// Legendary artifacts are keyed by their locId attribute rather than by category, and
			// the key is 0 when the attribute is absent.
			int locId = Util.BXmlInt(child, "locId", 0);
			TagEnum type = Util.BXmlTagEnumNoEdit(child, "resource");
			config.legendaryLevelCostTypes.Add(locId, type);
		}

		return config;
	}

	// Nested class for sell data about legendaries
	public class LegendaryConfigSell
	{
		public double levelMod;
		public double qualityMod;
		public double legendaryBonus;
		public double tierMod;
	}
}
