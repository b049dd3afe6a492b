/*
 * Works out and collects the gold that toll generators have earned for the collector. The gold
 * builds up from the player's toll collect time, and DoHarvest sets that time back to now.
 * FixedUpdate shows a gold pick at peaceful home while gold is waiting.
 */
using UnityEngine;

/// <summary>
/// Gathers the gold the toll generators earned since the player's toll collect time, up to the
/// collector's max GOLD stat.
/// </summary>
public class TollCollectorHelper
{
	private EntityController ec;

	private GuitarPickController m_guitarPick;

	private bool m_hideDisabledPick;

	public TollCollectorHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_hideDisabledPick = false;
	}

	public TagEnum GetHarvestResourceType()
	{
		return TagEnum.GOLD;
	}

	public int GetHarvestResourceAvailable()
	{
		if (!ec.pm.ValidTollCollectTime())
		{
			ec.pm.ResetTollCollectTime();
		}
		// Example: two generators at 50 gold an hour with a 20 percent boost each give 60, so 120
		// an hour. After 2.5 hours that is 300, floored and then capped by the collector's max
		// GOLD.
		double hours = (Main.getTime() - ec.pm.GetTollCollectTime()) / Consts.SECONDS_PER_HOUR;
		int ratePerHour = 0;
		foreach (EntityController generator in Main.GetInstance().tagQuery.Get(TagEnum.toll_generator))
		{
			// Integer division is applied to each generator separately, so each one's fraction is
			// dropped before the sum.
			ratePerHour += generator.m_stats.Get(TagEnum.TOLL_GOLD) * (100 + ec.pm.GetTotalStat(TagEnum.boost_toll_bonus)) / 100;
		}
		int amount = (int)Mathf.Floor((float)(hours * ratePerHour));
		int cap = ec.m_maxStats.Get(TagEnum.GOLD);
		return Mathf.Clamp(amount, 0, cap);
	}

	public bool CanHarvest()
	{
		// Besides waiting gold, the player must have room for more gold.
		return GetHarvestResourceAvailable() > 0 && ec.pm.CanHoldMoreResource(TagEnum.GOLD);
	}

	public bool ShouldHarvestOnTap()
	{
		return CanHarvest();
	}

	public void DoHarvest()
	{
		int amount = GetHarvestResourceAvailable();
		if (amount <= 0)
		{
			return;
		}
		// Read before SimAdd, so the event reports the stats before the gold is added.
		int totalStat = ec.pm.GetTotalStat(TagEnum.GOLD);
		int totalMaxStat = ec.pm.GetTotalMaxStat(TagEnum.GOLD);
		Analytics.Platform.EarnEvent("harvest", "building", "toll", TagEnum.GOLD, amount, amount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, totalStat, totalMaxStat);
		ec.pm.SimAdd(TagEnum.GOLD, amount);
		// Setting the time back to now also drops anything that was cut off by the cap.
		ec.pm.ResetTollCollectTime();
		QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, amount);
		Main.GetInstance().SavePlayerState();
	}

	public void SetHideDisabledPick(bool active)
	{
		m_hideDisabledPick = active;
	}

	public void FixedUpdate()
	{
		bool show = Main.GetInstance().IsAtPeacefulHome() && GetHarvestResourceAvailable() > 0 && !m_hideDisabledPick;
		// The pick is attached only the first time it is needed; after that it is shown or hidden.
		if (show && m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Gold);
		}
		if (m_guitarPick != null)
		{
			if (show)
			{
				Util.EnableGameObject(m_guitarPick.gameObject);
				if (CanHarvest())
				{
					m_guitarPick.ShowEnabledBackground();
				}
				else
				{
					m_guitarPick.ShowDisabledBackground();
				}
			}
			else
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}

	public void OnRemovedFromSimulation()
	{
		// Dropping the reference makes the next FixedUpdate attach a fresh pick.
		m_guitarPick = null;
	}
}
