/*
 * Reads one effect node of a spell level into fields. Most numbers default to 0 when absent, while
 * speedBonus and damageMultiplierAmount default to 1. Each troop child adds one entry to each of
 * four lists in step. So index i of the keys, nations, levels and amounts lists always describes
 * the same troop.
 */
using System.Collections.Generic;

/// <summary>
/// One effect of a spell level. type names what it does (damage, heal, summon, speed_boost,
/// convert, spell_marker, ...); amount, radius, duration and pulse are its size. A summon lists
/// the troops it calls (key, nation, level, amount), kept scrambled.
/// </summary>
public class SpellEffectConfig
{
	/// <summary>
	/// Shared by every effect and passed by ref to FuzzedInt.Create for each troop level and
	/// amount.
	/// </summary>
	public static FuzzingCoefficients spellEffectConfigCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 1797340237u,
		xor2 = 3405119863u
	};

	/// <summary>
	/// Compared as a plain string; SpellConfig.GetSummonTroopEffect matches exactly "summon".
	/// </summary>
	public string type;

	/// <summary>
	/// SpellConfig.GetTotalDecoyHealthAmountWithBonus adds this up over the effects whose
	/// markerType is trade_decoy.
	/// </summary>
	public int amount;

	public float radius;

	public int duration;

	public float pulse;

	public TagEnum targetType;

	public TagEnum markerType;

	public TagEnum troopType;

	public bool troopLevelIsSpellLevel;

	public float speedBonus;

	public float attackSpeedBonus;

	public float damageBonus;

	public float damageMultiplierAmount;

	public TagEnum damageMultiplierTarget;

	public bool skipInInfoWins;

	public List<TagEnum> summonedTroopKeys;

	public List<TagEnum> summonedTroopNations;

	public List<FuzzedInt> summonedTroopLevels;

	public List<FuzzedInt> summonedTroopAmounts;

	private string damageMultiplierDesc;

	/// <summary>
	/// The message id that describes the damage multiplier.
	/// </summary>
	public string GetDamageMultiplierDesc()
	{
		// Empty string when the node has no damageMultiplierDesc.
		return damageMultiplierDesc;
	}

	public static SpellEffectConfig GetByXml(BXmlNode node)
	{
		SpellEffectConfig spellEffectConfig = new SpellEffectConfig();
		spellEffectConfig.type = Util.BXmlString(node, "type", string.Empty);
		spellEffectConfig.amount = Util.BXmlInt(node, "amount", 0);
		spellEffectConfig.radius = Util.BXmlFloat(node, "radius", 0f);
		spellEffectConfig.duration = Util.BXmlInt(node, "duration", 0);
		spellEffectConfig.pulse = Util.BXmlFloat(node, "pulse", 0f);
		spellEffectConfig.targetType = Util.BXmlTagEnum(node, "targetType", TagEnum.NULL);
		spellEffectConfig.markerType = Util.BXmlTagEnum(node, "markerType", TagEnum.NULL);
		spellEffectConfig.troopType = Util.BXmlTagEnum(node, "troopType", TagEnum.NULL);
		spellEffectConfig.troopLevelIsSpellLevel = Util.BXmlBool(node, "troopLevelIsSpellLevel", false);
		// Defaults to 1, not 0 like the other bonuses.
		spellEffectConfig.speedBonus = Util.BXmlFloat(node, "speedBonus", 1f);
		spellEffectConfig.attackSpeedBonus = Util.BXmlFloat(node, "attackSpeedBonus", 0f);
		spellEffectConfig.damageBonus = Util.BXmlFloat(node, "damageBonus", 0f);
		// Also defaults to 1 when absent.
		spellEffectConfig.damageMultiplierAmount = Util.BXmlFloat(node, "damageMultiplierAmount", 1f);
		spellEffectConfig.damageMultiplierTarget = Util.BXmlTagEnum(node, "damageMultiplierTarget", TagEnum.NULL);
		spellEffectConfig.damageMultiplierDesc = Util.BXmlString(node, "damageMultiplierDesc", string.Empty);
		spellEffectConfig.skipInInfoWins = Util.BXmlBool(node, "skipInInfoWins", false);
		spellEffectConfig.summonedTroopKeys = new List<TagEnum>();
		spellEffectConfig.summonedTroopNations = new List<TagEnum>();
		spellEffectConfig.summonedTroopLevels = new List<FuzzedInt>();
		spellEffectConfig.summonedTroopAmounts = new List<FuzzedInt>();
		// The four lists are always filled together, one entry per troop child, so their counts
		// stay equal.
		foreach (BXmlNode child in node.FindChildren("troop"))
		{
			spellEffectConfig.summonedTroopKeys.Add(Util.BXmlTagEnumNoEdit(child, "key"));
			// A troop without a nation gets TagEnum.DEFAULT. A missing level reads as 1 and a
			// missing amount as 0.
			spellEffectConfig.summonedTroopNations.Add(Util.BXmlTagEnum(child, "nation", TagEnum.DEFAULT));
			spellEffectConfig.summonedTroopLevels.Add(FuzzedInt.Create(ref spellEffectConfigCoefficients, Util.BXmlInt(child, "level", 1)));
			spellEffectConfig.summonedTroopAmounts.Add(FuzzedInt.Create(ref spellEffectConfigCoefficients, Util.BXmlInt(child, "amount", 0)));
		}
		return spellEffectConfig;
	}
}
