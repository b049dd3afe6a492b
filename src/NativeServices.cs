/*
 * Wraps Android platform features behind static calls: email composers prefilled with diagnostic
 * details, notification checks and tracking, and OK, link and alert dialogs. Both email helpers
 * build the same support block and pass it to the Etcetera plugin's composer. The OK and link
 * dialogs show the WinMgr confirm popup and also store their text and callback in static fields
 * read by OnGUI and DoWindow. Native alerts keep button texts and callbacks in static fields
 * between the show call and the plugin's click or cancel event, and a second show is refused while
 * the first's button text is still stored.
 */
using UnityEngine;
using System;
using Prime31;

public static class NativeServices
{
	public static void InitiateCSEmail()
	{
		Main main = Main.GetInstance ();

		string emailAddr = GlobalVars.CSEmail;
		string subject = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_csemail_title"), GlobalVars.Gamename);

		// Placeholders {0} to {9} are filled in order by the ten arguments below, so adding a
		// field means extending both; an index beyond the supplied arguments makes string.Format
		// throw FormatException.
		string bodyFormat = "<Please enter request here>\n\n\n -- SUPPORT INFORMATION, DO NOT DELETE BELOW THIS LINE --\n" +
			"time={0} \ngame={1} \nversion={2} \nplayerid={3} \ncategory={4} \nlanguage={5} \n" +
				"device type={6} \nOS version={7} \nQuality={8}/{9}";

		string body = string.Format(bodyFormat,
			DateTime.UtcNow,
			GlobalVars.Gamename, 
			main.buildVersion.MasterVersionString, 
			main.player.id.id,
			"Support Request",
			main.buildVersion.Language,
			SystemInfo.deviceModel,
			SystemInfo.operatingSystem,
			BundleMgr.GetDeviceVariant().Quality.ToString(), BundleMgr.GetDeviceVariant().Compression.ToString());

		string noEmail = string.Format(
			main.miscMessagesMgr.GetWithLoc("popup_csemail"),
			emailAddr, 
			main.player.id.id
		);

		NativeServices.InitiateEmail(emailAddr, subject, body, false, noEmail);
	}

	/// <summary>
	/// Differs from InitiateCSEmail only in address, localization keys and category, so a change to
	/// the body format has to be made in both.
	/// </summary>
	public static void InitiateFeedbackEmail()
	{
		Main main = Main.GetInstance ();
		
		string emailAddr = GlobalVars.FeedbackEmail;
		string subject = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_feedbackemail_title"), GlobalVars.Gamename);
		
		string bodyFormat = "<Please enter request here>\n\n\n -- SUPPORT INFORMATION, DO NOT DELETE BELOW THIS LINE --\n" +
			"time={0} \ngame={1} \nversion={2} \nplayerid={3} \ncategory={4} \nlanguage={5} \n" +
				"device type={6} \nOS version={7} \nQuality={8}/{9}";
		
		string body = string.Format(bodyFormat,
		                            DateTime.UtcNow,
		                            GlobalVars.Gamename, 
		                            main.buildVersion.MasterVersionString, 
		                            main.player.id.id,
		                            "Feedback",
		                            main.buildVersion.Language,
		                            SystemInfo.deviceModel,
		                            SystemInfo.operatingSystem,
		                            BundleMgr.GetDeviceVariant().Quality.ToString(), BundleMgr.GetDeviceVariant().Compression.ToString());
		
		string noEmail = string.Format(
			main.miscMessagesMgr.GetWithLoc("popup_feedbackemail"),
			emailAddr, 
			main.player.id.id
			);

		NativeServices.InitiateEmail(emailAddr, subject, body, false, noEmail);
	}


	public static void InitiateEmail(string addr, string subject, string body, bool isHTML, string noemail_text){
		
		EtceteraAndroid.showEmailComposer(addr, subject, body, isHTML);
	}

	public static void RegisterLocalNotifications()
	{
	}

