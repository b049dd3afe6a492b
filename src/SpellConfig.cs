/*
 * Holds one spell's data. GetByXml reads it from a spell node and its level children, and Get
 * looks it up by name in the game config's spell table. Display texts are resolved through LocMgr
 * from stored ids each time they are asked for. The static bonus helpers go through GetPlayerStat:
 * it looks up the spell, reads the stat field the caller selects, and returns the player's total
 * of that stat. It returns 0 when the spell, that stat or the player model is missing.
 */
using System.Collections.Generic;

/// <summary>
/// A spell (attack spells, tactics, decoys, summons): how it is cast and drawn, and its levels.
/// The bonuses (damage, duration, convert, rally, decoy health) are the player's stats named in the
/// spell's data, in percent.
/// </summary>
public class SpellConfig
{
	/// <summary>
	/// The key this config is found under in Main.gameConfig.spells.
	/// </summary>
	public TagEnum name;

	/// <summary>
	/// Population one spell takes. SpellFactoryHelper multiplies it by queued counts and checks the
	/// sum against the SPELLS capacity. It defaults to 1.
	/// </summary>
	public int popValue;

	public float cooldown;

	public float radius;

	public TagEnum targetType;

	public TagEnum highlightType;

	public TagEnum particleName;

	public TagEnum ammoParticleName;

	public float ammoRadius;

	public double effectDelay;

	public bool canTargetLocation;

	public bool needsValidTroopLocation;

	public bool selfCast;

	public bool recursiveCast;

	public bool summonTroops;

	public bool combatTactic;

	public bool capExempt;

	public bool strongholdSpell;

	public bool contributesThreat;

	public bool forceNonInstant;

	public bool manualParticles;

	public bool screenShake;

	public TagEnum forwardAttackParticle;

	public float forwardAttackParticleHeightOffset;

	public float forwardAttackParticleOffsetX;

	public float forwardAttackParticleOffsetY;

	public TagEnum projectileAnimation;

	public float projectileAnimationHeightOffset;

	public float projectileOffsetX;

	public float projectileOffsetY;

	public TagEnum projectileHitAnimation;

	/// <summary>
	/// Stat tags rather than amounts; TagEnum.NULL means the spell has no such bonus and the helper
	/// returns 0.
	/// </summary>
	public TagEnum damageBonusStat;

	public TagEnum durationBonusStat;

	public TagEnum convertBonusStat;

	public TagEnum rallyBonusStat;

	public TagEnum healthBonusStat;

	/// <summary>
	/// Sorted ascending by level at load, which GetSpellLevel relies on when it clamps to the first
	/// or last entry.
	/// </summary>
	public List<SpellLevelConfig> levels;

	private LocID displayNameID;

	private LocID descriptionID;

	private LocID damageBonusDescID;

	private LocID weaknessDescID;

