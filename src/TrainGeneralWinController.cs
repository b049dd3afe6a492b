using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The generals' train window of a castle: one slot per general the castle trains, with its cost.
/// Training one pays its cost and queues it at the castle, which it joins when its training time
/// is up (TroopFactoryHelper). A general already in the castle or training, or one past the
/// castle's room (GENERALS), is refused, as is one the player can't pay for (the shortfall is
/// offered for crowns). Slides in and out beside the other train windows.
/// </summary>
public class TrainGeneralWinController : TrainSlideWinController
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid generalGrid;
	// The slot template, with its children "nameLabel", "costLabel" and "trainButton".
	public GameObject generalSlot;

	private EntityController m_castle;
	private Dictionary<TagEnum, GameObject> m_slots = new Dictionary<TagEnum, GameObject>();

	void Awake()
	{
		Util.Parent(generalSlot, gameObject);
		NGUITools.SetActive(generalSlot, false);
		InitSlides();
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("train_general_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	void OnEnable()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_general_title");
	}

	public void SetCastle(EntityController castle)
	{
		m_castle = castle;
		Util.DestroyChildren(generalGrid.gameObject, false, 0);
		m_slots.Clear();
		foreach (TagEnum general in castle.GetTroopTypes())
		{
			GameObject slot = NGUITools.AddChild(generalGrid.gameObject, generalSlot);
			slot.name = Tag.GetStringFromTag(general);
			slot.SetActive(true);
			TagEnum type = general;
			UIEventListener.Get(slot.transform.Find("trainButton").gameObject).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("train_general_" + Tag.GetStringFromTag(type));
				TrainGeneral(type);
			};
			m_slots[general] = slot;
		}
		generalGrid.Reposition();
		UpdateUI();
	}

	public void UpdateUI()
	{
		PlayerModel pm = Main.GetInstance().pm;
		foreach (KeyValuePair<TagEnum, GameObject> slot in m_slots)
		{
			TroopLevelConfig config = TroopConfig.GetLevelConfig(slot.Key, pm.GetTroopLevel(slot.Key));
			slot.Value.transform.Find("nameLabel").GetComponent<UILabel>().text = TroopConfig.GetDisplayName(slot.Key, pm.GetTroopLevel(slot.Key));
			string cost = (config.buildCostAmount > pm.GetTotalStat(config.buildCostType) ? UIMarkup.errorColor : string.Empty) + NumericFormatter.ToDelimitedString(config.buildCostAmount) + UIMarkup.GetResourceTextIcon(config.buildCostType);
			slot.Value.transform.Find("costLabel").GetComponent<UILabel>().text = IsTrainedOrTraining(slot.Key) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("train_generals_active_label") : cost;
		}
	}

	private bool IsTrainedOrTraining(TagEnum general)
	{
		return m_castle.GetActiveGenerals().Contains(general) || m_castle.GetTroopBuckets().Exists(bucket => bucket.Type == general);
	}

	private void TrainGeneral(TagEnum general)
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (IsTrainedOrTraining(general))
		{
			return;
		}
		if (m_castle.GetActiveGenerals().Count + m_castle.GetTroopBuckets().Count >= pm.GetTotalMaxStat(TagEnum.GENERALS))
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_object_limit") + UIMarkup.endMarkup);
			return;
		}
		TroopLevelConfig config = TroopConfig.GetLevelConfig(general, pm.GetTroopLevel(general));
		if (pm.GetTotalStat(config.buildCostType) < config.buildCostAmount)
		{
			WinMgr.GetInstance().ShowResourceBuyPopup(config.buildCostAmount - pm.GetTotalStat(config.buildCostType), config.buildCostType, "generals", Tag.GetStringFromTag(general), 1, delegate { TrainGeneral(general); });
			return;
		}
		pm.SimSubtract(config.buildCostType, config.buildCostAmount);
		m_castle.GetTroopFactoryHelper().EnqueueTroop(general);
		Main.GetInstance().SavePlayerState();
		UpdateUI();
		WinMgr.GetInstance().UpdateNavgrid();
	}
}
