/// <summary>
/// The stats of a troop at one level (for one nation, or the default). Every stat is an attribute
/// of the level's node, named as the field; a "dualAttack" child holds the stats of the troop's
/// second attack.
/// </summary>
public class TroopLevelConfig
{
	/// <summary>
	/// GetByXml sets this to 1 when the node has no level attribute.
	/// </summary>
	public int level;

	/// <summary>
	/// TagEnum.DEFAULT when the node names no nation.
	/// </summary>
	public TagEnum nation;

	/// <summary>
	/// Stays null unless the node has a dualAttack child. When that child exists, it is read by the
	/// same GetByXml, so every field gets its own default rather than the parent's value.
	/// </summary>
	public TroopLevelConfig dualAttack;

	/// <summary>
	/// GetByXml always creates this list, so it is empty rather than null when the node has no
	/// generalDefender children.
	/// </summary>
	public System.Collections.Generic.List<GeneralDefenderData> generalDefenders;

	/// <summary>
	/// Kept as a LocID and looked up through LocMgr each time GetDisplayName is called, rather than
	/// stored as text.
	/// </summary>
	private LocID displayNameID;

	private LocID attackNameID;

	/// <summary>
	/// Read from the dualAttackName attributes of this node, separately from the dualAttack child's
	/// own name IDs.
	/// </summary>
	private LocID dualAttackNameID;

	public bool animateEachBurstAttack;

	public float attackRadius;

	public float attackSpeed;

	public int bombingDistance;

	public int bombingRuns;

	public int buildingSuppression;

	/// <summary>
	/// One of the few stats read as a double; buildTime and researchTime are the others, and the
	/// rest of the numeric stats are float or int.
	/// </summary>
	public double buildingSuppressionDuration;

	public float burstAttackCooldown;

	public bool canTargetAirHoverUnits;

	public int castOnAttackCount;

	public TagEnum castOnAttackForwardAttackParticle;

	public float castOnAttackForwardAttackParticleHeightOffset;

	public TagEnum castOnAttackProjectileAnimation;

	public TagEnum castOnDeathSpell;

	public int castOnDeathSpellLevel;

	public TagEnum castSpell;

	public float damageBonusModifier;

	public TagEnum damageBonusTarget;

	public float damageDelay;

	public int deployScanRadius;

	public int deployedUnitLevel;

	public TagEnum deployedUnitName;

	public float disarmDelay;

	public bool doesKnockback;

	public bool doesMeleeBuildings;

	public float enrageBoostAttackSpeed;

	public float enrageBoostDamage;

	public float enrageDuration;

	public float enrageTargetHealthPercent;

	public float flightSpeed;

	public TagEnum forwardAttackParticle;

	public float forwardAttackParticleOffset;

	public bool isConeAttack;

	public bool isHybrid;

	public bool isMeleeAndRanged;

	public bool isMeleeRangeDescription;

	public bool isMeleeUnit;

	public bool isTankGeneral;

	public float lockdownDelay;

	public float lockdownDuration;

	public float maxHeight;

	public int maxNumUnitsDeployed;

	public float meleeAttackRadius;

	public float meleeAttackSpeed;

	public float meleeFlatDamageModifier;

	public float minHeight;

	public float minRange;

	public int multiAttackCount;

	public float multiAttackDelay;

	public float multiAttackRadius;

	public int numberOfBurstAttacks;

	public int burstOnAttackCount;

	public int persistentAttackRadius;

	public float preferredDamageBonusModifierOnDefense;

	public TagEnum preferredTarget;

	public float preferredTargetAttackRange;

	public TagEnum preferredTargetOnDefense;

	public TagEnum projectileAnimation;

	public float projectileAnimationHeightOffset;

	public TagEnum projectileHitAnimation;

	public float rangedAttackRadius;

	public float rangedAttackSpeed;

	public TagEnum rangedAttackTarget;

	public float rangedFlatDamageModifier;

	public int spellLevel;

	public float splashRadius;

	public int strafingDistance;

	public int strafingRuns;

	public TagEnum superPreferredTarget;

	public float superPreferredTargetAttackRange;

	public float suppressionDamage;

	public float suppressionDuration;

	public float suppressionSpeed;

	public float turningSpeed;

	public TagEnum additionalInfoWin;

	public int buildCostAmount;

	public TagEnum buildCostType;

	public double buildTime;

	public int researchCostAmount;

