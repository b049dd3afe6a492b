/*
 * Runs a port building's expedition lifecycle through a state machine with three states: idle, on
 * expedition and finished expedition. FixedUpdate ticks it only while the player is at the
 * peaceful home. Slot data lives in ec.pm.sm and is read by index. m_shortestExpedition caches the
 * index of the running slot with the least remaining time, and EnsureShortestExpedition recomputes
 * it before most uses. InitOnceOnCreateNew must run before ticking, because it caches the overlay
 * and registers the state handlers. Gem purchases (buy-through, force cycle, unlocking a slot) log
 * a spend event, subtract gems and save before the model changes the slot. FixedUpdate also shows
 * reminder bubbles, refreshes expeditions every 15 seconds and spawns the expedition boat.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PortHelper
{
	#region VARIABLES
    /// <summary>
    /// State names are compared against the state machine's currentState and saved as nextState by
    /// GetSaveObject. They are non-readonly statics, so reassigning one changes every comparison
    /// and every saved value.
    /// </summary>
    public static string STATE_IDLE                     = "idle";
    public static string STATE_ON_EXPEDITION            = "on_expedition";
    public static string STATE_FINISHED_EXPEDITION      = "finished_expedition";

    private EntityController ec;
    private Overlay m_overlay;
    private GuitarPickController m_guitarPick;
    private StateMachine m_stateMachine;

    /// <summary>
    /// Measured in unwarped time; FixedUpdate asks the model to update expeditions once 15 seconds
    /// have passed since this value.
    /// </summary>
    private double m_lastRefreshTime;              //the last time we refreshed our expeditions outside of Port
    /// <summary>
    /// Index into the current expeditions list, or -1 when no slot qualifies. FinishExpedition sets
    /// it back to -1, so the next EnsureShortestExpedition call picks again.
    /// </summary>
    private int m_shortestExpedition;
    private bool m_hasSetBoatLevel;                //used to fix the boat level
    /// <summary>
    /// While this is true, EnsureShortestExpedition ignores COMPLETE slots and CanSpawnBoat
    /// refuses. The enter handler of FINISHED_EXPEDITION clears it when no boat entity exists.
    /// </summary>
    private bool m_hasSpawnedBoat;                 //used to fix the boat spawning
    
    //for local notifications
    private double m_reminderStartTime;
    /// <summary>
    /// Grows by GlobalVars.ReminderTime after every due reminder, so the gaps widen. With
    /// ReminderTime 60, checks fall 60, then 120, then 180 seconds apart, until Reset or
    /// DoDoubleTapAction sets it back to the base value.
    /// </summary>
    private double m_reminderInterval;
    /// <summary>
    /// Set when a reminder roll misses, so the next due reminder fires without rolling; showing a
    /// bubble clears it.
    /// </summary>
    private bool m_force;
    #endregion

    #region MANUAL_METHODS
    /// <summary>
    /// Starts in idle with both boat flags false. No state handlers exist until InitOnceOnCreateNew
    /// runs, and the reminder timer fields stay at their defaults until Reset.
    /// </summary>
    public PortHelper(EntityController ec)
    {
        this.ec = ec;
        m_stateMachine = new StateMachine();
        m_stateMachine.currentState = STATE_IDLE;
        m_force = false;
        m_hasSetBoatLevel = false;
        m_hasSpawnedBoat = false;
    }

    public void Reset()
    {
        // Restarts the reminder cycle at its base interval.
        m_reminderInterval = GlobalVars.ReminderTime;
        m_reminderStartTime = Main.getTime();

        // Sets both current and next state, so the machine sits in idle at once instead of waiting
        // to switch.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        if (m_overlay != null)
            m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_expedition);

        // Called first because m_guitarPick may still be null; the pick is created if needed and
        // then hidden.
        EnsureGuitarPick();
        GameObject go = m_guitarPick.gameObject;
        Util.DisableGameObject(go);

        m_shortestExpedition = -1;
    }

    public void OnNewWorldWakeUp()
    {
        // Away from the peaceful home nothing is recomputed, and the state machine keeps its
        // previous next state.
        if (Main.GetInstance().IsAtPeacefulHome() == false) return;

        // Backdating by expeditionRefreshTime makes FixedUpdate's 15-second refresh check count
        // from that earlier moment rather than from now.
        m_lastRefreshTime = Main.getUnwarpedTime() - GlobalVars.expeditionRefreshTime;     //so we dont wait a whole cycle when we go outside, then come back into port
        EnsureShortestExpedition();

        bool activeExpeditions      = (GetExpeditionTimeLeftAll() > 0);
        // Despite its name, this is true for any slot in ACTIVE or COMPLETE state, because
        // CheckActiveExpeditions defaults to includeCompleted.
        bool hasCompleteExpeditions = CheckActiveExpeditions();

        // A positive total remaining time needs at least one ACTIVE or COMPLETE slot, so
        // activeExpeditions implies hasCompleteExpeditions. The final branch is reached only when
        // such slots exist but their summed remaining time is zero or less. One example is a
        // single COMPLETE slot whose timer ran out, which yields FINISHED_EXPEDITION.
        if (activeExpeditions && hasCompleteExpeditions)
            m_stateMachine.nextState = STATE_ON_EXPEDITION;
        else if (!activeExpeditions && !hasCompleteExpeditions)
            m_stateMachine.nextState = STATE_IDLE;
        else
            m_stateMachine.nextState = STATE_FINISHED_EXPEDITION;
    }

    public void ApplyLibraryDependentStats()
    {
        // Same running test as OnNewWorldWakeUp: a summed remaining time above zero over ACTIVE
        // and COMPLETE slots.
        bool activeExpeditions = (GetExpeditionTimeLeftAll() > 0);
        if (activeExpeditions)
        {
            // The citizen multi-job resumes only while some timer still has time left; once every
            // timer has run out, nothing happens.
            Main.GetInstance().citizenManager.ContinueCitizenMultiJob(ec);
        }
    }

    public void InitOnceOnCreateNew()
    {
        // Cached here and used unchecked by the state handlers, StartExpedition and DoBuyThrough,
        // so this method must run before any of them.
        m_overlay = ec.GetOverlayComponent();

        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, delegate()
        {
            if (m_guitarPick != null) Util.DisableGameObject(m_guitarPick.gameObject);
        });

        // On entering the expedition state, the pick is hidden and the shortest slot recomputed.
        // The progress bar is shown only when IsFTUEReady returns false.
        m_stateMachine.register(STATE_ON_EXPEDITION, StateMachine.ON_ENTER, delegate()
        {
            //on enter: on expedition
            if (m_guitarPick != null) Util.DisableGameObject(m_guitarPick.gameObject);

            EnsureShortestExpedition();
            if (!ec.IsFTUEReady())
            {
                m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_expedition);
                m_overlay.SetProgressBarWorkers(ec);
            }
        });

        // Each tick finishes every ACTIVE slot whose timer has run out. It then moves to
        // FINISHED_EXPEDITION when every ACTIVE slot was finished, or otherwise drives the
        // progress bar from the slot with the least remaining time.
        m_stateMachine.register(STATE_ON_EXPEDITION, StateMachine.ON_TICK, delegate()
        {
            //while your there: on expedition
            EnsureShortestExpedition();

            // A value of -1 means no slot is ACTIVE (or COMPLETE, while no boat is marked
            // spawned), which the else branch below treats as a fall back to idle.
            if (m_shortestExpedition > -1)
            {
                bool finishList = true;
                int exCount = 0;

                for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
                {
                    // Only ACTIVE slots are counted. A slot finished here becomes COMPLETE, so
                    // later ticks skip it.
                    if (IsExpeditionActiveIncomplete(i))
                    {
                        exCount++;
                        double timeLeft = GetExpeditionTimeLeft(i);
                        if (timeLeft <= 0)
                        {
                            FinishExpedition(i);
                            if (WinMgr.GetInstance().IsExpeditionWinActive())
                                WinMgr.GetInstance().expeditionWin.UpdateUI();
							//update the guitarpick to some icon

                            EnsureGuitarPick();
                        }
                        else
                        {
                            // A single slot still running keeps the port in the expedition state.
                            finishList = false;
                        }
                    }
                } // end for

                // exCount covers the case where no slot was ACTIVE, for example only COMPLETE
                // ones. finishList then stays true, but the state must not switch.
                if (finishList && exCount > 0)
                {
                    m_stateMachine.nextState = STATE_FINISHED_EXPEDITION;
                    m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_expedition);
                    m_overlay.SetProgressBarWorkers(ec);
                    Main.GetInstance().UpdateEntity(ec);
                }
                else
                {
                    // Recomputed because FinishExpedition in the loop above may have set the index
                    // back to -1.
                    EnsureShortestExpedition();
                    double timeLeft = GetExpeditionTimeLeft(m_shortestExpedition); //countdown
                    double expTime = GetExpeditionTime(m_shortestExpedition);
                    // GetExpeditionTime returns 0 when the slot's info or config is missing, so
                    // this check keeps the ratio below from dividing by zero.
                    if (expTime > 0)
                    {
                        if (!ec.IsFTUEReady())
                        {
                            // Re-shows the bar when it was never created or is hidden, for example
                            // after a load, before the slider and label are written.
                            if (m_overlay.progressBar == null || (m_overlay.progressBar != null && !m_overlay.progressBar.activeSelf))
                            {
                                m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_expedition);
                                m_overlay.SetProgressBarWorkers(ec);
                            }
                            UISlider slider = m_overlay.progressBar.GetComponent<UISlider>();
                            // Fraction of the run elapsed. With expTime 600 and timeLeft 150, the
                            // slider shows 1 - 0.25 = 0.75.
                            slider.value = (1f - (float)(timeLeft / expTime));
                            UILabel label = m_overlay.progressBar.transform.Find("Label").GetComponent<UILabel>();
                            // Remaining seconds are rounded to a whole number before formatting.
                            label.text = UIMarkup.GetTimeString(Math.Round(timeLeft));
                        }
                        else
                        {
                            // When IsFTUEReady returns true, the bar is kept hidden instead of
                            // updated.
                            if (m_overlay.progressBar != null && m_overlay.progressBar.activeSelf)
                            {
                                m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_expedition);
                            }
                        }
                    }
                }
            }
            else
            {
                //something wrong happened, probably a deserialize problem
                m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_expedition);
                m_overlay.SetProgressBarWorkers(ec);
                // Falling back to idle stops this handler from ticking with no slot to track.
                m_stateMachine.nextState = STATE_IDLE;
            }
        });

        m_stateMachine.register(STATE_FINISHED_EXPEDITION, StateMachine.ON_ENTER, delegate()
        {
            // Clearing m_hasSpawnedBoat when no expedition boat entity exists lets CanSpawnBoat
            // pass again, so FixedUpdate can spawn a boat for the completed slots.
            if (Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat) == null)
                m_hasSpawnedBoat = false;
        });

        m_stateMachine.register(STATE_FINISHED_EXPEDITION, StateMachine.ON_TICK, delegate()
        {
            //on tick: finished expedition
            EnsureShortestExpedition();    //it has to do with loading back into port and seeing if there is still a expedition ready to be claimed
            if (m_shortestExpedition > -1)
            {
                // A slot whose timer has run out is finished here. FinishExpedition leaves a slot
                // already in COMPLETE state unchanged and only clears the cached index.
                double timeLeft = GetExpeditionTimeLeft(m_shortestExpedition);
                if (timeLeft <= 0)
                {
                    FinishExpedition(m_shortestExpedition);
                }
            }
        });
    }

    /// <summary>
    /// Adds two info bar entries: the current and maximum missions counts, and a list of
    /// destinations whose port level range contains the current level.
    /// </summary>
    public void FillInfoBarData(List<InfoBarData> infoBarDataList)
    {
        InfoBarData infoBarData;
        infoBarData = new InfoBarData();
        int amount = ec.GetCurrentLevelAmount(TagEnum.MISSIONS);
        infoBarData.max = ec.GetMaxLevelAmount(TagEnum.MISSIONS);
        infoBarData.current = amount;
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_expeditions_title");
        infoBarData.title = amount.ToString();
        infoBarData.spriteId = "icon_action_anchor";

        infoBarDataList.Add(infoBarData);

        infoBarData = new InfoBarData();
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_destinations");
        infoBarData.spriteId = "icon_action_anchor";
        infoBarData.title = string.Empty;

        string currentTitle = string.Empty;
        string futureTitle = string.Empty;
        foreach (ExpeditionConfig ex in Main.gameConfig.expeditions)
        {
            // Expeditions starting exactly at this level are listed first; the others follow in
            // white. At level 3 with A (3-5), B (1-4) and C (4-6), currentTitle is A and
            // futureTitle is white B. C is skipped.
            if (ex.startPortLevel <= ec.GetLevel() && ex.endPortLevel >= ec.GetLevel())
            {
                if (ex.startPortLevel == ec.GetLevel())
                {
                    if (currentTitle != string.Empty)
                    {
                        currentTitle += "\n";
                    }
                    currentTitle += ex.GetDisplayName();
                }
                else
                {
                    if (futureTitle != string.Empty)
                    {
                        futureTitle += "\n";
                    }
                    futureTitle += UIMarkup.white + ex.GetDisplayName();
                }
            }
        }

        // The inserted newline is the only separator between the two groups, since neither string
        // ends with one. It is added only when both groups are non-empty.
        if (currentTitle != string.Empty && futureTitle != string.Empty)
        {
            //i know this looks dumb, but its because theres a wordwrap limit o/w both messages will jam together. Watch out for this... :/
            futureTitle = futureTitle.Insert(0, "\n");
        }

        infoBarData.title += currentTitle + futureTitle;
        infoBarDataList.Add(infoBarData);
    }

    /// <summary>
    /// Builds the same two entries for the next level. The missions entry carries the next-level
    /// increase in changedAmount when it is positive, and destinations are filtered at level + 1.
    /// </summary>
    public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
    {
        InfoBarData infoBarData;
        infoBarData = new InfoBarData();
        int amount = ec.GetCurrentLevelAmount(TagEnum.MISSIONS);
        infoBarData.current = amount;
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_expeditions_title");
        infoBarData.title = amount.ToString();
        infoBarData.spriteId = "icon_action_anchor";

        int incrAmount = ec.GetNextLevelAmount(TagEnum.MISSIONS);
        infoBarData.max = ec.GetMaxLevelAmount(TagEnum.MISSIONS);
        if (incrAmount > 0)
        {
            infoBarData.changedAmount = incrAmount.ToString();
        }

        infoBarDataList.Add(infoBarData);

        infoBarData = new InfoBarData();
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_destinations");
        infoBarData.spriteId = "icon_action_anchor";
        infoBarData.title = string.Empty;

        string currentTitle = string.Empty;
        string futureTitle = string.Empty;
        foreach (ExpeditionConfig ex in Main.gameConfig.expeditions)
        {
            if (ex.startPortLevel <= ec.GetLevel() + 1 && ex.endPortLevel >= ec.GetLevel() + 1)
            {
                // Expeditions first unlocked at level + 1 come first in the upgrade colour. Those
                // already available follow in white.
                if (ex.startPortLevel == ec.GetLevel() + 1)
                {
                    if (futureTitle != string.Empty)
                        futureTitle += "\n";
                    futureTitle += UIMarkup.upgradeColor + ex.GetDisplayName();
                }
                else
                {
                    if (currentTitle != string.Empty)
                        currentTitle += "\n";
                    currentTitle += UIMarkup.white + ex.GetDisplayName();
                }
            }
        }

        // Here the newline goes in front of currentTitle, because the upgrade group is printed
        // first.
        if (futureTitle != string.Empty && currentTitle != string.Empty)
        {
            //i know this looks dumb, but its because theres a wordwrap limit o/w both messages will jam together. Watch out for this... :/
            currentTitle = currentTitle.Insert(0, "\n");
        }

        infoBarData.title += futureTitle + currentTitle;
        infoBarDataList.Add(infoBarData);
    }

    public void OnLevelUp(bool instantUpgrade)
    {
        // Order matters: assignments are reset and invalid expeditions dropped before the model
        // regenerates expeditions for the new level.
        ec.pm.sm.ResetGeneralAssignments(ec, true);
        ec.pm.sm.RemoveInvalidExpeditions(ec);
        ec.pm.sm.UpdateExpeditions(ec.GetLevel(), instantUpgrade, true);

        if (WinMgr.GetInstance().IsExpeditionWinActive())
        {
            WinMgr.GetInstance().expeditionWin.RefreshSlots();
        }
        // Restarting the refresh timer makes FixedUpdate wait another 15 seconds before its own
        // update.
        m_lastRefreshTime = Main.getUnwarpedTime();
    }

    public void FixedUpdate()
    {
        // Nothing below runs away from the peaceful home, including the state machine tick.
        if (!Main.GetInstance().IsAtPeacefulHome()) return;
        m_stateMachine.Tick();

        // A reminder is due once more than m_reminderInterval has passed since m_reminderStartTime
        // and the building is not upgrading. The timer restarts whether or not a bubble shows.
        if (!ec.IsUpgrading() && (Main.getTime() - m_reminderStartTime > m_reminderInterval))
        {
            // Nudges only when no slot is ACTIVE and at least one slot is FILLED.
            if (!IsOnExpedition() && AnyExpeditionAvailable())
            {
                //something to notifiy oog players to do a expedition.
                int num = Util.RandomRange(0, 100);
                // Fires when the roll is below 85. A miss sets m_force, so the next due reminder
                // fires for sure and two misses in a row cannot happen.
                if (m_force || (num < 85))
                {
                    BubbleText.Fire(Main.GetInstance().miscMessagesMgr.GetWithLoc("reminder_expedition"), ec, new Color(1f, 1f, 0.25f, 1f));
                    m_force = false;
                }
                else
                {
                    m_force = true;
                }
            }
            m_reminderInterval += GlobalVars.ReminderTime;
            m_reminderStartTime = Main.getTime();
        }

        double time = Main.getUnwarpedTime() - m_lastRefreshTime;
        // Unwarped time is used, so the 15-second refresh is measured independently of
        // Main.getTime, which the reminder uses.
        if (time >= 15)
        {
            ec.pm.sm.UpdateExpeditions(ec.GetLevel(), false, false);
            m_lastRefreshTime = Main.getUnwarpedTime();
        }

        if (!ec.IsFTUEReady())
        {
            EntityController boat = Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat);
            // An existing boat entity, such as one loaded with the world, gets this port's level
            // once and counts as spawned.
            if (boat != null && !m_hasSetBoatLevel)
            {
                boat.SetLevel(ec.GetLevel());
                m_hasSetBoatLevel = true;
                m_hasSpawnedBoat = true;
            }
            else if (CanSpawnBoat() && !WinMgr.GetInstance().IsExpeditionWinActive())
            {
                // A new boat is created only when CanSpawnBoat allows it and the expedition window
                // is closed. It is placed at the league boat start location, and its position is
                // marked as safe to persist before insertion.
                boat = GameObjectFactory.CreateEntityByConfig(TagEnum.expeditionBoat, ec.pm);
                boat.SetLevel(ec.GetLevel());
                Main.GetInstance().AddToSimulation(boat);
                boat.ForcePosition(GlobalVars.LeagueBoatStartingLoc);
                boat.isobody.MarkPositionSafeForPersistence();  // force safe to spawn (new boat in middle of bay)
                Main.GetInstance().InsertEntity(boat);
                m_hasSetBoatLevel = true;
                m_hasSpawnedBoat = true;
            }
        }
    }

    public bool IsOnExpedition()
    {
        // True only when some slot is ACTIVE; COMPLETE slots do not count.
        return CheckActiveExpeditions(false);
    }

    public bool AnyExpeditionAvailable()
    {
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            // FILLED slots are the ones the reminder in FixedUpdate treats as ready to start.
            if (ec.pm.sm.GetExpeditionInfo(i).state == "FILLED")
                return true;
        }
        return false;
    }

    public bool CanSpawnBoat(bool startingExpedition = false)
    {
        //league prio > expedition
        bool correctTime = true;
        // Inside a league, an existing league boat blocks the expedition boat outright.
        if (LeagueMgr.instance.IsInLeague())
        {
            if (Main.GetInstance().tagQuery.GetOne(TagEnum.leagueBoat) != null)
                return false;
            // correctTime is true when part of the league spawn countdown has elapsed. For
            // example, 300 - 120 = 180 is above zero, while remaining time equal to the full 300
            // gives 0 and false.
            correctTime = LeagueMgr.instance.GetLeagueBoatSpawnTimeInSeconds() - LeagueMgr.instance.RemainingBoatSpawnTime() > 0 ? true : false;

        }

        if (correctTime)
        {
            // Allows at most one expedition boat, checked by both the entity query and the flag.
            // When startingExpedition is false, the result is whether any slot is COMPLETE.
            if (Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat) != null || m_hasSpawnedBoat)
                return false;
            if (!startingExpedition)
                return CheckCompletedExpeditions();
        }

        return false;
    }
	
    public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
    {
        // The explore action is offered only while the building is not upgrading.
        if (!ec.IsUpgrading())
        {
            //starting jobs
            ActionIconData data = new ActionIconData();
            data.id = "action_expedition";
            data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_explore");
            data.icon = "anchor";
            data.action = delegate()
            {
                // The window opens only when rails are disabled or the current rail is one of the
                // two expedition rails.
                if (!RailsMgr.Instance.IsEnabled() ||
                    RailsMgr.Instance.RailId == "expedition" ||
                    RailsMgr.Instance.RailId == "expedition_generals")
                    WinMgr.GetInstance().ShowExpeditionWin(ec);
            };
            actionIconDataList.Add(data);
        }
    }
	
	#endregion MANUAL_METHODS

	#region Expedition Methods
    public int GetShortestExpeditionIdx()
    {
        return m_shortestExpedition;
    }

    /// ACTIVE
    /// excludes completed expeditions even tho they follow the ACTIVE state
    /// double check this paradigm if you are using this function expecting to return 
    /// any type of STATE_ACTIVE!
    public bool IsExpeditionActiveIncomplete(int idx)
    {
        ExpeditionInfo ep = ec.pm.sm.GetExpeditionInfo(idx);
        return (ep.state == "ACTIVE");
    }

    /// ACTIVE or COMPLETE
    /// double check this paradigm if you are using this function expecting to return 
    /// any type of STATE_ACTIVE!
    public bool IsExpeditionActive(int idx)
    {
        ExpeditionInfo ep = ec.pm.sm.GetExpeditionInfo(idx);
        return (ep.state == "ACTIVE") || (ep.state == "COMPLETE");
    }

    /// COMPLETE
    public bool IsExpeditionComplete(int idx)
    {
        ExpeditionInfo ep = ec.pm.sm.GetExpeditionInfo(idx);
        return (ep.state == "COMPLETE");
    }

    /// EMPTY or LOADING
    public bool IsExpeditionEmpty(int idx)
    {
        ExpeditionInfo ep = ec.pm.sm.GetExpeditionInfo(idx);
        return (ep.state == "EMPTY") || (ep.state == "LOADING");
    }

    /// <summary>
    /// Works on the freshly recomputed shortest slot. It returns -1 when none qualifies, which
    /// callers can tell apart from a finished timer.
    /// </summary>
    public double GetExpeditionTimeLeft()
    {
        EnsureShortestExpedition();
        if (m_shortestExpedition > -1 && m_shortestExpedition < ec.pm.sm.GetCurrentExpeditions().Count)
            return GetExpeditionTimeLeft(m_shortestExpedition); //countdown
        else
            return -1;
    }

    public double GetExpeditionTimeLeft(int idx)
    {
        return ec.pm.sm.GetExpeditionRemainingTime(idx); //countdown
    }

    public double GetExpeditionTimeLeftAll()
    {
        // Sums remaining time over ACTIVE and COMPLETE slots. Slots with 120 and 300 seconds left
        // give 420, and callers treat any total above zero as expeditions still running.
        double total = 0;
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            if (IsExpeditionActive(i))
                total += GetExpeditionTimeLeft(i); //countdown
        }
        return total;
    }

    public double GetExpeditionTime(int idx)
    {
        PlayerModel pm = ec.pm;
        ExpeditionInfo exInfo = pm.sm.GetExpeditionInfo(idx);
        if (exInfo != null)
        {
            // Full duration including bonuses; 0 when the info or config is missing, which the
            // progress code relies on.
            ExpeditionConfig exConfig = ExpeditionConfig.Get(exInfo.id);
            if (exConfig != null)
            {
                return exConfig.GetTimeInSecWithBonus(pm);
            }
        }
        return 0;
    }

    public double GetRefreshTimeLeft(int idx)
    {
        return ec.pm.sm.GetExpeditionTimeUntilAutoRefresh(idx); //countdown
    }

    private bool CheckActiveExpeditions(bool includeCompleted=true)
    {
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            bool complete = true;
            // With includeCompleted false, COMPLETE slots are excluded, so only ACTIVE slots
            // count.
            if (!includeCompleted)
            {
                complete = !IsExpeditionComplete(i);
            }

            if (IsExpeditionActive(i) && complete)
                return true;
        }
        return false;
    }

    private bool CheckCompletedExpeditions()
    {
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            if (IsExpeditionComplete(i))
                return true;
        }
        return false;
    }

    public double GetUnavailableExpeditionTime()
    {
        // Seconds since the model recorded the unavailable time. With expeditionRefreshTime 3600
        // and 1000 seconds elapsed, 2600 seconds remain. A negative result means the wait is over.
        double a = Main.getUnwarpedTime() - ec.pm.sm.GetUnavailableExpeditionTime();
        double diff = GlobalVars.expeditionRefreshTime - a;
        return diff;
    }

    public void OnRemovedFromSimulation()
    {
        // Dropping the reference makes EnsureGuitarPick attach a fresh pick later.
        m_guitarPick = null;
    }

    //general
    public void StartExpedition(int idx)
    {
        if (m_shortestExpedition > 0)
        {
            if (GetExpeditionTime(idx) < GetExpeditionTimeLeft(idx))
            {
                m_shortestExpedition = idx;
            }
        }
        else
        {
            m_shortestExpedition = idx;
        }

        // The citizens reserved are the config count with bonuses applied. The bar is then shown
        // and ON_EXPEDITION queued before the model starts the slot.
        PlayerModel pm = ec.pm;
        ExpeditionConfig exConfig = ExpeditionConfig.Get(pm.sm.GetExpeditionInfo(idx).id);
        Main.GetInstance().citizenManager.StartCitizenMultiJob(ec, exConfig.GetCitizensWithBonus(pm));

        m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_expedition);
        m_overlay.SetProgressBarWorkers(ec);

        m_stateMachine.nextState = STATE_ON_EXPEDITION;
        pm.sm.StartExpedition(idx, ec.GetLevel());
        // Every launch counts once, and launches with a general assigned also count in a second
        // stat.
        QuestMgr.AddLifetimeStat(TagEnum.expeditions_launched, 1);
        TagEnum gen = pm.sm.GetExpeditionInfo(idx).general;
        if (gen != TagEnum.None)
        {
            QuestMgr.AddLifetimeStat(TagEnum.expeditions_launched_with_general, 1);
        }
    }

    public void FinishExpedition(int idx, bool instantFinish = false)
    {
        // Cleared even when nothing else changes, so callers must recompute before using the index
        // again.
        m_shortestExpedition = -1;
        ExpeditionInfo info = ec.pm.sm.GetExpeditionInfo(idx);

        if (info.state != "COMPLETE")
        {
            info.SetDirty();

            // LOADING is a state IsExpeditionEmpty treats as empty, so an instantly finished slot
            // does not count as active or complete afterwards.
            if (instantFinish)
            {
                // post-game expedition:
                // pay for it now, claim it when they get back
                info.state = "LOADING";
            }
            else
            {
                info.state = "COMPLETE";
            }

            ExpeditionConfig exConfig = ExpeditionConfig.Get(info.id);
            // Citizens released use the bonus count when the slot has a citizen discount,
            // otherwise the config's base count.
            int citizensUsed = exConfig.citizens;
            if (info.hasCitizenDiscount)
            {
                citizensUsed = exConfig.GetCitizensWithBonus(ec.pm);
            }
            Main.GetInstance().citizenManager.StopCitizenMultiJob(ec, citizensUsed);
        }
    }

    public void InstantFinishExpedition(int idx)
    {
        // Local finish first (LOADING, citizens released), then the model's own finish for the
        // port level.
        FinishExpedition(idx, true);
        ec.pm.sm.FinishExpedition(idx, ec.GetLevel());
    }

    public void ClaimExpedition(int idx, bool instantFinish)
    {
        ec.pm.sm.ClaimExpedition(idx, ec.GetLevel(), instantFinish);
    }

    public bool CanBuyThrough()
    {
        EnsureShortestExpedition();
        // Same recomputed shortest slot as GetExpeditionTimeLeft(); false when none qualifies.
        if (m_shortestExpedition > -1 && m_shortestExpedition < ec.pm.sm.GetCurrentExpeditions().Count)
            return CanBuyThrough(m_shortestExpedition);
        else
            return false;
    }

    public bool CanBuyThrough(int idx)
    {
        double timeLeft = GetExpeditionTimeLeft(idx);

        // Buying through is possible only while time remains and the gem cost, derived from that
        // remaining time, fits the balance.
        if (timeLeft > 0)
            return (GetBuyThroughCost(idx) <= ec.pm.GetTotalStat(TagEnum.GEMS));
        else
            return false;
    }

    public int GetBuyThroughCost(int idx)
    {
        return BuyoutCalculator.ConvertTimeToGems(GetExpeditionTimeLeft(idx));
    }

    public void DoBuyThrough()
    {
        // Uses the cached index without recomputing it, so it relies on a recent
        // EnsureShortestExpedition, such as the one inside CanBuyThrough. An index out of range
        // does nothing.
        if (m_shortestExpedition > - 1 && m_shortestExpedition < ec.pm.sm.GetCurrentExpeditions().Count)
            DoBuyThrough(m_shortestExpedition);
    }

    public void DoBuyThrough(int idx)
    {
        // The reward window is shown before any state changes.
        WinMgr.GetInstance().ShowExpeditionRewardWin(idx, ec, true);

        int balance = ec.pm.GetTotalStat(TagEnum.GEMS);
        ExpeditionConfig exConfig = ExpeditionConfig.Get(ec.pm.sm.GetExpeditionInfo(idx).id);
        string itemId = string.Format("expedition_{0}", exConfig.id);
        // The balance logged is the one before the purchase.
        Analytics.Platform.SpendEvent("finish", "expedition", string.Empty, TagEnum.GEMS, GetBuyThroughCost(idx), itemId, 0, 1, balance, 0);

        m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_expedition);
        m_overlay.SetProgressBarWorkers(ec);
        // Gems are subtracted and saved before the slot is finished locally and in the model.
        ec.pm.SimSubtract(TagEnum.GEMS, GetBuyThroughCost(idx));
        Main.GetInstance().SavePlayerState();
        InstantFinishExpedition(idx);
        Main.GetInstance().UpdateEntity(ec);
        if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
        {
            WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
        }
    }

    public bool CanForceCycle(int idx)
    {
        double timeLeft = GetRefreshTimeLeft(idx);
        // Only while the auto-refresh countdown is still running.
        if (timeLeft > 0)
            return (GetForceCycleCost(idx) <= ec.pm.GetTotalStat(TagEnum.GEMS));
        else
            return false;
    }

    public bool CanActivateUnavailableExpedition()
    {
        if (GetUnavailableExpeditionTime() > 0)
            return (GetUnavailableExpeditionCost() <= ec.pm.GetTotalStat(TagEnum.GEMS));
        else
            return false;
    }

    public int GetForceCycleCost(int idx)
    {
        return BuyoutCalculator.ConvertTimeToGems(GetRefreshTimeLeft(idx));
    }

    public int GetUnavailableExpeditionCost()
    {
        return BuyoutCalculator.ConvertTimeToGems(GetUnavailableExpeditionTime());
    }

    public void ForceCycle(int idx)
    {
        // Same order as DoBuyThrough: log with the pre-purchase balance, subtract, save, then let
        // the model cycle the slot and update the entity.
        int balance = ec.pm.GetTotalStat(TagEnum.GEMS);
        ExpeditionConfig exConfig = ExpeditionConfig.Get(ec.pm.sm.GetExpeditionInfo(idx).id);
        int gems = GetForceCycleCost(idx);
        string itemId = string.Format("expedition_{0}", exConfig.id);
        Analytics.Platform.SpendEvent("cycle", "expedition", string.Empty, TagEnum.GEMS, gems, itemId, 0, 1, balance, 0);

        ec.pm.SimSubtract(TagEnum.GEMS, gems);
        Main.GetInstance().SavePlayerState();
        ec.pm.sm.CycleExpedition(idx, ec.GetLevel());
        Main.GetInstance().UpdateEntity(ec);
    }

    public void ActivateUnavailableExpeditionSlot(int idx)
    {
        int balance = ec.pm.GetTotalStat(TagEnum.GEMS);
        // The cost depends only on the shared unavailable timer, not on idx.
        int gems = GetUnavailableExpeditionCost();
        Analytics.Platform.SpendEvent("activate", "expedition", string.Empty, TagEnum.GEMS, gems, "unavailable", 0, 1, balance, 0);

        ec.pm.SimSubtract(TagEnum.GEMS, gems);
        Main.GetInstance().SavePlayerState();
        ec.pm.sm.ActivateUnavailableExpedition(idx);
        Main.GetInstance().UpdateEntity(ec);
    }

    public void EnsureShortestExpedition()
    {
        // Chooses the ACTIVE slot with the least remaining time. While no boat is marked spawned,
        // COMPLETE slots also qualify, so a finished slot can be tracked for display.
        m_shortestExpedition = -1;
        bool hasSpawned = false;
        if (m_hasSpawnedBoat)           //can reach the port if the boat is there, this is used to display the expedition state
        {
            hasSpawned = true;
        }

        // The first pass finds the first qualifying index, giving the second pass a valid index to
        // compare against.
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            if(hasSpawned)
            {
                if (IsExpeditionActiveIncomplete(i))
                {
                    m_shortestExpedition = i;
                    break;
                }
            }
            else if (IsExpeditionActive(i))
            {
                m_shortestExpedition = i;
                break;
            }
        }

        // The second pass replaces the choice only on strictly smaller remaining time, so ties
        // keep the lower index. Remaining times of 300, 120 and 120 on slots 1, 2 and 3 give 2.
        for (int i = 0; i < ec.pm.sm.GetCurrentExpeditions().Count; i++)
        {
            if (hasSpawned)
            {
              if (IsExpeditionActiveIncomplete(i) && i != m_shortestExpedition &&
                  GetExpeditionTimeLeft(i) < GetExpeditionTimeLeft(m_shortestExpedition))
              {
                  m_shortestExpedition = i;
              }
            }
            else if (IsExpeditionActive(i) && i != m_shortestExpedition &&
                  GetExpeditionTimeLeft(i) < GetExpeditionTimeLeft(m_shortestExpedition))
            {
                m_shortestExpedition = i;
            }
        }
    }

    private void EnsureGuitarPick()
    {
        // Attached at most once per reference; OnRemovedFromSimulation clears it.
        if (m_guitarPick == null)
        {
            m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Expedition);
        }
    }

    public void OnBoatIsAtDock()
    {
        EnsureGuitarPick();
        // Shows the pick when the boat reaches the dock, creating it first if needed.
        Util.EnableGameObject(m_guitarPick.gameObject);
    }

    public void DismissGuitarPick()
    {
        // Hides the pick only when it exists and is currently active.
        if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf)
        {
            Util.DisableGameObject(m_guitarPick.gameObject);
        }
    }

    public bool CanHarvest()
    {
        if (!Main.GetInstance().IsAtPeacefulHome())
            return false;

        // Any league boat entity blocks harvesting, as does being away from home. Otherwise the
        // port must be in FINISHED_EXPEDITION.
        if (Main.GetInstance().tagQuery.Get(TagEnum.leagueBoat).Count > 0)       
            return false;
        else
            return (m_stateMachine.currentState == STATE_FINISHED_EXPEDITION);
    }
    public bool ShouldHarvestOnTap()
    {
        // Unlike CanHarvest, this checks only the state, without the home or league boat
        // conditions.
        return (m_stateMachine.currentState == STATE_FINISHED_EXPEDITION);
    }

    public void DoHarvest()
    {
        if (m_guitarPick != null) 
            Util.DisableGameObject(m_guitarPick.gameObject);

        // Goes back to the expedition state while any timer still has time left, otherwise to
        // idle.
        if (GetExpeditionTimeLeftAll() > 0)
            m_stateMachine.nextState = STATE_ON_EXPEDITION;
        else
            m_stateMachine.nextState = STATE_IDLE;

        WinMgr.GetInstance().ShowExpeditionWin(ec);
    }

    public void DoDoubleTapAction()
    {
        // Ignored while upgrading or at level 0.
        if (ec.IsUpgrading() || ec.GetLevel() == 0)
            return;

        WinMgr.GetInstance().ShowExpeditionWin(ec);

        // reset reminder on double tap
        m_reminderInterval = GlobalVars.ReminderTime;
        m_reminderStartTime = Main.getTime();
    }

    public object GetSaveObject()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        // Only nextState is saved; slot data comes from the model.
        dict["nextState"] = m_stateMachine.nextState;
        return dict;
    }

    public void LoadObject(object obj)
    {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;

        m_stateMachine.nextState = (string)dict["nextState"];
        // A saved value of "empty" is mapped to idle.
        if (m_stateMachine.nextState == "empty")
            m_stateMachine.nextState = STATE_IDLE;

        // Slot data wins over the saved state. Any positive remaining time forces ON_EXPEDITION
        // and logs the mismatch.
        if (GetExpeditionTimeLeftAll() > 0 && m_stateMachine.nextState != STATE_ON_EXPEDITION)
        {
            Debug.LogError("saved incorrect port state when there are expeditions: " + (string)dict["nextState"]);
            m_stateMachine.nextState = STATE_ON_EXPEDITION;
        }

        m_stateMachine.ReenterCurrentState();
    }

    //we reuse the REMINDER_EXPEDITION notification instead for local notifications, but in theory we can add more
    public bool HasLocalNotification()
    {
        // No notification until the initial FTUE stat reaches 1, then only while some slot is
        // ACTIVE.
        if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1)
            return false;

        return IsOnExpedition();
    }

    public LocalNotif GetLocalNotification()
    {
        // Reads m_shortestExpedition as cached, so it must have been set by a recent
        // EnsureShortestExpedition. Returns null when the config is missing.
        ExpeditionConfig exConfig = ExpeditionConfig.Get(ec.pm.sm.GetExpeditionInfo(m_shortestExpedition).id);
        if (exConfig != null)
        {
            string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_expedition_body"), exConfig.GetDisplayName());
            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");
            return LocalNotificationFactory.Instance.CreateNotification(title, body, GetExpeditionTimeLeft(m_shortestExpedition));
        }
        return null;
    }

    public void ApplySpeedUp(Dictionary<Consumable, int> consumablesUsed, int slotIdx, Action onComplete)
    {
        var info = ec.pm.sm.GetExpeditionInfo(slotIdx);

        // Marks the slot while the server request is pending and claims the consumables locally.
        info.speedUpInFlight = true;
        Main.GetInstance().player.ClaimConsumables(consumablesUsed);
        // The callback uses this copy, so later changes to the caller's dictionary do not affect
        // FinishConsumableClaim.
        var consumables = new Dictionary<Consumable,int>(consumablesUsed);
        Main.GetInstance().GetServer().ApplySpeedUp(ec.pm.GetPlayerID(), "expedition", slotIdx.ToString(), consumablesUsed,
            (double startTime) => {
                Main.GetInstance().player.FinishConsumableClaim(consumables);
                // A startTime of -1 or less means the server rejected the speed-up, and a failure
                // message is shown.
                if (startTime > -1) {
                  info.startTime = startTime;
                  // Local check to see if speedup time would bring expedition to completion
                  if(ec.pm.sm.GetExpeditionRemainingTime(slotIdx) <= 0) {
                    info.spedUpToCompletion = true;
                    ExpeditionConfig exConfig = ExpeditionConfig.Get(info.id);
                    int citizensUsed = exConfig.citizens;
                    if (info.hasCitizenDiscount)
                    {
                      citizensUsed = exConfig.GetCitizensWithBonus(ec.pm);
                    }
                    Main.GetInstance().citizenManager.StopCitizenMultiJob(ec, citizensUsed);
                    // With the reward window already open, the slot becomes COMPLETE. Otherwise
                    // the window is opened for this slot and the slot becomes LOADING.
                    if (WinMgr.GetInstance().IsExpeditionRewardActive())
                    {
                      info.state = "COMPLETE";
                    }
                    else 
                    {
                      WinMgr.GetInstance().ShowExpeditionRewardWin(slotIdx, ec, false);
                      info.state = "LOADING";
                    }
                    if (WinMgr.GetInstance().IsShowMeActive())
                      WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);

                  }
                  else if (onComplete != null)
                    onComplete();
                } else {
                  GlobalMessage.Add(
                    string.Format(
                      Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_apply_failed"),
                      ExpeditionConfig.Get(info.id).GetDisplayName()));
                }
                // Runs on both success and failure, clearing the pending flag and decrementing the
                // shared in-flight counter.
                info.speedUpInFlight = false;
                GlobalVars.SpeedUpInFlight--;
                if (WinMgr.GetInstance().IsExpeditionWinActive()) {
                  WinMgr.GetInstance().expeditionWin.UpdateUI();
                }
              });
    }
    #endregion
}
