using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map editor: while open the game is in map-editor mode, and a tray lists every kind of object
/// on the map with its count. Moved objects are saved where they land; a bad spot sends them back.
/// </summary>
public class MapEditorWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel infoLabel;
	public GameObject closeButton;
	public UIGrid slotGrid;
	public GameObject slotTemplate;

	private List<MapEditorSlotData> m_slotDatas = new List<MapEditorSlotData>();
	private List<MapEditorSlotController> m_slots = new List<MapEditorSlotController>();

	void Awake()
	{
		Util.Parent(slotTemplate, gameObject);
		slotTemplate.SetActive(false);
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("map_editor_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	void OnEnable()
	{
		GlobalVars.inMapEditorMode = true;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_title");
		infoLabel.text = string.Empty;
		BuildSlots();
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
	}

	void OnDisable()
	{
		GlobalVars.inMapEditorMode = false;
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	/// <summary>
	/// One slot per kind and level of object on the map, sorted by name.
	/// </summary>
	private void BuildSlots()
	{
		m_slotDatas.Clear();
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (Util.IsTroop(ec.entityId))
			{
				continue;
			}
			MapEditorSlotData match = null;
			foreach (MapEditorSlotData data in m_slotDatas)
			{
				if (data.IsEntityMatch(ec))
				{
					match = data;
					break;
				}
			}
			if (match == null)
			{
				m_slotDatas.Add(new MapEditorSlotData(ec));
			}
			else
			{
				match.AddEntity(ec);
			}
		}
		m_slotDatas.Sort(new CompareMapEditorSlotsData());

		// Slot objects are reused in order; spare ones are hidden.
		for (int i = 0; i < m_slotDatas.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(slotGrid.gameObject, slotTemplate);
				if (slot.GetComponent<InputHandler>() == null)
				{
					slot.AddComponent<InputHandler>();
				}
				m_slots.Add(slot.GetComponent<MapEditorSlotController>());
			}
			MapEditorSlotData slotData = m_slotDatas[i];
			m_slots[i].gameObject.SetActive(true);
			m_slots[i].Init(ref slotData, OnSlotClick);
		}
		for (int i = m_slotDatas.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		slotGrid.Reposition();
	}

	private void OnSlotClick(MapEditorSlotController slot)
	{
		ShowInfo(slot.GetFirstEntity());
	}

	private void ShowInfo(EntityController ec)
	{
		infoLabel.text = ec == null ? string.Empty : ec.GetDisplayName() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_level") + ec.GetLevel();
	}

	public void OnObjectClick(EntityController picked)
	{
		ShowInfo(picked);
	}

	public void OnObjectMove(EntityController ec, bool validLocation)
	{
		infoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(validLocation ? "map_editor_valid_placement" : "global_cant_place");
	}

	/// <summary>
	/// The object is saved at its new spot.
	/// </summary>
	public void OnValidPlacement(EntityController ec, Vector3 originalPosition)
	{
		Main.GetInstance().UpdateEntity(ec);
		ShowInfo(ec);
	}

	/// <summary>
	/// The object goes back to where it was picked up.
	/// </summary>
	public void OnInvalidPlacement(EntityController ec)
	{
		ec.MoveSelectionBack();
		GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_place"));
	}
}
