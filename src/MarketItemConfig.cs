using System.Collections.Generic;

/// <summary>
/// An item of the market: the entity it sells, its advisor category (economy, army, defenses,
/// techs) and, for items whose price rises with each one owned, the cost of each.
/// </summary>
public class MarketItemConfig
{
	public TagEnum tag;

	public string category;

	public List<DeltaConfig> rampingCosts;

	public static MarketItemConfig GetMarketItemByName(TagEnum name)
	{
		foreach (MarketItemConfig item in Main.gameConfig.marketItems)
		{
			if (item.tag == name)
			{
				return item;
			}
		}
		return null;
	}

	public static MarketItemConfig GetByName(TagEnum name)
	{
		return GetMarketItemByName(name);
	}

	public static bool HasRampingCosts(TagEnum name)
	{
		MarketItemConfig item = GetMarketItemByName(name);
		return item != null && item.rampingCosts.Count > 0;
	}

	/// <summary>
	/// The cost of the count-th one (from 0); past the end of the table the last cost holds.
	/// </summary>
	public static DeltaConfig GetRampingCost(TagEnum name, int count)
	{
		MarketItemConfig item = GetMarketItemByName(name);
		if (item == null || item.rampingCosts.Count == 0)
		{
			return null;
		}
		return item.rampingCosts[UnityEngine.Mathf.Clamp(count, 0, item.rampingCosts.Count - 1)];
	}

	public static MarketItemConfig GetByXml(BXmlNode node)
	{
		MarketItemConfig marketItemConfig = new MarketItemConfig();
		marketItemConfig.tag = Util.BXmlTagEnumNoEdit(node, "name");
		marketItemConfig.category = Util.BXmlString(node, "category", string.Empty);
		marketItemConfig.rampingCosts = DeltaConfig.GetManyByXml(node.FindChildren("rampingCost"));
		return marketItemConfig;
	}
}
