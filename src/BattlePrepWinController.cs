using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle preparation: the army the player is about to attack with, one slot per troop kind and
/// a last slot that adds troops, and the battle button that goes on to the attack. Anything that
/// changes the army marks the window dirty, and it is rebuilt on the next update.
/// </summary>
public class BattlePrepWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel armyLabel;
	public GameObject closeButton;
	public GameObject battleButton;
	public UILabel battleButtonLabel;
	public UIGrid troopGrid;
	public GameObject troopSlot;

	/// <summary>
	/// Set when the army changed; the window rebuilds on its next update.
	/// </summary>
	public bool isDirty;

	private BattlePrepSlotController m_blessingSlot;

	private System.Action m_onBattle;
	private List<BattlePrepSlotController> m_slots = new List<BattlePrepSlotController>();
	private BattlePrepSlotController m_addSlot;

	public void Init()
	{
		Util.Parent(troopSlot, gameObject);
		troopSlot.SetActive(false);
		// The blessing slot's add button opens the temple's trade window; it shows while a temple stands.
		m_blessingSlot = NGUITools.AddChild(troopGrid.gameObject, troopSlot).GetComponent<BattlePrepSlotController>();
		m_blessingSlot.InitBlessing();
		m_blessingSlot.Clear();
		m_blessingSlot.SetIsAddButton(true);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_title");
		battleButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_battle");
		UIEventListener.Get(battleButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("battle_prep_battle_click");
			if (!Main.GetInstance().troopMgr.HasTroops())
			{
				GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
				return;
			}
			System.Action onBattle = m_onBattle;
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
			if (onBattle != null)
			{
				onBattle();
			}
		};
	}

	/// <summary>
	/// onBattle runs when the player presses battle.
	/// </summary>
	public void SetBattleAction(System.Action onBattle)
	{
		m_onBattle = onBattle;
		isDirty = true;
	}

	void OnEnable()
	{
		isDirty = true;
		if (m_blessingSlot != null)
		{
			m_blessingSlot.gameObject.SetActive(Main.GetInstance().tagQuery.GetOne(TagEnum.temple) != null);
		}
		RailsMgr.Instance.OnBattlePrepScreenShown();
	}

	void Update()
	{
		if (isDirty)
		{
			isDirty = false;
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		TroopMgr troopMgr = Main.GetInstance().troopMgr;
		troopMgr.GatherTroops();
		int index = 0;
		foreach (TroopModel troop in troopMgr.GetTroops())
		{
			if (troop.numTroops <= 0)
			{
				continue;
			}
			if (index >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(troopGrid.gameObject, troopSlot);
				BattlePrepSlotController controller = slot.GetComponent<BattlePrepSlotController>();
				controller.InitTroop();
				m_slots.Add(controller);
			}
			m_slots[index].gameObject.SetActive(true);
			m_slots[index].EnableTroop(troop.troopType, troop.nation, troop.level, troop.numTroops);
			index++;
		}
		for (int i = index; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		// The add slot after the army opens training; the tutorial finds it by its name.
		if (m_addSlot == null)
		{
			m_addSlot = NGUITools.AddChild(troopGrid.gameObject, troopSlot).GetComponent<BattlePrepSlotController>();
			m_addSlot.InitTroop();
			m_addSlot.Clear();
			m_addSlot.SetIsAddButton(true, true);
		}
		m_addSlot.gameObject.SetActive(true);
		m_addSlot.transform.SetAsLastSibling();
		troopGrid.repositionNow = true;
		armyLabel.text = NumericFormatter.ToDelimitedString(troopMgr.GetTotalTroopPopulation(TagEnum.TROOPS)) + "/" + NumericFormatter.ToDelimitedString(troopMgr.GetTroopCapacity(TagEnum.TROOPS));
	}
}
