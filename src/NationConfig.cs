/*
 * Holds one nation's settings read from XML, and looks nations up by id in the game config's
 * nation list. GetByXml builds an entry. The static lookups search the loaded list and fall back
 * to TagEnum.NULL or an empty prefix when the nation, or its display setup, is missing. Display
 * texts are resolved through the localization manager on each call.
 */
using System.Collections.Generic;

/// <summary>
/// A nation a player can pick: its bonuses, its unique unit (and the defender that stands for it),
/// its bonus troops and the prefix of its building art.
/// </summary>
public class NationConfig
{
	public TagEnum id;

	public TagEnum uniqueUnit;

	public TagEnum uniqueDefender;

	public string artSetPrefix;

	public DeltaConfig bonusTroops;

	public List<DeltaConfig> nonPersistentPlayerDeltas;

	private LocID displayNameID;

	private LocID shortDescID;

	private LocID unitBonusDescID;

	private LocID descriptionID;

	public static NationConfig Get(TagEnum nation)
	{
		// A linear scan where the first entry with a matching id wins. An unknown nation gives
		// null.
		foreach (NationConfig nationConfig in Main.gameConfig.nations)
		{
			if (nationConfig.id == nation)
			{
				return nationConfig;
			}
		}
		return null;
	}

	public static TagEnum GetUniqueDefender(TagEnum nation)
	{
		NationConfig nationConfig = Get(nation);
		return nationConfig != null ? nationConfig.uniqueDefender : TagEnum.NULL;
	}

	/// <summary>
	/// The owner's nation's art prefix, for an entity drawn per nation from its nation level on;
	/// empty otherwise.
	/// </summary>
	public static string GetBuildingArtSetPrefix(EntityController ec)
	{
		AgeDisplayHelperConfig display = ec.c.ageDisplayHelperConfig;
		// With a nation level of 3, an entity at level 2 gets an empty prefix, and one at level 3
		// gets its owner's nation prefix.
		if (display == null || !display.nationSpecific || ec.GetLevel() < display.nationLevel)
		{
			return string.Empty;
		}
		NationConfig nationConfig = Get(ec.GetNation());
		return nationConfig != null ? nationConfig.artSetPrefix : string.Empty;
	}

	public string GetDisplayName()
	{
		// Only the ids are stored, and the text is fetched at each call.
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetShortDesc()
	{
		return LocMgr.instance.Get(shortDescID);
	}

	public string GetDescription()
	{
		return LocMgr.instance.Get(descriptionID);
	}

	public string GetUnitBonusDesc()
	{
		return LocMgr.instance.Get(unitBonusDescID);
	}

	public static NationConfig GetByXml(BXmlNode node)
	{
		NationConfig nationConfig = new NationConfig();
		nationConfig.id = Util.BXmlTagEnumNoEdit(node, "name");
		nationConfig.uniqueUnit = Util.BXmlTagEnum(node, "uniqueUnit", TagEnum.NULL);
		nationConfig.uniqueDefender = Util.BXmlTagEnum(node, "uniqueDefender", TagEnum.NULL);
		nationConfig.artSetPrefix = Util.BXmlString(node, "artSetPrefix", string.Empty);
		nationConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		nationConfig.shortDescID = Util.BXmlLocID(node, "shortDesc", "shortDescID");
		nationConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		nationConfig.unitBonusDescID = Util.BXmlLocID(node, "unitBonusDesc", "unitBonusDescID");
		BXmlNode bonusTroops = node.FindChild("bonusTroops");
		// Without a bonusTroops node, the troops default to zero of the unique unit, so uniqueUnit
		// has to be read before this line.
		nationConfig.bonusTroops = bonusTroops.IsValid ? DeltaConfig.GetFromXml(bonusTroops) : DeltaConfig.Get(nationConfig.uniqueUnit, 0);
		nationConfig.nonPersistentPlayerDeltas = DeltaConfig.GetManyByXml(node.FindChild("nonPersistentPlayerDeltas").FindChildren("delta"));
		return nationConfig;
	}
}
