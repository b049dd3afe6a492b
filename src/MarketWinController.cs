using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The market: the items for sale grouped by category (army, defenses, economy, wonders,
/// resources, ...), one category shown at a time. Purchases go through the market's item
/// purchaser.
/// </summary>
public class MarketWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public GameObject marketSlotContainer;
	public GameObject marketSlot;
	public GameObject categoryContainer;
	public GameObject slotsContainer;

	private bool m_isInitialized = false;
	private bool m_isInitializing = false;
	private ItemPurchaser m_itemPurchaser;
	private string m_category = string.Empty;
	private List<MarketSlotController> m_slotControllers = new List<MarketSlotController>();

	public ItemPurchaser itemPurchaser
	{
		get { return m_itemPurchaser; }
	}

	/// <summary>
	/// The offer wall shows only while its service is connected.
	/// </summary>
	public static bool IsOfferWallEnabled()
	{
		return TapjoyUnity.Tapjoy.IsConnected;
	}

	public bool IsInitialized()
	{
		return m_isInitialized;
	}

	public bool IsInitializing()
	{
		return m_isInitializing;
	}

	public void Init()
	{
		m_isInitializing = true;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("market_title");
		m_itemPurchaser = new ItemPurchaser();
		Util.Parent(marketSlot, gameObject);
		if (marketSlot.GetComponent<MarketSlotController>() == null) marketSlot.AddComponent<MarketSlotController>();
		NGUITools.SetActive(marketSlot, false);

		int index = 0;
		foreach (MarketItemConfig mic in Main.gameConfig.marketItems)
		{
			GameObject slot = NGUITools.AddChild(marketSlotContainer, marketSlot);
			slot.name = mic.tag.ToString();
			MarketSlotController controller = slot.GetComponent<MarketSlotController>();
			controller.init(m_itemPurchaser, slot.name, mic.category);
			controller.order = index++;
			controller.marketItemConfig = mic;
			m_slotControllers.Add(controller);
		}

		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("market_win_close_click");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
		ShowSlots(false);
		m_isInitializing = false;
		m_isInitialized = true;
	}

	/// <summary>
	/// Shows only the items of one category.
	/// </summary>
	public void SetCategory(string category)
	{
		m_category = category;
		foreach (MarketSlotController slot in m_slotControllers)
		{
			bool show = slot.marketItemConfig.category == category;
			slot.gameObject.SetActive(show);
			if (show)
			{
				slot.UpdateUI();
			}
		}
		marketSlotContainer.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// true shows the items of the current category, false the category list.
	/// </summary>
	public void ShowSlots(bool show)
	{
		slotsContainer.SetActive(show);
		categoryContainer.SetActive(!show);
		if (show)
		{
			SetCategory(m_category);
		}
	}

	/// <summary>
	/// After a placement from the market is called off, the counts shown go back.
	/// </summary>
	public void CancelInventoryClaim()
	{
		if (m_isInitialized && slotsContainer.activeSelf)
		{
			SetCategory(m_category);
		}
	}

	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
