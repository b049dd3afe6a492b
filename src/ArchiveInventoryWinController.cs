using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The archive's inventory: one slot per consumable kind and level the game has, with how many
/// the player owns. Kinds the archive cannot use yet show the level they need.
/// </summary>
public class ArchiveInventoryWinController : MonoBehaviour
{
	/// <summary>
	/// One slot's data; consumable is null when the player owns none of that kind and level.
	/// </summary>
	public class ConsumableData
	{
		public ConsumableConfig config;
		public int level;
		public int count;
		public Consumable consumable;
	}

	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid slotGrid;
	public GameObject consumableSlot;

	private EntityController m_archive;
	private List<ConsumableSlotController> m_slots = new List<ConsumableSlotController>();

	void Awake()
	{
		Util.Parent(consumableSlot, gameObject);
		consumableSlot.SetActive(false);
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("archive_inventory_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	void OnEnable()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("archive_inventory_title");
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	public void SetArchive(EntityController archive)
	{
		m_archive = archive;
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (m_archive == null)
		{
			return;
		}
		List<ConsumableData> datas = GetConsumableDatas();

		for (int i = 0; i < datas.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(slotGrid.gameObject, consumableSlot);
				m_slots.Add(slot.GetComponent<ConsumableSlotController>());
			}
			m_slots[i].gameObject.SetActive(true);
			m_slots[i].Setup(datas[i], m_archive);
		}
		for (int i = datas.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		slotGrid.Reposition();
	}

	/// <summary>
	/// Every kind and level from the config, sorted by display weight then level, each with the
	/// count from the player's archive inventory.
	/// </summary>
	private List<ConsumableData> GetConsumableDatas()
	{
		Dictionary<Consumable, int> inventory = Main.GetInstance().player.GetArchiveInventory();
		List<ConsumableData> datas = new List<ConsumableData>();
		foreach (ConsumableConfig config in Main.gameConfig.consumables)
		{
			List<int> levels = new List<int>(config.levelAmounts.Keys);
			levels.Sort();
			foreach (int level in levels)
			{
				ConsumableData data = new ConsumableData();
				data.config = config;
				data.level = level;
				Consumable key = new Consumable(config.id, level);
				int count;
				if (inventory.TryGetValue(key, out count) && count > 0)
				{
					data.consumable = key;
					data.count = count;
				}
				datas.Add(data);
			}
		}
		datas.Sort(delegate(ConsumableData a, ConsumableData b)
		{
			int result = a.config.displayWeight.CompareTo(b.config.displayWeight);
			return result != 0 ? result : a.level.CompareTo(b.level);
		});
		return datas;
	}
}
