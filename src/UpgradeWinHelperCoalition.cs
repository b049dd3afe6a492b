/*
 * Drives the upgrade window when it shows a coalition level-up. SetCoalition stores the coalition
 * type and entity controller, fills the title, icon, description and a grid of info bars comparing
 * the current and next level, then calls the window's UpdateUI. Init must run first, and
 * SetCoalition must run before UpdateUI or either callback, because they all read m_type, ec and
 * upgradeWin. UpgradeCoalitionCallBack leads to timed research, possibly through a resource
 * purchase popup. InstantCoalitionCallBack prices the job in gems and asks for confirmation before
 * StartInstantCoalitionUpgrade charges for it and finishes it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UpgradeWinHelperCoalition
{
    /// <summary>
    /// Coalition type set by SetCoalition; every later level, cost and config lookup is keyed on
    /// it.
    /// </summary>
    private TagEnum m_type;
    /// <summary>
    /// Entity controller passed to SetCoalition; research is started on it, and its pm supplies
    /// levels, stats and age.
    /// </summary>
    private EntityController ec;
    /// <summary>
    /// Window set by Init; it is written by every display method and hidden once research starts.
    /// </summary>
    private UpgradeWinController upgradeWin;

    public UpgradeWinHelperCoalition()
    {
    }

    /// <summary>
    /// Must be called before any other method, since each of them reads upgradeWin.
    /// </summary>
    public void Init(UpgradeWinController upgradeWin)
    {
        this.upgradeWin = upgradeWin;
    }

    /// <summary>
    /// Timed research path, run either directly or as the continuation of the resource purchase
    /// popup; the window closes once research starts.
    /// </summary>
    private void StartCoalitionResearch()
    {
        ec.StartResearch(m_type);
        NGUITools.SetActive(upgradeWin.gameObject, false);
    }

    /// <summary>
    /// Yes action of the InstantCoalitionCallBack confirmation. Prices are recomputed here from the
    /// stats at the moment of the click, not carried over from the popup.
    /// </summary>
    private void StartInstantCoalitionUpgrade()
    {
        int currentLevel = ec.pm.GetCoalitionLevel(m_type);
        EntityConfig config = EntityConfig.Get(m_type);
        CoalitionHelperConfig helperConfig = config.coalitionHelperConfig;
        TagEnum resourceType = helperConfig.GetResearchResourceKey(currentLevel + 1);
        // Shortfall of the next level's resource: 500 needed with 200 on hand gives 300, which is
        // then priced in gems; with 700 on hand the value is -200.
        int numResourcesNeeded = helperConfig.GetResearchResourceAmount(currentLevel + 1) - Main.GetInstance().pm.GetTotalStat(resourceType);
        int resourceCost = BuyoutCalculator.ConvertResourcesToGems(numResourcesNeeded, resourceType);
        int researchCost = BuyoutCalculator.ConvertTimeToGems(helperConfig.GetResearchTime(currentLevel + 1), false);
        // Total gems are the shortfall price plus the price of skipping the full research time.
        int crownCost = resourceCost + researchCost;
        int oldCrowns = ec.pm.GetTotalStat(TagEnum.GEMS);
        int oldCrownsEarned = 0;
        // Without enough gems the not-enough popup is shown, and nothing is charged or started.
        if (oldCrowns < crownCost)
        {
            WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
            return;
        }
        else
        {
            // Logged before the deduction, so oldCrowns is the gem balance from before the
            // purchase.
            Analytics.Platform.SpendEvent("instant_upgrade", "spell", string.Empty, TagEnum.GEMS, crownCost, Tag.GetStringFromTag(m_type), currentLevel + 1, 1, oldCrowns, oldCrownsEarned, null);
            ec.pm.DeductCrowns(resourceType, numResourcesNeeded, resourceCost, researchCost);
            // When short, the pre-credit stock and max are logged, then the shortfall is credited
            // with SimAdd, bringing stock up to the required amount, e.g. 200 + 300 = 500.
            if (numResourcesNeeded > 0)
            {
                oldCrowns = Main.GetInstance().pm.GetTotalStat(resourceType);
                oldCrownsEarned = Main.GetInstance().pm.GetTotalMaxStat(resourceType);
                Analytics.Platform.EarnEvent("buy_missing", "spell", string.Empty, resourceType, numResourcesNeeded, 0, 0, 0, 0, Tag.GetStringFromTag(m_type), currentLevel + 1, 0, 0, oldCrowns, oldCrownsEarned);
                Main.GetInstance().pm.SimAdd(resourceType, numResourcesNeeded);
            }
            // Research is completed instantly only after gems and resources are settled; then the
            // window closes.
            ec.StartInstantResearch(m_type);
            NGUITools.SetActive(upgradeWin.gameObject, false);
            return;
        }
    }

    /// <summary>
    /// Entry point for showing a coalition: it stores the type and target, then rebuilds every info
    /// bar. displayOnly picks the title text key and is passed on to the window's UpdateUI.
    /// </summary>
    public void SetCoalition(TagEnum type, EntityController target, bool displayOnly = false)
    {
        m_type = type;
        ec = target;
        // The level is read from Main's pm here, while the callbacks read it through ec.pm; the
        // next level is always current plus one.
        int currentLevel = Main.GetInstance().pm.GetCoalitionLevel(m_type);
        int nextLevel = currentLevel + 1;
        EntityConfig config = EntityConfig.Get(m_type);
        CoalitionHelperConfig helperConfig = config.coalitionHelperConfig;

        //Title
        string locKey = !displayOnly ? "upgrade_sure_level_two" : "upgrade_upgrading_sure_level_two";
        string type_name = config.GetDisplayName(null);
        // The localized format receives the display name and the next level, e.g. at level 3 it is
        // filled with the name and 4.
        upgradeWin.titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(locKey), type_name, nextLevel);

        //Icon
        upgradeWin.iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(type));
        // The icon is scaled to twice its pixel-perfect size.
        WinMgr.MakePixelPerfectTimesPercent(upgradeWin.iconSprite, 2f);

        // Shows the sprite preview instead of the screenshot, which is the reverse of the
        // expansion layout.
        upgradeWin.screenShot.gameObject.SetActive(false);
        upgradeWin.spritePreview.gameObject.SetActive(true);
        upgradeWin.iconBacking.SetActive(false);

        //Body label
        upgradeWin.troopBodyLabel.text = config.GetDescription(null);

        List<BoostEffectConfig> configListLevelOne = helperConfig.GetEffects(currentLevel);
        List<BoostEffectConfig> configListLevelTwo = helperConfig.GetEffects(nextLevel);
        List<InfoBarData> upgradeBarDataList = new List<InfoBarData>();
        // The first row is always the XP reward for the next level, with its change column hidden.
        InfoBarData xpInfoBarData = new InfoBarData();

        //Update XP stats view
        xpInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_xp");
        xpInfoBarData.title = UIMarkup.upgradeColor + NumericFormatter.ToDelimitedString(helperConfig.GetXP(nextLevel));
        xpInfoBarData.hideChange = 1;
        xpInfoBarData.changedAmount = string.Empty;
        xpInfoBarData.spriteId = "icon_action_xp";
        upgradeBarDataList.Add(xpInfoBarData);

        //Gather buildings boost data
        for (int config2Index = 0; config2Index < configListLevelTwo.Count; config2Index++)
        {
            BoostEffectConfig config2 = configListLevelTwo[config2Index];

            for (int config1Index = 0; config1Index < configListLevelOne.Count; config1Index++)
            {
                BoostEffectConfig config1 = configListLevelOne[config1Index];

                // shouldShow is read from the next-level effect only.
                if (config2.shouldShow && config2.type == config1.type)
                {
                    InfoBarData boostInfoBarData = new InfoBarData();
                    boostInfoBarData.max = 1.0f;
                    boostInfoBarData.current = 0;
                    boostInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(config2.effectTitle);

                    // Percent and flat effects differ only in the % suffix. The title shows the
                    // boosted current value and the change is next minus current, e.g. 10 and 15
                    // give 10% with a change of 5%.
                    if(config1.isPercent)
                    {
                        int oldValue = config1.GetCoalitionBoostedAmount(Main.GetInstance().pm);
                        int newValue = config2.GetCoalitionBoostedAmount(Main.GetInstance().pm);
                        boostInfoBarData.title = NumericFormatter.ToDelimitedString(oldValue) + "%";
                        boostInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(newValue - oldValue) + "%";
                    }
                    else
                    {
                        int oldValue = config1.GetCoalitionBoostedAmount(Main.GetInstance().pm);
                        int newValue = config2.GetCoalitionBoostedAmount(Main.GetInstance().pm);
                        boostInfoBarData.title = NumericFormatter.ToDelimitedString(oldValue);
                        boostInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(newValue - oldValue);
                    }

                    boostInfoBarData.spriteId = config2.effectSpriteID;
                    upgradeBarDataList.Add(boostInfoBarData);
                }
            }
        }

        //Gather new coalition troop data
        List<CoalitionTroopConfig> configListLevelOneCoalition = helperConfig.GetCoalitionTroops(currentLevel);
        List<CoalitionTroopConfig> configListLevelTwoCoalition = helperConfig.GetCoalitionTroops(nextLevel);

        for (int config2Index = 0; config2Index < configListLevelTwoCoalition.Count; config2Index++)
        {
            for (int config1Index = 0; config1Index < configListLevelOneCoalition.Count; config1Index++)
            {
                CoalitionTroopConfig config1 = configListLevelOneCoalition[config1Index];
                CoalitionTroopConfig config2 = configListLevelTwoCoalition[config2Index];

                if (config1.type == config2.type)
                {
                    // The name comes from the next-level troop config's type and level.
                    string type_name2 = TroopConfig.GetDisplayName(config2.type, config2.level);

                    //Amount
                    int newValue = config2.amount;
                    int oldValue = config1.amount;
                    int changed_amount = newValue - oldValue;

                    InfoBarData unitAmountInfoBarData = new InfoBarData();
                    unitAmountInfoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_amount_title"), type_name2);
                    unitAmountInfoBarData.title = NumericFormatter.ToDelimitedString(oldValue);
                    // changedAmount is left unset unless the count grows: 4 to 6 sets 2, while 6
                    // to 6 or a drop sets nothing.
                    if (changed_amount > 0)
                    {
                        unitAmountInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(changed_amount);
                    }

                    unitAmountInfoBarData.spriteId = "icon_action_wave_size";
                    upgradeBarDataList.Add(unitAmountInfoBarData);

                    //Level
                    newValue = config2.level;
                    oldValue = config1.level;
                    // The change is computed from the two troop config levels, and the row title
                    // below shows the current troop level.
                    int changed_level = newValue - oldValue;

                    InfoBarData unitLevelInfoBarData = new InfoBarData();
                    unitLevelInfoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_level_title"), type_name2);
                    unitLevelInfoBarData.title = NumericFormatter.ToDelimitedString(oldValue);
                    if (changed_level > 0)
                    {
                        unitLevelInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(changed_level);
                    }
                    unitLevelInfoBarData.spriteId = "icon_action_boost_amount";
                    upgradeBarDataList.Add(unitLevelInfoBarData);
                }
            }
        }

        //Gather Cost Data
        EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if (embassy != null)
        {
            string recipeName = Util.GetCoalitionRecipeName(m_type);
            RecipeConfig recipeConfig = embassy.GetRecipe(recipeName);
            if (recipeConfig != null)
            {
                List<DeltaConfig> levelOneInputRecipes = recipeConfig.GetInputs(currentLevel);
                List<DeltaConfig> levelTwoInputRecipes = recipeConfig.GetInputs(nextLevel);
                for (int buildInput1Index = 0; buildInput1Index < levelOneInputRecipes.Count; buildInput1Index++)
                {
                    DeltaConfig config1 = levelOneInputRecipes[buildInput1Index];
                    for (int buildInput2Index = 0; buildInput2Index < levelTwoInputRecipes.Count; buildInput2Index++)
                    {
                        DeltaConfig config2 = levelTwoInputRecipes[buildInput2Index];
                        // Inputs are matched by tag. newValue holds the current-level amount and
                        // oldValue the next-level one, so the title shows the current cost and the
                        // change is next minus current, e.g. 1,000 to 1,500 shows 1,000 with 500.
                        if (config1.tag == config2.tag)
                        {
                            int newValue = config1.GetAmount();
                            int oldValue = config2.GetAmount();
                            int changedAmount = oldValue - newValue;
                            // The subtitle key and the sprite id are both built from the input's
                            // tag string.
                            string costType = Tag.GetStringFromTag(config1.tag) + "_cost_title";
                            InfoBarData inputCostInfoBarData = new InfoBarData();
                            inputCostInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(costType);
                            inputCostInfoBarData.title = NumericFormatter.ToDelimitedString(newValue);
                            if (changedAmount > 0)
                            {
                                inputCostInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(changedAmount);
                            }
                            inputCostInfoBarData.spriteId = "icon_action_" + Tag.GetStringFromTag(config1.tag);
                            upgradeBarDataList.Add(inputCostInfoBarData);
                        }
                    }
                }
            }
        }

        // Old bars are destroyed before new ones are instantiated from the duoInfoBar template, so
        // repeated calls do not stack rows.
        Util.DestroyChildren(upgradeWin.tacticInfoBarGrid.gameObject);
        for (int i = 0; i < upgradeBarDataList.Count; i++)
        {
            InfoBarController infoBarController = NGUITools.AddChild(upgradeWin.tacticInfoBarGrid.gameObject, upgradeWin.duoInfoBar.gameObject).GetComponent<InfoBarController>();
            infoBarController.SetData(upgradeBarDataList[i]);
        }

        // The grids are flagged to reposition because their children changed.
        upgradeWin.tacticInfoBarGrid.repositionNow = true;
        upgradeWin.troopBodyLabel.gameObject.SetActive(true);
        upgradeWin.buttonGrid.repositionNow = true;
        // Cost and button refresh is handed to the window last, after the grid is built.
        upgradeWin.UpdateUI(displayOnly);
    }

    /// <summary>
    /// Fills the cost, time and button labels for the next research level and decides which buttons
    /// show. While the embassy is below the required level, all cost values stay zero or empty, so
    /// these labels come out blank.
    /// </summary>
    public void UpdateUI(bool displayOnly = false)
    {
        //Init
        int nextResearchResourceAmount = 0;
        string costString = string.Empty;
        string timeString = string.Empty;
        double researchTime = 0;
        TagEnum resourceType = TagEnum.NULL;
        int numResourcesNeeded = 0;
        int resourceCost = 0;
        int researchCost = 0;
        int crownCost = 0;
        bool showDiscount = false;

        upgradeWin.unitStatTopPanel.SetActive(false);
        upgradeWin.tacticStatTopPanel.SetActive(true);
        upgradeWin.upgradesWin.SetActive(false);
        upgradeWin.upgradesBg.SetActive(false);

        //Config
        EntityConfig config = EntityConfig.Get(m_type);
        CoalitionHelperConfig helperConfig = config.coalitionHelperConfig;

        upgradeWin.leagueStrengthTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_strength_title");
        upgradeWin.leagueWeaknessTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_weakness_title");
        upgradeWin.leagueStrengthDesc.text = config.GetStrengthDescription();
        upgradeWin.leagueWeaknessDesc.text = config.GetWeaknessDescription();

        // A missing embassy counts as level 0, so it fails any requirement above 0.
        int reqLevel = Util.GetEmbassyRequirement(m_type);
        EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        int embassyLevel = embassy == null ? 0 : embassy.GetLevel();

        // Below the requirement, the requirement label replaces both buttons; reqLabel's active
        // state also decides later whether the instant-button check runs.
        if (embassyLevel < reqLevel)
        {
            upgradeWin.reqLabel.gameObject.SetActive(true);
            upgradeWin.upgradeButton.SetActive(false);
            NGUITools.SetActive(upgradeWin.instantButton, false);
            upgradeWin.reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), reqLevel, Main.GetInstance().miscMessagesMgr.GetWithLoc("embassy_postfix"));
        }
        else
        {
            upgradeWin.reqLabel.gameObject.SetActive(false);
            upgradeWin.upgradeButton.SetActive(!displayOnly);
            NGUITools.SetActive(upgradeWin.instantButton, !displayOnly);
            int researchLevel = Main.GetInstance().pm.GetCoalitionLevel(m_type) + 1;
            resourceType = helperConfig.GetResearchResourceKey(researchLevel);
            nextResearchResourceAmount = helperConfig.GetResearchResourceAmount(researchLevel);
            researchTime = helperConfig.GetResearchTime(researchLevel);

            // The amount is wrapped in the error colour when the player holds less than it.
            if (nextResearchResourceAmount > Main.GetInstance().pm.GetTotalStat(resourceType))
            {
                costString += UIMarkup.errorColor + NumericFormatter.ToDelimitedString(nextResearchResourceAmount) + UIMarkup.endMarkup;
            }
            else
            {
                costString += NumericFormatter.ToDelimitedString(nextResearchResourceAmount);
            }

            costString += UIMarkup.GetResourceTextIcon(resourceType);

            int originalResourceAmount = helperConfig.GetOriginalResearchResourceAmount(researchLevel);
            // The colour marks a discount when the configured original amount differs from the
            // current one; the colour markup is written first and the cost text is appended after
            // it.
            if (originalResourceAmount != nextResearchResourceAmount)
            {
                upgradeWin.costDiscountLabel.text = UIMarkup.discountColor;
            }
            else
            {
                upgradeWin.costDiscountLabel.text = UIMarkup.baseColor;
            }

            upgradeWin.costOriginalLabel.text = NumericFormatter.ToDelimitedString(originalResourceAmount) + UIMarkup.GetResourceTextIcon(resourceType);
            upgradeWin.costDiscountLabel.text += costString;

            int percentOff = helperConfig.GetResearchPercentDiscount(researchLevel);
            // The discount badge shows only for a positive percent.
            showDiscount = percentOff > 0;
            upgradeWin.percentOffLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_event_discount_label"), NumericFormatter.ToDelimitedString(percentOff)) + " " + UIMarkup.GetResourceTextIcon(resourceType);

            timeString = UIMarkup.GetTimeString(researchTime, false);

            // Same gem pricing as StartInstantCoalitionUpgrade, so the button price matches the
            // charge.
            numResourcesNeeded = nextResearchResourceAmount - Main.GetInstance().pm.GetTotalStat(resourceType);
            resourceCost = BuyoutCalculator.ConvertResourcesToGems(numResourcesNeeded, resourceType);
            researchCost = BuyoutCalculator.ConvertTimeToGems(researchTime, false);
            crownCost = resourceCost + researchCost;
        }

        upgradeWin.upgradeLabel.text = costString;
        upgradeWin.upgradeTimeLabel.text = "[time]" + timeString;
        upgradeWin.UpdateButtonLabels(showDiscount, false, !displayOnly);

        // The instant button shows the full resource amount when stock covers it. When short, it
        // shows only the stock on hand, e.g. 200 of 500, with the other 300 folded into crownCost.
        int upgradeCrownAmount = nextResearchResourceAmount;
        if (numResourcesNeeded > 0)
        {
            upgradeCrownAmount = ec.pm.GetTotalStat(resourceType);
        }
        upgradeWin.instantLabel.text = Util.GetCostButtonText(resourceType, upgradeCrownAmount, TagEnum.GEMS, crownCost, false);
        upgradeWin.instantTimeLabel.text = "[time]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");

        // Only when the requirement is met: the instant button is hidden below age 2, or when
        // skipping the research time costs no gems.
        if (!upgradeWin.reqLabel.gameObject.activeSelf)
        {
            if (ec.pm.GetAge() < 2 || researchCost < 1)
            {
                NGUITools.SetActive(upgradeWin.instantButton, false);
            }
            else
            {
                NGUITools.SetActive(upgradeWin.instantButton, !displayOnly);
            }
        }

        // Panels are set again after the button work, leaving the tactic panel as the only top
        // stat panel shown.
        upgradeWin.upgradesWin.SetActive(false);
        upgradeWin.upgradesBg.SetActive(false);
        upgradeWin.unitStatTopPanel.SetActive(false);
        upgradeWin.tacticStatTopPanel.SetActive(true);
        upgradeWin.statTopPanel.SetActive(false);
        upgradeWin.statTopLargePanel.SetActive(false);
        // The scroll position is reset through the unit panel's TopStatPanel child, which must
        // exist for this to work.
        upgradeWin.unitStatTopPanel.transform.Find("TopStatPanel").GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Handler for the timed-upgrade button. Checks run in this order: the level cap set by the
    /// embassy, the entity already upgrading, a free research slot, then the max level.
    /// </summary>
    public void UpgradeCoalitionCallBack()
    {
        //Init
        int currentLevel = ec.pm.GetCoalitionLevel(m_type);

        EntityConfig config = EntityConfig.Get(m_type);
        CoalitionHelperConfig helperConfig = config.coalitionHelperConfig;

        int currentCoalitionLevel = ec.pm.GetCoalitionLevel(m_type);
        int levelAllowed = ec.pm.GetCoalitionLevelAllowed(m_type);

        // A current level at or above the allowed level means the embassy must level up first; the
        // message names the required embassy level.
        if (currentCoalitionLevel >= levelAllowed)
        {
            int levelReq = Util.GetEmbassyRequirement(m_type);
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), levelReq, Util.GetDisplayName(TagEnum.embassy, -1)));
            return;
        }

        if (ec.IsUpgrading())
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_finish_upgrading"), ec.GetDisplayName(), config.GetDisplayName(null)));
            return;
        }
        if (!ec.HasOpenResearchSlot())
        {
            upgradeWin.OnNoResearchSlotsAvailable();
            return;
        }
        // At or above the max level nothing happens, and no message is shown.
        if (currentLevel < helperConfig.GetMaxLevel())
        {
            TagEnum resourceType = helperConfig.GetResearchResourceKey(currentLevel + 1);
            int resourceNeeded = helperConfig.GetResearchResourceAmount(currentLevel + 1);
            int resourceOnHand = ec.pm.GetTotalStat(resourceType);
            // When short, the purchase popup receives the shortfall with StartCoalitionResearch as
            // its continuation, e.g. 500 needed with 200 held asks to buy 300.
            if (resourceOnHand < resourceNeeded)
            {
                int needToBuy = resourceNeeded - resourceOnHand;
                WinMgr.GetInstance().ShowResourceBuyPopup(needToBuy, resourceType, "coalition", "research_" + Tag.GetStringFromTag(m_type), currentLevel + 1, new System.Action(StartCoalitionResearch));
                return;
            }
            StartCoalitionResearch();
        }
    }

    /// <summary>
    /// Handler for the instant button. It applies the same embassy cap, then checks storage and
    /// shows a confirmation whose yes action is StartInstantCoalitionUpgrade; it does not check
    /// running research, slots or max level.
    /// </summary>
    public void InstantCoalitionCallBack()
    {
        //Init
        int currentLevel = ec.pm.GetCoalitionLevel(m_type);

        EntityConfig config = EntityConfig.Get(m_type);
        CoalitionHelperConfig helperConfig = config.coalitionHelperConfig;

        int currentCoalitionLevel = ec.pm.GetCoalitionLevel(m_type);
        int levelAllowed = ec.pm.GetCoalitionLevelAllowed(m_type);

        if (currentCoalitionLevel >= levelAllowed)
        {
            int levelReq = Util.GetEmbassyRequirement(m_type);
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), levelReq, Util.GetDisplayName(TagEnum.embassy, -1)));
        }
        else
        {
            TagEnum resourceType = helperConfig.GetResearchResourceKey(currentLevel + 1);
            int resourceAmountToUpgrade = helperConfig.GetResearchResourceAmount(currentLevel + 1);
            int numResourcesToBuy = resourceAmountToUpgrade - Main.GetInstance().pm.GetTotalStat(resourceType);

            int resourcePrice = BuyoutCalculator.ConvertResourcesToGems(numResourcesToBuy, resourceType);
            int researchPrice = BuyoutCalculator.ConvertTimeToGems(helperConfig.GetResearchTime(currentLevel + 1), false);
            int allStuffPrice = resourcePrice + researchPrice;

            // If the storage check for the bought amount fails, this method returns without
            // showing any popup.
            if (!upgradeWin.StorageCheck(numResourcesToBuy, resourceType))
            {
                return;
            }

            // The confirmation text uses the same held-or-full amount rule as the instant button
            // in UpdateUI.
            int upgradeCrownAmount = resourceAmountToUpgrade;
            if (numResourcesToBuy > 0)
            {
                upgradeCrownAmount = ec.pm.GetTotalStat(resourceType);
            }
            string titleText = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
            string bodyText = Util.GetInstantBuyoutConfirmText(resourceType, upgradeCrownAmount, TagEnum.GEMS, allStuffPrice);
            WinMgr.GetInstance().ShowYesNoPopup(titleText, bodyText, false, 0f, new System.Action(StartInstantCoalitionUpgrade));
        }
    }
}
