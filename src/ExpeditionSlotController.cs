/*
 * Drives one expedition slot card in the expedition window. Init wires every button to a handler
 * and builds the shared colour table. SetPort binds the slot to a port entity and calls
 * RefreshSlot, which fills the config-based text, decides whether the slot is unlocked and then
 * calls UpdateUI. UpdateUI shows the panels for the server state (ACTIVE, EMPTY, COMPLETE,
 * LOADING, FILLED) or the locked panel, while UpdateTimeUI only rewrites countdown and gem-cost
 * text. Some Init, on this or an earlier slot, must run before SetPort because RefreshSlot reads
 * bgColors, and every handler reads m_port, so SetPort must come before any click.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ExpeditionSlotController : MonoBehaviour {
    /// <summary>
    /// Positions of the two rewards in the expedition config's reward list. ShowRewardInfo ignores
    /// any index other than these two.
    /// </summary>
    const int REWARD_ONE_INDEX = 0;
    const int REWARD_TWO_INDEX = 1;
    /// <summary>
    /// Minimum port level for attaching a general, checked by both the add-general and explore
    /// handlers. For example, a level 3 port gets the general-unavailable message.
    /// </summary>
    const int ADD_GENERAL_LEVEL = 4;

    /// <summary>
    /// Tints shared by every slot instance, keyed by slot colour number 0, 1 or 2 and built once by
    /// the first Init. Entry 0 of each list tints the background and info button, and entry 1 tints
    /// the skyline. Any other key makes UpdateSpriteColor throw.
    /// </summary>
    public static Dictionary<int, List<Color>> bgColors = null;

    //top row
    public UILabel titleLabel;

    //middle row
    public UILabel refreshExpirationLabel;
    public UILabel refreshTimerLabel;
    public GameObject refreshButton;
    public UILabel refreshCostLabel;
    public UILabel costLabel;

    //claim row
    public GameObject claimPanel;
    public GameObject claimButton;
    public UILabel outcomeLabel;
    public UILabel claimLabel;

    //rewards row
    public GameObject rewardOneButton;
    public UISprite rewardOneSprite;
    public UILabel rewardOneLabel;
    public GameObject rewardOneInfoPanel;
    public UILabel rewardOneInfoLabel;
    public GameObject rewardTwoButton;
    public UISprite rewardTwoSprite;
    public UILabel rewardTwoLabel;
    public UILabel bonusRewardLabel;
    public GameObject rewardTwoInfoPanel;
    public UILabel rewardTwoInfoLabel;

    //general reward
    public GameObject generalRewardPanel;
    public GameObject addGeneralPanel;
    public GameObject addGeneralButton;
    public UILabel addGeneralLabel;
    public GameObject activeGeneralPanel;
    public GameObject removeGeneralButton;
    public UISprite activeGeneralSprite;
    public UILabel activeGeneralLabel;
    public UILabel bonusChestAddedLabel;
    public GameObject bonusChestInfoPanel;
    public UILabel bonusChestInfoLabel;
    
    //explore button
    public GameObject exploreButton;
    public UILabel exploreLabel;

    //info button
    public GameObject infoButton;
    public UISprite infoButtonSprite;
    
    //finish button
    public GameObject finishWin;
    public GameObject finishButton;
    public UILabel finishLabel, finishCrownLabel;
    public UILabel speedUpLabel;

    //available panel
    public GameObject availableExpedition;

    //unavailable panel
    public GameObject unavailablePanel;
    public UILabel unavailableLabel;
    public GameObject unavailableButton;
    public UILabel unavailableButtonLabel;
    public UILabel expiresInLabel;
    public UILabel expiresTimeLabel;

    //locked panel
    public GameObject lockedSlotPanel;
    public UILabel lockedSlotLabel;
    public GameObject unlockSlotButton;
    public UILabel unlockButtonLabel;

    //loading
    public GameObject loadingSnake;

    /// <summary>
    /// Index of this slot in the server model's expedition list. Every expedition lookup and port
    /// call in this class passes it.
    /// </summary>
    int m_idx;
    AddGeneralWinController m_addGeneral;
    /// <summary>
    /// Set only by RefreshSlot from the port's MISSIONS stat. UpdateUI uses it to choose between
    /// the locked panel and the state panels.
    /// </summary>
    bool m_isUnlocked = false;
    /// <summary>
    /// Port entity this slot belongs to. It is null until SetPort runs.
    /// </summary>
    EntityController m_port;

    public UISprite backgroundSprite;
    public UISprite skylineSprite;
    /// <summary>
    /// Key into bgColors, set by SetSpriteColor. It stays 0 until SetSpriteColor is called.
    /// </summary>
    int slotNum;

    /// <summary>
    /// Fills the fixed localized labels, registers a click handler for each button, and builds
    /// bgColors if no slot has yet. Handlers read m_port only when clicked, so SetPort can come
    /// after Init.
    /// </summary>
    public void Init(int idx, AddGeneralWinController addGeneral) {
        m_addGeneral = addGeneral;
        m_idx = idx;

        addGeneralLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_add_general_label");
        activeGeneralLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_active_label");
        bonusRewardLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_bonus_reward");
        unavailableLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_unavailable_label");
        // The locked text shows the port level this slot index needs, taken from
        // Util.GetPortRequirement.
        lockedSlotLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_locked_label"), Util.GetPortRequirement(m_idx));
        unlockButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_unlock_button_label");
        outcomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_complete_label");
        claimLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_claim_label");
       
        // Both placeholders get empty strings here, because the gem cost is shown separately in
        // finishCrownLabel.
        finishLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_finish_now"), string.Empty, string.Empty);
        speedUpLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");

        // Force-cycles the offered expedition for gems. Like most handlers, it first checks the
        // rails gate and then refuses while a server request for this slot is still pending.
        UIEventListener.Get(refreshButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            DBG.AddEventHistory("expedition_slot_refresh_click");
            if (m_port.CanForceCycleExpedition(m_idx)) {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_title");
                string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_force_cycle_body"), m_port.GetForceCycleCost(m_idx), UIMarkup.gemsIcon);
                // The popup's float argument is one less than the seconds left before the auto
                // refresh; for example, 120 seconds left gives 119.
                WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)m_port.pm.sm.GetExpeditionTimeUntilAutoRefresh(m_idx) - 1, delegate {
                    m_port.DoForceCycleExpedition(m_idx);
                    WinMgr.GetInstance().expeditionWin.UpdateUI();
                });
            } else {
                WinMgr.GetInstance().NotEnoughCrowns();
            }
        };

        // Opens the reward window for the finished expedition and redraws this slot immediately.
        UIEventListener.Get(claimButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            DBG.AddEventHistory("expedition_slot_claim_click");
            WinMgr.GetInstance().ShowExpeditionRewardWin(m_idx, m_port);
            UpdateUI();
        };

        // Opens the general picker only when the player can hold a fort, the port is at
        // ADD_GENERAL_LEVEL or above, and the castle exists, is built and is not upgrading. Each
        // failed check shows its own message, and a missing castle opens the army market instead.
        UIEventListener.Get(addGeneralButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            DBG.AddEventHistory("expedition_slot_add_general_click");

            // Ignored while the expedition reward window is open, so the picker does not open over
            // it.
            if (WinMgr.GetInstance().IsExpeditionRewardActive()) {
                DBG.Log("Waiting for expedition rewards window to close.", DBG.LogSeverity.INFO);
                return;
            }

            if (m_port.pm.GetTotalMaxStat(TagEnum.fort) > 0) {
                if (m_port.GetLevel() >= ADD_GENERAL_LEVEL) {
                    EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.fort);
                    if (castle == null) {
                        WinMgr.GetInstance().marketWin.SetCategory("army");
                        WinMgr.GetInstance().ShowMarket();
                    } else if (!castle.IsConstructed()) {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_castle_constructing"));
                    } else if (castle.IsUpgrading()) {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_castle_upgrading"));
                    } else {
                        // The picker is pointed at this slot before it is shown and redrawn.
                        m_addGeneral.SetExpedition(m_idx);
                        m_addGeneral.gameObject.SetActive(true);
                        m_addGeneral.UpdateUI();
                    }
                } else {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_unavailable"));
                }
            } else {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_castle_unavailable"));
            }
        };

        // Clears the general through the main player model's server model rather than m_port.pm,
        // then redraws only this slot.
        UIEventListener.Get(removeGeneralButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            DBG.AddEventHistory("expedition_remove_general_click");
            Main.GetInstance().pm.sm.RemoveGeneralFromExpedition(m_idx);
            UpdateUI();
        };

        // Starts the expedition after a confirmation popup. Here the port-upgrading check comes
        // before the pending-request check. Citizens are checked twice: too few in total ends with
        // a message, and too few idle offers the worker-finish popup, whose callback runs
        // RefreshSlot again.
        UIEventListener.Get(exploreButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            DBG.AddEventHistory("expedition_slot_start_click");

            if (m_port.IsUpgrading()) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_dock_upgrading_error"));
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            ExpeditionInfo expeditionInfo = m_port.pm.sm.GetExpeditionInfo(m_idx);
            ExpeditionConfig config = ExpeditionConfig.Get(expeditionInfo.id);
            // The required count includes the player's bonuses. RefreshSlot shows this same value
            // in exploreLabel.
            int citizensRequired = config.GetCitizensWithBonus(Main.GetInstance().pm);
            int citizensAvailable = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
            
            // Example: with 10 required and 8 citizens in total, the player gets the not-enough
            // message; with 12 in total but 7 idle, the worker-finish popup opens instead.
            if (Main.GetInstance().citizenManager.GetTotalCitizens() < citizensRequired) {
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("citizens_not_enough"), UIMarkup.buildersIcon));
            } else if (citizensAvailable < citizensRequired) {
                Analytics.GetEvent<DialogEvent>().View("worker_finish_popup", config.id.ToString());
                WinMgr.GetInstance().ShowWorkerFinishPopup(citizensAvailable, citizensRequired, delegate {
                    RefreshSlot();
                });
            } else {
                // Repeats the add-general button's port and castle conditions. The result picks
                // which of three confirmation popups is shown.
                bool showAddGeneral = false;
                if (m_port.GetLevel() >= ADD_GENERAL_LEVEL && m_port.pm.GetTotalMaxStat(TagEnum.fort) > 0) {
                    EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.fort);
                    if (castle != null && castle.IsConstructed() && !castle.IsUpgrading()) {
                        showAddGeneral = true;
                    }
                }

                // If a general is already set, a yes/no popup names that general. If none is set,
                // an OK/other popup offers either Send or Add General.
                if (showAddGeneral) {
                    TagEnum general = m_port.pm.sm.GetExpeditionInfo(m_idx).general;
                    if (general != TagEnum.NULL) {
                        int troopLevel = Main.GetInstance().pm.GetTroopLevel(general);
                        string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_with_general_title");
                        string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_confirmation_with_general_body"), NumericFormatter.ToDelimitedString(config.GetCitizensWithBonus(Main.GetInstance().pm)), UIMarkup.buildersIcon, TroopConfig.GetLevelConfig(general, troopLevel).GetDisplayName());
                        WinMgr.GetInstance().ShowYesNoPopup(title, body, delegate {
                            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_sent"), config.GetDisplayName()));
                            // Every confirm path does the same three steps: start the expedition
                            // on the port, let the window send the boat for this slot, then redraw
                            // the window.
                            m_port.StartExpedition(m_idx);
                            WinMgr.GetInstance().expeditionWin.ShouldSendBoat(m_idx);
                            WinMgr.GetInstance().expeditionWin.UpdateUI();
                        });
                    } else {
                        // The flag goes in as the popup's last argument and also decides, in the
                        // other-button callback, between the unavailable message and opening the
                        // picker.
                        bool portFailedCheck = m_port.GetLevel() < ADD_GENERAL_LEVEL;
                        string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_with_general_title");
                        string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_confirmation_body"), NumericFormatter.ToDelimitedString(config.GetCitizensWithBonus(Main.GetInstance().pm)), UIMarkup.buildersIcon);
                        WinMgr.GetInstance().ShowOkOtherPopup(title, body, delegate {
                            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_sent"), config.GetDisplayName()));
                            m_port.StartExpedition(m_idx);
                            WinMgr.GetInstance().expeditionWin.ShouldSendBoat(m_idx);
                            WinMgr.GetInstance().expeditionWin.UpdateUI();
                        }, Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_send_label"), delegate {
                            if (portFailedCheck) {
                                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_unavailable"));
                            } else {
                                m_addGeneral.SetExpedition(m_idx);
                                m_addGeneral.gameObject.SetActive(true);
                                m_addGeneral.UpdateUI();
                            }
                        }, Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_add_general_label"), portFailedCheck);
                    }
                } else {
                    // Used when no general can be attached, so the body text leaves out the
                    // general.
                    string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_with_general_title");
                    string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_start_confirmation_no_general_body"), NumericFormatter.ToDelimitedString(config.GetCitizensWithBonus(Main.GetInstance().pm)), UIMarkup.buildersIcon);
                    WinMgr.GetInstance().ShowYesNoPopup(title, body, delegate {
                        GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_sent"), config.GetDisplayName()));
                        m_port.StartExpedition(m_idx);
                        WinMgr.GetInstance().expeditionWin.ShouldSendBoat(m_idx);
                        WinMgr.GetInstance().expeditionWin.UpdateUI();
                    });
                }
            }
        };

        // Opens the flavour window for this slot; unlike most handlers, it does not check for a
        // pending request.
        UIEventListener.Get(infoButton).onClick = delegate(GameObject go) { 
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            DBG.AddEventHistory("expedition_slot_info_click");
            WinMgr.GetInstance().expeditionWin.ShowFlavorWin(m_idx); 
        };

        // Both reward buttons call ShowRewardInfo and differ only in the reward index they pass.
        UIEventListener.Get(rewardOneButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            DBG.AddEventHistory("expedition_reward_one_click");
            ShowRewardInfo(REWARD_ONE_INDEX); 
        };

        UIEventListener.Get(rewardTwoButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            DBG.AddEventHistory("expedition_reward_two_click");
            ShowRewardInfo(REWARD_TWO_INDEX); 
        };

        // Finishes an active expedition early; the click is logged before the rails gate. Besides
        // the pending-request check, it waits for any pending speed-up, and a slot with a general
        // must already have general rewards before it can be finished.
        UIEventListener.Get(finishButton).onClick = delegate(GameObject go) {
            DBG.AddEventHistory("expedition_slot_finish_click");

            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            
            if (m_port.pm.sm.IsSpeedUpInFlightExpedition(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
                return;
            }

            ExpeditionInfo expeditionInfo = m_port.pm.sm.GetExpeditionInfo(m_idx);
            if (expeditionInfo != null) {
                if (expeditionInfo.general == TagEnum.NULL || (expeditionInfo.general != TagEnum.NULL && expeditionInfo.generalRewards.Count > 0)) {
                    // With the override on, an active archive and a nonzero gem cost, the speed-up
                    // item window opens instead of a gem purchase. UpdateTimeUI uses the same
                    // three checks to choose the speed-up label.
                    if (GlobalVars.InstantToSpeedUpOverride
                        && Util.HasActiveArchive()
                        && m_port.GetBuyThroughExpeditionCost(m_idx) > 0) {
                        SpeedableTarget speedable = new SpeedableTarget();
                        speedable.expedition = expeditionInfo.id;
                        speedable.Init();
                        // Both callbacks redraw this slot, whichever way the speed-up window
                        // closes.
                        WinMgr.GetInstance().ShowSpeedUpUseWin(speedable, UpdateUI, UpdateUI);
                    } else if (m_port.CanBuyThroughExpedition(m_idx)) {
                        double timeRemaining = m_port.pm.sm.GetExpeditionRemainingTime(m_idx);
                        string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
                        // The gem price comes from converting the remaining seconds with
                        // BuyoutCalculator, the same conversion UpdateTimeUI shows in
                        // finishCrownLabel.
                        string message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), BuyoutCalculator.ConvertTimeToGems(timeRemaining), UIMarkup.gemsIcon);
                        WinMgr.GetInstance().ShowYesNoPopup(title, message, true, (float)timeRemaining - 1, delegate {
                            m_port.DoBuyThroughExpedition(m_idx);
                            WinMgr.GetInstance().expeditionWin.UpdateUI();
                            // After a buy-through, the window's boat state for this slot is reset.
                            WinMgr.GetInstance().expeditionWin.ResetSendBoat(m_idx);
                        });
                    } else {
                        WinMgr.GetInstance().NotEnoughCrowns();
                    }
                } else {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_instant_wait_with_general"));
                }
            }
        };

        // If the port is upgrading, closes open UIs, restores the default zoom and centres the
        // camera on the port, then offers to buy through that upgrade. Otherwise it opens the
        // port's upgrade window.
        UIEventListener.Get(unlockSlotButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            DBG.AddEventHistory("expedition_unlock_slot_click");

            if (m_port.IsUpgrading()) {
                WinMgr.GetInstance().CloseUIs(true, true);
                CameraHelper.OrthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;
                Util.CenterCameraOnIsoPosition(m_port.isobody.position, delegate {
                    // Runs as the camera-centring callback, after the camera has moved to the
                    // port.
                    if (m_port.CanBuyThrough()) {
                        m_port.DoBuyThrough();
                    } else {
                        WinMgr.GetInstance().NotEnoughCrowns();
                    }
                });
            } else {
                WinMgr.GetInstance().ShowUpgradeWin(m_port);
            }
        };

        // Pays gems to reactivate an EMPTY slot. The cost and timer come from the port and server
        // model without this slot's index, while the activation call does pass m_idx.
        UIEventListener.Get(unavailableButton).onClick = delegate(GameObject go) {
            if (!RailsMgr.Instance.ShouldAllowExpeditionWinAction()) {
                return;
            }

            if (m_port.pm.sm.GetExpeditionRequestInFlight(m_idx)) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }

            DBG.AddEventHistory("expedition_unavailable_slot_click");

            if (m_port.CanActivateUnavailableExpedition()) {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_title");
                string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_speedup_unavailable"), m_port.GetUnavailableExpeditionCost(), UIMarkup.gemsIcon);
                WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)m_port.pm.sm.GetUnavailableExpeditionTime() - 1, delegate {
                    m_port.ActivateUnavailableExpeditionSlot(m_idx);
                    WinMgr.GetInstance().expeditionWin.UpdateUI();
                });
            } else {
                WinMgr.GetInstance().NotEnoughCrowns();
            }
        };

        // Built once for all slot instances; later Init calls reuse the existing table.
        if (bgColors == null) {
            bgColors = new Dictionary<int, List<Color>>();

            bgColors.Add(0, new List<Color>()
            {
                new Color(0.86f, 1f, 0.82f, 1f),
                new Color(0.23f, 0.36f, 0.37f, 1f),
            });

            bgColors.Add(1, new List<Color>()
            {
                new Color(1f, 0.82f, 0.82f, 1f),
                new Color(0.23f, 0.25f, 0.37f, 1f),
            });

            bgColors.Add(2, new List<Color>()
            {
                new Color(1f, 0.86f, 0.56f, 1f),
                new Color(0.23f, 0.34f, 0.37f, 1f),
            });
        }
    }

    /// <summary>
    /// Binds the slot to a port and redraws everything through RefreshSlot.
    /// </summary>
    public void SetPort(EntityController port) {
        m_port = port;
        RefreshSlot();
    }
    
    /// <summary>
    /// slot must be 0, 1 or 2, the only keys in bgColors.
    /// </summary>
    public void SetSpriteColor(int slot) {
        slotNum = slot;
        UpdateSpriteColor();
    }

    /// <summary>
    /// Reapplies the slot tints. UpdateUI paints the background grey for locked or missing
    /// expeditions, and the next RefreshSlot that finds an expedition restores the colour through
    /// this method.
    /// </summary>
    public void UpdateSpriteColor() {
        backgroundSprite.color = bgColors[slotNum][0];
        infoButtonSprite.color = bgColors[slotNum][0];
        skylineSprite.color = bgColors[slotNum][1];
    }

    /// <summary>
    /// Returns the controls UpdateUI toggles to their defaults so each state starts clean. The
    /// finish, claim, explore, unavailable, locked and loading pieces are hidden, the general
    /// controls are shown, the reward info popups are closed, and the cost label goes back to y
    /// 235.
    /// </summary>
    public void Reset() {
        finishWin.SetActive(false);
        costLabel.gameObject.transform.localPosition = new Vector3(710, 235, 0);
        claimPanel.SetActive(false);
        exploreButton.SetActive(false);
        unavailablePanel.SetActive(false);
        lockedSlotPanel.SetActive(false);
        removeGeneralButton.SetActive(true);
        availableExpedition.SetActive(true);
        addGeneralButton.SetActive(true);
        addGeneralLabel.gameObject.SetActive(true);
        addGeneralPanel.SetActive(true);
        loadingSnake.SetActive(false);
        skylineSprite.gameObject.SetActive(true);
        rewardOneInfoPanel.SetActive(false);
        rewardTwoInfoPanel.SetActive(false);
        
    }

    public bool IsUnlocked() {
        return m_isUnlocked;
    }

    /// <summary>
    /// Shows the panels for the slot's current state. Order matters: Reset runs first, then the
    /// per-state switch, then the refresh row and the general block, which override the switch. For
    /// example, an ACTIVE slot with a general hides generalRewardPanel in the switch, and the
    /// general block shows it again.
    /// </summary>
    public void UpdateUI() {
        if (m_isUnlocked) {
            Reset();

            ServerModel sm = Main.GetInstance().pm.sm;
            ExpeditionInfo expeditionInfo = sm.GetExpeditionInfo(m_idx);
            if (expeditionInfo != null) {
                switch (expeditionInfo.state) {
                    case "ACTIVE":
                        finishWin.SetActive(true);
                       
                        // Raises the cost label 30 units to make room for the finish controls;
                        // Reset moves it back.
                        costLabel.gameObject.transform.localPosition = new Vector3(710, 265, 0);

                        generalRewardPanel.SetActive(false);
                        addGeneralButton.SetActive(false);
                        addGeneralLabel.gameObject.SetActive(false);
                        addGeneralPanel.SetActive(false);
                        removeGeneralButton.SetActive(false);

                        // The loading icon follows any pending speed-up on the active expedition.
                        loadingSnake.SetActive(expeditionInfo.speedUpInFlight);
                        break;
                    // EMPTY slots show only the unavailable panel, whose texts UpdateTimeUI fills
                    // in.
                    case "EMPTY":
                        availableExpedition.SetActive(false);
                        unavailablePanel.SetActive(true);
                        break;
                    case "COMPLETE":
                        refreshExpirationLabel.gameObject.SetActive(false);
                        refreshTimerLabel.gameObject.SetActive(false);
                        removeGeneralButton.SetActive(false);
                        refreshButton.SetActive(false);
                        claimPanel.SetActive(true);
                        costLabel.text = string.Empty;
                        costLabel.gameObject.transform.localPosition = new Vector3(710, 235, 0);
                        break;
                    case "LOADING":
                        availableExpedition.SetActive(false);
                        loadingSnake.SetActive(true);
                        break;
                    // FILLED and any unrecognised state show the explore button.
                    case "FILLED":
                    default:
                        exploreButton.SetActive(true);
                        break;
                }

                // The refresh row shows only for a FILLED slot and only when the server model
                // allows refreshes. In every other state this step hides it.
                bool showRefreshExpedition = sm.ShouldShowExpeditionRefresh() && expeditionInfo.state == "FILLED";
                if (!showRefreshExpedition) {
                    refreshExpirationLabel.gameObject.SetActive(false);
                    refreshTimerLabel.gameObject.SetActive(false);
                    refreshCostLabel.gameObject.SetActive(false);
                    refreshButton.SetActive(false);
                } else {
                    refreshExpirationLabel.gameObject.SetActive(true);
                    refreshTimerLabel.gameObject.SetActive(true);
                    refreshCostLabel.gameObject.SetActive(true);
                    refreshButton.SetActive(true);
                }

                if (expeditionInfo.general != TagEnum.NULL) {
                    activeGeneralPanel.SetActive(true);
                    generalRewardPanel.SetActive(true);
                    addGeneralPanel.SetActive(false);

                    activeGeneralSprite.gameObject.SetActive(true);
                    activeGeneralSprite.SetUISpriteNameUsingXmlId(Util.GetUnitSpriteName(expeditionInfo.general, sm.pm.GetTroopLevel(expeditionInfo.general)));
                    bonusChestAddedLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), Main.GetInstance().pm.GetTroopLevel(expeditionInfo.general));
                    WinMgr.MakePixelPerfectTimesPercent(activeGeneralSprite, 1f);
                } else {
                    generalRewardPanel.SetActive(false);
                    activeGeneralPanel.SetActive(false);

                    activeGeneralSprite.gameObject.SetActive(false);
                }
            } else {
                // No expedition data yet. If reactivation costs gems, the unavailable panel is
                // shown; otherwise the loading icon is. Either way the card is greyed and the
                // skyline hidden.
                availableExpedition.SetActive(false);
                if (m_port.GetUnavailableExpeditionCost() > 0) {
                    unavailablePanel.SetActive(true);
                } else {
                    loadingSnake.SetActive(true);
                }
                backgroundSprite.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                skylineSprite.gameObject.SetActive(false);
            }
        } else {
            // Locked slot. The unlock button shows only when the port's maximum upgrade level
            // reaches this slot's requirement and the window reports slot m_idx - 1 as unlocked.
            lockedSlotPanel.SetActive(true);

            if (Util.GetPortRequirement(m_idx) > m_port.GetMaxUpgradeLevel()) {
                unlockSlotButton.SetActive(false);
            } else if (WinMgr.GetInstance().expeditionWin.IsSlotUnlocked(m_idx - 1)) {
                unlockSlotButton.SetActive(true);
            } else {
                unlockSlotButton.SetActive(false);
            }

            availableExpedition.SetActive(false);
            unavailablePanel.SetActive(false);
            backgroundSprite.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            skylineSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rewrites only countdown and cost text, without toggling panels, for unlocked slots in
    /// FILLED, ACTIVE or EMPTY. Other states and locked slots keep what UpdateUI drew.
    /// </summary>
    public void UpdateTimeUI() {
        ServerModel sm = Main.GetInstance().pm.sm;
        ExpeditionInfo expeditionInfo = Main.GetInstance().pm.sm.GetExpeditionInfo(m_idx);

        if (m_isUnlocked && expeditionInfo != null) {
            switch (expeditionInfo.state) {
                case "FILLED": {
                    // Shows the time until the offer auto-refreshes and the gem price of that time
                    // in the refresh row.
                    double autoRefreshTime = sm.GetExpeditionTimeUntilAutoRefresh(m_idx);
                    refreshTimerLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_refresh_time_label");
                    refreshExpirationLabel.text = UIMarkup.GetTimeString(autoRefreshTime);
                    refreshCostLabel.text = NumericFormatter.ToDelimitedString(BuyoutCalculator.ConvertTimeToGems(autoRefreshTime)) + UIMarkup.gemsIcon;
                    break;
                }
                case "ACTIVE": {
                    double timeRemaining = sm.GetExpeditionRemainingTime(m_idx);
                    // Gem price of the remaining time. When it is 0, the finish labels show even
                    // with the speed-up override on, which matches the finish handler's check.
                    int seedCost = BuyoutCalculator.ConvertTimeToGems(timeRemaining);

                    costLabel.text = UIMarkup.GetTimeString(timeRemaining);
                    if (GlobalVars.InstantToSpeedUpOverride
                        && Util.HasActiveArchive()
                        && seedCost > 0) {
                        finishLabel.gameObject.SetActive(false);
                        finishCrownLabel.gameObject.SetActive(false);
                        speedUpLabel.gameObject.SetActive(true);
                    } else {
                        finishLabel.gameObject.SetActive(true);
                        finishCrownLabel.gameObject.SetActive(true);
                        speedUpLabel.gameObject.SetActive(false);
                        finishCrownLabel.text = NumericFormatter.ToDelimitedString(seedCost) + UIMarkup.gemsIcon;
                    }                    
                    break;
                }
                case "EMPTY": {
                     expiresInLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_refresh_time_label");
                     // Uses the port's unavailable-expedition timer and cost, the same values the
                     // unavailable button's popup uses.
                     expiresTimeLabel.text = UIMarkup.GetTimeString(m_port.GetUnavailableExpeditionTime());
                     unavailableButtonLabel.text = NumericFormatter.ToDelimitedString(m_port.GetUnavailableExpeditionCost()) + UIMarkup.gemsIcon;
                    break;
                }
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Decides whether the slot is unlocked, fills the config-based text, then calls UpdateUI. A
    /// slot index at or above the port's MISSIONS max stat is locked; for example, MISSIONS 3
    /// unlocks indices 0, 1 and 2. An unlocked slot with no expedition, or an id of -1, keeps its
    /// earlier title, reward and cost text.
    /// </summary>
    public void RefreshSlot() {
        // Set before the lock check, so this text is refreshed even for locked slots.
        unavailableButtonLabel.text = NumericFormatter.ToDelimitedString(m_port.GetUnavailableExpeditionCost()) + UIMarkup.gemsIcon;

        if (m_idx >= m_port.GetMaxStats().Get(TagEnum.MISSIONS)) {
            m_isUnlocked = false;
        } else {
            PlayerModel pm = m_port.pm;
            ExpeditionInfo expeditionInfo = pm.sm.GetExpeditionInfo(m_idx);
            if (expeditionInfo != null && expeditionInfo.id > -1) {
                ExpeditionConfig config = ExpeditionConfig.Get(expeditionInfo.id);
                titleLabel.text = config.GetDisplayName();
                // The duration includes player bonuses. finishCrownLabel below shows the gem price
                // of this same duration.
                costLabel.text = UIMarkup.timeIcon + UIMarkup.GetTimeString(config.GetTimeInSecWithBonus(pm));
                skylineSprite.SetUISpriteNameUsingXmlId(config.spriteName);
                UpdateSpriteColor();

                rewardOneSprite.SetUISpriteNameUsingXmlId(config.GetRewardSpriteName(REWARD_ONE_INDEX));
                WinMgr.MakePixelPerfectTimesPercent(rewardOneSprite, 1f);
                rewardOneLabel.text = config.GetRewardWithBonusDisplayName(pm, REWARD_ONE_INDEX);

                rewardTwoSprite.SetUISpriteNameUsingXmlId(config.GetRewardSpriteName(REWARD_TWO_INDEX));
                WinMgr.MakePixelPerfectTimesPercent(rewardTwoSprite, 1f);
                rewardTwoLabel.text = config.GetRewardWithBonusDisplayName(pm, REWARD_TWO_INDEX);

                // Sets the send label's colour. It uses the error colour when too few citizens are
                // idle, the discount colour when bonuses change the count, and no colour
                // otherwise. Example: base 10, bonus count 8 and 12 idle shows 8 in the discount
                // colour.
                string sendLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_send") + " ";
                if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() < config.GetCitizensWithBonus(pm)) {
                    sendLabel += UIMarkup.errorColor + config.GetCitizensWithBonus(pm) + UIMarkup.endMarkup + UIMarkup.buildersIcon;
                } else if (config.GetCitizensWithBonus(pm) != config.citizens) {
                    sendLabel += string.Format("{0}{1}{2}{3}", UIMarkup.discountColor, config.GetCitizensWithBonus(pm), UIMarkup.endMarkup, UIMarkup.buildersIcon);
                } else {
                    sendLabel += config.GetCitizensWithBonus(pm) + UIMarkup.buildersIcon;
                }
                exploreLabel.text = sendLabel;
                finishCrownLabel.text = BuyoutCalculator.ConvertTimeToGems(config.GetTimeInSecWithBonus(pm)) + UIMarkup.gemsIcon;
            }
            m_isUnlocked = true;
        }

        UpdateUI();
    }

    /// <summary>
    /// Handles a click on either reward icon by opening an info window chosen by reward type.
    /// TREATY rewards and plain RESOURCE rewards instead toggle the inline panel under that reward,
    /// so a second click hides it again.
    /// </summary>
    void ShowRewardInfo(int rewardIdx) {
        if (rewardIdx == REWARD_ONE_INDEX || rewardIdx == REWARD_TWO_INDEX) {
            ExpeditionInfo expedition = m_port.pm.sm.GetExpeditionInfo(m_idx);
            // Needs expedition info for this slot, because the reward is looked up by index in
            // that expedition's config.
            ExpeditionRewardConfig config = ExpeditionConfig.Get(expedition.id).rewards[rewardIdx];

            switch (config.GetRewardType()) {
                case "SPELL": {
                    // Spells whose tag name contains summon open the army marker window instead of
                    // the spell window.
                    if (Tag.GetStringFromTag(config.item).Contains("summon")) {
                        WinMgr.GetInstance().ShowArmyMarkerInfoWin(config.item);
                    } else {
                        WinMgr.GetInstance().ShowSpellInfoWin(config.item);
                    }
                    break;
                }
                case "AIR_TROOPS": {
                    WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(config.item));
                    break;
                }
                case "SHIPMENT": {
                    WinMgr.GetInstance().ShowInfoWinSimple(config.item);
                    break;
                }
                case "BOOST": {
                    WinMgr.GetInstance().ShowBlessingInfoWin(config.item, config.blessingLevel);
                    break;
                }
                case "INVENTORY": {
                    // Inventory rewards that are not consumables open nothing.
                    if (Util.IsConsumable(config.item)) {
                        WinMgr.GetInstance().ShowInfoWinConsumable(config.item, config.level);
                    }
                    break;
                }
                case "TREATY": {
                    if (rewardIdx == REWARD_ONE_INDEX) {
                        rewardOneInfoPanel.SetActive(!rewardOneInfoPanel.activeSelf);
                        rewardOneInfoLabel.text = EntityConfig.Get(config.item).GetDescription();
                    } else {
                        rewardTwoInfoPanel.SetActive(!rewardTwoInfoPanel.activeSelf);
                        rewardTwoInfoLabel.text = EntityConfig.Get(config.item).GetDescription();
                    }
                    break;
                }
                case "RESOURCE": {
                    // Collectibles and museum currencies open the trade item window. Food, gold
                    // and oil get their HUD help text, and any other resource falls back to the
                    // crowns help text.
                    if (Util.IsCollectible(config.item) || Util.IsMuseumCurrency(Tag.GetStringFromTag(config.item))) {
                        WinMgr.GetInstance().ShowInfoWinTradeItem(config.item);
                    } else {
                        string info = string.Empty;

                        if (config.item == TagEnum.FOOD) {
                            info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_food_help");
                        } else if (config.item == TagEnum.GOLD) {
                            info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_gold_help");
                        } else if (config.item == TagEnum.OIL) {
                            info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_oil_help");
                        } else {
                            info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");
                        }

                        if (rewardIdx == REWARD_ONE_INDEX) {
                            rewardOneInfoPanel.SetActive(!rewardOneInfoPanel.activeSelf);
                            rewardOneInfoLabel.text = info;
                        } else {
                            rewardTwoInfoPanel.SetActive(!rewardTwoInfoPanel.activeSelf);
                            rewardTwoInfoLabel.text = info;
                        }
                    }
                    break;
                }
            }
        }
    }
}
