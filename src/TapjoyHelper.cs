/*
 * Bridges game analytics to the Tapjoy and Facebook SDKs and runs Tapjoy-driven cash purchases, as
 * a lazily created singleton that persists across scene loads. init builds the Tapjoy SDK object
 * once, while OnEnable wires the SDK callbacks back into this component. User id and level set
 * before the SDK connects are held in fields and flushed in HandleOnConnectSuccess. The analytics
 * overload of sendEvent maps game events to Tapjoy category/name/parameter events and opens
 * placements whose content is shown as soon as it is ready. Purchase requests from placements
 * either go to promo JSON handling or start a store purchase, whose success callback reads the
 * product id saved in _productId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TapjoyUnity;
using NPA;
using SimpleJSON;

public class TapjoyHelper : MonoBehaviour
{
	static volatile TapjoyHelper _instance;

	private const string PUSH_SENDER_ID = "YOUR_PUSH_SENDER_ID";
	private const string TAPJOY_KEY = "YOUR_TAPJOY_SDK_KEY";
	private const string GAME_OBJECT_NAME = "TapjoyUnity";

	private string _userID;
	/// <summary>
	/// -1 means no level is waiting to be sent; any value above -1 is pushed to Tapjoy on connect.
	/// </summary>
	private int _userLevel = -1;
	/// <summary>
	/// Last age seen by an age-up event, starting at 1, so only a rise above the stored age counts
	/// as an age-up.
	/// </summary>
	private int _prevAge = 1;
	private string _productId;

	/// <summary>
	/// Holds each requested placement until it is dismissed or reports no content.
	/// </summary>
	private HashSet<TJPlacement> _tjPlacementPool = new HashSet<TJPlacement>();

    #region Singleton

    private static bool applicationIsQuitting = false;
    
    private static object syncRoot = new object();
    public static TapjoyHelper Instance
    {
        get
        {
            // Once this flag is set the getter returns null instead of building a fresh object
            // during shutdown.
            if (applicationIsQuitting)
            {
                Debug.LogWarning("[TapjoyHelper] Instance already destroyed on application quit. Won't create again - returning null.");
                return null;
            }

            lock (syncRoot)
            {
                // Checked under the lock so two threads can't both create a helper; an existing
                // component in the scene is reused before a new GameObject is made.
                if (_instance == null)
                {
                    _instance = (TapjoyHelper)FindObjectOfType(typeof(TapjoyHelper));

                    if (_instance == null)
                    {
                        var singletonObject = new GameObject();
                        _instance = singletonObject.AddComponent<TapjoyHelper>();
                        singletonObject.name = "TapjoyHelper";
                        DontDestroyOnLoad(singletonObject);
                    }
                }

                return _instance;
            }
        }
    }

    #endregion

    public void init()
    {
        // A GameObject with this name already present means the SDK object exists, so repeated
        // calls do nothing.
        if (GameObject.Find(GAME_OBJECT_NAME))
		{
		    return;
		}
		TapjoyUnity.Internal.TapjoySettings settings = ScriptableObject.CreateInstance(typeof(TapjoyUnity.Internal.TapjoySettings)) as TapjoyUnity.Internal.TapjoySettings;
		settings.AndroidSettings.SdkKey = TAPJOY_KEY;
		settings.AndroidSettings.PushKey = PUSH_SENDER_ID;
		
		GameObject tapjoyObject = new GameObject(GAME_OBJECT_NAME);
		// The object is inactive while components are added, so Unity defers their Awake until
		// SetActive(true), by which time the settings are already assigned.
		tapjoyObject.SetActive(false);
		tapjoyObject.AddComponent<TapjoyUnity.Internal.TapjoyComponent>().settings = settings;
		tapjoyObject.AddComponent<TapjoyUnity.Internal.TapjoyUnityInit>();
		tapjoyObject.SetActive(true);
    }
	
	void Awake()
	{
		Toy.Instance.FBActivateApp();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// false means the app is resuming, so activation is reported on every return to the
		// foreground as well as on Awake.
		if (!pauseStatus)
		{
			Toy.Instance.FBActivateApp();
		}
	}
	
	public void OnEnable()
	{
		Tapjoy.OnConnectSuccess += HandleOnConnectSuccess;
		TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
		TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
		TJPlacement.OnContentReady += HandlePlacementContentReady;
		TJPlacement.OnContentShow += HandlePlacementContentShow;
		TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
		
		TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
		TJPlacement.OnRewardRequest += HandleOnRewardRequest;
	}
	
	public void OnDisable()
	{
		// Remove event handlers
		TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
		TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
		TJPlacement.OnContentReady -= HandlePlacementContentReady;
		TJPlacement.OnContentShow -= HandlePlacementContentShow;
		TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
		
		TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;
		TJPlacement.OnRewardRequest -= HandleOnRewardRequest;
	}
	
	public void setUserId(string userId)
	{
	    // While not connected the id is parked in _userID and sent by HandleOnConnectSuccess.
	    if (Tapjoy.IsConnected) {
	        Tapjoy.SetUserID(userId);
	        _userID = string.Empty;
	    } else {
	        _userID = userId;
	    }
	}
	
	public void setUserLevel(int level)
	{
		// Same deferral as setUserId, with -1 marking that nothing is pending.
		if (Tapjoy.IsConnected)
		{
            Tapjoy.SetUserLevel(level);
            _userLevel = -1;
		}
		else
		{
			_userLevel = level;
		}
	}

    /// <summary>
    /// Value defaults to 0 for events that carry no amount.
    /// </summary>
    public void sendEvent(string category, string eventName, string parameter1, string parameter2, long value = 0)
	{
		Tapjoy.TrackEvent(category, eventName, parameter1, parameter2, value);
	}

	public void sendEvent(IAnalyticsCall analyticsEvent)
	{
		string eventType = analyticsEvent["om_event_type"];
		// Funnel-load events are dropped before any lookup of the player model.
		if (eventType == "om_funnel_load")
		{
            return;
		}

	    PlayerModel pm = Main.GetInstance().pm;

        bool doSendEvent = false;
        string category = string.Empty;
        string eventName = string.Empty;
        string parameter1 = null;
        string parameter2 = null;
	    long value = 0;
	    int age = 0;
	    int level = 0;
	    // Without a player model, age and level stay 0 in every parameter built below.
	    if (pm != null)
	    {
            age = pm.GetAge();
            level = pm.GetLevel();
	    }

	    // Parsing failures inside are caught and printed; whether anything is sent depends on
	    // whether doSendEvent was set before the throw, e.g. a bad "stars" value in a PVP result
	    // throws before doSendEvent is set, so no event goes out.
	    try
        {
            if (eventType == "om_battle_funnel_pvp" && analyticsEvent["step"] == "start_battle") {
                category = "Scenario";
                eventName = "PVP";
                parameter1 = age.ToString();
                parameter2 = "Enter";
                doSendEvent = true;
            } else if (eventType == "om_battle_pvp") {
                category = "Scenario";
                eventName = "PVP";
                parameter1 = age.ToString();
                parameter2 = analyticsEvent["stars"] + " Stars";
                
                // Any positive star count picks the victory placement, e.g. "2" gives PVP_VICTORY
                // and "0" gives PVP_DEFEAT.
                if (int.Parse(analyticsEvent["stars"]) > 0) {
                    showPlacement("PVP_VICTORY");
                } else {
                    showPlacement("PVP_DEFEAT");
                }
                
                doSendEvent = true;
            } else if (eventType == "om_battle_funnel_pve" && analyticsEvent["step"] == "attack") {
                category = "Scenario";
                eventName = "PVE";
                parameter1 = analyticsEvent["dot_name"];
                parameter2 = "Enter";
                doSendEvent = true;
            } else if (eventType == "om_battle_pve") {
                category = "Scenario";
                eventName = "PVE";
                parameter1 =  analyticsEvent["dot_name"];
                parameter2 = analyticsEvent["stars"] + " Stars";
                doSendEvent = true;
            } else if (eventType == "om_econ_earn" || eventType == "om_econ_spend")
            {
                string currency = analyticsEvent["currency"];
                string obj = analyticsEvent["object"];
                category = "Currency";
                // Only these three currencies are tracked; e.g. om_econ_spend with GEMS and
                // total_amount "250" sends Currency / SpendGEMS / age / object / 250.
                if (currency == "GOLD" || currency == "FOOD" || currency == "GEMS")
                {
                    if (eventType == "om_econ_earn")
                    {
                        eventName = "Earn" + currency;
                    }
                    else
                    {
                        eventName = "Spend" + currency;
                    }
                    parameter1 = age.ToString();
                    parameter2 = obj;
                    value = Convert.ToInt64(analyticsEvent["total_amount"]);
                    doSendEvent = true;
                }
				// for peace earning while going to altar
				if(analyticsEvent["action"] == "buy" && analyticsEvent["category"] == "treaty"){
					category = "Currency";
					eventName = "EarnPeace";
					parameter1 = age.ToString();
					parameter2 = obj;
					doSendEvent = true;
				}
            }
            else if (eventType == "om_alliance_user")
            {
                category = "Social";
                eventName = "Alliance";
                parameter1 = age.ToString();
                parameter2 = analyticsEvent["action"];
                doSendEvent = true;
            }
            else if (eventType == "om_user")
            {
                // Enum.Parse throws on an unknown tag name, which the catch below absorbs with
                // nothing sent.
                TagEnum typeTag = (TagEnum)Enum.Parse(typeof(TagEnum), analyticsEvent["eventType"]);
                switch (typeTag)
                {
                    case TagEnum.event_nation:
                        category = "Country";
                        eventName = "SelectNation";
                        parameter1 = analyticsEvent["nation"];
                        doSendEvent = true;
                        break;
                    case TagEnum.event_nameplayer:
                        // Username setting only feeds the one-time funnel; no regular event is
                        // sent.
                        newUserFunnel("set_username");
                        break;
                    case TagEnum.event_levelup:
                        category = "Scenario";
                        eventName = "PlayUserNumber";
                        parameter1 = age.ToString();
                        parameter2 = level.ToString();
                        doSendEvent = true;
                        showPlacement("LEVEL_UP");
                        break;
                    case TagEnum.event_ageup:
                        // Age-up fires only when age rises; _prevAge is updated either way, so a
                        // lower reported age lowers the baseline.
                        if (_prevAge < age)
                        {
                            category = "Scenario";
                            eventName = "AgeUp";
                            parameter1 = age.ToString();
                            parameter2 = level.ToString();
                            doSendEvent = true;
                            showPlacement("AGE_UP");
                            if (age == 4)
                            {
                                NPA.Toy.Instance.FBLogEvent("Entered Iron Age");
                            }
                        }
                        _prevAge = age;
                        break;
                }
            }
            else if (eventType == "om_funnel_payment")
            {
                if (analyticsEvent["funnel"] == "market")
                {
                    if (analyticsEvent["action"] == "view_treasure_tab")
                    {
                        showPlacement("MARKET_TREASURE");
                    }
                    else if (analyticsEvent["action"] == "close_packages")
                    {
                        showPlacement("MARKET_CLOSE");
                    }
                }             
            }
            else if (eventType == "om_revenue")
            {
                // Revenue goes straight to TrackPurchase rather than through doSendEvent.
                string productId = analyticsEvent["sku"];
                string isoCurrencyCode = analyticsEvent["currency_code"].ToUpper();
                double price = double.Parse(analyticsEvent["total"]);
                
                Tapjoy.TrackPurchase(productId, isoCurrencyCode, price);
            }
		}
        catch (Exception e)
        {
			print(e);
		}

        if (doSendEvent)
        {
            sendEvent(category, eventName, parameter1, parameter2, value);
        }
	}

    public void newUserFunnel(string eventName)
    {
        // The PlayerPrefs flag makes each funnel step report once per device, e.g. the key
        // "TJ_NUF_LOADING" is set to 1 on the first connect.
        int hasCount = PlayerPrefs.GetInt("TJ_NUF_" + eventName, 0);
        if (hasCount == 0)
        {
            Tapjoy.TrackEvent("New User Funnel", eventName);
            PlayerPrefs.SetInt("TJ_NUF_" + eventName, 1);
            PlayerPrefs.Save();
            
            // Some funnel steps are also mirrored to Facebook as standard events, only on their
            // first occurrence.
            if (eventName == "tap_questmanager")
            {
                Toy.Instance.FBLogEvent("fb_mobile_tutorial_completion");
            }
            else if (eventName == "LOGIN_GUEST")
            {
                Toy.Instance.FBLogEvent("Login");
            }
            else if (eventName == "download_start")
            {
                // do nothing. this event is tracked by fb.
            }
            else if (eventName == "set_username")
            {
                Toy.Instance.FBLogEvent("fb_mobile_complete_registration");
            }
        }
    }

    public void showPlacement(string placementName)
    {
		Debug.Log("Tapjoy : Create Placement (" + placementName + ")");
		// CreatePlacement can return null, in which case nothing is requested or pooled.
		TJPlacement placement = TJPlacement.CreatePlacement(placementName);
		if (placement != null)
		{
            Debug.Log("Tapjoy : RequestContent");
            _tjPlacementPool.Add(placement);
            // The placement is pooled before requesting, so the callbacks below can find and
            // remove it.
            placement.RequestContent();		    
		}
    }

    private void HandleOnConnectSuccess()
     {
        // Flushes the id and level parked while offline, then clears them so they are not sent
        // twice.
        if (!string.IsNullOrEmpty(_userID))
        {
            Tapjoy.SetUserID(_userID);
            _userID = null;
        }
        
        if (_userLevel > -1)
        {
            Tapjoy.SetUserLevel(_userLevel);
            _userLevel = -1;
        }
        
        // Runs on every connect success, though the funnel step itself reports only once per
        // device.
        newUserFunnel("LOADING");
        showPlacement("APP_LAUNCH");
    }
    
    private void HandlePlacementRequestSuccess(TJPlacement placement) {
	    Debug.Log("Tapjoy : Content available for " + placement.GetName());
	    
	    // A successful request without content never reaches dismiss, so the placement is dropped
	    // from the pool here.
	    if (!placement.IsContentAvailable())
	    {
	        _tjPlacementPool.Remove(placement);
	    }
	}
	
	private void HandlePlacementRequestFailure(TJPlacement placement, string error) {
	    Debug.Log("Tapjoy : Request for " + placement.GetName() + " has failed because: " + error);
	}

	public void HandlePlacementContentReady(TJPlacement placement)
	{
        Debug.Log("Tapjoy : HandlePlacementContentReady");
        // Content is shown as soon as it is ready, so a placement requested by showPlacement
        // appears without a further call.
        placement.ShowContent();
	}

	private void HandlePlacementContentShow(TJPlacement placement)
	{
        Debug.Log("Tapjoy : HandlePlacementContentShow");
	}

	private void HandlePlacementContentDismiss(TJPlacement placement)
	{
        Debug.Log("Tapjoy : HandlePlacementContentDismiss");
        _tjPlacementPool.Remove(placement);
	}

	private void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
	{
		// A payload beginning with "{" is treated as a JSON promo description; anything else is a
		// store product id.
		if (productId.ToLower().StartsWith("{")) {
			// dynamic json received. handle it properly. 
			JSONNode json = JSON.Parse(productId);
			ToyHelper.Instance.handlePromoJson(json);
		} else {
			AttempToPurchase(productId);
		}
		// When a purchase is ready to be processed, you must fire this callback.
		// When a purchase cannot be processed, be sure to fire it as well.
		request.Completed();
	}
	
	private void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
    {
        // There are no rewards. So we just send that the request is complete.
        request.Completed();
    }
    
    #region Cash Purchase
    
    /// <summary>
    /// Logs the banner click, then either shows an explanatory popup or starts the purchase.
    /// </summary>
    private void AttempToPurchase(string productId)
    {
        DBG.AddEventHistory("tapjoy_banner_do_click");
        Analytics.GetEvent<PaymentEvent>(null).ProductStep(productId, "click_banner");

        Main main = Main.GetInstance();
        if (!main.m_purchaseMgr.CanCurrentlyPurchase())
        {
            Analytics.GetEvent<PaymentEvent>(null).ProductStep(productId, "package_unavailable");
            //when purchase cannot be done, skip the standard product opening page and show the error mesage popup instead

            string popupTitle;
            string popupMessage;
            // The popup text differs when a purchase is already in progress versus any other
            // reason purchasing is blocked.
            if (main.m_purchaseMgr.IsInPurchase())
            {
                //player is in the process of purchasing
                popupTitle = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_title");
                popupMessage = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_body");
            }
            else
            {
                //some other reason to disallow purchasing
                popupTitle = main.miscMessagesMgr.GetWithLoc("popup_purchase_fail_title");
                popupMessage = main.miscMessagesMgr.GetWithLoc("purchase_system_not_available");
            }
            string buttonOkTitle = main.miscMessagesMgr.GetWithLoc("popup_ok");
            WinMgr.GetInstance().ShowOkClosePopup(popupTitle, popupMessage, null, buttonOkTitle, null);
            return;
        }
        BeginCashPurchase( productId );
    }
    
    private void BeginCashPurchase(string productId)
    {
        ItemPurchaser itemPurchaser = new ItemPurchaser();
		// Registers the product with the purchase manager to obtain the store id used for the
		// purchase and its description.
		int storeId = GetStoreId(productId);
	    // Saved for OnPurchaseSuccess, which reads this field instead of anything passed back to
	    // it.
	    _productId = productId;

        // In Japan with age confirmation enabled, the purchase starts only from the confirmation
        // dialog's success callback.
        if (Main.GetInstance().countryMgr.IsJapan() && GlobalVars.jpAgeConfirm)
        {
            StoreItem storeItem = Main.GetInstance().m_purchaseMgr.GetItemDescription(storeId);
            ToyHelper.Instance.showSettlementFund(
                storeItem.title,
                storeItem.price,
                () =>
                {
                    itemPurchaser.BeginCashPurchase(storeId, OnPurchaseSuccess, OnPurchaseFail);
                },
                (status, message) =>
                {
                    NPErrorCode errorCode =
                        (NPErrorCode)Enum.Parse(typeof(NPErrorCode), status);
                    // Only these two codes show the age-confirmation-cancelled popup; other
                    // failure statuses show nothing.
                    if ((int)errorCode == 10102 ||
                        (int)errorCode == 10103
                        )
                    {
                        WinMgr main = WinMgr.GetInstance();
                        string popupTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(
                            "jp_purchase_confirm_age_canceled_title");
                        string popupMessage = Main.GetInstance().miscMessagesMgr.GetWithLoc(
                            "jp_purchase_confirm_age_canceled_body");
                        string buttonOkTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
                        main.ShowOkClosePopup(popupTitle, popupMessage,
                            () => { },
                            buttonOkTitle, null);
                    }
                }
            );
        }
        else
        {
            itemPurchaser.BeginCashPurchase(storeId, OnPurchaseSuccess, OnPurchaseFail);
        }
    }

	/// <summary>
	/// The same id is used for both the Google and iTunes stores.
	/// </summary>
	private int GetStoreId(string productId)
	{
		PurchaseItemInit itemInit = new PurchaseItemInit();
		itemInit.googleProductId = productId;
		itemInit.iTunesProductId = productId;
		return Main.GetInstance().m_purchaseMgr.AddPurchasableItem(itemInit);
	}

	private void OnPurchaseSuccess(string transactionId)
	{
		// We need to get the original product ID because transactionId now contains the storeId in it.
		string productId = _productId;
		TagEnum packageTagEnum = GlobalVars.GetCrownSalePackage(productId);
		EntityConfig config = EntityConfig.Get(packageTagEnum);

		// Store cost is in hundredths, e.g. 499 becomes 4.99.
		double unitPrice = config.GetStoreCostAmount() / 100.0;
        int currentPlayerCrown = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
		int currentPlayerMoney = 0;
		PromoConfig chargeUpConfig = PromoConfig.GetChargeUpSale();
		int chargeupStatus = 0;
        // With no charge-up promo the status sent is 0.
        if (chargeUpConfig != null)
        {
            chargeupStatus = chargeUpConfig.DisplayChargeUpAmountBasedByCost((int)config.GetStoreCostAmount());
        }
        // Registers the product again to get its store id for the item's currency code and decimal
        // price.
        StoreItem storeItem = Main.GetInstance().m_purchaseMgr.GetItemDescription(GetStoreId(productId));

        Analytics.Platform.RevenueEvent(
            currentPlayerCrown, 
            "usd",
            "store", // Type_of_payment : store, gems, gold
            0,
            Tag.GetStringFromTag(packageTagEnum), // purchase_tier
            unitPrice,
            currentPlayerMoney,
            transactionId,
            storeItem.currencyCode,
            storeItem.decimalPrice,
            String.Empty, // sales_category_sku
            String.Empty, // sales_name
            chargeupStatus
        );

		// The Facebook purchase log is skipped when no social network manager exists.
		if(SocialNetworkMgr.instance != null) {
			SocialNetworkMgr.instance.LogPurchaseFacebook((float)unitPrice, "USD");
		}
    }
	
	private void OnPurchaseFail(bool cancelled)
	{
		// A user cancellation ends silently; only other failures show the popup.
		if (!cancelled)
		{
			string buttonOkText = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_fail");
			string popupTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_fail_title");
			Util.GenericPopup(popupTitle, buttonOkText);
		}
	}

    #endregion
}
