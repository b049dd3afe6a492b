/*
 * Lets an alliance leader choose which members enter a world war and then start the opponent
 * search. Show clears the count and the id set, fetches the alliance members from the server,
 * sorts them, and counts those already marked in. Slot rows call AddCombatant or RemoveCombatant
 * and then UpdateUI as the leader toggles them. UpdateUI works out thresholds from the config list
 * worldWarCombatants and turns the start button green only when the count is a positive multiple
 * of the lower threshold. Init must run before Show, because Init creates m_participants, which
 * Reset clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldWarChooseParticipantsWinController : MonoBehaviour
{
	/// <summary>
	/// Static, so every instance of this window shares one scroller and its cell callback.
	/// </summary>
	private static InfiniteScrollingGridHelper infScroller = new InfiniteScrollingGridHelper();

	private WorldWarMgr m_worldWarMgr;

	/// <summary>
	/// Updated together with m_participants by the fetch loop and by AddCombatant and
	/// RemoveCombatant; the thresholds and the start check read this count, not the size of the
	/// set.
	/// </summary>
	private int m_combatants;

	private HashSet<int> m_participants;

	public GameObject grid;

	public GameObject playerSlot;

	public UILabel titleLabel;

	public UILabel infoTitle;

	public UILabel infoBody;

	public UISprite allianceCrest;

	public UILabel totalLabel;

	public UILabel totalTitleLabel;

	public UILabel instructionLabel;

	public GameObject startWarButton;

	public UISprite startWarBackground;

	public UILabel startWarLabel;

	public GameObject closeButton;

	private Color green = new Color(0.55f, 0.96f, 0.38f);

	private Color red = new Color(0.98f, 0.37f, 0.25f);

	public List<ClanMember> m_allianceMembers;

	public void Init()
	{
		m_worldWarMgr = Main.GetInstance().worldWarMgr;
		Util.Parent(playerSlot, base.gameObject);
		NGUITools.SetActive(playerSlot, false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_title");
		startWarLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_start_button");
		infoTitle.gameObject.SetActive(false);
		m_participants = new HashSet<int>();
		UIEventListener.Get(startWarButton).onClick = delegate
		{
			int lowerCombatantThreshold = GetLowerCombatantThreshold();
			// This is the same condition that makes UpdateUI show the button green, so a click on
			// the grey button does nothing.
			if (lowerCombatantThreshold > 0 && m_combatants > 0 && m_combatants % lowerCombatantThreshold == 0)
			{
				// When the lower threshold equals the last config entry, a yes/no popup must be
				// accepted before the search starts; smaller sizes start it at once.
				int num = m_worldWarMgr.GetConfig().worldWarCombatants[m_worldWarMgr.GetConfig().worldWarCombatants.Count - 1];
				if (lowerCombatantThreshold == num)
				{
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_long_queue_confirm_title");
					string secondaryMessage = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_long_queue_confirm_body"), num);
					WinMgr.GetInstance().ShowYesNoPopup(title, secondaryMessage, BeginSearchForOpponent);
				}
				else
				{
					BeginSearchForOpponent();
				}
			}
		};
		UIEventListener.Get(closeButton).onClick = delegate
		{
			WinMgr.GetInstance().HideWorldWarChooseParticipants();
		};
		InitAllianceMembersList();
	}

	private void BeginSearchForOpponent()
	{
		m_worldWarMgr.BeginSearchForOpponent(m_participants);
		WinMgr.GetInstance().worldWarHud.UpdateUI();
		WinMgr.GetInstance().HideWorldWarChooseParticipants();
		SendWarAnalytics();
	}

	private void InitAllianceMembersList()
	{
		// Maps a cell index to the member at that position in the sorted list; nothing is bound
		// while the list is still null.
		infScroller.OnCellActivated = delegate(int gridElementNumber, GameObject gridSlot)
		{
			if (m_allianceMembers != null)
			{
				ClanMember member = m_allianceMembers[gridElementNumber];
				WorldWarChooseParticipantsSlotController component = gridSlot.GetComponent<WorldWarChooseParticipantsSlotController>();
				component.Init(member, gridElementNumber);
			}
		};
		// At Init the members may not be loaded yet, so the grid starts with zero cells and
		// UpdateUI sets the real count later.
		if (m_allianceMembers != null)
		{
			infScroller.Init(grid, playerSlot, 10, m_allianceMembers.Count, "WorldWarChooseParticpantWin");
		}
		else
		{
			infScroller.Init(grid, playerSlot, 10, 0, "WorldWarChooseParticpantWin");
		}
	}

	private void UpdateAllianceMembersList(bool resetToOrigin)
	{
		int clanId = Main.GetInstance().pm.GetClanId2();
		// The grid stays hidden while the request is pending and is shown again in the reply, even
		// if the reply is empty.
		grid.SetActive(false);
		Main.GetInstance().GetServer().GetAllianceMembers(clanId, delegate(Alliance alliance)
		{
			grid.SetActive(true);
			// A reply is dropped if it is empty or if the player's clan changed after the request;
			// UpdateUI still runs either way.
			if (alliance != null && Main.GetInstance().pm.GetClanId2() == clanId && alliance.members != null)
			{
				m_allianceMembers = alliance.members;
				// Highest xp first; when xp is equal, the higher id comes first, so the order is
				// stable between fetches.
				m_allianceMembers.Sort(delegate(ClanMember a, ClanMember b)
				{
					int num = b.xp.CompareTo(a.xp);
					if (num == 0)
					{
						num = b.id.id.CompareTo(a.id.id);
					}
					return num;
				});
				// This adds to m_combatants without clearing it first; Show calls Reset before
				// fetching, so the count starts from zero.
				foreach (ClanMember allianceMember in m_allianceMembers)
				{
					if (allianceMember.worldWarPreference && allianceMember.worldWarStatus)
					{
						m_combatants++;
						m_participants.Add(allianceMember.id.id);
					}
				}
			}
			UpdateUI(resetToOrigin);
		});
	}

	private void SendWarAnalytics()
	{
		Analytics.GetEvent<WarEvent>().StartWar();
		foreach (int participant in m_participants)
		{
			Analytics.GetEvent<WarUserEvent>().LeaderOptIn(participant);
		}
	}

	/// <summary>
	/// Needs m_participants, which Init creates.
	/// </summary>
	public void Reset()
	{
		m_combatants = 0;
		m_participants.Clear();
	}

	public void Show()
	{
		Reset();
		UpdateAllianceMembersList(true);
	}

	public void UpdateUI(bool resetToOrigin)
	{
		int lowerCombatantThreshold = GetLowerCombatantThreshold();
		int upperCombatantThreshold = GetUpperCombatantThreshold();
		infoBody.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_combatants_body");
		totalLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_total"), m_combatants);
		totalTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_total_title");
		// Example with worldWarCombatants [5, 10, 15]: a count of 10 gives a lower threshold of 10
		// and 10 % 10 == 0, so the label is green. A count of 12 also gives a lower threshold of
		// 10, but the remainder is 2, so it is red.
		if (lowerCombatantThreshold > 0 && m_combatants > 0 && m_combatants % lowerCombatantThreshold == 0)
		{
			instructionLabel.color = green;
			instructionLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_instruction_complete"), lowerCombatantThreshold, lowerCombatantThreshold);
		}
		else
		{
			instructionLabel.color = red;
			// An upper threshold equal to the first entry means the count is below the smallest
			// size. For example, a count of 3 gives both thresholds 5, so only the minimum is
			// shown.
			if (upperCombatantThreshold == m_worldWarMgr.GetConfig().worldWarCombatants[0])
			{
				instructionLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_instruction_min"), lowerCombatantThreshold);
			}
			else
			{
				instructionLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_instruction"), lowerCombatantThreshold, upperCombatantThreshold);
			}
		}
		allianceCrest.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
		if (lowerCombatantThreshold > 0 && m_combatants > 0 && m_combatants % lowerCombatantThreshold == 0)
		{
			startWarBackground.spriteName = "ButtonGreen";
			UIButton component = startWarButton.GetComponent<UIButton>();
			component.normalSprite = "ButtonGreen";
			component.hoverSprite = "ButtonGreen";
			component.pressedSprite = "ButtonGreen";
			totalLabel.color = new Color(0.5f, 1f, 0f);
		}
		else
		{
			startWarBackground.spriteName = "ButtonDEAD";
			UIButton component2 = startWarButton.GetComponent<UIButton>();
			component2.normalSprite = "ButtonDEAD";
			component2.hoverSprite = "ButtonDEAD";
			component2.pressedSprite = "ButtonDEAD";
			totalLabel.color = new Color(1f, 0.37f, 0.25f);
		}
		// The scroller is only resized once members have loaded.
		if (m_allianceMembers != null)
		{
			infScroller.SetNumTotalCells(m_allianceMembers.Count);
			infScroller.Update(resetToOrigin);
		}
	}

	public void AddCombatant(int playerID)
	{
		m_combatants++;
		m_participants.Add(playerID);
	}

	public void RemoveCombatant(int playerID)
	{
		m_combatants--;
		m_participants.Remove(playerID);
	}

	/// <summary>
	/// Returns the smallest entry that is greater than the count (count / entry == 0 when the entry
	/// is positive and larger), starting from the last entry. With [5, 10, 15], a count of 12 gives
	/// 15; a count of 20 keeps the last entry, 15.
	/// </summary>
	private int GetUpperCombatantThreshold()
	{
		int num = m_worldWarMgr.GetConfig().worldWarCombatants[m_worldWarMgr.GetConfig().worldWarCombatants.Count - 1];
		foreach (int worldWarCombatant in m_worldWarMgr.GetConfig().worldWarCombatants)
		{
			if (m_combatants / worldWarCombatant == 0 && num > worldWarCombatant)
			{
				num = worldWarCombatant;
			}
		}
		return num;
	}

	/// <summary>
	/// Returns the largest entry with entry &lt;= count &lt; 2 * entry, falling back to the first
	/// entry. With [5, 10, 15], a count of 12 gives 10 (12 / 5 is 2, so 5 is skipped), and a count
	/// of 3 gives 5.
	/// </summary>
	private int GetLowerCombatantThreshold()
	{
		int num = m_worldWarMgr.GetConfig().worldWarCombatants[0];
		foreach (int worldWarCombatant in m_worldWarMgr.GetConfig().worldWarCombatants)
		{
			if (m_combatants / worldWarCombatant == 1 && num < worldWarCombatant)
			{
				num = worldWarCombatant;
			}
		}
		return num;
	}

	private void OnEnable()
	{
		// Registers the window with WinMgr, using HideWorldWarChooseParticipants as its close
		// action; OnDisable removes it again.
		WinMgr.GetInstance().AddOpenedWindowWithAction(base.gameObject, WinMgr.GetInstance().HideWorldWarChooseParticipants);
	}

	private void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
	}
}
