/*
 * Keeps the queue as buckets, each a spell type with a count. A new spell of the same type as the
 * last bucket is merged into that bucket. Only the front bucket is timed: m_frontStartTime marks
 * when its current spell began. FixedUpdate hands out finished spells one by one while at peaceful
 * home, and each moves the start time forward by exactly one build time. So spells finished while
 * elsewhere are all paid out on a later update. Speed-ups shift that start time back, and the
 * queue and start time are saved and loaded as a pair.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The spell factory's queue. A queued spell is paid when queued and takes its build time; when
/// done it goes into the player's spell inventory. Queued and owned spells together, by their
/// population, may not pass the factory's SPELLS capacity.
/// </summary>
public class SpellFactoryHelper
{
	/// <summary>
	/// Owning factory entity; its max SPELLS stat is the capacity and its player model holds the
	/// finished spells.
	/// </summary>
	private EntityController ec;

	private List<SpellBucket> m_queue = new List<SpellBucket>();

	/// <summary>
	/// Game time the front spell started. It only has meaning while the queue is non-empty.
	/// </summary>
	private double m_frontStartTime;

	public SpellFactoryHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public SpellFactoryHelperConfig Config()
	{
		return ec.c.spellFactoryHelperConfig;
	}

	public void Reset()
	{
		m_queue.Clear();
		m_frontStartTime = 0;
	}

	public List<TagEnum> GetSpellTypes()
	{
		return Config().spellTypes;
	}

	public List<SpellBucket> GetSpellBuckets()
	{
		return m_queue;
	}

	public int GetQueueCapacity()
	{
		return ec.m_maxStats.Get(TagEnum.SPELLS);
	}

	public int GetEnqueuedSpellCount()
	{
		int population = 0;
		foreach (SpellBucket bucket in m_queue)
		{
			// Counts population, not spells: three queued spells with popValue 2 count as 6.
			population += SpellConfig.Get(bucket.spellType).popValue * bucket.count;
		}
		return population;
	}

	public bool IsAtSpellCapacity()
	{
		// Owned plus queued counts against the same limit. With 18 owned, 2 queued and capacity
		// 20, this is already true.
		return ec.pm.GetTotalSpellCount() + GetEnqueuedSpellCount() >= GetQueueCapacity();
	}

	/// <summary>
	/// The train window's slot has checked the room and taken the cost (TrainSpellsSlotController.BuySpell).
	/// </summary>
	public void EnqueueSpell(TagEnum spell)
	{
		// The clock starts only when the queue was empty, so adding behind a running spell keeps
		// its progress.
		if (m_queue.Count == 0)
		{
			m_frontStartTime = Main.getTime();
		}
		SpellBucket last = m_queue.Count > 0 ? m_queue[m_queue.Count - 1] : null;
		// Merges only with the last bucket, so queuing A, B, A gives three buckets.
		if (last != null && last.spellType == spell)
		{
			last.count++;
		}
		else
		{
			m_queue.Add(new SpellBucket(spell, 1));
		}
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Takes the last queued spell of the type off and gives its cost back.
	/// </summary>
	public void DequeueSpell(TagEnum spell)
	{
		for (int i = m_queue.Count - 1; i >= 0; i--)
		{
			if (m_queue[i].spellType != spell)
			{
				continue;
			}
			m_queue[i].count--;
			if (m_queue[i].count <= 0)
			{
				m_queue.RemoveAt(i);
				// When the front bucket empties, the next spell starts timing now and the removed
				// spell's progress is dropped.
				if (i == 0)
				{
					m_frontStartTime = Main.getTime();
				}
			}
			// Gives back the spell's cost type and amount through the player model.
			ec.pm.SimAdd(Util.GetSpellCostType(spell), Util.GetSpellCostAmount(spell));
			Main.GetInstance().UpdateEntity(ec);
			return;
		}
	}

	public double GetQueueTime()
	{
		// The build time of the front spell; zero for an empty queue.
		return m_queue.Count > 0 ? SpellMgr.instance.GetBuildTime(m_queue[0].spellType) : 0;
	}

	public double GetRemainingTimeInQueue()
	{
		// A 60 second build that started 45 seconds ago has 15 left. The value goes negative once
		// the spell is overdue, which FixedUpdate treats as finished.
		return m_queue.Count > 0 ? GetQueueTime() - (Main.getTime() - m_frontStartTime) : 0;
	}

	public void SpeedUp(double seconds)
	{
		// Moving the start earlier shortens the remaining time by the same seconds.
		m_frontStartTime -= seconds;
	}

	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		// Loops so that several overdue spells are all delivered in one update.
		while (m_queue.Count > 0 && GetRemainingTimeInQueue() <= 0)
		{
			SpellBucket front = m_queue[0];
			// Taken before the bucket may be removed, because GetQueueTime reads whatever is at
			// the front.
			double finishedAt = m_frontStartTime + GetQueueTime();
			ec.pm.AddToSpellInventory(front.spellType);
			front.count--;
			if (front.count <= 0)
			{
				m_queue.RemoveAt(0);
			}
			// The next spell starts when the previous one finished, not now, so no time is lost
			// between spells.
			m_frontStartTime = finishedAt;
			Main.GetInstance().UpdateEntity(ec);
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = ec.pm.GetTotalSpellCount() + GetEnqueuedSpellCount();
		infoBarData.max = GetQueueCapacity();
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(infoBarData.max);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_spell_capacity");
		infoBarData.spriteId = "icon_action_spells";
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int current = GetQueueCapacity();
		// Capacity the factory would have one level up, read from its upgrade config.
		int next = UpgradeHelper.GetItemStatAtLevel(ec.c.upgradeHelperConfig, TagEnum.SPELLS, true, ec.GetLevel() + 1);
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = current;
		infoBarData.max = next;
		infoBarData.title = NumericFormatter.ToDelimitedString(current);
		infoBarData.changedAmount = NumericFormatter.ToDelimitedString(next - current);
		// Set to 1 when the upgrade does not change capacity.
		infoBarData.hideChange = (byte)(next == current ? 1 : 0);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_spell_capacity");
		infoBarData.spriteId = "icon_action_spells";
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["queue"] = SpellBucket.GetSaveObject(m_queue);
		// Stored as an invariant-culture string so the value reads back the same under any locale.
		data["frontStartTime"] = m_frontStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_queue.Clear();
		SpellBucket.LoadObject(m_queue, data["queue"]);
		// Parsed with the same invariant culture it was written with.
		m_frontStartTime = double.Parse(Convert.ToString(data["frontStartTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
