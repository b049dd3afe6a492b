using System.Collections.Generic;

/// <summary>
/// The event workshop's shipments (read like a shipment helper's "recipe" children), whether it
/// spawns a present, and the pick shown over it ("loot" or the workshop's own).
/// </summary>
public class EventPresentWorkshopHelperConfig
{
	public List<Shipment> shipments;

	public bool spawnPresent;

	public string guitarPickIcon;

	// the texts shown for it: "crate_airlift" or the present texts
	public string textSet;

	public EventPresentWorkshopHelperConfig(BXmlNode config)
	{
		shipments = new ShipmentHelperConfig(config).shipments;
		spawnPresent = Util.BXmlBool(config, "spawnPresent", false);
		guitarPickIcon = Util.BXmlString(config, "guitarPickIcon", string.Empty);
		textSet = Util.BXmlString(config, "textSet", string.Empty);
	}
}
