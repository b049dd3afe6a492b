/*
 * Reports a troop's damage reduction percentage and builds one info-bar entry listing affected
 * troops, rereading the entity controller's reduction config on every call.
 */
using System.Collections.Generic;
using System.Text;

public class TroopDamageReductionHelper
{
	public TroopDamageReductionHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public float GetPercentReduction(TagEnum troop)
	{
		// Unlisted troops get zero; every listed troop shares the single configured percentage.
		if (Config().GetTroops().Contains(troop))
		{
			return Config().GetPercentReduction();
		}
		return 0;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData ibd = new InfoBarData();
		// Current equals max, so the bar always shows full.
		ibd.current = 1f;
		ibd.max = 1f;
		ibd.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc( "action_sub_troop_reduction", Config().GetPercentReduction());
		ibd.title = GetTroopListForInfoWin();
		ibd.spriteId = "icon_troops_capacity";
		infoBarDataList.Add(ibd);
	}

	private string GetTroopListForInfoWin()
	{
		StringBuilder sb = new StringBuilder();
		List<TagEnum> troops = Config().GetTroops();
		for (int i = 0; i < troops.Count; i++)
		{
			// AppendLine leaves a trailing newline after the last name.
			sb.AppendLine(TroopConfig.GetDisplayName(troops[i]));
		}
		return sb.ToString();
	}

	private TroopDamageReductionConfig Config()
	{
		return ec.c.troopDamageReductionConfig;
	}

	private EntityController ec;
}
