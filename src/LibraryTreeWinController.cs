/*
 * Runs the window for a library building's research tree, which has two research slots. SetLibrary
 * must be called first. It stores the library entity, wires the button handlers and the recycling
 * branch scroller once per Init, sets the book sprites, scrolls to a relevant branch, and sets up
 * the HUD and the second slot. UpdateUI, called from OnShow and after actions, refreshes the
 * scroller, slot visibility, resource counts, finish costs and the title. FixedUpdate keeps the
 * countdown and cost labels current. The two slots use parallel widgets, and a bool argument picks
 * between them: true means slot one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class LibraryTreeWinController : MonoBehaviour
{
	public UISprite techIcon;
	public UILabel descriptionLabel;
	public GameObject closeButton;
	public UILabel cancelButtonLabel;
	public GameObject cancelButton;
	public GameObject tree;
	public GameObject scrollCollider;

	//Library slot 1
	public GameObject SlotOneRemoveButton;
	public GameObject SlotOneFinishButton;
	public GameObject SlotOneChooseLabel;	//Tap to Set New Research
	public UILabel SlotOneFinishLabel;
	public UILabel SlotOneCostLabel;
	public UILabel SlotOneProgressTimeLabel;
	public UISprite SlotOneTechSprite;
	public GameObject SlotOneBook;			//Book with tech progress info for slot one
	public GameObject SlotOne;
	public GameObject SlotOneBookButton;
	public UISprite SlotOneLibraryIconBack;
	public GameObject slotOneLoadingWin;

	//Library slot 2
	public GameObject SlotTwoRemoveButton;
	public GameObject SlotTwoFinishButton;
	public GameObject SlotTwoChooseLabel;	//Tap to Set New Research
	public UILabel SlotTwoFinishLabel;
	public UILabel SlotTwoCostLabel;
	public UILabel SlotTwoProgressTimeLabel;
	public UISprite SlotTwoTechSprite;
	public GameObject SlotTwoBook;			//Book with tech progress info for slot two
	public GameObject SlotTwo;
	public GameObject SlotTwoBookButton;
	public UISprite SlotTwoLibraryIconBack;
	public GameObject slotTwoLoadingWin;

	//Library slot 2 UI States
	public GameObject SlotTwoLocked;
	public GameObject SlotTwoLockedUnlockButton;
	public UILabel SlotTwoLockedUnlockLabel;	//Unlock slot 2 with (x) gold/hard currency
	public UILabel SlotTwoLockedCostLabel;
	public GameObject SlotTwoDisabled;
	public UILabel SlotTwoDisabledLabel;		//Second Library Slot (Coming Soon!)

	/// <summary>
	/// Library entity that every update method reads for both slots; SetLibrary assigns it, so it
	/// must run before OnShow, UpdateUI or FixedUpdate do any work.
	/// </summary>
	private EntityController m_library;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel gemLabel;
    public UILabel oilLabel;

	public GameObject oilContainer;
	public GameObject crownsContainer;

	private bool m_isResearching;
	/// <summary>
	/// Stays false until SetLibrary sets it to true; CanBeSoftReset reports it.
	/// </summary>
	private bool m_softResettable;

	public bool CanBeSoftReset()
	{
		return m_softResettable;
	}

	/// <summary>
	/// Hides the branch template so it only serves as the scroller's clone source, fills the static
	/// labels with localized text, and registers the window as modal with its close button.
	/// </summary>
	public void Init()
	{
		Util.Parent(branchTemplate, gameObject);
		NGUITools.SetActive(branchTemplate, false);

		SlotTwoDisabledLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("second_library_slot_disabled");
		SlotTwoLockedUnlockLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_unlock_slot_text");

		SlotOneChooseLabel.GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_choose");
		SlotOneFinishLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_now");

		SlotTwoChooseLabel.GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_choose");
		SlotTwoFinishLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_now");

		// Clearing the flag makes the next SetLibrary rerun InitInfScroller; the handlers are
		// assigned with =, so a rerun replaces them rather than stacking them.
		m_infScrollerInit = false;

		UpdateResources();
		WinMgr.ModalInitHelper(gameObject, closeButton);
	}

	public UIScrollView m_scrollView;

	public GameObject grid;
	public GameObject branchTemplate;

	bool m_infScrollerInit = false;
	/// <summary>
	/// Recycles a small pool of cells across one entry per configured branch and rebinds each cell
	/// through OnCellActivated.
	/// </summary>
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();

	public int listSize = 20;
	public int startIndex = 0;
	/// <summary>
	/// Passed to infScroller.Init as its buffer count.
	/// </summary>
	public int bufferSize = 3;

	private void InitInfScroller()
	{
		if (m_infScrollerInit == true)
		{
			return;
		}

		m_infScrollerInit = true;

		LibraryTreeConfig config = Main.gameConfig.libraryTreeConfig;

		// Each time the scroller binds a cell to a branch index, it points that cell's branch
		// controller at the library and the branch config and redraws it. It also stores the
		// controller in slotController, so UpdateLeaves refreshes only the most recently bound
		// cell.
		infScroller.OnCellActivated = (int index, GameObject cellObj) =>
		{
			slotController = cellObj.GetComponent<LibraryBranchController>();
			LibraryBranchConfig branchConfig = config.branches[index];
			slotController.SetBranch(m_library, branchConfig, this);
			slotController.UpdateUI();
		};

		// While a speed-up for this slot is in flight, it only shows a wait message. If the
		// instant speed-up override is on, an archive is active and a cost remains, it opens the
		// speed-up window for the current tech, with UpdateUI as both callbacks. Otherwise it buys
		// through when affordable, or else shows the not-enough-crowns popup.
		UIEventListener.Get(SlotOneFinishButton).onClick = delegate(GameObject go)
		{
			if (m_library.IsSpeedUpInFlightResearch(true))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}

			DBG.AddEventHistory("library_tech_win_finish");

			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_library.GetLibraryBuyThroughCost(true) > 0)
			{
				LibraryTech tech = m_library.GetTechBeingResearched(true);
				SpeedableTarget target = new SpeedableTarget();
				target.tech = tech;
				target.Init();

				WinMgr.GetInstance().ShowSpeedUpUseWin(target, UpdateUI, UpdateUI);
			}
			else if(m_library.CanBuyThroughLibrary(true))
			{
				m_library.DoBuyThroughLibrary(true);
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		};

		// Same flow as the slot one finish handler, with false and its own event key.
		UIEventListener.Get(SlotTwoFinishButton).onClick = delegate(GameObject go)
		{
			if (m_library.IsSpeedUpInFlightResearch(false))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}

			DBG.AddEventHistory("library_tech_win_finish_second");

			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_library.GetLibraryBuyThroughCost(false) > 0)
			{
				LibraryTech tech = m_library.GetTechBeingResearched(false);
				SpeedableTarget target = new SpeedableTarget();
				target.tech = tech;
				target.Init();

				WinMgr.GetInstance().ShowSpeedUpUseWin(target, UpdateUI, UpdateUI);
			}
			else if (m_library.CanBuyThroughLibrary(false))
			{
				m_library.DoBuyThroughLibrary(false);
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		};

		UIEventListener.Get(SlotOneRemoveButton).onClick = delegate(GameObject go)
		{
			if (m_library.IsSpeedUpInFlightResearch(true))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}

			DBG.AddEventHistory("library_tech_win_cancel");

			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_title");

			string body;
			string itemName = m_library.GetItemBeingResearchedDisplayName(true);
			// Elapsed time is total research time minus time left; for example, 3600 total with
			// 3000 left gives 600 elapsed. Elapsed time above FREE_CANCEL_BUFFER picks the "half"
			// message, otherwise the "full" message.
			if (m_library.GetResearchTime(true) - m_library.GetLibraryResearchTimeLeft(true) > GlobalVars.FREE_CANCEL_BUFFER)
			{
				body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_half"), itemName);
			}
			else
			{
				body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_full"), itemName);
			}

			// The research is cancelled only in the Yes callback, and UpdateUI runs right after to
			// redraw both slots.
			WinMgr.GetInstance().ShowYesNoPopup(title, body,
				(Action)(
					() =>
					{
						m_library.CancelResearch(true);
						UpdateUI();
					}
				)
			);
		};

		// Mirrors the slot one cancel handler for slot two and logs the same event key.
		UIEventListener.Get(SlotTwoRemoveButton).onClick = delegate(GameObject go)
		{
			if (m_library.IsSpeedUpInFlightResearch(false))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}

			DBG.AddEventHistory("library_tech_win_cancel");

			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_title");

			string body;
			string itemName = m_library.GetItemBeingResearchedDisplayName(false);
			if (m_library.GetResearchTime(false) - m_library.GetLibraryResearchTimeLeft(false) > GlobalVars.FREE_CANCEL_BUFFER)
			{
				body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_half"), itemName);
			}
			else
			{
				body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_full"), itemName);
			}

			WinMgr.GetInstance().ShowYesNoPopup(title, body,
				(Action)(
					() =>
					{
						m_library.CancelResearch(false);
						UpdateUI();
					}
				)
			);
		};

		// Acts only while the second slot is locked. The int from CanBuySecondSlot serves both as
		// the affordability test (greater than 0) and as the price shown in the popup. On Yes it
		// buys the slot, then redraws the slot and the resource counters.
		UIEventListener.Get(SlotTwoLockedUnlockButton).onClick = delegate(GameObject go)
		{
			if (!m_library.HasSecondLibrarySlotUnlocked())
			{
				DBG.AddEventHistory("library_tech_win_second_slot_purchase");
				int canBuy = CanBuySecondSlot();
				TagEnum secondSlotCost = GetSecondSlotUnlockCostType();
				if (canBuy > 0)
				{
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_title");
					string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_body"), m_library.GetDisplayName(), NumericFormatter.ToDelimitedString(canBuy), UIMarkup.GetResourceTextIcon(secondSlotCost));
					WinMgr.GetInstance().ShowYesNoPopup(title, body,
						(Action)(
							() =>
							{
								m_library.DoBuySecondLibrarySlot();
								SetupSecondLibrarySlot();
								UpdateResources();
							}
						)
					);
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns();
				}
			}
		};

		UIEventListener.Get(SlotOneBookButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("library_tree_info_click");
			ShowInfoWindow(true);
		};

		UIEventListener.Get(SlotTwoBookButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("library_tree_info_click");
			ShowInfoWindow(false);
		};

		// The scroller is set up with one cell per configured branch, and this value goes in as
		// its per-cell size argument.
		double itemHeight = 1550;

		infScroller.Init(grid, branchTemplate, bufferSize, config.branches.Count, "libraryBranches", itemHeight);
	}

	/// <summary>
	/// Redraws the whole window: visible branch cells, slot widgets, resource counts, finish costs
	/// and the title.
	/// </summary>
	public void UpdateUI()
	{
		infScroller.Update();
		UpdateSlotIcons();
		UpdateResources();
		UpdateFinishWin();
		UpdateTitle();
	}

	private void UpdateTitle()
	{
		if (m_library.IsResearching())
		{
			string tech1Name = m_library.GetItemBeingResearchedDisplayName(true);
			string tech2Name = m_library.GetItemBeingResearchedDisplayName(false);
			// The second format argument is the divider plus the slot two name. For "A" and "B"
			// the arguments are "A" and ", B"; for "A" and "" they are "A" and "".
			string tech2Divider = !string.IsNullOrEmpty(tech1Name) && !string.IsNullOrEmpty(tech2Name) ? ", " : string.Empty;
			descriptionLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_researching"), tech1Name, tech2Divider + tech2Name);
		}
		else
		{
			descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_choose");
		}
	}

	/// <summary>
	/// Controller of the branch cell bound most recently by the scroller.
	/// </summary>
	private LibraryBranchController slotController;

	public void UpdateLeaves()
	{
		slotController.UpdateUI();
	}

	/// <summary>
	/// Shows a slot's loading overlay while its speed-up is in flight; slot two's overlay also
	/// needs the second slot feature enabled. Slot one switches between the choose label and the
	/// book plus finish button. With the feature enabled, slot two shows either the unlocked slot
	/// or the locked panel.
	/// </summary>
	public void UpdateSlotIcons()
	{
		slotOneLoadingWin.SetActive(m_library.IsSpeedUpInFlightResearch(true));
		slotTwoLoadingWin.SetActive(GlobalVars.library_second_slot_enabled && m_library.IsSpeedUpInFlightResearch(false));

		if (m_library.IsLibraryResearching(true))
		{			
			SlotOneChooseLabel.SetActive(false);
			SlotOneBook.SetActive(true);
			SlotOneFinishButton.SetActive(true);
		}
		else
		{
			SlotOneChooseLabel.SetActive(true);
			SlotOneBook.SetActive(false);
			SlotOneFinishButton.SetActive(false);
		}

		if (GlobalVars.library_second_slot_enabled)
		{
			if (m_library.HasSecondLibrarySlotUnlocked())
			{
				SlotTwo.SetActive(true);
				SlotTwoLocked.SetActive(false);
				SlotTwoDisabled.SetActive(false);

				if (m_library.IsLibraryResearching(false))
				{
					SlotTwoChooseLabel.SetActive(false);
					SlotTwoBook.SetActive(true);
					SlotTwoFinishButton.SetActive(true);
				}
				else
				{
					SlotTwoChooseLabel.SetActive(true);
					SlotTwoBook.SetActive(false);
					SlotTwoFinishButton.SetActive(false);
				}
			}
			else
			{
				SlotTwo.SetActive(false);
				SlotTwoLocked.SetActive(true);
				SlotTwoDisabled.SetActive(false);
			}
		}
		else
		{
			// With the feature disabled, a research already running in slot two stays visible with
			// its book and finish button; otherwise the disabled panel is shown.
			if (m_library.IsLibraryResearching(false))
			{
				SlotTwo.SetActive(true);
				SlotTwoLocked.SetActive(false);
				SlotTwoDisabled.SetActive(false);
				SlotTwoChooseLabel.SetActive(false);
				SlotTwoBook.SetActive(true);
				SlotTwoFinishButton.SetActive(true);
			}
			else
			{
				SlotTwo.SetActive(false);
				SlotTwoLocked.SetActive(false);
				SlotTwoDisabled.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Reads the totals from the player model. The oil label is optional: when it is unassigned,
	/// the method logs and skips it, and still updates the gem count.
	/// </summary>
	public void UpdateResources()
	{
		PlayerModel pm = Main.GetInstance().pm;
        goldLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GOLD));
        foodLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.FOOD));

        if(oilLabel != null) {
            oilLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.OIL));
        } else {
            DBG.Log("Oil label reference not set in LibraryTreeWinController.");            
        }

        gemLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));
	}

	public void SetLibrary(EntityController library, TechConfig forceTech = null)
	{
		m_library = library;
		m_softResettable = true;

		// Captured before InitInfScroller, which sets the flag. On the first setup, the resource
		// refresh and auto-scroll are deferred through Util.WaitForUI; on later calls they run at
		// once.
		bool firstInit = m_infScrollerInit == false;
		InitInfScroller();

		UpdateBooks();

		if (firstInit)
		{
			Util.WaitForUI(() =>
			{
				UpdateResources();
				AutoScroll(forceTech);
			});
		}
		else
		{
			UpdateResources();
			AutoScroll(forceTech);
		}

		scrollCollider.SetActive(true);

        if (Util.ShouldShowOil())
        {
            ShowOilHud();
        }
        else
        {
            ShowNonOilHud();
        }

		SetupSecondLibrarySlot();

		// While the flag is false, the configs for the info window come from whatever each slot is
		// researching now.
		if (!m_levelOneTechInitialized)
		{
			SetLevelOneConfigsFromCurrentTech();
		}
	}

	#region TechConfigStuff

	//the following is a set of functions and members that help determine
	//what the properties are that are displayed on the popup window when someone
	//clicks on the info button on the Researching books

	private TechConfig m_techLevelOneConfig;
	private TechConfig m_techLevelOneConfigSecondSlot;
	private bool m_levelOneTechInitialized = false;

	/// <summary>
	/// Stores the config that ShowInfoWindow opens for the chosen slot.
	/// </summary>
	public void SetLevelOneTech(bool firstSlot, TechConfig config)
	{
		if (firstSlot)
		{
			m_techLevelOneConfig = config;
		}
		else
		{
			m_techLevelOneConfigSecondSlot = config;
		}
	}

	/// <summary>
	/// A slot that is not researching keeps its previous config.
	/// </summary>
	private void SetLevelOneConfigsFromCurrentTech()
	{
		//get the level one tech configs from SOME representative tech already in research
		if (m_library.IsLibraryResearching(true))
		{
			m_techLevelOneConfig = GetLevelOneConfigFromCurrentTechID(m_library.GetTechBeingResearched(true).id);
		}
		if (m_library.IsLibraryResearching(false))
		{
			m_techLevelOneConfigSecondSlot = GetLevelOneConfigFromCurrentTechID(m_library.GetTechBeingResearched(false).id);
		}
	}

	/// <summary>
	/// Scans the branches in config order and returns the library's tech for the first branch tech
	/// name contained in techID, so an id of name plus "_03" maps to name. If one name contains
	/// another, the first in config order wins. Returns null when nothing matches, and
	/// ShowInfoWindow then opens nothing.
	/// </summary>
	private TechConfig GetLevelOneConfigFromCurrentTechID(string techID)
	{
		List<LibraryBranchConfig> branches = Main.gameConfig.libraryTreeConfig.branches;
		foreach (LibraryBranchConfig branch in branches)
		{
			foreach (string name in branch.techs)
			{
				if (techID.Contains(name))
				{
					//i am only returning this level of config if the current tech being researched is in this branch
					return m_library.GetTech(name);
				}
			}
		}
		return null;
	}

	#endregion

	/// <summary>
	/// Sets each researching slot's book sprite from its tech config name; an idle slot keeps its
	/// old sprite.
	/// </summary>
	public void UpdateBooks()
	{
		if (m_library.IsLibraryResearching(true))
		{
			LibraryTech tech = m_library.GetTechBeingResearched(true);
			TechConfig techConfig = TechConfig.Get(tech.id);
			string techName = techConfig.GetName();
			SlotOneTechSprite.SetUISpriteNameUsingXmlId(techName);
		}

		if (m_library.IsLibraryResearching(false))
		{
			LibraryTech tech = m_library.GetTechBeingResearched(false);
			TechConfig techConfig = TechConfig.Get(tech.id);
			string techName = techConfig.GetName();
			SlotTwoTechSprite.SetUISpriteNameUsingXmlId(techName);
		}
	}

	/// <summary>
	/// Unlike UpdateSlotIcons, this ignores library_second_slot_enabled and leaves SlotTwoDisabled
	/// alone. The cost label, with the icon for the cost's resource type, is filled only while the
	/// slot is locked.
	/// </summary>
	public void SetupSecondLibrarySlot()
	{
		if (m_library.HasSecondLibrarySlotUnlocked())
		{
			SlotTwo.SetActive(true);
			SlotTwoLocked.SetActive(false);
		}
		else
		{
			SlotTwo.SetActive(false);
			SlotTwoLocked.SetActive(true);
            SlotTwoLockedCostLabel.text = NumericFormatter.ToDelimitedString(m_library.GetSecondLibrarySlotCost()) + UIMarkup.GetResourceTextIcon(GetSecondSlotUnlockCostType());
		}
	}

	/// <summary>
	/// For each researching slot: with the instant speed-up override, the finish label is hidden
	/// and the speed-up text is shown. A cost above 0 is shown delimited with a gem icon and
	/// wrapped in the error colour when it exceeds the player's gems; for example, a cost of 120
	/// with 80 gems shows in red. A cost of 0 or less shows the free text.
	/// </summary>
	private void UpdateFinishWin()
	{
		if (m_library.IsResearching())
		{
			if (m_library.IsLibraryResearching(true))
			{
				int amt = m_library.GetLibraryBuyThroughCost(true);

				bool useInstantSpeedUp = GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && amt > 0;
				SlotOneFinishLabel.gameObject.SetActive(!useInstantSpeedUp);
				if (useInstantSpeedUp)
				{
					SlotOneCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				}
				else if (amt > 0)
				{
					string cost = NumericFormatter.ToDelimitedString(amt);
					if (amt > m_library.pm.GetTotalStat(TagEnum.GEMS))
					{
						cost = UIMarkup.errorColor + cost + UIMarkup.endMarkup;
					}
					SlotOneCostLabel.text = (cost + UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				}
				else
				{
					SlotOneCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
				}
			}

			if (m_library.IsLibraryResearching(false))
			{
				int amt = m_library.GetLibraryBuyThroughCost(false);

				bool useInstantSpeedUp = GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && amt > 0;
				SlotTwoFinishLabel.gameObject.SetActive(!useInstantSpeedUp);
				if (useInstantSpeedUp)
				{
					SlotTwoCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				}
				else if (amt > 0)
				{
					string cost = NumericFormatter.ToDelimitedString(amt);
					if (amt > m_library.pm.GetTotalStat(TagEnum.GEMS))
					{
						cost = UIMarkup.errorColor + cost + UIMarkup.endMarkup;
					}
					SlotTwoCostLabel.text = (cost + UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				}
				else
				{
					SlotTwoCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
				}
			}
		}
		else
		{
			// Reached only when IsResearching is false; the two choose labels are shown again.
			SlotOneChooseLabel.SetActive(true);
			SlotTwoChooseLabel.SetActive(true);
		}
	}

	/// <summary>
	/// Runs every physics step while the window is enabled. It updates the countdowns and
	/// re-evaluates costs, so the price and its colour follow the time left and the gem balance.
	/// </summary>
	private void FixedUpdate()
	{
		if (m_library.IsLibraryResearching(true))
		{
			SlotOneProgressTimeLabel.text = UIMarkup.GetTimeString(m_library.GetLibraryResearchTimeLeft(true));
		}

		if (m_library.IsLibraryResearching(false))
		{
			SlotTwoProgressTimeLabel.text = UIMarkup.GetTimeString(m_library.GetLibraryResearchTimeLeft(false));
		}

		UpdateFinishWin();
	}

	/// <summary>
	/// Returns the library's int result unchanged; the unlock handler uses it as both the price and
	/// the affordability test.
	/// </summary>
	private int CanBuySecondSlot()
	{
		return m_library.CanBuySecondLibrarySlot();
	}

	private TagEnum GetSecondSlotUnlockCostType()
	{
		return m_library.GetSecondLibrarySlotCostType();
	}

	/// <summary>
	/// Hides every direct child of the tree object; the scroller and the slots are left untouched.
	/// </summary>
	public void Reset()
	{
		int count = tree.transform.childCount;
		for (int i = 0; i < count; ++i)
		{
			tree.transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// OnEnable and OnDisable add and remove this window in WinMgr's list of open windows.
	/// </summary>
	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	public void OnShow()
	{
		// A one-time tutorial. It starts only if the tutorial stat is below 1, slot two is locked,
		// the feature is enabled and no rail is running. It then raises the stat and saves the
		// player model, so later opens skip it.
		if (m_library.pm.GetTotalStat(TagEnum.STAT_FTUE_LIBRARY_SECOND_SLOT) < 1 && !m_library.HasSecondLibrarySlotUnlocked() && GlobalVars.library_second_slot_enabled && !RailsMgr.Instance.IsEnabled() )
		{
			RailsMgr.Instance.Go("library_second_slot", true);
			m_library.pm.SimAdd(TagEnum.STAT_FTUE_LIBRARY_SECOND_SLOT, 1);
			Main.GetInstance().SavePlayerModel();
		}

		UpdateUI();
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
		// On close, the player model also rechecks the conditional sale status.
		Main.GetInstance().pm.CheckConditionalSaleStatus();
	}

	private void ShowOilHud()
	{

		oilContainer.SetActive(true);
		
		// Compares the world x of the crowns and oil containers: when they are within 0.06, they
		// overlap, so the crowns container moves 407 local units right. A second call finds them
		// apart and does nothing, so the shift never doubles.
		if (Mathf.Abs(crownsContainer.transform.position.x - oilContainer.transform.position.x) < 0.06f)
		{
			Vector3 targetPos = crownsContainer.transform.localPosition;
			targetPos.x += 407.0f;
			crownsContainer.transform.localPosition = targetPos;
		}
	}

	private void ShowNonOilHud()
	{

		oilContainer.SetActive(false);

		// Reverses ShowOilHud's shift only while the containers are more than 0.06 apart, so
		// repeated calls move the crowns container back once.
		if (Mathf.Abs(crownsContainer.transform.position.x - oilContainer.transform.position.x) > 0.06f)
		{
			Vector3 targetPos = crownsContainer.transform.localPosition;
			targetPos.x -= 407.0f;
			crownsContainer.transform.localPosition = targetPos;
		}
	}

	//called by the info button on each tree or book
	public void ShowInfoWindow(bool firstSlot)
	{
		TechConfig currentTechConfig = firstSlot ? m_techLevelOneConfig : m_techLevelOneConfigSecondSlot;
		// A slot without a level-one config opens no window.
		if (currentTechConfig != null)
		{
			WinMgr.GetInstance().ShowTechInfoWin(m_library,currentTechConfig);
		}
	}

	void AutoScroll(TechConfig forceTech = null)
	{	
		// 99 means no branch found yet; the check after the search resets it to 0 whenever the
		// branch count is below 99.
		int minBranchIndex = 99;
		LibraryTreeConfig config = Main.gameConfig.libraryTreeConfig;

		if (forceTech != null)
		{
			// Rebuilds the branch name from the first three underscore tokens; for example,
			// "a_b_c_02" becomes "a_b_c". The id needs at least three tokens. The break only
			// leaves the inner loop, so the last branch with an exact match wins.
			string[] tokens = forceTech.id.Split("_"[0]);
			string branch = string.Format("{0}_{1}_{2}", tokens[0], tokens[1], tokens[2]);

			for (int i = 0; i < config.branches.Count; ++i)
			{
				LibraryBranchConfig branchConfig = config.branches[i];
				for (int j = 0; j < branchConfig.techs.Count; ++j)
				{
					string tech = branchConfig.techs[j];
					if (tech == branch)
					{
						minBranchIndex = i;
						break;
					}
				}
			}
		}
		else
		{
			// A branch with a tech under research always takes the index, even over a lower one.
			// Otherwise the lowest branch with an incomplete tech wins. For example, incomplete at
			// 1 and researching at 3 gives 3; researching at 1 and incomplete at 3 gives 1.
			for (int i = 0; i < config.branches.Count; ++i)
			{
				LibraryBranchConfig branchConfig = config.branches[i];
				for (int j = 0; j < branchConfig.techs.Count; ++j)
				{
					string tech = branchConfig.techs[j];
					if (IsTechBeingResearched(tech))
					{
						minBranchIndex = i;
						break;
					}
					else if (!IsTechCompleted(tech))
					{
						if (i < minBranchIndex)
						{
							minBranchIndex = i;
						}
					}
				}
			}
		}

		if (minBranchIndex > config.branches.Count)
		{
			minBranchIndex = 0;
		}

		// Index 0 needs no scroll, so the scroller is only force-refreshed on the next frame.
		if (minBranchIndex > 0)
		{
			infScroller.GoToElement(minBranchIndex);
		}
		else
		{
			Util.WaitForNextFrame(() =>
				{ 
					infScroller.Update(true); 
				});
		}
	}

	/// <summary>
	/// True when either slot is researching techName itself or one of its "_02" to "_05" levels.
	/// </summary>
	private bool IsTechBeingResearched(string techName)
	{
		if (!m_library.IsLibraryResearching(true) && !m_library.IsLibraryResearching(false))
		{
			return false;
		}
		
		if (m_library.IsLibraryResearching(true))
		{
			if (m_library.GetTechBeingResearched(true).id == techName)
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(true).id == techName + "_02")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(true).id == techName + "_03")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(true).id == techName + "_04")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(true).id == techName + "_05")
			{
				return true;
			}
		}
		
		if (m_library.IsLibraryResearching(false))
		{
			if (m_library.GetTechBeingResearched(false).id == techName)
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(false).id == techName + "_02")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(false).id == techName + "_03")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(false).id == techName + "_04")
			{
				return true;
			}
			if (m_library.GetTechBeingResearched(false).id == techName + "_05")
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// True only when the base tech and all four of its "_02" to "_05" levels are researched; the
	/// first missing level returns false.
	/// </summary>
	private bool IsTechCompleted(string techName)
	{
		if (!m_library.HasResearchedTech(techName))
		{
			return false;
		}
		if (!m_library.HasResearchedTech(techName + "_02"))
		{
			return false;
		}
		if (!m_library.HasResearchedTech(techName + "_03"))
		{
			return false;
		}
		if (!m_library.HasResearchedTech(techName + "_04"))
		{
			return false;
		}
		if (!m_library.HasResearchedTech(techName + "_05"))
		{
			return false;
		}
		
		return true;
	}
}
