/*
 * Init hides the slot template, prepares the slides and wires the close button, and runs once
 * before SetSpellFactory. SetSpellFactory rebuilds the grid with one slot controller per spell
 * type of the factory, then RefreshSlots redraws every slot and the capacity label. Until a
 * factory is set, the capacity label is left as it is.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spell factory's train window: one slot per spell the factory makes and the spell capacity
/// used. Slides in and out beside the other train windows.
/// </summary>
public class TrainSpellsWinController : TrainSlideWinController
{
	public UILabel titleLabel;
	public UILabel capacityLabel;
	public GameObject closeButton;
	public UIGrid spellGrid;
	public GameObject spellSlot;

	private EntityController m_spellFactory;
	private List<TrainSpellsSlotController> m_slots = new List<TrainSpellsSlotController>();

	public void Init()
	{
		NGUITools.SetActive(spellSlot, false);
		InitSlides();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_spells_title");
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("train_spells_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	public void SetSpellFactory(EntityController spellFactory)
	{
		m_spellFactory = spellFactory;
		// Old slots are destroyed and forgotten before the rebuild, so calling this again for
		// another factory does not add to them, and RefreshSlots reaches only the new slots.
		Util.DestroyChildren(spellGrid.gameObject, false, 0);
		m_slots.Clear();
		foreach (TagEnum spellType in spellFactory.GetSpellTypes())
		{
			GameObject slot = NGUITools.AddChild(spellGrid.gameObject, spellSlot);
			// The clone copies the template's inactive state, so it has to be switched on here.
			slot.SetActive(true);
			TrainSpellsSlotController controller = slot.GetComponent<TrainSpellsSlotController>();
			controller.Init();
			controller.SetSpell(Tag.GetStringFromTag(spellType), spellFactory);
			m_slots.Add(controller);
		}
		spellGrid.Reposition();
		RefreshSlots();
	}

	public void RefreshSlots()
	{
		foreach (TrainSpellsSlotController slot in m_slots)
		{
			slot.UpdateUI();
		}
		UpdateCapacityLabel();
	}

	/// <summary>
	/// Spells held and queued against the player's spell capacity.
	/// </summary>
	public void UpdateCapacityLabel()
	{
		if (m_spellFactory == null)
		{
			return;
		}
		PlayerModel pm = Main.GetInstance().pm;
		// Example: 2 spells queued at the factory and 3 held, against SPELLS 5 plus BONUS_SPELLS
		// 1, reads 5/6.
		int current = m_spellFactory.GetEnqueuedSpellCount() + pm.GetTotalSpellCount();
		int max = pm.GetTotalStat(TagEnum.SPELLS) + pm.GetTotalStat(TagEnum.BONUS_SPELLS);
		capacityLabel.text = NumericFormatter.ToDelimitedString(current) + "/" + NumericFormatter.ToDelimitedString(max);
	}
}
