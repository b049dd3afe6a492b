/*
 * Drives one NGUI slot in a research list that shows a troop (categories 0, 2, 3, 4), spell (1) or
 * coalition (5) upgrade with its name, next level, cost, discount, requirement text and research
 * progress. Init stores the item, the owning building and the category, then fills the slot.
 * UpdateUI recomputes cost and labels and ends by calling UpdateEnabled, which FixedUpdate also
 * calls every physics step to keep the enabled state, upgrade timer and buy button current.
 * SetEnabled calls UpdateUI only when the flag changes, so the UpdateUI, UpdateEnabled, SetEnabled
 * cycle stops after one nested pass. OnClick checks the same limits as the labels and opens the
 * matching upgrade window through WinMgr.
 */
using System;
using UnityEngine;

public class ResearchSlotController : MonoBehaviour
{
    /// <summary>
    /// Item whose research this slot shows; every config and player lookup in the class is keyed on
    /// it.
    /// </summary>
    private TagEnum m_type;

    /// <summary>
    /// Resource the next research step costs, paired with m_costAmount and m_percentDiscount below;
    /// refreshed in Init and again on each UpdateUI so that a finished research shows the next
    /// level's price.
    /// </summary>
    private TagEnum m_costType;

    private int m_costAmount;

    /// <summary>
    /// False means the slot shows no item: UpdateUI hides the item and cost widgets and stops after
    /// the enabled/disabled styling, and FixedUpdate skips the slot.
    /// </summary>
    private bool m_valid;

    /// <summary>
    /// Building that owns the research queue; its slot, progress and time-left queries drive the
    /// upgrading window, and its pm supplies coalition levels and expedition generals. For category
    /// 0 its own level is the requirement level.
    /// </summary>
    private EntityController m_armory;

    /// <summary>
    /// 0, 2, 3 and 4 are troops (see CategoryIsTroop), 1 is spells and 5 is coalitions. Each value
    /// picks its cost source, requirement building and label text; any other value gets none of
    /// these and a requirement level of 0.
    /// </summary>
    private int m_category;

    public UILabel costLabel;

    public UILabel nameLabel;

    public UILabel countLabel;

    public UILabel levelLabel;

    public UILabel reqLabel;

    public UISprite itemSprite;

    public UISprite backSprite;

    public UISprite costButtonSprite;

    public GameObject buyButton;

    public GameObject upgradingWin;

    public UILabel timeLeftLabel;

    public GameObject loadingWin;

    public GameObject discountInfoContainer;

    public UILabel costDiscountButtonLabel;

    public UILabel discountInfoLabel;

    /// <summary>
    /// Percent shown on the discount label; a value above zero moves the cost text into the
    /// discount container instead of costLabel.
    /// </summary>
    private int m_percentDiscount;

    /// <summary>
    /// Written by SetEnabled from UpdateEnabled, which decides it from an open research slot, the
    /// expedition check and ResearchAvailable, not from affordability; SetValid(false) forces it
    /// false directly.
    /// </summary>
    public bool m_enabled = true;

    /// <summary>
    /// Must run before the other methods, since they all read m_armory and m_category. Coalition
    /// cost is read for the next level, so a coalition at level 2 is priced from its level 3 entry.
    /// </summary>
    public void Init(TagEnum itemType, EntityController armory, int category)
    {
        this.m_type = itemType;
        this.m_armory = armory;
        this.m_valid = true;
        this.m_category = category;
        if (this.CategoryIsTroop())
        {
            this.m_costType = TroopConfig.GetResearchCostType(this.m_type);
            this.m_costAmount = TroopConfig.GetResearchCostAmount(this.m_type);
            this.m_percentDiscount = TroopConfig.GetResearchCostPercentDiscount(this.m_type);
        }
        else if (this.m_category == 1)
        {
            this.m_costType = SpellMgr.instance.GetUpgradeCostKey(this.m_type);
            this.m_costAmount = SpellMgr.instance.GetUpgradeCostAmount(this.m_type);
            this.m_percentDiscount = SpellMgr.instance.GetUpgradePercentDiscount(this.m_type);
        }
        else if (this.m_category == 5)
        {
            EntityConfig entityConfig = EntityConfig.Get(this.m_type);
            CoalitionHelperConfig coalitionHelperConfig = entityConfig.coalitionHelperConfig;
            // Coalition levels come from the owning building's pm, while most other player lookups
            // in this class go through Main's pm.
            int coalitionLevel = this.m_armory.pm.GetCoalitionLevel(this.m_type);
            this.m_costType = coalitionHelperConfig.GetResearchResourceKey(coalitionLevel + 1);
            this.m_costAmount = coalitionHelperConfig.GetResearchResourceAmount(coalitionLevel + 1);
            this.m_percentDiscount = coalitionHelperConfig.GetResearchPercentDiscount(coalitionLevel + 1);
        }
        // Sprite, then labels, then enabled state; UpdateUI itself ends with UpdateEnabled and
        // UpdateSprite, so the calls after it repeat that work.
        this.UpdateSprite();
        this.UpdateUI();
        this.UpdateEnabled();
    }

