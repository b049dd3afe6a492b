using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds an entity's level and its upgrade job. upgradeConfigs[i] describes level i: its cost to
/// reach, its build time and the stat deltas it adds, and the stats at a level are the sum of the
/// deltas of every entry up to it. A town hall's upgrade is the research into the next age: when
/// its time is up it waits for the player to tap, and AgeUp then raises the level.
/// </summary>
public class UpgradeHelper
{
	private EntityController ec;

	private int m_level;

	private bool m_upgrading;

	private double m_startTime;

	private double m_timeScale = 1.0;

	/// <summary>
	/// The level whose player deltas are currently added to the player, or -1 when none are.
	/// </summary>
	private int m_appliedPlayerLevel = -1;

	/// <summary>
	/// Set while a road network upgrade is being paid for; cleared once its rebate is given.
	/// </summary>
	public bool isRoadUpgrading;

	public UpgradeHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public UpgradeHelperConfig Config()
	{
		return ec.c.upgradeHelperConfig;
	}

	public void Reset()
	{
		m_level = 0;
		m_upgrading = false;
		m_startTime = 0;
		m_timeScale = 1.0;
		m_appliedPlayerLevel = -1;
		isRoadUpgrading = false;
	}

	public int GetLevel()
	{
		return m_level;
	}

	public void SetLevel(int level)
	{
		m_level = level;
	}

	/// <summary>
	/// The highest level the config describes; level 0 is the first entry.
	/// </summary>
	public int GetMaxUpgradeLevel()
	{
		return Config().upgradeConfigs.Count - 1;
	}

	public bool AtMaxUpgrades()
	{
		return m_level >= GetMaxUpgradeLevel();
	}

	private UpgradeConfig GetNextLevelConfig()
	{
		List<UpgradeConfig> configs = Config().upgradeConfigs;
		if (configs.Count == 0)
		{
			return null;
		}
		// Past the end of the table the last entry is used, as the show-me window does.
		return configs[Mathf.Min(m_level + 1, configs.Count - 1)];
	}

	public TagEnum GetUpgradeType(bool alternate = false)
	{
		UpgradeConfig next = GetNextLevelConfig();
		int index = alternate ? 1 : 0;
		if (next == null || next.persistentCostDeltas.Count <= index)
		{
			return TagEnum.NULL;
		}
		return next.persistentCostDeltas[index].tag;
	}

	public int GetUpgradeAmount(bool alternate = false)
	{
		UpgradeConfig next = GetNextLevelConfig();
		int index = alternate ? 1 : 0;
		if (next == null || next.persistentCostDeltas.Count <= index)
		{
			return 0;
		}
		return next.persistentCostDeltas[index].GetAmount();
	}

	/// <summary>
	/// Seconds the next upgrade takes.
	/// </summary>
	public double GetUpgradeTime()
	{
		UpgradeConfig next = GetNextLevelConfig();
		return next == null ? 0.0 : (double)next.time;
	}

