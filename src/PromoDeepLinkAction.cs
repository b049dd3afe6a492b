/*
 * Opens the promotion window that a promo deep link points to. DoAction first checks, in order,
 * that the world is initialized and that the player is not visiting, in battle or away at war, in
 * the map editor, or in the tutorial or rails flow. It also checks that promos can be shown. Each
 * failure except the first posts a localized error and stops. It then sets flags from promoType
 * and picks which promo window view to open, falling back to an error message.
 */
using System.Collections.Generic;

public class PromoDeepLinkAction : DeepLinkAction
{
    public string promoType
    {
        get;
        private set;
    }

    public PromoDeepLinkAction(string path, Dictionary<string, string> parameters)
        : base(path, parameters)
    {
        // Read once at construction; it is null when the link has no promoType, and a null value
        // later reaches the unknown-type warning.
        promoType = GetParameterByKey("promoType");
    }

    public override void DoAction()
    {
        if (!Main.GetInstance().initializedWorld)
        {
            return;
        }

        bool isAtPeacefulHome = Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().GetCurrentPlayState() != Main.GamePlayState.Replay;
        bool isInReplacementArmyMode = Main.GetInstance().worldWarMgr.IsAwayAtWar();
        
        bool playerIsVisiting = Main.GetInstance().IsVisiting();
        if (playerIsVisiting)
        {
            // Each error fills the generic deep_link_error_message template with a reason-specific
            // localized string.
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_out_of_town"))));
            return;
        }

        // Counts as in battle when not at a peaceful home (a replay never counts as peaceful),
        // when the army is away at war, or while a player attack is starting.
        bool playerHomeInBattle = !isAtPeacefulHome || isInReplacementArmyMode || GlobalVars.inStartPlayerAttack;
        if (playerHomeInBattle)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_battle_error"))));
            return;
        }