	/// <summary>
	/// Read from its own attribute, separately from researchCostAmount; nothing in GetByXml links
	/// the two values.
	/// </summary>
	public int originalResearchCostAmount;

	public TagEnum researchCostType;

	public double researchTime;

	public float damage;

	public int maxHealth;

	public float moveSpeed;

	public float defenseMoveSpeedMultiplier;

	public TagEnum dualAttackType;

	public TagEnum dualTargetOnly;

	public bool hasCastOnAttackVariants;

	public float infoWinDpsMultiply;

	public int numUnitsDeployedPerUse;

	/// <summary>
	/// A plain string that is null when the attribute is missing; it is not a LocID like the name
	/// fields.
	/// </summary>
	public string onDeathInfoWin;

	public int popValue;

	public int mercValue;

	public int threatValue;

	public bool stealth;

	public int deployCountUndetectable;

	public TagEnum troopAuraTargetsOnOffense;

	public TagEnum troopAuraTargetsOnDefense;

	public float auraRadius;

	public float auraDelay;

	public float auraDuration;

	public float auraHealAmountFlat;

	public float auraBuffAmountPercentage;

	public TagEnum auraEffectType;

	/// <summary>
	/// A plain string, null when absent, unlike auraEffectType, which is a TagEnum.
	/// </summary>
	public string auraParticleType;

	public float firstDeployInSeconds;

	public float deployCooldownInSeconds;

	public int flatDamageBonus;

	public int flatHPBonus;

