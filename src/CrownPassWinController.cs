/*
 * Runs the crown pass window, which has a tab list of purchasable treasure pass events and active
 * daily login bonuses, plus a pane that shows either a purchase view or an active-shipment view.
 * The purchase view lists instant and daily rewards and has a price and a buy button; the
 * active-shipment view shows the captain's log and future shipments. Init binds the buttons and
 * regional notices once. SetId, SetIsFinalClaim and Reinit record state or set m_needsUpdate, and
 * SetupWindow or Reinit then rebuild through DoUpdate, which calls SetId, CreateTabSlots, UpdateUI
 * and ActivateSlot in that order. The pair m_currentSelectedId and m_isLoginBonus decides whether
 * each method reads treasurePassEventConfigs or the crown dock's login bonus data. Buying runs
 * CheckPurchaseRequirements and then ItemPurchaser, and success closes the UIs and records
 * analytics, stats and a server refresh.
 */
using System.Collections;
using System.Collections.Generic;
using NPA;
using UnityEngine;

public class CrownPassWinController : MonoBehaviour
{
	// Inspector
	public GameObject closeButton;
	public GameObject frontWin;
	public UILabel titleLabel;
	public GameObject infoButton;
	public GameObject infoPanel;
	public UILabel infoPanelLabel;
	public GameObject purchaseWin;
	public GameObject buyButton;
	public UILabel buyButtonLabel;
	public UILabel oldPriceLabel;
	public UILabel percentageOffLabel;
	public UIScrollView shipmentsScrollview;
	public UILabel instantlyGetLabel;
	public UIGrid instantlyGetGrid;
	public UILabel andLabel;
	public UIAnchor dailyShipmentsAnchor;
	public UILabel dailyShipmentsLabel;
	public UIGrid dailyShipmentsGrid;
	/// <summary>
	/// Prefab cloned into both instantlyGetGrid and dailyShipmentsGrid for purchase-view reward
	/// slots.
	/// </summary>
	public GameObject itemSlot;
	public UILabel shipmentsUTCLabel;
	public UILabel currentUTCLabel;
	public GameObject jpPurchasingPanel;
	public GameObject jpCommercialTransaction;
	public GameObject jpSettlementFunds;
	public UILabel jpCommercialLabel;
	public UILabel jpSettlementLabel;
	public GameObject krRefundPanel;
	public GameObject krRefundButton;
	public UILabel krFinePrintLabel;
	public UILabel krRefundLabel;
	public GameObject allianceGiftWin;
	public UILabel allianceGiftLabel;
	public UISprite allianceGiftSprite;
	public GameObject chargeUpInfoContainer;
	public UILabel chargeUpInfoLabel;
	public GameObject activeShipWin;
	public UILabel arrivingInLabel;
	public UILabel crownsPerDayLabel;
	public UILabel captainsLogLabel;
	public UIScrollView captainsLogScrollview;
	public UIGrid captainsLogGrid;
	/// <summary>
	/// Prefab cloned once per claimed day into captainsLogGrid.
	/// </summary>
	public GameObject captainsLogSlot;
	public GameObject futureShipmentsContainer;
	public UILabel futureShipmentsLabel;
	public UIGrid futureShipmentsGrid;
	/// <summary>
	/// Prefab cloned once per daily reward of the selected login bonus into futureShipmentsGrid.
	/// </summary>
	public GameObject futureShipmentsSlot;
	public UILabel shipmentsCompleteLabel;
	public GameObject okButton;
	public UILabel okButtonLabel;
	public GameObject tabContainer;
	public UIScrollView tabScrollview;
	public UITable tabGrid;
	/// <summary>
	/// Prefab cloned into tabGrid for both heading rows and selectable tab rows.
	/// </summary>
	public GameObject tabSlot;
	public UILabel categoryLabel;
	/// <summary>
	/// Widened to x scale 1.225 while the tab container is visible and reset to 1 in final claim
	/// mode.
	/// </summary>
	public GameObject backingSprite;
	// locals
	UISprite				buySprite;
	ItemPurchaser			m_itemPurchaser;
	/// <summary>
	/// Bound to OnPurchaseComplete in Init and invoked first on every purchase success.
	/// </summary>
	System.Action			SuccessCallback;
	/// <summary>
	/// Supplied by SetCrownDock; its pm.sm is read by SetId, ActivateSlot, CreateTabSlots,
	/// GetPassId and OnOkButtonClick, so it must be set before any of them run.
	/// </summary>
	EntityController		m_crownDock;
	/// <summary>
	/// Fixed in Init; used as the product for the Japanese age-confirm purchase path and as the
	/// analytics product tag.
	/// </summary>
	TagEnum					m_type;

	/// <summary>
	/// The slot lists stay null until their Create method first runs, which is why
	/// HideAllInfoBubbles null-checks each one.
	/// </summary>
	List<RecommendationSlotController> m_instantItemSlots;
	List<RecommendationSlotController> m_dailyItemSlots;
	List<RecommendationSlotController> m_futureShipmentsSlots;
	List<CaptainLogSlotController> m_captainsLogSlots;
	List<CrownPassTabSlotController> m_tabSlotControllers;
	/// <summary>
	/// When true the window shows only the OK button, with no close button or tab list; OnEnable's
	/// back action and UpdateUI both branch on it.
	/// </summary>
	bool m_isFinalClaim;

	/// <summary>
	/// A key into treasurePassEventConfigs when m_isLoginBonus is false, or a daily login bonus id
	/// when it is true; every lookup in this class depends on the two agreeing.
	/// </summary>
	string m_currentSelectedId;
	bool m_isLoginBonus;
	/// <summary>
	/// Captured on buy click so the purchase closures read the token and store id of the pass that
	/// was clicked.
	/// </summary>
	string m_lastPurchasedId;
	/// <summary>
	/// Set whenever state changes while the window may not be visible; DoUpdate clears it after a
	/// full rebuild.
	/// </summary>
	bool m_needsUpdate;

