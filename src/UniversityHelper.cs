/*
 * Manages one university building's research of mastery skills: it starts, times, finishes,
 * cancels and gem-buys research, and tracks researched and maximum skill levels per master. A
 * small state machine moves between idle, researching and finished_researching. The handlers
 * registered in InitOnceOnCreateNew drive the progress bar and the guitar-pick icon, and
 * FixedUpdate ticks the machine. Research data itself lives in ec.pm.sm, and this class wraps
 * those calls with resource spending, citizen jobs, analytics, overlay and window updates and
 * saves. The cached fastest unfinished skill, curShortestSkillBeingResearched, is refreshed by
 * TryToEnsureShortestSkill. Completed skills whose citizens are already released sit in
 * m_finishedSkills until they are collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniversityHelper
{
    /// <summary>
    /// Per-master counter pair: cur is the number of skill levels researched, and max is the summed
    /// maximum skill levels minus one, as set in OnAddedToSimulation.
    /// </summary>
    public class ResearchedMasterSkillsStruct
    {
        public int cur;
        public int max;
    }
    #region Static
    
    /// <summary>
    /// State names compared by value in CanHarvest, LoadObject and the registered handlers, so a
    /// save written with one of these strings must match them on load.
    /// </summary>
    public static string STATE_IDLE = "idle";
    public static string STATE_RESEARCHING = "researching";
    public static string STATE_FINISHED_RESEARCHING = "finished_researching";

    #endregion

    /// <summary>
    /// Its state is set only through nextState or by assigning both states at once, as the
    /// constructor and Reset do.
    /// </summary>
    private StateMachine m_stateMachine;
    private EntityController ec;

    /// <summary>
    /// Keyed by master id; the getters and setters below insert a zeroed entry on first access, so
    /// reading an unknown master returns 0 and also adds it.
    /// </summary>
    public Dictionary<int, ResearchedMasterSkillsStruct> totalMasterSkills = new Dictionary<int, ResearchedMasterSkillsStruct>();

    /// <summary>
    /// The reminder fires once Main.getTime() minus this start time exceeds m_reminderInterval, and
    /// the interval grows by ReminderTime on every check that passes.
    /// </summary>
    private double m_reminderStartTime;
    private double m_reminderInterval;
    /// <summary>
    /// Set when a reminder roll fails, so the next due reminder is shown without rolling.
    /// </summary>
    private bool m_force;
    /// <summary>
    /// Skills whose timer has run out and whose citizens have been released, but which are not yet
    /// collected; this stops StopCitizenMultiJob running twice and keeps these skills out of the
    /// shortest-skill search.
    /// </summary>
    private List<MasterySkillConfig> m_finishedSkills;
    /// <summary>
    /// Skill ids chosen by GetBuyThroughCostByCitizens or GetBuyThroughCost(config, true) and later
    /// consumed by DoBuyThroughByCitizens and FinishResearchByCitizens.
    /// </summary>
    private List<int> m_skillsForCitizenFreeUp;

    /// <summary>
    /// Created lazily by EnsureGuitarPick and shown only in the finished_researching state.
    /// </summary>
    private GuitarPickController m_guitarPick;

    /// <summary>
    /// Research skill with the least positive time left among unfinished skills; the progress bar,
    /// buy-through and notifications all read it.
    /// </summary>
    private MasterySkillConfig curShortestSkillBeingResearched;

    public UniversityHelper(EntityController ec)
    {
        this.ec = ec;

        m_stateMachine = new StateMachine();
        // Setting both fields together starts the machine in idle without asking for a transition.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;

        m_finishedSkills = new List<MasterySkillConfig>();
        m_skillsForCitizenFreeUp = new List<int>();
    }

    /// <summary>
    /// Rebuilds state after waking into the world, and only at the peaceful home. Running research
    /// with nothing overdue gives researching, no research gives idle, and any overdue skill gives
    /// finished_researching.
    /// </summary>
    public void OnNewWorldWakeUp()
    {
        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            return;
        }

        // Refreshes the leader's researched counts before research status is checked.
        ec.UpdateLeaderResearchedCount();

        bool isResearchComplete = IsAnyResearchComplete();
        bool isResearching = ec.pm.sm.GetNumCurrentResearch() > 0;

        if (!isResearchComplete && isResearching)
        {
            m_stateMachine.nextState = STATE_RESEARCHING;
        }
        else if (!isResearching)
        {
            m_stateMachine.nextState = STATE_IDLE;
        }
        else
        {
            m_stateMachine.nextState = STATE_FINISHED_RESEARCHING;
        }

        // Resumes the citizen job for any research in progress, including when the chosen state is
        // finished_researching.
        if (isResearching)
        {
            Main.GetInstance ().citizenManager.ContinueCitizenMultiJob (ec);
        }
    }

    public void ApplyLibraryDependentStats()
    {
        ec.pm.sm.ApplyLibraryDependentStats();
    }

    /// <summary>
    /// Fills the max count for each master from config. It adds maxLevel over the SKILL nodes with
    /// a nonzero skill id and then subtracts one for the free default skill. For example, skill
    /// levels 3, 2 and 1 sum to 6, so max is stored as 5.
    /// </summary>
    public void OnAddedToSimulation ()
    {
        foreach (int masterID in Main.gameConfig.masters.Keys)
        {
            List<MasteryNodeConfig> nodes = Main.gameConfig.masters[masterID].nodeConfigs;
            // Masters with no nodes get no entry here and keep whatever max they had, 0 if new.
            if (nodes.Count == 0)
            {
                continue;
            }

            int maxSkillLevelForMaster = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                // Skip non-skills
                if (nodes[i].cellCategory != MasteryNodeConfig.CellCategory.SKILL
                    || nodes[i].skillID == 0)
                {
                    continue;
                }

                maxSkillLevelForMaster += Main.gameConfig.masterySkills [nodes[i].skillID].maxLevel;
            }

            // Subtract one level because the default master skill is free.
            SetMaxMasterySkillCountByMaster(maxSkillLevelForMaster - 1, masterID);
        }
    }

    public void OnRemovedFromSimulation ()
    {
        m_guitarPick = null;
    }

    /// <summary>
    /// Returns the helper to idle with the reminder timer restarted, the progress bar and guitar
    /// pick hidden, the cached shortest skill cleared and the finished list emptied.
    /// </summary>
    public void Reset ()
    {
        m_reminderInterval = GlobalVars.ReminderTime;
        m_reminderStartTime = Main.getTime();

        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;

        if (ec.GetOverlayComponent() != null)
        {
            ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);
        }

        // The pick may not exist yet, so it is created first and then disabled.
        EnsureGuitarPick();
        Util.DisableGameObject(m_guitarPick.gameObject);

        curShortestSkillBeingResearched = null;

        m_finishedSkills.Clear();
    }
        
    /// <summary>
    /// Adds the building's action icons: nothing while upgrading or at level 0, otherwise a
    /// research button, plus a finish button while any research is running.
    /// </summary>
    public void FillActionIconDataList (List<ActionIconData> actionIconDataList)
    {
        if (ec.IsUpgrading() || ec.GetLevel() == 0)
        {
            return;
        }

        // To Mastery Win
        ActionIconData actionIconData = new ActionIconData();
        actionIconData.id = "action_research";
        actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_research");
        actionIconData.icon = "diploma";
        actionIconData.action = () => WinMgr.GetInstance ().ShowMasteryWin (ec);
        actionIconDataList.Add (actionIconData);

        // If is researching
        if (GetNumCurrentResearch () > 0)
        {  
            // Total buy-through cost of all running research as computed by ec; the branch below
            // uses it to choose between a speed-up-item action and a gem purchase.
            int cost = ec.GetAllJobBuyThroughCost ();

            // The speed-up-item path is offered only when the override flag is on, an archive is
            // active and the cost is positive; otherwise the gem button is shown, even for a cost
            // of 0.
            if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive () && cost > 0)
            {
                ActionIconData iconData = new ActionIconData();
                iconData.id = "action_finish";
                iconData.title = Main.GetInstance ().miscMessagesMgr.GetWithLoc ("action_speed_up");
                iconData.icon = "finish";
                iconData.action = () =>
                {
                    var currentResearch = GetCurrentSkillsBeingResearched();
                    // With several research jobs running, the player picks one in the show-me
                    // window; with one, the speed-up window opens straight for that skill, unless
                    // a speed-up request for it is already pending.
                    if (currentResearch.Count > 1)
                    {
                        WinMgr.GetInstance().ShowShowMeWin(false, false, true);
                    }
                    else
                    {
                        MasterySkillConfig config = MasterySkillConfig.Get(currentResearch[0]);
                        if (IsSpeedUpInFlight(config))
                        {
                            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
                            return;
                        }

                        SpeedableTarget target = new SpeedableTarget();
                        target.mastery = config;
                        target.Init();

                        WinMgr.GetInstance().ShowSpeedUpUseWin(target, null, null);
                    }
                };
                actionIconDataList.Add(iconData);
            }
            else
            {
                ActionIconData iconData = new ActionIconData ();
                iconData.id = "action_finish";
                iconData.title = Main.GetInstance ().miscMessagesMgr.GetWithLoc ("action_finish");
                iconData.costType = TagEnum.GEMS;
                iconData.icon = "finish";
                iconData.cost = cost;
                iconData.action = () =>
                {
                    // Blocks a second purchase while a mastery request is still pending and shows
                    // a wait message instead.
                    if (MasteryData.requestInFlight)
                    {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc ("university_instant_wait"));
                        return;
                    }

                    if (ec.CanBuyThroughAll())
                    {
                        ec.DoBuyThroughAll ();
                    }
                    else
                    {
                        WinMgr.GetInstance().NotEnoughCrowns();
                    }
                };
                actionIconDataList.Add (iconData);
            }
        }
    }
        
    /// <summary>
    /// Opens the mastery window and pushes the next reminder a full ReminderTime away, since the
    /// player has just looked at research.
    /// </summary>
    public void DoDoubleTapAction ()
    {
        if (ec.IsUpgrading() || ec.GetLevel() == 0)
        {
            return;
        }

        WinMgr.GetInstance().ShowMasteryWin(ec);
        m_reminderInterval = GlobalVars.ReminderTime;
        m_reminderStartTime = Main.getTime();
    }

    /// <summary>
    /// Runs only at the peaceful home: it ticks the state machine, then handles the idle research
    /// reminder.
    /// </summary>
    public void FixedUpdate()
    {
        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            return;
        }

        m_stateMachine.Tick();

        // The reminder shows only when no running skill has time left and some master still has
        // skills to research. The reminder passes roughly 85% of the time, and a miss forces the
        // next one. With ReminderTime 60, the waits are 60, then 120, then 180 seconds, because
        // the interval keeps growing.
        if (!ec.IsUpgrading() && Main.getTime() - m_reminderStartTime > m_reminderInterval)
        {
            if (!IsResearching() && CanResearch())
            {
                int rand = Util.RandomRange (0, 100);
                if (m_force || rand < 85)
                {
                    BubbleText.Fire(Main.GetInstance().miscMessagesMgr.GetWithLoc("reminder_research"), ec, new Color(1f, 1f, 0.25f, 1f));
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
    }

    // Research is visible to the player
    public bool CanResearch ()
    {
        // Returns true when some available master's skill tree is not complete, judged by
        // HasCompletedSkillTree.
        if (ec.IsUpgrading())
        {
            return false;
        }

        if (Main.gameConfig.masters == null)
        {
            return false;
        }

        foreach (MasterConfig master in Main.gameConfig.masters.Values)
        {
            if (!master.IsAvailable())
            {
                continue;
            }

            if (!HasCompletedSkillTree (master.id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks that the skill's master has no running research, the skill is below max level and its
    /// prerequisites are met; cost is deliberately not checked.
    /// </summary>
    public bool CanResearchWithoutCheckingResource(MasterySkillConfig config)
    {
        return !ec.IsResearchingUniversityMaster(config.masterId) &&          // cannot research anything / this master
            !ec.MasterySkillAtMaxLevel(config) &&
            ec.CheckMasterySkillRequirement(config);              // prerequisites
    }

    /// <summary>
    /// A skill whose time has run out but which has not been collected does not count as
    /// researching.
    /// </summary>
    public bool IsResearching ()
    {
        // True if any running research still has time left. An overdue skill does not count.
        foreach (int id in GetCurrentSkillsBeingResearched())
        {
            if (GetResearchTimeLeft(MasterySkillConfig.Get(id)) > 0)
            {
                return true;
            }
        }
        return false;
    }

    public int GetNumCurrentResearch ()
    {
        return ec.pm.sm.GetNumCurrentResearch();
    }
        
    /// <summary>
    /// Refreshes the cache before returning it, so the result is null only when no research is
    /// running.
    /// </summary>
    public MasterySkillConfig GetShortestResearchSkill ()
    {
        TryToEnsureShortestSkill ();
        return curShortestSkillBeingResearched;
    }

    /// <summary>
    /// The four accessors below each create a zeroed entry for an unknown master before touching
    /// it.
    /// </summary>
    public void SetCurMasterySkillCountByMaster(int count, int masterId)
    {
        if (!totalMasterSkills.ContainsKey(masterId))
            totalMasterSkills[masterId] = new ResearchedMasterSkillsStruct();

        totalMasterSkills[masterId].cur = count;
    }

    public void SetMaxMasterySkillCountByMaster(int count, int masterId)
    {
        if(!totalMasterSkills.ContainsKey(masterId))   
            totalMasterSkills[masterId] = new ResearchedMasterSkillsStruct();

        totalMasterSkills[masterId].max = count;
    }

    public int GetCurMasterySkillCountByMaster(int masterId)
    {
        if (!totalMasterSkills.ContainsKey(masterId))   
            totalMasterSkills[masterId] = new ResearchedMasterSkillsStruct();

        return totalMasterSkills[masterId].cur;
    }

    public int GetMaxMasterySkillCountByMaster (int masterId)
    {
        if (!totalMasterSkills.ContainsKey(masterId))   
            totalMasterSkills[masterId] = new ResearchedMasterSkillsStruct();

        return totalMasterSkills[masterId].max;
    }

    /// <summary>
    /// Starts the research, spending its cost and saving, with instant set so no citizen job or
    /// progress bar starts, then finishes it at once as rushed.
    /// </summary>
    public void InstantResearch(MasterySkillConfig config)
    {
        StartMasterySkillResearch(config, true);
        FinishResearchSkill(config, true);
    }

    /// <summary>
    /// Spends the level cost, records analytics, saves, and registers the research with sm. When
    /// the research is not instant, it also starts the citizen job and shows the progress bar.
    /// </summary>
    public void StartMasterySkillResearch (MasterySkillConfig config, bool instant = false)
    {
        // Set current

        if (curShortestSkillBeingResearched == null)
        {
            curShortestSkillBeingResearched = config;
        }
        else if (GetResearchTimeWithBonus(config) < GetResearchTimeLeft(curShortestSkillBeingResearched))
        {
            curShortestSkillBeingResearched = config;
        }

        m_stateMachine.nextState = STATE_RESEARCHING;

        // Level is the one being researched, currentLevel + 1, so the cost is that of the next
        // level.
        int currentLevel = GetResearchedMasterySkillLevel(config);
        TagEnum type = config.GetCostType() ;
        int amount = config.GetLevelCostAmount(currentLevel + 1);
        int current = ec.pm.GetTotalStat(type);
        int max = ec.pm.GetTotalMaxStat(type);
        string itemid = string.Format ("mastery_skill_{0}_{1}", config.masterId, config.id);
        int level = ec.GetResearchedMasterySkillLevel(config) + 1;

        // Resources are subtracted and the player state saved before sm records the research
        // start.
        ec.pm.SimSubtract(type, amount);

        Analytics.Platform.SpendEvent("start", "mastery_skill_upgrade", string.Empty, type, amount, itemid, level, 1, current, max);

        Main.GetInstance().SavePlayerState();

        ec.pm.sm.StartMasterySkillResearch(config.id, ec.uniqueId, instant);

        // A restarted skill must leave the finished list, or TryToEnsureShortestSkill would skip
        // it and FreeUpCitizens would not release its new citizens.
        if (m_finishedSkills.Contains(config))
        {
            m_finishedSkills.Remove(config);
        }

        if (!instant)
        {
            Main.GetInstance().citizenManager.StartCitizenMultiJob(ec, config.GetCitizenCostWithBonus(ec.pm));
            Overlay overlay = ec.GetOverlayComponent ();
            overlay.SetProgressBarActive(true, TagEnum.progress_bar_university);
            overlay.SetProgressBarWorkers(ec);
        }

        Main.GetInstance().UpdateEntity(ec, null);

        if (WinMgr.GetInstance ().IsMasteryWinActive ())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }
    }

    /// <summary>
    /// Returns null when the master has nothing in research.
    /// </summary>
    public MasterySkillConfig GetCurrentResearchByMaster(int masterId)
    {
        if (IsResearchingUniversityMaster(masterId))
        {
            return MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId));
        }

        return null;
    }

    public bool IsResearchingUniversityMaster(int masterId)
    {
        return ec.pm.sm.IsResearchingUniversityMaster(masterId);
    }

    /// <summary>
    /// Registers the state handlers and must run once before the state machine is ticked; idle has
    /// an empty enter handler.
    /// </summary>
    public void InitOnceOnCreateNew ()
    {
        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, () =>
            {
            });

        // On entering researching, the shortest skill is refreshed and the progress bar is shown
        // with workers and the diploma icon.
        m_stateMachine.register(STATE_RESEARCHING, StateMachine.ON_ENTER, () =>
            {
                TryToEnsureShortestSkill();

                Overlay overlay = ec.GetOverlayComponent();
                overlay.SetProgressBarActive(true, TagEnum.progress_bar_university);
                overlay.SetProgressBarWorkers(ec);
                overlay.SetProgressBarIcon("diploma", "isSpriteLarge");
            });

        // Each tick either completes the shortest skill or updates the bar and its countdown
        // label, then refreshes the cache.
        m_stateMachine.register(STATE_RESEARCHING, StateMachine.ON_TICK, () =>
            {
                if (curShortestSkillBeingResearched != null)
                {
                    double sec = GetResearchTimeLeft(curShortestSkillBeingResearched);
                    double secWithBonus = GetResearchTimeWithBonus(curShortestSkillBeingResearched);

                    // When time runs out, citizens are freed and the cache is cleared. If the
                    // mastery window is open, completed skills are collected right away; otherwise
                    // the building moves to finished_researching so the player can harvest.
                    if (sec <= 0)
                    {
                        FreeUpCitizens(curShortestSkillBeingResearched);

                        if (WinMgr.GetInstance ().IsMasteryWinActive ())
                        {
                            ShowFinishResearch();
                            WinMgr.GetInstance().masteryWin.UpdateUI();
                        }
                        else
                        {
                            m_stateMachine.nextState = STATE_FINISHED_RESEARCHING;
                        }

                        ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);
                        Main.GetInstance().UpdateEntity(ec);
                    }
                    else if (secWithBonus > 0)
                    {
                        Overlay overlay = ec.GetOverlayComponent();

                        //If a higher priority menu changed the overlay, change it back
                        if (overlay.progressBar == null)
                        {
                            overlay.SetProgressBarActive(true, TagEnum.progress_bar_university);
                            overlay.SetProgressBarWorkers(ec);
                        }

                        UISlider bar = overlay.progressBar.GetComponent<UISlider>();
                        // Progress is the fraction elapsed; with 600 seconds of bonus time and 150
                        // left, the bar shows 0.75.
                        bar.value = 1f - (float)(sec / secWithBonus);

                        var researchTimeLabel = (UILabel)overlay.progressBar.transform.Find("Label").GetComponent<UILabel>();

                        // Seconds are rounded before formatting, so 12.6 displays as 13.
                        researchTimeLabel.text = UIMarkup.GetTimeString(Math.Round(sec));
                    }
                }

                TryToEnsureShortestSkill ();
            });

        // The finished state shows the guitar pick icon above the building to invite a harvest.
        m_stateMachine.register(STATE_FINISHED_RESEARCHING, StateMachine.ON_ENTER, () =>
            {
                EnsureGuitarPick();
                Util.EnableGameObject(m_guitarPick.gameObject);
            });

        // While waiting for harvest, other research may also run out; its citizens are released
        // here once, because FreeUpCitizens skips skills already in the finished list.
        m_stateMachine.register(STATE_FINISHED_RESEARCHING, StateMachine.ON_TICK, () =>
            {
                TryToEnsureShortestSkill ();

                if (curShortestSkillBeingResearched != null)
                {
                    double sec = GetResearchTimeLeft(curShortestSkillBeingResearched);

                    if (sec <= 0)
                    {
                        FreeUpCitizens(curShortestSkillBeingResearched);
                    }
                }
            });
    }

    private void EnsureGuitarPick()
    {
        if (m_guitarPick == null)
        {
            m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.University);
        }
    }

    /// <summary>
    /// Harvest is possible only at the peaceful home and only in finished_researching.
    /// </summary>
    public bool CanHarvest ()
    {
        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            return false;
        }

        // When researched is complete
        if (m_stateMachine.currentState == STATE_FINISHED_RESEARCHING)
        {
            return true;
        }

        return false;
    }

    public bool ShouldHarvestOnTap ()
    {
        // The non-star abstraction indicates that the player may tap anywhere inside the bounds to harvest
        if (m_stateMachine.currentState == STATE_FINISHED_RESEARCHING)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects every running skill whose time is up, hides the pick, and saves. Messages are
    /// queued only after the save, and research continues if any skill is still running.
    /// </summary>
    public void ShowFinishResearch ()
    {
        List<int> result = ec.pm.sm.GetCurrentSkillsBeingResearched ();
        List<MasterySkillConfig> finishedResearches = new List<MasterySkillConfig> ();
        // Walks the id list from its end.
        for (int i = result.Count - 1; i >= 0; i--)
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get (result [i]);
            if (GetResearchTimeLeft (msConfig) <= 0)
            {
                FinishResearchSkill (msConfig);
                finishedResearches.Add (msConfig);
            }
        }

        Util.DisableGameObject(m_guitarPick.gameObject);
        Main.GetInstance().UpdateEntity(ec);
        Main.GetInstance().SavePlayerModel();

        // Show notifications only AFTER everything completes and we are here.
        foreach (MasterySkillConfig ms in finishedResearches)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_research"), ms.GetDisplayName()));
        }

        if (ec.pm.sm.GetCurrentSkillsBeingResearched().Count > 0)
        {
            m_stateMachine.nextState = STATE_RESEARCHING;
        }
    }

    /// <summary>
    /// Checks the cached shortest skill: it can be bought only with time left and a gem cost no
    /// higher than the player's gems.
    /// </summary>
    public bool CanBuyThrough()
    {
        TryToEnsureShortestSkill();
        if (curShortestSkillBeingResearched != null && GetResearchTimeLeft(curShortestSkillBeingResearched) > 0)
        {
            return GetBuyThroughCost(curShortestSkillBeingResearched) <= ec.pm.GetTotalStat(TagEnum.GEMS);
        }

        return false;
    }

    /// <summary>
    /// Same check for the skill being researched under one master.
    /// </summary>
    public bool CanBuyThrough(int masterId)
    {
        MasterySkillConfig mConfig = MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId));

        if (GetResearchTimeLeft(mConfig) > 0)
        {
            return GetBuyThroughCost(mConfig) <= ec.pm.GetTotalStat(TagEnum.GEMS);
        }

        return false;
    }

    /// <summary>
    /// Buying all requires at least one skill with time left and enough gems for the summed cost.
    /// </summary>
    public bool CanBuyThroughAll()
    {
        if (IsResearching())
        {
            return GetBuyThroughCostAll() <= ec.pm.GetTotalStat(TagEnum.GEMS);
        }
        return false;
    }

    /// <summary>
    /// Picks skills to buy out until numCitizens citizens would be freed, starting with the
    /// shortest skill and then taking the others in list order. It records them in
    /// m_skillsForCitizenFreeUp for DoBuyThroughByCitizens. For example, needing 5 with the
    /// shortest using 3 leaves 2; a next skill using 4 takes it to -2 and stops, and the cost is
    /// both skills' prices.
    /// </summary>
    public int GetBuyThroughCostByCitizens(int numCitizens)
    {
        // The chosen list is rebuilt on every call, so only the latest quote is purchased.
        m_skillsForCitizenFreeUp.Clear ();
        m_skillsForCitizenFreeUp.TrimExcess ();

        int cost = 0;

        if (curShortestSkillBeingResearched != null)
        {
            cost += GetBuyThroughCost(curShortestSkillBeingResearched);
            numCitizens -= curShortestSkillBeingResearched.GetCitizenCostWithBonus (ec.pm);
            m_skillsForCitizenFreeUp.Add (curShortestSkillBeingResearched.id);
        }

        if (numCitizens <= 0)
        {
            return cost;
        }

        List<int> skillIDList = ec.pm.sm.GetCurrentSkillsBeingResearched ();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator ();
        while (skillEnumerator.MoveNext ())
        {
            if (curShortestSkillBeingResearched == null || skillEnumerator.Current != curShortestSkillBeingResearched.id)
            {
                MasterySkillConfig msConfig = MasterySkillConfig.Get (skillEnumerator.Current);
                cost += GetBuyThroughCost (msConfig);
                numCitizens -= msConfig.GetCitizenCostWithBonus (ec.pm);
                m_skillsForCitizenFreeUp.Add (msConfig.id);

                if (numCitizens <= 0)
                    break;
            }
        }

        return cost;
    }

    /// <summary>
    /// Price is the remaining research seconds converted to gems. With addToCitizenList, the list
    /// is replaced by this one skill so a following DoBuyThroughByCitizens buys just it.
    /// </summary>
    public int GetBuyThroughCost(MasterySkillConfig config, bool addToCitizenList = false)
    {
        if (addToCitizenList)
        {
            m_skillsForCitizenFreeUp.Clear ();
            m_skillsForCitizenFreeUp.TrimExcess ();
            m_skillsForCitizenFreeUp.Add (config.id);
        }

        return BuyoutCalculator.ConvertTimeToGems(GetResearchTimeLeft(config), false);
    }

    public int GetBuyThroughCostByMaster(int masterId)
    {
        return GetBuyThroughCost(MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId)));
    }

    /// <summary>
    /// Sums the gem cost of every running skill, overdue ones included.
    /// </summary>
    public int GetBuyThroughCostAll()
    {
        List<int> skillIDList = GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator();

        int buyThroughCost = 0;
        while (skillEnumerator.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnumerator.Current);
            buyThroughCost += GetBuyThroughCost(msConfig);
        }
        return buyThroughCost;
    }
    /// <summary>
    /// Sums the citizens used by all running research, despite the cost-style name of the local
    /// variable.
    /// </summary>
    public int GetAllCivilianCost()
    {

        List<int> skillIDList = GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator();

        int buyThroughCost = 0;
        while (skillEnumerator.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnumerator.Current);
            buyThroughCost += msConfig.GetCitizenCostWithBonus(ec.pm);
        }
        return buyThroughCost;
    }
    /// <summary>
    /// Gem-buys the cached shortest skill: it logs analytics, hides the bar, subtracts the gems,
    /// saves, then releases citizens and finishes the skill as rushed.
    /// </summary>
    public void DoBuyThrough()
    {
        TryToEnsureShortestSkill();

        if (curShortestSkillBeingResearched != null)
        {
            
            int current = ec.pm.GetTotalStat(TagEnum.GEMS);
            MasterySkillConfig cState = curShortestSkillBeingResearched;
            string itemid = string.Format ("mastery_skill_{0}_{1}", cState.masterId, cState.id);
            int level = ec.GetResearchedMasterySkillLevel(cState) + 1;

            Analytics.Platform.SpendEvent("finish", "mastery_skill_upgrade", string.Empty, TagEnum.GEMS, GetBuyThroughCost(curShortestSkillBeingResearched), itemid, level, 1, current, 0);

            ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);

            ec.pm.SimSubtract(TagEnum.GEMS, GetBuyThroughCost(curShortestSkillBeingResearched));

            Main.GetInstance().SavePlayerState();

            // Passes false so the cached skill is not cleared before FinishResearchSkill is handed
            // that same field on the next line.
            FreeUpCitizens(curShortestSkillBeingResearched, false);
            FinishResearchSkill(curShortestSkillBeingResearched, true);
            Main.GetInstance().UpdateEntity(ec);
        }
    }

    /// <summary>
    /// Gem-buys the research of one master. Unlike DoBuyThrough, FreeUpCitizens here clears the
    /// cache, which is harmless because mConfig is held locally, and an open show-me speed-up panel
    /// is refreshed afterwards.
    /// </summary>
    public void DoBuyThroughSingle(int masterId)
    {
        MasterySkillConfig mConfig = MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId));

        if (mConfig != null)
        {
            int current = ec.pm.GetTotalStat(TagEnum.GEMS);
            string itemid = string.Format ("mastery_skill_{0}_{1}", mConfig.masterId, mConfig.id);
            int level = ec.GetResearchedMasterySkillLevel(mConfig) + 1;

            Analytics.Platform.SpendEvent("finish", "mastery_skill_upgrade", string.Empty, TagEnum.GEMS, GetBuyThroughCost(mConfig), itemid, level, 1, current, 0);

            ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);

            ec.pm.SimSubtract(TagEnum.GEMS, GetBuyThroughCost(mConfig));

            Main.GetInstance().SavePlayerState();

            FreeUpCitizens(mConfig);
            FinishResearchSkill(mConfig, true);
            Main.GetInstance().UpdateEntity(ec);

            // Requires updating the ui in case the user was in the MSW
            if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
            {
                WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
            }
        }
    }

    /// <summary>
    /// Logs one analytics event per skill, then subtracts the summed cost once and finishes
    /// everything through FinishResearchAll.
    /// </summary>
    public void DoBuyThroughAll()
    {
        List<int> skillIDList = GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator();

        while (skillEnumerator.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnumerator.Current);

            int current = ec.pm.GetTotalStat(TagEnum.GEMS);
            string itemid = string.Format ("mastery_skill_{0}_{1}", msConfig.masterId, msConfig.id);
            int level = ec.GetResearchedMasterySkillLevel(msConfig) + 1;

            Analytics.Platform.SpendEvent("finish", "mastery_skill_upgrade", string.Empty, TagEnum.GEMS, GetBuyThroughCost(msConfig), itemid, level, 1, current, 0);
        }

        ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);

        // The total is computed after the analytics loop; costs come from time left, so both reads
        // use nearly the same clock.
        ec.pm.SimSubtract(TagEnum.GEMS, GetBuyThroughCostAll());

        Main.GetInstance().SavePlayerState();

        FinishResearchAll();
    }

    /// <summary>
    /// Buys the skills chosen by the last GetBuyThroughCostByCitizens or GetBuyThroughCost(config,
    /// true) call; without one it logs an error and spends nothing.
    /// </summary>
    public void DoBuyThroughByCitizens ()
    {
        if (m_skillsForCitizenFreeUp.Count < 1)
        {
            Debug.LogError ("Skills for free up was not set!");
            return;
        }

        // Costs are summed at purchase time from the current time left, not from the earlier
        // quote.
        int cost = 0;
        List<int>.Enumerator skillEnum = m_skillsForCitizenFreeUp.GetEnumerator ();
        while (skillEnum.MoveNext ())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnum.Current); 
            
            int current = ec.pm.GetTotalStat(TagEnum.GEMS);
            string itemid = string.Format ("mastery_skill_{0}_{1}", msConfig.masterId, msConfig.id);
            int level = ec.GetResearchedMasterySkillLevel(msConfig) + 1;
            int skillCost = GetBuyThroughCost(msConfig);
            cost += skillCost;
            Analytics.Platform.SpendEvent("finish", "mastery_skill_upgrade", string.Empty, TagEnum.GEMS, skillCost, itemid, level, 1, current, 0);
        }

        ec.pm.SimSubtract(TagEnum.GEMS, cost);

        Main.GetInstance().SavePlayerState();

        FinishResearchByCitizens();
    }

    // Timing 
    public float GetResearchTimeLeft()
    {
        TryToEnsureShortestSkill();
        if (curShortestSkillBeingResearched != null)
        {
            return (float)GetResearchTimeLeft(curShortestSkillBeingResearched);
        }

        return 0;
    }

    /// <summary>
    /// Time left is the bonus-adjusted research time minus elapsed unwarped time, with elapsed
    /// clamped at 0 for a start time in the future. For example, 600 seconds of bonus time, a start
    /// at 100 and the clock at 400 give 300 left; the result goes negative once overdue.
    /// </summary>
    public double GetResearchTimeLeft(MasterySkillConfig config)
    {
        double diff = Main.getUnwarpedTime() - ec.pm.sm.GetResearchStartTime(config.id);
        if (diff < 0)
            diff = 0;
        double timeLeft = GetResearchTimeWithBonus(config) - diff;
        return timeLeft;
    }

    /// <summary>
    /// Adds the time left of all running skills; overdue skills add negative values.
    /// </summary>
    public double GetResearchTimeLeftAll()
    {
        double timeLeftAll = 0;
        List<int> skillIDList = ec.pm.sm.GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator();
        while (skillEnumerator.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnumerator.Current);
            timeLeftAll += GetResearchTimeLeft(msConfig);
        }
        return timeLeftAll;
    }

    /// <summary>
    /// Stops at the first running skill with no time left.
    /// </summary>
    private bool IsAnyResearchComplete()
    {
        bool anyComplete = false;
        List<int> skillIDList = ec.pm.sm.GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnumerator = skillIDList.GetEnumerator();
        while (skillEnumerator.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnumerator.Current);
            if (GetResearchTimeLeft(msConfig) <= 0)
            {
                anyComplete = true;
                break;
            }
        }

        return anyComplete;
    }

    public double GetResearchTimeLeftByMaster(int masterId)
    {
        return GetResearchTimeLeft(MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId)));
    }

    /// <summary>
    /// Returns the base time for the next level, current level + 1, without bonuses.
    /// </summary>
    public double GetResearchTime (MasterySkillConfig config)
    {
        int currentLevel = ec.pm.sm.GetMasterySkillLevel(config.id);
        return config.GetLevelResearchTime(currentLevel + 1);
    }

    public double GetResearchTimeWithBonus (MasterySkillConfig config)
    {
        int currentLevel = ec.pm.sm.GetMasterySkillLevel (config.id);
        return config.GetLevelResearchTimeWithBonus (ec.pm, currentLevel + 1);
    }

    public bool HasResearchedMasterySkill(MasterySkillConfig config)
    {
        return ec.pm.sm.HasResearchedMasterySkill(config.id);
    }

    public bool HasCompletedMasterySkill(MasterySkillConfig config)
    {
        return ec.pm.sm.HasCompletedMasterySkill(config.id);
    }

    /// <summary>
    /// A tree is complete once cur reaches max + 1, that is the full summed skill levels. With a
    /// stored max of 5, it takes 6 researched levels; a master with no entry is never complete.
    /// </summary>
    public bool HasCompletedSkillTree (int masterId)
    {

        if (totalMasterSkills.ContainsKey(masterId))
        {
            return totalMasterSkills[masterId].cur >= (totalMasterSkills[masterId].max + 1);//because of the last node;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 for an unresearched skill instead of asking sm for a level.
    /// </summary>
    public int GetResearchedMasterySkillLevel(MasterySkillConfig config)
    {
        if (!HasResearchedMasterySkill(config))
        {
            return 0;
        }

        return ec.pm.sm.GetMasterySkillLevel(config.id);
    }

    /// <summary>
    /// Checks the university level, then the skill requirements. Non-capstone skills need each
    /// required skill id researched to at least the mapped level. Capstone skills need the master's
    /// researched count to reach reqLeaderLv, and a missing entry fails.
    /// </summary>
    public bool CheckMasterySkillRequirement(MasterySkillConfig skill)
    {
         // Level requirement
        if (ec.GetLevel() < skill.reqUnivLevel)
        {
            return false;
        }

        // Skill prerequisites
        if (skill.isCapstone == false)
        {
            foreach (KeyValuePair<int, int> kv in skill.requirements)
            {
                if ((!ec.pm.sm.HasResearchedMasterySkill(kv.Key) || ec.pm.sm.GetMasterySkillLevel(kv.Key) < kv.Value))
                {
                    return false;
                }
            }
        }

        // Total skill level prereqs
        if(skill.isCapstone == true)
        {
            if ((totalMasterSkills.ContainsKey(skill.masterId) && (totalMasterSkills[skill.masterId].cur < skill.reqLeaderLv)) || !totalMasterSkills.ContainsKey(skill.masterId))
                return false;
        }

        return true;
    }
	
    /// <summary>
    /// Runs the same checks but keeps going after a failure so every requirement appears in output,
    /// each line prefixed with error or white markup to show whether it is met.
    /// </summary>
    public bool CheckMasterySkillRequirement (MasterySkillConfig skill, ref string output)
    {
        bool result = true;
        bool curReq = true;
        bool first = true;
        output = string.Empty;

        // Level requirement
        if (ec.GetLevel () < skill.reqUnivLevel)
        {
            result = false;
            curReq = false;
        }

        // The level line is always added, colored by whether it passed.
        SetOutputColor (ref output, curReq);
        AddOutputText (ref output, ref first, string.Format (Main.GetInstance ().miscMessagesMgr.GetWithLoc ("university_level_requirement"), skill.reqUnivLevel));

        // Skill prerequisites
        if (skill.isCapstone == false)
        {
            foreach (KeyValuePair<int, int> kv in skill.requirements)
            {
                string skillName = Main.gameConfig.masterySkills [kv.Key].GetDisplayName ();
                // Each requirement is colored on its own, while result remains false once any
                // requirement fails.
                curReq = true;
                if ((!ec.pm.sm.HasResearchedMasterySkill (kv.Key) || ec.pm.sm.GetMasterySkillLevel (kv.Key) < kv.Value))
                {
                    curReq = false;
                    result = false;
                }
                SetOutputColor (ref output, curReq);
                AddOutputText (ref output, ref first, string.Format (Main.GetInstance ().miscMessagesMgr.GetWithLoc ("mastery_skill_level_requirement"), skillName, kv.Value));
            }
        }

        // Total skill level prereqs
        if(skill.isCapstone == true )

        {
            curReq = true;
            if ((totalMasterSkills.ContainsKey(skill.masterId) && (totalMasterSkills[skill.masterId].cur < skill.reqLeaderLv)) || !totalMasterSkills.ContainsKey(skill.masterId))
            {
                result = false;
                curReq = false;
            }
            SetOutputColor(ref output, curReq);
            AddOutputText(ref output, ref first, string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("total_skill_levels_requirement"), skill.reqLeaderLv));
        }

        return result;
    }

    public void SetOutputColor (ref string output, bool curReq)
    {
        if (curReq == false)
        {
            output += UIMarkup.errorColor;
        }
        else
        {
            output += UIMarkup.white;
        }
    }

    /// <summary>
    /// Adds a newline before every line except the first, so the text has no leading blank line.
    /// </summary>
    public void AddOutputText (ref string output, ref bool first, string addition)
    {
        if (first)
            first = false;
        else
            output += "\n";

        output += addition;
    }

    /// <summary>
    /// Cancels only the cached shortest skill; it does nothing when no skill is cached.
    /// </summary>
    public void CancelResearch ()
    {
        if (curShortestSkillBeingResearched != null)
        {
            CancelSkillResearch (curShortestSkillBeingResearched);
        }
    }

    /// <summary>
    /// Refunds part of the cost, logged as a negative spend, saves, and restarts the reminder
    /// timer. It then stops the citizen job, cancels the research in sm together with any pending
    /// speed-up, resets tends, and updates the bar and state.
    /// </summary>
    public void CancelSkillResearch (MasterySkillConfig config)
    {
        int current = ec.pm.GetTotalStat(GetRefund(config).Key);
        int max = ec.pm.GetTotalMaxStat(GetRefund(config).Key);
        string itemid = string.Format ("mastery_skill_{0}_{1}", config.masterId, config.id);
        int level = ec.GetResearchedMasterySkillLevel(config) + 1;
        Analytics.Platform.SpendEvent("cancel", "mastery_skill_upgrade", string.Empty, GetRefund(config).Key, -GetRefund(config).Value, itemid, level, -1, current, max);

        ec.pm.SimAdd(GetRefund(config).Key, GetRefund(config).Value);

        Main.GetInstance().SavePlayerState();

        m_reminderStartTime = Main.getTime();

        // Clears the cache when the cancelled skill is the cached one, so the refresh below picks
        // a new shortest skill.
        if (config == curShortestSkillBeingResearched)
            curShortestSkillBeingResearched = null;

        // Set citizen
        Main.GetInstance().citizenManager.StopCitizenMultiJob (ec, config.GetCitizenCostWithBonus (ec.pm));

        ec.pm.sm.CancelMasteryResearch(config.id);
        ec.CancelCurrentSpeedUpRequest();
        ec.ResetTends();

        Overlay overlay = ec.GetOverlayComponent ();
        // Idle when nothing is left; otherwise the bar stays with updated workers.
        if (GetNumCurrentResearch () == 0)
        {
            m_stateMachine.nextState = STATE_IDLE;
            overlay.SetProgressBarActive (false, TagEnum.progress_bar_university);
        }
        else
        {
            overlay.SetProgressBarActive (true, TagEnum.progress_bar_university);
            overlay.SetProgressBarWorkers (ec);
        }

        Main.GetInstance().UpdateEntity(ec);

        TryToEnsureShortestSkill ();

        if (WinMgr.GetInstance ().IsMasteryWinActive ())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }
    }

    /// <summary>
    /// Cancels whatever one master is researching and refreshes the UI.
    /// </summary>
    public void CancelResearchByMaster(int masterId)
    {
        CancelSkillResearch(MasterySkillConfig.Get(ec.pm.sm.GetCurrentResearchByMaster(masterId)));
        TryToEnsureShortestSkill();

        if (WinMgr.GetInstance().IsMasteryWinActive())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }
    }

    /// <summary>
    /// Returns the cost type and the amount to give back for the next level. It refunds half after
    /// FREE_CANCEL_BUFFER seconds of progress and the full amount before that. With a cost of 101,
    /// a late cancel returns 50 through integer division, and an early one returns 101.
    /// </summary>
    public KeyValuePair<TagEnum, int> GetRefund (MasterySkillConfig config)
    {
        int refundFactor = 2;
        int currentLevel = GetResearchedMasterySkillLevel(config);
        TagEnum type = config.GetCostType();
        int amount = config.GetLevelCostAmount(currentLevel + 1);

        double timeLeft = GetResearchTimeLeft(config);
        double researchTime = GetResearchTimeWithBonus (config);
        // Elapsed time and time left are both measured against the bonus-adjusted research time.
        double timeCompleted = researchTime - timeLeft;

        if (timeCompleted < GlobalVars.FREE_CANCEL_BUFFER)
        {
            refundFactor = 1;
        }
            
        return new KeyValuePair<TagEnum, int>(type, amount / refundFactor);
    }

    /// <summary>
    /// Counts one level per running skill, stops each citizen job and queues a message. Sm finishes
    /// all research only after that loop, and the building then goes idle and is saved.
    /// </summary>
    public void FinishResearchAll()
    {
        List<int> skillIDList = ec.pm.sm.GetCurrentSkillsBeingResearched();
        List<int>.Enumerator skillEnum = skillIDList.GetEnumerator();
        while (skillEnum.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnum.Current);
            if(!totalMasterSkills.ContainsKey(msConfig.masterId))
            {
                totalMasterSkills [msConfig.masterId] = new ResearchedMasterSkillsStruct ();
            }
            totalMasterSkills [msConfig.masterId].cur++;
            Main.GetInstance().citizenManager.StopCitizenMultiJob(ec, msConfig.GetCitizenCostWithBonus (ec.pm));
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_research"), msConfig.GetDisplayName()));
        }
        ec.pm.sm.FinishMasteryResearchAll(ec);
        ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);
        ec.GetOverlayComponent().SetProgressBarWorkers(ec);
        m_stateMachine.nextState = STATE_IDLE;
        m_reminderStartTime = Main.getTime();

        Main.GetInstance().UpdateEntity(ec);
        Main.GetInstance().SavePlayerModel();

        if (WinMgr.GetInstance().IsMasteryWinActive())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }
    }

    /// <summary>
    /// Finishes only the skills in m_skillsForCitizenFreeUp, updating counts and citizen jobs per
    /// skill. It clears the cache if that skill was among them, then chooses researching or idle by
    /// whatever is still running.
    /// </summary>
    public void FinishResearchByCitizens()
    {
        List<int>.Enumerator skillEnum = m_skillsForCitizenFreeUp.GetEnumerator();
        while (skillEnum.MoveNext())
        {
            MasterySkillConfig msConfig = MasterySkillConfig.Get(skillEnum.Current);
            if(!totalMasterSkills.ContainsKey(msConfig.masterId))
            {
                totalMasterSkills [msConfig.masterId] = new ResearchedMasterSkillsStruct ();
            }
            totalMasterSkills[msConfig.masterId].cur++;
            Main.GetInstance().citizenManager.StopCitizenMultiJob(ec, msConfig.GetCitizenCostWithBonus (ec.pm));
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_research"), msConfig.GetDisplayName()));
        }

        ec.pm.sm.FinishMasteryResearchFromList(ec, m_skillsForCitizenFreeUp);

        if (curShortestSkillBeingResearched != null && m_skillsForCitizenFreeUp.Contains(curShortestSkillBeingResearched.id))
            curShortestSkillBeingResearched = null;

        if (GetCurrentSkillsBeingResearched().Count == 0)
        {
            ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_university);
            m_stateMachine.nextState = STATE_IDLE;
        }
        else
        {
            ec.GetOverlayComponent().SetProgressBarActive(true, TagEnum.progress_bar_university);
            m_stateMachine.nextState = STATE_RESEARCHING;
        }

        ec.GetOverlayComponent().SetProgressBarWorkers(ec);
        m_reminderStartTime = Main.getTime();

        Main.GetInstance().UpdateEntity(ec);
        Main.GetInstance().SavePlayerModel();

        if (WinMgr.GetInstance().IsMasteryWinActive())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }
    }

    // Doesn't save
    public void FreeUpCitizens (MasterySkillConfig config, bool shouldNullShortest = true)
    {
        // Guarded by the finished list so calling it again on later ticks for the same overdue
        // skill does not stop the citizen job twice.
        if (!m_finishedSkills.Contains (config))
        {
            Main.GetInstance ().citizenManager.StopCitizenMultiJob (ec, config.GetCitizenCostWithBonus (ec.pm));
            m_finishedSkills.Add (config);
        }

        if (shouldNullShortest)
        {
            curShortestSkillBeingResearched = null;
        }
    }

    // Doesn't save
    public void FinishResearchSkill (MasterySkillConfig config, bool rushed = false, bool spedUp = false)
    {
        ec.pm.sm.FinishMasteryResearch(config.id, ec, rushed, spedUp);

        if (!totalMasterSkills.ContainsKey (config.masterId))
        {
            totalMasterSkills [config.masterId] = new ResearchedMasterSkillsStruct ();
        }
        totalMasterSkills [config.masterId].cur++;

        curShortestSkillBeingResearched = null;

        m_reminderStartTime = Main.getTime();

        Overlay overlay = ec.GetOverlayComponent ();
        if (ec.pm.sm.GetNumCurrentResearch () < 1)
        {
            m_stateMachine.nextState = STATE_IDLE;
            overlay.SetProgressBarActive (false, TagEnum.progress_bar_university);
        }
        else
        {
            overlay.SetProgressBarActive (true, TagEnum.progress_bar_university);
            overlay.SetProgressBarWorkers (ec);
        }

        TryToEnsureShortestSkill ();

        if (WinMgr.GetInstance ().IsMasteryWinActive ())
        {
            WinMgr.GetInstance().masteryWin.UpdateUI();
        }

        if(rushed || spedUp)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_research"), config.GetDisplayName()));
        }
    }

    /// <summary>
    /// Builds one locked-node info bar whose requirement text is the colored list from
    /// CheckMasterySkillRequirement.
    /// </summary>
    public void GetMasterySkillRequirementDataList(MasterySkillConfig skill, List<InfoBarData> infoBarDataList)
    {
        InfoBarData infoBarData;
        infoBarData = new InfoBarData();
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("mastery_node_lock_win_title");
        infoBarData.spriteId = "icon_action_lock";
        string output = string.Empty;
        CheckMasterySkillRequirement(skill, ref output);
        infoBarData.reqtitle = output;
        infoBarData.title = string.Empty;
        infoBarDataList.Add(infoBarData);
    }

    public List<int> GetCurrentSkillsBeingResearched()
    {
        return ec.pm.sm.GetCurrentSkillsBeingResearched();
    }

    /// <summary>
    /// Sets the cache to null when nothing is running. Otherwise it takes the first unfinished
    /// skill with positive time, then scans for any smaller positive time. If every skill is
    /// finished or overdue, the cache keeps its previous value.
    /// </summary>
    public void TryToEnsureShortestSkill ()
    {
        List<int> skillIDList = ec.pm.sm.GetCurrentSkillsBeingResearched ();
        int resultSize = skillIDList.Count;
        if (resultSize == 0)
        {
            curShortestSkillBeingResearched = null;
            return;
        }

        for (int i = 0; i < resultSize; i++)
        {
            int id = skillIDList[i];
            MasterySkillConfig config = MasterySkillConfig.Get (id);
            if (!m_finishedSkills.Contains (config))
            {
                double timeLeft = GetResearchTimeLeft (config);
                if (timeLeft > 0)
                {
                    curShortestSkillBeingResearched = config;
                    break;
                }
            }
        }

        if (curShortestSkillBeingResearched != null)
        {
            double shortestTimeLeft = GetResearchTimeLeft (curShortestSkillBeingResearched);

            for (int i = 0; i < resultSize; i++)
            {
                // Skips the current pick; a tie with an equal time keeps the earlier choice.
                if (curShortestSkillBeingResearched.id != skillIDList[i])
                {
                    int id = skillIDList [i];
                    MasterySkillConfig config = MasterySkillConfig.Get (id);
                    if (!m_finishedSkills.Contains (config))
                    {
                        double timeLeft = GetResearchTimeLeft (config);
                        if (timeLeft < shortestTimeLeft && timeLeft > 0)
                        {
                            curShortestSkillBeingResearched = config;
                            shortestTimeLeft = timeLeft;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only nextState is saved; research progress itself is kept by sm.
    /// </summary>
    public object GetSaveObject ()
    {
        Dictionary<string, object> saveObject = new Dictionary<string, object>();

        // If the next state is idle or researching, the user is not doing any blocking operation
        saveObject["nextState"] = m_stateMachine.nextState;
       
        return saveObject;
    }

    /// <summary>
    /// Restores the saved state, mapping the string "empty" to idle. The state is forced to
    /// researching when research is running but was saved otherwise, and then the current state is
    /// re-entered so its enter handler runs again.
    /// </summary>
    public void LoadObject (object obj)
    {
        Dictionary<string, object> saveObject = obj as Dictionary<string, object>;
        m_stateMachine.nextState = (string)saveObject["nextState"];
        if (m_stateMachine.nextState == "empty")
        {
            m_stateMachine.nextState = STATE_IDLE;
        }

        if (ec.pm.sm.GetNumCurrentResearch() > 0 && m_stateMachine.nextState != STATE_RESEARCHING)
        {
            Debug.LogError("saved incorrect university state when it should be researching: " + (string)(saveObject["nextState"]));
            m_stateMachine.nextState = STATE_RESEARCHING;
        }
        m_stateMachine.ReenterCurrentState();
    }
        
    /// <summary>
    /// Gives no notification until the first-time tutorial stat is at least 1, and otherwise one
    /// only when some skill still has time left.
    /// </summary>
    public bool HasLocalNotification ()
    {
        if (ec.pm.GetTotalStat (TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1)
        {
            return false;
        }

        return IsResearching ();
    }

    /// <summary>
    /// Builds the research-done notification from the cached shortest skill; it fires after that
    /// skill's remaining seconds.
    /// </summary>
    public LocalNotif GetLocalNotification ()
    {
        string notificationBody = string.Format(Main.GetInstance()
            .miscMessagesMgr.GetWithLoc("notification_research_body"), 
                curShortestSkillBeingResearched.GetDisplayName());

        string titleText = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");

        return LocalNotificationFactory.Instance.CreateNotification(titleText, notificationBody, GetResearchTimeLeft (curShortestSkillBeingResearched));
    }

    public void ForceReenterCurrentState ()
    {
        m_stateMachine.ReenterCurrentState();
    }

    /// <summary>
    /// Passes the chosen consumables to sm, which calls onComplete when it is done.
    /// </summary>
    public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, MasterySkillConfig skill, Action onComplete)
    {
        ec.pm.sm.ApplyUniversitySpeedUp(consumables, skill, onComplete);
    }

    public bool IsSpeedUpInFlight(MasterySkillConfig config)
    {
        return ec.pm.sm.IsSpeedUpInFlightMastery(config);
    }
}
