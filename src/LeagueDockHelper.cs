/*
 * Drives the league dock's selection behaviour. While the dock is selected during a league, Update
 * refreshes a cooldown progress bar from the league manager's boat spawn timers. Select either
 * shows that bar or passes the tap to the entity tagged leagueBoat. Both return early while the
 * dock is on an expedition or upgrading, or while an expedition boat exists. The overlay is
 * fetched only in InitOnceOnCreateNew, so that must run before Update, Select or Unselect.
 * FillActionIconDataList builds the league action button with its icon, click action and
 * countdown.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

//
// custom class to handle all league dock behavior
//
public class LeagueDockHelper
{
    private EntityController ec;

    /// <summary>
    /// Assigned only by InitOnceOnCreateNew; Update, Select and Unselect use it with no null check.
    /// </summary>
    Overlay m_overlay;

    public LeagueDockHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public void Update()
    {
        if (ec.IsOnExpedition() || ec.IsUpgrading() || Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat) != null) {
            return;
        }

        if (LeagueMgr.instance.IsInLeague() && ec.IsSelected())
        {
            // league boats
            double timeSinceCollectible = LeagueMgr.instance.GetLeagueBoatSpawnTimeInSeconds() - LeagueMgr.instance.RemainingBoatSpawnTime();
            if (timeSinceCollectible > 0)
            {
                m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(timeSinceCollectible));
                m_overlay.UpdateProgressBarSlider((float)(timeSinceCollectible / GlobalVars.LeagueBoatSpawnTime));
            }
            else
            {
                // A zero or negative elapsed value hides the cooldown bar instead of updating it.
                m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
            }
        }
    }
    
    // Update the building's state of how it viewed by the player.
    public void UpdateDisplay()
    {
    }

    public void OnAddedToSimulation()
    {
        UpdateDisplay();
    }

    // Called only the first time when this entity controller is created.
    public void InitOnceOnCreateNew()
    {
        m_overlay = ec.GetOverlayComponent();
    }

    public void Select()
    {
        AudioMgr.Play(TagEnum.ui_click);

        if (ec.IsOnExpedition() || ec.IsUpgrading() || Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat) != null) {
            return;
        }

        if (LeagueMgr.instance.IsInLeague())
        {
            //league boats
            double timeSinceCollectible = GlobalVars.LeagueBoatSpawnTime - LeagueMgr.instance.RemainingBoatSpawnTime();
            if (timeSinceCollectible > 0)
            {
                m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
            }
            else
            {
                EntityController fancyCrate = Main.GetInstance().tagQuery.GetOne(TagEnum.leagueBoat);
                if (fancyCrate != null)
                {
                    fancyCrate.DoHarvest();
                }
            }
        }
    }

    public void Unselect()
    {
        m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
    }

    public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
    {
        ActionIconData actionIconData = new ActionIconData();
        actionIconData.id = "league";
        actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_league");
        
        StringBuilder sb = new StringBuilder();
        string m_league_chest_action_icon = string.Empty;
        if (LeagueMgr.instance.IsInLeague())
        {
            Util.ClearStringBuilder(ref sb);
            
            int leagueId = Main.GetInstance().pm.GetLeague().id;
            int leagueDivision = Main.GetInstance().pm.GetLeague().division;
            
            // Builds the icon key League_<id>_<division>, so league 2 division 1 gives League_2_1,
            // the same form the boat uses for its guitar pick icon.
            sb.Append("League_");
            sb.Append(leagueId.ToString());
            sb.Append("_");
            sb.Append(leagueDivision.ToString());
            
            m_league_chest_action_icon = sb.ToString();
        }
        else
        {
            m_league_chest_action_icon = "League_Empty";
        }
        
        actionIconData.icon = m_league_chest_action_icon;
        actionIconData.action = delegate {
            // While rails are enabled, the button does nothing unless the current rails step is
            // the leaderboard one.
            if (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.IsLeaderboardStep()) {
                if (LeagueMgr.instance.IsInLeague()) {
                    WinMgr.GetInstance().ShowLeaderboard();
                    LeagueMgr.instance.ClearLeagueChange();
                } else {
                    WinMgr.GetInstance().ShowLeagueBonusWin();
                }
            }
        };
        
        double timeSinceCollectible = LeagueMgr.instance.GetLeagueBoatSpawnTimeInSeconds() - LeagueMgr.instance.RemainingBoatSpawnTime();
        // time is assigned only when elapsed is positive; otherwise it keeps its default value.
        if (timeSinceCollectible > 0)
        {
            actionIconData.time = timeSinceCollectible;
        }
        
        actionIconDataList.Add(actionIconData);
    }
}
