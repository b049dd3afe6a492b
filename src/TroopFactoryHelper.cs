using System;
using System.Collections.Generic;

/// <summary>
/// A barracks' (or a castle's) training queue. Troops are queued by type in order; the front troop
/// trains for its build time and then goes to the factory itself if it is a camp with room, else to
/// the first camp of the factory's kind with room; a trained general joins the castle's active
/// generals. While no camp has room the front troop waits, and its remaining time runs below zero
/// ("stopped").
/// </summary>
public class TroopFactoryHelper
{
	private EntityController ec;

	private List<KeyValuePair<TagEnum, int>> m_queue = new List<KeyValuePair<TagEnum, int>>();

	private double m_frontStartTime;

	private bool m_waitingForRoom;

	public TroopFactoryHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public TroopFactoryHelperConfig Config()
	{
		return ec.c.troopFactoryHelperConfig;
	}

	public void Reset()
	{
		m_queue.Clear();
		m_frontStartTime = 0;
		m_waitingForRoom = false;
	}

	/// <summary>
	/// TROOPS for ground barracks, AIR_TROOPS for air factories.
	/// </summary>
	public TagEnum CapStat()
	{
		return Config().capStat;
	}

	public List<TagEnum> GetTroopTypes()
	{
		return Config().troopTypes;
	}

	private static int GetQueueCost(TagEnum type)
	{
		return TroopConfig.GetQueueCost(type, Main.GetInstance().pm.GetTroopLevel(type));
	}

	public void EnqueueTroop(TagEnum type)
	{
		TroopAvailabilityCheck(type);
		if (m_queue.Count == 0)
		{
			m_frontStartTime = Main.getTime();
		}
		int last = m_queue.Count - 1;
		if (last >= 0 && m_queue[last].Key == type)
		{
			m_queue[last] = new KeyValuePair<TagEnum, int>(type, m_queue[last].Value + 1);
		}
		else
		{
			m_queue.Add(new KeyValuePair<TagEnum, int>(type, 1));
		}
		Main.GetInstance().UpdateEntity(ec);
	}

	private void TroopAvailabilityCheck(TagEnum type)
	{
		if (!Config().troopTypes.Contains(type))
		{
			DBG.Log("Troop " + type + " is not trained by " + ec.entityId, DBG.LogSeverity.WARN);
		}
	}

	/// <summary>
	/// Takes the last queued troop of the type off the queue and gives back its training cost.
	/// </summary>
	public void DequeueTroop(TagEnum type)
	{
		for (int i = m_queue.Count - 1; i >= 0; i--)
		{
			if (m_queue[i].Key != type)
			{
				continue;
			}
			if (m_queue[i].Value > 1)
			{
				m_queue[i] = new KeyValuePair<TagEnum, int>(type, m_queue[i].Value - 1);
			}
			else
			{
				m_queue.RemoveAt(i);
				if (i == 0)
				{
					m_frontStartTime = Main.getTime();
				}
			}
			Refund(type, 1);
			Main.GetInstance().UpdateEntity(ec);
			return;
		}
	}

	private void Refund(TagEnum type, int count)
	{
		int level = ec.pm.GetTroopLevel(type);
		ec.pm.SimAdd(TroopConfig.GetBuildCostType(type, level), TroopConfig.GetBuildCostAmount(type, level) * count);
	}

	/// <summary>
	/// An event building that leaves the map gives back the cost of everything still queued.
	/// </summary>
	public void RefundEventTroops()
	{
		foreach (KeyValuePair<TagEnum, int> entry in m_queue)
		{
			Refund(entry.Key, entry.Value);
		}
		m_queue.Clear();
		Main.GetInstance().SavePlayerState();
	}

	public List<TroopBucket> GetTroopBuckets()
	{
		List<TroopBucket> buckets = new List<TroopBucket>(m_queue.Count);
		foreach (KeyValuePair<TagEnum, int> entry in m_queue)
		{
			buckets.Add(new TroopBucket(entry.Key, entry.Value));
		}
		return buckets;
	}

	public int GetEnqueuedTroopPopulation()
	{
		int population = 0;
		foreach (KeyValuePair<TagEnum, int> entry in m_queue)
		{
			population += GetQueueCost(entry.Key) * entry.Value;
		}
		return population;
	}

	/// <summary>
	/// The build time of the front troop.
	/// </summary>
	public double GetQueueTime()
	{
		if (m_queue.Count == 0)
		{
			return 0;
		}
		TagEnum type = m_queue[0].Key;
		return TroopConfig.GetBuildTime(type, ec.pm.GetTroopLevel(type));
	}

	public double GetRemainingTimeInQueue()
	{
		if (m_queue.Count == 0)
		{
			return 0;
		}
		return GetQueueTime() - (Main.getTime() - m_frontStartTime);
	}

