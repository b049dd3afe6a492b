/*
 * Runs a modal research window for one armory entity, listing its researchable items in six
 * categories and managing two research slots with finish, cancel and unlock actions. Init wires
 * every button handler once, SetArmory binds the entity and builds one slot object per item
 * through InitSlots, and OnShow may start a tutorial rail before calling UpdateUI. UpdateUI chains
 * category filtering, tab colouring, the selected-tab marker, the slot finish panels, the resource
 * bar and a deferred scroll. FixedUpdate refreshes slot icons, prompts and timers on every physics
 * tick. The handlers, UpdateUI and FixedUpdate all read m_armory without a null check, so
 * SetArmory must run before the window is shown or ticks.
 */
using UnityEngine;

public class ResearchWinController : MonoBehaviour, IUpgradeWinSource
{
	/// <summary>
	/// Category ids compared against ResearchSlotController.GetCategory(). InitSlots and the tab
	/// click handlers use the same values 0 to 5 as literals, so all three must stay in step.
	/// </summary>
	public const int CATEGORY_TROOPS = 0;
	public const int CATEGORY_SPELLS = 1;
	public const int CATEGORY_GENERALS = 2;
	public const int CATEGORY_FACTORY = 3;
	public const int CATEGORY_AIRCRAFT = 4;
	public const int CATEGORY_COALITIONS = 5;
	/// <summary>
	/// Each category has a label, button sprite and backing sprite, and ResetLabelsAndSprites
	/// recolours them together. Some uses of the coalition fields check for null first, so that tab
	/// may be left unassigned.
	/// </summary>
	public UILabel troopsButtonLabel;
	public UILabel spellsButtonLabel;
	public UILabel generalsButtonLabel;
	public UILabel factoryButtonLabel;
	public UILabel aircraftButtonLabel;
	public UILabel coalitionButtonLabel;
	public UISprite troopsButtonSprite;
	public UISprite spellsButtonSprite;
	public UISprite generalsButtonSprite;
	public UISprite factoryButtonSprite;
	public UISprite aircraftButtonSprite;
	public UISprite coalitionButtonSprite;
	public UISprite troopsBackingSprite;
	public UISprite spellsBackingSprite;
	public UISprite generalsBackingSprite;
	public UISprite factoryBackingSprite;
	public UISprite aircraftBackingSprite;
	public UISprite coalitionBackingSprite;
	public GameObject troopsButton;
	public GameObject spellsButton;
	public GameObject generalsButton;
	public GameObject factoryButton;
	public GameObject aircraftButton;
	public GameObject coalitionButton;
	/// <summary>
	/// ResetPosition is called on this view by UpdateCategoryVisibility and AutoScroll, and
	/// AutoScroll then shifts it with MoveRelative.
	/// </summary>
	public UIScrollView scrollView;
	public GameObject slotOneDiscountContainer;
	public UILabel slotOneDiscountTimer;
	public GameObject slotTwoDiscountContainer;
	public UILabel slotTwoDiscountTimer;
	/// <summary>
	/// Badges that mark a category with an item under research in either slot. SetSelectedSprite
	/// hides the badge of the tab currently shown.
	/// </summary>
	public GameObject troopsUpgradingWin;
	public GameObject spellsUpgradingWin;
	public GameObject generalsUpgradingWin;
	public GameObject factoryUpgradingWin;
	public GameObject aircraftUpgradingWin;
	public GameObject coalitionUpgradingWin;
	public GameObject troopsSelectedSprite;
	public GameObject spellsSelectedSprite;
	public GameObject generalsSelectedSprite;
	public GameObject factorySelectedSprite;
	public GameObject aircraftSelectedSprite;
	public GameObject coalitionSelectedSprite;
	/// <summary>
	/// Parent of every cloned research slot. ClearSlots destroys all of its children.
	/// </summary>
	public GameObject itemGrid;
	/// <summary>
	/// Templates for the slot clones. InitSlots clones itemSlot for troops, factory and aircraft,
	/// and generalSlot for spells, generals and coalitions.
	/// </summary>
	public GameObject itemSlot;
	public GameObject generalSlot;
	public GameObject closeButton;
	public UILabel titleLabel;
	/// <summary>
	/// Throughout this class, passing true to an armory method selects slot one and passing false
	/// selects slot two.
	/// </summary>
	public GameObject slotOne;
	public GameObject slotOneFinishWin;
	public GameObject slotOneCancelButton;
	public GameObject slotOneFinishButton;
	/// <summary>
	/// FixedUpdate shows this overlay while a speed-up for slot one's research is in flight.
	/// </summary>
	public GameObject slotOneLoadingWin;
	public GameObject slotTwo;
	public GameObject slotTwoFinishWin;
	public GameObject slotTwoCancelButton;
	public GameObject slotTwoFinishButton;
	/// <summary>
	/// SetupSecondArmorySlot shows this panel in place of slotTwo until the armory has its second
	/// slot unlocked.
	/// </summary>
	public GameObject slotTwoLocked;
	public GameObject slotTwoPurchaseButton;
	public GameObject slotTwoLoadingWin;
	public UILabel slotOneHelperLabel;
	public UILabel slotOneResearchLabel;
	public UILabel slotOneCostLabel;
	public UILabel slotOneTimerLabel;
	public UILabel slotTwoHelperLabel;
	public UILabel slotTwoResearchLabel;
	public UILabel slotTwoCostLabel;
	public UILabel slotTwoTimerLabel;
	public UILabel slotTwoLockedLabel;
	public UILabel slotTwoLockedCostLabel;
	public UISprite slotOneSprite;
	public UISprite slotTwoSprite;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel oilLabel;
	public UILabel gemLabel;
	/// <summary>
	/// When oil is hidden, UpdateResources deactivates this container and anchors gemSprite to
	/// foodChild. When oil is shown again, it re-anchors gemSprite to oilChild.
	/// </summary>
	public GameObject oilContainer;
	public UISprite gemSprite;
	public Transform oilChild;
	public Transform foodChild;
	/// <summary>
	/// Set by SetArmory. Almost every method and handler reads it.
	/// </summary>
	private EntityController m_armory;
	/// <summary>
	/// Currently shown category, one of the CATEGORY_ values.
	/// </summary>
	private int m_category;
	/// <summary>
	/// Holds one controller per item, added in category order: troops, spells, generals, factory,
	/// aircraft, then coalitions. AutoScroll reads element 0 for the slot width.
	/// </summary>
	private System.Collections.Generic.List<ResearchSlotController> m_slotControllers = new System.Collections.Generic.List<ResearchSlotController>();
	/// <summary>
	/// True until the first AutoScroll run, which skips the right-edge clamp.
	/// </summary>
	private bool m_isInitialOffset = true;
	/// <summary>
	/// When true, UpdateCategoryVisibility shifts the scroll view left by m_offset after resetting
	/// it.
	/// </summary>
	private bool m_useOffset;
	/// <summary>
	/// Set to two template slot widths in Init.
	/// </summary>
	private float m_offset;
	/// <summary>
	/// Measured in slot widths. AutoScroll subtracts it from half the active slot count to find the
	/// furthest position it will scroll to.
	/// </summary>
	private const float OFFSET_FROM_RIGHT_EDGE = 3.15f;
	
