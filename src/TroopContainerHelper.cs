/*
 * Tracks how many troops of each type one camp holds and reports that load against the camp's
 * capacity. Counts live in a dictionary keyed by type, where a missing type counts as zero.
 * AddTroop, RemoveTroop and RemoveAllTroops mark the shared troop manager dirty after each change,
 * and so does taking the camp out of the simulation. Population weights each count by its queue
 * cost. The info bar methods show population against today's capacity and today's capacity against
 * next level's. GetSaveObject and LoadObject save and load the counts through a dictionary keyed
 * by tag string.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The troops a camp holds, counted by type. The camp's room is its max TROOPS stat (AIR_TROOPS for
/// an air camp), and each troop takes its queue cost of it.
/// </summary>
public class TroopContainerHelper
{
	private EntityController ec;

	/// <summary>
	/// Count per troop type. RemoveTroop drops an entry instead of leaving a zero, so while changes
	/// go through AddTroop and RemoveTroop the keys are exactly the types held; LoadObject stores
	/// whatever counts the save holds.
	/// </summary>
	private Dictionary<TagEnum, int> m_troops = new Dictionary<TagEnum, int>();

	public TroopContainerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		// Empties the counts without marking the troop manager dirty, unlike RemoveAllTroops.
		m_troops.Clear();
	}

	public void OnRemovedFromSimulation()
	{
		Main.GetInstance().troopMgr.SetDirty();
	}

	private TagEnum CapStat()
	{
		return ec.HasTag(TagEnum.air_troop_camp) ? TagEnum.AIR_TROOPS : TagEnum.TROOPS;
	}

	public int GetTroopCapacity()
	{
		return ec.m_maxStats.Get(CapStat());
	}

	public int GetTroopCount(TagEnum type)
	{
		int count;
		return m_troops.TryGetValue(type, out count) ? count : 0;
	}

	public int GetTroopCount()
	{
		int total = 0;
		foreach (int count in m_troops.Values)
		{
			total += count;
		}
		return total;
	}

	public bool HasTroop(TagEnum type)
	{
		return GetTroopCount(type) > 0;
	}

	public List<TagEnum> GetTroopsByTagEnum()
	{
		return new List<TagEnum>(m_troops.Keys);
	}

	public int GetTroopPopulation()
	{
		int population = 0;
		foreach (KeyValuePair<TagEnum, int> pair in m_troops)
		{
			// Each type's count is weighted by its queue cost at the owning player's troop level,
			// read on every call: 3 troops of cost 2 and 1 of cost 5 give 3*2 + 1*5 = 11.
			population += TroopConfig.GetQueueCost(pair.Key, ec.pm.GetTroopLevel(pair.Key)) * pair.Value;
		}
		return population;
	}

	public void AddTroop(TagEnum type)
	{
		m_troops[type] = GetTroopCount(type) + 1;
		Main.GetInstance().troopMgr.SetDirty();
	}

	public void RemoveTroop(TagEnum type)
	{
		int count = GetTroopCount(type);
		// This branch also covers a type not held: Remove then does nothing, but the manager is
		// still marked dirty.
		if (count <= 1)
		{
			m_troops.Remove(type);
		}
		else
		{
			m_troops[type] = count - 1;
		}
		Main.GetInstance().troopMgr.SetDirty();
	}

	public void RemoveAllTroops()
	{
		m_troops.Clear();
		Main.GetInstance().troopMgr.SetDirty();
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = GetTroopPopulation();
		infoBarData.max = GetTroopCapacity();
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(infoBarData.max);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_capacity");
		infoBarData.spriteId = "icon_action_troops";
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int current = GetTroopCapacity();
		// The capacity stat from the camp's upgrade config one level up; with 20 now and 25 next
		// the bar shows a change of 5, and hideChange is 1 only when the two are equal.
		int next = UpgradeHelper.GetItemStatAtLevel(ec.c.upgradeHelperConfig, CapStat(), true, ec.GetLevel() + 1);
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = current;
		infoBarData.max = next;
		infoBarData.title = NumericFormatter.ToDelimitedString(current);
		infoBarData.changedAmount = NumericFormatter.ToDelimitedString(next - current);
		infoBarData.hideChange = (byte)(next == current ? 1 : 0);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_capacity");
		infoBarData.spriteId = "icon_action_troops";
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		foreach (KeyValuePair<TagEnum, int> pair in m_troops)
		{
			dictionary[Tag.GetStringFromTag(pair.Key)] = pair.Value;
		}
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		m_troops.Clear();
		// obj must be the Dictionary<string, object> that GetSaveObject builds; the counts already
		// held are dropped first, and each value goes through Convert.ToInt32, so a number saved
		// as another numeric type is still read.
		foreach (KeyValuePair<string, object> pair in obj as Dictionary<string, object>)
		{
			m_troops[Tag.GetTagFromString(pair.Key)] = Convert.ToInt32(pair.Value);
		}
	}
}
