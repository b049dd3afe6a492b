using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The inbox: the battle log (attacks and defences, newest first), the inventory of held items by
/// category, and the alliance gifts. Tab badges count unseen battles and waiting gifts.
/// </summary>
public class AttackHistoryWinController : MonoBehaviour
{
	/// <summary>
	/// Inventory categories; items name theirs in their config.
	/// </summary>
	public enum INVENTORY_SUB_TABS
	{
		RESOURCE_TAB,
		BUILDING_TAB,
		CHEST_TAB,
		COMBAT_TAB,
		MISC_TAB,
	}

	public UILabel titleLabel;
	public GameObject closeButton;

	public GameObject historyTabButton;
	public GameObject inventoryTabButton;
	public GameObject giftsTabButton;
	public UILabel historyNotifLabel;
	public UILabel giftsNotifLabel;
	// The badges that carry the two counts.
	public GameObject historyNotif;
	public GameObject giftsNotif;

	public GameObject historyPanel;
	public UIGrid historyGrid;
	public GameObject historySlot;

	public GameObject inventoryPanel;
	public UIGrid inventoryGrid;
	public GameObject inboxSlot;
	public GameObject[] inventorySubTabButtons;
	public UILabel emptyLabel;

	public GameObject giftsPanel;
	public AllianceGiftInfiniteScrollController giftScroller;
	public int giftListSize = 10;
	public int giftBufferSize = 5;

	private List<AttackHistorySlotController> m_historySlots = new List<AttackHistorySlotController>();
	private List<InboxSlotController> m_inboxSlots = new List<InboxSlotController>();
	private List<AttackHistoryData> m_history = new List<AttackHistoryData>();
	private INVENTORY_SUB_TABS m_subTab = INVENTORY_SUB_TABS.RESOURCE_TAB;
	private bool m_allianceGiftsDirty = true;

	public void Init()
	{
		Util.Parent(historySlot, gameObject);
		historySlot.SetActive(false);
		Util.Parent(inboxSlot, gameObject);
		inboxSlot.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_title");

		UIEventListener.Get(historyTabButton).onClick = delegate(GameObject go) { ShowPanel(historyPanel); };
		UIEventListener.Get(inventoryTabButton).onClick = delegate(GameObject go) { ShowInventoryTab(m_subTab); };
		UIEventListener.Get(giftsTabButton).onClick = delegate(GameObject go)
		{
			ShowPanel(giftsPanel);
			UpdateGiftsLog();
		};
		for (int i = 0; i < inventorySubTabButtons.Length; i++)
		{
			INVENTORY_SUB_TABS subTab = (INVENTORY_SUB_TABS)i;
			UIEventListener.Get(inventorySubTabButtons[i]).onClick = delegate(GameObject go) { ShowInventoryTab(subTab); };
		}
		ShowPanel(historyPanel);
	}

	private void ShowPanel(GameObject panel)
	{
		historyPanel.SetActive(panel == historyPanel);
		inventoryPanel.SetActive(panel == inventoryPanel);
		giftsPanel.SetActive(panel == giftsPanel);
	}

	/// <summary>
	/// Reloads the battle log from the server and rebuilds the inventory. fullHistory and
	/// scrollToTop are the opener's wishes; the log is always the full one and starts at the top.
	/// </summary>
	public void UpdateUI(bool fullHistory, bool scrollToTop)
	{
		System.Action<List<AttackHistoryData>> onLoaded = SetHistory;
		Main.GetInstance().GetServer().LoadFullAttackHistory(Main.GetInstance().player.id, onLoaded);
		BuildInventory();
		UpdateNotifs();
	}

	private void SetHistory(List<AttackHistoryData> history)
	{
		m_history = new List<AttackHistoryData>(history);
		// Newest first.
		m_history.Sort(delegate(AttackHistoryData a, AttackHistoryData b)
		{
			return b.attackTime.CompareTo(a.attackTime);
		});

		foreach (AttackHistorySlotController slot in m_historySlots)
		{
			NGUITools.Destroy(slot.gameObject);
		}
		m_historySlots.Clear();
		for (int i = 0; i < m_history.Count; i++)
		{
			GameObject g = NGUITools.AddChild(historyGrid.gameObject, historySlot);
			g.name = "Slot " + m_history[i].uniqueId;
			AttackHistorySlotController slot = g.GetComponent<AttackHistorySlotController>();
			slot.init(m_history[i], i);
			NGUITools.SetActive(g, true);
			m_historySlots.Add(slot);
		}
		historyGrid.repositionNow = true;
		HandleChatStatusChange();
		UpdateNotifs();
	}