        bool inMapEditor = WinMgr.GetInstance().IsMapEditorWinActive();
        if (inMapEditor)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_map_editor_error"))));
            return;
        }

        bool playerInFTUEOrRails = Main.GetInstance().pm.IsInFTUE() || RailsMgr.Instance.IsEnabled();
        if (playerInFTUEOrRails)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_ftue_error"))));
            return;
        }

        bool canSeePromo = Main.GetInstance().pm.CanSeePromo();
        if (!canSeePromo)
        {
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_popup_reqs_not_met_error"))));
            return;
        }

        string packageId = GetParameterByKey("id");
        int specialDealId = -1;
        // Checked with the raw id, before any case below clears packageId.
        bool userHasSpecialDealOfDeepLink = WinMgr.GetInstance().promoWin.HasPromoHash(packageId);
        bool meetsRequirements = false;
        bool canSeeSpecialDeal = false;

        bool isAgeUp = false;
        bool isSpecialDeal = false;
        bool isTravelingMerchant = false;
        bool isSupplyDrop = false;
        bool isSale = false;
        switch (promoType)
        {
            case "specialdeal":
                isSpecialDeal = true;

                bool parsedInt = int.TryParse(packageId, out specialDealId);
                if (!parsedInt)
                {
                    UnityEngine.Debug.LogWarning("Invalid Special Deal ID: " + packageId);
                    return;
                }

                if (Main.gameConfig.specialDeals.Count == 0)
                {
                    // no special deals in file
                    return;
                }

                int age = Main.GetInstance().pm.GetSpecialDealIndex();
                // An out-of-range index falls back to the first deal. With 3 deals, age 2 picks
                // index 2, while 0, -1 or 5 pick index 0.
                int ageToShow = age > 0 && age < Main.gameConfig.specialDeals.Count ? age : 0;
                SpecialDealConfig specialDeal = Main.gameConfig.specialDeals[ageToShow];
                // The link's id must match the deal at that index, or the special deal is not
                // shown.
                canSeeSpecialDeal = specialDeal != null && specialDeal.id == specialDealId;

                meetsRequirements = SpecialDealMgr.instance.HasMetSpecialDealRequirements(specialDealId);

                // clear packageId, so it doesn't open the sale slot
                packageId = string.Empty;
                break;
            case "ageup":
                isAgeUp = true;
                break;
            case "merchant":
                // Merchant links ignore any id by resetting both the deal id and packageId.
                isTravelingMerchant = true;
                specialDealId = -1;
                packageId = string.Empty;
                break;
            case "supplydrop":
                isSupplyDrop = true;
                break;
            // popup, ageup and sale only set flags here; without a promo hash they reach the final
            // error message.
            case "popup":
                break;
            case "sale":
                isSale = true;
                break;
            default:
                UnityEngine.Debug.LogWarning("Promo type " + promoType + " does not exist");
                return;
        }

        // The branches are tried in order: an existing promo hash wins, then a visible special
        // deal with met requirements, then supply drop, then merchant.
        if (userHasSpecialDealOfDeepLink)
        {
            //open the promo window to view the deal
            if (isSale)
            {
                // For sale links, packageId goes to a different ShowPromoWin argument than in the
                // other branch, and the slot is activated with the sale flag set.
                WinMgr.GetInstance().CloseUIs(true, true);
                WinMgr.GetInstance().ShowPromoWin(isSpecialDeal, specialDealId, isAgeUp, null, isTravelingMerchant, packageId, false, false, null, null, false);
                Analytics.GetEvent<MultiwinEvent>().Open(MultiwinEvent.TabGroup.sales, MultiwinEvent.Source.deep_link, WinMgr.GetInstance().promoWin.GetCurrentSplashURL(), WinMgr.GetInstance().promoWin.GetCurrentPackageId());
                WinMgr.GetInstance().promoWin.ActivateSlot(packageId, true, false, false, false, false);
            }
            else
            {
                WinMgr.GetInstance().CloseUIs(true, true);
                WinMgr.GetInstance().ShowPromoWin(isSpecialDeal, specialDealId, isAgeUp, null, isTravelingMerchant, null, isSupplyDrop, false, null, packageId, false);
                Analytics.GetEvent<MultiwinEvent>().Open(WinMgr.GetInstance().promoWin.GetCurrentTabGroup(), MultiwinEvent.Source.deep_link, WinMgr.GetInstance().promoWin.GetCurrentSplashURL(), WinMgr.GetInstance().promoWin.GetCurrentPackageId());
                WinMgr.GetInstance().promoWin.ActivateSlot(packageId, false, false, false, false, false);
            }
        }
        else if (canSeeSpecialDeal && meetsRequirements)
        {
            WinMgr.GetInstance().CloseUIs(true, true);

            WinMgr.GetInstance().ShowPromoWin(isSpecialDeal, specialDealId, false, null, false, null, false, false, null, null, true);
        }
        else if (isSupplyDrop)
        {
            // open supply drop
            WinMgr.GetInstance().CloseUIs(true, true);
            WinMgr.GetInstance().ShowPromoWin(isSpecialDeal, specialDealId, isAgeUp, null, isTravelingMerchant, null, isSupplyDrop, false, packageId, null, false);
            // This analytics event records the source as a player open, not as a deep link.
            Analytics.GetEvent<MultiwinEvent>().Open(MultiwinEvent.TabGroup.events, MultiwinEvent.Source.player_open, "supply_drop");
        }
        else if (isTravelingMerchant)
        {
            WinMgr.GetInstance().CloseUIs(true, true);
            WinMgr.GetInstance().ShowPromoWin(isSpecialDeal, specialDealId, isAgeUp, null, isTravelingMerchant, null, false, false, null, null, false);
            Analytics.GetEvent<MultiwinEvent>().Open(MultiwinEvent.TabGroup.sales, MultiwinEvent.Source.deep_link, "traveling_merchant");

            // The merchant case cleared packageId earlier, so the slot is activated with an empty
            // id.
            WinMgr.GetInstance().promoWin.ActivateSlot(string.Empty, false, false, true, false, false);
        }
        else
        {
            // When the matching special deal is visible but its requirements are unmet, an expire
            // time at or after the current unwarped time posts the expired message and stops;
            // otherwise the general requirements message follows.
            if (isSpecialDeal && canSeeSpecialDeal && !meetsRequirements)
            {
                // check to see if it's possible that they might buy it in the future
                var expireTime = Main.GetInstance().pm.GetSpecialDealExpireTime();
                if (expireTime >= Main.getUnwarpedTime())
                {
                    // can't see if they haven't met requirements
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_popup_expired_error"))));
                    return;
                }
            }

            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_error_message"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deep_link_popup_reqs_not_met_error"))));
        }
    }
}
