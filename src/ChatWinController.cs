using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The alliance chat panel: the alliance's messages newest first in a recycling list. Messages
/// arrive from the chat updates (InitMessages, then AddMessages); troop and speed-up requests also
/// get fulfillment updates, and challenges and requests are replaced when a player posts again.
/// </summary>
public class ChatWinController : MonoBehaviour
{
	/// <summary>
	/// How much of a request has been filled, and how much of it by this player.
	/// </summary>
	public class FulfillmentUpdate
	{
		public int amount;
		public int userFulfilled;

		public FulfillmentUpdate(int amount, int userFulfilled)
		{
			this.amount = amount;
			this.userFulfilled = userFulfilled;
		}
	}

	public UILabel titleLabel;
	public UILabel statusLabel;
	public GameObject closeButton;
	public GameObject slotGrid;
	public GameObject chatSlot;
	public int bufferSize = 10;

	public InfiniteScrollingGridHelper infScroller = new InfiniteScrollingGridHelper();
	/// <summary>
	/// True while the panel is slid out.
	/// </summary>
	public bool panelShown;

	private List<IMessage> m_messages = new List<IMessage>();
	private Dictionary<string, FulfillmentUpdate> m_fulfillments = new Dictionary<string, FulfillmentUpdate>();
	/// <summary>
	/// Message each pooled cell is bound to, so the binding moves with the cell.
	/// </summary>
	private Dictionary<GameObject, IMessage> m_cellMessages = new Dictionary<GameObject, IMessage>();
	private bool m_initialized;

	void Init()
	{
		m_initialized = true;
		Util.Parent(chatSlot, gameObject);
		chatSlot.SetActive(false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_title");
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("chat_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
		infScroller.OnCellActivated = BindCell;
		infScroller.Init(slotGrid, chatSlot, bufferSize, m_messages.Count, "chat");
	}

	void OnEnable()
	{
		if (!m_initialized)
		{
			Init();
		}
		panelShown = true;
		HandleChatStatusChange();
		UpdateUI();
		infScroller.Update(true);
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
	}

	void OnDisable()
	{
		panelShown = false;
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	#region Messages
	public void InitMessages(List<IMessage> messages)
	{
		ReleaseAll();
		m_messages = new List<IMessage>(messages);
		SortMessages();
		Refresh();
	}

	public void AddMessages(List<IMessage> messages)
	{
		// A message that is already listed is replaced by its newer copy.
		foreach (IMessage message in messages)
		{
			int index = m_messages.IndexOf(message);
			if (index >= 0)
			{
				Unbind(m_messages[index]);
				m_messages[index] = message;
			}
			else
			{
				m_messages.Add(message);
			}
		}
		SortMessages();
		Refresh();
	}

	/// <summary>
	/// Newest first.
	/// </summary>
	private void SortMessages()
	{
		m_messages.Sort(delegate(IMessage a, IMessage b)
		{
			return b.GetMessage().time.CompareTo(a.GetMessage().time);
		});
	}

	public void TryCullDuplicateChallengeMessages(int userId)
	{
		RemoveWhere(delegate(IMessage m)
		{
			ChallengeMessage challenge = m as ChallengeMessage;
			return challenge != null && challenge.userID == userId;
		});
	}

	public void TryCullDuplicateTroopRequestMessages(int userId)
	{
		RemoveWhere(delegate(IMessage m)
		{
			TroopRequestMessage request = m as TroopRequestMessage;
			return request != null && request.userID == userId;
		});
	}

	/// <summary>
	/// Challenges of players who left the alliance go away.
	/// </summary>
	public void TryRemoveChallenges(List<int> usersLeft)
	{
		RemoveWhere(delegate(IMessage m)
		{
			ChallengeMessage challenge = m as ChallengeMessage;
			return challenge != null && usersLeft.Contains(challenge.userID);
		});
	}

	public void UpdateFulfillmentMessages(Dictionary<string, FulfillmentUpdate> updates)
	{
		foreach (KeyValuePair<string, FulfillmentUpdate> update in updates)
		{
			m_fulfillments[update.Key] = update.Value;
		}
		foreach (KeyValuePair<GameObject, IMessage> bound in m_cellMessages)
		{
			ShowFulfillment(bound.Value);
		}
	}

	public void DeleteFufillmentMessages(List<string> messageIds)
	{
		RemoveWhere(delegate(IMessage m)
		{
			return messageIds.Contains(m.GetMessage().id);
		});
		foreach (string id in messageIds)
		{
			m_fulfillments.Remove(id);
		}
	}

	private void RemoveWhere(System.Predicate<IMessage> match)
	{
		bool removed = false;
		for (int i = m_messages.Count - 1; i >= 0; i--)
		{
			if (match(m_messages[i]))
			{
				Unbind(m_messages[i]);
				m_messages.RemoveAt(i);
				removed = true;
			}
		}
		if (removed)
		{
			Refresh();
		}
	}
	#endregion

	#region Cells
	private void BindCell(int index, GameObject cell)
	{
		IMessage previous;
		if (m_cellMessages.TryGetValue(cell, out previous))
		{
			previous.ReleaseSlotController();
		}
		IMessage message = m_messages[index];
		Unbind(message);
		m_cellMessages[cell] = message;
		message.Init(slotGrid, cell.GetComponent<ChatSlotController>(), delegate(IMessage done)
		{
			ShowFulfillment(done);
		});
	}

	private void Unbind(IMessage message)
	{
		GameObject boundCell = null;
		foreach (KeyValuePair<GameObject, IMessage> bound in m_cellMessages)
		{
			if (bound.Value.Equals(message))
			{
				boundCell = bound.Key;
				break;
			}
		}
		if (boundCell != null)
		{
			m_cellMessages.Remove(boundCell);
			message.ReleaseSlotController();
		}
	}

	/// <summary>
	/// A request shows its progress; the donate button hides once this player has given.
	/// </summary>
	private void ShowFulfillment(IMessage message)
	{
		ChatSlotController slot = message.GetSlotController();
		FulfillmentUpdate update;
		if (slot == null || !m_fulfillments.TryGetValue(message.GetMessage().id, out update))
		{
			return;
		}
		slot.progressBar.gameObject.SetActive(true);
		slot.progressBar.value = update.amount > 0 ? 1f : 0f;
		slot.donateButton.gameObject.SetActive(update.userFulfilled == 0);
	}

	private void ReleaseAll()
	{
		foreach (KeyValuePair<GameObject, IMessage> bound in m_cellMessages)
		{
			bound.Value.ReleaseSlotController();
		}
		m_cellMessages.Clear();
	}

	private void Refresh()
	{
		if (!m_initialized)
		{
			return;
		}
		infScroller.SetNumTotalCells(m_messages.Count);
		infScroller.Update(false);
	}
	#endregion

	/// <summary>
	/// Refreshes the age text of every message in sight.
	/// </summary>
	public void UpdateUI()
	{
		foreach (KeyValuePair<GameObject, IMessage> bound in m_cellMessages)
		{
			bound.Value.UpdateCompleteLabel();
		}
	}

	public void HandleChatStatusChange()
	{
		bool connected = Main.GetInstance().pm.cm.IsChatConnected();
		statusLabel.gameObject.SetActive(!connected);
		statusLabel.text = connected ? string.Empty : Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_disconnected");
	}

	/// <summary>
	/// Empties the chat, as when the player leaves the alliance or chat updates stop.
	/// </summary>
	public void Reset()
	{
		ReleaseAll();
		m_messages.Clear();
		m_fulfillments.Clear();
		Refresh();
	}
}
