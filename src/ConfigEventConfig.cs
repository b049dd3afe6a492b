/*
 * Turns configured show-me entries into concrete building targets, each with a target level and a
 * gem cost, and keeps one shared, sorted list of them across all config events. GetByXml and
 * GetManyByXml build configs from XML with only id and showMeItems filled. SetValidTargets then
 * fills validItems from live entities, inventory levels and current discounts. SetAllTargets runs
 * SetValidTargets on every config in Main.gameConfig.configEventConfigs and merges the results
 * into the static validTargets, so HasShowMe and validTargets reflect state only as of the last
 * such call. The other static helpers look up or remove configs in that same global list by id.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class ConfigEventConfig
{
    public string id;

    public List<ShowMeItem> showMeItems;

    /// <summary>
    /// Output of SetValidTargets, rebuilt from scratch on each call and empty until the first call.
    /// </summary>
    public List<ShowMeItem> validItems;

    public ConfigEventConfig()
    {
        id = string.Empty;
        showMeItems = new List<ShowMeItem>();
        validItems = new List<ShowMeItem>();
    }

    public void SetValidTargets()
    {
        // Cleared first so that repeated calls replace the previous targets instead of appending
        // to them.
        validItems.Clear();
        validItems.TrimExcess();

        foreach (var item in showMeItems)
        {
            if (item.tag == TagEnum.Zero)
            {
                continue;
            }

            // Only tags that count as a building or a non-store building go on; any other tag
            // yields no targets.
            if (!Util.IsBuilding(item.tag) && !Util.NonStoreBuilding(item.tag))
            {
                continue;
            }

            Dictionary<int, int> availableCosts;
            // availableCosts is keyed by target level and may already hold entries from inventory;
            // the checks below skip any level it already has, so an inventory entry wins over a
            // live entity or a new build at that level.
            Util.GetInventoryBuildingLevels(item.tag, item.levels, out availableCosts);

            var entitiesAll = Main.GetInstance().tagQuery.Get(item.tag);

            // check current levels
            foreach (var entity in entitiesAll)
            {
				if (entity.IsEventBuilding())
				{
					continue;
				}

                // The target level is one past the entity's reported level, so an entity reporting
                // 2 proposes level 3; since the dictionary holds one cost per level, when several
                // entities share a level only the first eligible one sets its cost.
                int curLevel = entity.GetLevel() + 1;
                if (
                    CheckLevel(item, curLevel) && 
                    !entity.IsUpgrading() && 
                    !entity.AtMaxUpgrades() &&
                    !availableCosts.ContainsKey(curLevel) &&
                    HasDiscount(entity, item.useAlternateResource)
                )
                {
                    int cost = entity.GetUpgradeAmount();
                    TagEnum costType = entity.GetUpgradeType();

                    // Costs are stored in gems so that items paid in different resources can be
                    // compared and sorted in SetAllTargets.
                    availableCosts.Add(curLevel, BuyoutCalculator.ConvertResourcesToGems(cost, costType));
                }
            }

            // check new levels
            if ((item.levels.Contains(1) || item.levels.Count < 1) && !availableCosts.ContainsKey(1))
            {
                if (HasDiscount(item.tag, 1, item.useAlternateResource))
                {
                    int curCount = entitiesAll.Count;
                    int maxCount = Main.GetInstance().pm.GetTotalMaxStat(item.tag);
                    
                    if (curCount < maxCount)
                    {
                        EntityConfig config = EntityConfig.Get(item.tag);
                        int cost = config.GetMarketCostAmount();
                        TagEnum costType = config.GetCostType();

                        availableCosts.Add(1, BuyoutCalculator.ConvertResourcesToGems(cost, costType));
                    }
                }
            }

            // Each level and cost pair becomes its own ShowMeItem copying tag, key and resource
            // flag, so one configured item can yield several targets.
            foreach (var available in availableCosts)
            {
                ShowMeItem value = new ShowMeItem();
                value.tag = item.tag;
                value.key = item.key;
                value.curLevel = available.Key;
                value.useAlternateResource = item.useAlternateResource;
                value.costAmount = available.Value;

                validItems.Add(value);
            }
        }
    }

    /// <summary>
    /// Counts as a discount when either the citizens consumed or the upgrade cost differ from the
    /// original values; the flag selects whether the primary or the alternate upgrade amount is
    /// compared.
    /// </summary>
    private static bool HasDiscount(EntityController ec, bool useAlternateResource)
    {
        bool hasLessCitizens = ec.NumCitizensConsumed() != ec.GetOriginalNumCitizens();
        bool hasCheaperResources = ec.GetOriginalCostAmount() != ec.GetUpgradeAmount();

        if (useAlternateResource)
        {
            hasCheaperResources = ec.GetOriginalAlternateUpgradeAmount() != ec.GetAlternateUpgradeAmount();
        }

		return hasLessCitizens || hasCheaperResources;
    }

    /// <summary>
    /// Same test for a level not yet built: compares the citizen counts from Util and the two
    /// GetUpgradeResourceAmount results for true and false; a tag with no EntityConfig never counts
    /// as discounted.
    /// </summary>
    private static bool HasDiscount(TagEnum tag, int level, bool useAlternateResource)
    {
		var config = EntityConfig.Get(tag);

		if (config != null)
		{
	        bool hasLessCitizens = Util.GetNumCitizensConsumed(tag, level) != Util.GetOriginalNumCitizens(tag, level);
	        bool hasCheaperResources = Util.GetUpgradeResourceAmount(level, config, Main.GetInstance().pm, true, useAlternateResource) != Util.GetUpgradeResourceAmount(level, config, Main.GetInstance().pm, false, useAlternateResource);

			return hasLessCitizens || hasCheaperResources;
		}

		return false;
    }

    public static List<ConfigEventConfig> GetManyByXml(BXmlNode node)
    {
        var configEvents = new List<ConfigEventConfig>();
        var collection = node.FindChildren("configEvent");
        foreach (BXmlNode item in collection)
        {
            configEvents.Add(GetByXml(item));
        }

        return configEvents;
    }

    /// <summary>
    /// id defaults to an empty string when absent, and validItems stays empty until SetValidTargets
    /// runs.
    /// </summary>
    public static ConfigEventConfig GetByXml(BXmlNode node)
    {
        var configEvent = new ConfigEventConfig();

        configEvent.id = Util.BXmlString(node, "id", string.Empty);

        BXmlNodeIterator entityNodes = node.FindChild("entities").FindChildren("entity");
        configEvent.showMeItems = ShowMeItem.GetManyByXml(entityNodes);

        return configEvent;
    }

    public static bool IsConfigEventActive(string configEventId)
    {
        if (string.IsNullOrEmpty(configEventId))
        {
            return true; // if not set, assume they are meant to be active
        }

        // Otherwise the event is active only if a config with this exact id is in the global list.
        foreach (var item in Main.gameConfig.configEventConfigs._foreach())
        {
            if (configEventId == item.id)
            {
                return true;
            }
        }

        return false;
    }

    public static void RemoveConfig(string configEventId)
    {
        if (string.IsNullOrEmpty(configEventId))
        {
            return;
        }

        // Only the first config with a matching id is removed; the break also ends the loop right
        // after RemoveAt shifts the later indexes.
        for (int i = 0; i < Main.gameConfig.configEventConfigs.Count; i++)
        {
            if (Main.gameConfig.configEventConfigs[i].id == configEventId)
            {
                Main.gameConfig.configEventConfigs.RemoveAt(i);
                break;
            }
        }
    }

    public static bool HasShowMe(string configEventId)
    {
        foreach (var item in Main.gameConfig.configEventConfigs._foreach())
        {
            if (item.id == configEventId)
            {
                // Reads validItems as last computed; the first config with this id decides, even
                // if later configs share it.
                return item.validItems.Count > 0;
            }
        }

        return false;
    }

	/// <summary>
	/// Shared, deduplicated targets of all configs, null until SetAllTargets first runs.
	/// </summary>
	public static List<ShowMeItem> validTargets;

	public static void SetAllTargets()
	{
		if (validTargets == null)
		{
			validTargets = new List<ShowMeItem>();
		}
		else
		{
			validTargets.Clear();
			validTargets.TrimExcess();
		}

		foreach (var item in Main.gameConfig.configEventConfigs._foreach())
        {
			item.SetValidTargets();
		}

		foreach (var item in Main.gameConfig.configEventConfigs._foreach())
        {
			foreach (var tag in item.validItems._foreach())
			{
				bool isDuplicate = false;

				foreach (var targetTag in validTargets._foreach())
				{
					// Duplicates are matched on key, resource flag and level only; tag and cost
					// are not compared, so the first config in list order keeps its entry.
					if (tag.key == targetTag.key && tag.useAlternateResource == targetTag.useAlternateResource && tag.curLevel == targetTag.curLevel)
					{
						isDuplicate = true;
						break;
					}
				}

				if (!isDuplicate)
				{
					validTargets.Add(tag);
				}
			}
		}

		// List.Sort is not stable, so a snapshot of insertion order breaks ties: costs 5, 10, 5
		// sort to 10, then the first 5, then the second 5, highest gem cost first.
		var originalOrder = new List<ShowMeItem>(validTargets);
		validTargets.Sort((x, y) => {
			int costCompare = y.costAmount.CompareTo(x.costAmount);

			if (costCompare == 0)
			{
				return originalOrder.IndexOf(x).CompareTo(originalOrder.IndexOf(y));
			}
			else
			{
				return costCompare;
			}
		});
	}

	// Checks if the current level is valid based on the available levels
	private bool CheckLevel(ShowMeItem item, int level)
	{
		if (item.levels.Count > 0)
		{
			return item.levels.Contains(level);
		}

		return true;
	}
}
