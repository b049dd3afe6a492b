/*
 * Runs one slot row in a speed-up window: the player commits owned units of a consumable toward a
 * timer, or in video mode watches a rewarded ad for one free unit. Init or InitForVideoRewards
 * must run first, since they set the consumable, the owned count and the owning controller that
 * later clicks call. Plus and minus clicks go through AddSpeedUp and RemoveSpeedUp, which tell the
 * controller to add or remove the consumable and keep m_amountAdded between zero and m_amount.
 * UpdateUI then redraws the count and the button art. In video mode the ad callbacks reuse
 * AddSpeedUp, ask the controller to apply the speed-up and count the view on the player model.
 */
using UnityEngine;

public class SpeedUpUseSlotController : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel amountLabel;
    public UILabel amountAddedLabel;
    public UISprite itemSprite;
    public GameObject minusButton;
    public UISprite minusButtonSprite;
    public GameObject plusButton;
    public UISprite plusButtonSprite;
    private UIButton minusButtonUI;
    private UIButton plusButtonUI;
    public GameObject activeContainer;

    /// <summary>
    /// Owning window; its time-added and time-left values decide whether more units may be added.
    /// </summary>
    private SpeedUpUseController m_speedUpUseWin;
    private Consumable m_consumable;
    /// <summary>
    /// m_amount is how many units this slot can commit; m_amountAdded is how many are committed,
    /// kept in the range 0..m_amount.
    /// </summary>
    private int m_amount;
    private int m_amountAdded;
    
    /// <summary>
    /// When true, UpdateUI does nothing, because the plus and minus controls are hidden in video
    /// mode.
    /// </summary>
    private bool m_isVideoRewardsSlot = false;
    public UILabel titleVideoLabel;
    public UILabel amountVideoLabel;
    public UILabel costVideoLabel;
    public GameObject disabledVideoFrame;
    public GameObject activeVideoFrame;
    public GameObject watchVideoButton;
    public GameObject addSubtractContainer;
    public GameObject videoButtonContainer;
    public UISprite videoButtonSprite;

    public void Init(Consumable consumable, int amount, SpeedUpUseController speedUpUseWin) {
        // The buttons are cached here because UpdateUI swaps their sprite names and would fail
        // before Init has run.
        minusButtonUI = minusButton.GetComponent<UIButton>();
        plusButtonUI = plusButton.GetComponent<UIButton>();

        m_consumable = consumable;
        m_amount = amount;
        m_speedUpUseWin = speedUpUseWin;
        m_amountAdded = 0;

        m_isVideoRewardsSlot = false;
        addSubtractContainer.gameObject.SetActive(true);
        videoButtonContainer.gameObject.SetActive(false);
        
        titleLabel.text = consumable.GetDisplayName();
        string strAmount = NumericFormatter.ToDelimitedString(amount);

        // Caps the displayed count: with a limit of 999 and an amount of 1500, the label reads
        // "x999+".
        if (m_amount > GlobalVars.CurrencyOverflowLimit)
        {
            strAmount = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
        }

        amountLabel.text = "x" + strAmount;
        
        // Starts at "0/amount" because nothing is committed yet.
        amountAddedLabel.text = NumericFormatter.ToDelimitedString(m_amountAdded) + "/" + strAmount;
        itemSprite.SetUISpriteNameUsingXmlId(consumable.GetSpriteName()); 
	    WinMgr.MakePixelPerfectTimesPercent(itemSprite, 0.8f);


        // The handlers are assigned with = rather than +=, so calling Init again replaces them
        // instead of stacking them.
        UIEventListener.Get(minusButton).onClick = delegate (GameObject go) { 
            DBG.AddEventHistory("speed_up_use_minus_click");
            RemoveSpeedUp(); 
        };
        UIEventListener.Get(plusButton).onClick = delegate (GameObject go) { 
            DBG.AddEventHistory("speed_up_use_plus_click");
            AddSpeedUp(); 
        };
    }

    public void InitForVideoRewards(SpeedUpUseController speedUpUseWin)
    {

        string key;
        int out_amount;
        // ParseInventoryKey returns the count and outputs the item key, which is then turned into
        // a tag to build the consumable.
        out_amount = Util.ParseInventoryKey(GlobalVars.VideoRewardSpeedUpItem, out key);

        TagEnum out_tag = Tag.GetTagFromString(key);
        
        m_consumable = new Consumable(out_tag, out_amount);
        // If the item has no config, the method returns before the slot is activated or its UI is
        // touched.
        if (m_consumable.GetConfig() == null)
        {
            return;
        }

        
        m_speedUpUseWin = speedUpUseWin;
        this.name = "SpeedUpVideoSlot";
        this.gameObject.SetActive(true);
        addSubtractContainer.gameObject.SetActive(false);
        videoButtonContainer.gameObject.SetActive(true);
        
        m_isVideoRewardsSlot = true;
        // One unit lets a single reward pass the cap check in AddSpeedUp.
        m_amount = 1;
        m_speedUpUseWin = speedUpUseWin;
        m_amountAdded = 0;

        titleVideoLabel.text = m_consumable.GetDisplayName();
        amountVideoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_remaining", Main.GetInstance().pm.GetSpeedupVideosRemaining());
        costVideoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_free");

        // The watch button is enabled only while the player has videos left.
        if (Main.GetInstance().pm.GetSpeedupVideosRemaining() > 0)
        {
            Util.EnableButton(watchVideoButton.GetComponent<UIButton>(), true, Util.ButtonColor.Blue);
        }
        else
        {
            Util.EnableButton(watchVideoButton.GetComponent<UIButton>(), false);
        }

        UIEventListener.Get(watchVideoButton).onClick = delegate (GameObject go)
       {
           DBG.AddEventHistory("speed_up_video_button_click");
           WatchVideo();
       };
    }

    private void WatchVideo()
    {
        // Clicks are ignored while an ad is already playing, so a second ad cannot start.
        if (AdMgr.InVideoAd)
        {
            return;
        }

        PlayerModel playerModel = Main.GetInstance().pm;

        Analytics.GetEvent<FyberEvent>().SpeedupVideoClick();
        if (playerModel.CanWatchSpeedupVideo())
        {
            // Returns whether the ad started; the rewarded and finished callbacks fire later.
            bool videoStarted = AdMgr.ShowSpeedupVideo(OnArchiveVideoRewarded, OnArchiveVideoFinished);

            if (videoStarted)
            {
                // The player model is saved and music is muted only when the ad actually started.
                Main.GetInstance().SavePlayerModel();

                if(Main.GetInstance().player.IsMusicEnabled())
                {
                    AudioMgr.ToggleMusic(false);
                }
            }
            else
            {
                // not available
                if (!AdMgr.IsVideoAvailable)
                {
                    // A failure is reported only when no video is available; other start failures
                    // show no message.
                    Analytics.GetEvent<FyberEvent>().SpeedupVideoNotAvailable();
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_error"));
                }
            }
            
        }
        else
        {
            // The wait shown is the reset time minus the current unwarped time.
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_no_speedups_remaining"), UIMarkup.GetTimeString(playerModel.GetSpeedupVideoResetTime() - Main.getUnwarpedTime())));
        }
    }


    public void UpdateUI() {
        if (m_isVideoRewardsSlot == false)
        {
            string strAmount = NumericFormatter.ToDelimitedString(m_amount);

            if (m_amount > GlobalVars.CurrencyOverflowLimit)
            {
                strAmount = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
            }

            amountAddedLabel.text = NumericFormatter.ToDelimitedString(m_amountAdded) + "/" + strAmount;

            // Plus goes grey once the added time covers the time left, or once every owned unit is
            // committed.
            if (m_speedUpUseWin.GetTimeAdded() >= m_speedUpUseWin.GetTimeLeft() || m_amountAdded == m_amount)
            {
                plusButtonSprite.SetUISpriteNameUsingXmlId("plus_button_disabled");
                plusButtonUI.normalSprite = "plusButtonGrey";
                plusButtonUI.hoverSprite = "plusButtonGrey";
                plusButtonUI.pressedSprite = "plusButtonGrey";
                plusButtonUI.disabledSprite = "plusButtonGrey";
            }
            else
            {
                plusButtonSprite.SetUISpriteNameUsingXmlId("plus_button");
                plusButtonUI.normalSprite = "plusButtonGreenUP";
                plusButtonUI.hoverSprite = "plusButtonGreenUP";
                plusButtonUI.pressedSprite = "plusButtonGreenDOWN";
                plusButtonUI.disabledSprite = "plusButtonGreenUP";
            }

            // Minus goes grey when nothing is committed, matching the guard in RemoveSpeedUp.
            if (m_amountAdded == 0)
            {
                minusButtonSprite.SetUISpriteNameUsingXmlId("minus_button_disabled");
                minusButtonUI.normalSprite = "minusButtonGrey";
                minusButtonUI.hoverSprite = "minusButtonGrey";
                minusButtonUI.pressedSprite = "minusButtonGrey";
                minusButtonUI.disabledSprite = "minusButtonGrey";
            }
            else
            {
                minusButtonSprite.SetUISpriteNameUsingXmlId("minus_button");
                minusButtonUI.normalSprite = "minusButton";
                minusButtonUI.hoverSprite = "minusButton";
                minusButtonUI.pressedSprite = "minusButtonDOWN";
                minusButtonUI.disabledSprite = "minusButton";
            }

            // The active highlight shows while at least one unit is committed.
            activeContainer.SetActive(m_amountAdded > 0);
        }
    }

    private void RemoveSpeedUp() {
        // Does nothing at zero, so the controller never gets more removals than additions.
        if (m_amountAdded > 0) {
            m_speedUpUseWin.RemoveSpeedUp(m_consumable);
            m_amountAdded--;
        }
        UpdateUI();
    }
	
    private void AddSpeedUp() {
		
        // If time left is 600 and 600 is already added, the player sees a message and the method
        // returns without calling UpdateUI.
        if (m_speedUpUseWin.GetTimeAdded() >= m_speedUpUseWin.GetTimeLeft()) {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_add_error"));
            return;
        }
		
        // At the cap the click does nothing, but UpdateUI still refreshes the buttons.
        if (m_amountAdded < m_amount) {
            m_speedUpUseWin.AddSpeedUp(m_consumable);
            m_amountAdded++;
        }
        UpdateUI();
    }

    public void OnArchiveVideoRewarded()
    {
        // With m_amount at 1, this adds at most one unit. ApplyVideoSpeedUp runs even if
        // AddSpeedUp returned early.
        AddSpeedUp();
        m_speedUpUseWin.ApplyVideoSpeedUp();

    }


    public void OnArchiveVideoFinished()
    {
        // Each finished video counts as one view, whether or not a reward fired.
        Main.GetInstance().pm.AddSpeedupVideoViews(1);
    }

}
