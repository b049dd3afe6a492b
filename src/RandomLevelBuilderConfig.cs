/*
 * Builds lists of Mongol level specs and level variants from the "mongolSpecs" section of a root
 * config node. Each "mongolLevel" child becomes a MongolLevelConfig, which in turn turns its
 * "building" children into RandomBuildingConfig entries, and each "variant" child becomes a
 * MongolVariantConfig. All parsing happens in constructors and static GetByXml factories, and list
 * order follows document order. Missing attributes fall back to fixed defaults: 0, false, an empty
 * string or TagEnum.NULL, and 1 for the building level, count and khan-level bounds.
 */
using System.Collections.Generic;

public class RandomLevelBuilderConfig
{
    public List<MongolLevelConfig> mongolLevels;
    public List<MongolVariantConfig> mongolLevelVariants;

    public RandomLevelBuilderConfig(BXmlNode root)
    {
        mongolLevels = new List<MongolLevelConfig>();
        mongolLevelVariants = new List<MongolVariantConfig>();

        // The "mongolLevels" and "levelVariants" sections are both looked up under this one node.
        var mongolSpecs = root.FindChild(("mongolSpecs"));

        foreach (BXmlNode item in mongolSpecs.FindChild(("mongolLevels")).FindChildren(("mongolLevel")))
        {
            MongolLevelConfig specLevel = MongolLevelConfig.GetByXml(item);
            mongolLevels.Add(specLevel);
        }

        foreach (BXmlNode item in mongolSpecs.FindChild(("levelVariants")).FindChildren(("variant")))
        {
            MongolVariantConfig variant = MongolVariantConfig.GetByXml(item);
            mongolLevelVariants.Add(variant);
        }
    }
}

public class MongolLevelConfig
{
    public bool hasKhan;
    public string mapFile;
    public int level;
    public int age;
    public string excludedVariants;
    public List<RandomBuildingConfig> levelBuildings;
    public string ftue;

    /// <summary>
    /// Only wraps the constructor, giving levels the same GetByXml entry point as the building and
    /// variant classes.
    /// </summary>
    public static MongolLevelConfig GetByXml(BXmlNode node)
    {
        var specLevelConfig = new MongolLevelConfig(node);
        return specLevelConfig;
    }
    
    public MongolLevelConfig(BXmlNode node)
    {
        levelBuildings = new List<RandomBuildingConfig>();
        
        hasKhan = Util.BXmlBool(node, "hasKhan", false);
        mapFile = Util.BXmlString(node, "mapFile", string.Empty);
        level = Util.BXmlInt(node, "level", 0);
        age = Util.BXmlInt(node, "age", 0);
        // Kept as the raw string; nothing here splits or interprets the excluded variants.
        excludedVariants = Util.BXmlString(node, "excludedVariants", string.Empty);
        
        ftue = Util.BXmlString(node, "ftue", string.Empty);

        // Each "building" child becomes its own entry, in document order, with repeated building
        // types kept as separate rows.
        foreach (BXmlNode item in node.FindChildren("building"))
        {
            RandomBuildingConfig levelBuilding = RandomBuildingConfig.GetByXml(item);
            levelBuildings.Add(levelBuilding);
        }
    }
}

public class RandomBuildingConfig
{
    public TagEnum buildingType;
    public TagEnum category;
    public int size;
    public int minLevel;
    public int maxLevel;
    public int minNumber;
    public int maxNumber;
    public int minKhanLevel;
    public int maxKhanLevel;
    
    public static RandomBuildingConfig GetByXml(BXmlNode node)
    {
        // The min/max pairs default to 1, so a row that sets only type reads as level 1, count 1
        // and khan level 1; each pair is stored as read, without reordering min and max.
        var building = new RandomBuildingConfig
        {
            buildingType = Util.BXmlTagEnum(node, "type", TagEnum.NULL),
            category = Util.BXmlTagEnum(node, "category", TagEnum.NULL),
            size = Util.BXmlInt(node, "size", 0),
            minLevel = Util.BXmlInt(node, "minLevel", 1),
            maxLevel = Util.BXmlInt(node, "maxLevel", 1),
            minNumber = Util.BXmlInt(node, "minNum", 1),
            maxNumber = Util.BXmlInt(node, "maxNum", 1),
            minKhanLevel = Util.BXmlInt(node, "minKhanLevel", 1),
            maxKhanLevel = Util.BXmlInt(node, "maxKhanLevel", 1),
        };
        return building;
    }
}

public class MongolVariantConfig
{
    public int number;
    public TagEnum type;
    public int buildingSize;
    public int levelDelta;
    public int amount;
    public TagEnum oldBuildingType;
    public TagEnum newBuildingType;
    
    public static MongolVariantConfig GetByXml(BXmlNode node)
    {
        var variant = new MongolVariantConfig
        {
            number = Util.BXmlInt(node, "number", 0),
            type = Util.BXmlTagEnum(node, "type", TagEnum.NULL),
            buildingSize = Util.BXmlInt(node, "buildingSize", 0),
            levelDelta = Util.BXmlInt(node, "levelDelta", 0),
            amount = Util.BXmlInt(node, "amount", 0),
            oldBuildingType = Util.BXmlTagEnum(node, "oldBuildingType", TagEnum.NULL),
            newBuildingType = Util.BXmlTagEnum(node, "newBuildingType", TagEnum.NULL)
        };

        return variant;
    }
    
    /// <summary>
    /// Builds one MongolVariantConfig per node in iteration order; an iterator with no nodes gives
    /// an empty list.
    /// </summary>
    public static List<MongolVariantConfig> GetManyByXml(BXmlNodeIterator nodes)
    {
        var variants = new List<MongolVariantConfig>();
        foreach (BXmlNode item in nodes)
        {
            var variant = GetByXml(item);
            variants.Add(variant);
        }
        return variants;
    }
}
