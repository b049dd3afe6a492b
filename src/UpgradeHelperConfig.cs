using System.Collections.Generic;

/// <summary>
/// The upgrade levels of an entity, in order: upgradeConfigs[i] is level i, from level 0 (placed,
/// not built yet); upgradeConfigs[1] holds what building it costs and takes.
/// </summary>
public class UpgradeHelperConfig
{
	public List<UpgradeConfig> upgradeConfigs;

	public UpgradeHelperConfig(BXmlNode config)
	{
		upgradeConfigs = new List<UpgradeConfig>();
		foreach (BXmlNode child in config.FindChildren("upgrade"))
		{
			upgradeConfigs.Add(UpgradeConfig.GetFromXml(child));
		}
	}

	/// <summary>
	/// The non-persistent item amount of a tag that the levels up to upgradeConfigs[level] give,
	/// added up as the stats add up when leveling.
	/// </summary>
	public static int GetTotalAmountNonPersistentItemAtLevel(UpgradeHelperConfig config, TagEnum tag, int level)
	{
		int total = 0;
		if (config == null)
		{
			return total;
		}
		for (int i = 0; i <= level && i < config.upgradeConfigs.Count; i++)
		{
			foreach (DeltaConfig delta in config.upgradeConfigs[i].nonPersistentItemDeltas)
			{
				if (delta.tag == tag)
				{
					total += delta.GetAmount();
				}
			}
			foreach (DeltaConfig delta in config.upgradeConfigs[i].nonPersistentMaxtItemDeltas)
			{
				if (delta.tag == tag)
				{
					total += delta.GetAmount();
				}
			}
		}
		return total;
	}

	/// <summary>
	/// The lowest level of any entity whose upgrade unlocks the given type (a player delta on it or
	/// on its MAX_ cap); 0 when none does.
	/// </summary>
	public static int GetUpgradeLevelRequirement(TagEnum type)
	{
		int best = int.MaxValue;
		foreach (KeyValuePair<TagEnum, UpgradeHelperConfig> pair in UpgradeConfig.upgradeHelperConfigs)
		{
			List<UpgradeConfig> levels = pair.Value.upgradeConfigs;
			for (int i = 0; i < levels.Count; i++)
			{
				if (UnlocksType(levels[i], type))
				{
					best = System.Math.Min(best, levels[i].level);
					break;
				}
			}
		}
		return best == int.MaxValue ? 0 : best;
	}

	private static bool UnlocksType(UpgradeConfig upgradeConfig, TagEnum type)
	{
		foreach (DeltaConfig delta in upgradeConfig.nonPersistentPlayerDeltas)
		{
			if (delta.tag == type && delta.GetAmount() > 0)
			{
				return true;
			}
		}
		foreach (DeltaConfig delta in upgradeConfig.nonPersistentMaxPlayerDeltas)
		{
			if (delta.tag == type && delta.GetAmount() > 0)
			{
				return true;
			}
		}
		foreach (DeltaConfig delta in upgradeConfig.persistentPlayerDeltas)
		{
			if (delta.tag == type && delta.GetAmount() > 0)
			{
				return true;
			}
		}
		return false;
	}
}
