/*
 * Builds one market slot per resource market item into a grid, then shows only the slots whose
 * purchased resource matches the resource the player is short of. Init creates the slots and wires
 * the close button. SetBuyRemaining records the needed resource and passes the shortfall to that
 * resource's slot. UpdateUI then hides every other slot and lays out the grid again. OnEnable and
 * OnDisable register the window with the window manager while it is open.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Window manager for the resource purchase window
/// </summary>
public class ResourcePurchaseWinController : MonoBehaviour
{
    public GameObject marketSlotContainer;
	public GameObject marketSlot;
	public GameObject dragWin;
	public GameObject closeButton;
	public System.Action OnComplete;
	
	/// <summary>
	/// Resource the player lacks; UpdateUI leaves only slots selling this resource visible. _Init
	/// resets it to NULL.
	/// </summary>
	private TagEnum resourceNeeded = TagEnum.NULL;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	
	private bool m_isInitialized = false;
	/// <summary>
	/// Set by Init and cleared only by CancelInitializing; _Init leaves it set.
	/// </summary>
	private bool m_isInitializing = false;
	private ItemPurchaser m_itemPurchaser;

    private List<MarketSlotController> m_slotControllers = new List<MarketSlotController>();
	
    /// <summary>
    /// Both amounts are reset to zero each time the window is enabled.
    /// </summary>
    public int m_previous_amount_food = 0;
    public int m_previous_amount_oil = 0;

    public ItemPurchaser itemPurchaser
    {
        get { return m_itemPurchaser; }
    }
	
	public bool IsInitialized()
	{
		return m_isInitialized;
	}
	
	public bool IsInitializing()
	{
		return m_isInitializing;
	}
	
	public void CancelInitializing()
	{
		m_isInitializing = false;
	}

    public void Init()
    {
		m_isInitializing = true;
		_Init();
	}
	
    private void _Init()
    {
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("purchase_resources_win_title");
        m_itemPurchaser = new ItemPurchaser();

		resourceNeeded = TagEnum.NULL;

		int index = 0;
		// Only items with category "resources" get a slot, and index counts only those slots, so
		// slots follow their order in the market config.
		foreach(MarketItemConfig mic_ in Main.gameConfig.marketItems)
		{
			//create market item
			if(mic_.category ==  "resources")
			{
				GameObject p_ = NGUITools.AddChild(marketSlotContainer, marketSlot);
				p_.name = mic_.tag.ToString();
				string category_ = mic_.category;

				p_.GetComponent<MarketSlotController>().init(itemPurchaser, p_.name, category_);
				// order equals the slot's position in m_slotControllers, which SetBuyRemaining
				// indexes directly.
				p_.GetComponent<MarketSlotController>().order = index;
				p_.GetComponent<MarketSlotController>().marketItemConfig = mic_;

				m_slotControllers.Add(p_.GetComponent<MarketSlotController>());
				NGUITools.SetActive(p_, true);
				index++;
			}
		}
        // This button hides the window and saves the player model, while the close action
        // registered in OnEnable only hides it.
        UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("purchase_resources_win_close_click");
			WinMgr.GetInstance().HidePurchaseResources();
			Main.GetInstance().SavePlayerModel();
        };
		
		m_isInitialized = true;
    }

	/// <summary>
	/// Maps the resource to a fixed list index: gold 0, food 1, oil 2. This relies on the resource
	/// items appearing in that order in the config. Any other resource is stored but updates no
	/// slot.
	/// </summary>
	public void SetBuyRemaining(int amount, TagEnum resource)
	{
		resourceNeeded = resource;
		switch (resourceNeeded)
		{
			case TagEnum.GOLD:
				m_slotControllers[0].SetBuyRemaining (amount);
				break;
			case TagEnum.FOOD:
				m_slotControllers[1].SetBuyRemaining (amount);
				break;
			case TagEnum.OIL:
				m_slotControllers[2].SetBuyRemaining (amount);
				break;
		}
	}

	public void RefreshSlots()
	{
		foreach (MarketSlotController slot_ in m_slotControllers)
		{
			slot_.UpdateUI();
		}
		marketSlotContainer.GetComponent<UIGrid>().Reposition();
	}
	
	public void UpdateUI()
	{
		// Slots do not exist before _Init, so there is nothing to filter yet.
		if (!m_isInitialized)
		{
			return;
		}

		descriptionLabel.text = string.Format (Main.GetInstance().miscMessagesMgr.GetWithLoc ("purchase_resources_win_out"), UIMarkup.GetResourceTextIcon(resourceNeeded)) + '\n' + Main.GetInstance().miscMessagesMgr.GetWithLoc ("purchase_resources_win_more");

		foreach (MarketSlotController slot_ in m_slotControllers)
		{
			// Each slot's entity config names the resource it sells. With resourceNeeded FOOD, the
			// gold and oil slots are switched off.
			TagEnum resourceType = EntityConfig.Get (slot_.GetEntityType()).purchasedResourceHelperConfig.resourceKey;
			if (resourceType != resourceNeeded)
			{
				slot_.gameObject.SetActive(false);
			}
			else
			{
				slot_.gameObject.SetActive(true);
				slot_.UpdateUI();
			}
		}
		// The grid is laid out again after visibility changes.
		marketSlotContainer.GetComponent<UIGrid>().Reposition();
    }

    private void OnEnable()
    {
        m_previous_amount_food = 0;
        m_previous_amount_oil = 0;

        System.Action OnClose = delegate
        {
            DBG.AddEventHistory("resource_purchase_window_close");
            WinMgr.GetInstance().HidePurchaseResources();
        };
        // Registration lets the window manager's generic close path run OnClose. OnDisable removes
        // it.
        WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, OnClose);

        //Hack to get the scroll view to be at the far left.
        dragWin.GetComponent<UIScrollView>().ResetPosition();
    }

    private void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }
}
