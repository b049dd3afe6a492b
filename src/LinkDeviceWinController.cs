/*
 * Drives a multi-screen window for linking the game account between devices through a code on the
 * TOY network. Three sub-windows (a two-button choice, a code input and a notification) share a
 * few buttons. m_currentMenu records which screen is showing, so each click handler knows what its
 * button means, and m_lastMenu tells the back button where to return. Init must run once to wire
 * the handlers before the Load and Set methods are used. Picking a code path hides the window and
 * hands off to ToyHelper, while FixedUpdate refreshes a code-expiry countdown.
 */
using UnityEngine;

public class LinkDeviceWinController : MonoBehaviour {
    public GameObject activeWin;
    public GameObject notificationWin;
    public GameObject inputWin;
    public GameObject closeButton;
    public GameObject backButton;
    public GameObject activeConfirmButton;
    public GameObject activeDenyButton;
    public GameObject inputConfirmButton;
    public GameObject notificationConfirmButton;
    public UILabel activeConfirmButtonLabel;
    public UILabel activeDenyButtonLabel;
    public UILabel inputConfirmButtonLabel;
    public UILabel notificationConfirmButtonLabel;
    public UILabel titleLabel;
    public UILabel activeBodyLabel;
    public UILabel activeDescLabel;
    public UILabel inputBodyLabel;
    public UILabel inputDescLabel;
    public UILabel inputInputLabel;
    public UILabel inputDurationLabel;
    public UILabel notificationBodyLabel;
    public Collider inputInputCollider;
    
    /// <summary>
    /// Set to true when the player picks the old-device option on the account-type screen and to
    /// false for the new-device option; the device-type screen's second button reads it to choose
    /// between the give-code and enter-code paths.
    /// </summary>
    private bool m_isOldDevice;
    /// <summary>
    /// Screen the back button returns to; set to None on the first screen of each flow.
    /// </summary>
    private DeviceMenu m_lastMenu;
    private DeviceMenu m_currentMenu;
    /// <summary>
    /// Identifies the screen currently shown, so the shared confirm, deny and notification buttons
    /// can branch on it.
    /// </summary>
    private enum DeviceMenu {
        None,
        LoadAccountType,
        LoadDeviceType,
        LoadNetworkConnect,
        LoadEnterCode,
        LoadGiveCode,
        LoadNotification
    }
    
    /// <summary>
    /// Time of the last accepted input confirmation, used for the two-second click cooldown.
    /// </summary>
    private double m_lastConfirmClick;
    private double m_lastCodeGeneration;
    private string m_lastCode;

    /// <summary>
    /// Returns m_isOldDevice, so true means the player chose the old-device path.
    /// </summary>
    public bool GetDeviceAccountType() {
        return m_isOldDevice;
    }

