/*
 * Turns XML config nodes into plain settings objects for helper behaviours, with one class per
 * helper kind and each class read in its constructor from a BXmlNode. Most classes copy a few
 * attributes through Util.BXml* readers, with some giving defaults when an attribute is absent.
 * The age-based classes build a lookup with one slot per age and fill gaps from earlier ages. The
 * placement classes group child position offsets by level. WonderChest is built through a static
 * GetByXml factory rather than a constructor.
 */
using System.Collections.Generic;

public class GatherableHelperConfig
{
	public GatherableConfig[] configsByAge;

	public GatherableHelperConfig(BXmlNode config)
	{
		// Slot i holds the config for age i+1, so an "age" of 1 lands at index 0; children whose
		// age is 0 or below are skipped, and a repeated age overwrites the earlier entry.
		configsByAge = new GatherableConfig[GlobalVars.NUM_AGES];
		foreach (BXmlNode child in config.FindChildren("gatherable"))
		{
			int age = Util.BXmlInt(child, "age");
			if (age > 0)
			{
				configsByAge[age - 1] = GatherableConfig.GetByXml(child);
			}
		}
		// Forward-fills gaps so every age after the first defined one has a config: with only ages
		// 1 and 3 given, index 1 (age 2) reuses the age-1 object itself, not a copy. Index 0 stays
		// null when no age-1 entry exists, and any following gaps then stay null too.
		for (int i = 1; i < GlobalVars.NUM_AGES; i++)
		{
			if (configsByAge[i] == null)
			{
				configsByAge[i] = configsByAge[i - 1];
			}
		}
	}
}

public class TroopFactoryHelperConfig
{
	public TagEnum capStat;

	public List<TagEnum> troopTypes;

	public TroopFactoryHelperConfig(BXmlNode config)
	{
		// Falls back to TagEnum.TROOPS when the "capStat" attribute is absent.
		capStat = Util.BXmlTagEnum(config, "capStat", TagEnum.TROOPS);
		troopTypes = new List<TagEnum>();
		foreach (BXmlNode child in config.FindChildren("troop"))
		{
			// Troop types keep the order of the "troop" children, and duplicates are kept.
			troopTypes.Add(Util.BXmlTagEnumNoEdit(child, "type"));
		}
	}
}

public class HarvestHelperConfig
{
	public TagEnum resourceKey;

	public TagEnum maxResourceKey;

	public TagEnum resourceRate;

	public HarvestHelperConfig(BXmlNode config)
	{
		resourceKey = Util.BXmlTagEnumNoEdit(config, "resource");
		// maxResource and resourceRate are optional and become TagEnum.NULL when absent, while
		// "resource" is read with no default.
		maxResourceKey = Util.BXmlTagEnum(config, "maxResource", TagEnum.NULL);
		resourceRate = Util.BXmlTagEnum(config, "resourceRate", TagEnum.NULL);
	}
}

public class ServerHarvestHelperConfig
{
	public TagEnum resourceKey;

	public TagEnum maxResourceKey;

	public TagEnum resourceRate;

	/// <summary>
	/// Reads the same three attributes, with the same defaults, as HarvestHelperConfig.
	/// </summary>
	public ServerHarvestHelperConfig(BXmlNode config)
	{
		resourceKey = Util.BXmlTagEnumNoEdit(config, "resource");
		maxResourceKey = Util.BXmlTagEnum(config, "maxResource", TagEnum.NULL);
		resourceRate = Util.BXmlTagEnum(config, "resourceRate", TagEnum.NULL);
	}
}

public class BuildingHelperConfig
{
	public List<int> configMaxHealthList;

	public BuildingHelperConfig(BXmlNode config)
	{
		configMaxHealthList = new List<int>();
		// List position follows the order of the "maxHealth" children, so the first child gives
		// index 0; a child without "amount" adds 0.
		foreach (BXmlNode child in config.FindChildren("maxHealth"))
		{
			int item = Util.BXmlInt(child, "amount", 0);
			configMaxHealthList.Add(item);
		}
	}
}

public class CoordinateDamageHelperConfig
{
	public int gridSize;

	public CoordinateDamageHelperConfig(BXmlNode config)
	{
		// Defaults to 6 when "gridSize" is absent.
		gridSize = Util.BXmlInt(config, "gridSize", 6);
	}
}

public class AgeDisplayHelperConfig
{
	public int nationLevel;

	public bool nationSpecific;

	public int randomAssetNumber;

	public AgeDisplayHelperConfig(BXmlNode config)
	{
		nationSpecific = Util.BXmlBool(config, "nationSpecific");
		nationLevel = Util.BXmlInt(config, "nationLevel");
		randomAssetNumber = Util.BXmlInt(config, "randomAssetNumber");
	}
}

public class CitizenHelperConfig
{
	public int nationLevel;

	public bool nationSpecific;

	public CitizenHelperConfig(BXmlNode config)
	{
		nationLevel = Util.BXmlInt(config, "nationLevel");
		nationSpecific = Util.BXmlBool(config, "nationSpecific");
	}
}

public class GarrisonedDefenderHelperConfig
{
	public Dictionary<int, List<EntityPlacementConfig>> placements;

	public Dictionary<int, List<EntityPlacementConfig>> placements_2_generals;

	public Dictionary<int, List<EntityPlacementConfig>> placements_3_generals;

