using System.Collections.Generic;

/// <summary>
/// Trade goods (collectibles): handing them out, rolling for them, what they are worth in crowns
/// and whether the player can hold more. Whether a harvest finds one is drawn from a marble bag
/// per building type (LUCKY_MARBLES lucky ones in a bag of TOTAL_MARBLES), so over one bag the
/// player finds a fixed number. National trade goods are the collectibles named after a nation.
/// </summary>
public static class Collectible
{
	public const int LUCKY_MARBLES = 1;

	public const int TOTAL_MARBLES = 4;

	/// <summary>
	/// The trade goods that drop: GlobalVars.tradeGoodTypes, or the configured non-national
	/// collectibles when that list is empty.
	/// </summary>
	private static List<TagEnum> GetTradeGoods(bool national)
	{
		List<TagEnum> goods = national ? GlobalVars.nationalTradeGoodTypes : GlobalVars.tradeGoodTypes;
		if (goods.Count > 0)
		{
			return goods;
		}
		List<TagEnum> result = new List<TagEnum>();
		foreach (CollectibleConfig config in Main.gameConfig.collectibles)
		{
			if (Util.IsNationalCollectible(config.tag) == national)
			{
				result.Add(config.tag);
			}
		}
		return result;
	}

	private static TagEnum PickRandom(List<TagEnum> goods, bool forBattle)
	{
		if (goods.Count == 0)
		{
			return TagEnum.NULL;
		}
		return goods[forBattle ? Util.RandomRangeForBattle(0, goods.Count) : Util.RandomRange(0, goods.Count)];
	}

	public static TagEnum GetRandomCollectibleForBattle()
	{
		return PickRandom(GetTradeGoods(false), true);
	}

	public static TagEnum GetRandomCoalitionCollectibleForBattle()
	{
		return PickRandom(GetTradeGoods(true), true);
	}

	/// <summary>
	/// The national trade good of a nation: the first national good named after it.
	/// </summary>
	public static TagEnum GetCombatNationalTradeGoodType(TagEnum nation)
	{
		string nationName = Tag.GetStringFromTag(nation).ToLowerInvariant();
		foreach (TagEnum good in GetTradeGoods(true))
		{
			if (nationName.Length > 0 && Tag.GetStringFromTag(good).ToLowerInvariant().Contains(nationName))
			{
				return good;
			}
		}
		return TagEnum.NULL;
	}

	/// <summary>
	/// Crowns one unit of the good costs to buy.
	/// </summary>
	public static int GetCrownValue(TagEnum collectible)
	{
		return BuyoutCalculator.ConvertResourcesToGems(1, collectible);
	}

	public static int GetTotalCrownValue(List<KeyValuePair<TagEnum, int>> goods)
	{
		int total = 0;
		foreach (KeyValuePair<TagEnum, int> pair in goods)
		{
			total += GetCrownValue(pair.Key) * pair.Value;
		}
		return total;
	}

	/// <summary>
	/// Whether the player can hold amount more of the good; there is no limit while the
	/// collectible cap is 0.
	/// </summary>
	public static bool CapacityCheck(TagEnum collectible, int amount)
	{
		PlayerModel pm = Main.GetInstance().pm;
		int cap = pm.GetTotalMaxStat(TagEnum.COLLECTIBLE);
		return cap <= 0 || pm.GetTotalStat(collectible) + amount <= cap;
	}

	/// <summary>
	/// Gives the player amount of the good when there is room (else tells them), shows it over the
	/// entity that gave it when showBubbleText, and records it for analytics when sendAnalytics.
	/// </summary>
	public static bool GiveCollectible(TagEnum collectible, EntityController ec, bool showBubbleText, bool sendAnalytics, int amount)
	{
		if (collectible == TagEnum.NULL || amount <= 0)
		{
			return false;
		}
		PlayerModel pm = Main.GetInstance().pm;
		if (!CapacityCheck(collectible, amount))
		{
			Util.ShowCantHoldResourceMessage(collectible);
			return false;
		}
		pm.SimAdd(collectible, amount);
		if (showBubbleText && ec != null)
		{
			ec.AddBubbleText(NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(collectible));
		}
		if (sendAnalytics)
		{
			string source = ec != null ? Tag.GetStringFromTag(ec.entityId) : string.Empty;
			Analytics.Platform.EarnEvent("gather", "collectible", string.Empty, collectible, amount, amount, 0, 0, 0, source, 0, 0, 1, pm.GetTotalStat(collectible), pm.GetTotalMaxStat(TagEnum.COLLECTIBLE));
		}
		return true;
	}

	/// <summary>
	/// Gives one random trade good (a national one when national) and says which.
	/// </summary>
	public static TagEnum GiveRandomCollectible(bool showBubbleText = false, EntityController ec = null, bool national = false)
	{
		TagEnum collectible = PickRandom(GetTradeGoods(national), false);
		return GiveCollectible(collectible, ec, showBubbleText, true, 1) ? collectible : TagEnum.NULL;
	}

	/// <summary>
	/// Draws from the entity type's marble bag; a lucky marble gives a random trade good. Gives
	/// back what was given, with amount 0 when nothing was.
	/// </summary>
	public static KeyValuePair<TagEnum, int> CollectibleRoll(EntityController ec, bool showBubbleText, bool national)
	{
		if (ec == null || !ec.pm.CheckForLuckyMarble(ec.entityId))
		{
			return new KeyValuePair<TagEnum, int>(TagEnum.NULL, 0);
		}
		TagEnum collectible = GiveRandomCollectible(showBubbleText, ec, national);
		return new KeyValuePair<TagEnum, int>(collectible, collectible == TagEnum.NULL ? 0 : 1);
	}

	public static int GetLuckyMarbles(TagEnum bagKey)
	{
		return LUCKY_MARBLES;
	}

	public static int GetTotalMarbles(TagEnum bagKey)
	{
		return TOTAL_MARBLES;
	}

	public static MarbleBag CreateTradeGoodDropBag(TagEnum bagKey)
	{
		if (bagKey == TagEnum.NULL)
		{
			return null;
		}
		return new MarbleBag(GetLuckyMarbles(bagKey), GetTotalMarbles(bagKey));
	}

	/// <summary>
	/// Brings a saved bag to the bag's current size and lucky count; what is left in it stays.
	/// </summary>
	public static void ValidateMarbleBag(TagEnum bagKey, MarbleBag bag)
	{
		bag.SetNumLuckyMarbles(GetLuckyMarbles(bagKey));
		bag.SetBagSize(GetTotalMarbles(bagKey));
	}
}
