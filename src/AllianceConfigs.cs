/*
 * Parses alliance level thresholds and alliance perks from XML nodes and answers lookups by level
 * over the parsed lists. Each config's static GetByXml builds its list from the matching child
 * elements in document order, handing each child to the item type's own GetByXml. Lookups then
 * scan those lists linearly, and the by-level lookups return a fresh default object rather than
 * null when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceLevel
{
	public int level;
	public int xpNeeded;
	
	public AllianceLevel()
	{
		
	}

	public static AllianceLevel GetByXml(BXmlNode node)
	{
		return new AllianceLevel
		{
			level = Util.BXmlInt(node, "level", 0),
			xpNeeded = Util.BXmlInt(node, "xpNeeded", 0)
		};
	}
}

public class AllianceLevelsConfig
{
	public List<AllianceLevel> levels;
	public int maxLevel;
	
	public AllianceLevelsConfig()
	{
		
	}
	
	public static AllianceLevelsConfig GetByXml(BXmlNode node) 
	{
		AllianceLevelsConfig result = new AllianceLevelsConfig();
		result.levels = new List<AllianceLevel>();
		foreach (BXmlNode child in node.FindChildren("allianceLevel")) 
		{
			result.levels.Add(AllianceLevel.GetByXml(child));
		}

		// maxLevel is the level of the last allianceLevel child in document order, not the largest
		// value, so at least one child is required; levels 1, 2, 5 listed in that order give 5.
		result.maxLevel = result.levels[result.levels.Count - 1].level;

		return result;
	}
	
	public AllianceLevel GetLevel(int level)
	{
		for (int i=0; i<levels.Count; ++i)
		{
			AllianceLevel _level = levels[i];
			
			if (_level.level == level)
			{
				return _level;
			}
		}
		// No match yields a level of 0 needing 0 XP, never null.
		return new AllianceLevel();
	}
}

public class AlliancePerkConfig
{
	public int level;
	public TagEnum effectKey;
	public int effectAmount;
	public Modifiers.EModCategory category;
	public string displayName;
	public string description;
	private LocID displayNameID;
	private LocID descriptionID;
	
	public AlliancePerkConfig()
	{

	}

	public static AlliancePerkConfig GetByXml(BXmlNode node)
	{
		return new AlliancePerkConfig
		{
			level           = Util.BXmlInt(node, "level", 0), 
			effectKey       = Util.BXmlTagEnumNoEdit(node, "effectKey"),
			effectAmount    = Util.BXmlInt(node, "effectAmount", 0),
			category        = ModifierDataConfig.StringToModCategory(Util.BXmlString(node, "category", "none")),
			displayName     = Util.BXmlString(node, "displayName", string.Empty),
			description     = Util.BXmlString(node, "description", string.Empty),
			displayNameID   = Util.BXmlLocID(node, "displayName", "displayNameID"), 
			descriptionID   = Util.BXmlLocID(node, "description", "descriptionID"),
		};
	}
	
	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}
	
	public string GetDescription()
	{
		return LocMgr.instance.Get(descriptionID);
	}
}

public class AlliancePerksConfig
{
	public List<AlliancePerkConfig> perks;
	
	public AlliancePerksConfig()
	{
		
	}
	
	public static AlliancePerksConfig GetByXml(BXmlNode node) 
	{
		AlliancePerksConfig result = new AlliancePerksConfig();
		result.perks = new List<AlliancePerkConfig>();
		foreach (BXmlNode child in node.FindChildren("alliancePerk")) 
		{
			result.perks.Add(AlliancePerkConfig.GetByXml(child));
		}
		
		return result;
	}
	
	public AlliancePerkConfig GetAlliancePerk(int level)
	{
		for (int i=0; i<perks.Count; ++i)
		{
			AlliancePerkConfig perk = perks[i];
			
			if (perk.level == level)
			{
				return perk;
			}
		}
		// The first perk with exactly this level wins; no match yields a new perk whose fields all
		// keep their defaults.
		return new AlliancePerkConfig();
	}
	
	public List<AlliancePerkConfig> GetActivePerks(int level)
	{
		List<AlliancePerkConfig> result = new List<AlliancePerkConfig>();
		for (int i=0; i<perks.Count; ++i)
		{
			AlliancePerkConfig perk = perks[i];

			// Collects every perk unlocked at or below the level, in config order; for perks at
			// levels 1, 3 and 6 and a level of 4, the result holds the first two.
			if (perk.level <= level)
			{
				result.Add(perk);
			}
		}
		return result;
	}
}
