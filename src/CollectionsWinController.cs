/*
 * Runs a building's trade window, with its recipes as rows in grid and collectibles or coalitions
 * as cells in itemBucket. Init runs once to place templates, localize labels and wire buttons.
 * Show then stores the building in m_tradeBuilding, destroys old rows and cells and builds new
 * ones. It also sets the cap, timer and hint labels according to whether the building is a
 * mercenary camp, an embassy or neither. UpdateUI, FixedUpdate and the item setup all read
 * m_tradeBuilding, so Show must run before them. For embassies, FixedUpdate drives a price refresh
 * countdown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CollectionsWinController : MonoBehaviour, IUpgradeWinSource
{
	public GameObject closeButton;
	public GameObject collectionRow;
	public GameObject displayBlessingsWin;
	public UIGrid grid;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel capLabel;
	public UILabel yourGoodsLabel;
	public UILabel itemCapLabel;
	public UILabel receiveLabel;
	public UILabel costLabel;
	public UILabel hintLabel;
	public UIScrollView scrollView;
	public GameObject timerContainer;
	public UILabel timerLabel;
	public UILabel timertitleLabel;
	public UILabel coalitionCapLabel;

	public GameObject dynamicPricingInfoButton;
	public GameObject dynamicPricingInfoPanel;
	public UILabel dynamicPricingInfoLabel;

	// RAILS/TRAIN hook
	public GameObject tweenContainer;
	/// <summary>
	/// Filled by Init only when tweenContainer is set and GlobalVars.TrainNavSlide is on; the Slide
	/// methods read index 0 as right on, 1 as right off, 2 as left on and 3 as left off.
	/// </summary>
	TweenPosition[] tweens;

	/// <summary>
	/// Rebuilt by InitRecipeList on every Show and null until then; UpdateUI and ResetInfoBoxes
	/// walk it.
	/// </summary>
	private List<CollectionRowController> m_rowControllers;

	public UILabel itemBucketTitle;
	public UILabel itemBucketTitleBottom;
	public UIGrid itemBucket;
	public GameObject itemCell;
	/// <summary>
	/// Rebuilt by InitItems on every Show, with one controller per cell in itemBucket.
	/// </summary>
	private List<CollectionCellController> m_cellControllers;

	/// <summary>
	/// Cleared by Init and written only by Show's branch for buildings that are neither a mercenary
	/// camp nor an embassy.
	/// </summary>
	private bool m_isTempleBattlePrep;
	private EntityController m_tradeBuilding;

	public void Init()
	{
		// Both templates become hidden children of the window, which keeps them out of grid and
		// itemBucket, whose children ClearRows and Show destroy; they serve only as sources for
		// NGUITools.AddChild.
		Util.Parent(collectionRow.gameObject, gameObject);
		collectionRow.gameObject.SetActive(false);

		Util.Parent(itemCell.gameObject, gameObject);
		itemCell.gameObject.SetActive(false);

		subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_trade_good_rewards");
		yourGoodsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_your_goods");
		receiveLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_receive");
		costLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_cost");
		hintLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("temple_hint_text");
		itemBucketTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_current");
		itemBucketTitleBottom.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_current_bottom");

		timertitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_timer_title");

		dynamicPricingInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_pricing_info");

		m_shown = false;

		grid.Reposition();

		if (tweenContainer != null && GlobalVars.TrainNavSlide)
		{
			tweens = tweenContainer.GetComponents<TweenPosition>();
		}

		//Puts a block overlay over the current UI.  Blocks all collider events.
		WinMgr.BlockInput(gameObject);

		// Set event handlers for UI elements.
		UIEventListener.Get(closeButton).onClick = delegate (GameObject go)
		{
			// Rails disable used for confirm window.
			if (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.ShouldAllowCollectionsWinAction())
			{
				WinMgr.GetInstance().SetActiveAnimated(gameObject, false, null);
				Main.GetInstance().ShowMainCameraRender();
			}
		};

		UIEventListener.Get(dynamicPricingInfoButton).onClick = delegate (GameObject go)
		{
			// Rails disable used for confirm window.
			if (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.ShouldAllowCollectionsWinAction())
			{
				dynamicPricingInfoPanel.SetActive(!dynamicPricingInfoPanel.activeSelf);
			}
		};
		// Clicking the open panel itself dismisses it, without the rails check that the toggle
		// button applies.
		UIEventListener.Get(dynamicPricingInfoPanel).onClick = delegate (GameObject go)
		{
			dynamicPricingInfoPanel.SetActive(false);
		};

		displayBlessingsWin.GetComponent<DisplayBlessingsWinController>().Init();

		m_isTempleBattlePrep = false;
	}

	/// <summary>
	/// Builds one row per recipe of th. In temple battle prep, a recipe is kept only if the
	/// building has the temple tag and the recipe's first output is an attack blessing. That test
	/// reads m_tradeBuilding, which Show sets to th before calling here. Outside temple prep the
	/// short-circuit means outputs is never read.
	/// </summary>
	public void InitRecipeList(EntityController th, bool isTempleBattlePrep = false)
	{
		// Turn off the grid, no more automatic updating please while we re-create the row controllers.
		grid.gameObject.SetActive(false);

		m_rowControllers = new List<CollectionRowController>();

		// Initialize the recipe list, the collections prices (title and reward for the purchase).
		foreach (RecipeConfig rc in th.GetRecipes())
		{
			if (!isTempleBattlePrep || (isTempleBattlePrep && m_tradeBuilding.GetTagComponent().HasTag(TagEnum.temple) && Util.IsAttackBlessing(rc.outputs[0].tag)))
			{
				GameObject cro = NGUITools.AddChild(grid.gameObject, collectionRow.gameObject);

				CollectionRowController c = cro.GetComponent<CollectionRowController>();

				// Rows are named by required level or by prerequisite tag, and the grid sorts them
				// by name as text, so a row named 10 comes before one named 2.
				if (rc.prereq == TagEnum.UNKNOWN)
				{
					c.name = rc.minLevel.ToString();
				}
				else
				{
					c.name = Tag.GetStringFromTag(rc.prereq);
				}
				m_rowControllers.Add(c);
				c.Init(th, rc, this);
			}
		}
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();

		// Re-instantiate the grid.
		grid.gameObject.SetActive(true);
	}

	/// <summary>
	/// Fills itemBucket with one cell per collectible in a slice of Main.gameConfig.collectibles:
	/// indices 0 to 4 for most buildings, and from 5 to the end for an embassy. With eight
	/// collectibles an embassy shows indices 5, 6 and 7, while other buildings need at least five
	/// entries.
	/// </summary>
	public void InitItems()
	{
		itemBucket.gameObject.SetActive(false);

		// Set up the items...
		m_cellControllers = new List<CollectionCellController>();

		var firstCollectable = 0;
		var lastCollectable = 5;
		if (m_tradeBuilding.HasTag(TagEnum.embassy))
		{
			firstCollectable = 5;
			lastCollectable = Main.gameConfig.collectibles.Count;
		}

		for (int i = firstCollectable; i < lastCollectable; i++)
		{
			CollectibleConfig item = Main.gameConfig.collectibles[i];
			TagEnum itemTagType = item.tag;
			GameObject citem = NGUITools.AddChild(itemBucket.gameObject, itemCell.gameObject);
			CollectionCellController boostController = citem.GetComponent<CollectionCellController>();
			m_cellControllers.Add(boostController);
			boostController.Init(itemTagType);
		}
		// repositionNow makes the grid lay out the new cells on its next update.
		itemBucket.repositionNow = true;
		itemBucket.gameObject.SetActive(true);

		if (displayBlessingsWin != null)
		{
			displayBlessingsWin.GetComponent<DisplayBlessingsWinController>().UpdateUI(m_tradeBuilding, false);
		}
	}

	public void FixedUpdate()
	{
		// Only embassies have the coalition refresh timer; this reads m_tradeBuilding on every
		// fixed step, so Show must have run.
		if (m_tradeBuilding.GetTagComponent().HasTag(TagEnum.embassy))
		{
			// updates time label
			var remainingTime = Main.gameConfig.coalitionConfig.GetRemainingRecipeInputRefreshTime();
			// A remaining time of -1 shows the wait message instead of a time; because -1 is also
			// below 1, it requests a refresh below as well.
			if (remainingTime > -1)
			{
				timerLabel.text = UIMarkup.GetTimeString(remainingTime);
			}
			else
			{
				timerLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait");
			}

			// it's time to refresh inputs
			if (base.gameObject.activeSelf && remainingTime < 1)
			{
				m_tradeBuilding.GetAndUpdateCoalitionInputs(() =>
				{
					UpdateUI();
				});

				// let user know prices have changed
				if (WinMgr.GetInstance().IsOkCancelPopupActive())
				{
					// need to clear current popup
					WinMgr.GetInstance().HidePopups();
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_new_prices_title");
					string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_new_prices_body");
					string ok =	Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
					WinMgr.GetInstance().ShowOkClosePopup(title, message, null, ok, null);
				}
				else if (RailsMgr.Instance.RailId == null)
				{
					RailsMgr.Instance.Go("coalition_prices_updated");
				}
			}
		}
	}

	/// <summary>
	/// Redraws every row and cell, then the cap label for the building type; both lists must
	/// already be built by Show.
	/// </summary>
	public void UpdateUI()
	{
		foreach (CollectionRowController c in m_rowControllers)
		{
			c.UpdateUI();
		}

		foreach (CollectionCellController d in m_cellControllers)
		{
			d.UpdateUI();
		}

		if (m_tradeBuilding.GetTagComponent().HasTag(TagEnum.mercenary_camp))
		{
			// Counts are in army blocks by integer division: 249 mercenaries with a block size of
			// 50 show as 4, and 250 show as 5.
			int numMercRecruited = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
			int mercCap = m_tradeBuilding.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
			capLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_merc_army_cap") + ": " + NumericFormatter.ToDelimitedString(numMercRecruited) + "/" + NumericFormatter.ToDelimitedString(mercCap);
		}
		else if (m_tradeBuilding.GetTagComponent().HasTag(TagEnum.embassy))
		{
			var numCoalitions = m_tradeBuilding.GetNumActiveCoalitions();
			var coalitionCap = m_tradeBuilding.GetMaxStats().Get(TagEnum.COALITIONS);
			coalitionCapLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_capacity") + ": " + NumericFormatter.ToDelimitedString(numCoalitions) + "/" + NumericFormatter.ToDelimitedString(coalitionCap);
		}

		grid.Reposition();

		if (displayBlessingsWin != null)
		{
			displayBlessingsWin.GetComponent<DisplayBlessingsWinController>().UpdateUI(m_tradeBuilding, false);
		}
	}

	public void Hide()
	{
		m_shown = false;
		gameObject.SetActive(false);
	}

	public void Show(EntityController th, bool isTempleBattlePrep = false)
	{
		if (m_shown)
		{
			return;
		}
		m_shown = false;

		// Stored before InitRecipeList and InitItems, which both read it.
		m_tradeBuilding = th;

		dynamicPricingInfoPanel.SetActive(false);

		// clear rows
		ClearRows();

		// clear items
		Util.DestroyChildren(itemBucket.gameObject, true);

		InitRecipeList(m_tradeBuilding, isTempleBattlePrep);

		InitItems();


		titleLabel.text = th.GetDisplayName();
		// The grid stays hidden during the open animation; the callback reactivates it and resets
		// the scroll view to its start.
		grid.gameObject.SetActive(false);

		WinMgr.GetInstance().SetActiveAnimated(gameObject, true, () =>
		{
			grid.gameObject.SetActive(true);
			scrollView.ResetPosition();
		});

		// Merc Camps have a troop limit.
		if (m_tradeBuilding.GetTagComponent().HasTag(TagEnum.mercenary_camp))
		{
			capLabel.gameObject.SetActive(true);
			timerContainer.gameObject.SetActive(false);
			timertitleLabel.gameObject.SetActive(false);
			coalitionCapLabel.gameObject.SetActive(false);
			int numMercRecruited = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
			int mercCap = m_tradeBuilding.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
			capLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_merc_army_cap") + ": " + NumericFormatter.ToDelimitedString(numMercRecruited) + "/" + NumericFormatter.ToDelimitedString(mercCap);
		}
		else if (m_tradeBuilding.GetTagComponent().HasTag(TagEnum.embassy))
		{
			capLabel.gameObject.SetActive(false);
			coalitionCapLabel.gameObject.SetActive(true);
			// The countdown container shows only when dynamic coalition pricing is enabled, while
			// its title is always shown.
			timerContainer.gameObject.SetActive(GlobalVars.CoalitionDynamicPricingEnabled);
			timertitleLabel.gameObject.SetActive(true);
			var numCoalitions = m_tradeBuilding.GetNumActiveCoalitions();
			var coalitionCap = m_tradeBuilding.GetMaxStats().Get(TagEnum.COALITIONS);
			coalitionCapLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_capacity") + ": " + NumericFormatter.ToDelimitedString(numCoalitions) + "/" + NumericFormatter.ToDelimitedString(coalitionCap);
			// The purchase hint has a separate text on world war battle day.
			hintLabel.text = Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY ?
				Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_purchase_hint_war_day") : Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_purchase_hint");
		}
		else
		{
			capLabel.gameObject.SetActive(false);
			coalitionCapLabel.gameObject.SetActive(false);
			timerContainer.gameObject.SetActive(false);
			timertitleLabel.gameObject.SetActive(false);
			// Only this branch records the temple prep flag; the mercenary and embassy branches
			// keep whatever value was there.
			m_isTempleBattlePrep = isTempleBattlePrep;
			hintLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("temple_hint_text");
		}

		// item cap
		itemCapLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_max"), NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalMaxStat(TagEnum.COLLECTIBLES)));

		grid.Reposition();

		if (displayBlessingsWin != null)
		{
			// Only Show passes the temple prep flag to the blessings display; InitItems and
			// UpdateUI pass false.
			displayBlessingsWin.GetComponent<DisplayBlessingsWinController>().UpdateUI(m_tradeBuilding, isTempleBattlePrep);
			displayBlessingsWin.GetComponent<DisplayBlessingsWinController>().HideInfo();
		}

		if (m_tradeBuilding.HasTag(TagEnum.embassy))
		{
			itemBucketTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_current_coalitions");
			itemBucketTitleBottom.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_current_coalitions_bottom");
		}
		else
		{
			itemBucketTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_current");
			itemBucketTitleBottom.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_current_bottom");
		}
	}

	/// <summary>
	/// Counting down keeps each remaining index valid even though NGUITools.Destroy detaches a
	/// child from the grid immediately.
	/// </summary>
	public void ClearRows()
	{
		for (int i = grid.gameObject.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(grid.gameObject.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Flips every row's card back, but only when the window is active and rows have been built.
	/// </summary>
	public void ResetInfoBoxes()
	{
		if (this.gameObject.activeSelf && m_rowControllers != null)
		{
			foreach (CollectionRowController c in m_rowControllers)
			{
				c.ResetFlipCard();
			}
		}
	}
	/// <summary>
	/// With no tweens every slide calls onFinished at once.
	/// </summary>
	public void SlideRightOff(Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			// Index 1 is the right-off tween; SetOnFinished replaces any callback left from an
			// earlier slide, so only the latest onFinished runs.
			tweens[1].ResetToBeginning();
			tweens[1].enabled = true;
			tweens[1].SetOnFinished(() =>
			{
				if (onFinished != null)
				{
					onFinished();
				}
			});
		}
		else
		{
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
	public void SlideRightOn(Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[0].ResetToBeginning();
			tweens[0].enabled = true;
			tweens[0].SetOnFinished(() =>
			{
				if (onFinished != null)
				{
					onFinished();
				}
			});
		}
		else
		{
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}

	public void SlideLeftOn(Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[2].ResetToBeginning();
			tweens[2].enabled = true;
			tweens[2].SetOnFinished(() =>
			{
				if (onFinished != null)
				{
					onFinished();
				}
			});
		}
		else
		{
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
	public void SlideLeftOff(Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[3].ResetToBeginning();
			tweens[3].enabled = true;
			tweens[3].SetOnFinished(() =>
			{
				if (onFinished != null)
				{
					onFinished();
				}
			});
		}
		else
		{
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}

	/// <summary>
	/// Registers with the window manager so that closing through it runs HideTradeWin; OnDisable
	/// removes the registration, so enable and disable must stay paired.
	/// </summary>
	void OnEnable()
	{
		Action onHide = ()=>
		{
			WinMgr.GetInstance().HideTradeWin();
		};
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, onHide);
	}
	
	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	private bool m_shown = false;
	public bool GetIsTempleBattlePrep ()
	{
		return m_isTempleBattlePrep;
	}

	/// <summary>
	/// Any upgrade triggers a full redraw, whatever type was upgraded.
	/// </summary>
	public void OnEntityUpgradeStateChanged(TagEnum upgradedType)
	{
		UpdateUI();
	}
}
