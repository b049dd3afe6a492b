/*
 * Reads an event general building's settings from its config node in one constructor pass: the
 * scalar fields first, then every bonus child into lists keyed by its type tag, then every
 * placements child into a list keyed by its level. The general type is read before the placements
 * because it is their fallback defender type.
 */
using System.Collections.Generic;

/// <summary>
/// An event building that sends out its general against attackers in range; the general's bonuses
/// are grouped by kind, and its placements by building level.
/// </summary>
public class EventGeneralBuildingHelperConfig
{
	public TagEnum generalType;

	public TagEnum targetType;

	public int aggroRange;

	public float initialDelay;

	public Dictionary<TagEnum, List<EventGeneralBonus>> eventGeneralBonuses;

	public Dictionary<int, List<EntityPlacementConfig>> placements;

	public EventGeneralBuildingHelperConfig(BXmlNode config)
	{
		generalType = Util.BXmlTagEnumNoEdit(config, "generalType");
		targetType = Util.BXmlTagEnum(config, "targetType", TagEnum.ground_unit);
		aggroRange = Util.BXmlInt(config, "aggroRange", 0);
		initialDelay = Util.BXmlFloat(config, "initialDelay", 0f);
		eventGeneralBonuses = new Dictionary<TagEnum, List<EventGeneralBonus>>();
		foreach (BXmlNode child in config.FindChildren("bonus"))
		{
			TagEnum type = Util.BXmlTagEnumNoEdit(child, "type");
			// Bonuses that share a type tag are appended to the same list, so a type can carry
			// several bonuses.
			if (!eventGeneralBonuses.ContainsKey(type))
			{
				eventGeneralBonuses[type] = new List<EventGeneralBonus>();
			}
			eventGeneralBonuses[type].Add(new EventGeneralBonus(child));
		}
		placements = new Dictionary<int, List<EntityPlacementConfig>>();
		foreach (BXmlNode child in config.FindChildren("placements"))
		{
			int level = Util.BXmlInt(child, "level", 0);
			// A fresh list is assigned, so a later placements node with the same level replaces
			// the earlier one's placements instead of adding to them.
			placements[level] = new List<EntityPlacementConfig>();
			foreach (BXmlNode child2 in child.FindChildren("placement"))
			{
				// A placement without defenderType places the general itself; missing offsets
				// default to 0.
				placements[level].Add(new EntityPlacementConfig(Util.BXmlTagEnum(child2, "defenderType", generalType), Util.BXmlFloat(child2, "xOffset", 0f), Util.BXmlFloat(child2, "yOffset", 0f), Util.BXmlFloat(child2, "zOffset", 0f)));
			}
		}
	}
}
