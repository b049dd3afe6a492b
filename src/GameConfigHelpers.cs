/*
 * Turns XML config nodes into plain config objects and wraps consumable items with data looked up
 * for their level. Each class has a static GetByXml or GetManyByXml method, or a constructor that
 * takes a node, and reads attributes through Util helpers with defaults for optional fields.
 * AllianceGiftConfig and its loot tables work together: GetGiftBySize scans the already loaded
 * Main.gameConfig.allianceGifts, and the min/max helpers aggregate over a gift's loot tables.
 * Consumable gets its amount, sprite and text from ConsumableConfig when it is built, and defines
 * equality so instances can serve as dictionary keys for saving.
 */
using System;
using System.Collections.Generic;

public class MasterySkillGrowthConfig
{
	public int id;
	public int bonus;
	
	public MasterySkillGrowthConfig()
	{}
	
	/// <summary>
	/// Groups growth entries by the parent node's id. Every child of a node becomes one entry
	/// carrying that id and the child's bonus. Repeated ids append to the same list, so two nodes
	/// with id 3 and two children each give one list of four. A node with no children still gets an
	/// empty list.
	/// </summary>
	public static Dictionary<int, List<MasterySkillGrowthConfig>> GetManyManyByXml(BXmlNodeIterator nodes)
	{
		Dictionary<int, List<MasterySkillGrowthConfig>> ret = new Dictionary<int, List<MasterySkillGrowthConfig>>();
		foreach (BXmlNode node in nodes)
		{
			int id = Util.BXmlInt(node, "id");
			if (!ret.ContainsKey(id))
			{
				ret[id] = new List<MasterySkillGrowthConfig>();
			}
			
			foreach (BXmlNode child in node.Children)
			{
				// The bonus is read as a float and cast to int, which truncates toward zero: 2.9
				// becomes 2 and -1.5 becomes -1.
				int bonus = (int) Util.BXmlFloat(child, "bonus");
				
				MasterySkillGrowthConfig config = new MasterySkillGrowthConfig();
				config.id = id;
				config.bonus = bonus;
				
				ret[id].Add(config);
			}
		}
		return ret;
	}
}

public class AllianceGiftConfig
{
	public string id;
	public int size;
	LocID displayNameID;

	public string GetDisplayName()
 	{
		return LocMgr.instance.Get(this.displayNameID);
	}

	LocID descriptionID;

	public string GetDescription()
 	{
		return LocMgr.instance.Get(this.descriptionID);
	}

  public List<TagEnum> rewards;
	public List<AllianceGiftLootTableConfig> lootTables;
	
	public static AllianceGiftConfig GetByXml(BXmlNode node)
	{
		AllianceGiftConfig config = new AllianceGiftConfig();
		// A missing id attribute becomes an empty string rather than null.
		config.id = Util.BXmlString(node, "id", string.Empty);
		config.size = Util.BXmlInt(node, "size");
		config.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		config.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		
		//Load list of rewards
		config.rewards = new List<TagEnum>();
		BXmlNode rewardsNode = node.FindChild("rewards");
		// Rewards are kept in document order, and duplicate tags are kept as well.
		foreach (BXmlNode rewardNode in rewardsNode.FindChildren("reward"))
		{
			TagEnum tag = Util.BXmlTagEnum(rewardNode, "tag");
			config.rewards.Add(tag);
		}

		config.lootTables = new List<AllianceGiftLootTableConfig>();
		//Load Loot Tables
		foreach(BXmlNode lootTableNode in node.FindChildren("rewards"))
		{
		    AllianceGiftLootTableConfig lootConfig = AllianceGiftLootTableConfig.GetByXml(lootTableNode);
		    config.lootTables.Add(lootConfig);
		}
		
		return config;
	}
	
	public static List<AllianceGiftConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<AllianceGiftConfig> configs = new List<AllianceGiftConfig>();

