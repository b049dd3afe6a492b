/*
 * Reads a purchase cost, as a type and an amount, from the single "resource" child of the config
 * node.
 */
using UnityEngine;

public class PurchasedCollectibleHelperConfig
{
	public TagEnum costType;

	public int costAmount;

	public PurchasedCollectibleHelperConfig(BXmlNode config)
	{
		BXmlNode bXmlNode = config.FindChild("resource");
		// Both values come from the child node, not from config itself.
		costType = Util.BXmlTagEnum(bXmlNode, "costType", TagEnum.NULL);
		costAmount = Util.BXmlInt(bXmlNode, "costAmount", 0);
	}
}
