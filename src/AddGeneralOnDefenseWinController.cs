/*
 * Fills a window with one general slot per troop type of the fort and assigns a defending entity
 * to every slot. Init builds the slots and must run before OnShow, which calls SetGeneralDefender
 * on each slot and then refreshes them. While open, the window is listed with WinMgr.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddGeneralOnDefenseWinController : MonoBehaviour
{
	private List<AddGeneralSlotController> m_slots;

	public GameObject closeButton;

	public UILabel titleLabel;

	public UILabel subtitleLabel;

	public GameObject addGeneralGrid;

	public GameObject addGeneralSlotPrefab;

	public Transform scrollView;

	public void Init()
	{
		this.m_slots = new List<AddGeneralSlotController>();
		EntityController fort = Main.GetInstance().tagQuery.GetOne(TagEnum.fort);
		EntityController armory = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
		EntityController port = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
		// Slots follow the fort's troop-type order, and each slot is given the fort, armory and
		// port entities found by tag.
		List<TagEnum> troopTypes = new List<TagEnum>(fort.GetTroopTypes());
		this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_title");
		this.subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_defense_subtitle");
		foreach (TagEnum troopType in troopTypes)
		{
			GameObject gameObject = NGUITools.AddChild(this.addGeneralGrid, this.addGeneralSlotPrefab);
			AddGeneralSlotController slot = gameObject.GetComponent<AddGeneralSlotController>();
			// Each slot object is named after the number GetTroopLevel returns for its troop type.
			gameObject.name = Main.GetInstance().pm.GetTroopLevel(troopType).ToString();
			gameObject.SetActive(true);
			slot.Init(troopType, fort, armory, port, null, 3);
			this.m_slots.Add(slot);
		}
		// This replaces any scroll view assigned in the inspector with the "AnimationParent"
		// child; UpdateUI skips the reset if that child is missing.
		this.scrollView = base.transform.Find("AnimationParent");
		UIEventListener.Get(this.closeButton).onClick = delegate(GameObject go)
		{
			// Deactivating the window triggers OnDisable, which removes it from WinMgr's open
			// windows.
			base.gameObject.SetActive(false);
		};
	}

	public void OnShow(EntityController ec)
	{
		foreach (AddGeneralSlotController slot in this.m_slots)
		{
			slot.SetGeneralDefender(ec);
		}
		this.UpdateUI(true);
	}

	public void UpdateUI(bool resetPosition = true)
	{
		if (this.scrollView != null && resetPosition)
		{
			this.scrollView.GetComponent<UIScrollView>().ResetPosition();
		}
		foreach (AddGeneralSlotController slot in this.m_slots)
		{
			slot.UpdateUI();
		}
	}

	public void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(base.gameObject);
	}

	public void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
	}
}
