using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's troop tray: one slot per troop type the attacker brought, plus the donated troops
/// and the mercenary army. Tapping a slot makes it the one the next tap on the map drops; donated
/// troops and the mercenary army can each be dropped once.
/// </summary>
public class DeployTroopsWinController : MonoBehaviour
{
	public UIGrid slotGrid;
	public GameObject slotTemplate;

	private TroopMgr m_troopMgr;
	private List<DeployTroopsSlotController> m_slots = new List<DeployTroopsSlotController>();
	private DeployTroopsSlotController m_donatedSlot;
	private DeployTroopsSlotController m_mercenarySlot;

	public void Init(TroopMgr troopMgr)
	{
		m_troopMgr = troopMgr;
		slotTemplate.SetActive(false);
		UpdateUI();
	}

	/// <summary>
	/// The battle window shows the tray for each attack; it is rebuilt then from the troops brought.
	/// </summary>
	private void OnEnable()
	{
		if (m_troopMgr != null)
		{
			UpdateUI();
		}
	}

	private DeployTroopsSlotController GetSlot(int index)
	{
		while (m_slots.Count <= index)
		{
			GameObject slot = NGUITools.AddChild(slotGrid.gameObject, slotTemplate);
			DeployTroopsSlotController controller = slot.GetComponent<DeployTroopsSlotController>();
			controller.Init();
			UIEventListener.Get(slot).onClick = delegate(GameObject go)
			{
				Select(controller);
			};
			m_slots.Add(controller);
		}
		DeployTroopsSlotController result = m_slots[index];
		result.gameObject.SetActive(true);
		result.Reset();
		return result;
	}

	/// <summary>
	/// Rebuilds the tray from the troops still to drop; the first troop slot starts selected.
	/// </summary>
	public void UpdateUI()
	{
		m_troopMgr.GatherTroops();
		m_donatedSlot = null;
		m_mercenarySlot = null;

		int index = 0;
		foreach (TroopModel troop in m_troopMgr.GetTroops())
		{
			if (troop.numTroops <= 0 || TroopConfig.GetType(troop.troopType) == TagEnum.mercenary)
			{
				continue;
			}
			DeployTroopsSlotController slot = GetSlot(index++);
			slot.SetName(Tag.GetStringFromTag(troop.troopType));
			slot.SetType(troop.troopType);
			slot.SetLevel(troop.level);
			slot.SetCount(troop.numTroops);
			slot.IsDefaultSelection = index == 1;
			slot.UpdateUI();
		}

		PlayerModel pm = Main.GetInstance().pm;
		if (pm.HasDonatedTroops2())
		{
			m_donatedSlot = GetSlot(index++);
			m_donatedSlot.IsDonatedTroops = true;
			m_donatedSlot.SetName(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_donated"));
			m_donatedSlot.SetType(TagEnum.donated_troops);
			m_donatedSlot.SetCount(1);
			m_donatedSlot.UpdateUI();
		}
		if (m_troopMgr.GetTotalMercenaryPopulation() > 0)
		{
			m_mercenarySlot = GetSlot(index++);
			m_mercenarySlot.IsMercenaryArmy = true;
			m_mercenarySlot.SetName(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_mercenaries"));
			m_mercenarySlot.SetType(TagEnum.mercenary_army);
			m_mercenarySlot.SetCount(1);
			m_mercenarySlot.UpdateUI();
		}

		for (int i = index; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		slotGrid.Reposition();

		if (index > 0)
		{
			Select(m_slots[0]);
		}
	}

	private void Select(DeployTroopsSlotController selected)
	{
		foreach (DeployTroopsSlotController slot in m_slots)
		{
			slot.SetSelected(slot == selected);
			slot.UpdateUI();
		}
		GameInputArbitrator input = Main.GetInstance().GameInput;
		input.SetDonatedTroopsSelected(selected.IsDonatedTroops);
		input.SetMercenaryArmySelected(selected.IsMercenaryArmy);
		if (!selected.IsDonatedTroops && !selected.IsMercenaryArmy)
		{
			m_troopMgr.SetActiveTroopType(selected.GetTagType());
		}
		selected.OnClick();
	}

	/// <summary>
	/// Donated troops drop once; their slot empties and the selection goes back to the troops.
	/// </summary>
	public void OnDonatedTroopsDeployed()
	{
		ClearOneShotSlot(m_donatedSlot);
	}

	public void OnMercenaryArmyDeployed()
	{
		ClearOneShotSlot(m_mercenarySlot);
	}

	private void ClearOneShotSlot(DeployTroopsSlotController slot)
	{
		if (slot == null)
		{
			return;
		}
		slot.SetCount(0);
		slot.SetSelected(false);
		slot.UpdateUI();
		GameInputArbitrator input = Main.GetInstance().GameInput;
		input.SetDonatedTroopsSelected(false);
		input.SetMercenaryArmySelected(false);
		if (m_slots.Count > 0 && m_slots[0] != slot && m_slots[0].gameObject.activeSelf)
		{
			Select(m_slots[0]);
		}
	}
}
