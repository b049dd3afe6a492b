/*
 * A mining cycle runs through the fields below. StartCollect checks CanCollect, marks the deposit
 * as collecting, stamps the start time and puts citizens on the job. FixedUpdate polls each tick
 * and calls FinishCollect once the gathering time has passed, or a caller finishes early with
 * instant. FinishCollect counts the use, stamps the time that drives the cooldown, pays out, then
 * removes the deposit after its last use or refreshes it, and saves. CancelMine frees the citizens
 * without counting a use, and GetSaveObject and LoadObject round-trip the four fields as strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gold deposit citizens mine. Each mining takes the deposit's gathering time for the player's
/// age and citizens, and gives its amount of its resource; a deposit can be mined its GoldMine stat
/// times (once when the stat is not set), waiting the mining time again between two minings, and
/// is gone after the last.
/// </summary>
public class GoldMineHelper
{
	private EntityController ec;

	private bool m_collecting;

	private double m_startTime;

	/// <summary>
	/// A negative value means the deposit has never been mined, which GetCooldownTime reads as no
	/// cooldown.
	/// </summary>
	private double m_lastCollectTime = -1;

	/// <summary>
	/// Only minings that reach FinishCollect are counted; a cancelled mining leaves this unchanged.
	/// </summary>
	private int m_uses;

	public GoldMineHelper(EntityController ec)
	{
		this.ec = ec;
	}

	private GatherableConfig Config()
	{
		// The age picks the entry, clamped to the array: age 1 gives index 0, age 0 or less also
		// gives index 0, and an age past the last entry reuses the last one.
		GatherableConfig[] byAge = ec.c.gatherableHelperConfig.configsByAge;
		return byAge[Mathf.Clamp(ec.pm.GetAge() - 1, 0, byAge.Length - 1)];
	}

	public void Reset()
	{
		m_collecting = false;
		m_startTime = 0;
		m_lastCollectTime = -1;
		m_uses = 0;
	}

	public TagEnum GetRewardType()
	{
		return Config().resource;
	}

	public int GetRewardAmount()
	{
		return Config().amount;
	}

	public float GetCollectTime()
	{
		return (float)Config().gatherTime;
	}

	public int GetMaxUses()
	{
		// Math.Max means a stat of zero or below still allows one mining.
		return Math.Max(1, ec.m_stats.Get(TagEnum.GoldMine));
	}

	/// <summary>
	/// Seconds left before the deposit can be mined again.
	/// </summary>
	public float GetCooldownTime()
	{
		if (m_lastCollectTime < 0)
		{
			return 0f;
		}
		// Example: with a gathering time of 30 and a collection 12 seconds ago, 30 - 12 leaves 18
		// seconds; after 30 or more seconds the result clamps to 0.
		return (float)Math.Max(0.0, GetCollectTime() - (Main.getTime() - m_lastCollectTime));
	}

	public bool CanCollect()
	{
		// All four conditions must hold, and the citizen need is read from the config for the
		// player's current age.
		return !m_collecting && m_uses < GetMaxUses() && GetCooldownTime() <= 0f && Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= Config().numCitizens;
	}

	public void StartCollect()
	{
		if (!CanCollect())
		{
			return;
		}
		// Setting this first makes any further StartCollect fail CanCollect until the mining ends.
		m_collecting = true;
		m_startTime = Main.getTime();
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	public void CancelMine()
	{
		if (!m_collecting)
		{
			return;
		}
		// The use count and last collect time stay as they are, so cancelling starts no cooldown.
		m_collecting = false;
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	public void FixedUpdate()
	{
		// The gathering time is read again every tick, so an age change during a mining changes
		// how long it takes.
		if (m_collecting && Main.getTime() - m_startTime >= GetCollectTime())
		{
			FinishCollect(false);
		}
	}

	/// <summary>
	/// Ends the mining and pays it out; instant pays even when the time is not up yet.
	/// </summary>
	public void FinishCollect(bool instant)
	{
		// Once m_collecting is cleared, later calls return here, so a tick and an instant finish
		// cannot both pay the same mining.
		if (!m_collecting || (!instant && Main.getTime() - m_startTime < GetCollectTime()))
		{
			return;
		}
		m_collecting = false;
		m_uses++;
		// The cooldown runs from the end of the mining, not from its start.
		m_lastCollectTime = Main.getTime();
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		TagEnum resource = GetRewardType();
		int amount = GetRewardAmount();
		// This runs before SimAdd, so the totals it reports are the player's amounts before this
		// payout.
		Analytics.Platform.EarnEvent("mine", "gold_mine", string.Empty, resource, amount, amount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, ec.pm.GetTotalStat(resource), ec.pm.GetTotalMaxStat(resource));
		ec.pm.SimAdd(resource, amount);
		// After the last allowed use the entity is deleted and taken out of the simulation;
		// otherwise it is only redrawn.
		if (m_uses >= GetMaxUses())
		{
			Main.GetInstance().DeleteGameObject(ec);
			Main.GetInstance().RemoveFromSimulation(ec);
		}
		else
		{
			Main.GetInstance().UpdateEntity(ec);
		}
		Main.GetInstance().SavePlayerState();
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

		InfoBarData uses = new InfoBarData();
		// Remaining uses: with 3 allowed and 1 done, the bar shows 2 / 3.
		uses.current = GetMaxUses() - m_uses;
		uses.max = GetMaxUses();
		uses.title = uses.current + " / " + uses.max;
		uses.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_uses");
		uses.spriteId = "icon_action_uses";
		infoBarDataList.Add(uses);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["uses"] = m_uses;
		// The invariant culture keeps the decimal separator the same as the one LoadObject parses
		// with.
		data["lastCollectTime"] = m_lastCollectTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		// bool.ToString gives "True" or "False", which bool.Parse reads back.
		data["collecting"] = m_collecting.ToString();
		data["startTime"] = m_startTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return data;
	}

	public void LoadObject(object obj)
	{
		// A null or non-dictionary obj leaves data null, and every key below must be present or
		// the indexer throws.
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_uses = Convert.ToInt32(data["uses"]);
		m_lastCollectTime = double.Parse(Convert.ToString(data["lastCollectTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		m_collecting = bool.Parse(Convert.ToString(data["collecting"]));
		m_startTime = double.Parse(Convert.ToString(data["startTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
