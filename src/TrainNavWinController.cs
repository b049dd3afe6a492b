/*
 * Lets the player step between military buildings while each building's own training window is
 * open, and animates the food, oil and gold amounts shown in that window. Show records the current
 * building; on the first opening it builds the ordered cycle list, then the thumbnail grid, then
 * the arrow buttons, while later calls only refresh the grid's sprites. The arrows and grid slots
 * choose a target building and skip any that is upgrading. When both the current and the target
 * building are barracks, the one troop window slides out and is repointed to the target; otherwise
 * the current building's window slides off and a window matching the target's tag slides in from
 * the opposite side. Init must run before any navigation so the template slot and button handlers
 * exist, and the resource setters only mark values dirty for UpdateResources to animate on later
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainNavWinController : MonoBehaviour
{
	//constants for explaining the positions of the buttons
	public const int RightOn = 0, RightOff = 1, LeftOn = 2, LeftOff = 3;

	//gameobjects to be assigned in inspector
	public GameObject closeButton;
	public GameObject nextButton;
	public GameObject backButton;
	public GameObject navgrid;
	public GameObject navslot;

	public GameObject fastTrainContainer;

	public GameObject curFoodTrainingContainer;
	public UILabel curFoodTrainingWindowAmount;
	public UILabel curFoodTrainingWindowTitle;
	public UISlider curFoodTrainingProgressBar;

	public GameObject curOilTrainingContainer;
	public UILabel curOilTrainingWindowAmount;
	public UILabel curOilTrainingWindowTitle;
	public UISlider curOilTrainingProgressBar;

	public GameObject curGoldTrainingContainer;
	public UILabel curGoldTrainingWindowAmount;
	public UILabel curGoldTrainingWindowTitle;
	public UISlider curGoldTrainingProgressBar;

	//current entity set from outside
	private EntityController ec;
	/// <summary>
	/// Ordered cycle list; a building's index sets its place in next/back order. GenerateCycleList
	/// builds it and Hide sets it to null.
	/// </summary>
	private List<EntityController> m_troopFactories;
	/// <summary>
	/// Pairs each building with its thumbnail, so UpdateNavgrid can refresh the sprites without
	/// rebuilding the grid.
	/// </summary>
	private List<KeyValuePair<EntityController, GameObject>> m_navgridSlots;

	/// <summary>
	/// Starts at 1 with the dirty flag set, so the first UpdateResources call writes the label even
	/// if the target has not changed.
	/// </summary>
	private float currentFood = 1.0f;
	private float targetFood;
	private int maxFood;

	private float currentOil = 1.0f;
	private float targetOil;
	private int maxOil;

	private float currentGold = 1.0f;
	private float targetGold;
	private int maxGold;

	/// <summary>
	/// Used as a Lerp fraction per second. At 60 fps, 10 * 0.0167 ≈ 0.167, so each frame closes
	/// about a sixth of the remaining gap. At a deltaTime of 0.1 or more the fraction reaches 1 and
	/// the value jumps to the target.
	/// </summary>
	private float interpolationValue = 10;

	private bool m_foodDirty = true;
	private bool m_oilDirty = true;
	private bool m_goldDirty = true;

	private void OnEnable()
	{
		// Tell the window manager to hide us when back is pressed
		System.Action backAction = delegate
		{
			HideCurrent();
			WinMgr.GetInstance().HideTrainNavWin ();
		};
		WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, backAction);
	}

	/// <summary>
	/// Unregistering on disable keeps the manager's list of opened windows in step with this
	/// window's visibility.
	/// </summary>
	private void OnDisable()
	{
		// Unregister from window manager
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
	}

	//shows the window with a specific entitycontroller
	public void Show(EntityController ec)
	{
		// Assigned before branching, because both GenerateCycleList and UpdateNavgrid read ec to
		// place and highlight it.
		this.ec = ec;
		//if window hasn't animated to active, then show
		if (!gameObject.activeSelf)
		{
			WinMgr.GetInstance().SetActiveAnimated(gameObject, true);
			// Order matters: CreateNavgrid and UpdateUI both read m_troopFactories, which only
			// GenerateCycleList creates.
			GenerateCycleList();
			CreateNavgrid();
			UpdateUI();
		}
		else
		{
			// While visible, the list and grid stay as built at opening; only the highlight and
			// status sprites change.
			UpdateNavgrid();
		}
	}

	public void Hide()
	{
		// After Hide, ec and the list are null, so navigation handlers and HideCurrent need
		// another Show first.
		ec = null;
		m_troopFactories = null;

		WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
	}

	//updates the fasttrain values for food, oil, and gold
	public void UpdateResources()
	{
		// Away from a peaceful home the amounts and bars are left as they were.
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			if (m_foodDirty || targetFood != currentFood)
			{
				// Example: current 100, target 200, fraction 0.167 gives 116.7, shown as "117".
				float current = Mathf.Lerp(currentFood, targetFood, interpolationValue * Time.deltaTime);
				currentFood = current;
				curFoodTrainingWindowAmount.text = NumericFormatter.ToDelimitedString(Mathf.RoundToInt(current));

				// A zero max would divide by zero, so the bar keeps its previous value until a max
				// is set.
				if (maxFood > 0)
				{
					curFoodTrainingProgressBar.value = current / maxFood;
				}
				// Clearing the flag leaves the value easing only while it still differs from the
				// target.
				m_foodDirty = false;
			}

			if (m_oilDirty || targetOil != currentOil)
			{
				float current = Mathf.Lerp(currentOil, targetOil, interpolationValue * Time.deltaTime);
				currentOil = current;
				curOilTrainingWindowAmount.text = NumericFormatter.ToDelimitedString(Mathf.RoundToInt(current));

				if (maxOil > 0)
				{
					curOilTrainingProgressBar.value = current / maxOil;
				}
				m_oilDirty = false;
			}

			if (m_goldDirty || targetGold != currentGold)
			{
				float current = Mathf.Lerp(currentGold, targetGold, interpolationValue * Time.deltaTime);
				currentGold = current;
				curGoldTrainingWindowAmount.text = NumericFormatter.ToDelimitedString(Mathf.RoundToInt(current));

				if (maxGold > 0)
				{
					curGoldTrainingProgressBar.value = current / maxGold;
				}
				m_goldDirty = false;
			}
		}
	}

	/// <summary>
	/// The int target is compared against the stored float; only an actual change marks the value
	/// dirty.
	/// </summary>
	public void SetTargetFood(int target)
	{
		if (targetFood != target)
		{
			targetFood = target;
			m_foodDirty = true;
		}
	}

	public void SetMaxFood(int max)
	{
		if (maxFood != max)
		{
			maxFood = max;
			m_foodDirty = true;
		}
	}

	public void SetTargetOil(int target)
	{
		if (targetOil != target)
		{
			targetOil = target;
			m_oilDirty = true;
		}
	}

	public void SetMaxOil(int max)
	{
		if (maxOil != max)
		{
			maxOil = max;
			m_oilDirty = true;
		}
	}

	public void SetTargetGold(int target)
	{
		
		if (targetGold != target)
		{
			targetGold = target;
			m_goldDirty = true;
		}
	}

	public void SetMaxGold(int max)
	{
		if (maxGold != max)
		{
			maxGold = max;
			m_goldDirty = true;
		}
	}

	public void Init()
	{
		// The template slot is moved under the window and hidden, so it acts only as a prefab for
		// the clones CreateNavgrid adds.
		Util.Parent(navslot, gameObject);
		NGUITools.SetActive(navslot, false);

		//hide window when close button pressed
		WinMgr.ModalInitHelper (gameObject, closeButton, delegate
		{
			HideCurrent();
		});

		UIEventListener.Get (nextButton).onClick = delegate
		{
			// Wraps around: with 4 buildings and the current one at index 3, next is 0. If ec is
			// not in the list, the index is -1 and next becomes 0.
			int next = GetCurrentFactoryIndex () < m_troopFactories.Count - 1 ? GetCurrentFactoryIndex () + 1 : 0;
			int steps = 0;
			// Steps limit the search to Count probes, so if every building is upgrading the click
			// does nothing.
			while(m_troopFactories[next].IsUpgrading())
			{
				if(++steps >= m_troopFactories.Count) return;
				next = next < m_troopFactories.Count - 1 ? next + 1 : 0;
			}
			// Do not go the the same building
			if(next == GetCurrentFactoryIndex())
			{
				return;
			}
			
			// Barracks-to-barracks reuses the troop window; next passes false, so the window
			// slides off to the left and back on from the right.
			if(IsBarracks(ec) && IsBarracks(m_troopFactories[next]))
			{
				CycleNextBarracks(m_troopFactories[next], false);
			}
			else
			{
				SlideOff (m_troopFactories[next], false);
			}
		};

		UIEventListener.Get (backButton).onClick = delegate
		{
			// Do not go to the same building if only one
			if(m_troopFactories.Count < 2)
			{
				return;
			}

			// Back wraps from index 0 to the last building.
			int next = GetCurrentFactoryIndex () > 0 ? GetCurrentFactoryIndex () - 1 : m_troopFactories.Count - 1;
			int steps = 0;
			while(m_troopFactories[next].IsUpgrading())
			{
				if(++steps >= m_troopFactories.Count) return;
				next = next > 0 ? next - 1 : m_troopFactories.Count - 1;
			}
			// Do not go the the same building
			if(next == GetCurrentFactoryIndex())
			{
				return;
			}

			if(IsBarracks(ec) && IsBarracks(m_troopFactories[next]))
			{
				CycleNextBarracks(m_troopFactories[next], true);
			}
			else
			{
				SlideOff (m_troopFactories[next], true);
			}
		};
	}

	private int GetCurrentFactoryIndex()
	{
		// Returns -1 when ec is not in the cycle list.
		return m_troopFactories.IndexOf (ec);
	}

	//generates the cycling list of military buildings
	private void GenerateCycleList()
	{
		m_troopFactories = new List<EntityController>();
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.barracks));
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.oil_barracks));
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.air_barracks));

		// When the shown building is any barracks, it is moved to the front of the barracks group.
		// Other building types keep their place in their tag group.
		if(ec.HasTag(TagEnum.barracks) || ec.HasTag(TagEnum.oil_barracks) || ec.HasTag(TagEnum.air_barracks))
		{
			m_troopFactories.Remove(ec);
			m_troopFactories.Insert(0, ec);
		}

        // Non-barracks buildings follow the barracks in a fixed order: castle, spell factory,
        // mercenary camp, stronghold.
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.castle));
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.spell_factory));
        m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp));
		m_troopFactories.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.stronghold));
	}

	//updates the ui based on how many military buildings there are
	public void UpdateUI()
	{
		//if there is at least one military building then enable arrow buttons
		if(m_troopFactories.Count >= 1)
		{
			ToggleCarousel(true);
		}
		else
		{
			ToggleCarousel(false);
		}
	}

	public void ToggleCarousel(bool val)
	{
		nextButton.SetActive(val);
		backButton.SetActive(val);
	}

	public void UpdateNavgrid()
	{
		if(m_navgridSlots != null)
		{
			foreach (KeyValuePair<EntityController, GameObject> ecGo in m_navgridSlots)
			{
				// Looked up by child name. A slot missing any of these four children throws on
				// .gameObject.
				GameObject selectedsprite = ecGo.Value.transform.Find ("selectedsprite").gameObject;
				GameObject progresssprite = ecGo.Value.transform.Find ("progresssprite").gameObject;
				GameObject fullsprite = ecGo.Value.transform.Find ("fullsprite").gameObject;
				GameObject upgradesprite = ecGo.Value.transform.Find ("buildsprite").gameObject;

				selectedsprite.SetActive(ecGo.Key == ec);
				progresssprite.SetActive(ecGo.Key.IsBusy());
				fullsprite.SetActive(ecGo.Key.IsFull ());
				upgradesprite.SetActive(ecGo.Key.IsUpgrading ());
			}
		}
	}

	//creates the navgrid of military builidings as small thumbnails next to each other
	public void CreateNavgrid()
	{
		m_navgridSlots = new List<KeyValuePair<EntityController, GameObject>> ();

		Util.DestroyChildren (navgrid);
		m_navgridSlots.Clear ();
		// Slots are added from the last building to the first, and each is named by its list
		// index.
		for(int i = m_troopFactories.Count-1; i > -1; i--)
		{
			GameObject slot = NGUITools.AddChild(navgrid, navslot);
			// Declared inside the loop, so each click delegate captures its own building rather
			// than the last one.
			EntityController factory = m_troopFactories[i];

			slot.name = i.ToString();
			UIEventListener.Get(slot).onClick = delegate
			{
				// Clicks on the current or an upgrading building are ignored. Grid clicks always
				// use the "next" direction.
				if(factory == ec || factory.IsUpgrading()) return;

				if(IsBarracks(ec) && IsBarracks(factory))
				{
					CycleNextBarracks(factory, false);
				}
				else
				{
					SlideOff (factory, false);
				}
			};
			
			slot.SetActive(true);
			
			GameObject selectedsprite = slot.transform.Find ("selectedsprite").gameObject;
			GameObject progresssprite = slot.transform.Find ("progresssprite").gameObject;
			GameObject fullsprite = slot.transform.Find ("fullsprite").gameObject;
			GameObject upgradesprite = slot.transform.Find ("buildsprite").gameObject;
			
			selectedsprite.SetActive(factory == ec);
			progresssprite.SetActive(factory.IsBusy());
			fullsprite.SetActive(factory.IsFull());
			upgradesprite.SetActive(factory.IsUpgrading());
			
			m_navgridSlots.Add (new KeyValuePair<EntityController, GameObject> (factory, slot));
		}
		// Asks the grid to lay out the new children again.
		navgrid.GetComponent<UIGrid>().repositionNow = true;
	}

	/// <summary>
	/// The troop window slides off one side, and its completion callback repoints and refreshes the
	/// window before sliding it on from the other side.
	/// </summary>
	private void CycleNextBarracks(EntityController next, bool right)
	{
		if(right)
		{
			WinMgr.GetInstance().trainTroopsWin.SlideRightOff(delegate
			{
				WinMgr.GetInstance().trainTroopsWin.SetTroopFactory(next);
				WinMgr.GetInstance().trainTroopsWin.UpdateUI();
				WinMgr.GetInstance().trainTroopsWin.SlideLeftOn(null);
			});
		}
		else
		{
			WinMgr.GetInstance().trainTroopsWin.SlideLeftOff(delegate
			{
				WinMgr.GetInstance().trainTroopsWin.SetTroopFactory(next);
				WinMgr.GetInstance().trainTroopsWin.UpdateUI();
				WinMgr.GetInstance().trainTroopsWin.SlideRightOn(null);
			});
		}
		// Runs immediately rather than after the animation, so the highlight moves at once. The
		// window is already visible, so Show takes the UpdateNavgrid path.
		Show (next);
	}


	/// <summary>
	/// Tags are checked in order (castle, spell factory, stronghold, mercenary camp, barracks) and
	/// the first match wins. If none matches, no window opens.
	/// </summary>
	private void ShowNext(EntityController next, bool right)
	{
		if(next == ec) return;
		
		if (next.GetTagComponent().HasTag(TagEnum.castle))
		{
			WinMgr.GetInstance().ShowTrainGeneral(next, true);
			if(right)
			{
				WinMgr.GetInstance().trainGeneralWin.SlideRightOn(null);
			}
			else
			{
				WinMgr.GetInstance().trainGeneralWin.SlideLeftOn(null);
			}
		}
		else if(next.GetTagComponent().HasTag(TagEnum.spell_factory))
		{
			WinMgr.GetInstance().ShowTrainSpells(next, true);
			if(right)
			{
				WinMgr.GetInstance().trainSpellsWin.SlideRightOn(null);
			}
			else
			{
				WinMgr.GetInstance().trainSpellsWin.SlideLeftOn(null);
			}
		}
		else if(next.GetTagComponent().HasTag(TagEnum.stronghold))
		{
			WinMgr.GetInstance().ShowTrainTroopSpells(next, true);
			if(right)
			{
				WinMgr.GetInstance().trainTroopSpellsWin.SlideRightOn(null);
			}
			else
			{
				WinMgr.GetInstance().trainTroopSpellsWin.SlideLeftOn(null);
			}
		}
		else if(next.GetTagComponent().HasTag(TagEnum.mercenary_camp))
		{
			WinMgr.GetInstance().ShowMercWin(next, true);
			if(right)
			{
				WinMgr.GetInstance().mercWin.SlideRightOn(null);
			}
			else
			{
				WinMgr.GetInstance().mercWin.SlideLeftOn(null);
			}
		}
		else if (next.GetTagComponent().HasTag(TagEnum.barracks) || next.GetTagComponent().HasTag(TagEnum.air_barracks) || next.GetTagComponent().HasTag(TagEnum.oil_barracks))
		{
			WinMgr.GetInstance().ShowTrainTroops(next, true);
			if(right)
			{
				WinMgr.GetInstance().trainTroopsWin.SlideRightOn(null);
			}
			else
			{
				WinMgr.GetInstance().trainTroopsWin.SlideLeftOn(null);
			}
		}
	}

	//hide the current window (opened with a ec)
	private void HideCurrent()
	{
		// Requires ec to be set. A spell factory also hides the current-food panel, and the troop
		// branch additionally covers the two event hangar tags.
		if (ec.HasTag(TagEnum.castle))
		{
			WinMgr.GetInstance().HideTrainGeneral();
		}
		else if(ec.HasTag(TagEnum.spell_factory))
		{
			WinMgr.GetInstance().HideTrainSpells();
			WinMgr.GetInstance().HideTrainingCurrentFood();
		}
		else if(ec.HasTag(TagEnum.stronghold))
		{
			WinMgr.GetInstance().HideTrainTroopSpells();
		}
		else if(ec.HasTag(TagEnum.mercenary_camp))
		{
			WinMgr.GetInstance().HideMercWin();
		}
		else if(ec.GetTagComponent().HasTag(TagEnum.barracks) || ec.GetTagComponent().HasTag(TagEnum.air_barracks) || ec.GetTagComponent().HasTag(TagEnum.oil_barracks)
			|| ec.GetTagComponent().HasTag(TagEnum.event_transport_hangar) || ec.GetTagComponent().HasTag(TagEnum.event_nato_hangar))
		{
			WinMgr.GetInstance().HideTrainTroops();
		}
	}

	//hide the current window slides off based on the arrow pressed (next vs. prev)
	private void SlideOff(EntityController next, bool right)
	{
		// The current window slides off toward the given side, and its callback hides it and opens
		// the target from the opposite side via ShowNext. If ec matches none of these tags,
		// nothing happens.
		if (ec.HasTag(TagEnum.castle))
		{
			if(right)
			{
				WinMgr.GetInstance().trainGeneralWin.SlideRightOff(delegate {
					WinMgr.GetInstance().HideTrainGeneral();
					ShowNext(next, !right);
				});
			}
			else//left
			{
				WinMgr.GetInstance().trainGeneralWin.SlideLeftOff(delegate {
					WinMgr.GetInstance().HideTrainGeneral();
					ShowNext(next, !right);
				});
			}
			
		}
		else if (ec.HasTag(TagEnum.spell_factory))
		{
			if(right)
			{
				WinMgr.GetInstance().trainSpellsWin.SlideRightOff(delegate {
					WinMgr.GetInstance().HideTrainSpells();
					ShowNext(next, !right);
				});
			}
			else
			{
				WinMgr.GetInstance().trainSpellsWin.SlideLeftOff(delegate {
					WinMgr.GetInstance().HideTrainSpells();
					ShowNext(next, !right);
				});
			}
		}
		else if (ec.HasTag(TagEnum.stronghold))
		{
			if(right)
			{
				WinMgr.GetInstance().trainTroopSpellsWin.SlideRightOff(delegate {
					WinMgr.GetInstance().HideTrainTroopSpells();
					ShowNext(next, !right);
				});
			}
			else
			{
				WinMgr.GetInstance().trainTroopSpellsWin.SlideLeftOff(delegate {
					WinMgr.GetInstance().HideTrainTroopSpells();
					ShowNext(next, !right);
				});
			}
		}
		else if (ec.HasTag(TagEnum.mercenary_camp))
		{
			if(right)
			{
				WinMgr.GetInstance().mercWin.SlideRightOff(delegate {
					WinMgr.GetInstance().HideMercWin();
					ShowNext(next, !right);
				});
			}
			else
			{
				WinMgr.GetInstance().mercWin.SlideLeftOff(delegate {
					WinMgr.GetInstance().HideMercWin();
					ShowNext(next, !right);
				});
			}
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.barracks) || ec.GetTagComponent().HasTag(TagEnum.air_barracks) || ec.GetTagComponent().HasTag(TagEnum.oil_barracks))
		{
			if(right)
			{
				WinMgr.GetInstance().trainTroopsWin.SlideRightOff(delegate {
					WinMgr.GetInstance().HideTrainTroops();
					ShowNext(next, !right);
				});
			}
			else
			{
				WinMgr.GetInstance().trainTroopsWin.SlideLeftOff(delegate {
					WinMgr.GetInstance().HideTrainTroops();
					ShowNext(next, !right);
				});
			}
		}
	}

	private bool IsBarracks(EntityController target)
	{
		// True for any of the three barracks tags; the event hangars do not count.
		return target.GetTagComponent().HasTag(TagEnum.barracks) || target.GetTagComponent().HasTag(TagEnum.air_barracks) || target.GetTagComponent().HasTag(TagEnum.oil_barracks);
	}
}
