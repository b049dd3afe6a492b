/// <summary>
/// The shipments a building can send, from its ShipmentHelperConfig recipes.
/// </summary>
public class ShipmentHelper
{
	private EntityController ec;

	public ShipmentHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public ShipmentHelperConfig Config()
	{
		return ec.c.shipmentHelperConfig;
	}

	public Shipment GetShipment(string recipeName)
	{
		foreach (Shipment shipment in Config().shipments)
		{
			if (shipment.name == recipeName)
			{
				return shipment;
			}
		}
		return null;
	}

	/// <summary>
	/// The localized name of the named recipe, or empty when the building has no such recipe.
	/// </summary>
	public string GetRecipeDisplayName(string recipeName)
	{
		Shipment shipment = GetShipment(recipeName);
		return shipment != null ? LocMgr.instance.Get(shipment.displayNameID) : string.Empty;
	}
}
