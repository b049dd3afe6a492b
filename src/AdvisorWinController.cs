/*
 * Runs the advisor window: a grid holding one AdvisorSlotController each for Economy, Defenses,
 * Army and Techs. Init clones the slot template four times and keys the clones by category. When
 * the window is enabled, it registers itself with WinMgr, initializes or refreshes the advisor
 * model, and then resolves each category's top element into its slot. ResolveLatestItem and
 * FindLatestItemAvailable turn a missing recommendation into a NeedLibrary, FullyUpgraded or
 * NeedAgeUp status. OnBuyButton is passed to every slot as its callback and sends the player to
 * the market, upgrade or library window. Dump writes the model's lists to a debug text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
#pragma warning disable 3021

public class AdvisorWinController : MonoBehaviour
{
	public UILabel recommendedUpgradesLabel;

	public GameObject m_grid;

	public GameObject m_advisorSlot;

	/// <summary>
	/// Filled by Init and indexed by UpdateAdvisoryGrid, so Init must run before the window is
	/// first enabled.
	/// </summary>
	private Dictionary<EAdvisorCategory, GameObject> m_slots;

	public AdvisorWinController()
	{
	}

	/// <summary>
	/// Passes a null element so the slot shows the message for the given status.
	/// </summary>
	private void ClearUIAdvisorElement(EAdvisorCategory category, EAdvisorSlotStatus status)
	{
		this.UpdateAdvisoryGrid(category, status, null);
	}

	/// <summary>
	/// The first list overwrites the file and the rest append to it, so each dump holds Economy,
	/// Army, Defenses and Techs from this call only.
	/// </summary>
	public void Dump()
	{
		if (!GlobalVars.AdvisorEnabled || !Main.GetInstance().advisorModel.DidInitialize)
		{
			return;
		}
		AdvisorModel advisorModel = Main.GetInstance().advisorModel;
		AdvisorWinController.DumpList(advisorModel.m_elements[EAdvisorCategory.Economy], AdvisorModel.StringEconomy, false);
		AdvisorWinController.DumpList(advisorModel.m_elements[EAdvisorCategory.Army], AdvisorModel.StringArmy, true);
		AdvisorWinController.DumpList(advisorModel.m_elements[EAdvisorCategory.Defenses], AdvisorModel.StringDefenses, true);
		AdvisorWinController.DumpList(advisorModel.m_elements[EAdvisorCategory.Techs], AdvisorModel.StringTechs, true);
	}

	private static void DumpList(List<AdvisorElement> singleCategory, string category, bool append = false)
	{
		// Writes one line per element: the entity ID, or the string ID for techs, followed by
		// level and crown cost. The file is saved under Unity's persistent data path.
		string str = string.Format("<{0}>\n", category);
		foreach (AdvisorElement advisorElement in singleCategory)
		{
			string empty = advisorElement.m_stringID;
			if (advisorElement.m_entityID != TagEnum.none)
			{
				empty = advisorElement.m_entityID.ToString();
			}
			str = string.Concat( new object[] { str, string.Format("entity[{0}] level[{1}] cost[{2}]\n", empty, advisorElement.m_level, advisorElement.m_crownCost) });
		}
		str = string.Concat(str, "\n");
		string persistentDataPath = UnityEngine.Application.persistentDataPath;
		persistentDataPath = string.Concat(persistentDataPath, "/debugDumpAdvisor.txt");
		if (!append)
		{
			File.WriteAllText(persistentDataPath, str);
		}
		else
		{
			File.AppendAllText(persistentDataPath, str);
		}
		UnityEngine.Debug.LogWarning(string.Concat("Dump'd advisor to: ", persistentDataPath));
	}

	/// <summary>
	/// When the model has no element for the category, the status depends on the player's age. At
	/// age NUM_AGES or above the slot is FullyUpgraded. Below that the player must age up first.
	/// </summary>
	private void FindLatestItemAvailable(EAdvisorCategory category, List<AdvisorElement> elements, EntityController library)
	{
		AdvisorElement advisorElement = Main.GetInstance().advisorModel.FindLatestItemAvailable(category, library);
		if (advisorElement != null)
		{
			this.SetUIAdvisorElement(category, advisorElement);
			return;
		}
		if (Main.GetInstance().pm.GetAge() >= GlobalVars.NUM_AGES)
		{
			this.ClearUIAdvisorElement(category, EAdvisorSlotStatus.FullyUpgraded);
			return;
		}
		this.ClearUIAdvisorElement(category, EAdvisorSlotStatus.NeedAgeUp);
	}

	public void Init()
	{
		if (!GlobalVars.AdvisorEnabled)
		{
			return;
		}
		this.recommendedUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_recommended_upgrades");
		this.m_slots = new Dictionary<EAdvisorCategory, GameObject>();
		this.m_slots = new Dictionary<EAdvisorCategory, GameObject>();
		// The template is deactivated so that only the four clones are visible in the grid.
		NGUITools.SetActive(this.m_advisorSlot, false);
		GameObject gameObject = NGUITools.AddChild(this.m_grid, this.m_advisorSlot);
		gameObject.name = "economy";
		// Each slot starts with a null element and Normal status, so ClearUI shows it blank with
		// no message until UpdateUI fills it. Only the Techs slot is flagged as the library tech
		// slot.
		gameObject.GetComponent<AdvisorSlotController>().Init(false, EAdvisorSlotStatus.Normal, EAdvisorCategory.Economy, null, null);
		NGUITools.SetActive(gameObject, true);
		this.m_slots[EAdvisorCategory.Economy] = gameObject;
		GameObject gameObject1 = NGUITools.AddChild(this.m_grid, this.m_advisorSlot);
		gameObject1.name = "defense";
		gameObject1.GetComponent<AdvisorSlotController>().Init(false, EAdvisorSlotStatus.Normal, EAdvisorCategory.Defenses, null, null);
		NGUITools.SetActive(gameObject1, true);
		this.m_slots[EAdvisorCategory.Defenses] = gameObject1;
		GameObject gameObject2 = NGUITools.AddChild(this.m_grid, this.m_advisorSlot);
		gameObject2.name = "army";
		gameObject2.GetComponent<AdvisorSlotController>().Init(false, EAdvisorSlotStatus.Normal, EAdvisorCategory.Army, null, null);
		NGUITools.SetActive(gameObject2, true);
		this.m_slots[EAdvisorCategory.Army] = gameObject2;
		GameObject gameObject3 = NGUITools.AddChild(this.m_grid, this.m_advisorSlot);
		gameObject3.name = "tech";
		gameObject3.GetComponent<AdvisorSlotController>().Init(true, EAdvisorSlotStatus.Normal, EAdvisorCategory.Techs, null, null);
		NGUITools.SetActive(gameObject3, true);
		this.m_slots[EAdvisorCategory.Techs] = gameObject3;
	}

	private void OnDisable()
	{
		if (!GlobalVars.AdvisorEnabled)
		{
			return;
		}
		// Clears the model's temporary entity cache and takes the window off WinMgr's open-window
		// list.
		Main.GetInstance().advisorModel.ClearTempEntityCache();
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
	}

	private void OnEnable()
	{
		if (!GlobalVars.AdvisorEnabled)
		{
			return;
		}
		Action action = () =>
		{
			WinMgr.GetInstance().HideAdvisor();
		};
		// Registers the window with a close action that hides the advisor.
		WinMgr.GetInstance().AddOpenedWindowWithAction(base.gameObject, action);
		// The model is initialized on the first open and updated on later ones. This has to happen
		// before UpdateUI reads m_elements.
		if (!Main.GetInstance().advisorModel.DidInitialize)
		{
			Main.GetInstance().advisorModel.Init();
		}
		else
		{
			Main.GetInstance().advisorModel.Update();
		}
		this.UpdateUI();
	}

	/// <summary>
	/// Handles a slot's buy button. Items the model reports as off-market focus the existing entity
	/// and open its upgrade window. Other items route by category. The advisor is hidden at the end
	/// in every case, even when no window opened.
	/// </summary>
	public void OnBuyButton(AdvisorElement element)
	{
		if (!GlobalVars.AdvisorEnabled)
		{
			return;
		}
		// Sends the string ID to analytics, or the entity ID name when the string ID is empty.
		string str = (!string.IsNullOrEmpty(element.m_stringID) ? element.m_stringID : element.m_entityID.ToString());
		Analytics.GetEvent<PopupEvent>(base.gameObject).Click(str);
		if (AdvisorModel.IsItemOffMarket(element.m_entityID))
		{
			EntityController one = Main.GetInstance().tagQuery.GetOne(element.m_entityID);
			EntityController entityController = one;
			if (one != null)
			{
				Util.LookAt(entityController);
				WinMgr.GetInstance().ShowUpgradeWin(entityController, false);
			}
		}
		else
		{
			switch (element.m_category)
			{
				case EAdvisorCategory.Economy:
				{
					if (element.m_entityID != TagEnum.town_hall)
					{
						if (!element.m_bIsUpgrade)
						{
							WinMgr.GetInstance().ShowMarketCategory("economy");
							break;
						}
						else
						{
							// Finds the first placed entity that is not upgrading and sits one
							// level below the target. For example, a target of level 3 picks an
							// entity at level 2. If no entity matches, nothing opens.
							foreach (EntityController entityController1 in Main.GetInstance().tagQuery.Get(element.m_entityID))
							{
								if (entityController1.IsUpgrading() || entityController1.GetLevel() + 1 != element.m_level)
								{
									continue;
								}
								WinMgr.GetInstance().ShowUpgradeWin(entityController1, false);
								Util.LookAt(entityController1);
								break;
							}
							break;
						}
					}
					else
					{
						EntityController one1 = Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
						if (one1 != null && !one1.IsUpgrading())
						{
							WinMgr.GetInstance().ShowUpgradeWin(one1, false);
							break;
						}
						else
						{
							break;
						}
					}
				}
				case EAdvisorCategory.Army:
				{
					if (!element.m_bIsUpgrade)
					{
						WinMgr.GetInstance().ShowMarketCategory("army");
						break;
					}
					else
					{
						foreach (EntityController entityController2 in Main.GetInstance().tagQuery.Get(element.m_entityID))
						{
							if (entityController2.IsUpgrading() || entityController2.GetLevel() + 1 != element.m_level)
							{
								continue;
							}
							WinMgr.GetInstance().ShowUpgradeWin(entityController2, false);
							Util.LookAt(entityController2);
							break;
						}
						break;
					}
				}
				case EAdvisorCategory.Defenses:
				{
					if (!element.m_bIsUpgrade)
					{
						WinMgr.GetInstance().ShowMarketCategory("defenses");
						break;
					}
					else
					{
						foreach (EntityController entityController3 in Main.GetInstance().tagQuery.Get(element.m_entityID))
						{
							// For defenses, the entity ID is also compared with the element's ID.
							if (entityController3.IsUpgrading() || entityController3.GetLevel() + 1 != element.m_level || entityController3.entityId != element.m_entityID)
							{
								continue;
							}
							WinMgr.GetInstance().ShowUpgradeWin(entityController3, false);
							Util.LookAt(entityController3);
							break;
						}
						break;
					}
				}
				case EAdvisorCategory.Techs:
				{
					// Tech purchases open the library window only when a library exists, is above
					// level 0 and is not upgrading. With no library at all, the economy market
					// opens instead.
					EntityController one2 = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
					if (one2 != null)
					{
						if (one2.GetLevel() > 0 && !one2.IsUpgrading())
						{
							TechConfig item = TechConfig.Get(element.m_stringID);
							WinMgr.GetInstance().ShowLibraryWin(one2, item);
							Util.LookAt(one2);
						}
					}
					else
					{
						WinMgr.GetInstance().ShowMarketCategory("economy");
					}
					break;
				}
			}
		}
		WinMgr.GetInstance().HideAdvisor();
	}

	private void ResolveLatestItem(EAdvisorCategory category, List<AdvisorElement> elements, EntityController library)
	{
		// The Techs category depends on the library. Without one, the slot shows NeedLibrary and
		// the model is not asked for a recommendation.
		if (category != EAdvisorCategory.Techs || library != null)
		{
			this.FindLatestItemAvailable(category, elements, library);
		}
		else
		{
			this.ClearUIAdvisorElement(category, EAdvisorSlotStatus.NeedLibrary);
			return;
		}
	}

	private void SetUIAdvisorElement(EAdvisorCategory category, AdvisorElement element)
	{
		this.UpdateAdvisoryGrid(category, EAdvisorSlotStatus.Normal, element);
	}

	private void UpdateAdvisoryGrid(EAdvisorCategory category, EAdvisorSlotStatus status, AdvisorElement advisorElement)
	{
		GameObject item = this.m_slots[category];
		// The slot object is renamed to the element's entity ID, or to an empty string when there
		// is no element.
		item.name = string.Empty;
		if (advisorElement != null)
		{
			item.name = advisorElement.m_entityID.ToString();
		}
		bool flag = false;
		if (category == EAdvisorCategory.Techs)
		{
			flag = true;
		}
		// Sets the library flag only for the Techs category. OnBuyButton is wired in as the
		// callback for the slot's buy button.
		item.GetComponent<AdvisorSlotController>().Init(flag, status, category, advisorElement, new Action<AdvisorElement>(this.OnBuyButton));
		NGUITools.SetActive(item, true);
	}

	private void UpdateUI()
	{
		// Looks up the library once per refresh and passes it to every category.
		EntityController entityController = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
		foreach (KeyValuePair<EAdvisorCategory, List<AdvisorElement>> keyValuePair in Main.GetInstance().advisorModel.m_elements._foreach())
		{
			this.ResolveLatestItem(keyValuePair.Key, keyValuePair.Value, entityController);
		}
	}
}
