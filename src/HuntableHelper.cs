using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An animal citizens hunt: for the player's age the config gives the reward, its amount, the
/// hunting time and the citizens it takes. numCitizensReadyToAttack counts the hunters that have
/// reached it. When the hunting time is over the player gets the reward and the animal is gone.
/// </summary>
public class HuntableHelper
{
	private EntityController ec;

	public int numCitizensReadyToAttack;

	private bool m_hunting;

	private double m_startTime;

	public HuntableHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public HuntableHelperConfig HelperConfig()
	{
		return ec.c.huntableHelperConfig;
	}

	public HuntableConfig Config()
	{
		HuntableConfig[] byAge = HelperConfig().configsByAge;
		return byAge[Mathf.Clamp(ec.pm.GetAge() - 1, 0, byAge.Length - 1)];
	}

	public void Reset()
	{
		numCitizensReadyToAttack = 0;
		m_hunting = false;
		m_startTime = 0;
	}

	/// <summary>
	/// Sends the hunters when the animal can be hunted and enough citizens are free; false when none go.
	/// </summary>
	public bool StartHunt()
	{
		if (m_hunting || !ec.CanHunt() || !Main.GetInstance().IsAtPeacefulHome() || Main.GetInstance().citizenManager.GetNumCitizensAvailable() < NumCitizensConsumed())
		{
			return false;
		}
		m_hunting = true;
		m_startTime = Main.getTime();
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		ec.DeltaCitizensReadyToAttack(NumCitizensConsumed());
		return true;
	}

	public void FixedUpdate()
	{
		if (m_hunting && Main.getTime() - m_startTime >= GetTotalHarvestTime())
		{
			FinishHunt();
		}
	}

	private void FinishHunt()
	{
		m_hunting = false;
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		ec.OnDeath();
		TagEnum reward = GetRewardType();
		int amount = GetRewardAmount();
		Analytics.Platform.EarnEvent("hunt", "huntable", string.Empty, reward, amount, amount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, ec.pm.GetTotalStat(reward), ec.pm.GetTotalMaxStat(reward));
		ec.pm.SimAdd(reward, amount);
		RailsMgr.Instance.OnFinishHunt(amount);
		Main.GetInstance().DeleteGameObject(ec);
		Main.GetInstance().RemoveFromSimulation(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void OnRemovedFromSimulation()
	{
		if (m_hunting)
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
	}

	public TagEnum GetRewardType()
	{
		return Config().reward;
	}

	public int GetMaxRewardAmountUnBoosted()
	{
		return Config().rewardAmount;
	}

	public int GetRewardAmount()
	{
		return Config().rewardAmount;
	}

	public float GetTotalHarvestTimeUnBoosted()
	{
		return (float)Config().harvestTime;
	}

	public float GetTotalHarvestTime()
	{
		return (float)Config().harvestTime;
	}

	public int NumCitizensConsumed()
	{
		return Config().numCitizens;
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
		time.title = UIMarkup.GetTimeString(GetTotalHarvestTime());
		time.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_time");
		time.spriteId = "icon_action_time";
		time.hideChange = 1;
		infoBarDataList.Add(time);
	}
}
