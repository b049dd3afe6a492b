/*
 * Shows a grid of blessing entities for a building. UpdateUI first blanks the existing slots. It
 * then gathers entities into a set: the building's flags if the building is tagged embassy,
 * otherwise every boost and player_boost entity. Next it fills slots in order through
 * GetSlotController, which reuses a slot or clones the hidden template. Finally it destroys any
 * slots past the last one filled and repositions the grid. Init must run before UpdateUI, since
 * Init creates the slot list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisplayBlessingsWinController : MonoBehaviour
{
	public UIGrid grid;
	public GameObject gridObj;
	public GameObject slot;
	public UILabel currentArmyLabel;

	private const int NUM_SLOTS = 15;

	private List<DisplayBlessingsSlotController> m_slotControllers;
	/// <summary>
	/// A set, so an entity tagged both boost and player_boost fills only one slot.
	/// </summary>
	private HashSet<EntityController> m_blessingList;

	public void Init()
	{
		NGUITools.SetActive(slot, false);
		m_slotControllers = new List<DisplayBlessingsSlotController>();
	}

	/// <summary>
	/// The index may be at most one past the last slot: a smaller index reuses that slot, an equal
	/// index clones the template and appends it, and a larger index logs and returns null.
	/// </summary>
	private DisplayBlessingsSlotController GetSlotController(int index)
	{
		if (index < m_slotControllers.Count)
		{
			return m_slotControllers[index];
		}
		else if (index == m_slotControllers.Count)
		{
			GameObject obj = NGUITools.AddChild(gridObj, slot);
			NGUITools.SetActive(obj, true);

			DisplayBlessingsSlotController controller = obj.GetComponent<DisplayBlessingsSlotController>();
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

	public void UpdateUI(EntityController tradeBuilding, bool isTempleBattlePrep = false)
	{
		Reset();

		m_blessingList = new HashSet<EntityController>();

		if (tradeBuilding.HasTag (TagEnum.embassy)) {
			foreach (EntityController eachEntity in tradeBuilding.GetFlags()) {
				m_blessingList.Add (eachEntity);
			}
		} else {
			foreach (EntityController eachEntity in Main.GetInstance().tagQuery.Get(TagEnum.boost)) {
				m_blessingList.Add (eachEntity);
			}

			foreach (EntityController eachEntity in Main.GetInstance().tagQuery.Get(TagEnum.player_boost)) {
				m_blessingList.Add (eachEntity);
			}
		}

		int index = 0;
		foreach (EntityController blessing in m_blessingList)
		{
			TagComponent tc = blessing.GetTagComponent ();
            if (tc.HasTag(TagEnum.wonder))
            {
                continue;
            }
			// Outside temple battle prep every non-wonder blessing is shown; inside it, only
			// attack blessings are shown, and only when the building is a temple.
			if (!isTempleBattlePrep || (isTempleBattlePrep && tradeBuilding.GetTagComponent().HasTag(TagEnum.temple) && blessing.HasTag(TagEnum.attack_blessing)))
			{
				DisplayBlessingsSlotController controller = GetSlotController (index);
				index++;
				controller.SetEntity (blessing);
				controller.SetName (blessing.name);
				controller.SetCount(blessing.GetBoostTimeRemaining());
				controller.UpdateUI ();
				controller.UpdateSprite ();
				controller.m_frontSprite.gameObject.SetActive(true);
			}
		}
		// Trims slots left over from a longer previous list, from the end backward; e.g. 5 slots
		// with index 3 removes the slots at positions 4 and 3.
		int stop = m_slotControllers.Count;
		for (int i = stop; i > index; i--)
		{
            NGUITools.Destroy(m_slotControllers[i - 1].gameObject);
			m_slotControllers.RemoveAt(i - 1);
		}

		grid.Reposition();
	}

	public void Reset()
	{
		foreach (DisplayBlessingsSlotController controller in m_slotControllers)
		{
			controller.SetName(null);
			controller.SetType(TagEnum.NULL);
			controller.SetCount(0);
			controller.m_frontSprite.gameObject.SetActive(false);
			controller.UpdateUI();
		}
	}

	public void HideInfo()
	{
		foreach (DisplayBlessingsSlotController controller in m_slotControllers)
		{
			controller.HideInfoBubble();
		}
	}
}