    /// <summary>
    /// The handlers read m_currentMenu when clicked, not when attached, so they follow whichever
    /// screen is current at that moment.
    /// </summary>
    public void Init() {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_title");
    
        UIEventListener.Get(closeButton).onClick = delegate {
            WinMgr.GetInstance().HideLinkDeviceWin();
        };
        
        UIEventListener.Get(backButton).onClick = delegate {
            // From the device-type screen (last menu LoadAccountType) and from the notification
            // screen (last menu LoadDeviceType) alike, back lands on the account-type screen.
            if (m_lastMenu == DeviceMenu.LoadAccountType) {
                LoadAccountType();
            }
            else if (m_lastMenu == DeviceMenu.LoadDeviceType) {
                LoadAccountType();
            }
        };
        
        // The confirm button starts hidden; its handler is attached anyway and runs whenever the
        // button is shown.
        activeConfirmButton.SetActive(false);
        UIEventListener.Get(activeConfirmButton).onClick = delegate {
            // On the account-type screen this button means old device and starts the give-code
            // flow; on the device-type screen it opens the sign-in notification.
            if (m_currentMenu == DeviceMenu.LoadAccountType) {
                // Old device, get Give Code
                m_isOldDevice = true;
                SetGiveCode();
            }
            else if (m_currentMenu == DeviceMenu.LoadDeviceType) {
                // Sign in / Sign Up
                SetNotification();
            }
        };
        
        UIEventListener.Get(activeDenyButton).onClick = delegate {
            // On the account-type screen this button means new device and starts the enter-code
            // flow.
            if (m_currentMenu == DeviceMenu.LoadAccountType) {
                // New Device, get Enter Code
                m_isOldDevice = false;
                SetEnterCode();
            }
            else if (m_currentMenu == DeviceMenu.LoadDeviceType) {
                // Sign in with another
                if (m_isOldDevice) {
                    SetGiveCode();
                }
                else {
                    SetEnterCode();
                }
            }
        };
        
        UIEventListener.Get(inputConfirmButton).onClick = delegate {
            double time = Main.getTime();
            // Cooldown check: with the last accepted click at 10.0, a click at 11.5 fails (12.0 <
            // 11.5 is false) and shows the cooldown message, while a click at 12.5 passes;
            // rejected clicks do not move the timestamp.
            if (m_lastConfirmClick + 2f < time) {
                m_lastConfirmClick = time;
                SocialNetwork networkToLink = SocialNetwork.NXTOY;
                // A blank or whitespace-only entry stops here with no message, although the
                // cooldown timestamp has already been updated.
                string code = inputInputLabel.text.Trim();
                if (!string.IsNullOrEmpty(code)) {
                    code = Util.EscapeStringValue(code);
                    string networkUID = SocialNetworkMgr.instance.GetNetwork(networkToLink);
                    // Without a TOY network ID the request is not sent and nothing is shown.
                    if (networkUID != null) {
                        string alias = SocialNetworkMgr.instance.GetSocialName(networkToLink);
                        // Sends the escaped code with the player id, network ID and display name;
                        // the window closes only on a successful reply, otherwise an error message
                        // appears and the window stays open for another try.
                        Main.GetInstance().GetServer().GetDeviceLinkUser(Main.GetInstance().player.id.id, networkToLink, networkUID, alias, code,
                            delegate(bool success) {
                                if (success) {
                                    WinMgr.GetInstance().HideLinkDeviceWin();
                                }
                                else {
                                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("link_error"));
                                }
                            }
                        );
                    }
                }
            }
            else {
                GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
            }
        };
        
