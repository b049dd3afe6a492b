/*
 * Reads the settings of an area damage pulse from one XML node. Each attribute the node lacks gets
 * a default. Each projectile child adds one entry that maps a level to a projectile type.
 */
using System.Collections.Generic;

/// <summary>
/// A defense that damages everything of its target type around it in pulses.
/// </summary>
public class DoDamageAoEHelperConfig
{
	public TagEnum targetType;

	public TagEnum aoeParticle;

	public string aoeTickParticle;

	public float arcAngle;

	public float pulseCooldown;

	public float pulseDuration;

	public float damageBonusAmount;

	public TagEnum damageBonusTarget;

	public int garrisonedLevel;

	public TagEnum garrisonedProjectile;

	public float garrisonedOffset;

	public Dictionary<int, TagEnum> projectilesByLevel;

	public DoDamageAoEHelperConfig(BXmlNode config)
	{
		// Without a targetType attribute the pulses aim at ground units.
		targetType = Util.BXmlTagEnum(config, "targetType", TagEnum.ground_unit);
		// The tag-valued settings default to NULL when absent, and the numbers default to 0,
		// except arcAngle, which defaults to 360.
		aoeParticle = Util.BXmlTagEnum(config, "aoeParticle", TagEnum.NULL);
		aoeTickParticle = Util.BXmlString(config, "aoeTickParticle", string.Empty);
		arcAngle = Util.BXmlFloat(config, "arcAngle", 360f);
		pulseCooldown = Util.BXmlFloat(config, "pulseCooldown", 0f);
		pulseDuration = Util.BXmlFloat(config, "pulseDuration", 0f);
		damageBonusAmount = Util.BXmlFloat(config, "damageBonusAmount", 0f);
		damageBonusTarget = Util.BXmlTagEnum(config, "damageBonusTarget", TagEnum.NULL);
		garrisonedLevel = Util.BXmlInt(config, "garrisonedLevel", 0);
		garrisonedProjectile = Util.BXmlTagEnum(config, "garrisonedProjectile", TagEnum.NULL);
		garrisonedOffset = Util.BXmlFloat(config, "garrisonedOffset", 0f);
		projectilesByLevel = new Dictionary<int, TagEnum>();
		foreach (BXmlNode child in config.FindChildren("projectile"))
		{
			// A projectile child without a level goes under level 0, and a later child with the
			// same level replaces the earlier one.
			projectilesByLevel[Util.BXmlInt(child, "level", 0)] = Util.BXmlTagEnumNoEdit(child, "type");
		}
	}
}
