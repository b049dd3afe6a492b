using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Controls the buttns on the left, above your portrait (aka LAYP)
/// </summary>
public class LAYPWinController : MonoBehaviour
{
    /// <summary>
    /// Seconds between repeats of each recurring ping; Update compares the elapsed unwarped time
    /// against it, so a ping enabled at t=100 repeats at 110, 120 and so on.
    /// </summary>
    private const float ANIMATION_INTERVAL = 10f;

    //Ping controls have to wait until the player closes the original window(s) to settle them down
    [HideInInspector]
    public bool IsAchievementPingEnabled;
    private bool isQuestPingEnabled;
    private bool m_wasAchievementPingEnabled;
    private bool m_wasQuestPingEnabled;

    public string HudIconUrl;

    private int m_unseenClanChatMessaageCount;

    private double previousAchievementPingFireTime;
    private double previousQuestPingFireTime;

    private bool updateEventExpiredFlag;
    private bool updateNoEventFlag;

    [SerializeField] GameObject dailyRewardVidButton;
    [SerializeField] GameObject chatButton;
    [SerializeField] UILabel chatNotifLabel;
    [SerializeField] GameObject chatNotifSprite;
    [SerializeField] GameObject questButton;
    [SerializeField] UISprite questButtonSprite;
	[SerializeField] GameObject videoButtonContainer;
    [SerializeField] GameObject eventsButton;
    [SerializeField] UITexture eventsButtonTexture;
    [SerializeField] UISprite eventsButtonSprite;
    [SerializeField] GameObject defaultEventSprite;
    [SerializeField] ParticleSystem achievementPingParticleSystem;
    [SerializeField] ParticleSystem questCyclePingParticleSystem; //Cycle is the one with the dim gold and silver gears
    [SerializeField] ParticleSystem questPingParticleSystem; //Q claimable is the flashy one that spins and look like a star
    [SerializeField] GameObject eventNotifSprite;
    [SerializeField] UILabel eventNotifLabel;

    public bool IsQuestPingEnabled
    {
        get { return isQuestPingEnabled; }
        set
        {
            // Setting true while already true returns early, so neither the sound nor the particle
            // burst restarts and the repeat timer is left as it is.
            if (IsQuestPingEnabled && value)
            {   //reset the cycle so that people feel the full animation interval instead in 2x ping
                return;
            }

            isQuestPingEnabled = value;

            // Only a false-to-true change gets here with value true: it plays the claimable sound
            // and burst once, then Update carries on with the cycled ping.
            if (isQuestPingEnabled)
            {   //This allows the cycled pings to stop happening if the new quest claim button ping is on
                AudioMgr.Play(TagEnum.quest_claimable);
                questPingParticleSystem.Play();
                // This writes the achievement timer, not the quest timer, so the achievement ping
                // is the one pushed back a full interval by the burst.
                previousAchievementPingFireTime = Main.getUnwarpedTime();
            }
        }
    }

    public bool IsInitialized
    {
        get;
        private set;
    }

    public bool IsInitializing
    {
        get;
        private set;
    }

    public void Init()
    {
        eventsButton.SetActive(false);
        IsInitializing = true;
        // Runs on Main's coroutine runner rather than this component, so the wait goes on even
        // while this object is inactive.
        Main.GetInstance().StartCoroutine(this.InitInternal());
    }

    public void CancelInitializing()
    {
        // Only clears the flag; the coroutine started by Init keeps running and still sets
        // IsInitialized when it finishes.
        IsInitializing = false;
    }

    private IEnumerator InitInternal()
    {
        // Wait for quests to be initialized before (maybe) hiding some UI based on whether 
        // any quests are active.
        while (QuestMgr.instance == null)
        {
            yield return 0;
        }

        UIEventListener.Get(this.dailyRewardVidButton.gameObject).onClick = (GameObject a) =>
        {
            // Every button ignores clicks while the world war loading UI is up.
            if (GlobalVars.worldWarLoadingUI)
            {
                return;
            }
            DBG.AddEventHistory("layp_daily_reward_click");
            WinMgr.GetInstance().ToggleDailyVideoWin();
            Main.GetInstance().TryVideoAdsFTUE();   //check to run FTUE step 9400s again
        };

        UIEventListener.Get(this.questButton.gameObject).onClick = (GameObject a) =>
        {
            if (GlobalVars.worldWarLoadingUI)
            {
                return;
            }
            DBG.AddEventHistory("layp_quest_click");

            WinMgr winmgr = WinMgr.GetInstance();
            // The quest button toggles the goals window rather than always opening it.
            if (winmgr.IsAchieveGoalsWinActive())
            {
                winmgr.HideAchieveGoalsWin();
            }
            else
            {
                winmgr.ShowAchieveGoalsWin(true);
            }
        };

        UIEventListener.Get(this.chatButton.gameObject).onClick = (GameObject a) =>
        {
            if (GlobalVars.worldWarLoadingUI)
            {
                return;
            }
            DBG.AddEventHistory("layp_chat_click");
            WinMgr.GetInstance().ShowChatWin(true);
        };

        // Event button logic
        UIEventListener.Get(this.eventsButton.gameObject).onClick = (GameObject a) =>
        {
            if (GlobalVars.worldWarLoadingUI)
            {
                return;
            }

            Main.GetInstance().GameInput.OnOpenWindow();

            // Jump to event win post ftue_event_system_introduction, seen for the first time
            if (RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_EVENT_SYSTEM) < 1)
            {
                RailsMgr.Instance.Go("event_system", true);
                Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_EVENT_SYSTEM, 1);
                Main.GetInstance().SavePlayerModel();
            }

