/*
 * Reads a supply drop's loot table name, box title id, box sprite names and guitar pick icon from
 * its node; an empty class sits alongside it.
 */
using UnityEngine;

/// <summary>
/// Stores the necessary details to be able to build a supply drop.
/// </summary>
public class SupplyDropHelperConfig
{
	public string lootTable;
	public string boxTitleId;
	public string boxBaseSprite;
	public string boxTopOpen;
	public string boxTopClosed;
	public GuitarPick.Icon guitarPickId;

	public SupplyDropHelperConfig(BXmlNode config)
	{
		lootTable = Util.BXmlString(config, "lootTable", string.Empty);
		boxTitleId = Util.BXmlString(config, "boxTitleId", string.Empty);
		boxBaseSprite = Util.BXmlString(config, "boxBaseSprite", string.Empty);
		boxTopOpen = Util.BXmlString(config, "boxTopOpen", string.Empty);
		boxTopClosed = Util.BXmlString(config, "boxTopClosed", string.Empty);
		// Every string defaults to empty when its attribute is absent, while the icon defaults to
		// Loot.
		guitarPickId = Util.BXmlEnum<GuitarPick.Icon>(config, "guitarPickId", GuitarPick.Icon.Loot);
	}
}

public class SupplyDropBuildingHelperConfig
{
}