	// Way to check whether system notifications are enabled. Not currently able to navigate to the notifications preferences page
	public static bool AllowedLocalNotifications()
	{
		// Reaches the current activity through UnityPlayer.currentActivity, takes its application
		// context, and asks NotificationManagerCompat whether notifications are enabled for this
		// app; the support library class must be present in the Android build for the lookup to
		// succeed.
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");

			AndroidJavaClass notificationManagerClass = new AndroidJavaClass("android.support.v4.app.NotificationManagerCompat");
			AndroidJavaObject notificationManagerInstance = notificationManagerClass.CallStatic<AndroidJavaObject>("from",context);
			
			return notificationManagerInstance.Call<bool>("areNotificationsEnabled");
		}
	}

	public static void RegisterRemoteNotifications()
	{
	}

	public static void StartTrackingNotifications()
	{
		// Each call adds another handler, so calling this twice records every received
		// notification twice; the plugin's payload string goes in as the second ClickNotif
		// argument.
		EtceteraAndroidManager.notificationReceivedEvent +=
                (s) => {Analytics.GetEvent<NotificationClickEvent>().ClickNotif(string.Empty, s); };
	}

	public static void CheckForNotifications()
	{
		EtceteraAndroid.checkForNotifications();
	}

	public static void RequestNotification()
	{
	}


	// Used by ShowNativeOkBox
	static string m_okText;
	static System.Action m_okClick;
	// Used by NativeLinkDialog
	static string m_title;
	/// <summary>
	/// OnGUI draws its window only while this is non-null; both dialog methods set it and no method
	/// here resets it.
	/// </summary>
	static string m_message;
	static int m_boxWidth;
	static int m_boxHeight;

	public static void ShowNativeOkBox(string title, string message, string button, System.Action onClick)
	{
		ComputeSize();
		m_okText = button;
		m_okClick = onClick;
		m_title = title;
		m_message = message;

		WinMgr.GetInstance().ShowConfirmPopup(title, message, onClick, button);
	}

	public static void ShowNativeLinkDialog(string title, string message, string button, string url)
	{
		ComputeSize();

		//Match In Game OkBox
		System.Action onClicked = () => {
			// A null url skips opening the browser, but the three loading flags are still cleared
			// and SoftReset still runs.
			if(url != null){
				Application.OpenURL(url);
			}
			GlobalVars.isInSoftReset = false;
			GlobalVars.isInWorldInitialization = false;
            GlobalVars.isLoadingPlayer = false;
			Main.GetInstance().SoftReset();
		};

		m_okText = button;
		m_okClick = onClicked;
		m_title = title;
		m_message = message;

		WinMgr.GetInstance().ShowConfirmPopup(title, message, onClicked, button);
	}

	static void ComputeSize()
	{
		m_boxWidth = Screen.width / 2;
		m_boxHeight = Screen.height / 2;
	}

	public static void OnGUI()
	{
		// GUI.Window only works during Unity's GUI pass, so this must be called from a
		// MonoBehaviour's OnGUI; the rect is centred, e.g. a 960x540 box on a 1920x1080 screen
		// starts at (480, 270).
		if (m_message != null) {
			// center
			GUI.Window(
				0,
				new Rect(
					Screen.width / 2 - m_boxWidth / 2,
					Screen.height / 2 - m_boxHeight / 2,
					m_boxWidth,
					m_boxHeight
					),
				DoWindow,
				m_title
				);
		}
	}

	static void DoWindow(int windowId)
	{
		// Positions are relative to the window; with a 960x540 box the label is 480x270 at (240,
		// 67) and the button 240x67 at (360, 406), since 540 / 8 is 67 in integer division.
		int labelWidth = m_boxWidth / 2;
		int labelHeight = m_boxHeight / 2;
		int buttonWidth = m_boxWidth / 4;
		int buttonHeight = m_boxHeight / 8;

		GUI.Label(
			new Rect(
				m_boxWidth / 2 - labelWidth / 2,
				buttonHeight,
				labelWidth,
				labelHeight
				),
			m_message
			);

		if (GUI.Button(
			new Rect(
				m_boxWidth / 2 - buttonWidth / 2,
				m_boxHeight - buttonHeight * 2,
				buttonWidth,
				buttonHeight
				),
			m_okText
			)) {
			m_okClick();
		}
	}


	/// <summary>
	/// Alert state shared by the show calls and the plugin event handlers; a non-null
	/// m_alertButtonOne marks an alert as pending and blocks further ShowNativeAlert calls until
	/// WipeNativePrompts clears it.
	/// </summary>
	static string m_alertButtonOne;
	static string m_alertButtonTwo;
	static System.Action m_okCallback;
	static System.Action m_noCallback;
	static bool m_wipeNativePrompts;
    /// <summary>
    /// Chooses which cancel handler is attached and detached, so it must not change between
    /// registering and unregistering for one alert.
    /// </summary>
    static bool m_singleButton;
	// Double Button Prompt
	public static void ShowNativeAlert(string title, string message, string buttonOne, string buttonTwo, System.Action okCallback, System.Action noCallback, bool wipeNativePrompts = true){
		string buttonText1 = buttonOne;
		string buttonText2 = buttonTwo;
		
		if(m_alertButtonOne != null){
			DBG.Log("Trying to show native alert while one is on screen", DBG.LogSeverity.ERROR);
			return;
		}

		m_alertButtonOne = buttonOne;
		m_alertButtonTwo = buttonTwo;

		m_okCallback = okCallback;
		m_noCallback = noCallback;
		m_wipeNativePrompts = wipeNativePrompts;
		m_singleButton = false;
		RegisterPromptCallbacks();

		EtceteraAndroid.showAlert(title, message, buttonText1, buttonText2);
	}

	// Single Button Prompt
	public static void ShowNativeAlert(string title, string message, string buttonOne, System.Action okCallback, bool wipeNativePrompts = true){
		string buttonText = buttonOne;

		if(m_alertButtonOne != null){
			DBG.Log("Trying to show native alert while one is on screen", DBG.LogSeverity.ERROR);
			return;
		}

		// Reaching here means m_alertButtonOne is null, which only happens before any alert or
		// after WipeNativePrompts, so m_alertButtonTwo is null too and a click can match only
		// button one.
		m_alertButtonOne = buttonOne;

		m_okCallback = okCallback;
		m_wipeNativePrompts = wipeNativePrompts;
		m_singleButton = true;
		RegisterPromptCallbacks();
		
		EtceteraAndroid.showAlert(title, message, buttonText);
	}
	
	/// <summary>
	/// The plugin reports the clicked button by its text, so matching is by string equality; if
	/// both buttons share a text, button one's callback runs, and a null or empty string runs
	/// neither.
	/// </summary>
	static void PromptClicked(string buttonString){
		UnregisterPromptCallbacks();

        bool isButtonDefined = buttonString != null && buttonString.Length > 0;
        if (isButtonDefined)
        {
            UnregisterPromptCallbacks();

            if (buttonString == m_alertButtonOne)
            {
                m_okCallback();
            }
            else if (buttonString == m_alertButtonTwo)
            {
                m_noCallback();
            }
        }

        // With wipeNativePrompts false the stored button text stays set, so every later
        // ShowNativeAlert is refused until WipeNativePrompts is called from outside.
        if (m_wipeNativePrompts)
        {
            WipeNativePrompts();
        }
	}

	/// <summary>
	/// Back on a single-button alert counts as pressing its button, and the state is wiped
	/// regardless of m_wipeNativePrompts.
	/// </summary>
	static void PromptBackClicked(){
		UnregisterPromptCallbacks();
		m_okCallback();

		WipeNativePrompts();
	}

	public static void WipeNativePrompts(){
		m_alertButtonOne = null;
		m_alertButtonTwo = null;
		m_okCallback = null;
		m_noCallback = null;
	}
	/// <summary>
	/// Always wipes the prompt state, so a new alert can be shown after a two-button alert is
	/// cancelled.
	/// </summary>
	static void PromptCancelled(){
		UnregisterPromptCallbacks();
		// This is called if the user taps outside of the native dialog
		WipeNativePrompts();
	}

	static void RegisterPromptCallbacks(){
		EtceteraAndroidManager.alertButtonClickedEvent += PromptClicked;
		if(m_singleButton){
			EtceteraAndroidManager.alertCancelledEvent += PromptBackClicked;
		}else{
			EtceteraAndroidManager.alertCancelledEvent += PromptCancelled;
		}
	}

	static void UnregisterPromptCallbacks(){
		EtceteraAndroidManager.alertButtonClickedEvent -= PromptClicked;
		if(m_singleButton){
			EtceteraAndroidManager.alertCancelledEvent -= PromptBackClicked;
		}else{
			EtceteraAndroidManager.alertCancelledEvent -= PromptCancelled;
		}
	}
}
