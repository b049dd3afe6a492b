/*
 * Manages the lifetime and stat effects of a boost entity. It applies configured effects to the
 * entity's stat container, counts attack and defense uses, and measures elapsed time against a
 * duration. It drives the selection progress bar and info rows, and removes and deletes the entity
 * once time or uses run out. Limits and durations are config base values plus event extras in
 * m_eventMaxUses and m_eventMaxDuration. These extras and the level are fuzzed with the shared
 * coefficients, so reads go through Get and changes through Create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostHelper
{
	private const int FAKE_RANDOM = 123456789;

	private const uint BOOSTCOUNT_XOR1 = 2574936574u;

	private const uint BOOSTCOUNT_XOR2 = 462534423u;

	/// <summary>
	/// Shared by every instance; each fuzzed field in this class is created and read with it.
	/// </summary>
	public static FuzzingCoefficients boostInventoryCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = BOOSTCOUNT_XOR1,
		xor2 = BOOSTCOUNT_XOR2
	};

	private EntityController ec;

	private double m_startTime;

	private int m_defenseUses;

	private int m_attackUses;

	private Overlay m_overlay;

	private bool m_inSimulation;

	private FuzzedInt m_eventMaxUses;

	private FuzzedLong m_eventMaxDuration;

	private bool m_isGlobalExpiration;

	private FuzzedInt m_fuzzedLevel;

	/// <summary>
	/// Static, so the blessing error analytics event is sent at most once for all instances
	/// together, whichever guard trips first.
	/// </summary>
	private static bool m_message_sent = false;

	/// <summary>
	/// Level selects the config's effects, uses and duration; reading decodes the fuzzed value and
	/// writing replaces it.
	/// </summary>
	public int level
	{
		get
		{
			return m_fuzzedLevel.Get(ref boostInventoryCoefficients);
		}
		set
		{
			m_fuzzedLevel = FuzzedInt.Create(ref boostInventoryCoefficients, value);
		}
	}

	/// <summary>
	/// Starts with no event extras and level 1. m_startTime stays 0 until Reset or LoadObject, and
	/// m_overlay stays unset until InitOnceOnCreateNew.
	/// </summary>
	public BoostHelper(EntityController ec)
	{
		this.ec = ec;
		m_startTime = 0.0;
		m_inSimulation = false;
		m_isGlobalExpiration = false;
		m_eventMaxUses = FuzzedInt.Create(ref boostInventoryCoefficients, 0);
		m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, 0L);
		m_fuzzedLevel = FuzzedInt.Create(ref boostInventoryCoefficients, 1);
	}

	/// <summary>
	/// Restarts the clock at the current time and returns uses, event extras and level to the
	/// constructor defaults.
	/// </summary>
	public void Reset()
	{
		m_inSimulation = false;
		m_isGlobalExpiration = false;
		m_startTime = Main.getTime();
		m_defenseUses = 0;
		m_attackUses = 0;
		m_eventMaxUses = FuzzedInt.Create(ref boostInventoryCoefficients, 0);
		m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, 0L);
		m_fuzzedLevel = FuzzedInt.Create(ref boostInventoryCoefficients, 1);
	}

	public BoostHelperConfig Config()
	{
		return ec.c.boostHelperConfig;
	}

	public void TryToApplyBoost()
	{
		if (ec.GetTagComponent().HasTag(TagEnum.player_boost))
		{
			ApplyPlayerBoost();
		}
	}

	/// <summary>
	/// The progress bar branch needs m_overlay, so InitOnceOnCreateNew must have run first.
	/// </summary>
	public void OnAddedToSimulation()
	{
		m_inSimulation = true;
		if (!ec.IsEventBuilding() && ec.IsSelected() && GetOriginalDuration() > 0.0)
		{
			UpdateProgressBar();
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_default);
			m_overlay.SetProgressBarWorkers(ec);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
		ec.display.changeState("default");
		if (WinMgr.GetInstance().IsBattlePrepWinActive())
		{
			WinMgr.GetInstance().battlePrep.isDirty = true;
		}
	}

	public void OnMoveComplete(bool saveEntity)
	{
		if (saveEntity)
		{
			Main.GetInstance().UpdateEntity(ec);
		}
	}

	public bool HasDefenseUsesRemaining()
	{
		if (GetMaxDefenseUses() > 0 && m_defenseUses < GetMaxDefenseUses())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts only while the battle is being saved and the player is not visiting. Reaching the
	/// limit strips the effects and deletes the entity; otherwise the new count is saved through
	/// UpdateEntity.
	/// </summary>
	public void UpdateDefenseUses()
	{
		if (Main.GetInstance().ShouldSaveInBattle() && !Main.GetInstance().IsVisiting())
		{
			m_defenseUses++;
			if (GetMaxDefenseUses() > 0 && m_defenseUses >= GetMaxDefenseUses())
			{
				RemovePlayerBoost();
				if (Main.GetInstance().IsAtPeacefulHome())
				{
					Main.GetInstance().RemoveFromSimulation(ec);
				}
				Main.GetInstance().DeleteGameObject(ec);
			}
			else
			{
				Main.GetInstance().UpdateEntity(ec);
			}
		}
	}

	/// <summary>
	/// Counts only at the peaceful home; at the limit the effects are removed before the entity is
	/// deleted and taken out of the simulation.
	/// </summary>
	public void UpdateAttackUses()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			m_attackUses++;
			if (GetMaxAttackUses() > 0 && m_attackUses >= GetMaxAttackUses())
			{
				RemovePlayerBoost();
				Main.GetInstance().DeleteGameObject(ec);
				Main.GetInstance().RemoveFromSimulation(ec);
			}
			else
			{
				Main.GetInstance().UpdateEntity(ec);
			}
		}
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
	}

	/// <summary>
	/// The bar appears only for non-event entities already in the simulation, outside the map
	/// editor, with a positive duration. Golden age and winter blessing boosts get no buff
	/// highlight.
	/// </summary>
	public void Select()
	{
		if (!ec.IsEventBuilding() && m_inSimulation && !GlobalVars.inMapEditorMode && GetOriginalDuration() > 0.0)
		{
			UpdateProgressBar();
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_default);
			m_overlay.SetProgressBarWorkers(ec);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
		if ((ec.GetTagComponent().HasTag(TagEnum.boost) || ec.GetTagComponent().HasTag(TagEnum.player_boost)) && !ec.GetTagComponent().HasTag(TagEnum.event_boost_goldenage) && !ec.GetTagComponent().HasTag(TagEnum.global_expiration_event_boost_goldenage) && !ec.GetTagComponent().HasTag(TagEnum.event_boost_winter_blessing) && !ec.GetTagComponent().HasTag(TagEnum.global_expiration_event_boost_winter_blessing))
		{
			ShowBuffEffect();
		}
	}

	/// <summary>
	/// Collects the entities under each of the config's boostTags, so one carrying several tags is
	/// visited once per tag. Those within GetRange start buff mode from their current playback
	/// position.
	/// </summary>
	private void ShowBuffEffect()
	{
		List<EntityController> list = new List<EntityController>();
		foreach (TagEnum boostTag in Config().boostTags)
		{
			list.AddRange(Main.GetInstance().tagQuery.Get(boostTag));
		}
		foreach (EntityController item in list)
		{
			if (Util.AttackerRangeCheck(ec, item, GetRange()))
			{
				float roadBuffModePlaybackPosition = item.GetRoadBuffModePlaybackPosition();
				item.StartRoadBuffMode(roadBuffModePlaybackPosition);
			}
		}
	}

	public void Unselect()
	{
		if (!ec.IsEventBuilding())
		{
			m_overlay.SetProgressBarActive(false);
		}
		if (ec.GetTagComponent().HasTag(TagEnum.boost) || ec.GetTagComponent().HasTag(TagEnum.player_boost))
		{
			HideBuffEffect();
		}
	}

	/// <summary>
	/// Ends buff mode on every tagged entity with no range check, covering anything ShowBuffEffect
	/// started.
	/// </summary>
	private void HideBuffEffect()
	{
		List<EntityController> list = new List<EntityController>();
		foreach (TagEnum boostTag in Config().boostTags)
		{
			list.AddRange(Main.GetInstance().tagQuery.Get(boostTag));
		}
		foreach (EntityController item in list)
		{
			item.EndRoadBuffMode();
		}
	}

	/// <summary>
	/// Runs only at the peaceful home. While time remains the bar is refreshed. After that the
	/// entity is destroyed only if neither attack nor defense uses are configured, so use-limited
	/// boosts outlive their timer here.
	/// </summary>
	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		if (GetBoostTimeRemaining() > 0.0)
		{
			UpdateProgressBar();
		}
		else if (GetMaxAttackUses() < 1 && GetMaxDefenseUses() < 1)
		{
			if (!ec.IsEventBuilding())
			{
				Analytics.GetEvent<EventEvent>().BuildingExpired(Tag.GetStringFromTag(ec.entityId));
			}
			Destroy();
		}
	}

	/// <summary>
	/// Event buildings with global expiration use the entity's own duration clamped at 0. Others
	/// compare m_startTime plus GetOriginalDuration with the clock, which can go negative; a -1
	/// duration is negative at once.
	/// </summary>
	public double GetBoostTimeRemaining()
	{
		if (ec.IsEventBuilding() && ec.IsGlobalExpiration())
		{
			return Math.Max(0.0, ec.GetDuration());
		}
		return m_startTime + GetOriginalDuration() - Main.getTime();
	}

	private void UpdateProgressBar()
	{
		if (!ec.IsEventBuilding())
		{
			double boostTimeRemaining = GetBoostTimeRemaining();
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(boostTimeRemaining));
			// Fraction of the full duration left, e.g. 1440 of 2880 gives 0.5.
			m_overlay.UpdateProgressBarSlider((float)(boostTimeRemaining / GetOriginalDuration()));
		}
	}

	public void ApplyPlayerBoost()
	{
		foreach (BoostEffectConfig effect in Config().GetEffects(level))
		{
			AddPlayerBoostEffect(effect.type);
		}
	}

	/// <summary>
	/// boost_attack_resources is stored under STEALING_BONUS; every other effect uses its own tag
	/// as the stat key.
	/// </summary>
	public void AddPlayerBoostEffect(TagEnum key)
	{
		if (key == TagEnum.boost_attack_resources)
		{
			ec.pm.AddNonPersistent(TagEnum.STEALING_BONUS, GetBoostAmount(key));
		}
		else
		{
			ec.pm.AddNonPersistent(key, GetBoostAmount(key));
		}
	}

	public void RemovePlayerBoost()
	{
		if (!ec.GetTagComponent().HasTag(TagEnum.player_boost))
		{
			return;
		}
		foreach (BoostEffectConfig effect in Config().GetEffects(level))
		{
			RemovePlayerBoostEffect(effect.type);
		}
	}

	/// <summary>
	/// Subtracts GetBoostAmount as computed now, so it cancels the addition only if level and
	/// blessing stats are unchanged since the boost was applied.
	/// </summary>
	public void RemovePlayerBoostEffect(TagEnum key)
	{
		if (key == TagEnum.boost_attack_resources)
		{
			ec.pm.SubtractNonPersistent(TagEnum.STEALING_BONUS, GetBoostAmount(key));
		}
		else
		{
			ec.pm.SubtractNonPersistent(key, GetBoostAmount(key));
		}
	}

	/// <summary>
	/// Scales the effect amount by (100 + blessing)/100, truncates it, then adds the university
	/// bonus: amount 20, blessing 50, bonus 3 give 30 + 3 = 33. A missing effect, or a stat-size
	/// guard tripping, yields 0.
	/// </summary>
	public int GetBoostAmount(TagEnum type)
	{
		BoostEffectConfig effect = Config().GetEffect(type, level);
		if (effect != null)
		{
			int blessingAmount = Util.GetBoostBlessingAmount(ec.pm);
			if (GlobalVars.TechBlessingAmountPersistenceError && Math.Abs(ec.pm.GetTotalStat(TagEnum.TECH_BLESSING_AMOUNT)) > GlobalVars.TechBlessingAmountPersistenceErrorThreshold)
			{
				if (!m_message_sent)
				{
					Analytics.GetEvent<ErrorEvent>().Error("tech_blessing_amount_error", "GetBoostAmount", "tech blessing amount was too high");
					m_message_sent = true;
				}
				return 0;
			}
			// The ignore tag zeroes the blessing only after the tech blessing guard has run.
			if (ec.HasTag(TagEnum.ignore_blessing_library_tech))
			{
				blessingAmount = 0;
			}
			if (effect.isPercent && GlobalVars.BlessingAmountPersistenceError && Math.Abs(effect.amount * (100 + blessingAmount) / 100) > GlobalVars.BlessingAmountPersistenceErrorThreshold)
			{
				if (!m_message_sent)
				{
					Analytics.GetEvent<ErrorEvent>().Error("blessing_amount_error", "GetBoostAmount", "blessing amount was too high");
					m_message_sent = true;
				}
				return 0;
			}
			return (int)((float)effect.amount * (float)(100 + blessingAmount) / 100f) + GetUniversityBonus(type);
		}
		return 0;
	}

	/// <summary>
	/// Maps four boost types to their tech blessing stat; any other type gets no bonus.
	/// </summary>
	public int GetUniversityBonus(TagEnum type)
	{
		if (type == TagEnum.boost_hitpoints)
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_BLESSING_FORTIFICATION_HITPOINT_BONUS);
		}
		if (type == TagEnum.boost_attack_damage)
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_BLESSING_WEAPON_ATTACK_BONUS);
		}
		if (type == TagEnum.boost_defensive)
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_BLESSING_TOWER_ATTACK_BONUS);
		}
		if (type == TagEnum.boost_attack_resources)
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_BLESSING_LOOT_STEALING_BONUS);
		}
		return 0;
	}

	/// <summary>
	/// Defaults to true when the level has no such effect.
	/// </summary>
	public bool GetBoostIsPercent(TagEnum key)
	{
		if (Config().HasEffect(key, level))
		{
			return Config().GetEffect(key, level).isPercent;
		}
		return true;
	}

	public float GetRange()
	{
		return Config().range;
	}

	/// <summary>
	/// Returns -1 when a non-event entity's level-1 config duration is negative. Otherwise the
	/// level's config duration, floored at 0, plus the event extra is multiplied by 60, then by
	/// (100 + duration bonus)/100 unless the ignore tag is set: 30 + 10 with bonus 20 gives 40 * 60
	/// * 1.2 = 2880.
	/// </summary>
	public double GetOriginalDuration()
	{
		if (!Util.IsEventBlessing(ec.entityId) && !Util.IsEventBuilding(ec.entityId) && Config().GetDuration(1) < 0.0)
		{
			return -1.0;
		}
		double val = Config().GetDuration(level);
		val = Math.Max(0.0, val);
		if (ec.HasTag(TagEnum.ignore_blessing_library_tech))
		{
			return Math.Max(0.0, val + (double)m_eventMaxDuration.Get(ref boostInventoryCoefficients)) * 60.0;
		}
		int durationBonus = Util.GetBoostBlessingDuration(ec.pm);
		return Math.Max(0.0, val + (double)m_eventMaxDuration.Get(ref boostInventoryCoefficients)) * 60.0 * (100.0 + (double)durationBonus) / 100.0;
	}

	/// <summary>
	/// Uses the level-1 mayan multiplier effect while any event_boost_mayan entity exists, else 1.
	/// </summary>
	public static double GetUsesMultiplier()
	{
		if (Main.GetInstance().tagQuery.GetOne(TagEnum.event_boost_mayan) != null)
		{
			return Main.gameConfig.entities[TagEnum.event_boost_mayan].boostHelperConfig.GetEffect(TagEnum.event_boost_mayan_multiplier, 1).amount;
		}
		return 1.0;
	}

	/// <summary>
	/// A configured limit of 0 or less passes through without event extras. Otherwise base plus
	/// extra is scaled by GetUsesMultiplier and rounded by Convert.ToInt16, half to even, which
	/// throws outside the short range: (5 + 2) * 1.5 = 10.5 gives 10.
	/// </summary>
	private int GetMaxDefenseUses()
	{
		int maxDefenseUses = Config().GetMaxDefenseUses(level);
		int totalUses = ((maxDefenseUses <= 0) ? maxDefenseUses : (maxDefenseUses + m_eventMaxUses.Get(ref boostInventoryCoefficients)));
		double usesMultiplier = GetUsesMultiplier();
		return Convert.ToInt16(usesMultiplier * (double)totalUses);
	}

	/// <summary>
	/// Any value above -1 is truncated and stored, so -0.5 stores 0. Lower values give event
	/// blessings the config default and leave others unchanged. The global expiration flag is
	/// overwritten on every call.
	/// </summary>
	public void SetDuration(double durationMinutes, bool isGlobalExpiration = false)
	{
		if (durationMinutes > -1.0)
		{
			m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, (long)durationMinutes);
		}
		else if (Util.IsEventBlessing(ec.entityId))
		{
			m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, (long)Config().defaultDuration);
		}
		m_isGlobalExpiration = isGlobalExpiration;
	}

	/// <summary>
	/// Same rules as GetMaxDefenseUses, applied to the attack limit.
	/// </summary>
	private int GetMaxAttackUses()
	{
		int maxAttackUses = Config().GetMaxAttackUses(level);
		int totalUses = ((maxAttackUses <= 0) ? maxAttackUses : (maxAttackUses + m_eventMaxUses.Get(ref boostInventoryCoefficients)));
		double usesMultiplier = GetUsesMultiplier();
		return Convert.ToInt16(usesMultiplier * (double)totalUses);
	}

	/// <summary>
	/// Converts totals into extras over the config: with 3 base attack uses, 5 uses stores 2; the
	/// defense base is subtracted only when no attack base exists. Duration likewise keeps only the
	/// excess over the floored config duration, e.g. 90 over 60 gives 30, or 0 when not above it.
	/// </summary>
	public void SetEventStats(int uses, double duration)
	{
		int maxAttackUses = Config().GetMaxAttackUses(level);
		int maxDefenseUses = Config().GetMaxDefenseUses(level);
		if (maxAttackUses > 0 && uses > 0)
		{
			uses -= maxAttackUses;
		}
		else if (maxDefenseUses > 0 && uses > 0)
		{
			uses -= maxDefenseUses;
		}
		if (duration < 0.0 && Util.IsEventBlessing(ec.entityId))
		{
			duration = Config().defaultDuration;
		}
		double val = Config().GetDuration(level);
		val = Math.Max(0.0, val);
		if (duration > val)
		{
			duration -= val;
		}
		else
		{
			duration = 0.0;
		}
		m_eventMaxUses = FuzzedInt.Create(ref boostInventoryCoefficients, uses);
		// Only event blessings without global expiration store the duration extra.
		if (Util.IsEventBlessing(ec.entityId) && !m_isGlobalExpiration)
		{
			SetDuration(duration);
		}
	}

	/// <summary>
	/// Adds to the existing extras rather than replacing them. A negative duration falls back to
	/// the level's config duration, then to the default. Unless the ignore tag is set, it is then
	/// multiplied by the duration blessing value over 100 (60 at 50 gives 30) and truncated before
	/// adding.
	/// </summary>
	public void AddEventStats(int uses, double duration)
	{
		if (duration < 0.0)
		{
			duration = Config().GetDuration(level);
			if (duration < 0.0)
			{
				duration = Config().defaultDuration;
			}
		}
		if (!ec.HasTag(TagEnum.ignore_blessing_library_tech))
		{
			int boostBlessingDuration = Util.GetBoostBlessingDuration(ec.pm);
			duration = duration * (float)boostBlessingDuration / 100.0;
		}
		m_eventMaxUses = FuzzedInt.Create(ref boostInventoryCoefficients, m_eventMaxUses.Get(ref boostInventoryCoefficients) + uses);
		m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, m_eventMaxDuration.Get(ref boostInventoryCoefficients) + (long)duration);
	}

	/// <summary>
	/// Strips the effects and leaves the simulation; the object is deleted only when battle saving
	/// applies. A mayan boost triggers the trap blessing, and an expiring event building makes
	/// every blessing entity recheck its uses.
	/// </summary>
	private void Destroy()
	{
		RemovePlayerBoost();
		Main.GetInstance().RemoveFromSimulation(ec);
		if (Main.GetInstance().ShouldSaveInBattle())
		{
			Main.GetInstance().DeleteGameObject(ec);
		}
		if (ec.entityId == TagEnum.event_boost_mayan)
		{
			Util.ApplyTrapBlessing();
		}
		if (ec.HasTag(TagEnum.event_building))
		{
			IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.blessing);
			for (int i = 0; i < list.Count; i++)
			{
				list[i].CheckBoostUses();
			}
		}
	}

	/// <summary>
	/// Deletes the entity when either configured limit has been reached.
	/// </summary>
	public void CheckUses()
	{
		if ((GetMaxDefenseUses() > 0 && m_defenseUses >= GetMaxDefenseUses()) || (GetMaxAttackUses() > 0 && m_attackUses >= GetMaxAttackUses()))
		{
			RemovePlayerBoost();
			Main.GetInstance().DeleteGameObject(ec);
			Main.GetInstance().RemoveFromSimulation(ec);
		}
	}

	/// <summary>
	/// Adds one row per shown effect, then a use-count row for each configured limit, then a time
	/// row. In simple mode the time row shows the full GetOriginalDuration and returns. Otherwise
	/// it shows time remaining, labelled by m_isGlobalExpiration, and a globally expiring boost
	/// with no time left shows the expired text.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool simple = false)
	{
		List<BoostEffectConfig> effects = Config().GetEffects(level);
		if (effects != null)
		{
			foreach (BoostEffectConfig item in effects)
			{
				if (!item.shouldShow)
				{
					continue;
				}
				InfoBarData infoBarData = new InfoBarData();
				infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(item.effectTitle);
				string empty = string.Empty;
				empty = ((!GetBoostIsPercent(item.type)) ? string.Empty : "%");
				if (item.type == TagEnum.boost_forest_defenders && Util.HasTankDefenders(ec.pm))
				{
					// With tank defenders the shown count is one less than the boost amount.
					int defenders = GetBoostAmount(item.type) - 1;
					infoBarData.title = "+" + defenders.ToString();
				}
				else if (item.type == TagEnum.event_boost_turkey_spawn_rate)
				{
					infoBarData.title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(item.effectDesc), item.min, item.max);
				}
				else if (item.type == TagEnum.event_boost_turkey_max)
				{
					infoBarData.title = GetBoostAmount(item.type) + empty;
				}
				else if (item.type == TagEnum.event_boost_wolf_spawn_rate)
				{
					// Min and max are multiplied by 0.01666667 and truncated, so 300 shows as 5.
					infoBarData.title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(item.effectDesc), (int)((float)item.min * 0.01666667f), (int)((float)item.max * 0.01666667f));
				}
				else if (item.type == TagEnum.event_boost_wolf_max)
				{
					infoBarData.title = GetBoostAmount(item.type) + empty;
				}
				else if (item.type == TagEnum.boost_attack_healing)
				{
					infoBarData.title = (GetBoostAmount(item.type) / Config().rateInSecs).ToString();
				}
				else if (item.type == TagEnum.boost_town_center_instant_upgrade)
				{
					if (item.amount == 1)
					{
						infoBarData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_time_instant");
					}
					else
					{
						infoBarData.title = string.Empty;
					}
				}
				else if (item.type == TagEnum.TECH_UPGRADE_COST_REDUCTION || item.type == TagEnum.TECH_AGE_COST_REDUCTION)
				{
					infoBarData.title = "-" + GetBoostAmount(item.type) + empty;
				}
				else if (item.type == TagEnum.boost_upgrade_cost_reduction_no_level_1)
				{
					// At level 0 the title is never assigned, but the row is still added.
					if (level > 0)
					{
						infoBarData.title = "-" + GetBoostAmount(item.type) + empty;
					}
				}
				else
				{
					infoBarData.title = "+" + GetBoostAmount(item.type) + empty;
				}
				infoBarData.spriteId = item.effectSpriteID;
				infoBarData.max = 1f;
				infoBarData.current = 0f;
				infoBarDataList.Add(infoBarData);
			}
		}
		if (GetMaxDefenseUses() > 0)
		{
			InfoBarData infoBarData2 = new InfoBarData();
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defense_uses");
			infoBarData2.title = m_defenseUses + " / " + GetMaxDefenseUses();
			infoBarData2.max = GetMaxDefenseUses();
			infoBarData2.current = m_defenseUses;
			infoBarData2.spriteId = "icon_action_defense_uses";
			infoBarDataList.Add(infoBarData2);
		}
		if (GetMaxAttackUses() > 0)
		{
			InfoBarData infoBarData3 = new InfoBarData();
			infoBarData3.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_uses");
			infoBarData3.title = m_attackUses + " / " + GetMaxAttackUses();
			infoBarData3.max = GetMaxAttackUses();
			infoBarData3.current = m_attackUses;
			infoBarData3.spriteId = "icon_action_defense_uses";
			infoBarDataList.Add(infoBarData3);
		}
		if (simple)
		{
			InfoBarData infoBarData4 = new InfoBarData();
			infoBarData4.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
			infoBarData4.title = UIMarkup.GetTimeString(GetOriginalDuration());
			infoBarData4.max = 1f;
			infoBarData4.current = 1f;
			infoBarData4.spriteId = "icon_action_duration";
			infoBarDataList.Add(infoBarData4);
			return;
		}
		if (GetBoostTimeRemaining() > 0.0 && !m_isGlobalExpiration)
		{
			InfoBarData infoBarData5 = new InfoBarData();
			infoBarData5.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
			infoBarData5.title = UIMarkup.GetTimeString(GetBoostTimeRemaining());
			infoBarData5.max = 1f;
			infoBarData5.current = 1f;
			infoBarData5.spriteId = "icon_action_duration";
			infoBarDataList.Add(infoBarData5);
		}
		else if (GetBoostTimeRemaining() > 0.0 && m_isGlobalExpiration)
		{
			InfoBarData infoBarData6 = new InfoBarData();
			infoBarData6.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
			infoBarData6.title = UIMarkup.GetTimeString(GetBoostTimeRemaining());
			infoBarData6.max = 1f;
			infoBarData6.current = 1f;
			infoBarData6.spriteId = "icon_action_duration";
			infoBarDataList.Add(infoBarData6);
		}
		else if (m_isGlobalExpiration)
		{
			InfoBarData infoBarData7 = new InfoBarData();
			infoBarData7.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
			double boostTimeRemaining = GetBoostTimeRemaining();
			infoBarData7.title = ((!(boostTimeRemaining > 0.0)) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("expired") : UIMarkup.GetTimeString(boostTimeRemaining));
			infoBarData7.max = 1f;
			infoBarData7.current = 1f;
			infoBarData7.spriteId = "icon_action_duration";
			infoBarDataList.Add(infoBarData7);
		}
	}

	public object GetSaveObject()
	{
		// Everything is saved as strings; the event duration extra goes under the key duration.
		return new Dictionary<string, object>
		{
			["m_startTime"] = m_startTime.ToString(),
			["m_defenseUses"] = m_defenseUses.ToString(),
			["m_attackUses"] = m_attackUses.ToString(),
			["m_eventMaxUses"] = m_eventMaxUses.Get(ref boostInventoryCoefficients).ToString(),
			["duration"] = m_eventMaxDuration.Get(ref boostInventoryCoefficients).ToString(),
			["level"] = level.ToString()
		};
	}

	public void LoadObject(object obj)
	{
		// obj must be a Dictionary<string, object>; any other type leaves dictionary null.
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		// m_startTime is required. Commas become dots before the invariant parse, so a value
		// written by double.ToString under a comma-decimal culture still reads back.
		m_startTime = double.Parse(((string)dictionary["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		if (dictionary.ContainsKey("m_defenseUses"))
		{
			m_defenseUses = int.Parse((string)dictionary["m_defenseUses"]);
		}
		if (dictionary.ContainsKey("m_attackUses"))
		{
			m_attackUses = int.Parse((string)dictionary["m_attackUses"]);
		}
		if (dictionary.ContainsKey("m_eventMaxUses"))
		{
			m_eventMaxUses = FuzzedInt.Create(ref boostInventoryCoefficients, int.Parse((string)dictionary["m_eventMaxUses"]));
		}
		// Both duration keys are read; when both exist, duration wins because it is applied last.
		if (dictionary.ContainsKey("m_eventMaxDuration"))
		{
			m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, long.Parse((string)dictionary["m_eventMaxDuration"]));
		}
		if (dictionary.ContainsKey("duration"))
		{
			m_eventMaxDuration = FuzzedLong.Create(ref boostInventoryCoefficients, long.Parse((string)dictionary["duration"]));
		}
		if (dictionary.ContainsKey("level"))
		{
			level = Convert.ToInt32(dictionary["level"]);
		}
	}

	public bool IsGlobalExpiration()
	{
		return m_isGlobalExpiration;
	}
}