	#region Inventory
	public void ShowInventoryTab(INVENTORY_SUB_TABS subTab)
	{
		m_subTab = subTab;
		ShowPanel(inventoryPanel);
		Main.GetInstance().pm.SetLastInventorySubTabSeenTime(subTab, Main.getTime());
		BuildInventory();
	}

	/// <summary>
	/// One slot per item kind of the current category that the player holds.
	/// </summary>
	private void BuildInventory()
	{
		foreach (InboxSlotController slot in m_inboxSlots)
		{
			NGUITools.Destroy(slot.gameObject);
		}
		m_inboxSlots.Clear();

		PlayerModel pm = Main.GetInstance().pm;
		foreach (KeyValuePair<TagEnum, EntityConfig> entry in Main.gameConfig.entities)
		{
			InventoryCategoryHelperConfig category = entry.Value.inventoryCategoryHelperConfig;
			if (category == null || category.category != m_subTab)
			{
				continue;
			}
			string name = Tag.GetStringFromTag(entry.Key);
			int count = pm.GetStashCount(name);
			if (count <= 0)
			{
				continue;
			}
			GameObject g = NGUITools.AddChild(inventoryGrid.gameObject, inboxSlot);
			NGUITools.SetActive(g, true);
			InboxSlotController slot = g.GetComponent<InboxSlotController>();
			slot.Init(entry.Key, pm.HighestLevelFromStash(name), count);
			m_inboxSlots.Add(slot);
		}
		emptyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_empty");
		emptyLabel.gameObject.SetActive(m_inboxSlots.Count == 0);
		inventoryGrid.repositionNow = true;
	}

	public void UpdateClaimButtons()
	{
		foreach (InboxSlotController slot in m_inboxSlots)
		{
			slot.UpdateClaimButton();
		}
	}

	/// <summary>
	/// Drops a claim left waiting, so the inbox takes claims again.
	/// </summary>
	public void CancelClaims()
	{
		InboxSlotController.isClaimingAnotherToken = false;
		UpdateClaimButtons();
	}
	#endregion

	#region Gifts
	public void SetAllianceGiftsDirty()
	{
		m_allianceGiftsDirty = true;
	}

	/// <summary>
	/// Rebuilds the gift list when it changed since it was last built.
	/// </summary>
	public void UpdateGiftsLog()
	{
		if (!m_allianceGiftsDirty)
		{
			return;
		}
		m_allianceGiftsDirty = false;
		Util.DestroyChildren(giftScroller.allianceGiftSlotContainer, false, 0);
		giftScroller.GiftListInit(Main.GetInstance().player.GetAllianceGifts(), 0, giftListSize, giftBufferSize);
	}
	#endregion

	/// <summary>
	/// Badge counts: battles not yet seen and gifts waiting.
	/// </summary>
	public void UpdateNotifs()
	{
		int unseen = 0;
		foreach (AttackHistoryData ahd in m_history)
		{
			if (!ahd.seen)
			{
				unseen++;
			}
		}
		historyNotifLabel.text = unseen.ToString();
		historyNotif.SetActive(unseen > 0);

		int gifts = Main.GetInstance().player.GetAllianceGifts().Count;
		giftsNotifLabel.text = gifts.ToString();
		giftsNotif.SetActive(gifts > 0);
	}

	public void HideInfoWins()
	{
		foreach (AttackHistorySlotController slot in m_historySlots)
		{
			slot.SetEnableInfoWindow(false);
		}
	}

	public void HandleChatStatusChange()
	{
		foreach (AttackHistorySlotController slot in m_historySlots)
		{
			slot.HandleChatStatusChange();
		}
	}
}
