/*
 * Tracks which resource types one entity's config says it stores and, during a battle, how much of
 * each can still be looted. The InitLootable calls set a running counter and an initial counter
 * per type. StealResource lowers the running counter together with the entity's stats. Reset
 * empties both maps so no counter carries into the next battle. The two Fill methods walk the
 * config's resource list and add one info-bar row per type: one for current storage, one for the
 * next level's capacity.
 */
using System.Collections.Generic;

/// <summary>
/// A storage for the resources listed in its config. The stored amounts are the entity's stats and
/// the capacities its max stats; in battle each type keeps a lootable counter set from the server.
/// </summary>
public class ResourceContainerHelper
{
	private EntityController ec;

	/// <summary>
	/// Running lootable amount per type; a type with no entry reads as 0.
	/// </summary>
	private Dictionary<TagEnum, int> m_lootable = new Dictionary<TagEnum, int>();

	/// <summary>
	/// Amount each type was given at InitLootable; StealResource never lowers it, so comparing the
	/// two maps gives how much was taken.
	/// </summary>
	private Dictionary<TagEnum, int> m_initialLootable = new Dictionary<TagEnum, int>();

	public ResourceContainerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public ResourceContainerHelperConfig Config()
	{
		return ec.c.resourceContainerHelperConfig;
	}

	public void Reset()
	{
		m_lootable.Clear();
		m_initialLootable.Clear();
	}

	public List<TagEnum> GetResourceTypes()
	{
		return Config().resources;
	}

	public bool HasResourceType(TagEnum type)
	{
		return Config().resources.Contains(type);
	}

	private void InitLootable(TagEnum type, int amount)
	{
		// A type missing from the config is only logged as an error; its amount is still stored.
		if (!HasResourceType(type))
		{
			DBG.Log("Resource mismatch", DBG.LogSeverity.ERROR);
		}
		m_lootable[type] = amount;
		m_initialLootable[type] = amount;
	}

	public void InitLootableFood(int amount)
	{
		InitLootable(TagEnum.FOOD, amount);
	}

	public void InitLootableGold(int amount)
	{
		InitLootable(TagEnum.GOLD, amount);
	}

	public void InitLootableOil(int amount)
	{
		InitLootable(TagEnum.OIL, amount);
	}

	public int GetAvailableBattleResources(TagEnum type)
	{
		int amount;
		return m_lootable.TryGetValue(type, out amount) ? amount : 0;
	}

	public int GetInitialBattleResourcesAvailable(TagEnum type)
	{
		int amount;
		return m_initialLootable.TryGetValue(type, out amount) ? amount : 0;
	}

	/// <summary>
	/// Takes loot out of both the stored amount and the battle counter.
	/// </summary>
	public void StealResource(TagEnum type, int amount)
	{
		// Only a type that was initialised has its counter lowered; the entity's stats are reduced
		// either way.
		if (m_lootable.ContainsKey(type))
		{
			m_lootable[type] -= amount;
		}
		ec.m_stats.Remove(type, amount);
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		foreach (TagEnum type in Config().resources)
		{
			InfoBarData infoBarData = new InfoBarData();
			infoBarData.current = ec.m_stats.Get(type);
			infoBarData.max = ec.m_maxStats.Get(type);
			infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(infoBarData.max);
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_storage_capacity");
			infoBarData.spriteId = "icon_action_" + type.ToString();
			infoBarDataList.Add(infoBarData);
		}
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int nextLevel = ec.GetLevel() + 1;
		foreach (TagEnum type in Config().resources)
		{
			int current = ec.m_maxStats.Get(type);
			// Example: max gold 5000 now and 7500 at the next level gives a row with current 5000,
			// max 7500 and a change of 2500; hideChange is 1 only when the two are equal.
			int next = UpgradeHelper.GetItemStatAtLevel(ec.c.upgradeHelperConfig, type, true, nextLevel);
			InfoBarData infoBarData = new InfoBarData();
			infoBarData.current = current;
			infoBarData.max = next;
			infoBarData.title = NumericFormatter.ToDelimitedString(current);
			infoBarData.changedAmount = NumericFormatter.ToDelimitedString(next - current);
			infoBarData.hideChange = (byte)(next == current ? 1 : 0);
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_storage_capacity");
			infoBarData.spriteId = "icon_action_storage_capacity";
			infoBarDataList.Add(infoBarData);
		}
	}
}
