/*
 * Fills one row of the war participant picker from a ClanMember and lets the leader switch that
 * member in or out. Init writes the row's labels and badge, wires the toggle button and ends by
 * calling UpdateUI, which colours the button from the member's status and preference. A click
 * flips worldWarStatus, tells the picker window to add or remove the member's id, sends the new
 * status to the server, then refreshes the window and this row. The window calls Init again
 * whenever a grid cell is bound to a member, so the same slot can show different members over
 * time.
 */
using System;
using UnityEngine;

public class WorldWarChooseParticipantsSlotController : MonoBehaviour
{
	/// <summary>
	/// Shared by every slot; black means the colour has not been captured yet, so the first Init
	/// stores the label's own colour before the local player's row switches it to white.
	/// </summary>
	private static Color originalNameColor = Color.black;

	public UILabel slotNumber;

	public UILabel level;

	public UISprite leagueBadge;

	public UILabel playerName;

	public UILabel allianceRank;

	public UILabel ageNationLabel;

	public GameObject activateButton;

	public UISprite activateSprite;

	public UILabel activateLabel;

	public GameObject inactiveSprite;

	/// <summary>
	/// Read by the click handler when the click happens, not when the handler is created, so after
	/// a re-Init the button acts on the newly bound member.
	/// </summary>
	private ClanMember m_member;

	public void Init(ClanMember member, int numberInList)
	{
		m_member = member;
		if (originalNameColor == Color.black)
		{
			originalNameColor = playerName.color;
		}
		// Assigning onClick replaces any handler from an earlier Init instead of stacking a second
		// one.
		UIEventListener.Get(activateButton).onClick = delegate
		{
			// Members without the preference cannot be toggled, so a click on their row does
			// nothing.
			if (m_member.worldWarPreference)
			{
				m_member.worldWarStatus = !m_member.worldWarStatus;
				if (m_member.worldWarStatus)
				{
					WinMgr.GetInstance().worldWarChooseParticipants.AddCombatant(m_member.id.id);
				}
				else
				{
					WinMgr.GetInstance().worldWarChooseParticipants.RemoveCombatant(m_member.id.id);
				}
				// The result passed to the callback is not used; the local status and the window's
				// count have already changed before the reply arrives.
				Main.GetInstance().GetServer().SetWorldWarStatus(Main.GetInstance().pm.GetClanId2(), m_member.id.id, m_member.worldWarStatus, delegate(bool success)
				{
				});
				WinMgr.GetInstance().worldWarChooseParticipants.UpdateUI(false);
				UpdateUI();
			}
		};
		slotNumber.text = (numberInList + 1).ToString() + ".";
		string spriteName = "League_Empty";
		// A badge is shown only when a league is set (above -1) and it is from the current season;
		// otherwise the empty badge is used. For example, league 2 and division 1 give
		// "League_2_1".
		if (m_member.league > -1 && LeagueMgr.instance.GetCurrentSeason() == m_member.season)
		{
			spriteName = "League_" + m_member.league + "_" + m_member.division;
		}
		leagueBadge.SetUISpriteNameUsingXmlId(spriteName);
		level.text = Main.GetInstance().pm.GetLevel((double)m_member.xp).ToString();
		// The local player's row gets a white label plus playerColor markup; every other row gets
		// the stored colour back, because the slot may earlier have shown the local player.
		if (m_member.id.id == Main.GetInstance().pm.GetPlayerID().id)
		{
			playerName.color = new Color(1f, 1f, 1f);
			playerName.text = UIMarkup.playerColor + Util.UnicodeUnEscape(m_member.id.name) + UIMarkup.endMarkup;
		}
		else
		{
			playerName.color = originalNameColor;
			playerName.text = Util.UnicodeUnEscape(m_member.id.name);
		}
		// The rank is lowercased into a message key, so a rank of "Leader" looks up
		// "alliance_rank_leader".
		allianceRank.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + m_member.rank.ToLower());
		if (NationConfig.Get(m_member.nation) != null)
		{
			ageNationLabel.text = Age.GetAgeName(m_member.age) + " - " + NationConfig.Get(m_member.nation).GetDisplayName();
		}
		else
		{
			ageNationLabel.text = Age.GetAgeName(m_member.age);
		}
		UpdateUI();
	}

	public void UpdateUI()
	{
		// Green "in" needs both flags. A member whose status is true but whose preference is false
		// still shows red "unavailable".
		if (m_member.worldWarStatus && m_member.worldWarPreference)
		{
			activateSprite.spriteName = "ButtonGreen";
			UIButton component = activateButton.GetComponent<UIButton>();
			component.normalSprite = "ButtonGreen";
			component.hoverSprite = "ButtonGreen";
			component.pressedSprite = "ButtonGreen";
			activateLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_in");
			activateLabel.effectColor = new Color(0.5f, 1f, 0f, 0.5f);
			inactiveSprite.SetActive(false);
			return;
		}
		activateSprite.spriteName = "ButtonRed";
		UIButton component2 = activateButton.GetComponent<UIButton>();
		component2.normalSprite = "ButtonRed";
		component2.hoverSprite = "ButtonRed";
		component2.pressedSprite = "ButtonRed";
		if (m_member.worldWarPreference)
		{
			activateLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_out");
			activateLabel.effectColor = new Color(1f, 0.5f, 0.25f, 0.5f);
		}
		else
		{
			activateLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_unavailable");
			activateLabel.effectColor = new Color(1f, 0.5f, 0.25f, 0.5f);
		}
		inactiveSprite.SetActive(true);
	}
}
