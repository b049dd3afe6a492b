/*
 * Lists the items a mystery box gave, one row each. Rows are cloned from a hidden template, reused
 * on later calls, and rows beyond the reward count are hidden. Init must run before SetRewards.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shown after a mystery box is opened: the box's name and one row per item that came out of it.
/// </summary>
public class MysteryBoxRewardWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid itemGrid;
	public GameObject itemSlot;

	private List<MysteryBoxWinSlotController> m_slots = new List<MysteryBoxWinSlotController>();

	public void Init()
	{
		Util.Parent(itemSlot, gameObject);
		itemSlot.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("mystery_box_reward_title");
	}

	public void SetRewards(MysteryBox box, List<LootItem> rewards)
	{
		// Without a box, the generic title set in Init is shown.
		titleLabel.text = box == null ? Main.GetInstance().miscMessagesMgr.GetWithLoc("mystery_box_reward_title") : box.displayName;
		// rewards must not be null. An empty list hides every row.
		for (int i = 0; i < rewards.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(itemGrid.gameObject, itemSlot);
				m_slots.Add(slot.GetComponent<MysteryBoxWinSlotController>());
			}
			m_slots[i].gameObject.SetActive(true);
			// Each row also gets the box, which may be null.
			m_slots[i].Init(rewards[i], box);
		}
		for (int i = rewards.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		itemGrid.repositionNow = true;
	}
}