		foreach (BXmlNode node in xmlNodeList)
		{
			AllianceGiftConfig c = GetByXml(node);
			configs.Add(c);
		}
		return configs;
	}
	
	/// <summary>
	/// Scans the loaded gift list in order and returns the first gift whose size matches, or null
	/// if none does. Main.gameConfig.allianceGifts must be populated before this is called.
	/// </summary>
	public static AllianceGiftConfig GetGiftBySize(int size)
	{
		foreach (AllianceGiftConfig config in Main.gameConfig.allianceGifts)
		{
			if (config.size == size)
			{
				return config;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the smallest minRewardCount across the gift's loot tables, so tables with minimums 2
	/// and 5 give 2. With no tables, Int32.MaxValue comes back unchanged, and callers must treat
	/// that as "no tables".
	/// </summary>
	public static int GetLowestRewardMinCount(AllianceGiftConfig config)
	{
		int max = Int32.MaxValue;
		foreach(AllianceGiftLootTableConfig table in config.lootTables)
		{
			if (table.minRewardCount < max)
			{
				max = table.minRewardCount;
			}
		}
		return max;
	}
	
	/// <summary>
	/// Returns the largest maxRewardCount across the loot tables, so maximums 4 and 9 give 9. An
	/// empty table list returns int.MinValue.
	/// </summary>
	public static int GetHighestRewardMaxCount(AllianceGiftConfig config)
	{
		int min = int.MinValue;
		foreach(AllianceGiftLootTableConfig table in config.lootTables)
		{
			if (table.maxRewardCount > min)
			{
				min = table.maxRewardCount;
			}
		}
		return min;
	}
}

public class AllianceGiftLootTableConfig
{
	public int minRewardCount;
	public int maxRewardCount;

  public static AllianceGiftLootTableConfig GetByXml(BXmlNode node)
  {
	  // The minimum and maximum are read independently, and nothing here checks that minCount is
	  // at most maxCount.
	  return new AllianceGiftLootTableConfig {
		  minRewardCount = Util.BXmlInt(node, "minCount"),
		  maxRewardCount = Util.BXmlInt(node, "maxCount"),
	  };
      
  }
}

public class ItemHelperConfig
{
  public List<ItemEffect> effects;
  /// <summary>
  /// Builds one ItemEffect for each "effect" child. The optional artifact attributes fall back to
  /// the ALL filters and to level 1 when they are missing or empty.
  /// </summary>
  public ItemHelperConfig(BXmlNode config) {
    this.effects = new List<ItemEffect>();
    BXmlNodeIterator effectsIterator = config.FindChildren("effect");
    foreach (BXmlNode effectConfig in effectsIterator) {
      TagEnum itemTag = Util.BXmlTagEnum(effectConfig, "tag");
      TagEnum itemExtra = Util.BXmlTagEnum(effectConfig, "extra");
      int amount = Util.BXmlInt(effectConfig, "amount");
      //More information about the artifact in question, which is only used when acquiring artifacts via GRP or GOBA, etc.
      ArtifactCategory category = ArtifactCategory.ALL;
      string categoryString = Util.BXmlString(effectConfig, "artifactCategory", string.Empty);
      if (categoryString != string.Empty) {
        // Enum.Parse ignores case here, so "rare" and "RARE" give the same value. An unrecognised
        // name throws ArgumentException, which propagates out of the constructor.
        category = (ArtifactCategory)Enum.Parse(typeof(ArtifactCategory), categoryString, true);
      }
      int artifactLevel = Util.BXmlInt(effectConfig, "artifactLevel", 1);
      ArtifactQuality quality = ArtifactQuality.ALL;
      string qualityString = Util.BXmlString(effectConfig, "artifactQuality", string.Empty);
      if (qualityString != string.Empty) {
        quality = (ArtifactQuality)Enum.Parse(typeof(ArtifactQuality), qualityString, true);
      }
      MuseumWing wing = MuseumWing.ALL;
      string wingString = Util.BXmlString(effectConfig, "wing", string.Empty);
      if (wingString != string.Empty) {
        wing = (MuseumWing)Enum.Parse(typeof(MuseumWing), wingString, true);
      }
      ItemEffect effect = new ItemEffect(itemTag, itemExtra, amount, category, artifactLevel, quality, wing);
      this.effects.Add(effect);
    }
  }
  
  //Subclass for wrapping up Item Effects.
  public class ItemEffect
  {
    public TagEnum tag;
    public TagEnum extra;
    public ArtifactCategory artifactCategory;
    public int amount;
    public int artifactLevel;
    public ArtifactQuality artifactQuality;
    public MuseumWing wing;
    
    public ItemEffect(TagEnum tag, TagEnum extra, int amount, ArtifactCategory artifactCategory, int artifactLevel, ArtifactQuality artifactQuality, MuseumWing wing) {
      this.tag = tag;
      this.extra = extra;
      this.amount = amount;
      this.artifactCategory = artifactCategory;
      this.artifactLevel = artifactLevel;
      this.artifactQuality = artifactQuality;
      this.wing = wing;
    }
  }
}
public class InventoryCategoryHelperConfig
{
  public AttackHistoryWinController.INVENTORY_SUB_TABS category;
  /// <summary>
  /// Maps the category text to a tab without regard to case. A missing or unrecognised category
  /// keeps the MISC_TAB default, which is set before the switch.
  /// </summary>
  public InventoryCategoryHelperConfig(BXmlNode config) {
    string categoryString = Util.BXmlString(config,"category", string.Empty);
    category = AttackHistoryWinController.INVENTORY_SUB_TABS.MISC_TAB;
    switch (categoryString.ToLower()) {
      case ("resource"):
        category = AttackHistoryWinController.INVENTORY_SUB_TABS.RESOURCE_TAB;
        break;
      case ("building"):
        category = AttackHistoryWinController.INVENTORY_SUB_TABS.BUILDING_TAB;
        break;
      case ("chest"):
        category = AttackHistoryWinController.INVENTORY_SUB_TABS.CHEST_TAB;
        break;
      case ("combat"):
        category = AttackHistoryWinController.INVENTORY_SUB_TABS.COMBAT_TAB;
        break;
    }
  }
}
public class Consumable
{
  public TagEnum id;
  public int level;
  // Derived attributes:
  private ConsumableConfig config;
  private string spriteName;
  private int amount;
  
  public int TypeSortingPriority;

  /// <summary>
  /// The amount and sprite name are resolved once, from the config for this level. Changing the
  /// public level field later does not refresh them.
  /// </summary>
  public Consumable(TagEnum id, int level) {
    this.id = id;
    this.level = level;
    
    this.config = ConsumableConfig.Get(id);
    this.amount = config.GetLevelAmount(level);
    this.spriteName = config.GetLevelSpriteName(level);
  }
  
  public int GetAmount() {
    return this.amount;
  }
  
  public string GetSpriteName() {
    return this.spriteName;
  }
  
  public string GetDisplayName() {
    // The config's display name is used as a format string, with the amount rendered as a time
    // string filling {0}.
    return string.Format(this.config.displayName, UIMarkup.GetTimeString(this.amount));
  }
  
  public string GetDescription() {
    return string.Format(this.config.description, UIMarkup.GetTimeString(this.amount));
  }
  
  public TagEnum GetCategory() {
    return this.config.category;
  }

  public List<TagEnum> GetConsumableTypes() {
    return this.config.types;
  }

  public ConsumableConfig GetConfig() {
    return this.config;
  }
  
  /// <summary>
  /// The save key is the tag's string, an exclamation mark, then the level, so a level 3
  /// consumable's key ends in "!3".
  /// </summary>
  public string GetSaveObject() {
    return Tag.GetStringFromTag(id) + "!" + level.ToString();
  }
  
  public static Dictionary<string, int> GetSaveObject(Dictionary<Consumable, int> consumables) {
    Dictionary<string, int> saveObject = new Dictionary<string, int>();
    foreach (KeyValuePair<Consumable, int> item in consumables) {
      // Dictionary.Add throws ArgumentException if two entries produce the same save string.
      saveObject.Add(item.Key.GetSaveObject(), item.Value);
    }
    return saveObject;
  }
  
  /// <summary>
  /// Equality depends only on id and level, which matches GetHashCode, so two separately built
  /// consumables of the same tag and level count as one dictionary key.
  /// </summary>
  public override bool Equals(object obj)
	{
    Consumable item = obj as Consumable;
    if (item == null) {
      return false;
    }
    return this.id == item.id && this.level == item.level;
    
	}
  
	public override int GetHashCode()
	{
		return this.id.GetHashCode()^this.level.GetHashCode();
	}
}

public class UpgradeManualCostConfig
{
	public int amount;
	public int minLevel;
	public int maxLevel;
	
	public const int DEFAULT_LEVEL = 1;
	
   /// <summary>
   /// A missing minLevel becomes 0 and a missing maxLevel becomes int.MaxValue, which leaves the
   /// range open upward.
   /// </summary>
   public static UpgradeManualCostConfig GetByXml(BXmlNode node)
   {
      UpgradeManualCostConfig config = new UpgradeManualCostConfig();
		config.amount = Util.BXmlInt(node, "amount");
		config.minLevel = Util.BXmlInt(node, "minLevel", 0);
		config.maxLevel = Util.BXmlInt(node, "maxLevel", int.MaxValue);
		// An inverted range is clamped up to a single level: minLevel 5 with maxLevel 3 becomes 5
		// to 5.
		if (config.maxLevel < config.minLevel)
			config.maxLevel = config.minLevel;
		return config;
	}
}
