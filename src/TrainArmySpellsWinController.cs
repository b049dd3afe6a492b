/*
 * Shows one EntityController's spell buckets in a horizontally scrolling grid, with four sort
 * buttons and slide animations. Init caches the sort buttons' child parts, wires their clicks and
 * starts a coroutine that waits for the troop manager before marking the window initialized.
 * SetTroopSpellContainer then binds a container, builds the scroller and refreshes. UpdateUI draws
 * nothing until that coroutine has finished. A sort click asks the container to re-sort its
 * buckets and then redraws the grid from its first cell.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// TrainArmySpellsWinController handles displaying the Train Army Spells windows.
/// </summary>
public class TrainArmySpellsWinController: MonoBehaviour
{
	// sorting types
	public const int SORT_ALPHA = 0;
	public const int SORT_RECENT = 1;
	public const int SORT_AMOUNT = 2;
	public const int SORT_LEVEL = 3;

	public GameObject troopWin;
	public GameObject troopGrid;
	public GameObject troopSlot;
	public GameObject displayTroopsWin;
		
	public UILabel capacityLabel;
	public UILabel titleLabel;
	public UILabel messageTitle;
	public UILabel messageBody;
	public UISprite messageSprite;
	public UILabel noTroopsLabel;

	public GameObject sortAZ;
	/// <summary>
	/// These label and arrow fields are found in Init under each sort button's "label", "up" and
	/// "down" children, so they stay null until Init runs.
	/// </summary>
	private UILabel sortAZLabel;
	private GameObject sortAZUp;
	private GameObject sortAZDown;
	public GameObject sortRecent;
	private UILabel sortRecentLabel;
	private GameObject sortRecentUp;
	private GameObject sortRecentDown;
	public GameObject sortTroopAmount;
	private UILabel sortTroopAmountLabel;
	private GameObject sortTroopAmountUp;
	private GameObject sortTroopAmountDown;
	public GameObject sortTroopLevel;
	private UILabel sortTroopLevelLabel;
	private GameObject sortTroopLevelUp;
	private GameObject sortTroopLevelDown;

	// infinite scrolling
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	/// <summary>
	/// Passed unchanged to infScroller.Init as the pooled cell count and the cell spacing.
	/// </summary>
	public int bufferSize = 10;
	public double cellWidth = 540;
	
	public GameObject tweenContainer;
	/// <summary>
	/// Each slide method plays a fixed slot: 0 right on, 1 right off, 2 left on, 3 left off. A
	/// non-empty array therefore needs at least four TweenPosition components.
	/// </summary>
	private TweenPosition[] tweens;

	/// <summary>
	/// Set only by SetTroopSpellContainer. UpdateUI, the capacity label, sorting and the scroller
	/// all read it, so it must be set before any of them run.
	/// </summary>
	private EntityController m_troopSpellContainer;

	private bool m_isInitializing = false;
	private bool m_isInitialized = false;

	/// Accessors.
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

		// make sure we hide our troop slot template on init.
		NGUITools.SetActive(troopSlot, false);
		// Tweens are gathered only when sliding is enabled. Otherwise tweens stays null, and every
		// slide method calls onFinished at once.
		if (tweenContainer != null && GlobalVars.TrainNavSlide)
		{
			tweens = tweenContainer.GetComponents<TweenPosition>();
		}

		noTroopsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("traintroopspell_none_in_inventory");
		sortAZLabel = sortAZ.transform.Find ("label").GetComponent<UILabel>();
		sortAZUp = sortAZ.transform.Find ("up").gameObject;
		sortAZDown = sortAZ.transform.Find ("down").gameObject;

		sortRecentLabel = sortRecent.transform.Find ("label").GetComponent<UILabel>();
		sortRecentUp = sortRecent.transform.Find ("up").gameObject;
		sortRecentDown = sortRecent.transform.Find ("down").gameObject;

		sortTroopAmountLabel = sortTroopAmount.transform.Find ("label").GetComponent<UILabel>();
		sortTroopAmountUp = sortTroopAmount.transform.Find ("up").gameObject;
		sortTroopAmountDown = sortTroopAmount.transform.Find ("down").gameObject;
		
		sortTroopLevelLabel = sortTroopLevel.transform.Find ("label").GetComponent<UILabel>();
		sortTroopLevelUp = sortTroopLevel.transform.Find ("up").gameObject;
		sortTroopLevelDown = sortTroopLevel.transform.Find ("down").gameObject;
		
		sortAZLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("sort_alphabetical_label");
		sortRecentLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("sort_recent_label");
		sortTroopLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("sort_troop_level_label");
		sortTroopAmountLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("sort_troop_count_label");
		
		// Each click records a debug event before toggling that button's sort direction.
		UIEventListener.Get (sortAZ).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("train_army_spells_win_sort_alpha");
			OnSortButtonClick (SORT_ALPHA);
		};
		UIEventListener.Get (sortRecent).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("train_army_spells_win_sort_recent");
			OnSortButtonClick (SORT_RECENT);
		};
		UIEventListener.Get (sortTroopLevel).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("train_army_spells_win_sort_level");
			OnSortButtonClick (SORT_LEVEL);
		};
		UIEventListener.Get (sortTroopAmount).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("train_army_spells_win_sort_amount");
			OnSortButtonClick (SORT_AMOUNT);
		};

		// Runs on Main's instance rather than this component, so the wait continues while this
		// window's object is inactive.
		Main.GetInstance().StartCoroutine( _Init() );
	}

	private void InitInfScroller()
	{
		// The cell delegate keeps this list instance, and the cell count is passed by value below.
		// When the number of buckets changes, ResetInfScroller must be called again.
		List<SpellBucket> spellBuckets = m_troopSpellContainer.GetSpellBuckets();

		infScroller.OnCellActivated = delegate (int index, GameObject cellObj) {
			// Cells beyond the bucket list are hidden. For example, with three buckets, a cell
			// asked for index 5 is switched off.
			if(index < spellBuckets.Count)
			{
				cellObj.SetActive(true);
				TrainSpellsSlotController trainSpellsSlotController = cellObj.GetComponent<TrainSpellsSlotController>();
				trainSpellsSlotController.Init();
				trainSpellsSlotController.SetSpellBucket(spellBuckets[index]);
				string spellType = Tag.GetStringFromTag(spellBuckets[index].spellType);

				// A bucket that is neither a troop spell nor a stronghold air merc gets only its
				// bucket and a UI refresh.
				if(Util.IsTroopSpell(spellType))
				{
					trainSpellsSlotController.SetTroopSpell(spellType, m_troopSpellContainer);
				}
				else if(Util.IsStrongholdAirMerc(spellBuckets[index].spellType))
				{
					trainSpellsSlotController.SetAirMerc(spellType, m_troopSpellContainer);
				}

				trainSpellsSlotController.UpdateUI();
			}
			else
			{
				cellObj.SetActive(false);
			}
		};
		
		infScroller.Init(troopGrid, troopSlot, bufferSize, spellBuckets.Count, "troopSpells", cellWidth);
	}

	public void SetTroopSpellContainer(EntityController troopSpellContainer)
	{
		m_troopSpellContainer = troopSpellContainer;

		InitInfScroller();

		HideSortArrows();

		UpdateUI(true);
	}

	public void ResetInfScroller()
	{
		InitInfScroller();
	}

	IEnumerator _Init()
	{
		// Polls once per frame until the troop manager exists, because the display window's Init
		// needs it.
		while(Main.GetInstance().troopMgr == null)
		{
			yield return 0;
		}

		displayTroopsWin.GetComponent<DisplayTroopsWinController> ().Init (Main.GetInstance().troopMgr);

		m_isInitialized = true;
		yield return 0;
	}

	public void UpdateUI(bool resetToOrigin = false)
	{
		// A call made before the coroutine finishes returns here. A container bound that early
		// shows nothing until UpdateUI is called again.
		if (!m_isInitialized) return;

		titleLabel.text = m_troopSpellContainer.GetDisplayName();

		UpdateCapacityLabel();
		
		// With no buckets, only the empty-inventory message shows and the scroller is not updated.
		if (m_troopSpellContainer.GetSpellBuckets().Count > 0)
		{
			noTroopsLabel.gameObject.SetActive(false);
			infScroller.Update(resetToOrigin);
		}
		else
		{
			noTroopsLabel.gameObject.SetActive(true);
		}

		// update the display troops window
		displayTroopsWin.GetComponent<DisplayTroopsWinController> ().UpdateUI ();
	}

	public void UpdateCapacityLabel()
	{
		int capacity = m_troopSpellContainer.GetTroopSpellCapacity();
		int activeSpellCount = m_troopSpellContainer.GetActiveTroopSpellCount(); 

		// The localized label is followed by active/capacity with digit grouping, for example 12
		// active out of 20 gives ": 12/20".
		capacityLabel.text = string.Format(
			Main.GetInstance().miscMessagesMgr.GetWithLoc ("action_sub_troop_spell_capacity") + ": {0}/{1}", 
			NumericFormatter.ToDelimitedString(activeSpellCount),
			NumericFormatter.ToDelimitedString(capacity));
	}

	private void OnSortButtonClick(int sortingType)
	{
		// If this button's down arrow is showing, it switches to the up arrow and sorts with true.
		// Otherwise all arrows are cleared, down is shown and it sorts with false. Repeated clicks
		// alternate false, true, false. Clicking another button always starts it at down.
		switch(sortingType)
		{
			case SORT_ALPHA:
			if(sortAZDown.activeSelf)
			{
				sortAZDown.SetActive(false);
				sortAZUp.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, true);
			}
			else
			{
				HideSortArrows();
				sortAZDown.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, false);
			}
			break;
			
			case SORT_RECENT:
			if (sortRecentDown.activeSelf)
			{
				sortRecentDown.SetActive(false);
				sortRecentUp.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, true);
			}  
			else
			{
				HideSortArrows();
				sortRecentDown.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, false);
			}
			break;

			case SORT_LEVEL:
			if (sortTroopLevelDown.activeSelf)
			{
				sortTroopLevelDown.SetActive(false);
				sortTroopLevelUp.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, true);
			} 
			else
			{
				HideSortArrows();
				sortTroopLevelDown.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, false);
			}
			break;
			case SORT_AMOUNT:
			if (sortTroopAmountDown.activeSelf)
			{
				sortTroopAmountDown.SetActive(false);
				sortTroopAmountUp.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, true);
			} 
			else
			{
				HideSortArrows();
				sortTroopAmountDown.SetActive(true);
				m_troopSpellContainer.SortTroopSpellBuckets(sortingType, false);
			}
			break;
		}
		
		// Resetting to origin after every sort keeps the visible cells in step with the new order,
		// but it scrolls back to the first cell.
		infScroller.Update(true);
	}

	private void HideSortArrows()
	{
		sortAZUp.SetActive(false);
		sortAZDown.SetActive(false);
		sortRecentUp.SetActive(false);
		sortRecentDown.SetActive(false);
		
		sortTroopLevelUp.SetActive(false);
		sortTroopLevelDown.SetActive(false);
		sortTroopAmountUp.SetActive(false);
		sortTroopAmountDown.SetActive(false);
	}

	/// <summary>
	/// Restarts tweens[1] from its start and runs onFinished when it completes.
	/// </summary>
	public void SlideRightOff(System.Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[ 1 ].ResetToBeginning ();
			tweens[ 1 ].enabled =	true;
			tweens[ 1 ].SetOnFinished ( new EventDelegate.Callback ( () => { 
				
				if (onFinished != null)
				{
					onFinished();
				}
			}));	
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
	/// As with the two Off methods, the On methods call onFinished at once when there are no tweens.
	/// </summary>
	public void SlideRightOn(System.Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[ 0 ].ResetToBeginning();
			tweens[ 0 ].enabled =	true;
			tweens[ 0 ].SetOnFinished ( new EventDelegate.Callback ( () => { 
				
				if (onFinished != null)
				{
					onFinished();
				}
			}));	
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
	/// Plays tweens[2] and calls onFinished when the tween finishes.
	/// </summary>
	public void SlideLeftOn(System.Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[ 2 ].ResetToBeginning();
			tweens[ 2 ].enabled =	true;
			tweens[ 2 ].SetOnFinished ( new EventDelegate.Callback ( () => { 
				
				if (onFinished != null)
				{
					onFinished();
				}
			}));	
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
	/// Plays tweens[3] and calls onFinished when the tween finishes.
	/// </summary>
	public void SlideLeftOff(System.Action onFinished = null)
	{
		if (tweens != null && tweens.Length > 0)
		{
			tweens[ 3 ].ResetToBeginning();
			tweens[ 3 ].enabled =	true;
			tweens[ 3 ].SetOnFinished ( new EventDelegate.Callback ( () => { 
				
				if (onFinished != null)
				{
					onFinished();
				}
			}));	
		}
		else
		{
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}
