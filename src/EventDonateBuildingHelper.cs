/*
 * Reads a donate-capacity amount from the entity's config and shows it as a single info-bar row.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventDonateBuildingHelper
{
	EntityController m_ec;
	
	public EventDonateBuildingHelper(EntityController ec)
	{
		m_ec = ec;
	}
	
	public EventDonateBuildingHelperConfig Config()
	{
		return m_ec.c.eventDonateBuildingHelperConfig;
	}
	
	public int GetAmount()
    {
        return Config().amount;
    }
	
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList) {
        InfoBarData infoBarDataStepTimeDonateCapacity = new InfoBarData();
        infoBarDataStepTimeDonateCapacity.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donate_capacity");
        // The amount is shown with a leading plus, so 5 appears as "+5".
        infoBarDataStepTimeDonateCapacity.title = "+" + GetAmount().ToString();
        infoBarDataStepTimeDonateCapacity.spriteId = "icon_action_donate_capacity";
        infoBarDataList.Add(infoBarDataStepTimeDonateCapacity);
    }
}