	/// <summary>
	/// Must run before the other methods, because it creates the purchaser and binds the buttons;
	/// it leaves m_needsUpdate true so the first SetupWindow does a full rebuild.
	/// </summary>
	public void Init()
	{
		m_itemPurchaser = new ItemPurchaser();
		SuccessCallback  = new System.Action(OnPurchaseComplete);
		m_type = TagEnum.purchased_crown_pass_always_on;

		SetupCrownPassWinCloseHelper();

		buySprite = buyButton.transform.Find("Frame").GetComponent<UISprite>();

		allianceGiftWin.SetActive(false);

		m_isFinalClaim = false;

		m_currentSelectedId = null;

		m_needsUpdate = true;

		// Special legal notices
		if (Main.GetInstance().countryMgr.IsJapan())
		{
			jpPurchasingPanel.SetActive(true);
			krRefundPanel.SetActive(false);

			jpCommercialLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("jp_commercial_label");
			jpSettlementLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("jp_settlement_label");

			if (jpCommercialTransaction != null)
			{
				// Each legal link opens a web view with the same localized title; OnShowWeb
				// receives the result when that view closes.
				UIEventListener.Get(jpCommercialTransaction).onClick = delegate(GameObject go)
				{
					var webInfo = new NPA.Service.NXPWebInfo(GlobalVars.jpCommercialTransactionURL);
					webInfo.Title = Main.GetInstance().miscMessagesMgr.GetWithLoc("asia_refund_announcement_title");
					Toy.Instance.ShowWeb(webInfo, OnShowWeb);
				};
			}

			if (jpSettlementFunds != null)
			{
				UIEventListener.Get(jpSettlementFunds).onClick = delegate(GameObject go)
				{
					var webInfo = new NPA.Service.NXPWebInfo(GlobalVars.jpSettlementFundsURL);
					webInfo.Title = Main.GetInstance().miscMessagesMgr.GetWithLoc("asia_refund_announcement_title");
					Toy.Instance.ShowWeb(webInfo, OnShowWeb);
				};
			}
		}
		else if (Main.GetInstance().countryMgr.IsKorea())
		{
			jpPurchasingPanel.SetActive(false);
			krRefundPanel.SetActive(true);

			krRefundLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("kr_refund_label");
			krFinePrintLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("kr_refund_fine_print");

			if (krRefundButton != null)
			{
				UIEventListener.Get(krRefundButton).onClick = delegate(GameObject go)
				{
					var webInfo = new NPA.Service.NXPWebInfo(GlobalVars.krRefundURL);
					webInfo.Title = Main.GetInstance().miscMessagesMgr.GetWithLoc("asia_refund_announcement_title");
					Toy.Instance.ShowWeb(webInfo, OnShowWeb);
				};
			}
		}
		else
		{
			jpPurchasingPanel.SetActive(false);
			krRefundPanel.SetActive(false);
		}

		instantlyGetLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_instantly_get");
		andLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_and");
		// The shipments label and the info panel text both take the localized claim-time string as
		// their first format argument.
		shipmentsUTCLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_shipments_arrive"), Main.GetInstance().miscMessagesMgr.GetWithLoc("crown_pass_claim_time"));
		captainsLogLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "treasure_pass_captains_log");
		okButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
		infoPanelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_info"), Main.GetInstance().miscMessagesMgr.GetWithLoc("crown_pass_claim_time"));

		// Click handlers are bound once here, so repeated Reinit or SetupWindow calls do not stack
		// handlers.
		UIEventListener.Get(buyButton).onClick = delegate(GameObject go)
		{
			OnBuyButtonClick();
		};

		UIEventListener.Get(okButton).onClick = delegate(GameObject go)
		{
			OnOkButtonClick();
		};

