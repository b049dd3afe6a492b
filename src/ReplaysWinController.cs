/*
 * Runs the replays modal: Init reparents and hides the slot template and registers the window with
 * its close button, UpdateUI refreshes each listed slot, and enabling or disabling the window
 * clears the slot list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplaysWinController : MonoBehaviour {
	[SerializeField] private GameObject m_closeButton;
	[SerializeField] private GameObject m_slot;
	[SerializeField] private UIGrid m_grid;

	private List<ReplaysSlotController> m_slots;



	public void Init() {
		m_slot.Parent( gameObject );
		m_slot.gameObject.SetActive( false );
		WinMgr.ModalInitHelper( gameObject, m_closeButton );
	}

	private void OnEnable() {
		Reset();
	}

	private void OnDisable() {
		Reset();
	}

	public void UpdateUI() {
		foreach (ReplaysSlotController item in m_slots) {
			item.UpdateUI();
		}
	}

	private void Reset() {
		// The first call only creates the list, so UpdateUI finds a list once the window has been
		// enabled.
		if (m_slots == null) {
			m_slots = new List<ReplaysSlotController>();
			return;
		}

		foreach (ReplaysSlotController item in m_slots) {
			item.gameObject.SetActive( false );
			NGUITools.Destroy( item.gameObject );
		}
		m_slots = new List<ReplaysSlotController>();
	}
}
