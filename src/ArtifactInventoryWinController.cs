/*
 * Runs an NGUI window that lists the player's artifacts two per cell in an infinite horizontal
 * scroller, shows currency totals, and offers a mode for breaking artifacts down. Init must run
 * first: it hides the slot template, wires every click handler and builds the scroller, whose cell
 * callback reads the freshly sorted list from GetArtifacts. Show and UpdateArtifacts recount cells
 * from that list, and UpdateUI refreshes the labels. In break mode the chosen artifacts collect in
 * m_artifactsToBreak and their summed rewards in m_payouts. Confirming walks through
 * TryToBreakArtifacts, CheckMaxFragments and BreakArtifacts, and m_requestInFlight blocks closing
 * and re-entry until the request callback resets everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class manages all the operations associated with the  Artifact Inventory Win.
/// </summary>
public class ArtifactInventoryWinController : MonoBehaviour {

	/// <summary>
	/// Sort codes kept in m_sort. GetArtifacts switches on them, and UpdateSortMessage builds the
	/// key "artifact_sort_" plus the number, so each code needs a matching localization entry.
	/// SORT_NEWEST_TO_OLDEST has no case of its own; it and any unmatched value fall to the default
	/// newest-first order.
	/// </summary>
	public const int SORT_NEWEST_TO_OLDEST = 1;
	public const int SORT_OLDEST_TO_NEWEST = 2;
	public const int SORT_QUALITY_HIGH_TO_LOW = 3;
	public const int SORT_QUALITY_LOW_TO_HIGH = 4;
	public const int SORT_LEVEL_HIGH_TO_LOW = 5;
	public const int SORT_LEVEL_LOW_TO_HIGH = 6;
	public const int SORT_CATEGORY = 7;
	public const int SORT_WAR = 8;

	public GameObject closeButton;
	public UILabel titleLabel;
	public GameObject addInventoryCapButton;
	public GameObject addInventoryCapGlow;
	public UILabel inventoryCapLabel;
	public GameObject sortButton;
	public UILabel sortLabel;
	public UISprite sortArrowSprite;
	public GameObject artifactGrid;
	public GameObject artifactSlot;

	public UILabel mysteriousFragmentsLabel;
	public GameObject mysteriousFragmentInfoButton;
	public GameObject mysteriousFragmentInfoWin;
	public UILabel mysteriousFragmentsInfoLabel;

	public UILabel blueprintsLabel;
	public GameObject blueprintsInfoButton;
	public GameObject blueprintsInfoWin;
	public UILabel blueprintsInfoLabel;

	public UILabel crownsLabel;
	public GameObject crownsInfoButton;
	public GameObject crownsInfoWin;
	public UILabel crownsInfoLabel;

	public GameObject breakButton;
	public UILabel breakLabel;
	public GameObject breakDoneButton;
	public UILabel breakDoneButtonAmountLabel;
	public GameObject cancelBreakButton;
	public UILabel cancelBreakButtonLabel;
	public UILabel artifactsSelectedLabel;
	public UILabel breakHelperLabel;

	public GameObject craftButton;
	public UILabel craftButtonTitle;

	/// <summary>
	/// Each scroller cell holds two artifacts, so the cell count is the artifact count halved and
	/// rounded up. bufferSize and cellWidth are read only once, by InitInfScroller.
	/// </summary>
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	public int bufferSize = 14;
	public double cellWidth = 340.0;
	
	public ArtifactSortMenuWinController sortMenu;

	/// <summary>
	/// Current sort code. Init resets it to newest-first and SetSort changes it. The list is
	/// re-sorted on every GetArtifacts call, so no stored order needs updating.
	/// </summary>
	private int m_sort;

	private bool m_breakMode;
	/// <summary>
	/// Artifacts selected for breaking, in the order they were clicked. It is passed straight to
	/// the breakdown request.
	/// </summary>
	private List<Artifact> m_artifactsToBreak;
	/// <summary>
	/// Running reward total per currency tag for the selection. ChangeTotalPayout drops entries
	/// that reach zero or below, so the text built from it lists only positive amounts.
	/// </summary>
	private Dictionary<TagEnum, int> m_payouts;

	/// <summary>
	/// Set only by BreakArtifacts and cleared in its callback. The close, break, cancel and confirm
	/// handlers check it to refuse input while the request is pending.
	/// </summary>
	private bool m_requestInFlight;

	/// <summary>
	/// Initializes this window and its aspects.
	/// </summary>
	public void Init() {
		// The template slot is reparented under this window and hidden, then handed to
		// infScroller.Init as the cell object.
		Util.Parent(artifactSlot, this.gameObject);
		NGUITools.SetActive(artifactSlot, false);
		sortMenu.Init(this);

		m_sort = SORT_NEWEST_TO_OLDEST;

		m_breakMode = false;
		m_artifactsToBreak = new List<Artifact>();
		m_payouts = new Dictionary<TagEnum, int>();

		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifacts");
		craftButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_craft_button");
		breakLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break");
		breakDoneButtonAmountLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_selected");
		cancelBreakButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
		breakHelperLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_inventory_helper");

		mysteriousFragmentsInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_mysterious_fragment_help");
		blueprintsInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_artifact_levelup1_help");
		crownsInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");

		m_requestInFlight = false;

		// While a break request is pending, closing only shows a wait message and the window stays
		// open.
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
			if(m_requestInFlight) {
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
				return;
			}

			DBG.AddEventHistory("artifact_inventory_win_backButton_click");
			WinMgr.GetInstance().HideArtifactInventoryWin();
			// The low-memory notification runs one frame after the window is hidden, not during
			// the click.
			Util.WaitForNextFrame(delegate {Util.OnLowMemoryNotification();}); //this hopefully frees extra textures loaded into memory
		};

		UIEventListener.Get(sortButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_sortButton_click");
			sortMenu.gameObject.SetActive(!sortMenu.gameObject.activeSelf);
		};

		UIEventListener.Get(mysteriousFragmentInfoButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_mysterious_fragment_info_click");
			HideMiscWins();
			mysteriousFragmentInfoWin.SetActive(true);
		};

		UIEventListener.Get(blueprintsInfoButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_blueprints_info_click");
			HideMiscWins();
			blueprintsInfoWin.SetActive(true);
		};

		UIEventListener.Get(crownsInfoButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_crowns_info_click");
			HideMiscWins();
			crownsInfoWin.SetActive(true);
		};

		// Cost and amount are read from config when the button is clicked and baked into the popup
		// text. The gem balance is checked only when Yes is pressed.
		UIEventListener.Get(addInventoryCapButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_add_cap_click");
			int cost = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeCost;
			int amount = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeAmount;
			string title = (Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_capacity_increase_title"));
			string message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_capacity_increase_body"), cost, UIMarkup.GetResourceTextIcon(TagEnum.GEMS), amount);
			WinMgr.GetInstance().ShowYesNoPopup(title, message, delegate {
				// Button and glow are hidden before the outcome is known; both paths pass UpdateUI
				// as the callback, which decides again whether they should show.
				addInventoryCapButton.SetActive(false);
				addInventoryCapGlow.SetActive(false);

				if(cost <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
				{
					Main.GetInstance().pm.sm.IncreaseArtifactCap(UpdateUI);
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns(UpdateUI, false, UpdateUI);
				}
			});
			HideMiscWins();
		};

		UIEventListener.Get(breakButton).onClick = delegate(GameObject go) {
			// Break is refused while either this window's request or
			// ArtifactModifierLevelUpWinController's request is pending.
			if(ArtifactModifierLevelUpWinController.requestInFlight || m_requestInFlight) {
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
				return;
			}

			DBG.AddEventHistory("artifact_inventory_win_break_click");
			HideMiscWins();

			if(Main.GetInstance().pm.sm.GetBreakableArtifacts(ArtifactCategory.ALL, ArtifactRegion.ALL).Count < 1)
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_nothing"));
				return;
			}

			// The first-time path runs only when no rail is active and the stat is below 1. It
			// starts the "Artifact_Break" rail, adds 1 to both stats and saves, so the path does
			// not repeat. Break mode is still entered afterwards.
			if(RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_BREAK) < 1)
			{
				RailsMgr.Instance.Go("Artifact_Break", true);

				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK, 1);
				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK_SINGLE, 1);
				Main.GetInstance().SavePlayerModel();
			}
			
			EnterBreakMode();
		};

		UIEventListener.Get(cancelBreakButton).onClick = delegate(GameObject go) {
			// Cancel is silently ignored while a request is pending, so the selection cannot be
			// cleared mid-request.
			if(ArtifactModifierLevelUpWinController.requestInFlight || m_requestInFlight) {
				return;
			}

			DBG.AddEventHistory("artifact_inventory_win_cancel_break_click");
			HideMiscWins();
			CancelBreakMode();
		};
		
		UIEventListener.Get(breakDoneButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_break_done_click");

			// With nothing selected, a prompt is shown instead of the confirmation popup.
			if(m_artifactsToBreak.Count < 1)
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_select_artifacts_to_break"));
			}
			else
			{
				ShowBreakConfirmationWin();
			}

			HideMiscWins();
		};

		UIEventListener.Get(craftButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("artifact_inventory_win_craft_click");
			WinMgr.GetInstance().ShowCraftArtifactWin(
				new System.Action( () => {
					UpdateUI();
				})
			);
			HideMiscWins();
		};

		// A click on the window background closes the sort menu and the info panels.
		UIEventListener.Get(this.gameObject).onClick = delegate(GameObject go) {
			HideMiscWins();
		};

		InitInfScroller();
	}

	private void InitInfScroller() {
		// Cell index n shows artifacts at positions 2n and 2n+1 of the sorted list. For example,
		// with 5 artifacts there are 3 cells and cell 2 gets artifacts[4] plus null. The list is
		// rebuilt and sorted for every activated cell.
		infScroller.OnCellActivated = delegate(int index, GameObject cellObj) {
			List<Artifact> artifacts = GetArtifacts();

			int index1 = index * 2;
			int index2 = index1 + 1;

			Artifact artifact1 = null;
			Artifact artifact2 = null;

			if(index1 < artifacts.Count) {
				artifact1 = artifacts[index1];

				if(index2 < artifacts.Count) {
					artifact2 = artifacts[index2];
				}
			}

			ArtifactInventoryDuoController controller = cellObj.GetComponent<ArtifactInventoryDuoController>();
			// Only the object named "Cell3" gets true as the third Init argument, and only while
			// the artifact inventory FTUE check is active.
			if(RailsMgr.Instance.IsArtifactInventoryFTUEActive() && controller.gameObject.name == "Cell3")
				controller.Init(artifact1, artifact2, true);
			else
				controller.Init(artifact1, artifact2, false);

		};

		List<Artifact> artifactsList = GetArtifacts();
		// count / 2 + count % 2 rounds up, so 7 artifacts give 3 + 1 = 4 cells.
		infScroller.Init(artifactGrid, artifactSlot, bufferSize, ((artifactsList.Count / 2) + (artifactsList.Count % 2)), "artifactInventory", cellWidth);
	}
	
	/// <summary>
	/// Shows this window, populates its elements, etc.
	/// </summary>
	public void Show() {
		List<Artifact> artifactsList = GetArtifacts();
		// Recount cells before the forced redraw so added or removed artifacts appear.
		infScroller.SetNumTotalCells((int)((artifactsList.Count / 2) + (artifactsList.Count % 2)));
		infScroller.Update(true);

		UpdateUI();

		// Only artifacts present in this window's list whose id is among the upgraded ids are
		// collected, in the current sort order, for the animation window.
		if(Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
		{
			List<Artifact> upgradableArtifacts = new List<Artifact>();
			foreach(Artifact artifact in Extensions._foreach<Artifact>(artifactsList)) {
				if(Main.GetInstance().pm.sm.GetUpgradedArtifacts().Contains(artifact.id))
				{
					upgradableArtifacts.Add(artifact);
				}
			}
			WinMgr.GetInstance().ShowUpgradeArtifactAnimWin( upgradableArtifacts, true );
		}

		HideMiscWins();

	}
	
	/// <summary>
	/// Closes the sort menu and all three info panels. Most handlers call it so at most one of them
	/// stays open.
	/// </summary>
	public void HideMiscWins() {
		sortMenu.gameObject.SetActive(false);
		mysteriousFragmentInfoWin.SetActive(false);
		blueprintsInfoWin.SetActive(false);
		crownsInfoWin.SetActive(false);
	}
	
	public void UpdateUI() {
		PlayerModel pm = Main.GetInstance().pm;

		// This count includes active artifacts as well as inventory ones, while the glow below
		// counts inventory only.
		int numInventoryArtifacts = GetArtifacts().Count;
		int maxInventoryArtifacts = Util.GetModifiedArtifactStorageCap();

		// inventory label
		inventoryCapLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_inventory_capacity_label"), numInventoryArtifacts, maxInventoryArtifacts);

		// mysterious fragments
		int fragments = pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT);
		
		// Amounts above CurrencyOverflowLimit display as the limit followed by "+". The gems label
		// below has no such cap.
		if(fragments > GlobalVars.CurrencyOverflowLimit) {
			mysteriousFragmentsLabel.text = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
		}
		else {
			mysteriousFragmentsLabel.text = NumericFormatter.ToDelimitedString(fragments);
		}

		// blueprints
		int blueprints = pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		
		if(blueprints > GlobalVars.CurrencyOverflowLimit) {
			blueprintsLabel.text = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
		}
		else {
			blueprintsLabel.text = NumericFormatter.ToDelimitedString(blueprints);
		}

		// crowns
		crownsLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));

		// glows/visibility	
		addInventoryCapButton.SetActive(maxInventoryArtifacts < Util.GetMaxArtifactInventoryCap());
		// Glow turns on when the inventory count is within 5 of the cap; with a cap of 50 it
		// lights at 45 or more.
		addInventoryCapGlow.SetActive(pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL).Count >= maxInventoryArtifacts - 5);

		UpdateSortMessage();
	}

	private void UpdateSortMessage() {
		// The key is built from the numeric sort code, for example "artifact_sort_3".
		string locId = "artifact_sort_" + m_sort;
		string locText = Main.GetInstance().miscMessagesMgr.GetWithLoc(locId);
		sortLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_sort"), locText);
	}

	private List<Artifact> GetArtifacts() {
		// A new merged list is built on each call: inventory artifacts first, then active ones,
		// and the whole list is then sorted. List.Sort is not stable, so artifacts with equal keys
		// may change places between calls.
		List<Artifact> l = Main.GetInstance().pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL);
		l.AddRange(Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL));

		l.Sort(
			(a, b) => {
				switch(m_sort) {
					case SORT_OLDEST_TO_NEWEST:		return a.createTimeSeconds.CompareTo(b.createTimeSeconds);
					case SORT_QUALITY_HIGH_TO_LOW:	return b.quality.CompareTo(a.quality);
					case SORT_QUALITY_LOW_TO_HIGH:	return a.quality.CompareTo(b.quality);
					case SORT_LEVEL_HIGH_TO_LOW:	return b.level.CompareTo(a.level);
					case SORT_LEVEL_LOW_TO_HIGH:	return a.level.CompareTo(b.level);
					case SORT_CATEGORY:
						// Category order is the category's position in the configured list for the
						// artifact's own wing. A category missing from that list gets -1 from
						// IndexOf and sorts first, and categories from different wings compare by
						// position only.
						int aCatIndex = Main.gameConfig.museumExhibitionsConfig.categories[a.wing].IndexOf(a.category);
						int bCatIndex = Main.gameConfig.museumExhibitionsConfig.categories[b.wing].IndexOf(b.category);
						return aCatIndex.CompareTo(bCatIndex);
					case SORT_WAR:
						// bool.CompareTo puts false before true, so artifacts with isPeace false
						// come first.
						return a.isPeace.CompareTo(b.isPeace);
					default:						return b.createTimeSeconds.CompareTo(a.createTimeSeconds);
				}
			}
		);

		return l;
	}

	/// <summary>
	/// Only stores the code; nothing re-sorts or relabels until UpdateArtifacts and UpdateUI run.
	/// </summary>
	public void SetSort(int sort) {
		m_sort = sort;
	}

	public void UpdateArtifacts() {
		List<Artifact> artifactsList = GetArtifacts();
		// Same recount and forced redraw as in Show, without the label refresh or the upgrade
		// animation.
		infScroller.SetNumTotalCells((int)((artifactsList.Count / 2) + (artifactsList.Count % 2)));
		infScroller.Update(true);
	}

	private void EnterBreakMode() {
		// Starts with an empty selection and empty payouts, so rewards from an earlier session
		// cannot carry over.
		m_artifactsToBreak.Clear();
		m_breakMode = true;
		m_payouts.Clear();

		breakDoneButton.SetActive(true);
		cancelBreakButton.SetActive(true);
		craftButton.SetActive(false);
		breakButton.SetActive(false);
		mysteriousFragmentInfoWin.SetActive(false);
		blueprintsInfoWin.SetActive(false);
		crownsInfoWin.SetActive(false);

		breakDoneButtonAmountLabel.gameObject.SetActive(true);
		breakHelperLabel.gameObject.SetActive(true);

		UIButton b = breakButton.GetComponent<UIButton>();
		b.tweenTarget.GetComponent<UISprite>().SetUISpriteNameUsingXmlId("button_red", false);		
		b.normalSprite = "ButtonRed";
		b.hoverSprite = "ButtonRed";
		b.pressedSprite = "ButtonRed";

		breakDoneButton.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
		breakDoneButton.GetComponent<UIButton>().hoverSprite = "ButtonDEAD";
		breakDoneButton.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";

		breakLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
		artifactsSelectedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_none_selected");

		// Redraws visible cells so they reflect the new mode.
		infScroller.Update();
	}
	
	/// <summary>
	/// Called on cancel, on disable and after a completed break. TrimExcess also releases the
	/// selection list's spare capacity.
	/// </summary>
	public void CancelBreakMode() {
		m_breakMode = false;
		m_artifactsToBreak.Clear();
		m_artifactsToBreak.TrimExcess();
		m_payouts.Clear();

		breakDoneButton.SetActive(false);
		cancelBreakButton.SetActive(false);
		craftButton.SetActive(true);
		breakButton.SetActive(true);
		mysteriousFragmentInfoWin.SetActive(false);
		blueprintsInfoWin.SetActive(false);
		crownsInfoWin.SetActive(false);

		// Labels and cell count are refreshed here because a finished break reaches this method
		// through its callback, after artifacts were removed.
		UpdateUI();
		UpdateArtifacts();

		UIButton b = breakButton.GetComponent<UIButton>();
		b.tweenTarget.GetComponent<UISprite>().SetUISpriteNameUsingXmlId("button_other", false);
		b.normalSprite = "ButtonDkBlue";
		b.hoverSprite = "ButtonDkBlue";
		b.pressedSprite = "ButtonDkBlueDOWN";

		breakLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break");

		infScroller.Update();
	}

	public bool IsBreakMode() {
		return m_breakMode;
	}
	
	/// <summary>
	/// Missing tags start at 0 before the amount is added, and totals at or below zero are removed.
	/// For example, +300 then -300 fragments leaves no fragment entry.
	/// </summary>
	private void ChangeTotalPayout(TagEnum tag, int amount) {
			if(!m_payouts.ContainsKey(tag)) {
				m_payouts.Add(tag, 0);
			}
			
			m_payouts[tag] += amount;

			if(m_payouts[tag] <= 0) {
				m_payouts.Remove(tag);
			}
		}

		public void AddArtifactToBreak(Artifact artifact) {
			// The first selection turns the done button green and swaps the helper text for the
			// amount label.
			if(m_artifactsToBreak.Count < 1) {
				breakDoneButton.GetComponent<UIButton>().normalSprite = "ButtonGreen";
				breakDoneButton.GetComponent<UIButton>().hoverSprite = "ButtonGreen";
				breakDoneButton.GetComponent<UIButton>().pressedSprite = "ButtonGreen";

				breakDoneButtonAmountLabel.gameObject.SetActive(true);
				breakHelperLabel.gameObject.SetActive(false);
				
				artifactsSelectedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_none_selected");
			}

			m_artifactsToBreak.Add(artifact);

			// Legendary artifacts add every entry of their own payout map. Other artifacts add
			// renown as fragments and the modified blueprint worth as ARTIFACT_LEVELUP1.
			if(artifact.category == ArtifactCategory.LEGENDARY) {
				Dictionary<TagEnum, int> legendaryPayoutMap = artifact.LegendaryBreakdownPayout();

				foreach(KeyValuePair<TagEnum, int> kvp in legendaryPayoutMap) {
					ChangeTotalPayout(kvp.Key, kvp.Value);
				}
			}
			else {
				ChangeTotalPayout(TagEnum.MYSTERIOUS_FRAGMENT, artifact.renown);
				ChangeTotalPayout(TagEnum.ARTIFACT_LEVELUP1, Util.GetModifiedArtifactBlueprintWorth(artifact.worth));
			}

			string payoutDescription = string.Empty;
			
			// Builds one "+amount icon " chunk per tag; for example, 1500 fragments gives "+1,500"
			// followed by the fragment icon and a space.
			foreach(KeyValuePair<TagEnum, int> kvp in m_payouts) {
				payoutDescription += string.Format("+{0}{1} ", NumericFormatter.ToDelimitedString(kvp.Value), UIMarkup.GetResourceTextIcon(kvp.Key));
			}

			artifactsSelectedLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_selected"), m_artifactsToBreak.Count);
			
			// The text is empty when every total was zero or below and was removed, so the plain
			// label is used instead.
			if(payoutDescription == string.Empty) {
				breakDoneButtonAmountLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_selected");
			}
			else {
				breakDoneButtonAmountLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_button_label"), payoutDescription);
			}
		}

		public void RemoveArtifactToBreak(Artifact artifact) {
			// Subtracts the same amounts AddArtifactToBreak added, so the payout helpers must
			// return the same values both times for the totals to return to zero.
			m_artifactsToBreak.Remove(artifact);

			if(artifact.category == ArtifactCategory.LEGENDARY) {
				Dictionary<TagEnum, int> legendaryPayoutMap = artifact.LegendaryBreakdownPayout();

				foreach(KeyValuePair<TagEnum, int> kvp in legendaryPayoutMap) {
					ChangeTotalPayout(kvp.Key, -kvp.Value);
				}
			}
			else {
				ChangeTotalPayout(TagEnum.MYSTERIOUS_FRAGMENT, -artifact.renown);
				ChangeTotalPayout(TagEnum.ARTIFACT_LEVELUP1, -Util.GetModifiedArtifactBlueprintWorth(artifact.worth));
			}

			string payoutDescription = string.Empty;
			
			foreach(KeyValuePair<TagEnum, int> kvp in m_payouts) {
				payoutDescription += string.Format("+{0}{1} ", NumericFormatter.ToDelimitedString(kvp.Value), UIMarkup.GetResourceTextIcon(kvp.Key));
			}

			artifactsSelectedLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_selected"), m_artifactsToBreak.Count);
			
			if(payoutDescription == string.Empty) {
				breakDoneButtonAmountLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_selected");
			}
			else {
				breakDoneButtonAmountLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_button_label"), payoutDescription);
			}

			// Once the last selection is removed, the done button goes back to the dead sprite and
			// the helper text returns.
			if(m_artifactsToBreak.Count < 1) {
				breakDoneButton.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
				breakDoneButton.GetComponent<UIButton>().hoverSprite = "ButtonDEAD";
				breakDoneButton.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";
				breakHelperLabel.gameObject.SetActive(true);
				artifactsSelectedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_none_selected");
			}
		}

		public bool IsArtifactSlatedForBreaking(Artifact artifact) {
			// Membership uses Artifact's equality as List.Contains applies it.
			return m_artifactsToBreak.Contains(artifact);
		}

		private void ShowBreakConfirmationWin() {
			string payoutDescription = string.Empty;
			
			foreach(KeyValuePair<TagEnum, int> kvp in m_payouts) {
				payoutDescription += string.Format("+{0}{1} ", NumericFormatter.ToDelimitedString(kvp.Value), UIMarkup.GetResourceTextIcon(kvp.Key));
			}

			// The popup gets the current payout text and the payout tags. Accept is ignored if a
			// request is already pending, and cancel only records the event.
			WinMgr.GetInstance().ShowYesNoPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_header"), 
				string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_result"), payoutDescription), new List<TagEnum>(m_payouts.Keys), delegate {
					DBG.AddEventHistory("artifact_break_win_accept_click");

					if(m_requestInFlight) {
						return;
					}

					TryToBreakArtifacts();
				}, 
				delegate {
					DBG.AddEventHistory("artifact_break_win_cancel_click");
				}
			);
		}

		/// <summary>
		/// Registers this window with WinMgr each time it is enabled; OnDisable removes it.
		/// </summary>
		void OnEnable () {
			WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
		}

		void OnDisable() {
			// Leaving the window ends break mode, so reopening starts without a selection.
			if(this.m_breakMode) {
				this.CancelBreakMode();
			}

			if(WinMgr.GetInstance().IsMuseumWinActive()) {
				WinMgr.GetInstance().museumWin.AutoScroll(null);
			}

			WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
		}

		public void SetScrollLock(bool onoff) {
			UIScrollView artifactInvScrollView = artifactGrid.GetComponent<UIScrollView> ();
			// Custom movement with a zero vector stops dragging; turning the lock off restores
			// horizontal movement.
			if (onoff) {
				artifactInvScrollView.movement = UIScrollView.Movement.Custom;
				artifactInvScrollView.customMovement.x = 0.0f;
				artifactInvScrollView.customMovement.y = 0.0f;
			} else {
				artifactInvScrollView.movement = UIScrollView.Movement.Horizontal;
			}
		}

	private void TryToBreakArtifacts() {
		bool highRenown = false;

		// Stops at the first selected artifact with renown of 2000 or more.
		for(int i = 0; i < m_artifactsToBreak.Count; i++)
		{
			if(m_artifactsToBreak[i].renown >= 2000)
			{
				highRenown = true;
				break;
			}
		}

		if(highRenown)
		{
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_high_renown_warn_title");
			string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_high_renown_warn_body");

			// Yes continues to CheckMaxFragments; declining stops the chain and keeps the
			// selection.
			WinMgr.GetInstance().ShowYesNoPopup(title, message,
			                                    delegate
			                                    {
				CheckMaxFragments();
			}
			);
		}
		else
		{
			CheckMaxFragments();
		}
	}

	private void CheckMaxFragments()
	{
		// A currency counts as maxed when it is at or above CurrencyOverflowLimit.
		bool maxFragments = (Main.GetInstance().pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT) >= GlobalVars.CurrencyOverflowLimit);
		bool maxBlueprints = (Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_LEVELUP1) >= GlobalVars.CurrencyOverflowLimit);

		if(maxFragments || maxBlueprints)
		{
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_high_renown_warn_title");
			string message = string.Empty;

			// Both maxed uses a combined message. One maxed fills a shared message with that
			// currency's name and icon. Both cases reuse the high-renown title.
			if(maxFragments && maxBlueprints)
			{
				message = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_max_fragment_blueprint_body");
			}
			else
			{
				string currency = string.Empty;

				if(maxFragments)
				{
					currency = UIMarkup.GetResourceTextName(TagEnum.MYSTERIOUS_FRAGMENT) + " " + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT);
				}
				else
				{
					currency = UIMarkup.GetResourceTextName(TagEnum.ARTIFACT_LEVELUP1) + " " + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1);
				}

				message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_max_fragment_body"), currency);
			}

			WinMgr.GetInstance().ShowYesNoPopup(title, message, delegate { this.BreakArtifacts(); } );
		}
		else
		{
			BreakArtifacts();
		}
	}

	private void BreakArtifacts()
	{
		WinMgr.GetInstance().ShowSavingAnimation();
		// The flag is set before the request so every guarded handler refuses input until the
		// callback runs.
		m_requestInFlight = true;

		// The callback hides the animation, clears the flag, refreshes the museum window and calls
		// CancelBreakMode, which clears the selection and recounts the cells.
		Main.GetInstance().pm.sm.BreakdownArtifact(m_artifactsToBreak, new System.Action(() => {
			WinMgr.GetInstance().HideSavingAnimation();
			m_requestInFlight = false;
			WinMgr.GetInstance().museumWin.UpdateUI();
			CancelBreakMode();
		}));
	}
}
