/*
 * Runs a quest window with three rows that show the current quests and let the player claim or
 * dismiss them. Init starts a coroutine that waits for QuestMgr, then fills the localized labels
 * and wires the button handlers before marking the window initialized and calling UpdateUI.
 * UpdateUI reads the current quest list and puts each row in one of three states: expired,
 * claimable or in progress. Rows with no quest get a placeholder message. A claim or dismiss goes
 * through QuestMgr, refreshes the UI and blocks closing for 1.7 seconds. A close requested during
 * that time is carried out when the block lifts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class QuestWinController : MonoBehaviour
{
    public UILabel title;
    public UILabel titleTwo;
    public UILabel[] titleLabels;	// one per claim row
    public UILabel[] bodyLabels;	// one per claim row
    public UILabel[] summaryLabels;	// one per claim row - for m_isGold = false
    public UILabel[] summaryOilLabels;	// one per claim row - for m_isGold = true
    public UILabel[] failureLabels;	// one per claim row
    public UILabel[] progressLabels;	// one per claim row
    public UILabel[] rewardLabels;	// one per claim row
    public UILabel[] rewardFlyout;	// one per claim row
    public UILabel[] claimLabels;
    public UILabel[] claimOilLabels;
    public UILabel[] dismissLabels;
    public GameObject[] claimButtons;          // one per claim row - for m_isGold = false
    public GameObject[] claimButtonsOil;          // one per claim row - for m_isGold = true
    public GameObject[] dismissButtons; // one per claim row
    public UISprite backgroundSprite;
    public UISprite backgroundFrame; // frame of gold vs green
    public GameObject[] cheatButtons;
    public UILabel videoTitleLabel;
    public UILabel videoSummaryLabel;
    public UILabel videoButtonLabel;
    public UILabel offerButtonLabel;
    public GameObject offerButton;
    public GameObject offerEventLabel;
    public UILabel offerHelperLabel;
    public GameObject videoContainer;
    public UISprite windowSprite;
    public UIPanel windowPanel;

    /// <summary>
    /// Set only at the end of _Init; until then UpdateUI returns without touching any label.
    /// </summary>
    bool m_isInitialized = false;
    bool m_isInitializing = false;
    /// <summary>
    /// Records a close that was asked for while m_allowClose was false, so AllowClose can act on it
    /// later.
    /// </summary>
    bool m_requestedClose = false;
    /// <summary>
    /// Cleared by LockDuringAnimation and restored by AllowClose after the delay.
    /// </summary>
    bool m_allowClose = true;

    public bool IsInitialized() { return this.m_isInitialized; }
    public bool IsInitializing() { return this.m_isInitializing; }
    public void CancelInitializing() { this.m_isInitializing = false; }

    /// <summary>
    /// The coroutine runs on the Main instance, so it keeps running even if this window's
    /// GameObject is inactive. m_isInitializing stays true afterwards unless CancelInitializing
    /// clears it.
    /// </summary>
    public void Init()
    {
        m_isInitializing = true;
        Main.GetInstance().StartCoroutine(_Init());
    }

    public bool CanClose() {
        return m_allowClose;
    }

    public void RequestClose() {
        m_requestedClose = true;
    }

    /// <summary>
    /// Called by the LockDuringAnimation timer. If RequestClose came in while the lock was held,
    /// the window is hidden here and the pending request is cleared.
    /// </summary>
    public void AllowClose() {
        m_allowClose = true;

        if (m_requestedClose) {
            WinMgr.GetInstance().HideAchieveGoalsWin();
            m_requestedClose = false;
        }
    }

    IEnumerator _Init()
    {
        // Polls once per frame until the quest manager exists, because every handler below reads
        // QuestMgr.instance.
        while (QuestMgr.instance == null)
            yield return 0;

        title.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_goals");
        titleTwo.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_title_label");
        // Rows are hardcoded as indices 0 to 2, so each per-row array must hold at least three
        // elements.
        claimLabels[0].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");
        claimLabels[1].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");
        claimLabels[2].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");

        claimOilLabels[0].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");
        claimOilLabels[1].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");
        claimOilLabels[2].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_claim");

        dismissLabels[0].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_dismiss");
        dismissLabels[1].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_dismiss");
        dismissLabels[2].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_dismiss");
        // Dismiss buttons start hidden; UpdateUI shows one only for a row whose timed quest
        // expired uncompleted.
        dismissButtons[0].SetActive(false);
        dismissButtons[1].SetActive(false);
        dismissButtons[2].SetActive(false);

        if(offerButtonLabel) {
            offerButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_offer_button");
        }

        if (offerHelperLabel) {
            offerHelperLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_offer_summary");
        }

        // The normal and oil claim buttons of a row share the same handler; UpdateClaimButton
        // decides which one is visible.
        UIEventListener.Get(claimButtons[0]).onClick =
            delegate(GameObject go)
            {
                ClaimQuest(0);
            };
        UIEventListener.Get(claimButtonsOil[0]).onClick =
        delegate (GameObject go)
        {
            ClaimQuest(0);
        };
        UIEventListener.Get(dismissButtons[0]).onClick = (
            delegate(GameObject go)
            {
                // Each row handler checks the quest count first, so clicking a row with no quest
                // only refreshes the UI.
                if(QuestMgr.instance.GetCurrentQuests().Count > 0) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[0];

                    // A quest is dismissed only when its time has run out and it was not completed
                    // in time. The close lock below still starts for any existing quest, even if
                    // nothing was dismissed.
                    if(quest.GetTimeRemaining() <= 0 && !quest.WasCompletedInTime()) {
                        QuestMgr.instance.DismissQuest(quest.config.name);

                        AudioMgr.Play(TagEnum.ui_claim_quest);
                    }

                    LockDuringAnimation();
                }
                UpdateUI();
            });
        UIEventListener.Get(claimButtons[1]).onClick = 
            delegate(GameObject go)
            {
                ClaimQuest(1);
            };

        UIEventListener.Get(claimButtonsOil[1]).onClick =
            delegate (GameObject go)
            {
                ClaimQuest(1);
            };
        UIEventListener.Get(dismissButtons[1]).onClick = (
            delegate(GameObject go)
            {
                if(QuestMgr.instance.GetCurrentQuests().Count > 1) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[1];

                    if(quest.GetTimeRemaining() <= 0 && !quest.WasCompletedInTime()) {
                        QuestMgr.instance.DismissQuest(quest.config.name);

                        AudioMgr.Play(TagEnum.ui_claim_quest);
                    }

                    LockDuringAnimation();
                }
                UpdateUI();
            });
        UIEventListener.Get(claimButtons[2]).onClick = 
            delegate(GameObject go)
            {
                ClaimQuest(2);
            };
        UIEventListener.Get(claimButtonsOil[2]).onClick =
            delegate (GameObject go)
            {
                ClaimQuest(2);
            };
        UIEventListener.Get(dismissButtons[2]).onClick = (
            delegate(GameObject go)
            {
                if(QuestMgr.instance.GetCurrentQuests().Count > 2) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[2];

                    if(quest.GetTimeRemaining() <= 0 && !quest.WasCompletedInTime()) {
                        QuestMgr.instance.DismissQuest(quest.config.name);

                        AudioMgr.Play(TagEnum.ui_claim_quest);
                    }

                    LockDuringAnimation();
                }
                UpdateUI();
            });
        UIEventListener.Get(offerButton).onClick = (
            delegate(GameObject go) {
                WinMgr.GetInstance().OpenOfferWall();
                UpdateUI();
            });

        // These handlers claim the row's reward directly, with no sound and no close lock, unlike
        // ClaimQuest.
        UIEventListener.Get(cheatButtons[0]).onClick =
            delegate(GameObject go)
            {
                if(QuestMgr.instance.GetCurrentQuests().Count > 0) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[0];
                    QuestMgr.instance.ClaimReward(quest.config.name);
                }
                UpdateUI();
            };
        UIEventListener.Get(cheatButtons[1]).onClick =
            delegate(GameObject go)
            {
                if(QuestMgr.instance.GetCurrentQuests().Count > 1) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[1];
                    QuestMgr.instance.ClaimReward(quest.config.name);
                }
                UpdateUI();
            };
        UIEventListener.Get(cheatButtons[2]).onClick =
            delegate(GameObject go)
            {
                if(QuestMgr.instance.GetCurrentQuests().Count > 2) {
                    Quest quest = QuestMgr.instance.GetCurrentQuests()[2];
                    QuestMgr.instance.ClaimReward(quest.config.name);
                }
                UpdateUI();
            };

        // Set before the first UpdateUI, because UpdateUI returns early while this flag is false.
        m_isInitialized = true;

        UpdateUI();
        yield return 0;
    }

    public void UpdateUI()
    {
        // The early returns below exit the whole method, so the frame height at the end is set
        // only when a full refresh ran.
        using (new ScopeProfiler("QuestWinController.UpdateUI"))
        {
            // don't try to update if things are still initializing
            if (!m_isInitialized)
                return;

            if (!GlobalVars.isWorldFinishedPopulating)
                return;

            // Refreshes laypWin before the active check, so it updates even while this window is
            // hidden.
            WinMgr.GetInstance().laypWin.UpdateUI();

    		if(!gameObject.activeSelf)
                return;

            List<Quest> quests = QuestMgr.instance.GetCurrentQuests();
            int numActive = 0;

            // go through any active quests
            if(QuestMgr.instance.AreQuestsActive()) {
                for(int index = 0; index < quests.Count; index++) {
                    // Counts every current quest, including those beyond the available rows, so
                    // the filler loop below is skipped when there are more quests than rows.
                    numActive++;

                    if(index >= titleLabels.Length) {
                        continue;
                    }

                    Quest quest = quests[index];

                    // The summary is turned into a string right away because tempStringBuilder is
                    // cleared and reused later in this iteration for the flyout and failure text.
                    string summary = quest.GetSummary(tempStringBuilder.Clear()).ToString();

                    titleLabels[index].text = quest.config.GetDisplayName();
                    bodyLabels[index].alignment = NGUIText.Alignment.Left;
                    summaryLabels[index].text = summary;
                    summaryOilLabels[index].text = summary;
                    rewardLabels[index].text = string.Empty;

                    bodyLabelStringBuilder.Clear();
                    // bodyLabelStringBuilder collects description, reward icons and the timer text
                    // in turn, and is written to the label only after all of them are appended.
                    quest.GetDescription(bodyLabelStringBuilder).Append(' ');

                    bool didExpire = false;
                    // XP rewards are skipped, and for timed quests each other reward begins on a
                    // new line.
                    foreach(DeltaConfig config in quest.config.rewards) {
                        if(config.tag == TagEnum.XP) {
                            continue;
                        }
                        if(quest.GetCategory() == TagEnum.timed_quest) {
                            bodyLabelStringBuilder.Append('\n');
                        }
                        // We use the same icon graphic to represent small and large quantities
                        if(config.GetAmount() <= 3) {
                            for(int i = 0; i < config.GetAmount(); i++) {
                                bodyLabelStringBuilder.Append(UIMarkup.GetResourceTextIcon(config.tag));
                            }
                        } else {
                            bodyLabelStringBuilder.Append(UIMarkup.GetResourceTextIcon(config.tag)).Append(UIMarkup.goldColor).Append(config.GetAmount());
                        }

                        // Each non-XP reward overwrites the flyout, so when several rewards
                        // qualify it shows the last one.
                        rewardFlyout[index].text = tempStringBuilder.Clear().Append('+').Append(config.GetAmount()).Append(UIMarkup.GetResourceTextIcon(config.tag)).ToString();
                    }

                    if(quest.GetCategory() == TagEnum.timed_quest) {
                        double remaining = quest.GetTimeRemaining();
                        // Once time is up, a quest completed in time gets no failure text and
                        // falls through to the claimable or progress branch.
                        if(remaining <= 0) {
                            if(!quest.WasCompletedInTime()) {
                                failureLabels[index].text = quest.GetFailed(tempStringBuilder.Clear()).ToString();
                                didExpire = true;
                            }
                        } else {
                            // While time remains, the localized format string gets the remaining
                            // time inserted as its first argument.
                            bodyLabelStringBuilder.Append(' ').Append(UIMarkup.timedquestblueColor).AppendFormat(Main.GetInstance().miscMessagesMgr.GetWithLoc("timed_quest_ends_in"), UIMarkup.GetTimeString(remaining, false));
                        }
                    }

                    bodyLabels[index].text = bodyLabelStringBuilder.ToString();

                    progressLabels[index].gameObject.SetActive(true);
                    // Exactly one of three states applies per row, in order of priority: expired,
                    // then claimable, then in progress. Each state sets the claim button, dismiss
                    // button and body visibility.
                    if(didExpire) {
                        titleLabels[index].gameObject.SetActive(true);

                        UpdateClaimButton(index, false);
                        dismissButtons[index].SetActive(true);
                        dismissLabels[index].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_dismiss");

                        bodyLabels[index].gameObject.SetActive(false);
                        progressLabels[index].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_expired");
                        // Unity Color takes components from 0 to 1, so each 0 to 255 byte value is
                        // divided by 255; for example, 245/255 is about 0.96.
                        progressLabels[index].color = new Color(245f/255, 89f/255, 62f/255);
                    } else if(quest.CanClaimReward()) {
                        titleLabels[index].gameObject.SetActive(true);

                        UpdateClaimButton(index, true);
                        dismissButtons[index].SetActive(false);

                        bodyLabels[index].gameObject.SetActive(false);
                        progressLabels[index].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_complete");
                        progressLabels[index].color = new Color(92f/255, 245f/255, 92f/255);
                    } else {
                        UpdateClaimButton(index, false);
                        dismissButtons[index].SetActive(false);
                        titleLabels[index].gameObject.SetActive(true);

                        bodyLabels[index].gameObject.SetActive(true);
                        // The current amount is capped at the total before formatting, so 12 of 10
                        // is shown as "10 / 10".
                        progressLabels[index].text = NumericFormatter.ToDelimitedString(quest.GetCurrentAmount() < quest.GetTotalAmount() ? quest.GetCurrentAmount() : quest.GetTotalAmount()) + " / " + NumericFormatter.ToDelimitedString(quest.GetTotalAmount());
                        progressLabels[index].color = new Color(255f/255, 204f/255, 0);
                    }
                }
            }

            // Fill in empty rows with "coming soon" quests
            for(int i = numActive; i < titleLabels.GetLength(0); i++)
            {
                titleLabels[i].gameObject.SetActive(false);

                if (i == numActive)
                {
                    bodyLabels[i].gameObject.SetActive(true);
                    bodyLabels[i].text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_coming_soon_body");
                    bodyLabels[i].alignment = NGUIText.Alignment.Center;
                }
                else
                {
                    bodyLabels[i].gameObject.SetActive(false);
                }

                rewardLabels[i].gameObject.SetActive(false);
                progressLabels[i].gameObject.SetActive(false);

                UpdateClaimButton(i, false);
                dismissButtons[i].SetActive(false);

                cheatButtons[i].SetActive(false);
            }

            // The 2X event label is shown only alongside the offer button; when the offer wall is
            // disabled both are hidden.
            if(MarketWinController.IsOfferWallEnabled()) {
                offerButton.SetActive(true);
                if(GlobalVars.Enable2XEvent) {
                    offerEventLabel.SetActive(true);
                    offerEventLabel.GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("event_x", 2);
                }
                else {
                    offerEventLabel.SetActive(false);
                }
            } else {
                offerButton.SetActive(false);
                offerEventLabel.SetActive(false);
            }
        }

        // The frame height depends only on whether this social network is connected.
        if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.NXTOY))
        {
            backgroundFrame.height = 945;
        }
        else
        {
            backgroundFrame.height = 1164;
        }
    }

    /// <summary>
    /// Registers with WinMgr while the window is active; OnDisable removes it, so the two stay
    /// paired.
    /// </summary>
    void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
    }

    void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
    }

    /// <summary>
    /// Blocks closing while the claim or dismiss animation plays. After 1.7 seconds AllowClose runs
    /// and carries out any close that was requested in the meantime.
    /// </summary>
    void LockDuringAnimation() {
        m_allowClose = false;
        Util.WaitSeconds(1.7f, () => {
            AllowClose();
        });
    }


    /// <summary>
    /// The normal and oil claim buttons never both show: Util.ShouldShowOil picks one to take the
    /// given state, and the other is always hidden.
    /// </summary>
    void UpdateClaimButton(int index, bool state)
    {
        if (Util.ShouldShowOil())
        {
            claimButtons[index].SetActive(false);
            claimButtonsOil[index].SetActive(state);
        }
        else
        {
            claimButtonsOil[index].SetActive(false);
            claimButtons[index].SetActive(state);
        }
    }

    /// <summary>
    /// The index is checked against the quest count first. A missing quest skips the claim, sound
    /// and lock but still refreshes the UI.
    /// </summary>
    void ClaimQuest(int index)
    {
        if (QuestMgr.instance.GetCurrentQuests().Count > index)
        {
            Quest quest = QuestMgr.instance.GetCurrentQuests()[index];
            QuestMgr.instance.ClaimReward(quest.config.name);

            AudioMgr.Play(TagEnum.ui_claim_quest);

            LockDuringAnimation();
        }

        UpdateUI();
    }

    public static bool VideosEnabled()
    {
        // The IronsourceAsia flag is checked first. When it is on, every remaining condition must
        // hold, including a player age of at least videoAdStartAge.
        if (!GlobalVars.IronsourceAsia)
            return false;

    	return GlobalVars.videoAdsEnabled && !ScalabilityMgr.IsLowEndDevice() && Main.GetInstance().pm.GetAge() >= GlobalVars.videoAdStartAge && !Util.IsIOS8();
    }

    private void FinishClaim(TagEnum rewardType, int rewardAmount)
    {
        // The localized format receives the amount as argument 0 and the gems icon as argument 1.
        // The message is posted globally before the window refreshes.
        string msg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_reward"), rewardAmount, UIMarkup.gemsIcon);

        GlobalMessage.Add(msg);

        UpdateUI();
    }

    // Shared builders to reduce garbage
    static StringBuilder tempStringBuilder = new StringBuilder();
    /// <summary>
    /// Both builders are static and so shared by every instance. Each use starts with Clear, so one
    /// text must be turned into a string before the builder is reused.
    /// </summary>
    static StringBuilder bodyLabelStringBuilder = new StringBuilder();
}