        UIEventListener.Get (notificationConfirmButton).onClick = delegate {
            // From the connect screen the window closes and a TOY connection starts, whose result
            // is ignored; from any other screen the button only closes the window.
            if (m_currentMenu == DeviceMenu.LoadNetworkConnect) {
                WinMgr.GetInstance ().HideLinkDeviceWin ();
                SocialNetworkMgr.instance.ConnectTo (SocialNetwork.NXTOY, delegate(bool success, NPA.NPErrorCode errorCode) {
                });
            }
            else {
                WinMgr.GetInstance().HideLinkDeviceWin();
            }
        };
    }
    
    /// <summary>
    /// Hides all three sub-windows without changing the recorded menu state.
    /// </summary>
    public void Reset() {
        activeWin.SetActive(false);
        inputWin.SetActive(false);
        notificationWin.SetActive(false);
    }
    
    private void FixedUpdate() {
        // Runs only while this object is active, the give-code screen is current and a code
        // exists.
        if (gameObject.activeSelf && m_currentMenu == DeviceMenu.LoadGiveCode && m_lastCode != null) {
            // Seconds left before the code expires, clamped at zero; for example, a code generated
            // at 100 with a life of 300, checked at 250, leaves 150 seconds for the duration
            // label.
            double time = System.Math.Max(0d, m_lastCodeGeneration + GlobalVars.DeviceLinkCodeLife - Main.getTime());
            
            if (time > 0) {
                inputDurationLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("link_input_duration"), UIMarkup.GetTimeString(time, false));
            }
            else {
                inputDurationLabel.text = string.Empty;
                inputDescLabel.text = string.Empty;
                inputBodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_input_expired_desc");
                inputInputLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_input_expired");
            }
        }
    }
    
    public void ShowBeginning() {
        bool alreadyLinked = true;
        
        if (alreadyLinked) {
            //load account screen if already linked
            LoadAccountType();
        }
        else {
            //load connect to network if not linked
            LoadNetworkConnect();
        }
    }

    /// <summary>
    /// Entry screen for a player not yet connected to TOY; back is hidden and the last menu
    /// cleared, and the notification button here starts the connection.
    /// </summary>
    public void LoadNetworkConnect() {
        activeWin.SetActive(false);
        inputWin.SetActive(false);
        notificationWin.SetActive (true);
        backButton.SetActive(false);
        notificationBodyLabel.text = Main.GetInstance ().miscMessagesMgr.GetWithLoc ("link_connect_toy");
        notificationConfirmButtonLabel.text = Main.GetInstance ().miscMessagesMgr.GetWithLoc ("link_noti_button_toy");
        m_lastMenu = DeviceMenu.None;
        m_currentMenu = DeviceMenu.LoadNetworkConnect;
    }
    
    /// <summary>
    /// First screen of the link flow: confirm means old device and deny means new device; back is
    /// hidden because no screen comes before it.
    /// </summary>
    public void LoadAccountType() {
        activeWin.SetActive(true);
        inputWin.SetActive(false);
        notificationWin.SetActive(false);
        backButton.SetActive(false);
        
        activeConfirmButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_type_old_button");
        activeDenyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_type_new_button");
        activeBodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_type_body");
        activeDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_type_desc");
        
        m_lastMenu = DeviceMenu.None;
        m_currentMenu = DeviceMenu.LoadAccountType;
    }
    
    /// <summary>
    /// Shows back and records LoadAccountType as the last menu so the player can return to the
    /// account-type screen.
    /// </summary>
    public void LoadDeviceType(bool acct) {
        activeWin.SetActive(true);
        inputWin.SetActive(false);
        notificationWin.SetActive(false);
        backButton.SetActive(true);
        
        activeConfirmButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_device_android_button");
        activeDenyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_device_another_button");
        activeBodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_device_body");
        activeDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_device_desc");
        
        m_lastMenu = DeviceMenu.LoadAccountType;
        m_currentMenu = DeviceMenu.LoadDeviceType;
    }
    
    public void SetEnterCode() {
        // Closes this window before handing the new device over to ToyHelper's enter-code flow.
        WinMgr.GetInstance().HideLinkDeviceWin();
        
        ToyHelper.Instance.setEnterCode(delegate() {
            // On success the event detail hash is reset to "0" and the player is logged in on the
            // server under TOY with the ToyHelper user's NPSN; the login result is only logged.
            GlobalVars.EventDetailHash = "0";
            DBG.Log("Device link successful");
			Main.GetInstance().GetServer().NetworkLoginPlayer(Main.GetInstance().player.id.id, SocialNetwork.NXTOY, ToyHelper.Instance.User.NPSN, which: false, purchaseNewPlayer: string.Empty,
				resultCallback: (bool registered) => {
					if(registered)
					{
						DBG.Log("Successfully logged into TOY on server after device link.");
					}
				});

            
        }, delegate(string status, string message) {
            //fail
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("link_error"));
        });
        
        // Runs right after the flow is started, without waiting for its callbacks.
        WinMgr.GetInstance().laypWin.UpdateUI();
    }
    
    public void SetGiveCode() {
        // Closes this window, starts ToyHelper's give-code flow for the old device, then refreshes
        // laypWin.
        WinMgr.GetInstance().HideLinkDeviceWin();
        
        ToyHelper.Instance.setGiveCode(delegate() {
            // success
        }, delegate(string status, string message) {
            //fail
        });
        
        WinMgr.GetInstance().laypWin.UpdateUI();
    }

    /// <summary>
    /// Sign-in screen reached from the device-type screen; recording LoadDeviceType as the last
    /// menu makes back return to the account-type screen.
    /// </summary>
    public void SetNotification() {
        activeWin.SetActive(false);
        inputWin.SetActive(false);
        notificationWin.SetActive(true);
        backButton.SetActive(true);
        notificationConfirmButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("link_noti_button");
        notificationBodyLabel.text = Main.GetInstance ().miscMessagesMgr.GetWithLoc ("link_connect_toy");
        m_lastMenu = DeviceMenu.LoadDeviceType;
        m_currentMenu = DeviceMenu.LoadNotification;
    }
    
    private void OnEnable() {
        // Registers the window with WinMgr as open while active; OnDisable removes it, so WinMgr's
        // list follows the object's active state.
        WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
    }
    
    private void OnDisable() {
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
    }
}
