/*
 * Reads a second-slot cost and its cost type from XML, with 0 and TagEnum.NULL as the defaults.
 */
using UnityEngine;

public class LibraryHelperConfig
{
	public LibraryHelperConfig(BXmlNode config)
	{
		this.secondSlotCost = Util.BXmlInt(config, "secondSlotCost", 0);
		this.secondSlotCostType = Util.BXmlTagEnum(config, "secondSlotCostType", TagEnum.NULL);
	}

	public int secondSlotCost;

	public TagEnum secondSlotCostType;
}
