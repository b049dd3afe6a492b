using System;
using UnityEngine;

/// <summary>
/// A chat message that a leader or co-leader sends to the whole alliance (the alliance message
/// window): its sender and text; the troop and speed-up requests are such messages with more to
/// them. Equality and hash use the core message id, as for the other chat messages.
/// </summary>
public class AllianceMessage : IMessage, IEquatable<object>
{
	public CoreMessage message;
	public string messangerName;
	public string messageString;

	private bool m_shouldBeShown;
	private ChatSlotController m_slotController;

	public AllianceMessage()
	{
	}

	public bool ShouldBeShown()
	{
		return m_shouldBeShown;
	}

	public CoreMessage GetMessage()
	{
		return message;
	}

	public void Init(GameObject slotContainer, ChatSlotController slotController, Action<IMessage> OnComplete)
	{
		m_slotController = slotController;
		slotController.SetMessage(messangerName, messageString, message.messangerId);
		slotController.time = message.time;
		UpdateCompleteLabel();
		m_shouldBeShown = true;
		NGUITools.SetActive(slotController.gameObject, true);
		OnComplete(this);
	}

	public void UpdateCompleteLabel()
	{
		if (m_slotController == null)
		{
			return;
		}
		double secondsSinceMessage = Main.getTime() - message.time;
		if (secondsSinceMessage > 60)
		{
			m_slotController.SetTime(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time"), UIMarkup.GetTimeStringSansSeconds(secondsSinceMessage)));
		}
		else
		{
			m_slotController.SetTime(Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_new_timestamp"));
		}
	}

	public void UpdateMessageString(string message)
	{
		this.messageString = message;
	}

	public string GetMessageString()
	{
		return messageString;
	}

	public void Destroy()
	{
		m_shouldBeShown = false;
		if (m_slotController != null)
		{
			NGUITools.Destroy(m_slotController.gameObject);
		}
	}

	public void ReleaseSlotController()
	{
		m_slotController = null;
	}

	public ChatSlotController GetSlotController()
	{
		return m_slotController;
	}

	public void SetSlotController(ChatSlotController slot)
	{
		m_slotController = slot;
	}

	public override int GetHashCode()
	{
		return message.id.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		IMessage item = obj as IMessage;
		if (item == null)
		{
			return false;
		}
		return message.id.Equals(item.GetMessage().id);
	}
}
