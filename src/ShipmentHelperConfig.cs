/*
 * Builds one Shipment for each recipe child of an XML node, in document order. Each recipe
 * supplies a name, a display name, and min and max levels. It also gives cost and reward pairs
 * read from name and amount, and a contents pair read from type and amount. Every amount is
 * wrapped with Shipment.shipmentCoefficients.
 */
using System.Collections.Generic;

public class ShipmentHelperConfig
{
	public ShipmentHelperConfig(BXmlNode config)
	{
		this.shipments = new List<Shipment>();
		foreach (BXmlNode bxmlNode in config.FindChildren("recipe"))
		{
			string name = Util.BXmlString(bxmlNode, "name", string.Empty);
			LocID displayNameID = Util.BXmlLocID(bxmlNode, "displayName", "displayNameID");
			int minLevel = Util.BXmlInt(bxmlNode, "minLevel", 0);
			int maxLevel = Util.BXmlInt(bxmlNode, "maxLevel", 0);
			KeyValuePair<TagEnum, FuzzedInt> keyValuePair = new KeyValuePair<TagEnum, FuzzedInt>(Util.BXmlTagEnum(bxmlNode.FindChild("cost"), "name", TagEnum.NULL), FuzzedInt.Create(ref Shipment.shipmentCoefficients, Util.BXmlInt(bxmlNode.FindChild("cost"), "amount", 0)));
			KeyValuePair<TagEnum, FuzzedInt> keyValuePair2 = new KeyValuePair<TagEnum, FuzzedInt>(Util.BXmlTagEnum(bxmlNode.FindChild("reward"), "name", TagEnum.NULL), FuzzedInt.Create(ref Shipment.shipmentCoefficients, Util.BXmlInt(bxmlNode.FindChild("reward"), "amount", 0)));
			// For its tag, contents reads the type attribute, while cost and reward read name; an
			// absent amount gives 0.
			KeyValuePair<TagEnum, FuzzedInt> keyValuePair3 = new KeyValuePair<TagEnum, FuzzedInt>(Util.BXmlTagEnum(bxmlNode.FindChild("contents"), "type", TagEnum.NULL), FuzzedInt.Create(ref Shipment.shipmentCoefficients, Util.BXmlInt(bxmlNode.FindChild("contents"), "amount", 0)));
			Shipment item = new Shipment(name, displayNameID, minLevel, maxLevel, keyValuePair, keyValuePair2, keyValuePair3)
			{
				name = name
			};
			this.shipments.Add(item);
		}
	}

	public List<Shipment> shipments;
}
