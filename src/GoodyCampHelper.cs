/*
 * Runs a camp entity that, once recruited, sends a group of troops to join the player's mercenary
 * camp after a timed negotiation. A string-keyed state machine moves from idle to collecting to
 * cleaning up. StartCollect enters collecting. The collecting tick calls FinishCollect when the
 * negotiate time has passed or a buy-through has set a flag, and cleaning up fades the entity out
 * and removes it. OnAddedToSimulation spawns the waiting troops around the camp, and FinishCollect
 * hands them to the first mercenary camp. InitOnceOnCreateNew must run before collecting, because
 * it fetches the overlay and registers the state handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoodyCampHelper
{
	/// <summary>
	/// The methods compare against these literal strings directly, so changing a value means
	/// changing every comparison too.
	/// </summary>
	public const string STATE_IDLE = "state_idle";

	public const string STATE_COLLECTING = "state_collecting";

	public const string STATE_CLEANING_UP = "cleaning_up";

	private StateMachine m_stateMachine;

	/// <summary>
	/// Game time from Main.getTime when collecting started or was cancelled; elapsed and remaining
	/// times are measured from it.
	/// </summary>
	private double m_startTime;

	/// <summary>
	/// Troops spawned by OnAddedToSimulation; they stay neutral and idle until FinishCollect moves
	/// them to the mercenary camp.
	/// </summary>
	private List<EntityController> m_myTroops;

	/// <summary>
	/// Set by DoJobBuyThrough and cleared by the collecting tick, which then finishes the job
	/// without waiting for the timer.
	/// </summary>
	private bool m_buyThroughFlag;

	private EntityController ec;

	/// <summary>
	/// Assigned only in InitOnceOnCreateNew, so CancelExplore, UpdateProgressBar and the state
	/// handlers depend on that call having run.
	/// </summary>
	private Overlay m_overlay;

	public GoodyCampHelper(EntityController ec)
	{
		this.ec = ec;
		m_stateMachine = new StateMachine();
		m_stateMachine.profilerId = GetType().ToString();
		// Both current and next state start idle, so the first Tick does not treat idle as a newly
		// entered state.
		m_stateMachine.currentState = (m_stateMachine.nextState = "state_idle");
	}

	public string GetJobType()
	{
		return "TALKING";
	}

	public GoodyCampHelperConfig Config()
	{
		return ec.c.goodyCampHelperConfig;
	}

	public int NumCitizensConsumed()
	{
		return Config().numCitizens;
	}

	public Bounds GetJobSite()
	{
		return ec.isobody.GetBounds();
	}

	public bool IsJobComplete()
	{
		// Any state other than collecting counts as complete, including idle before recruiting has
		// begun.
		return m_stateMachine.currentState != "state_collecting";
	}

	public bool CanBuyThrough()
	{
		if (m_stateMachine.currentState == "state_collecting")
		{
			// Equal is enough: a cost of 5 with exactly 5 gems allows the buy-through.
			return ec.GetJobBuyThroughCost(0) <= ec.pm.GetTotalStat(TagEnum.GEMS);
		}
		return false;
	}

	public void DoJobBuyThrough()
	{
		int totalStat = ec.pm.GetTotalStat(TagEnum.GEMS);
		Analytics.Platform.SpendEvent("finish", "expansion_item", string.Empty, TagEnum.GEMS, ec.GetJobBuyThroughCost(0), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, totalStat, 0);
		// The gems are taken now, but the job only finishes on the next collecting tick, which
		// reads the flag.
		ec.pm.SimSubtract(TagEnum.GEMS, ec.GetJobBuyThroughCost(0));
		m_buyThroughFlag = true;
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		ActionIconData actionIconData = new ActionIconData();
		// A single ActionIconData is filled by whichever of the idle or collecting branches
		// matches, so it is added to the list at most once.
		if (m_stateMachine.nextState == "state_idle")
		{
			actionIconData.id = "action_recruit";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_recruit");
			actionIconData.citizensConsumed = NumCitizensConsumed();
			actionIconData.icon = "recruit";
			actionIconData.action = delegate
			{
				if (CanCollect())
				{
					StartCollect();
				}
				else
				{
					// When CanCollect fails, the same checks are repeated in order, and only the
					// first failing reason is shown: no camp, camp at level 0, no room, then too
					// few citizens.
					IList<EntityController> mercenaryCamps = Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp);
					IList<EntityController> mercCamps = Main.GetInstance().tagQuery.Get(TagEnum.merc_camp);
					int population = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation();
					int cap = 0;
					foreach (EntityController item in mercCamps)
					{
						if (item.IsCollecting())
						{
							population += item.GetRewardAmount();
						}
					}
					if (mercenaryCamps.Count > 0)
					{
						cap = mercenaryCamps[0].GetMercenaryCap();
					}
					if (mercenaryCamps.Count < 1)
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_build"));
					}
					else if (mercenaryCamps[0].GetLevel() < 1)
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_finished"));
					}
					else if (population + GetRewardAmount() > cap)
					{
						GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_no_room"));
					}
					else if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() < NumCitizensConsumed())
					{
						Analytics.GetEvent<DialogEvent>().View("worker_finish_popup", ec.name, ec.GetLevel());
						WinMgr.GetInstance().ShowWorkerFinishPopup(Main.GetInstance().citizenManager.GetNumCitizensAvailable(), NumCitizensConsumed());
					}
				}
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.nextState == "state_collecting")
		{
			actionIconData.id = "action_finish";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish");
			actionIconData.cost = ec.GetJobBuyThroughCost(0);
			actionIconData.costType = TagEnum.GEMS;
			actionIconData.icon = "finish";
			actionIconData.action = delegate
			{
				// Finishing goes through the entity's own buy-through methods and then clears the
				// selection.
				if (ec.CanBuyThrough())
				{
					ec.DoBuyThrough();
					Main.GetInstance().GameInput.DoUnselect();
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns();
				}
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.nextState == "state_collecting")
		{
			ActionIconData cancelIconData = new ActionIconData();
			cancelIconData.id = "action_cancel";
			cancelIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
			cancelIconData.icon = "cancel";
			cancelIconData.action = delegate
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
				string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_mercs_recruit");
				WinMgr.GetInstance().ShowYesNoPopup(title, message, true, (float)ec.GetJobTimeLeft() - 1f, CancelExplore);
			};
			actionIconDataList.Add(cancelIconData);
		}
	}

	public void FixedUpdate()
	{
		// Away from the peaceful home, neither the state machine nor the troop handling advances.
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		m_stateMachine.Tick();
		// Until cleanup starts, each waiting troop is forced back to the neutral colour and the
		// idle animation on every tick.
		if (!(m_stateMachine.nextState == "cleaning_up"))
		{
			foreach (EntityController myTroop in m_myTroops)
			{
				EntityController entityController = myTroop;
				if (entityController.GetEntityColor() != GlobalVars.NeutralColor)
				{
					entityController.SetEntityColor(GlobalVars.NeutralColor);
				}
				if (entityController.display.GetLastAction() != TagEnum.idle)
				{
					entityController.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
				}
			}
		}
	}

	public void Update()
	{
		if (m_stateMachine != null)
		{
			// The bar is refreshed only while collecting is the current state, not merely the next
			// one.
			if (m_stateMachine.currentState == "state_collecting")
			{
				UpdateProgressBar();
			}
		}
	}

	public bool IsCollecting()
	{
		return m_stateMachine.nextState == "state_collecting";
	}

	public bool CanCollect()
	{
		IList<EntityController> mercenaryCamps = Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp);
		IList<EntityController> mercCamps = Main.GetInstance().tagQuery.Get(TagEnum.merc_camp);
		int population = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation();
		int cap = 0;
		// Rewards still pending at merc_camp entities that are collecting count toward population,
		// so two pending recruitments cannot overfill the cap together.
		foreach (EntityController item in mercCamps)
		{
			if (item.IsCollecting())
			{
				population += item.GetRewardAmount();
			}
		}
		if (mercenaryCamps.Count > 0)
		{
			cap = mercenaryCamps[0].GetMercenaryCap();
		}
		// With no mercenary camp the cap stays 0, and the count check comes before the index into
		// mercenaryCamps[0].
		return Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= NumCitizensConsumed() && mercenaryCamps.Count > 0 && population + GetRewardAmount() <= cap && mercenaryCamps[0].GetLevel() > 0;
	}

	public void StartCollect()
	{
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		m_startTime = Main.getTime();
		// Only nextState is set; the collecting ON_ENTER handler, which shows the progress bar,
		// runs when the machine next ticks.
		m_stateMachine.nextState = "state_collecting";
		ec.pm.InvalidateRetrainMercenaries();
		Main.GetInstance().SavePlayerModel();
		Main.GetInstance().UpdateEntity(ec);
	}

	public void FinishCollect()
	{
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		// Uses the first mercenary camp, whose existence CanCollect checked before collecting
		// began.
		EntityController entityController = Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp)[0];
		foreach (EntityController myTroop in m_myTroops)
		{
			// Each troop is switched to the friendly colour, registered with the camp and given
			// the camp as its home.
			myTroop.SetEntityColor(GlobalVars.GoodGuyColor);
			entityController.AddTroop(myTroop.entityId);
			entityController.AddTroopToCamp(myTroop);
			myTroop.SetTroopHome(entityController);
		}
		Main.GetInstance().UpdateEntity(entityController);
		Main.GetInstance().DeleteGameObject(ec);
		GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_joined"), ec.GetDisplayName()));
		ec.pm.InvalidateRetrainMercenaries();
		Main.GetInstance().SavePlayerModel();
		QuestMgr.AddLifetimeStat(TagEnum.trade_mercenary_count);
		QuestMgr.AddLifetimeStat(TagEnum.negotiate);
	}

	public int GetRewardAmount()
	{
		int total = 0;
		foreach (DeltaConfig reward in Config().rewards)
		{
			// The reward is the cost of each troop type at its current upgrade level times its
			// amount, summed: 3 × 4 + 5 × 2 = 22.
			total += TroopConfig.GetMercenaryCost(reward.tag, TroopConfig.GetUpgradeLevel(reward.tag)) * reward.GetAmount();
		}
		return total;
	}

	public void CancelExplore()
	{
		if (m_stateMachine.nextState != "state_collecting")
		{
			return;
		}
		m_stateMachine.nextState = "state_idle";
		// Resetting the start time makes the cooldown time left count from the moment of
		// cancelling.
		m_startTime = Main.getTime();
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_hire);
		Main.GetInstance().UpdateEntity(ec);
	}

	public void OnAddedToSimulation()
	{
		// The list is created before the home check, so it is empty rather than null away from
		// home.
		m_myTroops = new List<EntityController>();
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		foreach (DeltaConfig reward in Config().rewards)
		{
			TagEnum tag = reward.tag;
			Bounds baseBounds = ec.isobody.GetBaseBounds();
			// One entity is created for each unit of the reward amount, each placed at a random
			// point inside the camp's base bounds.
			for (int i = 0; i < reward.GetAmount(); i++)
			{
				EntityController entityController = GameObjectFactory.CreateEntityByConfig(tag, ec.pm);
				Vector3 randomInBounds = Util.GetRandomInBounds(baseBounds);
				entityController.ForcePosition(randomInBounds);
				m_myTroops.Add(entityController);
				Main.GetInstance().AddToSimulation(entityController);
			}
		}
		ec.display.changeState("default");
	}

	public void ShowMercInfo()
	{
		WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(GetMercType()), 0, TagEnum.NULL);
	}

	private TagEnum GetMercType()
	{
		if (Config().rewards.Count > 0)
		{
			return Config().rewards[0].tag;
		}
		return TagEnum.NULL;
	}

	public double GetJobTimeLeft()
	{
		// Negative once the collect time has passed, because nothing here clamps the result.
		return GetCollectTime() - (Main.getTime() - m_startTime);
	}

	private void UpdateProgressBar()
	{
		double elapsed = Main.getTime() - m_startTime;
		// Collect time applies while collecting and the fixed 60-second cooldown applies
		// otherwise; a zero or negative duration skips the update, which avoids dividing by zero.
		double duration = (m_stateMachine.nextState == "state_collecting") ? ((double)GetCollectTime()) : ((double)GetCooldownTime());
		if (!(duration <= 0.0))
		{
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(duration - elapsed)));
			// elapsed is capped at duration, so the slider never goes past 1.
			m_overlay.UpdateProgressBarSlider((float)(Math.Min(elapsed, duration) / duration));
		}
	}

	public float GetCooldownTime()
	{
		return 60f;
	}

	public double GetCooldownTimeLeft()
	{
		return (double)GetCooldownTime() - (Main.getTime() - m_startTime);
	}

	public float GetCollectTime()
	{
		return Config().negotiateTime;
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
		m_stateMachine.register("state_idle");
		m_stateMachine.register("state_collecting", StateMachine.ON_ENTER, delegate
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_hire);
			m_overlay.SetProgressBarWorkers(ec);
		});
		m_stateMachine.register("state_collecting", StateMachine.ON_TICK, delegate
		{
			// Either the collect time has passed or a buy-through is pending; both paths finish in
			// the same way.
			if (Main.getTime() - m_startTime >= (double)GetCollectTime() || m_buyThroughFlag)
			{
				if (m_buyThroughFlag)
				{
					m_buyThroughFlag = false;
				}
				FinishCollect();
				m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_hire);
				// Moving to cleaning_up stops FixedUpdate from forcing the troops to stay idle,
				// and its ON_ENTER fades the camp out before removing it.
				m_stateMachine.nextState = "cleaning_up";
			}
		});
		m_stateMachine.register("cleaning_up", StateMachine.ON_ENTER, delegate
		{
			ec.display.FadeOut(delegate
			{
				Main.GetInstance().RemoveFromSimulation(ec);
			});
		});
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		foreach (DeltaConfig reward in Config().rewards)
		{
			string displayName = TroopConfig.GetDisplayName(reward.tag, ec.GetNation());
			// Rounded up to whole army blocks: an amount of 7 with a block size of 5 gives 2.
			int armyCount = (int)Mathf.Ceil((float)reward.GetAmount() / (float)GlobalVars.MercArmyBlockSize);
			InfoBarData item;
			item = new InfoBarData();
			item.current = 0f;
			item.max = 1f;
			item.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_recruit");
			item.title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_mercs_army"), armyCount, displayName);
			item.spriteId = "icon_action_" + reward.tag;
			infoBarDataList.Add(item);
		}
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["nextState"] = m_stateMachine.nextState;
		// The start time is stored as a string in the current culture's number format. LoadObject
		// reads a comma or a point as its decimal separator, so the save reads back under any locale.
		dictionary["m_startTime"] = m_startTime.ToString();
		return dictionary;
	}

	public void Reset()
	{
		// Both states are set together so that no transition handler fires for idle.
		m_stateMachine.currentState = (m_stateMachine.nextState = "state_idle");
		if (ec.GetOverlayComponent() != null)
		{
			ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_hire);
		}
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_stateMachine.nextState = (string)dictionary["nextState"];
		m_startTime = double.Parse(((string)dictionary["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		// A saved state of "empty" is treated as idle.
		if (m_stateMachine.nextState == "empty")
		{
			m_stateMachine.nextState = "state_idle";
		}
		// The loaded state is re-entered so that its handlers apply to the restored state.
		m_stateMachine.ReenterCurrentState();
	}

	public void OnNewWorldWakeup()
	{
		if (m_stateMachine.nextState == "state_collecting")
		{
			// A job that was collecting when saved has its citizen job resumed once the world
			// wakes up.
			Main.GetInstance().citizenManager.ContinueCitizenJob(ec);
		}
	}
}