	public void Init()
	{
		// Reparenting the templates under the window takes them out of itemGrid, so ClearSlots
		// cannot destroy them. Deactivating them keeps the originals from showing.
		Util.Parent(itemSlot, base.gameObject);
		NGUITools.SetActive(itemSlot, false);
		Util.Parent(generalSlot, base.gameObject);
		NGUITools.SetActive(generalSlot, false);
		troopsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_troops");
		spellsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_spells");
		generalsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_generals");
		factoryButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_factory");
		aircraftButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_aircraft");
		// The coalition tab is optional: its label text and click handler are only set when the
		// field is assigned.
		if (coalitionButtonLabel != null)
		{
			coalitionButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_coalitions");
		}
		slotOneHelperLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_helper_text");
		// Slot two reuses slot one's localized helper text.
		slotTwoHelperLabel.text = slotOneHelperLabel.text;
		slotTwoLockedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("armory_unlock_slot_text");
		// Each tab handler logs the click, stores its category literal and rebuilds the whole view
		// through UpdateUI.
		UIEventListener.Get(troopsButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_troops_click");
			m_category = 0;
			UpdateUI();
		};
		UIEventListener.Get(spellsButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_spells_click");
			m_category = 1;
			UpdateUI();
		};
		UIEventListener.Get(generalsButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_generals_click");
			m_category = 2;
			UpdateUI();
		};
		UIEventListener.Get(factoryButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_factory_click");
			m_category = 3;
			UpdateUI();
		};
		UIEventListener.Get(aircraftButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_aircraft_click");
			m_category = 4;
			UpdateUI();
		};
		if (coalitionButton != null)
		{
			UIEventListener.Get(coalitionButton).onClick = delegate
			{
				DBG.AddEventHistory("research_win_coalitions_click");
				m_category = 5;
				UpdateUI();
			};
		}
		// Slot one's finish button chooses the first branch that applies. A pending speed-up only
		// shows a wait message. With the instant speed-up override on, an active archive and a
		// positive cost, it opens the speed-up window for the item being researched, with
		// UpdateSlots as both callbacks. Otherwise it buys the research through with gems when the
		// armory allows it, or shows the not-enough-crowns window. The in-flight check comes
		// first, so no other branch runs while a speed-up is pending.
		UIEventListener.Get(slotOneFinishButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_finish");
			if(m_armory.IsSpeedUpInFlightResearch(true))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			}
			else if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_armory.GetArmoryBuyThroughCost(true) > 0)
			{
				TagEnum itemToSpeedUp = m_armory.GetItemBeingResearched(true);
				SpeedableTarget speedTarget = new SpeedableTarget();
				speedTarget.research = itemToSpeedUp;
				speedTarget.Init();
				WinMgr.GetInstance().ShowSpeedUpUseWin(speedTarget, UpdateSlots, UpdateSlots);
			}
			else if (m_armory.CanBuyThroughArmory(true))
			{
				m_armory.DoBuyThroughArmory(true);
				UpdateSlots();
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		};
		// Same decision chain as slot one's finish button, applied to slot two.
		UIEventListener.Get(slotTwoFinishButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_finish_second_slot");
			if(m_armory.IsSpeedUpInFlightResearch(false))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			}
			else if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_armory.GetArmoryBuyThroughCost(false) > 0)
			{
				TagEnum itemToSpeedUp = m_armory.GetItemBeingResearched(false);
				SpeedableTarget speedTarget = new SpeedableTarget();
				speedTarget.research = itemToSpeedUp;
				speedTarget.Init();
				WinMgr.GetInstance().ShowSpeedUpUseWin(speedTarget, UpdateSlots, UpdateSlots);
			}
			else if (m_armory.CanBuyThroughArmory(false))
			{
				m_armory.DoBuyThroughArmory(false);
				UpdateSlots();
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		};
		// Cancel shows a confirmation whose text depends on elapsed time, computed as the research
		// time minus the time left. With a research time of 3600 and 3000 left, elapsed is 600, so
		// any FREE_CANCEL_BUFFER below 600 selects the half text. Confirming cancels the research
		// and runs a full UpdateUI, because the tab badges change too.
		UIEventListener.Get(slotOneCancelButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_cancel");
			
			if(m_armory.IsSpeedUpInFlightResearch(true))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			}
			else
			{
				string cancelTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_title");
				string cancelBody;
				string itemName = m_armory.GetItemBeingResearchedDisplayName(true);
				
				// The elapsed time must strictly exceed the buffer; elapsed time equal to the
				// buffer still selects the full text.
				if(m_armory.GetResearchTime(true) - m_armory.GetArmoryResearchTimeLeft(true) > GlobalVars.FREE_CANCEL_BUFFER)
				{
					cancelBody = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_half"), itemName);
				}
				else
				{
					cancelBody = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_full"), itemName);
				}
				
				WinMgr.GetInstance().ShowYesNoPopup(cancelTitle, cancelBody, delegate
				{
					m_armory.CancelResearch(true);
					UpdateUI();
				});
			}
		};
		// Slot two's cancel button works like slot one's, using slot two's item, timings and
		// cancel call.
		UIEventListener.Get(slotTwoCancelButton).onClick = delegate
		{
			DBG.AddEventHistory("research_win_cancel_second_slot");
			if(m_armory.IsSpeedUpInFlightResearch(false))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			}
			else
			{
				string cancelTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_title");
				string cancelBody;
				string itemName = m_armory.GetItemBeingResearchedDisplayName(false);
				
				if(m_armory.GetResearchTime(false) - m_armory.GetArmoryResearchTimeLeft(false) > GlobalVars.FREE_CANCEL_BUFFER)
				{
					cancelBody = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_half"), itemName);
				}
				else
				{
					cancelBody = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_cancel_body_full"), itemName);
				}
				
				WinMgr.GetInstance().ShowYesNoPopup(cancelTitle, cancelBody, delegate
				{
					m_armory.CancelResearch(false);
					UpdateUI();
				});
			}
		};
		// The unlock button does nothing once the second slot is unlocked. The armory's
		// CanBuySecondArmorySlot returns an int: a positive value is shown as the price in the
		// confirmation, and zero or less opens the not-enough-crowns window.
		UIEventListener.Get(slotTwoPurchaseButton).onClick = delegate
		{
			if (!m_armory.HasSecondArmorySlotUnlocked())
			{
				DBG.AddEventHistory("research_win_second_slot_purchase");
				int costToBuySecondArmorySlot = CanBuySecondArmorySlot();
				TagEnum type = GetSecondSlotUnlockCostType();
				if (costToBuySecondArmorySlot > 0)
				{
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_title");
					string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_body"), m_armory.GetDisplayName(), NumericFormatter.ToDelimitedString(costToBuySecondArmorySlot), UIMarkup.GetResourceTextIcon(type));
					// After purchase, SetupSecondArmorySlot swaps the locked panel for the live
					// slot, then the slots and resource bar are refreshed to show the new balance.
					WinMgr.GetInstance().ShowYesNoPopup(title, body, delegate
					{
						m_armory.DoBuySecondArmorySlot();
						SetupSecondArmorySlot();
						UpdateSlots();
						UpdateResources();
					});
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns();
				}
			}
		};
		// Tapping slot one's icon while it researches opens the upgrade window for that item's
		// kind. Any item that is neither a spell nor a coalition goes to the troop window.
		// Coalitions first look up the embassy and open their window in the callback after the
		// coalition inputs are refreshed. Without an embassy, nothing opens.
		UIEventListener.Get(slotOneSprite.gameObject).onClick = delegate
		{
			if (m_armory.IsArmoryResearching(true))
			{
				TagEnum tag = m_armory.GetItemBeingResearched(true);
				if (m_armory.IsSpell(tag))
				{
					WinMgr.GetInstance().ShowSpellUpgradeWin(tag, m_armory, true);
				}
				else if (m_armory.IsCoalition(tag))
				{
					EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
					if (embassy != null)
					{
						embassy.GetAndUpdateCoalitionInputs(delegate
						{
							WinMgr.GetInstance().ShowCoalitionUpgradeWin(tag, m_armory, true);
						});
					}
				}
				else
				{
					WinMgr.GetInstance().ShowTroopUpgradeWin(tag, m_armory, true);
				}
			}
		};
		// Mirrors slot one's icon tap, using the item in slot two.
		UIEventListener.Get(slotTwoSprite.gameObject).onClick = delegate
		{
			if (m_armory.IsArmoryResearching(false))
			{
				TagEnum tag = m_armory.GetItemBeingResearched(false);
				if (m_armory.IsSpell(tag))
				{
					WinMgr.GetInstance().ShowSpellUpgradeWin(tag, m_armory, true);
				}
				else if (m_armory.IsCoalition(tag))
				{
					EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
					if (embassy != null)
					{
						embassy.GetAndUpdateCoalitionInputs(delegate
						{
							WinMgr.GetInstance().ShowCoalitionUpgradeWin(tag, m_armory, true);
						});
					}
				}
				else
				{
					WinMgr.GetInstance().ShowTroopUpgradeWin(tag, m_armory, true);
				}
			}
		};
		// Registers the window as modal with its close button. ShowMainCameraRender is passed as
		// the callback.
		WinMgr.ModalInitHelper(base.gameObject, closeButton, Main.GetInstance().ShowMainCameraRender);
		m_category = 0;
		// The slot width comes from the template's BoxCollider, so a width of 120 gives an
		// m_offset of 240.
		float baseOffset = ((BoxCollider)itemSlot.GetComponent<Collider>()).size.x;
		m_offset = baseOffset * 2;
		m_useOffset = false;
		UpdateResources();
	}

	/// <summary>
	/// The order matters. Visibility runs first so the grid and scroll are reset before anything
	/// else. SetSelectedSprite must follow ResetLabelsAndSprites because it hides the selected
	/// tab's badge, which ResetLabelsAndSprites may have just enabled. The scroll runs last and is
	/// deferred by a frame.
	/// </summary>
	public void UpdateUI()
	{
		UpdateCategoryVisibility();
		ResetLabelsAndSprites();
		SetSelectedSprite();
		UpdateFinishWin();
		UpdateResources();
		AutoScroll();
	}

	/// <summary>
	/// Reads gold, food, oil and gem totals from the player model and formats them with digit
	/// delimiters.
	/// </summary>
	public void UpdateResources()
	{
		PlayerModel pm = Main.GetInstance().pm;
		goldLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GOLD));
		foodLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.FOOD));
		oilLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.OIL));

		if (!Util.ShouldShowOil())
		{
			// Only acts when the oil container is still active, so the gem sprite is re-anchored
			// once per change and not on every call.
			if ((oilContainer != null) && oilContainer.activeSelf)
			{
				oilContainer.SetActive(false);
				gemSprite.SetAnchor(foodChild);
			}
		}
		else if (oilContainer != null)
		{
			// The reverse change: shows oil again and moves the gem sprite back after it.
			if (!oilContainer.activeSelf)
			{
				oilContainer.SetActive(true);
				gemSprite.SetAnchor(oilChild);
			}
			oilLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.OIL));
		}
		gemLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));
	}

	/// <summary>
	/// Clears first, so calling SetArmory again rebuilds the list instead of adding to it. Every
	/// slot starts active, and UpdateCategoryVisibility filters them later.
	/// </summary>
	private void InitSlots()
	{
		ClearSlots();
		System.Collections.Generic.List<TagEnum> troopTypes = m_armory.GetTroopTypes();
		foreach (TagEnum armoryTagType in troopTypes)
		{
			GameObject newItem = NGUITools.AddChild(itemGrid, itemSlot);
			// The third argument is the category id that UpdateCategoryVisibility compares against
			// m_category.
			newItem.GetComponent<ResearchSlotController>().Init(armoryTagType, m_armory, 0);
			newItem.name = armoryTagType.ToString();
			m_slotControllers.Add(newItem.GetComponent<ResearchSlotController>());
		}
		System.Collections.Generic.List<TagEnum> spellTypes = m_armory.GetSpellTypes();
		foreach (TagEnum armoryTagType2 in spellTypes)
		{
			GameObject newItem2 = NGUITools.AddChild(itemGrid, generalSlot);
			newItem2.GetComponent<ResearchSlotController>().Init(armoryTagType2, m_armory, 1);
			newItem2.name = armoryTagType2.ToString();
			m_slotControllers.Add(newItem2.GetComponent<ResearchSlotController>());
		}
		System.Collections.Generic.List<TagEnum> generalTypes = m_armory.GetGeneralTypes();
		foreach (TagEnum armoryTagType3 in generalTypes)
		{
			GameObject newItem3 = NGUITools.AddChild(itemGrid, generalSlot);
			newItem3.GetComponent<ResearchSlotController>().Init(armoryTagType3, m_armory, 2);
			newItem3.name = armoryTagType3.ToString();
			m_slotControllers.Add(newItem3.GetComponent<ResearchSlotController>());
		}
		System.Collections.Generic.List<TagEnum> factoryTypes = m_armory.GetFactoryTypes();
		foreach (TagEnum armoryTagType4 in factoryTypes)
		{
			GameObject newItem4 = NGUITools.AddChild(itemGrid, itemSlot);
			newItem4.GetComponent<ResearchSlotController>().Init(armoryTagType4, m_armory, 3);
			newItem4.name = armoryTagType4.ToString();
			m_slotControllers.Add(newItem4.GetComponent<ResearchSlotController>());
		}
		System.Collections.Generic.List<TagEnum> aircraftTypes = m_armory.GetAircraftTypes();
		foreach (TagEnum armoryTagType5 in aircraftTypes)
		{
			GameObject newItem5 = NGUITools.AddChild(itemGrid, itemSlot);
			newItem5.GetComponent<ResearchSlotController>().Init(armoryTagType5, m_armory, 4);
			newItem5.name = armoryTagType5.ToString();
			m_slotControllers.Add(newItem5.GetComponent<ResearchSlotController>());
		}
		System.Collections.Generic.List<TagEnum> coalitionTypes = m_armory.GetCoalitionTypes();
		foreach (TagEnum armoryTagType6 in coalitionTypes)
		{
			GameObject newItem6 = NGUITools.AddChild(itemGrid, generalSlot);
			newItem6.GetComponent<ResearchSlotController>().Init(armoryTagType6, m_armory, 5);
			newItem6.name = armoryTagType6.ToString();
			m_slotControllers.Add(newItem6.GetComponent<ResearchSlotController>());
		}
		// Flags the grid to lay out its new children.
		itemGrid.GetComponent<UIGrid>().repositionNow = true;
	}

	/// <summary>
	/// Activates only the slots in the current category, then flags a grid re-layout and resets the
	/// scroll view.
	/// </summary>
	private void UpdateCategoryVisibility()
	{
		foreach (ResearchSlotController slotController in m_slotControllers)
		{
			slotController.gameObject.SetActive(slotController.GetCategory() == m_category);
		}
		itemGrid.GetComponent<UIGrid>().repositionNow = true;
		scrollView.ResetPosition();
		
		if (m_useOffset)
		{
			// The grid's UIAnchor is disabled before the shift, because an enabled anchor would
			// reposition the grid.
			itemGrid.GetComponent<UIAnchor>().enabled = false;
			scrollView.MoveRelative(new Vector3(-m_offset, 0, 0));
		}
	}

	/// <summary>
	/// Entry point for other code to open a given tab. The value is not range-checked: an id
	/// outside 0 to 5 hides every slot and selects no tab.
	/// </summary>
	public void SetCategory(int category)
	{
		m_category = category;
		UpdateUI();
	}

	/// <summary>
	/// For each slot that is researching, shows the finish panel instead of the helper text and
	/// fills in the cost label. If the armory is not researching at all, both slots go idle.
	/// </summary>
	private void UpdateFinishWin()
	{
		if (m_armory.IsResearching())
		{
			if (m_armory.IsArmoryResearching(true))
			{
				slotOneFinishWin.SetActive(true);
				slotOneHelperLabel.gameObject.SetActive(false);
				int buyCost = m_armory.GetArmoryBuyThroughCost(true);
				// In speed-up mode the cost label shows the speed-up text instead of a gem price.
				if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && buyCost > 0)
				{
					slotOneCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				}
				else { 
					if (buyCost > 0)
					{
						string finishCostText = NumericFormatter.ToDelimitedString(buyCost);
						// A price above the player's gems is coloured with the error markup, so a
						// cost of 50 against 30 gems turns red.
						if (buyCost > m_armory.pm.GetTotalStat(TagEnum.GEMS))
						{
							finishCostText = UIMarkup.errorColor + finishCostText + (string)UIMarkup.endMarkup;
						}
						slotOneCostLabel.text = finishCostText + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
					}
					else
					{
						// A zero or negative price shows the localized free text.
						slotOneCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
					}
				}
				// With a time scale active, the discount container with its own timer replaces the
				// plain timer.
				if (m_armory.HasArmoryTimeScale(true))
				{
					slotOneDiscountContainer.SetActive(true);
					slotOneTimerLabel.gameObject.SetActive(false);
				}
				else
				{
					slotOneDiscountContainer.SetActive(false);
					slotOneTimerLabel.gameObject.SetActive(true);
				}
			}
			else
			{
				slotOneFinishWin.SetActive(false);
				slotOneHelperLabel.gameObject.SetActive(true);
			}
			// Same cost and timer logic for slot two.
			if (m_armory.IsArmoryResearching(false))
			{
				slotTwoFinishWin.SetActive(true);
				slotTwoHelperLabel.gameObject.SetActive(false);
				int buyCost2 = m_armory.GetArmoryBuyThroughCost(false);
				if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && buyCost2 > 0)
				{
					slotTwoCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				}
				else { 
					if (buyCost2 > 0)
					{
						string finishCostText2 = NumericFormatter.ToDelimitedString(buyCost2);
						if (buyCost2 > m_armory.pm.GetTotalStat(TagEnum.GEMS))
						{
							finishCostText2 = UIMarkup.errorColor + finishCostText2 + (string)UIMarkup.endMarkup;
						}
						slotTwoCostLabel.text = finishCostText2 + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
					}
					else
					{
						slotTwoCostLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
					}
				}
				if (m_armory.HasArmoryTimeScale(false))
				{
					slotTwoDiscountContainer.SetActive(true);
					slotTwoTimerLabel.gameObject.SetActive(false);
				}
				else
				{
					slotTwoDiscountContainer.SetActive(false);
					slotTwoTimerLabel.gameObject.SetActive(true);
				}
			}
			else
			{
				slotTwoFinishWin.SetActive(false);
				slotTwoHelperLabel.gameObject.SetActive(true);
			}
		}
		else
		{
			slotOneFinishWin.SetActive(false);
			slotOneHelperLabel.gameObject.SetActive(true);
			slotTwoFinishWin.SetActive(false);
			slotTwoHelperLabel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Each slot controller redraws itself. The speed-up window and the purchase callback call
	/// this.
	/// </summary>
	public void UpdateSlots()
	{
		foreach (ResearchSlotController slot in m_slotControllers)
		{
			slot.UpdateUI();
		}
	}

	private void AutoScroll()
	{
		// Deferred one frame so that the grid layout requested by repositionNow has been applied
		// before slot positions are read.
		Util.WaitForNextFrame(() =>
		{
			bool firstIconFound = false;
			// Needs at least one slot controller; with an empty list this index throws.
			float slotWidth = m_slotControllers[0].GetComponent<BoxCollider>().size.x;
			float firstIconPos = 0f;
			int slotCount = 0;
			// Counts the active slots and records the x position of the first active slot whose
			// m_enabled is set. If no slot qualifies, the position stays 0 and the view scrolls to
			// its start.
			foreach (ResearchSlotController slotController in m_slotControllers)
			{
				if (slotController.gameObject.activeSelf)
				{
					slotCount++;
					if (!firstIconFound && slotController.m_enabled)
					{
						firstIconPos = slotController.transform.localPosition.x;
						firstIconFound = true;
					}
				}
			}
			if (!m_isInitialOffset)
			{
				// Uses integer division by 2. With 12 active slots 120 wide, the limit is (6 -
				// 3.15) * 120 = 342, so a first icon at 600 scrolls only to 342. With 5 slots, 2 -
				// 3.15 is negative and the limit clamps to 0.
				float rightmostPos = Mathf.Max((slotCount / 2 - OFFSET_FROM_RIGHT_EDGE) * slotWidth, 0);
				if (firstIconPos > rightmostPos)
				{
					firstIconPos = rightmostPos;
				}
			}
			else 
			{
				// The first run after creation scrolls straight to the first enabled icon without
				// the clamp, then clears the flag.
				m_isInitialOffset = false;
			}
			// Resets the view, then moves it left by the chosen position.
			scrollView.ResetPosition();
			scrollView.MoveRelative(new Vector3(-firstIconPos, 0, 0));
		});
	}

	/// <summary>
	/// Must be called before the window is shown. It sets the title from the armory's display name,
	/// rebuilds all slots and sets up the second slot's state.
	/// </summary>
	public void SetArmory(EntityController armory)
	{
		m_armory = armory;
		titleLabel.text = m_armory.GetDisplayName();
		InitSlots();
		SetupSecondArmorySlot();
	}

	/// <summary>
	/// When unlocked, slot two starts idle with its helper text. When locked, the locked panel
	/// shows the unlock cost followed by the icon of the resource it is paid in.
	/// </summary>
	public void SetupSecondArmorySlot()
	{

		if (m_armory.HasSecondArmorySlotUnlocked())
		{
			slotTwo.SetActive(true);
			slotTwoLocked.SetActive(false);
			slotTwoHelperLabel.gameObject.SetActive(true);
			slotTwoFinishWin.SetActive(false);
		}
		else
		{
			slotTwo.SetActive(false);
			slotTwoLocked.SetActive(true);
			slotTwoLockedCostLabel.text = NumericFormatter.ToDelimitedString(m_armory.GetSecondArmorySlotCost()) + UIMarkup.GetResourceTextIcon(GetSecondSlotUnlockCostType());
		}
	}

	/// <summary>
	/// Registers the window with WinMgr while it is active. OnDisable removes it.
	/// </summary>
	private void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(base.gameObject);
	}

	/// <summary>
	/// May start one tutorial rail before refreshing. The second-slot rail takes priority whenever
	/// its stat is below 1 and the slot is locked. If another rail is already running in that case,
	/// the stat is not set, so it retries on a later show, and the unique-unit branch is not
	/// checked.
	/// </summary>
	public void OnShow()
	{
		m_useOffset = false;
		if (m_armory.pm.GetTotalStat(TagEnum.STAT_FTUE_BLACKSMITH_SECOND_SLOT) < 1 && !m_armory.HasSecondArmorySlotUnlocked())
		{
			if (!RailsMgr.Instance.IsEnabled())
			{
				RailsMgr.Instance.Go("blacksmith_second_slot", true);
				// Marks the tutorial as seen and saves the player model, so it fires only once.
				m_armory.pm.SimAdd(TagEnum.STAT_FTUE_BLACKSMITH_SECOND_SLOT, 1);
				Main.GetInstance().SavePlayerModel();
			}
		}
		else if ((m_armory.pm.GetTotalStat(TagEnum.STAT_FTUE_UNIQUE_UNIT) < 1) && !RailsMgr.Instance.IsEnabled() && (m_armory.GetLevel() > 1) && IsUniqueUnitUnlocked()) {
			string rail = "unique_unit_";
			string nationName = Tag.GetStringFromTag(m_armory.pm.GetNation());
			// The rail id is "unique_unit_" followed by the nation tag's string in lower case.
			rail += nationName.ToLower();
			RailsMgr.Instance.Go(rail, true);
			m_armory.pm.SimAdd(TagEnum.STAT_FTUE_UNIQUE_UNIT, 1);
			Main.GetInstance().UpdateEntity(m_armory);
			// Switches to the troops tab so the tutorial starts there; the UpdateUI call below
			// applies it.
			m_category = CATEGORY_TROOPS;
		}
		UpdateUI();
	}

	/// <summary>
	/// IUpgradeWinSource callback: refreshes every slot and the tab badges, whichever item changed.
	/// </summary>
	public void OnEntityUpgradeStateChanged(TagEnum upgradedType)
	{
		UpdateSlots();
		ResetLabelsAndSprites();
	}

	private void OnDisable()
	{
		// Besides unregistering the window, asks the player model to recheck conditional sales.
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
		Main.GetInstance().pm.CheckConditionalSaleStatus(false);
	}

	/// <summary>
	/// Runs every physics tick. It toggles the loading overlays only when their state changes,
	/// draws each researching slot's icon, label and timers, or shows a category prompt when the
	/// slot is idle. It ends with UpdateFinishWin so cost colours follow the gem balance.
	/// </summary>
	private void FixedUpdate()
	{
		if (m_armory.IsSpeedUpInFlightResearch(true))
		{
			if (!slotOneLoadingWin.activeSelf)
			{
				slotOneLoadingWin.SetActive(true);
			}
		}
		else if (slotOneLoadingWin.activeSelf)
		{
			slotOneLoadingWin.SetActive(false);
		}
		if (m_armory.IsSpeedUpInFlightResearch(false))
		{
			if (!slotTwoLoadingWin.activeSelf)
			{
				slotTwoLoadingWin.SetActive(true);
			}
		}
		else if (slotTwoLoadingWin.activeSelf)
		{
			slotTwoLoadingWin.SetActive(false);
		}
		if (m_armory.IsArmoryResearching(true))
		{
			TagEnum research = m_armory.GetItemBeingResearched(true);
			string spriteName = string.Empty;
			if (m_armory.IsTroop(research) || m_armory.IsGeneral(research) || m_armory.IsFactory(research) || m_armory.IsAircraft(research))
			{
				int level = Main.GetInstance().pm.GetTroopLevel(research);
				bool troopUnlocked = Main.GetInstance().pm.IsTroopUnlocked(research);
				// Together with the unlocked check just below, an unlocked item shows its next
				// level, so level 3 shows the level 4 sprite, while a locked item ends with the
				// sprite for the value GetTroopLevel returns.
				int ripTroopLevel = ((!troopUnlocked) ? 1 : (level + 1));
				spriteName = Util.GetUnitSpriteName(research, ripTroopLevel);
				if (!m_armory.pm.IsTroopUnlocked(research))
				{
					spriteName = Util.GetUnitSpriteName(research, level);
				}
			}
			else if (m_armory.IsSpell(research))
			{
				int level2 = Main.GetInstance().pm.GetSpellLevel(research);
				spriteName = Util.GetSpellSpriteName(research, level2);
			}
			else if (m_armory.IsCoalition(research))
			{
				// Coalition sprites are named by the tag string itself.
				spriteName = Tag.GetStringFromTag(research);
			}
			slotOneSprite.SetUISpriteNameUsingXmlId(spriteName);
			// Sizes the icon to 90% of its pixel-perfect size.
			WinMgr.MakePixelPerfectTimesPercent(slotOneSprite, 0.9f);
			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_armory.GetArmoryBuyThroughCost(true) > 0)
			{
				// Left blank in speed-up mode, where the cost label already shows the speed-up
				// text.
				slotOneResearchLabel.text = string.Empty;
			}
			else
			{
				slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_now");
			}
			slotOneTimerLabel.text = UIMarkup.GetTimeString(m_armory.GetArmoryResearchTimeLeft(true));
			slotOneDiscountTimer.text = UIMarkup.GetTimeString(m_armory.GetArmoryResearchTimeLeft(true));
		}
		else if (m_category == CATEGORY_TROOPS)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_troop");
		}
		else if (m_category == CATEGORY_SPELLS)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_tactic");
		}
		else if (m_category == CATEGORY_GENERALS)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_general");
		}
		else if (m_category == CATEGORY_FACTORY)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_factory");
		}
		else if (m_category == CATEGORY_AIRCRAFT)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_aircraft");
		}
		else if (m_category == CATEGORY_COALITIONS)
		{
			slotOneResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_coalition");
		}
		// Same icon, label and timer logic for slot two.
		if (m_armory.IsArmoryResearching(false))
		{
			TagEnum research2 = m_armory.GetItemBeingResearched(false);
			string spriteName2 = string.Empty;
			if (m_armory.IsTroop(research2) || m_armory.IsGeneral(research2) || m_armory.IsFactory(research2) || m_armory.IsAircraft(research2))
			{
				int level2 = Main.GetInstance().pm.GetTroopLevel(research2);
				bool troopUnlocked = Main.GetInstance().pm.IsTroopUnlocked(research2);
				int ripTroopLevel = ((!troopUnlocked) ? 1 : (level2 + 1));
				spriteName2 = Util.GetUnitSpriteName(research2, ripTroopLevel);
				if (!m_armory.pm.IsTroopUnlocked(research2))
				{
					spriteName2 = Util.GetUnitSpriteName(research2, level2);
				}
			}
			else if (m_armory.IsSpell(research2))
			{
				int level22 = Main.GetInstance().pm.GetSpellLevel(research2);
				spriteName2 = Util.GetSpellSpriteName(research2, level22);
			}
			else if (m_armory.IsCoalition(research2))
			{
				spriteName2 = Tag.GetStringFromTag(research2);
			}
			slotTwoSprite.SetUISpriteNameUsingXmlId(spriteName2);
			WinMgr.MakePixelPerfectTimesPercent(slotTwoSprite, 0.9f);
			if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_armory.GetArmoryBuyThroughCost(false) > 0)
			{
				slotTwoResearchLabel.text = string.Empty;
			}
			else
			{
				slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_now");
			}
			slotTwoTimerLabel.text = UIMarkup.GetTimeString(m_armory.GetArmoryResearchTimeLeft(false));
			slotTwoDiscountTimer.text = UIMarkup.GetTimeString(m_armory.GetArmoryResearchTimeLeft(false));
		}
		else if (m_category == CATEGORY_TROOPS)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_troop");
		}
		else if (m_category == CATEGORY_SPELLS)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_tactic");
		}
		else if (m_category == CATEGORY_GENERALS)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_general");
		}
		else if (m_category == CATEGORY_FACTORY)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_factory");
		}
		else if (m_category == CATEGORY_AIRCRAFT)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_aircraft");
		}
		else if (m_category == CATEGORY_COALITIONS)
		{
			slotTwoResearchLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_choose_coalition");
		}
		// Re-run every tick so cost labels and their colours track changes in gems.
		UpdateFinishWin();
	}

	/// <summary>
	/// Collects which categories are being researched in either slot, then colours each tab green
	/// and shows its badge, or brown with a white backing and no badge. Two slots researching the
	/// same category light one tab.
	/// </summary>
	private void ResetLabelsAndSprites()
	{
		bool troop = false;
		bool spell = false;
		bool general = false;
		bool factory = false;
		bool aircraft = false;
		bool coalition = false;
		if (m_armory.IsArmoryResearching(true))
		{
			TagEnum research = m_armory.GetItemBeingResearched(true);
			troop = m_armory.IsTroop(research) || troop;
			spell = m_armory.IsSpell(research) || spell;
			general = m_armory.IsGeneral(research) || general;
			factory = m_armory.IsFactory(research) || factory;
			aircraft = m_armory.IsAircraft(research) || aircraft;
			coalition = m_armory.IsCoalition(research) || coalition;
		}
		if (m_armory.IsArmoryResearching(false))
		{
			TagEnum research2 = m_armory.GetItemBeingResearched(false);
			troop = m_armory.IsTroop(research2) || troop;
			spell = m_armory.IsSpell(research2) || spell;
			general = m_armory.IsGeneral(research2) || general;
			factory = m_armory.IsFactory(research2) || factory;
			aircraft = m_armory.IsAircraft(research2) || aircraft;
			coalition = m_armory.IsCoalition(research2) || coalition;
		}
		if (troop)
		{
			troopsButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			troopsButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			troopsBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			troopsUpgradingWin.SetActive(true);
		}
		else
		{
			troopsButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			troopsButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			troopsBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			troopsUpgradingWin.SetActive(false);
		}
		if (spell)
		{
			spellsButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			spellsButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			spellsBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			spellsUpgradingWin.SetActive(true);
		}
		else
		{
			spellsButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			spellsButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			spellsBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			spellsUpgradingWin.SetActive(false);
		}
		if (general)
		{
			generalsButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			generalsButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			generalsBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			generalsUpgradingWin.SetActive(true);
		}
		else
		{
			generalsButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			generalsButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			generalsBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			generalsUpgradingWin.SetActive(false);
		}
		if (factory)
		{
			factoryButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			factoryButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			factoryBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			factoryUpgradingWin.SetActive(true);
		}
		else
		{
			factoryButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			factoryButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			factoryBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			factoryUpgradingWin.SetActive(false);
		}
		if (aircraft)
		{
			aircraftButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			aircraftButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			aircraftBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			aircraftUpgradingWin.SetActive(true);
		}
		else
		{
			aircraftButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			aircraftButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			aircraftBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			aircraftUpgradingWin.SetActive(false);
		}
		// The coalition tab is only recoloured when its label is assigned.
		if (coalition && coalitionButtonLabel != null)
		{
			coalitionButtonLabel.color = new Color(0f, 0.27f, 0.03f, 1f);
			coalitionButtonSprite.color = new Color(0.03f, 0.25f, 0.04f, 0.77f);
			coalitionBackingSprite.color = new Color(0.45f, 1f, 0.5f, 1f);
			coalitionUpgradingWin.SetActive(true);
		}
		else if (coalitionButtonLabel != null)
		{
			coalitionButtonLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
			coalitionButtonSprite.color = new Color(0.35f, 0.26f, 0.19f, 0.78f);
			coalitionBackingSprite.color = new Color(1f, 1f, 1f, 1f);
			coalitionUpgradingWin.SetActive(false);
		}
	}

	/// <summary>
	/// Hides every selected marker, then shows the current tab's marker and hides that tab's
	/// upgrading badge. A category outside the six shows no marker.
	/// </summary>
	private void SetSelectedSprite()
	{
		troopsSelectedSprite.SetActive(false);
		spellsSelectedSprite.SetActive(false);
		generalsSelectedSprite.SetActive(false);
		factorySelectedSprite.SetActive(false);
		aircraftSelectedSprite.SetActive(false);
		if (coalitionSelectedSprite != null)
		{
			coalitionSelectedSprite.SetActive(false);
		}
		switch (m_category)
		{
			case CATEGORY_TROOPS:
				troopsSelectedSprite.SetActive(true);
				troopsUpgradingWin.SetActive(false);
				break;
			case CATEGORY_SPELLS:
				spellsSelectedSprite.SetActive(true);
				spellsUpgradingWin.SetActive(false);
				break;
			case CATEGORY_GENERALS:
				generalsSelectedSprite.SetActive(true);
				generalsUpgradingWin.SetActive(false);
				break;
			case CATEGORY_FACTORY:
				factorySelectedSprite.SetActive(true);
				factoryUpgradingWin.SetActive(false);
				break;
			case CATEGORY_AIRCRAFT:
				aircraftSelectedSprite.SetActive(true);
				aircraftUpgradingWin.SetActive(false);
				break;
			case CATEGORY_COALITIONS:
				coalitionSelectedSprite.SetActive(true);
				coalitionUpgradingWin.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// Returns the armory's int result. The purchase handler treats a positive value as the payable
	/// price.
	/// </summary>
	private int CanBuySecondArmorySlot()
	{
		return m_armory.CanBuySecondArmorySlot();
	}

	/// <summary>
	/// The resource the unlock is paid in, used for the icon in the popup and on the locked panel.
	/// </summary>
	private TagEnum GetSecondSlotUnlockCostType()
	{
		return m_armory.GetSecondArmorySlotCostType();
	}

	private void ClearSlots()
	{
		// Walks the children from last to first, so the remaining indices stay valid even if a
		// destroyed child leaves the list at once.
		for (int i = itemGrid.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(itemGrid.transform.GetChild(i).gameObject);
		}
		m_slotControllers.Clear();
	}
	
	/// <summary>
	/// Looks up the player's nation's unique unit and compares its level with a fixed target: 3 for
	/// soldier, 2 for archer, 1 for cavalry and 100 otherwise. An UNDEFINED unit returns false.
	/// </summary>
	private bool IsUniqueUnitUnlocked()
	{
		TagEnum nation = m_armory.pm.GetNation();
		TagEnum uniqueUnit = NationConfig.Get(nation).uniqueUnit;
		if(uniqueUnit == TagEnum.UNDEFINED)
		{
			return false;
		}
		int level = m_armory.pm.GetTroopLevel(uniqueUnit);
		int maxLevel = 100;
		switch(uniqueUnit)
		{
		case TagEnum.soldier:
			maxLevel = 3;
			break;
		case TagEnum.archer:
			maxLevel = 2;
			break;
		case TagEnum.cavalry:
			maxLevel = 1;
			break;
		}
		// Requires an exact match, so an archer at level 2 passes while one at level 3 does not.
		return level == maxLevel;
	}
}
