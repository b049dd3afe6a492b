using UnityEngine;

/// <summary>
/// One item for sale in the market: its name, price, how many the player has against the limit,
/// and, for a resource package, the amount it gives. Tapping it starts the purchase.
/// </summary>
public class MarketSlotController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel costLabel;
	public UILabel countLabel;
	public UILabel amountLabel;

	/// <summary>
	/// Position among the slots of its category.
	/// </summary>
	public int order;
	public MarketItemConfig marketItemConfig;

	private ItemPurchaser m_itemPurchaser;
	private TagEnum m_entityType = TagEnum.NULL;
	private int m_buyRemaining;

	public void init(ItemPurchaser itemPurchaser, string entityName, string category)
	{
		m_itemPurchaser = itemPurchaser;
		m_entityType = Tag.GetTagFromString(entityName);
		m_buyRemaining = 0;
		iconSprite.SetUISpriteNameUsingXmlId(entityName);
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("market_slot_click_" + entityName);
			m_itemPurchaser.StartPurchase(m_entityType, true, false, null);
		};
		UpdateUI();
	}

	public TagEnum GetEntityType()
	{
		return m_entityType;
	}

	/// <summary>
	/// A package of variable size offers just what the player is short of.
	/// </summary>
	public void SetBuyRemaining(int amount)
	{
		m_buyRemaining = amount;
		UpdateUI();
	}

	public void UpdateUI()
	{
		EntityConfig config = EntityConfig.Get(m_entityType);
		PlayerModel pm = Main.GetInstance().pm;
		titleLabel.text = config.GetDisplayName();

		int cost = config.GetMarketCostAmount();
		TagEnum costType = config.GetCostType();
		string costText = cost > pm.GetTotalStat(costType) ? UIMarkup.errorColor : string.Empty;
		costLabel.text = costText + NumericFormatter.ToDelimitedString(cost) + UIMarkup.GetResourceTextIcon(costType);

		// Resource packages show what they give; buildings how many stand against the limit.
		if (config.purchasedResourceHelperConfig != null)
		{
			int amount = Util.IsVariablePackage(m_entityType) && m_buyRemaining > 0 ? m_buyRemaining : config.purchasedResourceHelperConfig.amount;
			amountLabel.text = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(config.purchasedResourceHelperConfig.resourceKey);
			amountLabel.gameObject.SetActive(true);
			countLabel.gameObject.SetActive(false);
		}
		else
		{
			int count = Main.GetInstance().tagQuery.Get(m_entityType).Count + pm.GetStashCount(Tag.GetStringFromTag(m_entityType));
			countLabel.text = NumericFormatter.ToDelimitedString(count) + "/" + NumericFormatter.ToDelimitedString(pm.GetTotalMaxStat(m_entityType));
			countLabel.gameObject.SetActive(true);
			amountLabel.gameObject.SetActive(false);
		}
	}
}
