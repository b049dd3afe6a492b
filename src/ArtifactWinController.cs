/*
 * Drives the artifact detail window. It shows one artifact's name, category, stars, icon, modifier
 * slots and breakdown payout, and routes the window's buttons to upgrading, finishing or
 * cancelling an upgrade, breaking the artifact down, and assigning, swapping or viewing it in a
 * museum exhibit. Init must run once first: it builds the modifier slots and wires the click
 * handlers. SetArtifact then binds an artifact and calls UpdateUI and UpdateButtons, which are run
 * again after the asynchronous callbacks. Most handlers refuse to act while the static
 * requestInFlight flag of this class or of ArtifactModifierLevelUpWinController is set, and
 * FixedUpdate keeps the upgrade countdown and gem cost current while an upgrade runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ArtifactWinController : MonoBehaviour
{
    /// <summary>
    /// Values for m_context, set through SetContext. CONTEXT_MUSEUM makes the context button
    /// unassign or swap the artifact in its exhibit. CONTEXT_INFO_ONLY hides the upgrade, finish
    /// and breakdown controls, hides the context button for unassigned artifacts, and initializes
    /// modifier slots with their fourth argument false. CONTEXT_INFO is the default set by Init and
    /// restored after the upgrade window closes.
    /// </summary>
    public const int CONTEXT_INFO = 0;
    public const int CONTEXT_MUSEUM = 1;
    public const int CONTEXT_INFO_ONLY = 2;

    /// <summary>
    /// Number of modifier slots Init creates. SetArtifact indexes these slots by modifier position,
    /// so an artifact must have at most this many modifiers.
    /// </summary>
    private const int MAX_MODIFIER_COUNT = 5;
    
    /// <summary>
    /// NGUI panel depths for a normal open. The four panels keep a fixed order among themselves:
    /// main 28, modifier 29, info 34, info scroll view 36.
    /// </summary>
    private const int MAIN_DEFAULT_DEPTH = 28;
    private const int MOD_DEFAULT_DEPTH = 29;
    private const int INFO_DEFAULT_DEPTH = 34;
    private const int SCROLLVIEW_DEFAULT_DEPTH = 36;

    /// <summary>
    /// Depths used when SetArtifact is called with fromMysteryBox. Each one is higher than its
    /// default counterpart and the order between the panels is kept, so the whole window sits
    /// higher in the NGUI draw order.
    /// </summary>
    private const int MAIN_MYSTERY_DEPTH = 35;
    private const int MOD_MYSTERY_DEPTH = 36;
    private const int INFO_MYSTERY_DEPTH = 37;
    private const int SCROLLVIEW_MYSTERY_DEPTH = 38;

    /// <summary>
    /// Per-wing visuals. SetArtifact activates the container of the artifact's wing, copies the two
    /// colors onto the category sprite and the category label effect, and shows
    /// legendaryUnselectedContainer, when it is assigned, only for legendary artifacts.
    /// </summary>
    [System.Serializable]
    public class SpriteSet
    {
        public GameObject   container;
        public GameObject   legendaryUnselectedContainer;
        public Color        categorySpriteColor;
        public Color        categoryLabelEffectColor;
    }

    public GameObject closeButton;
    public UILabel      titleLabel;
    public UISprite     categorySprite;
    public UILabel      categoryLabel;

    public UIPanel MainPanel;
    public UIPanel ModifierPanel;
    public UIPanel InfoPanel;
    public UIPanel InfoScrollviewPanel;

    public GameObject  finishUpgradeWin;
    public GameObject  cancelUpgradeButton;
    public GameObject  finishUpgradeButton;
    public UILabel      upgradingLabel;
    public UILabel      finishUpgradeLabel;
    public UILabel      fullyUpgradedLabel;

    public UISprite     iconSprite;
    public UITexture    iconTexture;
    public GameObject  upgradeButton;

    public GameObject  breakDownButton;
    public UISprite     breakDownButtonSprite;
    public GameObject[] artifactActiveStars;
    public GameObject[] artifactUpgradeStars;

    private UIButton upgradeButtonUI;
    private UIButton breakDownButtonUI;

    public UILabel     upgradeButtonLabel;
    public UILabel     breakDownButtonLabel;

    public UILabel     artifactLevelAmountLabel;

    public UISprite infoBanner;
    /// <summary>
    /// The war set is chosen for any wing other than PEACE, while each container is shown only when
    /// the wing matches it exactly.
    /// </summary>
    [SerializeField] private SpriteSet wwSpriteSet;
    [SerializeField] private SpriteSet peaceSpriteSet;

    public GameObject infoButton;

    public GameObject flavorTextWin;
    public UILabel     flavorTitle;
    public UILabel     flavorBody;
    public GameObject  flavorCloseButton;
    /// <summary>
    /// Reset to its start each time the flavor window is opened or closed.
    /// </summary>
    [SerializeField] private UIScrollView    flavorScrollBar;

    public GameObject contextButton;
    public UILabel     assignLabel;
    public UILabel     assignRequirementLabel;

    public GameObject loadingWin;

    public GameObject modSlotContainer;
    public GameObject modifierSlot;
    /// <summary>
    /// Filled once by Init with MAX_MODIFIER_COUNT slot controllers. Slots beyond the artifact's
    /// modifier count are deactivated rather than destroyed, so the same controllers are reused for
    /// every artifact shown.
    /// </summary>
    private List<ArtifactModifierSlotController> m_modControllers;

    private Artifact m_artifact;
    private ArtifactCategory m_category;

    /// <summary>
    /// Static, so it is shared by every instance. Set while a breakdown, assign, unassign or
    /// gem-finish request is pending. The click handlers check it to refuse new actions and to keep
    /// the window from closing.
    /// </summary>
    public static bool requestInFlight;
    /// <summary>
    /// Gem cost last written to finishUpgradeLabel. -1 means none, which forces FixedUpdate to
    /// rebuild the label on its next tick. It is reset in Init and OnDisable, and whenever
    /// UpdateUpgradeButton finds no upgrade running.
    /// </summary>
    private int m_cachedCost;

    private int m_context;
    /// <summary>
    /// True while the cancel popup offers a full refund. The popup's callback reads it to switch
    /// the text to a half refund once the free window has passed.
    /// </summary>
    private bool m_fullRefund;

    /// <summary>
    /// Must run once before SetArtifact, because it creates m_modControllers. Handlers are assigned
    /// to onClick rather than added, so a second call replaces them instead of stacking them, but
    /// it would clone another five slots.
    /// </summary>
    public void Init()
    {
        upgradeButtonLabel.text         = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_upgrade_button");
        fullyUpgradedLabel.text         = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_fully_upgraded");

        // Cached so the update methods can change the button sprites directly.
        upgradeButtonUI                 = upgradeButton.GetComponent<UIButton>();
        breakDownButtonUI               = breakDownButton.GetComponent<UIButton>();

        requestInFlight = false;
        m_cachedCost = -1;

        m_context = CONTEXT_INFO;

        m_modControllers = new List<ArtifactModifierSlotController>();
        // Clones the modifierSlot template under modSlotContainer once per slot and keeps each
        // clone's controller in slot order.
        for(int i = 0; i < MAX_MODIFIER_COUNT; i++)
        {
            GameObject       artifactModifierSlot = NGUITools.AddChild(modSlotContainer, modifierSlot);
            ArtifactModifierSlotController controller = artifactModifierSlot.GetComponent<ArtifactModifierSlotController>();
            m_modControllers.Add(controller);
        }

        // The template is hidden so it does not show alongside its clones. The grid is then laid
        // out again.
        NGUITools.SetActive(modifierSlot, false);
        modSlotContainer.GetComponent<UIGrid>().Reposition();
        
        UIEventListener.Get(closeButton).onClick                            = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_close_click");
            // Closing is refused while this window or the modifier level-up window waits on a
            // request.
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            WinMgr.GetInstance().HideArtifactWin();
        };

        UIEventListener.Get(upgradeButton).onClick                          = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_upgrade_click");
            // When the artifact's upgrade-lock check returns true, the click stops here. This
            // check comes before the in-flight check.
            if(m_artifact.ShowArtifactIsUpgradeLockedMessage())
            {
                return;
            }
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            TryUpgrade();
        };

        UIEventListener.Get(finishUpgradeButton).onClick                    = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_finish_upgrade_click");
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            TryFinishUpgrade();
        };

        UIEventListener.Get(cancelUpgradeButton).onClick                    = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_cancel_upgrade_click");
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            CancelUpgrade();
        };

        UIEventListener.Get(breakDownButton).onClick                        = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_break_click");
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            // First-time flow. With no tutorial rail running and the single-break stat still below
            // 1, the click starts the breakdown tutorial rail instead of breaking anything. It
            // then marks both tutorial stats and saves the player model at once, so later clicks
            // fall through to the real breakdown path.
            if (RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_BREAK_SINGLE) < 1)
            {
                RailsMgr.Instance.Go("Artifact_BreakSingle", true);
                Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK_SINGLE, 1);
                Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK, 1);
                Main.GetInstance().SavePlayerModelImmediate();
            }
            else
            {
                // IsLocked means the artifact is active in an exhibit. Artifacts in an exhibit and
                // artifacts mid-upgrade only get a message naming them.
                if(IsLocked())
                {
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_locked"), m_artifact.displayName));
                }
                else if(m_artifact.IsUpgrading())
                {
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_upgrading"), m_artifact.displayName));
                }
                else
                {
                    string payoutDisplayMessage = string.Empty;
                    List<TagEnum> richIconList = null;
                    // Legendary artifacts use their own payout text and their payout keys as the
                    // icon list. Other artifacts pay their renown as mysterious fragments plus the
                    // modified blueprint worth as ARTIFACT_LEVELUP1, and the icon list handed to
                    // the popup holds those two resources.
                    if(m_artifact.category == ArtifactCategory.LEGENDARY)
                    {
                        payoutDisplayMessage = m_artifact.PrintLegendaryPayout(string.Empty, ", ");
                        
                        richIconList = new List<TagEnum>(m_artifact.LegendaryBreakdownPayout().Keys);    
                    }
                    else
                    {
                        payoutDisplayMessage = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_value"),
                            NumericFormatter.ToDelimitedString(m_artifact.renown),
                            UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT),
                            NumericFormatter.ToDelimitedString(Util.GetModifiedArtifactBlueprintWorth(m_artifact.worth)),
                            UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1));

                        richIconList = new List<TagEnum>() { TagEnum.MYSTERIOUS_FRAGMENT, TagEnum.ARTIFACT_LEVELUP1 };
                    }

                    // Artifacts with renown of 2000 or more get the high-quality warning body
                    // instead of the normal one. Both popups confirm into CheckMaxFragments, which
                    // may ask once more before BreakDown runs.
                    if(m_artifact.renown >= 2000)
                    {
                        string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
                        string messageArtifactIsHQ = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_hq_artifact_body"), m_artifact.displayName, payoutDisplayMessage);
                        WinMgr.GetInstance().ShowYesNoPopup(title, messageArtifactIsHQ, richIconList, CheckMaxFragments);
                    }
                    else
                    {
                        string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
                        string messageNormalBreakdown = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_body"), m_artifact.displayName, payoutDisplayMessage);
                        WinMgr.GetInstance().ShowYesNoPopup(title, messageNormalBreakdown, richIconList, CheckMaxFragments);
                    }
                }
            }
        };

        UIEventListener.Get(infoButton).onClick                             = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_info_click");
            // The info and flavor buttons check only this class's flag, not the modifier level-up
            // window's flag, and show no wait message.
            if(requestInFlight)
                return;
            // Disabling a SpringPanel on the scroll view keeps any spring motion still running
            // from moving the view after ResetPosition puts it back at its start.
            SpringPanel springy = (SpringPanel)flavorScrollBar.GetComponent<SpringPanel>();
            if(springy != null) {
                springy.enabled = false;
            }
            flavorTextWin.SetActive(true);
            flavorScrollBar.ResetPosition();
        };

        UIEventListener.Get(flavorCloseButton).onClick                      = delegate(GameObject go)
        {
            DBG.AddEventHistory("artfact_info_win_info_close_click");
            if(requestInFlight)
                return;
            flavorTextWin.SetActive(false);
            flavorScrollBar.ResetPosition();
        };

        UIEventListener.Get(contextButton).onClick                          = delegate(GameObject go)
        {
            DBG.AddEventHistory("artifact_info_win_context_click");
            if(ArtifactWinController.requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                return;
            }
            ClickContextButton();
        };
    }

    /// <summary>
    /// Runs every physics tick but only works while the bound artifact is upgrading. The countdown
    /// text is rewritten on every tick, but the finish button text only when the gem cost differs
    /// from m_cachedCost.
    /// </summary>
    public void FixedUpdate()
    {
        if(m_artifact != null && m_artifact.IsUpgrading())
        {
            upgradingLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrade_label"), UIMarkup.GetTimeString(m_artifact.GetRemainingUpgradeTimeSeconds()));

            // The label choice mirrors TryFinishUpgrade. The speed-up text is used when the
            // instant-to-speed-up override applies with an active archive and a positive cost. The
            // free text is used at zero or less. Otherwise the cost is shown, prefixed with the
            // error color when it exceeds the player's gems; for example, a cost of 12 with 5 gems
            // shows 12 in the error color.
            int gems = BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds());
            if(gems != m_cachedCost)
            {
                string text;
                if(GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && gems > 0)
                {
                    text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
                }
                else if(gems <= 0)
                {
                    text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
                }
                else if(gems <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
                {
                    text = NumericFormatter.ToDelimitedString(gems) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
                }
                else
                {
                    text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(gems) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
                }

                finishUpgradeLabel.text = text;
                m_cachedCost = gems;
            }

            //This is a backstop for completing the upgrade. Adding speedups may complete the upgrade, but the cost includes a buffer. 
            //The backstop does not use the buffer, so it will make sure the upgrade is complete as soon as possible without requiring a speedup.
            if(!m_artifact.IsSpeedUpInFlight() && 
                m_artifact.GetRemainingUpgradeTimeSeconds() <= 0.0)
            {
                m_artifact.FinishUpgrade();
            }
        }
    }

    /// <summary>
    /// Binds an artifact and rebuilds the window for it. category is kept in m_category for the
    /// inventory lookups of the context button. The refund flag is cleared for the new artifact.
    /// m_context is read when the modifier slots are initialized, so a context must be set before
    /// this call to reach them.
    /// </summary>
    public void SetArtifact(Artifact artifact, ArtifactCategory category = ArtifactCategory.ALL, bool fromMysteryBox = false)
    {
        m_artifact = artifact;
        m_category = category;

        m_fullRefund = false;
        
        // Mystery-box opens raise all four panels together. Otherwise the defaults are restored,
        // so a window reused after a mystery-box open drops back.
        if(fromMysteryBox)
        {
            MainPanel.depth       = MAIN_MYSTERY_DEPTH;
            ModifierPanel.depth   = MOD_MYSTERY_DEPTH;
            InfoPanel.depth       = INFO_MYSTERY_DEPTH;
            InfoScrollviewPanel.depth = SCROLLVIEW_MYSTERY_DEPTH;
        }
        else
        {
            MainPanel.depth       = MAIN_DEFAULT_DEPTH;
            ModifierPanel.depth   = MOD_DEFAULT_DEPTH;
            InfoPanel.depth       = INFO_DEFAULT_DEPTH;
            InfoScrollviewPanel.depth = SCROLLVIEW_DEFAULT_DEPTH;
        }

        // The banner, sprite set and containers are all chosen from the artifact's wing.
        infoBanner.SetUISpriteNameUsingXmlId(m_artifact.wing == MuseumWing.PEACE ? "peace_updated_banner" : "ww_updated_banner");

        peaceSpriteSet.container.SetActive(m_artifact.wing == MuseumWing.PEACE);
        wwSpriteSet.container.SetActive(m_artifact.wing == MuseumWing.WAR);

        SpriteSet spriteSet = (m_artifact.wing == MuseumWing.PEACE) ? peaceSpriteSet : wwSpriteSet;
        categorySprite.color = spriteSet.categorySpriteColor;
        categoryLabel.effectColor = spriteSet.categoryLabelEffectColor;

        if(spriteSet.legendaryUnselectedContainer != null)
        {
            spriteSet.legendaryUnselectedContainer.SetActive(m_artifact.category == ArtifactCategory.LEGENDARY);
        }

        // Iterate backwards over modifiers 
        // The UI List reverses the order of it's children, so if we want the order to be the order 
        // listed in the museum archive, we need to add modifiers in reverse.
        int j = m_artifact.modifiers.Count - 1;
        // Slots 0 to Count-1 are activated and the rest hidden. The grid is repositioned after the
        // toggling so it lays out only the active slots.
        for(int k = 0; k < m_modControllers.Count; k++)
        {
            NGUITools.SetActive(m_modControllers[k].gameObject, k < m_artifact.modifiers.Count);
        }
        modSlotContainer.GetComponent<UIGrid>().Reposition();
        // Modifier i goes into slot j-i. With three modifiers, j is 2, so modifiers 0, 1 and 2
        // fill slots 2, 1 and 0. The fourth argument is false only in CONTEXT_INFO_ONLY, and
        // OnHandleRerollEvent is passed as each slot's callback.
        for(int i = 0; i < m_artifact.modifiers.Count; i++)
        {
            m_modControllers[j-i].Init(m_artifact, i, false, m_context != CONTEXT_INFO_ONLY, OnHandleRerollEvent);
        }

        // Turned back on for every artifact, because UpdateUI hides the breakdown button and its
        // label in CONTEXT_INFO_ONLY.
        infoButton.SetActive(true);
        categorySprite.gameObject.SetActive(true);
        breakDownButton.SetActive(true);
        breakDownButtonLabel.gameObject.SetActive(true);

        UpdateUI();
        UpdateButtons();
    }

    /// <summary>
    /// Only stores the context and passes this window to WinMgr.BlockInput. Nothing is redrawn, so
    /// callers follow it with SetArtifact or UpdateUI, as the upgrade window's callback in
    /// TryUpgrade does.
    /// </summary>
    public void SetContext(int context)
    {
        m_context = context;

        WinMgr.BlockInput(gameObject);
    }

    /// <summary>
    /// Redraws everything derived from the bound artifact and returns at once when none is bound.
    /// The loading window is shown only while a speed-up request for the artifact is in flight.
    /// </summary>
    public void UpdateUI()
    {
        if(m_artifact == null)
        {
            return;
        }

        loadingWin.SetActive(m_artifact.IsSpeedUpInFlight());

        titleLabel.text   = m_artifact.displayName;
        
        flavorTitle.text  = m_artifact.displayName;
        flavorBody.text   = m_artifact.description;

        // Shows the current level against the maximum, for example 3/10.
        artifactLevelAmountLabel.text = NumericFormatter.ToDelimitedString(m_artifact.level) + "/" + NumericFormatter.ToDelimitedString(m_artifact.maxLevel);

        // WAR wraps the category name in a localized format, while PEACE uses it as is. Any other
        // wing value matches neither case and leaves the label and sprite unchanged.
        switch(m_artifact.wing)
        {
            case MuseumWing.PEACE:
            {
                categoryLabel.text = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(m_artifact.category);
                categorySprite.SetUISpriteNameUsingXmlId(Main.gameConfig.artifactDisplayConfig.GetCategorySpriteName(m_artifact.category));
            }
            break;

            case MuseumWing.WAR:
            {
                categoryLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_category_ww"), 
                                                   Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(m_artifact.category));
                categorySprite.SetUISpriteNameUsingXmlId(Main.gameConfig.artifactDisplayConfig.GetCategorySpriteName(m_artifact.category));
            }
            break;
        }
        // The category sprite is scaled through WinMgr with a factor of 0.45 after its sprite name
        // is set.
        WinMgr.MakePixelPerfectTimesPercent(categorySprite, 0.45f);

        // Shows the same payout as the breakdown popup in compact form on the button. A
        // non-legendary artifact with 150 renown and a modified worth of 3 reads +150 fragments +3
        // blueprints, each followed by its icon.
        string breakDownString = string.Empty;
        if(m_artifact.category == ArtifactCategory.LEGENDARY)
        {
            breakDownString = m_artifact.PrintLegendaryPayout("+", " ");
        }
        else
        {
            breakDownString = (string.Format("+{0}{1} +{2}{3}",
                NumericFormatter.ToDelimitedString(m_artifact.renown),
                UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT),
                NumericFormatter.ToDelimitedString(Util.GetModifiedArtifactBlueprintWorth(m_artifact.worth)), 
                UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1)));
        }

        breakDownButtonLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_button_label"), breakDownString);

        // Quality N turns on the first N active stars and the first N+1 upgrade stars. For quality
        // 2, active stars 0 and 1 show, and upgrade stars 0 to 2 show.
        for(int i = 0; i < artifactActiveStars.Length; ++i) 
        {
            if(i < (int)m_artifact.quality) 
            {
                artifactActiveStars[i].SetActive(true);
            }
            else 
            {
                artifactActiveStars[i].SetActive(false);
            }
        }

        for(int i = 0; i < artifactUpgradeStars.Length; ++i) 
        {
            if(i < ((int)m_artifact.quality + 1)) 
            {
                artifactUpgradeStars[i].SetActive(true);
            }
            else 
            {
                artifactUpgradeStars[i].SetActive(false);
            }
        }

        // Non-legendary artifacts use the shader texture when artifact shaders are on. Legendary
        // artifacts, and all artifacts when shaders are off, use the plain sprite at a factor of
        // 1.2. Only one of the two icon objects is active at a time.
        if(GlobalVars.UseArtifactShaders && m_artifact.category != ArtifactCategory.LEGENDARY)
        {
            iconSprite.gameObject.SetActive(false);
            iconTexture.gameObject.SetActive(true);

            Util.SetArtifactTexture(iconTexture, m_artifact, 0);
        }
        else
        {
            iconSprite.gameObject.SetActive(true);
            iconTexture.gameObject.SetActive(false);

            iconSprite.SetUISpriteNameUsingXmlId(m_artifact.spriteName);
            WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.2f);
        }

        // Every slot controller redraws, including the ones SetArtifact hid.
        foreach(ArtifactModifierSlotController controller in m_modControllers)
        {
            controller.UpdateUI();
        }

        // Update buttons
        if(m_context == CONTEXT_INFO_ONLY)
        {
            upgradeButton.SetActive(false);
            finishUpgradeWin.SetActive(false);
            fullyUpgradedLabel.gameObject.SetActive(false);
            breakDownButton.SetActive(false);
            breakDownButtonLabel.gameObject.SetActive(false);
        }
        else
        {
            upgradeButton.SetActive(m_artifact.IsUpgrading() == false && m_artifact.IsArtifactMaxQuality() == false);
            fullyUpgradedLabel.gameObject.SetActive(m_artifact.IsArtifactMaxQuality());
            finishUpgradeWin.SetActive(m_artifact.IsUpgrading());
        }

        UpdateButtons();
    }

    /// <summary>
    /// Refreshes slots 0 to Count-1, which is the same set SetArtifact filled in reverse, so each
    /// active slot redraws after a reroll.
    /// </summary>
    private void OnHandleRerollEvent()
    {
        for(int i = 0; i < m_artifact.modifiers.Count; i++)
        {
            m_modControllers[i].UpdateUI();
        }
    }

    /// <summary>
    /// Refreshes the upgrade, context and breakdown buttons from the artifact's current state. It
    /// is called at the end of UpdateUI and again directly by SetArtifact.
    /// </summary>
    private void UpdateButtons()
    {
        UpdateUpgradeButton();
        UpdateContextButton();
        UpdateBreakDownButton();
    }

    /// <summary>
    /// Greys the upgrade button at max quality. When no upgrade runs, it also drops the cached gem
    /// cost, so a later upgrade's finish label is rebuilt on the first FixedUpdate tick.
    /// </summary>
    private void UpdateUpgradeButton()
    {
        if(m_artifact.IsArtifactMaxQuality())
        {
            upgradeButtonUI.normalSprite       = "ButtonDEAD";
            upgradeButtonUI.hoverSprite        = "ButtonDEAD";
            upgradeButtonUI.pressedSprite      = "ButtonDEAD";
        }
        else
        {
            upgradeButtonUI.normalSprite       = "ButtonGreen";
            upgradeButtonUI.hoverSprite        = "ButtonGreen";
            upgradeButtonUI.pressedSprite      = "ButtonGreenDOWN";
        }

        if(m_artifact.IsUpgrading() == false)
        {
            m_cachedCost = -1;
        }

    }

    /// <summary>
    /// Uses dead sprites in the same two cases the breakdown click refuses: the artifact is in an
    /// exhibit, or it is upgrading.
    /// </summary>
    private void UpdateBreakDownButton()
    {
        if(IsLocked() || m_artifact.IsUpgrading())
        {
            breakDownButtonSprite.SetUISpriteNameUsingXmlId("button_dead");
            breakDownButtonUI.normalSprite      = "ButtonDEAD";
            breakDownButtonUI.hoverSprite       = "ButtonDEAD";
            breakDownButtonUI.pressedSprite     = "ButtonDEAD";
        }
        else
        {
            breakDownButtonSprite.SetUISpriteNameUsingXmlId("button_other");
            breakDownButtonUI.normalSprite      = "ButtonDkBlue";
            breakDownButtonUI.hoverSprite       = "ButtonDkBlue";
            breakDownButtonUI.pressedSprite     = "ButtonDkBlueDOWN";
        }
    }

    /// <summary>
    /// Refuses at max quality or while a speed-up request is pending. Otherwise it opens the
    /// upgrade window, whose callback resets the context to CONTEXT_INFO, redraws this window and
    /// redraws the artifact inventory if it is open.
    /// </summary>
    private void TryUpgrade()
    {
        if(m_artifact.IsArtifactMaxQuality())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_max_quality_warning"));
        }
        else if(m_artifact.IsSpeedUpInFlight())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
        }
        else
        {
            WinMgr.GetInstance().ShowUpgradeArtifactWin(m_artifact, delegate()
            {
                SetContext(CONTEXT_INFO);
                UpdateUI();
                if(WinMgr.GetInstance().IsArtifactInventoryWinActive())
                {
                    WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
                }
            });
        }
    }

    /// <summary>
    /// Asks for confirmation before cancelling a running upgrade and states the refund. By default
    /// the refund is half the shard and rare costs by integer division, so 7 shards refund 3. If
    /// less than FREE_CANCEL_BUFFER seconds have passed, the full costs and full-refund text are
    /// used. The double keys apply when the upgrade also costs a rare resource, the single keys
    /// when its type is NULL.
    /// </summary>
    private void CancelUpgrade()
    {
        if(m_artifact.IsSpeedUpInFlight())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
        }
        else if(m_artifact.IsUpgrading())
        {
            int artifactShards = m_artifact.GetUpgradeShardCost() / 2;
            int rareCost       = m_artifact.GetUpgradeRareCost() / 2;
            TagEnum rareType   = m_artifact.GetUpgradeRareType();

            string bodyKey = (rareType != TagEnum.NULL) ? "artifact_upgrade_cancel_refund_half_double" : "artifact_upgrade_cancel_refund_half_single";
            m_fullRefund   = false;

            // Elapsed time is total minus remaining. With a 600-second upgrade and 590 seconds
            // left, 10 seconds have passed.
            double timeElapsed = m_artifact.GetUpgradeTimeSeconds() - m_artifact.GetRemainingUpgradeTimeSeconds();
            if(timeElapsed < GlobalVars.FREE_CANCEL_BUFFER)
            {
                bodyKey       = (rareType != TagEnum.NULL) ? "artifact_upgrade_cancel_refund_full_double" : "artifact_upgrade_cancel_refund_full_single";
                m_fullRefund  = true;
                artifactShards = m_artifact.GetUpgradeShardCost();
                rareCost       = m_artifact.GetUpgradeRareCost();
            }

            string cancelString = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
            string bodyString = (rareType != TagEnum.NULL) ?
                                string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyKey),
                                    NumericFormatter.ToDelimitedString(artifactShards),
                                    UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES),
                                    NumericFormatter.ToDelimitedString(rareCost),
                                    UIMarkup.GetResourceTextIcon(rareType)) :
                                string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyKey),
                                    NumericFormatter.ToDelimitedString(artifactShards),
                                    UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES));

            // After the body, the popup receives the remaining upgrade time less one second as a
            // float, a callback that is handed the popup, and the action to run on confirm.
            WinMgr.GetInstance().ShowYesNoPopup(
                cancelString,
                bodyString,
                (float)m_artifact.GetRemainingUpgradeTimeSeconds() - 1.0f,
                delegate(PopupWinController popupWinController)
                {   
                    // Verify that we still qualify for a full refund if changing the message on the popup.                     
                    if(m_fullRefund && (m_artifact.GetUpgradeTimeSeconds() - m_artifact.GetRemainingUpgradeTimeSeconds() > GlobalVars.FREE_CANCEL_BUFFER))
                    {
                        // The locals are captured by both delegates, so halving them here carries
                        // over to later calls. m_fullRefund is cleared first, so the text switches
                        // and the amounts are halved only once.
                        m_fullRefund       = false;
                        bodyKey            = (rareType != TagEnum.NULL) ? "artifact_upgrade_cancel_refund_half_double" : "artifact_upgrade_cancel_refund_half_single";
                        artifactShards    /= 2;
                        rareCost          /= 2;

                        if(rareType != TagEnum.NULL)
                        {
                            popupWinController.bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyKey),
                                    NumericFormatter.ToDelimitedString(artifactShards),
                                    UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES),
                                    NumericFormatter.ToDelimitedString(rareCost),
                                    UIMarkup.GetResourceTextIcon(rareType));
                        }
                        else
                        {
                            popupWinController.bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyKey),
                                    NumericFormatter.ToDelimitedString(artifactShards),
                                    UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_SUPPLIES));
                        }
                    }
                },
                delegate()
                {
                    // Checked again at confirm time, because the upgrade may finish while the
                    // popup is open, for example through the FixedUpdate backstop. The cancel's
                    // callback redraws this window.
                    if(m_artifact.IsUpgrading())
                    {
                        Main.GetInstance().pm.sm.CancelUpgradeArtifactQuality(m_artifact, delegate() { UpdateUI(); });
                    }
                });
        }
    }

    /// <summary>
    /// Refuses while a speed-up request is pending. Otherwise the gem cost of the remaining time
    /// selects one of three paths: the speed-up item window under the instant-to-speed-up override,
    /// a confirmation popup when the player can afford it, or the not-enough-currency popup.
    /// </summary>
    private void TryFinishUpgrade()
    {
        if(m_artifact.IsSpeedUpInFlight())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
        }
        else
        {
            int gemsCost = BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds());
            // Affordable when the cost is at most the player's gem total. A cost of 0 always
            // counts as affordable.
            bool enough  = gemsCost <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
            if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && gemsCost > 0)
            {
                SpeedableTarget successfullyFinishedSpeedableTarget = new SpeedableTarget();
                successfullyFinishedSpeedableTarget.artifact = m_artifact;
                successfullyFinishedSpeedableTarget.Init();
                WinMgr.GetInstance().ShowSpeedUpUseWin(successfullyFinishedSpeedableTarget, UpdateUI);
            }
            else if(enough)
            {
                string finishInstantTitle;
                string finishInstantBody;

                // A cost below 1 uses the free body text. Otherwise the body shows the gem amount
                // and icon.
                if(gemsCost < 1)
                {
                    finishInstantTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
                    finishInstantBody  = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free");
                }
                else
                {
                    finishInstantTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
                    finishInstantBody  = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body"), 
                                                       NumericFormatter.ToDelimitedString(gemsCost),
                                                       UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
                }
                
                // As with the cancel popup, the float passed is the remaining time less one
                // second. Confirming runs DoFinishUpgrade.
                WinMgr.GetInstance().ShowYesNoPopup(finishInstantTitle, finishInstantBody, true, (float)m_artifact.GetRemainingUpgradeTimeSeconds() - 1.0f, DoFinishUpgrade);
            }
            else
            {
                WinMgr.GetInstance().NotEnoughCrowns();
            }
        }
    }

    /// <summary>
    /// Recomputes the gem cost from the remaining time at the moment of confirming, not the amount
    /// the popup showed. It then logs the spend, subtracts the gems locally and saves at once
    /// before the artifact is told to finish. requestInFlight is set first, so other handlers
    /// refuse clicks from this point on.
    /// </summary>
    private void DoFinishUpgrade()
    {
        requestInFlight = true;

        Analytics.GetEvent<SpendEvent>().FinishArtifactUpgrade(m_artifact);

        Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds()));
        Main.GetInstance().SavePlayerModelImmediate();

        finishUpgradeWin.SetActive(false);
        
        m_artifact.FinishUpgrade();
    }

    /// <summary>
    /// Runs after the breakdown is confirmed. If mysterious fragments or ARTIFACT_LEVELUP1 are
    /// already at GlobalVars.CurrencyOverflowLimit, it asks a second time and names both currencies
    /// or the single one that is full. Otherwise it goes straight to BreakDown. The same check runs
    /// for legendary artifacts.
    /// </summary>
    private void CheckMaxFragments()
    {
        bool fragmentsMaxed = Main.GetInstance().pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT) >= GlobalVars.CurrencyOverflowLimit;
        bool blueprintsMaxed = Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_LEVELUP1) >= GlobalVars.CurrencyOverflowLimit;

        if(fragmentsMaxed || blueprintsMaxed)
        {
            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
            string message = string.Empty;
            if(fragmentsMaxed && blueprintsMaxed)
            {
                message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_max_fragment_blueprint_body"), m_artifact.displayName);
            }
            else
            {
                string currency = string.Empty;
                if(fragmentsMaxed)
                {
                    currency = UIMarkup.GetResourceTextName(TagEnum.MYSTERIOUS_FRAGMENT) + " " + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT);
                }
                else
                {
                    currency = UIMarkup.GetResourceTextName(TagEnum.ARTIFACT_LEVELUP1) + " " + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1);
                }

                message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_max_fragment_body"), currency, m_artifact.displayName);
            }

            WinMgr.GetInstance().ShowYesNoPopup(title, message, BreakDown);
        }
        else
        {
            BreakDown();
        }
    }

    /// <summary>
    /// Closes the modifier level-up and upgrade windows, shows the saving animation and sets
    /// requestInFlight before sending a one-item list to the breakdown call. The callback clears
    /// the flag, hides the animation and this window, and refreshes the inventory and museum
    /// windows if they are open.
    /// </summary>
    private void BreakDown()
    {
        WinMgr.GetInstance().HideArtifactModLevelUpWin();
        WinMgr.GetInstance().HideUpgradeArtifactWin();

        WinMgr.GetInstance().ShowSavingAnimation();
        requestInFlight = true;

        List<Artifact> artifacts = new List<Artifact>();
        artifacts.Add(m_artifact);

        Main.GetInstance().pm.sm.BreakdownArtifact(artifacts, delegate()
        {
            requestInFlight = false;
            WinMgr.GetInstance().HideSavingAnimation();
            WinMgr.GetInstance().HideArtifactWin();

            if(WinMgr.GetInstance().IsArtifactInventoryWinActive())
            {
                WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
                WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
            }

            if(WinMgr.GetInstance().IsMuseumWinActive())
            {
                WinMgr.GetInstance().museumWin.UpdateUI();
            }
        });
    }
    /// <summary>
    /// Chooses between the context button and the requirement label across three cases: the
    /// artifact is already in an exhibit, it cannot be assigned now, or it is free to assign.
    /// </summary>
    private void UpdateContextButton()
    {
        string requirementErrorMessage;
        // The assign-lock message is computed once. Only the first and last cases use it, showing
        // the label instead of the button when the lock applies.
        bool isBlockedByArtifactRequirement = m_artifact.IsArtifactAssignLocked(out requirementErrorMessage);

        // Already assigned 
        if(Main.GetInstance().pm.sm.IsArtifactActive(m_artifact) == true)
        {
            Util.GreenOutButton(contextButton.GetComponent<UIButton>());

            contextButton.SetActive(!isBlockedByArtifactRequirement);
            assignRequirementLabel.gameObject.SetActive(isBlockedByArtifactRequirement);
            assignRequirementLabel.text = requirementErrorMessage;

            // In the museum, an empty inventory for this category and wing leaves nothing to swap
            // in, so the button reads unassign. ClickContextButton makes the same test to choose
            // its action.
            if(m_context == CONTEXT_MUSEUM)
            {
                if(Main.GetInstance().pm.sm.GetArtifactInventory(m_category, ArtifactRegion.ALL, m_artifact.wing).Count < 1)
                {
                    assignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_button");
                }
                else
                {
                    assignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_swap");
                }
            }
            else
            {
                // Outside the museum, an assigned artifact's button offers to view it in its
                // exhibit.
                assignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_view");
            }
        }
        // If in Museum context and artifact is in the middle of an upgrade or info only, we cant assign the artifact yet
        else if(m_context == CONTEXT_INFO_ONLY || (m_artifact != null && m_artifact.IsUpgrading()))
        {
            contextButton.SetActive(false);
            assignRequirementLabel.gameObject.SetActive(false);
        }
        // Not assigned
        else
        {
            int numAvailableExhibits;
            int level;
            // numAvailableExhibits counts exhibits unlocked at the current museum level, and level
            // holds a museum level requirement for the message below.
            bool hasOpenExhibits = HasOpenExhibits(out numAvailableExhibits, out level);

            // No exhibit of this category is unlocked at the current museum level, so the label
            // names the level from HasOpenExhibits and the category instead of showing a button.
            if(numAvailableExhibits < 1)
            {
                contextButton.SetActive(false);
                assignRequirementLabel.gameObject.SetActive(true);
                assignRequirementLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_assign_upgrade_museum"),
                    NumericFormatter.ToDelimitedString(level), Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(m_artifact.category));
            }
            // Dispaly assignRequirementLabel instead of contextbutton if we have an active assignLock (Legendary duplicate Pacha)
            else
            {
                contextButton.SetActive(!isBlockedByArtifactRequirement);
                assignRequirementLabel.gameObject.SetActive(isBlockedByArtifactRequirement);
                assignRequirementLabel.text = requirementErrorMessage;

                Util.GreenOutButton(contextButton.GetComponent<UIButton>());

                // Offers assign when a free exhibit exists, and swap when every unlocked exhibit
                // is filled.
                if(hasOpenExhibits)
                {
                    assignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_assign");
                }
                else
                {
                    assignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_swap");
                }
            }
        }
    }

    /// <summary>
    /// In the museum it unassigns or opens the selection window, using the same empty-inventory
    /// test as UpdateContextButton. Elsewhere an artifact already in an exhibit closes this window
    /// and the inventory and scrolls the museum to it. Otherwise it is assigned directly, or sent
    /// through the swap window.
    /// </summary>
    private void ClickContextButton()
    {
        if(m_context == CONTEXT_MUSEUM)
        {
            if(Main.GetInstance().pm.sm.GetArtifactInventory(m_category, ArtifactRegion.ALL, m_artifact.wing).Count < 1)
            {
                UnassignArtifact();
            }
            else
            {
                ChangeArtifact();
            }
        }
        else
        {
            // Checks every wing, category and region, so an artifact shown in any exhibit counts
            // as assigned.
            List<Artifact> artifactsInAllExhibits = Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL);
            if(artifactsInAllExhibits.Contains(m_artifact))
            {
                WinMgr.GetInstance().HideArtifactWin();
                WinMgr.GetInstance().HideArtifactInventoryWin();
                WinMgr.GetInstance().museumWin.AutoScroll(m_artifact);
            }
            else
            {
                int numAvailableExhibits;
                int level;
                bool hasOpenExhibits = HasOpenExhibits(out numAvailableExhibits, out level);

                // Legendary duplicates always go through the swap window, even when an exhibit is
                // free.
                if(hasOpenExhibits && !Util.IsLegendaryDuplicate(m_artifact))
                {
                    AssignArtifact();
                }
                else
                {
                    WinMgr.GetInstance().ShowArtifactSwapWin(m_artifact,
                                                             m_artifact.category,
                                                             m_artifact.wing,
                                                             delegate(Artifact artifact) 
                            {
                                WinMgr.GetInstance().HideArtifactWin();
                                WinMgr.GetInstance().HideArtifactInventoryWin();
                                WinMgr.GetInstance().museumWin.UpdateUI();
                                WinMgr.GetInstance().museumWin.AutoScroll(artifact);
                            });
                }
            }
        }
    }

    /// <summary>
    /// Counts exhibits for the category and wing whose museum requirement is at or below the museum
    /// entity's level. It returns true only when more are unlocked than artifacts are active in
    /// that category and wing.
    /// </summary>
    private bool HasOpenExhibits(out int numExhibits, out int level)
    {
        EntityController museum = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);

        numExhibits = 0;
        level       = 1;

        // Uses the bound artifact's category when one is set, and the category passed to
        // SetArtifact otherwise.
        ArtifactCategory category        = m_artifact != null ? m_artifact.category : m_category;

        for(int i = 0; i < Main.gameConfig.museumExhibitionsConfig.GetNumExhibits(category, m_artifact.wing); ++i)
        {
            if(Main.gameConfig.museumExhibitionsConfig.GetMuseumReq(category, i, m_artifact.wing) <= museum.GetLevel())
            {
                numExhibits += 1;
            }
            // level starts at 1 and takes each exhibit's requirement while it is still 1. With
            // requirements 1, 3 and 5, it stays 1 after the first exhibit, becomes 3 at the
            // second, and stays 3.
            if(level == 1)
            {
                level = Main.gameConfig.museumExhibitionsConfig.GetMuseumReq(category, i, m_artifact.wing);
            }
        }
            
        int usedExhibits = museum.pm.sm.GetActiveArtifacts(m_artifact.wing, category, ArtifactRegion.ALL).Count;
        
        return numExhibits > usedExhibits;
    }

    /// <summary>
    /// Opens the selection window for this slot's category and wing. Picking an artifact closes
    /// this window and redraws the museum.
    /// </summary>
    private void ChangeArtifact()
    {
        Action<Artifact> artifactSelectedAction = delegate(Artifact artifact)
        {
            WinMgr.GetInstance().HideArtifactWin();
            WinMgr.GetInstance().museumWin.UpdateUI();
        };

        if(m_artifact == null)
        {
            WinMgr.GetInstance().ShowArtifactSelectWin(m_artifact, m_category, MuseumWing.PEACE, artifactSelectedAction);
        }
        else
        {
            WinMgr.GetInstance().ShowArtifactSelectWin(m_artifact, m_artifact.category, m_artifact.wing, artifactSelectedAction);
        }
    }

    /// <summary>
    /// Shows the saving animation and sets requestInFlight until the unassign callback returns.
    /// This window closes and the unequip is logged only on success, but the museum and inventory
    /// windows are refreshed either way.
    /// </summary>
    private void UnassignArtifact()
    {
        WinMgr.GetInstance().ShowSavingAnimation();
        requestInFlight = true;
        Main.GetInstance().pm.sm.UnassignArtifact(m_artifact, delegate(bool success)
        {
            requestInFlight = false;
            WinMgr.GetInstance().HideSavingAnimation();
            
            if(success)
            {
                Analytics.GetEvent<MuseumEquipEvent>().Unequip(m_artifact);
                WinMgr.GetInstance().HideArtifactWin();
            }

            if(WinMgr.GetInstance().IsMuseumWinActive())
            {
                WinMgr.GetInstance().museumWin.UpdateUI();
            }

            if(WinMgr.GetInstance().IsArtifactInventoryWinActive())
            {
                WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
            }
        });
    }

    /// <summary>
    /// Shows the saving animation and sets requestInFlight until the assign callback returns. On
    /// success it logs the equip and closes the inventory and this window. In every case it then
    /// refreshes the museum, scrolling to the artifact, and the inventory if they are open.
    /// </summary>
    private void AssignArtifact()
    {
        WinMgr.GetInstance().ShowSavingAnimation();
        requestInFlight = true;
        Main.GetInstance().pm.sm.AssignArtifact(m_artifact, null, delegate(bool success)
        {
            requestInFlight = false;
            WinMgr.GetInstance().HideSavingAnimation();

            if(success)
            {
                Analytics.GetEvent<MuseumEquipEvent>().Equip(m_artifact);
            
                WinMgr.GetInstance().HideSavingAnimation();
                requestInFlight = false;
            
                WinMgr.GetInstance().HideArtifactInventoryWin();
                WinMgr.GetInstance().HideArtifactWin();
            }
            
            
            if(WinMgr.GetInstance().IsMuseumWinActive())
            {
                WinMgr.GetInstance().museumWin.UpdateUI();
                WinMgr.GetInstance().museumWin.AutoScroll(m_artifact);
            }
            
            if(WinMgr.GetInstance().IsArtifactInventoryWinActive())
            {
                WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
            }
        }, true);
    }

    /// <summary>
    /// An artifact counts as locked while it is active in an exhibit. Locked artifacts cannot be
    /// broken down, and their breakdown button is drawn dead.
    /// </summary>
    private bool IsLocked()
    {
        return Main.GetInstance().pm.sm.IsArtifactActive(m_artifact);
    }

    /// <summary>
    /// Registers the window with WinMgr's open-window tracking each time it becomes active.
    /// </summary>
    void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindow(gameObject);
    }

    /// <summary>
    /// Drops the cached gem cost so the next open rebuilds the finish label, then unregisters the
    /// window from WinMgr.
    /// </summary>
    void OnDisable()
    {
        m_cachedCost = -1;
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }
}
