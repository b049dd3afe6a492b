/*
 * Describes one consumable parsed from XML: its tags, per-level amounts and sprites, level-ranged
 * costs, entity tag filters and localized texts. GetByXml fills every collection, so the level
 * accessors can index them directly. Those accessors fall back to the level 1 entry when a level
 * has no config, and the display texts format that level's amount through UIMarkup.GetTimeString.
 * Get finds a parsed consumable in Main.gameConfig.consumables by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConsumableConfig
{
	public TagEnum id;
	public List<TagEnum> types;
	public List<TagEnum> includes;
	public List<TagEnum> excludes;
	public TagEnum category;
	public Dictionary<int, int> levelAmounts;
	public Dictionary<int, string> levelSprites;
	public List<UpgradeManualCostConfig> costs;
	public int displayWeight;
	public string infoBarTitleId;
	private LocID titleID;
	private LocID descriptionID;

	public ConsumableConfig()
	{

	}

	public string displayName
	{
		get
		{
			return LocMgr.instance.Get(this.titleID);
		}
	}

	public string description
	{
		get
		{
			return LocMgr.instance.Get(this.descriptionID);
		}
	}
	
	/// <summary>
	/// Levels without a config child use level 1's amount, so a level 1 entry must exist whenever
	/// an unknown level can be asked for; with entries for 1 and 3, level 2 returns level 1's
	/// amount.
	/// </summary>
	public int GetLevelAmount(int level)
	{
		if (this.levelAmounts.ContainsKey(level))
		{
			return levelAmounts[level];
		}
		else
		{
			return levelAmounts[1];
		}
	}
	
	public string GetLevelSpriteName(int level)
	{
		if (this.levelSprites.ContainsKey(level))
		{
			return levelSprites[level];
		}
		else
		{
			return levelSprites[1];
		}
	}

	public string GetLevelDisplayName(int level)
	{
		if (this.levelAmounts.ContainsKey(level))
		{
			// The localized title is used as a format string, with the time string for this
			// level's amount filling {0}.
			return string.Format(this.displayName, UIMarkup.GetTimeString(levelAmounts[level], false));
		}
		else
		{
			return string.Format(this.displayName, UIMarkup.GetTimeString(levelAmounts[1], false));
		}
	}

	public string GetLevelDescription(int level)
	{
		if (this.levelAmounts.ContainsKey(level))
		{
			return string.Format(this.description, UIMarkup.GetTimeString(levelAmounts[level], false));
		}
		else
		{
			return string.Format(this.description, UIMarkup.GetTimeString(levelAmounts[1], false));
		}
	}
	
	public int GetCostForLevel(int level)
	{
		// Cost ranges are inclusive and checked in XML order, so the first range holding the level
		// wins; a range of 1 to 5 covers level 5.
		foreach (UpgradeManualCostConfig cost in costs)
		{
			if (level >= cost.minLevel && level <= cost.maxLevel)
			{
				return cost.amount;
			}
		}
		return 99999;
	}
	
	public bool IsEntityIncluded(EntityController ec)
	{
		// Excludes are checked first, so an entity carrying any excluded tag is rejected even if
		// it also carries an included tag; with includes A and B and excludes C, an entity tagged
		// A and C returns false.
		if (this.excludes != null && this.excludes.Count > 0)
		{
			foreach (TagEnum exclude in this.excludes)
			{
				if (ec.HasTag(exclude))
				{
					return false;
				}
			}
		}

		if (this.includes != null && this.includes.Count > 0)
		{
			foreach (TagEnum include in this.includes)
			{
				if (ec.HasTag(include))
				{
					return true;
				}
			}
			// A non-empty includes list needs at least one matching tag, while an empty one
			// accepts every entity that is not excluded.
			return false;
		}

		return true;
	}
	
	// accessors
	public static ConsumableConfig Get(TagEnum id)
	{
		foreach (ConsumableConfig cc in Main.gameConfig.consumables)
		{
			if (cc.id == id)
			{
				return cc;
			}
		}
		// An unknown id yields null, so callers must check the result.
		return null;
	}


    public static List<ConsumableConfig> GetManyByXml(BXmlNode node)
    {
        List<ConsumableConfig> myConsumables = new List<ConsumableConfig>();

        foreach (BXmlNode child in node.FindChildren("consumable"))
        {
            ConsumableConfig newConsumable = GetByXml(child);
            myConsumables.Add(newConsumable);
        }

        return myConsumables;
    }

    public static ConsumableConfig GetByXml(BXmlNode node) 
	{
		ConsumableConfig result = new ConsumableConfig();
		result.types = new List<TagEnum>();
		
		result.id = Util.BXmlTagEnum(node, "id", TagEnum.NULL);

		string typeString = Util.BXmlString(node, "type", string.Empty);
		// Type names are split on commas without trimming, so each piece reaches
		// Tag.GetTagFromString as written, spaces included.
		string[] types = typeString.Split(new char[]{','});
		foreach (string type in types)
		{
			result.types.Add(Tag.GetTagFromString(type));
		}
		result.category = Util.BXmlTagEnum(node, "category", TagEnum.NULL);
		
		result.levelAmounts = new Dictionary<int, int>();
		result.levelSprites = new Dictionary<int, string>();
		result.includes = new List<TagEnum>();
		result.excludes = new List<TagEnum>();
		result.costs = new List<UpgradeManualCostConfig>();
		result.displayWeight = Util.BXmlInt(node, "displayWeight", 0);
		result.infoBarTitleId = Util.BXmlString(node, "infoBarTitleId", string.Empty);


		foreach (BXmlNode child in node.FindChildren("config"))
		{
			int level = Util.BXmlInt(child, "level", 0);
			int amount = Util.BXmlInt(child, "amount", 0);
			string spriteName = Util.BXmlString(child, "spriteName", string.Empty);
			
			// Config children sharing a level overwrite earlier ones, both amount and sprite.
			result.levelAmounts[level] = amount;
			result.levelSprites[level] = spriteName;
		}
		
		foreach (BXmlNode child in node.FindChild("includes").FindChildren("tag"))
		{
			result.includes.Add(Util.BXmlTagEnum(child, "value", TagEnum.NULL));
		}

		foreach (BXmlNode child in node.FindChild("excludes").FindChildren("tag"))
		{
			result.excludes.Add(Util.BXmlTagEnum(child, "value", TagEnum.NULL));
		}

		foreach (BXmlNode child in node.FindChildren("cost"))
		{
			UpgradeManualCostConfig manualCost = UpgradeManualCostConfig.GetByXml(child);
			result.costs.Add(manualCost);
		}
				
		result.titleID = Util.BXmlLocID(node, "title", "titleID");
		result.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		
		return result;
	}
}
