/*
 * Drives one general's card in a picker that serves both the expedition window (m_uiID 1) and the
 * add-general-on-defense window (m_uiID 3). Init wires the buttons. UpdateUI first runs
 * CheckGeneralState to store the one busy state (research, expedition or cooldown) in
 * m_buyThroughType, then rebuilds the card from it. FixedUpdate keeps the gem cost, timer and bar
 * moving while the activate button shows. GetBuyoutCost, GetRemainingTime and GetTotalTime all
 * switch on that same field, so its value from the last UpdateUI decides which entity each reads.
 * Clicks pay to clear the busy state, add the general somewhere or remove it, then refresh this
 * card and the parent window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AddGeneralSlotController : MonoBehaviour
{
	/// <summary>
	/// Values stored in m_buyThroughType for a busy state that gems can clear. CheckGeneralState
	/// stores -1 when none applies, and the switches below then do nothing or return 0.
	/// </summary>
	const int COOLDOWN = 0;
	const int EXPEDITION = 1;
	const int UPGRADE = 2;
	const int DEFENSE = 3;

	public UISprite frontSprite;
	public UISprite backSprite;
	public UISprite activeBackSprite;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel reqLabel;
	public UISlider progressBar;
	public UILabel progressTimeLabel;
	public GameObject activateButton;
	public UILabel activateButtonLabel;
	public GameObject addButton;
	public UILabel addLabel;
	public GameObject deactivateButton;
	public UILabel deactivateButtonLabel;

	private TagEnum m_general;
	/// <summary>
	/// Set only by Init (to -1) and by CheckGeneralState, and read by all three switch methods. It
	/// reflects the state at the last UpdateUI, not the current frame.
	/// </summary>
	private int m_buyThroughType;
	/// <summary>
	/// Expedition slot index given through SetExpedition. AddToExpedition and the reassign path in
	/// ActivateGeneral both target this slot.
	/// </summary>
	private int m_id;
	/// <summary>
	/// 1 for the expedition picker and 3 for the defense picker. It picks the event-history names,
	/// the add action and which window UpdateMasterUI refreshes. With any other value the add
	/// button has no action.
	/// </summary>
	private int m_uiID;
	private EntityController m_castle;
	private EntityController m_armory;
	private EntityController m_port;
	/// <summary>
	/// Must be set through SetGeneralDefender before UpdateUI when m_uiID is 3, because that path
	/// reads its active generals directly.
	/// </summary>
	private EntityController m_generalDefender;
	/// <summary>
	/// Owning picker window, closed after a general is added or reassigned to an expedition. May be
	/// null.
	/// </summary>
	private AddGeneralWinController m_agwc;

	/// <summary>
	/// Resets m_buyThroughType to -1, so no buy-through path applies until UpdateUI runs
	/// CheckGeneralState. The click handlers check m_uiID when clicked, not when wired. Nothing is
	/// drawn here; UpdateUI must follow.
	/// </summary>
	public void Init(TagEnum general, EntityController castle, EntityController armory, EntityController port, AddGeneralWinController agwc, int uiID = 1)
	{
		m_general = general;
		m_castle = castle;
		m_armory = armory;
		m_port = port;
		m_agwc = agwc;
		m_buyThroughType = -1;
		m_uiID = uiID;

		addLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_label");
		// The deactivate button and its label are optional on the prefab, so both are
		// null-checked. UpdateUI only shows the button in the defense picker.
		if (deactivateButtonLabel != null)
		{
			deactivateButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("deactivate");
		}

		UIEventListener.Get(activateButton).onClick = delegate(GameObject go)
		{
			if (m_uiID == 1) { DBG.AddEventHistory("expedition_speed_up_"+ Tag.GetStringFromTag(m_general) ); }
			else if (m_uiID == 3) { DBG.AddEventHistory("add_general_on_defense_speed_up_"+ Tag.GetStringFromTag(m_general) ); }

			ActivateGeneral();
		};
		UIEventListener.Get(addButton).onClick = delegate(GameObject go)
		{
			if (m_uiID == 1) 
			{
				DBG.AddEventHistory("expedition_add_general_"+ Tag.GetStringFromTag(m_general) );
				AddToExpedition();
			}
			else if (m_uiID == 3) 
			{
				DBG.AddEventHistory("add_general_on_defense_add_general_"+ Tag.GetStringFromTag(m_general) );
				AddOnDefense(); 
			}			
		};
		if (deactivateButton != null)
		{
			UIEventListener.Get(deactivateButton).onClick = delegate(GameObject go) 
			{
				DBG.AddEventHistory("add_general_on_defense_deactivate_general_"+ Tag.GetStringFromTag(m_general) );
				DeactivateOnDefense(); 
			};
		}
	}
	
	/// <summary>
	/// Runs every physics step, so the timer and cost keep changing without a full UpdateUI.
	/// </summary>
	public void FixedUpdate()
	{
		UpdateProgress();
	}

	public void SetExpedition(int id)
	{
		m_id = id;
	}

	public void SetGeneralDefender(EntityController ec)
	{
		m_generalDefender = ec;
	}

	/// <summary>
	/// Does nothing unless UpdateUI left the activate button showing. The bar shows the elapsed
	/// share: with 30 left of a 120 total, it reads 1 - 30/120 = 0.75. When the cost is under one
	/// gem, the label offers a free transfer and the timer and bar are left as they were.
	/// </summary>
	public void UpdateProgress()
	{
		if (activateButton.activeSelf)
		{
			double currentTime = GetRemainingTime();

			if (GetBuyoutCost() < 1)
			{
				activateButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free_transfer");
			}
			else
			{
				activateButtonLabel.text = NumericFormatter.ToDelimitedString(GetBuyoutCost()) + UIMarkup.gemsIcon;
				progressTimeLabel.text = UIMarkup.GetTimeString(currentTime);
				progressBar.value = 1.0f - (float)(currentTime / GetTotalTime());
			}
		}
	}

	/// <summary>
	/// Returns the card to its default, where only the add button shows. UpdateUI calls this before
	/// turning on whichever element applies.
	/// </summary>
	public void Reset()
	{
		reqLabel.gameObject.SetActive(false);
		activateButton.SetActive(false);
		progressBar.gameObject.SetActive(false);
		addButton.SetActive(true);

		if (deactivateButton != null)
		{
			deactivateButton.SetActive(false);
		}

		if (activeBackSprite != null)
		{
			activeBackSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Order matters here. CheckGeneralState must refresh m_buyThroughType before the branches
	/// below and before the next UpdateProgress. Reset must hide every optional element so that
	/// only the one chosen below is shown.
	/// </summary>
	public void UpdateUI()
	{
		CheckGeneralState();
		Reset();

		int troopLevel = Main.GetInstance().pm.GetTroopLevel(m_general);
		frontSprite.SetUISpriteNameUsingXmlId(Util.GetUnitSpriteName(m_general, troopLevel));
		nameLabel.text = TroopConfig.GetLevelConfig(m_general, troopLevel).GetDisplayName();
		levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_generals_level") + " " + troopLevel;


		// In the defense picker, the add button becomes a replace action once the defender holds
		// any general. This matches AddOnDefense, which removes the first general when the
		// defender is full.
		if (m_uiID == 3)
		{
			if (m_generalDefender.GetActiveGenerals().Count < 1)
			{
				addLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_label");
			}
			else
			{
				addLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_replace_action");
			}
		}

		bool isActive = IsActive();
		bool isUnlocked = m_castle.IsTroopUnlocked(m_general);

		// The card is greyed and the add button hidden when the general is already placed, busy in
		// a buy-through state, or still locked. A general placed on this very defender keeps the
		// normal colours.
		if (isActive || m_buyThroughType > -1 || !isUnlocked)
		{
			bool isOnDefense = (m_generalDefender != null && IsOnDefenseHere());
			if (isOnDefense)
			{
				frontSprite.color = new Color(1, 1, 1);
				backSprite.spriteName = "buildingBackground";
				backSprite.color = new Color(1, 0.37f, 0.8f, 1);
			}
			else
			{
				frontSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
				backSprite.spriteName = "buildingBackgroundDEAD";
				backSprite.color = new Color(1, 1, 1);
			}

			addButton.SetActive(false);

			bool onLoadingExpedition = m_castle.IsGeneralOnLoadingExpedition(m_general);

			// Only one message or control is shown, in this priority: placed (deactivate here, or
			// where it is placed), locked, loading onto an expedition, and otherwise the gem
			// activate button. The progress bar appears only when the buyout costs at least one
			// gem.
			if (isActive)
			{
				if (m_uiID == 3 && m_generalDefender.GetActiveGenerals().Contains(m_general))
				{
					deactivateButton.SetActive(true);
					activeBackSprite.gameObject.SetActive(true);
				}
				else
				{
					reqLabel.gameObject.SetActive(true);
					reqLabel.text = GetIsActiveText();
				}
			}
			else if (!isUnlocked)
			{
				reqLabel.gameObject.SetActive(true);
				reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_required"),
					UpgradeHelperConfig.GetUpgradeLevelRequirement(m_general),
					m_castle.GetDisplayName());

				// Hannibal replaces the building requirement text with its own unlock message.
				if (m_general == TagEnum.general_hannibal)
				{
					reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("unlock_hannibal");
				}
			}
			else if (onLoadingExpedition)
			{
				reqLabel.gameObject.SetActive(true);
				reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("unavailable_general_expedition");
			}
			else
			{
				activateButton.SetActive(true);
				if (GetBuyoutCost() > 0)
				{
					progressBar.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			// Free and unlocked: normal colours, and the add button stays visible from Reset.
			frontSprite.color = new Color(1, 1, 1);
			backSprite.spriteName = "buildingBackground";
			backSprite.color = new Color(1, 0.37f, 0.8f, 1);
		}
	}

	/// <summary>
	/// Acts on the state found by the last CheckGeneralState. With -1 no case matches and the click
	/// does nothing.
	/// </summary>
	private void ActivateGeneral()
	{
		string buttonText;
		string bodyText;

		switch (m_buyThroughType)
		{
		case COOLDOWN:
			// A cooldown priced under one gem finishes at once, with no confirmation.
			if (GetBuyoutCost() < 1)
			{
				FinishCooldown();
			}
			else
			{				
				buttonText = Main.GetInstance().miscMessagesMgr.GetWithLoc("general_finish_cooldown_title");
				bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("general_finish_cooldown_body"), TroopConfig.GetDisplayName(m_general), GetBuyoutCost(), UIMarkup.gemsIcon);
				WinMgr.GetInstance().ShowYesNoPopup(buttonText, bodyText, FinishCooldown);
			}
			break;
		case EXPEDITION:
			// The expedition is found by general on each click rather than cached. A result of -1
			// means no expedition holds the general, and the click stops with a message.
			int idx = m_port.pm.sm.GetExpeditionWithGeneral(m_general);
			if (idx == -1)
			{
				DBG.Log("Failed to activate " + Tag.GetStringFromTag(m_general) + " that was previously on an expedition.");
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_add_general_failed"));
				return;
			}

			if (m_port.pm.sm.IsSpeedUpInFlightExpedition(idx))
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
				return;
			}

			ExpeditionInfo expedition = m_port.pm.sm.GetExpeditionInfo(idx);

			// In the expedition picker, a general in an expedition that is neither ACTIVE nor
			// COMPLETE can be moved into slot m_id after confirmation. The callback refreshes this
			// card and the expedition window, then closes the picker.
			if (m_uiID == 1 && expedition.state != "ACTIVE" && expedition.state != "COMPLETE")
			{
				buttonText = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_title");
				bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_reassign_general_body"), TroopConfig.GetDisplayName(m_general));
				WinMgr.GetInstance().ShowYesNoPopup(buttonText, bodyText, delegate()
					{
						m_port.pm.sm.SwapGeneralExpeditionSlot(idx, m_id, m_general);
						UpdateUI();
						if (WinMgr.GetInstance().IsExpeditionWinActive()) { WinMgr.GetInstance().expeditionWin.UpdateUI(); }
						if (m_agwc != null) { m_agwc.gameObject.SetActive(false); }
					});
			}
			else if (expedition.state == "COMPLETE")
			{
				WinMgr.GetInstance().ShowExpeditionRewardWin(idx, m_port);
				if (WinMgr.GetInstance().IsExpeditionWinActive()) { WinMgr.GetInstance().expeditionWin.UpdateUI(); }
				UpdateUI();
			}
			else if (expedition.generalRewards.Count > 0)
			{
				if (m_port.CanBuyThroughExpedition(idx))
				{
					buttonText = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_finish_now_title");
					bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_finish_now_body"), m_port.GetBuyThroughExpeditionCost(idx), UIMarkup.gemsIcon);
					WinMgr.GetInstance().ShowYesNoPopup(buttonText, bodyText, true, ((float)m_port.pm.sm.GetExpeditionRemainingTime(idx) - 1),
					delegate()
					{
						m_port.DoBuyThroughExpedition(idx);
						if (WinMgr.GetInstance().IsExpeditionWinActive()) { WinMgr.GetInstance().expeditionWin.UpdateUI(); }
						UpdateUI();
					});
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns();
				}
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_instant_wait_with_general"));
			}
			break;
		case UPGRADE:
			// Captured so the research callback refreshes this card after the purchase.
			var slot = this;
			if (m_armory.CanBuyThroughArmoryItem(m_general))
			{
				buttonText = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_research_finish_body"), GetBuyoutCost(), UIMarkup.gemsIcon);
				m_armory.DoBuyThroughArmoryWithCallback(buttonText, bodyText, m_armory.IsResearchItemFirstSlot(m_general), delegate()
					{
						UpdateMasterUI(true);
						slot.UpdateUI();
					});
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
			break;
		}
	}

	/// <summary>
	/// Recomputes the price when it runs, which on the popup path is confirmation time. The spend
	/// event is logged with the gem total from before the subtraction. Gems are then taken, the
	/// cooldown cleared and the player model saved before both UIs refresh.
	/// </summary>
	private void FinishCooldown()
	{
		int cost = GetBuyoutCost();
		int currentGems = m_castle.pm.GetTotalStat(TagEnum.GEMS);
		if (cost <= currentGems)
		{
			Analytics.Platform.SpendEvent("finish",
				"general_cooldown",
				"",
				TagEnum.GEMS,
				cost,
				Tag.GetStringFromTag(m_general),
				1,
				1,
				currentGems);

			m_castle.pm.SimSubtract(TagEnum.GEMS, cost);
			m_castle.FinishGeneralCooldown(m_general);
			Main.GetInstance().SavePlayerModel();

			UpdateMasterUI(true);
			UpdateUI();
		}
		else
		{
			WinMgr.GetInstance().NotEnoughCrowns();
		}
	}

	/// <summary>
	/// For a cooldown, the gem price of the remaining time is divided by the global divisor using
	/// integer division, but any nonzero price stays at least 1. For example, 7 gems with divisor 3
	/// gives 2, and 2 gems with divisor 3 gives 0, which is raised to 1. Other states use the
	/// port's or armory's own price, and -1 costs 0.
	/// </summary>
	private int GetBuyoutCost()
	{
		int cost = 0;
		switch (m_buyThroughType)
		{
			case COOLDOWN:
				double timeLeft = m_castle.GetGeneralCooldownRemainingTime(m_general);
				cost = BuyoutCalculator.ConvertTimeToGems(timeLeft);
				if (cost > 0)
				{
					cost = Mathf.Max(1, cost / GlobalVars.GeneralCooldownCostDivisor());
				}
				break;
				
				
			case EXPEDITION:
				int idx = m_port.pm.sm.GetExpeditionWithGeneral(m_general);
				cost = m_port.GetBuyThroughExpeditionCost(idx);
				break;
	
				
			case UPGRADE: 
				cost = m_armory.GetBuyThroughCost();
				break;

			default:
				break;

		}
		return cost;
	}

	/// <summary>
	/// Remaining time for the same state that GetBuyoutCost prices, or 0 when no state applies.
	/// </summary>
	private double GetRemainingTime()
	{
		double time = 0;
		switch (m_buyThroughType)
		{
			case COOLDOWN:
				time = m_castle.GetGeneralCooldownRemainingTime(m_general);
				break;
			case EXPEDITION:
				int idx = m_port.pm.sm.GetExpeditionWithGeneral(m_general);
				time = m_port.GetExpeditionTimeLeft(idx);
				break;
			case UPGRADE:
				time = m_armory.GetResearchTimeLeft();
				break;
		}
		return time;
	}

	/// <summary>
	/// Full duration of that state, used as the denominator of the progress bar.
	/// </summary>
	private double GetTotalTime()
	{
		double time = 0;
		switch (m_buyThroughType)
		{
			case COOLDOWN:
				time = m_castle.GetGeneralMaxCooldown(m_general);
				break;
			case EXPEDITION:
				int idx = m_port.pm.sm.GetExpeditionWithGeneral(m_general);
				time = m_port.GetExpeditionTime(idx);
				break;
			case UPGRADE:
				time = m_armory.GetResearchTime(m_general);
				break;
		}
		return time;
	}

	/// <summary>
	/// Looks up the armory afresh instead of using m_armory, and allows it to be absent. When
	/// several states hold, research beats expedition, which beats cooldown, so a general that is
	/// both researching and cooling down is priced as research.
	/// </summary>
	private void CheckGeneralState()
	{
		EntityController armory = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);

		bool onCooldown = (m_castle.GetGeneralCooldownRemainingTime(m_general) > 0);
		bool onExpedition = m_port.pm.sm.GetAssignedGenerals().Contains(m_general);
		bool uden = false; 
		if (armory != null)
		{
            uden= armory.IsItemBeingResearched(m_general);
		}

		m_buyThroughType = -1;
        if (uden)
        {
            m_buyThroughType = UPGRADE;
        }
        else if (onExpedition)
		{
			m_buyThroughType = EXPEDITION;
		}
		else if (onCooldown)
		{
			m_buyThroughType = COOLDOWN;
		}
	}

	/// <summary>
	/// True when the castle or any general defender holds the general.
	/// </summary>
	private bool IsActive()
	{
		return m_castle.GetActiveGenerals().Contains(m_general) || IsOnDefenseSomewhere();
	}

	/// <summary>
	/// Scans every entity tagged general_defender. IsOnDefenseHere checks only m_generalDefender.
	/// </summary>
	private bool IsOnDefenseSomewhere()
	{	
		IList<EntityController> generalDefenderECs = Main.GetInstance().tagQuery.Get(TagEnum.general_defender);
		foreach (EntityController ec in generalDefenderECs)
		{
			if (ec.GetActiveGenerals().Contains(m_general))
			{
				return true;
			}
		}
			
		return false;
	}

	private bool IsOnDefenseHere()
	{
		if (m_generalDefender.GetActiveGenerals().Contains(m_general))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// The text names where the general is placed: the castle first, then the first defender
	/// holding it, else a generic active label.
	/// </summary>
	private string GetIsActiveText()
	{
		if (m_castle.GetActiveGenerals().Contains(m_general))
		{
			return Main.GetInstance().miscMessagesMgr.GetWithLoc("unavailable_general_castle");
		}
		else if (IsOnDefenseSomewhere())
		{	
			IList<EntityController> generalDefenderECs = Main.GetInstance().tagQuery.Get(TagEnum.general_defender);
			foreach (EntityController ec in generalDefenderECs)
			{
				if	(ec.GetActiveGenerals().Contains(m_general))
				{
					return string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("active_in"), ec.GetDisplayName());
				}
			}
		}
		return Main.GetInstance().miscMessagesMgr.GetWithLoc("train_generals_active_label");
	}

	/// <summary>
	/// resetPosition is passed on only to the defense window; the expedition window's refresh takes
	/// no argument.
	/// </summary>
	private void UpdateMasterUI(bool resetPosition = true)
	{
		if (m_uiID == 1)
		{
			WinMgr.GetInstance().expeditionWin.UpdateUI();
		}	
		else if (m_uiID == 3)
		{
			WinMgr.GetInstance().addGeneralOnDefenseWin.UpdateUI(resetPosition);
		}
	}

	/// <summary>
	/// Adds to slot m_id, so SetExpedition must run first. It then refreshes this card and the
	/// expedition window's slots and closes the picker.
	/// </summary>
	private void AddToExpedition()
	{
		m_castle.pm.sm.AddGeneralToExpedition(m_id, m_general);
		UpdateUI();
		WinMgr.GetInstance().expeditionWin.UpdateSlots();
		if (m_agwc != null) { m_agwc.gameObject.SetActive(false); }
	}

	/// <summary>
	/// When the defender is at its maxGenerals limit, the general at index 0 is removed first to
	/// make room. With a limit of 1 and one general placed, the new one replaces it. The general is
	/// then taken off the retrain list, the model saved and the entity updated, and the window
	/// refreshes without moving its scroll position.
	/// </summary>
	private void AddOnDefense()
	{
		if (m_generalDefender.GetActiveGenerals().Count > 0 &&
			m_generalDefender.GetActiveGenerals().Count >= m_generalDefender.c.generalDefenderHelperConfig.maxGenerals)
		{
			TagEnum activedGeneral = m_generalDefender.GetActiveGenerals()[0];
			m_generalDefender.RemoveTroop(activedGeneral);
		}

		m_generalDefender.SetActiveGeneral(m_general);
        m_generalDefender.pm.TryToRemoveFromRetrainGenerals(m_general);
        
        Main.GetInstance().SavePlayerModel();
        Main.GetInstance().UpdateEntity(m_generalDefender);
		UpdateMasterUI(false);
    }

	/// <summary>
	/// Removes only this general, then updates the entity and refreshes the window, keeping its
	/// scroll position.
	/// </summary>
	private void DeactivateOnDefense()
	{
		m_generalDefender.RemoveTroop(m_general);	
		Main.GetInstance().UpdateEntity(m_generalDefender);
		UpdateMasterUI(false);
	}
}
