/*
 * Drives one slot of the traveling merchant trade window. The slot shows what the player gives and
 * gets, and runs that trade from click to server confirmation. The slot keeps only its slot id,
 * and every method looks the sale item up again through GetSaleItem, so the slot always shows the
 * current config data. A trade goes MakeTrade, then StartPurchase, then MakePurchase, then
 * CompletePurchase, then FinishPurchase once the server confirms. A static flag shared by every
 * slot blocks new trades while one is pending. Init must run first, because it sets the slot id
 * and wires the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class TravelingMerchantSlotController : MonoBehaviour
{
    /// <summary>
    /// Shared by every slot instance. MakePurchase sets it, and FinishPurchase, the failure branch
    /// of CompletePurchase or OnSoftReset clears it. While it is true, MakeTrade ignores clicks on
    /// any slot.
    /// </summary>
    private static bool m_purchaseInFlight = false;
    public GameObject activeSlot;
    public UISprite giveSprite;
    public UILabel youGiveTitle;
    public UILabel giveAmount;
    public UISprite getSprite;
    public UISprite getTroopFlagSprite;
    public UISprite getTroopSprite;
    public tkUISprite getSpriteTK;
    public UILabel youGetTitle;
    public UILabel getAmount;
    public UILabel tradeCountTitle;
    public UILabel tradeCountData;
    public GameObject tradeButton;
    public UILabel tradeButtonTitle;
    public GameObject loadingSnake;
    public UISlider progressBar;
    public GameObject videoButton;
    public UILabel videoButtonLabel;
    public GameObject lockedSlot;
    public UILabel lockedTitle;
    public UILabel lockedInfo;
    public UILabel completedTitle;
    public UISprite backingSprite;
    public GameObject infoButton;
    public GameObject costInfoButton;
    public GameObject giveInfoPanel;
    public GameObject getInfoPanel;
    public UILabel giveInfoPanelLabel;
    public UILabel getInfoPanelLabel;
    public GameObject buyButton;
    public GameObject timerSprite;
    public GameObject expirationWin;
    public UILabel expirationLabel;
    public UILabel targetedLabel;
    public UISprite targetedBannerLeft;
    public UISprite targetedBannerRight;

    /// <summary>
    /// Key passed to the config on every GetSaleItem call. It stays 0 until Init assigns it.
    /// </summary>
    private int m_slotId;
    /// <summary>
    /// Tracks whether the give-side help panel is showing. ShowInfo flips it on each call, so a
    /// second click hides the panel again.
    /// </summary>
    private bool m_giveInfoActive;
    /// <summary>
    /// Written by IsLocked and read when UpdateUI builds the locked text. It holds how many more
    /// purchases the first unmet requirement needs.
    /// </summary>
    private int m_reqNumLeft;
    /// <summary>
    /// Tracks whether the expiration window was opened by the timer sprite. This lets one click
    /// handler toggle the window both ways.
    /// </summary>
    private bool m_globalExpirationTimerInfoActive;

    /// <summary>
    /// Greyed palette for locked slots. The completed state also uses these sprite and amount
    /// colors, together with its own purchased title and background colors.
    /// </summary>
    private readonly Color lockedSpriteColor = new Color(0.68f, 0.68f, 0.68f, 1f);
    private readonly Color lockedAmountColor = new Color(0.59f, 0.59f, 0.59f, 1f);
    private readonly Color lockedTitleColor = new Color(0.19f, 0.16f, 0.14f, 1f);
    private readonly Color lockedBackgroundColor = new Color(0.45f, 0.44f, 0.53f, 1f);
    private readonly Color lockedBannerColor = new Color(0.67f, 0.67f, 0.67f, 1f);
    private readonly Color lockedBannerLabelColor = new Color(0.76f, 0.76f, 0.76f, 1f);
    private readonly Color purchasedTitleColor = new Color(0.12f, 0.18f, 0.11f, 1f);
    private readonly Color purchasedBackgroundColor = new Color(0.35f, 0.46f, 0.35f, 1f);

    /// <summary>
    /// Full-color palette for an active slot. The completed state also uses the banner colors so
    /// the targeted banner stays bright.
    /// </summary>
    private readonly Color activeColor = new Color(1f, 1f, 1f, 1f);
    private readonly Color activeAmountColor = new Color(1f, 0.96f, 0.82f, 1f);
    private readonly Color activeTitleColor = new Color(0.35f, 0.26f, 0.19f, 1f);
    private readonly Color activeBannerLabelColor = new Color(1f, 0.98f, 0.91f, 1f);

    /// <summary>
    /// Sets localized static labels, stores the slot id, and resets both toggles. It then wires
    /// click handlers and renders once. The handlers are assigned with '=', so calling Init again
    /// replaces them rather than stacking duplicates.
    /// </summary>
    public void Init(int slotId)
    {
        using (new ScopeProfiler("TravelingMerchantSlotController.Init"))
        {
            tradeButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_trade");
            lockedTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trade_locked");
            completedTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trades_completed");
            tradeCountTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trades_left");
            youGiveTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_you_give");
            youGetTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_you_get");
            targetedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_targeted");
            videoButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_watch");
            m_slotId = slotId;
            m_giveInfoActive = false;
            m_globalExpirationTimerInfoActive = false;
            // Only the cost info button is optional. Every other button here is used without a
            // null check, so each must be assigned.
            if (costInfoButton != null)
            {
                UIEventListener.Get(costInfoButton).onClick = delegate (GameObject go)
                {
                    DBG.AddEventHistory("traveling_merchant costInfoButton");
                    if (RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction() == false)
                        return;
                    WinMgr.GetInstance().TravelingMerchantWin.HideAllInfoBubbles();
                    // The cost is a tag, so it is turned into a string key and passed to the same
                    // ShowInfo path used for the received item.
                    ShowInfo(Tag.GetStringFromTag(GetSaleItem().costKey));
                };
            }
            UIEventListener.Get(infoButton).onClick = delegate (GameObject go)
            {
                DBG.AddEventHistory("traveling_merchant infoButton");
                if (RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction() == false)
                    return;
                WinMgr.GetInstance().TravelingMerchantWin.HideAllInfoBubbles();
                ShowInfo(GetSaleItem().key);
            };
            // The trade and video buttons both go through MakeTrade. The sale item's cost key, not
            // the button, decides between a confirmed trade and a video trade.
            UIEventListener.Get(tradeButton).onClick = delegate (GameObject go)
            {
                DBG.AddEventHistory("traveling_merchant_trade_click");
                MakeTrade();
            };
            UIEventListener.Get(videoButton).onClick = delegate (GameObject go)
            {
                DBG.AddEventHistory("traveling_merchant_video_click");
                MakeTrade();
            };
            // Toggles the expiration details window using its own flag rather than reading the
            // window's active state.
            UIEventListener.Get(timerSprite).onClick = delegate (GameObject go)
            {
                if (m_globalExpirationTimerInfoActive == false)
                {
                    m_globalExpirationTimerInfoActive = true;
                    expirationWin.SetActive(true);
                }
                else
                {
                    m_globalExpirationTimerInfoActive = false;
                    expirationWin.SetActive(false);
                }
            };
            UpdateUI();
        }
    }

    /// <summary>
    /// Runs the pre-purchase checks in a fixed order, and the first one that fails shows its
    /// message and stops. The order is: missing sale item, trade limit, national goods without an
    /// embassy, then resource storage. Video-cost trades skip ResourceCheck. ResourceCheck comes
    /// last because, when funds are short, it can open a popup whose callback goes straight to
    /// MakePurchase.
    /// </summary>
    public void MakeTrade()
    {
        if (RailsMgr.Instance.ShouldAllowTravelingMerchantWinAction() == false)
            return;

        WinMgr.GetInstance().TravelingMerchantWin.HideAllInfoBubbles();
        // While any slot has a purchase pending, the click does nothing and shows no message.
        if (m_purchaseInFlight == false)
        {
            if (GetSaleItem() == null)
            {
                DBG.Log("Traveling Merchant: sale item was null slot id: " + m_slotId, DBG.LogSeverity.SEVERE);
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trade_fail"));
            }
            else if (TradeCountCheck() == false)
            {
                // The message names the item. Mystery boxes and artifacts replace the generic
                // display name with their own display name.
                string itemName = WinMgr.GetDisplayNameTextOnly(GetSaleItem().key, GetSaleItem().level);

                if (GetSaleItem().isMysteryBox)
                {
                    itemName = GetSaleItem().mysteryBox.displayName;
                }
                else if (GetSaleItem().isArtifact)
                {
                    itemName = GetSaleItem().artifact.displayName;
                }

                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_too_many"), itemName));
            }
            else if (IsNationalTradeGoodInvolved() && !CanPurchaseNationalTradeGood())
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_national_trade_goods_embassy_error"));
            }
            else if (Util.IsResource(GetSaleItem().tag) && !CanHoldResources())
            {
                Util.ShowCantHoldResourceMessage(GetSaleItem().tag);
            }
            else if (GetSaleItem().costKey == TagEnum.watch_video)
            {
                StartPurchase(true);
            }
            else if (ResourceCheck())
            {
                StartPurchase();
            }
        }
    }

    /// <summary>
    /// Static, so one call clears the shared flag for every slot. Without it, a purchase cut off by
    /// a soft reset would keep all trades blocked.
    /// </summary>
    public static void OnSoftReset()
    {
        m_purchaseInFlight = false;
    }

    /// <summary>
    /// Repaints the slot in one of three states. Locked means a requirement is unmet, completed
    /// means the trade limit is reached, and anything else is active. After the state it sets the
    /// give side, the get side, the amount text and the targeted banner. IsLocked is called first
    /// so that m_reqNumLeft is fresh before the locked text uses it.
    /// </summary>
    public void UpdateUI()
    {
        using (new ScopeProfiler("TravelingMerchantSlotController.UpdateUI"))
        {
            if (GetSaleItem().isGlobalExpiration)
            {
                // The expiration text combines a localized prefix, the expiry date without the
                // year and a UTC label.
                expirationLabel.text = UIMarkup.brownColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_expiration_expire_text")
                    + UIMarkup.GetDateStringSansYear(GetSaleItem().globalExpirationData.expirationTimeSeconds)
                    + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_utc_label");
                timerSprite.SetActive(true);
            }
            else
            {
                timerSprite.SetActive(false);
            }

            if (IsLocked())
            {
                activeSlot.SetActive(false);
                lockedSlot.SetActive(true);
                completedTitle.gameObject.SetActive(false);
                lockedTitle.gameObject.SetActive(true);
                lockedInfo.gameObject.SetActive(true);
                backingSprite.color = lockedBackgroundColor;
                giveSprite.color = lockedSpriteColor;
                giveAmount.color = lockedAmountColor;
                youGiveTitle.color = lockedTitleColor;
                getSprite.color = lockedSpriteColor;
                getTroopFlagSprite.color = lockedSpriteColor;
                getTroopSprite.color = lockedSpriteColor;
                getAmount.color = lockedAmountColor;
                youGetTitle.color = lockedTitleColor;
                targetedBannerLeft.color = lockedBannerColor;
                targetedBannerRight.color = lockedBannerColor;
                targetedLabel.color = lockedBannerLabelColor;
                // The timer sprite's active state was set just above, so this check reflects the
                // current item. It is also false when a parent object is inactive.
                if (timerSprite.activeInHierarchy)
                {
                    timerSprite.GetComponent<UISprite>().color = lockedSpriteColor;
                }

                System.Text.StringBuilder lockedInfoStr = new System.Text.StringBuilder();

                // Adds one line per requirement. Every line uses the same m_reqNumLeft, which
                // comes from the first unmet requirement IsLocked found, not from the requirement
                // on that line.
                foreach (var pair in GetSaleItem().requirements)
                {
                    string requirementKey = null;
                    // ParseInventoryKey returns the level and writes the bare key into
                    // requirementKey. The pair is then used both for the display name and for
                    // finding the requirement's own sale item.
                    int requirementLevel = Util.ParseInventoryKey(pair.Key, out requirementKey);

                    string requirementDisplayName = WinMgr.GetDisplayNameTextOnly(requirementKey, requirementLevel);
                    string saleItemName = WinMgr.GetDisplayNameTextOnly(GetSaleItem().key, GetSaleItem().level);

                    if (GetSaleItem().isMysteryBox)
                    {
                        saleItemName = GetSaleItem().mysteryBox.displayName;
                    }
                    else if (Util.IsArtifact(GetSaleItem().key))
                    {
                        saleItemName = GetSaleItem().artifact.displayName;
                    }

                    // The required item's own sale entry supplies a mystery-box or artifact
                    // display name. If no sale item matches the key and level, the generic name
                    // stays.
                    TravelingMerchantSaleItem requirementItem = GetRequirementSaleItem(requirementKey, requirementLevel);
                    if (Util.IsMysteryBox(requirementKey) && requirementItem != null && requirementItem.mysteryBox != null)
                    {
                        requirementDisplayName = requirementItem.mysteryBox.displayName;
                    }
                    else if (Util.IsArtifact(requirementKey) && requirementItem != null && requirementItem.artifact != null)
                    {
                        requirementDisplayName = requirementItem.artifact.displayName;
                    }

                    lockedInfoStr.Append(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_locked_info"), m_reqNumLeft.ToString(), requirementDisplayName, saleItemName));
                    lockedInfoStr.AppendLine();
                }

                lockedInfo.text = lockedInfoStr.ToString();
            }
            else if (TradeCountCheck() == false)
            {
                activeSlot.SetActive(false);
                lockedSlot.SetActive(true);
                completedTitle.gameObject.SetActive(true);
                lockedTitle.gameObject.SetActive(false);
                lockedInfo.gameObject.SetActive(false);
                backingSprite.color = purchasedBackgroundColor;
                giveSprite.color = lockedSpriteColor;
                giveAmount.color = lockedAmountColor;
                youGiveTitle.color = purchasedTitleColor;
                getSprite.color = lockedSpriteColor;
                getTroopFlagSprite.color = lockedSpriteColor;
                getTroopSprite.color = lockedSpriteColor;
                getAmount.color = lockedAmountColor;
                youGetTitle.color = purchasedTitleColor;
                targetedBannerLeft.color = activeColor;
                targetedBannerRight.color = activeColor;
                targetedLabel.color = activeBannerLabelColor;
                if (timerSprite.activeInHierarchy)
                {
                    timerSprite.GetComponent<UISprite>().color = lockedSpriteColor;
                }
            }
            else
            {
                activeSlot.SetActive(true);
                lockedSlot.SetActive(false);
                backingSprite.color = activeColor;
                giveSprite.color = activeColor;
                giveAmount.color = activeAmountColor;
                youGiveTitle.color = activeTitleColor;
                getSprite.color = activeColor;
                getTroopFlagSprite.color = activeColor;
                getTroopSprite.color = activeColor;
                getAmount.color = activeAmountColor;
                youGetTitle.color = activeTitleColor;
                targetedBannerLeft.color = activeColor;
                targetedBannerRight.color = activeColor;
                targetedLabel.color = activeBannerLabelColor;
                if (timerSprite.activeInHierarchy)
                {
                    timerSprite.GetComponent<UISprite>().color = activeColor;
                }

                // A positive numAvailable means a limited trade, shown as remaining over total.
                // For example, 5 available and 2 purchased gives "3/5". Zero or below is treated
                // as unlimited, which matches TradeCountCheck.
                if (GetSaleItem().numAvailable > 0)
                {
                    tradeCountData.text = (GetSaleItem().numAvailable - GetSaleItem().numPurchased).ToString() + "/" + GetSaleItem().numAvailable.ToString();
                }
                else
                {
                    tradeCountData.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_unlimited_trades");
                }
            }

            string spriteName;
            // Video-cost trades show a video icon and the video button instead of the trade
            // button. They also retitle the give label to the watch wording.
            if (GetSaleItem().costKey == TagEnum.watch_video)
            {
                spriteName = "video";
                giveSprite.SetUISpriteNameUsingXmlId(spriteName, false);
                giveSprite.MakePixelPerfectTimesPercent(0.8f);
                giveAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().costAmount);
                videoButton.SetActive(true);
                tradeButton.SetActive(false);
                youGiveTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_you_watch");
            }
            else
            {
                videoButton.SetActive(false);
                tradeButton.SetActive(true);
                // The cost icon is looked up at level 1 whatever the sale item's level.
                spriteName = WinMgr.GetInventoryIcon(Tag.GetStringFromTag(GetSaleItem().costKey), 1);
                giveSprite.SetUISpriteNameUsingXmlId(spriteName, false);
                giveSprite.MakePixelPerfectTimesPercent(0.8f);

                int totalStat = Main.GetInstance().pm.GetTotalStat(GetSaleItem().costKey);
                // Highlights the cost in error color when the player holds less than the cost. For
                // example, a cost of 500 with 300 owned is shown in the error color.
                if (totalStat < GetSaleItem().costAmount)
                {
                    giveAmount.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(GetSaleItem().costAmount) + UIMarkup.endMarkup;
                }
                else
                {
                    giveAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().costAmount);
                }
            }

            // Troop-summoning rewards show the first summoned troop inside a flag container. That
            // is index 0 of the effect's key, level and nation lists, with the level resolved
            // through the shared coefficients.
            if (Util.ShouldShowTroopFlagContainer(GetSaleItem().tag))
            {
                getTroopFlagSprite.gameObject.SetActive(true);
                getTroopSprite.gameObject.SetActive(true);
                getSprite.gameObject.SetActive(false);
                SpellEffectConfig effectConfig = SpellConfig.GetSummonTroopEffect(GetSaleItem().tag);
                spriteName = Util.GetUnitSpriteName(effectConfig.summonedTroopKeys[0], effectConfig.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(effectConfig.summonedTroopNations[0]));
                getTroopSprite.SetUISpriteNameUsingXmlId(spriteName, false);
                getTroopSprite.MakePixelPerfectTimesPercent(0.6f);
            }
            else
            {
                getTroopFlagSprite.gameObject.SetActive(false);
                getTroopSprite.gameObject.SetActive(false);
                getSprite.gameObject.SetActive(true);
                spriteName = GetSaleItem().GetSpriteName();
                // Museum currency sprite names are lowercased before the sprite lookup.
                if (Util.IsMuseumCurrency(GetSaleItem().GetSpriteName()))
                {
                    spriteName = spriteName.ToLower();
                }
                getSprite.SetUISpriteNameUsingXmlId(spriteName, false);
                getSprite.MakePixelPerfectTimesPercent(0.8f);
            }

            // Amount text depends on the item type. Resources get a trailing resource icon,
            // collectibles show only the number, and everything else appends a display name.
            if (Util.IsResource(GetSaleItem().tag))
            {
                getAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().amount) + UIMarkup.GetResourceTextIcon(GetSaleItem().tag);
            }
            else if (Util.IsCollectible(GetSaleItem().tag))
            {
                getAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().amount);
            }
            else if (GetSaleItem().isMysteryBox)
            {
                getAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().amount) + " " + GetSaleItem().mysteryBox.displayName;
            }
            else if (GetSaleItem().isArtifact)
            {
                getAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().amount) + " " + GetSaleItem().artifact.displayName;
            }
            else
            {
                getAmount.text = NumericFormatter.ToDelimitedString(GetSaleItem().amount) + " " + WinMgr.GetDisplayNameTextOnly(GetSaleItem().key, GetSaleItem().level);
            }

            // The targeted banner label appears only for highlighted sale items.
            targetedLabel.gameObject.SetActive(GetSaleItem().highlight);
        }
    }

    /// <summary>
    /// Routes a string key to the matching info view, trying the categories in the order written.
    /// Mystery boxes and artifacts open their windows with the sale item's own box or artifact
    /// object, not one derived from the key. Resources, rubies and video show an inline help panel
    /// instead of a window. A key that matches no branch shows nothing.
    /// </summary>
    private void ShowInfo(string stringKey)
    {
        using (new ScopeProfiler("TravelingMerchantSlotController.ShowInfo"))
        {
            if (Util.IsMysteryBox(stringKey))
            {
                WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(GetSaleItem().mysteryBox);
                return;
            }

            if (Util.IsArtifact(stringKey))
            {
                WinMgr.GetInstance().ShowArtifactWin(GetSaleItem().artifact, true, false);
                return;
            }

            // The level always comes from the sale item, including when the key is the cost key.
            int level = GetSaleItem().level;
            TagEnum tag = Tag.GetTagFromString(stringKey);

            string stringAction = string.Empty;
            // The final else gives crowns help text to any resource tag other than food, gold or
            // oil.
            if (Util.IsResource(tag) || tag == TagEnum.RUBIES || tag == TagEnum.watch_video)
            {
                if (tag == TagEnum.FOOD)
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_food_help");
                }
                else if (tag == TagEnum.GOLD)
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_gold_help");
                }
                else if (tag == TagEnum.OIL)
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_oil_help");
                }
                else if (tag == TagEnum.RUBIES)
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_rubies_help");
                }
                else if (tag == TagEnum.watch_video)
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_merchant_trade_help");
                }
                else
                {
                    stringAction = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");
                }

                // Toggled, not forced on. Any key that reaches this branch flips the same panel,
                // so clicking the same info twice hides it.
                m_giveInfoActive = !m_giveInfoActive;
                giveInfoPanel.SetActive(m_giveInfoActive);
                giveInfoPanelLabel.text = stringAction;
            }
            else if (Util.IsCollectible(tag) || Util.IsMuseumCurrency(stringKey))
            {
                WinMgr.GetInstance().ShowInfoWinTradeItem(tag);
            }
            else if (Util.IsBlessing(tag) && !Util.IsEventBuilding(tag) && !Util.IsEventBlessing(tag))
            {
                WinMgr.GetInstance().ShowBlessingInfoWin(tag, level);
            }
            else if (Util.IsPlaceableObject(tag) || Util.IsBlessing(tag))
            {
                if (GetSaleItem().isGlobalExpiration)
                {
                    WinMgr.GetInstance().ShowInfoWinSimple(tag, level, GetSaleItem().globalExpirationData);
                }
                else
                {
                    WinMgr.GetInstance().ShowInfoWinSimple(tag, level);
                }
            }
            else if (Util.IsLibraryTech(stringKey))
            {
                // Tech info needs the library entity. If no library exists, nothing is shown.
                EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
                if (library != null)
                {
                    WinMgr.GetInstance().ShowTechInfoWin(library, library.GetTech(stringKey));
                }
            }
            else if (Util.IsTroop(tag))
            {
                WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(tag));
            }
            else if (Util.IsSpell(tag))
            {
                // Spell info uses the player's current spell level. Keys containing "summon" open
                // the army marker window instead.
                int spellLevel = Main.GetInstance().pm.GetSpellLevel(tag);
                if (stringKey.Contains("summon"))
                {
                    WinMgr.GetInstance().ShowArmyMarkerInfoWin(tag);
                }
                else
                {
                    WinMgr.GetInstance().ShowSpellInfoWin(tag, spellLevel);
                }
            }
            else if (Util.IsCoalition(tag))
            {
                int coalitionLevel = Main.GetInstance().pm.GetCoalitionLevel(tag);
                WinMgr.GetInstance().ShowInfoWinSimple(tag, coalitionLevel);
            }
            else if (Util.IsItem(tag))
            {
                // Items are always shown at level 1.
                WinMgr.GetInstance().ShowInfoWinInventory(tag, 1);
            }
            else if (Util.IsConsumable(tag))
            {
                WinMgr.GetInstance().ShowInfoWinConsumable(tag, level);
            }
        }
    }

    /// <summary>
    /// Returns true at the first unmet requirement and stores in m_reqNumLeft how many purchases it
    /// still needs. For "any", the count is total merchant purchases, so a requirement of 5 with 3
    /// made leaves 2. Other keys are parsed into key and level and compared with the matching sale
    /// item's numPurchased. A required item absent from the sale list counts as met. The reset to 0
    /// first means an unlocked slot leaves 0.
    /// </summary>
    private bool IsLocked()
    {
        m_reqNumLeft = 0;
        foreach (KeyValuePair<string, int> entry in GetSaleItem().requirements)
        {
            if (entry.Key == "any")
            {
                int totalPurchasedCount = Main.gameConfig.travelingMerchantConfig.GetTotalPurchased();
                if (totalPurchasedCount < entry.Value)
                {
                    m_reqNumLeft = entry.Value - totalPurchasedCount;
                    return true;
                }
            }
            else
            {
                foreach (TravelingMerchantSaleItem item in Main.gameConfig.travelingMerchantConfig.saleItems)
                {
                    string key = null;
                    int lvl = Util.ParseInventoryKey(entry.Key, out key);
                    if (item.key == key && item.level == lvl && item.numPurchased < entry.Value)
                    {
                        m_reqNumLeft = entry.Value - item.numPurchased;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Resolves a display name by category, checked in order. A mystery-box sale item returns its
    /// box name whatever key is passed. The "any" tag returns the localized any-requirement text,
    /// and an unmatched key returns an empty string.
    /// </summary>
    private string GetDisplayName(string stringKey)
    {
        if (GetSaleItem().isMysteryBox)
        {
            return GetSaleItem().mysteryBox.displayName;
        }

        if (Util.IsLibraryTech(stringKey))
        {
            return TechConfig.Get(stringKey).GetDisplayName();
        }

        TagEnum tag = Tag.GetTagFromString(stringKey);
        if (tag == TagEnum.any)
        {
            return Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_any_req");
        }

        if (Util.IsResource(tag))
        {
            return Tag.GetTagDescription(tag);
        }

        if (Util.IsCollectible(tag))
        {
            return CollectibleConfig.Get(tag).GetDisplayName();
        }

        if (Util.IsPlaceableObject(tag))
        {
            return EntityConfig.Get(tag).GetDisplayName(null);
        }

        if (Util.IsBlessing(tag))
        {
            return EntityConfig.Get(tag).GetDisplayName(null);
        }

        if (Util.IsTroop(tag))
        {
            return TroopConfig.GetDisplayName(tag);
        }

        if (Util.IsSpell(tag))
        {
            return SpellMgr.instance.GetDisplayName(tag);
        }

        if (Util.IsCoalition(tag))
        {
            return EntityConfig.Get(tag).GetAltDisplayName();
        }

        if (Util.IsItem(tag))
        {
            return Util.GetItemDisplayName(tag);
        }
        return string.Empty;
    }

    /// <summary>
    /// The confirmation body is built on both paths. Only the non-video path shows it, in an
    /// OK/Cancel popup whose OK runs MakePurchase.
    /// </summary>
    private void StartPurchase(bool isVideoPurchase = false)
    {
        string titleStr = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_trade");
        string bodyStr = GetPurchaseMessageBody();
        if (isVideoPurchase)
        {
            WatchVideo();
        }
        else
            WinMgr.GetInstance().ShowOkCancelPopup(titleStr, bodyStr, delegate
            {
                MakePurchase();
            });
    }

    /// <summary>
    /// If AdMgr.InVideoAd is set, this returns without starting another ad. When the ad starts, the
    /// player model is saved and music is muted. When it fails because no video is available, the
    /// player gets an error message. A failure while a video is available shows nothing.
    /// </summary>
    private void WatchVideo()
    {
        //Ensure we aren't overflowing with ad calls.
        if (AdMgr.InVideoAd == true)
            return;

        Analytics.GetEvent<FyberEvent>().MerchantVideoClick(GetSaleItem().key);

        if (AdMgr.ShowMerchantVideo(OnMerchantVideoRewarded, OnMerchantVideoFinished))
        {
            Main.GetInstance().SavePlayerModel();

            if (Main.GetInstance().player.IsMusicEnabled())
            {
                AudioMgr.ToggleMusic(false);
            }
        }
        else if (AdMgr.IsVideoAvailable == false)
        {
            Analytics.GetEvent<FyberEvent>().MerchantVideoNotAvailable();
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_error"));
        }
    }

    /// <summary>
    /// The reward callback goes straight to MakePurchase. For a video cost, that completes the
    /// trade without a server purchase request.
    /// </summary>
    public void OnMerchantVideoRewarded()
    {
        MakePurchase();
    }

    /// <summary>
    /// Refreshes the merchant window only if it is still open when the ad closes.
    /// </summary>
    public void OnMerchantVideoFinished()
    {
        if (WinMgr.GetInstance().IsTravelingMerchantWinActive())
        {
            WinMgr.GetInstance().TravelingMerchantWin.UpdateUI();
        }
    }

    /// <summary>
    /// Fills the confirmation template with cost amount, cost icon, reward amount and reward name.
    /// Resource and collectible rewards show their icon instead of a name.
    /// </summary>
    private string GetPurchaseMessageBody()
    {
        string tradeItemName = WinMgr.GetDisplayNameTextOnly(GetSaleItem().key, GetSaleItem().level);
        if (Util.IsResource(GetSaleItem().tag) || Util.IsCollectible(GetSaleItem().tag))
        {
            tradeItemName = UIMarkup.GetResourceTextIcon(GetSaleItem().tag);
        }
        else if (GetSaleItem().isMysteryBox)
        {
            tradeItemName = GetSaleItem().mysteryBox.displayName;
        }
        else if (GetSaleItem().isArtifact)
        {
            tradeItemName = GetSaleItem().artifact.displayName;
        }

        string strBody = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_confirm"), NumericFormatter.ToDelimitedString(GetSaleItem().costAmount), UIMarkup.GetResourceTextIcon(GetSaleItem().costKey), GetSaleItem().amount.ToString(), tradeItemName);
        return strBody;
    }

    /// <summary>
    /// Shows the spinner and sets the shared in-flight flag. It flushes persistence and server
    /// batches so the server sees current state before the purchase. The sale item is captured now
    /// because the server reply arrives later. Video purchases complete at once as successful.
    /// Other purchases wait for the server's success flag.
    /// </summary>
    private void MakePurchase()
    {
        using (new ScopeProfiler("TravelingMerchantSlotController.MakePurchase"))
        {
            if (loadingSnake != null)
            {
                loadingSnake.SetActive(true);
            }

            m_purchaseInFlight = true;

            Main.GetInstance().FlushPersistenceQueues();
            Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);

            //IMPORTANT: Grab the sale as it is now, because Client side errors can respond to async json server responses
            TravelingMerchantSaleItem saleItem = GetSaleItem();
            bool isVideoPurchase = saleItem.costKey == TagEnum.watch_video;
            if (isVideoPurchase)
            {
                CompletePurchase(saleItem, true, true);
            }
            else
            {
                Main.GetInstance().GetServer().TravelingMerchantMakePurchase(GetSaleItem().slotId, delegate (bool success)
                {
                    CompletePurchase(saleItem, success, false);
                });
            }
        }
    }

    /// <summary>
    /// True while another trade is allowed. Unlimited trades have numAvailable of zero or below;
    /// otherwise purchased must be below available. For example, 3 of 3 purchased returns false.
    /// </summary>
    private bool TradeCountCheck()
    {
        return GetSaleItem().numAvailable <= 0 || GetSaleItem().numPurchased < GetSaleItem().numAvailable;
    }

    /// <summary>
    /// On success, or for any video trade, records analytics, adds resource rewards, subtracts the
    /// cost and bumps the trade stats. It then saves and asks the server to confirm, and
    /// FinishPurchase runs only from that confirmation callback, so the flag stays set until then.
    /// On failure it shows an error, refreshes the window, hides the spinner and clears the flag.
    /// </summary>
    private void CompletePurchase(TravelingMerchantSaleItem saleItem, bool success, bool isVideoWatchPurchase)
    {
        if (isVideoWatchPurchase || success)
        {
            if (!isVideoWatchPurchase)
            {
                // Spend analytics receive the player's totals for the cost currency, read before
                // the cost is subtracted below.
                int totalStat = Main.GetInstance().pm.GetTotalStat(saleItem.costKey);
                int totalMaxStat = Main.GetInstance().pm.GetTotalMaxStat(saleItem.costKey);
                Analytics.Platform.SpendEvent("buy", "sale", "traveling_merchant", saleItem.costKey, saleItem.costAmount, saleItem.key, saleItem.level, 0, totalStat, totalMaxStat, null);
            }
            Analytics.GetEvent<PopupEvent>(TravelingMerchantWinController.analyticsKey).SetDetails(saleItem.slotId.ToString(), saleItem.key);
            Analytics.GetEvent<PopupEvent>(TravelingMerchantWinController.analyticsKey).Click("trade");

            if (Util.IsResource(saleItem.tag))
            {
                GiveResource();
            }
            else
            {
                Consumable consumableConfig = null;
                // Only archive items not bought with GEMS get the capacity check. Because of
                // short-circuit evaluation, consumableConfig is set only when the earlier
                // conditions hold, and it is read only when the whole expression is true.
                bool isNearArchiveCapacity = Util.IsArchiveItem(saleItem.key) && saleItem.costKey != TagEnum.GEMS && Util.ArchiveOverCapacityCheck(saleItem.tag, saleItem.level, saleItem.amount, out consumableConfig);
                if (isNearArchiveCapacity)
                {
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_capacity_reached"), consumableConfig.GetDisplayName()));
                }
            }

            // Rubies are subtracted through pm.sm; every other cost goes through the player model.
            if (saleItem.costKey != TagEnum.RUBIES)
            {
                Main.GetInstance().pm.SimSubtract(saleItem.costKey, saleItem.costAmount);
            }
            else
            {
                // With alliance currency off, a ruby-priced sale is only logged, and the cost is
                // still subtracted.
                if (GlobalVars.EnableAllianceCurrency == false)
                {
                    DBG.Log("[ERROR] Alliance currency is turned off but there's a traveling merchant sale that uses Rubies! SlotID=" + saleItem.slotId, DBG.LogSeverity.ERROR);
                }

                Main.GetInstance().pm.sm.SimSub(saleItem.costKey, saleItem.costAmount);
            }

            QuestMgr.AddLifetimeStat(TagEnum.merchant_trades_made, 1);
            QuestMgr.AddLifetimeStat(TagEnum.event_merchant_trades_made, 1);

            // State is saved and queues flushed before the confirm request, so the server sees the
            // subtracted cost and added reward.
            Main.GetInstance().SavePlayerState();
            Main.GetInstance().SavePlayerModel();
            Main.GetInstance().FlushPersistenceQueues();
            Main.GetInstance().GetServer().ConfirmMerchantPurchase(Main.GetInstance().pm.id, saleItem.slotId, delegate
            {
                FinishPurchase();
            });
            // Flushes again so the just-queued confirmation is sent rather than left in a batch.
            Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
        }
        else
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trade_fail"));
            Analytics.GetEvent<ErrorEvent>().Error("trade_merchant_error", "MakePurchase", saleItem.key);
            WinMgr.GetInstance().TravelingMerchantWin.UpdateUI();
            if (loadingSnake != null)
            {
                loadingSnake.SetActive(false);
            }

            m_purchaseInFlight = false;
        }
    }

    /// <summary>
    /// Returns true only when the player holds at least the cost. Otherwise it returns false after
    /// one message by cost type. Collectibles offer to buy the missing goods, and rubies explain
    /// whether pending loot would cover the cost. Other currencies open a buy popup for the
    /// shortfall that calls MakePurchase directly, skipping the trade confirmation.
    /// </summary>
    private bool ResourceCheck()
    {
        int totalAmount = Main.GetInstance().pm.GetTotalStat(GetSaleItem().costKey);
        if (totalAmount < GetSaleItem().costAmount)
        {
            if (Util.IsCollectible(GetSaleItem().costKey))
            {
                ShowMissingTradeGoodsMessage();
            }
            else if (GetSaleItem().costKey == TagEnum.RUBIES)
            {
                // Pending rubies count toward the cost only for this message. For example, cost
                // 100 with 60 owned and 50 pending gives 110, which covers the cost, so the player
                // is told to collect war loot.
                if (totalAmount + Main.GetInstance().pm.sm.GetCurrencyPending(TagEnum.RUBIES) >= GetSaleItem().costAmount)
                {
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_collect_war_loot"), UIMarkup.rubiesIcon));
                }
                else
                {
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_not_enough_resource"), UIMarkup.rubiesIcon));

                }
            }
            else
            {
                // The popup asks for the exact shortfall; for example, cost 800 with 500 owned
                // requests 300.
                WinMgr.GetInstance().ShowResourceBuyPopup(GetSaleItem().costAmount - totalAmount, GetSaleItem().costKey, "travelingMerchant", string.Empty, 1, delegate
                {
                    MakePurchase();
                });
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Offers to cover the missing trade goods with GEMS, but only if CapacityCheck accepts the
    /// shortfall; otherwise it shows nothing. The price is the per-unit crown value times the
    /// shortfall. For example, a value of 4 and 3 missing costs 12. Yes runs BuyThroughGoods.
    /// </summary>
    private void ShowMissingTradeGoodsMessage()
    {
        TravelingMerchantSaleItem saleItem = GetSaleItem();
        int currentOwnedAmount = Main.GetInstance().pm.GetTotalStat(saleItem.costKey);
        bool capacityCheck = Collectible.CapacityCheck(saleItem.costKey, (saleItem.costAmount - currentOwnedAmount));
        if (capacityCheck)
        {
            string dialogTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_goods_insufficient");
            string dialogBody = "popup_goods_use_crowns";

            int crownValue = Collectible.GetCrownValue(saleItem.costKey) * (saleItem.costAmount - currentOwnedAmount);
            string itemOffered = WinMgr.GetDisplayNameTextOnly(saleItem.key, saleItem.level);

            if (saleItem.isMysteryBox)
            {
                itemOffered = NumericFormatter.ToDelimitedString(saleItem.amount) + " " + saleItem.mysteryBox.displayName;
            }
            else if (saleItem.isArtifact)
            {
                itemOffered = NumericFormatter.ToDelimitedString(saleItem.amount) + " " + saleItem.artifact.displayName;
            }
            string dialogBody_loc = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(dialogBody), UIMarkup.GetResourceTextIcon(saleItem.costKey), itemOffered, crownValue, UIMarkup.GetResourceTextIcon(TagEnum.GEMS));

            WinMgr.GetInstance().ShowYesNoPopup(dialogTitle, dialogBody_loc, BuyThroughGoods);
        }
    }

    /// <summary>
    /// Recomputes the shortfall and price when the player answers. That can differ from the popup
    /// if stats changed in between. If the player lacks the GEMS it shows the not-enough-crowns
    /// window. Otherwise it adds the missing goods, subtracts the GEMS, saves the model and goes
    /// straight to MakePurchase.
    /// </summary>
    private void BuyThroughGoods()
    {
        PlayerModel pm = Main.GetInstance().pm;
        int currentOwnedAmount = pm.GetTotalStat(GetSaleItem().costKey);
        int maxAmount = pm.GetTotalMaxStat(GetSaleItem().costKey);
        int missingTradeGoodsCount = GetSaleItem().costAmount - currentOwnedAmount;
        int crownCost = Collectible.GetCrownValue(GetSaleItem().costKey) * missingTradeGoodsCount;

        int totalCrowns = pm.GetTotalStat(TagEnum.GEMS);
        if (crownCost > totalCrowns)
        {
            WinMgr.GetInstance().NotEnoughCrowns();
            return;
        }

        pm.SimAdd(GetSaleItem().costKey, missingTradeGoodsCount);
        Analytics.Platform.EarnEvent("buy", "rare", "traveling_merchant", GetSaleItem().costKey, missingTradeGoodsCount, missingTradeGoodsCount, 0, 0, 0, GetSaleItem().key, 1, 0, 1, currentOwnedAmount, maxAmount);
        // Analytics receive the GEMS total read before the subtraction two lines below.
        Analytics.Platform.SpendEvent("finish", "recipe", "traveling_merchant", TagEnum.GEMS, crownCost, GetSaleItem().key, 1, 1, totalCrowns, 0, null);
        pm.SimSubtract(TagEnum.GEMS, crownCost);

        Main.GetInstance().SavePlayerModel();

        MakePurchase();
    }

    /// <summary>
    /// Hides both info panels without touching m_giveInfoActive.
    /// </summary>
    public void HideInfoPanels()
    {
        giveInfoPanel.SetActive(false);
        getInfoPanel.SetActive(false);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true when the reward is a national collectible
    /// or the cost is one.
    /// </summary>
    private bool IsNationalTradeGoodInvolved()
    {
        return Util.IsCollectible(GetSaleItem().tag)
            && Util.IsNationalCollectible(GetSaleItem().tag)
            || Util.IsCollectible(GetSaleItem().costKey)
            && Util.IsNationalCollectible(GetSaleItem().costKey);
    }

    /// <summary>
    /// National trade goods are tradable only while the player has an active embassy.
    /// </summary>
    private bool CanPurchaseNationalTradeGood()
    {
        return Util.HasActiveEmbassy();
    }

    /// <summary>
    /// Sends the earn event, then adds the resource amount. Food and gold feed their own event stat
    /// and the combined stat. Oil feeds only the combined stat, scaled by
    /// GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER.
    /// </summary>
    private void GiveResource()
    {
        PlayerModel pm = Main.GetInstance().pm;
        int currentResources = pm.GetTotalStat(Tag.GetTagFromString(GetSaleItem().key));
        int totalResources = pm.GetTotalStat(Tag.GetTagFromString(GetSaleItem().key));
        Analytics.Platform.EarnEvent("buy", "purchase", "traveling_merchant", Tag.GetTagFromString(GetSaleItem().key), GetSaleItem().amount, 0, 0, 0, 0, string.Empty, 0, GetSaleItem().amount, 0, currentResources, totalResources);

        pm.SimAdd(GetSaleItem().tag, GetSaleItem().amount);
        if (GetSaleItem().tag == TagEnum.FOOD)
        {
            QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, GetSaleItem().amount);
            QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, GetSaleItem().amount);
        }
        if (GetSaleItem().tag == TagEnum.GOLD)
        {
            QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, GetSaleItem().amount);
            QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, GetSaleItem().amount);
        }
        if (GetSaleItem().tag == TagEnum.OIL)
        {
            QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, GetSaleItem().amount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
        }
    }

    /// <summary>
    /// Fails only when holdings plus the reward would exceed the maximum. For example, with a max
    /// of 1000, 900 held and 200 offered, 1100 is over and the trade is blocked. Landing exactly on
    /// the max is allowed.
    /// </summary>
    private bool CanHoldResources()
    {
        PlayerModel playerModel = Main.GetInstance().pm;
        int quantity = playerModel.GetTotalStat(GetSaleItem().tag);
        int maxQuantity = playerModel.GetMaxResourceQuantity(GetSaleItem().tag);
        if (maxQuantity < quantity + GetSaleItem().amount)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs from the server's confirmation. It raises numPurchased on the config's sale item, which
    /// TradeCountCheck and other slots' requirement checks read. It then shows the success message,
    /// using the archive wording for consumables. Finally it refreshes the window, hides the
    /// spinner and clears the shared flag.
    /// </summary>
    private void FinishPurchase()
    {
        TravelingMerchantSaleItem purchasedItem = GetSaleItem();
        // The count goes on the item GetSaleItem returns now, not on the one MakePurchase
        // captured.
        purchasedItem.numPurchased++;

        string itemName = WinMgr.GetDisplayNameTextOnly(purchasedItem.key, purchasedItem.level);
        if (purchasedItem.isMysteryBox)
        {
            itemName = NumericFormatter.ToDelimitedString(purchasedItem.amount) + " " + purchasedItem.mysteryBox.displayName;
        }
        else if (purchasedItem.isArtifact)
        {
            itemName = NumericFormatter.ToDelimitedString(purchasedItem.amount) + " " + purchasedItem.artifact.displayName;
        }

        string loc_tag = "traveling_merchant_trade_success";
        if (Util.IsConsumable(purchasedItem.tag))
        {
            loc_tag = "traveling_merchant_trade_success_archive";
        }

        GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(loc_tag), itemName));
        WinMgr.GetInstance().TravelingMerchantWin.UpdateUI();
        if (loadingSnake != null)
        {
            loadingSnake.SetActive(false);
        }

        m_purchaseInFlight = false;
    }

    /// <summary>
    /// Looks the sale item up in the config on every call, with no cache. MakeTrade handles a null
    /// result.
    /// </summary>
    private TravelingMerchantSaleItem GetSaleItem()
    {
        return Main.gameConfig.travelingMerchantConfig.GetSaleItem(m_slotId);
    }

    /// <summary>
    /// Returns the first sale item whose key and level both match, or null when none does.
    /// </summary>
    private TravelingMerchantSaleItem GetRequirementSaleItem(string key, int level)
    {
        foreach (TravelingMerchantSaleItem item in Main.gameConfig.travelingMerchantConfig.saleItems)
        {
            if (item.key == key && item.level == level)
            {
                return item;
            }
        }
        return null;
    }
}
