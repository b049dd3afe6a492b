/*
 * Runs the in-battle HUD window: it shows or hides child windows for attack, visit and replay
 * modes, wires the end-battle, next-match, speed and carousel buttons, and animates the
 * quick-victory countdown and the missile-silo scan. Init starts a coroutine that waits for the
 * troop manager, then wires the handlers and initializes the child controllers. OnEnable fills the
 * cost and trophy labels, calls Reset to hide everything, and then calls one Prep method, chosen
 * by the battle manager's game state, to turn back on the windows that mode needs.
 * SignalBattleStart switches the HUD from the pre-battle timer to the running battle and sets the
 * flag that CanLaunchMissile needs. FixedUpdate drives the quick-victory bar and Update drives the
 * scan bar and the missile reticles, each gated by its own flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class BattleWinController : MonoBehaviour
{
    public GameObject endBattleButton;
    public UILabel endBattleLabel;
    public GameObject returnHomeButton;
    public UILabel returnHomeLabel;

    public GameObject defenderLootWin;
    public GameObject damagePercentWin;
    public GameObject deployTroopsWin;
    public GameObject attackerWin;
    public GameObject defenderWin;
    public GameObject battleResultWin;
    public GameObject batleLaunchWin;
    /// <summary>
    /// Visible only in non-friendly multiplayer attacks, and only until SignalBattleStart hides it
    /// when the fight begins.
    /// </summary>
    public GameObject nextMatchButton;

    /// <summary>
    /// Container that ShowBuffs empties and refills with copies of defensiveBuffSlot, one per
    /// defensive buff tag.
    /// </summary>
    public GameObject defensiveBuffs;
    public GameObject defensiveBuffSlot;
    public UILabel nextMatchCostLabel;
    public GameObject battleStartTimerWin;

    public GameObject speedToggleButton;
    public UILabel speedUpLabel;
    public GameObject battleTimeRemainingWin;
    public UILabel battleTimeRemainingLabel;

    public UILabel timeRemainingTitleLabel;

    public Animation quickVictoryAnim;
    public GameObject quickVictoryContainer;
    public UILabel quickVictoryLabel;
    public GameObject quickVictoryStarSprite;
    public GameObject quickVictoryStarBackingContainer;

    public GameObject quickVictoryProgressBarBacking;
    public GameObject quickVictoryProgressBar;
    /// <summary>
    /// ResetQuickVictoryWin looks up all three of these clip names on quickVictoryAnim, so each
    /// must exist on that Animation component.
    /// </summary>
    private const string m_quickVictoryAnimNameWin = "BattleStarEarnedAnim2_QuickVictoryWin";
    private const string m_quickVictoryAnimNameLost = "BattleStarEarnedAnim2_Lost";
    private const string m_quickVictoryAnimNameDanger = "BattleStarEarnedAnim2_Danger";
    /// <summary>
    /// Makes the danger animation start only once per countdown; ResetQuickVictoryWin clears it so
    /// the next battle can play it again.
    /// </summary>
    private bool m_quickVictoryPulse;

    public UILabel timeToBattleTitleLabel;
    public UILabel nextMatchButtonLabel;
    public UILabel defeatLabel;

    public GameObject boostButton;
    public UILabel boostLabel;

    public GameObject coalitionAnimationWin;

    public UISprite[] goodGuyCoalitions;
    public UILabel[] goodGuyCoalitionLevelLabels;
    public UILabel goodGuyNameLabel;
    public UISprite goodGuyFlagSprite;

    public UISprite[] badGuyCoalitions;
    public UILabel[] badGuyCoalitionLevelLabels;
    public UILabel badGuyNameLabel;
    public UISprite badGuyFlagSprite;

    public GameObject playerCarousel;
    public UILabel playerCarouselTitle;
    public UILabel playerCarouselCount;
    public GameObject playerCarouselNext;
    public GameObject playerCarouselBack;
    public GameObject playerCarouselAttack;
    public UISprite playerCarouselNextSprite;
    public UISprite playerCarouselBackSprite;
    public UISprite playerCarouselGradientSprite;
    public UISprite rankSprite;
    public UILabel rankLabel;

    public GameObject playerCarouselOffensiveBuffs;
    public GameObject playerCarouselOffensiveBuffsSlot;
    public GameObject playerCarouselDefensiveBuffs;
    public GameObject playerCarouselDefensiveBuffsSlot;

    public GameObject missileSiloAnimContainer;
    public UIScrollBar missileSiloScanScrollBar;
    public TweenAlpha missileSiloTweenAlpha;

    /// <summary>
    /// While true, Update advances the scan bar every frame; StartMissileScan sets it and Reset
    /// clears it.
    /// </summary>
    private bool m_showMissileScan;
    private bool m_battleStarted; // flag for if the battle has actually begun (after the pre-timer)
    /// <summary>
    /// Scan position on the scroll bar: it starts at 0, counts as finished at 1, and keeps rising
    /// past 1 while the fade runs.
    /// </summary>
    private float m_scanProgress;
    /// <summary>
    /// Seconds of fade elapsed since the scan passed the end of the bar, compared against the alpha
    /// tween's duration.
    /// </summary>
    private float m_scanFadeProgress;
    /// <summary>
    /// Maps each missile cast index to the value the scan must reach before that reticle appears;
    /// entries are removed once shown, so each reticle is shown at most once.
    /// </summary>
    private Dictionary<int, float> m_missileLocationsByIndex;

    /// <summary>
    /// Rating changes from the battle manager; OnEnable shows the entry at
    /// GlobalVars.MAX_STAR_INDEX as the full-conquest reward, so the array must be at least that
    /// long.
    /// </summary>
    public int[] ratingDelts;
    public UILabel defeatValueLabel;
    public UILabel conquorValueLabel;
    public GameObject trophiesWin;
    public UILabel timerLabel;

    /// <summary>
    /// Set only at the end of _Init, after every handler and child controller is set up.
    /// </summary>
    private bool m_isInitialized;
    /// <summary>
    /// Set by Init and, within this class, cleared only by CancelInitializing.
    /// </summary>
    private bool m_isInitializing;
    public bool IsInitialized()
    {
        return m_isInitialized;
    }

    public bool IsInitializing()
    {
        return m_isInitializing;
    }

    public void CancelInitializing()
    {
        m_isInitializing = false;
    }

    /// <summary>
    /// Returns right away; the setup runs as a coroutine hosted by Main's instance, so it spreads
    /// over frames without blocking the caller.
    /// </summary>
    public void Init()
    {
        m_isInitializing = true;
        Main.GetInstance().StartCoroutine(_Init());
    }

    /// <summary>
    /// Gates the quick-victory logic in FixedUpdate; it is turned off when the countdown runs out
    /// or when the first victory is counted.
    /// </summary>
    bool m_showQuickVictory = false;

    /// <summary>
    /// Switches the HUD from the pre-battle countdown to the running fight, and also unlocks the
    /// matchmaker's remaining players now that this opponent is committed.
    /// </summary>
    public void SignalBattleStart()
    {
        using (new ScopeProfiler("BattleWinController.SignalBattleStart", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            using (new ScopeProfiler("UnlockRemainingPlayers"))
            {
                Main.GetInstance().battleMgr.matchmaker.UnlockRemainingPlayers();
            }
            using (new ScopeProfiler("nextMatchButton"))
            {
                nextMatchButton.SetActive(false);
            }
            using (new ScopeProfiler("battleStartTimerWin"))
            {
                battleStartTimerWin.SetActive(false);
            }
            using (new ScopeProfiler("damagePercentWin"))
            {
                damagePercentWin.SetActive(true);
            }

            {
                // The quick-victory bar and star are kept hidden during the first-time user
                // experience.
                m_showQuickVictory = !Main.GetInstance().pm.IsInFTUE();
                quickVictoryContainer.SetActive(m_showQuickVictory);
                quickVictoryStarSprite.SetActive(m_showQuickVictory);
            }

            // The remaining-time window and its starting duration only appear once the local
            // player's age is above 1.
            if (Main.GetInstance().pm.GetAge() > 1)
            {
                using (new ScopeProfiler("battleTimeRemainingWin"))
                {
                    battleTimeRemainingWin.SetActive(true);
                }
                using (new ScopeProfiler("battleTimeRemainingLabel"))
                {
                    battleTimeRemainingLabel.text = UIMarkup.GetTimeString(Main.GetInstance().battleMgr.GetBattleDuration(), false);
                }
            }
        }

        // Together with a finished scan, this is what allows CanLaunchMissile to return true.
        m_battleStarted = true;
    }

    /// <summary>
    /// Does nothing unless the attacker's spell inventory holds an offensive missile;
    /// PrepMissileReticles must already have filled the reticle map, because Update reads it as
    /// soon as the flag is set.
    /// </summary>
    public void StartMissileScan()
    {
        if (Main.GetInstance().battleMgr.GetAttackerModel().GetSpellInventory().ContainsKey(TagEnum.offensive_missile))
        {
            m_scanProgress = 0;
            m_showMissileScan = true;
            missileSiloAnimContainer.SetActive(true);
        }
    }

    public void SetTimeRemainingText(string str)
    {
        battleTimeRemainingLabel.text = str;
    }

    public void SetTimerLabelText(string str)
    {
        timerLabel.text = str;
    }

    /// <summary>
    /// Hides every mode-specific window and clears the scan, battle-start and quick-victory state;
    /// OnEnable calls it before the Prep methods, which then turn back on only what the current
    /// mode uses.
    /// </summary>
    public void Reset()
    {
        nextMatchButton.SetActive(false);
        battleStartTimerWin.SetActive(false);
        damagePercentWin.SetActive(false);
        deployTroopsWin.SetActive(false);
        battleTimeRemainingWin.SetActive(false);
        endBattleButton.SetActive(false);
        defenderWin.SetActive(false);
        attackerWin.SetActive(false);
        returnHomeButton.SetActive(false);
        defensiveBuffs.SetActive(false);
        playerCarousel.SetActive(false);
        coalitionAnimationWin.SetActive(false);
        quickVictoryContainer.SetActive(false);
        quickVictoryStarSprite.SetActive(false);
        missileSiloAnimContainer.SetActive(false);
        m_showMissileScan = false;
        m_battleStarted = false;
        m_scanProgress = 0;
        m_scanFadeProgress = 0;
        m_showQuickVictory = false;

        // The quick-victory animation reset is put off by one frame and runs after the rest of
        // Reset has finished.
        Util.WaitForNextFrame(() =>
        {
            ResetQuickVictoryWin();
        });

        // Localized button and title labels are reapplied on every reset, so their text matches
        // the current localization each time the window opens.
        returnHomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_go_home_label");
        endBattleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_label");
        timeRemainingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
        timeToBattleTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_to_start_label");
        nextMatchButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_next_match_label");
        defeatLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_defeat_label");
    }

    /// <summary>
    /// Runs once per Init and spreads its work over frames, so other systems can finish loading
    /// while the UI stays responsive.
    /// </summary>
    IEnumerator _Init()
    {
        // Don't Start the Coroutine until all of the loading is done
        // You can't await the Init() function, cause that will hold up the UI.
        // All the Init functions should be able to init separately

        while (Main.GetInstance().troopMgr == null)
        {
            // Yields one frame per check until the troop manager exists, because the deploy-troops
            // controller below is initialized with it.
            yield return 0;
        }

        // The attacker's spendable amount of the next-match resource is compared with the price of
        // a new match to choose the label colour.
        PlayerModel pm = Main.GetInstance().battleMgr.GetAttackerModel();
        int nextMatchCost = pm.GetTotalStat(GlobalVars.nextMatchCostKey);

        if (nextMatchCost < pm.GetNextMatchCost())
        {
            nextMatchButtonLabel.text = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_defeat_label");
        }
        else
        {
            nextMatchButtonLabel.text = UIMarkup.white + Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_defeat_label");
        }

        endBattleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_label");
        timeRemainingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
        timeToBattleTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_to_start_label");
        nextMatchButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_next_match_label");
        defeatLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_defeat_label");
        quickVictoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quick_victory");

        // Moves the slot template under this window and deactivates it, keeping it outside the
        // container that ShowBuffs empties, so it stays available as the object to clone.
        Util.Parent(defensiveBuffSlot, gameObject);
        NGUITools.SetActive(defensiveBuffSlot, false);

        // Quick victory stays off until SignalBattleStart turns it on.
        m_showQuickVictory = false;

        // InputHandler components are added here each time _Init runs; the end-battle and
        // return-home buttons both lead to the same end-battle flow.
        InputHandler infoIH = endBattleButton.AddComponent<InputHandler>();
        infoIH.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("end_battle_click");
            EndBattleButtonCallBack();
        };

        InputHandler nextMatchIH = nextMatchButton.AddComponent<InputHandler>();
        nextMatchIH.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("next_match_click");
            NextMatchButtonCallback();
        };

        InputHandler returnIH = returnHomeButton.AddComponent<InputHandler>();
        returnIH.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("next_match_click");
            EndBattleButtonCallBack();
        };

        // Each child window controller is given the manager it reads from; they must be ready
        // before GatherStartingInfo or the Prep methods use them.
        deployTroopsWin.GetComponent<DeployTroopsWinController>().Init(Main.GetInstance().troopMgr);
        damagePercentWin.GetComponent<DamagePercentWinController>().Init(Main.GetInstance().battleMgr);
        attackerWin.GetComponent<AttackerWinController>().Init(Main.GetInstance().battleMgr);
        defenderWin.GetComponent<DefenderWinController>().Init(Main.GetInstance().battleMgr);

        // The result window belongs to WinMgr rather than this prefab; it is whitelisted as newly
        // created so WinMgr keeps it.
        battleResultWin = WinMgr.GetInstance().battleResultWin;
        battleResultWin.GetComponent<BattleResultWinController>().Init(Main.GetInstance().battleMgr);
        WinMgr.GetInstance().WhitelistNewlyCreatedWindow(battleResultWin);

        // Each click doubles the global time scale until it reaches GlobalVars.MAX_SPEEDUP_SCALE,
        // and the next click resets it to 1; with a maximum of 4 the cycle is 1, 2, 4, 1, and the
        // label reads like "2[x]".
        InputHandler handler = speedToggleButton.AddComponent<InputHandler>();
        handler.OnClickAction = () =>
        {
            DBG.AddEventHistory("battle_win_speed_toggle_click");
            // When speed-up is disabled, the click only posts a localized message and the time
            // scale is left unchanged.
            if (!GlobalVars.FIGHT_SPEEDUP_ENABLED)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_unsupported_speedup"));
            }
            else if (Time.timeScale >= GlobalVars.MAX_SPEEDUP_SCALE)
            {
                Time.timeScale = 1.0f;
                speedUpLabel.text = Time.timeScale.ToString() + "[x]";
            }
            else
            {
                Time.timeScale *= 2.0f;
                speedUpLabel.text = Time.timeScale.ToString() + "[x]";
            }
        };

        // Hides the speed label entirely when speed-up is disabled, although the button still
        // catches clicks.
        if (!GlobalVars.FIGHT_SPEEDUP_ENABLED)
            speedUpLabel.gameObject.SetActive(false);

        // The carousel's next arrow visits the next base in the same world-war alliance as the
        // current defender.
        UIEventListener.Get(playerCarouselNext).onClick = go =>
            {
                // During a world-war transition, or outside the planning and battle days, the
                // carousel cannot navigate, so the click falls back to the end-battle flow.
                if (Main.GetInstance().worldWarMgr.InTransition())
                {
                    EndBattleButtonCallBack();
                    return;
                }
                if (!(Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY || Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY))
                {
                    EndBattleButtonCallBack();
                    return;
                }

                // The loading window goes up at once, and the next visit starts after a two-second
                // wait.
                WinMgr.GetInstance().SetLoadingWinActive(true);
                Util.WaitSeconds(2.0f, () =>
                {
                    PlayerID next = null;
                    PlayerModel dm = Main.GetInstance().battleMgr.GetDefenderModel();
                    // The defender is first looked up in the good alliance list; if not found
                    // there, it is treated as a bad-alliance member.
                    int goodIndex = Main.GetInstance().worldWarMgr.GetIndexOfGoodAllianceMember(dm.GetPlayerID().id);
                    bool foundGood = goodIndex > -1;
                    if (foundGood)
                    {
                        next = Main.GetInstance().worldWarMgr.GetNextGoodMember(dm.GetPlayerID().id);
                    }
                    else
                    {
                        next = Main.GetInstance().worldWarMgr.GetNextBadMember(dm.GetPlayerID().id);
                    }

                    Main.GetInstance().StartPlayerVisit(next, true);
                });
            };

        // Mirror of the next arrow: same guards, same delay, but it steps to the previous member
        // of the defender's alliance.
        UIEventListener.Get(playerCarouselBack).onClick = go =>
            {
                if (Main.GetInstance().worldWarMgr.InTransition())
                {
                    EndBattleButtonCallBack();
                    return;
                }

                if (!(Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY || Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY))
                {
                    EndBattleButtonCallBack();
                    return;
                }

                WinMgr.GetInstance().SetLoadingWinActive(true);
                Util.WaitSeconds(2.0f, () =>
                {
                    PlayerID next = null;
                    PlayerModel dm = Main.GetInstance().battleMgr.GetDefenderModel();
                    int goodIndex = Main.GetInstance().worldWarMgr.GetIndexOfGoodAllianceMember(dm.GetPlayerID().id);
                    bool foundGood = goodIndex > -1;
                    if (foundGood)
                    {
                        next = Main.GetInstance().worldWarMgr.GetPreviousGoodMember(dm.GetPlayerID().id);
                    }
                    else
                    {
                        next = Main.GetInstance().worldWarMgr.GetPreviousBadMember(dm.GetPlayerID().id);
                    }

                    Main.GetInstance().StartPlayerVisit(next, true);

                });
            };

        // Marks setup complete; it is not set if the coroutine stops early.
        m_isInitialized = true;
    }

    /// <summary>
    /// Registers this window with WinMgr, along with an action that runs the end-battle flow,
    /// before any checks, so the window is registered even when no battle is configured.
    /// </summary>
    public void OnEnable()
    {
        Action callback = () =>
        {
            DBG.AddEventHistory("end_battle_click");
            EndBattleButtonCallBack();
        };

        WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, callback);

        // Without a battle manager or battle config, only the registration above happens and the
        // HUD is left as it was.
        if (Main.GetInstance().battleMgr == null || !Main.GetInstance().battleMgr.HasBattleConfig())
        {
            return;
        }

        // Shows the current time scale, which may still be sped up from a previous battle.
        speedUpLabel.text = Time.timeScale + "[x]";

        PlayerModel pm = Main.GetInstance().battleMgr.GetAttackerModel();
        int nextMatchCost = pm.GetTotalStat(GlobalVars.nextMatchCostKey);

        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        // The price is wrapped in error-colour markup when the attacker holds less of the resource
        // than a next match costs; the resource icon is appended in both cases.
        if (nextMatchCost < pm.GetNextMatchCost())
        {
            builder.Append(UIMarkup.errorColor);
            builder.Append(NumericFormatter.ToDelimitedString(pm.GetNextMatchCost()));
            builder.Append(UIMarkup.endMarkup);
        }
        else
        {
            builder.Append(NumericFormatter.ToDelimitedString(pm.GetNextMatchCost()));
        }

        builder.Append(UIMarkup.GetResourceTextIcon(GlobalVars.nextMatchCostKey));

        nextMatchCostLabel.text = builder.ToString();

        // Each time the window opens, the end button returns to its red "end battle" style.
        SetEndBattleButtonGreen(false);

        if (Main.GetInstance().pm.GetAge() > 1)
        {
            battleTimeRemainingWin.SetActive(true);
        }

        // Trophy gains and losses are shown only for ranked multiplayer attacks; every other mode
        // blanks both labels and hides the window.
        if (Main.GetInstance().battleMgr.GetGameState() == Main.GamePlayState.Attack_Multi_Player)
        {
            trophiesWin.SetActive(true);

            // The array is cached on the field as well as read here, since the full-conquest value
            // is taken from it by index.
            this.ratingDelts = Main.GetInstance().battleMgr.GetRatingDeltas();

            int defeatValue = Main.GetInstance().battleMgr.GetLossRatingDelta();
            if (ratingDelts != null && ratingDelts.Length > 0)
            {

                conquorValueLabel.text = ratingDelts[GlobalVars.MAX_STAR_INDEX].ToString();

                // The shown loss is limited so the rating cannot drop below
                // GlobalVars.PLAYER_STARTING_TROPHIES. Example with a floor of 1000: a rating of
                // 990 shows 0; a rating of 1010 with a loss of 25 would land at 985, so the loss
                // shown is 10.
                if (Main.GetInstance().psm.rating < GlobalVars.PLAYER_STARTING_TROPHIES)
                {
                    defeatValue = 0;
                }
                else if (Main.GetInstance().psm.rating - defeatValue < GlobalVars.PLAYER_STARTING_TROPHIES)
                {
                    defeatValue = (int)Main.GetInstance().psm.rating - GlobalVars.PLAYER_STARTING_TROPHIES;
                }
                defeatValueLabel.text = UIMarkup.errorColor + "-" + defeatValue.ToString();

            }
        }
        else
        {
            conquorValueLabel.text = string.Empty;
            defeatValueLabel.text = string.Empty;
            trophiesWin.SetActive(false);
        }

        // Reset has to run after the trophy setup and before the Prep calls: it leaves trophiesWin
        // alone but hides the windows that the Prep methods then turn back on.
        Reset();

        // Friendly battles use the multiplayer layout, and PrepMultiPlayerBattle hides the
        // next-match button for them; modes other than these three get no Prep call and stay as
        // Reset left them.
        if (Main.GetInstance().battleMgr.GetGameState() == Main.GamePlayState.Attack_Multi_Player ||
            Main.GetInstance().battleMgr.GetGameState() == Main.GamePlayState.Attack_Friendly_Battle)
        {
            PrepMultiPlayerBattle();
        }
        else if (Main.GetInstance().battleMgr.GetGameState() == Main.GamePlayState.Attack_Single_Player)
        {
            PrepSinglePlayerBattle();
        }
        else if (Main.GetInstance().battleMgr.GetGameState() == Main.GamePlayState.Visit)
        {
            PrepVisit();
        }
    }

    /// <summary>
    /// Undoes the registration made in OnEnable, so WinMgr no longer tracks this window while it is
    /// hidden.
    /// </summary>
    private void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
    }

    /// <summary>
    /// Tells the attacker and defender windows to record their starting values, which they use
    /// later in the battle.
    /// </summary>
    public void GatherStartingInfo()
    {
        attackerWin.GetComponent<AttackerWinController>().GatherStartingInfo();
        defenderWin.GetComponent<DefenderWinController>().GatherStartingInfo();
    }

    /// <summary>
    /// In replays and visits there is nothing to confirm, so it goes straight home; in attacks it
    /// asks for confirmation with a yes/no popup whose wording depends on the battle's progress.
    /// </summary>
    void EndBattleButtonCallBack()
    {
        if (Main.GetInstance().IsInReplay() || Main.GetInstance().IsVisiting())
        {
            Main.GetInstance().GoHomeFromBattle();

        }
        else
        {
            // The title starts as the surrender text and becomes the victory text once at least
            // one victory has been counted.
            int victories = Main.GetInstance().battleMgr.GetVictoryCount();

            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_surrender");
            string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_surrender_body");


            if (victories > 0)
            {
                title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_victory");
                message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_victory_body");
            }

            // This check runs last, so it overrides both texts above: when the battle is no longer
            // raging, or in single player, the popup uses the end-battle text filled with the
            // local player's unescaped name.
            if (!Main.GetInstance().battleMgr.IsBattleRaging() || Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Single_Player)
            {
                title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_end_battle");
                message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_battle_end_battle_body"), Util.TotallyUnEscape(Main.GetInstance().pm.GetPlayerID().name));

            }

            // A funnel event is logged when the popup opens; a raging battle is reported as
            // "end_battle" and any other case as "surrender".
            if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Multi_Player)
            {
                int playerID = Main.GetInstance().battleMgr.GetDefenderModel().id.id;
                bool worldWar = Main.GetInstance().battleMgr.IsWorldWar();
                Analytics.Platform.BattleFunnelPvpEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle" : "surrender", playerID, worldWar);
            }
            else if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Single_Player)
            {
                Analytics.Platform.BattleFunnelPveEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle" : "surrender");
            }

            // Yes marks the battle as ended and then either leaves at once or finishes the battle;
            // No only logs the matching analytics event.
            WinMgr.GetInstance().ShowYesNoPopup(title, message,
            //Yes Pressed
            delegate ()
            {
                {
                    // The battle is marked as ended before any branching, so both exit paths below
                    // see it as over.
                    Main.GetInstance().battleMgr.MarkBattleEnd();
                }

                {

                    if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Multi_Player)
                    {
                        int playerID = Main.GetInstance().battleMgr.GetDefenderModel().id.id;
                        bool worldWar = Main.GetInstance().battleMgr.IsWorldWar();

                        Analytics.Platform.BattleFunnelPvpEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle_yes" : "surrender_yes", playerID, worldWar);
                    }
                    else if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Single_Player)
                    {
                        Analytics.Platform.BattleFunnelPveEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle_yes" : "surrender_yes");
                    }

                    /*
                     * If the match hasn't actually started yet we should go to back now. the server will still
                     * apply the appropriate trophies appropriately, Loot should be something like 1% because we still were 
                     * auto damaged some sort of % by this point so its still fair
                     */

                    if (!Main.GetInstance().battleMgr.DidPlayerStartAttack() ||
                       (!Main.GetInstance().battleMgr.IsBattleRaging() &&
                        !Main.GetInstance().battleMgr.ShouldGoToBattleVictoryScreen()))
                    {
                        // This early exit is taken when the attack never started, or when the
                        // battle is no longer raging and the battle manager says not to go to the
                        // victory screen. It tracks the load time home, notifies the rails
                        // manager, and clears this battle's challenge entry, then returns home
                        // without FinishBattle.
                        bool isBeingAttackedByChallenge = Main.GetInstance().battleMgr.GetPlayerBeingAttackedStatusModel() != null;
                        Main.GetInstance().StartTrackingLoadTime("return_home", isBeingAttackedByChallenge, false);

                        RailsMgr.Instance.OnFinishBattle();
                        RailsMgr.Instance.OnFinishBattleEndRail();

                        ChallengeMessage message2 = Main.GetInstance().battleMgr.GetBattleConfig().challengeMessage;
                        if (message2 != null)
                        {
                            message2.isUpdating = false;
                            Main.GetInstance().pm.ClearChallengeAttacked(message2.GetMessage().id);
                            message2.UpdateAttackedStatusUi();
                        }

                        Main.GetInstance().GoHomeFromBattle();
                        return;
                    }

                    // Otherwise the global completion flag is set before FinishBattle(true), so
                    // code that runs during completion can see it.
                    GlobalVars.isInBattleCompletion = true;
                    Main.GetInstance().battleMgr.FinishBattle(true);
                }
            },

            //NO Pressed
            delegate ()
            {
                // Declining only records a "no" funnel event; the battle continues unchanged.
                if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Multi_Player)
                {
                    int playerID = Main.GetInstance().battleMgr.GetDefenderModel().id.id;
                    bool worldWar = Main.GetInstance().battleMgr.IsWorldWar();

                    Analytics.Platform.BattleFunnelPvpEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle_no" : "surrender_no", playerID, worldWar);
                }
                else if (Main.GetInstance().battleMgr.GetBattleState() == Main.GamePlayState.Attack_Single_Player)
                {
                    Analytics.Platform.BattleFunnelPveEvent(Main.GetInstance().battleMgr.IsBattleRaging() ? "end_battle_no" : "surrender_no");
                }
            }


                );
        }
    }




    /// <summary>
    /// Ignores clicks while a search is already running, because FindNextMatch sets the global
    /// flag.
    /// </summary>
    void NextMatchButtonCallback()
    {
        if (!GlobalVars.inFindingNextMatch)
        {

            PlayerModel pm = Main.GetInstance().battleMgr.GetAttackerModel();
            int nextMatchCost = pm.GetTotalStat(GlobalVars.nextMatchCostKey);

            // When the player is short, a buy popup asks for just the missing amount, and the
            // search starts from its callback. Example: cost 500 with 320 held asks for 180.
            if (nextMatchCost < pm.GetNextMatchCost())
            {

                WinMgr.GetInstance().ShowResourceBuyPopup(pm.GetNextMatchCost() - nextMatchCost, GlobalVars.nextMatchCostKey, "battle", "find_match", 0,
                delegate ()
                {
                    FindNextMatch();
                }
                    );
            }
            else
            {
                FindNextMatch();
            }
        }
    }

    /// <summary>
    /// Sets the in-progress flag first so repeated clicks are ignored, then starts load-time
    /// tracking, logs the funnel event with the current defender's id, and asks the matchmaker for
    /// a new opponent.
    /// </summary>
    void FindNextMatch()
    {
        GlobalVars.inFindingNextMatch = true;
        Main.GetInstance().StartTrackingLoadTime("next_match", true, true);
        Analytics.Platform.BattleFunnelPvpEvent("next_match", Main.GetInstance().battleMgr.GetDefenderModel().id.id, false);
        Main.GetInstance().battleMgr.matchmaker.FindNextMatch();
    }

    /// <summary>
    /// Runs only while quick victory is active, updating the bar from time elapsed and stopping at
    /// the first victory or when the time runs out.
    /// </summary>
    void FixedUpdate()
    {
        if (m_showQuickVictory)
        {
            int quickVictoryBonus = Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.QUICK_VICTORY_BONUS);
            // The window length is the base quick-victory time plus the attacker's bonus stat.
            // Example: a base of 60 and a bonus of 15 give 75 seconds.
            float duration = (float)(GlobalVars.QUICK_VICTORY_TIME + quickVictoryBonus);
            float prgoress = duration - Main.GetInstance().battleMgr.GetTimeElapsedSinceBattleStarted();
            // Only the upper end is clamped, so the bar stays full when elapsed time is not yet
            // positive. Example: 70 of 75 seconds elapsed leaves 5, and the bar shows about 0.067.
            float progressPerc = Mathf.Min(1f, prgoress / duration);

            quickVictoryProgressBar.GetComponent<UIProgressBar>().value = progressPerc;

            // Once fewer than 10 seconds remain, the danger animation starts a single time,
            // guarded by m_quickVictoryPulse.
            if (prgoress < 10 && !m_quickVictoryPulse)
            {
                m_quickVictoryPulse = true;
                quickVictoryAnim.enabled = true;
                quickVictoryAnim.Play(m_quickVictoryAnimNameDanger);
            }

            // When the time is used up, the lost animation plays and the countdown stops, so it
            // plays only once.
            if (progressPerc <= 0f)
            {
                quickVictoryAnim.enabled = true;
                quickVictoryAnim.Play(m_quickVictoryAnimNameLost);
                m_showQuickVictory = false;
            }

            // The first counted victory stops the countdown, leaving the bar where it was.
            if (Main.GetInstance().battleMgr.GetVictoryCount() > 0)
            {
                m_showQuickVictory = false;
            }
        }
    }

    /// <summary>
    /// Advances the missile-silo scan; the scroll bar moves at GlobalVars.MissileScanSpeed per
    /// second, so a speed of 0.5 reaches the end in two seconds.
    /// </summary>
    public void Update()
    {
        if (m_showMissileScan)
        {

            // The bar is set to the raw progress, even once it goes past 1.
            m_scanProgress += Time.deltaTime * GlobalVars.MissileScanSpeed;
            missileSiloScanScrollBar.value = m_scanProgress;

            // show any missile reticles that should appear
            List<float> reticlesShown = new List<float>();
            // A reticle is shown once the scan passes its stored position, or as soon as the scan
            // has passed the end of the bar, so every pending reticle is shown by then.
            foreach (KeyValuePair<int, float> entry in m_missileLocationsByIndex)
            {
                // show the reticle if the scan has made it past its location
                if (m_scanProgress >= entry.Value || m_scanProgress > 1)
                {
                    SpellMgr.instance.ShowOffensiveMissileReticle(entry.Key);
                    reticlesShown.Add(entry.Key);
                }
            }

            // remove shown reticles from the pending dictionary
            foreach (int i in reticlesShown)
            {
                // Removal happens after the loop, because the dictionary cannot be changed while
                // it is being enumerated.
                m_missileLocationsByIndex.Remove(i);
            }

            // if the scanner is past the end of the bar by a second, run the fade tween, then end it all
            if (m_scanProgress > 1f)
            {
                // Past the end of the bar, the alpha tween fades the silo display, and time is
                // counted until the tween's duration has gone by.
                m_scanFadeProgress += Time.deltaTime;
                missileSiloTweenAlpha.enabled = true;

                // Once the fade has run its full duration, the container is hidden and the tween
                // is disabled and rewound, so a later scan starts fully visible.
                if (m_scanFadeProgress > missileSiloTweenAlpha.duration)
                {
                    missileSiloAnimContainer.SetActive(false);
                    missileSiloTweenAlpha.enabled = false;
                    missileSiloTweenAlpha.ResetToBeginning();
                }
            }
        }
    }

    /// <summary>
    /// Builds the reticle map only when the attacker owns an offensive missile. Each cast location
    /// from SpellMgr is converted from iso to screen space, and its x value becomes the scan
    /// threshold for that index.
    /// </summary>
    public void PrepMissileReticles()
    {
        if (Main.GetInstance().battleMgr.GetAttackerModel().GetSpellInventory().ContainsKey(TagEnum.offensive_missile))
        {
            // register the missile locations with the battle win
            if (m_missileLocationsByIndex == null)
            {
                // The map is created on first use and cleared on later calls, so entries from an
                // earlier battle do not carry over.
                m_missileLocationsByIndex = new Dictionary<int, float>();
            }
            else
            {
                m_missileLocationsByIndex.Clear();
            }

            List<Vector3> missileLocations = SpellMgr.instance.GetMissileCastLocations();
            for (int i = 0; i < missileLocations.Count; ++i)
            {
                // Indices match SpellMgr's list order, which is the index later passed to
                // ShowOffensiveMissileReticle.
                m_missileLocationsByIndex.Add(i, IsoTransform.iso2Screen(missileLocations[i]).x);
            }
        }
    }

    /// <summary>
    /// Missiles can launch only after the scan has reached the end of its bar and SignalBattleStart
    /// has run.
    /// </summary>
    public bool CanLaunchMissile()
    {
        return m_scanProgress >= 1f && m_battleStarted;
    }

    //End Battle -> Retreat Style message
    public void SetEndBattleButtonGreen(bool state)
    {
        // Green turns the button into a leave-battle action with matching sprites; red restores
        // the end-battle look and label.
        if (state)
        {
            endBattleButton.transform.Find("Background").GetComponent<UISprite>().spriteName = "ButtonGreen";
            endBattleButton.GetComponent<UIButton>().normalSprite = "ButtonGreen";
            endBattleButton.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
            // In world war, except in friendly battles, the green button leads back to the war map
            // rather than home.
            if (Main.GetInstance().battleMgr.IsWorldWar() && !Main.GetInstance().IsInFriendlyBattle())
            {
                endBattleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_battlewin_war_map");
            }
            else
            {
                endBattleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_go_home_label");
            }
        }
        else
        {
            endBattleButton.transform.Find("Background").GetComponent<UISprite>().spriteName = "ButtonRed";
            endBattleButton.GetComponent<UIButton>().normalSprite = "ButtonRed";
            endBattleButton.GetComponent<UIButton>().pressedSprite = "ButtonRedDOWN";
            endBattleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_label");
        }
    }

    /// <summary>
    /// Sets up the multiplayer attack layout after Reset: timer, attacker, loot, deploy and
    /// end-battle windows, plus the next-match button unless this is a friendly battle.
    /// </summary>
    public void PrepMultiPlayerBattle()
    {
        trophiesWin.SetActive(true);
        nextMatchButton.SetActive(!Main.GetInstance().IsInFriendlyBattle());
        battleStartTimerWin.SetActive(true);
        attackerWin.SetActive(true);
        base.gameObject.transform.Find("botGradient").gameObject.SetActive(true);
        returnHomeButton.SetActive(false);
        endBattleButton.SetActive(true);
        defenderLootWin.SetActive(true);
        deployTroopsWin.SetActive(true);
        defenderWin.GetComponent<DefenderWinController>().availableLootLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_available_loot_label");

        // Coalition panels are filled only when Main says coalitions apply: the attacker's
        // offensive ones on the good side and the defender's defensive ones on the bad side, then
        // the intro animation restarts.
        if (Main.GetInstance().ShouldApplyCoalitions())
        {
            ClearAndAssignCoalitionInfo(Main.GetInstance().battleMgr.GetAttackerModel().id, goodGuyCoalitions, goodGuyCoalitionLevelLabels, goodGuyNameLabel);
            ClearAndAssignCoalitionInfo(Main.GetInstance().battleMgr.GetDefenderModel().id, badGuyCoalitions, badGuyCoalitionLevelLabels, badGuyNameLabel, true);
            ResetPlayCoalitionAnimation();
        }

        ShowBuffs();
    }

    /// <summary>
    /// Like the multiplayer layout but without trophies or next match; the rails manager can hide
    /// the end-battle button.
    /// </summary>
    public void PrepSinglePlayerBattle()
    {
        trophiesWin.SetActive(false);
        nextMatchButton.SetActive(false);
        battleStartTimerWin.SetActive(true);
        attackerWin.SetActive(true);
        base.gameObject.transform.Find("botGradient").gameObject.SetActive(true);
        returnHomeButton.SetActive(false);
        defenderLootWin.SetActive(true);
        deployTroopsWin.SetActive(true);
        defenderWin.GetComponent<DefenderWinController>().availableLootLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_available_loot_label");
        endBattleButton.SetActive(!RailsMgr.Instance.NoEndBattle());
    }

    /// <summary>
    /// Visit layout: the defender window stays visible, the attack controls are hidden, and only a
    /// return-home button remains.
    /// </summary>
    public void PrepVisit()
    {
        // Starting info is gathered before the window is shown, so it opens with current values.
        defenderWin.GetComponent<DefenderWinController>().GatherStartingInfo();
        defenderWin.SetActive(true);
        // On a world-war battle day the loot window shows the war-loot text; on other visits the
        // loot window is hidden and the defender's buffs are shown instead.
        if (Main.GetInstance().battleMgr.IsWorldWar() && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
        {
            defenderLootWin.SetActive(true);
            defenderWin.GetComponent<DefenderWinController>().availableLootLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_war_loot_reward");
        }
        else
        {
            defenderLootWin.SetActive(false);
            ShowBuffs();
        }

        base.gameObject.transform.Find("botGradient").gameObject.SetActive(false);
        returnHomeButton.SetActive(true);
        trophiesWin.SetActive(false);
        nextMatchButton.SetActive(false);
        battleStartTimerWin.SetActive(false);
        attackerWin.SetActive(false);
        endBattleButton.SetActive(false);

        BattleMgr b = Main.GetInstance().battleMgr;
        WorldWarMgr w = Main.GetInstance().worldWarMgr;
        // Outside world war, only the return-home label is set; the carousel stays hidden as Reset
        // left it.
        if (b.IsWorldWar())
        {
            int goodIndex = w.GetIndexOfGoodAllianceMember(b.GetDefenderModel().GetPlayerID().id);
            int badIndex = w.GetIndexOfBadAllianceMember(b.GetDefenderModel().GetPlayerID().id);
            bool foundGood = goodIndex > -1;

            // The carousel appears only if the defender is in one of the two alliance lists;
            // otherwise it is hidden, though the label still points to the war map.
            if (goodIndex > -1 || badIndex > -1)
            {
                playerCarousel.SetActive(true);
                UpdateCarouselCoalitionBuffs();
                if (foundGood)
                {
                    if (b.GetDefenderModel().GetPlayerID().id == Main.GetInstance().pm.GetPlayerID().id)
                    {
                        playerCarouselTitle.text = UIMarkup.playerColor + Util.UnicodeUnEscape(b.GetDefenderModel().GetPlayerID().name) + UIMarkup.endMarkup;
                    }
                    else
                    {
                        playerCarouselTitle.text = Util.UnicodeUnEscape(b.GetDefenderModel().GetPlayerID().name);
                    }

                    // Ranks are shown 1-based, so index 0 displays as "1".
                    rankLabel.text = (goodIndex + 1).ToString();

                    // Your own base gets a white title wrapped in player-colour markup; other
                    // good-alliance members get a light blue title.
                    if (b.GetDefenderModel().GetPlayerID().id == Main.GetInstance().pm.GetPlayerID().id)
                    {
                        playerCarouselTitle.color = Color.white;
                    }
                    else
                    {
                        playerCarouselTitle.color = new Color(.5f, .73f, 1.0f);
                    }
                    // Good-alliance members get the blue colour scheme and blue navigation
                    // sprites; the bad-alliance branch below uses red.
                    playerCarouselGradientSprite.color = new Color(0.12f, 0.50f, 1.0f, 0.5f);
                    rankSprite.color = new Color(.5f, .75f, 1.0f);
                    playerCarouselBackSprite.spriteName = "ww_nav_blue";
                    playerCarouselNextSprite.spriteName = "ww_nav_blue";
                }
                else
                {
                    // Bad-alliance titles are unescaped like the others but never get the
                    // player-colour markup.
                    playerCarouselTitle.text = Util.UnicodeUnEscape(b.GetDefenderModel().GetPlayerID().name);
                    rankLabel.text = (badIndex + 1).ToString();

                    playerCarouselTitle.color = new Color(1f, .37f, .25f);
                    playerCarouselGradientSprite.color = new Color(.75f, .12f, .12f, .5f);
                    rankSprite.color = new Color(1f, .5f, .5f);
                    playerCarouselBackSprite.spriteName = "ww_nav_red";
                    playerCarouselNextSprite.spriteName = "ww_nav_red";
                }
            }
            else
            {
                playerCarousel.SetActive(false);
            }
            returnHomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_battlewin_war_map");
        }
        else
        {
            returnHomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_end_button_go_home_label");
        }
    }


    /// <summary>
    /// Sets the name label, then, if the player has world-war dot data, resets every slot to its
    /// empty attack or defense sprite, hides all level labels, and fills slots in order from the
    /// player's coalitions.
    /// </summary>
    void ClearAndAssignCoalitionInfo(PlayerID playerID, UISprite[] coalitionSprites, UILabel[] coalitionLevelLabels, UILabel nameLabel, bool isDefensive = false)
    {
        nameLabel.text = playerID.name;

        // Without dot data only the name changes, and the slots keep whatever they showed before.
        WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot(playerID.id);
        if (dot != null)
        {
            List<TagEnum> coalitions = dot.GetOffensiveCoalitions();
            if (isDefensive)
                coalitions = dot.GetDefensiveCoalitions();

            string spriteName;
            // The empty sprite depends on the side: defense for the defender, attack for the
            // attacker.
            foreach (UISprite sprite in coalitionSprites)
            {

                if (isDefensive)
                {
                    spriteName = "buff_coalition_empty_defense";
                    sprite.SetUISpriteNameUsingXmlId(spriteName);
                }
                else
                {
                    spriteName = "buff_coalition_empty_attack";
                    sprite.SetUISpriteNameUsingXmlId(spriteName);
                }
            }

            foreach (UILabel label in coalitionLevelLabels)
            {
                label.text = string.Empty;
                label.gameObject.SetActive(false);
            }

            int i = 0;
            // Coalitions beyond the number of sprite slots are skipped; the level label array must
            // be at least as long as the sprite array, because it is read at the same index.
            foreach (TagEnum tag in coalitions)
            {
                if (i < coalitionSprites.Length)
                {
                    UISprite s = coalitionSprites[i];
                    spriteName = "buff_" + Tag.GetStringFromTag(tag);
                    s.SetUISpriteNameUsingXmlId(spriteName);
                    WinMgr.MakePixelPerfectTimesPercent(s);

                    int level = dot.GetActiveCoalitionLevel(tag);
                    coalitionLevelLabels[i].text = level.ToString();
                    coalitionLevelLabels[i].gameObject.SetActive(true);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the defender's buff row from scratch each time it is called, then shifts the loot
    /// window depending on whether any buffs were added.
    /// </summary>
    public void ShowBuffs()
    {
        defensiveBuffs.SetActive(true);
        // Old slot copies are cleared first, so calling this again does not stack duplicates.
        Util.DestroyChildren(defensiveBuffs, false, 0);
        List<TagEnum> defenseBuffTags = new List<TagEnum>();
        // Each entity tagged as a defense blessing adds its entity id as one buff tag.
        foreach (EntityController ec in Main.GetInstance().tagQuery.Get(TagEnum.defense_blessing))
        {
            defenseBuffTags.Add(ec.entityId);
        }

        // Defensive coalitions are added only on world-war battle day when coalitions apply.
        if (Main.GetInstance().ShouldApplyCoalitions() && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
        {
            PlayerModel pm = Main.GetInstance().battleMgr.GetDefenderModel();
            WorldWarDotData wd = Main.GetInstance().worldWarMgr.GetDot(pm.GetPlayerID().id);
            defenseBuffTags.AddRange(wd.GetDefensiveCoalitions());
        }

        int i = 0;
        foreach (TagEnum tag in defenseBuffTags)
        {
            // Each tag gets a clone of the slot template, whose sprite is named "buff_" plus the
            // tag's string and then sized pixel-perfect.
            GameObject slotGO = NGUITools.AddChild(defensiveBuffs, defensiveBuffSlot);

            string spriteName = "buff_" + Tag.GetStringFromTag(tag);
            slotGO.GetComponent<UISprite>().SetUISpriteNameUsingXmlId(spriteName);
            slotGO.SetActive(true);
            WinMgr.MakePixelPerfectTimesPercent(slotGO.GetComponent<UISprite>());
            i++;
        }




        // With buffs, the table realigns and the loot window keeps its normal offset; with none,
        // the row is hidden and the loot window's anchor moves to a relative y of 3.
        if (i > 0)
        {
            defensiveBuffs.GetComponent<UITableRightAlign>().repositionNow = true;
            defenderLootWin.GetComponent<UIAnchor>().relativeOffset.y = 0;
        }
        else
        {
            defensiveBuffs.SetActive(false);
            defenderLootWin.GetComponent<UIAnchor>().relativeOffset.y = 3;
        }



    }

    /// <summary>
    /// Shows the coalition window and restarts its animation from its first frame, if the window
    /// has an Animation component.
    /// </summary>
    public void ResetPlayCoalitionAnimation()
    {
        coalitionAnimationWin.SetActive(true);
        Animation anim = coalitionAnimationWin.GetComponent<Animation>();
        if (anim != null)
        {
            // Sampling the clip at time 0 puts the objects back in their starting pose before
            // Play, so a replay does not begin from where the last run ended.
            anim.clip.SampleAnimation(this.coalitionAnimationWin
            .gameObject, 0f);
            anim.Sample();
            anim.Play();
        }
    }

    /// <summary>
    /// Returns the quick-victory display to its pre-battle state, so leftover win, lost or danger
    /// poses do not show at the start of the next battle.
    /// </summary>
    void ResetQuickVictoryWin()
    {
        // All three clips are sampled at time 0 before Stop, to restore the objects each clip
        // animates.
        quickVictoryAnim[m_quickVictoryAnimNameWin].clip.SampleAnimation(quickVictoryAnim.gameObject, 0f);
        quickVictoryAnim[m_quickVictoryAnimNameLost].clip.SampleAnimation(quickVictoryAnim.gameObject, 0f);
        quickVictoryAnim[m_quickVictoryAnimNameDanger].clip.SampleAnimation(quickVictoryAnim.gameObject, 0f);
        quickVictoryAnim.Sample();
        quickVictoryAnim.Stop();

        // quick victroy bar and star are shown on start battle

        quickVictoryProgressBarBacking.SetActive(true);
        quickVictoryStarBackingContainer.SetActive(false);
        // Clearing the pulse flag lets the danger animation play again in the next countdown.
        m_quickVictoryPulse = false;
    }

    /// <summary>
    /// Fills the carousel's offensive and defensive buff rows from the current defender's world-war
    /// dot data.
    /// </summary>
    void UpdateCarouselCoalitionBuffs()
    {
        int pid = Main.GetInstance().battleMgr.GetDefenderModel().id.id;
        WorldWarDotData wwdd = Main.GetInstance().worldWarMgr.GetDot(pid);

        // Both rows are hidden first, so a defender without dot data shows no buffs left over from
        // the previous visit.
        playerCarouselOffensiveBuffs.SetActive(false);
        playerCarouselDefensiveBuffs.SetActive(false);


        //Add the offensive and defensive buffs
        if (wwdd != null)
        {
            // WinMgr builds each row from its slot template, using the same coalition levels for
            // both rows.
            List<TagEnum> tags = wwdd.GetOffensiveCoalitions();
            WinMgr.GetInstance().ShowBuffs(playerCarouselOffensiveBuffs, playerCarouselOffensiveBuffsSlot, tags, wwdd.GetActiveCoalitionLevels());

            List<TagEnum> tags2 = wwdd.GetDefensiveCoalitions();
            WinMgr.GetInstance().ShowBuffs(playerCarouselDefensiveBuffs, playerCarouselDefensiveBuffsSlot, tags2, wwdd.GetActiveCoalitionLevels());
        }
    }
}
