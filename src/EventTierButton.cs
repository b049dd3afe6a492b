using UnityEngine;

/// <summary>
/// One event tier button. Index buttonIdx counts as cleared once the event_main quest amount is
/// greater than it.
/// </summary>
public class EventTierButton : MonoBehaviour
{
	public UISprite goalItemSprite;
	public UISprite buttonSprite;
	public GameObject goalCheckmark;
	public GameObject goalSelected;
	public GameObject goalMotion;
	public UILabel countLabel;
	public UISprite goalCarat;

	private TweenScale buttonTween;
	private int buttonIdx;
	private EventWinController ewc;

	public void Init(string spriteName, EventWinController eventWin, int index)
	{
		goalItemSprite.SetUISpriteNameUsingXmlId(spriteName);
		WinMgr.MakePixelPerfectTimesPercent(goalItemSprite, 1.4f);
		goalItemSprite.alpha = 0.6f;

		this.buttonTween = this.GetComponent<TweenScale>();
		this.buttonIdx = index;
		this.ewc = eventWin;

		// Button callback
		UIEventListener.Get(gameObject).onClick = (GameObject go) => 
		{
			// Selects this tier's quest in the event window and redraws the quest view.
			ewc.questIdx = this.buttonIdx;
			ewc.UpdateQuestUI(true);
		};
	}

    public void UpdateUI()
    {
		/*

		Check to see if the player cleared the goal. If so, display the checkmark and 
		grey out the item. Else if the quest is the active quest, display the progress bar / count label, otherwise
		display it as blank with no count.
		*/
		goalSelected.SetActive(false);
		goalCarat.gameObject.SetActive(false);
		goalCheckmark.SetActive(false);
        countLabel.text = string.Empty;

		// If the completed quest count is already greater than the index, then simply cleanup and set checkmark.
		int curIndex = QuestMgr.instance.GetEventQuest(TagEnum.event_main).GetCurrentAmount();
		if (curIndex > buttonIdx)
		{
			if(countLabel.gameObject.activeSelf){ countLabel.gameObject.SetActive(false); }

			if (!goalCheckmark.activeSelf)
			{
				// The green color and the tween play only on the first pass after clearing, while
				// the checkmark is still hidden. After the claim the checkmark stops this from
				// repeating.
				this.goalItemSprite.color = new Color(0.36f, 0.97f, 0.36f, 0.75f);
				this.buttonTween.enabled = true;
				this.buttonTween.Play(true);
			}

			// Update goal progress
			if(countLabel.gameObject.activeSelf){ countLabel.gameObject.SetActive(false); }

			// Show as claimed if the server has already confirmed claiming the reward
			if (QuestMgr.instance.HasClaimedEvent(buttonIdx))
			{
				goalCheckmark.SetActive(true);
				this.buttonTween.enabled = true;
				this.buttonTween.Play(false);
				goalMotion.SetActive(false);

                // Once the event has ended, claimed tiers show the dead sprite. The time used is
                // epoch plus unwarped time, so time warping does not shift it.
                if (Main.epochStart.AddSeconds(Main.getUnwarpedTime()) >= Main.gameConfig.eventConfig.endDate)
				{
					this.goalItemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);

					// The sprite depends on position: the first button, the last button
					// (tierButtons.Count - 1) and the middle buttons each have their own art.
					if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_dead"; }
					else if (this.buttonIdx == ewc.tierButtons.Count - 1) { this.buttonSprite.spriteName = "event_button_3_dead"; }
					else { this.buttonSprite.spriteName = "event_button_2_dead"; }
				}
				else
				{
					if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_done"; }
					else if (this.buttonIdx == ewc.tierButtons.Count - 1) { this.buttonSprite.spriteName = "event_button_3_done"; }
					else { this.buttonSprite.spriteName = "event_button_2_done"; }
				}
			}
            // Else player hasn't collected the reward yet, but has completed the goal
			else
			{
				if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_done"; }
				else if (this.buttonIdx == ewc.tierButtons.Count - 1) { this.buttonSprite.spriteName = "event_button_3_done"; }
				else { this.buttonSprite.spriteName = "event_button_2_done"; }
			}
		}
		// If this quest is the current desired quest, display the progress. Otherwise, set the quest button to a greyed out fashion and don't
		// show the progress for other later quests.
		else if(curIndex == buttonIdx)
		{
			// Tier quest tags are numbered from 1, so buttonIdx 0 uses event_quest1.
			Quest currentQuest = QuestMgr.instance.GetEventQuest(Tag.GetTagFromString("event_quest" + (buttonIdx + 1)));

			// Update count label
			int currentAmount = currentQuest.GetCurrentAmount();
			int goalAmount = currentQuest.GetAppropriateGoalAmount();
			if (currentQuest.GetLifetimeStatId() == TagEnum.event_speed_up_time)
			{
				// Speed-up time is counted in seconds and shown in whole minutes, rounded down.
				// For example, 150/600 shows as 2/10.
				currentAmount = Mathf.FloorToInt(currentAmount * (1f / 60f));
				goalAmount = Mathf.FloorToInt(goalAmount * (1f / 60f));
			}
			this.countLabel.text = NumericFormatter.ToDelimitedString(currentAmount) + "/" + NumericFormatter.ToDelimitedString(goalAmount);
			this.countLabel.gameObject.SetActive(true);

			// Set the goal motion and restore sprite colors to full, motion is for spinny animations.
			if (!goalMotion.activeSelf)
			{
				goalMotion.SetActive(true);
				this.goalItemSprite.color = Color.white;
			}

            if (Main.epochStart.AddSeconds(Main.getUnwarpedTime()) >= Main.gameConfig.eventConfig.endDate)
			{
				this.goalItemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
				this.goalMotion.SetActive(false);
				this.countLabel.gameObject.SetActive(false);
				
				if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_dead"; }
				else if(this.buttonIdx == ewc.tierButtons.Count-1) { this.buttonSprite.spriteName = "event_button_3_dead"; }
				else { this.buttonSprite.spriteName = "event_button_2_dead"; }
			}
            else
			{
				if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_live"; }
				else if(this.buttonIdx == ewc.tierButtons.Count-1) { this.buttonSprite.spriteName = "event_button_3_live"; }
				else { this.buttonSprite.spriteName = "event_button_2_live"; }
			}
		}
		else
        {
			this.goalItemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
			this.goalMotion.SetActive(false);
			
			if (this.buttonIdx == 0) { this.buttonSprite.spriteName = "event_button_1_dead"; }
			else if (this.buttonIdx == ewc.tierButtons.Count - 1) { this.buttonSprite.spriteName = "event_button_3_dead"; }
			else { this.buttonSprite.spriteName = "event_button_2_dead"; }
		}

		// The selection marker is independent of progress state, so a locked or ended tier can
		// still be shown as selected.
		if (this.buttonIdx == ewc.questIdx)
		{
			this.goalSelected.SetActive(true);
			this.goalCarat.gameObject.SetActive(true);
		}
	}
}
