/*
 * Builds and owns the general picker. Init destroys any previous slots, creates one slot per troop
 * type of the fort, hands each the fort, armory, port and this window, then draws them all.
 * SetExpedition runs Init only when needed and passes the expedition slot index to every slot.
 * Reset only clears the flag, so the next SetExpedition rebuilds the slots.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddGeneralWinController : MonoBehaviour
{
	List<AddGeneralSlotController> m_slots;
	int m_id;

	public GameObject closeButton;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public GameObject addGeneralGrid;
	public GameObject addGeneralSlotPrefab;

	public Transform scrollView;

	private bool m_inited = false;

	public void Reset()
	{
		m_inited = false;
	}

	public void Init()
	{
		// Old slots are destroyed first so that repeated Init calls don't stack duplicates in the
		// grid.
		if (m_slots != null)
		{
			foreach (AddGeneralSlotController oldSlot in m_slots)
			{
				if (oldSlot != null) { NGUITools.Destroy(oldSlot.gameObject); }
			}
		}
		m_slots = new List<AddGeneralSlotController>();

		EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.fort);
		EntityController armory = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
		EntityController port = Main.GetInstance().tagQuery.GetOne(TagEnum.port);

		List<TagEnum> generals = new List<TagEnum>(castle.GetTroopTypes());		

		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_title");
		subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_subtitle");

		foreach (TagEnum general in generals)
		{
			GameObject slotGO = NGUITools.AddChild(addGeneralGrid, addGeneralSlotPrefab);
			AddGeneralSlotController agsc = slotGO.GetComponent<AddGeneralSlotController>();
			slotGO.name = Main.GetInstance().pm.GetTroopLevel(general).ToString();
			slotGO.SetActive(true);
			agsc.Init(general, castle, armory, port, this);
			m_slots.Add(agsc);
		}

		// scrollView is replaced by the AnimationParent child, and UpdateUI expects a UIScrollView
		// on it.
		scrollView = transform.Find("AnimationParent");

		UIEventListener.Get(closeButton).onClick = delegate (GameObject go)
		{
			gameObject.SetActive(false);
		};

		m_inited = true;
		UpdateUI();
	}

	public void SetExpedition(int id)
	{
		if (!m_inited) { Init(); }

		m_id = id;
		foreach (AddGeneralSlotController agsc in m_slots)
		{
			agsc.SetExpedition(m_id);
		}
	}

	/// <summary>
	/// Init must have run first, because m_slots is only created there.
	/// </summary>
	public void UpdateUI()
	{
		if (scrollView != null)
		{
			scrollView.GetComponent<UIScrollView>().ResetPosition();
		}
		foreach (AddGeneralSlotController agsc in m_slots)
		{
			agsc.UpdateUI();
		}
	}

	/// <summary>
	/// Registers with the window manager while visible, so it is tracked as an open window.
	/// </summary>
	public void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}
	
	public void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
