/*
 * Builds the current-army panel as a grid of slots. Troops come first, then one combined mercenary
 * army slot, then one donated troops slot, then each spell in the inventory. Init supplies the
 * troop manager and must run first. Update polls the manager's dirty flag and rebuilds through
 * UpdateAllUI, which also refreshes the first active train or mercenary window. troopToRemove, set
 * by slots through KeepRemovePanelOpen and cleared on disable, reopens the matching slot's remove
 * bubble after a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisplayTroopsWinController : MonoBehaviour
{
    public GameObject grid;
    public GameObject slot;
    public UILabel currentArmyLabel;//top
    public UILabel currentArmyLabelBottom;//bottom

    private const int NUM_SLOTS = 15;

	private List<DisplayTroopsSlotController> m_slotControllers;
	private TroopMgr m_troopMgr;
	/// <summary>
	/// The troop or spell type whose remove bubble is reopened on rebuild, or NULL for none.
	/// </summary>
	private TagEnum troopToRemove;

    private void OnDisable()
    {
        troopToRemove = TagEnum.NULL;
    }

    public void Init(TroopMgr troopMgr)
	{
	    m_troopMgr = troopMgr;
	    NGUITools.SetActive(slot, false);
        troopToRemove = TagEnum.NULL;
        currentArmyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("troops_current_army_label");
        currentArmyLabelBottom.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("troops_current_army_label_bottom");
        m_slotControllers = new List<DisplayTroopsSlotController>();
	}

	/// <summary>
	/// Slots grow by exactly one at a time: an index equal to the count clones the template, and
	/// anything beyond that logs and returns null.
	/// </summary>
	private DisplayTroopsSlotController GetSlotController(int index)
	{
		if (index < m_slotControllers.Count)
		{
			return m_slotControllers[index];
		}
		else if (index == m_slotControllers.Count)
		{
			GameObject obj = NGUITools.AddChild(grid, slot);
			NGUITools.SetActive(obj, true);

			DisplayTroopsSlotController controller = obj.GetComponent<DisplayTroopsSlotController>();
			controller.Init();

			m_slotControllers.Add(controller);
			return controller;
		}
		else
		{
			DBG.Log("Skipped an index somehow", DBG.LogSeverity.SEVERE);
			return null;
		}
	}

	/// <summary>
	/// Reset runs first, so every reused slot starts with all flags false and no name. index counts
	/// the slots filled in order, and slots beyond it are destroyed at the end.
	/// </summary>
	public void UpdateUI()
	{
		Reset();

        m_troopMgr.GatherTroops();

        bool gotMerc = false;
		int index = 0;
		foreach (TroopModel troop in m_troopMgr.GetTroops())
		{
            DisplayTroopsSlotController controller;
            // Troops with a zero count get no slot. Every troop with a positive count whose config
            // type is mercenary is folded into a single mercenary army slot below.
            if (troop.numTroops > 0 && TroopConfig.GetType(troop.troopType) != TagEnum.mercenary)
			{
                controller = GetSlotController(index);
				index++;
                string tagName = Tag.GetStringFromTag(troop.troopType);
				// Name, type and level are set only when this position held a different troop; the
				// level is then set again unconditionally.
				if (controller.GetName() != tagName)
				{
                    // IsSpell is already false from Reset, so no spell sprite name is computed
                    // here.
                    controller.SetTagAndLabelName(tagName);
					controller.SetType(troop.troopType);
					controller.SetLevel(troop.level);
				}
				int count = troop.numTroops;
				controller.SetCount(count);
                controller.SetLevel(troop.level);
                controller.SetNation(troop.nation);
                controller.IsSpell = false;
                controller.ShowTroopFlag = false;
                controller.IsDonatedTroops = false;
                controller.IsMercenaryArmy = false;
				controller.UpdateUI();
				controller.UpdateSprite();
                if(this.troopToRemove == troop.troopType)
                {
                    controller.infoRemoveBubble.SetActive(true);
                }
			}
            else if (troop.numTroops > 0 && TroopConfig.GetType(troop.troopType) == TagEnum.mercenary)
            {
                gotMerc = true;
            }
		}
        if (gotMerc)
        {
            // The mercenary army slot always shows a count of 1, whatever the number of
            // mercenaries.
            DisplayTroopsSlotController controller = GetSlotController(index);
            controller.SetCount(1);
            controller.SetTagAndLabelName(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_merc_army"));
            controller.IsDonatedTroops = false;
            controller.IsMercenaryArmy = true;
            controller.IsSpell = false;
            controller.ShowTroopFlag = false;
            controller.SetType(TagEnum.mercenary_army);
            controller.UpdateUI();
            controller.UpdateSprite();
            index++;
        }
        
        // DONATED TROOPS from here
        if (Main.GetInstance().pm.HasDonatedTroops2())
        {
            DisplayTroopsSlotController controller = GetSlotController(index);
            controller.SetCount(1);
            controller.SetTagAndLabelName(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_donated"));
            controller.IsDonatedTroops = true;
            controller.IsMercenaryArmy = false;
            controller.IsSpell = false;
            controller.ShowTroopFlag = false;
            controller.SetType(TagEnum.donated_troops);
            controller.UpdateUI();
            controller.UpdateSprite();
            index++;
        }

		foreach (TagEnum spell in Main.GetInstance().pm.GetSpellInventory().Keys)
		{
			// The flags are set before SetTagAndLabelName because that call computes the spell
			// sprite name from IsSpell and ShowTroopFlag.
			DisplayTroopsSlotController controller = GetSlotController(index);
            controller.IsSpell = true;
            controller.ShowTroopFlag = Util.IsTroopSpell(spell) && Util.ShouldShowTroopFlagContainer(spell); // only certain troop summon spells show the banner
            controller.IsDonatedTroops = false;
			controller.IsMercenaryArmy = false;
			controller.SetCount(Main.GetInstance().pm.GetSpellCount(spell));
			controller.SetTagAndLabelName(Tag.GetStringFromTag(spell));
            controller.SetType(TagEnum.spell);
			controller.UpdateUI();
			controller.UpdateSprite();
			index++;
            if (this.troopToRemove == spell)
            {
                controller.infoRemoveBubble.SetActive(true);
            }
		}

		// Removes slots left from a longer previous build, last first; e.g. 8 slots with 6 filled
		// destroys the slots at positions 7 and 6.
		int stop = m_slotControllers.Count;
		for (int i = stop; i > index; i--)
		{
            NGUITools.Destroy(m_slotControllers[i - 1].gameObject);
			m_slotControllers.RemoveAt(i - 1);
		}
        this.GridReposition();
	}

    public void KeepRemovePanelOpen(TagEnum troopType)
    {
        this.troopToRemove = troopType;
    }

	public void Reset()
	{
		foreach (DisplayTroopsSlotController controller in m_slotControllers)
		{
            controller.SetTagAndLabelName(null);
			controller.SetCount(0);
			controller.IsSpell = false;
            controller.ShowTroopFlag = false;
            controller.IsDonatedTroops = false;
            controller.IsMercenaryArmy = false;
			controller.UpdateUI();
		}
	}

    /// <summary>
    /// Refreshes each slot's visibility before the grid lays them out.
    /// </summary>
    public void GridReposition()
    {
        foreach (DisplayTroopsSlotController controller in m_slotControllers)
        {
            controller.RepositionRefresh();
        }
        grid.GetComponent<UIGrid>().Reposition();
    }

	private void Update()
	{
        // The flag is cleared only after the rebuild finishes.
        if (this.m_troopMgr.isDirty)
		{
			this.UpdateAllUI();
			this.m_troopMgr.isDirty = false;
		}
	}

    /// <summary>
    /// Besides rebuilding this panel, updates only the first active window in the order train
    /// troops, mercenary, train spells.
    /// </summary>
    public void UpdateAllUI()
    {
        UpdateUI();
        if (WinMgr.GetInstance().IsTrainTroopsWinActive())
        {
            WinMgr.GetInstance().trainTroopsWin.UpdateCapacityLabel();
        }
        else if (WinMgr.GetInstance().IsMercWinActive())
        {
            WinMgr.GetInstance().mercWin.UpdateUI();
        }
        else if (WinMgr.GetInstance().IsTrainSpellsWinActive())
        {
            WinMgr.GetInstance().trainSpellsWin.UpdateCapacityLabel();
        }
    }

	/// <summary>
	/// Redraws the existing slots from their stored values without gathering troops again.
	/// </summary>
	public void UpdateAllTroopUI() {
		foreach (DisplayTroopsSlotController controller in this.m_slotControllers)
		{
			controller.UpdateUI();
		}
	}
}
