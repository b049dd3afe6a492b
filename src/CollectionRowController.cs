/*
 * Drives one row of a recipe list that is used both by a collections window and by a mercenary
 * window, each through its own Init overload. Init stores the building entity and the recipe, then
 * attaches click handlers to the trade-in and info buttons. The trade-in handler runs a chain of
 * checks and then either starts a recipe delivery, asks the player to confirm a crown cost, or
 * offers to buy the missing goods. UpdateUI redraws the row's colors, requirement text and cost
 * label from current player state; it runs on enable, at the end of the mercenary Init, and
 * whenever the card flips. SetRecipe fills the flipped side with boost durations, uses and
 * amounts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CollectionRowController : MonoBehaviour
{
    /// <summary>
    /// Static, so one flag is shared by every row. Once either error event in SetRecipe has been
    /// sent, neither is sent again by any row.
    /// </summary>
    private static bool m_message_sent = false;

    //Cached components
    public UILabel titleLabel;
    public UISprite rewardSprite;
    public UILabel tradeInButtonLabel;
    public UIButton tradeInButton;
    public UISprite tradeInButtonSprite;
    public UILabel descriptionLabel;
    public UISprite backgroundSprite;
    public UISprite infoSprite;
    public UILabel reqLabel;
    /// <summary>
    /// Recomputed at the end of each UpdateUI from CanCreateRecipe, or from BoostCountCheck when
    /// the boost is already owned. The click handlers in this class run their own checks and do not
    /// read it.
    /// </summary>
    public bool canDo;
    public GameObject infoButton;
    public GameObject infoPanel;
    public UILabel levelLabel;
    public GameObject upgradeAvailableButton;
    public string mercCost;
    /// <summary>
    /// Selects the mercenary layout and info behavior. Both Init overloads read it, so it must be
    /// set before Init. The collections Init also skips coalition detection when it is true.
    /// </summary>
    public bool isMerc;

    //this are passed in
    private string m_recipeName;
    private string m_displayName;
    /// <summary>
    /// Coalition this row produces, or TagEnum.NULL for mercenary rows and non-coalition recipes.
    /// It drives coalition level lookups, the info window and the research button.
    /// </summary>
    private TagEnum m_coalition;

    /// <summary>
    /// Only one of the two window controllers is set, depending on which Init ran. BuyThroughGoods
    /// tests both for null to choose between them.
    /// </summary>
    private CollectionsWinController m_collectionsWinController;
    private MercWinController m_mercWinController;

    //non cached, can be null refs
    private List<EntityController> m_blessingList;
    /// <summary>
    /// Rebuilt from scratch on every UpdateUI from all boost and player_boost entities.
    /// </summary>
    private List<EntityController> m_activeBlessingList;

    /// <summary>
    /// Building entity that offers the recipe. Every creation check and every delivery goes through
    /// it.
    /// </summary>
    private EntityController m_trade;
    private RecipeConfig m_recipe;
    /// <summary>
    /// Whether the card shows its info side. FlipCard toggles it and ResetFlipCard clears it, and
    /// both then redraw.
    /// </summary>
    private bool m_isFlipped = false;

    /// <summary>
    /// Binds the row to a collections window. Unlike the mercenary overload, it does not call
    /// UpdateUI itself.
    /// </summary>
    public void Init(EntityController trade, RecipeConfig recipe, CollectionsWinController collectionsWinController)
    {
        gameObject.SetActive(true);
        m_trade = trade;
        m_recipe = recipe;
        m_collectionsWinController = collectionsWinController;
        m_recipeName = recipe.name;

        //Determine coalition tag
        if (!isMerc && m_trade.GetRecipeType(m_recipeName) == TagEnum.COALITION)
        {
            m_coalition = m_trade.GetRecipeOutput(m_recipeName);
        }
        else
        {
            m_coalition = TagEnum.NULL;
        }

        // Handlers are added as new components, so a second Init on the same row would stack
        // another set of handlers.
        InputHandler inputHandler = tradeInButton.gameObject.AddComponent<InputHandler>();
        // Trade-in click. The gates run in this order: coalition server sync, war rules for
        // embassies, then creatability. Only a creatable recipe reaches the crown confirmation or
        // direct creation; otherwise the handler explains the first failing check.
        inputHandler.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("collection_row_trade_in_click");

            bool defensiveCoalition = false;

            // Coalition outputs are refused while the coalition data request to the server is
            // still in flight. Their defensive flag also drives the war checks below.
            if (m_recipe.outputs.Count > 0 && m_recipe.outputs[0].type == TagEnum.COALITION)
            {
                //show message if player is trying to make coalitions while they are already booting up their coalitions from server
                if (CoalitionData.deviceOwnerRequestInFlight)
                {//wait until we get the coalition data from server;
                    // Shows a wait message and drops the click, so the player has to click again
                    // once the data has arrived.
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
                    return;
                }

                defensiveCoalition = Util.IsDefensiveCoalition(m_recipe.outputs[0].tag);
            }

            // War restrictions apply only to embassy buildings, and only to players who are not
            // observers.
            if (m_trade.HasTag(TagEnum.embassy))
            {
                bool showPopup = false;
                string reason = string.Empty;
                if (!Main.GetInstance().worldWarMgr.IsObserver())
                {
                    // Defensive coalitions cannot be bought on battle day, or on planning day once
                    // planning is over.
                    if (defensiveCoalition)
                    {
                        if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
                        {
                            reason = "coalition_no_purchase_body";
                            showPopup = true;
                        }
                        else if ((Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY) && Main.GetInstance().worldWarMgr.IsPlanDayOver())
                        {
                            reason = "coalition_no_purchase_body";
                            showPopup = true;
                        }
                    }
                    else
                    {
                        // Offensive coalitions are blocked in the same two phases, but only when
                        // no attacks remain. For example, 3 allowed attacks with 3 used gives 0
                        // and blocks.
                        int attacksLeft = Main.GetInstance().worldWarMgr.GetConfig().PlayerAttackCount - Main.GetInstance().worldWarMgr.GetAttackCount();
                        if (attacksLeft < 1)
                        {
                            if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
                            {
                                reason = "coalition_offensive_no_purchase_body";
                                showPopup = true;
                            }
                            else if ((Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY) && Main.GetInstance().worldWarMgr.IsPlanDayOver())
                            {
                                reason = "coalition_offensive_no_purchase_body";
                                showPopup = true;
                            }
                        }
                    }

                    // The grace-period block is checked only when no earlier reason was found, so
                    // the war-day texts take precedence over it.
                    if (!showPopup)
                    {
                        if (Main.GetInstance().worldWarMgr.InGracePeriod() || (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && Main.GetInstance().worldWarMgr.IsWarDayOver()))
                        {
                            reason = "coalition_grace_period";
                            showPopup = true;
                        }
                    }
                }

                // Any war block shows a single OK popup with the chosen reason text and ends the
                // click.
                if (showPopup)
                {
                    string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_no_purchase_title");
                    string body = Main.GetInstance().miscMessagesMgr.GetWithLoc(reason);
                    WinMgr.GetInstance().ShowOkClosePopup(title, body, null, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"), null);
                    return;
                }
            }

            bool canCreate = false;

            // A boost the player already owns counts as creatable even when CanCreateRecipe says
            // no, as long as BoostCountCheck passes.
            if (m_recipe.outputs.Count > 0 && m_recipe.outputs[0].type == TagEnum.BOOST && m_trade.pm.HasBoost(m_recipe.outputs[0].tag) && m_trade.BoostCountCheck(m_recipeName))
            {
                canCreate = true;
            }

            if (m_trade.CanCreateRecipe(m_recipeName) || canCreate)
            {
                // Crown-cost recipes ask for confirmation first. CreateRecipe then runs only as
                // the popup's yes callback, with the crown cost and gem icon shown in the body.
                if (m_trade.RecipeHasCrownCost(m_recipeName))
                {
                    RecipeConfig r = m_trade.GetRecipe(m_recipeName);
                    string title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_package_popup_buy_confirm_title"), LocMgr.instance.Get(r.displayNameID));
                    string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_package_popup_buy_confirm_body"), LocMgr.instance.Get(r.displayNameID), m_trade.GetRecipeCrownCost(m_recipeName), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
                    WinMgr.GetInstance().ShowYesNoPopup(title, body, CreateRecipe);
                }
                else
                {
                    CreateRecipe();
                }
            }
            else
            { //check if its because we are at max

                // For mercenary camps the failure is either a full camp or missing components.
                // Missing components open the not-enough-crowns window for crown recipes, or the
                // buy-missing-goods offer otherwise.
                if (m_trade.GetTagComponent().HasTag(TagEnum.mercenary_camp))
                {
                    if (!m_trade.MercenaryCapCheck(m_recipeName))
                    {
                        GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collection_mercs_no_space"), m_displayName) + UIMarkup.endMarkup);
                    }
                    else if (!m_trade.RecipeComponentCheck(m_recipeName))
                    {
                        if (m_trade.RecipeHasCrownCost(m_recipeName))
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null);
                        }
                        else
                        {
                            ShowMissingTradeGoodsMessage();
                        }
                    }
                }
                else
                {
                    // A failed level check returns without any message of its own here. The boost,
                    // coalition and cap checks that follow each show a message and stop.
                    if (!m_trade.MinLevelCheck(m_recipeName)) { return; }
                    if (!m_trade.MaxLevelCheck(m_recipeName)) { return; }

                    if (!m_trade.BoostCountCheck(m_recipeName))
                    {
                        GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collection_boost_already"), m_displayName) + UIMarkup.endMarkup);
                        return;
                    }
                    if (!m_trade.CoalitionCountCheck(m_recipeName))
                    {
                        string message = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_already_has"), LocMgr.instance.Get(recipe.displayNameID));
                        GlobalMessage.Add(UIMarkup.errorColor + message + UIMarkup.endMarkup);
                        return;
                    }
                    if (!m_trade.CoalitionCapCheck(m_recipeName))
                    {
                        string whichMaxKey = "coalition_too_many";
                        // When the building is at or above its max level, the max variant of the
                        // too-many text is shown instead.
                        if (m_trade.GetLevel() >= m_trade.GetMaxLevel())
                        {
                            whichMaxKey = "coalition_too_many_max";
                        }
                        GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc(whichMaxKey) + UIMarkup.endMarkup);
                        return;
                    }

                    if (!m_trade.RecipeComponentCheck(m_recipeName))
                    {
                        if (m_trade.RecipeHasCrownCost(m_recipeName))
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null);
                        }
                        else
                        {
                            ShowMissingTradeGoodsMessage();
                        }
                    }
                }
            }
            // Reached on every path that does not return early, including right after a
            // confirmation or missing-goods popup has been opened.
            WinMgr.GetInstance().UpdateNavgrid();

        };

        inputHandler = infoButton.AddComponent<InputHandler>();

        // Info click. Mercenary rows open troop info for the output amount when the recipe maps to
        // a mercenary. Coalitions open a simple info window at the player's coalition level.
        // Anything else flips the card and fills its description.
        inputHandler.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("collection_row_info_in_click:" + m_recipe.name);

            TagEnum recipeType = m_trade.GetRecipeType(m_recipeName);

            if (isMerc)
            {
                TagEnum mercName = m_trade.GetMercenaryName(m_recipeName);
                if (mercName != TagEnum.NULL)
                {
                    WinMgr.GetInstance().ShowMercInfoWin(TroopConfig.Get(mercName), m_recipe.outputs[0].GetAmount());
                }
                else
                {
                    WinMgr.GetInstance().ShowRecipeInfoWin(m_recipe);
                }
            }
            else if (recipeType == TagEnum.COALITION)
            {
                int level = m_trade.pm.GetCoalitionLevel(m_coalition);
                WinMgr.GetInstance().ShowInfoWinSimple(m_coalition, level);
            }
            else
            {
                FlipCard();
                SetRecipe(m_recipeName, m_trade);
            }
        };

        // The upgrade button is wired only for non-mercenary coalition rows that have one. It
        // opens research for that coalition.
        if (!isMerc && m_coalition != TagEnum.NULL && upgradeAvailableButton != null)
        {
            UIEventListener.Get(upgradeAvailableButton).onClick = delegate (GameObject go)
            {
                ResearchUtils.OpenResearchWinForUnit(m_coalition);
                return;
            };
        }

    }

    /// <summary>
    /// Starts the delivery, passing the temple-battle-prep flag from the collections window, then
    /// refreshes by building type. Mercenary camps refresh the list, invalidate retrain mercenaries
    /// and save. Embassies refresh and save immediately. Any other building closes the trade and
    /// train navigation windows.
    /// </summary>
    private void CreateRecipe()
    {
        m_trade.StartRecipeDelivery(m_recipeName, false, m_collectionsWinController.GetIsTempleBattlePrep());

        if (m_trade.GetTagComponent().HasTag(TagEnum.mercenary_camp))
        {
            m_collectionsWinController.UpdateUI();
            Main.GetInstance().pm.InvalidateRetrainMercenaries();
            Main.GetInstance().SavePlayerModel();
            WinMgr.GetInstance().UpdateNavgrid();
        }
        else if (m_trade.HasTag(TagEnum.embassy))
        {
            m_collectionsWinController.UpdateUI();
            Main.GetInstance().SavePlayerModelImmediate();
        }
        else
        {
            WinMgr.GetInstance().HideTradeWin();
            WinMgr.GetInstance().HideTrainNavWin();
        }
    }

    /// <summary>
    /// Mercenary-window counterpart of CreateRecipe. It never sets the temple-battle-prep flag,
    /// refreshes the merc window, and has no embassy branch.
    /// </summary>
    private void CreateMercenary()
    {
        m_trade.StartRecipeDelivery(m_recipeName, false, false);

        if (m_trade.GetTagComponent().HasTag(TagEnum.mercenary_camp))
        {
            m_mercWinController.UpdateUI();
            Main.GetInstance().pm.InvalidateRetrainMercenaries();
            Main.GetInstance().SavePlayerModel();
            WinMgr.GetInstance().UpdateNavgrid();
        }
        else
        {
            WinMgr.GetInstance().HideTradeWin();
            WinMgr.GetInstance().HideTrainNavWin();
        }
    }

    /// <summary>
    /// Binds the row to a mercenary window. Coalition logic is skipped entirely, the owned-boost
    /// shortcut does not call BoostCountCheck, and UpdateUI runs at the end.
    /// </summary>
    public void Init(EntityController trade, RecipeConfig recipe, MercWinController mercWinController)
    {
        gameObject.SetActive(true);

        m_trade = trade;
        m_recipe = recipe;
        m_mercWinController = mercWinController;
        m_recipeName = recipe.name;
        m_coalition = TagEnum.NULL;

        InputHandler inputHandler = tradeInButton.gameObject.AddComponent<InputHandler>();

        inputHandler.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("collection_row_trade_in_click");

            bool canCreate = false;
            if (m_recipe.outputs.Count > 0 && m_recipe.outputs[0].type == TagEnum.BOOST && m_trade.pm.HasBoost(m_recipe.outputs[0].tag))
            {
                canCreate = true;
            }

            if (m_trade.CanCreateRecipe(m_recipeName) || canCreate)
            {
                if (m_trade.RecipeHasCrownCost(m_recipeName))
                {
                    RecipeConfig r = m_trade.GetRecipe(m_recipeName);
                    string title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_package_popup_buy_confirm_title"), LocMgr.instance.Get(r.displayNameID));
                    string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_package_popup_buy_confirm_body"), LocMgr.instance.Get(r.displayNameID), m_trade.GetRecipeCrownCost(m_recipeName), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
                    WinMgr.GetInstance().ShowYesNoPopup(title, body, CreateMercenary);
                }
                else
                {
                    CreateMercenary();
                }
            }
            else
            {
                if (m_trade.GetTagComponent().HasTag(TagEnum.mercenary_camp))
                {
                    if (!m_trade.MercenaryCapCheck(m_recipeName))
                    {
                        GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collection_mercs_no_space"), m_displayName) + UIMarkup.endMarkup);
                    }
                    else if (!m_trade.RecipeComponentCheck(m_recipeName))
                    {
                        if (m_trade.RecipeHasCrownCost(m_recipeName))
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null);
                        }
                        else
                        {
                            ShowMissingTradeGoodsMessage();
                        }
                    }
                }
                else
                {
                    if (!m_trade.BoostCountCheck(m_recipeName))
                    {
                        GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collection_boost_already"), m_displayName) + UIMarkup.endMarkup);
                        return;
                    }
                    if (!m_trade.RecipeComponentCheck(m_recipeName))
                    {
                        if (m_trade.RecipeHasCrownCost(m_recipeName))
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null);
                        }
                        else
                        {
                            ShowMissingTradeGoodsMessage();
                        }
                    }
                }
                // Unlike the collections handler, the nav grid is updated only after a failed
                // attempt, not after a creation or a confirmation popup.
                WinMgr.GetInstance().UpdateNavgrid();
            }
        };

        inputHandler = infoButton.AddComponent<InputHandler>();

        inputHandler.OnClickEventCallback += () =>
        {
            DBG.AddEventHistory("collection_row_info_in_click:" + m_recipe.name);

            if (isMerc)
            {
                TagEnum mercName = m_trade.GetMercenaryName(m_recipeName);
                if (mercName != TagEnum.NULL)
                {
                    WinMgr.GetInstance().ShowMercInfoWin(TroopConfig.Get(mercName), m_recipe.outputs[0].GetAmount());
                }
                else
                {
                    WinMgr.GetInstance().ShowRecipeInfoWin(m_recipe);
                }
            }
            else
            {
                FlipCard();
                SetRecipe(m_recipeName, m_trade);
            }
        };

        // Redraws right away so the mercenary row starts from current state.
        UpdateUI();
    }

    /// <summary>
    /// Yes callback of the missing-goods popup: pays crowns for every missing component, adds those
    /// goods, then delivers the recipe. For example, missing goods worth 40 crowns in total against
    /// 30 held gives 40 &gt; 30, so only the not-enough-crowns window opens and nothing changes.
    /// </summary>
    private void BuyThroughGoods()
    {
        List<KeyValuePair<TagEnum, int>> buyList = m_trade.GetMissingComponents(m_recipeName);
        int totalCrownValue = Collectible.GetTotalCrownValue(buyList);
        int totalCrowns = m_trade.pm.GetTotalStat(TagEnum.GEMS);

        if (totalCrownValue > totalCrowns)
        {
            WinMgr.GetInstance().NotEnoughCrowns(null);
            return;
        }

        PlayerModel pm = m_trade.pm;
        // Goods are added before crowns are subtracted. Each add is logged to analytics with the
        // stat totals read just before it.
        foreach (KeyValuePair<TagEnum, int> pair in buyList)
        {
            int totalBefore = pm.GetTotalStat(pair.Key);
            int totalMaxBefore = pm.GetTotalMaxStat(pair.Key);

            pm.SimAdd(pair.Key, pair.Value);

            //+++iap +++analytics
            Analytics.Platform.EarnEvent("buy", "rare", m_recipeName, pair.Key, pair.Value, pair.Value, 0, 0, 0,
                                                Tag.GetStringFromTag(m_trade.entityId), m_trade.GetLevel(), 0, 1, totalBefore, totalMaxBefore);
            //+++iap

        }

        //+++iap +++analytics +++spending
        Analytics.Platform.SpendEvent("finish", "recipe", m_recipeName,
            TagEnum.GEMS, totalCrownValue, Tag.GetStringFromTag(m_trade.entityId),
            m_trade.GetLevel() + 1, 1, totalCrowns, 0, null);
        //+++iap

        m_trade.pm.SimSubtract(TagEnum.GEMS, totalCrownValue);

        // Either window controller may be null here. The temple-battle-prep flag can come only
        // from a collections window.
        if (m_collectionsWinController != null)
        {
            m_trade.StartRecipeDelivery(m_recipeName, false, m_collectionsWinController.GetIsTempleBattlePrep());
        }
        else
        {
            m_trade.StartRecipeDelivery(m_recipeName, false, false);
        }

        // Mercenary camps refresh whichever window owns the row. Embassies save with
        // SavePlayerModel rather than the immediate save used by CreateRecipe.
        if (m_trade.GetTagComponent().HasTag(TagEnum.mercenary_camp))
        {
            if (m_mercWinController != null)
            {
                m_mercWinController.UpdateUI();
            }
            else
            {
                m_collectionsWinController.UpdateUI();
            }
            Main.GetInstance().pm.InvalidateRetrainMercenaries();
            Main.GetInstance().SavePlayerModel();
            WinMgr.GetInstance().UpdateNavgrid();
        }
        else if (m_trade.HasTag(TagEnum.embassy))
        {
            m_collectionsWinController.UpdateUI();
            Main.GetInstance().SavePlayerModel();
        }
        else
        {
            WinMgr.GetInstance().HideTradeWin();
            WinMgr.GetInstance().HideTrainNavWin();
        }
    }

    /// <summary>
    /// Redraws each time the row becomes active, so changes made while it was hidden show up.
    /// </summary>
    public void OnEnable()
    {
        UpdateUI();
    }

    /// <summary>
    /// Rebuilds the row's look from current state in stages: base enabled or disabled styling, an
    /// override for boosts already active, the cost label, then the embassy layout. Later stages
    /// can overwrite the text and colors set by earlier ones, so their order matters.
    /// </summary>
    public void UpdateUI()
    {
        m_blessingList = new List<EntityController>();
        m_blessingList.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.boost));
        m_blessingList.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.player_boost));

        if (!isMerc)
        {
            // Only non-mercenary rows have an info side, and its visibility follows m_isFlipped.
            infoPanel.SetActive(m_isFlipped);
        }

        m_displayName = LocMgr.instance.Get(m_recipe.displayNameID);
        titleLabel.text = m_displayName;

        TagEnum boostTag = TagEnum.NULL;
        bool defensiveBlessing = false;

        // Attacks remaining, used by the war check below. For example, a config of 3 with 1 used
        // leaves 2.
        int attacksLeft = Main.GetInstance().worldWarMgr.GetConfig().PlayerAttackCount - Main.GetInstance().worldWarMgr.GetAttackCount();

        if (m_recipe.outputs.Count > 0)
        {
            // The sprite comes from the first output only. Coalition rewards are resized again at
            // 1.7 times, replacing the 1.5 set just before.
            rewardSprite.SetUISpriteNameUsingXmlId(m_recipe.outputs[0].tag.ToString(), false);
            WinMgr.MakePixelPerfectTimesPercent(rewardSprite, 1.5f);

            if (m_recipe.outputs[0].type == TagEnum.BOOST)
            {
                boostTag = m_recipe.outputs[0].tag;
            }

            if (m_recipe.outputs[0].type == TagEnum.COALITION)
            {
                defensiveBlessing = Util.IsDefensiveCoalition(m_recipe.outputs[0].tag);
                WinMgr.MakePixelPerfectTimesPercent(rewardSprite, 1.7f);
            }
        }

        // Starts from Util.CanPurchase. On battle day, embassy rows for non-observers are then
        // forced disabled for defensive coalitions, or for offensive ones when no attacks remain.
        bool disabled = !Util.CanPurchase(m_trade, m_recipe);
        bool warDayReason = false;

        if (m_trade.HasTag(TagEnum.embassy) && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && !(Main.GetInstance().worldWarMgr.IsObserver()))
        {
            if (defensiveBlessing)
            {
                disabled = true;
                warDayReason = true;
            }
            else
            {
                if (attacksLeft < 1)
                {
                    disabled = true;
                    warDayReason = true;
                }
            }
        }

        if (disabled)
        {
            // Disabled mercenary rows always show the building-level requirement. The game object
            // name gains a 'z' prefix on every disabled redraw.
            if (isMerc)
            {
                reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), m_recipe.minLevel, m_trade.GetDisplayName());
                reqLabel.gameObject.SetActive(true);
                tradeInButtonSprite.gameObject.SetActive(false);
                tradeInButtonLabel.gameObject.SetActive(false);
                infoSprite.color = new Color32(180, 180, 180, 255);
                backgroundSprite.color = new Color(1, 1, 1, 1);
                titleLabel.color = new Color(1, 1, 1, .5f);
                backgroundSprite.spriteName = "buildingBackgroundDEAD";
                rewardSprite.color = new Color(.5f, .5f, .5f, .65f);
                gameObject.name = "z" + gameObject.name;
            }
            else
            {
                // The reason text is the first of these that applies: war day, active boost,
                // coalition cap, coalition count, building level when there is no prerequisite,
                // and otherwise the prerequisite's own text.
                if (warDayReason)
                {
                    reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_no_purchase_war_day");
                }
                else if (!m_trade.BoostCountCheck(m_recipeName))
                {
                    reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_active");
                }
                else if (!m_trade.CoalitionCapCheck(m_recipeName))
                {
                    reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_max_coalitions");
                }
                else if (!m_trade.CoalitionCountCheck(m_recipeName))
                {
                    reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_active");
                }
                else if (m_recipe.prereq == TagEnum.NULL)
                {
                    reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), m_recipe.minLevel, m_trade.GetDisplayName());
                }
                else
                {
                    reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(Tag.GetStringFromTag(m_recipe.prereq));
                }
                reqLabel.gameObject.SetActive(true);
                backgroundSprite.color = new Color(1, 1, 1, 1);
                backgroundSprite.spriteName = "buildingBackgroundDEAD";
                titleLabel.color = new Color(1, 1, 1, .5f);
                infoSprite.color = new Color32(180, 180, 180, 255);
                rewardSprite.color = new Color(.5f, .5f, .5f, .65f);
                tradeInButtonSprite.gameObject.SetActive(false);
                tradeInButtonLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            // Enabled mercenary and embassy rows reset every color and sprite to the active look.
            // Other buildings only show the button again and keep whatever colors were set
            // earlier.
            if (isMerc)
            {
                tradeInButtonSprite.gameObject.SetActive(true);
                tradeInButtonLabel.gameObject.SetActive(true);
                reqLabel.gameObject.SetActive(false);
                backgroundSprite.color = new Color(1, .45f, 1, 1);
                infoSprite.color = new Color32(255, 164, 137, 255);
                titleLabel.color = new Color(1, 1, 1, 1);
                backgroundSprite.spriteName = "buildingBackground";
                rewardSprite.color = Color.white;
            }
            else if (m_trade.HasTag(TagEnum.embassy))
            {
                tradeInButtonSprite.gameObject.SetActive(true);
                tradeInButtonLabel.gameObject.SetActive(true);
                reqLabel.gameObject.SetActive(false);
                backgroundSprite.color = new Color(1, .45f, 1, 1);
                infoSprite.color = new Color32(255, 164, 137, 255);
                titleLabel.color = new Color(1, 1, 1, 1);
                backgroundSprite.spriteName = "buildingBackground";
                rewardSprite.color = Color.white;
            }
            else
            {
                tradeInButtonSprite.gameObject.SetActive(true);
                tradeInButtonLabel.gameObject.SetActive(true);
            }
        }

        m_activeBlessingList = new List<EntityController>();
        m_activeBlessingList.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.boost));
        m_activeBlessingList.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.player_boost));

        // Matches active boost entities to this recipe by name. The recipe name is lowercased, its
        // first three characters are dropped and 'boost_' is prepended, so 'xyzshield' becomes
        // 'boost_shield'. Entities whose name starts with 'w' are skipped. A match greys the row
        // and shows the active text, even if the row was enabled above.
        foreach (EntityController blessing in m_activeBlessingList)
        {
            if ((blessing.name[0]) != 'w')
            {
                string r = m_recipeName.ToLower();
                r = r.Remove(0, 3);
                r = "boost_" + r;

                if ((blessing.name) == r)
                {
                    reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collections_active"), m_recipe.minLevel, m_trade.GetDisplayName());
                    reqLabel.gameObject.SetActive(true);
                    tradeInButtonSprite.gameObject.SetActive(false);
                    tradeInButtonLabel.gameObject.SetActive(false);
                    backgroundSprite.color = new Color(1, 1, 1, 1);
                    titleLabel.color = new Color(1, 1, 1, .5f);
                    backgroundSprite.spriteName = "buildingBackgroundDEAD";
                    rewardSprite.color = new Color(.5f, .5f, .5f, .65f);
                }
            }
        }

        // Baseline value, which may be replaced below for owned boosts.
        canDo = m_trade.CanCreateRecipe(m_recipeName);

        //Trade in button cost
        string tradeInText = string.Empty;

        TagEnum recipeType = m_trade.GetRecipeType(m_recipeName);
        // Coalition costs use the player's current coalition level. Every other recipe prices its
        // inputs at level 1.
        int level = recipeType == TagEnum.COALITION ? Main.GetInstance().pm.GetCoalitionLevel(m_coalition) : 1;

        // Each input appends its amount, its icon and a space. An amount the player cannot cover
        // is wrapped in the error color; for example, needing 50 with 30 held marks the 50.
        foreach (DeltaConfig d in m_recipe.GetInputs(level))
        {
            int playerAmt = Main.GetInstance().pm.GetTotalStat(d.tag);
            int requiredAmt = d.GetAmount();

            if (playerAmt >= requiredAmt)
            {
                tradeInText += d.GetAmount().ToString() + UIMarkup.GetResourceTextIcon(d.tag) + " ";
            }
            else
            {
                tradeInText += UIMarkup.errorColor + d.GetAmount().ToString() + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(d.tag) + " ";
            }
        }

        // A leading space is prepended to the cost text.
        tradeInButtonLabel.text = " " + tradeInText;

        // For a boost the player already holds, the button shows a place text instead of a cost,
        // and canDo depends only on BoostCountCheck.
        if (boostTag != TagEnum.NULL && m_trade.pm.HasBoost(boostTag)) //count satisfied 
        {
            canDo = m_trade.BoostCountCheck(m_recipeName);
            tradeInButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("blessing_place");
        }

        //Rework for coalition research
        if (m_trade.GetTagComponent().HasTag(TagEnum.embassy))
        {
            // Embassy rows put the title at y 85, show the level label, and show the upgrade
            // button only when research is available for the coalition.
            titleLabel.transform.localPosition = new Vector3(0, 85, 0);
            levelLabel.gameObject.SetActive(true);
            levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + level;

            if (upgradeAvailableButton != null)
            {
                upgradeAvailableButton.SetActive(ResearchUtils.IsResearchAvailableForUnit(m_coalition, true, true));
            }
        }
        else
        {
            if (upgradeAvailableButton != null)
            {
                upgradeAvailableButton.SetActive(false);
            }

            // Other buildings place the title at y 35. levelLabel is null-checked here before it
            // is hidden.
            titleLabel.transform.localPosition = new Vector3(0, 35, 0);

            if (levelLabel != null)
            {
                levelLabel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds the info-side text for a recipe looked up on the given entity. For each output with
    /// boost helper data, it adds one line for duration or uses and one line per boost effect. The
    /// description comes from the last output that has a description helper.
    /// </summary>
    public void SetRecipe(string recipeName, EntityController th)
    {
        RecipeConfig r = th.GetRecipe(recipeName);

        string descriptionString = string.Empty;
        List<InfoBarData> infoBarList = new List<InfoBarData>();

        //Combine infobars and descriptions with other outputs
        foreach (DeltaConfig d in r.outputs)
        {
            EntityConfig ec = EntityConfig.Get(d.tag);

            DescriptionHelperConfig descHelper = ec.descriptionHelperConfig;
            BoostHelperConfig boostHelper = ec.boostHelperConfig;

            if (boostHelper != null)
            {
                InfoBarData infoBarData;
                infoBarData = new InfoBarData();

                //Blessing Duration
                double duration = boostHelper.GetDuration(1);

                int blessingDurAwardAmt = Util.GetBoostBlessingDuration(Main.GetInstance().pm);
                // The level-1 duration is multiplied by 60 and raised by the player's
                // blessing-duration percent. For example, 30 with a 20 percent award gives
                // 30*60*120/100 = 2160.
                duration = duration * 60
                    * (100 + blessingDurAwardAmt) /
                    (100);

                //+++++HANDICAP
                int defenseUses = boostHelper.GetMaxDefenseUses(1) * (int)BoostHelper.GetUsesMultiplier();
                // Uses are scaled by the uses multiplier after it is cast to int, so a fractional
                // multiplier is truncated first.
                int attackUses = boostHelper.GetMaxAttackUses(1) * (int)BoostHelper.GetUsesMultiplier();

                infoBarData.max = 1;
                infoBarData.current = 0;

                // Exactly one of duration, defense uses or attack uses is shown, in that order of
                // priority.
                if (duration > 0)
                {
                    infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
                    infoBarData.title = UIMarkup.GetTimeString(duration, false);
                    infoBarData.spriteId = "icon_action_duration";
                }
                else if (defenseUses > 0)
                {
                    infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defense_uses");
                    infoBarData.title = defenseUses.ToString();
                    infoBarData.spriteId = "icon_action_defense_uses";
                }
                else
                {
                    infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_uses");
                    infoBarData.title = attackUses.ToString();
                    infoBarData.spriteId = "icon_action_defense_uses";
                }

                infoBarList.Add(infoBarData);

                //Boost Amount

                List<BoostEffectConfig> boostEffects = boostHelper.GetEffects(1);
                if (boostEffects != null)
                {
                    foreach (BoostEffectConfig bec in boostEffects)
                    {
                        int boostAwardAmt = bec.amount;

                        int boostPercentAwardAmt = Util.GetBoostBlessingAmount(Main.GetInstance().pm);

                        // Integer math: an amount of 10 with a 25 percent award gives 10*125/100 =
                        // 12, and the flat tech bonus from GetBlessingBonus is then added.
                        boostAwardAmt = boostAwardAmt * (100 + boostPercentAwardAmt) / 100 + this.GetBlessingBonus(bec.type);

                        // When this guard is enabled, an out-of-range tech blessing stat zeroes
                        // the displayed amount.
                        if (GlobalVars.TechBlessingAmountPersistenceError)
                        {
                            if (Math.Abs(Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_BLESSING_AMOUNT)) > GlobalVars.TechBlessingAmountPersistenceErrorThreshold)
                            {
                                boostAwardAmt = 0;

                                if (!m_message_sent)
                                {
                                    Analytics.GetEvent<ErrorEvent>().Error("tech_blessing_amount_error", "SetRecipe", "tech blessing amount was too high");
                                    m_message_sent = true;
                                }
                            }
                        }

                        // The second guard checks the final amount itself against its own
                        // threshold. Both guards share the one-time report flag.
                        if (GlobalVars.BlessingAmountPersistenceError)
                        {
                            if (Math.Abs(boostAwardAmt) > GlobalVars.BlessingAmountPersistenceErrorThreshold)
                            {
                                boostAwardAmt = 0;

                                if (!m_message_sent)
                                {
                                    Analytics.GetEvent<ErrorEvent>().Error("blessing_amount_error", "SetRecipe", "blessing amount was too high");
                                    m_message_sent = true;
                                }
                            }
                        }

                        InfoBarData infoBarBEC;
                        infoBarBEC = new InfoBarData();

                        infoBarBEC.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost_amount");

                        string percentString = bec.isPercent ? "%" : string.Empty;

                        // Forest defenders, when tank defenders are present, show one less than
                        // the computed amount and never a percent sign.
                        if (bec.type == TagEnum.boost_forest_defenders && Util.HasTankDefenders(Main.GetInstance().pm))
                        {
                            int t = (boostAwardAmt - 1);
                            infoBarBEC.title = "+" + t.ToString();
                        }
                        else
                        {
                            infoBarBEC.title = "+" + boostAwardAmt.ToString() + percentString;
                        }

                        infoBarBEC.max = 1;
                        infoBarBEC.current = 0;
                        infoBarBEC.spriteId = "icon_action_boost_amount";
                        infoBarList.Add(infoBarBEC);
                    }
                }
            }

            if (descHelper != null)
            {
                // Overwritten for each output, so the last output with a description helper wins.
                descriptionString = descHelper.GetDescription(null);
            }
        }

        string combinedString = string.Empty;
        // Each info line becomes its subtitle and title on a new line.
        foreach (InfoBarData ibd in infoBarList)
        {
            combinedString += "\n" + ibd.subtitle + " " + ibd.title;
        }

        if (descriptionLabel != null)
        {
            // The description is shown in brown, followed by the info lines in blue.
            descriptionLabel.text = UIMarkup.brownColor + descriptionString + "\n" + UIMarkup.blueColor + combinedString;
        }
    }

    /// <summary>
    /// Returns the flat tech bonus added to a boost effect's amount. Four effect types map to their
    /// own tech stat; every other type gets 0.
    /// </summary>
    public int GetBlessingBonus(TagEnum type)
    {
        if (type == TagEnum.boost_hitpoints)
        {
            return Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_BLESSING_FORTIFICATION_HITPOINT_BONUS);
        }

        if (type == TagEnum.boost_attack_damage)
        {
            return Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_BLESSING_WEAPON_ATTACK_BONUS);
        }

        if (type == TagEnum.boost_defensive)
        {
            return Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_BLESSING_TOWER_ATTACK_BONUS);
        }

        if (type == TagEnum.boost_attack_resources)
        {
            return Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_BLESSING_LOOT_STEALING_BONUS);
        }

        return 0;
    }

    /// <summary>
    /// Offers to buy the missing inputs with crowns, but only if every missing good fits within
    /// storage capacity; otherwise nothing is shown. One missing good uses the single-icon text,
    /// and any other count uses the two-icon text with the first two goods. Answering yes runs
    /// BuyThroughGoods.
    /// </summary>
    private void ShowMissingTradeGoodsMessage()
    {
        List<KeyValuePair<TagEnum, int>> componentList = m_trade.GetMissingComponents(m_recipeName);
        List<TagEnum> componentTags = new List<TagEnum>();

        bool space = true;
        foreach (KeyValuePair<TagEnum, int> pair in componentList)
        {
            componentTags.Add(pair.Key);
            space = space && Collectible.CapacityCheck(pair.Key, pair.Value);
        }

        if (space)//have enough storage space
        {
            if (componentList.Count == 1)
            {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_goods_insufficient");
                string key = "popup_goods_use_crowns";
                if (m_trade.HasTag(TagEnum.embassy))
                {
                    key = "popup_goods_use_crowns_coalition";
                }

                // The crown price is recomputed from a fresh missing-components list when the
                // popup is built.
                string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(key), UIMarkup.GetResourceTextIcon(componentTags[0]), m_displayName, Collectible.GetTotalCrownValue(m_trade.GetMissingComponents(m_recipeName)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
                WinMgr.GetInstance().ShowYesNoPopup(title, body, BuyThroughGoods);

            }
            else
            {
                string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_goods_insufficient");
                string key = "popup_goods_use_crowns_2";
                if (m_trade.HasTag(TagEnum.embassy))
                {
                    key = "popup_goods_use_crowns_coalition_2";
                }

                string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(key), UIMarkup.GetResourceTextIcon(componentTags[0]), UIMarkup.GetResourceTextIcon(componentTags[1]), m_displayName, Collectible.GetTotalCrownValue(m_trade.GetMissingComponents(m_recipeName)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
                WinMgr.GetInstance().ShowYesNoPopup(title, body, BuyThroughGoods);
            }
        }
    }

    /// <summary>
    /// Toggles the side and redraws. The info click then calls SetRecipe to fill the description.
    /// </summary>
    private void FlipCard()
    {
        m_isFlipped = !m_isFlipped;
        UpdateUI();
    }

    /// <summary>
    /// Returns the card to its front side and redraws.
    /// </summary>
    public void ResetFlipCard()
    {
        m_isFlipped = false;
        UpdateUI();
    }
}
