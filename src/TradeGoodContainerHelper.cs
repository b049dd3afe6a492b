using System.Collections.Generic;

/// <summary>
/// Holds the trade good a building stores. In battle the held good is what an attacker can take
/// from it: InitLootableTradeGoodContainer names it, and the amount is the building's stat for it.
/// </summary>
public class TradeGoodContainerHelper
{
	private EntityController ec;

	private TagEnum m_lootableKey = TagEnum.NULL;

	public TradeGoodContainerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_lootableKey = TagEnum.NULL;
	}

	public void InitLootableTradeGoodContainer(TagEnum key)
	{
		m_lootableKey = key;
	}

	public TagEnum GetLootableKey()
	{
		return m_lootableKey;
	}

	public int GetAvailableBattleResources(TagEnum type)
	{
		return type == m_lootableKey ? ec.m_stats.Get(type) : 0;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		if (m_lootableKey == TagEnum.NULL)
		{
			return;
		}
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = ec.m_stats.Get(m_lootableKey);
		infoBarData.max = ec.m_maxStats.Get(m_lootableKey);
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_trade_good");
		infoBarData.spriteId = "icon_action_" + m_lootableKey.ToString();
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		FillInfoBarDataList(infoBarDataList);
	}
}