	/// <summary>
	/// The build time of every queued troop added up, the front one counted whole.
	/// </summary>
	public double GetRemainingTimeInQueues()
	{
		double total = 0;
		foreach (KeyValuePair<TagEnum, int> entry in m_queue)
		{
			total += TroopConfig.GetBuildTime(entry.Key, ec.pm.GetTroopLevel(entry.Key)) * entry.Value;
		}
		return total;
	}

	/// <summary>
	/// Moves the start of the front troop back, so training ends the given seconds sooner.
	/// </summary>
	public void SpeedUp(double seconds)
	{
		m_frontStartTime -= seconds;
	}

	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		// Several troops can finish in one step after the game was away.
		while (m_queue.Count > 0 && GetRemainingTimeInQueue() <= 0)
		{
			TagEnum type = m_queue[0].Key;
			EntityController camp = FindCampWithRoom(type);
			if (camp == null)
			{
				m_waitingForRoom = true;
				return;
			}
			double finishedAt = m_frontStartTime + GetQueueTime();
			camp.AddTroopToCamp(Util.AddTroopToSimulation(ec, type, TroopCampHelper.MethodToFormation.MOVE, false));
			camp.AddTroop(type);
			if (Util.IsGeneral(type))
			{
				ec.SetActiveGeneral(type);
			}
			ec.AddTroopTrainLifetimeStats(type);
			if (m_queue[0].Value > 1)
			{
				m_queue[0] = new KeyValuePair<TagEnum, int>(type, m_queue[0].Value - 1);
			}
			else
			{
				m_queue.RemoveAt(0);
			}
			// The next troop starts when this one finished, or now if it had to wait for room.
			m_frontStartTime = m_waitingForRoom ? Main.getTime() : finishedAt;
			m_waitingForRoom = false;
			Main.GetInstance().UpdateEntity(camp);
			Main.GetInstance().UpdateEntity(ec);
		}
	}

	private EntityController FindCampWithRoom(TagEnum type)
	{
		TagEnum campType = CapStat() == TagEnum.TROOPS ? TagEnum.troop_camp : TagEnum.air_troop_camp;
		int cost = GetQueueCost(type);
		// A factory that is a camp itself keeps what it trains (the castle its generals).
		if (ec.HasTag(campType) && ec.GetTroopPopulation() + cost <= ec.GetTroopCapacity())
		{
			return ec;
		}
		foreach (EntityController camp in Main.GetInstance().tagQuery.Get(campType))
		{
			if (camp.GetTroopPopulation() + cost <= camp.GetTroopCapacity())
			{
				return camp;
			}
		}
		return null;
	}

	/// <summary>
	/// The train action opens the factory's train window, as its double tap does.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (ec.IsUpgrading())
		{
			return;
		}
		ActionIconData action = new ActionIconData();
		action.id = "action_train";
		action.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(action.id);
		action.icon = "icon_action_troops";
		action.action = ShowTrainWin;
		actionIconDataList.Add(action);
	}

	public void DoDoubleTapAction()
	{
		if (ec.IsUpgrading())
		{
			return;
		}
		ShowTrainWin();
	}

	/// <summary>
	/// A castle trains generals in its own window; the other factories train troops.
	/// </summary>
	private void ShowTrainWin()
	{
		if (ec.HasTag(TagEnum.castle))
		{
			WinMgr.GetInstance().ShowTrainGeneral(ec);
		}
		else
		{
			WinMgr.GetInstance().ShowTrainTroops(ec);
		}
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		// A new level can unlock troops: they are listed by name.
		List<TagEnum> types = Config().troopTypes;
		foreach (TagEnum type in types)
		{
			if (!ec.IsTroopUnlocked(type) && TroopConfig.GetUpgradeLevel(type) <= ec.GetLevel() + 1)
			{
				InfoBarData infoBarData = new InfoBarData();
				infoBarData.title = TroopConfig.GetDisplayName(type);
				infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_unlocks");
				infoBarData.spriteId = "icon_action_troops";
				infoBarData.hideChange = 1;
				infoBarDataList.Add(infoBarData);
			}
		}
	}

	public object GetSaveObject()
	{
		Dictionary<string, string>[] entries = new Dictionary<string, string>[m_queue.Count];
		for (int i = 0; i < m_queue.Count; i++)
		{
			entries[i] = new Dictionary<string, string>();
			entries[i]["type"] = Tag.GetStringFromTag(m_queue[i].Key);
			entries[i]["count"] = m_queue[i].Value.ToString();
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["queue"] = entries;
		dictionary["frontStartTime"] = m_frontStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_queue.Clear();
		foreach (object entry in dictionary["queue"] as System.Collections.IEnumerable)
		{
			System.Collections.IDictionary data = entry as System.Collections.IDictionary;
			m_queue.Add(new KeyValuePair<TagEnum, int>(Tag.GetTagFromString(Convert.ToString(data["type"])), Convert.ToInt32(data["count"])));
		}
		m_frontStartTime = double.Parse(Convert.ToString(dictionary["frontStartTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
