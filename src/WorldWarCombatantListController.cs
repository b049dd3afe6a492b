/*
 * Shows a slide-in panel listing the alliance members who take part in the current war. Init runs
 * once, guarded by m_init: it parents the slot template, wires the close button and fetches the
 * members. The reply keeps only the ids that WorldWarMgr reports as war participants, sorts them
 * by xp and then id, both descending, and only then sets up the grid. ShowPanel plays the panel
 * tween forward and refreshes the grid once the list exists; ClosePanel plays the tween in
 * reverse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldWarCombatantListController : MonoBehaviour
{
	public GameObject grid;

	public GameObject playerSlot;

	public UILabel goodGuyTabLabel;

	public UISprite goodGuyTabCrest;

	public GameObject closeButton;

	public UITweener panelAnimation;

	/// <summary>
	/// Records the tween direction, so repeated ShowPanel calls do not replay the forward
	/// animation.
	/// </summary>
	private bool panelShown;

	public InfiniteScrollingGridHelper infiniteGrid = new InfiniteScrollingGridHelper();

	private bool m_init;

	public List<ClanMember> clanMembers;

	public void Init()
	{
		if (!m_init)
		{
			Util.Parent(playerSlot, base.gameObject);
			NGUITools.SetActive(playerSlot, false);
			panelShown = false;
			UIEventListener.Get(closeButton).onClick = delegate
			{
				ClosePanel();
			};
			PopulateAlliance();
			m_init = true;
		}
	}

	public void Reset()
	{
		infiniteGrid.Reset();
	}

	public void PopulateAlliance()
	{
		goodGuyTabLabel.text = Util.UnicodeUnEscape(Main.GetInstance().pm.GetAllianceName());
		goodGuyTabCrest.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
		int clanId = Main.GetInstance().pm.GetClanId2();
		Main.GetInstance().GetServer().GetAllianceMembers(clanId, delegate(Alliance alliance)
		{
			List<int> warParticipants = Main.GetInstance().worldWarMgr.GetWarParticipants();
			clanMembers = new List<ClanMember>();
			// A missing reply or member list leaves the list empty, as the picker window does.
			if (alliance != null && alliance.members != null)
			{
				foreach (ClanMember member in alliance.members)
				{
					if (warParticipants.Contains(member.id.id))
					{
						clanMembers.Add(member);
					}
				}
			}
			clanMembers.Sort(delegate(ClanMember a, ClanMember b)
			{
				int num = b.xp.CompareTo(a.xp);
				if (num == 0)
				{
					num = b.id.id.CompareTo(a.id.id);
				}
				return num;
			});
			// Cells outside the list are hidden. Shown cells are renamed with two-digit numbers
			// counted from 1, so element 4 becomes "05" and element 11 becomes "12".
			infiniteGrid.OnCellActivated = delegate(int gridElementNumber, GameObject gridSlot)
			{
				if (gridElementNumber < 0 || gridElementNumber >= clanMembers.Count)
				{
					gridSlot.SetActive(false);
				}
				else
				{
					ClanMember member2 = clanMembers[gridElementNumber];
					gridSlot.SetActive(true);
					gridSlot.GetComponent<WorldWarCombatantListSlotController>().Init(member2);
					int num = gridElementNumber + 1;
					gridSlot.name = ((num >= 10) ? num.ToString() : ("0" + num));
				}
			};
			// The grid is set up only when the reply arrives; a ShowPanel call before that skips
			// the refresh because clanMembers is still null.
			infiniteGrid.Init(grid, playerSlot, 20, clanMembers.Count, "WorldWarCombatantList");
		});
	}

	public void ShowPanel()
	{
		if (!panelShown)
		{
			panelAnimation.PlayForward();
			panelShown = true;
		}
		if (clanMembers != null)
		{
			infiniteGrid.SetNumTotalCells(clanMembers.Count);
			infiniteGrid.Update();
		}
	}

	public void ClosePanel()
	{
		panelAnimation.PlayReverse();
		panelShown = false;
	}

	public bool IsPanelShown()
	{
		return panelShown;
	}
}
