/*
 * Init stores the troop type and barracks, wires the buy button and draws the slot. UpdateUI reads
 * the troop's current level from the player each time, so a redraw shows the costs after an
 * upgrade. A tap goes to BuyTroop: it checks room in the army, then the cost, and only then pays,
 * queues the troop at this barracks, saves and refreshes the whole train window.
 */
using UnityEngine;

/// <summary>
/// One troop a barracks trains: picture, name, level, cost and training time. Tapping it pays
/// the cost and queues one troop while the army has room; SellTroop takes one back off the queue
/// and refunds it.
/// </summary>
public class TrainTroopSlotController : MonoBehaviour
{
	public UISprite troopSprite;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel costLabel;
	public UILabel timeLabel;
	public GameObject buyButton;

	private TagEnum m_type = TagEnum.NULL;
	private EntityController m_troopFactory;

	public void Init(TagEnum troopType, EntityController troopFactory)
	{
		m_type = troopType;
		m_troopFactory = troopFactory;
		UIEventListener.Get(buyButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("train_troop_" + Tag.GetStringFromTag(m_type));
			BuyTroop();
		};
		UpdateUI();
	}

	public string GetTroopName()
	{
		return Tag.GetStringFromTag(m_type);
	}

	public void UpdateUI()
	{
		PlayerModel pm = Main.GetInstance().pm;
		int level = pm.GetTroopLevel(m_type);
		TroopLevelConfig config = TroopConfig.GetLevelConfig(m_type, level);
		string spriteName = Util.GetUnitSpriteName(m_type, level, string.Empty);
		troopSprite.SetUISpriteNameUsingXmlId(spriteName);
		nameLabel.text = TroopConfig.GetDisplayName(m_type, pm.GetNation(), level);
		levelLabel.text = NumericFormatter.ToDelimitedString(level);
		// The cost turns to the error colour when the player holds less than it, e.g. a cost of
		// 500 with 300 held.
		string color = config.buildCostAmount > pm.GetTotalStat(config.buildCostType) ? UIMarkup.errorColor : string.Empty;
		costLabel.text = color + NumericFormatter.ToDelimitedString(config.buildCostAmount) + UIMarkup.GetResourceTextIcon(config.buildCostType);
		timeLabel.text = UIMarkup.GetTimeString(config.buildTime);
	}

	/// <summary>
	/// Refused when the army would pass its capacity or the cost cannot be paid.
	/// </summary>
	private void BuyTroop()
	{
		PlayerModel pm = Main.GetInstance().pm;
		int level = pm.GetTroopLevel(m_type);
		TroopLevelConfig config = TroopConfig.GetLevelConfig(m_type, level);
		TagEnum capStat = m_troopFactory.CapStat();
		int population = Main.GetInstance().troopMgr.GetTotalTroopPopulation(capStat);
		// Troops queued at every troop factory count, not just at this one.
		foreach (EntityController factory in Main.GetInstance().tagQuery.Get(TagEnum.troop_factory))
		{
			population += factory.GetEnqueuedTroopPopulation();
		}
		// Example: 20 trained, 8 queued and a troop of popValue 2 against a capacity of 30 gives
		// 30, which is not over, so it is allowed.
		if (population + config.popValue > Main.GetInstance().troopMgr.GetTroopCapacity(capStat))
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("traintroop_hit_limit") + UIMarkup.endMarkup);
			return;
		}
		if (pm.GetTotalStat(config.buildCostType) < config.buildCostAmount)
		{
			// The popup's follow-up calls BuyTroop again, so the capacity and cost checks run anew
			// after the shortfall is bought.
			System.Action retry = BuyTroop;
			WinMgr.GetInstance().ShowResourceBuyPopup(config.buildCostAmount - pm.GetTotalStat(config.buildCostType), config.buildCostType, "troops", Tag.GetStringFromTag(m_type), 1, retry);
			return;
		}
		// The cost is paid before the troop is queued, and the state is saved only after both.
		pm.SimSubtract(config.buildCostType, config.buildCostAmount);
		RailsMgr.Instance.OnPurchase(m_type, 1);
		m_troopFactory.GetTroopFactoryHelper().EnqueueTroop(m_type);
		pm.TryToRemoveFromRetrainArmy(m_type);
		Main.GetInstance().SavePlayerState();
		// The whole window is redrawn, not just this slot, because paying changes which of the
		// other slots can be afforded.
		RefreshWindow();
	}

	public void SellTroop()
	{
		m_troopFactory.GetTroopFactoryHelper().DequeueTroop(m_type);
		Main.GetInstance().SavePlayerState();
		// Only this slot is redrawn here, unlike after a purchase.
		UpdateUI();
	}

	private void RefreshWindow()
	{
		TrainTroopsWinController win = WinMgr.GetInstance().trainTroopsWin;
		win.UpdateQueueWin(true);
		win.UpdateMessageWin();
		win.RefreshSlots();
	}
}
