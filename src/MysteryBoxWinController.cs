using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a mystery box and what it may hold: its name, picture and description, and one row per
/// item of its loot table (guaranteed items first). A box given as a present also has a claim
/// button.
/// </summary>
public class MysteryBoxWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UISprite boxSprite;
	public GameObject closeButton;
	public GameObject claimButton;
	public UILabel claimButtonLabel;
	public UIGrid itemGrid;
	public GameObject itemSlot;

	private MysteryBox m_box;
	private Action m_onClaimStart;
	private Action m_onClaimFinish;
	private List<MysteryBoxWinSlotController> m_slots = new List<MysteryBoxWinSlotController>();

	public void Init()
	{
		Util.Parent(itemSlot, gameObject);
		itemSlot.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("mystery_box_claim");
		UIEventListener.Get(claimButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("mystery_box_claim_click");
			Action start = m_onClaimStart;
			Action finish = m_onClaimFinish;
			m_onClaimStart = null;
			m_onClaimFinish = null;
			if (start != null)
			{
				start();
			}
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
			if (finish != null)
			{
				finish();
			}
		};
	}

	/// <summary>
	/// Fills the window for box. With claim actions the box is a present the player may claim.
	/// </summary>
	public void SetBox(MysteryBox box, Action onClaimStart = null, Action onClaimFinish = null)
	{
		m_box = box;
		m_onClaimStart = onClaimStart;
		m_onClaimFinish = onClaimFinish;
		titleLabel.text = box.displayName;
		descriptionLabel.text = box.description;
		if (!string.IsNullOrEmpty(box.sprite))
		{
			boxSprite.SetUISpriteNameUsingXmlId(box.sprite, false);
		}
		claimButton.SetActive(onClaimStart != null || onClaimFinish != null);
		ShowItems(new List<LootItem>());

		Action<Dictionary<string, object>> onLootTable = delegate(Dictionary<string, object> json)
		{
			// A reply for a box no longer shown is dropped.
			if (m_box != box)
			{
				return;
			}
			LootTable lootTable = LootTable.GetFromServer(json);
			List<LootItem> items = new List<LootItem>(lootTable.guaranteedItems);
			items.AddRange(lootTable.possibleItems);
			ShowItems(items);
		};
		Main.GetInstance().GetServer().GetLootTable(box.lootTable, onLootTable);
	}

	private void ShowItems(List<LootItem> items)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(itemGrid.gameObject, itemSlot);
				m_slots.Add(slot.GetComponent<MysteryBoxWinSlotController>());
			}
			m_slots[i].gameObject.SetActive(true);
			m_slots[i].Init(items[i], m_box);
		}
		for (int i = items.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		itemGrid.repositionNow = true;
	}
}
