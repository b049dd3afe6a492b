using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An animal citizens hunt: for the player's age the config gives the reward, its amount, the
/// hunting time and the citizens it takes. numCitizensReadyToAttack counts the hunters that have
/// reached it.
/// </summary>
public class HuntableHelper
{
	private EntityController ec;

	public int numCitizensReadyToAttack;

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