            // The event window opens when no rail is running, or when the rail just started above
            // is the enabled one; any other active rail blocks it.
            if (RailsMgr.Instance.RailId == null || RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.RailId == "event_system")
            {
                DBG.AddEventHistory("layp_events_click");
                WinMgr.GetInstance().ShowEventWin();
            }

            // check if in prestart stage and hide notifications once the user clicks on the button
            if (Main.epochStart.AddSeconds(Main.getUnwarpedTime()) >= Main.gameConfig.eventConfig.preDate &&
                Main.epochStart.AddSeconds(Main.getUnwarpedTime()) < Main.gameConfig.eventConfig.startDate)
            {
                this.eventNotifSprite.SetActive(false);
                this.eventNotifLabel.gameObject.SetActive(false);
            }
        };
        // UpdateUI returns early until IsInitialized is set, so this call does nothing; the next
        // UpdateUI after the flag is set does the first real refresh.
        UpdateUI();
        IsInitialized = true;
    }

    public void InitEventButton()
    {
        BundleDownloader.Job job;
        
        // If the job is not ready yet, GetJob keeps DynamicLoadEventButton as the callback to run
        // when the download finishes.
        bool jobExists = Main.GetInstance().EventSplashManager.GetJob(HudIconUrl, DynamicLoadEventButton, out job);
        if (jobExists)
        {
            //Only need to handle the case where the process already happened
            DynamicLoadEventButton(HudIconUrl, job);
        }

        this.eventNotifSprite.SetActive(true);
        this.eventNotifLabel.gameObject.SetActive(true);

        // Clearing both flags lets Update call UpdateUI once more for the new event's expiry or
        // absence.
        updateEventExpiredFlag = false;
        updateNoEventFlag = false;

        UpdateUI();
    }

    private void DynamicLoadEventButton(string url, BundleDownloader.Job eventQuestJob)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, which can
        // happen before a late download callback fires.
        if (this == null)
        {
            return;
        }

        Texture2D buttonTexture = null;
        if (eventQuestJob != null)
        {
            buttonTexture = eventQuestJob.LoadDetachedAsset<Texture2D>("hud_icon");
        }
        
        if (buttonTexture != null)
        {
            eventsButtonTexture.mainTexture = buttonTexture;
            WinMgr.MakeTexturePixelPerfectTimesPercent(eventsButtonTexture, 1);
            eventsButtonTexture.gameObject.SetActive(true);
            eventsButtonSprite.gameObject.SetActive(false);
        }
        else
        {
            // Fallback when the bundle has no hud_icon texture: use the configured sprite name;
            // with none configured the button keeps its current look.
            if (!string.IsNullOrEmpty(Main.gameConfig.eventConfig.hudIconName))
            {
                eventsButtonSprite.SetUISpriteNameUsingXmlId(Main.gameConfig.eventConfig.hudIconName);
                WinMgr.MakePixelPerfectTimesPercent(eventsButtonSprite, 1);
            }
        }
    }

    public void HideAndResetUnseenClanChatNotifcation()
    {
        m_unseenClanChatMessaageCount = 0;
        this.chatNotifSprite.SetActive(false);
        this.chatNotifLabel.gameObject.SetActive(false);
    }

    public void IncrementUnseenClanMessageCount()
    {
        m_unseenClanChatMessaageCount++;
        this.chatNotifSprite.SetActive(true);
        this.chatNotifLabel.gameObject.SetActive(true);
        // The badge caps at 99 while the count keeps growing, e.g. 120 unseen messages still show
        // "99".
        this.chatNotifLabel.text = Math.Min(m_unseenClanChatMessaageCount, 99).ToString();
    }

    /// <summary>
    /// Updates the UI on both this, and the win.
    /// </summary>
    public void UpdateUI()
    {
        if (!IsInitialized)
        {
            return;
        }

        //Update visibility of the quest button
        if (QuestMgr.instance.AreQuestsActive() || !Main.GetInstance().pm.IsInFTUE())
        {
            questButton.SetActive(true);
        }
        else
        {
            if (WinMgr.GetInstance().IsAchieveGoalsWinActive())
            {
                WinMgr.GetInstance().HideAchieveGoalsWin();
            }
            questButton.SetActive(false);
        }

        //Turn ping flags on or off based on current quest/ achievement states
        if ((QuestMgr.instance.CanClaimReward() || QuestMgr.instance.HasExpiredQuest())
            && !RailsMgr.Instance.IsWantingUserAttention()
            && !WinMgr.GetInstance().IsPromoWinActive())
        {
            IsQuestPingEnabled = true;
        }
        else
        {
            IsQuestPingEnabled = false;
        }

        //Update Daily Reward button visibility
        if (GlobalVars.EnableVideoRewardsDaily && QuestWinController.VideosEnabled())
        {
            dailyRewardVidButton.SetActive(true);
        }
        else
        {
            dailyRewardVidButton.SetActive(false);
        }

        //Update achievement ping
        if (dailyRewardVidButton.activeSelf)
        {
            IsAchievementPingEnabled = AchievementMgr.instance.AchievementReadyToBeClaimed() &&
                                   !WinMgr.GetInstance().IsPromoWinActive();
        }

        // Ensure we're level 5 and the event system is enabled. Also ensure we have a main event loaded
        // into our quest manager.
        if (Main.GetInstance().pm.GetAge() >= 5 &&
            GlobalVars.EventSystemEnabled &&
            GlobalVars.EventSystemHash != "0" &&
            Main.gameConfig.eventConfig != null &&
            QuestMgr.instance.GetEventQuest(TagEnum.event_main) != null)
        {
            eventsButton.SetActive(true);

            // check if game is in prestart phase
            if (Main.epochStart.AddSeconds(Main.getUnwarpedTime()) >= Main.gameConfig.eventConfig.preDate &&
                Main.epochStart.AddSeconds(Main.getUnwarpedTime()) < Main.gameConfig.eventConfig.startDate)
            {
                this.eventNotifLabel.text = "!";
            }
            else
            {
                // Update number of event notificiations
                int eventNotifs = QuestMgr.instance.NumOfUnclaimedEventRewards();
                if (eventNotifs > 0)
                {
                    this.eventNotifLabel.text = eventNotifs.ToString();

                    if (!this.eventNotifSprite.activeSelf)
                    {
                        this.eventNotifSprite.SetActive(true);
                        this.eventNotifLabel.gameObject.SetActive(true);
                    }
                }
                else
                {
                    this.eventNotifSprite.SetActive(false);
                    this.eventNotifLabel.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Event system disabled, clear out event hash so we don't try to show HUD sprite later.
            GlobalVars.EventSystemHash = "0";
            this.eventsButton.SetActive(false);
        }
    }

    private void Update()
    {
        if (!IsInitialized)
        {
            return;
        }

        double now = Main.getUnwarpedTime();
        if (IsQuestPingEnabled && now - previousQuestPingFireTime >= ANIMATION_INTERVAL)
        {
            questCyclePingParticleSystem.Play();
            AudioMgr.Play(TagEnum.quest_claimable);
            previousQuestPingFireTime = now;
        }
        if (IsAchievementPingEnabled && now - previousAchievementPingFireTime >= ANIMATION_INTERVAL)
        {
            achievementPingParticleSystem.Play();
            AudioMgr.Play(TagEnum.achievement_claimable);
            previousAchievementPingFireTime = now;
        }

        // Start checking if the Event has expired after one update call and if the current event
        // is over, update the event button accordingly
        if (Main.GetInstance().pm.GetAge() >= 5 && GlobalVars.EventSystemHash != "0" && 
            Main.gameConfig.eventConfig != null && 
            QuestMgr.instance.GetEventQuest(TagEnum.event_main) != null)
        {
            if (Main.epochStart.AddSeconds(Main.getUnwarpedTime()) > Main.gameConfig.eventConfig.rewardDate &&
                !this.updateEventExpiredFlag)
            {
                this.updateEventExpiredFlag = true;
                this.UpdateUI();
            }
        }
        else
        {
            if (!this.updateNoEventFlag)
            {
                this.updateNoEventFlag = true;
                this.UpdateUI();
            }
        }
    }

    public void SetParticlesActive(bool active)
    {
        if (!active)
        {
            //Let the windows get up there before it does anything ridiculous, and remember what the pings are so we can turn them on after
            m_wasAchievementPingEnabled = IsAchievementPingEnabled;
            m_wasQuestPingEnabled = IsQuestPingEnabled;
            IsAchievementPingEnabled = false;
            IsQuestPingEnabled = false;
            achievementPingParticleSystem.Stop();
            questPingParticleSystem.Stop();
        }
        else
        {
            // Restoring through the property replays the claimable burst if the quest ping comes
            // back on.
            IsAchievementPingEnabled = m_wasAchievementPingEnabled;
            IsQuestPingEnabled = m_wasQuestPingEnabled;
        }
    }
}