	public string GetDisplayName()
	{
		// Returns whatever LocMgr gives for the stored ID. The ID comes from the displayName
		// attribute pair read in GetByXml.
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetAttackName()
	{
		return LocMgr.instance.Get(attackNameID);
	}

	public string GetDualAttackName()
	{
		return LocMgr.instance.Get(dualAttackNameID);
	}

	/// <summary>
	/// Builds a level from one node. Each field is set from the attribute with the same name, or
	/// from a default when that attribute is missing. Most numbers default to 0, most tags to
	/// TagEnum.NULL and the strings to null. The exceptions are set out at their lines below.
	/// Nothing is kept from another level, so a level node must list every stat it uses.
	/// </summary>
	public static TroopLevelConfig GetByXml(BXmlNode node)
	{
		TroopLevelConfig levelConfig = new TroopLevelConfig();
		levelConfig.level = Util.BXmlInt(node, "level", 1);
		levelConfig.nation = Util.BXmlTagEnum(node, "nation", TagEnum.DEFAULT);
		// Util.BXmlLocID is given two attribute names, displayName and displayNameID, and returns
		// one LocID; the same pattern is used for the attack and dual-attack names.
		levelConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		levelConfig.attackNameID = Util.BXmlLocID(node, "attackName", "attackNameID");
		levelConfig.dualAttackNameID = Util.BXmlLocID(node, "dualAttackName", "dualAttackNameID");
		levelConfig.animateEachBurstAttack = Util.BXmlBool(node, "animateEachBurstAttack", false);
		levelConfig.attackRadius = Util.BXmlFloat(node, "attackRadius", 0f);
		// Defaults to 1, not 0, so a node without attackSpeed still has a nonzero value.
		levelConfig.attackSpeed = Util.BXmlFloat(node, "attackSpeed", 1f);
		levelConfig.bombingDistance = Util.BXmlInt(node, "bombingDistance", 0);
		levelConfig.bombingRuns = Util.BXmlInt(node, "bombingRuns", 0);
		levelConfig.buildingSuppression = Util.BXmlInt(node, "buildingSuppression", 0);
		levelConfig.buildingSuppressionDuration = Util.BXmlDouble(node, "buildingSuppressionDuration", 0.0);
		levelConfig.burstAttackCooldown = Util.BXmlFloat(node, "burstAttackCooldown", 0f);
		levelConfig.canTargetAirHoverUnits = Util.BXmlBool(node, "canTargetAirHoverUnits", false);
		levelConfig.castOnAttackCount = Util.BXmlInt(node, "castOnAttackCount", 0);
		levelConfig.castOnAttackForwardAttackParticle = Util.BXmlTagEnum(node, "castOnAttackForwardAttackParticle", TagEnum.NULL);
		levelConfig.castOnAttackForwardAttackParticleHeightOffset = Util.BXmlFloat(node, "castOnAttackForwardAttackParticleHeightOffset", 0f);
		levelConfig.castOnAttackProjectileAnimation = Util.BXmlTagEnum(node, "castOnAttackProjectileAnimation", TagEnum.NULL);
		levelConfig.castOnDeathSpell = Util.BXmlTagEnum(node, "castOnDeathSpell", TagEnum.NULL);
		levelConfig.castOnDeathSpellLevel = Util.BXmlInt(node, "castOnDeathSpellLevel", 0);
		levelConfig.castSpell = Util.BXmlTagEnum(node, "castSpell", TagEnum.NULL);
		// Defaults to 1 like attackSpeed, as does preferredDamageBonusModifierOnDefense below.
		levelConfig.damageBonusModifier = Util.BXmlFloat(node, "damageBonusModifier", 1f);
		levelConfig.damageBonusTarget = Util.BXmlTagEnum(node, "damageBonusTarget", TagEnum.NULL);
		levelConfig.damageDelay = Util.BXmlFloat(node, "damageDelay", 0f);
		levelConfig.deployScanRadius = Util.BXmlInt(node, "deployScanRadius", 0);
		levelConfig.deployedUnitLevel = Util.BXmlInt(node, "deployedUnitLevel", 0);
		levelConfig.deployedUnitName = Util.BXmlTagEnum(node, "deployedUnitName", TagEnum.NULL);
		levelConfig.disarmDelay = Util.BXmlFloat(node, "disarmDelay", 0f);
		levelConfig.doesKnockback = Util.BXmlBool(node, "doesKnockback", false);
		levelConfig.doesMeleeBuildings = Util.BXmlBool(node, "doesMeleeBuildings", false);
		levelConfig.enrageBoostAttackSpeed = Util.BXmlFloat(node, "enrageBoostAttackSpeed", 0f);
		levelConfig.enrageBoostDamage = Util.BXmlFloat(node, "enrageBoostDamage", 0f);
		levelConfig.enrageDuration = Util.BXmlFloat(node, "enrageDuration", 0f);
		levelConfig.enrageTargetHealthPercent = Util.BXmlFloat(node, "enrageTargetHealthPercent", 0f);
		levelConfig.flightSpeed = Util.BXmlFloat(node, "flightSpeed", 0f);
		levelConfig.forwardAttackParticle = Util.BXmlTagEnum(node, "forwardAttackParticle", TagEnum.NULL);
		levelConfig.forwardAttackParticleOffset = Util.BXmlFloat(node, "forwardAttackParticleOffset", 0f);
		levelConfig.isConeAttack = Util.BXmlBool(node, "isConeAttack", false);
		levelConfig.isHybrid = Util.BXmlBool(node, "isHybrid", false);
		levelConfig.isMeleeAndRanged = Util.BXmlBool(node, "isMeleeAndRanged", false);
		levelConfig.isMeleeRangeDescription = Util.BXmlBool(node, "isMeleeRangeDescription", false);
		levelConfig.isMeleeUnit = Util.BXmlBool(node, "isMeleeUnit", false);
		levelConfig.isTankGeneral = Util.BXmlBool(node, "isTankGeneral", false);
		levelConfig.lockdownDelay = Util.BXmlFloat(node, "lockdownDelay", 0f);
		levelConfig.lockdownDuration = Util.BXmlFloat(node, "lockdownDuration", 0f);
		levelConfig.maxHeight = Util.BXmlFloat(node, "maxHeight", 0f);
		levelConfig.maxNumUnitsDeployed = Util.BXmlInt(node, "maxNumUnitsDeployed", 0);
		levelConfig.meleeAttackRadius = Util.BXmlFloat(node, "meleeAttackRadius", 0f);
		levelConfig.meleeAttackSpeed = Util.BXmlFloat(node, "meleeAttackSpeed", 0f);
		levelConfig.meleeFlatDamageModifier = Util.BXmlFloat(node, "meleeFlatDamageModifier", 0f);
		levelConfig.minHeight = Util.BXmlFloat(node, "minHeight", 0f);
		levelConfig.minRange = Util.BXmlFloat(node, "minRange", 0f);
		levelConfig.multiAttackCount = Util.BXmlInt(node, "multiAttackCount", 0);
		levelConfig.multiAttackDelay = Util.BXmlFloat(node, "multiAttackDelay", 0f);
		levelConfig.multiAttackRadius = Util.BXmlFloat(node, "multiAttackRadius", 0f);
		levelConfig.numberOfBurstAttacks = Util.BXmlInt(node, "numberOfBurstAttacks", 0);
		levelConfig.burstOnAttackCount = Util.BXmlInt(node, "burstOnAttackCount", 0);
		levelConfig.persistentAttackRadius = Util.BXmlInt(node, "persistentAttackRadius", 0);
		levelConfig.preferredDamageBonusModifierOnDefense = Util.BXmlFloat(node, "preferredDamageBonusModifierOnDefense", 1f);
		levelConfig.preferredTarget = Util.BXmlTagEnum(node, "preferredTarget", TagEnum.NULL);
		levelConfig.preferredTargetAttackRange = Util.BXmlFloat(node, "preferredTargetAttackRange", 0f);
		levelConfig.preferredTargetOnDefense = Util.BXmlTagEnum(node, "preferredTargetOnDefense", TagEnum.NULL);
		levelConfig.projectileAnimation = Util.BXmlTagEnum(node, "projectileAnimation", TagEnum.NULL);
		levelConfig.projectileAnimationHeightOffset = Util.BXmlFloat(node, "projectileAnimationHeightOffset", 0f);
		levelConfig.projectileHitAnimation = Util.BXmlTagEnum(node, "projectileHitAnimation", TagEnum.NULL);
		levelConfig.rangedAttackRadius = Util.BXmlFloat(node, "rangedAttackRadius", 0f);
		levelConfig.rangedAttackSpeed = Util.BXmlFloat(node, "rangedAttackSpeed", 0f);
		levelConfig.rangedAttackTarget = Util.BXmlTagEnum(node, "rangedAttackTarget", TagEnum.NULL);
		levelConfig.rangedFlatDamageModifier = Util.BXmlFloat(node, "rangedFlatDamageModifier", 0f);
		levelConfig.spellLevel = Util.BXmlInt(node, "spellLevel", 0);
		levelConfig.splashRadius = Util.BXmlFloat(node, "splashRadius", 0f);
		levelConfig.strafingDistance = Util.BXmlInt(node, "strafingDistance", 0);
		levelConfig.strafingRuns = Util.BXmlInt(node, "strafingRuns", 0);
		levelConfig.superPreferredTarget = Util.BXmlTagEnum(node, "superPreferredTarget", TagEnum.NULL);
		levelConfig.superPreferredTargetAttackRange = Util.BXmlFloat(node, "superPreferredTargetAttackRange", 0f);
		levelConfig.suppressionDamage = Util.BXmlFloat(node, "suppressionDamage", 0f);
		levelConfig.suppressionDuration = Util.BXmlFloat(node, "suppressionDuration", 0f);
		levelConfig.suppressionSpeed = Util.BXmlFloat(node, "suppressionSpeed", 0f);
		levelConfig.turningSpeed = Util.BXmlFloat(node, "turningSpeed", 0f);
		levelConfig.additionalInfoWin = Util.BXmlTagEnum(node, "additionalInfoWin", TagEnum.NULL);
		levelConfig.buildCostAmount = Util.BXmlInt(node, "buildCostAmount", 0);
		// A level that gives buildCostAmount but no buildCostType is costed in TagEnum.FOOD;
		// researchCostType has the same default.
		levelConfig.buildCostType = Util.BXmlTagEnum(node, "buildCostType", TagEnum.FOOD);
		// Read as a double with a default of 0.0, so a level without buildTime has zero build
		// time.
		levelConfig.buildTime = Util.BXmlDouble(node, "buildTime", 0.0);
		levelConfig.researchCostAmount = Util.BXmlInt(node, "researchCostAmount", 0);
		levelConfig.originalResearchCostAmount = Util.BXmlInt(node, "originalResearchCostAmount", 0);
		levelConfig.researchCostType = Util.BXmlTagEnum(node, "researchCostType", TagEnum.FOOD);
		levelConfig.researchTime = Util.BXmlDouble(node, "researchTime", 0.0);
		levelConfig.damage = Util.BXmlFloat(node, "damage", 0f);
		levelConfig.maxHealth = Util.BXmlInt(node, "maxHealth", 0);
		// moveSpeed, defenseMoveSpeedMultiplier and infoWinDpsMultiply all default to 1.
		levelConfig.moveSpeed = Util.BXmlFloat(node, "moveSpeed", 1f);
		levelConfig.defenseMoveSpeedMultiplier = Util.BXmlFloat(node, "defenseMoveSpeedMultiplier", 1f);
		levelConfig.dualAttackType = Util.BXmlTagEnum(node, "dualAttackType", TagEnum.NULL);
		levelConfig.dualTargetOnly = Util.BXmlTagEnum(node, "dualTargetOnly", TagEnum.NULL);
		levelConfig.hasCastOnAttackVariants = Util.BXmlBool(node, "hasCastOnAttackVariants", false);
		levelConfig.infoWinDpsMultiply = Util.BXmlFloat(node, "infoWinDpsMultiply", 1f);
		levelConfig.numUnitsDeployedPerUse = Util.BXmlInt(node, "numUnitsDeployedPerUse", 0);
		levelConfig.onDeathInfoWin = Util.BXmlString(node, "onDeathInfoWin", null);
		// Defaults to 1, while mercValue and threatValue default to 0.
		levelConfig.popValue = Util.BXmlInt(node, "popValue", 1);
		levelConfig.mercValue = Util.BXmlInt(node, "mercValue", 0);
		levelConfig.threatValue = Util.BXmlInt(node, "threatValue", 0);
		levelConfig.stealth = Util.BXmlBool(node, "stealth", false);
		levelConfig.deployCountUndetectable = Util.BXmlInt(node, "deployCountUndetectable", 0);
		levelConfig.troopAuraTargetsOnOffense = Util.BXmlTagEnum(node, "troopAuraTargetsOnOffense", TagEnum.NULL);
		levelConfig.troopAuraTargetsOnDefense = Util.BXmlTagEnum(node, "troopAuraTargetsOnDefense", TagEnum.NULL);
		levelConfig.auraRadius = Util.BXmlFloat(node, "auraRadius", 0f);
		levelConfig.auraDelay = Util.BXmlFloat(node, "auraDelay", 0f);
		levelConfig.auraDuration = Util.BXmlFloat(node, "auraDuration", 0f);
		levelConfig.auraHealAmountFlat = Util.BXmlFloat(node, "auraHealAmountFlat", 0f);
		levelConfig.auraBuffAmountPercentage = Util.BXmlFloat(node, "auraBuffAmountPercentage", 0f);
		// The default is TagEnum.troop_aura_type_none, not TagEnum.NULL as for the other tag
		// fields.
		levelConfig.auraEffectType = Util.BXmlTagEnum(node, "auraEffectType", TagEnum.troop_aura_type_none);
		levelConfig.auraParticleType = Util.BXmlString(node, "auraParticleType", null);
		levelConfig.firstDeployInSeconds = Util.BXmlFloat(node, "firstDeployInSeconds", 0f);
		levelConfig.deployCooldownInSeconds = Util.BXmlFloat(node, "deployCooldownInSeconds", 0f);
		levelConfig.flatDamageBonus = Util.BXmlInt(node, "flatDamageBonus", 0);
		levelConfig.flatHPBonus = Util.BXmlInt(node, "flatHPBonus", 0);
		// Created before the loop, so a level always ends up with a list, which may be empty.
		levelConfig.generalDefenders = new System.Collections.Generic.List<GeneralDefenderData>();
		foreach (BXmlNode child in node.FindChildren("generalDefender"))
		{
			GeneralDefenderData data = new GeneralDefenderData();
			// The defender type is read with Util.BXmlTagEnumNoEdit and no default value, unlike
			// the other child attributes.
			data.type = Util.BXmlTagEnumNoEdit(child, "type");
			// Each defender defaults to level 1 and amount 0. The upgraded fields default to
			// TagEnum.NULL and 0.
			data.level = Util.BXmlInt(child, "level", 1);
			data.amount = Util.BXmlInt(child, "amount", 0);
			data.upgradedType = Util.BXmlTagEnum(child, "upgradedType", TagEnum.NULL);
			data.upgradedLevel = Util.BXmlInt(child, "upgradedLevel", 0);
			data.upgradedAmount = Util.BXmlInt(child, "upgradedAmount", 0);
			levelConfig.generalDefenders.Add(data);
		}
		// FindChild returns a node whose IsValid is false when there is no dualAttack child;
		// dualAttack is then left null.
		BXmlNode dualAttackNode = node.FindChild("dualAttack");
		if (dualAttackNode.IsValid)
		{
			// The recursive call parses the child in full, so a dualAttack can hold its own
			// generalDefender list and its own dualAttack child.
			levelConfig.dualAttack = GetByXml(dualAttackNode);
		}
		return levelConfig;
	}
}
