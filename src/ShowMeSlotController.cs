/*
 * Fills one slot of a "show me" style window with a single item: a building tag, an advisor
 * suggestion (a building or a library tech), or a speedable target with a running timer. Each of
 * InitShowMe, InitAdvisor and InitSpeedUp clears the previous state with Reset, stores its source
 * object and calls Init. Init works out from the tag whether an upgradable building, an inventory
 * claim or a store purchase applies, wires the click handlers, fills the title, level and time
 * labels, and ends with UpdateUI. UpdateUI and UpdateLabels choose the icon and cost text by
 * testing the source fields in a fixed priority order, and FixedUpdate keeps a speedable countdown
 * live. The buy button sends advisor slots to OnBuyButton and all other slots to DoUpgrade, which
 * opens the speed-up, upgrade, inventory or market window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class ShowMeSlotController : MonoBehaviour 
{
	public UISprite iconSprite;
	public tkUISprite iconSpriteTK;
	public UITexture iconTexture;
	/// <summary>
	/// Extra sprite objects that Util.SetUISprite builds under iconParent; the advisor path in
	/// UpdateUI destroys them and clears this list before it builds new ones.
	/// </summary>
	private List<tkUISprite> iconSprites;

	/// <summary>
	/// Clone of iconSpriteTK, created once in Init with its atlas removed, so it draws nothing
	/// itself and only acts as the parent handed to Util.SetUISprite.
	/// </summary>
	private GameObject iconParent;

	public GameObject libraryContainer;
	public UISprite libraryTechSprite;

	public GameObject universityContainer;

	public GameObject artifactStarsContainer;
	public GameObject[] artifactStars;

	public UILabel titleLabel;
	public UILabel levelLabel;
	public UILabel timeLabel;
	public UILabel oldTimeLabel;
	public UILabel noUpgradesLabel;

	public GameObject buyButton;
	public UILabel buyButtonLabel;
	public GameObject strikethroughCostContainer;
	public UILabel strikethroughCostLabel;
	public GameObject strikethroughCitizenContainer;
	public UILabel strikethroughCitizenLabel;
	public GameObject discountBacking;

	public GameObject loadingWin;
	public Animation speedUpAnim;

	private const string SPEED_UP_ANIM = "SpeedUpSlotAnim";
	
	/// <summary>
	/// Building chosen by CheckBuildingAvailability: an entity of m_tag that is not at max
	/// upgrades, not upgrading, and whose next level matches the slot's target level. It is null
	/// when no entity qualifies.
	/// </summary>
	private EntityController m_ec;
	private TagEnum m_tag;
	/// <summary>
	/// Set only from a ShowMeItem; when true, costs and resource types come from the second cost
	/// entry instead of the first.
	/// </summary>
	private bool m_useAlternateResource;

	/// <summary>
	/// These two flags are written only by CheckBuildingAvailability, and only when m_tag is a
	/// building tag. For other tags they keep whatever values they held before.
	/// </summary>
	private bool m_claimFromInventory;
	private bool m_buyFromStore;

	/// <summary>
	/// Library tech id taken from the advisor's string id. Util.GetLibraryTechWithoutLevel turns it
	/// into the key used for tech configs and sprite names.
	/// </summary>
	private string m_tech;

	/// <summary>
	/// After Reset and one Init* call, at most one of these three source fields is set. The many
	/// if/else chains below test them in different orders, so the first non-null one wins in each
	/// chain.
	/// </summary>
	private ShowMeItem m_showMeItem;
	private AdvisorElement m_advisorElement;
	private SpeedableTarget m_speedableItem;

	public void Init()
	{
		// Hides every icon variant first, so only the one that UpdateUI turns back on is visible.
		ClearUI();
        // An advisor element whose entity id casts to zero means there is nothing to suggest. The
        // slot shows the explanation text and returns before any building lookup, handler wiring
        // or UpdateUI call.
        if (m_advisorElement != null && (int)m_advisorElement.m_entityID == 0)
        {
            //nothing to advise
            titleLabel.gameObject.SetActive(false);
            timeLabel.gameObject.SetActive(false);
            levelLabel.gameObject.SetActive(false);
            buyButton.SetActive(false);
            SetBadAdvisorUI();
            return;
        }
        // Must run before GetTime, UpdateLabels and UpdateUI, because they read m_ec,
        // m_claimFromInventory and m_buyFromStore.
        CheckBuildingAvailability();

		if (iconSprites == null)
		{
			iconSprites = new List<tkUISprite>();
		}
		
        if (iconParent == null)
        {
            // The clone is added under the same parent at the same local position as iconSpriteTK,
            // so layered sprites built into it line up with the single-sprite icon.
            iconParent = NGUITools.AddChild(iconSpriteTK.transform.parent.gameObject, iconSpriteTK.gameObject);
			iconParent.transform.localPosition = iconSpriteTK.transform.localPosition;
			tkUISprite sprite = iconParent.GetComponent<tkUISprite>();
			sprite.atlas = null;
			sprite.UnlinkAtlas();
        }
        
		if (iconParent != null)
        {
			// Starts hidden on every Init; later sprite setup decides whether it is shown again.
			iconParent.SetActive(false);
        }

		//Reset the UIButtonScale (it gets disabled for speedable items)
		iconSprite.GetComponent<UIButtonScale>().enabled = true;
		iconSpriteTK.GetComponent<UIButtonScale>().enabled = true;
		libraryContainer.GetComponent<UIButtonScale>().enabled = true;
		iconParent.GetComponent<UIButtonScale>().enabled = true;

		// Set click action
		Action ClickAction = delegate {
			//Clicked this icon, log analytics
			DBG.AddEventHistory("advisor_discount_speed_up_win_click: " + GetDisplayName());
		};

		// Decides where the click is attached: the library container for techs, or the three icon
		// objects for everything else.
		bool isTech = false;

		// If it's a speedable, just turn off all animations
		if (m_speedableItem != null)
		{
			// Speedable slots get no info-window handler, so a click only logs the event; the
			// scale effect is switched off on all four icon objects.
			isTech = m_speedableItem.IsTech();
			iconSprite.GetComponent<UIButtonScale>().enabled = false;
			iconSpriteTK.GetComponent<UIButtonScale>().enabled = false;
			libraryContainer.GetComponent<UIButtonScale>().enabled = false;
			iconParent.GetComponent<UIButtonScale>().enabled = false;
		}
		else if (m_advisorElement != null)
		{
			// A real entity id opens the entity info window. Otherwise the advisor suggestion is
			// treated as a library tech.
			if (m_advisorElement.m_entityID != TagEnum.none && (int)m_advisorElement.m_entityID != 0)
			{
                // Set entity tag info win click actions
				ClickAction += delegate {
                    WinMgr.GetInstance().ShowInfoWinSimple(m_advisorElement.m_entityID, GetLevel(), null);
				};
            }
            else
            {
                isTech		 = true;

                // Set tech info win click actions
				EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);

				if (library != null)
				{
					// The tech config is looked up now, during Init, and captured by the closure.
					// Later clicks reuse this config and do not look it up again.
					string libraryTechWithoutLevel = Util.GetLibraryTechWithoutLevel(m_tech);
					TechConfig techConfig = Main.gameConfig.techs[libraryTechWithoutLevel];
					ClickAction += delegate {
						WinMgr.GetInstance().ShowTechInfoWin(library, techConfig);
					};

				}
				else
				{
					// Without a library no tech handler is added, so clicks only log the event,
					// and the level-requirement message is posted as soon as the slot is
					// initialised.
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_requires_level"), (int) 1));
				}
			}
		}else if(m_showMeItem != null)
		{
			//Set entity tag info win click actions
			ClickAction += delegate {
                WinMgr.GetInstance().ShowInfoWinSimple(m_tag, GetLevel(), null);
			};
		}

		// onClick is assigned with =, so each Init replaces the previous handler instead of
		// stacking another one on top of it.
		if (isTech)
		{
			UIEventListener.Get(libraryContainer.gameObject).onClick = 
                (GameObject go) => {
                    ClickAction();
                };
		}
		else
		{
			//Set the event listners on the icons
			UIEventListener.Get(iconSprite.gameObject).onClick = (GameObject go) => {
                ClickAction();
			};

			UIEventListener.Get(iconSpriteTK.gameObject).onClick = (GameObject go) => {
                ClickAction();
			};

            UIEventListener.Get(iconParent.gameObject).onClick = (GameObject go) => {
                ClickAction();
            };
		}

		//Set title
		titleLabel.gameObject.SetActive(true);
		timeLabel.gameObject.SetActive(true);
		levelLabel.gameObject.SetActive(true);
		buyButton.SetActive(true);
		titleLabel.text = GetDisplayName();
		
		// A level of 0 hides the level label. Techs use the library title format and buildings use
		// the "level" prefix followed by the number.
		int level = GetLevel();
		
        //Set Level
        if (level > 0)
        {
            //Show Level
            if (!String.IsNullOrEmpty(m_tech) || (m_speedableItem != null && m_speedableItem.IsTech()))
            {
                //Technology level indication
                levelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), level);
                levelLabel.gameObject.SetActive(true);
            }
            else
            {
                //building level indication
                levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + level;
                levelLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            //hide Level
            levelLabel.gameObject.SetActive(false);
        }

		//Set Time
		timeLabel.text = UIMarkup.timeIcon + UIMarkup.GetTimeString(GetTime());
		// Only speedable items report citizens, so the builders icon and count are appended only
		// for them, for example " [builders] 2".
		int numCitizens = GetNumCitizens();

		if (numCitizens > 0)
		{
			timeLabel.text += string.Format(" {0} {1}", UIMarkup.buildersIcon, numCitizens);
		}

		//Add handler for the buy button
		UIEventListener.Get(buyButton).onClick = (GameObject go) => {
            if (m_advisorElement != null)
            {
                OnBuyButton();
            }
            else
            {
                DoUpgrade();
            }
		};

		// Runs last, because it depends on the source fields and on the flags set by
		// CheckBuildingAvailability above.
		UpdateUI();
	}

    /// <summary>
    /// Does not touch iconParent, loadingWin or the text labels; Init and UpdateUI handle those.
    /// </summary>
    public void ClearUI()
    {
		iconSprite.gameObject.SetActive(false);
        iconSpriteTK.gameObject.SetActive(false);
        libraryContainer.SetActive(false);
		artifactStarsContainer.SetActive(false);
		iconTexture.gameObject.SetActive(false);
        noUpgradesLabel.gameObject.SetActive(false);
    }

	/// <summary>
	/// On every physics step for a speedable slot, the target recomputes its time and the countdown
	/// label is rebuilt. While the time left stays at or below zero, showMeWin.UpdateSpeedUp(true,
	/// true) is called again on each step.
	/// </summary>
	public void FixedUpdate()
	{
		if (m_speedableItem != null)
		{
			m_speedableItem.SetTime();
			timeLabel.text = UIMarkup.timeIcon + UIMarkup.GetTimeString(m_speedableItem.GetTimeLeft());
			int numCitizens = GetNumCitizens();

			if (numCitizens > 0)
			{
				timeLabel.text += string.Format(" {0} {1}", UIMarkup.buildersIcon, numCitizens);
			}

			if (m_speedableItem.GetTimeLeft() <= 0)
			{
				WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
			}
		}
	}

	public void Reset()
	{
		// Clears every source field before a new Init* call, so stale values from the previous
		// item do not leak into the priority chains.
		m_ec = null;
		m_tag = TagEnum.NULL;
		m_showMeItem = null;
		m_advisorElement = null;
		m_speedableItem = null;
		m_tech = null;
		m_useAlternateResource = false;
	}

	public void InitShowMe(ShowMeItem item)
	{
		Reset();
		
		m_showMeItem = item;
		// Only the show-me path can select the alternate resource; advisor and speed-up slots
		// always use the primary cost.
		m_useAlternateResource = m_showMeItem.useAlternateResource;

		m_tag = m_showMeItem.tag;

		Init();
	}

	public void InitAdvisor(AdvisorElement element)
	{
		Reset();

		m_advisorElement = element;
		// Both the entity tag and the tech string are copied; Init and UpdateUI use whether the
		// entity id is none or zero to decide between the building and tech paths.
		m_tag = m_advisorElement.m_entityID;
		m_tech = m_advisorElement.m_stringID;

		Init();
	}

	public void InitSpeedUp(SpeedableTarget speedableItem)
	{
		Reset();

		// m_tag stays at the value Reset gave it, so icon and time data come from the speedable
		// target itself.
		m_speedableItem = speedableItem;
		
		Init();
	}

	public void UpdateUI()
	{
		UpdateLabels();

		// The icon config and scale are looked up for m_tag first; the speedable-entity branch
		// replaces the config with one for the entity's own id.
		UIImageConfig showMeIconConfig = UIImageConfig.Get(m_tag);
		float scale = TKUIScaleHelperConfig.GetShowMeScale(m_tag);

		// For speedables the icon is chosen by kind: tech goes to the library container, artifact
		// to SetArtifactUI, a non-wonder entity to layered sprites, and anything else to a single
		// sprite by xml id.
		if (m_speedableItem != null)
		{
			if (m_speedableItem.IsTech())
			{
				libraryContainer.SetActive(true);
				libraryTechSprite.SetUISpriteNameUsingXmlId(m_speedableItem.GetSpriteId());
            }
			else if (m_speedableItem.IsArtifact())
			{
				SetArtifactUI();
			}
            else if (m_speedableItem.IsEntity() && !m_speedableItem.ec.IsWonder())
            {
                showMeIconConfig = UIImageConfig.Get(m_speedableItem.ec.entityId);
                Util.SetUISprite(m_speedableItem.ec, iconSpriteTK, iconParent, iconSprites, showMeIconConfig, scale: scale, playAnimation: false);
            }
			else
			{
				iconSpriteTK.gameObject.SetActive(true);
				iconSpriteTK.SetUISpriteNameUsingXmlId(m_speedableItem.GetSpriteId());
				WinMgr.MakePixelPerfectTimesPercent(iconSpriteTK, scale);
			}

			// The loading overlay follows the in-flight state. When a request starts, the overlay
			// shows with the time captured at that moment. When the request ends, the overlay
			// hides and the speed-up animation is sampled at frame 0 and played from its start.
			if (loadingWin.activeSelf && !m_speedableItem.IsSpeedUpInFlight())
			{
				loadingWin.SetActive(false);
				speedUpAnim.clip.SampleAnimation(speedUpAnim.gameObject,0);
				speedUpAnim.Sample();
				speedUpAnim.Play();
			}else if (!loadingWin.activeSelf && m_speedableItem.IsSpeedUpInFlight())
			{
				oldTimeLabel.text = UIMarkup.timeIcon + UIMarkup.GetTimeString(m_speedableItem.GetTimeLeft());
				loadingWin.SetActive(true);
			}
		}
		else
		{
			loadingWin.SetActive(false);
		}

		// This chain runs after the speedable block. A found building comes first, then an
		// inventory claim, then a plain tag, then a tech.
		if (m_ec != null)
		{
			Util.SetUISprite(m_ec, iconSpriteTK, iconParent, iconSprites, showMeIconConfig, scale: scale, playAnimation: false);
		}
		else if (m_claimFromInventory)
		{
			Util.SetUISprite(m_tag, GetLevel(), iconSpriteTK, iconParent, iconSprites, showMeIconConfig, scale);
		}
		else if (m_tag != TagEnum.none && (int)m_tag != 0)
		{
			if (m_advisorElement != null && showMeIconConfig != null)
			{
				// Advisor icons are rebuilt from scratch each time. Destroying the old layered
				// sprites first keeps repeated UpdateUI calls from piling up copies.
				foreach (tkUISprite sprite in iconSprites)
				{
					NGUITools.Destroy(sprite.gameObject);
				}

				iconSprites.Clear();
				iconSprite.gameObject.SetActive(false);

				Util.SetUISprite(m_advisorElement.m_entityID, m_advisorElement.m_level, iconSpriteTK, iconParent, iconSprites, showMeIconConfig, scale);
			}
			else
			{
				// Without layered-sprite config the icon falls back to one sprite named after the
				// tag string.
				iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(m_tag));
				WinMgr.MakePixelPerfectTimesPercent(iconSprite, scale);
				iconSprite.gameObject.SetActive(true);
			}
		}
		else if (!String.IsNullOrEmpty(m_tech))
		{
			libraryContainer.SetActive(true);
			// The tech sprite name is the tech id with its level part removed, the same key used
			// for the tech config lookup.
			string libraryTechWithoutLevel = Util.GetLibraryTechWithoutLevel(m_tech);
			libraryTechSprite.SetUISpriteNameUsingXmlId(libraryTechWithoutLevel);
		}
	}

	private void SetArtifactUI()
	{
		Artifact artifact = m_speedableItem.artifact;
		// Non-legendary artifacts use the shader texture when artifact shaders are enabled.
		// Legendary ones, or any artifact with shaders off, use a sprite at a fixed 1.2 scale.
		if (GlobalVars.UseArtifactShaders && artifact.category != ArtifactCategory.LEGENDARY)
		{
			iconSpriteTK.gameObject.SetActive(false);
			iconTexture.gameObject.SetActive(true);

			Util.SetArtifactTexture(iconTexture, artifact);
		}
		else
		{
			iconSprite.gameObject.SetActive(true);
			iconTexture.gameObject.SetActive(false);

			iconSprite.SetUISpriteNameUsingXmlId(artifact.spriteName);
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.2f);
		}

		artifactStarsContainer.SetActive(true);

		// Turns on the first quality-count stars and hides the rest. For example, a quality that
		// casts to 3 with five star objects shows indices 0 to 2 and hides 3 and 4; extra quality
		// beyond the array length is ignored.
		for (int i = 0; i < artifactStars.Length; i++)
		{
			if (i < (int)artifact.quality)
			{
				artifactStars[i].SetActive(true);
			}
			else
			{
				artifactStars[i].SetActive(false);
			}
		}
	}

	private string GetDisplayName()
	{
		// Returns an empty string when no source is set.
		string displayName = string.Empty;
		if (m_showMeItem != null)
		{
			displayName = m_showMeItem.GetDisplayName();
		}
		else if (m_advisorElement != null)
		{
			displayName = m_advisorElement.GetDisplayName();
		}
		else if (m_speedableItem != null)
		{
			displayName = m_speedableItem.GetDisplayName();
		}

		return displayName;
	}

	private int GetNumCitizens()
	{
		int numCitizens = 0;

        if (m_speedableItem != null)
		{
			// Non-speedable slots report 0, so callers append no builder count for them.
			numCitizens = m_speedableItem.GetCitizenCost();
		}

		return numCitizens;
	}

	private bool AreCitizensDiscounted()
	{
		if (m_speedableItem != null)
		{
			int original = m_speedableItem.GetCitizenCostOriginal();
			int actual = m_speedableItem.GetCitizenCost();

			// True only when the current citizen cost is below the original, for example 2 against
			// 3.
			return actual < original;
		}
		return false;
	}

	private int GetLevel()
	{
		// The level follows the same source priority as GetDisplayName and defaults to 0 when no
		// source is set.
		int level = 0;
		if (m_showMeItem != null)
		{
			level = m_showMeItem.curLevel;
		}
		else if (m_advisorElement != null)
		{
			level = m_advisorElement.m_level;
		}
		else if (m_speedableItem != null)
		{
			level = m_speedableItem.GetLevel();
		}

		return level;
	}

	private double GetTime()
	{
		// Priority: speedable time left, then the found building's upgrade time, then tech time,
		// then 0 for inventory claims, then the store build time. If nothing matches, the result
		// is 0.
		double time = 0;
		if (m_speedableItem != null)
		{
			time = m_speedableItem.GetTimeLeft();
		}
		else if (m_ec != null)
		{
			time = m_ec.GetUpgradeTime();
		}
		else if (!String.IsNullOrEmpty(m_tech))
		{
			string libraryTechWithoutLevel = Util.GetLibraryTechWithoutLevel(m_tech);
			TechConfig techConfig = Main.gameConfig.techs[libraryTechWithoutLevel];

			time =  techConfig.GetTime();
		}
		else if (m_claimFromInventory)
		{
			time = 0;
		}
		else if (m_buyFromStore)
		{
			time = EntityConfig.Get(m_tag).GetBuildTime();
		}

		return time;
	}

	private void UpdateLabels()
	{
		// Exactly one branch fills the buy button. The advisor branch also overwrites timeLabel,
		// replacing the time that Init wrote.
		if (m_advisorElement != null)
		{
			noUpgradesLabel.gameObject.SetActive(false);
			buyButtonLabel.text = GetAdvisorDisplayCost();
			timeLabel.text = GetAdvisorDisplayTime();
			buyButton.SetActive(true);
		}
		else if(m_speedableItem != null)
		{
			buyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("misc_info_win_speed_up_button");
		}
		else if (m_ec != null)
		{
			//Bottom left corner now shows resource cost for upgrade + builders required
			//At the bottom right show the store cost for the item
			TagEnum costType = m_useAlternateResource ? m_ec.GetAlternateUpgradeType() : m_ec.GetUpgradeType();
			int amount =  m_useAlternateResource ? m_ec.GetAlternateUpgradeAmount() : m_ec.GetUpgradeAmount();
			string showMeCost = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(costType);

			//Check if player has enough and add red color if they don't
			if(m_ec.pm.GetTotalStat(costType) < amount)
			{
				// The cost is wrapped in the error colour when the player's total of that resource
				// is below the amount, for example 500 needed with 300 held.
				showMeCost = UIMarkup.errorColor + showMeCost + UIMarkup.endMarkup;
			}

			int originalCost = m_useAlternateResource ? m_ec.GetOriginalAlternateUpgradeAmount() : m_ec.GetOriginalCostAmount();

			// The struck-through original shows only when it differs from the current cost. For
			// example, original 1000 and current 800 shows 1000 struck through next to a button
			// reading 800.
			strikethroughCostContainer.SetActive(originalCost != amount);
			strikethroughCostLabel.text = NumericFormatter.ToDelimitedString(originalCost) + UIMarkup.GetResourceTextIcon(costType);

			//Add building requirements
			costType = TagEnum.BUILDERS;
			// The builders part uses the citizens this building consumes and turns red when fewer
			// citizens are available than required.
			amount = m_ec.NumCitizensConsumed();
			string builderText = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(costType);

			//Check if player has enough and add red color if they don't
			if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() < amount)
			{
				builderText = UIMarkup.errorColor + builderText + UIMarkup.endMarkup;
			}

			buyButtonLabel.text = showMeCost + " " + builderText;

			originalCost = m_ec.GetOriginalNumCitizens();
			strikethroughCitizenContainer.SetActive(originalCost != amount);
			strikethroughCitizenLabel.text = NumericFormatter.ToDelimitedString(originalCost) + UIMarkup.GetResourceTextIcon(costType);
		}
		else if (m_claimFromInventory)
		{
			EntityConfig entityConfig = EntityConfig.Get(m_tag);
			TagEnum upgradeType = GetUpgradeType(entityConfig, m_useAlternateResource);

			// Both amounts are computed for level 1; the fourth argument is the only difference
			// between them, and its result is used as the displayed cost.
			int originalCost = Util.GetUpgradeResourceAmount(1, entityConfig, Main.GetInstance().pm, false, m_useAlternateResource);
			int actualCost = Util.GetUpgradeResourceAmount(1, entityConfig, Main.GetInstance().pm, true, m_useAlternateResource);

			strikethroughCostContainer.SetActive(originalCost != actualCost);
			strikethroughCostLabel.text = NumericFormatter.ToDelimitedString(actualCost) + UIMarkup.GetResourceTextIcon(upgradeType);

			originalCost = entityConfig.GetNumRequiredCitizens();
			actualCost = originalCost;
			// The override wins only when it is smaller. For example, 3 required and an override
			// of 2 shows the citizen strikethrough container with the label 3.
			if (entityConfig.GetOverrideNumCitizens() < originalCost)
			{
				originalCost = entityConfig.GetOverrideNumCitizens();
			}

			strikethroughCitizenContainer.SetActive(originalCost != actualCost);
			strikethroughCitizenLabel.text = NumericFormatter.ToDelimitedString(actualCost) + UIMarkup.GetResourceTextIcon(TagEnum.BUILDERS);

			buyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_button");
		}
		else if (m_buyFromStore)
		{
			EntityConfig entityConfig = EntityConfig.Get(m_tag);
			TagEnum costType = entityConfig.GetCostType();
			
			// Only normal buildings get cost text here. Wonders and event buildings leave the cost
			// labels as they were.
			if(entityConfig.wonderHelperConfig == null && !Util.IsEventBuilding(m_tag))
			{
				//Normal Buildings
				int amount =  entityConfig.GetMarketCostAmount();
				string showMeCost = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(costType);

				//Check if player has enough and add red color if they don't
				if(Main.GetInstance().pm.GetTotalStat(costType) < amount)
				{
					showMeCost = UIMarkup.errorColor + showMeCost + UIMarkup.endMarkup;
				}

				int originalCost = entityConfig.GetOriginalMarketCostAmount();

				strikethroughCostContainer.SetActive(originalCost != amount);
				strikethroughCostLabel.text = NumericFormatter.ToDelimitedString(originalCost) + UIMarkup.GetResourceTextIcon(costType);

				//Add building requirements
				costType = TagEnum.BUILDERS;
				amount = entityConfig.GetNumRequiredCitizens();

				// Unlike the inventory branch, any differing override replaces the amount. For
				// example, 4 required and an override of 2 shows 2 on the button and 4 struck
				// through.
				if (entityConfig.GetOverrideNumCitizens() != amount)
				{
					amount = entityConfig.GetOverrideNumCitizens();
				}

				string builderText = NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(costType);

				//Check if player has enough and add red color if they don't
				if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() < amount)
				{
					builderText = UIMarkup.errorColor + builderText + UIMarkup.endMarkup;
				}

				buyButtonLabel.text = showMeCost + " " + builderText;

				originalCost = entityConfig.GetNumRequiredCitizens();
				strikethroughCitizenContainer.SetActive(originalCost != amount);
				strikethroughCitizenLabel.text = NumericFormatter.ToDelimitedString(originalCost) + UIMarkup.GetResourceTextIcon(costType);
			}
		}
		else if (!String.IsNullOrEmpty(m_tech))
		{
			TechConfig upgradeConfig = TechConfig.Get(m_tech);

			// GetCostWithBonus returns a pair whose Key is the resource type and whose Value is
			// the amount.
			int costs = upgradeConfig.GetCostWithBonus().Value;
			TagEnum costType = upgradeConfig.GetCostWithBonus().Key;

			string showMeCost = NumericFormatter.ToDelimitedString(costs) + UIMarkup.GetResourceTextIcon(costType);

			//Check if player has enough and add red color if they don't
			if(Main.GetInstance().pm.GetTotalStat(costType) < costs)
			{
				showMeCost = UIMarkup.errorColor + showMeCost + UIMarkup.endMarkup;
			}

			buyButtonLabel.text = showMeCost;
		}
	}

	private void CheckBuildingAvailability()
	{
		// m_ec is cleared first, so a non-building tag, or no eligible entity, leaves it null.
		m_ec = null;

		if ((int)m_tag != 0)
		{
			if (Util.IsBuilding(m_tag) || Util.NonStoreBuilding(m_tag))
			{
				List<EntityController> theseEntities = Main.GetInstance().tagQuery.GetByEntityId(m_tag);

				// Scans every entity with this id. Event buildings are skipped, and roads use the
				// road-network upgrading flag instead of the per-entity one. The first eligible
				// entity is kept unless a later one has a higher level.
				foreach (EntityController ec in theseEntities)
				{
					//don't include it if it's an event ec
					if(ec.IsEventBuilding())
					{
						continue;
					}
					
					//check if this entity can be upgraded [not yet upgraded] & the next level matches the target level
					if (!ec.AtMaxUpgrades() && CheckLevel(ec.GetLevel() + 1))
					{
						//if this is a road, check the isRoadNetworkUpgrading flag, all others check the IsUpgrading flag
						if ((m_tag != TagEnum.road && !ec.IsUpgrading()) || (m_tag == TagEnum.road && !ec.IsRoadNetworkUpgrading()))
						{
							if (m_ec == null)
							{
								m_ec = ec;
							}
							else if (m_ec != null && ec.GetLevel() > m_ec.GetLevel())
							{
								m_ec = ec;
							}
						}
					}
				}
				
				m_claimFromInventory = Util.IsBuildingInInventory(m_tag);

				// The store flag compares every entity with this id, event buildings included,
				// against the player's max for the tag. For example, 3 owned and a max of 4 allows
				// buying.
				int currentNum = theseEntities.Count;
				int maxNum = Main.GetInstance().pm.GetTotalMaxStat(m_tag);
				m_buyFromStore = currentNum < maxNum;
			}
		}
	}
	
	private void OnBuyButton()
    {
        // When the advisor is switched off the button does nothing, not even the analytics event.
        if (!GlobalVars.AdvisorEnabled)
        {
            return;
        }

        // The tech string id is preferred for analytics, and the entity tag name is used when no
        // string id exists.
        string analyticsID = string.IsNullOrEmpty(m_advisorElement.m_stringID) ? m_advisorElement.m_entityID.ToString() : m_advisorElement.m_stringID;
        Analytics.GetEvent<PopupEvent>(gameObject).Click(analyticsID);

        // Items no longer sold in the market are handled by focusing the camera on an existing
        // instance and opening its upgrade window; if none exists, nothing opens.
        if (AdvisorModel.IsItemOffMarket(m_advisorElement.m_entityID))
        {

            EntityController item = Main.GetInstance().tagQuery.GetOne(m_advisorElement.m_entityID);
            if (item != null)
            {
                Util.LookAt(item);
                WinMgr.GetInstance().HideShowMeWin();
                WinMgr.GetInstance().ShowUpgradeWin(item);
            }
            return;
        }

        switch (m_advisorElement.m_category)
        {
            case EAdvisorCategory.Economy:
                // The town hall opens its upgrade window only while it is not already upgrading.
                if (m_advisorElement.m_entityID == TagEnum.town_hall)
                {
                    EntityController ec = Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
                    if (ec != null && !ec.IsUpgrading())
                    {
                        WinMgr.GetInstance().HideShowMeWin();
                        WinMgr.GetInstance().ShowUpgradeWin(ec);
                    }
                }
                else if (m_advisorElement.m_bIsUpgrade)
                {
                    ReadOnlyCollection<EntityController> economyItems = Main.GetInstance().tagQuery.Get(m_advisorElement.m_entityID);
                    foreach (EntityController item in economyItems)
                    {
                        // Picks the first entity one level below the advisor's target. For
                        // example, target level 5 matches the first non-upgrading entity at level
                        // 4. If none matches, the window stays open and nothing happens.
                        if (!item.IsUpgrading() && item.GetLevel() + 1 == m_advisorElement.m_level)
                        {
                            WinMgr.GetInstance().HideShowMeWin();
                            WinMgr.GetInstance().ShowUpgradeWin(item);
                            Util.LookAt(item);
                            break;
                        }
                    }

                }
                else
                {
                    WinMgr.GetInstance().ShowMarketCategory("economy");
                }
                break;
            case EAdvisorCategory.Army:
                if (m_advisorElement.m_bIsUpgrade)
                {
                    ReadOnlyCollection<EntityController> armyItems = Main.GetInstance().tagQuery.Get(m_advisorElement.m_entityID);
                    foreach (EntityController item in armyItems)
                    {
                        if (!item.IsUpgrading() && item.GetLevel() + 1 == m_advisorElement.m_level)
                        {
                            WinMgr.GetInstance().HideShowMeWin();
                            WinMgr.GetInstance().ShowUpgradeWin(item);
                            Util.LookAt(item);
                            break;
                        }
                    }

                }
                else
                {
                    WinMgr.GetInstance().ShowMarketCategory("army");
                }
                break;
            case EAdvisorCategory.Defenses:
                if (m_advisorElement.m_bIsUpgrade)
                {
                    ReadOnlyCollection<EntityController> defenseItems = Main.GetInstance().tagQuery.Get(m_advisorElement.m_entityID);
                    foreach (EntityController item in defenseItems)
                    {
                        // Besides the level check, the entity id must equal the advisor's id
                        // exactly.
                        if ((!item.IsUpgrading() && item.GetLevel() + 1 == m_advisorElement.m_level) &&
                                item.entityId == m_advisorElement.m_entityID)
                        {
                            WinMgr.GetInstance().HideShowMeWin();
                            WinMgr.GetInstance().ShowUpgradeWin(item);
                            Util.LookAt(item);
                            break;
                        }
                    }

                }
                else
                {
                    WinMgr.GetInstance().ShowMarketCategory("defenses");
                }
                break;
            case EAdvisorCategory.Techs:
                // With a library at level 1 or above that is not upgrading, any pending harvest is
                // collected before the library window opens on the suggested tech. A level-0 or
                // upgrading library does nothing, and no library sends the player to the economy
                // market.
                EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
                if (library != null)
                {
                    if (library.GetLevel() > 0 && !library.IsUpgrading())
                    {
                        if (library.CanHarvest())
                        {
                            library.DoHarvest();
                        }
                        TechConfig tech = TechConfig.Get(m_advisorElement.m_stringID);
                        WinMgr.GetInstance().ShowLibraryWin(library, tech);
                        Util.LookAt(library);
                    }

                }
                else
                {
                    WinMgr.GetInstance().ShowMarketCategory("economy");
                }
                break;

        }

    }

    private void DoUpgrade()
    {
        //Check if speedable or not
        if (m_speedableItem != null)
        {
			// A second request while one is in flight only shows the wait message.
			if (m_speedableItem.IsSpeedUpInFlight())
			{
				//Just wait. Don't call again
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}
			
			// Both callbacks do the same thing: if the show-me window is open with its speed-up
			// panel active, it is refreshed into the disabled state.
			WinMgr.GetInstance().ShowSpeedUpUseWin(m_speedableItem, () => {
				
				if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
				{
					//update UI to show speed up disabled state
					WinMgr.GetInstance().showMeWin.UpdateUI(false);
				}
				
			}, () => {
				
				if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
				{
					//update UI to show speed up disabled state
					WinMgr.GetInstance().showMeWin.UpdateUI(false);
				}
				
			});
        }
		else if (m_ec != null)
		{
			// UIs close first, and the upgrade window opens only after the camera has finished
			// centering on the building.
			WinMgr.GetInstance().CloseUIs(true, true);
			Util.CenterCameraOnIsoPosition(
				m_ec.isobody.position,
				() => {
					Tag tag = this.m_ec.GetTagComponent();
					// Armory, library and university open the upgrade window only when they have
					// nothing to harvest; otherwise no window opens.
					if (tag.HasTag(TagEnum.armory) || tag.HasTag(TagEnum.library) || tag.HasTag(TagEnum.university))
					{
						if (!this.m_ec.CanHarvest())
						{
							WinMgr.GetInstance().ShowUpgradeWin(this.m_ec, this.m_useAlternateResource);
						}
					}
					else
					{
						WinMgr.GetInstance().ShowUpgradeWin(this.m_ec, this.m_useAlternateResource);
					}
				});

        }
		else if (m_claimFromInventory)
		{
			// First close UI as it appears player will always be directed to inventory
			WinMgr.GetInstance().CloseUIs(true, true);
			WinMgr.GetInstance().ShowInventoryWin(AttackHistoryWinController.INVENTORY_SUB_TABS.BUILDING_TAB);
		}
		else if (m_buyFromStore)
		{
			// First close UI as it appears player will always be directed to market
			WinMgr.GetInstance().CloseUIs(true, true);
			TagConfig config = EntityConfig.Get(m_tag).tagConfig;

			WinMgr.GetInstance().ShowMarket();

			// The market category comes from tag ids in the entity's tag config, checked in the
			// order defenses, wonders, army, with economy as the fallback. Because && binds
			// tighter than ||, the first test passes either when the first id is present and the
			// next two are absent, or when either of the last two ids is present.
			if (config.tags.Contains((ushort)2901) && 
				!config.tags.Contains((ushort)2905) && 
				!config.tags.Contains((ushort)2898) || 
				(config.tags.Contains((ushort)3014) || config.tags.Contains((ushort)49)))
			{
				WinMgr.GetInstance().marketWin.SetCategory("defenses");
			} 
			else if (config.tags.Contains((ushort)135))
            {
                WinMgr.GetInstance().marketWin.SetCategory("wonders");
            }
            else if (config.tags.Contains((ushort)407) ||
                     config.tags.Contains((ushort)2864) ||
                     config.tags.Contains((ushort)408) ||
                     config.tags.Contains((ushort)6885) ||
                     config.tags.Contains((ushort)387) ||
                     config.tags.Contains((ushort)6885) ||
                     config.tags.Contains((ushort)2898))
			{
				WinMgr.GetInstance().marketWin.SetCategory("army");
			} 
			else 
			{
				WinMgr.GetInstance().marketWin.SetCategory("economy");
			}

			WinMgr.GetInstance().marketWin.ShowSlots(true);

		}
    }

    /// <summary>
    /// Compares a candidate's next level with the slot's target. For an advisor at level 3, an
    /// entity at level 3 (next level 4) passes. With no source set the result is false, so m_ec
    /// stays null.
    /// </summary>
    private bool CheckLevel(int level)
    {
        bool result = false;
        if (m_showMeItem != null)
        {
            result = m_showMeItem.curLevel == level;
        }
        else if (m_advisorElement != null)
        {
            result = m_advisorElement.m_level + 1 == level;
        }
		else if (m_speedableItem != null)
		{
			result = m_speedableItem.GetLevel() == level;
		}
        return result;
    }

	/// <summary>
	/// Expects m_showMeItem to be set. The index is the current level plus 1, or plus 0 for roads.
	/// For example, level 2 of a non-road building reads index 3. If only three entries exist, the
	/// last entry (index 2) is used instead.
	/// </summary>
	public TagEnum GetUpgradeType(EntityConfig config, bool alternate = false)
	{
		int offset = config.tagConfig.HasTag(TagEnum.road) ? 0 : 1;
		int level = m_showMeItem.curLevel + offset;

		TagEnum resourceType = TagEnum.NULL;

		if (config.upgradeHelperConfig.upgradeConfigs.Count > level)
		{
			List<DeltaConfig> costDeltas = config.upgradeHelperConfig.upgradeConfigs[level].persistentCostDeltas;

			// Alternate reads the second cost delta and primary reads the first. A missing entry,
			// or no upgrade configs at all, returns TagEnum.NULL.
			if (alternate)
			{
				if (costDeltas.Count > 1)
				{
					resourceType = costDeltas[1].tag;
				}
			}
			else
			{
				if (costDeltas.Count > 0)
				{
					resourceType = costDeltas[0].tag;
				}
			}
		}
		else if (config.upgradeHelperConfig.upgradeConfigs.Count > 0)
		{
			List<DeltaConfig> costDeltas = config.upgradeHelperConfig.upgradeConfigs[
				config.upgradeHelperConfig.upgradeConfigs.Count - 1].persistentCostDeltas;

			if (alternate)
			{
				if (costDeltas.Count > 1)
				{
					resourceType = costDeltas[1].tag;
				}
			}
			else
			{
				if (costDeltas.Count > 0)
				{
					resourceType = costDeltas[0].tag;
				}
			}
		}

		return resourceType;
	}

	private string GetAdvisorDisplayCost()
    {
        // Inventory items are claimed rather than bought, so the button shows the inventory text
        // instead of a cost.
        if (Util.IsBuildingInInventory(m_advisorElement.m_entityID))
        {
            return Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_button");
        }

        // With zero crown and resource cost the button reads "free", and the citizen cost is not
        // shown.
        if (m_advisorElement.m_crownCost + m_advisorElement.m_resourceCost == 0)
        {
            return Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
        }

        string citizenCostString = string.Empty;

        // The citizen part is added only for a positive cost and is coloured as an error when too
        // few citizens are available.
        if (m_advisorElement.m_citizenCost > 0)
        {
            bool bCanAfford = DoesPlayerHaveEnoughCitizens(m_advisorElement.m_citizenCost);
            if (bCanAfford)
            {
                citizenCostString = string.Empty + m_advisorElement.m_citizenCost + UIMarkup.buildersIcon;
            }
            else
            {
                citizenCostString = UIMarkup.errorColor + m_advisorElement.m_citizenCost + UIMarkup.buildersIcon;
            }
        }

        // Gem costs show the crown amount with the gem icon and are never coloured for
        // affordability.
        if (m_advisorElement.m_resourceCostType == TagEnum.GEMS)
        {
            return NumericFormatter.ToDelimitedString(m_advisorElement.m_crownCost) + string.Empty + UIMarkup.GetResourceTextIcon(m_advisorElement.m_resourceCostType) + " " + citizenCostString;
        }

        string displayString = NumericFormatter.ToDelimitedString(m_advisorElement.m_resourceCost) + string.Empty + UIMarkup.GetResourceTextIcon(m_advisorElement.m_resourceCostType) + " " + citizenCostString;
        // The resource amount is red when the player holds less than the cost, for example 500
        // needed with 300 held; a resource type of none always counts as not enough.
        bool bHasResources = DoesPlayerHaveEnoughResources(m_advisorElement.m_resourceCost, m_advisorElement.m_resourceCostType);
        if (bHasResources)
        {
            displayString = NumericFormatter.ToDelimitedString(m_advisorElement.m_resourceCost) + string.Empty + UIMarkup.GetResourceTextIcon(m_advisorElement.m_resourceCostType) + " " + citizenCostString;
        }
        else
        {
            displayString = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_advisorElement.m_resourceCost) + string.Empty + UIMarkup.GetResourceTextIcon(m_advisorElement.m_resourceCostType) + UIMarkup.endMarkup + " " + citizenCostString;
        }


        return displayString;
    }


    private string GetAdvisorDisplayTime()
    {
        double time = 0;
        // An entity id of none marks a tech, and its time is read using the raw string id.
        if (m_advisorElement.m_entityID == TagEnum.none)
        {
            TechConfig techConfig = Main.gameConfig.techs[m_advisorElement.m_stringID];
            time = techConfig.GetTime();
        }
        else if (!Util.IsBuildingInInventory(m_advisorElement.m_entityID))
        {
            // Inventory items keep time 0. Upgrades take the upgrade time of the first entity one
            // level below the target, or 0 if none is found. New builds take the configured build
            // time.
            if (m_advisorElement.m_bIsUpgrade)
            {
                ReadOnlyCollection<EntityController> items = Main.GetInstance().tagQuery.Get(m_advisorElement.m_entityID);
                foreach (EntityController item in items)
                {
                    if (item.GetLevel() == m_advisorElement.m_level - 1)
                    {
                        time = item.GetUpgradeTime();
                        break;
                    }
                }
            }
            else
            {
                EntityConfig ec = EntityConfig.Get(m_advisorElement.m_entityID);
                time = ec.GetBuildTime();
            }
        }

        string timeString = UIMarkup.timeIcon + string.Empty + UIMarkup.GetTimeString(time);

        return timeString;
    }

    static private bool DoesPlayerHaveEnoughResources(int resourceCost, TagEnum resourceType)
    {
        // A resource type of none always returns false, whatever the cost.
        if (resourceType != TagEnum.none)
        {
            int amt = Main.GetInstance().pm.GetTotalStat(resourceType);
            if (amt >= resourceCost)
            {
                return true;
            }
        }
        return false;
    }

    static private bool DoesPlayerHaveEnoughCitizens(int citizenCost)
    {
        // A cost of 0 is always affordable; a negative cost returns false.
        if (citizenCost > 0)
        {
            int cit = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
            if (cit >= citizenCost)
            {
                return true;
            }
        }
        else if (citizenCost == 0)
        {
            return true;
        }
        return false;
    }

    public void SetBadAdvisorUI()
    {
        noUpgradesLabel.gameObject.SetActive(true);
        // A tech suggestion with no library only asks the player to build one, and returns before
        // the age checks.
        bool isTech = m_advisorElement.m_category == EAdvisorCategory.Techs;

        if (isTech)
        {
            EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
            if (library == null)
            {
                noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_must_build");
                return;
            }
        }

        //if there are no village upgrades for the player, we have nothing to show them
        if (Main.GetInstance().pm.GetAge() >= GlobalVars.NUM_AGES)
        {
            //player has reached final age
            if (isTech)
            {
                noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_finished_all_upgrades");
            }
            else
            {
                string category = AdvisorModel.GetAdvisorCategoryLocString(m_advisorElement.m_category);
                noUpgradesLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_finished_all_upgrades"), category);
            }
        }
        else
        {
            if (isTech)
            {
                noUpgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_advisor_must_upgrade");
            }
            else
            {
                // The next age is capped at NUM_AGES. For example, age 2 gives 3, and at NUM_AGES
                // - 1 the result is NUM_AGES.
                int nextAgeId = Mathf.Min(Main.GetInstance().pm.GetAge() + 1, GlobalVars.NUM_AGES);

                string age = Age.GetAgeName(nextAgeId);
                string category = AdvisorModel.GetAdvisorCategoryLocString(m_advisorElement.m_category);
                noUpgradesLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("buildings_advisor_must_upgrade"), category, age);
            }
        }
    }
}
