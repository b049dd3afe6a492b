/*
 * Runs a dock building that lets the player claim daily treasure-pass rewards. It uses a
 * string-keyed StateMachine whose handlers InitOnceOnCreateNew registers and FixedUpdate ticks
 * once the helper is in simulation. A cycle goes from STATE_NO_ACTIVE_PASS through
 * STATE_REGENERATING while the claim timer runs, then STATE_WAIT_TICK and STATE_ARRIVING, during
 * which a boat entity is spawned, to STATE_READY when OnBoatIsAtDock is called. CollectTreasures
 * parks the machine in STATE_WAITING_FOR_SERVER, and the server callback grants gems and picks the
 * next state. The guitar pick icon, progress bar, town crier groups and off-screen notification
 * registration follow the pass data in ec.pm.sm.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CrownDockHelper
{
	private EntityController ec;
	
	public const string STATE_READY = "state_ready";
	public const string STATE_REGENERATING = "state_regenerating";
	public const string STATE_NO_ACTIVE_PASS = "state_no_active_pass";
	public const string STATE_ARRIVING = "state_arriving";
	public const string STATE_WAITING_FOR_SERVER = "state_waiting_for_server";
	public const string STATE_WAIT_TICK = "state_wait_tick";
	
	/// <summary>
	/// Handlers change state only by assigning nextState. TreasuresReadyToClaim and CanSpawnBoat
	/// read nextState, so a state that has only been requested already counts in those checks.
	/// </summary>
	private StateMachine m_stateMachine;
	/// <summary>
	/// Set by OnAddedToSimulation; FixedUpdate does nothing until it is true.
	/// </summary>
	private bool m_inSimulation;
	private Overlay m_overlay;
	private GuitarPickController m_guitarPick;
	/// <summary>
	/// Record what the town crier objects currently show, so SetShowTownCrier touches group objects
	/// only when visibility or ringing mode changes.
	/// </summary>
	private bool m_isShowingTownCrier = false;
	private bool m_townCrierIsRinging = false;
	/// <summary>
	/// Number of STATE_WAIT_TICK ticks before the boat is requested: with 3, the third tick moves
	/// to STATE_ARRIVING and resets m_currTick to 0.
	/// </summary>
	private int m_waitTicks = 3;
	private int m_level = 1;
	/// <summary>
	/// m_hasSetBoatLevel stops CheckSpawnBoat from re-levelling an adopted boat. m_hasSpawnedBoat
	/// blocks a second spawn until CollectTreasures sends the boat off and clears it.
	/// </summary>
	private bool m_hasSetBoatLevel = false;
	private bool m_hasSpawnedBoat = false;
	/// <summary>
	/// One-shot request for the FTUE pick: STATE_NO_ACTIVE_PASS sets it when moving to STATE_READY,
	/// and the next EnsureGuitarPick clears it.
	/// </summary>
	private bool m_showPompus = false;
	private int m_currTick = 0;
	/// <summary>
	/// True while the treasure-pass update tutorial still has to be shown. It forces the FTUE pick
	/// and makes CanHarvest return true until CollectTreasures or DisableFTUE clears it.
	/// </summary>
	private bool m_needsUpdateFtue = false;
	private GuitarPick.Icon m_currentPick;
	/// <summary>
	/// Set when the dock goes READY only so the player can acknowledge passes whose final claim was
	/// missed; CollectTreasures then routes to HandleMissedFinalClaim.
	/// </summary>
	private bool m_isMissedFinalClaimPickShowing;
	private static System.Action ask;

	public CrownDockHelper(EntityController ec) 
	{
		this.ec = ec;
		
		m_stateMachine = new StateMachine();
		m_hasSetBoatLevel = false;
		m_hasSpawnedBoat = false;
		m_isMissedFinalClaimPickShowing = false;
	}

	/// <summary>
	/// True only when a bonus exists, STATE_READY is the requested state and at least one pass
	/// still has claims. It drives the filled display, the ringing crier and the Treasure_Pass
	/// icon.
	/// </summary>
	private bool TreasuresReadyToClaim
	{
		get
		{
			return ec.pm.sm.HasDailyLoginBonus() && m_stateMachine.nextState == STATE_READY && AnyTreasurePassActive();
		}
	}
	
	public int level
	{
		get
		{
			return m_level;
		}
		set
		{
			m_level = value;
		}
	}

	/// <summary>
	/// Sets both the current and the requested state, so the machine restarts at
	/// STATE_NO_ACTIVE_PASS without a transition. It also zeroes the wait counter so a later
	/// STATE_WAIT_TICK counts from scratch.
	/// </summary>
	public void Reset() 
	{
		m_stateMachine.currentState = m_stateMachine.nextState = STATE_NO_ACTIVE_PASS;
		m_currentPick = GuitarPick.Icon.Treasure_Pass;	
		m_currTick = 0;
		m_isMissedFinalClaimPickShowing = false;
	}
	
	public void DisableFTUE()
	{
		// Acts only while the update tutorial is pending: it hides the pick and sends the machine
		// back to STATE_NO_ACTIVE_PASS, whose tick would otherwise jump straight to STATE_READY
		// again.
		if (m_needsUpdateFtue)
		{
			m_needsUpdateFtue = false;
			
			if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf)
				Util.DisableGameObject(m_guitarPick.gameObject);
			
			m_stateMachine.nextState = STATE_NO_ACTIVE_PASS;
		}
	}
	
	/// <summary>
	/// Adds one action-bar entry whose action opens the crown pass window, the same as the
	/// double-tap action.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		ActionIconData aid = new ActionIconData();
		aid.id = "action_crown_pass";
		aid.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_crown_pass");
		aid.icon = "crown_pass_action";
		aid.action = () => { DoActionButton(); };
		actionIconDataList.Add(aid);
	}

	public void DoActionButton()
	{
        WinMgr.GetInstance().ShowCrownPassWin(ec);
    }

	public void FixedUpdate() 
	{
		// Nothing runs before OnAddedToSimulation, away from the peaceful home or in the map
		// editor.
		if (!m_inSimulation)
		{
			return;
		}

		if (!Main.GetInstance().IsAtPeacefulHome() || GlobalVars.inMapEditorMode)
			return;

		// The current ringing flag is passed back in, so this call only toggles crier visibility;
		// UpdateDisplay is what chooses the ringing mode.
		m_stateMachine.Tick();

		// Update Town Crier
		SetShowTownCrier(AnyTreasurePassActive() , m_townCrierIsRinging);
	}

	/// <summary>
	/// Allows a spawn only when no boat container exists in the world, this helper has not spawned
	/// one, and the machine is in or heading into STATE_ARRIVING.
	/// </summary>
	public bool CanSpawnBoat()
	{
		if (Main.GetInstance().tagQuery.GetOne(TagEnum.crownPassBoatContainer) != null || m_hasSpawnedBoat)
			return false;

		if ( m_stateMachine.currentState == STATE_ARRIVING || m_stateMachine.nextState == STATE_ARRIVING)
			return true;

		return false;
	}
	
	/// <summary>
	/// Runs only outside the FTUE and while a pass has claims. An existing container whose level
	/// was not yet set is adopted and levelled; otherwise a new container is created when
	/// CanSpawnBoat allows it. spawnBoatAtDock places the new boat at the dock target instead of
	/// the league starting location, which STATE_NO_ACTIVE_PASS uses when the claim is already
	/// available.
	/// </summary>
	private void CheckSpawnBoat(bool spawnBoatAtDock = false)
	{
		if (!ec.IsFTUEReady() && AnyTreasurePassActive())
		{
			EntityController boatContainer = Main.GetInstance().tagQuery.GetOne(TagEnum.crownPassBoatContainer);
			EntityController boat = null;
			if (boatContainer != null && m_hasSetBoatLevel == false)
			{
				boat = boatContainer.GetGroupObjects()[0];
				boat.SetLevel(GetLevelForArt(ec));
				m_hasSetBoatLevel = true;
				m_hasSpawnedBoat = true;
			}
			else if (CanSpawnBoat())
			{
				boatContainer = GameObjectFactory.CreateEntityByConfig(TagEnum.crownPassBoatContainer, ec.pm);		
				boatContainer.ShowGroupObjects("boat");
				boat = boatContainer.GetGroupObjects()[0];
				boat.SetLevel(GetLevelForArt(ec));
				Main.GetInstance().AddToSimulation(boatContainer);
				if (spawnBoatAtDock)
				    boatContainer.ForcePosition(GlobalVars.CrownPassBoatTargetLoc);
			    else
            		boatContainer.ForcePosition(GlobalVars.LeagueBoatStartingLoc);
				
				boatContainer.isobody.MarkPositionSafeForPersistence();
				m_hasSetBoatLevel = true;
				m_hasSpawnedBoat = true;
			}
		}
	}

	/// <summary>
	/// Maps player age to boat art level: 3–5 give 1, 6–7 give 2, 8–9 give 3 and 10–11 give 4. Age
	/// 12, or any age outside 3–12 such as 2, gives 5.
	/// </summary>
	public static int GetLevelForArt(EntityController ec)
	{	
		switch (ec.pm.GetAge())
		{		
			case 3:
			case 4:
			case 5:
				return 1;
			case 6:
			case 7:
				return 2;
			case 8:
			case 9:
				return 3;
			case 10:
			case 11:
				return 4;
			case 12:
				return 5;
			default:
				return 5;
		}
	}
	
	public void Update()
	{
		// regen progress bar
		if (OnCooldown(true))
		{
			// OnCooldown(true) holds only while the current state is STATE_REGENERATING and the
			// claim time is still ahead, so the countdown updates only then.
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(GetTimeUntilNextClaim(), false));
			// The remaining fraction of the day between claims, falling toward zero.
			m_overlay.UpdateProgressBarSlider((float)(GetTimeUntilNextClaim() / Main.SECONDS_IN_A_DAY));
		}
		else if (m_stateMachine.nextState == STATE_ARRIVING)
		{
			// send message that Rescue Ship is loading
			m_overlay.UpdateProgressBarText(Main.GetInstance().miscMessagesMgr.GetWithLoc("royal_ship_arriving"));
		}
	}

	/// <summary>
	/// Requests STATE_READY and shows the pick straight away, without waiting for the READY enter
	/// handler.
	/// </summary>
	private void FinishRegenerate()
	{
		m_stateMachine.nextState = STATE_READY;
		ProcessGuitarPick();
	}

	private void ProcessGuitarPick()
	{
		// EnsureGuitarPick runs first, so the pick exists with the right icon before it is
		// enabled. The notification update that follows may hide it again if nothing qualifies.
		EnsureGuitarPick();
		Util.EnableGameObject(m_guitarPick.gameObject);
		m_guitarPick.ShowEnabledBackground();
		UpdateOffScreenNotifications(false);
	}

	public void ForceToBeReady()
	{
		// FinishRegenerate runs before Reset, so the state ends at STATE_NO_ACTIVE_PASS and the
		// pick icon is set back to Treasure_Pass; the progress bar is hidden last.
		FinishRegenerate();
		Reset();
		m_overlay.SetProgressBarActive(false);
	}

	public void OnAddedToSimulation()
	{
		m_inSimulation = true;

		// Starts at most one tutorial per call: the intro tutorial when there is no bonus yet and
		// the intro stat is below 1, otherwise the update tutorial when its stat is below 1. The
		// pick stays visible only if STATE_READY is requested.
		bool introFtueReady = false;
		
		if (Main.GetInstance().IsAtPeacefulHome() && !GlobalVars.inMapEditorMode)
		{
			EnsureGuitarPick();
			if (!Main.GetInstance().pm.sm.HasDailyLoginBonus() && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_CROWN_PASS_INTRO) < 1)
			{
				introFtueReady = true;
				ec.ReadyFTUE();
			}

			if (!introFtueReady && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_TREASURE_PASS_UPDATE) < 1)
				m_needsUpdateFtue = true;
			
			if (m_stateMachine.nextState == STATE_READY)
				Util.EnableGameObject(m_guitarPick.gameObject);
			else
				Util.DisableGameObject(m_guitarPick.gameObject);
		}
		else if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			// Away from home, an existing pick is hidden.
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		
		UpdateOffScreenNotifications(introFtueReady);
		
		ec.UpdateDisplay(); 	// update sprite
	}

	public void OnRemovedFromSimulation()
	{
		// Drops the pick reference; EnsureGuitarPick treats null as needing a new pick and
		// attaches one on its next call.
		m_guitarPick = null;
	}

	// HELPERS
	public double GetTimeUntilNextClaim()
	{
		// Seconds until the next claim. It goes negative once the claim time has passed: regen
		// time 1000 and now 1030 give -30.
		return GetRegenTime() - Main.getTime();
	}

	private double GetRegenTime()
	{
		// Converted to epoch seconds so it compares directly with Main.getTime().
		return Main.ConvertToUnixEpochSeconds(ec.pm.sm.GetDailyLoginBonusNextClaimTime());
	}

	public void InitOnceOnCreateNew()
	{
		// Must run before the first FixedUpdate or Update, because it caches the overlay those
		// paths use and registers every state's handlers.
		m_overlay = ec.GetOverlayComponent();

		m_stateMachine.register(STATE_NO_ACTIVE_PASS, StateMachine.ON_ENTER, delegate()
		{
			UpdateDisplay();
		});

		m_stateMachine.register(STATE_NO_ACTIVE_PASS, StateMachine.ON_TICK, delegate()
		{
            // A pending update tutorial takes priority: the machine goes READY with the FTUE pick
            // even if no pass is active.
            if (m_needsUpdateFtue)
            {
                m_stateMachine.nextState = STATE_READY;
                m_showPompus = true;
            }
	        else if (ec.pm.sm.HasDailyLoginBonus() && !AllTreasurePassesFinished())
	        {
		        // With both checks off, CanHarvest is just home, bonus and time: the claim is
		        // available now.
		        if (CanHarvest(false, false))
		        {
			        // If passes missed their final claim and none still has claims, the dock goes
			        // READY only so the player can acknowledge this. Otherwise the boat spawns
			        // directly at the dock.
			        if (AllFinishedTreasurePassesHaveMissedClaims() && !AnyTreasurePassActive())
			        {
				        m_stateMachine.nextState = STATE_READY;
				        m_showPompus = true;
				        m_isMissedFinalClaimPickShowing = true;
			        }
			        else
			        {
				        m_stateMachine.nextState = STATE_ARRIVING;
				        CheckSpawnBoat(true);
			        }
		        }
		        else
		        {
			        // Claim time not reached yet: the machine waits in STATE_REGENERATING with the
			        // cooldown bar shown.
			        m_stateMachine.nextState = STATE_REGENERATING;
			        m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
		        }
	        }
		});

		m_stateMachine.register(STATE_READY, StateMachine.ON_ENTER, delegate()
		{
			UpdateDisplay();
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
			ProcessGuitarPick();
		});

		m_stateMachine.register(STATE_READY, StateMachine.ON_TICK, delegate()
		{
			CheckSpawnBoat();
		});

		m_stateMachine.register(STATE_REGENERATING, StateMachine.ON_ENTER, delegate()
		{
			UpdateDisplay();
		});

		m_stateMachine.register(STATE_REGENERATING, StateMachine.ON_TICK, delegate()
		{
			CheckIfTimerShown();
			// has the cooldown finished?
			if(Main.getTime() >= GetRegenTime())
			{
				// Moves to STATE_WAIT_TICK only once no boat container remains in the world; a
				// boat still present delays the next arrival.
				EntityController boatContainer = Main.GetInstance().tagQuery.GetOne(TagEnum.crownPassBoatContainer);
				if (boatContainer == null)
				{
					m_stateMachine.nextState = STATE_WAIT_TICK;				
				}
			}
		});

		m_stateMachine.register(STATE_ARRIVING, StateMachine.ON_TICK, delegate()
		{
			// No exit here: the machine stays in STATE_ARRIVING until OnBoatIsAtDock or another
			// caller sets nextState.
			CheckIfTimerShown();
		});

		m_stateMachine.register(STATE_WAITING_FOR_SERVER, StateMachine.ON_ENTER, delegate()
		{
		});

		m_stateMachine.register(STATE_WAIT_TICK, StateMachine.ON_TICK, delegate()
		{
			// Counts machine ticks, which come only from FixedUpdate. It then requests
			// STATE_ARRIVING and spawns the boat at its starting location.
			m_currTick++;
			if (m_currTick == m_waitTicks)
			{
				m_currTick = 0;
				m_stateMachine.nextState = STATE_ARRIVING;
				CheckSpawnBoat();
			}
		});
	}

	public void OnNewWorldWakeup()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
			return;
	}

	public bool CanBeSelected() 
	{
		if (!Main.GetInstance().IsAtPeacefulHome() || GlobalVars.inMapEditorMode)
			return false;
		
		return true;
	}

	/// <summary>
	/// Logs a click analytics event tagged with the entity's string form.
	/// </summary>
	public void Select() 
	{
		string ecName = ec.ToString();
		Analytics.GetEvent<PopupEvent>(ec.gameObject).Click(ecName);
	}

	public void Unselect() 
	{
	}
	
	private bool IsPompusGuitarPickShowing()
	{
		// True while the tutorial pick is visible; UpdateOffScreenNotifications uses it to keep
		// the notification registered.
		return m_currentPick == GuitarPick.Icon.FTUE && m_guitarPick != null && m_guitarPick.gameObject.activeSelf;
	}
	
	private void CheckIfTimerShown()
	{
		// Hides the cooldown bar while the New_Treasure_Pass pick is visible and shows it
		// otherwise.
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf && m_currentPick == GuitarPick.Icon.New_Treasure_Pass)
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		else
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
	}
	
	private void EnsureGuitarPick()
	{	
		// Icon priority: FTUE for a pending tutorial, Treasure_Pass when treasures are ready or
		// all pass sales were seen, otherwise New_Treasure_Pass. A new pick is attached only when
		// none exists or the icon changed, and only on an entity tagged crown_dock; the old pick
		// is disabled first.
		GuitarPick.Icon guitarPickToShow;
		
		if (m_showPompus || m_needsUpdateFtue)
		    guitarPickToShow = GuitarPick.Icon.FTUE;
        else if (TreasuresReadyToClaim || Main.GetInstance().pm.HasSeenAllTreasurePassSales)
		    guitarPickToShow = GuitarPick.Icon.Treasure_Pass;
		else
		    guitarPickToShow = GuitarPick.Icon.New_Treasure_Pass;
		
		if (m_guitarPick == null || guitarPickToShow != m_currentPick)
		{
			if (ec.HasTag(TagEnum.crown_dock))
			{
				if (m_guitarPick != null)
				{
					Util.DisableGameObject(m_guitarPick.gameObject);
					m_guitarPick = null;
				}
				
				m_currentPick = guitarPickToShow;
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, m_currentPick);
				m_guitarPick.transform.localPosition = GlobalVars.CrownDockGuitarPickPosition;
			}
		}

		// m_showPompus is consumed here, so the FTUE icon is forced for one selection unless
		// m_needsUpdateFtue still holds.
		if (m_showPompus)
			m_showPompus = false;
	}

	public bool OnCooldown(bool checkState = true)
	{
		// With checkState true, the result is false outside STATE_REGENERATING; with false, it is
		// just whether the claim time is still ahead.
		return (checkState && m_stateMachine.currentState != STATE_REGENERATING) ? 
			false : Main.getTime() < GetRegenTime();
	}

	public bool CanHarvest(bool checkState = true, bool checkSeenSale = true)
	{
		if (!Main.GetInstance().IsAtPeacefulHome() || GlobalVars.inMapEditorMode)
			return false;
		
		if (GlobalVars.inMapEditorMode)
			return false;
		
		// Unseen pass sales (when checkSeenSale is set) or the pending update tutorial return true
		// regardless of timers. Otherwise the timer must be done, the state must not be
		// STATE_NO_ACTIVE_PASS (when checkState is set), and a bonus must exist.
		if ((checkSeenSale && !Main.GetInstance().pm.HasSeenAllTreasurePassSales) || m_needsUpdateFtue)
			return true;

		return !OnCooldown(checkState) 
			&& (!checkState || m_stateMachine.currentState != STATE_NO_ACTIVE_PASS) 
			&& ec.pm.sm.HasDailyLoginBonus();
	}
	
	public bool ShouldHarvestOnTap()
	{		
		// A tap harvests only while a pick is attached and active.
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
			return true;

		return false;
    }

	public void UpdateDisplay()
	{
		Display disp = ec.display;

		// See if we need to update display level
		string levelState = "level_" + ec.GetLevel();
		// Only displays that have a level_N state for the current level are updated.
		if (disp.HasState(levelState))
		{
			// update default state with new level
			disp.changeState("default", levelState, false);


			if (!Main.GetInstance().IsAtPeacefulHome() || GlobalVars.inMapEditorMode)
			{
				disp.ChangeCrownDockDisplayState(TagEnum.empty);
	            SetShowTownCrier(false);
	        }
			else if (TreasuresReadyToClaim)
			{
				disp.ChangeCrownDockDisplayState(TagEnum.filled);
				// show town crier when fountain and book are filled
				SetShowTownCrier(ec.pm.sm.HasDailyLoginBonus(), true);
			} 
			else
			{
				disp.ChangeCrownDockDisplayState(TagEnum.empty);
				SetShowTownCrier(ec.pm.sm.HasDailyLoginBonus());
			}
		}
	}

	/// <summary>
	/// A pass has claims while a bonus exists, numDaysLeft is 0 or more and its next claim time in
	/// epoch milliseconds is not negative; numDaysLeft 0 still counts as remaining.
	/// </summary>
	private bool HasClaimsRemaining(string bonusId)
	{
		if (!ec.pm.sm.HasDailyLoginBonus())
		{
			return false;
		}	
		
		if (ec.pm.sm.GetDailyLoginBonus(bonusId).numDaysLeft < 0) 
		{
			return false;
		}
		
		if (Main.ConvertToUnixEpochMilliSeconds(ec.pm.sm.GetDailyLoginBonus(bonusId).nextClaimTime) < 0)
		{
			return false;
		}
		
		return true;
	}
	
	private bool AnyTreasurePassActive()
	{
		// ORs HasClaimsRemaining over every bonus id and skips ids with no data; no ids gives
		// false.
		bool active = false;

		foreach (string id in ec.pm.sm.GetDailyLoginBonusIds())
		{
			DailyLoginBonusData data = ec.pm.sm.GetDailyLoginBonus(id);
			
			if (data != null) 
				active = active || HasClaimsRemaining(data.id);
		}

		return active;
	}
	
	private bool AllFinishedTreasurePassesHaveMissedClaims()
	{
		// Returns false as soon as any pass has exactly one day left, otherwise true if at least
		// one has fewer than one. Days left of 0 and 5 give true, 0 and 1 give false, and no
		// passes give false.
		bool missedFinalClaim = false;
		
		foreach (string id in ec.pm.sm.GetDailyLoginBonusIds())
		{
			DailyLoginBonusData data = ec.pm.sm.GetDailyLoginBonus(id);
			
			if (data != null)
			{
				if (data.numDaysLeft == 1)
					return false;
				if (data.numDaysLeft < 1)
					missedFinalClaim = true;
			}
		}

		return missedFinalClaim;
	}
	
	private bool AllTreasurePassesFinished()
	{
		// ANDs isFinished over passes with data. With no passes it returns true, which stops
		// STATE_NO_ACTIVE_PASS from acting.
		bool isFinished = true;

		foreach (string id in ec.pm.sm.GetDailyLoginBonusIds())
		{
			DailyLoginBonusData data = ec.pm.sm.GetDailyLoginBonus(id);
			
			if (data != null) 
				isFinished = isFinished && data.isFinished;
		}

		return isFinished;
	}

	public bool IsMissedFinalClaim()
	{
		return m_isMissedFinalClaimPickShowing;
	}
	
	public void HandleMissedFinalClaim()
	{
		// Returns to STATE_NO_ACTIVE_PASS, hides the pick and clears the flag. It then marks each
		// pass without remaining claims finished in both the save data and the pass object, and
		// opens the crown pass window for the next finished pass if one is found.
		m_stateMachine.nextState = STATE_NO_ACTIVE_PASS;

		if (m_guitarPick != null)
			Util.DisableGameObject(m_guitarPick.gameObject);

		m_isMissedFinalClaimPickShowing = false;

		UpdateOffScreenNotifications(false);
		
		foreach (string id in ec.pm.sm.GetDailyLoginBonusIds())
		{
			DailyLoginBonusData dlbd = ec.pm.sm.GetDailyLoginBonus(id);
			
			if (dlbd != null)
			{
				bool stillHasClaimsLeft = HasClaimsRemaining(dlbd.id);
				if(!stillHasClaimsLeft)
				{
					ec.pm.sm.AddFinishedDailyLoginBonus(dlbd.id);
	                dlbd.isFinished = true;
				}
			}
		}
		
		string firstFinishedTreasurePassId;
		
		if (ec.pm.sm.GetNextFinishedDailyLoginBonus(out firstFinishedTreasurePassId))
			WinMgr.GetInstance().ShowCrownPassWin(ec, false, false, false, firstFinishedTreasurePassId, true, true);
	}

	public void CollectTreasures()
	{
		using (ScopeProfiler outerScopeProfiler = new ScopeProfiler("CrownDockHelper.CollectTreasures", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			// Three early exits are checked in order: the pending update tutorial plays its rails
			// sequence, unseen pass sales open the crown pass window, and a missed final claim
			// with no active pass goes to HandleMissedFinalClaim.
			if (m_needsUpdateFtue)
			{
				if (m_guitarPick != null)
					Util.DisableGameObject(m_guitarPick.gameObject);

				RailsMgr.Instance.Go("TreasurePass_Update");
				m_needsUpdateFtue = false;
				
				// after you show it once, want to show town crier notification if user as any active passes to claim
				UpdateOffScreenNotifications(false);	
				return;
			}
			// are we waiting to show any crier updates?
			else if (!Main.GetInstance().pm.HasSeenAllTreasurePassSales && !ec.IsFTUEReady() && m_currentPick == GuitarPick.Icon.New_Treasure_Pass)
			{
				WinMgr.GetInstance().ShowCrownPassWin(ec);
	            return;
	        }
	         
	        int transferred = 0;
			// Read before the server call, so it reflects the passes as they were before
			// harvesting; it decides whether the processing bar is shown.
			bool keepHarvestingOnCooldown = AnyTreasurePassActive();

			if (IsMissedFinalClaim() && !AnyTreasurePassActive())
			{
				HandleMissedFinalClaim();
				return;
			}

			// Wallet size and cap are captured before the harvest and reported unchanged in the
			// analytics event for every pass.
			int walletSize = ec.pm.GetTotalStat(TagEnum.GEMS);
			int cap = ec.pm.GetTotalMaxStat(TagEnum.GEMS);
			
			// No tick handler is registered for this state, so the machine stays here until the
			// callback picks the next state.
			m_stateMachine.nextState = STATE_WAITING_FOR_SERVER;

			// The callback sums every pass's gem reward into transferred, which starts at 0 and is
			// captured from this method, then adds the total as paid gems in one SimAdd. Passes
			// left without claims are marked finished. Any pass still active sends the machine to
			// STATE_REGENERATING; otherwise it goes to STATE_NO_ACTIVE_PASS with the bar hidden.
			Main.GetInstance().GetServer().HarvestTreasurePassTreasures(delegate()
			{
				Main.GetInstance().SavePlayerModelImmediate();
					
				bool showEndingTreasurePassDialog = false;
				bool newPassesStillActive = false;

				foreach (string id in ec.pm.sm.GetDailyLoginBonusIds())
				{
					DailyLoginBonusData dlbd = ec.pm.sm.GetDailyLoginBonus(id);
					
					if (dlbd != null)
					{
						// do rewards
						SaleItem gemAward = Util.GetCrownsSaleItem(dlbd.dailyRewards);
						if (gemAward != null)
						{
							transferred += gemAward.amount;
				
							Analytics.Platform.EarnEvent("harvest", "building", "economy", TagEnum.GEMS, 0, 0, 0, 0, 0, dlbd.id, 1, gemAward.amount, 1, walletSize, cap);
						}
						
						bool stillHasClaimsLeft = HasClaimsRemaining(dlbd.id);
						if(!stillHasClaimsLeft)
						{
							ec.pm.sm.AddFinishedDailyLoginBonus(dlbd.id);
	                        dlbd.isFinished = true;
						}
						
						showEndingTreasurePassDialog = showEndingTreasurePassDialog || !stillHasClaimsLeft;
						newPassesStillActive = newPassesStillActive || stillHasClaimsLeft;
					}
				}
		
				// give player back their crowns!
				if (transferred > 0)
				{
					ec.pm.SimAdd(TagEnum.PAID_GEMS, transferred);
				}

				// Get ready to advance to next state, based on what we know about cooldowns.
				m_overlay.UpdateProgressBarText(string.Empty);

				if (newPassesStillActive)
					m_stateMachine.nextState = STATE_REGENERATING;
				else
				{
					m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
					m_stateMachine.nextState = STATE_NO_ACTIVE_PASS;
				}
				
				string firstFinishedTreasurePassId;
				
				if (showEndingTreasurePassDialog && ec.pm.sm.GetNextFinishedDailyLoginBonus(out firstFinishedTreasurePassId))
					WinMgr.GetInstance().ShowCrownPassWin(ec, false, false, false, firstFinishedTreasurePassId, true, true);
			});
				
			if (keepHarvestingOnCooldown)
			{			
				m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
				m_overlay.UpdateProgressBarText(Main.GetInstance().miscMessagesMgr.GetWithLoc("royal_ship_processing"));
			}
	
			// The crate effect plays at the dock's position plus that of its first group object,
			// converted to screen space.
			Vector3 crateScreenPos = IsoTransform.iso2Screen(ec.isobody.position + ec.GetGroupObjects()[0].isobody.position);
			ParticleEffectsMgr.instance.Play(TagEnum.cratepop, crateScreenPos, (int)(ec.isobody.box.x));
			Util.PlayParticleResourceAudio(TagEnum.cratepop);
	
			// get boat from water
			EntityController boatContainer = Main.GetInstance().tagQuery.GetOne(TagEnum.crownPassBoatContainer);
			EntityController boat = null;
			if (boatContainer == null)
			{
				 //create
				boatContainer = GameObjectFactory.CreateEntityByConfig(TagEnum.crownPassBoatContainer, ec.pm);		
				boatContainer.ShowGroupObjects("boat");
				boat = boatContainer.GetGroupObjects()[0];
				boat.SetLevel(ec.GetLevel());
				Main.GetInstance().AddToSimulation(boatContainer);
			}
			else
			{
				boat = boatContainer.GetGroupObjects()[0];
			}
			// The boat, reused or newly created, is moved to the dock target and sent off.
			// Clearing m_hasSpawnedBoat lets CanSpawnBoat allow the next arrival.
			boatContainer.ForcePosition(GlobalVars.CrownPassBoatTargetLoc);
			boatContainer.isobody.MarkPositionSafeForPersistence();
			boat.StartDepart();
			m_hasSpawnedBoat = false;
			
			using (ScopeProfiler scope = new ScopeProfiler("AddLifetimeStat", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
			}
			
			using (ScopeProfiler scope = new ScopeProfiler("AddBubbleText", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				// Show player he got his crowns
				string bubbleText = string.Empty;
				// Only do the "b/c you have more than one crown ___ shipment "
				// IE "All Treasure Shipments Claimed" if they do have multiple claims
				if( ec.pm.sm.GetNumDailyLoginBonuses() > 1)
					bubbleText += UIMarkup.GetResourceTextIcon(TagEnum.TREASURE) + Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_all_shipments_claimed");
				else
					bubbleText += UIMarkup.GetResourceTextIcon(TagEnum.TREASURE) + Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_shipment_claimed");

				BubbleText.Fire(bubbleText, crateScreenPos);
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("reward_wait_message"));
			}

			// After every normal collect the pick is hidden, and the notification check then
			// decides whether it comes back.
			if (m_guitarPick != null)
				Util.DisableGameObject(m_guitarPick.gameObject);
			
			UpdateOffScreenNotifications(false);	
		}
	}
	
	private void SetShowTownCrier(bool show, bool isRinging = false)
	{
		// With show false, both groups are hidden only if currently shown. With show true, ringing
		// and idle are swapped only when the crier is not yet shown or the ringing mode differs.
		if (show)
		{
			if (!m_isShowingTownCrier || m_townCrierIsRinging != isRinging)
			{
				if (isRinging)
				{
					ec.ShowGroupObjects("ringing");
					ec.HideGroupObjects("idle");
		            ec.UpdateGroupPositions();
		            m_townCrierIsRinging = true; 
				}
				else
				{
					ec.HideGroupObjects("ringing");
					ec.ShowGroupObjects("idle");
					ec.UpdateGroupPositions();	
					m_townCrierIsRinging = false;
				}
					
				m_isShowingTownCrier = true;
			}		
		}
		else if (m_isShowingTownCrier)
		{
			ec.HideGroupObjects("ringing");
			ec.HideGroupObjects("idle");
			ec.UpdateGroupPositions();
			
			m_isShowingTownCrier = false;
		}
	}

	public void OnBoatIsAtDock()
	{
		// Requests STATE_READY once the boat has arrived.
		m_stateMachine.nextState = STATE_READY;	
	}

	public void DoDoubleTapAction()
	{
		DoActionButton();
	}
	
	public void UpdateOffScreenNotifications(bool introFtueReady = false)
	{
		// Registers for off-screen notification when a tutorial is pending, treasures are ready or
		// pass sales are unseen. The pick is re-ensured and shown only outside the tutorial cases
		// and only if one already exists. Otherwise the registration is dropped and the pick
		// hidden.
		if (IsPompusGuitarPickShowing() || ec.IsFTUEReady() || introFtueReady || TreasuresReadyToClaim || !Main.GetInstance().pm.HasSeenAllTreasurePassSales)
		{
			OffScreenNotifMgr.Instance.Register(ec);
			
			if (!IsPompusGuitarPickShowing() && !ec.IsFTUEReady() && !introFtueReady && m_guitarPick != null)
			{
				EnsureGuitarPick();
	            Util.EnableGameObject(m_guitarPick.gameObject);
			}
		}
		else
		{
			OffScreenNotifMgr.Instance.Deregister(ec);
			
			if (m_guitarPick != null)
				Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}
}
