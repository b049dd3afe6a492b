/*
 * Reads one level node of a spell into fields, with its effect children built in document order by
 * SpellEffectConfig.GetByXml. Missing cost keys default to GOLD, and missing amounts and times to
 * 0. upgradeTimeScale defaults to 1.
 */
using System.Collections.Generic;

/// <summary>
/// One level of a spell: what making one costs and takes, what researching the level costs and
/// takes (and the xp it gives), and the effects it has.
/// </summary>
public class SpellLevelConfig
{
	public int level;

	public TagEnum buildCostKey;

	public int buildCostAmount;

	public double buildTime;

	public TagEnum upgradeCostKey;

	public int upgradeCostAmount;

	public int originalUpgradeCostAmount;

	public double upgradeTime;

	public double upgradeTimeScale;

	public int xp;

	public TagEnum particleNameOverride;

	public List<SpellEffectConfig> effects;

	public static SpellLevelConfig GetByXml(BXmlNode node)
	{
		SpellLevelConfig spellLevelConfig = new SpellLevelConfig();
		// Defaults to 1; SpellConfig sorts its levels by this value and GetSpellLevel matches
		// against it.
		spellLevelConfig.level = Util.BXmlInt(node, "level", 1);
		spellLevelConfig.buildCostKey = Util.BXmlTagEnum(node, "buildCostKey", TagEnum.GOLD);
		spellLevelConfig.buildCostAmount = Util.BXmlInt(node, "buildCostAmount", 0);
		spellLevelConfig.buildTime = Util.BXmlDouble(node, "buildTime", 0.0);
		spellLevelConfig.upgradeCostKey = Util.BXmlTagEnum(node, "upgradeCostKey", TagEnum.GOLD);
		spellLevelConfig.upgradeCostAmount = Util.BXmlInt(node, "upgradeCostAmount", 0);
		// Falls back to upgradeCostAmount, so that value must be read first as it is above.
		spellLevelConfig.originalUpgradeCostAmount = Util.BXmlInt(node, "originalUpgradeCostAmount", spellLevelConfig.upgradeCostAmount);
		spellLevelConfig.upgradeTime = Util.BXmlDouble(node, "upgradeTime", 0.0);
		spellLevelConfig.upgradeTimeScale = Util.BXmlDouble(node, "upgradeTimeScale", 1.0);
		spellLevelConfig.xp = Util.BXmlInt(node, "xp", 0);
		spellLevelConfig.particleNameOverride = Util.BXmlTagEnum(node, "particleNameOverride", TagEnum.NULL);
		spellLevelConfig.effects = new List<SpellEffectConfig>();
		// Effects keep the document's order, and SpellConfig.GetSummonTroopEffect takes the first
		// summon among them.
		foreach (BXmlNode child in node.FindChildren("effect"))
		{
			spellLevelConfig.effects.Add(SpellEffectConfig.GetByXml(child));
		}
		return spellLevelConfig;
	}
}