    public int GetCategory()
    {
        return this.m_category;
    }

    /// <summary>
    /// Recomputes costs, labels and enabled state from current player data when the list opens.
    /// </summary>
    public void OnOpen()
    {
        this.UpdateUI();
    }

    public void OnPress(bool state)
    {
    }

    /// <summary>
    /// The click sound plays before the validity check, so empty slots still click. An item already
    /// in research reopens its upgrade window with the last argument true; otherwise the troop,
    /// spell or coalition path checks its limits and opens the window with false. Early returns
    /// skip the closing UpdateUI.
    /// </summary>
    public void OnClick()
    {
        AudioMgr.Play(TagEnum.ui_click);

        if (!this.m_valid)
        {
            return;
        }
        if (this.m_armory.IsItemBeingResearched(this.m_type))
        {
            if (this.m_category == 1)
            {
                WinMgr.GetInstance().ShowSpellUpgradeWin(this.m_type, this.m_armory, true);
            }
            else if (this.m_category == 5)
            {
                // Coalition windows open only inside the embassy's GetAndUpdateCoalitionInputs
                // callback; with no embassy nothing opens.
                EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
                if (embassy != null)
                {
                    embassy.GetAndUpdateCoalitionInputs(delegate
                        {
                            WinMgr.GetInstance().ShowCoalitionUpgradeWin(this.m_type, this.m_armory, true);
                        });
                }
            }
            else
            {
                WinMgr.GetInstance().ShowTroopUpgradeWin(this.m_type, this.m_armory, true);
            }
            return;
        }
        else
        {
            if (this.CategoryIsTroop())
            {
                // Max level counts only for unlocked troops, so a locked troop reaches the later
                // checks. The checks keep the same relative order as UpdateUI's requirement label:
                // max level, expedition, then the locked Hannibal case.
                if (Main.GetInstance().pm.IsTroopUnlocked(this.m_type) && TroopConfig.UnitAtMaxLevel(this.m_type))
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_no_more_upgrades"));
                    return;
                }
                if (this.IsOnExpedition())
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_general_on_expeditions"));
                    return;
                }
                if (this.m_type == TagEnum.general_hannibal && !Main.GetInstance().pm.IsTroopUnlocked(TagEnum.general_hannibal))
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("unlock_hannibal"));
                    return;
                }
                WinMgr.GetInstance().ShowTroopUpgradeWin(this.m_type, this.m_armory, false);
            }
            else if (this.m_category == 1)
            {
                DBG.AddEventHistory("train_spells_research");
                this.TryToResearchSpell();
            }
            else if (this.m_category == 5)
            {
                DBG.AddEventHistory("train_coalition_research");
                this.TryToResearchCoalition();
            }
        }
        this.UpdateUI();
    }

    /// <summary>
    /// A spell at max level shows a message formatted with its display name instead of opening the
    /// window.
    /// </summary>
    private void TryToResearchSpell()
    {
        if (SpellMgr.instance.IsMaxLevel(this.m_type))
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("trainspell_max_level"), SpellMgr.instance.GetDisplayName(this.m_type)));
            return;
        }
        WinMgr.GetInstance().ShowSpellUpgradeWin(this.m_type, this.m_armory, false);
        this.UpdateUI();
    }

    /// <summary>
    /// Reuses the spell max-level message with the coalition's display name; otherwise, as in
    /// OnClick's in-research path, the window opens from the embassy callback and only when an
    /// embassy exists.
    /// </summary>
    private void TryToResearchCoalition()
    {
        EntityConfig entityConfig = EntityConfig.Get(this.m_type);
        if (this.IsCoalitionMaxLevel())
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("trainspell_max_level"), entityConfig.GetDisplayName()));
            return;
        }
        EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if (embassy != null)
        {
            embassy.GetAndUpdateCoalitionInputs(delegate
                {
                    WinMgr.GetInstance().ShowCoalitionUpgradeWin(this.m_type, this.m_armory, false);
                });
        }
        this.UpdateUI();
    }

    /// <summary>
    /// Order matters: visibility and enabled/disabled styling come first, then costs, requirement
    /// text, name and level, cost text, and finally UpdateEnabled and UpdateSprite, which can
    /// overwrite the colours and sprites set here for the researching and no-open-slot states.
    /// </summary>
    public void UpdateUI()
    {
        this.itemSprite.gameObject.SetActive(this.m_valid);
        this.costLabel.gameObject.SetActive(this.m_valid);
        this.costButtonSprite.gameObject.SetActive(this.m_valid);
        this.countLabel.gameObject.SetActive(false);

        // The loading window appears only for a valid slot whose building reports a speed-up in
        // flight for this item.
        this.loadingWin.SetActive(
            this.m_valid &&
            this.m_armory.IsSpeedUpInFlightResearch(this.m_type));

        if (this.m_enabled)
        {
            this.nameLabel.color = new Color(1f, 1f, 1f, 1f);
            this.backSprite.spriteName = "buildingBackground";
            this.backSprite.color = new Color(1f, 0.45f, 1f, 1f);
            this.itemSprite.color = Color.white;
            this.reqLabel.gameObject.SetActive(false);
            this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonGreen";
            this.costLabel.color = Color.white;
            this.levelLabel.gameObject.SetActive(true);
        }
        else
        {
            this.nameLabel.color = new Color(1f, 1f, 1f, 1f);
            this.backSprite.spriteName = "buildingBackgroundDEAD";
            this.backSprite.color = Color.white;
            this.itemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.65f);
            this.reqLabel.gameObject.SetActive(true);
            this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonGreen";
            this.costLabel.color = new Color32((byte)249, (byte)86, (byte)42, byte.MaxValue);
            this.levelLabel.gameObject.SetActive(false);
        }

        // Invalid slots stop here with the item and cost widgets hidden, before any config lookup
        // for m_type and without the UpdateEnabled call at the end.
        if (!this.m_valid)
        {
            return;
        }

        // Same cost lookup as Init, repeated so the shown cost follows level changes.
        if (this.CategoryIsTroop())
        {
            this.m_costType = TroopConfig.GetResearchCostType(this.m_type);
            this.m_costAmount = TroopConfig.GetResearchCostAmount(this.m_type);
            this.m_percentDiscount = TroopConfig.GetResearchCostPercentDiscount(this.m_type);
        }
        else if (this.m_category == 1)
        {
            this.m_costType = SpellMgr.instance.GetUpgradeCostKey(this.m_type);
            this.m_costAmount = SpellMgr.instance.GetUpgradeCostAmount(this.m_type);
            this.m_percentDiscount = SpellMgr.instance.GetUpgradePercentDiscount(this.m_type);
        }
        else if (this.m_category == 5)
        {
            int coalitionLevel = this.m_armory.pm.GetCoalitionLevel(this.m_type);
            EntityConfig entityConfig = EntityConfig.Get(this.m_type);
            CoalitionHelperConfig coalitionHelperConfig = entityConfig.coalitionHelperConfig;
            this.m_costType = coalitionHelperConfig.GetResearchResourceKey(coalitionLevel + 1);
            this.m_costAmount = coalitionHelperConfig.GetResearchResourceAmount(coalitionLevel + 1);
            this.m_percentDiscount = coalitionHelperConfig.GetResearchPercentDiscount(coalitionLevel + 1);
        }

        bool troopUnlocked = Main.GetInstance().pm.IsTroopUnlocked(this.m_type);
        // The item counts as in research only while the building is researching and also reports
        // this item.
        bool beingResearched = this.m_armory.IsResearching() && this.m_armory.IsItemBeingResearched(this.m_type);
        // Building level needed to research: troops use the blacksmith requirement, spells the
        // temple one and coalitions the embassy one, each compared with GetReqBuildingLevel. It
        // stays 0 for other categories.
        int requiredLevel = 0;
        if (this.CategoryIsTroop())
        {
            requiredLevel = Util.GetBlacksmithRequirement(this.m_type);
        }
        else if (this.m_category == 1)
        {
            requiredLevel = Util.GetTempleRequirement(this.m_type);
        }
        else if (this.m_category == 5)
        {
            requiredLevel = Util.GetEmbassyRequirement(this.m_type);
        }

        // Requirement text is hidden while this item is in research; otherwise the first matching
        // case below sets it, in priority order.
        if (!beingResearched)
        {
            // An unlocked troop whose gating building is missing or at level 0 asks for level 1;
            // category 0 names the owning building, while 2, 3 and 4 use the castle, factory and
            // airstrip names.
            if (this.GetReqBuildingLevel() < 1 && this.CategoryIsTroop() && troopUnlocked)
            {
                string buildingName = this.m_armory.GetDisplayName();
                if (this.m_category == 2)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("castle_postfix");
                }
                else if (this.m_category == 3)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("factory_postfix");
                }
                else if (this.m_category == 4)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("airstrip_postfix");
                }
                this.reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), 1, buildingName);
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.CategoryIsTroop() && troopUnlocked && TroopConfig.UnitAtMaxLevel(this.m_type))
            {
                // The max-level, expedition, spell max and coalition max cases each show their own
                // fixed localized text.
                this.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_no_more_upgrades");
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.CategoryIsTroop() && troopUnlocked && this.IsOnExpedition())
            {
                this.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("unavailable_general_expedition");
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.m_category == 1 && SpellMgr.instance.IsMaxLevel(this.m_type))
            {
                this.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_no_more_upgrades_spell");
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.m_category == 5 && this.IsCoalitionMaxLevel())
            {
                this.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_no_more_upgrades_coalition");
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.m_type == TagEnum.general_hannibal && !troopUnlocked)
            {
                // A locked Hannibal shows its unlock message instead of a building requirement,
                // whatever the category.
                this.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("unlock_hannibal");
                this.reqLabel.gameObject.SetActive(true);
            }
            else if (this.GetReqBuildingLevel() < requiredLevel)
            {
                // The default text names the owning building and is kept for category 0. Example:
                // a category 2 troop with blacksmith requirement 5 and a castle at level 3 reaches
                // this branch and asks for a level 5 castle.
                string buildingName = this.m_armory.GetDisplayName();
                string requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                // A spell not yet unlocked asks for the building at the spell factory level that
                // unlocks it, named with the war academy text; an unlocked spell asks for
                // requiredLevel.
                if (this.m_category == 1)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("war_academy_postfix");
                    if (!this.IsSpellUnlocked(this.m_type))
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_required"), this.GetSpellUnlockRequirement(this.m_type), buildingName);
                    }
                    else
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                    }
                }
                else if (this.m_category == 5)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("embassy_postfix");
                    if (!this.IsCoalitionUnlocked(this.m_type))
                    {
                        // Without an embassy the requirement level is shown instead, which also
                        // keeps GetCoalitionUnlockRequirement from running, since it reads the
                        // embassy's recipe.
                        int coalitionReq = (Main.GetInstance().tagQuery.GetOne(TagEnum.embassy) == null) ? requiredLevel : this.GetCoalitionUnlockRequirement(this.m_type);
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_required"), coalitionReq, buildingName);
                    }
                    else
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                    }
                }
                else if (this.m_category == 2)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("castle_postfix");
                    requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                }
                else if (this.m_category == 3)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("factory_postfix");
                    // For an unlocked troop the text asks for a level; for a locked one it asks
                    // for the building itself, still passing requiredLevel.
                    if (!troopUnlocked)
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_required"), requiredLevel, buildingName);
                    }
                    else
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                    }
                }
                else if (this.m_category == 4)
                {
                    buildingName = Main.GetInstance().miscMessagesMgr.GetWithLoc("airstrip_postfix");
                    // Same choice as the category 3 branch, with the airstrip name.
                    if (!troopUnlocked)
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_required"), requiredLevel, buildingName);
                    }
                    else
                    {
                        requirementText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), requiredLevel, buildingName);
                    }
                }
                this.reqLabel.text = requirementText;
                this.reqLabel.gameObject.SetActive(true);
            }
            else
            {
                // The building level is enough and no other case applies, so no requirement is
                // shown.
                this.reqLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            this.reqLabel.gameObject.SetActive(false);
        }

        // Troops that are locked or at max show their plain name, others the name of their next
        // level. Categories 0, 3 and 4 leave the level label empty, while category 2, spells and
        // coalitions show the next level number, so a spell at level 3 shows level 4.
        if (this.m_category == 0 || this.m_category == 3 || this.m_category == 4)
        {
            if (!troopUnlocked || TroopConfig.UnitAtMaxLevel(this.m_type))
            {
                this.nameLabel.text = TroopConfig.GetDisplayName(this.m_type);
            }
            else
            {
                int troopLevel = TroopConfig.GetUpgradeLevel(this.m_type);
                this.nameLabel.text = TroopConfig.GetDisplayName(this.m_type, troopLevel + 1);
            }
            this.levelLabel.text = string.Empty;
        }
        else if (this.m_category == 2)
        {
            if (!troopUnlocked || TroopConfig.UnitAtMaxLevel(this.m_type))
            {
                this.nameLabel.text = TroopConfig.GetDisplayName(this.m_type);
            }
            else
            {
                int troopLevel = TroopConfig.GetUpgradeLevel(this.m_type);
                this.nameLabel.text = TroopConfig.GetDisplayName(this.m_type, troopLevel + 1);
            }
            this.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + (TroopConfig.GetUpgradeLevel(this.m_type) + 1).ToString();
        }
        else if (this.m_category == 1)
        {
            this.nameLabel.text = SpellConfig.Get(this.m_type).GetDisplayName();
            // Spell level comes from Main's pm, while the spell costs above come from SpellMgr.
            this.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + (Main.GetInstance().pm.GetSpellLevel(this.m_type) + 1).ToString();
        }
        else if (this.m_category == 5)
        {
            EntityConfig entityConfig = EntityConfig.Get(this.m_type);
            this.nameLabel.text = entityConfig.GetDisplayName();
            this.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + (Main.GetInstance().pm.GetCoalitionLevel(this.m_type) + 1).ToString();
        }

        // Cost text gets error markup only when the slot is enabled and the player's total of
        // m_costType is below the cost, e.g. 1500 needed with 1000 held; a disabled slot shows
        // plain text in the cost label colour set above.
        string costText = string.Empty;
        if (!this.m_enabled)
        {
            costText = NumericFormatter.ToDelimitedString(this.m_costAmount) + string.Empty + UIMarkup.GetResourceTextIcon(this.m_costType);
        }
        else if (Main.GetInstance().pm.GetTotalStat(this.m_costType) < this.m_costAmount)
        {
            costText = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(this.m_costAmount) + UIMarkup.endMarkup + string.Empty + UIMarkup.GetResourceTextIcon(this.m_costType);
        }
        else
        {
            costText = NumericFormatter.ToDelimitedString(this.m_costAmount) + string.Empty + UIMarkup.GetResourceTextIcon(this.m_costType);
        }
        // Cost visibility follows priority order: in research or locked Hannibal hides the cost
        // and discount but leaves the cost button as set at the top; maxed items hide all three; a
        // met building requirement shows the button with either discount or plain cost; an unmet
        // one hides all three.
        if (!this.ShouldShowDiscount())
        {
            this.costLabel.gameObject.SetActive(false);
            this.discountInfoContainer.SetActive(false);
        }
        else if (this.CategoryIsTroop() && troopUnlocked && TroopConfig.UnitAtMaxLevel(this.m_type))
        {
            this.costLabel.gameObject.SetActive(false);
            this.costButtonSprite.gameObject.SetActive(false);
            this.discountInfoContainer.SetActive(false);
        }
        else if (this.m_category == 1 && SpellMgr.instance.IsMaxLevel(this.m_type))
        {
            this.costLabel.gameObject.SetActive(false);
            this.costButtonSprite.gameObject.SetActive(false);
            this.discountInfoContainer.SetActive(false);
        }
        else if (this.m_category == 5 && this.IsCoalitionMaxLevel())
        {
            this.costLabel.gameObject.SetActive(false);
            this.costButtonSprite.gameObject.SetActive(false);
            this.discountInfoContainer.SetActive(false);
        }
        else if (this.GetReqBuildingLevel() >= requiredLevel)
        {
            this.costButtonSprite.gameObject.SetActive(true);
            // With a discount the cost text moves to the discount button, and the info label gets
            // the formatted percent plus the resource icon.
            if (this.m_percentDiscount > 0)
            {
                this.discountInfoContainer.SetActive(true);
                this.costLabel.gameObject.SetActive(false);
                this.costDiscountButtonLabel.text = costText;
                this.discountInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("researchwin_sale_event_discount_label"), NumericFormatter.ToDelimitedString(this.m_percentDiscount)) + " " + UIMarkup.GetResourceTextIcon(this.m_costType);
            }
            else
            {
                this.discountInfoContainer.SetActive(false);
                this.costLabel.gameObject.SetActive(true);
                this.costLabel.text = costText;
            }
        }
        else
        {
            this.costLabel.gameObject.SetActive(false);
            this.costButtonSprite.gameObject.SetActive(false);
            this.discountInfoContainer.SetActive(false);
        }
        // UpdateEnabled may call SetEnabled, which reruns UpdateUI when the flag changes; that
        // nested pass finds the flag already set and stops there.
        this.UpdateEnabled();
        this.UpdateSprite();
    }

    /// <summary>
    /// Picks the sprite for the level being offered: a locked troop shows level 1, an unlocked
    /// troop below max its next level, a maxed troop its current level; an unlocked troop at level
    /// 4 below max shows the level 5 sprite. Spells use their current level and coalitions the
    /// tag's own name.
    /// </summary>
    private void UpdateSprite()
    {
        string stringFromID = string.Empty;
        if (this.CategoryIsTroop())
        {
            int troopLevel = Main.GetInstance().pm.GetTroopLevel(this.m_type);
            if (!Main.GetInstance().pm.IsTroopUnlocked(this.m_type))
            {
                troopLevel = 1;
            }
            else if (!TroopConfig.UnitAtMaxLevel(this.m_type))
            {
                troopLevel++;
            }
            stringFromID = Util.GetUnitSpriteName(this.m_type, troopLevel, string.Empty);
            this.itemSprite.SetUISpriteNameUsingXmlId(stringFromID, false);
        }
        else if (this.m_category == 1)
        {
            int spellLevel = Main.GetInstance().pm.GetSpellLevel(this.m_type);
            stringFromID = Util.GetSpellSpriteName(this.m_type, spellLevel);
            this.itemSprite.SetUISpriteNameUsingXmlId(stringFromID, false);
        }
        else if (this.m_category == 5)
        {
            stringFromID = Tag.GetStringFromTag(this.m_type);
            this.itemSprite.SetUISpriteNameUsingXmlId(stringFromID, false);
        }
        // Resizes the sprite through WinMgr with a factor of 1.3 for every category.
        WinMgr.MakePixelPerfectTimesPercent(this.itemSprite, 1.3f);
    }

    /// <summary>
    /// Returning early on no change ends the UpdateUI/UpdateEnabled cycle; since m_enabled starts
    /// true, a first call with true does not redraw.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (this.m_enabled == enabled)
        {
            return;
        }
        this.m_enabled = enabled;
        this.UpdateUI();
    }

    /// <summary>
    /// Invalid forces m_enabled false without going through SetEnabled, and UpdateUI then hides the
    /// item widgets and skips UpdateEnabled. SetValid(true) recomputes the flag through the
    /// UpdateUI call below.
    /// </summary>
    public void SetValid(bool valid)
    {
        this.m_valid = valid;
        if (!this.m_valid)
        {
            this.m_enabled = false;
        }
        this.UpdateUI();
    }

    /// <summary>
    /// Enabled only when the building has an open research slot, the item is not on an expedition
    /// and ResearchAvailable passes; affordability does not count. The second part sets the upgrade
    /// window, timer, buy button and colours, overriding UpdateUI's styling for the cases it
    /// handles.
    /// </summary>
    private void UpdateEnabled()
    {
        bool enable = false;
        if (!this.m_armory.HasOpenResearchSlot())
        {
            enable = false;
        }
        else if (this.IsOnExpedition())
        {
            enable = false;
        }
        else if (this.ResearchAvailable())
        {
            enable = true;
        }
        this.SetEnabled(enable);
        if (this.m_armory != null)
        {
            // A locked Hannibal hides both the upgrade window and the buy button.
            if (this.m_type == TagEnum.general_hannibal && !Main.GetInstance().pm.IsTroopUnlocked(TagEnum.general_hannibal))
            {
                this.upgradingWin.SetActive(false);
                this.buyButton.SetActive(false);
            }
            else if (this.m_armory.IsResearching() && this.m_armory.IsItemBeingResearched(this.m_type))
            {
                // Checking activeSelf avoids calling SetActive on every FixedUpdate while research
                // runs.
                if (!this.upgradingWin.activeSelf)
                {
                    this.upgradingWin.SetActive(true);
                }
                // Refreshed on every FixedUpdate; the first argument is whether the building's
                // current research item is this one.
                this.timeLeftLabel.text = UIMarkup.GetTimeString(this.m_armory.GetArmoryResearchTimeLeft(this.m_armory.GetItemBeingResearched(true) == this.m_type), this.m_armory.HasArmoryTimeScale(this.m_type));
                this.buyButton.SetActive(false);
                this.backSprite.color = new Color(1f, 0.95f, 0f, 1f);
                this.nameLabel.color = new Color(1f, 1f, 1f, 1f);
                this.backSprite.spriteName = "buildingBackground";
                this.itemSprite.color = Color.white;
                this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonGreen";
            }
            else if (!this.m_armory.HasOpenResearchSlot())
            {
                // With no open research slot the other slots are greyed with a dead buy button;
                // only the cost label colour depends on CanAfford, white when affordable and
                // orange-red otherwise.
                if (CanAfford())
                {
                    this.upgradingWin.SetActive(false);
                    this.buyButton.SetActive(true);
                    this.backSprite.color = new Color(1f, 1f, 1f, 1f);
                    this.nameLabel.color = new Color(1f, 1f, 1f, 0.5f);
                    this.backSprite.spriteName = "buildingBackgroundDEAD";
                    this.itemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.65f);
                    this.costLabel.color = Color.white;
                    this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonDEAD";
                }
                else
                {
                    this.upgradingWin.SetActive(false);
                    this.buyButton.SetActive(true);
                    this.backSprite.color = new Color(1f, 1f, 1f, 1f);
                    this.nameLabel.color = new Color(1f, 1f, 1f, 0.5f);
                    this.backSprite.spriteName = "buildingBackgroundDEAD";
                    this.itemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.65f);
                    this.costLabel.color = new Color32((byte)249, (byte)86, (byte)42, byte.MaxValue);
                    this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonDEAD";
                }
            }
            else if (this.upgradingWin.activeSelf)
            {
                // An upgrade window still active here means this item is no longer in research, so
                // the green buy button returns.
                this.upgradingWin.SetActive(false);
                this.buyButton.SetActive(true);
                this.buyButton.transform.Find("BackSprite").GetComponent<UISprite>().spriteName = "ButtonGreen";
            }
            else if (this.IsOnExpedition())
            {
                // A general on an expedition has no buy button; cases not matched above leave the
                // current state unchanged.
                this.upgradingWin.SetActive(false);
                this.buyButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs every physics step for valid slots, so the time left and enabled state follow the
    /// research queue without other calls.
    /// </summary>
    public void FixedUpdate()
    {
        if (this.m_valid)
        {
            this.UpdateEnabled();
        }
    }

    /// <summary>
    /// Used only for the cost label colour when no research slot is open.
    /// </summary>
    private bool CanAfford()
    {
        return Main.GetInstance().pm.GetTotalStat(this.m_costType) >= this.m_costAmount;
    }

    /// <summary>
    /// Max-level items fail first. Only category 2 rejects locked troops; the other troop
    /// categories pass on building level alone. Example: a spell with temple requirement 3 and a
    /// war academy at level 2 fails.
    /// </summary>
    private bool ResearchAvailable()
    {
        if (this.CategoryIsTroop() && Main.GetInstance().pm.IsTroopUnlocked(this.m_type) && TroopConfig.UnitAtMaxLevel(this.m_type))
        {
            return false;
        }
        if (this.m_category == 1 && SpellMgr.instance.IsMaxLevel(this.m_type))
        {
            return false;
        }
        if (this.m_category == 5 && this.IsCoalitionMaxLevel())
        {
            return false;
        }
        int requiredLevel = 0;
        if (this.CategoryIsTroop())
        {
            requiredLevel = Util.GetBlacksmithRequirement(this.m_type);
        }
        else if (this.m_category == 1)
        {
            requiredLevel = Util.GetTempleRequirement(this.m_type);
        }
        else if (this.m_category == 5)
        {
            requiredLevel = Util.GetEmbassyRequirement(this.m_type);
        }
        if (this.m_category == 2 && !Main.GetInstance().pm.IsTroopUnlocked(this.m_type))
        {
            return false;
        }
        // requiredLevel stays 0 for an unknown category, so any building level passes.
        return this.GetReqBuildingLevel() >= requiredLevel;
    }

    /// <summary>
    /// Returns the non-event building with the highest level, or null when none is found. Starting
    /// at int.MinValue lets any level win, and the strict comparison keeps the first one found on a
    /// tie.
    /// </summary>
    private EntityController GetHighestLevelNonEventBuildingFound(TagEnum type)
    {
        EntityController result = null;
        int highestLevel = int.MinValue;
        foreach (EntityController building in Main.GetInstance().tagQuery.Get(type))
        {
            if (!building.IsEventBuilding())
            {
                if (building.GetLevel() > highestLevel)
                {
                    highestLevel = building.GetLevel();
                    result = building;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Level of the building that gates this category: the owning building for 0, castle for 2, war
    /// academy for 1, embassy for 5, and the best non-event oil or air barracks for 3 and 4. A
    /// missing building gives 0.
    /// </summary>
    private int GetReqBuildingLevel()
    {
        int buildingLevel = this.m_armory.GetLevel();
        if (this.m_category == 2)
        {
            EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.castle);
            buildingLevel = ((!(castle == null)) ? castle.GetLevel() : 0);
        }
        else if (this.m_category == 1)
        {
            EntityController warAcademy = Main.GetInstance().tagQuery.GetOne(TagEnum.war_academy);
            buildingLevel = ((!(warAcademy == null)) ? warAcademy.GetLevel() : 0);
        }
        else if (this.m_category == 5)
        {
            EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
            buildingLevel = ((!(embassy == null)) ? embassy.GetLevel() : 0);
        }
        else if (this.m_category == 3)
        {
            EntityController oilBarracks = this.GetHighestLevelNonEventBuildingFound(TagEnum.oil_barracks);
            buildingLevel = ((!(oilBarracks == null)) ? oilBarracks.GetLevel() : 0);
        }
        else if (this.m_category == 4)
        {
            EntityController airBarracks = this.GetHighestLevelNonEventBuildingFound(TagEnum.air_barracks);
            buildingLevel = ((!(airBarracks == null)) ? airBarracks.GetLevel() : 0);
        }
        return buildingLevel;
    }

    /// <summary>
    /// Looks up the tag named after the spell plus "_unlocked" and returns the level of the first
    /// spell factory upgrade config whose non-persistent player deltas include it. With no match it
    /// returns 0, so any existing spell factory counts as unlocking the spell.
    /// </summary>
    public int GetSpellUnlockRequirement(TagEnum spellType)
    {
        TagEnum unlockTag = Tag.GetTagFromString(Tag.GetStringFromTag(spellType) + "_unlocked");
        EntityConfig entityConfig = EntityConfig.Get(TagEnum.spell_factory);
        foreach (UpgradeConfig upgradeConfig in entityConfig.upgradeHelperConfig.upgradeConfigs)
        {
            int level = upgradeConfig.level;
            foreach (DeltaConfig delta in upgradeConfig.nonPersistentPlayerDeltas)
            {
                if (delta.tag == unlockTag)
                {
                    return level;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Reads the minimum level from the embassy's recipe for this coalition; it dereferences the
    /// embassy, so both callers here check that one exists first.
    /// </summary>
    public int GetCoalitionUnlockRequirement(TagEnum coalition)
    {
        EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        string recipeName = Util.GetCoalitionRecipeName(coalition);
        RecipeConfig recipe = embassy.GetRecipe(recipeName);
        return recipe.minLevel;
    }

    /// <summary>
    /// False when no spell factory exists; otherwise compares its level with the unlock level from
    /// GetSpellUnlockRequirement.
    /// </summary>
    public bool IsSpellUnlocked(TagEnum spellType)
    {
        EntityController spellFactory = Main.GetInstance().tagQuery.GetOne(TagEnum.spell_factory);
        return !(spellFactory == null) && spellFactory.GetLevel() >= this.GetSpellUnlockRequirement(spellType);
    }

    /// <summary>
    /// The &amp;&amp; stops before GetCoalitionUnlockRequirement when there is no embassy, which
    /// that method needs.
    /// </summary>
    public bool IsCoalitionUnlocked(TagEnum coalition)
    {
        EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        return !(embassy == null) && embassy.GetLevel() >= this.GetCoalitionUnlockRequirement(coalition);
    }

    private bool CategoryIsTroop()
    {
        return this.m_category == 0 || this.m_category == 2 || this.m_category == 3 || this.m_category == 4;
    }

    /// <summary>
    /// Uses &gt;= so any level at or past the config's maximum counts as maxed.
    /// </summary>
    private bool IsCoalitionMaxLevel()
    {
        int coalitionLevel = this.m_armory.pm.GetCoalitionLevel(this.m_type);
        EntityConfig entityConfig = EntityConfig.Get(this.m_type);
        CoalitionHelperConfig coalitionHelperConfig = entityConfig.coalitionHelperConfig;
        int maxLevel = coalitionHelperConfig.GetMaxLevel();
        return coalitionLevel >= maxLevel;
    }

    /// <summary>
    /// True when m_type is in the list from sm.GetAssignedGenerals on the owning building's pm;
    /// this blocks research and hides the buy button.
    /// </summary>
    private bool IsOnExpedition()
    {
        return this.m_armory.pm.sm.GetAssignedGenerals().Contains(this.m_type);
    }

    /// <summary>
    /// False while this item is in research and for a locked Hannibal; in UpdateUI a false result
    /// hides the cost label and discount container.
    /// </summary>
    private bool ShouldShowDiscount()
    {
        return (!this.m_armory.IsResearching() || !this.m_armory.IsItemBeingResearched(this.m_type)) && (this.m_type != TagEnum.general_hannibal || Main.GetInstance().pm.IsTroopUnlocked(this.m_type));
    }
}
