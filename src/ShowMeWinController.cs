/*
 * Shows a tabbed popup that lists discounts, advisor recommendations or running timers that can be
 * sped up, all through one shared infinite scrolling grid. Init wires the buttons and creates the
 * scroller, Show picks the starting tab, and each tab method clears the window through
 * ResetWindow, fills its own list, sets the grid's cell callback and then calls the scroller's
 * Init with that list's count. A flag set on first build, together with each tab's active marker,
 * stops a tab from being rebuilt while it is already shown; OnDisable clears the flag so the next
 * opening always rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ShowMeWinController : MonoBehaviour
{
    public UILabel titleLabel;
    public GameObject closeButton;
	public UILabel noSlotsLabel;
    public GameObject scrollBar;

    public GameObject buildingSlot;

    public GameObject scrollView;

    //TABS
    public GameObject discountTab;
    public UILabel discountTabLabel;
    public GameObject discountTabActive; //used to enable/disbale button states
    public GameObject discountTabNotif;
    public UILabel discountTabNotifLabel;

    public GameObject advisorTab;
    public UILabel advisorTabLabel;
    public GameObject advisorTabActive; //used to enable/disbale button states
    public GameObject advisorTabNotif;
    public UILabel advisorTabNotifLabel;

    public GameObject speedUpTab;
    public UILabel speedUpLabel;
    public GameObject speedUpActive; //used to enable/disbale button states
    public GameObject speedUpNotif;
    public UILabel speedUpNotifLabel;

    /// <summary>
    /// Created once in Init and shared by all three tabs; each tab replaces OnCellActivated and
    /// calls Init again with its own item count.
    /// </summary>
    InfiniteScrollingGridHelper m_infScroller;
    List<AdvisorElement> m_advisorItems;
    List<ShowMeItem> m_discountItems;
    List<SpeedableTarget> m_speedableItems;
    /// <summary>
    /// Set once a tab has been built; if the clicked tab's active marker is also on, that tab's
    /// method returns early. OnDisable resets it.
    /// </summary>
    bool m_hasBeenOpened;

    /// <summary>
    /// Stored on each Show; when it is non-empty, closing the window chains into the promo window
    /// with this hash.
    /// </summary>
    string m_promoHash;
    /// <summary>
    /// Applied to the speed-up tab button when an archive is active; inactiveTabColor greys it out
    /// when there is none.
    /// </summary>
    readonly Color activeTabColor = new Color(1, 1, 1, 1);
    readonly Color inactiveTabColor = new Color(0.5f, 0.5f, 0.5f, 1);

    /// <summary>
    /// Must run before Show or any tab method, because m_infScroller is only created here and
    /// ResetWindow calls it.
    /// </summary>
    public void Init()
    {
		// Records the close analytics event and hides this window before any promo window is
		// opened.
		UIEventListener.Get(this.closeButton).onClick = (GameObject go) => {
			Analytics.GetEvent<PopupEvent>(this.gameObject).Close();
            WinMgr.GetInstance().HideShowMeWin();

            // Try to open the promo win after this window is closed.
            if (!string.IsNullOrEmpty(m_promoHash))
            {
                WinMgr.GetInstance().ShowPromoWin(false, -1, false, null, false, null, false, false, null, m_promoHash, true);
            }
		};

		noSlotsLabel.gameObject.SetActive(false);

        discountTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("misc_info_win_tab_discounts");
        advisorTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("misc_info_win_tab_advisor");
        speedUpLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("misc_info_win_tab_speed_ups");

        // Tab clicks skip rebuilding when that tab is already built; the speed-up tab passes
        // forceUpdate false so it keeps this check.
        UIEventListener.Get(this.discountTab).onClick = (GameObject go) =>{
            DBG.AddEventHistory("discounts_tab_pressed");
            UpdateDiscount(true);
        };

        UIEventListener.Get(this.advisorTab).onClick = (GameObject go) => {
            DBG.AddEventHistory("advisor_tab_pressed");
            UpdateAdvisor(true);
        };

        UIEventListener.Get(this.speedUpTab).onClick = (GameObject go) => {   
            DBG.AddEventHistory("speed_ups_tab_pressed");
            UpdateSpeedUp(true, false);       
        };

        m_infScroller = new InfiniteScrollingGridHelper();
        m_hasBeenOpened = false;
    }

    /// <summary>
    /// Chooses the tab by priority: advisor, then discounts, then speed-ups. For example, if
    /// fromAdvisor and fromShowMe are both true, the advisor tab opens. The speed-up fallback
    /// forces a rebuild even if that tab is already shown.
    /// </summary>
    public void Show(bool fromAdvisor, bool fromShowMe, bool fromSpeedUp, string promoHash)
    {
        m_promoHash = promoHash;
        UpdateSpeedUpTab();

        if (fromAdvisor)
        {
            UpdateAdvisor(true);
        }
        else if (fromShowMe)
        {
			UpdateDiscount(true);        
        }
        else
        {
            UpdateSpeedUp(true, true);
        }
    }

    void OnEnable()
    {
        // Registers with WinMgr and passes HideShowMeWin as the close action; OnDisable removes
        // this registration.
        WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, WinMgr.GetInstance().HideShowMeWin);
    }

    void OnDisable()
    {
        // Clearing the flag makes the next opening rebuild its tab, even though the tab's active
        // marker may still be on.
        m_hasBeenOpened = false;
        WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
    }
 

    /// <summary>
    /// The colour change is deferred through Util.WaitForUI. The tab stays clickable without an
    /// archive; UpdateSpeedUp then posts a message instead of building.
    /// </summary>
    void UpdateSpeedUpTab()
    {
        UIButton button = speedUpTab.GetComponent<UIButton>();

        Util.WaitForUI(() => {
            if (Util.HasActiveArchive())
            {
                button.defaultColor = activeTabColor;
                button.hover = activeTabColor;
                button.pressed = activeTabColor;
                speedUpLabel.color = new Color(0.35f, 0.26f, 0.19f, 1f);
            }
            else
            {
                button.defaultColor = inactiveTabColor;
                button.hover = inactiveTabColor;
                button.pressed = inactiveTabColor;
                speedUpLabel.color = new Color(0.18f, 0.14f, 0.11f, 1f);
            }
        });
    }

    /// <summary>
    /// Refreshes the speed-up tab colour and the grid's cells without rebuilding any item list.
    /// </summary>
    public void UpdateUI(bool resetToOrigin = false)
    {
        UpdateSpeedUpTab();

        m_infScroller.Update(resetToOrigin);
    }

    /// <summary>
    /// Common reset for every tab. It shows the empty-list label so callers only hide it when they
    /// find items, clears the grid, leaves all tab markers off so the caller can turn on its own,
    /// and hides the slot template.
    /// </summary>
    void ResetWindow(string title, string noSlots)
    {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(title);
        noSlotsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(noSlots);
        noSlotsLabel.gameObject.SetActive(true);

        m_infScroller.Reset(false);

        discountTabActive.SetActive(true);
        advisorTabActive.SetActive(false);
        discountTabActive.SetActive(false);
        speedUpActive.SetActive(false);
        NGUITools.SetActive(buildingSlot, false);
    }

    public void UpdateDiscount(bool resetToOrigin)
    {
        // Skips the rebuild when the discount tab has already been built during this opening.
        if (m_hasBeenOpened && discountTabActive.activeSelf)
            return;

        m_hasBeenOpened = true;
        ResetWindow("show_me_discount_title", "misc_info_win_none_discounts");
        discountTabActive.SetActive(true);     
        scrollBar.SetActive(false);

        // With no event configs, the window keeps the "none" label that ResetWindow showed.
        if (Main.gameConfig.configEventConfigs.Count <= 0)
            return;

		// The validTargets list is read right after SetAllTargets fills it.
		ConfigEventConfig.SetAllTargets();
        m_discountItems = ConfigEventConfig.validTargets;

        if (m_discountItems.Count <= 0)
            return;

        noSlotsLabel.gameObject.SetActive(false);
        // The scroll bar appears only for more than three items: three items show no bar, four do.
        scrollBar.SetActive(m_discountItems.Count > 3);

        // The grid activates cells by index; a cell whose index is past the list, or whose entry
        // is null, is hidden rather than filled.
        m_infScroller.OnCellActivated = (int index, GameObject cellObj) => {
            if (index < m_discountItems.Count)
            {
                if(m_discountItems[index] != null)
                {
                    var controller = cellObj.GetComponent<ShowMeSlotController>();
                    controller.InitShowMe(m_discountItems[index]);
                }
                else
                {
                    NGUITools.SetActive(cellObj, false);
                }             
            }
            else
            {
                NGUITools.SetActive(cellObj, false);
            }
        };

        m_infScroller.Init(scrollView, buildingSlot, 5, m_discountItems.Count, "showme");
    }

    public void UpdateAdvisor(bool resetToOrigin)
    {
        if (m_hasBeenOpened && advisorTabActive.activeSelf)
            return;

        m_hasBeenOpened = true;
        ResetWindow("advisor_recommended_upgrades", "misc_info_win_none_advisor");
        advisorTabActive.SetActive(true);
        scrollBar.SetActive(false);

        // When the advisor is disabled, the tab stays on its "none" label.
        if (GlobalVars.AdvisorEnabled == false)
            return;

        // The model is initialised on first use and refreshed on later opens, so the list matches
        // the current game state.
        if (!Main.GetInstance().advisorModel.DidInitialize)
        {
            Main.GetInstance().advisorModel.Init();
        }
        else
        {
            Main.GetInstance().advisorModel.Update();
        }

        m_advisorItems = Main.GetInstance().advisorModel.GetElementsToBeShown();

        if (m_advisorItems.Count <= 0)
            return;

        noSlotsLabel.gameObject.SetActive(false);
        scrollBar.SetActive(m_advisorItems.Count > 3);

        m_infScroller.OnCellActivated = (int index, GameObject cellObj) => {
            if (index < m_advisorItems.Count)
            {
                if (m_advisorItems[index] != null)
                {
                    var controller = cellObj.GetComponent<ShowMeSlotController>();
                    controller.InitAdvisor(m_advisorItems[index]);
                }
                else
                {
                    NGUITools.SetActive(cellObj, false);
                }
            }
            else
            {
                NGUITools.SetActive(cellObj, false);
            }
        };

        m_infScroller.Init(scrollView, buildingSlot, 5, m_advisorItems.Count, "advisor");
    }

    /// <summary>
    /// Rebuilds the speed-up list from the top, as the other callers do when a timer ends.
    /// </summary>
    public void UpdateSpeedUp()
    {
        UpdateSpeedUp(true, true);
    }

    /// <summary>
    /// The archive check comes before the guard and the reset, so without an archive the current
    /// tab's content stays and only a global message appears. forceUpdate lets callers rebuild even
    /// when this tab is already shown.
    /// </summary>
    public void UpdateSpeedUp(bool resetToOrigin, bool forceUpdate = false)
    {
        if (!Util.HasActiveArchive())
        {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_no_archive"));
            return;
        }

        if (!forceUpdate && m_hasBeenOpened && speedUpActive.activeSelf)
            return;

        m_hasBeenOpened = true;
        ResetWindow("misc_info_win_speed_ups_title", "misc_info_win_none_speed_ups");
        speedUpActive.SetActive(true);
        scrollBar.SetActive(false);

        // Items are gathered in this order, which is also their display order: upgrading entities,
        // expeditions, library techs, armory research, university mastery and museum artifacts.
        m_speedableItems = new List<SpeedableTarget>();
        List<EntityController> outUpgradingEntities = Util.GetUpgradingEntities();

        foreach (EntityController ec in outUpgradingEntities)
        {
            // Entities whose job has no time left are left out.
            if(ec.GetJobTimeLeft() > 0)
            {
                SpeedableTarget speedableTarget = new SpeedableTarget();
                speedableTarget.ec = ec;
                speedableTarget.Init();
                m_speedableItems.Add(speedableTarget);
            }            
        }

        var expeditions = Main.GetInstance().pm.sm.GetCurrentExpeditions();

        foreach (var expedition in expeditions)
        {
            // Only expeditions in the "ACTIVE" state with remaining time above zero are listed.
            if (expedition.state == "ACTIVE" && Main.GetInstance().pm.sm.GetExpeditionRemainingTime(expedition) > 0)
            {
                SpeedableTarget speedableTarget = new SpeedableTarget();
                speedableTarget.expedition = expedition.id;
                speedableTarget.Init();
                m_speedableItems.Add(speedableTarget);
            }
        }

        // libraries
        var library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);

        if (library != null)
        {
            var libraryTechs = library.GetResearchingLibraryTechs();
            // Library techs, armory research and artifacts are added without a time-left check.
            foreach (LibraryTech libraryTech in libraryTechs)
            {
                SpeedableTarget speedableTarget = new SpeedableTarget();
                speedableTarget.tech = libraryTech;
                speedableTarget.Init();
                m_speedableItems.Add(speedableTarget);
            }
        }

        // armories
        var armory = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
        if (armory != null)
        {
            var armories = armory.GetResearchingArmoryTags();
            foreach (TagEnum tag in armories)
            {
                SpeedableTarget speedableTarget = new SpeedableTarget();
                speedableTarget.research = tag;
                speedableTarget.Init();
                m_speedableItems.Add(speedableTarget);
            }
        }

        //Universities
        var university = Main.GetInstance().tagQuery.GetOne(TagEnum.university);

        if (university != null)
        {
            var skills = university.GetCurrentSkillsBeingResearched();
            foreach (int skill in skills)
            {
                // Each skill id is resolved to its config, and only skills with research time left
                // are added.
                var config = MasterySkillConfig.Get(skill);
                if (university.GetMasteryResearchTimeLeft(config) > 0)
                {
                    SpeedableTarget speedableTarget = new SpeedableTarget();
                    speedableTarget.mastery = config;
                    speedableTarget.Init();
                    m_speedableItems.Add(speedableTarget);
                }
            }
        }

        // Museum
        var museum = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);

        if (museum != null)
        {
            // Artifacts come from the server-side model but are gathered only when a museum
            // exists.
            var artifacts = Main.GetInstance().pm.sm.GetUpgradingArtifacts();
            foreach (var artifact in artifacts)
            {
                SpeedableTarget speedableTarget = new SpeedableTarget();
                speedableTarget.artifact = artifact;
                speedableTarget.Init();
                m_speedableItems.Add(speedableTarget);
            }
        }

        // If no source yielded an item, the "none" label stays visible.
        if (m_speedableItems.Count <= 0)
            return;

        noSlotsLabel.gameObject.SetActive(false);
        scrollBar.SetActive(m_speedableItems.Count > 3);

        // Same cell rule as the other tabs: indices past the list and null entries hide the cell.
        m_infScroller.OnCellActivated = (int index, GameObject cellObj) => {
            if (index < m_speedableItems.Count)
            {
                if(m_speedableItems[index]!= null)
                {
                    var controller = cellObj.GetComponent<ShowMeSlotController>();
                    controller.InitSpeedUp(m_speedableItems[index]);
                }
                else
                {
                    NGUITools.SetActive(cellObj, false);
                }
            }
            else
            {
                NGUITools.SetActive(cellObj, false);
            }
        };

        m_infScroller.Init(scrollView, buildingSlot, 5, m_speedableItems.Count, "speedup");
    }
}
