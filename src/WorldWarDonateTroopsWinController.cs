/*
 * Runs a world-war donation window with two tabs: one sends troops from the player's camps to a
 * territory, the other sends troop spells to the player's stronghold. Open builds one troop slot
 * for each type in GlobalVars.DonatableTroopsWW and collects the troop spells the player holds,
 * which the stronghold tab shows in rows of five through an infinite-scrolling grid that fills
 * rows as they activate. Each slot is lit or greyed by CanDonate or CanDonateTroopSpell, which
 * weigh the territory's capacity from its dot data against donations already made and the pending
 * counters kept in psm. A click sends a server request: the pending counters rise when it is sent
 * and fall in its callback, which on status 0 updates local state and the UI. Init must run once
 * before Open, because it creates the lists and looks up the managers that every later call uses.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component on the window root. OnEnable and OnDisable register and unregister it with WinMgr,
/// with Close as the window's close action.
/// </summary>
public class WorldWarDonateTroopsWinController : MonoBehaviour
{
    public UIGrid grid;
    public GameObject closeButton;
    public UILabel buttonLabel;
    public UILabel capacityLabel;
    /// <summary>
    /// Template slot, hidden in Init and cloned under grid once per donatable troop type on each
    /// Open.
    /// </summary>
    public GameObject slot;

    /// <summary>
    /// Template for a troop-spell slot; copies are added under strongholdRow only the first time
    /// InitInfScroller runs.
    /// </summary>
    public GameObject strongholdSlot;

    public GameObject troopsTab;
    public GameObject troopsTabActive;
    public UILabel troopsTabTitle;

    public GameObject strongholdTab;
    public GameObject strongholdTabActive;
    public UILabel strongholdTabTitle;
    public UILabel strongholdEmptyLabel;
    public UIGrid strongholdGrid;
    /// <summary>
    /// Row template handed to the infinite scroller; each activated row fills its children with
    /// spells from m_donatableTroopSpells.
    /// </summary>
    public GameObject strongholdRow;

    /// <summary>
    /// Spell types with a positive inventory count at Open. The child at position i of row r shows
    /// entry r * SLOTS_PER_ROW + i.
    /// </summary>
    private List<TagEnum> m_donatableTroopSpells;
    private InfiniteScrollingGridHelper strongholdInfScroller;
    private int bufferSize = 3; // how many scrolled off pages to generate UI for. Smaller is better for performance.
    /// <summary>
    /// Number of spells per scroller row, used both to map row children to list entries and to size
    /// the row count.
    /// </summary>
    private const int SLOTS_PER_ROW = 5;
    /// <summary>
    /// Set once the scroller and its row children exist, so later Opens only reset the row count.
    /// </summary>
    private bool m_infScrollerInit;

    private TroopMgr m_troopMgr;
    private WorldWarMgr m_worldWarMgr;
    private string m_territoryName;
    private string m_territoryID;
    /// <summary>
    /// Troop slots built by the current Open. Close destroys their objects and clears the list.
    /// </summary>
    private List<DonateTroopsSlotController> m_slots;
    private List<GameObject> m_troopSpellRows;

    /// <summary>
    /// Must run once before Open. It creates the lists and the scroller, localizes the tab titles
    /// and assigns the click handlers. Each handler is assigned with "=", so calling Init again
    /// replaces the handlers rather than adding to them.
    /// </summary>
    public void Init()
    {
        m_troopMgr = Main.GetInstance().troopMgr;
        m_worldWarMgr = Main.GetInstance().worldWarMgr;
        slot.SetActive(false);
        strongholdInfScroller = new InfiniteScrollingGridHelper();
        m_donatableTroopSpells = new List<TagEnum>();
        m_infScrollerInit = false;
        m_slots = new List<DonateTroopsSlotController>();
        m_troopSpellRows = new List<GameObject>();

        //Localize
        troopsTabTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_army_troop_tab");
        strongholdTabTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_stronghold_tab");
        strongholdEmptyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_swap_donate_stronghold_empty");

        UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
            Close();
        };

        // Clicking the tab that is already active does nothing. Otherwise the handler switches to
        // the troop grid and passes true to UpdateSlots so pop values are recomputed from the
        // current troop level and tech.
        UIEventListener.Get(troopsTab).onClick = delegate(GameObject go)
        {
            if (troopsTabActive.activeSelf)
            {
                return;
            }
            ResetTabs();
            troopsTabActive.SetActive(true);
            strongholdEmptyLabel.gameObject.SetActive(false);
            ActivateSlots(false);
            UpdateSlots(true);
            UpdateCapacityLabel(m_worldWarMgr.GetDot(m_territoryName));
        };

        // The checks run in this order: a stronghold building exists, then the territory accepts
        // at least one spell, then the tab is not already active. The first two show their error
        // even when the stronghold tab is already open.
        UIEventListener.Get(strongholdTab).onClick = delegate(GameObject go)
        {
            var strongholdExists = StrongholdCheck();
            if (!strongholdExists)
            {
                GlobalMessage.Add(UIMarkup.errorColor
                    + Main.GetInstance().miscMessagesMgr.GetWithLoc("troopspellrequest_no_stronghold")
                    + UIMarkup.endMarkup);
                return;
            }
            var dot = m_worldWarMgr.GetDot(m_territoryName);
            if(dot.totalDonatedTroopSpells < 1)
            {
                GlobalMessage.Add(UIMarkup.errorColor
                    + Main.GetInstance().miscMessagesMgr.GetWithLoc("troopspellrequest_no_stronghold_ally")
                    + UIMarkup.endMarkup);
                return;
            }
            if (strongholdTabActive.activeSelf)
            {
                return;
            }

            ResetTabs();
            strongholdTabActive.SetActive(true);
            // The empty label shows only when the player held no donatable spells at Open.
            strongholdEmptyLabel.gameObject.SetActive(m_donatableTroopSpells.Count < 1);
            ActivateSlots(true);
            UpdateTroopSpellSlots();
            UpdateCapacityLabel(dot);                  
        };
    }

    /// <summary>
    /// Rebuilds the window for one territory. m_slots is cleared without destroying its objects,
    /// which relies on Close having destroyed the earlier troop slots.
    /// </summary>
    public void Open(string territoryName)
    {
        gameObject.SetActive(true);
        m_slots.Clear();
        m_troopSpellRows.Clear();
        m_donatableTroopSpells.Clear();

        // Called before any slot is built, because UpdateSlot reads its counts and donate checks
        // from m_troopMgr.
        m_troopMgr.GatherTroops();
        m_territoryName = territoryName;
        // The ID keys the psm pending dictionaries, while the name is what GetDot takes.
        m_territoryID = m_worldWarMgr.GetTerritoryID(territoryName);

        List<TagEnum> donatableTroops = new List<TagEnum>();
        donatableTroops = GlobalVars.DonatableTroopsWW;
        var playerTroopSpells = Main.GetInstance().player.GetTroopSpellInventory();
        // Keeps only spells that Util.IsTroopSpellWWDonatable accepts and that have a count above
        // zero, in the order the inventory enumerates them.
        foreach (KeyValuePair<TagEnum, int> spell in playerTroopSpells)
        {
            if (Util.IsTroopSpellWWDonatable(spell.Key) && spell.Value > 0)
            {
                m_donatableTroopSpells.Add(spell.Key);
            }
        }

        foreach (TagEnum troopType in donatableTroops)
        {
            // A slot is made for every listed type, even one the player has none of; UpdateSlot
            // then greys that slot.
            GameObject newSlot = NGUITools.AddChild(grid.gameObject, slot);
            NGUITools.SetActive(newSlot, true);
            InitSlot(newSlot.GetComponent<DonateTroopsSlotController>(), troopType);           
        }

        // Runs after m_donatableTroopSpells is filled, because the number of scroller rows comes
        // from its count.
        InitInfScroller();

        grid.GetComponent<UIGrid>().repositionNow = true;
        buttonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("donate_troops_title");

        // Open always starts on the troops tab. The tab is set before UpdateCapacityLabel because
        // that method picks its text by troopsTabActive.
        ResetTabs();
        troopsTabActive.SetActive(true);
        UpdateCapacityLabel(m_worldWarMgr.GetDot(m_territoryName));
        strongholdEmptyLabel.gameObject.SetActive(false);
    }

    private void InitInfScroller()
    {
        // The scroller and its row children are built only once per controller, while Open
        // rebuilds the troop slots each time and sets the row count from the spells now held.
        if(!m_infScrollerInit)
        {
            m_infScrollerInit = true;
            // Adds bufferSize + 1 copies of strongholdSlot under the row template; with bufferSize
            // 3 that is four copies.
            for (int i = 0; i < bufferSize + 1; i++)
            {
                NGUITools.AddChild(strongholdRow, strongholdSlot);
            }
            // For an activated row index, child i shows spell index * 5 + i. For example, row 1,
            // child 2 maps to entry 7; with 7 spells held (entries 0 to 6) that child is hidden.
            strongholdInfScroller.OnCellActivated = (index, cellObj) =>
            {
                for (int i = 0; i < cellObj.transform.childCount; i++)
                {
                    var donateTroopsSlotController = cellObj.transform.GetChild(i).GetComponent<DonateTroopsSlotController>();
                    var spellIndex = index * SLOTS_PER_ROW + i;
                    if (spellIndex < m_donatableTroopSpells.Count)
                    {
                        donateTroopsSlotController.gameObject.SetActive(true);
                        var spellType = m_donatableTroopSpells[spellIndex];
                        InitTroopSpellSlot(donateTroopsSlotController, spellType);
                    }
                    else
                    {
                        donateTroopsSlotController.gameObject.SetActive(false);
                    }
                }
                // Repositions the row after children are toggled so that hidden children leave no
                // gaps.
                cellObj.GetComponent<UIGrid>().Reposition();
            };
            // Row count is Count / 5 + 1 in integer division: 0 spells give 1 row, 7 give 2, and
            // 10 give 3, where row 2 maps to entries 10 to 14 and so shows no children.
            strongholdInfScroller.Init(strongholdGrid.gameObject, strongholdRow, bufferSize, (m_donatableTroopSpells.Count / SLOTS_PER_ROW) + 1, "donatableTroopSpells");
        }
        // Runs on every call, since each Open may gather a different number of spells.
        strongholdInfScroller.SetNumTotalCells((m_donatableTroopSpells.Count / SLOTS_PER_ROW) + 1);
        // With no argument this shows the troop grid and hides the stronghold grid.
        ActivateSlots();
    }

    /// <summary>
    /// Points the open window at another territory without rebuilding slots. It forces the troops
    /// tab and recomputes pops; the spell list kept from Open stays as it is.
    /// </summary>
    public void UpdateTerritory(string territoryName)
    {
        m_territoryName = territoryName;
        m_territoryID = m_worldWarMgr.GetTerritoryID(territoryName);
        ResetTabs();
        troopsTabActive.SetActive(true);
        ActivateSlots(false);
        UpdateSlots(true);
        UpdateCapacityLabel(m_worldWarMgr.GetDot(m_territoryName));
    }

    /// <summary>
    /// Sets the slot's pop to popValue at the player's troop level, minus the tech pop bonus for
    /// heavytank, rangedsiege or commando. For example, pop 10 with a bonus of 2 gives 8. CanDonate
    /// compares that value with free room. The slot is then registered in m_slots and wired to
    /// OnSlotClick.
    /// </summary>
    private void InitSlot(DonateTroopsSlotController slot, TagEnum troopType)
    {
        int troopLevel = Main.GetInstance().pm.GetTroopLevel(troopType);
        slot.troopType = troopType;
        slot.troopPop = TroopConfig.GetLevelConfig(troopType, troopLevel).popValue;
        if (troopType == TagEnum.heavytank)
        {
            slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_HEAVY_TANK_POP_BONUS);
        }
        else if (troopType == TagEnum.rangedsiege)
        {
            slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_POP_BONUS);
        }
        else if (troopType == TagEnum.commando)
        {
            slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_COMMANDO_POP_BONUS);
        }
        string spriteName = Util.GetUnitSpriteName(troopType, troopLevel);
        slot.slotImage.SetUISpriteNameUsingXmlId(spriteName);                                                                    
        WinMgr.MakePixelPerfectTimesPercent(slot.slotImage, 1.0f);        
        UpdateSlot(slot);
        m_slots.Add(slot);
        UIEventListener.Get(slot.gameObject).onClick = delegate(GameObject go)
        {
            OnSlotClick(slot);
        };
    }

    /// <summary>
    /// Every troop spell counts as 1 toward the cap. Spells that summon a troop show the first
    /// summoned troop's sprite inside the flag container, at the level from summonedTroopLevels[0]
    /// evaluated with the shared coefficients. Other spells show their spell icon. Both are scaled
    /// to 0.8.
    /// </summary>
    private void InitTroopSpellSlot(DonateTroopsSlotController slot, TagEnum spellType)
    {
        slot.troopType = spellType;
        slot.troopPop = 1;
        if (Util.ShouldShowTroopFlagContainer(spellType))
        {
            slot.flagTroopContainer.SetActive(true);
            slot.slotImage.gameObject.SetActive(false);

            SpellEffectConfig config = SpellConfig.GetSummonTroopEffect(spellType);
            var level = config.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
            var nation = Tag.GetStringFromTag(config.summonedTroopNations[0]);
            var spriteName = Util.GetUnitSpriteName(config.summonedTroopKeys[0], level, nation);
            slot.troopSprite.SetUISpriteNameUsingXmlId(spriteName);
            WinMgr.MakePixelPerfectTimesPercent(slot.troopSprite, 0.8f);
        }
        else
        {
            slot.flagTroopContainer.SetActive(false);
            slot.slotImage.gameObject.SetActive(true);

            var spriteName = Util.GetSpellSpriteName(spellType, 1);
            slot.slotImage.SetUISpriteNameUsingXmlId(spriteName);
            WinMgr.MakePixelPerfectTimesPercent(slot.slotImage, 0.8f);
        }

        UpdateTroopSpellSlot(slot);
        // Row children are reused as the scroller moves, so this handler is reassigned on each
        // activation and reads slot.troopType when clicked. It re-checks with printErrors true
        // before opening the picker.
        UIEventListener.Get(slot.gameObject).onClick = delegate(GameObject go)
        {
            if (CanDonateTroopSpell(slot.troopType, true))
            {
                OnTroopSpellSlotClick(slot);
            }
        };
    }

    /// <summary>
    /// Destroys only the troop slots. The stronghold rows and the scroller persist and are reused
    /// by the next Open.
    /// </summary>
    public void Close()
    {
        foreach (DonateTroopsSlotController slot in m_slots)
        {
            NGUITools.Destroy(slot.gameObject);
        }
        m_slots.Clear();
        gameObject.SetActive(false);
    }

    public void ResetTabs()
    {
        troopsTabActive.SetActive(false);
        strongholdTabActive.SetActive(false);
    }

    /// <summary>
    /// Exactly one of the two grids is active after this call; the default false shows the troop
    /// grid.
    /// </summary>
    public void ActivateSlots(bool isDonatingTroopSpells = false)
    {
        if (isDonatingTroopSpells)
        {
            grid.gameObject.SetActive(false);
            strongholdGrid.gameObject.SetActive(true);
        }
        else
        {
            strongholdGrid.gameObject.SetActive(false);
            grid.gameObject.SetActive(true);
        }
    }

    //Used when opening or updating
    public void UpdateSlots(bool refreshPop = false)
    {
        foreach (DonateTroopsSlotController slot in m_slots)
        {
            UpdateSlot(slot, refreshPop);
        }
        grid.GetComponent<UIGrid>().repositionNow = true;
    }

    /// <summary>
    /// The count label shows the camp count without subtracting pending donations, while the tint
    /// comes from CanDonate without error messages.
    /// </summary>
    private void UpdateSlot(DonateTroopsSlotController slot, bool refreshPop = false)
    {
        slot.countLabel.text = "[x]" + m_troopMgr.GetTroopCount(slot.troopType).ToString();
        if (refreshPop)
        {
            int troopLevel = Main.GetInstance().pm.GetTroopLevel(slot.troopType);
            slot.troopPop = TroopConfig.GetLevelConfig(slot.troopType, troopLevel).popValue;
            if (slot.troopType == TagEnum.heavytank)
            {
                slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_HEAVY_TANK_POP_BONUS);
            }
            else if (slot.troopType == TagEnum.rangedsiege)
            {
                slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_POP_BONUS);
            }
            else if (slot.troopType == TagEnum.commando)
            {
                slot.troopPop -= Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_COMMANDO_POP_BONUS);
            }
        }

        bool canDonate = CanDonate(slot);

        if (canDonate)
        {
            slot.slotImage.color = new Color(1f, 1f, 1f);
            slot.slotBack.spriteName = "buildingBackground";
            slot.slotBack.color = new Color(1f, 0.37f, 0.8f, 1f);
        }
        else
        {
            slot.slotImage.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
            slot.slotBack.spriteName = "buildingBackgroundDEAD";
            slot.slotBack.color = new Color(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Allows a donation only when three things hold. The player has a troop of this type beyond
    /// those pending. The slot's pop fits in the territory's capacity minus donated and pending
    /// pop. This player's donations to the territory plus pending ones stay under
    /// GlobalVars.MAX_TROOP_DONATIONS.
    /// </summary>
    private bool CanDonate(DonateTroopsSlotController slot, bool printErrors = false)
    {
        WorldWarDotData dot = m_worldWarMgr.GetDot(m_territoryName);
        int numSentTroopPop = 0;
        int numSentMyTroops = 0;
        // Donated pop is numTroops minus numOffset summed over all models. Separately, each model
        // whose donorId is the player's id counts as one donation, whatever its pop.
        foreach (TroopModel model in dot.currentDonatedTroops)
        {
            numSentTroopPop += (model.numTroops - model.numOffset);
            if (model.donorId == Main.GetInstance().pm.id.id)
            {
                numSentMyTroops++;
            }
        }

        int numPendingDonationsOfType;
        if (!Main.GetInstance().psm.pendingTroopDonationsByType.TryGetValue(slot.troopType, out numPendingDonationsOfType))
        {
            numPendingDonationsOfType = 0;
        }

        int numPendingDonationsForTerritory;
        if (!Main.GetInstance().psm.pendingTroopDonationsByTerritory.TryGetValue(m_territoryID, out numPendingDonationsForTerritory))
        {
            numPendingDonationsForTerritory = 0;
        }

        int pendingTroopPopDonations;
        if (!Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop.TryGetValue(m_territoryID, out pendingTroopPopDonations))
        {
            pendingTroopPopDonations = 0;
        }

        // For example, with 3 troops in camps and 3 already pending, 3 - 3 = 0, so this is false.
        bool playerHasRoomForMoreTroops = (m_troopMgr.GetTroopCount(slot.troopType) - numPendingDonationsOfType) > 0;
        // For example, capacity 40, donated pop 30 and pending pop 5 leave 5; a slot with pop 6
        // fails.
        bool niceTroopsSpace = (slot.troopPop <= dot.totalDonatedTroops - numSentTroopPop - pendingTroopPopDonations);
        bool haventDonatedTooMuch = (numSentMyTroops + numPendingDonationsForTerritory) < GlobalVars.MAX_TROOP_DONATIONS;
        bool canDonate = playerHasRoomForMoreTroops && niceTroopsSpace && haventDonatedTooMuch;

        // Only the first failing condition is reported, checked in the same order as they are
        // computed.
        if (!canDonate && printErrors)
        {
            string name = TroopConfig.GetDisplayName(slot.troopType);
            if (!playerHasRoomForMoreTroops)
            {            
                GlobalMessage.Add(string.Format(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_dont_have_any"),
                    name
                ));
            }
            else if (!niceTroopsSpace)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_no_room"));
            }
            else // Too many troops already donated to this territory
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_max_donate"));
            }
        }
        return canDonate;
    }

    /// <summary>
    /// Re-checks with error messages, then builds a TroopModel at the player's donate level, not
    /// the troop level used for the slot's displayed pop. tech_stat is passed to the model whether
    /// or not it was subtracted.
    /// </summary>
    private void OnSlotClick(DonateTroopsSlotController slot)
    {
        var canDonate = CanDonate(slot, true);
        if (canDonate)
        {
            int pendingCount;
            WorldWarDotData dot = m_worldWarMgr.GetDot(m_territoryName);
            int donateLevel = Main.GetInstance().pm.GetDonateLevel(slot.troopType);
            TagEnum nation = Main.GetInstance().pm.GetNation();
            int troopPop = TroopConfig.GetLevelConfig(slot.troopType, donateLevel).popValue;
			int tech_stat = 0;
            if (slot.troopType == TagEnum.heavytank)
            {
                tech_stat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_HEAVY_TANK_POP_BONUS);
                //Can't reduce existing ones. They already reserve that spot.
                if (dot.GetTroopSpaceDeduction(slot.troopType) < 1)
                {
                    troopPop -= tech_stat;
                }                
            }
            else if (slot.troopType == TagEnum.rangedsiege)
            {
                tech_stat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_POP_BONUS);
                //Can't reduce existing ones. They already reserve that spot.
                if (dot.GetTroopSpaceDeduction(slot.troopType) < 1)
                {
                    troopPop -= tech_stat;
                }  
            }
            else if (slot.troopType == TagEnum.commando)
            {
                tech_stat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_COMMANDO_POP_BONUS);
                //Can't reduce existing ones. They already reserve that spot.
                if (dot.GetTroopSpaceDeduction(slot.troopType) < 1)
                {
                    troopPop -= tech_stat;
                }  
            }
            // The callback and the pending-pop counters below use tm.numTroops, not the local
            // troopPop.
            TroopModel tm = new TroopModel(slot.troopType, donateLevel, nation, troopPop, tech_stat);
            var warId = m_worldWarMgr.GetWarID();
            // Whatever the status, the callback first lowers the three pending counters, and only
            // for keys that are present.
            Main.GetInstance().GetServer().WorldWarDonateTroop(warId, m_territoryID, tm, delegate(int status) {
                if (Main.GetInstance().psm.pendingTroopDonationsByType.TryGetValue(tm.troopType, out pendingCount))
                {
                    Main.GetInstance().psm.pendingTroopDonationsByType[tm.troopType] = pendingCount - 1;
                }
                if (Main.GetInstance().psm.pendingTroopDonationsByTerritory.TryGetValue(m_territoryID, out pendingCount))
                {
                    Main.GetInstance().psm.pendingTroopDonationsByTerritory[m_territoryID] = pendingCount - 1;
                }
                if (Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop.TryGetValue(m_territoryID, out pendingCount))
                {
                    Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop[m_territoryID] = pendingCount - tm.numTroops;
                }

                if (status == 0)
                {
                    // Only the first troop camp holding at least one troop of this type gives one
                    // up. The quest stats and analytics run only when such a camp was found, but
                    // the dot, retrain army and save steps run either way.
                    bool foundCampWithTroops = false;
                    foreach (EntityController ec in Main.GetInstance().tagQuery.Get(TagEnum.troop_camp))
                    {
                        if (ec.GetTroopCount(tm.troopType) > 0)
                        {
                            ec.DoTroopDonation(tm.troopType);
                            Main.GetInstance().UpdateEntity(ec, null);
                            foundCampWithTroops = true;
                            break;
                        }
                    }
                    if (foundCampWithTroops)
                    {
                        QuestMgr.AddLifetimeStat(TagEnum.donate_troop, troopPop);
                        QuestMgr.AddLifetimeStat(TagEnum.event_donate_troop, troopPop);
                        if (Main.GetInstance().pm.Alliance != null)
                        {
                            Clan2 c = Main.GetInstance().pm.Alliance;
                            Analytics.GetEvent<AllianceUserEvent>().DonateWarTroops(c.clanId);
                        }
                    }           
                    dot.currentDonatedTroops.Add(tm);
                    Main.GetInstance().pm.AddToRetrainArmy(tm);
					// Refund uses the build cost at the training level. For siege troops it first
					// applies the percent discount; the refund percent then uses integer division.
					// For example, cost 1000 with a 20 discount gives 800, and a 10 refund gives
					// 80.
					if (Main.GetInstance().pm.GetTotalStat (TagEnum.alliance_perk_donation_refund) > 0) {
						// apply donation refund
						int trainLevel = Main.GetInstance().pm.GetTroopLevel (tm.troopType);
						TroopLevelConfig tlconfig = TroopConfig.GetLevelConfig (tm.troopType, trainLevel);
						TagEnum costType = tlconfig.buildCostType;
						int costAmount = tlconfig.buildCostAmount;
						if (TroopConfig.IsSiege (tm.troopType)) {
							costAmount = (int)(costAmount * ((100f - Main.GetInstance().pm.GetTotalStat (TagEnum.SIEGE_COST_DISCOUNT)) / 100f));
						}
						int refundAmount = (costAmount * Main.GetInstance().pm.GetTotalStat(TagEnum.alliance_perk_donation_refund)) / 100;
                        Main.GetInstance().pm.SimAdd(costType, refundAmount);
						GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("donation_refund"), NumericFormatter.ToDelimitedString(refundAmount),
                            UIMarkup.GetResourceTextIcon(costType)));
						Main.GetInstance().SavePlayerState();
					}
					Main.GetInstance().SavePlayerModel();
                    WinMgr.GetInstance().worldWarHud.UpdateRetrainButton();
                    WinMgr.GetInstance().worldWarWin.UpdateSwapWin();
                    WinMgr.GetInstance().worldWarWin.UpdateSlot(m_territoryName);
                    // Troops are gathered again before UpdateSlots so the counts reflect the camp
                    // that gave up a troop.
                    m_troopMgr.GatherTroops();
                    UpdateSlots();
                    UpdateCapacityLabel(dot);
                }
                else
                {
                    // On failure a message appears only at peaceful home; otherwise the failure
                    // passes silently. No local state changes besides the pending counters already
                    // lowered.
                    if (Main.GetInstance().IsAtPeacefulHome())
                    {
                        if (status == (int)GlobalVars.TroopRequestErrorType.WrongVersion)
                        {                  
                            int troopLevel = Main.GetInstance().pm.GetTroopLevel(tm.troopType);
                            GlobalMessage.Add(string.Format(
                                Main.GetInstance().miscMessagesMgr.GetWithLoc("trooprequest_version"),
                                TroopConfig.GetDisplayName(tm.troopType, tm.nation, troopLevel)));
                        }
                        else
                        {
                            int troopLevel = Main.GetInstance().pm.GetTroopLevel(tm.troopType);
                            GlobalMessage.Add(string.Format(
                                    Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_server_error"),
                                    TroopConfig.GetDisplayName(tm.troopType, tm.nation, troopLevel)));
                        }
                    }
                }
            });
          
            // Pending counters rise once the request is issued: +1 by type, +1 by territory, and
            // +tm.numTroops in pop. CanDonate reads all three, so a quick second click already
            // sees this donation's room taken.
            if (Main.GetInstance().psm.pendingTroopDonationsByType.TryGetValue(tm.troopType, out pendingCount))
            {
                Main.GetInstance().psm.pendingTroopDonationsByType[tm.troopType] = pendingCount + 1;
            }
            else
            {
                Main.GetInstance().psm.pendingTroopDonationsByType[tm.troopType] = 1;
            }

            if (Main.GetInstance().psm.pendingTroopDonationsByTerritory.TryGetValue(m_territoryID, out pendingCount))
            {
                Main.GetInstance().psm.pendingTroopDonationsByTerritory[m_territoryID] = pendingCount + 1;
            }
            else
            {
                Main.GetInstance().psm.pendingTroopDonationsByTerritory[m_territoryID] = 1;
            }

            if (Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop.TryGetValue(m_territoryID, out pendingCount))
            {
                Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop[m_territoryID] = pendingCount + tm.numTroops;
            }
            else
            {
                Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop[m_territoryID] = tm.numTroops;
            }
        }
    }

    /// <summary>
    /// Asks the scroller to update its rows with true, then flags every row in m_troopSpellRows for
    /// repositioning.
    /// </summary>
    public void UpdateTroopSpellSlots()
    {
        strongholdInfScroller.Update(true);

        foreach (GameObject row in m_troopSpellRows)
        {
            row.GetComponent<UIGrid>().repositionNow = true;
        }
    }

    /// <summary>
    /// Tints all three images (flag, troop sprite and spell icon) whichever is visible, so a reused
    /// slot never keeps an old tint on a hidden one.
    /// </summary>
    private void UpdateTroopSpellSlot(DonateTroopsSlotController troopSpellSlot)
    {
        UpdateTroopSpellCountLabel(troopSpellSlot);
        bool canDonate = CanDonateTroopSpell(troopSpellSlot.troopType);
        if (canDonate)
        {
            troopSpellSlot.flagTroopContainer.transform.Find("FlagSprite").GetComponent<UISprite>().color = new Color(1f, 1f, 1f);
            troopSpellSlot.troopSprite.color = new Color(1f, 1f, 1f);
            troopSpellSlot.slotImage.color = new UnityEngine.Color(1f, 1f, 1f);
            troopSpellSlot.slotBack.spriteName = "buildingBackground";
            troopSpellSlot.slotBack.color = new Color(1f, 0.37f, 0.8f, 1f);
        }
        else
        {
            troopSpellSlot.flagTroopContainer.transform.Find("FlagSprite").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
            troopSpellSlot.troopSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
            troopSpellSlot.slotImage.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
            troopSpellSlot.slotBack.spriteName = "buildingBackgroundDEAD";
            troopSpellSlot.slotBack.color = new Color(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Reads the player's inventory, which DoDonateTroopSpell has already lowered while a request
    /// is pending.
    /// </summary>
    private void UpdateTroopSpellCountLabel(DonateTroopsSlotController troopSpellSlot)
    {
        troopSpellSlot.countLabel.text =
            "[x]" + Main.GetInstance().player.GetInventoryCountByTroopSpellType(troopSpellSlot.troopType).ToString();
    }

    /// <summary>
    /// True when at least one entity tagged stronghold exists.
    /// </summary>
    private bool StrongholdCheck()
    {
        var entities = Main.GetInstance().tagQuery.Get(TagEnum.stronghold);
        return entities.Count > 0;
    }

    /// <summary>
    /// A missing stronghold returns false with no message, since the tab handler reports that case.
    /// Room is the total minus donated spells minus pending ones. For example, 6 - 4 - 2 = 0, so
    /// there is no room.
    /// </summary>
    public bool CanDonateTroopSpell(TagEnum troopType, bool printErrors = false)
    {
        var strongholdExists = StrongholdCheck();
        if(!strongholdExists)
        {
            return false;
        }

        WorldWarDotData dot = m_worldWarMgr.GetDot(m_territoryName);
        var numDonatedTroopSpells = dot.currentDonatedTroopSpells.Count;

        int numPendingDonationsForTerritory;
        if (!Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory.TryGetValue(m_territoryID, out numPendingDonationsForTerritory))
        {
            numPendingDonationsForTerritory = 0;
        }

        // check that the player has this lying around in their inventory
        bool playerHasSpell = Main.GetInstance().player.GetInventoryCountByTroopSpellType(troopType) > 0;
        bool roomForMoreSpells = (dot.totalDonatedTroopSpells - numDonatedTroopSpells - numPendingDonationsForTerritory) > 0;
        bool canDonate = playerHasSpell && roomForMoreSpells;

        if(!canDonate && printErrors)
        {
            if(!playerHasSpell)
            {
                GlobalMessage.Add(string.Format(
                        Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gifting_fail_wondercd"),
                        SpellConfig.Get(troopType).GetDisplayName()));
            }
            else if (!roomForMoreSpells)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_no_room_troopspells"));
            }
        }
        return canDonate;
    }

    /// <summary>
    /// Opens the picker with the clicked type and the full spell list. The callback receives the
    /// type chosen there, which may differ from the clicked slot, and re-checks it without
    /// messages.
    /// </summary>
    private void OnTroopSpellSlotClick(DonateTroopsSlotController troopSpellSlot)
    {
        WinMgr.GetInstance().ShowArmyMarkerDonateWin(troopSpellSlot.troopType, m_donatableTroopSpells,
        delegate(TagEnum troopType)
        {
            var canDonateTroopSpell = CanDonateTroopSpell(troopType);
            if (canDonateTroopSpell)
            {
                int pendingCount;

                // The spell is taken from the inventory before the request is sent, and it is
                // given back on any failure.
                Main.GetInstance().player.DoDonateTroopSpell(troopType);

                var warId = m_worldWarMgr.GetWarID();
                // Each request donates a single spell.
                SpellBucket sb = new SpellBucket(troopType, 1);
                Main.GetInstance().GetServer().WorldWarDonateTroopSpell(warId, m_territoryID, sb, delegate(int status)
                    {
                        // Runs whatever the status, so the pending count always matches the
                        // requests still waiting.
                        if (Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory.TryGetValue(m_territoryID, out pendingCount))
                        {
                            Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory[m_territoryID] = pendingCount - 1;
                        }

                        WorldWarDotData dot = m_worldWarMgr.GetDot(m_territoryName);
                        if (status == 0)
                        {
                            // On success the dot records the bucket and the stronghold entity, if
                            // one is found, registers the spell.
                            dot.currentDonatedTroopSpells.Add(sb);
                            var s = Main.GetInstance().tagQuery.GetOne(TagEnum.stronghold);
                            if(s != null)
                            {
                                s.DoTroopSpellDonation(sb.spellType);
                            }
                            QuestMgr.AddLifetimeStat(TagEnum.donate_troop_spell, 1);
                            if (Main.GetInstance().pm.Alliance != null)
                            {
                                Clan2 c = Main.GetInstance().pm.Alliance;
                                Analytics.GetEvent<AllianceUserEvent>().DonateWarTroopSpell(c.clanId);
                            }                            
                            Main.GetInstance().SavePlayerModel();
                            WinMgr.GetInstance().worldWarWin.UpdateSwapWin();
                            WinMgr.GetInstance().worldWarWin.UpdateSlot(m_territoryName);
                            UpdateCapacityLabel(dot);
                        }
                        else
                        {
                            if (Main.GetInstance().IsAtPeacefulHome())
                            {
                                if (status == (int)GlobalVars.TroopRequestErrorType.WrongVersion)
                                {
                                    GlobalMessage.Add(string.Format(
                                        Main.GetInstance().miscMessagesMgr.GetWithLoc("troopspellrequest_version"),
                                        SpellConfig.Get(sb.spellType).GetDisplayName()));
                                }
                                else if (status == (int)GlobalVars.TroopRequestErrorType.NotEnoughRoom)
                                {
                                    GlobalMessage.Add(string.Format(
                                        Main.GetInstance().miscMessagesMgr.GetWithLoc("troopspellrequest_war_layout"),
                                        SpellConfig.Get(sb.spellType).GetDisplayName()));
                                }
                                else
                                {
                                    string statusMsg =
                                        string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("status_code_prefix"), status.ToString());
                                    GlobalMessage.Add(string.Format(
                                         Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_troopspells_error"),
                                         SpellConfig.Get(sb.spellType).GetDisplayName()) + statusMsg);

                                }
                            }
                            // Gives the spell back to the inventory after any failure message,
                            // keeping the count from the earlier deduction correct.
                            Main.GetInstance().player.UndoDonateTroopSpell(sb.spellType);
                        }

                        // Refreshes in both branches so the counts and tints show either the
                        // donation or the returned spell.
                        UpdateTroopSpellSlots();
                    });
                // The pending count is part of roomForMoreSpells, so it is raised right after
                // sending to keep the cap during the wait.
                if (Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory.TryGetValue(m_territoryID, out pendingCount))
                {
                    Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory[m_territoryID] = pendingCount + 1;
                }
                else
                {
                    Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory[m_territoryID] = 1;
                }

                // Refreshes right away so the lowered count and any new grey tint show before the
                // server replies.
                UpdateTroopSpellSlots();
            }
        });
    }

    /// <summary>
    /// Text depends on which tab is active, so callers set the tab first. Troops show donated pop
    /// against totalDonatedTroops; spells show the donated count against totalDonatedTroopSpells.
    /// Pending donations are not included.
    /// </summary>
    public void UpdateCapacityLabel(WorldWarDotData dot)
    {
        if (troopsTabActive.activeSelf)
        {
            int numSentTroopPop = 0;
            foreach (TroopModel model in dot.currentDonatedTroops)
            {
                numSentTroopPop += (model.numTroops - model.numOffset);
            }
            capacityLabel.text = string.Format(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_swap_donation_cap"), numSentTroopPop.ToString(), dot.totalDonatedTroops.ToString());
        }
        else
        {
            var numDonatedTroopSpells = dot.currentDonatedTroopSpells.Count;
            capacityLabel.text = string.Format(
                Main.GetInstance().miscMessagesMgr.GetWithLoc("stronghold_donation_cap"), numDonatedTroopSpells.ToString(), dot.totalDonatedTroopSpells.ToString());
        }
    }

    /// <summary>
    /// Registers the window with WinMgr, with Close as the action the manager can run to shut it.
    /// </summary>
    void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, new System.Action(Close));
    }

    /// <summary>
    /// Removes the window from WinMgr's list of opened windows when it is hidden.
    /// </summary>
    void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }
}