		UIEventListener.Get(infoButton).onClick = delegate(GameObject go)
		{
			OnInfoButtonClick();
		};
	}

	/// <summary>
	/// Reads the error code from the close result JSON and logs it with the request tag; the window
	/// state is not changed.
	/// </summary>
	private void OnShowWeb(NPA.Promotion.NXPToyCloseResult npResult)
	{
		int result = npResult.resultJson["errorCode"].AsInt;
		string resultMessage = npResult.resultJson["errorText"];

		DBG.Log("CrownPassWinController: OnShowWeb: " + npResult.requestTag + ", " + result, DBG.LogSeverity.INFO);
	}

	/// <summary>
	/// Rebuilds immediately if the window is visible; otherwise it defers the rebuild to the next
	/// SetupWindow by raising m_needsUpdate.
	/// </summary>
	public void Reinit()
	{
		if (gameObject.activeSelf)
		{
			DoUpdate();
		}
		else
		{
			m_needsUpdate = true;
		}
	}

	/// <summary>
	/// SetId runs first so a stale selection is replaced before the tabs are built, and the tabs
	/// must exist before UpdateUI calls ActivateSlot to highlight the selected one.
	/// </summary>
	private void DoUpdate()
	{
		SetId(m_currentSelectedId, m_isLoginBonus);
		CreateTabSlots();
		UpdateUI();
		m_needsUpdate = false;
	}

	/// <summary>
	/// Without a pending update it only forces ActivateSlot, so the right pane is refreshed even
	/// though the selected id has not changed.
	/// </summary>
	public void SetupWindow()
	{
		if (m_needsUpdate)
		{
			DoUpdate();
		}
		else
		{
			ActivateSlot(m_currentSelectedId, m_isLoginBonus, true);
		}
	}

	// Final claim mode is where we only want to show the ok button and no tab container.
	public void SetIsFinalClaim(bool value)
	{
		// Only a real change marks the window dirty, so repeated calls with the same value cause
		// no rebuild.
		if (value != m_isFinalClaim)
		{
			m_needsUpdate = true;
			m_isFinalClaim = value;
		}
	}

	public void SetId(string id, bool isLoginBonus)
	{
		m_currentSelectedId = id;
		m_isLoginBonus = isLoginBonus;
		// Because of the short-circuit, validity is not queried when the id is null; a null id or
		// an unknown id falls back to the highest-priority entry.
		if (id == null || !IsCurrentSelectedIdValid())
		{
			UseHighestPriorityId();
		}
	}

	public bool IsCurrentSelectedIdValid()
	{
		// An id is accepted if either source knows it; which source matches is not compared with
		// m_isLoginBonus.
		if (m_crownDock.pm.sm.HasDailyLoginBonus(m_currentSelectedId) || Main.gameConfig.treasurePassEventConfigs.ContainsKey(m_currentSelectedId))
		{
			return true;
		}
		return false;
	}

	public void UpdateUI()
	{
		// Forced so the pane is redrawn even when the selection is unchanged.
		ActivateSlot(m_currentSelectedId, m_isLoginBonus, true);

		infoButton.SetActive(true);
		infoPanel.SetActive(false);

		// The close button and tab container are toggled only when their state differs from the
		// mode, so the layout transforms below apply only on a transition.
		if (!m_isFinalClaim && !closeButton.gameObject.activeSelf)
		{
			closeButton.gameObject.SetActive(true);
		}
		else if (m_isFinalClaim && closeButton.gameObject.activeSelf)
		{
			closeButton.gameObject.SetActive(false);
		}

		if (!m_isFinalClaim && !tabContainer.gameObject.activeSelf)
		{
			tabContainer.gameObject.SetActive(true);
			// With tabs shown the backing is stretched to 1.225 width and the front window is
			// shifted to x=95; final claim mode restores scale 1 and moves it to x=-40.
			backingSprite.transform.localScale = new Vector3(1.225f, 1f, 1f);
			frontWin.transform.localPosition = new Vector3(95f, 0f, 0f);
		}
		else if (m_isFinalClaim && tabContainer.gameObject.activeSelf)
		{
			tabContainer.gameObject.SetActive(false);
			backingSprite.transform.localScale = new Vector3(1f, 1f, 1f);
			frontWin.transform.localPosition = new Vector3(-40f, 0f, 0f);
		}

		// Asks the table to lay out its children again, because CreateTabSlots may have activated
		// or hidden rows.
		tabGrid.repositionNow = true;
		tabScrollview.ResetPosition();
	}

	// Show a specific slot in the window.
	public void ActivateSlot(string id, bool isLoginBonus, bool force = false)
	{
		// Reselecting the same id of the same kind is a no-op unless force is set; a change of
		// kind with the same id still redraws.
		if (!force && m_currentSelectedId != null && m_currentSelectedId == id && isLoginBonus == m_isLoginBonus)
		{
			return;
		}

		// Hide Selected Graphic
		if (m_currentSelectedId != null)
		{
			foreach (CrownPassTabSlotController tabController in m_tabSlotControllers)
			{
				if (tabController.IsTabSlot() && tabController.GetID() == id)
				{
					tabController.ShowSelected(true);
				}
				else
				{
					tabController.ShowSelected(false);
				}
			}
		}

		HideAllInfoBubbles();

		m_currentSelectedId = id;
		m_isLoginBonus = isLoginBonus;

		// The login bonus branch shows the active-shipment view, and the else branch shows the
		// purchase view.
		if (m_isLoginBonus)
		{
			titleLabel.text = m_crownDock.pm.sm.GetDailyLoginBonus(m_currentSelectedId).title;
	
			purchaseWin.SetActive(false);
			activeShipWin.SetActive(true);
			chargeUpInfoContainer.gameObject.SetActive(false);

			// In final claim mode the future shipments list is replaced by the OK button and the
			// completion message.
			if (m_isFinalClaim)
			{
				futureShipmentsContainer.SetActive(false);
				okButton.SetActive(true);
				shipmentsCompleteLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_complete");
				shipmentsCompleteLabel.gameObject.SetActive(true);
			}
			else
			{
				futureShipmentsContainer.SetActive(true);
				okButton.SetActive(false);
				shipmentsCompleteLabel.gameObject.SetActive(false);
			}

			captainsLogScrollview.ResetPosition();

			// captains log here
			captainsLogLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "treasure_pass_captains_log");
			int futureShipmentsSize = m_crownDock.pm.sm.GetDailyLoginBonus(m_currentSelectedId).numDaysLeft;
			// Picks the plural or singular message by days left: numDaysLeft 3 uses
			// "treasure_pass_future_shipments" with 3, while 1 or 0 uses the singular key.
			if (futureShipmentsSize > 1)
			{
				futureShipmentsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_future_shipments"), futureShipmentsSize);
			}
			else
			{
				futureShipmentsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_future_shipment"), futureShipmentsSize);
			}

			// Both lists are rebuilt from the login bonus data on every activation.
			CreateFutureShipmentSlots();
			CreateCaptainsLogSlots();

			foreach (RecommendationSlotController rTemp in m_futureShipmentsSlots)
			{
				rTemp.UpdateUI();
			}

			// Layout is run now and again on the delayed callback below, so the grids are
			// positioned once the UI has settled.
			futureShipmentsGrid.Reposition();
			captainsLogGrid.Reposition();
			captainsLogScrollview.ResetPosition();

			// glitch work around
			Util.WaitForUI(delegate()
			{
				futureShipmentsGrid.Reposition();
				captainsLogGrid.Reposition();
				captainsLogScrollview.ResetPosition();
			});
		}
		else
		{
			// The title comes straight from the event config, so this branch needs
			// m_currentSelectedId to be a key of treasurePassEventConfigs.
			titleLabel.text = Main.gameConfig.treasurePassEventConfigs[m_currentSelectedId].title;

			purchaseWin.SetActive(true);
			activeShipWin.SetActive(false);

			CreateItemSlots();

			foreach (RecommendationSlotController infoSlotCntlr in m_instantItemSlots)
			{
				infoSlotCntlr.UpdateUI();
			}

			foreach (RecommendationSlotController itemSlotCntlr in m_dailyItemSlots)
			{
				itemSlotCntlr.UpdateUI();
			}

			instantlyGetGrid.Reposition();
			dailyShipmentsGrid.Reposition();
			shipmentsScrollview.ResetPosition();

			Util.WaitForUI(delegate()
			{
				instantlyGetGrid.Reposition();
				dailyShipmentsGrid.Reposition();
				shipmentsScrollview.ResetPosition();
			});

			// The button shows a dead sprite and a "please wait" label until LoadPrice replaces
			// them with the price.
			if (buySprite != null)
			{
				buySprite.spriteName = "ButtonDEAD";
			}

			buyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait");
			// The "saw_please_wait" analytics step is only logged when the store cannot purchase
			// yet.
			if (!Main.GetInstance().m_purchaseMgr.CanCurrentlyPurchase())
			{
				Analytics.GetEvent<PaymentEvent>(this).Step("saw_please_wait");
			}

			PlayerModel pm = Main.GetInstance().pm;
			
			// Check if this is a new pass
			if (!pm.cm.HasSeenTreasurePassId(m_currentSelectedId))
			{
				// Mark pass as seen so we can mark it as "used"
				pm.cm.AddTreasurePassIdSeen(m_currentSelectedId);

				// Reprocess all off screens
				m_crownDock.UpdateOffScreenNotifications();
			}

			// Starts LoadPrice as a coroutine on this component one frame later; it then waits
			// frame by frame until purchasing becomes possible.
			Util.WaitForNextFrame(delegate()
			{
				StartCoroutine(LoadPrice());
			});
		}
	}

	// Hides all info panels
	public void HideAllInfoBubbles()
	{
		// Each slot list may still be null if its view has never been shown, hence the guards.
		if (null != m_instantItemSlots && m_instantItemSlots.Count > 0)
		{
			foreach (RecommendationSlotController slot in m_instantItemSlots)
			{
				slot.infoPanel.SetActive(false);
			}
		}

		if (null != m_dailyItemSlots && m_dailyItemSlots.Count > 0)
		{
			foreach (RecommendationSlotController slot in m_dailyItemSlots)
			{
				slot.infoPanel.SetActive(false);
			}
		}

		if (null != m_futureShipmentsSlots && m_futureShipmentsSlots.Count > 0)
		{
			foreach (RecommendationSlotController slot in m_futureShipmentsSlots)
			{
				slot.infoPanel.SetActive(false);
			}
		}

		if (infoPanel.activeInHierarchy)
		{
			infoPanel.SetActive(false);
		}
	}

	// Selects treasure pass or event depending what's available. This function expects there to be *some*
	// event available. Place on screen.
	public void UseHighestPriorityId()
	{
		// Treasure pass events take precedence over login bonuses; if neither exists, only an
		// error is logged and the selection keeps whatever SetId stored, possibly null.
		TreasurePassEventConfig treasurePassEvent = Util.GetHighestPriorityTreasurePassConfig();
		if (treasurePassEvent != null)
		{
			m_currentSelectedId = treasurePassEvent.id;
			m_isLoginBonus = false;
			return;
		}

		DailyLoginBonusData dailyLoginBonus = m_crownDock.pm.sm.GetHighestPriorityDailyLoginBonus();
		if (dailyLoginBonus != null)
		{
			m_currentSelectedId = dailyLoginBonus.id;
			m_isLoginBonus = true;
			return;
		}

		DBG.Log("Tried to open crown pass window without any active treasure passes or events.", DBG.LogSeverity.ERROR);
	}

	public void CreateTabSlots()
	{
		// Tab controllers are pooled: all are hidden first, then reused in order, and new ones are
		// cloned only when the pool runs short; pooled rows beyond the last one used stay hidden.
		tabScrollview.ResetPosition();

		if (m_tabSlotControllers != null)
		{
			foreach (CrownPassTabSlotController tabController in m_tabSlotControllers)
			{
				tabController.gameObject.SetActive(false);
			}
		}
		else
		{
			m_tabSlotControllers = new List<CrownPassTabSlotController>();
		}

		List<TreasurePassEventConfig> activeTreasurePassEvents = Util.GetPrioritizedListOfTreasurePassConfig();
		List<DailyLoginBonusData> activeLoginBonuses = m_crownDock.pm.sm.GetPrioritizedListOfDailyLoginBonus();

		int tabIterator = 0;

		// Add the headings and slots for pass events
		if (activeTreasurePassEvents.Count > 0)
		{
			// Runs Count+1 times: index 0 is the heading and index i shows entry i-1. For example,
			// 2 events and 1 bonus use 3+2=5 rows: heading, event, event, heading, bonus.
			for (int i = 0; i < activeTreasurePassEvents.Count + 1; i++)
			{
				CrownPassTabSlotController tabController = null;

				// In this first section i and tabIterator are equal, so either can index the pool.
				if (i < m_tabSlotControllers.Count)
				{
					tabController = m_tabSlotControllers[tabIterator];
					tabController.gameObject.SetActive(true);
				}
				else
				{
					GameObject slotObj = NGUITools.AddChild(tabGrid.gameObject, tabSlot);
					slotObj.SetActive(true);
					tabController = slotObj.GetComponent<CrownPassTabSlotController>();
					m_tabSlotControllers.Add(tabController);
				}

				if (i == 0)
				{
					tabController.InitTitle(this, Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_category_available"));
				}
				else
				{
					tabController.InitTabSlot(this, activeTreasurePassEvents[i-1].id, activeTreasurePassEvents[i-1].passId, activeTreasurePassEvents[i-1].title, activeTreasurePassEvents[i-1].slotSprite, false);
				}

				tabIterator++;
			}
		}

		// Add the headings and slots for Daily Login Bonuses
		if (activeLoginBonuses.Count > 0)
		{
			for (int i = 0; i < activeLoginBonuses.Count + 1; i++)
			{
				CrownPassTabSlotController tabController = null;

				// The login bonus section continues from tabIterator, after the rows the event
				// section used.
				if (tabIterator < m_tabSlotControllers.Count)
				{
					tabController = m_tabSlotControllers[tabIterator];
					tabController.gameObject.SetActive(true);
				}
				else
				{
					GameObject slotObj = NGUITools.AddChild(tabGrid.gameObject, tabSlot);
					slotObj.SetActive(true);
					tabController = slotObj.GetComponent<CrownPassTabSlotController>();
					m_tabSlotControllers.Add(tabController);
				}

				if (i == 0)
				{
					tabController.InitTitle(this, Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_category_active"));
				}
				else
				{
					// The final true marks these rows as login bonus tabs, so selecting one
					// activates the active-shipment view.
					tabController.InitTabSlot(this, activeLoginBonuses[i-1].id, activeLoginBonuses[i-1].passId, activeLoginBonuses[i-1].title, activeLoginBonuses[i-1].slotSprite, true);
				}

				tabIterator++;
			}
		}
	}

	// Purchases
	public void CreateItemSlots()
	{
		// Reward slots are destroyed and recreated on each call rather than pooled like the tabs.
		shipmentsScrollview.ResetPosition();

		int infoIterator = 0;		

		// Daily Login Bonus cannot currently be activated then deactivated so this implementation only handles TreasurePassEvents.
		List<SaleItem> infoList = Main.gameConfig.treasurePassEventConfigs[m_currentSelectedId].initialRewards;
		// Only when instant rewards exist are the "and" label and the daily shipments anchor
		// shown; otherwise both are hidden and the daily label is moved to y=430.
		if (infoList.Count > 0)
		{
			if (m_instantItemSlots != null)
			{
				for (int i = 0; i < m_instantItemSlots.Count; i++)
				{
					NGUITools.DestroyImmediate(m_instantItemSlots[i].gameObject);
					m_instantItemSlots[i] = null;
				}
				m_instantItemSlots.Clear();
			}
			else
			{
				m_instantItemSlots = new List<RecommendationSlotController>();
			}

			foreach (SaleItem si in infoList)
			{
				RecommendationSlotController slot = null;
				if (infoIterator < m_instantItemSlots.Count)
				{
					slot = m_instantItemSlots[infoIterator];
					// Slot names are the three-digit, zero-padded index plus the item key; index 7
					// gives "007_" followed by the key.
					slot.gameObject.name = infoIterator.ToString("000") + "_" + si.key;
				}
				else
				{
					GameObject slotObj = NGUITools.AddChild(instantlyGetGrid.gameObject, itemSlot);
					slotObj.name = infoIterator.ToString("000") + "_" + si.key;
					slot = slotObj.GetComponent<RecommendationSlotController>();
					m_instantItemSlots.Add(slot);
				}

				// The extra payload is the mystery box or the artifact data depending on the key;
				// if a key matched both checks, the artifact wins because it is tested second.
				object dataToSend = null;
				if (Util.IsMysteryBox(si.key))
				{
					dataToSend = si.mysteryBox;
				}

				if (Util.IsArtifact(si.key))
				{
					dataToSend = si.artifact;
				}

				slot.InitInfoOnly(si.key, si.amount, si.level, dataToSend, false, si.globalExpirationData);
				slot.gameObject.SetActive(true);
				infoIterator++;
			}

			andLabel.gameObject.SetActive(true);
			dailyShipmentsAnchor.gameObject.SetActive(true);
		}
		else
		{
			andLabel.gameObject.SetActive(false);
			dailyShipmentsAnchor.gameObject.SetActive(false);
			dailyShipmentsLabel.transform.localPosition = new Vector3(0, 430, 0);
		}

		int itemIterator = 0;

		// The event's day count fills the daily shipments message.
		dailyShipmentsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_daily_shipments"), Main.gameConfig.treasurePassEventConfigs[m_currentSelectedId].numDays);

		if (m_dailyItemSlots != null)
		{
			for (int i = 0; i < m_dailyItemSlots.Count; i++)
			{
				NGUITools.DestroyImmediate(m_dailyItemSlots[i].gameObject);
				m_dailyItemSlots[i] = null;
			}
			m_dailyItemSlots.Clear();
		}
		else
		{
			m_dailyItemSlots = new List<RecommendationSlotController>();
		}

		// Daily reward slots are built even when there are no instant rewards.
		List<SaleItem> itemList = Main.gameConfig.treasurePassEventConfigs[m_currentSelectedId].dailyRewards;
		foreach (SaleItem si in itemList)
		{
			RecommendationSlotController slot = null;
			if (itemIterator < m_dailyItemSlots.Count)
			{
				slot = m_dailyItemSlots[itemIterator];
				slot.gameObject.name = itemIterator.ToString("000") + "_" + si.key;
			}
			else
			{
				GameObject slotObj = NGUITools.AddChild(dailyShipmentsGrid.gameObject, itemSlot);
				slotObj.name = itemIterator.ToString("000") + "_" + si.key;
				slot = slotObj.GetComponent<RecommendationSlotController>();
				m_dailyItemSlots.Add(slot);
			}

			object dataToSend = null;
			if (Util.IsMysteryBox(si.key))
			{
				dataToSend = si.mysteryBox;
			}

			if (Util.IsArtifact(si.key))
			{
				dataToSend = si.artifact;
			}
			
			slot.InitInfoOnly(si.key, si.amount, si.level, dataToSend, false, si.globalExpirationData);
			slot.gameObject.SetActive(true);
			itemIterator++;
		}
	}

	// Active shipment, create the future shipment slots.
	public void CreateFutureShipmentSlots()
	{
		// Resets the purchase view's scroll view, then rebuilds one slot for each daily reward of
		// the selected login bonus.
		shipmentsScrollview.ResetPosition();

		int slotIterator = 0;

		if (m_futureShipmentsSlots != null)
		{
			for (int i = 0; i < m_futureShipmentsSlots.Count; i++)
			{
				NGUITools.DestroyImmediate(m_futureShipmentsSlots[i].gameObject);
				m_futureShipmentsSlots[i] = null;
			}
			m_futureShipmentsSlots.Clear();
		}
		else
		{
			m_futureShipmentsSlots = new List<RecommendationSlotController>();
		}

		// Fill up the slots
		List<SaleItem> futureShipmentsList = Main.GetInstance().pm.sm.GetDailyLoginBonus(m_currentSelectedId).dailyRewards;
		foreach (SaleItem si in futureShipmentsList)
		{
			RecommendationSlotController itemSlotCntlr = null;
			if (slotIterator < m_futureShipmentsSlots.Count)
			{
				itemSlotCntlr = m_futureShipmentsSlots[slotIterator];
				itemSlotCntlr.gameObject.name = slotIterator.ToString("000") + "_" + si.key;
			}
			else
			{
				GameObject slotObj = NGUITools.AddChild(futureShipmentsGrid.gameObject, futureShipmentsSlot);
				slotObj.name = slotIterator.ToString("000") + "_" + si.key;
				itemSlotCntlr = slotObj.GetComponent<RecommendationSlotController>();
				m_futureShipmentsSlots.Add(itemSlotCntlr);
			}

			object dataToSend = null;
			if (Util.IsMysteryBox(si.key))
			{
				dataToSend = si.mysteryBox;
			}

			if (Util.IsArtifact(si.key))
			{
				dataToSend = si.artifact;
			}
			
			itemSlotCntlr.InitInfoOnly(si.key, si.amount, si.level, dataToSend, false, si.globalExpirationData);
			itemSlotCntlr.gameObject.SetActive(true);
			slotIterator++;
		}
	}

	public void CreateCaptainsLogSlots()
	{
		// The selected id must name an existing login bonus, since its claimedDays and numDaysLeft
		// are read below.
		DailyLoginBonusData loginBonusData = Main.GetInstance().pm.sm.GetDailyLoginBonus(m_currentSelectedId);

		captainsLogScrollview.ResetPosition();

		if (m_captainsLogSlots != null)
		{
			for (int i = 0; i < m_captainsLogSlots.Count; i++)
			{
				NGUITools.DestroyImmediate(m_captainsLogSlots[i].gameObject);
				m_captainsLogSlots[i] = null;
			}
			m_captainsLogSlots.Clear();
		}
		else
		{
			m_captainsLogSlots = new List<CaptainLogSlotController>();
		}

		// Fill up the slots
		for (int i = 0; i < loginBonusData.claimedDays.Count; i++)
		{
			CaptainLogSlotController logSlotCntlr = null;
			if (i < m_captainsLogSlots.Count)
			{
				logSlotCntlr = m_captainsLogSlots[i];
				logSlotCntlr.gameObject.name = i.ToString() + "_captainsLogSlot";
			}
			else
			{
				GameObject slotObj = NGUITools.AddChild(captainsLogGrid.gameObject, captainsLogSlot);
				slotObj.name = i.ToString() + "_captainsLogSlot";
				logSlotCntlr = slotObj.GetComponent<CaptainLogSlotController>();
				m_captainsLogSlots.Add(logSlotCntlr);
			}

			// Each slot receives the index of the current day: with 7 claimedDays entries and 4
			// days left it is 3.
			int currentClaimedDay = loginBonusData.claimedDays.Count - loginBonusData.numDaysLeft;
			logSlotCntlr.Init(loginBonusData.claimedDays[i], i, currentClaimedDay, loginBonusData.id);
			logSlotCntlr.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Runs every frame: in login bonus mode it refreshes each captain's log slot, otherwise it
	/// ticks the visible UTC clock label.
	/// </summary>
	public void Update()
	{
		if (m_isLoginBonus)
		{
			foreach (CaptainLogSlotController slotCntlr in m_captainsLogSlots)
			{
				slotCntlr.UpdateUI();
			}
		}
		else if(currentUTCLabel.gameObject.activeSelf)
		{
			// Unwarped seconds are added to the epoch start and shown as a 24-hour HH:mm:ss time.
			System.DateTime currentTime = Main.epochStart.AddSeconds(Main.getUnwarpedTime());
			currentUTCLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_current_utc"), currentTime.ToString("HH:mm:ss"));
		}
	}

	/// <summary>
	/// Must be called before SetId, SetupWindow or any other method that reads the crown dock's
	/// player model.
	/// </summary>
	public void SetCrownDock(EntityController crownDock)
	{
		m_crownDock = crownDock;
		PlayerModel pm = Main.GetInstance().pm;
	}

	// Needed to support how WinMgr calls this.
	public void SetupCrownPassWinCloseHelper()
	{
		// Adds a new InputHandler on each call, so it is meant to run once, from Init; the close
		// button then goes through WinMgr.HideCrownPassWin.
		InputHandler ih = closeButton.AddComponent<InputHandler>();
		ih.OnClickEventCallback += delegate
		{
			WinMgr.GetInstance().HideCrownPassWin();
		};

		// Registers this window with WinMgr's input blocking.
		WinMgr.BlockInput(gameObject);
	}

	// Returns treasure_pass_id for Analytics.
	public string GetPassId()
	{
		// Returns the passId from whichever source matches the current kind, or an empty string
		// when the id is unknown there.
		if (m_isLoginBonus)
		{
			DailyLoginBonusData bonus = m_crownDock.pm.sm.GetDailyLoginBonus(m_currentSelectedId);
			if (null != bonus)
			{
				return m_crownDock.pm.sm.GetDailyLoginBonus(m_currentSelectedId).passId;
			}
		}
		else
		{
			TreasurePassEventConfig config;

			bool isValidPassEventConfig = Main.gameConfig.treasurePassEventConfigs.TryGetValue(m_currentSelectedId, out config);
			if (isValidPassEventConfig)
			{
				return config.passId;
			}
		}
		return string.Empty;
	}

	private bool CheckPurchaseRequirements()
	{
		Main main = Main.GetInstance();

		// A purchase already underway blocks a new one and shows the "underway" popup.
		if (main.m_purchaseMgr.IsInPurchase())
		{
			string title = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_title");
			string msg = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_body");
			string ok = main.miscMessagesMgr.GetWithLoc("popup_ok");

			WinMgr.GetInstance().ShowOkClosePopup(title, msg, null, ok, null);
			return false;
		}

		if (!main.m_purchaseMgr.CanCurrentlyPurchase())
		{
			// If the store is unavailable and Google Play is not connected, it tries to connect
			// and returns false without a popup; the player has to click again.
			if (!SocialNetworkMgr.instance.IsConnectedTo(SocialNetwork.GOOGLEPLAY))
			{
				main.m_purchaseMgr.TryToConnectToSocialSystem();
				return false;
			}

			Analytics.GetEvent<PaymentEvent>(null).ProductStep(Tag.GetStringFromTag(m_type), "package_unavailable");

			string title;
			string msg;

			// Checked again because the purchase state can change between the first check and this
			// one; the popup wording follows that state.
			if (main.m_purchaseMgr.IsInPurchase())
			{
				title = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_title");
				msg = main.miscMessagesMgr.GetWithLoc("popup_purchase_underway_body");
			}
			else
			{
				title = main.miscMessagesMgr.GetWithLoc("popup_purchase_fail_title");
				msg = main.miscMessagesMgr.GetWithLoc("purchase_system_not_available");
			}

			string ok = main.miscMessagesMgr.GetWithLoc("popup_ok");
			WinMgr.GetInstance().ShowOkClosePopup(title, msg, null, ok, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Claims the bonus by clearing it, hides the window, then either reopens it for the next
	/// finished bonus or reopens it normally if any pass or bonus remains.
	/// </summary>
	private void OnOkButtonClick()
	{
		string passId = GetPassId();
		Analytics.GetEvent<TreasurePassWinEvent>(null).Click(TreasurePassWinEvent.TabGroup.active, m_currentSelectedId, passId);
		m_crownDock.pm.sm.ClearDailyLoginBonus(m_currentSelectedId);
		WinMgr.GetInstance().HideCrownPassWin();

		// This is for when we have stacked login bonus, will not happen for now.
		string nextFinishedDailyLoginBonusId;
		bool successGetNextFinished = m_crownDock.pm.sm.GetNextFinishedDailyLoginBonus(out nextFinishedDailyLoginBonusId);
		if (successGetNextFinished)
		{
			WinMgr.GetInstance().ShowCrownPassWin(m_crownDock, false, false, true, nextFinishedDailyLoginBonusId, true, true);
		}
		// Reshow this window because we need to either show any other active purchases. If there aren't any active purchases,
		// we expect this view to remove any off screen alerts for the id that was just claimed.
		else if (Main.gameConfig.treasurePassEventConfigs.Count > 0 || m_crownDock.pm.sm.HasDailyLoginBonus())
		{
			// Marked dirty before reopening so the tabs are rebuilt without the bonus that was
			// just cleared.
			m_needsUpdate = true;
			WinMgr.GetInstance().ShowCrownPassWin(m_crownDock, false, false, true, null, false, false);
		}
	}

	private void OnInfoButtonClick()
	{
		if (infoPanel.activeInHierarchy)
		{
			infoPanel.SetActive(false);
		}
		else
		{
			infoPanel.SetActive(true);
		}
	}

	private void OnBuyButtonClick()
	{
		Analytics.GetEvent<PopupEvent>(gameObject).Click("buy");
		string passId = GetPassId();
		Analytics.GetEvent<TreasurePassWinEvent>(null).Purchase(TreasurePassWinEvent.TabGroup.available, m_currentSelectedId, passId);
		// Recorded before any checks so the purchase callbacks read this pass even if the
		// selection changes while a store dialog is open.
		m_lastPurchasedId = m_currentSelectedId;

		Analytics.GetEvent<PaymentEvent>(null).ProductStep("treasure_pass", "click_package");

		if (CheckPurchaseRequirements())
		{
			// Even after the requirements pass, the global unavailable flag still shows a popup
			// instead of buying.
			if (GlobalVars.purchasingUnavailable)
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_unavailable_title");
				string msg = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_unavailable_body");
				string ok = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
				WinMgr.GetInstance().ShowOkClosePopup(title, msg, null, ok, null);
			}
			else if (Main.GetInstance().countryMgr.IsJapan() && GlobalVars.jpAgeConfirm)
			{
				// Japan with age confirmation shows the settlement-fund dialog with the store
				// title and price, and the purchase begins only from its confirm callback.
				var config = EntityConfig.Get (m_type);
				var si = Main.GetInstance ().m_purchaseMgr.GetItemDescription (config.GetStoreId ());

				ToyHelper.Instance.showSettlementFund(si.title, si.price,
					delegate
					{
						m_itemPurchaser.BeginCashPurchase(m_type, OnPurchaseSuccess, OnPurchaseFail, Main.gameConfig.treasurePassEventConfigs[m_lastPurchasedId].token);
					},
					delegate(string status, string message)
					{
						// The status string is parsed by name into NPErrorCode; only the two
						// age-confirm cancellations show an explanatory popup, and other failures
						// show nothing here.
						var nxpErrorCode = (NPA.NPErrorCode)System.Enum.Parse(typeof(NPA.NPErrorCode), status);

						// Age confirm canceled. Show a popup to explain why this happened.
						if (nxpErrorCode == NPA.NPErrorCode.ERROR_JP_AGE_CONFIRM_CANCELED_BY_USER ||
							nxpErrorCode == NPA.NPErrorCode.ERROR_JP_AGE_CONFIRM_CANCELED_BY_SYSTEM)
						{
							var title = Main.GetInstance().miscMessagesMgr.GetWithLoc("jp_purchase_confirm_age_canceled_title");
							var msg = Main.GetInstance().miscMessagesMgr.GetWithLoc("jp_purchase_confirm_age_canceled_body");
							var ok = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");

							WinMgr.GetInstance().ShowOkClosePopup(title, msg, delegate { }, ok, null);
						}
					});
			}
			else
			{
				// Other regions buy by the event config's store id with the same token.
				m_itemPurchaser.BeginCashPurchase(Main.gameConfig.treasurePassEventConfigs[m_lastPurchasedId].GetStoreId(), OnPurchaseSuccess, OnPurchaseFail, Main.gameConfig.treasurePassEventConfigs[m_lastPurchasedId].token);
			}
		}
	}

	public void OnPurchaseSuccess(string transactionId)
	{
		// The completion callback closes the UIs before the reward bookkeeping below runs.
		if (SuccessCallback != null)
		{
			SuccessCallback();
		}

		HandlePurchaseSuccess(transactionId);
	}

	// Copy paste of what was in ItemPurchaser.
	private void HandlePurchaseSuccess(string transactionId)
	{
		// Crowns listed in the initial rewards count as the gem amount for analytics and paid-gem
		// stats.
		TreasurePassEventConfig config = Main.gameConfig.treasurePassEventConfigs[m_currentSelectedId];
		int totalGemAmount = 0;
		SaleItem si = Util.GetCrownsSaleItem(config.initialRewards);
		if (si != null)
		{
			totalGemAmount += si.amount;
		}
		// purchaseCost is divided by 100 for reporting, so 499 becomes 4.99.
		double cost = config.purchaseCost / 100.0;

		// Decrement Charge Up Sale if it exists.
		PromoConfig promoConfig = PromoConfig.GetChargeUpSale();
		int chargeUpChipInAmount = 0;
		if (promoConfig != null)
		{
			// The chip-in amount is read before the charge-up progress is incremented, so the
			// analytics report the amount shown for this purchase.
			chargeUpChipInAmount = promoConfig.DisplayChargeUpAmountBasedByCost(config.purchaseCost);
			promoConfig.IncrementChargeUpProgress(config.purchaseCost);
		}
		
		// The gem total is captured before SimAdd so the revenue and earn events report the
		// balance from before the purchase.
		int oldGemAmount = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);

		StoreItem gemItemDesc = Main.GetInstance().m_purchaseMgr.GetItemDescription(config.GetStoreId());
		Analytics.Platform.RevenueEvent(oldGemAmount,
		                                "usd", 
		                                "store",
		                                0,
		                                gemItemDesc.productIdentifier, 
		                                cost, 
		                                totalGemAmount,
		                                transactionId,
		                                gemItemDesc.currencyCode, 
		                                gemItemDesc.decimalPrice,
		                                config.id,
		                                config.passId,
		                                chargeUpChipInAmount);

		if (totalGemAmount > 0)
		{
			Analytics.Platform.EarnEvent("buy", "purchase", string.Empty, TagEnum.GEMS, 0, 0, 0, 0, 0, config.id, 0, totalGemAmount, 0, oldGemAmount, oldGemAmount);

			// The same crown amount is added to both the PAID_GEMS and PAID_JP_GEMS stats.
			Main.GetInstance().pm.SimAdd(TagEnum.PAID_GEMS, totalGemAmount);
			Main.GetInstance().pm.SimAdd(TagEnum.PAID_JP_GEMS, totalGemAmount);
		}

		AdjustHandler.TrackUAFirstPurchase();

		if (SocialNetworkMgr.instance != null)
		{
			SocialNetworkMgr.instance.LogPurchaseFacebook((float)cost, "USD", null);
		}

		GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("purchase_successful"));

		// Update crown reward unlock index
		if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_TREASURE_PASS_UPDATE) < 1)
		{
			// On the first purchase the intro and update FTUE stats are set to at least 1, the
			// model is saved and the crown dock's FTUE is disabled.
			if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_CROWN_PASS_INTRO) < 1)
			{
				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_CROWN_PASS_INTRO, 1);
			}

			Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_TREASURE_PASS_UPDATE, 1);
			Main.GetInstance().SavePlayerModel();
			EntityController crownDock = Main.GetInstance().tagQuery.GetOne(TagEnum.crown_dock);
			if (crownDock != null)
			{
				crownDock.DisableFTUE();
			}
		}

		if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_CROWN_PASS_PURCHASE) < 1)
		{
			RailsMgr.Instance.Go("CrownPass_FirstPurchase", true);
		}

		// Forces a rebuild on the next SetupWindow and requests fresh pass info; only the error
		// callback is handled, with a red global message.
		m_needsUpdate = true;
		Main.GetInstance().GetServer().GetTreasurePassInfo(null, delegate
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("crown_pass_error"));
		});

		var CrownPassTrackingToken = "YOUR_ADJUST_EVENT_TOKEN"; // Tracking - Crown Pass Purchase
		// Revenue is tracked with the store item's decimal price and currency code, not the config
		// cost.
		AdjustHandler.TrackRevenueEvent(CrownPassTrackingToken, gemItemDesc.decimalPrice, gemItemDesc.currencyCode);
		BrazeMgr.GetInstance().sdk.LogCustomEvent("custom_revenue");
	}

	public void OnPurchaseFail(bool cancelled)
	{
		// Cancelled purchases fail silently; any other failure shows a generic popup.
		if (!cancelled)
		{
			string msg = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_fail");
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_purchase_fail_title");
			Util.GenericPopup(title, msg);
		}
	}

	private void BeginResourcePackagePurchase(string transactionId = null)
	{
		m_itemPurchaser.PurchaseResourcePackage(m_type, transactionId);
	}

	public void OnPurchaseComplete()
	{
		WinMgr.GetInstance().CloseUIs(true/* animate */, true/* use back button if more popups are in the queue */);
	}

	IEnumerator LoadPrice()
	{
		// Polls once per frame until the purchase manager can sell.
		while (!Main.GetInstance().m_purchaseMgr.CanCurrentlyPurchase())
		{
			yield return null;
		}
		
		var treasurePassEvents = Main.gameConfig.treasurePassEventConfigs;
		int cost = 0;
		if(treasurePassEvents.Count > 0)
		{
			TreasurePassEventConfig treasurePassConfig = treasurePassEvents[m_currentSelectedId];
			
			int storeId = treasurePassConfig.GetStoreId();
			string currentPriceText = string.Empty;
			
			// A store id of -1 leaves cost at 0 and puts the fixed "$4.99" text on the button; the
			// same text is used when no events are configured.
			if (storeId != -1)
			{
				StoreItem si = Main.GetInstance().m_purchaseMgr.GetItemDescription(storeId);
				currentPriceText = si.formattedPrice; // needed for JP
				
				cost = treasurePassConfig.purchaseCost;
			}
			else // HARD CODE FOR SILVER
			{
				currentPriceText = "$4.99";
			}

			buyButtonLabel.text = currentPriceText;
		}
		else
		{
			buyButtonLabel.text = "$4.99";
		}

		// The gift size depends on cost, so a cost of 0 from the fallback path is passed in as
		// well.
		int giftSize = AllianceGiftData.GetSize(cost);
		PromoConfig chargeUpSale = PromoConfig.GetChargeUpSale();
		bool canShowChargeUpSaleBanner = (chargeUpSale != null);
		// The alliance gift banner needs the feature flag, a non-negative gift size and alliance
		// membership.
		bool canShowAllianceGiftBanner = GlobalVars.EnableAllianceGifting && giftSize >= 0 && Main.GetInstance().pm.IsInAlliance();
		
		// One of these 2 banners
		allianceGiftWin.gameObject.SetActive (!canShowChargeUpSaleBanner && canShowAllianceGiftBanner);
		chargeUpInfoContainer.gameObject.SetActive (canShowChargeUpSaleBanner);
		
		if (canShowChargeUpSaleBanner)
		{
			// hack for now - full. only referring to the chip in amount. Should change if this is more dynamic.
			chargeUpInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("charge_up_special_deal_title"), chargeUpSale.DisplayChargeUpAmountBasedByCost(cost));
		}
		else if (canShowAllianceGiftBanner)
		{
			allianceGiftLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gifting_special_deal_title"), AllianceGiftData.GetNameBySize(giftSize));
			allianceGiftSprite.SetUISpriteNameUsingXmlId("alliance_gift_" + giftSize);
			WinMgr.MakePixelPerfectTimesPercent (allianceGiftSprite, .75f);
			InputHandler ih = allianceGiftWin.gameObject.AddComponent<InputHandler> ();
			ih.OnClickEventCallback += delegate
			{
				WinMgr.GetInstance().ShowGiftInfoWin(giftSize, null);
			};
		}

		if (buySprite != null)
		{
			// The button is enabled or disabled by the global unavailable flag once the price has
			// loaded, and only if the frame sprite was found.
			if (GlobalVars.purchasingUnavailable)
			{
				Util.EnableButton(buyButton.GetComponent<UIButton>(), false);
			}
			else
			{
				Util.EnableButton(buyButton.GetComponent<UIButton>(), true);
			}
		}
	}

	public void OnEnable()
	{
		// The back button closes the window in normal mode and acts like OK in final claim mode.
		System.Action callback = delegate
		{
			if (!m_isFinalClaim)
			{
				DBG.AddEventHistory("treasure_pass_window_back_button_close");
				WinMgr.GetInstance().HideCrownPassWin();
			}
			else
			{
				DBG.AddEventHistory("treasure_pass_window_back_button_ok");
				OnOkButtonClick();
			}
		};
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, callback);
	}

	public void OnDisable()
	{
		// Removes this window from WinMgr's opened windows, undoing the registration made in
		// OnEnable.
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
