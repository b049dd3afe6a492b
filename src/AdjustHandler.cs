/*
 * Wraps the Adjust SDK: each static method builds an AdjustEvent from the token it is given, can
 * attach revenue or a "url" callback parameter, and passes the event to Adjust.trackEvent.
 * TrackUAFirstPurchase also logs a custom event through the BrazeMgr instance. StoreItem,
 * PurchaseItemInit and PurchaseCallback only hold data for store products and purchase results.
 */
using com.adjust.sdk;

public class AdjustHandler
{
    public static void TrackRevenueEvent(string eventToken, double costAmount, string currency)
    {
		AdjustEvent adjustEvent = new AdjustEvent(eventToken);
		// costAmount and currency are passed through as given; no conversion or rounding happens
		// here.
		adjustEvent.setRevenue(costAmount, currency);
		Adjust.trackEvent(adjustEvent);	
    }

    public static void TrackEvent(string eventToken)
    {
		AdjustEvent adjustEvent = new AdjustEvent(eventToken);
		Adjust.trackEvent(adjustEvent);	
    }

    public static void TrackURLEvent(string eventToken, string url)
    {
		AdjustEvent adjustEvent = new AdjustEvent(eventToken);
        adjustEvent.addCallbackParameter("url", url);
		Adjust.trackEvent(adjustEvent);	
    }
    
	//track first purchase
	public static void TrackUAFirstPurchase()
	{
		string firstPurchaseToken = "ADJUST_FIRST_PURCHASE_TOKEN";
		TrackEvent(firstPurchaseToken);
        BrazeMgr.GetInstance().sdk.LogCustomEvent("first_time_purchase");
	}
}

public class StoreItem
{
	public string productIdentifier;
	public string title;
	public string description;
	public string price;
	public string currencySymbol;
	public string currencyCode;
	public string formattedPrice;
	public double decimalPrice;
	public string countryCode;
}

public class PurchaseItemInit{
    public string iTunesProductId;
    public string googleProductId;
}

public class PurchaseCallback{
	public System.Action<string> onSuccess;
	public System.Action<bool> onFail;
}
