/*
 * Reports a toll generator's hourly gold for the info bars. The rate counts the player's toll
 * boost, while the next-level view compares base stats only.
 */
using System.Collections.Generic;

/// <summary>
/// A toll generator: it earns TOLL_GOLD gold an hour, raised by the player's boost_toll_bonus
/// percent, for the toll collector to gather.
/// </summary>
public class TollHelper
{
	private EntityController ec;

	public TollHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public int GetTollRate()
	{
		int rate = ec.m_stats.Get(TagEnum.TOLL_GOLD);
		// Integer percent with the remainder dropped. Example: 45 at a 10 percent boost gives 4950
		// / 100 = 49.
		return rate * (100 + ec.pm.GetTotalStat(TagEnum.boost_toll_bonus)) / 100;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = GetTollRate();
		infoBarData.max = 1f;
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_per_hour");
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		infoBarData.spriteId = "icon_action_GOLD";
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		// The base stat without the boost, so it matches the next level's value read from the
		// upgrade config.
		int current = ec.m_stats.Get(TagEnum.TOLL_GOLD);
		int next = UpgradeHelper.GetItemStatAtLevel(ec.c.upgradeHelperConfig, TagEnum.TOLL_GOLD, false, ec.GetLevel() + 1);
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = current;
		infoBarData.max = next;
		infoBarData.title = NumericFormatter.ToDelimitedString(current);
		infoBarData.changedAmount = NumericFormatter.ToDelimitedString(next - current);
		// The change is hidden when the next level produces the same amount.
		infoBarData.hideChange = (byte)(next == current ? 1 : 0);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		infoBarData.spriteId = "icon_action_GOLD";
		infoBarDataList.Add(infoBarData);
	}
}
