using System;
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
			Buy();
		};
		UpdateUI();
	}

	/// <summary>
	/// A resource package is paid and given at once (cash packages through the store); any other
	/// item is put on the map for the player to place, from storage when some are stored.
	/// </summary>
	private void Buy()
	{
		EntityConfig config = EntityConfig.Get(m_entityType);
		PlayerModel pm = Main.GetInstance().pm;
		PurchasedResourceHelperConfig package = config.purchasedResourceHelperConfig;
		if (package != null)
		{
			if (package.costType == TagEnum.CASH)
			{
				Action<string> onSuccess = delegate(string transactionId)
				{
					m_itemPurchaser.PurchaseResourcePackage(m_entityType, transactionId);
					UpdateUI();
				};
				Action<bool> onFail = delegate(bool cancelled)
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_fail_title"));
				};
				m_itemPurchaser.BeginCashPurchase(m_entityType, onSuccess, onFail);
				return;
			}
			if (pm.GetTotalStat(package.costType) < package.costAmount)
			{
				WinMgr.GetInstance().NotEnoughCrowns();
				return;
			}
			// The package takes its price as it gives its resources.
			m_itemPurchaser.PurchaseResourcePackage(m_entityType, string.Empty);
			Main.GetInstance().SavePlayerState();
			UpdateUI();
			return;
		}

		bool fromStash = pm.StashContains(Tag.GetStringFromTag(m_entityType));
		// A new one (not from storage) must fit under the limit and be paid for, as the slot's labels show.
		if (!fromStash && Main.GetInstance().tagQuery.Get(m_entityType).Count >= pm.GetTotalMaxStat(m_entityType))
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_object_limit"));
			return;
		}
		TagEnum costType = config.GetCostType();
		int shortfall = config.GetMarketCostAmount() - pm.GetTotalStat(costType);
		if (!fromStash && shortfall > 0)
		{
			if (costType == TagEnum.GEMS)
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
			else
			{
				WinMgr.GetInstance().ShowResourceBuyPopup(shortfall, costType, "market", Tag.GetStringFromTag(m_entityType), 1, Buy);
			}
			return;
		}
		ConfirmationOverlay overlay = m_itemPurchaser.StartPurchase(m_entityType, false, fromStash, null);
		Action onConfirm = delegate
		{
			if (m_itemPurchaser.IsPurchaseAllowed())
			{
				m_itemPurchaser.CompletePurchase();
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_place"));
			}
		};
		overlay.SetConfirmationAction(onConfirm);
		// The market closes so the player can place the item on the map.
		WinMgr.GetInstance().SetActiveAnimated(WinMgr.GetInstance().marketWin.gameObject, false);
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

		// A resource package has its own price; other items cost what their config asks.
		PurchasedResourceHelperConfig package = config.purchasedResourceHelperConfig;
		int cost = package != null ? package.costAmount : config.GetMarketCostAmount();
		TagEnum costType = package != null ? package.costType : config.GetCostType();
		string costText = costType != TagEnum.CASH && cost > pm.GetTotalStat(costType) ? UIMarkup.errorColor : string.Empty;
		costLabel.text = costText + NumericFormatter.ToDelimitedString(cost) + UIMarkup.GetResourceTextIcon(costType);

		// Resource packages show what they give; buildings how many stand against the limit.
		if (package != null)
		{
			int amount = Util.IsVariablePackage(m_entityType) && m_buyRemaining > 0 ? m_buyRemaining : package.amount;
			amountLabel.text = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(package.resourceKey);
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
