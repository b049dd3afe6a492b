using System.Collections.Generic;

/// <summary>
/// A coalition's building: its info bars list the effects the coalition gives at the player's
/// level with it.
/// </summary>
public class CoalitionHelper
{
	private EntityController ec;

	public CoalitionHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public CoalitionHelperConfig Config()
	{
		return ec.c.coalitionHelperConfig;
	}

	public int GetCoalitionLevel()
	{
		return ec.pm.GetCoalitionLevel(ec.entityId);
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		int level = GetCoalitionLevel();
		if (level <= 0)
		{
			return;
		}
		foreach (BoostEffectConfig effect in Config().GetEffects(level))
		{
			if (!effect.shouldShow)
			{
				continue;
			}
			InfoBarData infoBarData = new InfoBarData();
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectTitle);
			infoBarData.title = "+" + effect.amount + (effect.isPercent ? "%" : string.Empty);
			infoBarData.spriteId = effect.effectSpriteID;
			infoBarData.hideChange = 1;
			infoBarDataList.Add(infoBarData);
		}
	}
}
