/*
 * Drives the artifact upgrade popup, which shows the artifact's modifiers, quality stars, the
 * resources it needs and two ways to pay: a timed upgrade paid in supplies and rare resources, or
 * an instant upgrade that also charges gems. Init must run once before Show, because it creates
 * the resource slot list and wires the button handlers. Show then fills the labels, builds the
 * resource grid and prices the buttons. A click goes through a Try method that checks costs and
 * then a Do method that sends the upgrade. If the artifact is equipped, the Do method unassigns it
 * first. m_requestInFlight blocks repeated clicks while a server callback is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeArtifactWinController : MonoBehaviour
{
    public GameObject closeButton;
    public UILabel titleLabel;
    public UILabel upgradeUnlocksLabel; // Yellow descriptive text at top
    public UILabel artifactLabel;       // Horizontal reward icon and name
    /// <summary>
    /// Filled in reverse modifier order by UpdateWindowUI, so this array must hold at least as many
    /// entries as the artifact has modifiers.
    /// </summary>
    public ArtifactModifierSlotController[] m_modSlotControllers;
    public GameObject upgradeButton;
    public UILabel upgradeButtonLabel;
    public UILabel upgradeTimeLabel;
    public GameObject instantButton;
    public UILabel instantButtonLabel;
    public UILabel instantTimeLabel;

    public UITexture currentSprite;     // Current Artifact icon
    public GameObject resourceGrid;
    /// <summary>
    /// Template that grid slots are cloned from; Init hides it so only the clones appear in the
    /// grid.
    /// </summary>
    public GameObject resourceSlot;
    /// <summary>
    /// Pool of slot controllers reused by index across Show calls; entries beyond the current key
    /// count stay hidden.
    /// </summary>
    private List<ArtifactInventoryResourceSlotController> m_resources;

    /// <summary>
    /// Indexed in the same order as the modifiers, so it also needs at least modifiers.Count
    /// entries.
    /// </summary>
    public GameObject[] upgradedStarsFilled;    
    
    private Artifact m_artifact;
    private Action m_onComplete;
    /// <summary>
    /// Set just before an unassign or upgrade request and cleared in its callback; the click
    /// handlers return early while it is set.
    /// </summary>
    private bool m_requestInFlight;
    /// <summary>
    /// Set only after a successful instant upgrade re-equips the artifact; OnDisable reads it to
    /// show the equip message and then clears it.
    /// </summary>
    private bool m_hasAssigned;

    public void Init()
    {
        // Must be called before Show, because CreateResourceGrid and UpdateResources use
        // m_resources, which is null until this line runs.
        this.upgradeUnlocksLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrade_unlocks");
        this.m_resources = new List<ArtifactInventoryResourceSlotController>();
        this.m_requestInFlight = false;
        this.m_hasAssigned = false;

        this.resourceSlot.SetActive(false);

        UIEventListener.Get(this.closeButton).onClick = (UIEventListener.VoidDelegate)((go) =>
        {
            DBG.AddEventHistory("upgrade_artifact_win_close_click");
            WinMgr.GetInstance().HideUpgradeArtifactWin();
        });

        UIEventListener.Get(this.upgradeButton).onClick = (go) =>
        {
            // The lock check comes before the in-flight check, so a locked artifact shows its
            // message even while a request is pending.
            if (this.m_artifact.ShowArtifactIsUpgradeLockedMessage())
            {
                return;
            }

            DBG.AddEventHistory("upgrade_artifact_win_upgrade_click");
            if (this.m_requestInFlight)
            {
                return;
            }

            this.TryUpgrade();
        };

        UIEventListener.Get(this.instantButton).onClick = (go) =>
        {
            if (this.m_artifact.ShowArtifactIsUpgradeLockedMessage())
            {
                return;
            }

            DBG.AddEventHistory("upgrade_artifact_win_instant_click");
            if (this.m_requestInFlight)
            {
                return;
            }

            this.TryInstantUpgrade();
        };
    }

    /// <summary>
    /// Registers with the window manager's list of open windows, and OnDisable removes it, so the
    /// list follows the window's active state.
    /// </summary>
    void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
    }

    void OnDisable()
    {
        // The message appears once for each successful reassignment, because the flag is cleared
        // right after.
        if (this.m_hasAssigned)
        {
            this.m_artifact.ShowEquipMessage();
        }
        this.m_hasAssigned = false;
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
    }

    public void Show(Artifact artifact, Action onComplete)
    {
        // Blocks input on this window before anything else runs. The three UI passes below run in
        // order and each reads m_artifact set here.
        WinMgr.BlockInput(this.gameObject);
        this.m_artifact = artifact;
        this.m_onComplete = onComplete;

        this.UpdateWindowUI();
        this.CreateResourceGrid();
        this.UpdateButtonUI();

        // Starts the upgrade tutorial only when no other rail is running and the player has not
        // yet finished an artifact upgrade (stat below 1).
        if (RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_UPGRADE) < 1)
        {
            RailsMgr.Instance.Go("Artifact_Upgrade", true);
        }
    }

    public void UpdateWindowUI()
    {
        this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrade_to");
        this.artifactLabel.text = this.m_artifact.displayName;
        this.upgradeTimeLabel.text = UIMarkup.timeIcon + UIMarkup.GetTimeString(this.m_artifact.GetUpgradeTimeSeconds(), false);
        this.instantTimeLabel.text = UIMarkup.timeIcon + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");
        Util.SetArtifactTexture(this.currentSprite, this.m_artifact, 1);

        // Modifier slot controllers update opposite way from stars in top right
        int maxIndex = this.m_artifact.modifiers.Count - 1;
        for (int i = 0; i < this.m_artifact.modifiers.Count; i++)
        {
            this.m_modSlotControllers[maxIndex - i].Init(this.m_artifact, i, true, true, null);
            
            // Stars count from the left up to quality+1. For example, quality 1 with 3 modifiers
            // lights stars 0 and 1 and clears star 2.
            if (i < ((int)this.m_artifact.quality) + 1)
            {
                this.upgradedStarsFilled[i].SetActive(true);
            }
            else
            {
                this.upgradedStarsFilled[i].SetActive(false);
            }
        }
    }

    private void CreateResourceGrid()
    {
        using (new ScopeProfiler("UpgradeArtifactWinController.CreateResourceGrid", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            // Hides every pooled slot first, so slots left over from an artifact with more rare
            // types do not stay visible.
            for (int i = 0; i < m_resources.Count; i++)
            {
                NGUITools.SetActive(this.m_resources[i].gameObject, false);
            }

            List<TagEnum> resourceKeys = GetResourceKeys();
            for (int i = 0; i < resourceKeys.Count; i++)
            {
                ArtifactInventoryResourceSlotController resourceController;
                // The pool grows only when this artifact needs more slots than any earlier Show
                // did; otherwise the slot at the same index is reused.
                if (i >= this.m_resources.Count)
                {
                    GameObject resourceGO = GameObject.Instantiate(this.resourceSlot);
                    NGUITools.AddExistingChild(this.resourceGrid, resourceGO);
                    resourceController = resourceGO.GetComponent<ArtifactInventoryResourceSlotController>();
                    this.m_resources.Add(resourceController);
                }
                else
                {
                    resourceController = this.m_resources[i];
                }

                resourceController.gameObject.name = i.ToString();
                // Museum currencies are drawn at a smaller scale than the other resources.
                bool isOnlyCurrency = Util.IsMuseumCurrency(Tag.GetStringFromTag(resourceKeys[i]));
                if (isOnlyCurrency)
                {
                    resourceController.Init(resourceKeys[i], 0.5f) ; // needs custom size
                }
                else
                {
                    resourceController.Init(resourceKeys[i], 0.8f); // regular size
                }
                
                resourceController.gameObject.SetActive(true);
            }

            // Asks the grid to lay out the newly activated children again.
            this.resourceGrid.GetComponent<UIGrid>().repositionNow = true;
        }
    }

    /// <summary>
    /// Returns between 2 and 4 keys: gems and artifact supplies always come first, then each rare
    /// type that is not NONE, in order.
    /// </summary>
    private List<TagEnum> GetResourceKeys()
    {
        List<TagEnum> list = new List<TagEnum>();
        list.Add(TagEnum.GEMS);
        list.Add(TagEnum.ARTIFACT_SUPPLIES);

        if (this.m_artifact.GetUpgradeRareType() != TagEnum.NONE)
        {
            list.Add(this.m_artifact.GetUpgradeRareType());
        }

        if (this.m_artifact.GetUpgradeRareType2() != TagEnum.NONE)
        {
            list.Add(this.m_artifact.GetUpgradeRareType2());
        }

        return list;
    }

    private void UpdateButtonUI()
    {
        // Regular upgrade button
        int shardCost = m_artifact.GetUpgradeShardCost();
        int rareCost = m_artifact.GetUpgradeRareCost();
        TagEnum rareType = m_artifact.GetUpgradeRareType();
        int rareCost2 = m_artifact.GetUpgradeRareCost2();
        TagEnum rareType2 = m_artifact.GetUpgradeRareType2();

        // A positive difference means the player is short. For example, a cost of 500 with 300
        // owned gives 200, so the amount is drawn in the error color.
        int diffShardCost = shardCost - Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_SUPPLIES);
        bool affordable = true;

        // Builds one label from a cost segment for supplies and for each rare type in use, marking
        // any unaffordable segment in the error color.
        string text = string.Empty;
        if (diffShardCost > 0)
        {
            string str = text;
            text = str + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(shardCost) + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES) + UIMarkup.endMarkup + " ";
            affordable = false;
        }
        else
        {
            text = text + NumericFormatter.ToDelimitedString(shardCost) + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES) + " ";
        }

        if (rareType != TagEnum.NONE)
        {
            int rareDiff = rareCost - Main.GetInstance().pm.sm.GetCurrency(rareType);
            if (rareDiff > 0)
            {
                string str = text;
                text = str + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(rareCost) + UIMarkup.GetResourceTextIcon(this.m_artifact.GetUpgradeRareType()) + UIMarkup.endMarkup + " ";
                affordable = false;
            }
            else
            {
                text = text + NumericFormatter.ToDelimitedString(rareCost) + UIMarkup.GetResourceTextIcon(this.m_artifact.GetUpgradeRareType()) + " ";
            }
        }

        if (rareType2 != TagEnum.NONE)
        {
            int rareDiff2 = rareCost2 - Main.GetInstance().pm.sm.GetCurrency(rareType2);
            if (rareDiff2 > 0)
            {
                string str = text;
                text = str + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(rareCost2) + UIMarkup.GetResourceTextIcon(this.m_artifact.GetUpgradeRareType2()) + UIMarkup.endMarkup;
                affordable = false;
            }
            else if (rareType2 != TagEnum.NONE)
            {
                text = text + NumericFormatter.ToDelimitedString(rareCost2) + UIMarkup.GetResourceTextIcon(this.m_artifact.GetUpgradeRareType2());
            }
        }

        this.upgradeButtonLabel.text = text;

        // Instant upgrade button
        int gems = BuyoutCalculator.ConvertTimeToGems(this.m_artifact.GetUpgradeTimeSeconds(), true);
        bool canBuyout = gems <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
        if (canBuyout)
        {
            this.instantButtonLabel.text = NumericFormatter.ToDelimitedString(gems) + UIMarkup.gemsIcon;
        }
        else
        {
            this.instantButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(gems) + UIMarkup.gemsIcon + UIMarkup.endMarkup;
        }

        // Sets the instant button's look from the affordability of the regular costs computed
        // above, not from canBuyout.
        if (affordable)
        {
            Util.AquaOutButton(this.instantButton.GetComponent<UIButton>());
        }
        else
        {
            Util.GrayOutButton(this.instantButton.GetComponent<UIButton>());
        }
    }

    /// <summary>
    /// Only refreshes the slots that already exist; it does not rebuild the grid when the
    /// artifact's rare types change.
    /// </summary>
    private void UpdateResources()
    {
        foreach (ArtifactInventoryResourceSlotController resource in m_resources)
        {
            resource.UpdateUI();
        }
    }

    /// <summary>
    /// Same passes as Show, except resources are refreshed in place. ShowBuyCurrencyWindow calls
    /// this after a purchase.
    /// </summary>
    public void UpdateUI()
    {
        UpdateWindowUI();
        UpdateResources();
        UpdateButtonUI();
    }

    private void TryUpgrade()
    {
        int shardCost = this.m_artifact.GetUpgradeShardCost();
        int rareCost = this.m_artifact.GetUpgradeRareCost();
        TagEnum rareType = this.m_artifact.GetUpgradeRareType();
        int rareCost2 = this.m_artifact.GetUpgradeRareCost2();
        TagEnum rareType2 = this.m_artifact.GetUpgradeRareType2();

        int diffShardCost = shardCost - Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_SUPPLIES);
        int diffRareCost = rareCost - Main.GetInstance().pm.sm.GetCurrency(rareType);
        int diffRareCost2 = rareCost2 - Main.GetInstance().pm.sm.GetCurrency(rareType2);

        // Checks supplies, then the first rare type, then the second; only the first shortfall
        // found is shown.
        if (diffShardCost > 0)
        {
            NotEnoughCurrency(TagEnum.ARTIFACT_SUPPLIES);
        }
        else if (rareType != TagEnum.NONE && diffRareCost > 0)
        {
            NotEnoughCurrency(rareType);
        }
        else if (rareType2 != TagEnum.NONE && diffRareCost2 > 0)
        {
            NotEnoughCurrency(rareType2);
        }
        else if (Main.GetInstance().pm.sm.IsArtifactActive(this.m_artifact) && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_UPGRADE) > 0)
        {
            const string title = "museum_upgrade_button";
            const string body = "artifact_upgrade_display_warn_body";
            WinMgr.GetInstance().ShowYesNoPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc(title), Main.GetInstance().miscMessagesMgr.GetWithLoc(body), this.DoUpgrade);
        }
        else
        {
            this.DoUpgrade();
        }
    }
        
    private void NotEnoughCurrency(TagEnum currency)
    {
        string currencyName = UIMarkup.GetResourceTextName(currency);
        const string purchaseCurrencyTitle = "museum_not_enough_currency";
        const string purchaseCurrencybody = "museum_not_enough_currency_body";

        // Both localized strings are format strings that receive the currency's display name as
        // argument 0.
        string title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(purchaseCurrencyTitle), currencyName);
        string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(purchaseCurrencybody), currencyName);
        // Choosing yes opens the currency chest window through ShowBuyCurrencyWindow.
        WinMgr.GetInstance().ShowYesNoPopup(title, body, ShowBuyCurrencyWindow);
    }

    public void ShowBuyCurrencyWindow()
    {
        MysteryBox mysteryBox = MysteryBox.GetFromCurrencyChest(Main.gameConfig.artifactCraftingConfig);
        // Shows the saving animation when the chest purchase starts. The last callback hides it
        // and reprices this window through the window manager's reference to it.
        WinMgr.GetInstance().ShowMysteryBoxWinAsMuseumChest(mysteryBox, () => { WinMgr.GetInstance().ShowSavingAnimation(); }, null, delegate()
        {
            WinMgr.GetInstance().HideSavingAnimation();
            WinMgr.GetInstance().upgradeArtifactWin.UpdateUI();
        });
    }

    private void DoUpgrade()
    {
        // Checked again here because a confirmation popup may stand between the click and this
        // call.
        if (this.m_artifact.ShowArtifactIsUpgradeLockedMessage())
        {
            return;
        }

        // Save the player model then update
        WinMgr.GetInstance().ShowSavingAnimation();
        this.m_requestInFlight = true;

        // An equipped artifact must be unassigned before its upgrade can start, so the upgrade
        // request is chained inside the unassign callback.
        if (Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL).Contains(this.m_artifact))
        {
            Main.GetInstance().pm.sm.UnassignArtifact(this.m_artifact, (success) =>
            {
                // Cleared when the unassign returns, then set again below for the upgrade request,
                // so the flag covers both round trips.
                this.m_requestInFlight = false;
                if (success)
                {
                    Analytics.GetEvent<MuseumEquipEvent>().Unequip(this.m_artifact);
                    if (WinMgr.GetInstance().IsMuseumWinActive())
                    {
                        WinMgr.GetInstance().museumWin.UpdateUI();
                    }
                    
                    this.m_requestInFlight = true;
                    Main.GetInstance().pm.sm.StartUpgradeArtifactQuality(this.m_artifact, delegate
                    {
                        this.m_requestInFlight = false;
                        WinMgr.GetInstance().HideSavingAnimation();

                        if (this.m_onComplete != null)
                        {
                            this.m_onComplete();
                        }
                        WinMgr.GetInstance().HideUpgradeArtifactWin();
                    });
                }
                else
                {
                    // When unassign fails, only the saving animation is hidden; the window stays
                    // open with the artifact still equipped.
                    WinMgr.GetInstance().HideSavingAnimation();
                }
            });
        }
        else
        {
            Main.GetInstance().pm.sm.StartUpgradeArtifactQuality(this.m_artifact, delegate
            {
                this.m_requestInFlight = false;
                WinMgr.GetInstance().HideSavingAnimation();

                if (WinMgr.GetInstance().IsMuseumWinActive())
                {
                    WinMgr.GetInstance().museumWin.UpdateUI();
                }

                if (this.m_onComplete != null)
                {
                    this.m_onComplete();
                }
                WinMgr.GetInstance().HideUpgradeArtifactWin();
            });
        }

        // Runs right after the requests are sent, before either callback returns, so a timed
        // upgrade never leaves the equip-message flag set.
        this.m_hasAssigned = false;
    }

    private void TryInstantUpgrade()
    {
        // Stops here when a speed-up request for this artifact is already pending, showing a wait
        // message instead.
        if (this.m_artifact.IsSpeedUpInFlight())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
            return;
        }

        int gems = BuyoutCalculator.ConvertTimeToGems(this.m_artifact.GetUpgradeTimeSeconds(), true);
        bool canBuyout = gems <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);

        if (canBuyout)
        {
            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_instant_upgrade_title");
            string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_instant_upgrade_body"),
                this.m_artifact.displayName, NumericFormatter.ToDelimitedString(gems), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));

            // The instant path still needs the regular supply and rare costs, checked in the same
            // order as in TryUpgrade.
            int shardCost = m_artifact.GetUpgradeShardCost();
            int rareCost = m_artifact.GetUpgradeRareCost();
            TagEnum rareType = m_artifact.GetUpgradeRareType();
            int rareCost2 = m_artifact.GetUpgradeRareCost2();
            TagEnum rareType2 = m_artifact.GetUpgradeRareType2();

            int diffShardCost = shardCost - Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_SUPPLIES);
            int diffRareCost = rareCost - Main.GetInstance().pm.sm.GetCurrency(rareType);
            int diffRareCost2 = rareCost2 - Main.GetInstance().pm.sm.GetCurrency(rareType2);

            if (diffShardCost > 0)
            {
                NotEnoughCurrency(TagEnum.ARTIFACT_SUPPLIES);
            }
            else if (rareType != TagEnum.NONE && diffRareCost > 0)
            {
                NotEnoughCurrency(rareType);
            }
            else if (rareType2 != TagEnum.NONE && diffRareCost2 > 0) 
            {
                NotEnoughCurrency(rareType2);
            }
            else
            {
                WinMgr.GetInstance().ShowYesNoPopup(title, body, false, 0f, DoInstantUpgrade);
            }
        }
        else
        {
            // Runs when the player lacks the gems for the buyout; the regular costs are not
            // checked in that case.
            WinMgr.GetInstance().NotEnoughCrowns();
        }
    }

    private void DoInstantUpgrade()
    {
        if (this.m_artifact.ShowArtifactIsUpgradeLockedMessage())
        {
            return;
        }

        // Save the player model then update
        WinMgr.GetInstance().ShowSavingAnimation();
        this.m_requestInFlight = true;
        // Also sets the static request flag shared with ArtifactWinController.
        ArtifactWinController.requestInFlight = true;

        if (Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL).Contains(this.m_artifact))
        {
            // Same chain as DoUpgrade, but after the upgrade starts it pays with gems, finishes
            // the upgrade right away and re-equips the artifact.
            Main.GetInstance().pm.sm.UnassignArtifact(this.m_artifact, (unassignSuccess) =>
            {
                if (unassignSuccess)
                {
                    Analytics.GetEvent<MuseumEquipEvent>().Unequip(this.m_artifact);
                    Main.GetInstance().pm.sm.StartUpgradeArtifactQuality(this.m_artifact, () =>
                    {
                        Analytics.GetEvent<SpendEvent>().FinishArtifactUpgrade(m_artifact);
                        // Charges gems for the remaining upgrade time read after the upgrade has
                        // started, then saves the player model at once so the deduction is stored
                        // before the upgrade finishes.
                        Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(this.m_artifact.GetRemainingUpgradeTimeSeconds(), true));
                        Main.GetInstance().SavePlayerModelImmediate();

                        this.m_artifact.FinishUpgrade(false);

                        // Re-equips the artifact that was unassigned above. The window is closed
                        // only when assignment succeeds; on failure the saving animation is hidden
                        // and the window stays open.
                        Main.GetInstance().pm.sm.AssignArtifact(m_artifact, null, assignSuccess =>
                        {
                            WinMgr.GetInstance().HideSavingAnimation();
                            this.m_requestInFlight = false;

                            if (assignSuccess)
                            {
                                if (this.m_onComplete != null)
                                {
                                    this.m_onComplete();
                                }
                                
                                if (WinMgr.GetInstance().IsMuseumWinActive())
                                {
                                    WinMgr.GetInstance().museumWin.UpdateUI();
                                    WinMgr.GetInstance().museumWin.AutoScroll(this.m_artifact);
                                }

                                if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
                                {
                                    WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
                                }
                                
                                Analytics.GetEvent<MuseumEquipEvent>().Equip(this.m_artifact);
                                if (WinMgr.GetInstance().IsArtifactWinActive())
                                {
                                    // Hides the artifact window's upgrade button, since the
                                    // upgrade has just finished.
                                    WinMgr.GetInstance().artifactWin.upgradeButton.SetActive(false);
                                }
                                WinMgr.GetInstance().HideUpgradeArtifactWin();
                                
                                m_hasAssigned = true;
                            }
                        }, false);
                    });
                }
                else
                {
                    // The unassign failed, so nothing was charged or started; the flag is cleared
                    // so the player can try again.
                    WinMgr.GetInstance().HideSavingAnimation();
                    this.m_requestInFlight = false;
                } 
            });
        }
        else
        {
            // This path does not re-equip the artifact, because it was not equipped to begin with.
            Main.GetInstance().pm.sm.StartUpgradeArtifactQuality(this.m_artifact, () =>
            {
                this.m_requestInFlight = false;
                WinMgr.GetInstance().HideSavingAnimation();
                Analytics.GetEvent<SpendEvent>().FinishArtifactUpgrade(m_artifact);
                Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(this.m_artifact.GetRemainingUpgradeTimeSeconds(), true));
                Main.GetInstance().SavePlayerModelImmediate();

                this.m_artifact.FinishUpgrade(false);

                if (WinMgr.GetInstance().IsMuseumWinActive())
                {
                    WinMgr.GetInstance().museumWin.UpdateUI();
                }

                if (this.m_onComplete != null)
                {
                    this.m_onComplete();
                }
                
                if (WinMgr.GetInstance().IsArtifactWinActive())
                {
                    WinMgr.GetInstance().artifactWin.upgradeButton.SetActive(false);
                }
                WinMgr.GetInstance().HideUpgradeArtifactWin();
            });
        }
    }
}
