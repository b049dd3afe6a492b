/*
 * Shows the traveling merchant's sale slots built from the merchant config, a row with the
 * player's balance of each currency the items cost, and a countdown to the event's end date.
 * OnEnable registers the window, creates the slot list and calls UpdateUI, which rebuilds both
 * grids. FixedUpdate recomputes the seconds left on every tick. In the last minute it rebuilds the
 * sale grid so that video-cost items drop out, and once the time has run out it closes the window.
 * HideAllInfoBubbles and the sale-grid builders use m_slotControllers, which OnEnable creates, so
 * they need OnEnable to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TravelingMerchantWinController : MonoBehaviour{
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	
	
	public GameObject saleGrid;
	public GameObject saleSlot;
	
	public GameObject resourceGrid;
	public GameObject resourceSlot;
	public UIScrollView resourceWinScrollView;
	
	public GameObject closeButton;
	public GameObject flavorTextWin;
	public GameObject flavorTextButton;
	public GameObject infoButton;
	public GameObject flavorWinCloseButton;
	
	public UILabel flavorWinTitle;
	public UILabel flavorTextLabel;
	public UIScrollView flavorWinScrollView;
	
	public GameObject loadingWin;
	
	public GameObject DetailsWin;
	public UILabel DetailsLabel;
	
	//private
	private List<TravelingMerchantSlotController> m_slotControllers;
	/// <summary>
	/// Merchant hash that the current sale slots were built for. CreateUI compares it with
	/// GlobalVars.TravelingMerchantHash to decide between refreshing the slots and rebuilding them.
	/// </summary>
	private string m_TravelingMerchantHash;
	/// <summary>
	/// Seconds until the config's end date. It starts at MaxValue so that, before the first
	/// UpdateTime, the under-60 check in CreateSaleGrid never hides the video items.
	/// </summary>
	private double eventTimeSeconds = double.MaxValue;
	/// <summary>
	/// Set when CreateSaleGrid skips a watch_video item. While it stays false, UpdateTime keeps
	/// rebuilding the UI during the last minute.
	/// </summary>
	private bool hasHiddenVideoWatch;
	
	//public methods:::
	public static object analyticsKey = new object(); // (since this is a singleton control, we can use a static object for analytics)
	/// <summary>
	/// Moves both template slots under this window and deactivates them, so they serve only as
	/// sources for clones. It then sets the localized titles and wires the buttons. Every handler
	/// first asks RailsMgr and ignores the click when that returns false.
	/// </summary>
	public void Init(){
		using (new ScopeProfiler ("TravelingMerchantWin.Init", ProfileCategory.General)) {
		
		
			Util.Parent(saleSlot, gameObject);
			NGUITools.SetActive(saleSlot, false);
		
			Util.Parent(resourceSlot, gameObject);
			NGUITools.SetActive(resourceSlot, false);
		
			titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_win_title");
		
			flavorWinTitle.text = Main.GetInstance().flavorText.GetWithLoc("traveling_merchant_flavor_text_title");
			flavorTextLabel.text = Main.GetInstance().flavorText.GetWithLoc("traveling_merchant_flavor_text_body");
		
			//set callbacks()
		if (flavorTextButton != null)
			{
				UIEventListener.Get(flavorTextButton).onClick = delegate(GameObject go){
					if(!RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction()) 
						return;
					// Closes any open slot info panels before the flavor window is shown.
					HideAllInfoBubbles();
					flavorTextWin.SetActive(true);
				};
			}
			
		UIEventListener.Get(infoButton).onClick = delegate(GameObject go){
				if(!RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction()) 
						return;
				HideAllInfoBubbles();
				flavorTextWin.SetActive(true);
				};
		
		UIEventListener.Get(flavorWinCloseButton).onClick = delegate(GameObject go){
				if(!RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction()) 
						return;
				flavorTextWin.SetActive(false);
				};
		
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go){
			if(!RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction()) 
						return;
			DBG.AddEventHistory("traveling_merchant_close");
			WinMgr.GetInstance().HideTravelingMerchantWin();
		};
        }
	}
	
	
	/// <summary>
	/// Drives the countdown and the end-of-event checks at the fixed timestep.
	/// </summary>
	public void FixedUpdate(){
		UpdateTime();
	}
	
	/// <summary>
	/// If the merchant hash is unchanged, the existing slots only refresh; otherwise they are
	/// rebuilt. The resource grid is always rebuilt. The first time the current merchant is shown,
	/// its hash is stored as seen and the merchant entity's off-screen notifications are refreshed.
	/// </summary>
	public void CreateUI(){
		if(m_TravelingMerchantHash == GlobalVars.TravelingMerchantHash){
			//update instead of create
			UpdateSaleGrid();
		}else{
			CreateSaleGrid();
		}
		
		resourceWinScrollView.ResetPosition();
		CreateResourceGrid();
		
		if(!Main.GetInstance().pm.HasSeenCurrentTravelingMerchant){
			Main.GetInstance().pm.cm.LastTravelingMerchantHashSeen = GlobalVars.TravelingMerchantHash;
			
			EntityController ec = Main.GetInstance().tagQuery.GetOne(TagEnum.traveling_merchant);
			ec.UpdateOffScreenNotifications();
		}
	}
	
	
	
	
	
	//private mehtdods
	private void CreateSaleGrid()
	{
		// Records the hash, destroys the old slots and clones one slot per config item. A
		// watch_video item is skipped when video rewards are off, videos are disabled or fewer
		// than 60 seconds remain. For example, with 45 seconds left the item is skipped and
		// hasHiddenVideoWatch becomes true.
		using (new ScopeProfiler ("TravelingMerchantWin.CreateSaleGrid", ProfileCategory.General)) {
		m_TravelingMerchantHash = GlobalVars.TravelingMerchantHash;
		Util.DestroyChildren(saleGrid, true);
		m_slotControllers.Clear();
		
		foreach(TravelingMerchantSaleItem item in Main.gameConfig.travelingMerchantConfig.saleItems)
		{
			if (!GlobalVars.EnableVideoRewardsMerchant || !QuestWinController.VideosEnabled() || eventTimeSeconds < 60)
			{
				if (item.costKey == TagEnum.watch_video)
				{
					hasHiddenVideoWatch = true;
					continue; // Not enough time left for this item.
				}
			}
			
			// The template is inactive, so each clone is activated only after its controller has
			// been initialized.
			GameObject mf = (GameObject)UnityEngine.Object.Instantiate(saleSlot);
			
			NGUITools.AddExistingChild(saleGrid, mf);
	
			TravelingMerchantSlotController ic = mf.GetComponent<TravelingMerchantSlotController>();
			ic.Init(item.slotId);
			
			mf.SetActive(true);
			m_slotControllers.Add(ic);
		}
		
		saleGrid.GetComponent<UIGrid>().Reposition();
        }
	}
	
	
	/// <summary>
	/// Builds one slot per distinct cost currency, showing the player's total with digit
	/// delimiters. Slots from the fifth on (index 4 and up) pass true as the second tooltip
	/// argument.
	/// </summary>
	private void CreateResourceGrid()
	{
		using (new ScopeProfiler ("TravelingMerchantWin.CreateResourceGrid", ProfileCategory.General)) {
		Util.DestroyChildren(resourceGrid, true);
		
		List<TagEnum> resourceKeys = GetResourceKeys();
		
		int index = 0;
		foreach(TagEnum key in resourceKeys)
		{
			GameObject mf = (GameObject)UnityEngine.Object.Instantiate(resourceSlot);
			
			NGUITools.AddExistingChild(resourceGrid, mf);
	
			TravelingMerchantResourceSlotController ic = mf.GetComponent<TravelingMerchantResourceSlotController>();
			
			ic.AmountLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalStat(key));
			
			string icon = WinMgr.GetInventoryIcon(Tag.GetStringFromTag(key));
			ic.ResourceSprite.SetUISpriteNameUsingXmlId(icon);
			
			ic.SetupTooltip(Util.GetHelpInfo(key), (index >= 4));
			
			mf.SetActive(true);
			index++;
		}
		
		resourceGrid.GetComponent<UIGrid>().Reposition();
        }
	}
	
	/// <summary>
	/// Unlike CreateUI, this always rebuilds the sale grid whatever the hash is, then refreshes
	/// every new slot.
	/// </summary>
	public void UpdateUI(){
		CreateResourceGrid();
		CreateSaleGrid();
		UpdateSaleGrid();
		
	}
	
	
	//private methods
	private void UpdateSaleGrid()
	{
		using (new ScopeProfiler ("TravelingMerchantWin.UpdateSaleGrid", ProfileCategory.General)) {
		foreach(TravelingMerchantSlotController sc in m_slotControllers){
			sc.UpdateUI();
		}
		
        }
	}
	
	/// <summary>
	/// Returns the distinct cost keys in config order without watch_video; for example, costs A, B,
	/// A, watch_video give [A, B].
	/// </summary>
	private List<TagEnum> GetResourceKeys(){
		List<TagEnum> ret = new List<TagEnum>();
		foreach(TravelingMerchantSaleItem item in Main.gameConfig.travelingMerchantConfig.saleItems)
		{
			if(!ret.Contains(item.costKey) && item.costKey != TagEnum.watch_video)
				ret.Add(item.costKey);
		}
		return ret;
	}

	/// <summary>
	/// The action given to WinMgr closes the window on a back press. Rendering of the main camera
	/// is switched off while the window is open, and the slot list is recreated here on each
	/// enable.
	/// </summary>
	void OnEnable()
	{
		Action action =	delegate() {
			//hide the win if we have an accidental back-click
			WinMgr.GetInstance().HideTravelingMerchantWin();
		};
		Main.GetInstance().SetMainCameraRender(false);
		WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, action);
		
		m_slotControllers = new List<TravelingMerchantSlotController>();

		// The rubies tutorial starts when any item costs rubies, the stat is below 1, no rail is
		// running and alliance currency is enabled. The stat is then raised and saved, so the
		// check fails on later openings.
		bool useRubies = false;
		foreach (TravelingMerchantSaleItem item in Main.gameConfig.travelingMerchantConfig.saleItems) {
			if(item.costKey == TagEnum.RUBIES) {
				useRubies = true;
				break;
			}
		}
				if (useRubies && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_MARCO_POLO_RUBIES) < 1 && RailsMgr.Instance.RailId == null && GlobalVars.EnableAllianceCurrency) {
					Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_MARCO_POLO_RUBIES,1);
					RailsMgr.Instance.Go("marco_polo_rubies",true);
				Main.GetInstance().SavePlayerModel();
		}
		// Cleared before the rebuild, so the skip is recorded again for this opening.
		hasHiddenVideoWatch = false;
		UpdateUI();
		
		Analytics.GetEvent<PopupEvent>(analyticsKey).Open(PopupEvent.Name.traveling_merchant);
	}
	
	/// <summary>
	/// Reverses OnEnable: the camera renders again, the window is unregistered and the analytics
	/// popup is closed.
	/// </summary>
	void OnDisable()
	{
		HideAllInfoBubbles();
		Main.GetInstance().SetMainCameraRender(true);
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
		Analytics.GetEvent<PopupEvent>(analyticsKey).Close();
	}
	
	
	
	public void HideAllInfoBubbles(){
		using (new ScopeProfiler ("TravelingMerchantWin.HideAllInfoBubbles", ProfileCategory.General)) {
		for(int i=0; i<m_slotControllers.Count; i++)
		{
			m_slotControllers[i].HideInfoPanels();
		}
        }
	}
	
	/// <summary>
	/// The seconds left are the end date minus the current unwarped time counted from the epoch. At
	/// exactly 60 the UI rebuilds but CreateSaleGrid only skips video items below 60, so the
	/// rebuild repeats until, for example, at 59.9 the items are skipped and the flag stops further
	/// rebuilds. A negative value closes the window.
	/// </summary>
	private void UpdateTime()
	{
		TimeSpan timeToAdd = Main.gameConfig.travelingMerchantConfig.endDate - Main.epochStart.AddSeconds(Main.getUnwarpedTime());
		eventTimeSeconds = timeToAdd.TotalSeconds;

		// The remaining time follows an NGUI colour tag, so it shows in that colour.
		this.subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label") + " [5DF75D]" + UIMarkup.GetTimeString(eventTimeSeconds, false);
		
		if(eventTimeSeconds <= 60)
		{
			if (!hasHiddenVideoWatch && GlobalVars.EnableVideoRewardsMerchant && QuestWinController.VideosEnabled())
			{
				UpdateUI();
			}
			
			if(eventTimeSeconds < 0)
			{
				//hide the win, there is no time left
				WinMgr.GetInstance().HideTravelingMerchantWin();
			}
		}
	}
	
	
		/// <summary>
		/// True switches to Custom movement with a zero vector, so dragging does not move the
		/// resource list; false restores vertical scrolling.
		/// </summary>
		public void SetScrollLock(bool onoff){
		if(onoff){
			resourceWinScrollView.movement = UIScrollView.Movement.Custom;
			resourceWinScrollView.customMovement.x = 0;
			resourceWinScrollView.customMovement.y = 0;
		}else{
			resourceWinScrollView.movement = UIScrollView.Movement.Vertical;
		}
	}
	
}
