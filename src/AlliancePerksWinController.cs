/*
 * Builds and updates the alliance perks window. Init must run before UpdateUI. It clones the
 * hidden perkSlot template once per configured perk into the grid, fills the static help text and
 * wires the close, info and back buttons. UpdateUI stores the clan and shows either XP progress
 * toward the next level or a max-level note. It then recolours each slot and scrolls so the newest
 * unlocked perk is in view. The info and back buttons swap between the perk grid and the info
 * panel, and back re-runs the scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AlliancePerksWinController : MonoBehaviour
{
    // Instance variables
    public UILabel titleLabel;
    public GameObject closeButton;
    public GameObject infoButton;
    public GameObject backButton;

    public UISprite flagSprite;
    public UILabel currentLevelLabel;
    public GameObject expContainer;
    public UILabel expLabel;
    public UIProgressBar expProgressBar;
    public UILabel maxLevelsLabel;
    public UIGrid perksGrid;
    public UIScrollView scrollView;
    public GameObject perkSlot;

    public GameObject infoWin;
    
    public UILabel allianceLevelTitleLabel;
    public UILabel allianceXPInfoLabel;
    public UILabel allianceLevelInfoLabel;
    
    public UILabel wwXPTitleLabel;
    public UILabel firstAttackInfoLabel;
    public UILabel fortyPercentInfoLabel;
    public UILabel sixtyPercentInfoLabel;
    public UILabel winWarInfoLabel;

    List<AlliancePerksWinSlotController> m_slotControllers;
	Clan2 m_clan;

    public void Init()
    {
        // The template is reparented to this window and hidden, so only its clones in the grid are
        // shown.
        Util.Parent(perkSlot, gameObject);
        NGUITools.SetActive(perkSlot, false);
        
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_perks_title");
        maxLevelsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_perks_max_level");
        allianceLevelTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_levels_title");
        allianceXPInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_xp");
        allianceLevelInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_level");
        wwXPTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_ww_title");
        // Four XP values from GlobalVars fill the format placeholders in the order given.
        firstAttackInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_first_attack"), GlobalVars.GetAllianceXPWarBaseDefeated(4), GlobalVars.GetAllianceXPWarBaseDefeated(GlobalVars.NUM_AGES), GlobalVars.GetAllianceXPWarBaseDefeated(4), GlobalVars.GetAllianceXPWarBaseDefeated(5));
        fortyPercentInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_forty_percent"), GlobalVars.alliance_xp_war_40pct_stars_bonus);
        sixtyPercentInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_sixty_percent"), GlobalVars.alliance_xp_war_60pct_stars_bonus);
        winWarInfoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_win_war"), GlobalVars.alliance_xp_war_win_bonus);
        
        m_slotControllers = new List<AlliancePerksWinSlotController>();

        int slotIndex = 0;
        foreach (AlliancePerkConfig perk in Main.gameConfig.alliancePerksConfig.perks) {
            GameObject newObj = NGUITools.AddChild(perksGrid.gameObject, perkSlot);
            // Clones are named by their index in the perks config: 0, 1, 2 and so on.
            newObj.name = slotIndex.ToString();
            AlliancePerksWinSlotController slotController = newObj.GetComponent<AlliancePerksWinSlotController>();
            slotController.Init(perk);
            m_slotControllers.Add(slotController);
            NGUITools.SetActive(newObj, true);
            
            perksGrid.repositionNow = true;
            perksGrid.Reposition();
            ++slotIndex;
        }
        
        UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
            // Close and info act only when RailsMgr allows alliance window actions; back is not
            // gated.
            if(RailsMgr.Instance.ShouldAllowAllianceWinAction()) {
                WinMgr.GetInstance().HideAlliancePerksWin();
            }
        };
        
        UIEventListener.Get(infoButton).onClick = delegate(GameObject go) {
            if(RailsMgr.Instance.ShouldAllowAllianceWinAction()) {
                backButton.SetActive(true);
                perksGrid.gameObject.SetActive(false);
                infoWin.SetActive(true);
                // The scroll view is reset so the info panel opens from its start position.
                scrollView.ResetPosition();
            }
        };
        
        UIEventListener.Get(backButton).onClick = delegate(GameObject go) {
            backButton.SetActive(false);
            perksGrid.gameObject.SetActive(true);
            infoWin.SetActive(false);
            AutoScroll();
        };
	}

    public void UpdateUI(Clan2 clan)
    {    
		m_clan = clan;
		
		// A null clan logs an error and closes the window before anything else is updated. m_clan
		// is still left as null.
		if (m_clan == null) {
            DBG.Log("Error setting alliance in AlliancePerksWinController.", DBG.LogSeverity.ERROR);
            WinMgr.GetInstance().HideAlliancePerksWin();
			
			return;
		}


        // Each update returns the window to the perk grid view, even if the info panel was open.
        backButton.SetActive(false);
        perksGrid.gameObject.SetActive(true);
        infoWin.SetActive(false);

        // update the flag
		string sprite = "alliance_crest_" + m_clan.crest.ToString();
		flagSprite.SetUISpriteNameUsingXmlId(sprite);
        
        currentLevelLabel.text = m_clan.level.ToString();
        
        if (m_clan.level < Main.gameConfig.allianceLevelsConfig.maxLevel)
        {
            expContainer.SetActive(true);
            maxLevelsLabel.gameObject.SetActive(false);
            AllianceLevel levelConfig = Main.gameConfig.allianceLevelsConfig.GetLevel(m_clan.level + 1);
            // nextLevelPercent is a 0–100 share of the next level's xpNeeded. For example, 25
            // percent of 2000 gives 500, shown as 500 / 2000 with a bar value of 0.25. The XP is
            // truncated to int for display.
            double xpAfterLevelUp = (m_clan.nextLevelPercent * levelConfig.xpNeeded) / 100.0;
            expLabel.text = NumericFormatter.ToDelimitedString((int)xpAfterLevelUp) + " / " + NumericFormatter.ToDelimitedString(levelConfig.xpNeeded) + "[axp]";
            expProgressBar.value = (float)m_clan.nextLevelPercent / 100.0f;
        }
        else {
            expContainer.SetActive(false);
            maxLevelsLabel.gameObject.SetActive(true);
        }
        
        foreach (AlliancePerksWinSlotController controller in m_slotControllers)
        {
            controller.UpdateUI(m_clan);
        }
        
        AutoScroll();
    }

    /// <summary>
    /// Scrolls to the row of the last slot, in list order, whose level the clan has reached. The
    /// result is clamped so the view stops where six rows still remain. Take ten slots at levels
    /// 1–10 and cellHeight 100. Clan level 3 matches up to index 2, giving 200. Clan level 9 gives
    /// 800, clamped to (10 - 6) * 100 = 400. It reads m_clan, so UpdateUI must have set it first.
    /// </summary>
    private void AutoScroll()
    {
        float autoScrollPosition = 0;
        float autoScrollLimit = (m_slotControllers.Count - 6) * perksGrid.cellHeight;

        // move the scroll view so next perk is visible
        foreach(AlliancePerksWinSlotController slotController in m_slotControllers) {
            if (slotController.GetComponent<AlliancePerksWinSlotController>().GetLevel() <= m_clan.level) {
                autoScrollPosition = (m_slotControllers.IndexOf(slotController) * perksGrid.cellHeight);
            }
        }

        // keep perks fill everything below
        if (autoScrollPosition > autoScrollLimit) {
            autoScrollPosition = autoScrollLimit;
        }

        // The move waits one frame and is preceded by a grid reposition and a scroll reset. The
        // offset is therefore measured from the start of a freshly laid-out list, not from the
        // current scroll.
        if(gameObject.activeSelf){ //Make sure our object is active or we can get a null ref!
            Util.WaitForNextFrame(() => {
                perksGrid.repositionNow = true;
                perksGrid.Reposition();
                scrollView.ResetPosition();
                scrollView.MoveRelative(new Vector3(0, autoScrollPosition, 0));
            });
        }
    }
}
