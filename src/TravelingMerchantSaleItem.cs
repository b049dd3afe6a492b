using System;
using System.Collections.Generic;

/// <summary>
/// One slot of the traveling merchant: a sale item with what it costs (costKey, costAmount; a
/// costKey of watch_video means a video pays for it), how many may be bought and were bought
/// (numAvailable 0: no limit), what the player must own to trade (requirements) and whether the
/// slot is highlighted as offered to the player.
/// </summary>
public class TravelingMerchantSaleItem : SaleItem
{
	public int slotId;

	public TagEnum costKey = TagEnum.NULL;

	public int costAmount;

	public int numAvailable;

	public int numPurchased;

	public bool highlight;

	public Dictionary<string, int> requirements = new Dictionary<string, int>();

	public bool isArtifact
	{
		get { return artifact != null; }
	}

	public bool isMysteryBox
	{
		get { return mysteryBox != null; }
	}

	/// <summary>
	/// Reads a slot of the server's merchant data: slotId, costTag, costQuantity, numAvailable,
	/// numPurchased, highlight, requirements (key to amount) and the sale item's fields.
	/// </summary>
	public static new TravelingMerchantSaleItem GetFromServer(Dictionary<string, object> data)
	{
		TravelingMerchantSaleItem item = new TravelingMerchantSaleItem();
		item.Load(data);
		object value;
		item.slotId = data.TryGetValue("slotId", out value) && value != null ? Convert.ToInt32(value) : 0;
		item.costKey = data.TryGetValue("costTag", out value) && value != null ? Tag.GetTagFromString(Convert.ToString(value)) : TagEnum.NULL;
		item.costAmount = data.TryGetValue("costQuantity", out value) && value != null ? Convert.ToInt32(value) : 0;
		item.numAvailable = data.TryGetValue("numAvailable", out value) && value != null ? Convert.ToInt32(value) : 0;
		item.numPurchased = data.TryGetValue("numPurchased", out value) && value != null ? Convert.ToInt32(value) : 0;
		item.highlight = data.TryGetValue("highlight", out value) && value != null && Convert.ToBoolean(value);
		Dictionary<string, object> requirements = data.TryGetValue("requirements", out value) ? value as Dictionary<string, object> : null;
		if (requirements != null)
		{
			foreach (KeyValuePair<string, object> pair in requirements)
			{
				item.requirements[pair.Key] = Convert.ToInt32(pair.Value);
			}
		}
		return item;
	}
}
