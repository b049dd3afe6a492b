/*
 * Supplies the alliance gate entity's behaviour to its EntityController: its color on entering the
 * simulation, its action icons, its level display state, a one-time guided flow on selection, and
 * its info bars for current and next-level capacities. The methods read the player model mostly
 * through ec.pm and take labels from the shared misc messages manager, so ec needs pm and display
 * set before they run. The icon and info-bar lists come from the caller and are only appended to.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceGateHelper
{
    /// <summary>
    /// Owning controller; its pm is the player model most checks below read, and its display is
    /// what UpdateDisplay switches.
    /// </summary>
    EntityController ec;

    public AllianceGateHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public void OnAddedToSimulation()
    {
        ec.SetEntityColor(Util.GetDefenderColor());
    }

    /// <summary>
    /// The alliance-manager icon is always appended; the donate icon follows only when the player
    /// is in an alliance and chat is connected on the global player model.
    /// </summary>
    public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
    {
        ActionIconData iconData = new ActionIconData();
        iconData.id = "action_alliance";
        iconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_alliance");
        iconData.icon = "alliance_action_icon";
        iconData.action = () => WinMgr.GetInstance().ShowAllianceManagerWin();
        actionIconDataList.Add(iconData);

        if (ec.pm.IsInAlliance() && Main.GetInstance().pm.cm.IsChatConnected())
        {
            ActionIconData iconData2 = new ActionIconData();
            iconData2.id = "action_donate";
            iconData2.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_donate");
            iconData2.icon = ec.pm.GetAllianceCrestSprite();
            iconData2.canDo = CanDonate;
            // Runs on tap, not when the list is built. With a clan id of -1 it shows the join
            // error; otherwise it tries a normal request, then the crown-based rush, and if
            // neither is allowed it reports that requests are full.
            iconData2.action = () => {
                if (ec.pm.GetClanId2() == -1)
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_error"));
                }
                else if (ec.pm.CanTroopRequest())
                {
                    WinMgr.GetInstance().SendTroopRequest();
                }
                else if (ec.pm.CanTroopRequestWithCrowns())
                {
                    WinMgr.GetInstance().RushTroopRequest();
                }
                else
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_request_troops_full"));
                }
            };
            // A positive remaining time is shown as a gem cost converted from that time; at zero
            // or below, cost and costType stay unset.
            double remainingTime = ec.pm.GetTroopRequestTimeRemaining();
            if (remainingTime > 0)
            {
                iconData2.cost = BuyoutCalculator.ConvertTimeToGems(remainingTime, false);
                iconData2.costType = TagEnum.GEMS;
            }
            actionIconDataList.Add(iconData2);
        }
    }

    /// <summary>
    /// Used as the donate icon's canDo. It is true only when the player is in an alliance and
    /// CanTroopRequestWithCrowns holds; CanTroopRequest is not consulted.
    /// </summary>
    public bool CanDonate()
    {
        bool ret = false;
        if (ec.pm.IsInAlliance() && ec.pm.CanTroopRequestWithCrowns())
        {
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Switches to the display state named after the level, e.g. level 3 gives "level_3"; a level
    /// with no such state leaves the display as it is.
    /// </summary>
    public void UpdateDisplay()
    {
        Display dis = ec.display;
        string s = "level_" + ec.GetLevel();
        if (dis.HasState(s))
        {
            dis.changeState(s, false);
        }
    }

    /// <summary>
    /// The guided flow runs once. It needs the initial first-use flow finished, the gate stat still
    /// below 1, and the map editor off. Incrementing that stat and saving the player model keeps it
    /// from running again.
    /// </summary>
    public void Select()
    {
        if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 &&
            ec.pm.GetTotalStat(TagEnum.STAT_FTUE_ALLIANCE_GATE) < 1 &&
            !GlobalVars.inMapEditorMode)
        {
            WinMgr.GetInstance().CloseUIs();
            // The rails route chosen depends on the login type.
            if (NPA.Toy.Instance.GetLoginType() == NPA.NPLoginType.FACEBOOK)
                RailsMgr.Instance.Go("alliance_gate");
            else
                RailsMgr.Instance.Go("alliance_gate_no_friends");
            ec.pm.SimAdd(TagEnum.STAT_FTUE_ALLIANCE_GATE, 1);
            Main.GetInstance().SavePlayerModel();
        }
    }

    /// <summary>
    /// Builds up to four bars in order: donate capacity, alliance perk bonus, nation bonus, and
    /// ruby storage.
    /// </summary>
    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        int extraDonationCap = ec.pm.GetExtraDonationCap();

        // Capacity includes the player's extra donation cap, e.g. a level amount of 20 plus an
        // extra 5 shows 25 in bonus color; the bar's max adds the same extra.
        int currentDonation = ec.GetCurrentLevelAmount(TagEnum.DONATE) + extraDonationCap;
        if (currentDonation > 0)
        {
            InfoBarData infoBarData = new InfoBarData();
            infoBarData.current = currentDonation;
            infoBarData.max = ec.GetMaxLevelAmount(TagEnum.DONATE) + ec.pm.GetExtraDonationCap();
            infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donate_capacity");
            if (extraDonationCap > 0)
            {
                infoBarData.title = UIMarkup.bonusColor + currentDonation.ToString() + UIMarkup.endMarkup;
            }
            else
            {
                infoBarData.title = currentDonation.ToString();
            }
            infoBarData.spriteId = "icon_action_donate_capacity";
            infoBarDataList.Add(infoBarData);
        }

        //alliance perk donate cap
        int allianceDonationCap = ec.pm.GetTotalStat(TagEnum.alliance_perk_donate_cap); if (allianceDonationCap > 0)
        {
            InfoBarData infoBarData2 = new InfoBarData();
            infoBarData2.current = allianceDonationCap;
            infoBarData2.max = allianceDonationCap;
            infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bonus");
            infoBarData2.title = UIMarkup.bonusColor + "+" + allianceDonationCap.ToString() + UIMarkup.endMarkup;
            infoBarData2.spriteId = "icon_action_donate_capacity";
            infoBarDataList.Add(infoBarData2);
        }

        //Add in extra slot for french players on personal alliance gate
        if (Main.GetInstance().pm.GetNation() == TagEnum.FRANCE)
        {
            int frenchBonusAmount = ec.pm.cm.GetFrenchExtraDonation();
            InfoBarData frenchBonusInfoBar = new InfoBarData();
            frenchBonusInfoBar.current = frenchBonusAmount;
            frenchBonusInfoBar.max = frenchBonusAmount;
            frenchBonusInfoBar.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_bonus_title");
            frenchBonusInfoBar.title = UIMarkup.bonusColor + "+" + frenchBonusAmount.ToString() + UIMarkup.endMarkup;
            frenchBonusInfoBar.spriteId = "icon_action_donate_capacity";
            infoBarDataList.Add(frenchBonusInfoBar);
        }

        //Add current Rubies
        if (GlobalVars.EnableAllianceCurrency && ec.pm.GetAge() >= 4)
        {
            int rubiesCap = ec.GetCurrentLevelAmount(TagEnum.RUBIES);
            if (rubiesCap > 0)
            {
                InfoBarData rubieInfoBarData = new InfoBarData();
                rubieInfoBarData.current = rubiesCap;
                rubieInfoBarData.max = ec.GetMaxLevelAmount(TagEnum.RUBIES);
                rubieInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_ruby_storage_capacity");
                int currentRubies = ec.pm.GetTotalStat(TagEnum.RUBIES);
                // A stored amount at or above the cap is drawn in yellow, e.g. 500 of 500; below
                // the cap it uses the plain color.
                if (currentRubies >= rubiesCap)
                {
                    rubieInfoBarData.title = UIMarkup.yellowColor + NumericFormatter.ToDelimitedString(currentRubies) + " / " + NumericFormatter.ToDelimitedString(rubiesCap) + UIMarkup.endMarkup;
                }
                else
                {
                    rubieInfoBarData.title = NumericFormatter.ToDelimitedString(currentRubies) + " / " + NumericFormatter.ToDelimitedString(rubiesCap);
                }
                rubieInfoBarData.spriteId = "icon_action_RUBIES";
                infoBarDataList.Add(rubieInfoBarData);
            }
        }
    }

    /// <summary>
    /// Next-level preview: each bar shows the current value as its title and the next-level amount
    /// in changedAmount. A resource is skipped when GetNextLevelAmount is not positive, and unlike
    /// the current-level ruby bar there is no age check.
    /// </summary>
    public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
    {
        int nextDonation = ec.GetNextLevelAmount(TagEnum.DONATE);
        if (nextDonation > 0)
        {
            int currentDonation = ec.GetCurrentLevelAmount(TagEnum.DONATE) + ec.pm.GetExtraDonationCap();
            InfoBarData infoBarData = new InfoBarData();
            infoBarData.current = currentDonation;
            infoBarData.max = ec.GetMaxLevelAmount(TagEnum.DONATE) + ec.pm.GetExtraDonationCap();
            infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donate_capacity");
            infoBarData.title = currentDonation.ToString();
            infoBarData.changedAmount = nextDonation.ToString();
            infoBarData.spriteId = "icon_action_donate_capacity";
            infoBarDataList.Add(infoBarData);
        }

        if (GlobalVars.EnableAllianceCurrency)
        {
            //add more ruby capacity if upgrade
            int howMuchMoreCapacityRubies = ec.GetNextLevelAmount(TagEnum.RUBIES);
            if (howMuchMoreCapacityRubies > 0)
            {
                int currentCapacity = ec.GetCurrentLevelAmount(TagEnum.RUBIES);
                InfoBarData rubieInfoBarData = new InfoBarData();
                rubieInfoBarData.current = currentCapacity;
                rubieInfoBarData.max = ec.GetMaxLevelAmount(TagEnum.RUBIES);
                rubieInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_ruby_storage_capacity");
                rubieInfoBarData.title = NumericFormatter.ToDelimitedString(currentCapacity);
                rubieInfoBarData.changedAmount = NumericFormatter.ToDelimitedString(howMuchMoreCapacityRubies);
                rubieInfoBarData.spriteId = "icon_action_RUBIES";
                infoBarDataList.Add(rubieInfoBarData);
            }
        }
    }

    public void DoDoubleTapAction()
    {
        WinMgr.GetInstance().ShowAllianceManagerWin();
    }
}
