/*
 * Drives the same upgrade window when it shows the clearing of an expansion area. SetExpansion
 * stores the entity controller, shows the screenshot view and a single XP info bar, then calls the
 * window's UpdateUI. UpdateUI here fills a two-part cost of resources and citizens, the clear
 * time, and the instant price. Init must run first, and SetExpansion before UpdateUI or either
 * callback. UpgradeExpansionCallBack starts a timed clear or explains what is missing;
 * InstantExpansionCallBack prices the clear in gems and asks for confirmation before
 * StartInstantExpansionClear charges for it and completes it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UpgradeWinHelperExpansion
{
    /// <summary>
    /// Expansion entity set by SetExpansion; it is also the source of pm, costs, timings and
    /// citizen counts.
    /// </summary>
    private EntityController ec;
    private UpgradeWinController upgradeWin;

    public UpgradeWinHelperExpansion()
    {
    }

    public void Init(UpgradeWinController upgradeWin)
    {
        this.upgradeWin = upgradeWin;
    }

    /// <summary>
    /// Yes action of the InstantExpansionCallBack confirmation; it recomputes the shortfall and
    /// prices before charging.
    /// </summary>
    private void StartInstantExpansionClear()
    {
        TagEnum costType = ec.GetRampingCostType();
        int numResourcesNeeded = ec.GetRampingCostAmount() - ec.pm.GetTotalStat(costType);
        int resourceCost = BuyoutCalculator.ConvertResourcesToGems(numResourcesNeeded, costType);
        // The time price here uses FreeUnderFive, as the window and confirmation do, so the charge
        // matches the quoted price.
        int researchCost = BuyoutCalculator.ConvertTimeToGems(ec.GetJobTimeTotal(1), ec.FreeUnderFive());
        int crownCost = resourceCost + researchCost;
        int oldCrowns = ec.pm.GetTotalStat(TagEnum.GEMS);
        int oldCrownsEarned = 0;
        // Without enough gems the popup is shown and everything is left unchanged.
        if (oldCrowns < crownCost)
        {
            WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
            return;
        }
        else
        {
            // The analytics level is the purchased-expansion count plus one, that is, the clear
            // being bought.
            Analytics.Platform.SpendEvent("instant_upgrade", "wonder", string.Empty, TagEnum.GEMS, crownCost, Tag.GetStringFromTag(ec.entityId), ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED) + 1, 1, oldCrowns, oldCrownsEarned, null);
            ec.pm.DeductCrowns(costType, numResourcesNeeded, resourceCost, researchCost);
            // A shortfall is credited after charging, e.g. a cost of 800 with 300 held adds 500,
            // so stock reaches the full cost before the clear starts.
            if (numResourcesNeeded > 0)
            {
                oldCrowns = Main.GetInstance().pm.GetTotalStat(costType);
                oldCrownsEarned = Main.GetInstance().pm.GetTotalMaxStat(costType);
                Analytics.Platform.EarnEvent("buy_missing", "wonder", string.Empty, costType, numResourcesNeeded, 0, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED) + 1, 0, 0, oldCrowns, oldCrownsEarned);
                Main.GetInstance().pm.SimAdd(costType, numResourcesNeeded);
            }
            ec.StartInstantClear();
            NGUITools.SetActive(upgradeWin.gameObject, false);
            return;
        }
    }

    /// <summary>
    /// Timed clear, run directly or as the purchase popup's continuation; it closes the window.
    /// </summary>
    private void StartExpansion()
    {
        ec.StartClear();
        NGUITools.SetActive(upgradeWin.gameObject, false);
    }

    /// <summary>
    /// Always passes false to the window's refresh, so there is no display-only mode here.
    /// </summary>
    public void SetExpansion(EntityController target)
    {
        ec = target;

        // Title
        upgradeWin.titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_sure_clear"), ec.GetDisplayName());

        List<InfoBarData> upgradeBarDataList = new List<InfoBarData>();
        InfoBarData xpInfoBarData = new InfoBarData();
        // Update XP stats view
        xpInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_xp");
        xpInfoBarData.title = UIMarkup.upgradeColor + NumericFormatter.ToDelimitedString(ec.GetNextLevelAmount(TagEnum.XP));
        xpInfoBarData.hideChange = 1;
        xpInfoBarData.changedAmount = string.Empty;
        xpInfoBarData.spriteId = "icon_action_xp";
        upgradeBarDataList.Add(xpInfoBarData);

        // Rows go into duoInfoBarGrid, not the tactic grid used for coalitions, and old rows are
        // cleared first.
        Util.DestroyChildren(upgradeWin.duoInfoBarGrid.gameObject);
        for (int i = 0; i < upgradeBarDataList.Count; i++)
        {
            InfoBarController infoBarController = NGUITools.AddChild(upgradeWin.duoInfoBarGrid.gameObject, upgradeWin.duoInfoBar.gameObject).GetComponent<InfoBarController>();
            infoBarController.SetData(upgradeBarDataList[i]);
        }

        upgradeWin.screenShot.gameObject.SetActive(true);
        upgradeWin.spritePreview.gameObject.SetActive(false);

        upgradeWin.unitStatTopPanel.gameObject.SetActive(false);
        upgradeWin.statTopPanel.gameObject.SetActive(false);
        upgradeWin.statTopLargePanel.gameObject.SetActive(false);
        upgradeWin.screenShotLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("clear_expansion");

        upgradeWin.UpdateUI(false);
    }

    /// <summary>
    /// Builds a two-part cost: the ramping resource cost followed by citizens, each with its own
    /// colour. It also builds matching original-price text and the gem price for an instant clear.
    /// </summary>
    public void UpdateUI(bool displayOnly = false)
    {
        //Init
        TagEnum costType = TagEnum.NULL;
        int costAmount = 0;
        string costString = string.Empty;
        string timeString = string.Empty;

        TagEnum numResourceType = TagEnum.NULL;
        int numResourcesNeeded = 0;
        int resourceCost = 0;
        int researchCost = 0;
        int crownCost = 0;
        bool showDiscount = false;
        bool showCitizenDiscount = false;

        upgradeWin.unitStatTopPanel.SetActive(false);
        upgradeWin.tacticStatTopPanel.SetActive(false);
        upgradeWin.statTopLargePanel.SetActive(false);
        upgradeWin.statTopPanel.SetActive(false);
        upgradeWin.upgradesWin.SetActive(false);
        upgradeWin.upgradesBg.SetActive(false);
        upgradeWin.iconSprite.transform.localPosition = new Vector3(172, -189, 0);
        upgradeWin.iconBacking.SetActive(false);

        // Clears under way count toward the age limit, e.g. with a limit of 5, four bought plus
        // one clearing blocks another.
        int numClears = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED) + ec.GetNumExpansionsBeingCleared();
        int myAge = ec.pm.GetAge();
        if (numClears >= ec.GetAgeLimit(myAge))
        {
            upgradeWin.reqLabel.gameObject.SetActive(true);
            upgradeWin.upgradeButton.SetActive(false);
            NGUITools.SetActive(upgradeWin.instantButton, false);
            // At the final age, or with no town hall in the current world, the label says
            // expansion is not possible; otherwise it names the next age.
            if (myAge == GlobalVars.NUM_AGES || Util.GetCurrentWorldTownHall() == null)
            {
                upgradeWin.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_cant_expand");
            }
            else
            {
                upgradeWin.reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_expand_age"), Age.GetAgeName(myAge + 1));
            }
        }
        else
        {
            upgradeWin.reqLabel.gameObject.SetActive(false);
            upgradeWin.upgradeButton.SetActive(true);
            NGUITools.SetActive(upgradeWin.instantButton, true);

            costType = ec.GetRampingCostType();
            costAmount = ec.GetRampingCostAmount();
            timeString = UIMarkup.GetTimeString(ec.GetNextClearTime(), false);
            // The error colour is prepended with no closing markup; the citizen part below writes
            // its own colour before its text.
            if (costAmount > Main.GetInstance().pm.GetTotalStat(costType))
            {
                costString += UIMarkup.errorColor;
            }
            costString += NumericFormatter.ToDelimitedString(costAmount) + UIMarkup.GetResourceTextIcon(costType);

            int originalCostAmount = ec.GetOriginalCostAmount();
            if (originalCostAmount != costAmount)
            {
                upgradeWin.costDiscountLabel.text = UIMarkup.discountColor;
            }
            else
            {
                upgradeWin.costDiscountLabel.text = UIMarkup.baseColor;
            }

            upgradeWin.costOriginalLabel.text = NumericFormatter.ToDelimitedString(originalCostAmount) + UIMarkup.GetResourceTextIcon(costType);
            upgradeWin.costDiscountLabel.text += costString;

            int percentOff = ec.GetPercentDiscount();
            showDiscount = percentOff > 0;

            upgradeWin.percentOffLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_event_discount_label"), NumericFormatter.ToDelimitedString(percentOff)) + " " + UIMarkup.GetResourceTextIcon(costType);

            // costType and costAmount are reused for the citizen part, with BUILDERS used for the
            // icon.
            costType = TagEnum.BUILDERS;
            costAmount = ec.NumCitizensConsumed();

            if (costAmount > Main.GetInstance().citizenManager.GetNumCitizensAvailable())
            {
                costString += UIMarkup.errorColor;
            }
            else
            {
                costString += UIMarkup.baseColor;
            }

            string costString2 = NumericFormatter.ToDelimitedString(costAmount) + UIMarkup.GetResourceTextIcon(costType);

            costString += " " + costString2;

            originalCostAmount = ec.GetOriginalNumCitizens();
            // Citizen colour follows this priority: shortage over discount over base.
            // showCitizenDiscount is set only when enough citizens are available and the count
            // differs from the original.
            if (costAmount > Main.GetInstance().citizenManager.GetNumCitizensAvailable())
            {
                upgradeWin.costDiscountLabel.text += " " + UIMarkup.errorColor;
            }
            else if (originalCostAmount != costAmount)
            {
                showCitizenDiscount = true;
                upgradeWin.costDiscountLabel.text += " " + UIMarkup.discountColor;
            }
            else
            {
                upgradeWin.costDiscountLabel.text += " " + UIMarkup.baseColor;
            }
            upgradeWin.costOriginalLabel.text += " " + costString2;

            upgradeWin.costDiscountLabel.text += costString2;

            // Gem pricing matches StartInstantExpansionClear and InstantExpansionCallBack.
            numResourceType = ec.GetRampingCostType();
            numResourcesNeeded = ec.GetRampingCostAmount() - ec.pm.GetTotalStat(numResourceType);
            resourceCost = BuyoutCalculator.ConvertResourcesToGems(numResourcesNeeded, numResourceType);
            researchCost = BuyoutCalculator.ConvertTimeToGems(ec.GetJobTimeTotal(1), ec.FreeUnderFive());
            crownCost = resourceCost + researchCost;
        }

        upgradeWin.upgradeLabel.text = costString;
        upgradeWin.upgradeTimeLabel.text = "[time]" + timeString;
        upgradeWin.UpdateButtonLabels(showDiscount, showCitizenDiscount, true);

        // Same held-or-full rule as the coalition helper: when short, only the held stock is shown
        // beside the gem price.
        int upgradeCrownAmount = ec.GetRampingCostAmount();
        if (numResourcesNeeded > 0)
        {
            upgradeCrownAmount = ec.pm.GetTotalStat(numResourceType);
        }
        upgradeWin.instantLabel.text = Util.GetCostButtonText(numResourceType, upgradeCrownAmount, TagEnum.GEMS, crownCost, false);
        upgradeWin.instantTimeLabel.text = "[time]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");

        // Checked only while the limit label is hidden: the instant button is hidden below age 2,
        // or when the clear time costs no gems.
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

        upgradeWin.upgradesWin.SetActive(false);
        upgradeWin.upgradesBg.SetActive(false);
        upgradeWin.statTopPanel.SetActive(false);
        upgradeWin.statTopLargePanel.SetActive(false);
        upgradeWin.unitStatTopPanel.transform.Find("TopStatPanel").GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Blocked expansions only get a message. Otherwise CanClear decides between starting and
    /// explaining why not, checked in order: the age limit, then resources and citizens both short,
    /// then only resources short, then citizens.
    /// </summary>
    public void UpgradeExpansionCallBack()
    {
        //Init
        if (ec.IsBlocked())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_expansion_blocked"));
            return;
        }

        if (ec.CanClear())
        {
            StartExpansion();
        }
        else
        {
            // This count does not add clears in progress, while the one in UpdateUI does.
            int numClears = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
            int myAge = ec.pm.GetAge();
            int numResourcesNeeded = ec.GetRampingCostAmount() - ec.pm.GetTotalStat(ec.GetRampingCostType());
            int citizenMax = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
            int citizensConsumed = ec.NumCitizensConsumed();

            if (numClears >= ec.GetAgeLimit(myAge))
            {
                if (myAge == GlobalVars.NUM_AGES || Util.GetCurrentWorldTownHall() == null)
                {
                    GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_cant_expand") + UIMarkup.endMarkup);
                }
                else
                {
                    GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_expand_age"), Age.GetAgeName(myAge + 1), Util.GetCurrentWorldTownHall().GetDisplayName()) + UIMarkup.endMarkup);
                }
            }
            else if (numResourcesNeeded > 0 && citizenMax < citizensConsumed)
            {
                // When both are short, one combined popup is shown with no continuation, so the
                // clear is not started from it.
                WinMgr.GetInstance().ShowResourceBuyAndWorkerFinishPopup(citizensConsumed, numResourcesNeeded, ec.GetRampingCostType(), string.Empty, ec.name, ec.GetLevel(), null);
            }
            else if (numResourcesNeeded > 0)
            {
                // When only resources are short, the purchase popup continues into StartExpansion.
                WinMgr.GetInstance().ShowResourceBuyPopup(numResourcesNeeded, ec.GetRampingCostType(), "expansion_item", ec.name, 1, new System.Action(StartExpansion));
            }
            else
            {
                // The remaining case treats citizens as the blocker and shows the worker popup
                // with the available and required counts.
                Analytics.GetEvent<DialogEvent>().View("worker_finish_popup", ec.name, ec.GetLevel());
                WinMgr.GetInstance().ShowWorkerFinishPopup(citizenMax, citizensConsumed);
            }
        }
    }

    /// <summary>
    /// Handler for the instant button: a blocked check, a storage check for the shortfall, then a
    /// confirmation whose yes action is StartInstantExpansionClear.
    /// </summary>
    public void InstantExpansionCallBack()
    {
        if (ec.IsBlocked())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_expansion_blocked"));
            return;
        }
        else
        {
            TagEnum costType = ec.GetRampingCostType();
            int numResourcesNeeded = ec.GetRampingCostAmount() - ec.pm.GetTotalStat(costType);
            int resourcePrice = BuyoutCalculator.ConvertResourcesToGems(numResourcesNeeded, costType);
            int researchPrice = BuyoutCalculator.ConvertTimeToGems(ec.GetJobTimeTotal(1), ec.FreeUnderFive());
            int allStuffPrice = resourcePrice + researchPrice;

            if (!upgradeWin.StorageCheck(numResourcesNeeded, costType))
            {
                return;
            }

            string titleText = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
            string bodyText = string.Empty;

            // A total under one gem switches to the free confirmation text, e.g. when both price
            // parts come out as zero.
            if (allStuffPrice < 1)
            {
                bodyText = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free");
            }
            else
            {
                int upgradeCrownAmount = ec.GetRampingCostAmount();
                if (numResourcesNeeded > 0)
                {
                    upgradeCrownAmount = ec.pm.GetTotalStat(costType);
                }
                bodyText = Util.GetInstantBuyoutConfirmText(costType, upgradeCrownAmount, TagEnum.GEMS, allStuffPrice);
            }
            WinMgr.GetInstance().ShowYesNoPopup(titleText, bodyText, false, 0f, new System.Action(StartInstantExpansionClear));
        }
    }
}
