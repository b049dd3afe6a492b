/*
 * Drives one prize slot in a daily video-ad reward list, choosing its state from how many daily
 * videos the player has watched and completed, then showing the widgets for that state. Init
 * stores the slot's one-based prize number, fills the fixed labels and wires the watch and info
 * buttons. UpdateUI then runs Reset, state derivation, state widgets, the button background and
 * the reward items, in that order. Reset hides every state-dependent object first, so each later
 * step only switches on what its state needs. Reward item controllers are kept in a list and
 * reused on each refresh instead of being recreated.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Locked is a prize beyond the next one to watch, Active is the next video to watch, Processing is
/// watched but not yet counted as completed, and Completed is watched and completed;
/// UpdateRewardState picks one.
/// </summary>
public enum VideoRewardState
{
    Locked,
    Active,
    Processing,
    Completed
}

public class VideoRewardSlotController : MonoBehaviour
{
#pragma warning disable CS0649 // Suppress never assigned fields warnings that inform of fields having default values
    public GameObject rewardSlot;
    public Animation chestOpen;

    public UIScrollView scrollView;

    public GameObject notifWinLeft;
    public GameObject notifWinRight;
    private int m_openLeftIndex;
    private int m_openRightIndex;

    public GameObject infoPanel;
    public UILabel infoLabel;

    public UISprite goalItemSprite;
    public UISprite goalItemSpriteClaimed;
    public GameObject goalCheckmark;
    public GameObject goalExclaimationMark;
    public GameObject goalMotion;
    public UISprite lockSprite;
    public UILabel countLabel;

    public GameObject firstSlotButton;
    public UISprite firstSlotButtonSprite;
    public GameObject firstSlotButtonSelected;

    public GameObject nextSlotButton;
    public UISprite nextSlotButtonSprite;
    public GameObject nextSlotButtonSelected;

    public GameObject lastSlotButton;
    public UISprite lastSlotButtonSprite;
    public GameObject lastSlotButtonSelected;

    public UITable slotsTable;

    public UILabel rewardLabel;
    public GameObject infoButton;
    public UILabel lockLabel;
    public GameObject lockedState;
    public UILabel claimedLabel;
    public GameObject claimedState;
    public UILabel claimButtonLabel;
    public GameObject claimButton;
    public GameObject loadingWin;
    public UILabel loadingLabel;
#pragma warning restore CS0649

    /// <summary>
    /// Each template takes the button position index from UpdateButtonBackgroundSprite (1 first, 2
    /// middle, 3 last), so state and position together pick the sprite.
    /// </summary>
    public const string SPRITE_BUTTON_COMPLETED = "event_button_{0}_done";
    public const string SPRITE_BUTTON_ACTIVE = "event_button_{0}_live";
    public const string SPRITE_BUTTON_LOCKED = "event_button_{0}_dead";

	private VideoReward[] rewards;
	private int m_prizeNumber;
    private DailyVideoWinController m_videoWinController;
	private List<RewardSlotController> m_rewardSlots = new List<RewardSlotController>();
    private VideoRewardState m_rewardState;
    private const int TEST_ACTIVE_INDEX = 8;

    /// <summary>
    /// True while the loading window is shown, which happens for the Processing state or through
    /// SetVideoLoadingActive.
    /// </summary>
    public bool isProcessing
    {
        get{
            return loadingWin.activeSelf;
        }
    }

	// Use this for initialization
	public void Init(DailyVideoWinController videoWinController, int index, VideoReward[] rewards) {
        // The index is zero-based but the player's counters count videos, so index 0 becomes prize
        // 1 and matches the first video watched.
        m_prizeNumber = index + 1;
        m_videoWinController = videoWinController;
		this.rewards = rewards;

        loadingLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_processing_rewards");
        claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_watch");
        rewardLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(string.Format("video_ad_prize_x", m_prizeNumber));
        claimedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_claimed");

        name = "GoalSlot_" + m_prizeNumber;

        // The first refresh has to come after rewards and the win controller are stored, because
        // UpdateRewardStateUI and UpdateRewards read them.
        UpdateUI();

        // Register button call for play
        UIEventListener.Get(claimButton).onClick = b => {
            // When the player may not watch more videos, a message is shown and the slot is left
            // as it is.
            if (Main.GetInstance().pm.CanWatchVideos() == false) {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_return_later"));
                return;
            }

            WatchVideoAd();
            // Re-derives the state from the player's counters so the slot shows any change after
            // the video request.
            UpdateUI();
        };

        // Register button info
        UIEventListener.Get(infoButton.gameObject).onClick = b => {
            // Each click flips the panel, and the help text is set only when it opens.
            bool isActive = infoPanel.activeInHierarchy;

            if (!isActive) {
                infoPanel.SetActive(true);
                infoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");
            } else {
                infoPanel.SetActive(false);
            }
            return;
        };
	}

    public void UpdateUI() {
        Reset();
        UpdateRewardState();
        UpdateRewardStateUI();
        UpdateButtonBackgroundSprite();
        UpdateRewards();

        // The localized template is filled with this slot's prize number, so prize 3 shows the
        // text with 3 in it.
        rewardLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_prize_x"), m_prizeNumber);
	}

    private void UpdateRewardState() {
        
        PlayerModel playerModel = Main.GetInstance().pm;

        // With 2 watched and 1 completed, prize 3 is Active, prize 2 is Processing (2 <= 2 but 2 >
        // 1), prize 1 is Completed and prize 4 is Locked; the Active check runs first and returns
        // early.
        bool currentPrize = m_prizeNumber == (playerModel.GetDailyVideosWatched() + 1);
        bool isCompleted = m_prizeNumber <= playerModel.GetDailyVideosWatched();
        bool isProcessing = m_prizeNumber > playerModel.GetDailyVideosCompleted();

        if (currentPrize) {
            m_rewardState = VideoRewardState.Active;
            return;
        }

        if (isCompleted) {
            if (isProcessing) {
                m_rewardState = VideoRewardState.Processing;
            } else {
                m_rewardState = VideoRewardState.Completed;
            }
            
            return;
        }

        m_rewardState = VideoRewardState.Locked;
    }

    /// <summary>
    /// Hides every state and position object so the next refresh starts from nothing shown.
    /// </summary>
    public void Reset() {
        firstSlotButton.SetActive(false);
        nextSlotButton.SetActive(false);
        lastSlotButton.SetActive(false);

        firstSlotButtonSelected.SetActive(false);
        nextSlotButtonSelected.SetActive(false);
        lastSlotButtonSelected.SetActive(false);

        goalCheckmark.SetActive(false);
        goalExclaimationMark.SetActive(false);
        claimButton.SetActive(false);
        goalMotion.SetActive(false);
        goalItemSprite.gameObject.SetActive(false);
        goalItemSpriteClaimed.gameObject.SetActive(false);
        lockSprite.gameObject.SetActive(false);
        lockedState.SetActive(false);
        claimedState.SetActive(false);
        loadingWin.SetActive(false);
    }

	public void PlayChestOpenAnimation() {
		chestOpen.Play();
	}

	private void UpdateRewards()
	{
		// The size depends only on how many rewards this prize has, so every item in the slot gets
		// the same size.
		VideoRewardSlotSize size = GetrewardSlotSize(rewards.Length);
        RewardSlotController rewardSlotController;

        for(int i = 0; i < rewards.Length; i++)
		{
            // Existing controllers are reused and re-initialized; only when the list is shorter is
            // a new item cloned from the template under the table and added to the list.
            if (i < m_rewardSlots.Count) {
                rewardSlotController = m_rewardSlots[i];
                rewardSlotController.Init(rewards[i], size);
                rewardSlotController.gameObject.SetActive(true);

            } else {
					GameObject slot = NGUITools.AddChild(slotsTable.gameObject, rewardSlot);
				NGUITools.SetActive(slot, true);

                rewardSlotController = slot.GetComponent<RewardSlotController>();
                rewardSlotController.Init(rewards[i], size);
                m_rewardSlots.Add(rewardSlotController);
			}
        }

	    // The template object is hidden after cloning so it doesn't appear as an extra item.
	    rewardSlot.SetActive(false);

        scrollView.ResetPosition();

        // The scroll bar is switched after the UI has settled and is shown only when there is more
        // than one reward to scroll through.
        Util.WaitForUI(() => {
            scrollView.verticalScrollBar.gameObject.SetActive((rewards.Length > 1));
        });
	}

    /// <summary>
    /// One reward gives Large, two give Medium, and any other count, zero included, gives Small.
    /// </summary>
    private VideoRewardSlotSize GetrewardSlotSize(int rewardCount) {
        if (rewardCount == 1)
        {
            return VideoRewardSlotSize.Large;
        }

        if (rewardCount == 2)
        {
            return VideoRewardSlotSize.Medium;
        }

        return VideoRewardSlotSize.Small;
    }

    private void UpdateRewardStateUI() {
        switch (m_rewardState) {
            case VideoRewardState.Completed:

            goalCheckmark.SetActive(true);
            claimedState.SetActive(true);
            goalItemSpriteClaimed.gameObject.SetActive(true);
            break;

            case VideoRewardState.Processing:
            loadingWin.SetActive(true);
            break;

            case VideoRewardState.Active:

            goalItemSprite.gameObject.SetActive(true);
            goalExclaimationMark.SetActive(true);
            claimButton.SetActive(true);
            goalMotion.SetActive(true);
            break;

            case VideoRewardState.Locked:

            goalItemSprite.gameObject.SetActive(true);
            lockSprite.gameObject.SetActive(true);
            lockedState.SetActive(true);

            // Prizes before the last get the watch-to-unlock text and the last prize gets the
            // watch-all text; a prize number above rewardCount keeps whatever lock text it had.
            int rewardCount = m_videoWinController.rewardCount;

            if (m_prizeNumber < rewardCount) {
                lockLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_watch_to_unlock");
                break;

            } else if (m_prizeNumber == rewardCount) {
                lockLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_watch_all_to_unlock");
            }

            break;
        }

    }

    /// <summary>
    /// Prize 1 uses the first button, prizes 2 to rewardCount - 1 the middle one and prize
    /// rewardCount the last; with rewardCount 1, prize 1 takes the first branch, and a prize above
    /// rewardCount shows no button because Reset hid them all.
    /// </summary>
    private void UpdateButtonBackgroundSprite() {

        int rewardCount = m_videoWinController.rewardCount;

        if (m_prizeNumber == 1) {
            firstSlotButton.SetActive(true);
            firstSlotButtonSprite.spriteName = GetButtonSpriteName(1);
            firstSlotButtonSelected.SetActive(m_rewardState == VideoRewardState.Active);

        } else if (m_prizeNumber > 1 && m_prizeNumber < rewardCount) {
            nextSlotButton.SetActive(true);
            nextSlotButtonSprite.spriteName = GetButtonSpriteName(2);
            nextSlotButtonSelected.SetActive(m_rewardState == VideoRewardState.Active);

        } else if (m_prizeNumber == rewardCount) {
            lastSlotButton.SetActive(true);
            lastSlotButtonSprite.spriteName = GetButtonSpriteName(3);
            lastSlotButtonSelected.SetActive(m_rewardState == VideoRewardState.Active);
        }
    }

    /// <summary>
    /// Processing shares the done sprite with Completed; the empty string is returned only for a
    /// value outside the four states.
    /// </summary>
    private string GetButtonSpriteName(int spriteIndex) {
        switch (m_rewardState) {
            case VideoRewardState.Completed:
            case VideoRewardState.Processing:
            return string.Format(SPRITE_BUTTON_COMPLETED, spriteIndex);

            case VideoRewardState.Active:
            return string.Format(SPRITE_BUTTON_ACTIVE, spriteIndex);

            case VideoRewardState.Locked:
            return string.Format(SPRITE_BUTTON_LOCKED, spriteIndex);
        }

        return string.Empty;
    }

    /// <summary>
    /// Logs the click, then if the ad starts it mutes music when enabled; if the ad doesn't start
    /// and no video is available it logs that and shows an error; if it doesn't start while a video
    /// is available nothing more happens.
    /// </summary>
    private void WatchVideoAd() {
        Analytics.GetEvent<FyberEvent>().VideoClick();

        if(AdMgr.ShowDailyVideo()) {
            if (Main.GetInstance().player.IsMusicEnabled()) {
                AudioMgr.ToggleMusic(false);
            }

        } else if (!AdMgr.IsVideoAvailable) {
            Analytics.GetEvent<FyberEvent>().VideoNotAvailable();
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_error"));
        }
    }

    /// <summary>
    /// Shows or hides the loading window directly; the next UpdateUI resets it from the derived
    /// state.
    /// </summary>
    public void SetVideoLoadingActive(bool active) {
        loadingWin.SetActive(active);
    }
}
