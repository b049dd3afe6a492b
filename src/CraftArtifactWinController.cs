/*
 * Drives the artifact crafting window. Init reads the single and multi crafting categories from
 * the game config, wires the back, capacity and crowns buttons, and builds one slot per craft
 * option in the grid. A slot click runs a chain of checks (a request already pending, storage
 * room, resource cost, gem fallback). It then either deducts the resource or gems locally and asks
 * the server to craft, or shows a popup or an error. Server replies come back through
 * OnCraftArtifactComplete or CraftFtueArtifact, which turn the returned int arrays into artifacts,
 * add them to inventory, play the reveal window and refresh whichever museum windows are open.
 * m_requestInFlight is set when a craft request starts and cleared when its reply arrives, and
 * Show must run before the back button is used because it supplies m_onClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftArtifactWinController : MonoBehaviour {
    public UnityEngine.GameObject backButton;

    /// <summary>
    /// Crafting entry whose category is ALL; Init sets it, and the single and video slots use it.
    /// It stays null if the config has no such entry.
    /// </summary>
    private ArtifactCraftableCategory m_craftSingleConfig;
    /// <summary>
    /// Crafting entry whose category is ALL_MULTI, used by the multi slot and its checks.
    /// </summary>
    private ArtifactCraftableCategory m_craftMultiConfig;

    public UILabel titleLabel;
    public UnityEngine.GameObject craftSingleButton;
    public UILabel craftSingleButtonLabel;
    public UILabel craftSingleLabel;
    public UnityEngine.GameObject craftMultiButton;
    public UILabel craftMultiButtonLabel;
    public UILabel craftMultiLabel;
    public UIGrid grid;
    public UnityEngine.GameObject slot;
    public UIScrollView scrollview;
    public UILabel mysteriousFragmentsLabel;
    public UILabel gemsLabel;
    public UILabel inventoryCapLabel;
    public UnityEngine.GameObject addInventoryCapButton;
    public UnityEngine.GameObject addInventoryCapGlow;
    public UnityEngine.GameObject addCrownsButton;
    public UnityEngine.GameObject addCrownsGlow;
    public UILabel infoLabel;
    /// <summary>
    /// Set when a craft request goes to the server and cleared in the reply handlers; the slot
    /// click handlers return early while it is true, so repeated taps do not send a second request.
    /// </summary>
    private bool m_requestInFlight;
    /// <summary>
    /// Callback supplied by Show and invoked after the back button hides the window.
    /// </summary>
    private System.Action m_onClose;

    /// <summary>
    /// Slot controllers created by SetupCraftSlots; the video one is also refreshed when a rewarded
    /// video finishes.
    /// </summary>
    private CraftArtifactWinSlotController m_singleCraftSlotController;
    private CraftArtifactWinSlotController m_multiCraftSlotController;
    private CraftArtifactWinSlotController m_videoCraftSlotController;

    /// <summary>
    /// Must run before the window is used, since it fills the two category fields that
    /// SetupCraftSlots, the click handlers and UpdateUI read. If the config lists several entries
    /// with the same category, the last one wins.
    /// </summary>
    public void Init()
    {
        m_requestInFlight = false;

        foreach (ArtifactCraftableCategory acc in Main.gameConfig.artifactCraftingConfig.craftableCategories)
        {
            if (acc.category == ArtifactCategory.ALL)
            {
                m_craftSingleConfig = acc;
            }
            else if (acc.category == ArtifactCategory.ALL_MULTI)
            {
                m_craftMultiConfig = acc;
            }
        }

        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_title");

        // The single label is formatted with 1 and the multi label with the configured multi-craft
        // amount, the same quantities that CapCheck and TryToCraftArtifact use.
        craftSingleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_label"), 1);
        craftMultiLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_multi_label"), Main.gameConfig.artifactCraftingConfig.craftMultipleAmount);
        infoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_info_label");

        // The close handler invokes m_onClose with no null check, so Show must have run first;
        // Show replaces a null callback with an empty one.
        UIEventListener.Get(backButton).onClick = delegate(UnityEngine.GameObject go)
        {
            DBG.AddEventHistory("craft_artifact_win_close_click");
            WinMgr.GetInstance().HideCraftArtifactWin();
            m_onClose();
        };

        // Asks the player to confirm buying more artifact storage, showing the gem price and the
        // capacity gained, both taken from the crafting config.
        UIEventListener.Get(addInventoryCapButton).onClick = delegate(UnityEngine.GameObject go)
        {
            DBG.AddEventHistory("craft_artifact_win_add_cap_click");

            int gemCost = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeCost;
            int gemAmount = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeAmount;
            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_capacity_increase_title");
            string body = string.Format(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_capacity_increase_body"),
                gemCost,
                UIMarkup.GetResourceTextIcon(TagEnum.GEMS),
                gemAmount);

            // On confirm, the button and glow are hidden at once; they reappear only when UpdateUI
            // re-evaluates them, either in the success callback below or on the next OnEnable.
            WinMgr.GetInstance().ShowYesNoPopup(title, body, delegate
            {
                addInventoryCapButton.SetActive(false);
                addInventoryCapGlow.SetActive(false);

                // The gem balance is checked locally before the save manager is asked to raise the
                // cap; a short balance opens the not-enough-crowns window instead and no request
                // is made.
                if (gemCost <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
                {
                    Main.GetInstance().pm.sm.IncreaseArtifactCap(delegate ()
                    {
                        UpdateUI();
                    });
                }
                else
                {
                    WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
                }
            });
        };

        // Opens the crown purchase window and, at most once per player, starts the offer wall
        // tutorial rail.
        UIEventListener.Get(addCrownsButton).onClick = delegate (UnityEngine.GameObject go)
        {
			DBG.AddEventHistory ("craft_artifact_add_crowns_click");

			Analytics.GetEvent<PaymentEvent>().EnterFunnel("plus", "click_plus", string.Empty);

            Main.GetInstance().GameInput.OnOpenWindow();
            WinMgr.GetInstance().ShowPurchaseCrowns();

            // The offer wall rail starts only when no other rail is running, the tutorial stat is
            // still below 1 and the offer wall is enabled; the stat is then raised and saved so
            // this branch does not run again.
            if (RailsMgr.Instance.RailId == null
                && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_OFFERWALL) < 1
                && MarketWinController.IsOfferWallEnabled())
            {
                if (AdMgr.CheckForOfferWall())
                {
                    RailsMgr.Instance.Go("offerwall_crownPurchaseWin", true);
                    Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_OFFERWALL, 1);
                    Main.GetInstance().SavePlayerModel();
                }
            }

            // Start All-Helpers F2P gift purchase FTUE, if available.
            Main.GetInstance().pm.TryAllianceGiftPurchaseFtue("AllianceGifting_SaleWindow");
        };

        // Slots are built last because they read the category fields filled above.
        SetupCraftSlots();
    }

    /// <summary>
    /// Rebuilds the slot grid from scratch. ignoreRails lets a caller show the video slot even
    /// while a tutorial rail is active.
    /// </summary>
    public void SetupCraftSlots(bool ignoreRails = false)
    {
        // Existing slots are destroyed first so that repeated calls do not stack duplicate slots
        // in the grid.
        Util.DestroyChildren(grid.gameObject);

        // Create the video artifact craft UI element
        if (GlobalVars.EnableVideoRewardsMuseum && QuestWinController.VideosEnabled())
        {
            // Parsed as (!IsEnabled && RailId == null) || ignoreRails, so the video slot appears
            // when no rail is active, or whenever ignoreRails is true.
            if (!RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.RailId == null || ignoreRails)
            {
                // The video slot uses the single category because a watched video crafts exactly
                // one artifact.
                m_videoCraftSlotController = NGUITools.AddChild(grid.gameObject, slot).GetComponent<CraftArtifactWinSlotController>();
                m_videoCraftSlotController.Init(
                    CraftArtifactSlotType.Video,
                    m_craftSingleConfig,
                    new System.Action(OnVideoWatchButtonClicked)
                );

                m_videoCraftSlotController.name = "btn_craft_random_video";
                m_videoCraftSlotController.gameObject.SetActive(true);
            }
            else if (m_videoCraftSlotController != null)
            {
                m_videoCraftSlotController.gameObject.SetActive(false);
            }
        }
        else
        {
            if (m_videoCraftSlotController != null)
            {
                m_videoCraftSlotController.gameObject.SetActive(false);
            }

        }

        // Create the single artifact craft UI element
        m_singleCraftSlotController = NGUITools.AddChild(grid.gameObject, slot).GetComponent<CraftArtifactWinSlotController>();
        // The single and multi slots are created on every call, after the video slot, whatever the
        // rail or video settings.
        m_singleCraftSlotController.gameObject.SetActive(true);
        m_singleCraftSlotController.Init(
            CraftArtifactSlotType.Single,
            m_craftSingleConfig,
            new System.Action(OnSingleCraftButtonClicked)
        );

        m_singleCraftSlotController.name = "btn_craft_random";

        // Create the multi artifact craft UI element
        m_multiCraftSlotController = NGUITools.AddChild(grid.gameObject, slot).GetComponent<CraftArtifactWinSlotController>();
        m_multiCraftSlotController.gameObject.SetActive(true);
        m_multiCraftSlotController.Init(
            CraftArtifactSlotType.Multi,
            m_craftMultiConfig,
            new System.Action(OnMultiCraftButtonClicked)
        );

        m_multiCraftSlotController.name = "btn_craft_random_multi";

        // Makes NGUI lay out the newly added children on the grid's next update.
        grid.repositionNow = true;
    }

    /// <summary>
    /// Decision order for one artifact: craft if the player can afford it and there is room;
    /// otherwise report the lack of room; otherwise the resource is short, so offer to pay in gems
    /// if the gem price is covered, or else open the not-enough-crowns window.
    /// </summary>
    private void CraftSingleArtifact()
    {
        if (m_requestInFlight)
        {
            return;
        }

        if (CanCraft(m_craftSingleConfig))
        {
            TryToCraftArtifact(m_craftSingleConfig);
        }
        else if (!CapCheck(m_craftSingleConfig.category))
        {
            GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_craft_not_enough_room") + UIMarkup.endMarkup);
        }
        else if (!CostCheck(m_craftSingleConfig))
        {
            // Reaching here means CanCraft failed while CapCheck passed, so the cost check has
            // failed and this branch is always taken; the gem balance alone decides between the
            // confirmation popup and the crowns window.
            if (Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) >= m_craftSingleConfig.gemCost)
            {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_gems_confirm_title");
                string body = string.Format(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_gems_confirm_body"),
                    UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT),
                    m_craftSingleConfig.gemCost,
                    UIMarkup.GetResourceTextIcon(TagEnum.GEMS));

                // Confirming calls TryToCraftArtifact, where UsesGems returns true because the
                // resource is still short, so the gem price is what gets deducted; cancelling does
                // nothing.
                WinMgr.GetInstance().ShowOkCancelPopup(title, body,
                    delegate ()
                    {
                        TryToCraftArtifact(m_craftSingleConfig);
                    },
                    delegate ()
                    {

                    }
                );
            }
            else
            {
                // The callback given to NotEnoughCrowns shows the museum's peace wing, then the
                // artifact inventory, then this window, in that order.
                WinMgr.GetInstance().NotEnoughCrowns(delegate
                {
                    EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);
                    WinMgr.GetInstance().ShowMuseumWin(em, MuseumWing.PEACE);
                    WinMgr.GetInstance().ShowArtifactInventoryWin();
                    WinMgr.GetInstance().ShowCraftArtifactWin();
                }, true, null);
            }
        }
    }

    /// <summary>
    /// Starts the server craft for a rewarded video; nothing is deducted here, and the reply goes
    /// through OnCraftArtifactComplete with a quantity of 1.
    /// </summary>
    private void CraftVideoArtifact()
    {
        if (m_requestInFlight)
        {
            return;
        }

        m_requestInFlight = true;

        // Block UI activity while waiting for response from server
        WinMgr.GetInstance().ShowSavingAnimation();
        Main.GetInstance().GetServer().CraftVideoArtifact((int[] artifactConfig) =>
        {
            OnCraftArtifactComplete(1, artifactConfig);
        });
    }

    private void OnSingleCraftButtonClicked()
    {
        DBG.AddEventHistory("craft_artifact_craft_single_click");

        CraftSingleArtifact();
    }

    /// <summary>
    /// Runs the same checks as CraftSingleArtifact for the multi category, but clicks are also
    /// ignored while any tutorial rail is enabled.
    /// </summary>
    private void OnMultiCraftButtonClicked()
    {
        DBG.AddEventHistory("craft_artifact_craft_multi_click");

        if (m_requestInFlight || RailsMgr.Instance.IsEnabled())
        {
            return;
        }

        if (CanCraft(m_craftMultiConfig))
        {
            TryToCraftArtifact(m_craftMultiConfig);
        }
        else if (!CapCheck(m_craftMultiConfig.category))
        {
            GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_craft_not_enough_room") + UIMarkup.endMarkup);
        }
        else if (!CostCheck(m_craftMultiConfig))
        {
            // The multi confirmation text also shows how many artifacts will be crafted.
            if (Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) >= m_craftMultiConfig.gemCost)
            {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_gems_confirm_title");
                string body = string.Format(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_gems_multi_confirm_body"),
                    UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT),
                    Main.gameConfig.artifactCraftingConfig.craftMultipleAmount,
                    m_craftMultiConfig.gemCost,
                    UIMarkup.GetResourceTextIcon(TagEnum.GEMS));

                WinMgr.GetInstance().ShowOkCancelPopup(title, body,
                    delegate ()
                    {
                        TryToCraftArtifact(m_craftMultiConfig);
                    },
                    delegate ()
                    {

                    }
                );
            }
            else
            {
                WinMgr.GetInstance().NotEnoughCrowns(delegate
                {
                    EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);
                    WinMgr.GetInstance().ShowMuseumWin(em, MuseumWing.PEACE);
                    WinMgr.GetInstance().ShowArtifactInventoryWin();
                    WinMgr.GetInstance().ShowCraftArtifactWin();
                }, true, null);
            }
        }
    }

    /// <summary>
    /// A video crafts one artifact, so room is checked with the single category (quantity 1) before
    /// any ad is shown.
    /// </summary>
    private void OnVideoWatchButtonClicked()
    {
        DBG.AddEventHistory("craft_artifact_craft_video_click");

        if (m_requestInFlight)
        {
            return;
        }

        if (!CapCheck(m_craftSingleConfig.category))
        {
            GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_craft_not_enough_room") + UIMarkup.endMarkup);
            return;
        }

        
        WatchVideo();
    }

    /// <summary>
    /// Does nothing while an ad is already playing. If the daily video allowance is used up, the
    /// message shows the time left until it resets, computed as the reset time minus the current
    /// unwarped time.
    /// </summary>
    private void WatchVideo()
    {
        if (AdMgr.InVideoAd)
        {
            return;
        }

        PlayerModel pm = Main.GetInstance().pm;
        Analytics.GetEvent<FyberEvent>().ArtifactVideoClick();

        if (pm.CanWatchArtifactVideo())
        {
            // When the ad starts, the model is saved and music is muted. If it does not start and
            // no video is available, the player sees an error; if it does not start while a video
            // is available, nothing happens.
            if (AdMgr.ShowArtifactVideo(OnArtifactVideoRewarded, OnArtifactVideoFinished))
            {
                Main.GetInstance().SavePlayerModel();
                if (Main.GetInstance().player.IsMusicEnabled())
                    AudioMgr.ToggleMusic(false);
            }
            else if (!AdMgr.IsVideoAvailable)
            {
                Analytics.GetEvent<FyberEvent>().ArtifactVideoNotAvailable();
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_error"));
            }
        }
        else
        {
            GlobalMessage.Add(string.Format(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_no_artifact_remaining"),
                UIMarkup.GetTimeString(pm.GetArtifactVideoResetTime() - Main.getUnwarpedTime(), false)));
        }
    }

    /// <summary>
    /// Passed to ShowArtifactVideo as the reward callback. It requests the crafted artifact, counts
    /// one more view and saves immediately so that the view count persists.
    /// </summary>
    private void OnArtifactVideoRewarded()
    {
        CraftVideoArtifact();

        Main.GetInstance().pm.AddArtifactVideoViews(1);
        Main.GetInstance().SavePlayerModelImmediate();
    }

    /// <summary>
    /// Refreshes the video slot so its free label and button color match the updated allowance; the
    /// Unity object test also skips a destroyed slot.
    /// </summary>
    private void OnArtifactVideoFinished()
    {
        if (m_videoCraftSlotController)
        {
            m_videoCraftSlotController.UpdateUI();
        }
    }

    /// <summary>
    /// Stores the close callback used by the back button, swapping null for an empty delegate so
    /// the handler can invoke it unconditionally.
    /// </summary>
    public void Show(System.Action onClose)
    {
        if (onClose == null) onClose = delegate () { };
        m_onClose = onClose;
    }

    /// <summary>
    /// Both the cost check and the storage room check must pass.
    /// </summary>
    private bool CanCraft(ArtifactCraftableCategory acc)
    {
        return CostCheck(acc) && CapCheck(acc.category);
    }

    private bool CostCheck(ArtifactCraftableCategory acc)
    {
        return Main.GetInstance().pm.GetTotalStat(acc.costKey) >= acc.cost;
    }

    /// <summary>
    /// Adds stored and active artifacts and checks that this craft's quantity still fits under the
    /// modified cap. With 40 stored, 5 active, a multi amount of 10 and a cap of 50, the total is
    /// 55, which exceeds 50, so a multi craft fails, while a single craft (46) passes.
    /// </summary>
    private bool CapCheck(ArtifactCategory cat)
    {
        int quantity = cat == ArtifactCategory.ALL_MULTI ? Main.gameConfig.artifactCraftingConfig.craftMultipleAmount : 1;
        List<Artifact> inventory = Main.GetInstance().pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL);
        List<Artifact> active = Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL);
        int cap = Util.GetModifiedArtifactStorageCap();
        return inventory.Count + active.Count + quantity <= cap;
    }

    /// <summary>
    /// True when the category is priced in gems, or when the player holds less of its cost resource
    /// than the cost; in that case TryToCraftArtifact charges gems instead.
    /// </summary>
    private bool UsesGems(ArtifactCraftableCategory acc)
    {
        return acc.costKey == TagEnum.GEMS || Main.GetInstance().pm.GetTotalStat(acc.costKey) < acc.cost;
    }

    /// <summary>
    /// Charges the player locally first, then asks the server, so callers must already have checked
    /// room and affordability. The request flag and the saving animation block further input until
    /// the reply arrives.
    /// </summary>
    private void TryToCraftArtifact(ArtifactCraftableCategory acc)
    {
        m_requestInFlight = true;

        // Block UI activity while waiting for response from server
        WinMgr.GetInstance().ShowSavingAnimation();

        // Non-legendary categories charge either gems or the category's own resource. The
        // legendary branch always charges acc.cost in gems and uses the daily artifact request.
        if (acc.category != ArtifactCategory.LEGENDARY)
        {
            // If player does not have required resources, spend gems instead.
            bool craftWithGems = UsesGems(acc);

            int quantity = acc.category == ArtifactCategory.ALL_MULTI ? Main.gameConfig.artifactCraftingConfig.craftMultipleAmount : 1;
            if (craftWithGems)
            {
                // The gem price is acc.cost when the category is priced in gems; otherwise it is
                // acc.gemCost, which is what a category priced in another resource charges when
                // that resource is short.
                int gemCost = acc.costKey == TagEnum.GEMS ? acc.cost : acc.gemCost;
                int gemBalance = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
                Analytics.Platform.SpendEvent("craft", "artifact", "museum", TagEnum.GEMS, gemCost, "museum", 0, quantity, gemBalance, 1);

                // Deduct crowns for better responsiveness
                Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, gemCost);
                // The save follows the local deduction immediately; the artifact itself is
                // requested only after CraftArtifactWithGems calls back.
                Main.GetInstance().SavePlayerModelImmediate();

                Main.GetInstance().GetServer().CraftArtifactWithGems(quantity, () => {
                    CraftArtifact(quantity);
                });
            }
            else
            {
                // Deduct resources for better responsiveness
                Main.GetInstance().pm.sm.SimSub(acc.costKey, acc.cost);

                // The resource path needs no separate gem request and goes straight to
                // CraftArtifact.
                CraftArtifact(quantity);
            }
        }
        else
        {
            // Deduct crowns for better responsiveness
            Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, acc.cost);
            Main.GetInstance().SavePlayerModelImmediate();

            // The reply handler clears the request flag, records the daily purchase and plays the
            // reveal for the daily artifact; the artifact is added to inventory only when that
            // window's callback runs.
            Main.GetInstance().GetServer().CraftDailyArtifact(delegate ()
            {
                m_requestInFlight = false;
                Main.GetInstance().pm.sm.OnPurchaseMuseumDailyArtifactSuccess();
                WinMgr.GetInstance().ShowCraftArtifactAnimWin(
                    Main.GetInstance().pm.sm.GetDailyArtifact(),
                    delegate ()
                    {
                        Main.GetInstance().pm.sm.AddDailyArtifactToInventory();
                        UpdateUI();
                        if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
                        {
                            WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
                            WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
                        }
                    }
                );
            });
        }
    }

    /// <summary>
    /// During the two museum tutorial rails, one fixed artifact is crafted instead of quantity
    /// random ones; the Museum_Upgrade rail asks for a laboratory artifact.
    /// </summary>
    private void CraftArtifact(int quantity)
    {
        if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.RailId == "Museum_ArtifactInventory")
        {
            CraftFtueArtifact(false);
        } else if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.RailId == "Museum_Upgrade") {
            CraftFtueArtifact(true);
        }
        else
        {
            Main.GetInstance().GetServer().CraftArtifact(quantity, delegate (int[] artifactConfigs)
            {
                OnCraftArtifactComplete(quantity, artifactConfigs);
            });
        }
    }

    /// <summary>
    /// Shared reply handler for random and video crafts. A null array still hides the saving
    /// animation and clears the flag, but no artifacts are added and no reveal is shown.
    /// </summary>
    public void OnCraftArtifactComplete(int quantity, int[] artifactConfigs)
    {  
        WinMgr.GetInstance().HideSavingAnimation();
        m_requestInFlight = false;

        if (artifactConfigs != null)
        {
            bool multiple = quantity > 1;
            if (multiple)
            {
                Analytics.GetEvent<MuseumActionEvent>().CreateMultiple(quantity);
            }

            List<Artifact> artifactList = new List<Artifact>();
            // The array holds 8 ints per artifact, back to back; artifact i occupies indices i*8
            // through i*8+7, so a quantity of 3 needs at least 24 ints.
            for (int i = 0; i < quantity; i++)
            {
                // Split up artifact data.
                int[] srcData = new int[8];
                Array.Copy(artifactConfigs, i * 8, srcData, 0, 8);

                Artifact artifact = new Artifact();
                artifact.LoadData(srcData);

                Main.GetInstance().pm.sm.AddArtifactToInventory(artifact);
                artifactList.Add(artifact);
                // Each artifact is reported on its own, flagged with whether it came from a multi
                // craft.
                Analytics.GetEvent<MuseumActionEvent>().Create(artifact, multiple);
            }

            // When the reveal window's callback runs, only the windows that are still open are
            // refreshed.
            WinMgr.GetInstance().ShowCraftArtifactAnimWin(
                artifactList,
                delegate ()
                {
                    if (WinMgr.GetInstance().IsCraftArtifactWinActive())
                    {
                        UpdateUI();
                    }

                    if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
                    {
                        WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
                        WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
                    }

                    if (WinMgr.GetInstance().IsMuseumWinActive())
                    {
                        WinMgr.GetInstance().museumWin.UpdateUI();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Tutorial craft that requests one standard-quality artifact for the peace wing. The category
    /// is laboratory for the upgrade tutorial and standard otherwise, and the reply is handled like
    /// OnCraftArtifactComplete with a single artifact.
    /// </summary>
    public void CraftFtueArtifact(bool upgradeFtue = false)
    {
        ArtifactCategory category = upgradeFtue ? ArtifactCategory.LABORATORY : ArtifactCategory.STANDARD;

        Main.GetInstance().GetServer().CraftArtifact(category, 1, ArtifactQuality.STANDARD, 1, MuseumWing.PEACE, delegate (int[] artifactConfigs)
        {
            WinMgr.GetInstance().HideSavingAnimation();
            m_requestInFlight = false;

            if (artifactConfigs != null)
            {
                List<Artifact> artifactList = new List<Artifact>();

                // Split up artifact data.
                int[] srcData = new int[8];
                Array.Copy(artifactConfigs, 0, srcData, 0, 8);

                Artifact artifact = new Artifact();
                artifact.LoadData(srcData);

                Main.GetInstance().pm.sm.AddArtifactToInventory(artifact);
                artifactList.Add(artifact);
                Analytics.GetEvent<MuseumActionEvent>().Create(artifact, false);

                WinMgr.GetInstance().ShowCraftArtifactAnimWin(
                    artifactList,
                    delegate ()
                    {
                        if (WinMgr.GetInstance().IsCraftArtifactWinActive())
                        {
                            UpdateUI();
                        }

                        if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
                        {
                            WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
                            WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
                        }

                        if (WinMgr.GetInstance().IsMuseumWinActive())
                        {
                            WinMgr.GetInstance().museumWin.UpdateUI();
                        }
                    }
                );
            }
        });
    }

    /// <summary>
    /// Refreshes the currency, storage and price labels from the player model; it runs on enable
    /// and after crafts and cap changes.
    /// </summary>
    public void UpdateUI()
    {
        PlayerModel pm = Main.GetInstance().pm;

        int inventoryCap = Util.GetModifiedArtifactStorageCap();
        int inventoryCount = pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL).Count;
        int activeCount = pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL).Count;
        int fragments = pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT);

        // Fragment counts above the overflow limit show the limit followed by a plus sign instead
        // of the exact amount.
        if (fragments > GlobalVars.CurrencyOverflowLimit)
        {
            mysteriousFragmentsLabel.text = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
        }
        else
        {
            mysteriousFragmentsLabel.text = NumericFormatter.ToDelimitedString(fragments);
        }
        gemsLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));

        // Artifact cap and button states
        inventoryCapLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_inventory_capacity_label"), inventoryCount + activeCount, inventoryCap);

        // The add-capacity button shows only while the current cap is below the maximum cap.
        bool addInventoryCapButtonEnabled = inventoryCap < Util.GetMaxArtifactInventoryCap();
        addInventoryCapButton.SetActive(addInventoryCapButtonEnabled);

        // The glow counts stored artifacts only, not stored plus active: with a cap of 50 it
        // lights once 45 or more artifacts are stored.
        bool addInventoryCapGlowEnabled = pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL).Count >= inventoryCap - 5;
        addInventoryCapGlow.SetActive(addInventoryCapGlowEnabled);

        // A price the player cannot afford is wrapped in the error color markup, while the
        // resource icon stays outside it.
        if (!CostCheck(m_craftSingleConfig))
        {
            craftSingleButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_craftSingleConfig.cost) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(m_craftSingleConfig.costKey);
        }
        else
        {
            craftSingleButtonLabel.text = NumericFormatter.ToDelimitedString(m_craftSingleConfig.cost) + UIMarkup.GetResourceTextIcon(m_craftSingleConfig.costKey);
        }

        if (!CostCheck(m_craftMultiConfig))
        {
            craftMultiButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_craftMultiConfig.cost) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(m_craftMultiConfig.costKey);
        }
        else
        {
            craftMultiButtonLabel.text = NumericFormatter.ToDelimitedString(m_craftMultiConfig.cost) + UIMarkup.GetResourceTextIcon(m_craftMultiConfig.costKey);
        }
    }

    /// <summary>
    /// Each time the window becomes active, input is blocked, the labels are refreshed and the
    /// window is registered as open.
    /// </summary>
    private void OnEnable()
    {
        WinMgr.BlockInput(gameObject);

        UpdateUI();

        WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
    }

    /// <summary>
    /// On close, if any artifacts were upgraded, the stored ones whose ids are in the upgraded list
    /// are gathered and shown in the upgrade animation window.
    /// </summary>
    private void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);

        if (Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
        {
            List<Artifact> artifacts = Main.GetInstance().pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL);
            List<Artifact> result = new List<Artifact>();
            foreach (Artifact artifact in artifacts)
            {
                if (Main.GetInstance().pm.sm.GetUpgradedArtifacts().Contains(artifact.id))
                {
                    result.Add(artifact);
                }
            }

            WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(result, true);
        }
    }
}
