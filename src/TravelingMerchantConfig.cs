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
