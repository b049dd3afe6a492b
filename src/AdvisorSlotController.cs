/*
 * Drives one advisor recommendation slot: it shows a single recommended building, unit or library
 * tech with its name, level, cost and build time, or a status message when there is nothing to
 * show. Init records the slot's library flag, category and status, rebinds the click handlers for
 * the given element, and then calls UpdateUI. UpdateUI fills the labels and icon from the element.
 * With a null element it hands off to ClearUI, which picks a message from the status and category
 * stored by Init. The cost and time helpers read live player, citizen and entity state, so the
 * text reflects the moment UpdateUI runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 3021

public class AdvisorSlotController : MonoBehaviour
{
	public UILabel buyButtonLabel;

	public UILabel buildingLabel;

	public UILabel levelLabel;

	public UILabel timeLabel;

	public UILabel noUpgradesLabel;

	public UISprite iconSprite;

	public tkUISprite iconSpriteTK;

	/// <summary>
	/// Tk sprites created by Util.SetUISprite for the current icon. The list lives across Init
	/// calls so that the next UpdateUI can destroy the previous icon's sprites before it builds new
	/// ones.
	/// </summary>
	private List<tkUISprite> iconSprites;

	/// <summary>
	/// Clone of iconSpriteTK that acts as the parent for the generated tk sprites. It is created
	/// once, on the first Init, and reused after that.
	/// </summary>
	private GameObject iconParent;

	public GameObject techContainer;

	public UISprite techIconSprite;

	public GameObject buyButton;

	private bool mIsLibraryTech;

	private EAdvisorCategory mCategory;

	private EAdvisorSlotStatus mStatus;

	public AdvisorSlotController()
	{
	}

	/// <summary>
	/// Can be called again on the same slot. Each call replaces the onClick handlers rather than
	/// adding to them, and overwrites the library flag, category and status that ClearUI reads.
	/// </summary>
	public void Init(bool bLibraryTech, EAdvisorSlotStatus status, EAdvisorCategory category, AdvisorElement element, Action<AdvisorElement> callback)
	{
		// Ignores its argument and passes the element captured from this Init call to the owner's
		// callback.
		Action<AdvisorElement> action = (AdvisorElement _) =>
		{
			callback(element);
		};
		// Opens the tech info window for the captured element. If no library entity exists, it
		// posts a global message instead.
		Action<GameObject> action1 = (GameObject gameObjectParams0) =>
		{
			if (element == null)
			{
				return;
			}
			EntityController oneSortOne = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
			if (oneSortOne != null)
			{
				// The tech config key is the first three underscore-separated parts of the ID. For
				// example, "x_y_z_3" looks up "x_y_z", which drops the level suffix that
				// GetLevelFromTechID reads. An ID with fewer than three parts throws here.
				string[] strArrays = element.m_stringID.Split(new char[] { '_' });
				TechConfig item = Main.gameConfig.techs[string.Format("{0}_{1}_{2}", strArrays[0], strArrays[1], strArrays[2])];
				WinMgr.GetInstance().ShowTechInfoWin(oneSortOne, item);
				return;
			}
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_requires_level"), 1));
		};
		if (this.iconSprites == null)
		{
			this.iconSprites = new List<tkUISprite>();
		}
		// Clones the tk icon under the same parent and at the same local position, so generated
		// sprites appear where the template sits.
		if (this.iconParent == null)
		{
			this.iconParent = NGUITools.AddChild(this.iconSpriteTK.transform.parent.gameObject, this.iconSpriteTK.gameObject);
			this.iconParent.transform.localPosition = this.iconSpriteTK.transform.localPosition;
		}
		this.mIsLibraryTech = bLibraryTech;
		this.mCategory = category;
		this.mStatus = status;
		// Hides every icon container first. Only the branch that matches the element's kind turns
		// one back on.
		this.iconSprite.gameObject.SetActive(false);
		this.iconParent.SetActive(false);
		this.techContainer.SetActive(false);
		UIEventListener.Get(this.buyButton).onClick = (GameObject go) => action(element);
		if (element != null)
		{
			// An element with an entity ID is a building or unit, and its icons open the entity
			// info window. An element with TagEnum.none is a tech, and it uses the tech container
			// instead.
			if (element.m_entityID != TagEnum.none)
			{
				this.iconSprite.gameObject.SetActive(true);
				UIEventListener.Get(this.iconSprite.gameObject).onClick = (GameObject gameObjectParams0) => this.ShowEntityInfo(element);
				UIEventListener.Get(this.iconSpriteTK.gameObject).onClick = (GameObject gameObjectParams0) => this.ShowEntityInfo(element);
				UIEventListener.Get(this.iconParent.gameObject).onClick = (GameObject gameObjectParams0) => this.ShowEntityInfo(element);
			}
			else
			{
				this.techContainer.SetActive(true);
				UIEventListener.Get(this.techContainer.gameObject).onClick = (GameObject go) => action1(null);
			}
		}
		this.UpdateUI(element);
	}

	private void ShowEntityInfo(AdvisorElement element)
	{
		if (element == null)
		{
			return;
		}
		WinMgr.GetInstance().ShowInfoWinSimple(element.m_entityID, element.m_level, null);
	}

	/// <summary>
	/// A null element means the category has nothing to recommend, so the slot falls back to
	/// ClearUI's status message.
	/// </summary>
	public void UpdateUI(AdvisorElement element)
	{
		if (element == null)
		{
			this.ClearUI();
			return;
		}
		this.noUpgradesLabel.gameObject.SetActive(false);
		this.buildingLabel.text = this.GetDisplayName(element);
		this.buildingLabel.gameObject.SetActive(true);
		// The level text has three forms. A tech shows the level parsed from its string ID. The
		// town hall shows the localized age name for key "age_" + level, for example "age_2".
		// Anything else shows the localized level prefix followed by the number.
		if (element.m_entityID == TagEnum.none)
		{
			int levelFromTechID = this.GetLevelFromTechID(element.m_stringID);
			this.levelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), levelFromTechID);
		}
		else if (element.m_entityID != TagEnum.town_hall)
		{
			this.levelLabel.text = string.Concat(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level"), " ", element.m_level.ToString());
		}
		else
		{
			this.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(string.Concat("age_", element.m_level));
		}
		this.buyButtonLabel.text = this.GetDisplayCost(element);
		this.timeLabel.text = this.GetDisplayTime(element);
		this.buyButton.SetActive(true);
		UIImageConfig uIImageConfig = null;
		string spriteName = this.GetSpriteName(element, out uIImageConfig);
		NGUITools.SetActive(this.iconParent, false);
		this.iconSpriteTK.gameObject.SetActive(false);
		// An entity without a UIImageConfig uses the plain sprite at 75% of its pixel-perfect
		// size. An entity with one is rebuilt from tk sprites scaled by its advisor scale.
		if (element.m_entityID != TagEnum.none)
		{
			if (uIImageConfig == null)
			{
				this.iconSprite.SetUISpriteNameUsingXmlId(spriteName, false);
				WinMgr.MakePixelPerfectTimesPercent(this.iconSprite, 0.75f);
				this.iconSprite.gameObject.SetActive(true);
				return;
			}
			// Destroys the sprites from the previous element before Util.SetUISprite adds new
			// ones, so icons don't pile up across refreshes.
			foreach (tkUISprite tkUISprite in this.iconSprites)
			{
				NGUITools.Destroy(tkUISprite.gameObject);
			}
			this.iconSprites.Clear();
			this.iconSprite.gameObject.SetActive(false);
			float advisorScale = TKUIScaleHelperConfig.GetAdvisorScale(element.m_entityID);
			Util.SetUISprite(element.m_entityID, element.m_level, this.iconSpriteTK, this.iconParent, this.iconSprites, uIImageConfig, advisorScale);
		}
		else
		{
			this.techIconSprite.SetUISpriteNameUsingXmlId(spriteName, false);
			WinMgr.MakePixelPerfectTimesPercent(this.techIconSprite, 0.75f);
			this.techIconSprite.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Picks the message from the status and library flag stored by Init. NeedAgeUp and
	/// FullyUpgraded show a message for both slot kinds. NeedLibrary shows one only for the tech
	/// slot. Normal, and NeedLibrary on a non-tech slot, leave the label hidden.
	/// </summary>
	public void ClearUI()
	{
		bool flag = false;
		EAdvisorSlotStatus eAdvisorSlotStatu = this.mStatus;
		if (eAdvisorSlotStatu != EAdvisorSlotStatus.NeedAgeUp)
		{
			if (eAdvisorSlotStatu != EAdvisorSlotStatus.FullyUpgraded)
			{
				if (eAdvisorSlotStatu == EAdvisorSlotStatus.NeedLibrary && this.mIsLibraryTech)
				{
					flag = true;
					this.noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_must_build");
				}
			}
			else if (!this.mIsLibraryTech)
			{
				flag = true;
				string advisorCategoryLocString = AdvisorModel.GetAdvisorCategoryLocString(this.mCategory);
				this.noUpgradesLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_finished_all_upgrades"), advisorCategoryLocString);
			}
			else
			{
				flag = true;
				this.noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_finished_all_upgrades");
			}
		}
		else if (!this.mIsLibraryTech)
		{
			flag = true;
			// Names the next age and clamps it to the last one. For example, a player already at
			// age NUM_AGES is told about age NUM_AGES rather than a nonexistent next age.
			int num = Mathf.Min(Main.GetInstance().pm.GetAge() + 1, GlobalVars.NUM_AGES);
			string ageName = Age.GetAgeName(num);
			string advisorCategoryLocString1 = AdvisorModel.GetAdvisorCategoryLocString(this.mCategory);
			this.noUpgradesLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("buildings_advisor_must_upgrade"), advisorCategoryLocString1, ageName);
		}
		else
		{
			flag = true;
			this.noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_must_upgrade");
		}
		// After the label is set, every element-specific widget is blanked or hidden, so nothing
		// is left over from an earlier element.
		this.noUpgradesLabel.gameObject.SetActive(flag);
		this.levelLabel.text = string.Empty;
		this.buyButtonLabel.text = string.Empty;
		this.timeLabel.text = string.Empty;
		this.buildingLabel.gameObject.SetActive(false);
		this.buyButton.SetActive(false);
		this.iconSprite.gameObject.SetActive(false);
		this.iconParent.SetActive(false);
		this.techIconSprite.gameObject.SetActive(false);
		this.iconSpriteTK.gameObject.SetActive(false);
	}

	/// <summary>
	/// Works out the time as follows. A tech uses its config time. A building in inventory stays at
	/// 0. A new build uses the entity config build time. An upgrade uses the upgrade time of the
	/// first placed entity one level below the target, or 0 if none is found.
	/// </summary>
	private string GetDisplayTime(AdvisorElement element)
	{
		double num = 0;
		if (element.m_entityID == TagEnum.none)
		{
			num = Main.gameConfig.techs[element.m_stringID].GetTime();
		}
		else if (!Util.IsBuildingInInventory(element.m_entityID))
		{
			if (!element.m_bIsUpgrade)
			{
				num = EntityConfig.Get(element.m_entityID).GetBuildTime();
			}
			else
			{
				foreach (EntityController entityController in Main.GetInstance().tagQuery.Get(element.m_entityID))
				{
					if (entityController.GetLevel() != element.m_level - 1)
					{
						continue;
					}
					num = entityController.GetUpgradeTime();
					break;
				}
			}
		}
		return string.Concat( new string[] { UIMarkup.timeIcon, string.Empty, UIMarkup.GetTimeString(num, false) });
	}

	/// <summary>
	/// Returns the inventory label for inventory items, and "free" when crown plus resource cost is
	/// 0, which leaves any citizen cost unshown. Otherwise it returns the cost followed by the
	/// citizen cost. An amount the player can't afford is prefixed with the error colour.
	/// </summary>
	private string GetDisplayCost(AdvisorElement element)
	{
		if (Util.IsBuildingInInventory(element.m_entityID))
		{
			return Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_button");
		}
		if (element.m_crownCost + element.m_resourceCost == 0)
		{
			return Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
		}
		string empty = string.Empty;
		if (element.m_citizenCost > 0)
		{
			if (AdvisorSlotController.DoesPlayerHaveEnoughCitizens(element.m_citizenCost))
			{
				empty = string.Concat(string.Empty, element.m_citizenCost, UIMarkup.buildersIcon);
			}
			else
			{
				empty = string.Concat(UIMarkup.errorColor, element.m_citizenCost, UIMarkup.buildersIcon);
			}
		}
		// Gem-priced elements show the crown cost with no affordability check. Every other
		// resource type shows the resource cost and is checked against the player's stat total.
		if (element.m_resourceCostType != TagEnum.GEMS)
		{
			string str = string.Concat( new object[] { NumericFormatter.ToDelimitedString(element.m_resourceCost), string.Empty, UIMarkup.GetResourceTextIcon(element.m_resourceCostType), " ", empty });
			if (AdvisorSlotController.DoesPlayerHaveEnoughResources(element.m_resourceCost, element.m_resourceCostType))
			{
				str = string.Concat( new object[] { NumericFormatter.ToDelimitedString(element.m_resourceCost), string.Empty, UIMarkup.GetResourceTextIcon(element.m_resourceCostType), " ", empty });
			}
			else
			{
				str = string.Concat( new object[] { UIMarkup.errorColor, NumericFormatter.ToDelimitedString(element.m_resourceCost), string.Empty, UIMarkup.GetResourceTextIcon(element.m_resourceCostType), UIMarkup.endMarkup, " ", empty });
			}
			return str;
		}
		return string.Concat(new string[] { NumericFormatter.ToDelimitedString(element.m_crownCost), string.Empty, UIMarkup.GetResourceTextIcon(element.m_resourceCostType), " ", empty });
	}

	private string GetDisplayName(AdvisorElement element)
	{
		if (element.m_entityID == TagEnum.none)
		{
			return TechConfig.Get(element.m_stringID).GetDisplayName();
		}
		string stringFromTag = Tag.GetStringFromTag(element.m_entityID);
		if (!Util.IsLibraryTech(stringFromTag))
		{
			// Entity display names are indexed by level minus one, clamped at 0. For example,
			// level 1 and level 0 both read index 0, and level 4 reads index 3.
			int num = Mathf.Max(0, element.m_level - 1);
			return EntityConfig.Get(element.m_entityID).GetDisplayName(num);
		}
		return TechConfig.Get(stringFromTag).GetDisplayName();
	}

	/// <summary>
	/// Sets imageConfig only on the entity path. Library techs always come back with a null
	/// imageConfig and use their tech name as the sprite ID.
	/// </summary>
	private string GetSpriteName(AdvisorElement element, out UIImageConfig imageConfig)
	{
		string stringFromTag;
		imageConfig = null;
		if (element.m_entityID == TagEnum.none && Util.IsLibraryTech(element.m_stringID))
		{
			return TechConfig.Get(element.m_stringID).GetName();
		}
		stringFromTag = Tag.GetStringFromTag(element.m_entityID);
		imageConfig = UIImageConfig.Get(stringFromTag);
		return stringFromTag;
	}

	/// <summary>
	/// Reads the level from the fourth underscore-separated part of the ID. For example, "x_y_z_3"
	/// gives 3 and "x_y_z" gives the default of 1. A fourth part that is not a number is logged and
	/// also gives 1.
	/// </summary>
	private int GetLevelFromTechID(string techID)
	{
		int num;
		int num1 = 1;
		try
		{
			string[] strArrays = techID.Split(new char[] { '_' });
			num = strArrays.Length;
			if (num == 4)
			{
				num1 = Int32.Parse(strArrays[3]);
			}
		}
		catch (Exception exception)
		{
			DBG.Log(string.Concat("[Advisor slot ailed to parse tech id] - ", exception.Message), DBG.LogSeverity.ERROR);
		}
		return num1;
	}

	/// <summary>
	/// A resource type of TagEnum.none never counts as affordable.
	/// </summary>
	private static bool DoesPlayerHaveEnoughResources(int resourceCost, TagEnum resourceType)
	{
		if (resourceType != TagEnum.none && Main.GetInstance().pm.GetTotalStat(resourceType) >= resourceCost)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A citizen cost of 0 is always affordable and a negative one never is. A positive cost is
	/// compared with the citizens currently available.
	/// </summary>
	private static bool DoesPlayerHaveEnoughCitizens(int citizenCost)
	{
		if (citizenCost <= 0)
		{
			if (citizenCost == 0)
			{
				return true;
			}
		}
		else if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= citizenCost)
		{
			return true;
		}
		return false;
	}
}
