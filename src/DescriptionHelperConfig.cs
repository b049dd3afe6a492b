/*
 * Reads localization IDs for names and texts from an XML node and resolves them through LocMgr on
 * request. Besides the single IDs, it keeps per-level name and text lists built from displayName
 * children. The EntityController overloads index these lists with the entity's level.
 */
using System.Collections.Generic;

public class DescriptionHelperConfig
{
	private LocID displayNameID;
	private LocID altDisplayNameID;
	private LocID descriptionID;
	private LocID strengthDescID;
	private LocID weaknessDescID;
	private List<LocID> displayNamesIDs;
	private List<LocID> descriptionIDs;

	public DescriptionHelperConfig(BXmlNode config)
	{
		displayNameID = Util.BXmlLocID(config, "displayName", "displayNameID");
		altDisplayNameID = Util.BXmlLocID(config, "altDisplayName", "altDisplayNameID");
		descriptionID = Util.BXmlLocID(config, "text", "textID");
		strengthDescID = Util.BXmlLocID(config, "strengthDesc", "strengthDescID");
		weaknessDescID = Util.BXmlLocID(config, "weaknessDesc", "weaknessDescID");
		displayNamesIDs = new List<LocID>();
		descriptionIDs = new List<LocID>();
		// Every displayName child adds a name and a text entry (EMPTY when absent), so
		// descriptionIDs stays aligned with displayNamesIDs.
		foreach (BXmlNode config2 in config.FindChildren("displayName"))
		{
			LocID item = Util.BXmlLocID(config2, "name", "nameID");
			LocID item2 = Util.BXmlLocID(config2, "text", "textID");
			displayNamesIDs.Add(item);
			descriptionIDs.Add(item2);
		}
	}

	public string GetDisplayName(EntityController ec = null)
	{
		if (displayNamesIDs.Count > 0 && ec != null)
		{
			// The entity's level is used directly as a zero-based index into the list; a null
			// controller or an empty list uses the single displayNameID.
			return LocMgr.instance.Get(displayNamesIDs[ec.GetLevel()]);
		}
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetDisplayName(int forceLevel)
	{
		// Levels that are negative or not below the list count fall back to the single name; e.g.
		// with 3 names, level 3 returns displayNameID's text.
		return forceLevel < displayNamesIDs.Count && forceLevel >= 0
			? LocMgr.instance.Get(displayNamesIDs[forceLevel])
			: LocMgr.instance.Get(displayNameID);
	}

	public string GetAltDisplayName()
	{
		return LocMgr.instance.Get(altDisplayNameID);
	}

	/// <summary>
	/// The level indexes descriptionIDs directly; a level without text falls back to the single text.
	/// </summary>
	public string GetDescription(EntityController ec = null)
	{
		if (descriptionIDs.Count > 0 && ec != null)
		{
			// Level 1 reads the text of the second displayName child, in document order.
			LocID levelDescID = descriptionIDs[ec.GetLevel()];
			if (levelDescID != LocID.EMPTY)
			{
				return LocMgr.instance.Get(levelDescID);
			}
		}
		return LocMgr.instance.Get(descriptionID);
	}

	public string GetStrengthDescription()
	{
		return LocMgr.instance.Get(strengthDescID);
	}

	public string GetWeaknessDescription()
	{
		return LocMgr.instance.Get(weaknessDescID);
	}
}
