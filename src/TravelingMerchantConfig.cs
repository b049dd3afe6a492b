using System;
using System.Collections.Generic;

/// <summary>
/// The traveling merchant's current stock and when it leaves, as the server sends them.
/// </summary>
public class TravelingMerchantConfig
{
	public List<TravelingMerchantSaleItem> saleItems = new List<TravelingMerchantSaleItem>();

	public DateTime endDate;

	public int GetTotalPurchased()
	{
		int total = 0;
		foreach (TravelingMerchantSaleItem item in saleItems)
		{
			total += item.numPurchased;
		}
		return total;
	}

	/// <summary>
	/// Reads the server's merchant: its slots ("saleItems") and when it leaves ("endDate",
	/// milliseconds since the epoch).
	/// </summary>
	public static TravelingMerchantConfig GetFromServer(Dictionary<string, object> data)
	{
		TravelingMerchantConfig config = new TravelingMerchantConfig();
		object value;
		if (data.TryGetValue("endDate", out value) && value != null)
		{
			config.endDate = Main.epochStart.AddMilliseconds(Convert.ToInt64(value));
		}
		if (data.TryGetValue("saleItems", out value) && value is System.Collections.IList)
		{
			foreach (object item in (System.Collections.IList)value)
			{
				if (item is Dictionary<string, object>)
				{
					config.saleItems.Add(TravelingMerchantSaleItem.GetFromServer((Dictionary<string, object>)item));
				}
			}
		}
		return config;
	}

	public TravelingMerchantSaleItem GetSaleItem(int slotId)
	{
		foreach (TravelingMerchantSaleItem item in saleItems)
		{
			if (item.slotId == slotId)
			{
				return item;
			}
		}
		return null;
	}
}