	public static SpellConfig Get(TagEnum name)
	{
		SpellConfig spellConfig;
		// TryGetValue leaves spellConfig null for an unknown name, so callers must handle null.
		Main.gameConfig.spells.TryGetValue(name, out spellConfig);
		return spellConfig;
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetDescription()
	{
		return LocMgr.instance.Get(descriptionID);
	}

	public string GetDamageBonusDesc()
	{
		return LocMgr.instance.Get(damageBonusDescID);
	}

	public string GetWeaknessDesc()
	{
		return LocMgr.instance.Get(weaknessDescID);
	}

	public int GetMaxLevel()
	{
		// Equals the highest level only when the levels run from 1 with no gaps.
		return levels.Count;
	}

	/// <summary>
	/// The level's settings, clamped to the levels there are.
	/// </summary>
	public SpellLevelConfig GetSpellLevel(int level)
	{
		// With no levels there is nothing to clamp to, so the result is null.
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
		// No exact match: below the lowest level gives the first entry, anything else the last.
		// With levels 1 to 5, asking for 0 gives level 1 and asking for 9 gives level 5. With
		// levels 1 and 3, asking for 2 gives level 3.
		return level < levels[0].level ? levels[0] : levels[levels.Count - 1];
	}

	/// <summary>
	/// The selector picks which bonus field to read, so one lookup path serves damage, duration,
	/// convert, rally and decoy health.
	/// </summary>
	private static int GetPlayerStat(TagEnum spell, System.Func<SpellConfig, TagEnum> stat)
	{
		SpellConfig spellConfig = Get(spell);
		if (spellConfig == null || stat(spellConfig) == TagEnum.NULL || Main.GetInstance().pm == null)
		{
			return 0;
		}
		// The player's integer stat total, which the public helpers widen to float.
		return Main.GetInstance().pm.GetTotalStat(stat(spellConfig));
	}

	public static float GetDamageBonus(TagEnum spell)
	{
		return GetPlayerStat(spell, s => s.damageBonusStat);
	}

	public static float GetDurationBonus(TagEnum spell, bool techOnly)
	{
		return GetPlayerStat(spell, s => s.durationBonusStat);
	}

	public static float GetDurationBonus(TagEnum spell)
	{
		// Same as asking for the duration bonus with techOnly false.
		return GetDurationBonus(spell, false);
	}

	/// <summary>
	/// Added to a convert effect's amount.
	/// </summary>
	public static float GetConvertBonus(TagEnum spell)
	{
		return GetPlayerStat(spell, s => s.convertBonusStat);
	}

	public static float GetAssaultRallyBonusMultiplier(TagEnum spell)
	{
		// Turns a percent stat into a factor: a stat of 25 gives (100 + 25) / 100 = 1.25, and no
		// stat gives 1.
		return (100f + GetPlayerStat(spell, s => s.rallyBonusStat)) / 100f;
	}

	/// <summary>
	/// The summon effect of a spell at the player's level of it; null when it summons nothing.
	/// </summary>
	public static SpellEffectConfig GetSummonTroopEffect(TagEnum spell)
	{
		SpellConfig spellConfig = Get(spell);
		if (spellConfig == null)
		{
			return null;
		}
		// Without a player model the level is 1, and a level of 0 or below is also read as 1, so a
		// spell not yet owned still shows its first level.
		int level = Main.GetInstance().pm != null ? Main.GetInstance().pm.GetSpellLevel(spell) : 1;
		SpellLevelConfig levelConfig = spellConfig.GetSpellLevel(level > 0 ? level : 1);
		if (levelConfig == null)
		{
			return null;
		}
		foreach (SpellEffectConfig effect in levelConfig.effects)
		{
			// Only the first effect whose type is exactly "summon" is returned.
			if (effect.type == "summon")
			{
				return effect;
			}
		}
		return null;
	}

	/// <summary>
	/// The health of the decoy that the decoy spell of this level puts down, with the player's bonus.
	/// </summary>
	public static int GetTotalDecoyHealthAmountWithBonus(int level)
	{
		SpellConfig spellConfig = Get(TagEnum.trade_decoy);
		// GetSpellLevel clamps, so it is null here only when the decoy spell has no levels at all.
		if (spellConfig == null || spellConfig.GetSpellLevel(level) == null)
		{
			return 0;
		}
		int amount = 0;
		foreach (SpellEffectConfig effect in spellConfig.GetSpellLevel(level).effects)
		{
			if (effect.markerType == TagEnum.trade_decoy)
			{
				amount += effect.amount;
			}
		}
		// Integer percent math truncates. Effects totalling 200 with a 15 percent bonus give 200 *
		// 115 / 100 = 230, and 7 with 10 percent gives 77 / 10 = 7.
		return amount * (100 + GetPlayerStat(TagEnum.trade_decoy, s => s.healthBonusStat)) / 100;
	}

	public static SpellConfig GetByXml(BXmlNode node)
	{
		SpellConfig spellConfig = new SpellConfig();
		spellConfig.name = Util.BXmlTagEnumNoEdit(node, "name");
		// A spell node without popValue counts as 1 toward capacity.
		spellConfig.popValue = Util.BXmlInt(node, "popValue", 1);
		spellConfig.cooldown = Util.BXmlFloat(node, "cooldown", 0f);
		spellConfig.radius = Util.BXmlFloat(node, "radius", 0f);
		spellConfig.targetType = Util.BXmlTagEnum(node, "targetType", TagEnum.NULL);
		spellConfig.highlightType = Util.BXmlTagEnum(node, "highlightType", TagEnum.NULL);
		spellConfig.particleName = Util.BXmlTagEnum(node, "particleName", TagEnum.NULL);
		spellConfig.ammoParticleName = Util.BXmlTagEnum(node, "ammoParticleName", TagEnum.NULL);
		spellConfig.ammoRadius = Util.BXmlFloat(node, "ammoRadius", 0f);
		spellConfig.effectDelay = Util.BXmlDouble(node, "effectDelay", 0.0);
		// Unlike the other flags, this one defaults to true when absent.
		spellConfig.canTargetLocation = Util.BXmlBool(node, "canTargetLocation", true);
		spellConfig.needsValidTroopLocation = Util.BXmlBool(node, "needsValidTroopLocation", false);
		spellConfig.selfCast = Util.BXmlBool(node, "selfCast", false);
		spellConfig.recursiveCast = Util.BXmlBool(node, "recursiveCast", false);
		spellConfig.summonTroops = Util.BXmlBool(node, "summonTroops", false);
		spellConfig.combatTactic = Util.BXmlBool(node, "combatTactic", false);
		spellConfig.capExempt = Util.BXmlBool(node, "capExempt", false);
		spellConfig.strongholdSpell = Util.BXmlBool(node, "strongholdSpell", false);
		spellConfig.contributesThreat = Util.BXmlBool(node, "contributesThreat", false);
		spellConfig.forceNonInstant = Util.BXmlBool(node, "forceNonInstant", false);
		spellConfig.manualParticles = Util.BXmlBool(node, "manualParticles", false);
		spellConfig.screenShake = Util.BXmlBool(node, "screenShake", false);
		spellConfig.forwardAttackParticle = Util.BXmlTagEnum(node, "forwardAttackParticle", TagEnum.NULL);
		spellConfig.forwardAttackParticleHeightOffset = Util.BXmlFloat(node, "forwardAttackParticleHeightOffset", 0f);
		spellConfig.forwardAttackParticleOffsetX = Util.BXmlFloat(node, "forwardAttackParticleOffsetX", 0f);
		spellConfig.forwardAttackParticleOffsetY = Util.BXmlFloat(node, "forwardAttackParticleOffsetY", 0f);
		spellConfig.projectileAnimation = Util.BXmlTagEnum(node, "projectileAnimation", TagEnum.NULL);
		spellConfig.projectileAnimationHeightOffset = Util.BXmlFloat(node, "projectileAnimationHeightOffset", 0f);
		spellConfig.projectileOffsetX = Util.BXmlFloat(node, "projectileOffsetX", 0f);
		spellConfig.projectileOffsetY = Util.BXmlFloat(node, "projectileOffsetY", 0f);
		spellConfig.projectileHitAnimation = Util.BXmlTagEnum(node, "projectileHitAnimation", TagEnum.NULL);
		spellConfig.damageBonusStat = Util.BXmlTagEnum(node, "damageBonusStat", TagEnum.NULL);
		spellConfig.durationBonusStat = Util.BXmlTagEnum(node, "durationBonusStat", TagEnum.NULL);
		spellConfig.convertBonusStat = Util.BXmlTagEnum(node, "convertBonusStat", TagEnum.NULL);
		spellConfig.rallyBonusStat = Util.BXmlTagEnum(node, "rallyBonusStat", TagEnum.NULL);
		spellConfig.healthBonusStat = Util.BXmlTagEnum(node, "healthBonusStat", TagEnum.NULL);
		spellConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		spellConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		spellConfig.damageBonusDescID = Util.BXmlLocID(node, "damageBonusDesc", "damageBonusDescID");
		spellConfig.weaknessDescID = Util.BXmlLocID(node, "weaknessDesc", "weaknessDescID");
		spellConfig.levels = new List<SpellLevelConfig>();
		foreach (BXmlNode child in node.FindChildren("level"))
		{
			spellConfig.levels.Add(SpellLevelConfig.GetByXml(child));
		}
		// Sorted after all children are read, so level nodes may appear in any order in the data.
		spellConfig.levels.Sort((a, b) => a.level.CompareTo(b.level));
		return spellConfig;
	}
}
