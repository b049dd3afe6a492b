/*
 * Runs one gather action on a single map entity, and m_gathering and m_startTime are its only
 * state. StartGather admits the action through CanGather, stamps the start time and puts citizens
 * on a job. FixedUpdate then polls GetTimeLeft, and at zero FinishGather frees the citizens,
 * credits the player, removes the entity and saves. Every amount and time is read afresh from the
 * current age's config. OnRemovedFromSimulation frees the citizens if the entity goes away
 * mid-gather.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something citizens gather from the map (a tree, a rock): for the player's age the config gives
/// the resource, the amount, the gathering time and the citizens it takes. When the gathering is
/// done the player gets the amount and the object is gone.
/// </summary>
public class GatherableHelper
{
	private EntityController ec;

	private bool m_gathering;

	private double m_startTime;

	public GatherableHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public GatherableHelperConfig HelperConfig()
	{
		return ec.c.gatherableHelperConfig;
	}

	public GatherableConfig Config()
	{
		GatherableConfig[] byAge = HelperConfig().configsByAge;
		// Ages count from 1, so age 1 reads index 0. The clamp sends higher ages to the last
		// entry: age 5 with three configs reads index 2.
		return byAge[Mathf.Clamp(ec.pm.GetAge() - 1, 0, byAge.Length - 1)];
	}

	public void Reset()
	{
		m_gathering = false;
		m_startTime = 0;
	}

	public TagEnum GetRewardType()
	{
		return Config().resource;
	}

	public int GetMaxResourceAmountUnBoosted()
	{
		return Config().amount;
	}

	public int GetRewardAmount()
	{
		return Config().amount;
	}

	public float GetGatherTimeUnboosted()
	{
		return (float)Config().gatherTime;
	}

	public float GetGatherTime()
	{
		return (float)Config().gatherTime;
	}

	public int NumCitizensConsumed()
	{
		return Config().numCitizens;
	}

	public bool IsGathering()
	{
		return m_gathering;
	}

	public bool CanGather()
	{
		// Refuses a second start while one is running. Besides Main's IsAtPeacefulHome check, it
		// needs at least as many free citizens as the age's config takes.
		return !m_gathering && Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= NumCitizensConsumed();
	}

	public void StartGather()
	{
		if (!CanGather())
		{
			return;
		}
		m_gathering = true;
		m_startTime = Main.getTime();
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	public double GetTimeLeft()
	{
		// Worked out from the current config rather than stored. With gatherTime 30 started at
		// time 100, time 120 gives 10 and time 140 gives 0, not -10.
		return m_gathering ? System.Math.Max(0.0, GetGatherTime() - (Main.getTime() - m_startTime)) : 0.0;
	}

	public void FixedUpdate()
	{
		if (m_gathering && GetTimeLeft() <= 0)
		{
			FinishGather();
		}
	}

	private void FinishGather()
	{
		// Cleared first, so if OnRemovedFromSimulation runs during the removal below, it does not
		// stop the citizen job a second time.
		m_gathering = false;
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		TagEnum resource = GetRewardType();
		int amount = GetRewardAmount();
		// Logged before SimAdd, so the stat totals passed here are the ones before the reward is
		// added.
		Analytics.Platform.EarnEvent("gather", "gatherable", string.Empty, resource, amount, amount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, ec.pm.GetTotalStat(resource), ec.pm.GetTotalMaxStat(resource));
		ec.pm.SimAdd(resource, amount);
		RailsMgr.Instance.OnFinishGather(amount);
		Main.GetInstance().DeleteGameObject(ec);
		Main.GetInstance().RemoveFromSimulation(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void OnRemovedFromSimulation()
	{
		if (m_gathering)
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData reward = new InfoBarData();
		reward.current = GetRewardAmount();
		reward.max = GetRewardAmount();
		reward.title = NumericFormatter.ToDelimitedString(reward.current) + UIMarkup.GetResourceTextIcon(GetRewardType());
		reward.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_reward");
		reward.spriteId = "icon_action_" + GetRewardType().ToString();
		infoBarDataList.Add(reward);

		InfoBarData time = new InfoBarData();
		time.title = UIMarkup.GetTimeString(GetGatherTime());
		time.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_time");
		time.spriteId = "icon_action_time";
		time.hideChange = 1;
		infoBarDataList.Add(time);
	}
}
