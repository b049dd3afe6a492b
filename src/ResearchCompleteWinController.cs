/*
 * Shows the modal that appears when research finishes and lists what the coming age unlocks. Init
 * runs first to hide the row template and wire the OK button. SetAgeUp stores the entity
 * controller, clears the grid and adds one cloned row per allowed quantity increase, then adds
 * gift rows from SetupAgeUpRewards when the age's emissary has a supply-drop reward. Pressing OK
 * may start the age-up deal, then completes the research on the stored controller and hides the
 * window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResearchCompleteWinController : MonoBehaviour
{
    public UILabel titleLabel;

    public GameObject closeButton;

    public GameObject okButton;

    public UILabel okLabel;

    public UILabel bodyLabel;

    public UILabel upgradesLabel;

    public UIGrid upgradesGrid;

    public GameObject upgradesSlot;

    public GameObject loadingSprite;

    public GameObject upgradesWin;

    public UILabel GiftLabel;

    private EntityController m_ec;

    private bool m_isTech;

    public void Init()
    {
        // The slot stays under this window as an inactive template; every row is a clone made with
        // NGUITools.AddChild and then activated.
        Util.Parent(upgradesSlot, base.gameObject);
        upgradesSlot.SetActive(false);
        WinMgr.ModalInitHelper(base.gameObject, this.closeButton, null);
        this.okLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
        InputHandler inputHandler = this.okButton.AddComponent<InputHandler>();
        inputHandler.OnClickEventCallback += delegate ()
        {
            // make sure this isn't a tech upgrade
            if (!m_isTech && GlobalVars.AgeUpDealEnabled && (Main.gameConfig.ageUpDealConfig != null) && (!PromoConfig.IsAgeUpDealActive()))
            {
                // The deal ends targetDuration seconds after the current unwarped time, counted
                // from epochStart; for example, a time of 1000 s and a duration of 3600 s give
                // epochStart plus 4600 s.
                Main.gameConfig.ageUpDealConfig.endDate = Main.epochStart.AddSeconds(Main.getUnwarpedTime() + Main.gameConfig.ageUpDealConfig.targetDuration);
                SpecialDealMgr.instance.ResetDeal();
                // Reinit runs only when the promo window reports ready; otherwise the window is
                // shown without it.
                if (WinMgr.GetInstance().IsPromoWinReady())
                {
                    WinMgr.GetInstance().promoWin.Reinit();
                }
                // show the deal
                WinMgr.GetInstance().ShowPromoWin(false, -1, true, null, false, null, false, false, null, null, true);
            }
            // Research completes after the optional deal handling, using the tech flag stored by
            // the last setup call.
            this.m_ec.CompleteResearch(this.m_isTech);
            WinMgr.GetInstance().SetActiveAnimated(base.gameObject, false, null);
            DBG.AddEventHistory("research_complete_ok");
        };
    }

    public void SetAgeUp(EntityController ec)
    {
        this.m_ec = ec;
        this.m_isTech = false;
        // The title and rows describe the next age, so a player at age 3 sees age 4.
        int ageNumber = Main.GetInstance().pm.GetAge() + 1;
        string text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_nation"), Age.GetAgeName(ageNumber));
        this.titleLabel.text = text;
        this.bodyLabel.text = string.Empty;
        this.bodyLabel.gameObject.SetActive(true);
        this.upgradesWin.SetActive(true);
        this.upgradesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_upgrades");
        // Old rows are cleared so that calling SetAgeUp again, as the reward callback does, does
        // not duplicate them.
        Util.DestroyChildren(this.upgradesGrid.gameObject, true, 0);
        var upgrades = ec.GetQuantityIncreases(ageNumber);
        foreach (KeyValuePair<TagEnum, int> keyValuePair in upgrades)
        {
            // Each later check can only keep allow false, so a key is shown only if it passes all
            // of them.
            bool allow = true;
            // Drops the house row for a town hall moving to level 9 when the
            // starter-pack-purchased stat is above zero; for example, a level 8 hall with that
            // stat at 1 shows no house increase.
            allow = allow && !(ec.entityId == TagEnum.town_hall && ec.GetLevel() + 1 == 9 && ec.pm.GetTotalStat(TagEnum.STAT_STARTER_PACK_PURCHASED) > 0 && keyValuePair.Key == TagEnum.house);
            allow = allow && !Util.IsEventBuilding(keyValuePair.Key);
            allow = allow && !(keyValuePair.Key == TagEnum.TROOPS);
            allow = allow && !(keyValuePair.Key == TagEnum.MERCENARIES);
            allow = allow && !(keyValuePair.Key == TagEnum.SPELLS);
            allow = allow && !(keyValuePair.Key == TagEnum.COLLECTIBLES);
            allow = allow && !(keyValuePair.Key == TagEnum.DONATE);
            allow = allow && !(keyValuePair.Key == TagEnum.TENDS);
            allow = allow && !Tag.GetStringFromTag(keyValuePair.Key).Contains("purchased");
            allow = allow && !EntityConfig.Get(keyValuePair.Key).tagConfig.tags.Contains(7161);
            if (allow)
            {
                GameObject gameObject = NGUITools.AddChild(this.upgradesGrid.gameObject, this.upgradesSlot);
                gameObject.SetActive(true);
                NGUITools.SetActive(gameObject, true);
                string xmlId = keyValuePair.Key.ToString();
                TagEnum id = keyValuePair.Key;
                string displayName = Util.GetDisplayName(id, -1);
                var script = gameObject.GetComponent<ResearchCompleteSlotController>();
                script.Setup(xmlId, displayName, keyValuePair.Value.ToString());
                script.ShowNormal();
            }
        }
        // Gift rows come after the increase rows, and only when the age has an emissary whose
        // config has a supply-drop reward.
        var emissaryTag = Util.GetEmissaryForAge(ageNumber);
        if (emissaryTag != TagEnum.none && EntityConfig.Get(emissaryTag).emissaryHelperConfig.HasSupplyDropReward())
        {
            SetupAgeUpRewards();
        }

        // Reposition lays out the rows added above, and ResetPosition scrolls the list back to its
        // start.
        this.upgradesGrid.Reposition();
        this.upgradesWin.GetComponent<UIScrollView>().ResetPosition();
    }

    private void SetupAgeUpRewards()
    {
        // The callback passed here re-runs SetAgeUp for the same controller, which clears and
        // rebuilds the whole list.
        var rewards = m_ec.GetAgeUpRewards(false, () => { SetAgeUp(m_ec); });

        if (rewards != null && rewards.Count > 0)
        {
            foreach (var reward in rewards)
            {
                var gameObject = NGUITools.AddChild(upgradesGrid.gameObject, upgradesSlot);
                gameObject.SetActive(true);
                NGUITools.SetActive(gameObject, true);
                
                string xmlId = reward.key;
                // The reward key goes to the slot unchanged as its sprite id; the parsed tag only
                // picks the display name, and spells take theirs from SpellMgr.
                TagEnum id = Tag.GetTagFromString(reward.key);

                var displayName = Util.IsSpell(id) ? SpellMgr.instance.GetDisplayName(id) : Util.GetDisplayName(id, -1);

                var script = gameObject.GetComponent<ResearchCompleteSlotController>();
                script.Setup(xmlId, displayName, NumericFormatter.ToDelimitedString(reward.amount));
                script.ShowGift();
            }
        }
        else
        {
            // When the reward list is null or empty, a single loader row stands in for the gifts.
            var gameObject = NGUITools.AddChild(upgradesGrid.gameObject, upgradesSlot);
            gameObject.SetActive(true);
            NGUITools.SetActive(gameObject, true);
            var script = gameObject.GetComponent<ResearchCompleteSlotController>();
            script.ShowLoader();
        }
    }

    private void OnEnable()
    {
        // Registering on enable and removing on disable keeps the window manager's opened list in
        // step with this window's visibility.
        WinMgr.GetInstance().AddOpenedWindowWithAction(base.gameObject, null);
    }

    private void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
    }
}