	public GarrisonedDefenderHelperConfig(BXmlNode config)
	{
		placements = new Dictionary<int, List<EntityPlacementConfig>>();
		placements_2_generals = new Dictionary<int, List<EntityPlacementConfig>>();
		placements_3_generals = new Dictionary<int, List<EntityPlacementConfig>>();
		{
			// Each child is sent to a map by its "numGenerals" value: below 2 goes to placements,
			// 2 to placements_2_generals and 3 to placements_3_generals. Any other value, such as
			// 4, is skipped, so its placements are lost.
			foreach (BXmlNode child in config.Children)
			{
				int num = Util.BXmlInt(child, "numGenerals");
				if (num < 2)
				{
					int key = Util.BXmlInt(child, "level");
					// A later child with the same level replaces the earlier list instead of
					// adding to it. The same applies to the two-general and three-general maps.
					placements[key] = new List<EntityPlacementConfig>();
					foreach (BXmlNode child2 in child.Children)
					{
						// Each grandchild becomes one placement: a defender type plus x, y and z
						// offsets.
						TagEnum defenderType = Util.BXmlTagEnumNoEdit(child2, "defenderType");
						float posX = Util.BXmlFloat(child2, "xOffset");
						float posY = Util.BXmlFloat(child2, "yOffset");
						float posZ = Util.BXmlFloat(child2, "zOffset");
						placements[key].Add(new EntityPlacementConfig(defenderType, posX, posY, posZ));
					}
				}
				else if (num == 2)
				{
					int key2 = Util.BXmlInt(child, "level");
					placements_2_generals[key2] = new List<EntityPlacementConfig>();
					foreach (BXmlNode child3 in child.Children)
					{
						TagEnum defenderType2 = Util.BXmlTagEnumNoEdit(child3, "defenderType");
						float posX2 = Util.BXmlFloat(child3, "xOffset");
						float posY2 = Util.BXmlFloat(child3, "yOffset");
						float posZ2 = Util.BXmlFloat(child3, "zOffset");
						placements_2_generals[key2].Add(new EntityPlacementConfig(defenderType2, posX2, posY2, posZ2));
					}
				}
				else
				{
					if (num != 3)
					{
						continue;
					}
					int key3 = Util.BXmlInt(child, "level");
					placements_3_generals[key3] = new List<EntityPlacementConfig>();
					foreach (BXmlNode child4 in child.Children)
					{
						TagEnum defenderType3 = Util.BXmlTagEnumNoEdit(child4, "defenderType");
						float posX3 = Util.BXmlFloat(child4, "xOffset");
						float posY3 = Util.BXmlFloat(child4, "yOffset");
						float posZ3 = Util.BXmlFloat(child4, "zOffset");
						placements_3_generals[key3].Add(new EntityPlacementConfig(defenderType3, posX3, posY3, posZ3));
					}
				}
			}
			return;
		}
	}
}

public class EmbassyHelperConfig
{
	public Dictionary<int, List<EntityPlacementConfig>> placements;

	public EmbassyHelperConfig(BXmlNode config)
	{
		placements = new Dictionary<int, List<EntityPlacementConfig>>();
		foreach (BXmlNode child in config.Children)
		{
			int key = Util.BXmlInt(child, "level");
			// As in the garrison parser, a repeated level replaces the earlier list.
			placements[key] = new List<EntityPlacementConfig>();
			foreach (BXmlNode child2 in child.Children)
			{
				// Every embassy placement uses Flag_Rectangle, and only the offsets come from XML.
				TagEnum defenderType = TagEnum.Flag_Rectangle;
				float posX = Util.BXmlFloat(child2, "xOffset");
				float posY = Util.BXmlFloat(child2, "yOffset");
				float posZ = Util.BXmlFloat(child2, "zOffset");
				placements[key].Add(new EntityPlacementConfig(defenderType, posX, posY, posZ));
			}
		}
	}
}

public class HuntableHelperConfig
{
	public HuntableConfig[] configsByAge;

	public HuntableHelperConfig(BXmlNode config)
	{
		// Uses the same age-indexed layout as GatherableHelperConfig, with slot age-1, and skips
		// ages of 0 or below.
		configsByAge = new HuntableConfig[GlobalVars.NUM_AGES];
		foreach (BXmlNode child in config.FindChildren("huntable"))
		{
			int age = Util.BXmlInt(child, "age");
			if (age > 0)
			{
				configsByAge[age - 1] = HuntableConfig.GetByXml(child);
			}
		}
		// Forward-fills missing ages with the previous age's shared object, so index 0 remains
		// null when age 1 is not defined.
		for (int i = 1; i < GlobalVars.NUM_AGES; i++)
		{
			if (configsByAge[i] == null)
			{
				configsByAge[i] = configsByAge[i - 1];
			}
		}
	}
}

public class WonderChest
{
	public string boxTitle;

	public string boxBaseSprite;

	public string boxTopOpen;

	public string boxTopClosed;

	public string lootTable;

	/// <summary>
	/// Builds a new instance on each call, and any missing attribute becomes an empty string rather
	/// than null.
	/// </summary>
	public static WonderChest GetByXml(BXmlNode chestConfig)
	{
		return new WonderChest
		{
			boxTitle = Util.BXmlString(chestConfig, "boxTitle", string.Empty),
			boxBaseSprite = Util.BXmlString(chestConfig, "boxBaseSprite", string.Empty),
			boxTopOpen = Util.BXmlString(chestConfig, "boxTopOpen", string.Empty),
			boxTopClosed = Util.BXmlString(chestConfig, "boxTopClosed", string.Empty),
			lootTable = Util.BXmlString(chestConfig, "lootTable", string.Empty)
		};
	}
}