	public void StartUpgrade()
	{
		m_upgrading = true;
		m_startTime = Main.getTime();
		m_timeScale = 1.0;
		UpgradeConfig next = GetNextLevelConfig();
		if (GlobalVars.TimeCitizenConfigEnabled && next != null)
		{
			m_timeScale = next.timeScale;
		}
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	public void CancelUpgrade()
	{
		if (!m_upgrading)
		{
			return;
		}
		m_upgrading = false;
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	public double GetJobTimeLeft()
	{
		if (!m_upgrading)
		{
			return 0;
		}
		return Math.Max(0.0, GetUpgradeTime() - (Main.getTime() - m_startTime) * m_timeScale);
	}

	public double GetJobStartTime()
	{
		return m_startTime;
	}

	/// <summary>
	/// True while the upgrade clock is still running; a finished town hall research that waits
	/// for its tap no longer counts.
	/// </summary>
	public bool IsUpgrading()
	{
		return m_upgrading && GetJobTimeLeft() > 0;
	}

	/// <summary>
	/// Moves the start back so that the job ends the given seconds sooner.
	/// </summary>
	public void SpeedUp(double seconds)
	{
		m_startTime -= seconds / m_timeScale;
	}

	public void FixedUpdate()
	{
		// Town halls wait for the tap (AgeUp); every other entity levels up as soon as time is up.
		if (m_upgrading && GetJobTimeLeft() <= 0 && !ec.HasTag(TagEnum.town_hall))
		{
			FinishUpgrade();
		}
	}

	private void FinishUpgrade()
	{
		m_upgrading = false;
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		ec.LevelUp();
		Main.GetInstance().UpdateEntity(ec);
	}

	public bool CanHarvest()
	{
		return m_upgrading && GetJobTimeLeft() <= 0;
	}

	public bool ShouldHarvestOnTap()
	{
		return CanHarvest();
	}

	/// <summary>
	/// Ends the town hall's finished research and raises it to the next age.
	/// </summary>
	public void AgeUp()
	{
		if (m_upgrading)
		{
			FinishUpgrade();
			ec.pm.attribs.attribs["AGE"] = ec.GetLevel().ToString();
		}
	}

	/// <summary>
	/// Raises the level by one and moves the item and player stats to the new level.
	/// </summary>
	public void LevelUp()
	{
		bool playerStatsApplied = m_appliedPlayerLevel >= 0;
		RemoveNonPersistentStats();
		m_level++;
		SetNonPersistentItemStats(m_level);
		if (playerStatsApplied)
		{
			AddNonPersistentStats();
		}
	}

	private static TagEnum StripMax(TagEnum tag)
	{
		return Tag.GetTagFromString(Tag.GetStringFromTag(tag).Replace("MAX_", ""));
	}

	/// <summary>
	/// Sets the entity's own stats to the totals of every entry up to the level: MAX_ deltas go to
	/// the max stats under the plain name, the rest to the stats.
	/// </summary>
	public void SetNonPersistentItemStats(int level)
	{
		Dictionary<TagEnum, int> totals = new Dictionary<TagEnum, int>();
		Dictionary<TagEnum, int> maxTotals = new Dictionary<TagEnum, int>();
		foreach (UpgradeConfig config in Config().upgradeConfigs)
		{
			if (config.level > level)
			{
				continue;
			}
			foreach (DeltaConfig delta in config.nonPersistentItemDeltas)
			{
				int amount;
				totals.TryGetValue(delta.tag, out amount);
				totals[delta.tag] = amount + delta.GetAmount();
			}
			foreach (DeltaConfig delta in config.nonPersistentMaxtItemDeltas)
			{
				TagEnum key = StripMax(delta.tag);
				int amount;
				maxTotals.TryGetValue(key, out amount);
				maxTotals[key] = amount + delta.GetAmount();
			}
		}
		foreach (KeyValuePair<TagEnum, int> pair in totals)
		{
			ec.m_stats.Set(pair.Key, pair.Value);
		}
		foreach (KeyValuePair<TagEnum, int> pair in maxTotals)
		{
			ec.m_maxStats.Set(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// The item stat total at a level as SetNonPersistentItemStats computes it; max picks the MAX_
	/// deltas, e.g. max with FOOD totals the MAX_FOOD deltas.
	/// </summary>
	public static int GetItemStatAtLevel(UpgradeHelperConfig config, TagEnum tag, bool max, int level)
	{
		int total = 0;
		foreach (UpgradeConfig upgradeConfig in config.upgradeConfigs)
		{
			if (upgradeConfig.level > level)
			{
				continue;
			}
			foreach (DeltaConfig delta in max ? upgradeConfig.nonPersistentMaxtItemDeltas : upgradeConfig.nonPersistentItemDeltas)
			{
				if ((max ? StripMax(delta.tag) : delta.tag) == tag)
				{
					total += delta.GetAmount();
				}
			}
		}
		return total;
	}

	private void ForEachPlayerDelta(Action<TagEnum, int> apply)
	{
		foreach (UpgradeConfig config in Config().upgradeConfigs)
		{
			if (config.level > m_level)
			{
				continue;
			}
			foreach (DeltaConfig delta in config.nonPersistentPlayerDeltas)
			{
				apply(delta.tag, delta.GetAmount());
			}
			foreach (DeltaConfig delta in config.nonPersistentMaxPlayerDeltas)
			{
				apply(delta.tag, delta.GetAmount());
			}
		}
	}

	/// <summary>
	/// Adds the player stats this entity gives at its level (storage caps, citizens, ...).
	/// </summary>
	public void AddNonPersistentStats()
	{
		if (m_appliedPlayerLevel >= 0)
		{
			return;
		}
		ForEachPlayerDelta(ec.pm.AddNonPersistent);
		m_appliedPlayerLevel = m_level;
	}

	public void RemoveNonPersistentStats()
	{
		if (m_appliedPlayerLevel < 0)
		{
			return;
		}
		int level = m_level;
		m_level = m_appliedPlayerLevel;
		ForEachPlayerDelta(ec.pm.SubtractNonPersistent);
		m_level = level;
		m_appliedPlayerLevel = -1;
	}

	public void OnAddedToSimulation()
	{
		SetNonPersistentItemStats(m_level);
		AddNonPersistentStats();
	}

	public void OnRemovedFromSimulation()
	{
		if (m_upgrading)
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
		RemoveNonPersistentStats();
	}

	/// <summary>
	/// The share of the build cost given back by the player's BUILDING_REBATE_AMOUNT percent. An
	/// upgrade reads the next level's cost, a placement the entity's cost; every copy placed in a
	/// row (numPreviousAdded) costs the same.
	/// </summary>
	public KeyValuePair<TagEnum, int> GetRebate(bool isUpgrade, int numPreviousAdded, bool useAlternateResource)
	{
		TagEnum costType;
		int cost;
		if (isUpgrade)
		{
			costType = GetUpgradeType(useAlternateResource);
			cost = GetUpgradeAmount(useAlternateResource);
		}
		else
		{
			costType = ec.GetCostType();
			cost = ec.GetCostAmount();
		}
		int percent = ec.pm.GetTotalStat(TagEnum.BUILDING_REBATE_AMOUNT);
		return new KeyValuePair<TagEnum, int>(costType, cost * percent / 100);
	}

	/// <summary>
	/// Gems are never given back, and nothing is given for an entity with no cost.
	/// </summary>
	public bool CanDoRebate()
	{
		KeyValuePair<TagEnum, int> rebate = GetRebate(true, 0, false);
		return rebate.Key != TagEnum.GEMS && rebate.Key != TagEnum.NULL && rebate.Value > 0;
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["level"] = m_level;
		dictionary["upgrading"] = m_upgrading;
		dictionary["startTime"] = m_startTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		dictionary["timeScale"] = m_timeScale.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		if (dictionary.ContainsKey("level"))
		{
			m_level = Convert.ToInt32(dictionary["level"]);
		}
		if (dictionary.ContainsKey("upgrading"))
		{
			m_upgrading = Convert.ToBoolean(dictionary["upgrading"]);
		}
		if (dictionary.ContainsKey("startTime"))
		{
			m_startTime = double.Parse(Convert.ToString(dictionary["startTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		}
		if (dictionary.ContainsKey("timeScale"))
		{
			m_timeScale = double.Parse(Convert.ToString(dictionary["timeScale"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
