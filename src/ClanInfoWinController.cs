/*
 * Lists alliance members in a grid each time the window is enabled. OnEnable clears old slots and
 * asks the server for the player's alliance. In the callback it clones the template slot once per
 * member and repositions the grid. OnDisable clears the slots again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClanInfoWinController : MonoBehaviour
{
	[SerializeField]
	GameObject m_closeButton = null;

	[SerializeField]
	UIGrid m_grid = null;
	[SerializeField]
	GameObject m_slot = null;

	List<ClanInfoSlotController> m_slots = null;

	public void Init()
	{
		// The template is parented under the window and hidden, so only its clones appear in the
		// grid.
		Util.Parent(m_slot, gameObject);
		m_slot.gameObject.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, m_closeButton);
	}

	void OnEnable()
	{
		Reset();

		Main.GetInstance().GetServer().GetAllianceMembers(Main.GetInstance().pm.GetClanId2(), delegate(Alliance alliance)
		{
			// A missing alliance or member list leaves the grid empty.
			if(alliance == null || alliance.members == null)
			{
				return;
			}

			foreach (ClanMember clanMember in alliance.members)
			{
				ClanInfoSlotController controller = NGUITools.AddChild(m_grid.gameObject, m_slot.gameObject).GetComponent<ClanInfoSlotController>() as ClanInfoSlotController;
				controller.Init(clanMember);
				m_slots.Add(controller);
			}
			m_grid.Reposition();
		});
	}

	void OnDisable()
	{
		Reset();
	}

	public void UpdateUI()
	{
		foreach (ClanInfoSlotController slot in m_slots)
		{
			slot.UpdateUI();
		}
	}

	/// <summary>
	/// The first call only creates the list. Later calls destroy every slot before starting a new
	/// list.
	/// </summary>
	void Reset()
	{
		if(m_slots == null)
		{
			m_slots = new List<ClanInfoSlotController>();
			return;
		}

		foreach (ClanInfoSlotController slot in m_slots)
		{
			slot.gameObject.SetActive(false);
			NGUITools.Destroy(slot.gameObject);
		}

		m_slots = new List<ClanInfoSlotController>();
	}

}
