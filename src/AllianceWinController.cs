/*
 * Runs the alliance manager window as a set of tabs, each showing one child view. ToggleView makes
 * one view active at a time and clears every tab highlight. Init wires the tab clicks and
 * initialises each child controller. OnEnable registers the window with WinMgr, refreshes
 * localized text and opens either the player's own alliance or a clan queued through
 * setClanToView. Handlers share state across clicks: allianceDataDirty forces the next
 * alliance-tab visit to reload, searchAlliancesTabJustClicked sends Back to the search list, and
 * clanToView is a target that OnEnable uses once.
 */
using System;

/// <summary>
/// The serialized fields are assigned in the inspector. UpdateUI fills the public header arrays
/// with localized column titles.
/// </summary>
public class AllianceWinController : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject closeButton;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject backButton;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject allianceTab;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject searchAlliancesTab;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject friendsTab;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject friendsTabSprite;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject createAllianceTab;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject allianceView;
	[UnityEngine.SerializeField]
	private UILabel allianceTabLabel;
	[UnityEngine.SerializeField]
	private UILabel searchTabLabel;
	[UnityEngine.SerializeField]
	private UILabel friendsTabLabel;
	[UnityEngine.SerializeField]
	private UILabel createTabLabel;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject allianceTabActive;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject searchTabActive;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject friendsTabActive;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject createTabActive;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject searchAlliancesView;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject friendsView;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject createAllianceView;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject createAllianceTabSprite;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject createAllianceLabel;
	[UnityEngine.SerializeField]
	private UILabel createAllianceTrophyReqLabel;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject bookmarksTab;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject bookmarksTabActive;
	[UnityEngine.SerializeField]
	private UILabel bookmarksTabLabel;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject bookmarksView;
	public UILabel[] playerHeader;
	public UILabel[] allianceHeader;
	public UILabel[] rankHeader;
	public UILabel[] membersHeader;
	public UILabel[] medalsHeader;
	public UILabel[] donatedHeader;
	public UILabel[] recievedHeader;
	public UILabel levelHeader;
	/// <summary>
	/// Set by the bookmarks tab, the Back button or SetAllianceDataDirty. The alliance tab then
	/// reloads even when Back was not showing, and clears the flag afterwards.
	/// </summary>
	private bool allianceDataDirty;
	/// <summary>
	/// True only after the search tab was clicked last; every other tab click resets it.
	/// </summary>
	private bool searchAlliancesTabJustClicked;
	/// <summary>
	/// -1 means no queued clan.
	/// </summary>
	private int clanToView = -1;

	public void Init()
	{
		// Unlike the other buttons, this handler is appended with Delegate.Combine, so handlers
		// already on the close button keep running.
		UIEventListener.Get(this.closeButton).onClick = (UIEventListener.VoidDelegate)System.Delegate.Combine(UIEventListener.Get(this.closeButton).onClick, new UIEventListener.VoidDelegate(delegate(UnityEngine.GameObject go)
		{
			// While RailsMgr is enabled, the close click is ignored.
			if (RailsMgr.Instance.IsEnabled())
			{
				return;
			}
			DBG.AddEventHistory("alliancemgr_close_click");
			this.Close();
			RailsMgr.Instance.TryAllianceFTUE();
		}));
		UIEventListener.Get(this.backButton).onClick = delegate(UnityEngine.GameObject go)
		{
			this.backButton.SetActive(false);
			this.allianceDataDirty = true;
			// Back goes to the search list when search was the last tab chosen. For example,
			// search, then open an alliance, then Back returns to the results.
			if (this.searchAlliancesTabJustClicked)
			{
				this.ToggleView(this.searchAlliancesView);
				this.searchTabActive.SetActive(true);
				return;
			}
			// The own-alliance path reloads, because allianceDataDirty was set to true a few lines
			// above.
			bool active = this.backButton.activeSelf;
			this.backButton.SetActive(false);
			this.RefreshAllianceView(Main.GetInstance().pm.GetClanId2(), active || this.allianceDataDirty);
			this.allianceDataDirty = false;
		};
		UIEventListener.Get(this.allianceTab).onClick = delegate(UnityEngine.GameObject go)
		{
			// A visible Back button means another clan is on screen. In that case, or when the
			// data is marked dirty, the player's own alliance is reloaded rather than reused.
			bool active = this.backButton.activeSelf;
			this.backButton.SetActive(false);
			this.RefreshAllianceView(Main.GetInstance().pm.GetClanId2(), active || this.allianceDataDirty);
			this.allianceDataDirty = false;
			this.searchAlliancesTabJustClicked = false;
		};
		UIEventListener.Get(this.searchAlliancesTab).onClick = delegate(UnityEngine.GameObject go)
		{
			this.backButton.SetActive(false);
			this.ToggleView(this.searchAlliancesView);
			this.searchTabActive.SetActive(true);
			this.searchAlliancesTabJustClicked = true;
		};
		UIEventListener.Get(this.friendsTab).onClick = delegate(UnityEngine.GameObject go)
		{
			this.backButton.SetActive(false);
			this.ToggleView(this.friendsView);
			this.friendsTabActive.SetActive(true);
			// SwitchToTab runs on every friends-tab click, not only the first one.
			this.friendsView.GetComponent<AllianceFriendsViewController>().SwitchToTab();
			this.searchAlliancesTabJustClicked = false;
		};
		UIEventListener.Get(this.createAllianceTab).onClick = delegate(UnityEngine.GameObject go)
		{
			this.backButton.SetActive(false);
			this.ToggleView(this.createAllianceView);
			this.createTabActive.SetActive(true);
			this.searchAlliancesTabJustClicked = false;
		};
		UIEventListener.Get(this.bookmarksTab).onClick = delegate(UnityEngine.GameObject go)
		{
			this.backButton.SetActive(false);
			this.ToggleView(this.bookmarksView);
			this.bookmarksTabActive.SetActive(true);
			// Leaving for bookmarks marks the alliance data dirty, so returning to the alliance
			// tab reloads it.
			this.allianceDataDirty = true;
			this.searchAlliancesTabJustClicked = false;
		};
		// The child controllers are initialised after the tab handlers are wired.
		this.allianceView.GetComponent<AllianceViewController>().Init();
		this.searchAlliancesView.GetComponent<AllianceSearchViewController>().Init();
		this.friendsView.GetComponent<AllianceFriendsViewController>().Init();
		this.createAllianceView.GetComponent<AllianceCreateController>().Init();
		this.bookmarksView.GetComponent<AllianceBookmarksController>().Init();
	}

	public void SetBackActive(int clanId)
	{
		this.backButton.SetActive(true);
	}

	public void SetBackButtonInactive()
	{
		this.backButton.SetActive(false);
	}

	private void OnEnable()
	{
		// This repeats the close-button logic and is registered with WinMgr as this window's close
		// action. OnDisable removes the registration, so it lasts only while the window is
		// enabled.
		System.Action a = delegate
		{
			if (RailsMgr.Instance.IsEnabled())
			{
				return;
			}
			DBG.AddEventHistory("alliancemgr_close_click");
			this.Close();
			RailsMgr.Instance.TryAllianceFTUE();
		};
		WinMgr.GetInstance().AddOpenedWindowWithAction(base.gameObject, a);
		// Labels and tab visibility are refreshed before the alliance view is chosen.
		this.UpdateUI();
		int clanId = Main.GetInstance().pm.GetClanId2();
		// A queued clan other than the player's own is shown with Back visible, then reset to -1
		// so the next open shows the player's alliance. If the queued id equals the player's own
		// clan, it is not cleared, and the path below shows that same clan.
		if (this.clanToView != -1 && this.clanToView != clanId)
		{
			this.backButton.SetActive(true);
			this.RefreshAllianceView(this.clanToView, true);
			this.clanToView = -1;
			return;
		}
		this.backButton.SetActive(false);
		// The player's own alliance is always reloaded when the window is enabled.
		this.RefreshAllianceView(clanId, true);
	}

	private void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
	}

	public void UpdateUI()
	{
		// Only element 0 is checked for null. If it is set, every element of the array is written.
		if (this.playerHeader[0] != null)
		{
			UILabel[] array = this.playerHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel = array[i];
				uILabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_player");
			}
		}
		if (this.allianceHeader[0] != null)
		{
			UILabel[] array = this.allianceHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel2 = array[i];
				uILabel2.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_alliance");
			}
		}
		if (this.rankHeader[0] != null)
		{
			UILabel[] array = this.rankHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel3 = array[i];
				uILabel3.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_rank");
			}
		}
		if (this.membersHeader[0] != null)
		{
			UILabel[] array = this.membersHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel4 = array[i];
				uILabel4.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_members");
			}
		}
		if (this.medalsHeader[0] != null)
		{
			UILabel[] array = this.medalsHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel5 = array[i];
				uILabel5.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_trophies");
			}
		}
		if (this.donatedHeader[0] != null)
		{
			UILabel[] array = this.donatedHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel6 = array[i];
				uILabel6.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_donated");
			}
		}
		if (this.recievedHeader[0] != null)
		{
			UILabel[] array = this.recievedHeader;
			for (int i = 0; i < array.Length; i++)
			{
				UILabel uILabel7 = array[i];
				uILabel7.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_received");
			}
		}
		this.levelHeader.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_level_label");
		int clanId = Main.GetInstance().pm.GetClanId2();
		bool flag = Main.GetInstance().pm.GetAllianceRank() == AllianceRank.LEADER;
		bool active = false;
		// The create tab shows only for a player with no clan (-1) or an alliance leader, and only
		// once Util.HasRepairedAllianceGate() holds.
		if (clanId == -1 || flag)
		{
			if (Util.HasRepairedAllianceGate())
			{
				active = true;
			}
		}
		this.createAllianceTabSprite.SetActive(active);
		this.createAllianceLabel.SetActive(active);
		this.createAllianceTrophyReqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_trophy_req");
		this.allianceTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_tab_true");
		this.searchTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_search_tab");
		this.friendsTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_friends_tab");
		this.bookmarksTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bookmark_tab");
		// A leader's create tab is labelled as the update tab instead.
		if (flag)
		{
			this.createTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_update_tab");
		}
		else
		{
			this.createTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_tab");
		}
		// The friends tab, its label and its sprite show only for the TOY_NP login type.
		if (NPA.Toy.Instance.GetLoginType() == NPA.NPLoginType.TOY_NP)
		{
			this.friendsTab.SetActive(true);
			this.friendsTabLabel.gameObject.SetActive(true);
			this.friendsTabSprite.SetActive(true);
			return;
		}
		this.friendsTab.SetActive(false);
		this.friendsTabLabel.gameObject.SetActive(false);
		this.friendsTabSprite.SetActive(false);
	}

	public void Show()
	{
		WinMgr.GetInstance().ShowAllianceManagerWin();
	}

	public void Close()
	{
		// The loading animation is stopped before WinMgr closes the window.
		this.allianceView.GetComponent<AllianceViewController>().HideLoadingAnimation();
		WinMgr.GetInstance().CloseAllianceManagerWin();
	}

	/// <summary>
	/// Switches to the alliance view if it is hidden, then highlights tabs. A clan other than the
	/// player's counts as a search result, so the search tab is lit. If the view is still
	/// refreshing, UpdateUI is not called and only the loading animation shows, so this clanId is
	/// not passed on.
	/// </summary>
	public void RefreshAllianceView(int clanId, bool reload = true)
	{
		if (!this.allianceView.activeSelf)
		{
			this.ToggleView(this.allianceView);
		}
		int clanId2 = Main.GetInstance().pm.GetClanId2();
		// For example, with own clan 42, a request for 77 lights the search tab, while 42 lights
		// the alliance tab and clears the search and bookmark highlights.
		if (clanId2 != clanId)
		{
			this.allianceTabActive.SetActive(false);
			this.searchTabActive.SetActive(true);
		}
		else
		{
			this.allianceTabActive.SetActive(true);
			this.searchTabActive.SetActive(false);
			this.bookmarksTabActive.SetActive(false);
		}
		this.allianceTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_tab_true");
		if (!this.allianceView.GetComponent<AllianceViewController>().IsViewRefreshing())
		{
			this.allianceView.GetComponent<AllianceViewController>().UpdateUI(clanId, reload);
			return;
		}
		this.allianceView.GetComponent<AllianceViewController>().ShowLoadingAnimation();
	}

	/// <summary>
	/// Lights the bookmarks tab whatever the clan is. ToggleView does nothing if the alliance view
	/// is already active, so the other highlights are then left as they were.
	/// </summary>
	public void RefreshBookmarkAllianceView(int clanId, bool reload = true)
	{
		this.ToggleView(this.allianceView);
		this.bookmarksTabActive.SetActive(true);
		if (!this.allianceView.GetComponent<AllianceViewController>().IsViewRefreshing())
		{
			this.allianceView.GetComponent<AllianceViewController>().UpdateUI(clanId, reload);
			return;
		}
		this.allianceView.GetComponent<AllianceViewController>().ShowLoadingAnimation();
	}

	public bool IsRefreshing()
	{
		return this.allianceView.GetComponent<AllianceViewController>().IsViewRefreshing();
	}

	public bool IsAllianceViewActive()
	{
		return this.allianceView.activeSelf;
	}

	/// <summary>
	/// Returns null whenever the alliance view is hidden.
	/// </summary>
	public AllianceSlotController GetCurrentUserSlotController()
	{
		if (this.IsAllianceViewActive())
		{
			return this.allianceView.GetComponent<AllianceViewController>().GetCurrentUserSlotController();
		}
		return null;
	}

	/// <summary>
	/// Does nothing if the view is already active. Otherwise it hides all five views with
	/// animation, clears all five highlight objects, and then shows the target. Callers set the
	/// target's highlight afterwards. The event name joins the view name with no separator, so a
	/// view named friendsView logs "alliancemgrfriendsView_click".
	/// </summary>
	private void ToggleView(UnityEngine.GameObject view)
	{
		DBG.AddEventHistory("alliancemgr" + view.name + "_click");
		if (!view.activeSelf)
		{
			this.allianceView.GetComponent<AllianceViewController>().HideLoadingAnimation();
			WinMgr.GetInstance().SetActiveAnimated(this.allianceView, false, null);
			this.allianceTabActive.SetActive(false);
			WinMgr.GetInstance().SetActiveAnimated(this.searchAlliancesView, false, null);
			this.searchTabActive.SetActive(false);
			WinMgr.GetInstance().SetActiveAnimated(this.friendsView, false, null);
			this.friendsTabActive.SetActive(false);
			WinMgr.GetInstance().SetActiveAnimated(this.createAllianceView, false, null);
			this.createTabActive.SetActive(false);
			WinMgr.GetInstance().SetActiveAnimated(this.bookmarksView, false, null);
			this.bookmarksTabActive.SetActive(false);
			WinMgr.GetInstance().SetActiveAnimated(view, true, null);
		}
	}

	/// <summary>
	/// Forwards the call only to views that are currently active. The create view is not included.
	/// </summary>
	public void HideInfoWins()
	{
		if (this.allianceView.activeSelf)
		{
			this.allianceView.GetComponent<AllianceViewController>().HideInfoWins();
		}
		if (this.searchAlliancesView.activeSelf)
		{
			this.searchAlliancesView.GetComponent<AllianceSearchViewController>().HideInfoWins();
		}
		if (this.friendsView.activeSelf)
		{
			this.friendsView.GetComponent<AllianceFriendsViewController>().HideInfoWins();
		}
		if (this.bookmarksView.activeSelf)
		{
			this.bookmarksView.GetComponent<AllianceSearchViewController>().HideInfoWins();
		}
	}

	/// <summary>
	/// Takes effect the next time OnEnable runs.
	/// </summary>
	public void setClanToView(int clanId)
	{
		this.clanToView = clanId;
	}

	public bool IsBookmarkTabActive()
	{
		return this.bookmarksView.activeSelf;
	}

	public void SetAllianceDataDirty(bool dirty)
	{
		this.allianceDataDirty = dirty;
	}
}
