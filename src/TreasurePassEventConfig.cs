/*
 * Holds a treasure pass event built from a server dictionary: identifiers, store product ids for
 * both platforms, the active window, initial and per-day reward lists, priority, length and cost.
 * GetByServer fills only the keys present and leaves the others at their defaults. GetStoreId
 * passes the product ids to the purchase manager to get a store id. The purchase token is exposed
 * only when GlobalVars.PurchasingV2 is set.
 */
using System;
using System.Collections.Generic;

public class TreasurePassEventConfig
{
    public string id;

    public string passId;

    public string title;

	public string iapAndroid;
	public string iapIOS;

    private string m_token;
    /// <summary>
    /// The token is stored whatever the flag is, but reads return null whenever PurchasingV2 is
    /// off, so callers must handle null even after a token was set.
    /// </summary>
    public string token
    {
        get
        {
            if (GlobalVars.PurchasingV2)
            {
                return m_token;
            }
            return null;
        }
        set
        {
            m_token = value;
        }
    }

    public List<SaleItem> initialRewards;

    public List<SaleItem> dailyRewards;

    public int priority;

    public DateTime startDate;

	public DateTime endDate;

    public int numDays;

    public int purchaseCost;

    public string slotSprite;

    public string dataHash;

	/// <summary>
	/// Returns -1 unless both iapIOS and iapAndroid are non-empty; otherwise it passes a new
	/// PurchaseItemInit to AddPurchasableItem on each call and returns the id it gives back.
	/// </summary>
	public int GetStoreId()
	{
		int id = -1;

        if (!String.IsNullOrEmpty(iapIOS) &&
            !String.IsNullOrEmpty(iapAndroid))
        {
            PurchaseItemInit init = new PurchaseItemInit();

            init.googleProductId = iapAndroid;
            init.iTunesProductId = iapIOS;

            id = Main.GetInstance().m_purchaseMgr.AddPurchasableItem(init);
        }
		return id;
	}

    public static TreasurePassEventConfig GetByServer(Dictionary<string, object> data)
    {
        var config = new TreasurePassEventConfig();
        object value;

        if (data.TryGetValue("id", out value))
        {
            config.id = Convert.ToString(value);
        }

        if (data.TryGetValue("passId", out value))
        {
            config.passId = Convert.ToString(value);
        }

        if (data.TryGetValue("title", out value))
        {
            config.title = Convert.ToString(value);
        }

        if (data.TryGetValue("iapAndroid", out value))
        {
            config.iapAndroid = Convert.ToString(value);
        }

        if (data.TryGetValue("iapIOS", out value))
        {
            config.iapIOS = Convert.ToString(value);
        }

        if (data.TryGetValue("startDate", out value))
        {
            // A direct cast unboxes the value, so it must be a boxed long or the cast throws; the
            // other numeric keys go through Convert instead.
            config.startDate = Main.epochStart.AddMilliseconds((long)value);
        }

        if (data.TryGetValue("endDate", out value))
        {
            config.endDate = Main.epochStart.AddMilliseconds((long)value);
        }

        if (data.TryGetValue("initialItems", out value))
        {
            // The reward list is created only when the value is an array of dictionaries; if the
            // key is absent or holds another type, initialRewards stays null rather than empty.
            var initialItemsServer = value as Dictionary<string, object>[];
            if (initialItemsServer != null)
            {
                config.initialRewards = new List<SaleItem>();

                foreach (var item in initialItemsServer)
                {
                    var initialReward = SaleItem.GetFromServer(item);
                    config.initialRewards.Add(initialReward);
                }
            }
        }

        if (data.TryGetValue("itemsPerDay", out value))
        {
            // Same rule as initialItems: dailyRewards stays null unless itemsPerDay is an array of
            // dictionaries, with one SaleItem per element in server order.
            var perDayServer = value as Dictionary<string, object>[];
            if (perDayServer != null)
            {
                config.dailyRewards = new List<SaleItem>();

                foreach (var item in perDayServer)
                {
                    var dailyReward = SaleItem.GetFromServer(item);
                    config.dailyRewards.Add(dailyReward);
                }
            }
        }

        if (data.TryGetValue("priority", out value))
        {
            config.priority = Convert.ToInt32(value);
        }

        if (data.TryGetValue("numDays", out value))
        {
            config.numDays = Convert.ToInt32(value);
        }

        if (data.TryGetValue("token", out value))
        {
            // Goes through the setter, so the token is stored even when PurchasingV2 is off and is
            // hidden only on read.
            config.token = Convert.ToString(value);
        }

        if (data.TryGetValue("purchaseCost", out value))
        {
            config.purchaseCost = Convert.ToInt32(value);
        }

        if (data.TryGetValue("slotSprite", out value))
        {
            config.slotSprite = Convert.ToString(value);
        }

        if (data.TryGetValue("dataHash", out value))
        {
            config.dataHash = Convert.ToString(value);
        }

        return config;
    }
}
