using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event window: the event's tiers as a row of buttons (one per event quest), the chosen
/// tier's goal and progress, and the time until the event ends.
/// </summary>
public class EventWinController : MonoBehaviour
{
	/// <summary>
	/// The event has this many quests, event_quest1 to event_quest5.
	/// </summary>
	private const int NUM_TIERS = 5;

	public UILabel titleLabel;
	public UILabel questDescLabel;
	public UILabel questProgressLabel;
	public UILabel timeLabel;
	public GameObject closeButton;
	public UIGrid tierGrid;
	public GameObject tierButton;

	/// <summary>
	/// Index of the tier whose quest is shown.
	/// </summary>
	public int questIdx;
	public List<EventTierButton> tierButtons = new List<EventTierButton>();

	public void Init()
	{
		Util.Parent(tierButton, gameObject);
		tierButton.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		EventConfig config = Main.gameConfig.eventConfig;
		titleLabel.text = config == null ? string.Empty : config.title;

		for (int i = 0; i < NUM_TIERS; i++)
		{
			GameObject button = NGUITools.AddChild(tierGrid.gameObject, tierButton);
			button.SetActive(true);
			EventTierButton tier = button.GetComponent<EventTierButton>();
			tier.Init(config == null ? string.Empty : config.sprite, this, i);
			tierButtons.Add(tier);
		}
		tierGrid.Reposition();
	}

	void OnEnable()
	{
		// Opens on the tier being worked on.
		Quest main = QuestMgr.instance.GetEventQuest(TagEnum.event_main);
		questIdx = main == null ? 0 : Mathf.Clamp(main.GetCurrentAmount(), 0, NUM_TIERS - 1);
		UpdateQuestUI(false);
	}

	/// <summary>
	/// Shows the quest of tier questIdx and refreshes every tier button. clicked is true when the
	/// player picked the tier.
	/// </summary>
	public void UpdateQuestUI(bool clicked)
	{
		if (clicked)
		{
			DBG.AddEventHistory("event_tier_" + questIdx);
		}
		Quest quest = QuestMgr.instance.GetEventQuest(Tag.GetTagFromString("event_quest" + (questIdx + 1)));
		if (quest != null)
		{
			questDescLabel.text = quest.GetDescription();
			questProgressLabel.text = NumericFormatter.ToDelimitedString(quest.GetCurrentAmount()) + "/" + NumericFormatter.ToDelimitedString(quest.GetAppropriateGoalAmount());
		}
		foreach (EventTierButton tier in tierButtons)
		{
			tier.UpdateUI();
		}
		UpdateTime();
	}

	void Update()
	{
		UpdateTime();
	}

	private void UpdateTime()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		if (config == null)
		{
			timeLabel.text = string.Empty;
			return;
		}
		TimeSpan left = config.endDate - Main.epochStart.AddSeconds(Main.getUnwarpedTime());
		timeLabel.text = left.TotalSeconds > 0d ? UIMarkup.GetTimeString(left.TotalSeconds) : Main.GetInstance().miscMessagesMgr.GetWithLoc("expired");
	}
}
