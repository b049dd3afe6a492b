/*
 * Drives one wonder building through its lifecycle: staged resource contributions, a timed citizen
 * job for each stage, a tap-to-finish step, the built state that grants passive and collectable
 * powers, and replacement by another wonder. A StateMachine2 holds the phase as integer ids, and
 * code moves the wonder on by setting nextState, which the handlers registered in InitStateMachine
 * react to. The constructor must therefore be followed by InitOnceOnCreateNew before anything
 * reads m_stateMachine or m_overlay. Contributed resources, start times, time scale, citizen count
 * and reward amount are held in fuzzed form through one shared static coefficient set, and are
 * decoded on read and on save. Collecting a power stamps m_bonusStartTime, which drives the
 * cooldown that FixedUpdate checks before it offers the power again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WonderHelper {

	/// <summary>
	/// The constants feed contributedCoefficients below; every fuzzed field in this class is
	/// created and read with that one shared set.
	/// </summary>
	static System.Action dvh;private const int FAKE_RANDOM = 123456789;private const uint CONTRIBUTED_XOR1 = 0xc8965f4b;private const uint CONTRIBUTED_XOR2 = 0x218cf6b6;

	/// <summary>
	/// Save-file names of the states. GetSaveObject and LoadObject map between these strings and
	/// the integer ids below, so renaming a string stops older saves from restoring that state.
	/// </summary>
	private static string STATE_IDLE = "state_idle";

	private static string STATE_CONSTRUCTION = "state_construction";

	private static string STATE_WORKING = "state_working";

	private static string STATE_FINISHED = "state_finished";

	private static string STATE_TAP_TO_FINISH = "state_tap_to_finish";

	private static string STATE_REPLACING = "state_replacing";

	/// <summary>
	/// Integer ids of the six states, 0 to 5; InitStateMachine creates the machine with capacity 6
	/// to match them.
	/// </summary>
	private static int STATE_IDLE2 = 0;

	private static int STATE_CONSTRUCTION2 = 1;

	private static int STATE_WORKING2 = 2;

	private static int STATE_FINISHED2 = 3;

	private static int STATE_TAP_TO_FINISH2 = 4;

	private static int STATE_REPLACING2 = 5;

	private EntityController ec;

	private StateMachine2 m_stateMachine;

	private StatsHelper2 m_stats;

	/// <summary>
	/// Shared by every instance; all Create, CreateAndAdd, CreateAndRemove and Get calls in this
	/// class pass this same set by ref.
	/// </summary>
	public static FuzzingCoefficients contributedCoefficients = new FuzzingCoefficients() { random = FAKE_RANDOM, xor1 = CONTRIBUTED_XOR1, xor2 = CONTRIBUTED_XOR2 };
	/// <summary>
	/// Running total paid into construction, in the contribution currency. NumStagesComplete
	/// derives completed stages from it, and FinishWork and GiveRebate compare it with the full
	/// construction cost.
	/// </summary>
	private FuzzedInt m_resourcesContributed;

	private FuzzedLong fuzzedStartTime;
	/// <summary>
	/// Time the current work or replace job started, in Main.getTime units. It is stored as a
	/// FuzzedLong, so the setter truncates fractions: 1234.9 is read back as 1234.
	/// </summary>
	private double m_startTime {
		get { return fuzzedStartTime.Get(ref contributedCoefficients); }
		set { fuzzedStartTime = FuzzedLong.Create(ref contributedCoefficients, (long)value); }
	}

	private FuzzedLong fuzzedTempBonusEndTime;
	/// <summary>
	/// Time an activated temporary boost ends. IsWonderBonusActive compares it with now, and Reset
	/// sets it to 0.
	/// </summary>
	private double m_tempBonusEndTime {
		get { return fuzzedTempBonusEndTime.Get(ref contributedCoefficients); }
		set { fuzzedTempBonusEndTime = FuzzedLong.Create(ref contributedCoefficients, (long)value); }
	}

	private FuzzedInt fuzzedTimeScaleInteger;
	private FuzzedInt fuzzedTimeScaleFractional;
	/// <summary>
	/// Work speed multiplier, split into a whole part and thousandths so it fits in two FuzzedInts.
	/// Example: 1.25 is stored as 1 and 250 and is read back as 1 + 250 / 1000.0 = 1.25. Digits
	/// past the third decimal are dropped, so 1.2349 reads back as 1.234.
	/// </summary>
	private double m_timeScale {
		get { return fuzzedTimeScaleInteger.Get(ref contributedCoefficients) + fuzzedTimeScaleFractional.Get(ref contributedCoefficients) / 1000.0; }
		set {
			fuzzedTimeScaleInteger = FuzzedInt.Create(ref contributedCoefficients, (int)value);
			fuzzedTimeScaleFractional = FuzzedInt.Create(ref contributedCoefficients, (int)((value * 1000.0) % 1000.0));
		}
	}

	private FuzzedInt fuzzedCitizenUsed;
	/// <summary>
	/// Citizens recorded for the running job when TimeCitizenConfigEnabled is on. A value of 0
	/// means nothing is recorded, and NumCitizensConsumed then falls back to the config.
	/// </summary>
	private int m_citizenUsed {
		get { return fuzzedCitizenUsed.Get(ref contributedCoefficients); }
		set { fuzzedCitizenUsed = FuzzedInt.Create(ref contributedCoefficients, value); }
	}

	/// <summary>
	/// Set by DoJobBuyThrough and cleared by the WORKING2 and REPLACING2 tick handlers, which
	/// finish the job when it is set, however much time has passed.
	/// </summary>
	private bool m_buyThroughFlag;

	/// <summary>
	/// Battle healing clock. m_battleTimer grows by 130 on each FixedUpdate away from home, and
	/// m_lastBattleTick holds its value at the last heal pulse.
	/// </summary>
	private int m_lastBattleTick;

	private int m_battleTimer;

	/// <summary>
	/// Time the last power was collected. The cooldown ends at m_bonusStartTime plus
	/// GetWonderBonusProcessTime, so a value of 0 makes a collectable power available at once.
	/// </summary>
	private double m_bonusStartTime;

	/// <summary>
	/// True while a speed-up request waits for the server. Action icons refuse input and the tick
	/// handlers hold off finishing while it is set.
	/// </summary>
	private bool m_speedUpInFlight;

	private Overlay m_overlay;

	/// <summary>
	/// Pick shown above the wonder when a collectable power is ready; m_finishPick is the separate
	/// pick used in the tap-to-finish state.
	/// </summary>
	private GuitarPickController m_guitarPick;

	private GuitarPickController m_finishPick;

	private bool m_noxp;

	/// <summary>
	/// While set, the next Process call for a collectable power either hides the pick or clears the
	/// flag, depending on whether the power has room, instead of showing a disabled pick.
	/// </summary>
	private bool m_hideDisabledPick;

	/// <summary>
	/// Heal applied on each battle pulse to every damaged defender in range. OnAddedToSimulation
	/// loads it from config when the wonder is not at home.
	/// </summary>
	private float m_WonderHeal;

	/// <summary>
	/// Records whether the road bonus is applied, so ApplyLibraryDependentStats knows whether to
	/// swap it.
	/// </summary>
	private bool m_connectedToRoad;

	private FuzzedInt fuzzedRewardAmount;
	/// <summary>
	/// Random amount of the last ranged resource reward. It is set during collection, reset to 0 at
	/// the end of it, and written into the save.
	/// </summary>
	private int m_rewardAmount {
		get { return fuzzedRewardAmount.Get(ref contributedCoefficients); }
		set { fuzzedRewardAmount = FuzzedInt.Create(ref contributedCoefficients, value); }
	}

	/// <summary>
	/// Mirrors whether the "boost" group objects are shown, so ToggleWonderBoost acts only when the
	/// state changes.
	/// </summary>
	private bool m_isShowingWonderBoost;

	/// <summary>
	/// Entities that got the buff particle in ShowBuffEffect, kept so HideBuffEffect stops exactly
	/// those.
	/// </summary>
	private List<EntityController> m_buffedTargets;

	/// <summary>
	/// Only stores the entity and its stats. InitOnceOnCreateNew must run next to create the buff
	/// list, the overlay reference and the state machine that the other methods use.
	/// </summary>
	public WonderHelper(EntityController ec) {
		this.ec = ec;
		m_stats = ec.m_stats;
	}

	/// <summary>
	/// Returns the wonder to idle with nothing contributed, time scale 1 and no boost. It uses
	/// m_buffedTargets and m_stateMachine, so InitOnceOnCreateNew must have run first.
	/// </summary>
	public void Reset() {
		m_buffedTargets.Clear();
		m_battleTimer = 0;
		m_lastBattleTick = 0;
		m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE2;
		m_stateMachine.ReenterCurrentState();
		m_hideDisabledPick = false;
		m_resourcesContributed = FuzzedInt.Create(ref contributedCoefficients, 0);
		fuzzedStartTime = FuzzedLong.Create(ref contributedCoefficients, 0);
		fuzzedTimeScaleInteger = FuzzedInt.Create(ref contributedCoefficients, 1);
		fuzzedTimeScaleFractional = FuzzedInt.Create(ref contributedCoefficients, 0);
		fuzzedCitizenUsed = FuzzedInt.Create(ref contributedCoefficients, 0);
		m_noxp = false;
		m_bonusStartTime = 0;
		m_WonderHeal = 0;
		m_rewardAmount = 0;
		m_tempBonusEndTime = 0;
		m_isShowingWonderBoost = false;
	}

	public WonderHelperConfig Config() {
		return ec.c.wonderHelperConfig;
	}

	/// <summary>
	/// With TimeCitizenConfigEnabled on, a running job reports the count stored when it started, so
	/// a config change mid-job does not alter it; with no job running it reports the override
	/// count. With the flag off, the base numCitizens is used.
	/// </summary>
	public int NumCitizensConsumed() {
		if (GlobalVars.TimeCitizenConfigEnabled) {
			if (m_citizenUsed > 0) {
				return m_citizenUsed;
			}

			return Config().overrideNumCitizens;
		}

		return Config().numCitizens;
	}

	public int GetOriginalCitizenAmount() {
		return Config().numCitizens;
	}

	public int NumStages() {
		return Config().stages;
	}

	public int NumStagesComplete() {
		// Once the wonder is finished, every stage counts as complete whatever the contributed
		// total, which matters after StartReplace or InstantWonderReplace.
		if (IsConstructed()) {
			return NumStages();
		}
		// to use the int type division instead of the double or Math.Floor
		int resourcesContributed = m_resourcesContributed.Get(ref contributedCoefficients);
		// Adding half a stage before dividing rounds to the nearest stage. Example: a stage amount
		// of 1000 with 2600 contributed gives (2600 + 500) / 1000 = 3. GetContributionAmount must
		// be nonzero, so the construction cost must be at least the number of stages.
		return (resourcesContributed + (GetContributionAmount() / 2)) / GetContributionAmount();
	}

	public bool IsPlayerStatContainer(string statName) {
		return false;
	}

	public string GetJobType() {
		return "BUILDING";
	}

	public Bounds GetJobSite() {
		return ec.isobody.GetBounds();
	}

	public Bounds GetWorkSite() {
		return ec.isobody.GetBounds();
	}

	public bool IsJobComplete() {
		// This reads nextState, so the job counts as complete as soon as a move out of working or
		// replacing has been requested, even before the machine ticks.
		return (m_stateMachine.nextState != STATE_WORKING2 && m_stateMachine.nextState != STATE_REPLACING2);
	}

	public bool CanBuyThrough() {
		// Both branches compare the entity's buy-through cost with the player's gem total. No
		// other state can be bought through.
		if (m_stateMachine.currentState == STATE_WORKING2) {
			return ec.GetJobBuyThroughCost(0) <= ec.pm.GetTotalStat(TagEnum.GEMS);
		} else if (m_stateMachine.currentState == STATE_REPLACING2) {
			return ec.GetJobBuyThroughCost(0) <= ec.pm.GetTotalStat(TagEnum.GEMS);
		}
		return false;
	}

	/// <summary>
	/// Gems are charged at once, but the job is only flagged through m_buyThroughFlag; the WORKING2
	/// or REPLACING2 tick handler then finishes it.
	/// </summary>
	public void DoJobBuyThrough() {
		// Despite its name, this holds the player's gem total, which analytics receives as the
		// balance before spending.
		int playerLevel = ec.pm.GetTotalStat(TagEnum.GEMS);
		Analytics.Platform.SpendEvent("finish", "building", "wonder", TagEnum.GEMS, ec.GetJobBuyThroughCost(0), Tag.GetStringFromTag(ec.entityId), NumStagesComplete() + 1, 1, playerLevel, 0);
		ec.pm.SimSubtract(TagEnum.GEMS, ec.GetJobBuyThroughCost(0));
		m_buyThroughFlag = true;
	}

	public bool IsConstructed() {
		// Finished means nextState is FINISHED2. ProcessWonderPower and many other checks rely on
		// this, so callers set nextState before they process powers.
		return m_stateMachine.nextState == STATE_FINISHED2;
	}

	/// <summary>
	/// Builds the action buttons from nextState. Construction offers contribute and change, working
	/// offers finish and cancel, finished offers replace, and replacing offers finish. A
	/// constructed wonder with reset or temp boost powers also gets those buttons. Most button
	/// actions first refuse input while a speed-up is in flight.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList) {
		if (m_stateMachine.nextState == STATE_CONSTRUCTION2) {
			ActionIconData iconWork = new ActionIconData();
			iconWork.id = "action_work";
			iconWork.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_work");
			iconWork.icon = "upgrade";
			iconWork.costType = GetContributionType();
			iconWork.cost = GetContributionAmount();
			iconWork.citizensConsumed = NumCitizensConsumed();
			// The discount badge shows only when GetContributionPercentDiscount finds the
			// discounted stage price below the original one.
			iconWork.showDiscount = GetContributionPercentDiscount() > 0;
			iconWork.action = () => {
				WinMgr.GetInstance().ShowWorkWin(ec);
			};
			actionIconDataList.Add(iconWork);
		}
		if (m_stateMachine.nextState == STATE_WORKING2) {
			// Gem cost of finishing now. With the speed-up override and an active archive, a
			// positive cost turns the button into the item window instead of a gem price.
			int cost = ec.GetJobBuyThroughCost(0);

			// If we have Instant To Speed Up enabled, we shouldn't be selling diamonds for this action.
			// Revert to the Speed Up item use window.
			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && cost > 0) {
				ActionIconData iconFinish = new ActionIconData();
				iconFinish.id = "action_finish";
				iconFinish.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				iconFinish.icon = "finish";
				iconFinish.action = () => {
					// if speed up is in flight we should block the user
					if( m_speedUpInFlight ) {
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
						return;
					}

					SpeedableTarget st = new SpeedableTarget();
					st.ec = ec;
					st.Init();

					WinMgr.GetInstance().ShowSpeedUpUseWin(st);
				};
				actionIconDataList.Add(iconFinish);
			// Revert to regular Buyout
			} else {
				ActionIconData iconFinish = new ActionIconData();
				iconFinish.id = "action_finish";
				iconFinish.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish");
				iconFinish.cost = cost;
				iconFinish.costType = TagEnum.GEMS;
				iconFinish.icon = "finish";
				iconFinish.action = () => {
					// if speed up is in flight we should block the user
					if( m_speedUpInFlight ) {
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
						return;
					}

					// The entity checks the gem balance; when the player is short, the
					// NotEnoughCrowns window opens instead.
					if (ec.CanBuyThrough()) {
						ec.DoBuyThrough();
					} else {
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				};
				actionIconDataList.Add(iconFinish);
			}

			// Cancel is offered only while working, and the popup it opens states whether the
			// refund is full or half.
			ActionIconData iconCancel = new ActionIconData();
			iconCancel.id = "action_cancel";
			iconCancel.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
			iconCancel.icon = "cancel";
			iconCancel.action = () => {
				// if speed up is in flight we should block the user
				if( m_speedUpInFlight ) {
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
					return;
				}

				ShowWonderCancelPopup();
			};
			actionIconDataList.Add(iconCancel);
		}
		// Change, while under construction, and replace, once built, share one button. When rails
		// mode forbids wonder changes, the button keeps its icon but its action does nothing.
		if (m_stateMachine.nextState == STATE_CONSTRUCTION2 || m_stateMachine.nextState == STATE_FINISHED2) {
			ActionIconData iconAction = new ActionIconData();
			iconAction.icon = "wonderswap";
			if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.NoWonderChange()) {
				iconAction.action = () => { return; };
			} else {
				iconAction.action = () => {
					// if speed up is in flight we should block the user
					if( m_speedUpInFlight ) {
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
						return;
					}

					WinMgr.GetInstance().ShowWonderReplaceWin(ec);
				};
			}
			if (m_stateMachine.nextState == STATE_CONSTRUCTION2) {
				iconAction.id = "wonder_change_action";
				iconAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_change_action");
			} else {
				iconAction.id = "wonder_replace_action";
				iconAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_replace_action");
			}
			actionIconDataList.Add(iconAction);
		}
		if (m_stateMachine.nextState == STATE_REPLACING2) {
			// Replace time comes from the wonder's age index and is converted to gems. The button
			// shows the cost computed with the true flag, while BuyThroughReplace recomputes it
			// with false and checks gems again before charging.
			int index = Util.GetAgeRequirement(ec.entityId, 0, true);
			int timeCost = BuyoutCalculator.ConvertTimeToGems(GlobalVars.GetWonderReplaceTime(index), true);

			// If we have Instant To Speed Up enabled, we shouldn't be selling diamonds for this action.
			// Revert to the Speed Up item use window.
			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && timeCost > 0) {
				ActionIconData iconFinish = new ActionIconData();
				iconFinish.id = "action_finish";
				iconFinish.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				iconFinish.icon = "finish";
				iconFinish.action = () => {
					// if speed up is in flight we should block the user
					if( m_speedUpInFlight ) {
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
						return;
					}

					SpeedableTarget st = new SpeedableTarget();
					st.ec = ec;
					st.Init();
					WinMgr.GetInstance().ShowSpeedUpUseWin(st);
				};
				actionIconDataList.Add(iconFinish);
			} else {
				ActionIconData iconFinish = new ActionIconData();
				iconFinish.id = "action_finish";
				iconFinish.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish");
				iconFinish.cost = timeCost;
				iconFinish.costType = TagEnum.GEMS;
				iconFinish.icon = "finish";
				iconFinish.action = () => {
					// if speed up is in flight we should block the user
					if( m_speedUpInFlight ) {
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
						return;
					}

					// A zero cost finishes the replace at once with no confirmation. A positive
					// cost needs enough gems and a yes in the popup.
					if (timeCost > 0) {
						if (timeCost <= ec.pm.GetTotalStat(TagEnum.GEMS)) {
							string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
							string message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(timeCost), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
							WinMgr.GetInstance().ShowYesNoPopup(title, message, true, timeCost - 1, new System.Action(BuyThroughReplace));
						} else {
							WinMgr.GetInstance().NotEnoughCrowns();
						}
					} else {
						BuyThroughReplace();
					}
				};
				actionIconDataList.Add(iconFinish);
			}
		}
		// Uses the entity's IsConstructed. Both power buttons are enabled only after the cooldown
		// from the last collection has run out, and each action checks the time again, so a stale
		// button does nothing.
		if (ec.IsConstructed()) {


				if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_reset_wonder_powers)) {
					ActionIconData iconAction = new ActionIconData();
					iconAction.id = "action_reset_powers";
					iconAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("reset_wonders");
					iconAction.icon = "finish_cooldown_food";
					iconAction.canDo = new CanDoDelegate(() => {
						return Main.getTime() > (m_bonusStartTime + GetWonderBonusProcessTime());
					});
					iconAction.action = () => {
						if (Main.getTime() > (m_bonusStartTime + GetWonderBonusProcessTime())) {
							CollectWonderPowerResetWonderPowers();
						}
					};
					actionIconDataList.Add(iconAction);
				}

				if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)) {
					ActionIconData iconAction = new ActionIconData();
					iconAction.id = "action_wonder_bonus";
					iconAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("enable_wonder_boost");
					iconAction.icon = "finish_cooldown_food";
					iconAction.canDo = new CanDoDelegate(() => {
						return Main.getTime() > (m_bonusStartTime + GetWonderBonusProcessTime());
					});
					iconAction.action = () => {
						if (Main.getTime() > (m_bonusStartTime + GetWonderBonusProcessTime())) {
							CollectTemporaryWonderBoost();
						}
					};
					actionIconDataList.Add(iconAction);
				}
		}
	}

	/// <summary>
	/// Offers a full refund when less than FREE_CANCEL_BUFFER of work time has passed, and half
	/// otherwise, matching GetRefund. Example: a work time of 3600 with 3590 left gives progress
	/// 10, a full refund when the buffer is above 10.
	/// </summary>
	public void ShowWonderCancelPopup() {
		string bodyString = "popup_wonder_refund_half";
		double workProgress = GetWorkTime() - GetJobTimeLeft();
		if (workProgress < GlobalVars.FREE_CANCEL_BUFFER) {
			bodyString = "popup_wonder_refund_full";
		}

		WinMgr.GetInstance().ShowYesNoPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyString), NumericFormatter.ToDelimitedString(GetRefund().Value), UIMarkup.GetResourceTextIcon(GetRefund().Key)), (System.Action)(() => {
			// The yes action cancels only if the job is still working when confirmed, since it may
			// have finished while the popup was open.
			if (m_stateMachine.currentState == STATE_WORKING2) {
				CancelWork();
			}
		}));
	}

	/// <summary>
	/// Shows buff particles for boost wonders. It also shows the cooldown bar when the wonder is
	/// built, has a collectable power and that power is on cooldown.
	/// </summary>
	public void Select() {
		if (ec.GetTagComponent().HasTag(TagEnum.boost)) {
			ShowBuffEffect();
		}

		if (IsConstructed() && CanBeHarvested() && OnCooldown()) {
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
		}
	}

	/// <summary>
	/// True when the config has any power collected by tapping, which is what uses the cooldown.
	/// </summary>
	private bool CanBeHarvested() {
		return Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)
			|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)
			|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)
			|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_reset_wonder_powers)
			|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)
			|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest);
	}

	private bool OnCooldown() {
		return Main.getTime() < (m_bonusStartTime + GetWonderBonusProcessTime());
	}

	/// <summary>
	/// Reduce the cooldown processing time by 1% per Suleiman level, and by an hour per wonder collect time tech level for pre-atomic wonders.
	/// </summary>
	private double GetWonderBonusProcessTime() {
		// Starts from the global cooldown. A reset-powers wonder replaces it with the amount of
		// its last configured bonus, and a chest with a positive cooldownOverride replaces it
		// again. Example: a base of 86400 with TECH_LEADER_SULEIMAN at 10 gives 86400 * 90 / 100 =
		// 77760. For a pre-atomic wonder with a collect-time tech level of 2, that drops by 7200
		// to 70560. A level of 100 or more gives a cooldown of zero or less.
		double cooldown = GlobalVars.WONDER_BONUS_PROCESS_TIME;

		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_reset_wonder_powers)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_reset_wonder_powers];
			foreach (WonderBonus wonderBonus in wonderBonuses) {
				cooldown = wonderBonus.GetAmount();
			}
		}

		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_chest];
			foreach (WonderBonus wonderBonus in wonderBonuses) {
				if (wonderBonus.cooldownOverride > 0)
					cooldown = wonderBonus.cooldownOverride;
			}
		}

		int suleimanLevel = ec.pm.GetTotalStat(TagEnum.TECH_LEADER_SULEIMAN);
		double modifiedCooldown = cooldown * (100 - suleimanLevel) / 100.0;
		if (Util.IsPreAtomicAgeWonder(ec.GetTagComponent().tags))
			modifiedCooldown -= ec.pm.GetTotalStat(TagEnum.TECH_WONDER_COLLECT_TIME_BONUS) * 3600;

		return modifiedCooldown;
	}

	/// <summary>
	/// Picks the cooldown-bar icon from the power type. Spells map by wonder tag, resource
	/// generation by the first bonus's resource, and hire troop to one fixed icon. If nothing
	/// matches, the icon is left unchanged.
	/// </summary>
	private void SetProgressBarIcon() {
		string iconName = string.Empty;
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
			iconName = ec.GetTagComponent().HasTag(TagEnum.wonder_colosseum) ? "wonder_colosseum_empower"
				: (ec.GetTagComponent().HasTag(TagEnum.wonder_terra_cotta_army) ? "wonder_summon_terracottaarmy"
				: (ec.GetTagComponent().HasTag(TagEnum.wonder_brandenberg_gate) ? "wonder_colosseum_empower"
				: (ec.GetTagComponent().HasTag(TagEnum.wonder_reset_wonder_powers) ? "wonder_atomium_reset" : "items")));
		} else if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)) {
			WonderBonus wonderBonus = Config().wonderBonuses[TagEnum.wonder_resource_generation][0];
			if (wonderBonus.key == TagEnum.GOLD) {
				iconName = "gold";
			} else if (wonderBonus.key == TagEnum.COLLECTIBLE || wonderBonus.key == TagEnum.COALITION) {
				iconName = "items";
			} else if (wonderBonus.key == TagEnum.OIL) {
				iconName = "oil";
			} else {
				iconName = "food";
			}
		} else if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)) {
			iconName = "icon_action_troop_type_b";
		}

		if (iconName != string.Empty) {
			m_overlay.SetProgressBarIcon(iconName, "isSpriteSmall");
		}
	}

	private void UpdateCooldownBar() {
		// Example: 3000 since collection with a 12000 cooldown sets the slider to 0.25 and the
		// text to 9000. The Min keeps the slider at 1 at most.
		double time = Main.getTime() - m_bonusStartTime;
		double maxTime = GetWonderBonusProcessTime();
		m_overlay.UpdateProgressBarSlider((float)(Math.Min(time, maxTime) / maxTime));
		m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(maxTime - time)));
	}

	/// <summary>
	/// Gathers every entity carrying one of the config's boost tags, then plays the buff particle
	/// on each visible one within this wonder's range.
	/// </summary>
	private void ShowBuffEffect() {
		// Do buffs
		List<EntityController> targets = new List<EntityController>();
		foreach (TagEnum buffTag in Config().boostTags) {
			targets.AddRange(Main.GetInstance().tagQuery.Get(buffTag));
		}
		foreach (EntityController target in targets) {
			if (!target.display.IsHidden() && Util.AttackerRangeCheck(target, ec, GetRange())) {
				ParticleEffectsMgr.instance.PlayBuffParticle(TagEnum.wonderBuff, target);
				m_buffedTargets.Add(target);
			}
		}
	}

	public void Unselect() {
		if (ec.GetTagComponent().HasTag(TagEnum.boost)) {
			HideBuffEffect();
		}

		if (IsConstructed() && CanBeHarvested() && OnCooldown()) {
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
	}

	/// <summary>
	/// Stops the particle on the recorded targets, then empties the list so the next select starts
	/// fresh.
	/// </summary>
	private void HideBuffEffect() {
		// Remove buffs on targets
		List<EntityController> targets = new List<EntityController>();
		foreach (TagEnum buffTag in Config().boostTags) {
			targets.AddRange(Main.GetInstance().tagQuery.Get(buffTag));
		}
		foreach (EntityController target in m_buffedTargets) {
			ParticleEffectsMgr.instance.StopLoopedParticle(TagEnum.wonderBuff, target);
		}

		m_buffedTargets.Clear();
	}

	public int GetBoostAmount(TagEnum key) {
		return m_stats.Get(key);
	}

	/// <summary>
	/// Pulse interval, the stat times 1000, in the same units as m_battleTimer.
	/// </summary>
	private int GetBattlePulse() {
		return m_stats.Get(TagEnum.wonder_battle_pulse) * 1000;
	}

	/// <summary>
	/// Returns the tech-modified amount of the first wonder_stat bonus keyed wonder_heal, or 0 when
	/// there is none.
	/// </summary>
	private int GetWonderHeal() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_stat)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_stat];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				if (wonderBonuses[i].key == TagEnum.wonder_heal) {
					return wonderBonuses[i].GetAmountWithTechModifier(ec.pm);
				}
			}
		}
		return 0;
	}

	public float GetRange() {
		return m_stats.Get(TagEnum.RANGE);
	}

	/// <summary>
	/// At home, it ticks the state machine, offers ready powers and toggles the boost visuals.
	/// Elsewhere it runs the heal pulse for a built wonder that is still alive.
	/// </summary>
	public void FixedUpdate() {
		if (Main.GetInstance().IsAtPeacefulHome()) {
			m_stateMachine.Tick();
			// m_guitarPick is a Unity object, so this uses its implicit bool check. When the
			// cooldown has passed, resource generation is processed first. The other powers are
			// processed only if the pick is still inactive afterwards, which also covers wonders
			// without resource generation.
			if (m_guitarPick && IsConstructed() && Main.getTime() > m_bonusStartTime + GetWonderBonusProcessTime()) {
				ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_resource_generation, TagEnum.NULL, 0));
				if (!m_guitarPick.gameObject.activeSelf) {
					ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_spell, TagEnum.NULL, 0));
					ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_hire_troop, TagEnum.NULL, 0));
					ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_temp_bonus, TagEnum.NULL, 0));
					ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_chest, TagEnum.NULL, 0));
				}
			}
			ToggleWonderBoost();
		} else {
			// Check if entity is constructed
			if (IsConstructed()) {
				// and is not dead
				if (!ec.IsDead()) {
					// increment global battle timer
					if (GetBattlePulse() > 0 && m_battleTimer - m_lastBattleTick >= GetBattlePulse()) {
						// Example: a pulse stat of 3 gives 3000. With the timer rising 130 per
						// call, the first pulse fires once the timer reaches 24 * 130 = 3120, and
						// each later pulse comes 24 calls after the last. When m_WonderHeal is 0,
						// healing is skipped but the pulse still resets the clock.
						if (m_WonderHeal > 0) {
							// cache the world
							World world = Main.GetInstance().GetWorld();
							// get the world coordinates of the entity
							Vector3 wc = Util.GetWorldCoordinatesOfEntity(ec);
							// search based on wc, range, and defender in world reference
							using (ReleasableList<EntityController> heros = world.GetAllInAreaOfType((int)wc.x, (int)wc.y, (int)GetRange(), TagEnum.defender)) {
								// for each one in that list
								foreach (EntityController eachHero in heros.List) {
									// Defenders already at full health, within float epsilon, are
									// skipped, so no heal animation plays on them.
									float ratio = eachHero.GetHealth() / eachHero.GetMaxHealth();
									bool full = ratio >= (1f - Mathf.Epsilon);
									//if defender is not full, apply health change
									if (!full) {
										eachHero.UpdateHealth(m_WonderHeal);
										Util.ShowHealAnimation(eachHero);
									}
								}
							}
						}
						// Reset local timer
						m_lastBattleTick = m_battleTimer;
					}
					// Increment timer
					m_battleTimer += 130;
				}
			}
		}
	}

	/// <summary>
	/// Creates the pick once. Priority runs from resource generation (icon by the first bonus's
	/// resource) to spell (icon by wonder tag), hire troop, the lotus temple tag and then chest. A
	/// wonder matching none of these keeps m_guitarPick null.
	/// </summary>
	private void EnsureGuitarPick() {
		if (m_guitarPick == null) {
			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)) {
				WonderBonus wonderBonus = Config().wonderBonuses[TagEnum.wonder_resource_generation][0];
				if (m_guitarPick == null) {
					GuitarPick.Icon icon;
					if (wonderBonus.key == TagEnum.GOLD) {
						icon = GuitarPick.Icon.Gold;
					} else if (wonderBonus.key == TagEnum.COLLECTIBLE || wonderBonus.key == TagEnum.COALITION) {
						icon = GuitarPick.Icon.Treasure;
					} else if (wonderBonus.key == TagEnum.OIL) {
						icon = GuitarPick.Icon.Oil;
					} else if (Util.IsConsumable(wonderBonus.key)) {
						icon = GuitarPick.Icon.Speed_Up;
					} else if (wonderBonus.key == TagEnum.RUBIES) {
						icon = GuitarPick.Icon.Rubies;
					} else {
						icon = GuitarPick.Icon.Food;
					}
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, icon);
				}
			} else if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
				if (ec.GetTagComponent().HasTag(TagEnum.wonder_colosseum)) {
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Colosseum);
				} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_terra_cotta_army)) {
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Terracotta);
				} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_brandenberg_gate)) {
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Brandenburg);
				} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_space_shuttle)) {
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Satellites);
				} else {
					m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Treasure);
				}
			} else if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)) {
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Mercenary);
			} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_lotus_temple)) {
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Lotus_Temple);
			} else if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Speed_Up);
			}
		}
	}

	/// <summary>
	/// While constructing, working or replacing, the progress bar is refreshed every frame. When
	/// the wonder is built, selected and has a power on cooldown, the cooldown bar is refreshed
	/// instead.
	/// </summary>
	public void Update() {
		if (m_stateMachine != null) {
			if (m_stateMachine.currentState == STATE_CONSTRUCTION2
				|| m_stateMachine.currentState == STATE_WORKING2
				|| m_stateMachine.currentState == STATE_REPLACING2) {
				UpdateProgressBar();
			} else if (IsConstructed() && CanBeHarvested() && OnCooldown() && ec.IsSelected()) {
				UpdateCooldownBar();
			}
		}
	}

	/// <summary>
	/// Needs enough of the contribution currency for one stage and enough free citizens for the
	/// job.
	/// </summary>
	public bool CanContribute() {
		return ec.pm.GetTotalStat(GetContributionType()) >= GetContributionAmount() && Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= NumCitizensConsumed();
	}

	/// <summary>
	/// Only requests the construction state; the registered handler then updates the display and
	/// the progress bar.
	/// </summary>
	public void StartConstruction() {
		m_stateMachine.nextState = (STATE_CONSTRUCTION2);
		RailsMgr.Instance.OnPurchase(TagEnum.wonder, 1);
	}

	/// <summary>
	/// Used when a wonder under construction is swapped. Both states are set directly so the new
	/// entity is in construction at once, and m_noxp keeps OnAddedToSimulation from granting stage
	/// XP again.
	/// </summary>
	public void StartChange() {
		m_stateMachine.currentState = m_stateMachine.nextState = STATE_CONSTRUCTION2;
		UpdateDisplay();
		if (Main.GetInstance().IsAtPeacefulHome()) {
			m_overlay.SetProgressBarActive(false);
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_wonder);
			m_overlay.SetProgressBarIcon("wonderswap", "isSpriteSmall");
		}
		m_noxp = true;
	}

	/// <summary>
	/// Used when a built wonder is swapped. It starts the replace timer and the citizen job at
	/// once, captures scale and citizens as StartWork does, and suppresses stage XP.
	/// </summary>
	public void StartReplace() {
		m_stateMachine.currentState = m_stateMachine.nextState = STATE_REPLACING2;
		UpdateDisplay();
		m_overlay.SetProgressBarActive(true);
		m_overlay.SetProgressBarWorkers(ec);
		m_overlay.SetProgressBarIcon("wonderswap", "isSpriteSmall");
		m_startTime = Main.getTime();
		if (GlobalVars.TimeCitizenConfigEnabled) {
			m_citizenUsed = Config().overrideNumCitizens;
			m_timeScale = Config().timeScale;
		}
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		m_noxp = true;
	}

	public void InstantContributeResources() {
		ContributeResources(true);
	}

	/// <summary>
	/// Order matters. Analytics records the balance before spending, the currency is subtracted,
	/// and one stage amount is added to the fuzzed total. The stage then either finishes at once or
	/// starts its timed job, and the player is saved. Because the total already includes this
	/// stage, NumStagesComplete counts it while the work runs.
	/// </summary>
	public void ContributeResources(bool instantOverride = false) {
		int playerLevel = ec.pm.GetTotalStat(GetContributionType());
		int playerMax = ec.pm.GetTotalMaxStat(GetContributionType());
		Analytics.Platform.SpendEvent("start", "building", "wonder", GetContributionType(), GetContributionAmount(), Tag.GetStringFromTag(ec.entityId), NumStagesComplete(), 1, playerLevel, playerMax);
		ec.pm.SimSubtract(GetContributionType(), GetContributionAmount());
		m_resourcesContributed = FuzzedInt.CreateAndAdd(ref contributedCoefficients, m_resourcesContributed, GetContributionAmount());

		if (instantOverride) {
			FinishWork(true);
		} else {
			StartWork();
		}
		
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Overwrites the total outright; ReplaceWonder uses this to carry progress over to the new
	/// wonder.
	/// </summary>
	public void SetContributedResources(int amount) {
		m_resourcesContributed = FuzzedInt.Create(ref contributedCoefficients, amount);
	}

	// ContributeResources calls this
	private void StartWork() {
		// Captures the time scale and citizen count at the start, so later config changes do not
		// affect the running job.
		m_stateMachine.nextState = (STATE_WORKING2);
		m_startTime = Main.getTime();
		if (GlobalVars.TimeCitizenConfigEnabled) {
			m_citizenUsed = Config().overrideNumCitizens;
			m_timeScale = Config().timeScale;
		}
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
	}

	/// <summary>
	/// Reverses one stage. It stops the citizens, removes one stage amount from the total, resets
	/// scale and citizens, cancels any speed-up, refunds through GetRefund and returns to
	/// construction.
	/// </summary>
	private void CancelWork() {
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_resourcesContributed = FuzzedInt.CreateAndRemove(ref contributedCoefficients, m_resourcesContributed, GetContributionAmount());
		m_timeScale = 1;
		m_citizenUsed = 0;
		ec.CancelCurrentSpeedUpRequest();
		ec.ResetTends();

		// GetRefund must be read before nextState changes. Once nextState is CONSTRUCTION2,
		// GetJobTimeLeft returns 0, progress equals the full work time, and the refund would
		// always be half.
		int playerLevel = ec.pm.GetTotalStat(GetRefund().Key);
		int playerMax = ec.pm.GetTotalMaxStat(GetRefund().Key);
		Analytics.Platform.SpendEvent("start", "building", "wonder", GetRefund().Key, -GetRefund().Value, Tag.GetStringFromTag(ec.entityId), NumStagesComplete(), -1, playerLevel, playerMax);
		ec.pm.SimAdd(GetRefund().Key, GetRefund().Value);

		m_stateMachine.nextState = STATE_CONSTRUCTION2;
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Example: a stage amount of 16000 refunds 8000, or the full 16000 when progress is under
	/// FREE_CANCEL_BUFFER. Halving drops a remainder, so 15001 refunds 7500.
	/// </summary>
	public KeyValuePair<TagEnum, int> GetRefund() {
		KeyValuePair<TagEnum, int> refund;
		int divider = 2;
		double workProgress = GetWorkTime() - GetJobTimeLeft();
		if (workProgress < GlobalVars.FREE_CANCEL_BUFFER) {
			divider = 1;
		}
		refund = new KeyValuePair<TagEnum, int>(GetContributionType(), GetContributionAmount() / divider);
		return refund;
	}

	/// <summary>
	/// Plays the stage sound for 1 to 5 completed stages; any other count plays none.
	/// </summary>
	private void FinishWork(bool instantOverride = false) {
		switch (NumStagesComplete()) {
			case 1:
				AudioMgr.Play(TagEnum.wonder, AudioClipAction.WonderStage1);
				break;
			case 2:
				AudioMgr.Play(TagEnum.wonder, AudioClipAction.WonderStage2);
				break;
			case 3:
				AudioMgr.Play(TagEnum.wonder, AudioClipAction.WonderStage3);
				break;
			case 4:
				AudioMgr.Play(TagEnum.wonder, AudioClipAction.WonderStage4);
				break;
			case 5:
				AudioMgr.Play(TagEnum.wonder, AudioClipAction.WonderStage5);
				break;
		}
		// An instant stage never started a citizen job, so there is nothing to stop, and scale and
		// citizens keep their values.
		if (!instantOverride) {
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
			m_timeScale = 1;
			m_citizenUsed = 0;
		}
		// Half a stage of tolerance absorbs integer rounding. Example: a cost of 100001 over 3
		// stages gives 33333 per stage. After three stages, 99999 + 16666 reaches 100001, so the
		// wonder moves to tap-to-finish instead of asking for a fourth stage.
		if (m_resourcesContributed.Get(ref contributedCoefficients) + GetContributionAmount()/2 >= GetConstructionCost()) {
			m_stateMachine.nextState = (STATE_TAP_TO_FINISH2);
		} else {
			m_stateMachine.nextState = (STATE_CONSTRUCTION2);
		}

		// Only bronze, classical, gunpowder and industrial wonders count toward the stage quests;
		// other ages add no lifetime stats.
		if (ec.GetTagComponent().HasTag(TagEnum.wonder_bronze)) {
			QuestMgr.AddLifetimeStat(TagEnum.wonder_work_stages, 1);
			QuestMgr.AddLifetimeStat(TagEnum.wonder_stages_bronze, 1);
		} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_classical)) {
			QuestMgr.AddLifetimeStat(TagEnum.wonder_work_stages, 1);
			QuestMgr.AddLifetimeStat(TagEnum.wonder_stages_classical, 1);
		} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_gunpowder)) {
			QuestMgr.AddLifetimeStat(TagEnum.wonder_work_stages, 1);
			QuestMgr.AddLifetimeStat(TagEnum.wonder_stages_gunpowder, 1);
		} else if (ec.GetTagComponent().HasTag(TagEnum.wonder_industrial)) {
			QuestMgr.AddLifetimeStat(TagEnum.wonder_work_stages, 1);
			QuestMgr.AddLifetimeStat(TagEnum.wonder_stages_industrial, 1);
		}

		ec.CancelCurrentSpeedUpRequest();
		ec.ResetTends();

		Main.GetInstance().UpdateEntity(ec);
		
		// An instant finish refreshes the display right away rather than waiting on the state
		// machine.
		if (instantOverride) {
			UpdateDisplay();
		}
		if (IsRebateAvailable()) {
			GiveRebate();
		}
		// Stage XP is added non-persistently with a floating message, and then the model is saved.
		ProcessXP(GetStageXp(), true);
		Main.GetInstance().SavePlayerModel();
	}

	/// <summary>
	/// No rebate applies when the stage is paid in gems or when the player's building rebate
	/// percentage is 0.
	/// </summary>
	private bool IsRebateAvailable() {
		KeyValuePair<TagEnum, int> rebate = GetRebate();
		if (rebate.Value > 0) {
			if (rebate.Key == TagEnum.GEMS) {
				return false;
			} else {
				if (Util.GetBuildingRebateAmount(ec.pm) > 0) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the same threshold as FinishWork to choose between the construction-complete and
	/// upgrade-complete messages.
	/// </summary>
	private void GiveRebate() {
		KeyValuePair<TagEnum, int> rebate = GetRebate();
		int playerLevel = ec.pm.GetTotalStat(rebate.Key);
		int playerMax = ec.pm.GetTotalMaxStat(rebate.Key);
		Analytics.GetEvent<EarnEvent>().Rebate(ec, rebate.Key, rebate.Value, playerLevel, playerMax);
		ec.pm.SimAdd(rebate.Key, rebate.Value);
		string changeMsg = string.Empty;
		if (m_resourcesContributed.Get(ref contributedCoefficients) + GetContributionAmount() / 2 >= GetConstructionCost()) {
			changeMsg = Main.GetInstance().miscMessagesMgr.GetWithLoc("construction_complete_rebate");
		} else {
			changeMsg = Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_complete_rebate");
		}
		GlobalMessage.Add(string.Format(changeMsg, NumericFormatter.ToDelimitedString(rebate.Value), UIMarkup.GetResourceTextIcon(rebate.Key), ec.GetDisplayName()));
	}

	private KeyValuePair<TagEnum, int> GetRebate() {
		// Example: a stage amount of 16000 with a 5 percent rebate gives (int)(16000 * 0.05) =
		// 800.
		KeyValuePair<TagEnum, int> rebate = new KeyValuePair<TagEnum, int>(GetContributionType(), (int)(GetContributionAmount() * (Util.GetBuildingRebateAmount(ec.pm) / 100.0f)));
		return rebate;
	}

	/// <summary>
	/// nextState must be FINISHED2 before powers are processed, because ProcessWonderPower returns
	/// at once unless IsConstructed is true. Storage and stat powers are applied first, then the
	/// collectable ones, which show the pick.
	/// </summary>
	public void FinishConstruction() {
		m_stateMachine.nextState = (STATE_FINISHED2);
		ParticleEffectsMgr.instance.Play(TagEnum.fireworks, ec);
		AudioMgr.Play(TagEnum.fireworks);

		// Process wonder powers that are immediate and don't require citizen tending
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_storage, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_stat, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_player_stat, TagEnum.NULL, 0));

		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_spell, TagEnum.NULL, 0));

		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_resource_generation, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_hire_troop, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_chest, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_temp_bonus, TagEnum.NULL, 0));

		// The town hall gets the chance to apply the road bonus to this wonder if it is connected.
		if (Util.GetCurrentWorldTownHall() != null) {
			Util.GetCurrentWorldTownHall().CheckAndApplyWonderRoadBonus(ec);
		}

		// Fill health of wonder since road may have been added
		ec.FillHealth();

		Main.GetInstance().UpdateEntity(ec);

		// Reports the built wonder to an analytics service with the player's nation and the entity
		// id.
		TapjoyUnity.Tapjoy.TrackEvent("Development", "BuiltWonder", ec.pm.GetNation().ToString(), ec.entityId.ToString(), 0L);
	}

	/// <summary>
	/// The secondary state is "construction" for every unfinished phase and "built" otherwise, and
	/// it is removed if the art lacks that state. Stage art follows completed stages: with 5
	/// stages, 1 done gives 0.2 and stage_1, 2 gives 0.4 and stage_2, and 4 gives 0.8 and stage_3.
	/// Replacing always shows stage_3.
	/// </summary>
	public void UpdateDisplay() {
		string secondaryState = string.Empty;

		// Set secondary state
		if (m_stateMachine.nextState == STATE_CONSTRUCTION2
			|| m_stateMachine.nextState == STATE_WORKING2
			|| m_stateMachine.nextState == STATE_TAP_TO_FINISH2
			|| m_stateMachine.nextState == STATE_REPLACING2) {
			secondaryState = "construction";
		} else {
			secondaryState = "built";
		}
		if (ec.display.HasSecondaryState(secondaryState)) {
			ec.display.ChangeSecondaryState(secondaryState);
		} else {
			ec.display.RemoveCurrentState("secondary");
		}

		// Set primary state
		if (m_stateMachine.nextState == STATE_CONSTRUCTION2
			|| m_stateMachine.nextState == STATE_WORKING2
			|| m_stateMachine.nextState == STATE_TAP_TO_FINISH2) {
			// The cast to float comes before dividing; integer division would give 0 for every
			// unfinished wonder.
			float percentComplete = (float)NumStagesComplete() / NumStages();
			string nextState = "stage_1";
			if (percentComplete > 0.33f) {
				nextState = "stage_2";
			}
			if (percentComplete > 0.66f) {
				nextState = "stage_3";
			}
			ec.display.changeState(nextState, false, true);
		} else if (m_stateMachine.nextState == STATE_REPLACING2) {
			ec.display.changeState("stage_3", false, true);
		} else if (Main.GetInstance().IsAtPeacefulHome()) {
			if (ec.GetTagComponent().HasTag(TagEnum.wonder_terra_cotta_army) && ec.pm.GetSpellCount(TagEnum.wonder_summon_terracottaarmy) > 0) {
				if (ec.display.GetState() != "activated") {
					ec.display.changeState("activated", false, true);
					ec.AddTerraCottaArmy();
				}
			} else {
				ec.display.changeState("default", false, true);
			}
		}
	}
	
	public bool IsConnectedToTownHall() {
		return m_connectedToRoad;
	}

	/// <summary>
	/// Re-applies the non-persistent storage, stat and player stat powers, and swaps the road
	/// bonus: it is removed at base amounts and added back with current tech modifiers.
	/// </summary>
	public void ApplyLibraryDependentStats() {
		if (IsConstructed()) {
			ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_storage, TagEnum.NULL, 0));
			ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_stat, TagEnum.NULL, 0));
			ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_player_stat, TagEnum.NULL, 0));
			if (m_connectedToRoad) {
				RemoveWonderRoadBonus(false);
				AddWonderRoadBonus();
			}
		}
		UpdateDisplay();
	}

	/// <summary>
	/// When built, ensures the pick exists for collectable powers and asks the town hall to recheck
	/// road links. Away from home, both picks are hidden and the heal amount is loaded. Stage XP is
	/// non-persistent, so it is added again once per completed stage each time the wonder enters
	/// the simulation, unless m_noxp is set.
	/// </summary>
	public void OnAddedToSimulation() {
		if (IsConstructed()) {
			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)
				|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)
				|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)
				|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)
				|| Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
				EnsureGuitarPick();
			}

			// Check if we need to add wonder road bonus
			if (Util.GetCurrentWorldTownHall() != null) {
				Util.GetCurrentWorldTownHall().CheckTownHallConnections();
			}
		}

		if (Main.GetInstance().IsAtPeacefulHome()) {
		} else {
			if (m_guitarPick && m_guitarPick.gameObject.activeSelf) {
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
			if (m_finishPick && m_finishPick.gameObject.activeSelf) {
				Util.DisableGameObject(m_finishPick.gameObject);
			}

			m_WonderHeal = GetWonderHeal();
		}

		if (!m_noxp) {
			for (int i = 0; i < NumStagesComplete(); i++) {
				ProcessXP(GetStageXp());
			}
		} else {
			Main.GetInstance().SavePlayerModel();
		}
	}

	/// <summary>
	/// Dropping the reference makes EnsureGuitarPick build a new pick after the wonder is added
	/// again.
	/// </summary>
	public void OnRemovedFromSimulation() {
		if (GlobalVars.isWorldFinishedPopulating && Util.GetCurrentWorldTownHall() != null) {
			Util.GetCurrentWorldTownHall().CheckTownHallConnections();
		}

		// can be null if not a wonder
		m_guitarPick = null;
	}

	/// <summary>
	/// The resource view is used only while both states are CONSTRUCTION2; otherwise elapsed time
	/// is scaled and compared with the work or replace time. Example: a work time of 3600 with 600
	/// elapsed at scale 1.5 gives 900, a slider of 0.25 and 2700 left. A time of zero or less
	/// returns early, before it is used as a divisor.
	/// </summary>
	private void UpdateProgressBar() {
		if (m_stateMachine.currentState == STATE_CONSTRUCTION2 
			&& m_stateMachine.nextState == STATE_CONSTRUCTION2)	{
			if (m_overlay.progressBar != null) {
				// Example: 48000 of 80000 gives 0.6, and the Min caps any over-contribution at 1.
				float percentComplete = (float)Math.Min(m_resourcesContributed.Get(ref contributedCoefficients), GetConstructionCost()) / GetConstructionCost();
				m_overlay.progressBar.GetComponent<UISlider>().value = percentComplete;
				m_overlay.UpdateProgressBarText(NumericFormatter.ToDelimitedString(m_resourcesContributed.Get(ref contributedCoefficients)) + " / " + NumericFormatter.ToDelimitedString(GetConstructionCost()) + UIMarkup.GetResourceTextIcon(GetContributionType()));
			}
		} else {
			double timeToUpdate = (Main.getTime() - m_startTime) * m_timeScale;
			int index = Util.GetAgeRequirement(ec.entityId, 0, true);
			double time = (m_stateMachine.nextState == STATE_REPLACING2) ? GlobalVars.GetWonderReplaceTime(index) : GetWorkTime();
			if (time <= 0) {
				return;
			}
			m_overlay.UpdateProgressBarSlider((float)(Math.Min(timeToUpdate, time) / time));
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(time - timeToUpdate)));
		}
	}

	public TagEnum GetContributionType() {
		return Config().contributionType;
	}

	/// <summary>
	/// Integer division per stage: 80000 over 5 stages gives 16000. Any remainder is dropped, and
	/// FinishWork's half-stage tolerance covers it.
	/// </summary>
	public int GetContributionAmount() {
		return GetConstructionCost() / Config().stages;
	}

	/// <summary>
	/// WONDER_COST_DISCOUNT is a percentage: 100000 with a discount of 20 gives (int)(100000 * 0.8)
	/// = 80000. A discount of 100 or more gives a cost of 0 or less.
	/// </summary>
	private int GetConstructionCost() {
		return (int)(Config().contributionAmount * ((100f - ec.pm.GetTotalStat(TagEnum.WONDER_COST_DISCOUNT)) / 100f));
	}

	public int GetOriginalContributionAmount() {
		return GetOriginalConstructionCost() / Config().stages;
	}

	/// <summary>
	/// Applies the same discount to the undiscounted config amount, so
	/// GetContributionPercentDiscount compares like with like.
	/// </summary>
	private int GetOriginalConstructionCost() {
		return (int)(Config().originalContributionAmount * ((100f - ec.pm.GetTotalStat(TagEnum.WONDER_COST_DISCOUNT)) / 100f));
	}

	/// <summary>
	/// Example: 16000 against an original 20000 gives 100 - 80 = 20. Returns 0 when the feature
	/// flag is off or the price is not lower.
	/// </summary>
	public int GetContributionPercentDiscount() {
		if (GlobalVars.TimeCitizenConfigEnabled) {
			int discountPrice = GetContributionAmount();
			int fullPrice = GetOriginalContributionAmount();
			if (discountPrice < fullPrice) {
				return 100 - (int)((float)discountPrice / (float)fullPrice * 100);
			}
		}
		return 0;
	}

	private int GetTotalXp() {
		return Config().totalXp;
	}

	/// <summary>
	/// Total XP is split evenly per stage and any remainder is never awarded: 1000 over 3 stages
	/// gives 333 each.
	/// </summary>
	public int GetStageXp() {
		return Config().totalXp / Config().stages;
	}

	/// <summary>
	/// Goes negative once the scaled time passes the job length, and ApplySpeedUp uses that to
	/// detect a finished timer. Every other state returns 0.
	/// </summary>
	public double GetJobTimeLeft() {
        if (m_stateMachine.nextState == STATE_WORKING2) {
			return GetWorkTime() - ((Main.getTime() - m_startTime) * m_timeScale);
		} else if (m_stateMachine.nextState == STATE_REPLACING2) {
			int index = Util.GetAgeRequirement(ec.entityId, 0, true);
			double time = GlobalVars.GetWonderReplaceTime(index);
			return time - ((Main.getTime() - m_startTime) * m_timeScale);
		}
		return 0;
	}

	public bool HasTimeScale() {
        return m_timeScale > 1;
	}

	/// <summary>
	/// Elapsed time is measured from m_startTime, so a positive delta adds time left and a negative
	/// one removes it.
	/// </summary>
	public void UpdateJobTime(double delta) {
		m_startTime += delta;
		Main.GetInstance().UpdateEntity(ec);
	}

	/// <summary>
	/// True only while a job is running and no move out of it has been requested;
	/// FillInfoBarDataList and HasLocalNotification rely on this.
	/// </summary>
	public bool IsUpgrading() {
		return (m_stateMachine.currentState == STATE_WORKING2 && m_stateMachine.nextState == STATE_WORKING2)
			|| (m_stateMachine.currentState == STATE_REPLACING2 && m_stateMachine.nextState == STATE_REPLACING2);
	}

	public double GetWorkTime() {
		return Config().workTime;
	}

	/// <summary>
	/// Returns unless the wonder is built. It then adds one to this wonder's active stat on every
	/// call and dispatches on the bonus type; a type with no case only adds the active stat.
	/// </summary>
	public void ProcessWonderPower(WonderHelper.IncomingData id) {
		using (new ScopeProfiler("WonderHelper.ProcessWonderPower", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
			if (!IsConstructed()) {
				return;
			}

			ProcessAddActiveWonderStat();

			switch (id.bonusType) {
				case TagEnum.wonder_harvest:
					ProcessWonderPowerHarvest(id);
					break;
				case TagEnum.wonder_storage:
					ProcessWonderPowerStorage();
					break;
				case TagEnum.wonder_spell:
					ProcessWonderPowerSpell();
					break;
				case TagEnum.wonder_stat:
					ProcessWonderPowerStat();
					break;
				case TagEnum.wonder_player_stat:
					ProcessWonderPowerPlayerStat();
					break;
				case TagEnum.wonder_resource_generation:
					ProcessWonderPowerResourceGeneration();
					break;
				case TagEnum.wonder_hire_troop:
					ProcessWonderHireTroop();
					break;
				case TagEnum.wonder_temp_bonus:
					ProcessWonderTempBonus();
					break;
				case TagEnum.wonder_chest:
					ProcessWonderChest();
					break;
			}
		}
	}

	/// <summary>
	/// For each harvest bonus whose key matches the harvested resource, grants that percentage of
	/// the harvested amount. Example: 5000 harvested with a bonus of 10 gives 500. Both quest stats
	/// receive the amount whatever the resource is.
	/// </summary>
	private void ProcessWonderPowerHarvest(WonderHelper.IncomingData id) {
		using (new ScopeProfiler("WonderHelper.ProcessWonderPowerHarvest", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_harvest)) {
				List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_harvest];
				for (int i = 0; i < wonderBonuses.Count; i++) {
					if (id.key == wonderBonuses[i].key) {
						int bonusAmount = (id.amount * wonderBonuses[i].GetAmountWithTechModifier(ec.pm)) / 100;

						int playerLevel = ec.pm.GetTotalStat(id.key);
						int playerMax = ec.pm.GetTotalMaxStat(id.key);
						Analytics.Platform.EarnEvent("bonus", "wonder", string.Empty, id.key, bonusAmount, bonusAmount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, playerLevel, playerMax);
						ec.pm.SimAdd(id.key, bonusAmount);
						string floatingTextValue = NumericFormatter.ToDelimitedString(bonusAmount) + UIMarkup.GetResourceTextIcon(id.key);
						ec.AddBubbleText(floatingTextValue);

						// Event Quests
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, bonusAmount);
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, bonusAmount);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sum of all harvest bonus percentages, or 0 when the wonder is unbuilt or has none
	/// configured.
	/// </summary>
	public int GetWonderHarvestBonus() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_harvest)) {
			return 0;
		}
		if (!ec.IsConstructed()) {
			return 0;
		}
		int bonusAmount = 0;
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_harvest];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			bonusAmount += wonderBonuses[i].GetAmountWithTechModifier(ec.pm);
		}
		return bonusAmount;
	}

	/// <summary>
	/// Raises the entity's max stats non-persistently, then dispatches "dirty" so listeners
	/// refresh.
	/// </summary>
	private void ProcessWonderPowerStorage() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_storage)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_storage];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				ec.GetMaxStats().AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
			}
			ec.pm.eventMgr.Dispatch("dirty");
		}
	}

	/// <summary>
	/// The pick gets an enabled background only when a constructed mercenary camp has room for the
	/// first mercenary type it unlocks at its level and the amount is positive. With
	/// m_hideDisabledPick set, room clears the flag, while no room hides the pick without showing
	/// the cooldown bar.
	/// </summary>
	private void ProcessWonderHireTroop() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_hire_troop];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			int amount = wonderBonuses[i].GetAmountWithTechModifier(ec.pm);

			bool hasUnfilledSpellSlot = false;

			EntityController mercenaryCamp = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
			if (mercenaryCamp != null && mercenaryCamp.IsConstructed()) {
				if (amount > 0 && mercenaryCamp.MercenaryCapCheck(mercenaryCamp.GetRecipeUnlocks(mercenaryCamp.GetLevel())[0])) {
					hasUnfilledSpellSlot = true;
				}
			} else {
				hasUnfilledSpellSlot = false;
			}

			if (!m_hideDisabledPick) {
				EnsureGuitarPick();
				SetWonderOverlayState(true);
				if (hasUnfilledSpellSlot) {
					m_guitarPick.ShowEnabledBackground();
				} else {
					m_guitarPick.ShowDisabledBackground();
				}
			} else {
				if (hasUnfilledSpellSlot) {
					m_hideDisabledPick = false;
				} else if(m_guitarPick != null) {
					SetWonderOverlayState(false, false);
				}
			}
		}
	}

	/// <summary>
	/// For each mercenary bonus, tries amount times to deliver a random type the camp unlocks,
	/// skipping any type at its cap. If none arrived, it hides the pick, shows an error and returns
	/// before the cooldown starts, so the power stays available. Non-mercenary keys are only
	/// logged.
	/// </summary>
	public void CollectWonderHireTroop() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_hire_troop];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			int amount = wonderBonuses[i].GetAmountWithTechModifier(ec.pm);

			bool hasUnfilledSpellSlot = false;
			if (wonderBonuses[i].key == TagEnum.mercenary) {
				EntityController mercenaryCamp = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
				if (mercenaryCamp == null) {
					hasUnfilledSpellSlot = false;
				} else if (amount > 0) {
					List<string> mercTypes = mercenaryCamp.GetRecipeUnlocks(mercenaryCamp.GetLevel());
					for (int j = 0; j < amount; j++) {
						int randIndex = Util.RandomRange(0, mercTypes.Count);
						if (mercenaryCamp.IsConstructed() && mercenaryCamp.MercenaryCapCheck(mercTypes[randIndex])) {
							mercenaryCamp.DeliverFreeMercenary(mercTypes[randIndex]);
							string changeMsg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), 1, mercenaryCamp.GetRecipeDisplayName(mercTypes[randIndex]));
							ec.AddBubbleText(changeMsg);
							hasUnfilledSpellSlot = true;
						}
					}
				}

				if (hasUnfilledSpellSlot) {
					ec.pm.InvalidateRetrainMercenaries();
					Main.GetInstance().SavePlayerModel();
					UpdateDisplay();
				} else {
					m_hideDisabledPick = true;
					if (m_guitarPick != null) {
						SetWonderOverlayState(false);
						if (mercenaryCamp != null) {
							GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_troop_hire_error"), mercenaryCamp.GetDisplayName()));
						} else {
							GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_build")));
						}
					}
					return;
				}
			} else {
				DBG.Log("Only mercenaries can be hired at this time.", DBG.LogSeverity.ERROR);
			}

			if (m_guitarPick != null) {
				SetWonderOverlayState(false);
			}

			// The cooldown starts only after a delivery succeeded or a non-mercenary key reached
			// this point.
			m_bonusStartTime = Main.getTime();
			Main.GetInstance().UpdateEntity(ec);

			if(hasUnfilledSpellSlot) {
				Main.GetInstance().SavePlayerModel();
			}
		}
	}

	/// <summary>
	/// A start time of zero ends the cooldown at once; the reset-powers power uses this on the
	/// other wonders.
	/// </summary>
	public void ResetBonusCooldown() {
		m_bonusStartTime = 0;
	}

	/// <summary>
	/// When not hidden, chests show an enabled pick. With m_hideDisabledPick set, the call clears
	/// the flag and hides the pick instead, which is how CollectWonderChest hides it after opening.
	/// </summary>
	private void ProcessWonderChest() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
			return;
		}

			if (!m_hideDisabledPick) {
				EnsureGuitarPick();
				SetWonderOverlayState(true);
					m_guitarPick.ShowEnabledBackground();
			} else {
                m_hideDisabledPick = false;
				if (m_guitarPick != null) {
					SetWonderOverlayState(false);
				}
			}
	}

	/// <summary>
	/// Opens the box from the first chest bonus. The cooldown starts, and the pick is hidden, only
	/// in the window's close callback.
	/// </summary>
	public void CollectWonderChest() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
			return;
		}

		MysteryBox mysteryBox = MysteryBox.GetFromWonderChest(Config().wonderBonuses[TagEnum.wonder_chest][0].wonderChest);
		WinMgr.GetInstance().ShowMysteryBoxWinAsWonderChest(mysteryBox, () => {
			m_bonusStartTime = Main.getTime();
			m_hideDisabledPick = true;
			ProcessWonderChest();
		});
	}

	/// <summary>
	/// Free spell slots are the tech-modified cap minus the spells held; the show and hide rules
	/// match the other processors.
	/// </summary>
	private void ProcessWonderPowerSpell() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_spell];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			int amount = wonderBonuses[i].GetAmountWithTechModifier(ec.pm) - ec.pm.GetSpellCount(wonderBonuses[i].key);
			bool hasUnfilledSpellSlot = false;

			if (amount > 0) {
				hasUnfilledSpellSlot = true;
			}

			if (!m_hideDisabledPick) {
				EnsureGuitarPick();
				SetWonderOverlayState(true);
				if (hasUnfilledSpellSlot) {
					m_guitarPick.ShowEnabledBackground();
				} else {
					m_guitarPick.ShowDisabledBackground();
				}
			} else {
				if (hasUnfilledSpellSlot) {
					m_hideDisabledPick = false;
				} else if (m_guitarPick != null) {
					SetWonderOverlayState(false, false);
				}
			}
		}
	}

	/// <summary>
	/// Runs on each FixedUpdate at home; the group is shown or hidden only when IsWonderBonusActive
	/// disagrees with the stored flag.
	/// </summary>
	private void ToggleWonderBoost() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)) {
			return;
		}
		
		if (IsWonderBonusActive() && !m_isShowingWonderBoost) {
			ec.ShowGroupObjects("boost");
			m_isShowingWonderBoost = true;
		} else if (!IsWonderBonusActive() && m_isShowingWonderBoost){
			ec.HideGroupObjects("boost");
			m_isShowingWonderBoost = false;
		}
	}

	/// <summary>
	/// Shows the pick whenever it is not hidden. When hidden, a running cooldown clears the flag,
	/// and otherwise the pick is hidden without the cooldown bar.
	/// </summary>
	private void ProcessWonderTempBonus() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_temp_bonus];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			if (!m_hideDisabledPick) {
				EnsureGuitarPick();
				SetWonderOverlayState(true);
					m_guitarPick.ShowEnabledBackground();
			} else {
				if (OnCooldown()) {
					m_hideDisabledPick = false;
				} else if (m_guitarPick != null) {
					SetWonderOverlayState(false, false);
				}
			}
		}
	}

	/// <summary>
	/// Fills each spell up to its cap. Example: a cap of 3 with 1 held adds 2. The success flag is
	/// shared across bonuses, so once any bonus adds a spell, later full ones also take the success
	/// branch. If the first bonus adds nothing, the method hides the pick, shows the cap error and
	/// returns before the cooldown starts.
	/// </summary>
	public void CollectWonderPowerSpell() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_spell];
		bool hasUnfilledSpellSlot = false;
		for (int i = 0; i < wonderBonuses.Count; i++) {
			int amount = wonderBonuses[i].GetAmountWithTechModifier(ec.pm) - ec.pm.GetSpellCount(wonderBonuses[i].key);
			for (int j = 0; j < amount; j++) {
				ec.pm.AddToSpellInventory(wonderBonuses[i].key);
				hasUnfilledSpellSlot = true;
			}

			if (hasUnfilledSpellSlot) {
				string changeMsg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), amount, SpellConfig.Get(wonderBonuses[i].key).GetDisplayName());
				ec.AddBubbleText(changeMsg);
				UpdateDisplay();
			} else {
				m_hideDisabledPick = true;
				if (m_guitarPick != null) {
					SetWonderOverlayState(false, false);
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_spell_cap_error"), SpellConfig.Get(wonderBonuses[i].key).GetDisplayName()));
				}
				return;
			}
		}

		if (m_guitarPick != null) {
			SetWonderOverlayState(false);
		}

		m_bonusStartTime = Main.getTime();
		Main.GetInstance().UpdateEntity(ec);

		if (hasUnfilledSpellSlot) {
			Main.GetInstance().SavePlayerModel();
		}
	}

	/// <summary>
	/// Asks for confirmation. On yes, every other wonder's cooldown is cleared and saved, and this
	/// wonder starts its own cooldown. On no, nothing changes.
	/// </summary>
	public void CollectWonderPowerResetWonderPowers() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_reset_wonder_powers)) {
			return;
		}
		
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("reset_wonder_title");
		string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("reset_wonder_body");
		
		WinMgr.GetInstance().ShowYesNoPopup(title, message, () => {
			IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.wonder);
			foreach (EntityController entry in list) {
				if (entry != ec) {
					entry.ResetBonusCooldown();
					Main.GetInstance().UpdateEntity(entry);
				}
			}
			string changeMsg = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_powers_reset");
			ec.AddBubbleText(changeMsg);
			UpdateDisplay();
			// Remove overlay
			if (m_guitarPick != null) {
				SetWonderOverlayState(false);
			}

			m_bonusStartTime = Main.getTime();
			Main.GetInstance().UpdateEntity(ec);
		});
	}

	/// <summary>
	/// On yes, the boost ends the first temp bonus's amount after now and the cooldown starts. On
	/// no, the pick is hidden and m_hideDisabledPick is set, so the next process call decides
	/// whether to show it again.
	/// </summary>
	public void CollectTemporaryWonderBoost() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)) {
			return;
		}

		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_boost_title");
		string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_boost_body");
		
		WinMgr.GetInstance().ShowYesNoPopup(title, message, () => {
			m_tempBonusEndTime = Main.getTime() + Config().GetWonderBonus(TagEnum.wonder_temp_bonus)[0].GetAmount();

			UpdateDisplay();
			// Remove overlay
			if (m_guitarPick != null) {
				SetWonderOverlayState(false);
			}

			m_bonusStartTime = Main.getTime();
			Main.GetInstance().UpdateEntity(ec);
		}, () => {
			SetWonderOverlayState(false, false);
			m_hideDisabledPick = true;
		});
	}

	/// <summary>
	/// Each bonus goes to the max stats when isMax is set and to this entity's stats otherwise.
	/// Both are non-persistent, which is why ApplyLibraryDependentStats applies them again.
	/// </summary>
	private void ProcessWonderPowerStat() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_stat)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_stat];
			for(int i = 0;i < wonderBonuses.Count;i++) {
				if(wonderBonuses[i].isMax) {
					ec.GetMaxStats().AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
				} else {
					m_stats.AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
				}
			}
		}
	}

	/// <summary>
	/// The active stat tag is "active_" plus the entity id; the string overload builds the same tag
	/// from a name.
	/// </summary>
	public static TagEnum GetActiveStat(EntityController ec) {
		return Tag.GetTagFromString("active_" + ec.entityId);
	}

	public static TagEnum GetActiveStat(string name) {
		return Tag.GetTagFromString("active_" + name);
	}

	/// <summary>
	/// The value grows by one on each ProcessWonderPower call. ProcessRemoveActiveWondreStat
	/// subtracts the current total, so it drops to zero however many calls there were.
	/// </summary>
	private void ProcessAddActiveWonderStat() {
		TagEnum activeStat = GetActiveStat(ec);
		ec.pm.AddNonPersistent(activeStat, 1);
	}

	private void ProcessRemoveActiveWondreStat() {
		TagEnum activeStat = GetActiveStat(ec);
		int amount = ec.pm.GetTotalStat(activeStat);
		ec.pm.SubtractNonPersistent(activeStat, amount);
	}

	public int GetTroopCapacity() {
		return ec.GetMaxStats().Get(TagEnum.CONTAINED_TROOPS);
	}

	/// <summary>
	/// Adds only the modifier part of player stat bonuses whose tech bonus type matches the given
	/// key; a NULL key does nothing.
	/// </summary>
	public void ApplyLibraryDependentStats(WonderHelper.IncomingData id) {
		if (id.key == TagEnum.NULL) {
			return;
		}
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_player_stat)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_player_stat];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				if (wonderBonuses[i].techBonusType == id.key) {
					ec.pm.AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountOfModifier(ec.pm));
				}
			}
		}

	}

	/// <summary>
	/// Adds every player stat bonus with its tech modifier; RemoveWonderPowerPlayerStat subtracts
	/// the same amounts when the wonder is destroyed.
	/// </summary>
	private void ProcessWonderPowerPlayerStat() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_player_stat)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_player_stat];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				ec.pm.AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
			}
		}

	}

	/// <summary>
	/// Sums road bonuses, with tech modifiers by default or at base amounts when false. Returns 0
	/// when the wonder is unbuilt or has none configured.
	/// </summary>
	public int GetWonderRoadBonus(bool withTechModifier = true) {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_road_bonus)) {
			return 0;
		}
		if (!IsConstructed()) {
			return 0;
		}
		int bonusAmount = 0;
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_road_bonus];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			if (withTechModifier) {
				bonusAmount += wonderBonuses[i].GetAmountWithTechModifier(ec.pm);
			} else {
				bonusAmount += wonderBonuses[i].GetAmount();
			}
		}
		return bonusAmount;
	}

	/// <summary>
	/// The end time itself still counts as active, and an end time of 0 is inactive once the clock
	/// is past 0.
	/// </summary>
	public bool IsWonderBonusActive() {
        return m_tempBonusEndTime >= Main.getTime();
	}

	/// <summary>
	/// Sums only the tech-modifier parts of the road bonuses.
	/// </summary>
	public int GetWonderRoadTechBonus() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_road_bonus)) {
			return 0;
		}
		if (!IsConstructed()) {
			return 0;
		}
		int bonusAmount = 0;
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_road_bonus];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			bonusAmount += wonderBonuses[i].GetAmountOfModifier(ec.pm);
		}
		return bonusAmount;
	}

	/// <summary>
	/// The connected flag is set first, so it is recorded even for a wonder that is unbuilt or has
	/// no road bonus.
	/// </summary>
	public void AddWonderRoadBonus() {
		m_connectedToRoad = true;

		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_road_bonus)) {
			return;
		}
		if (!IsConstructed()) {
			return;
		}

		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_road_bonus];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			ec.pm.AddNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
		}
	}

	/// <summary>
	/// Passing false removes base amounts; ApplyLibraryDependentStats does this before adding the
	/// bonus back with current tech modifiers.
	/// </summary>
	public void RemoveWonderRoadBonus(bool withTechModifier = true) {
		m_connectedToRoad = false;

		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_road_bonus)) {
			return;
		}
		if (!IsConstructed()) {
			return;
		}

		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_road_bonus];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			ec.pm.SubtractNonPersistent(wonderBonuses[i].key, withTechModifier ? wonderBonuses[i].GetAmountWithTechModifier(ec.pm) : wonderBonuses[i].GetAmount());
		}
	}

	/// <summary>
	/// Showing the pick hides the cooldown bar, and hiding the pick shows it.
	/// </summary>
	private void SetWonderOverlayState(bool guitarPickFlag) {
		SetWonderOverlayState(guitarPickFlag, !guitarPickFlag);
	}

	/// <summary>
	/// The cooldown bar is shown only when the wonder is selected and asked for; otherwise it is
	/// turned off.
	/// </summary>
	private void SetWonderOverlayState(bool guitarPickFlag, bool progressBarFlag) {
		if (m_guitarPick != null) {
			if(guitarPickFlag) {
				Util.EnableGameObject(m_guitarPick.gameObject);
			} else {
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}

		if (ec.IsSelected() && progressBarFlag) {
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
		} else {
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
	}

	/// <summary>
	/// A slot counts as open only if every applicable check passes: oil needs a constructed oil
	/// storage, resources and rubies need room, and coalition items need an active embassy. Unlike
	/// the spell processor, a hidden pick with no room here uses the one-argument overlay call,
	/// which also turns on the cooldown bar when the wonder is selected.
	/// </summary>
	private void ProcessWonderPowerResourceGeneration() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_resource_generation];
		for (int i = 0; i < wonderBonuses.Count; i++) {
			bool hasUnfilledSlot = true;

			if (wonderBonuses[i].key == TagEnum.OIL) {
				hasUnfilledSlot = hasUnfilledSlot && Util.PlayerHasConstructedBuilding(TagEnum.oil_storage);
			}
			if (Util.IsResource(wonderBonuses[i].key) || wonderBonuses[i].key == TagEnum.RUBIES) {
				hasUnfilledSlot = hasUnfilledSlot && ec.pm.CanHoldMoreResource(wonderBonuses[i].key);
			}
			if (wonderBonuses[i].key == TagEnum.COALITION) {
				hasUnfilledSlot = hasUnfilledSlot && Util.HasActiveEmbassy();
			}

			if (!m_hideDisabledPick) {
				EnsureGuitarPick();
				SetWonderOverlayState(true);
				if (hasUnfilledSlot) {
					m_guitarPick.ShowEnabledBackground();
				} else {
					m_guitarPick.ShowDisabledBackground();
				}
			} else {
				if (hasUnfilledSlot) {
					m_hideDisabledPick = false;
				} else if (m_guitarPick != null) {
					SetWonderOverlayState(false);
				}
			}
		}
	}

	/// <summary>
	/// Tap-to-finish always allows a tap. Otherwise the wonder needs a collectable power and an
	/// active pick. Reaching the resource loop means wonder_resource_generation is configured,
	/// since the first check needs one of five keys and the other four returned earlier.
	/// Collectibles and consumables qualify at once, coalition items depend on an embassy, and
	/// other resources need room.
	/// </summary>
	public bool CanHarvest() {
		if (m_stateMachine.currentState == STATE_TAP_TO_FINISH2) {
			return true;
		}

		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
			return false;
		}
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf) {
			
			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
				return true;
			}

			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)) {
				return true;
			}

			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)) {
				return true;
			}

			if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
				return true;
			}

			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_resource_generation];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				if (wonderBonuses[i].key == TagEnum.COLLECTIBLE) {
					return true;
				} else if (Util.IsConsumable(wonderBonuses[i].key)) {
					return true;
				} else if (wonderBonuses[i].key == TagEnum.COALITION) {
					return Util.HasActiveEmbassy();
				} else if (ec.pm.CanHoldMoreResource(wonderBonuses[i].key)) {
					return true;
				}
			}

		}
		return false;
	}

	/// <summary>
	/// Unlike CanHarvest, any active pick is enough here, with no storage check.
	/// </summary>
	public bool ShouldHarvestOnTap() {
		if (m_stateMachine.currentState == STATE_TAP_TO_FINISH2) {
			return true;
		}

		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_hire_troop)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_temp_bonus)
			&& !Config().wonderBonuses.ContainsKey(TagEnum.wonder_chest)) {
			return false;
		}
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the first resource generation bonus counts; returns NULL when there is none.
	/// </summary>
	public TagEnum GetHarvestResourceType() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)) {
			if (Config().wonderBonuses[TagEnum.wonder_resource_generation].Count > 0) {
				return Config().wonderBonuses[TagEnum.wonder_resource_generation][0].key;
			}
		}

		return TagEnum.NULL;
	}

	/// <summary>
	/// Grants every resource generation bonus. Collectibles and coalition items are given one at a
	/// time, consumables only get a bubble message, ranged rewards give a random amount, and fixed
	/// rewards go through SimAdd. Without a constructed oil storage, an oil bonus hides the pick
	/// and returns before the cooldown starts.
	/// </summary>
	public void CollectWonderPowerResourceGeneration() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_resource_generation)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_resource_generation];
		bool hasUnfilledSlot = false;
		for (int i = 0; i < wonderBonuses.Count; i++) {
			if (wonderBonuses[i].key == TagEnum.COLLECTIBLE) {
				for (int j = 0; j < wonderBonuses[i].GetAmountWithTechModifier(ec.pm); j++) {
					Collectible.GiveRandomCollectible(false, ec, false);
				}
				hasUnfilledSlot = true;
			} else if (wonderBonuses[i].key == TagEnum.COALITION) {
				for (int j = 0; j < wonderBonuses[i].GetAmountWithTechModifier(ec.pm); j++) {
					Collectible.GiveRandomCollectible(false, ec, true);
				}
				hasUnfilledSlot = true;
			} else if (Util.IsConsumable(wonderBonuses[i].key)) {
				string floatingTextValue = NumericFormatter.ToDelimitedString(wonderBonuses[i].GetAmount()) + UIMarkup.GetResourceTextIcon(wonderBonuses[i].key) + " " + ConsumableConfig.Get(wonderBonuses[i].key).GetLevelDisplayName(wonderBonuses[i].level);
				ec.AddBubbleText(floatingTextValue);
				hasUnfilledSlot = true;
			} else {
				// Rewards configured with a range get a random amount
				if (wonderBonuses[i].rewardMin != 0 && wonderBonuses[i].rewardMax != 0) {
					// Both bounds must be nonzero for the ranged path. m_rewardAmount holds the
					// amount until the end of the method, where it is reset.
					int resourceAmount = GetResourceAmountInRange(wonderBonuses[i]);
					m_rewardAmount = resourceAmount;
					ec.pm.sm.SimAdd(wonderBonuses[i].key, resourceAmount);
					string floatingTextValue = NumericFormatter.ToDelimitedString(resourceAmount) + UIMarkup.GetResourceTextIcon(wonderBonuses[i].key) + " " + UIMarkup.GetResourceTextName(wonderBonuses[i].key);
					ec.AddBubbleText(floatingTextValue);
					hasUnfilledSlot = true;
				} else {
					// For Oil tech tree
					if (wonderBonuses[i].key == TagEnum.OIL) {
						bool hasOilStorage = false;
						EntityController oilStorage = Main.GetInstance().tagQuery.GetOne(TagEnum.oil_storage);
						if (oilStorage != null && oilStorage.IsConstructed()) {
							hasOilStorage = true;
						}
						if (!hasOilStorage) {
							string requirementString = Main.GetInstance().miscMessagesMgr.GetWithLoc("global_market_requirement");
							string requirementStringLoc = EntityConfig.Get(TagEnum.oil_storage).GetDisplayName(null);
							GlobalMessage.Add(string.Format(requirementString, requirementStringLoc));
							m_hideDisabledPick = true;
							if (m_guitarPick != null) {
								SetWonderOverlayState(false);
							}
							return;
						}
					}

					// The reported amount is the configured amount minus the value SimAdd returns,
					// and that same figure feeds analytics, quests and the bubble.
					int givenAmount = wonderBonuses[i].GetAmountWithTechModifier(ec.pm) - ec.pm.SimAdd(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));

					int playerLevel = ec.pm.GetTotalStat(wonderBonuses[i].key);
					int playerMax = ec.pm.GetTotalMaxStat(wonderBonuses[i].key);
					Analytics.Platform.EarnEvent("harvest", "wonder", string.Empty, wonderBonuses[i].key, givenAmount, givenAmount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, playerLevel, playerMax);

					if (wonderBonuses[i].key == TagEnum.GOLD) {
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, givenAmount);
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, givenAmount);
					} else if (wonderBonuses[i].key == TagEnum.FOOD) {
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, givenAmount);
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, givenAmount);
					} else if (wonderBonuses[i].key == TagEnum.OIL) {
						// Oil counts toward the combined quest, scaled by
						// EVENT_OIL_COLLECT_MULTIPLIER.
						QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, givenAmount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
					}
					string floatingTextValue = NumericFormatter.ToDelimitedString(givenAmount) + UIMarkup.GetResourceTextIcon(wonderBonuses[i].key);
					ec.AddBubbleText(floatingTextValue);
					hasUnfilledSlot = true;
				}
			}
		}
		if (m_guitarPick != null) {
			SetWonderOverlayState(false);
		}

		// The cooldown starts here even when the bonus list was empty and nothing was granted.
		m_bonusStartTime = Main.getTime();
		Main.GetInstance().UpdateEntity(ec);

		if (hasUnfilledSlot) {
			Main.GetInstance().SavePlayerState();
		}
		m_rewardAmount = 0;
	}

/// <summary>
/// System.Random.Next excludes its upper bound, so a min of 100 and a max of 200 give 100 to 199.
/// </summary>
int GetResourceAmountInRange(WonderBonus wb) {
	System.Random rgen = new System.Random();
	return rgen.Next(wb.rewardMin, wb.rewardMax);
}
	/// <summary>
	/// Must run once before Reset, Update or any access to the state machine: it creates the buff
	/// list, caches the overlay and builds the state machine.
	/// </summary>
	public void InitOnceOnCreateNew() {
		m_buffedTargets = new List<EntityController>();
		m_overlay = ec.GetOverlayComponent();
		InitStateMachine();
	}

	/// <summary>
	/// Each of the six states gets a handler under 0 that updates the display or the overlay.
	/// WORKING2 and REPLACING2 also get one under 2 that finishes the job once scaled time passes
	/// its length or a buy-through is flagged. TAP_TO_FINISH2 gets one under 1 that hides the
	/// finish pick. Finishing waits while a speed-up is in flight.
	/// </summary>
	private void InitStateMachine() {
		m_stateMachine = new StateMachine2(6);

		m_stateMachine.register(STATE_IDLE2, 0, () => {
			UpdateDisplay();
		});

		m_stateMachine.register(STATE_CONSTRUCTION2, 0, () => {
			UpdateDisplay();
			if (Main.GetInstance().IsAtPeacefulHome()) {
				m_overlay.SetProgressBarActive(false);
				m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_wonder);
				m_overlay.SetProgressBarIcon("upgrade", "isSpriteSmall");
			}
		});

		m_stateMachine.register(STATE_WORKING2, 0, () => {
			UpdateDisplay();
			if (Main.GetInstance().IsAtPeacefulHome()) {
				m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_wonder);
				m_overlay.SetProgressBarActive(true);
				m_overlay.SetProgressBarWorkers(ec);
				m_overlay.SetProgressBarIcon("upgrade", "isSpriteSmall");
			}
		});

		m_stateMachine.register(STATE_WORKING2, 2, () => {
			// Example: a work time of 3600 at scale 2 finishes 1800 after m_startTime.
			if (((Main.getTime() - m_startTime) * m_timeScale) >= GetWorkTime() || m_buyThroughFlag) {
				// do not finish work when speed is up is in flight
				if (!m_speedUpInFlight) {
					if (m_buyThroughFlag) {
						m_buyThroughFlag = false;
					}
					FinishWork();
				}
			}
		});

		m_stateMachine.register(STATE_FINISHED2, 0, () => {
			UpdateDisplay();
		});

		// The finish pick is created on first use and shown, and both progress bars are turned
		// off.
		m_stateMachine.register(STATE_TAP_TO_FINISH2, 0, () => {
			m_overlay.SetProgressBarActive(false);
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_wonder);
			EnsureFinishPick();
			Util.EnableGameObject(m_finishPick.gameObject);
		});

		m_stateMachine.register(STATE_TAP_TO_FINISH2, 1, () => {
			DBG.Assert(m_finishPick != null);
			Util.DisableGameObject(m_finishPick.gameObject);
		});

		m_stateMachine.register(STATE_REPLACING2, 0, () => {
			UpdateDisplay();
			m_overlay.SetProgressBarActive(true);
			m_overlay.SetProgressBarWorkers(ec);
			m_overlay.SetProgressBarIcon("wonderswap", "isSpriteSmall");
		});

		m_stateMachine.register(STATE_REPLACING2, 2, () => {
			int index = Util.GetAgeRequirement(ec.entityId, 0, true);
			double time = GlobalVars.GetWonderReplaceTime(index);
			if (((Main.getTime() - m_startTime) * m_timeScale) >= time || m_buyThroughFlag) {
				// do not finish work when speed is up is in flight
				if (!m_speedUpInFlight) {
					if(m_buyThroughFlag) {
						m_buyThroughFlag = false;
					}
					FinishReplace();
				}
			}
		});

		// A freshly initialized wonder starts by requesting construction.
		m_stateMachine.nextState = STATE_CONSTRUCTION2;
	}

	private void EnsureFinishPick() {
		if (m_finishPick == null) {
			m_finishPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Treasure);
		}
	}

	public int GetSlow() {
		return m_stats.Get(TagEnum.SLOW);
	}

	public bool ShouldSlow() {
		return IsConstructed();
	}

	/// <summary>
	/// The stage counter is skipped for replacing and built wonders. While a stage is working, its
	/// contribution is already in the total, so one is taken off: 2 stages done plus 1 running
	/// shows 2/5.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList) {
		// Show construction status
		if (!IsConstructed() && m_stateMachine.nextState != STATE_REPLACING2) {
			InfoBarData iconConstruct;
			iconConstruct = new InfoBarData();
			iconConstruct.max = NumStages();
			int current = NumStagesComplete();
			if (IsUpgrading()) {
				current--;
			}
			iconConstruct.current = current;
			iconConstruct.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_stages");
			iconConstruct.title = iconConstruct.current + "/" + iconConstruct.max;
			iconConstruct.spriteId = "icon_wonder_stages";
			infoBarDataList.Add(iconConstruct);
		}

		List<InfoBarData> infoList = new List<InfoBarData>();
		// Wonder info rows are added in every state.
		infoList = Util.FillWonderInfo(ec.pm, ec.entityId, false);
		infoBarDataList.AddRange(infoList);
	}

	/// <summary>
	/// No notification before the initial tutorial finishes; after that, only while a job is
	/// running.
	/// </summary>
	public bool HasLocalNotification() {
		if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1) {
			return false;
		}

		return IsUpgrading();
	}

	/// <summary>
	/// The notification is scheduled GetJobTimeLeft from now.
	/// </summary>
	public LocalNotif GetLocalNotification() {
		return LocalNotificationFactory.Instance.CreateNotification(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_wonder_title"),
				string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_wonder_body"),ec.GetDisplayName()),
				GetJobTimeLeft());
	}

	/// <summary>
	/// Saves decoded values as strings, adds scale and citizens only when the feature flag is on,
	/// and writes nextState under its string name so saves do not depend on the integer ids.
	/// m_rewardAmount is stored as an int.
	/// </summary>
	public object GetSaveObject() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["m_resourcesContributed"] = m_resourcesContributed.Get(ref contributedCoefficients).ToString();
		dict["m_startTime"] = m_startTime.ToString();
		dict["m_bonusStartTime"] = m_bonusStartTime.ToString();
		dict["m_tempBonusEndTime"] = m_tempBonusEndTime.ToString();
		if (GlobalVars.TimeCitizenConfigEnabled) {
			dict["m_timeScale"] = m_timeScale.ToString();
			dict["m_citizenUsed"] = m_citizenUsed.ToString();
		}


		int state = m_stateMachine.nextState;
		if (state == STATE_IDLE2) {dict["nextState"] = STATE_IDLE;
		} else if (state == STATE_CONSTRUCTION2) {dict["nextState"] = STATE_CONSTRUCTION;
		} else if (state == STATE_WORKING2) {dict["nextState"] = STATE_WORKING;
		} else if (state == STATE_FINISHED2) {dict["nextState"] = STATE_FINISHED;
		} else if (state == STATE_TAP_TO_FINISH2) {dict["nextState"] = STATE_TAP_TO_FINISH;
		} else if (state == STATE_REPLACING2) {dict["nextState"] = STATE_REPLACING;
		}

		dict["m_rewardAmount"] = m_rewardAmount;

		return dict;
	}

	/// <summary>
	/// Expects the dictionary made by GetSaveObject. m_startTime and m_bonusStartTime are required
	/// keys and the rest are optional. An unknown state string leaves nextState unchanged.
	/// ReenterCurrentState runs last, so it sees every loaded field.
	/// </summary>
	public void LoadObject(object obj) {
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if(dict.ContainsKey("m_resourcesContributed")) {
			m_resourcesContributed = FuzzedInt.Create(ref contributedCoefficients, Convert.ToInt32(dict["m_resourcesContributed"]));
		}
		// Commas are replaced by dots before parsing with the invariant culture, so times saved
		// with a comma decimal separator still load.
		m_startTime = double.Parse(((string)dict["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		m_bonusStartTime = double.Parse(((string)dict["m_bonusStartTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		if (dict.ContainsKey("m_tempBonusEndTime")) {
			m_tempBonusEndTime = double.Parse(((string)dict["m_tempBonusEndTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		}
		if (GlobalVars.TimeCitizenConfigEnabled) {
			if (dict.ContainsKey("m_timeScale")) {
				m_timeScale = double.Parse(((string)dict["m_timeScale"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
			}
			if (dict.ContainsKey("m_citizenUsed")) {
				m_citizenUsed = int.Parse((string)dict["m_citizenUsed"]);
			}
		}

		if (dict.ContainsKey("nextState")) {
			string state = Convert.ToString(dict["nextState"]);
			if (state == STATE_IDLE) {m_stateMachine.nextState = STATE_IDLE2;
			} else if (state == STATE_CONSTRUCTION) {m_stateMachine.nextState = STATE_CONSTRUCTION2;
			} else if (state == STATE_WORKING) {m_stateMachine.nextState = STATE_WORKING2;
			} else if (state == STATE_FINISHED) {m_stateMachine.nextState = STATE_FINISHED2;
			} else if (state == STATE_TAP_TO_FINISH) {m_stateMachine.nextState = STATE_TAP_TO_FINISH2;
			} else if (state == STATE_REPLACING) {m_stateMachine.nextState = STATE_REPLACING2;
			}
		}

		m_stateMachine.ReenterCurrentState();
	}

	/// <summary>
	/// When the world wakes at home, resumes the citizen job for a running work or replace job.
	/// </summary>
	public void OnNewWorldWakeup() {
		if (Main.GetInstance().IsAtPeacefulHome()) {
			if ((m_stateMachine.nextState == STATE_WORKING2 || m_stateMachine.nextState == STATE_REPLACING2)) {
				Main.GetInstance().citizenManager.ContinueCitizenJob(ec);
			}
		}
	}

	/// <summary>
	/// Moving can make or break a road link, so the town hall rechecks connections.
	/// </summary>
	public void OnMoveComplete(bool saveEntity) {
		if (Util.GetCurrentWorldTownHall() != null) {
			Util.GetCurrentWorldTownHall().CheckTownHallConnections();
		}
		if (saveEntity) {
			Main.GetInstance().UpdateEntity(ec);
		}
	}

	/// <summary>
	/// XP is non-persistent, which is why OnAddedToSimulation adds stage XP again for each
	/// completed stage.
	/// </summary>
	private void ProcessXP(int amount, bool showMsg = false) {
		ec.pm.AddNonPersistent(TagEnum.XP, amount);

		if (showMsg) {
			string floatingTextValue = NumericFormatter.ToDelimitedString(amount) + UIMarkup.xpIcon;
			ec.AddBubbleText(floatingTextValue);
		}
	}

	/// <summary>
	/// Builds the new wonder in place. It charges the replace cost when asked, creates the entity
	/// and copies position and layout. If this wonder is built, the new one starts a replace or an
	/// instant replace; if not, it starts a change that carries progress over. Example: 3 stages
	/// done and a new stage amount of 20000 give the new wonder 60000 contributed. This wonder is
	/// destroyed last and the server batches are flushed.
	/// </summary>
	public void ReplaceWonder(TagEnum type, bool take_resources = false, bool instant = false) {
		if (take_resources) {
			int index = Util.GetAgeRequirement(ec.entityId, 0, true);
			TagEnum currencyType = GlobalVars.WONDER_REPLACE_COST_TYPE;
			int cost = GlobalVars.GetWonderReplaceCostAmount(index);
			int playerLevel = ec.pm.GetTotalStat(currencyType);
			int playerMax = ec.pm.GetTotalMaxStat(GetContributionType());
			Analytics.Platform.SpendEvent("replace", "building", Tag.GetStringFromTag(ec.entityId), currencyType, cost, Tag.GetStringFromTag(type), 0, 1, playerLevel, playerMax);
			ec.pm.SimSubtract(currencyType, cost);
		}

		EntityController wonder = GameObjectFactory.CreateEntityByConfig(type, ec.pm);
		List<Vector3> positions = ec.isobody.GetLayoutPositions();
		wonder.ForcePosition(ec.isobody.position);
		if (ec.IsConstructed()) {
			if (instant) {
				wonder.InstantWonderReplace();
			} else {
				wonder.StartReplace();
			}
		} else {
			wonder.StartChange();
			wonder.SetContributedResources(ec.NumStagesComplete() * wonder.GetContributionAmount());
		}
		Main.GetInstance().AddToSimulation(wonder);
		Main.GetInstance().InsertEntity(wonder);
		wonder.isobody.SetLayoutPositions(positions);
		Main.GetInstance().UpdateEntity(wonder);
		DestroyMe();
		Main.GetInstance().GetServer().FlushAllBatches();
	}

	/// <summary>
	/// Goes straight to finished before processing, for the same IsConstructed reason as
	/// FinishConstruction. The collectable powers are processed, then ApplyLibraryDependentStats
	/// adds storage, stats and the road bonus, and m_noxp stops stage XP.
	/// </summary>
	public void InstantWonderReplace() {
		m_stateMachine.nextState = STATE_FINISHED2;
		ParticleEffectsMgr.instance.Play(TagEnum.fireworks, ec);
		AudioMgr.Play(TagEnum.fireworks);

		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_spell, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_resource_generation, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_hire_troop, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_temp_bonus, TagEnum.NULL, 0));
		ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_chest, TagEnum.NULL, 0));
		ApplyLibraryDependentStats();

		m_noxp = true;
	}


	/// <summary>
	/// Ends the replace job and waits for the player to tap to finish.
	/// </summary>
	private void FinishReplace() {
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_timeScale = 1;
		m_citizenUsed = 0;
		m_stateMachine.nextState = (STATE_TAP_TO_FINISH2);
		Main.GetInstance().UpdateEntity(ec);
	}

	/// <summary>
	/// Recomputes the gem cost and stops if the player is short. Otherwise it charges, clears both
	/// bars, stops the citizens and completes the replace through the entity's CompleteResearch.
	/// </summary>
	private void BuyThroughReplace() {
		int index = Util.GetAgeRequirement(ec.entityId, 0, true);
		int cost = BuyoutCalculator.ConvertTimeToGems(GlobalVars.GetWonderReplaceTime(index), false);
		int playerLevel = ec.pm.GetTotalStat(TagEnum.GEMS);
		int playerMax = 0;
		if (playerLevel < cost) {
			WinMgr.GetInstance().NotEnoughCrowns();
			return;
		}
		Analytics.Platform.SpendEvent("finish_replace", "wonder", string.Empty, TagEnum.GEMS, cost, Tag.GetStringFromTag(ec.entityId), 1, 1, playerLevel, playerMax);
		ec.pm.SimSubtract(TagEnum.GEMS, cost);
		m_overlay.SetProgressBarActive(false);
		m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_wonder);
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_timeScale = 1;
		m_citizenUsed = 0;
		ec.CompleteResearch(false);
		UpdateDisplay();
	}

	/// <summary>
	/// Undoes what the wonder added: the active stat and the terra cotta army, plus the player
	/// stats and spells of a built wonder. It then removes the entity and returns any resources it
	/// held to the player.
	/// </summary>
	private void DestroyMe() {
		ProcessRemoveActiveWondreStat();
		if (ec.GetTagComponent().HasTag(TagEnum.wonder_terra_cotta_army) && ec.display.GetState() == "activated") {
			ec.RemoveTerraCottaArmy();
		}
		if (ec.IsConstructed()) {
			RemoveWonderPowerPlayerStat();
			RemoveWonderSpell();
		}
		Main.GetInstance().DeleteGameObject(ec);
		Main.GetInstance().RemoveFromSimulation(ec);
		foreach (TagEnum type in ec.GetResourceTypes()) {
			ec.pm.SimAdd(type, ec.GetResourceAvailable(type));
		}
	}

	private void RemoveWonderPowerPlayerStat() {
		if (Config().wonderBonuses.ContainsKey(TagEnum.wonder_player_stat)) {
			List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_player_stat];
			for (int i = 0; i < wonderBonuses.Count; i++) {
				ec.pm.SubtractNonPersistent(wonderBonuses[i].key, wonderBonuses[i].GetAmountWithTechModifier(ec.pm));
			}
		}

	}

	/// <summary>
	/// Removes every held copy of each spell this wonder grants, and saves if any were removed.
	/// </summary>
	private void RemoveWonderSpell() {
		if (!Config().wonderBonuses.ContainsKey(TagEnum.wonder_spell)) {
			return;
		}
		List<WonderBonus> wonderBonuses = Config().wonderBonuses[TagEnum.wonder_spell];
		bool hasUnfilledSpellSlot = false;
		for (int i = 0; i < wonderBonuses.Count; i++) {
			int amount = ec.pm.GetSpellCount(wonderBonuses[i].key);
			for (int j = 0; j < amount; j++) {
				ec.pm.RemoveSpell(wonderBonuses[i].key);
				hasUnfilledSpellSlot = true;
			}
		}

		if(hasUnfilledSpellSlot) {
			Main.GetInstance().SavePlayerModel();
		}
	}

	/// <summary>
	/// Claims the items locally at once and shows a spinner, then asks the server; a copy of the
	/// item dictionary is kept for FinishConsumableClaim. The callback gets the new start time, or
	/// -1 or less on failure. Each path clears m_speedUpInFlight and decrements the global
	/// in-flight count once.
	/// </summary>
	public void ApplySpeedUp(Dictionary<Consumable, int> consumablesUsed, System.Action onComplete) {
		ec.GetOverlayComponent().ShowBuildingSpinner();
		m_speedUpInFlight = true;

		//let's update the local player immediately instead of PreUpdateSpeedUp
		Main.GetInstance().player.ClaimConsumables(consumablesUsed);

		//save off before we give it to the server to be safe
		Dictionary<Consumable, int> consumables = new Dictionary<Consumable, int>(consumablesUsed);
		
		// once the request is finished we will update the respective extra data
		Main.GetInstance().GetServer().ApplySpeedUp(
			ec.pm.GetPlayerID(),
			"wonder",
			ec.uniqueId.ToString(),
			consumablesUsed,
			(double startTime) => {
				ec.GetOverlayComponent().HideBuildingSpinner();

				// finish the local consumable claim, letting the player know if they hit caps or whatever
				Main.GetInstance().player.FinishConsumableClaim(consumables);

				if(startTime > -1) {
					m_startTime = startTime;
					
					//special timer ended case
					if(GetJobTimeLeft() < 0) {
						if(WinMgr.GetInstance().IsShowMeActive()) {
							WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true);
						}

						m_overlay.SetProgressBarActive(false);
						Main.GetInstance().GameInput.DoUnselect();

						// For a timer that has already run out, the job finishes, and the
						// in-flight state clears, only after the camera has centered.
						Util.CenterCameraOnIsoPosition(ec.isobody.position, () => {
							if(m_stateMachine.currentState == STATE_REPLACING2) {
								FinishReplace();
							} else {
								FinishWork();
							}
							
							m_speedUpInFlight = false;
							GlobalVars.SpeedUpInFlight--;
						});
					} else if (onComplete != null) {
						onComplete();
						m_speedUpInFlight = false;
						GlobalVars.SpeedUpInFlight--;
					} else {
						m_speedUpInFlight = false;
						GlobalVars.SpeedUpInFlight--;
					}
				} else {
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_apply_failed"), ec.GetDisplayName()));
					m_speedUpInFlight = false;
					GlobalVars.SpeedUpInFlight--;
				}
			}
		);
	}

	public bool IsSpeedUpInFlight() {
		return m_speedUpInFlight;
	}

	/// <summary>
	/// Example: a food boost of 20 with a multiplier of 1.5 during an active temp bonus gives 30,
	/// and a treaty bonus of 5 makes 35; the float is truncated at the end. Other resources start
	/// from 0. The config must contain wonder_temp_bonus while a boost is active and
	/// wonder_treaty_bonus while a treaty is active, since both are indexed directly.
	/// </summary>
	public int GetLotusTempleBoostAmount(TagEnum resourceKey) {
		float boostAmount = 0;

		switch (resourceKey) {
			case TagEnum.FOOD:
				boostAmount = GetBoostAmount(TagEnum.boost_harvest_food);
				break;
			case TagEnum.GOLD:
				boostAmount = GetBoostAmount(TagEnum.boost_harvest_gold);
				break;
			case TagEnum.OIL:
				boostAmount = GetBoostAmount(TagEnum.boost_oil_harvest_time);
				break;
			case TagEnum.TOLL_GOLD:
				boostAmount = GetBoostAmount(TagEnum.boost_toll_bonus);
				break;
		}

		if (IsWonderBonusActive()) {
			boostAmount *= Config().wonderBonuses[TagEnum.wonder_temp_bonus][0].bonusMultiplier;
		}
		if (Main.GetInstance().psm.HasActivePeaceTreaty()) {
			boostAmount += Config().wonderBonuses[TagEnum.wonder_treaty_bonus][0].GetAmount();
		}

		return (int)boostAmount;
	}

	/// <summary>
	/// Tries every collector in turn, and each returns at once if the config lacks its power. Reset
	/// powers and temp boost open confirmation popups instead of acting directly.
	/// </summary>
	public void DoHarvest() {
		CollectWonderPowerSpell();
		CollectWonderPowerResourceGeneration();
		CollectWonderHireTroop();
		CollectWonderPowerResetWonderPowers();
		CollectTemporaryWonderBoost();
		CollectWonderChest();
	}

	/// <summary>
	/// Arguments for ProcessWonderPower: bonusType picks the handler, while key and amount are read
	/// only by the harvest handler.
	/// </summary>
	public struct IncomingData {
		public TagEnum bonusType;

		public TagEnum key;

		public int amount;

		public IncomingData(TagEnum bonusType, TagEnum key, int amount) {
			this.bonusType = bonusType;
			this.key = key;
			this.amount = amount;
		}
	}
}
