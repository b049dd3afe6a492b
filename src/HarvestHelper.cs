/*
 * Tracks how much of one resource (gold, food or oil, picked by the config's resourceKey) a single
 * building has produced since its last collection, and moves that amount into the player's stock
 * on harvest. The amount grows from an hourly rate, is capped at a storage capacity, and is topped
 * up by m_storedResources, which holds what did not fit last time. The rate is the base stat plus
 * summed tech, artifact, boost and wonder percentages. DoHarvest captures the available amount,
 * adds it through SimAdd, logs per-source shares, feeds quests, effects and wonders, then restarts
 * the clock and saves. FixedUpdate drives the floating pick icon from the same threshold test, and
 * GetSaveObject/LoadObject persist the clock and the leftover.
 */
using System.Collections.Generic;
using UnityEngine;

public class HarvestHelper
{
	/// <summary>
	/// Time of the last collection, read from Main.getTime; the /3600 and /60 conversions below
	/// treat it as seconds.
	/// </summary>
	private double m_lastTimeHarvested;

	/// <summary>
	/// Pick icon, attached lazily by EnsureGuitarPick and forgotten in OnRemovedFromSimulation.
	/// </summary>
	private GuitarPickController m_guitarPick;

	/// <summary>
	/// Amount carried over on top of time-based production: the leftover that storage rejected in
	/// DoHarvest, a snapshot taken by InitLootable*, minus anything taken by StealResource.
	/// </summary>
	private int m_storedResources;

	/// <summary>
	/// Owning entity; it supplies the config, level stats, upgrade state and, through pm, the
	/// player's resource totals.
	/// </summary>
	private EntityController ec;

	/// <summary>
	/// When set, FixedUpdate hides the pick; it clears itself once the player can hold more of this
	/// resource.
	/// </summary>
	private bool m_hideDisabledPick;

	/// <summary>
	/// Forces the pick hidden even when every other display condition holds.
	/// </summary>
	private bool m_hideGuitarPick;

	/// <summary>
	/// Loot still left for a battle: set by InitLootable* and reduced by StealResource.
	/// </summary>
	private int m_lootableResources;

	/// <summary>
	/// Loot amount as first set by InitLootable*; StealResource does not reduce it.
	/// </summary>
	private int m_initialResourcesAvailable;

	/// <summary>
	/// With a timestamp of zero, the elapsed time is the whole clock value until Reset, LoadObject
	/// or a harvest sets a real time, so the first read is normally clamped to full capacity.
	/// </summary>
	public HarvestHelper(EntityController ec)
	{
		this.ec = ec;
		this.m_lastTimeHarvested = 0.0;
		this.m_storedResources = 0;
	}

	/// <summary>
	/// Read through the entity on each call rather than cached, so the helper always sees the
	/// entity's current config.
	/// </summary>
	public HarvestHelperConfig Config()
	{
		return ec.c.harvestHelperConfig;
	}

