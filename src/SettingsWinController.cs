/*
 * Runs an NGUI settings window. UpdateUI is the entry point: on its first call it runs Init, which
 * localizes every label, builds the grid buttons from m_cheatList and wires click handlers for
 * audio, language, device linking, the download opt-in, login, linking and purchases; every call
 * then runs UpdatePanel to repaint connection and download states. panelShown keeps the window
 * from being registered with WinMgr twice, and ClosePanel clears it. toyInFlight is shared by the
 * login click handler, UpdatePanel, FixedUpdate and OnSoftReset, and holds the login button in its
 * waiting look while a ConnectTo request is outstanding.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
public class SettingsWinController : MonoBehaviour
{
	public UILabel title;
    public UILabel locLabel;
    public GameObject scrollPanel;
    public GameObject displayPanel;
    public GameObject button;
    public GameObject musicButton;
    public GameObject soundEffectsButton;
    public GameObject languageButton;
    public GameObject languageLoadingWin;
    public GameObject languageCloseButton;
	public GameObject googlePlayButton;
    public GameObject gameCenterWin;
	public GameObject linkDeviceButton;
	public GameObject facebookButton;
    public GameObject languageEntryButton;
    public GameObject likeButton;
    public GameObject notificationsButton;
    public UILabel notificationsLabel;
    public UILabel notificationsButtonLabel;
    public UILabel linkDeviceButtonLabel;
    public UILabel deviceLabel;
    public UILabel googlePlayLabel;
    public UILabel gameCenterLabel;
    public UILabel musicLabel;
    public UILabel SFXLabel;
    public UILabel facebookLabel;
    public UILabel languageLabel;
    public UISprite musicSprite;
	public UISprite deviceSprite;
    public UISprite SFXSprite;
    public UILabel playerId;
    public GameObject downloadButton;
    public UILabel downloadLabel;
    public UILabel downloadButtonLabel;
    public GameObject downloadCheckSprite;
    public GameObject worldPanel;
    public GameObject asiaPanel;
    public GameObject toyLogin;
    public GameObject toyLink;
    public GameObject toyPurchases;
    public UILabel toyLoginLabel;
   	public UILabel toyLinkLabel;
    public UILabel toyPurchasesTitle;
    public UILabel toyPurchasesLabel;
    public UILabel AudioLabel;
    public UILabel ConnectLabel;
    public UIGrid buttonGrid;
    public UIGrid scrollGrid;
    public GameObject closeButton;
    public List<UIButton> m_locList; 
    public UITweener panelAnimation;
    /// <summary>
    /// Set by UpdateUI after its first Init, so Init runs at most once per component and later
    /// calls go straight to UpdatePanel.
    /// </summary>
    private bool initCalled = false;
    /// <summary>
    /// True from the moment a login request starts until its ConnectTo callback runs. While set,
    /// login taps are ignored, UpdatePanel paints the button DEAD and FixedUpdate leaves it alone.
    /// </summary>
    private bool toyInFlight = false;
    /// <summary>
    /// Placement id passed to ToyHelper.showBanner before the customer service plate opens.
    /// </summary>
    private const string CustomerServicePlacement = "11";
    /// <summary>
    /// Compared with the integer value of NPA.Toy.Instance.GetLoginType(). The link button is green
    /// and opens the link device window only when the two are equal.
    /// </summary>
    private const int PoeLoginType = 9999;
    /// <summary>
    /// True from the opening animation until ClosePanel. Init and UpdatePanel test it so the window
    /// is registered with WinMgr and animated forward only once per opening.
    /// </summary>
    public bool panelShown { get; private set; }
    /// <summary>
    /// One list-built grid button: its caption, its click action and an optional callback that
    /// recolors the button.
    /// </summary>
    class SettingsButton
    {
        public string text;
        public Action onClick;
        public Action<UIButtonColor> setColor;
        public UIButtonColor buttonColor;
        public SettingsButton(string text, Action onClick)
        {
            this.text = text;
            this.onClick = onClick;
            this.setColor = null;
        }
        /// <summary>
        /// Wraps onClick so setColor runs after every click. It reads buttonColor when the click
        /// happens, which works because Init fills that field before any click can occur.
        /// </summary>
        public SettingsButton(string text, Action onClick, Action<UIButtonColor> setColor)
        {
            this.text = text;
            this.setColor = setColor;
            this.onClick = () =>
            {
                onClick();
                setColor(this.buttonColor);
            };
        }
    }
    /// <summary>
    /// Filled by CreateCheats inside Init. Each entry becomes one clone of the template button
    /// under buttonGrid.
    /// </summary>
    List<SettingsButton> m_cheatList;
	/// <summary>
	/// Login-button looks: ACTIVE is green with the login caption, DISCONNECT is red with the
	/// logout caption, and DEAD is the dead sprite with a please-wait caption.
	/// </summary>
	public enum ButtonState
	{
		ACTIVE,
		DISCONNECT,
		DEAD
	}
    /// <summary>
    /// Appends two entries, customer service and credits, both built with the two-argument
    /// constructor, so neither recolors. m_cheatList must already exist, which is why Init
    /// allocates it first.
    /// </summary>
    public void CreateCheats()
    {
        m_cheatList.Add(
            new SettingsButton(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_customer_service"),
                () =>
                {
					// The settings window is hidden before the banner and plate appear.
					WinMgr.GetInstance().HideSettingsWin();
                    Analytics.GetEvent<DialogEvent>().GlobalMessage("customer_service", string.Empty, 0);
                    // Collects the player's name, numeric id, OS, data version and market as the
                    // info handed to the customer service plate.
                    NPA.NPCSInfo csInfo = new NPA.NPCSInfo();
                    csInfo["UserName"] = Main.GetInstance().pm.id.name;
                    csInfo["UserID"] = Main.GetInstance().pm.id.id.ToString();
                    csInfo["OS"] = SystemInfo.operatingSystem;
                    csInfo["ClientVersion"] = Main.GetInstance().GetDataVersion(false);
                    csInfo["Market"] = "Google";
                    // The plate is opened from the banner's callback, so it appears only after
                    // showBanner calls back.
                    ToyHelper.Instance.showBanner(CustomerServicePlacement, ()=>{
                        NPA.Toy.Instance.ShowPlate(0, csInfo, ToyHelper.Instance.OnActionPerformedResult);
                    });

                }));
        m_cheatList.Add(
            new SettingsButton(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_credits"),
                () =>
                {
                    WinMgr.GetInstance().HideSettingsWin();
                    WinMgr.GetInstance().ShowCreditsWin();
                }
                ));
    }
    /// <summary>
    /// Unity calls this each time the object is enabled, so the audio checkmarks resync with the
    /// player's stored settings on every opening.
    /// </summary>
    public void OnEnable()
    {
        SetAudioButtonState();
    }
    /// <summary>
    /// Clears the in-flight flag so a login request cut off by a soft reset does not keep taps
    /// blocked. FixedUpdate then repaints the button from the real connection state.
    /// </summary>
    public void OnSoftReset()
	{	
		toyInFlight = false;
	}
    /// <summary>
    /// Meant to run once. Each call adds another set of grid buttons to buttonGrid and reassigns
    /// all the handlers, so UpdateUI guards it with initCalled.
    /// </summary>
    public void Init()
    {
		m_cheatList = new List<SettingsButton>();
		CreateCheats();
		
        title.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings"); 
        AudioLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_audio");
        ConnectLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_connect");

		toyInFlight = false;
		toyLoginLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_login");
		toyLinkLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_title");

        toyPurchasesTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_purchases_title");
        toyPurchasesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_purchases_button");

        // The template button is parented under the window and hidden. It is only copied by
        // AddChild, and since the clones start inactive too, each one is activated after setup.
        Util.Parent(button.gameObject, gameObject);
        button.gameObject.SetActive(false);

        // Same treatment for the language entry template, which InitLanguageScrollEntries clones.
        Util.Parent(languageEntryButton, gameObject);
        languageEntryButton.SetActive(false);


        foreach (SettingsButton s in m_cheatList)
        {
            GameObject newButton = NGUITools.AddChild(buttonGrid.gameObject, button.gameObject);
            // The clone must contain an Animation child holding a TitleLabel with a UILabel, or
            // this lookup throws.
            var buttonLabel = newButton.transform.Find("Animation").transform.Find("TitleLabel").GetComponent<UILabel>();
            buttonLabel.text = s.text;
            
            InputHandler handler = newButton.AddComponent<InputHandler>();
            handler.OnClickEventCallback += new InputHandler.OnClickEvent(s.onClick);

            // Only entries with a color callback capture the clone's UIButtonColor; the callback
            // is then run once to set the starting color.
            if (s.setColor != null)
            {
                s.buttonColor = newButton.GetComponent<UIButtonColor>();
                s.setColor(s.buttonColor);
            }
            
            newButton.SetActive(true);
        }

        // Asks the grid to lay out the new children on its next update.
        buttonGrid.repositionNow = true;
        
        DBG.AddEventHistory("chat_toggle_click");
        // On the first UpdateUI this registers and animates the window, so the same check in the
        // UpdatePanel call that follows finds panelShown already set and skips.
        if (!panelShown)
        {
            WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, WinMgr.GetInstance().HideSettingsWin);
            panelAnimation.PlayForward();
            panelShown = true;
        }
        // The component check keeps a second close handler from being added, since UpdatePanel
        // runs the same block.
        if (closeButton.GetComponent<InputHandler>() == null)
        {
            InputHandler ih = closeButton.AddComponent<InputHandler>();
            ih.OnClickAction = (() =>
            {
                WinMgr.GetInstance().HideSettingsWin();
            });
        }

        gameCenterWin.SetActive(false);
        // When ScalabilityMgr.IsKindle() is true the Google Play button is hidden and its label is
        // left unset.
        if (ScalabilityMgr.IsKindle())
        {
            googlePlayButton.SetActive(false);
        }
        else
        {
            googlePlayButton.SetActive(true);
            googlePlayLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_googleplay");
            if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.GOOGLEPLAY))
            {
                HandleSocialButtonDisplay(googlePlayButton, true);
            }
            else
            {
                HandleSocialButtonDisplay(googlePlayButton, false);
            }
        }

        facebookLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_facebook");
        if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.FACEBOOK))
        {
            HandleSocialButtonDisplay(facebookButton, true);
        }
        else
        {
            HandleSocialButtonDisplay(facebookButton, false);
        }

        SetAudioButtonState();

        // Opens on the main display with the language list closed; locLabel shows the current
        // language's display name.
        scrollPanel.SetActive(false);
        displayPanel.SetActive(true);
		languageLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_language");
        locLabel.text = LocMgr.instance.GetLanguageDisplayName(LocMgr.instance.Language);
        
        deviceLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_device");
        linkDeviceButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_device_button");
        
        // Flips the stored music setting, tells AudioMgr and animates the checkmark to match. The
        // sound effects handler below flips only the stored setting and the checkmark.
        UIEventListener.Get(musicButton).onClick =  delegate(GameObject go)
        {
            if (Main.GetInstance().player.IsMusicEnabled() == false)
            {
                Main.GetInstance().player.SetMusicEnabled(true);
                AudioMgr.ToggleMusic(true);
                HandleSoundButtonDisplay(musicButton, true);
            }
            else
            {
                Main.GetInstance().player.SetMusicEnabled(false);
                AudioMgr.ToggleMusic(false);
                HandleSoundButtonDisplay(musicButton, false);
            }
        };
        UIEventListener.Get(soundEffectsButton).onClick = delegate(GameObject go)
        {
            if (Main.GetInstance().player.IsSoundEnabled() == false)
            {
                Main.GetInstance().player.SetSoundEnabled(true);
                HandleSoundButtonDisplay(soundEffectsButton, true);
            }
            else
            {
                Main.GetInstance().player.SetSoundEnabled(false);
                HandleSoundButtonDisplay(soundEffectsButton, false);
            }
        };
        // While GlobalVars.UnlockLanguages is false, a fixed message is shown instead. Otherwise
        // taps are ignored while the loading window is active, that is while a language change is
        // running; after that the list is built (only the first time) and opened.
        UIEventListener.Get(languageButton).onClick = delegate(GameObject go)
        {
            DBG.AddEventHistory("SettingWinController_languageButton_click");
            if(!GlobalVars.UnlockLanguages)
            {
                GlobalMessage.Add("Currently only English is supported");
            }
            else
            {
                if (languageLoadingWin.gameObject.activeSelf)
                    return;

                InitLanguageScrollEntries();
                scrollPanel.SetActive(true);
            }
        };
        UIEventListener.Get(languageCloseButton).onClick = delegate(GameObject go)
        {
            scrollPanel.SetActive(false);
        };

        UIEventListener.Get(linkDeviceButton).onClick = delegate(GameObject go)
        {
            WinMgr.GetInstance().ShowLinkDeviceWin();
        };

        // dgs takes the value of GlobalVars.BundlePromptEventAos; when it is false the download
        // row is hidden and no handler is attached.
        bool dgs = true;
        dgs = GlobalVars.BundlePromptEventAos;
        if (dgs)
        {
            downloadButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_download_title");
            downloadLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_download_description");
            UIEventListener.Get(downloadButton).onClick = delegate(GameObject go)
            {
                // The checkmark's current visibility decides the new permission: a visible mark is
                // hidden and the event_loc gate is revoked, and the reverse grants it.
                if (downloadCheckSprite.gameObject.activeSelf)
                {
                    downloadCheckSprite.gameObject.SetActive(false);
                    Main.GetInstance().ChangePermission(Main.DownloadGate.event_loc, false);
                }
                else
                {
                    downloadCheckSprite.gameObject.SetActive(true);
                    Main.GetInstance().ChangePermission(Main.DownloadGate.event_loc, true);
                }
            };
        }
        else
        {
            downloadButton.SetActive(false);
        }

        // The world panel is always hidden and the asia panel always shown.
        worldPanel.SetActive(false);
        asiaPanel.SetActive(true);

        // Ignored while a request is in flight. When connected it asks for confirmation and
        // disconnects only on yes. The else-if re-tests the negation, so it runs whenever the
        // player is not connected: the button goes DEAD, the flag is set and ConnectTo starts.
        UIEventListener.Get(toyLogin).onClick = delegate(GameObject go)
        {
            if (toyInFlight == false)
            {
                if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.NXTOY))
                {
                    WinMgr.GetInstance().ShowYesNoPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("asia_settings_log_out_title"), Main.GetInstance().miscMessagesMgr.GetWithLoc("asia_settings_log_out_body"), () =>
                    {
                        SocialNetworkMgr.instance.DisconnectFrom(SocialNetwork.NXTOY);
                    });
                }
				else if (!SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.NXTOY))
				{
					HandleToyButtonDisplay(toyLogin, ButtonState.DEAD);
					toyInFlight = true;

					SocialNetworkMgr.instance.ConnectTo(SocialNetwork.NXTOY, (bool success, NPA.NPErrorCode errorCode)=>
					{
						// Success paints the logout look. Failure shows an error popup unless the
						// user cancelled, then restores the login look. In both cases the flag is
						// cleared last.
						if (success == true)
						{
							HandleToyButtonDisplay(toyLogin, ButtonState.DISCONNECT);
						}
						else
						{
							if(errorCode != NPA.NPErrorCode.USER_CANCEL_LOGIN)
							{
	                            // The body appends the localized player-id prefix and Main.pid
	                            // after the error text. The confirm callback is empty, so its
	                            // try-again button starts no new request.
	                            WinMgr.GetInstance().ShowConfirmPopup(
	                                Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"),
	                                Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" 
	                                + Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid,
	                                () => {},                            
	                                Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
							}
							HandleToyButtonDisplay(toyLogin, ButtonState.ACTIVE);
						}
						toyInFlight = false;
					});
				}
            }
        };
		
		// A tap does something only when the login type equals PoeLoginType; UpdatePanel paints
		// the button DEAD otherwise.
		UIEventListener.Get(toyLink).onClick = delegate(GameObject go)
        {
			if ((int)NPA.Toy.Instance.GetLoginType() == PoeLoginType)
            {
                WinMgr.GetInstance().ShowLinkDeviceWin();
            }
        };

        // Purchase info
        if (Main.GetInstance().countryMgr.IsJapan() && GlobalVars.EnablePurchasedResourceDisplay)
        {
            toyPurchases.SetActive(true);
            toyPurchasesTitle.gameObject.SetActive(true);
            toyPurchasesLabel.gameObject.SetActive(true);
            UIEventListener.Get(toyPurchases).onClick = delegate(GameObject go)
            {
                WinMgr.GetInstance().ShowPurchaseInfoWin();
            };
        }
        else
        {
            toyPurchases.SetActive(false);
            toyPurchasesTitle.gameObject.SetActive(false);
            toyPurchasesLabel.gameObject.SetActive(false);
        }

        // Built as localized prefix + NPACode + five spaces + "v" + version. With prefix "ID: ",
        // code "AB12" and version "1.0" the text is "ID: AB12     v1.0".
        playerId.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + ToyHelper.Instance.User.NPACode + "     v" + Main.GetInstance().buildVersion.DisplayVersionString;

        // The notifications row appears, with its labels and handler, only when
        // NotificationFilteringEnabled is on.
        if (GlobalVars.NotificationFilteringEnabled)
        {
            notificationsButton.SetActive(true);
            notificationsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_settings_title");
            notificationsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_settings_button");

            UIEventListener.Get(notificationsButton).onClick = delegate(GameObject go)
            {
                WinMgr.GetInstance().ShowNotificationsSettingsWin();
            };
        }
        else
        {
            notificationsButton.SetActive(false);
        }
    }

    /// <summary>
    /// First call: Init, then UpdatePanel, then the flag is set. Later calls: UpdatePanel only. The
    /// player id line is rewritten every time so it picks up the current NPACode and version.
    /// </summary>
    public void UpdateUI()
    {
        if (initCalled == false)
        {
            Init();
            UpdatePanel();
            initCalled = true;
        }
        else
        {
            UpdatePanel();
        }

        playerId.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + ToyHelper.Instance.User.NPACode + "     v" + Main.GetInstance().buildVersion.DisplayVersionString;
    }

    /// <summary>
    /// Re-registers and animates the window if it was closed, resyncs the download checkmark, makes
    /// sure the close handler exists, then repaints the social, login and link buttons from current
    /// state.
    /// </summary>
    public void UpdatePanel()
    {
        DBG.AddEventHistory("chat_toggle_click");
        if (!panelShown)
        {
            WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, WinMgr.GetInstance().HideSettingsWin);
            panelAnimation.PlayForward();
            panelShown = true;
        }
        SetBundleDownloadState();
        if (closeButton.GetComponent<InputHandler>() == null)
        {
            InputHandler ih = closeButton.AddComponent<InputHandler>();
            ih.OnClickAction = (() =>
            {
                WinMgr.GetInstance().HideSettingsWin();
            });
        }


        if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.FACEBOOK))
        {
            HandleSocialButtonDisplay(facebookButton, true);
        }
        else
        {
            HandleSocialButtonDisplay(facebookButton, false);
        }

        if (SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.GOOGLEPLAY))
        {
            HandleSocialButtonDisplay(googlePlayButton, true);
        }
        else
        {
            HandleSocialButtonDisplay(googlePlayButton, false);
        }

        // Not connected and in flight gives DEAD; not connected and idle gives ACTIVE; connected
        // gives DISCONNECT.
        if (!SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.NXTOY))
        {
			if (toyInFlight)
			{
				HandleToyButtonDisplay(toyLogin, ButtonState.DEAD);
			}
			else
			{
				HandleToyButtonDisplay(toyLogin, ButtonState.ACTIVE);
			}
        }
        else
        {
            HandleToyButtonDisplay(toyLogin, ButtonState.DISCONNECT);
        }
        // The link button is green only when the login type equals PoeLoginType, otherwise DEAD,
        // matching its click handler's check.
        if ((int)NPA.Toy.Instance.GetLoginType() == PoeLoginType)
        {
            HandleToyButtonDisplay(toyLink, ButtonState.ACTIVE);
        }
        else
        {
            HandleToyButtonDisplay(toyLink, ButtonState.DEAD);
        }
    }
    /// <summary>
    /// Sets the music and sound effects captions and plays each checkmark tween forward or backward
    /// according to the player's stored flags.
    /// </summary>
    private void SetAudioButtonState()
    {
        musicLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_music");
        if (Main.GetInstance().player.IsMusicEnabled() == false)
            HandleSoundButtonDisplay(musicButton, false);
        else
            HandleSoundButtonDisplay(musicButton, true);

        SFXLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_sfx");
        if (Main.GetInstance().player.IsSoundEnabled() == false)
            HandleSoundButtonDisplay(soundEffectsButton, false);
        else
            HandleSoundButtonDisplay(soundEffectsButton, true);
    }

    /// <summary>
    /// The checkmark follows IsEventLocBundlesGranted, so on each UpdatePanel the stored permission
    /// replaces whatever the toggle last showed.
    /// </summary>
    private void SetBundleDownloadState()
    {
        downloadCheckSprite.gameObject.SetActive(Main.GetInstance().player.IsEventLocBundlesGranted());

    }

    /// <summary>
    /// Set after the first build and never cleared, so the language list is built once per
    /// component.
    /// </summary>
    bool m_init = false;
    public void InitLanguageScrollEntries()
    {
        if (m_init == true)
            return;

        // j is the language's position in the full LocMgr list and also counts skipped entries.
        // With languages [A, B, C] where B is skipped as Asian, the entries are named "0" and "2",
        // and tapping C passes 2 to ChangeLanguage.
        int j = 0; // Don't use i because some languages may be skipped
        foreach (string s in LocMgr.instance.Languages)
        {
            if(!GlobalVars.UnlockAsianLanguages && LocMgr.IsAsianLanguage(s))
            {
                j++;
                continue;
            }
            // In ship builds, languages for which LocMgr.Is1337 is true are left out.
            if (Util.IsShipBuild() && LocMgr.Is1337(s))
            {
                j++;
                continue;
            }

            GameObject newEntry = NGUITools.AddChild(scrollGrid.gameObject, languageEntryButton);
            newEntry.name = j.ToString();
            UILabel newEntryLabel = newEntry.transform.Find("TitleLabel").GetComponent<UILabel>();
            string displayName = LocMgr.instance.GetLanguageDisplayName(s);
            newEntryLabel.text = displayName;

            // The index is parsed back from the entry's name, so entry names must stay numeric.
            // The loading window stays active, blocking the language button, until
            // ChangeLanguage's callback hides it.
            UIEventListener.Get(newEntry).onClick = delegate(GameObject go)
            {
                DBG.AddEventHistory("SettingsWinController_" + displayName + "_click");
                ShowLanguageLoadingWin(true);
                int i = int.Parse(go.name);
                LocMgr.instance.ChangeLanguage(i, delegate { ShowLanguageLoadingWin(false); });
                scrollPanel.SetActive(false);
            };

            newEntry.SetActive(true);
            j++;
        }
        scrollGrid.repositionNow = true;
        m_init = true;
    }

    public void ShowLanguageLoadingWin(bool show)
    {
        languageLoadingWin.SetActive(show);
    }
                
    /// <summary>
    /// Expects a Frame child with a UISprite, a TitleLabel child with a UILabel and a UIButton on
    /// the root. Setting normalSprite and pressedSprite as well as the frame keeps the chosen color
    /// through NGUI's own press state changes.
    /// </summary>
    public void HandleSocialButtonDisplay(GameObject button, bool shown)
    {
        if (shown)
        {
            button.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonGreen";
            button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_connected");
            button.GetComponent<UIButton>().normalSprite = "ButtonGreen";
            button.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
        }
        else
        {
            button.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonRed";
            button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_disconnected");
            button.GetComponent<UIButton>().normalSprite = "ButtonRed";
            button.GetComponent<UIButton>().pressedSprite = "ButtonRedDOWN";
        }
    }
    /// <summary>
    /// Sets the given button's frame and UIButton sprites for the state, and always writes
    /// toyLoginLabel with the caption for that state, whichever button is passed.
    /// </summary>
    public void HandleToyButtonDisplay(GameObject button, ButtonState state)
    {
        if (state == ButtonState.ACTIVE)
		{
			button.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonGreen";
			button.GetComponent<UIButton>().normalSprite = "ButtonGreen";
			button.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
            toyLoginLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_login");
		}
		else if (state == ButtonState.DEAD)
		{
            button.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonDEAD";
            button.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
            button.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";
            toyLoginLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait");
		}
        else
        {
            button.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonRed";
            button.GetComponent<UIButton>().normalSprite = "ButtonRed";
            button.GetComponent<UIButton>().pressedSprite = "ButtonRedDOWN";
            toyLoginLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_logout");
        }
    }

    /// <summary>
    /// Expects a checkSprite child with TweenScale and TweenAlpha; forward plays the show animation
    /// and reverse the hide animation.
    /// </summary>
    public void HandleSoundButtonDisplay(GameObject button, bool shown)
    {
        if (shown)
        {
            button.transform.Find("checkSprite").GetComponent<TweenScale>().PlayForward();
            button.transform.Find("checkSprite").GetComponent<TweenAlpha>().PlayForward();
        }
        else
        {
            button.transform.Find("checkSprite").GetComponent<TweenScale>().PlayReverse();
            button.transform.Find("checkSprite").GetComponent<TweenAlpha>().PlayReverse();
        }
    }
    /// <summary>
    /// Unregisters from WinMgr, closes the language list, plays the opening animation backward and
    /// clears panelShown, so the next UpdatePanel opens the window again. It also hides the
    /// purchase info window that the purchases row opens.
    /// </summary>
    public void ClosePanel()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
        scrollPanel.SetActive(false);
        panelAnimation.PlayReverse();
        panelShown = false;

        WinMgr.GetInstance().HidePurchaseInfoWin();
    }
    /// <summary>
    /// Runs SocialNetworkMgr's NetworkInitCheck with an empty callback.
    /// </summary>
    public void OnEnabled()
    {
        SocialNetworkMgr.instance.NetworkInitCheck(()=>{});
    }
    /// <summary>
    /// On every physics step while the window is active and no login is in flight, repaints the
    /// login button from the connection state. The DEAD look set during a request is left
    /// untouched.
    /// </summary>
    void FixedUpdate()
    {
        if (gameObject.activeSelf && !toyInFlight)
        {
            if (!SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.NXTOY))
            {
                HandleToyButtonDisplay(toyLogin, ButtonState.ACTIVE);
            }
            else
            {
                HandleToyButtonDisplay(toyLogin, ButtonState.DISCONNECT);
            }
        }
    }
}