	/// <summary>
	/// Any resource key other than the three listed plays no effect.
	/// </summary>
	public void DoDamageEffect(float damageAmount)
	{
		if (this.Config().resourceKey == TagEnum.GOLD)
		{
			ParticleEffectsMgr.instance.Play(TagEnum.gold_damage, ec);
		}
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			ParticleEffectsMgr.instance.Play(TagEnum.food_damage, ec);
		}
		if (this.Config().resourceKey == TagEnum.OIL)
		{
			ParticleEffectsMgr.instance.Play(TagEnum.oil_damage, ec);
		}
	}

	/// <summary>
	/// The pick is shown only at a peaceful home, past the icon threshold, while not upgrading and
	/// not suppressed; in every other case an existing pick is disabled and a missing one is not
	/// created.
	/// </summary>
	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && this.AtHarvestIconThreshold() && !this.ec.IsUpgrading() && !this.m_hideDisabledPick)
		{
			this.EnsureGuitarPick();
			if (this.m_hideGuitarPick)
			{
				Util.DisableGameObject(this.m_guitarPick.gameObject);
			}
			else
			{
				Util.EnableGameObject(this.m_guitarPick.gameObject);
				// The background is disabled when there is less than one whole unit to collect or
				// the player's storage is full.
				if (!this.CanHarvest())
				{
					this.m_guitarPick.ShowDisabledBackground();
				}
				else
				{
					this.m_guitarPick.ShowEnabledBackground();
				}
			}
		}
		else
		{
			// Lifts the one-shot suppression as soon as storage frees up, so the pick can return
			// on a later tick.
			if (this.m_hideDisabledPick && this.ec.pm.CanHoldMoreResource(this.Config().resourceKey))
			{
				this.m_hideDisabledPick = false;
			}
			if (this.m_guitarPick != null)
			{
				this.EnsureGuitarPick();
				Util.DisableGameObject(this.m_guitarPick.gameObject);
			}
		}
	}

	public void SetHideGuitarPick(bool yesno)
	{
		this.m_hideGuitarPick = yesno;
	}

	/// <summary>
	/// Creates the pick only once; any resource key other than GOLD or OIL gets the Food icon.
	/// </summary>
	private void EnsureGuitarPick()
	{
		if (this.m_guitarPick == null)
		{
			GuitarPick.Icon icon;
			if (this.Config().resourceKey == TagEnum.GOLD)
			{
				icon = GuitarPick.Icon.Gold;
			}
			else if (this.Config().resourceKey == TagEnum.OIL)
			{
				icon = GuitarPick.Icon.Oil;
			}
			else
			{
				icon = GuitarPick.Icon.Food;
			}
			this.m_guitarPick = Util.AttachGuitarpickToGameObject(this.ec, icon);
		}
	}

	/// <summary>
	/// Only drops the reference, so the next EnsureGuitarPick attaches a fresh pick instead of
	/// using one from the old simulation.
	/// </summary>
	public void OnRemovedFromSimulation()
	{
		this.m_guitarPick = null;
	}

	public void SetHideDisabledPick(bool active)
	{
		this.m_hideDisabledPick = active;
	}

	public TagEnum GetHarvestResourceType()
	{
		return this.Config().resourceKey;
	}

	/// <summary>
	/// During an attack or a replay, time is measured up to the battle's start rather than now, so
	/// the amount stays fixed for the whole battle. Example: last harvest at 1000 and battle start
	/// at 4600 give 3600 s, one hour, however long the battle runs.
	/// </summary>
	private double GetHarvestDeltaTime()
	{
		double deltaTime = Main.getTime() - this.m_lastTimeHarvested;
		if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
		{
			deltaTime = Main.GetOriginalBattleStartTime() - this.m_lastTimeHarvested;
		}
		return deltaTime;
	}

	/// <summary>
	/// Example: rate 600/h, 1800 s elapsed and 50 stored give 0.5 × 600 = 300 produced and 350
	/// available, floored and capped at capacity (say 1000), so 350. An upgrading building reports
	/// 0.
	/// </summary>
	public int GetHarvestResourceAvailable()
	{
		if (this.ec.IsUpgrading())
		{
			return 0;
		}
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float hoursElapsed = (float)harvestDeltaTime / 3600f;
		float produced = hoursElapsed * this.GetMaxResourceRate();
		float available = Mathf.Max(0f, (float)this.m_storedResources + produced);
		return (int)Mathf.Min(Mathf.Floor(available), (float)this.GetMaxResourceAmount());
	}

	/// <summary>
	/// Time to fill from empty at the current rate, minus time already elapsed; m_storedResources
	/// is not counted. Example: capacity 1200 and rate 600/h give 7200 s; after 1800 s, 5400 s
	/// remain. Past the cap the result goes negative.
	/// </summary>
	public double GetTimeUntilCap()
	{
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float maxResourceAmount = this.GetMaxResourceAmount();
		float maxResourceRate = this.GetMaxResourceRate();
		double secondsUntilCap = maxResourceAmount / maxResourceRate * 3600f;
		secondsUntilCap -= harvestDeltaTime;
		return secondsUntilCap;
	}

	/// <summary>
	/// Same formula as GetHarvestResourceAvailable but with the unbonused rate, so it includes
	/// m_storedResources and is floored and capped.
	/// </summary>
	private float GetBaseHarvestResourceAvailable()
	{
		if (this.ec.IsUpgrading())
		{
			return 0f;
		}
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float hoursElapsed = (float)harvestDeltaTime / 3600f;
		float produced = hoursElapsed * this.GetBaseMaxResourceRate();
		float available = Mathf.Max(0f, (float)this.m_storedResources + produced);
		return Mathf.Min(Mathf.Floor(available), (float)this.GetMaxResourceAmount());
	}

	/// <summary>
	/// The tech share is not floored, and it is cut to whatever room the base share leaves under
	/// capacity, so base takes priority when the cap is reached.
	/// </summary>
	private float GetTechHarvestResourceAvailable()
	{
		if (this.ec.IsUpgrading())
		{
			return 0f;
		}
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float hoursElapsed = (float)harvestDeltaTime / 3600f;
		float techShare = hoursElapsed * this.GetTechMaxResourceRate();
		if (this.GetBaseHarvestResourceAvailable() + techShare > (float)this.GetMaxResourceAmount())
		{
			return (float)this.GetMaxResourceAmount() - this.GetBaseHarvestResourceAvailable();
		}
		return techShare;
	}

	/// <summary>
	/// Cut to the room left after base and tech.
	/// </summary>
	private float GetArtifactHarvestResourceAvailable()
	{
		if (this.ec.IsUpgrading())
		{
			return 0f;
		}
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float hoursElapsed = (float)harvestDeltaTime / 3600f;
		float artifactShare = hoursElapsed * this.GetArtifactMaxResourceRate();
		if (this.GetBaseHarvestResourceAvailable() + this.GetTechHarvestResourceAvailable() + artifactShare > (float)this.GetMaxResourceAmount())
		{
			return (float)this.GetMaxResourceAmount() - (this.GetBaseHarvestResourceAvailable() + this.GetTechHarvestResourceAvailable());
		}
		return artifactShare;
	}

	/// <summary>
	/// Cut to the room left after base, tech and artifact. The wonder percentage counted in
	/// GetMaxResourceRate has no share getter, so the four shares can add up to less than the
	/// total.
	/// </summary>
	private float GetBoostHarvestResourceAvailable()
	{
		if (this.ec.IsUpgrading())
		{
			return 0f;
		}
		double harvestDeltaTime = this.GetHarvestDeltaTime();
		float hoursElapsed = (float)harvestDeltaTime / 3600f;
		float boostShare = hoursElapsed * this.GetBoostMaxResourceRate();
		if (this.GetBaseHarvestResourceAvailable() + this.GetTechHarvestResourceAvailable() + this.GetArtifactHarvestResourceAvailable() + boostShare > (float)this.GetMaxResourceAmount())
		{
			return (float)this.GetMaxResourceAmount() - (this.GetBaseHarvestResourceAvailable() + this.GetTechHarvestResourceAvailable() + this.GetArtifactHarvestResourceAvailable());
		}
		return boostShare;
	}

	/// <summary>
	/// Restarts accumulation from now without touching m_storedResources.
	/// </summary>
	public void ResetHarvestTime()
	{
		this.m_lastTimeHarvested = Main.getTime();
	}

	/// <summary>
	/// Needs at least one whole unit available and room in the player's stock for this resource.
	/// </summary>
	public bool CanHarvest()
	{
		if (this.ec.IsUpgrading())
		{
			return false;
		}
		if (this.GetHarvestResourceAvailable() > 0 && this.ec.pm.CanHoldMoreResource(this.Config().resourceKey))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike CanHarvest, this ignores whether the player has room, so it can return true while
	/// storage is full.
	/// </summary>
	public bool ShouldHarvestOnTap()
	{
		if (this.ec.IsUpgrading())
		{
			return false;
		}
		if (this.AtHarvestIconThreshold())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// All availability and share reads rely on m_lastTimeHarvested, which is reset only in the
	/// final save step.
	/// </summary>
	public void DoHarvest()
	{
		using (new ScopeProfiler("HarvestHelper.DoHarvest", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			// Captured once, before m_storedResources is zeroed, so it still includes the
			// carried-over amount.
			int harvestResourceAvailable = this.GetHarvestResourceAvailable();
			if (harvestResourceAvailable < 0)
			{
				DBG.Log("Trying to harvest negative resources", DBG.LogSeverity.SEVERE);
			}
			// Read before SimAdd, so analytics reports the player's stock as it was before this
			// harvest.
			int totalStat = this.ec.pm.GetTotalStat(this.Config().resourceKey);
			int totalMaxStat = this.ec.pm.GetTotalMaxStat(this.Config().resourceKey);
			// Zeroed before the share getters run, so the base share below counts only time-based
			// production, not the old leftover.
			this.m_storedResources = 0;
			// SimAdd returns the amount that did not fit; harvested is what was actually added to the
			// player's stock. Example: 500 available, 120 rejected, so harvested is 380.
			int harvested = harvestResourceAvailable - this.ec.pm.SimAdd(this.Config().resourceKey, harvestResourceAvailable);
			// Takes the base share, or harvested when the base share is larger.
			int baseShare = ((int)this.GetBaseHarvestResourceAvailable() <= harvested) ? ((int)this.GetBaseHarvestResourceAvailable()) : harvested;
			// Each share is clamped so the running sum never exceeds what was actually added
			// (harvested), handing any shortfall to the later shares in order base, tech, artifact,
			// boost.
			int techShare = (((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() <= harvested) ? ((int)this.GetTechHarvestResourceAvailable()) : ((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() - harvested));
			int artifactShare = (((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() + (int)this.GetArtifactHarvestResourceAvailable() <= harvested) ? ((int)this.GetArtifactHarvestResourceAvailable()) : ((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() + (int)this.GetArtifactHarvestResourceAvailable() - harvested));
			int boostShare = (((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() + (int)this.GetArtifactHarvestResourceAvailable() + (int)this.GetBoostHarvestResourceAvailable() <= harvested) ? ((int)this.GetBoostHarvestResourceAvailable()) : ((int)this.GetBaseHarvestResourceAvailable() + (int)this.GetTechHarvestResourceAvailable() + (int)this.GetArtifactHarvestResourceAvailable() + (int)this.GetBoostHarvestResourceAvailable() - harvested));
			// The event amount is the sum of the four shares; the wonder-rate portion has no share
			// and is not in that sum.
			Analytics.Platform.EarnEvent("harvest", "building", "economy", this.Config().resourceKey, baseShare + techShare + artifactShare + boostShare, baseShare, techShare, artifactShare, boostShare, Tag.GetStringFromTag(this.ec.entityId), this.ec.GetLevel(), 0, 1, totalStat, totalMaxStat);
			// For food with a positive boost share, a second event records that share under the
			// wonder_pyramid tag at level 1.
			if (this.Config().resourceKey == TagEnum.FOOD && boostShare > 0)
			{
				Analytics.Platform.EarnEvent("bonus", "wonder", string.Empty, this.Config().resourceKey, boostShare, boostShare, 0, 0, 0, Tag.GetStringFromTag(TagEnum.wonder_pyramid), 1, 0, 1, totalStat, totalMaxStat);
			}
			// Gold and food count toward their own stat and the combined stat; oil counts only
			// toward the combined stat, multiplied by GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER.
			using (new ScopeProfiler("AddLifetimeStat", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (this.Config().resourceKey == TagEnum.GOLD)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, harvested);
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, harvested);
				}
				if (this.Config().resourceKey == TagEnum.FOOD)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, harvested);
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, harvested);
				}
				if (this.Config().resourceKey == TagEnum.OIL)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, harvested * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
				}
			}
			// Example: 500 available and 380 added leave 120 stored, so the next read starts from
			// 120 plus new production.
			if (harvested != harvestResourceAvailable)
			{
				this.m_storedResources = harvestResourceAvailable - harvested;
			}
			// Any resource other than gold or oil fires fruit particles.
			using (new ScopeProfiler("FireParticles", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (this.Config().resourceKey == TagEnum.GOLD)
				{
					Util.fireGoldParticles(this.ec, harvested);
				}
				else if (this.Config().resourceKey == TagEnum.OIL)
				{
					Util.fireOilParticles(this.ec, harvested);
				}
				else
				{
					Util.fireFruitParticles(this.ec, harvested);
				}
			}
			// The bonus colour prefix is added only when HasBonus is true, while endMarkup is
			// always appended after the number.
			using (new ScopeProfiler("AddBubleText", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				string bubbleText = string.Empty;
				if (this.HasBonus())
				{
					bubbleText += UIMarkup.bonusColor;
				}
				bubbleText = bubbleText + NumericFormatter.ToDelimitedString(harvested) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(this.Config().resourceKey);
				this.ec.AddBubbleText(bubbleText);
			}
			// This test still uses the old harvest time, together with the leftover just written
			// to m_storedResources.
			using (new ScopeProfiler("HarvestIconThreshold", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (this.AtHarvestIconThreshold())
				{
					// The collectible roll chance scales with the fraction actually collected. If
					// storage took nothing, harvested is zero and the roll can only pass on a draw of
					// exactly zero.
					float p = (float)harvested / (float)harvestResourceAvailable;
					if (Util.RandomFloatBetween(0f, 1f) <= p)
					{
						// Only a roll with a positive value is logged.
						KeyValuePair<TagEnum, int> keyValuePair = Collectible.CollectibleRoll(this.ec, false, false);
						if (keyValuePair.Value > 0)
						{
							int totalStat2 = this.ec.pm.GetTotalStat(keyValuePair.Key);
							// The max stat is read for COLLECTIBLE in general, not for the rolled
							// key.
							int totalMaxStat2 = this.ec.pm.GetTotalMaxStat(TagEnum.COLLECTIBLE);
							Analytics.Platform.EarnEvent("harvest", "building", "economy", keyValuePair.Key, keyValuePair.Value, keyValuePair.Value, 0, 0, 0, Tag.GetStringFromTag(this.ec.entityId), this.ec.GetLevel(), 0, 1, totalStat2, totalMaxStat2);
						}
					}
				}
			}
			using (new ScopeProfiler("ProcessWonders", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				// Every entity tagged wonder receives the harvested amount of this resource.
				foreach (EntityController wonder in Main.GetInstance().tagQuery.Get(TagEnum.wonder))
				{
					wonder.ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_harvest, this.Config().resourceKey, harvested));
				}
			}
			// Done last because every read above depends on the old timestamp; after this,
			// accumulation restarts from zero elapsed time.
			using (new ScopeProfiler("AddHarvestSave", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				this.m_lastTimeHarvested = Main.getTime();
				Main.GetInstance().OnHarvestSave(this.ec);
			}
		}
	}

	/// <summary>
	/// Returns true when the available amount reaches a fraction of capacity, or when enough
	/// minutes have passed and more than a minimum is available. A capacity that truncates to 0
	/// returns false, which stops the fraction test from passing trivially.
	/// </summary>
	private bool AtHarvestIconThreshold()
	{
		int available = this.GetHarvestResourceAvailable();
		float capacity = this.GetMaxResourceAmount();
		if ((int)capacity == 0)
		{
			return false;
		}
		double minutesSinceHarvest = this.GetHarvestDeltaTime() / 60.0;
		return available >= GlobalVars.harvest_icon_storage_threshold * capacity || (minutesSinceHarvest >= GlobalVars.harvest_icon_time_threshold && available > GlobalVars.harvest_icon_min_cap_threshold);
	}

	/// <summary>
	/// All bonuses are percentages added to 100 and applied with integer division. Example: base
	/// 250, tech 10, boost 20, wonder 0, artifact 5 give 135%; 250 × 135 = 33750, and 33750 / 100 =
	/// 337, truncated from 337.5. Any key other than FOOD or GOLD uses the oil tech bonus, and only
	/// the three resource keys get an artifact bonus.
	/// </summary>
	public float GetMaxResourceRate()
	{
		int baseRate = this.ec.GetMaxStats().Get(this.Config().resourceRate);
		TagEnum key = TagEnum.HARVEST_OIL_BONUS;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			key = TagEnum.HARVEST_FOOD_BONUS;
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			key = TagEnum.HARVEST_GOLD_BONUS;
		}
		int techBonus = this.ec.pm.GetTotalStat(key);
		int artifactBonus = 0;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_Farm);
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_GoldCaravan);
		}
		else if (this.Config().resourceKey == TagEnum.OIL)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_OilWell);
		}
		int boostAmount = 0;
		int wonderAmount = 0;
		this.GetBoostHarvestAmounts(out boostAmount, out wonderAmount);
		int totalPercent = 100 + techBonus + boostAmount + wonderAmount + artifactBonus;
		return (float)(baseRate * totalPercent / 100);
	}

	/// <summary>
	/// Level stat only, with no percentages; used by the base share.
	/// </summary>
	public float GetBaseMaxResourceRate()
	{
		int num = this.ec.GetMaxStats().Get(this.Config().resourceRate);
		return (float)num;
	}

	/// <summary>
	/// Tech percentage alone, truncated. Example: base 250 and 10% give 25.
	/// </summary>
	private float GetTechMaxResourceRate()
	{
		int baseRate = this.ec.GetMaxStats().Get(this.Config().resourceRate);
		TagEnum key = TagEnum.HARVEST_OIL_BONUS;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			key = TagEnum.HARVEST_FOOD_BONUS;
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			key = TagEnum.HARVEST_GOLD_BONUS;
		}
		int techBonus = this.ec.pm.GetTotalStat(key);
		return (float)(baseRate * techBonus / 100);
	}

	/// <summary>
	/// Artifact percentage alone, truncated in the same way.
	/// </summary>
	private float GetArtifactMaxResourceRate()
	{
		int baseRate = this.ec.GetMaxStats().Get(this.Config().resourceRate);
		int artifactBonus = 0;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_Farm);
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_GoldCaravan);
		}
		else if (this.Config().resourceKey == TagEnum.OIL)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_OilWell);
		}
		return (float)(baseRate * artifactBonus / 100);
	}

	/// <summary>
	/// Only the boost part is kept; the wonder amount is read and discarded, so wonder production
	/// has no share rate.
	/// </summary>
	private float GetBoostMaxResourceRate()
	{
		int baseRate = this.ec.GetMaxStats().Get(this.Config().resourceRate);
		int boostBonus = 0;
		int wonderBonus = 0;
		this.GetBoostHarvestAmounts(out boostBonus, out wonderBonus);
		return (float)(baseRate * boostBonus / 100);
	}

	/// <summary>
	/// The wonder bonus is not counted, so a wonder-only bonus does not colour the harvest bubble
	/// text.
	/// </summary>
	private bool HasBonus()
	{
		TagEnum key = TagEnum.HARVEST_OIL_BONUS;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			key = TagEnum.HARVEST_FOOD_BONUS;
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			key = TagEnum.HARVEST_GOLD_BONUS;
		}
		int techBonus = this.ec.pm.GetTotalStat(key);
		int artifactBonus = 0;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_Farm);
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_GoldCaravan);
		}
		else if (this.Config().resourceKey == TagEnum.OIL)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_OilWell);
		}
		int boostBonus = 0;
		int wonderBonus = 0;
		this.GetBoostHarvestAmounts(out boostBonus, out wonderBonus);
		return techBonus + boostBonus + artifactBonus > 0;
	}

	/// <summary>
	/// Level capacity without the oil tech capacity bonus.
	/// </summary>
	public int GetMaxResourceAmountUnBoosted()
	{
		return this.ec.GetMaxStats().Get(this.Config().maxResourceKey);
	}

	/// <summary>
	/// Only oil gets the tech capacity percentage; the +0.5 before truncation rounds half up.
	/// Example: 1333 × 1.10 = 1466.3, plus 0.5, truncates to 1466.
	/// </summary>
	public int GetMaxResourceAmount()
	{
		int capacityBonus = 0;
		if (this.Config().resourceKey == TagEnum.OIL)
		{
			capacityBonus = this.ec.pm.GetTotalStat(TagEnum.TECH_OIL_WELL_CAPACITY_BONUS);
		}
		return (int)((float)this.ec.GetMaxStats().Get(this.Config().maxResourceKey) * ((100 + capacityBonus) / 100f) + 0.5f);
	}

	/// <summary>
	/// Restarts the clock at now and clears both hide flags, the battle loot and the carried-over
	/// amount.
	/// </summary>
	public void Reset()
	{
		this.m_lastTimeHarvested = Main.getTime();
		this.m_hideDisabledPick = false;
		this.m_hideGuitarPick = false;
		this.m_initialResourcesAvailable = 0;
		this.m_lootableResources = 0;
		this.m_storedResources = 0;
	}

	public void InitOnceOnCreateNew()
	{
	}

	/// <summary>
	/// Collects before the upgrade starts, since every availability getter returns 0 while
	/// ec.IsUpgrading() holds.
	/// </summary>
	public void StartUpgrade()
	{
		this.DoHarvest();
	}

	/// <summary>
	/// No collect button while upgrading or at level 0.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (this.ec.IsUpgrading() || this.ec.GetLevel() == 0)
		{
			return;
		}
		ActionIconData harvestAction = new ActionIconData();
		harvestAction.id = "action_collect";
		harvestAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(harvestAction.id);
		if (this.Config().resourceKey == TagEnum.GOLD)
		{
			harvestAction.icon = "collectcoin";
		}
		else if (this.Config().resourceKey == TagEnum.FOOD)
		{
			harvestAction.icon = "collectfood";
		}
		else if (this.Config().resourceKey == TagEnum.OIL)
		{
			harvestAction.icon = "collectoil";
		}
		else
		{
			harvestAction.icon = "collect";
		}
		// Runs at tap time, so it re-reads state that may have changed since the list was built;
		// it shows a message when there is nothing to collect or storage is full, and harvests
		// only when both checks pass.
		harvestAction.action = delegate
		{
			if (this.GetHarvestResourceAvailable() < 1)
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("harvest_nothing_collect"), UIMarkup.GetResourceTextIcon(this.Config().resourceKey)));
			}
			else if (!this.CanHarvest())
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_resource_limit"), UIMarkup.GetResourceTextIcon(this.Config().resourceKey)));
			}
			if (this.CanHarvest() && this.GetHarvestResourceAvailable() > 0)
			{
				this.DoHarvest();
			}
		};
		actionIconDataList.Add(harvestAction);
	}

	/// <summary>
	/// Adds a capacity bar and a production-rate row, then one label row for each positive bonus in
	/// the order tech, boost, wonder and artifact.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.max = (float)this.GetMaxResourceAmount();
		infoBarData.current = (float)this.GetHarvestResourceAvailable();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_storage_capacity");
		// Compares the displayed text rather than the raw floats, so the yellow full marker
		// follows what the player reads.
		if (NumericFormatter.ToDelimitedString(infoBarData.current) == NumericFormatter.ToDelimitedString(infoBarData.max))
		{
			infoBarData.title = UIMarkup.yellowColor + NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(infoBarData.max) + UIMarkup.endMarkup;
		}
		else
		{
			infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(infoBarData.max);
		}
		infoBarData.spriteId = "icon_action_storage_capacity";
		infoBarDataList.Add(infoBarData);
		InfoBarData infoBarData2 = new InfoBarData();
		infoBarData2.max = 1f;
		infoBarData2.current = this.GetMaxResourceRate();
		infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		string text = NumericFormatter.ToDelimitedString(infoBarData2.current) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_per_hour");
		infoBarData2.title = text;
		infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
		infoBarDataList.Add(infoBarData2);
		TagEnum key = TagEnum.HARVEST_OIL_BONUS;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			key = TagEnum.HARVEST_FOOD_BONUS;
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			key = TagEnum.HARVEST_GOLD_BONUS;
		}
		int techBonus = this.ec.pm.GetTotalStat(key);
		if (techBonus > 0)
		{
			text = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(techBonus) + "%" + UIMarkup.endMarkup;
			infoBarData2 = new InfoBarData();
			infoBarData2.max = 1f;
			infoBarData2.current = 0f;
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_bonus");
			infoBarData2.title = text;
			infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
			infoBarDataList.Add(infoBarData2);
		}
		int boostBonus = 0;
		int wonderBonus = 0;
		this.GetBoostHarvestAmounts(out boostBonus, out wonderBonus);
		if (boostBonus > 0)
		{
			text = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(boostBonus) + "%" + UIMarkup.endMarkup;
			infoBarData2 = new InfoBarData();
			infoBarData2.max = 1f;
			infoBarData2.current = 0f;
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("blessing_bonus");
			infoBarData2.title = text;
			infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
			infoBarDataList.Add(infoBarData2);
		}
		if (wonderBonus > 0)
		{
			text = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(wonderBonus) + "%" + UIMarkup.endMarkup;
			infoBarData2 = new InfoBarData();
			infoBarData2.max = 1f;
			infoBarData2.current = 0f;
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_bonus");
			infoBarData2.title = text;
			infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
			infoBarDataList.Add(infoBarData2);
		}
		int artifactBonus = 0;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_Farm);
		}
		else if (this.Config().resourceKey == TagEnum.GOLD)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_GoldCaravan);
		}
		else if (this.Config().resourceKey == TagEnum.OIL)
		{
			artifactBonus += this.ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedResources_OilWell);
		}
		if (artifactBonus > 0)
		{
			text = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(artifactBonus) + "%" + UIMarkup.endMarkup;
			infoBarData2 = new InfoBarData();
			infoBarData2.max = 1f;
			infoBarData2.current = 0f;
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_bonus");
			infoBarData2.title = text;
			infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
			infoBarDataList.Add(infoBarData2);
		}
	}

	/// <summary>
	/// Capacity and rate are shown against their max-level values, with the next-level increase
	/// added only when it is positive.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.max = (float)this.ec.GetMaxLevelAmount(this.Config().maxResourceKey);
		infoBarData.current = (float)this.GetMaxResourceAmount();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_storage_capacity");
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
		int nextLevelAmount = this.ec.GetNextLevelAmount(this.Config().maxResourceKey);
		if (nextLevelAmount > 0)
		{
			infoBarData.changedAmount = NumericFormatter.ToDelimitedString(nextLevelAmount);
		}
		infoBarData.spriteId = "icon_action_" + this.Config().resourceKey;
		infoBarDataList.Add(infoBarData);
		InfoBarData infoBarData2 = new InfoBarData();
		infoBarData2.max = (float)this.ec.GetMaxLevelAmount(this.Config().resourceRate);
		infoBarData2.current = this.GetMaxResourceRate();
		infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		infoBarData2.title = NumericFormatter.ToDelimitedString(infoBarData2.current);
		nextLevelAmount = this.ec.GetNextLevelAmount(this.Config().resourceRate);
		if (nextLevelAmount > 0)
		{
			infoBarData2.changedAmount = NumericFormatter.ToDelimitedString(nextLevelAmount) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_per_hour");
		}
		infoBarData2.spriteId = "icon_action_" + this.Config().resourceKey.ToString();
		infoBarDataList.Add(infoBarData2);
	}

	/// <summary>
	/// A resource mismatch is logged but not blocked. The amount accumulated so far is folded into
	/// m_storedResources and the clock restarted, so later reads start from that snapshot.
	/// </summary>
	public void InitLootableFood(int amount)
	{
		if (this.Config().resourceKey != TagEnum.FOOD)
		{
			DBG.Log("Resource mismatch", DBG.LogSeverity.ERROR);
		}
		this.m_lootableResources = amount;
		this.m_initialResourcesAvailable = amount;
		this.m_storedResources = this.GetHarvestResourceAvailable();
		this.m_lastTimeHarvested = Main.getTime();
	}

	/// <summary>
	/// Same as InitLootableFood, for gold.
	/// </summary>
	public void InitLootableGold(int amount)
	{
		if (this.Config().resourceKey != TagEnum.GOLD)
		{
			DBG.Log("Resource mismatch", DBG.LogSeverity.ERROR);
		}
		this.m_lootableResources = amount;
		this.m_initialResourcesAvailable = amount;
		this.m_storedResources = this.GetHarvestResourceAvailable();
		this.m_lastTimeHarvested = Main.getTime();
	}

	/// <summary>
	/// Same as InitLootableFood, for oil.
	/// </summary>
	public void InitLootableOil(int amount)
	{
		if (this.Config().resourceKey != TagEnum.OIL)
		{
			DBG.Log("Resource mismatch", DBG.LogSeverity.ERROR);
		}
		this.m_lootableResources = amount;
		this.m_initialResourcesAvailable = amount;
		this.m_storedResources = this.GetHarvestResourceAvailable();
		this.m_lastTimeHarvested = Main.getTime();
	}

	/// <summary>
	/// Returns 0 for any type other than this building's resource.
	/// </summary>
	public int GetInitialBattleResourcesAvailable(TagEnum type)
	{
		if (type != this.Config().resourceKey)
		{
			return 0;
		}
		return this.m_initialResourcesAvailable;
	}

	/// <summary>
	/// Returns the remaining loot, or 0 for another resource type.
	/// </summary>
	public int GetAvailableBattleResources(TagEnum type)
	{
		if (type != this.Config().resourceKey)
		{
			return 0;
		}
		return this.m_lootableResources;
	}

	/// <summary>
	/// Reduces both the carried-over amount and the remaining loot; other types are ignored and no
	/// lower bound is applied.
	/// </summary>
	public void StealResource(TagEnum type, int amount)
	{
		if (type == this.Config().resourceKey)
		{
			this.m_storedResources -= amount;
			this.m_lootableResources -= amount;
		}
	}

	/// <summary>
	/// Truncated percentage. Example: 350 available out of 1000 gives 35.
	/// </summary>
	public int GetFillPercent()
	{
		float available = this.GetHarvestResourceAvailable();
		float capacity = this.GetMaxResourceAmount();
		return (int)(100f * available / capacity);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		// Saved as a string in the current culture's number format; LoadObject reads a comma or a
		// point as its decimal separator, so the save reads back under any locale.
		dictionary["m_lastTimeHarvested"] = this.m_lastTimeHarvested.ToString();
		// Stored as a boxed int, which LoadObject unboxes directly.
		dictionary["m_storedResources"] = this.m_storedResources;
		return dictionary;
	}

	/// <summary>
	/// The timestamp key must be present and hold a string; m_storedResources is optional and keeps
	/// its current value when absent.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		this.m_lastTimeHarvested = double.Parse((dictionary["m_lastTimeHarvested"] as string).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		if (dictionary.ContainsKey("m_storedResources"))
		{
			// The direct unbox needs a boxed int; any other numeric type throws
			// InvalidCastException.
			this.m_storedResources = (int)dictionary["m_storedResources"];
		}
	}

	/// <summary>
	/// Notifications start only after the initial-tutorial stat reaches 1.
	/// </summary>
	public bool HasLocalNotification()
	{
		return this.ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) >= 1;
	}

	/// <summary>
	/// Scheduled GetTimeUntilCap seconds ahead; the oil and gold versions differ only in their
	/// message keys.
	/// </summary>
	public LocalNotif GetFarmCapNotification()
	{
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_farm_title");
		string body = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_farm_body");
		body = string.Format(body, this.ec.GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, this.GetTimeUntilCap());
	}

	public LocalNotif GetOilWellCapNotification()
	{
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_oilwell_title");
		string body = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_oilwell_body");
		body = string.Format(body, this.ec.GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, this.GetTimeUntilCap());
	}

	public LocalNotif GetGoldCapNotification()
	{
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_gold_title");
		string body = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_gold_body");
		body = string.Format(body, this.ec.GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, this.GetTimeUntilCap());
	}

	/// <summary>
	/// Unites the boost and player_boost entities in a HashSet so an entity with both tags is
	/// counted once. The lotus temple always adds to the wonder total, with no range check. For
	/// food and oil, in-range boosters tagged wonder add to the wonder total and others add to the
	/// boost total. A booster tagged boost_farm_harvest_time adds its boost_harvest_food amount
	/// only when this entity has the food_mine tag. Gold adds every wonder_harvest bonus with no
	/// range check, and takes in-range gold boosts when this entity is a caravan or the booster
	/// lacks boost_caravan_harvest_time. Other keys get 0 for both.
	/// </summary>
	private void GetBoostHarvestAmounts(out int boostHarvestAmount, out int wonderHarvestAmount)
	{
		HashSet<EntityController> boosters = new HashSet<EntityController>();
		boosters.UnionWith(Main.GetInstance().tagQuery.Get(TagEnum.boost));
		boosters.UnionWith(Main.GetInstance().tagQuery.Get(TagEnum.player_boost));
		int boostTotal = 0;
		int wonderTotal = 0;
		if (this.Config().resourceKey == TagEnum.FOOD)
		{
			foreach (EntityController booster in boosters)
			{
				if (booster.entityId == TagEnum.wonder_lotus_temple)
				{
					wonderTotal += booster.GetLotusTempleBoostAmount(this.Config().resourceKey);
				}
				else if (Util.AttackerRangeCheck(this.ec, booster, booster.GetRange()))
				{
					if (booster.GetTagComponent().HasTag(TagEnum.wonder))
					{
						wonderTotal += booster.GetBoostAmount(TagEnum.boost_harvest_time, TagEnum.NULL);
					}
					else
					{
						boostTotal += booster.GetBoostAmount(TagEnum.boost_harvest_time, TagEnum.NULL);
						if (this.ec.HasTag(TagEnum.food_mine) || !booster.HasTag(TagEnum.boost_farm_harvest_time))
						{
							boostTotal += booster.GetBoostAmount(TagEnum.boost_harvest_food, TagEnum.NULL);
						}
					}
				}
			}
		}
		if (this.Config().resourceKey == TagEnum.OIL)
		{
			foreach (EntityController booster in boosters)
			{
				if (booster.entityId == TagEnum.wonder_lotus_temple)
				{
					wonderTotal += booster.GetLotusTempleBoostAmount(this.Config().resourceKey);
				}
				else if (Util.AttackerRangeCheck(this.ec, booster, booster.GetRange()))
				{
					if (booster.GetTagComponent().HasTag(TagEnum.wonder))
					{
						wonderTotal += booster.GetBoostAmount(TagEnum.boost_oil_harvest_time, TagEnum.NULL);
					}
					else
					{
						boostTotal += booster.GetBoostAmount(TagEnum.boost_oil_harvest_time, TagEnum.NULL);
					}
				}
			}
		}
		if (this.Config().resourceKey == TagEnum.GOLD)
		{
			foreach (EntityController wonder in Main.GetInstance().tagQuery.Get(TagEnum.wonder_harvest))
			{
				wonderTotal += wonder.GetWonderHarvestBonus();
			}
			foreach (EntityController booster in boosters)
			{
				if (booster.entityId == TagEnum.wonder_lotus_temple)
				{
					wonderTotal += booster.GetLotusTempleBoostAmount(this.Config().resourceKey);
				}
				else if (Util.AttackerRangeCheck(this.ec, booster, booster.GetRange()) && (this.ec.HasTag(TagEnum.caravan) || !booster.HasTag(TagEnum.boost_caravan_harvest_time)))
				{
					boostTotal += booster.GetBoostAmount(TagEnum.boost_harvest_gold, TagEnum.NULL);
				}
			}
		}
		boostHarvestAmount = boostTotal;
		wonderHarvestAmount = wonderTotal;
	}
}
