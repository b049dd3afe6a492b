/*
 * Builds per-category lists of advisor suggestions (economy, army, defenses, techs) from game
 * config, prices them, and removes entries as the player buys or researches them. Reset clears all
 * state. Init first sums per-tag maxima from the town hall upgrade deltas and then fills and sorts
 * the lists. Update re-prices and re-sorts them. Purchases go through _MarkItemAsPurchased, and
 * SyncPreviousPurchases replays it for entities already on the map. GetShouldShowItem and
 * FindLatestItemAvailable pick the element offered per category, sharing a temporary per-tag cache
 * of map entities with the sync path until ClearTempEntityCache empties it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdvisorModel
{
	/// <summary>
	/// These category strings are what market item configs carry. The same values fill both
	/// translation maps in Reset.
	/// </summary>
	public static string StringEconomy = "economy";
	public static string StringArmy = "army";
	public static string StringDefenses = "defenses";
	public static string StringTechs = "techs";
	
	/// <summary>
	/// GetShouldShowItem compares this value with each element's m_priority, and elements that
	/// match are never shown. PriorityNormal below is cast to EAdvisorPriority for every tech
	/// element.
	/// </summary>
	private static short PriorityHidden = 1;
	private const short PriorityNormal = 3;
	
	/// <summary>
	/// Set only at the end of Init and cleared by Reset, so DidInitialize tells whether the lists
	/// have been built since the last reset.
	/// </summary>
	private bool m_bDidInitialize;

	/// <summary>
	/// Reset creates one list for each of the four categories, empty. Lists are sorted with
	/// AdvisorElementComparer after building and on every Update. Elements leave a list as
	/// purchases or research are recorded.
	/// </summary>
	public Dictionary<EAdvisorCategory, List<AdvisorElement>> m_elements;
	
	private Dictionary<string, EAdvisorCategory> m_mapStringToCategory;
	private Dictionary<EAdvisorCategory, string> m_mapCategoryToString;
	
	/// <summary>
	/// For each tag, the sum of its max-player deltas across all town hall upgrade configs, filled
	/// by FindUltimateMaxAmounts. A tag missing here counts as zero in GetUltimateMaxAmount.
	/// </summary>
	private Dictionary<TagEnum, int> tagToMaxLevel;
	
	/// <summary>
	/// Holds map entities per tag. SyncPreviousPurchases fills it lazily and GetShouldShowItem
	/// overwrites it. Entries stay until ClearTempEntityCache or Reset runs, so they can lag behind
	/// the map.
	/// </summary>
	private Dictionary<TagEnum, List<EntityController>> m_tempCacheEntitiesOnMap;
	
	public AdvisorModel()
	{
		Reset();
	}
	
	public bool DidInitialize
	{
		get
		{
			return m_bDidInitialize;
		}
	}
	
	/// <summary>
	/// Recreating tagToMaxLevel matters because FindUltimateMaxAmounts adds to existing entries.
	/// Running Init twice without Reset in between would add the deltas a second time. This also
	/// zeroes the counter shared by AdvisorElement instances.
	/// </summary>
	public void Reset()
	{
		m_bDidInitialize = false;
		m_elements = new Dictionary<EAdvisorCategory, List<AdvisorElement>>();


		m_elements[EAdvisorCategory.Economy] = new List<AdvisorElement>();
		m_elements[EAdvisorCategory.Army] = new List<AdvisorElement>();
		m_elements[EAdvisorCategory.Defenses] = new List<AdvisorElement>();
		m_elements[EAdvisorCategory.Techs] = new List<AdvisorElement>();
		
		m_mapStringToCategory = new Dictionary<string, EAdvisorCategory>();
		m_mapStringToCategory[StringEconomy] = EAdvisorCategory.Economy;
		m_mapStringToCategory[StringArmy] = EAdvisorCategory.Army;
		m_mapStringToCategory[StringDefenses] = EAdvisorCategory.Defenses;
		m_mapStringToCategory[StringTechs] = EAdvisorCategory.Techs;
		
		m_mapCategoryToString = new Dictionary<EAdvisorCategory, string>();
		m_mapCategoryToString[EAdvisorCategory.Economy] = StringEconomy;
		m_mapCategoryToString[EAdvisorCategory.Army] = StringArmy;
		m_mapCategoryToString[EAdvisorCategory.Defenses] = StringDefenses;
		m_mapCategoryToString[EAdvisorCategory.Techs] = StringTechs;
		
		tagToMaxLevel = new Dictionary<TagEnum, int>();
		m_tempCacheEntitiesOnMap = new Dictionary<TagEnum, List<EntityController>>();
		
		AdvisorElement.UNIQUE_COUNTER = 0;
	}
	
	/// <summary>
	/// The maxima must exist before CreateAdvisorLists, because instance counts are taken from
	/// GetUltimateMaxAmount while the lists are built.
	/// </summary>
	public void Init()
	{
		FindUltimateMaxAmounts();
		CreateAdvisorLists();
		m_bDidInitialize = true;
	}
	
	public void Update()
	{
		RepriceAndResort();
	}
	
	/// <summary>
	/// Three sources feed the lists: explicit advisor configs, market items whose category string
	/// maps to a known category, and every tech config. Market items whose category maps to None
	/// are skipped. Each list is sorted once at the end.
	/// </summary>
	private void CreateAdvisorLists()
	{
		//Add items explicitly filled out in config files
		foreach(AdvisorConfig config in Main.gameConfig.advisorConfigsExplicit)
		{
			InitializeAndRecordAdvisorItem(config.m_tag, config.m_category);
		}
		
		//the list of all items in market. They could be upgradable
		foreach(MarketItemConfig item in Main.gameConfig.marketItems)
		{
			EAdvisorCategory category = GetCategoryFromString(item.category);
			
			if(category != EAdvisorCategory.None)
			{
				InitializeAndRecordAdvisorItem(item.tag, category, item);
			}			
		}
		
		//initialize techs
		EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
		EAdvisorCategory techCategory = EAdvisorCategory.Techs;
		// The library may be null. In that case no tech element is removed as already researched.
		foreach(KeyValuePair<string, TechConfig> tech in Main.gameConfig.techs)
		{
			InitializeAndRecordTechAdvisorItem(tech.Value, techCategory, library);
		}
		
		AdvisorElementComparer comparer = new AdvisorElementComparer();
		foreach(KeyValuePair<EAdvisorCategory, List<AdvisorElement>> category in m_elements)
		{
			category.Value.Sort(comparer);
		}
	}
	
	/// <summary>
	/// Resets the instance count of the first element found for the tag in its market category to
	/// the ultimate max, plus one for off-market items, and then replays purchases from the map. It
	/// returns without change when the tag is not a market item with a known category or has no
	/// element. Upgrade elements further down the list keep their counts.
	/// </summary>
	public void ReinitializeAndRecordAdvisorItem(TagEnum entityID)
	{
		using(ScopeProfiler profiler = new ScopeProfiler("Advisor - ReinitializeAndRecordAdvisorItem", ProfileCategory.General))
		{
			EAdvisorCategory category = FindCategory(entityID);
			if(category == EAdvisorCategory.None)
			{
				return;
			}
			
			AdvisorElement foundItem = null;
			foreach(AdvisorElement element in m_elements[category])
			{
				if(element.m_entityID == entityID)
				{
					foundItem = element;
					break;
				}
			}
			
			if(foundItem == null)
			{
				return;
			}
			
			int max = GetUltimateMaxAmount(entityID);
			// GetUltimateMaxAmount returns 1 for off-market items, so their count starts at 2
			// before SyncPreviousPurchases decrements it for entities already placed.
			int notInInventoryOffset = 0;
			if (IsItemOffMarket(entityID))
			{
				notInInventoryOffset = 1;
			}
			foundItem.m_numInstances = max + notInInventoryOffset;
			
			SyncPreviousPurchases(entityID);
		}
	}
	
	/// <summary>
	/// Creates elements only for entities that have upgrade, tech or spell levels (levels above 0).
	/// Level 1 becomes a purchase element when there is more than one level and level 1 is not
	/// free. Levels 2 through levels-1 become upgrade elements, skipping free ones. With 4 upgrade
	/// configs, for example, elements for levels 1, 2 and 3 are possible. Purchases on the map are
	/// synced even when no element was created.
	/// </summary>
	private void InitializeAndRecordAdvisorItem(TagEnum entityID, EAdvisorCategory category, MarketItemConfig marketItemConfig = null)
	{
		AdvisorElement item = null;
		int levels = GetLevelsUpgrade(entityID);
		
		bool inventory = Util.IsBuildingInInventory(entityID);

		if(levels > 0)
		{
			TagEnum ageTagKey = TagEnum.none;
			if (entityID != TagEnum.house)
			{
				// Builds the tag of the entity's level stat; a tag string of barracks gives
				// LEVEL_BARRACKS. Houses keep none here, so their elements get no age requirement.
				ageTagKey = Tag.GetTagFromString("LEVEL_" + Tag.GetStringFromTag(entityID).ToUpper());
			}
			int max = GetUltimateMaxAmount(entityID);
			// The town hall is capped at one instance whatever the configured maxima say.
			if (entityID == TagEnum.town_hall)
			{
				max = 1;
			}
			
			// For upgrade items IsItemFree indexes upgradeConfigs[1], so this reads the cost of
			// the second config entry.
			if(levels > 1 && !IsItemFree(entityID, 1))
			{
				//LOGIC WORTH NOTING
				//this logic is a little bit weird because it makes a fake upgrade configuration to represent the buy/inventory version of the item
				//it is used to pre-fill the advisor window with the cost of the items, especially for things that have a ramping cost, and we want to know the first in a line of buildings cost
				int level = 1;
				EAdvisorPriority priority = GetPriority(entityID, level);
				item = new AdvisorElement(entityID, category, priority, level, -1);
				item.m_citizenCost = Util.GetNumCitizensConsumed(entityID, level);

				int notInInventoryOffset = 0;
				if (IsItemOffMarket(entityID))
				{
					notInInventoryOffset = 1;
				}
				item.m_numInstances = max + notInInventoryOffset;

				bool isItemRamping = false;
				int numberOnMap = -1;
				// Ramping applies only to market items with a non-empty rampingCosts list.
				// Explicit advisor configs pass no market config and are always priced
				// non-ramping, and numberOnMap then stays -1.
				if(marketItemConfig != null && marketItemConfig.rampingCosts.Count > 0)
				{
					isItemRamping = true;
					numberOnMap = GetNumberOnWorldForRamping(marketItemConfig.tag);
				}				

				// For ramping roads, the element takes an existing road's level instead of 1.
				// FindItemToRemove must then be given that level when a road is bought.
				if (entityID == TagEnum.road)
				{
					if(numberOnMap > -1)
					{
						EntityController road = Main.GetInstance().tagQuery.GetOne(TagEnum.road);
						if(road != null)
						{
							item.m_level = road.GetLevel();
						}
					}
				}

				if(isItemRamping)
				{
					AssignCostsRamping(item, numberOnMap, inventory);

					item.m_bHasRampingCost = true;
				}
				else
				{
					AssignCostsNonRamping(item, level, inventory);
				}

				// Here level - 1 is 0, so the requirement is the first town hall level whose
				// running max for the level stat exceeds 0.
				if (ageTagKey != TagEnum.none)
				{
					item.m_ageReq = GetAgeRequirementForNextLevel(level - 1, ageTagKey);
				}

				m_elements[category].Add(item);
			}

			for(int i = 2; i < levels; ++i)
			{
				if(IsItemFree(entityID, i))
				{
					continue;
				}
				
				EAdvisorPriority priority = GetPriority(entityID, i);
				item = new AdvisorElement(entityID, category, priority, i, -1);
				item.m_citizenCost = Util.GetNumCitizensConsumed(entityID, i);
				// For off-market items m_numInstances is left as the constructor set it; all
				// others get the max.
				if (!IsItemOffMarket(entityID))
				{
					item.m_numInstances = max;
				}
				AssignCostsNonRamping(item, i, inventory);

				item.m_bIsUpgrade = true;

				if (ageTagKey != TagEnum.none)
				{
					// The requirement for level i is the town hall level at which the running max
					// of the level stat first exceeds i - 1. With deltas 1, 1, 1 at town hall
					// levels 1, 2, 3, level 3 gets town hall level 3.
					item.m_ageReq = GetAgeRequirementForNextLevel(i - 1, ageTagKey);
				}
								
				m_elements[category].Add(item);
			}
		}
		
		SyncPreviousPurchases(entityID);
	}
	
	/// <summary>
	/// Tech elements carry tag none and are found by m_stringID. Their m_level comes from a LEVEL
	/// requirement if there is one, otherwise it stays 1. A tech the library has already researched
	/// is added and then removed at once through SyncPreviousTechPurchases.
	/// </summary>
	private void InitializeAndRecordTechAdvisorItem(TechConfig techConfig, EAdvisorCategory category, EntityController library)
	{
		AdvisorElement item = null;

		string id = techConfig.id;
		item = new AdvisorElement(TagEnum.none, category, (EAdvisorPriority)PriorityNormal, 1, -1);
		item.m_stringID = id;

		GetTechCosts(item, techConfig);

		foreach(KeyValuePair<string, string> kvp in techConfig.requirements)
		{
			if(kvp.Key == "LEVEL")
			{
				// A non-numeric LEVEL value makes Convert.ToInt32 throw here.
				item.m_level = System.Convert.ToInt32(kvp.Value);
				break;
			}
		}

		m_elements[category].Add(item);

		if(library != null && library.HasResearchedTech(item.m_stringID))
		{
			SyncPreviousTechPurchases(item.m_stringID);
		}
	}
	
	public void MarkItemAsPurchased(TagEnum tag, int level, bool isUpgrade)
	{
		_MarkItemAsPurchased(tag, level, isUpgrade);
	}
	
	/// <summary>
	/// The category comes from the explicit configs for off-market items and from the market items
	/// otherwise; then one element is matched by tag and level. Its instance count is decremented
	/// but not below zero. The element leaves its list once the count is under one and an entity
	/// with that tag exists and is constructed, so a building still under construction keeps its
	/// element at zero instances.
	/// </summary>
	private void _MarkItemAsPurchased(TagEnum tag, int level, bool isUpgrade)
	{
		AdvisorElement foundItem = null;
		
		//Find the category
		EAdvisorCategory foundCategory = EAdvisorCategory.None;

		if (IsItemOffMarket(tag))
		{
			foreach (AdvisorConfig config in Main.gameConfig.advisorConfigsExplicit)
			{
				if (config.m_tag == tag)
				{
					foundCategory = config.m_category;
					break;
				}
			}
		}
		else
		{
			foreach(MarketItemConfig item in Main.gameConfig.marketItems)
			{
				if(item.tag == tag)
				{
					foundCategory = GetCategoryFromString(item.category);
					break;
				}						
			}
		}		
		
		if(foundCategory != EAdvisorCategory.None)
		{
			foundItem = FindItemToRemove(foundCategory, tag, level, isUpgrade);
			if (foundItem != null)
			{
				// Copies the found element's level onto the first non-upgrade road element.
				if (tag == TagEnum.road)
				{
					UpdateItemLevel(foundCategory, tag, foundItem.m_level);
				}
			}
		}
		
		if(foundItem != null)
		{
			if(foundItem.m_numInstances > 0)
			{
				--foundItem.m_numInstances;
			}
			
			if(foundItem.m_numInstances < 1)
			{
				EntityController item = Main.GetInstance().tagQuery.GetOneByEntityId(foundItem.m_entityID);
				if(item != null)
				{
					if(item.IsConstructed())
					{
						m_elements[foundItem.m_category].Remove(foundItem);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// For upgrades only upgrade elements match. For plain purchases any element of that level
	/// matches, upgrade elements included, whichever comes first in the sorted list.
	/// </summary>
	private AdvisorElement FindItemToRemove(EAdvisorCategory category, TagEnum tag, int level, bool isUpgrade)
	{
		foreach(AdvisorElement element in m_elements[category])
		{
			if(element.m_entityID == tag)
			{
				if(isUpgrade)
				{
					if(element.m_bIsUpgrade && element.m_level == level)
					{
						return element;
					}
				}
				else
				{
					if(element.m_level == level)
					{
						return element;
					}
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Only the first non-upgrade element of the tag is changed.
	/// </summary>
	private void UpdateItemLevel(EAdvisorCategory category, TagEnum tag, int level)
	{
		foreach(AdvisorElement element in m_elements[category])
		{
			if(element.m_entityID == tag)
			{
				if (element.m_bIsUpgrade == false)
				{
					element.m_level = level;
					break;
				}
			}
		}
	}

	public void MarkTechItemAsPurchased(string id)
	{
		_MarkTechItemAsPurchased(id);
	}

	/// <summary>
	/// Tech elements have no instance count, so one research removes the element outright. Unknown
	/// ids are ignored.
	/// </summary>
	private void _MarkTechItemAsPurchased(string id)
	{
		AdvisorElement foundItem = FindTechItemToRemove(id);
		if(foundItem != null)
		{
			m_elements[foundItem.m_category].Remove(foundItem);
		}
	}

	private AdvisorElement FindTechItemToRemove(string id)
	{
		EAdvisorCategory category = EAdvisorCategory.Techs;
		foreach(AdvisorElement element in m_elements[category])
		{
			if(element.m_stringID == id)
			{
				return element;
			}
		}

		return null;
	}

	/// <summary>
	/// Replays purchases for every map entity of the tag. Level 1 is marked as a purchase, then
	/// each level from 2 up to the entity's current level as an upgrade, so an entity at level 3
	/// marks three elements. The entity list is taken from the temp cache when present.
	/// </summary>
	public void SyncPreviousPurchases(TagEnum tag)
	{
		List<EntityController> entitiesOnMap;
		if(!m_tempCacheEntitiesOnMap.TryGetValue(tag, out entitiesOnMap))
		{
			entitiesOnMap = Main.GetInstance().tagQuery.GetByEntityId(tag);
			m_tempCacheEntitiesOnMap[tag] = entitiesOnMap;
		}
		
		foreach(EntityController item in entitiesOnMap)
		{
			_MarkItemAsPurchased(item.entityId, 1, false);

			for(int i = 2; i <= item.GetLevel(); ++i)
			{
				_MarkItemAsPurchased(item.entityId, i, true);
			}
		}
	}

	public void SyncPreviousTechPurchases(string id)
	{
		_MarkTechItemAsPurchased(id);
	}
	
	/// <summary>
	/// Looks first in the advisorConfigs map by tag and level, then scans the explicit configs,
	/// where the first one with that tag and a priority for that level wins. Tag none and any miss
	/// give Normal.
	/// </summary>
	public static EAdvisorPriority GetPriority(TagEnum entityID, int level)
	{
		if(entityID != TagEnum.none)
		{
			AdvisorConfig config = null;
			EAdvisorPriority priority;
			
			if(Main.gameConfig.advisorConfigs.TryGetValue(entityID, out config) && config.m_levelPriorities.TryGetValue(level, out priority))
			{
				return priority;
			}

			foreach(AdvisorConfig advisorConfig in Main.gameConfig.advisorConfigsExplicit)
			{
				EAdvisorPriority explicitPriority;
				if(advisorConfig.m_tag == entityID)
				{
					if(advisorConfig.m_levelPriorities.TryGetValue(level, out explicitPriority))
					{						
						return explicitPriority;
					}
				}
			}
		}
		
		return EAdvisorPriority.Normal;
	}
	
	/// <summary>
	/// Sums each tag's max-player deltas over every town hall upgrade config, giving the most of
	/// that entity allowed across all town hall levels.
	/// </summary>
	private void FindUltimateMaxAmounts()
	{
		List<UpgradeConfig> upgradeConfigs = EntityConfig.Get(TagEnum.town_hall).upgradeHelperConfig.upgradeConfigs;
		
		//hack alert!!! Look up pm.GetTotalMaxStat
		//pm.GetTotalMaxStat actually checks for this so we never get to the block in upgradeconfigs. I explicitly build my structure so I can tell when a machine is not yet allowed to be built by the player
		//on the other hand, it's possible that we don't want this hack. Maybe there are items that you can't build before you are old enough
		//that you can't build at all!!
		
		foreach(UpgradeConfig upgradeConfig in upgradeConfigs)
		{
			foreach(DeltaConfig delta in upgradeConfig.nonPersistentMaxPlayerDeltas)
			{
				if(tagToMaxLevel.ContainsKey(delta.tag))
				{
					tagToMaxLevel[delta.tag] += delta.GetAmount();
				}
				else
				{
					tagToMaxLevel[delta.tag] = delta.GetAmount();
				}
			}
		}
	}
	
	/// <summary>
	/// Off-market items always count as 1. Otherwise the larger of the town hall sum and the
	/// player's current total max stat is used; a sum of 6 with a current max of 4 gives 6.
	/// </summary>
	public int GetUltimateMaxAmount(TagEnum id)
	{
		if (IsItemOffMarket(id))
		{
			return 1;
		}

		int upgrademax = 0;
		if (tagToMaxLevel.ContainsKey(id))
		{
			upgrademax = tagToMaxLevel[id];
		}
		
		int playermax = Main.GetInstance().pm.GetTotalMaxStat(id);

		return Mathf.Max(upgrademax, playermax);		
	}
	
	/// <summary>
	/// The level count depends on the config kind GetItemType finds: the number of upgrade configs,
	/// the number of tech cost deltas, or the spell's max level. Anything else gives 0 and gets no
	/// elements.
	/// </summary>
	private int GetLevelsUpgrade(TagEnum entityID)
	{
		switch(GetItemType(entityID))
		{
			case TagEnum.upgrade:
				EntityConfig eConfig = EntityConfig.Get(entityID);
				return eConfig.upgradeHelperConfig.upgradeConfigs.Count;
			
			case TagEnum.tech:
				string techId = Tag.GetStringFromTag(entityID);
				TechConfig techConfig = TechConfig.Get(techId);
				return techConfig.costDeltas.Count;
				
			case TagEnum.spell:
				return SpellConfig.Get(entityID).GetMaxLevel();
		}
		
		return 0;
	}
	
	/// <summary>
	/// count is used directly as the index into rampingCosts. A missing market item, or a count at
	/// or past the list length, gives null.
	/// </summary>
	public static DeltaConfig GetRampingCost(TagEnum itemName, int count)
	{
		MarketItemConfig config = MarketItemConfig.GetMarketItemByName(itemName);
		if(config != null && count < config.rampingCosts.Count)
		{
			return config.rampingCosts[count];
		}
		
		return null;
	}
	
	/// <summary>
	/// An item counts as free when its cost amount for the level is 0. For upgrades the amount kept
	/// is the last persistent cost delta's, so a level with no cost deltas is free. The spell cost
	/// does not depend on level, and a tag of no known kind is also free.
	/// </summary>
	private bool IsItemFree(TagEnum entityID, int level)
	{
		int amount = 0;
		switch(GetItemType(entityID))
		{
			case TagEnum.upgrade:
				EntityConfig eConfig = EntityConfig.Get(entityID);
				UpgradeConfig uConfig = eConfig.upgradeHelperConfig.upgradeConfigs[level];
		
				foreach(DeltaConfig cost in uConfig.persistentCostDeltas)
				{
					amount = cost.GetAmount();
				}
				
				break;
			case TagEnum.tech:
				string techId = Tag.GetStringFromTag(entityID);
				TechConfig techConfig = TechConfig.Get(techId);
				amount = techConfig.costDeltas[level].GetAmount();
				break;
			case TagEnum.spell:
				amount = SpellMgr.instance.GetUpgradeCostAmount(entityID);
				break;
		}
		
		return amount == 0;
	}
	
	/// <summary>
	/// A missing ramping entry, whether from a missing config or an index past the list, counts as
	/// free.
	/// </summary>
	private bool IsRampingCostFree(TagEnum entityID, int count)
	{
		DeltaConfig ramping = GetRampingCost(entityID, count);
		
		if(ramping != null)
		{
			return ramping.GetAmount() == 0;
		}

		return true;
	}
	
	/// <summary>
	/// Upgrade items in inventory cost 0 but still get the resource type. Level 1 uses the market
	/// price and higher levels the upgrade amount. Techs and spells use their own price sources.
	/// The crown cost is converted last from whatever resource cost is set; a kind matching no case
	/// keeps its previous resource cost.
	/// </summary>
	private void AssignCostsNonRamping(AdvisorElement element, int level, bool inventory = false)
	{
		switch(GetItemType(element.m_entityID))
		{
		case TagEnum.upgrade:
			EntityConfig eConfig = EntityConfig.Get(element.m_entityID);

			if(inventory)
			{
				element.m_resourceCost = 0;
				element.m_resourceCostType = GetUpgradeResourceType(level, eConfig);
			}
			else
			{
				if(level == 1)
				{
					element.m_resourceCost = eConfig.GetMarketCostAmount();
					element.m_resourceCostType = GetUpgradeResourceType(level, eConfig);
				}
				else
				{
					element.m_resourceCost = Util.GetUpgradeResourceAmount(level, eConfig, Main.GetInstance().pm, false, false);
					element.m_resourceCostType = GetUpgradeResourceType(level, eConfig);
				}			
			}
			
			break;
			
		case TagEnum.tech:
			string techId = Tag.GetStringFromTag(element.m_entityID);
			TechConfig techConfig = TechConfig.Get(techId);
			element.m_resourceCost = techConfig.GetCostWithBonus().Value;
			element.m_resourceCostType = techConfig.GetCostWithBonus().Key;
			break;
		case TagEnum.spell:
			element.m_resourceCost = SpellMgr.instance.GetUpgradeCostAmount(element.m_entityID);
			element.m_resourceCostType = SpellMgr.instance.GetUpgradeCostKey(element.m_entityID);
			break;
		}
		
		element.m_crownCost = BuyoutCalculator.ConvertResourcesToGems(element.m_resourceCost, element.m_resourceCostType);
	}
	
	/// <summary>
	/// Ordinary items read ramping index numberOnWorld + 1, and inventory items read index
	/// numberOnWorld at cost 0. Houses start from the same +1, but each of the two purchase stats
	/// above 0 lowers it by one; 3 houses with one of them purchased read index 3. A GEMS cost
	/// moves straight into the crown cost and clears the resource cost; other types are converted.
	/// </summary>
	private void AssignCostsRamping(AdvisorElement element, int numberOnWorld, bool inInventory = false)
	{
		if(inInventory)
		{
			DeltaConfig inventoryCost = MarketItemConfig.GetRampingCost(element.m_entityID, numberOnWorld);
			element.m_resourceCostType = inventoryCost.tag;
			element.m_resourceCost = 0;
		}

		else if(element.m_entityID == TagEnum.house)
		{
			int extraModifier = 1;

			if(Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_STARTER_PACK_PURCHASED) > 0)
			{
				--extraModifier;
			}

			if(Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_ATOMIC_HOUSE_PURCHASED) > 0)
			{
				--extraModifier;
			}

			DeltaConfig resProd = MarketItemConfig.GetRampingCost(element.m_entityID, numberOnWorld + extraModifier);
			element.m_resourceCostType = resProd.tag;
			element.m_resourceCost = resProd.GetAmount();
		}
		else
		{
			DeltaConfig resProd = MarketItemConfig.GetRampingCost(element.m_entityID, numberOnWorld + 1);
			element.m_resourceCostType = resProd.tag;
			element.m_resourceCost = resProd.GetAmount();
		}		
		
		if (element.m_resourceCostType == TagEnum.GEMS)
		{
			element.m_crownCost = element.m_resourceCost;
			element.m_resourceCost = 0;
		}
		else
		{
			element.m_crownCost = BuyoutCalculator.ConvertResourcesToGems(element.m_resourceCost, element.m_resourceCostType);
		}
	}
	
	private void GetTechCosts(AdvisorElement element, TechConfig techConfig)
	{
		element.m_resourceCost = techConfig.GetCostWithBonus().Value;
		element.m_resourceCostType = techConfig.GetCostWithBonus().Key;
		element.m_crownCost = BuyoutCalculator.ConvertResourcesToGems(element.m_resourceCost, element.m_resourceCostType);
	}
	
	/// <summary>
	/// Reads the first persistent cost delta of the upgrade config at index level. When level is
	/// past the end, it takes the second cost delta of the last config if that config has at least
	/// two; otherwise the result is none. With 3 configs, level 2 reads config 2 and level 3 reads
	/// config 2's second delta.
	/// </summary>
	public TagEnum GetUpgradeResourceType(int level, EntityConfig econfig) 
	{
		int checkIndex = level;
		TagEnum resourceType = TagEnum.none;
		List<UpgradeConfig> upgrades = econfig.upgradeHelperConfig.upgradeConfigs;
        if (econfig.upgradeHelperConfig.upgradeConfigs.Count > checkIndex)
        {
            List<DeltaConfig> persistentDeltas = upgrades[checkIndex].persistentCostDeltas;
            if (persistentDeltas.Count > 0)
            {
                resourceType = persistentDeltas[0].tag;
			}
        }
        else if (econfig.upgradeHelperConfig.upgradeConfigs.Count > 0)
        {
            List<DeltaConfig> lastPersistentDeltas = upgrades[upgrades.Count - 1].persistentCostDeltas;
            if (lastPersistentDeltas.Count > 1)
            {
                resourceType = lastPersistentDeltas[1].tag;
            }
        }
		
		return resourceType;
	}
	
	/// <summary>
	/// Upgrade wins: a tag with an entity config and an upgrade helper counts as upgrade even if a
	/// tech or spell config also exists. Tech is checked before spell.
	/// </summary>
	private TagEnum GetItemType(TagEnum entityID)
	{
		EntityConfig eConfig = EntityConfig.Get(entityID);
		if(eConfig != null && eConfig.upgradeHelperConfig != null)
		{
			return TagEnum.upgrade;
		}
		else
		{
			string id = Tag.GetStringFromTag(entityID);
			TechConfig techConfig = TechConfig.TryGet(id);
			SpellConfig spellConfig = SpellConfig.Get(entityID);

			if(techConfig != null)
			{
				return TagEnum.tech;
			}
			else if(spellConfig != null)
			{
				return TagEnum.spell;
			}
		}

		return TagEnum.none;
	}
	
	/// <summary>
	/// House counts also include both starter house kinds, and GoldMine2 counts also include
	/// GoldMine, so ramping prices advance with those. Two houses plus one starter house give 3.
	/// </summary>
	private int GetNumberOnWorldForRamping(TagEnum type)
	{
		int total = Main.GetInstance().tagQuery.Get(type).Count;
		if(type == TagEnum.house)
		{
			total += Main.GetInstance().tagQuery.Get(TagEnum.starter_house).Count;
			total += Main.GetInstance().tagQuery.Get(TagEnum.starter_house2).Count;
		}
		else if(type == TagEnum.GoldMine2)
		{
			total += Main.GetInstance().tagQuery.Get(TagEnum.GoldMine).Count;
		}
		return total;
	}
	
	/// <summary>
	/// Off-market membership decides the max amount of 1, the extra instance, the category lookup
	/// in explicit configs and the level-stat visibility check.
	/// </summary>
	public static bool IsItemOffMarket(TagEnum entityID)
	{
		return Main.gameConfig.advisorOffMarketItems.Contains(entityID);
	}
	
	
	/// <summary>
	/// Returns the first element, in sorted order, that GetShouldShowItem accepts.
	/// </summary>
	public AdvisorElement FindLatestItemAvailable(EAdvisorCategory category, EntityController library)
	{
		List<AdvisorElement> elementList = m_elements[category];

		for ( int i = 0; i < elementList.Count; i++ )
		{
			bool show = Main.GetInstance().advisorModel.GetShouldShowItem(category, elementList, library, i);
			if (show)
			{
				return elementList[i];
			}
		}

		// When nothing in the category can be shown, this returns null: the advisor window then asks
		// for an age-up (or says that the player is fully upgraded) and the show-me tab hides the cell.
		return null;
	}

	/// <summary>
	/// An index out of range or a hidden priority gives false. In the building categories, level-1
	/// GoldMine2 and bazooka towers first need a tech stat. Off-market items are then checked
	/// against their level stat; other level-1 items must pass the age gate. Upgrade and off-market
	/// elements show only when some entity qualifies, and plain purchases show while the map count
	/// is below the player max. Techs show when requirements are met and the tech is neither
	/// researched nor in progress.
	/// </summary>
	public bool GetShouldShowItem(EAdvisorCategory category, List<AdvisorElement> elementList, EntityController library, int index)
	{
		if ( index >= elementList.Count )
		{
			return false;
		}

		AdvisorElement AE = elementList[index];

		if ( AE.m_priority == PriorityHidden )
		{
			return false;
		}
		
		PlayerModel pm = Main.GetInstance().pm;
		switch (category)
		{
			case EAdvisorCategory.Economy:
			case EAdvisorCategory.Army:
			case EAdvisorCategory.Defenses:
				//first check if this is goldmine after leon
				if (AE.m_entityID == TagEnum.GoldMine2 && AE.m_level == 1)
				{
					int purchase = pm.GetTotalStat(TagEnum.TECH_PURCHASE_GOLDMINE);
					if (purchase < 1)
					{
						return false;
					}
				}

				if (AE.m_entityID == TagEnum.defender_tower_bazooka && AE.m_level == 1)
				{
					int leader = pm.GetTotalStat(TagEnum.TECH_LEADER_SELASSIE);
					if (leader < 1)
					{
						return false;
					}
				}

				//first does this item have a quanitity check
				int max = 0;
				bool added = false;
				bool notInInventory = IsItemOffMarket(AE.m_entityID);
				if (notInInventory)
				{
					int astate = pm.GetTotalMaxStat(Tag.GetTagFromString("LEVEL_" + Tag.GetStringFromTag(AE.m_entityID).ToUpper()));
					if (astate > 0)
					{
						added = true;
					}
				}
				else
				{
					max = pm.GetTotalMaxStat(AE.m_entityID);

					//now, do we need to be age X to ungate it?
					if(AE.m_level == 1)
					{
						// ageMax - max is adjusted by the wall modifier and passed to
						// Util.GetAgeRequirement. With ageMax 5, max 5 and two gate bases for
						// walls, amount is -2. The element hides while the player's age is below
						// the returned age.
						int ageMax = GetMaxAtAge(pm.GetAge(), AE.m_entityID);
						int amount = ageMax - max;
						amount += GetNumberOnWorldModifier(AE.m_entityID);						
						int age = Util.GetAgeRequirement(AE.m_entityID, amount);

						if(pm.GetAge() < age)
						{
							return false;
						}
					}
				}

				List<EntityController> list = Main.GetInstance().tagQuery.GetByEntityId(AE.m_entityID);
				// Refreshes the shared cache for this tag, so a later SyncPreviousPurchases for it
				// reuses this list.
				m_tempCacheEntitiesOnMap[AE.m_entityID] = list;
				
				if ((AE.m_bIsUpgrade || notInInventory))
				{
					foreach (EntityController entity in list)
					{
						// An element for level 3 shows only when some entity sits at level 2, is
						// not upgrading, and has an age of at least m_ageReq.
						if (!entity.IsUpgrading() 
							&& AE.m_level == entity.GetLevel()+1 
							&& entity.GetAge() >= AE.m_ageReq)
						{
							return true;
						}
					}
					return false;
				}
				int size = list.Count;
				// A plain purchase shows while fewer entities of it are on the map than the
				// player's total max; 3 placed with a max of 4 shows.
				if (added || size < max)
				{
					return true;
				}
				
				return false;

			case EAdvisorCategory.Techs:
				TechConfig techConfig = TechConfig.Get(AE.m_stringID);
				bool requiremetnsMet = AreTechRequirementsMet(techConfig);

				bool researched = false;
				bool currentlyInProgress = false;
				if(library != null)
				{
					// The tech is hidden if it matches the result of GetTechBeingResearched with
					// either true or false. Without a library, AreTechRequirementsMet already
					// returns false.
					researched = library.HasResearchedTech(techConfig);
					LibraryTech currentTech = library.GetTechBeingResearched(true);
					if(currentTech != null && currentTech.id == AE.m_stringID)
					{
						currentlyInProgress = true;
					}
					else
					{
						LibraryTech nextTech = library.GetTechBeingResearched(false);
						if(nextTech != null && nextTech.id == AE.m_stringID)
						{
							currentlyInProgress = true;
						}
					}
				}

				return requiremetnsMet && !currentlyInProgress && !researched;

			default:
				return false;
		}
	}

	/// <summary>
	/// Walls get a negative offset equal to the number of gate bases and bastions on the map; every
	/// other type gives 0.
	/// </summary>
	private static int GetNumberOnWorldModifier(TagEnum type)
	{
		int total = 0;
		if (type == TagEnum.wall)
		{
			//Walls don't count against the max if they're being upgraded for a defense base.
			total -= Main.GetInstance().tagQuery.Get(TagEnum.gate_base).Count;
			total -= Main.GetInstance().tagQuery.Get(TagEnum.bastion).Count;
		}

		return total;
	}

	/// <summary>
	/// Walks the town hall upgrade configs in list order, summing the deltas for techKey flagged
	/// isMax. It returns the config's level once the sum exceeds currentLevel, or -1 if it never
	/// does. Configs with a null delta list are skipped without a level check.
	/// </summary>
	public static int GetAgeRequirementForNextLevel(int currentLevel, TagEnum techKey)
	{
		int count = 0;
		EntityConfig config = EntityConfig.Get(TagEnum.town_hall);
		List<UpgradeConfig> upgradeConfigListl = config.upgradeHelperConfig.upgradeConfigs;
		foreach(UpgradeConfig uconfig in upgradeConfigListl)
		{
			int level = uconfig.level;
			List<DeltaConfig> deltaconfigList = uconfig.nonPersistentMaxPlayerDeltas;
			if(deltaconfigList != null)
			{
				foreach(DeltaConfig delta in deltaconfigList)
				{
					if(delta.tag == techKey && delta.isMax)
					{
						count += delta.GetAmount();
					}
				}

				if (count > currentLevel)
				{
					return level;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Sums the tag's max-player deltas over the town hall configs up to and including the first
	/// whose level reaches age. Deltas 2, 1, 1 at levels 1, 2, 3 with age 2 give 3. With unique
	/// set, it returns the level of the first config listing the tag instead of a sum. Unlike
	/// GetAgeRequirementForNextLevel, isMax is not checked.
	/// </summary>
	public static int GetMaxAtAge(int age, TagEnum techName, bool unique = false)
	{
		int count = 0;
		EntityConfig config = EntityConfig.Get(TagEnum.town_hall);
		List<UpgradeConfig> upgradeConfigListl = config.upgradeHelperConfig.upgradeConfigs;
		foreach(UpgradeConfig uconfig in upgradeConfigListl)
		{
			List<DeltaConfig> deltaconfigList = uconfig.nonPersistentMaxPlayerDeltas;
			if(deltaconfigList != null)
			{
				foreach(DeltaConfig delta in deltaconfigList)
				{
					if(delta.tag == techName)
					{
						if (unique)
						{
							return uconfig.level;
						}

						count += delta.GetAmount();

					}
				}

				if(uconfig.level >= age)
				{
					break;
				}
			}
		}

		return count;
	}
	
	//STRING TRANSLATION
	private EAdvisorCategory GetCategoryFromString(string category)
	{
		// On a miss, TryGetValue writes default(EAdvisorCategory) into output. The result is then
		// the enum's zero value, not this initial assignment.
		EAdvisorCategory output = EAdvisorCategory.None;
		m_mapStringToCategory.TryGetValue(category, out output);
		return output;
	}
	
	/// <summary>
	/// On a miss, TryGetValue sets output to null, so string.Empty is not what comes back.
	/// </summary>
	private string GetStringFromCategory(EAdvisorCategory category)
	{
		string output = string.Empty;
		m_mapCategoryToString.TryGetValue(category, out output);
		return output;
	}

	/// <summary>
	/// A library must be on the map. The result is true as soon as one LEVEL requirement is at or
	/// below the library's level, so a tech without a LEVEL requirement never counts as met.
	/// int.Parse throws on a non-numeric value.
	/// </summary>
	public static bool AreTechRequirementsMet(TechConfig config)
	{
		EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
		if(library == null)
		{
			return false;
		}

		bool output = false;

		foreach(KeyValuePair<string, string> kvp in config.requirements)
		{
			if(kvp.Key == "LEVEL" && library.GetLevel() >= int.Parse(kvp.Value) && !output)
			{
				return true;
			}
		}		
		return false;
	}

	/// <summary>
	/// Every category without its own case, Techs included, falls to the default and uses the
	/// economy key.
	/// </summary>
	public static string GetAdvisorCategoryLocString(EAdvisorCategory category)
	{
		switch(category)
		{
			case EAdvisorCategory.Economy:
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_category_economy");
			
			case EAdvisorCategory.Army:
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_category_army");
			
			case EAdvisorCategory.Defenses:
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_category_defense");
			
			default:
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("advisor_category_economy");
		}
	}
	
	/// <summary>
	/// Re-prices every element from the current map and player state, then re-sorts each list.
	/// Ramping items count the map once per tag in each call, so every element of one tag sees the
	/// same count. Tech prices are re-read from their config with bonus.
	/// </summary>
	private void RepriceAndResort()
	{
		Dictionary<TagEnum, int> entityToWorldNumber = new Dictionary<TagEnum, int>();
		AdvisorElementComparer comparer = new AdvisorElementComparer();
		
		foreach(KeyValuePair<EAdvisorCategory, List<AdvisorElement>> category in m_elements)
		{
			switch(category.Key)
			{
				case EAdvisorCategory.Economy:
				case EAdvisorCategory.Army:
				case EAdvisorCategory.Defenses:
					foreach(AdvisorElement item in category.Value)
					{
						//ramping items
						if(item.m_bHasRampingCost)
						{
							int numberOnWorld = 0;
							if (!entityToWorldNumber.TryGetValue(item.m_entityID, out numberOnWorld))
							{
								numberOnWorld = GetNumberOnWorldForRamping(item.m_entityID);
								entityToWorldNumber[item.m_entityID] = numberOnWorld;
							}
							AssignCostsRamping(item, numberOnWorld, Util.IsBuildingInInventory(item.m_entityID));
						}
						//upgradable items
						else
						{
							AssignCostsNonRamping(item, item.m_level, Util.IsBuildingInInventory(item.m_entityID));
						}
					}
					break;
	
				case EAdvisorCategory.Techs:
					foreach(AdvisorElement item in category.Value)
					{
						TechConfig techConfig = TechConfig.Get(item.m_stringID);
						GetTechCosts(item, techConfig);
					}
					break;
			}
			
			category.Value.Sort(comparer);
		}
	}
	
	/// <summary>
	/// After this, the next SyncPreviousPurchases queries the map again instead of reusing lists.
	/// </summary>
	public void ClearTempEntityCache()
	{
		m_tempCacheEntitiesOnMap.Clear();
	}
	
	/// <summary>
	/// Only market items are searched, so a tag that appears only in explicit configs gives None.
	/// The first matching market item decides.
	/// </summary>
	private EAdvisorCategory FindCategory(TagEnum entityID)
	{
		foreach(MarketItemConfig item in Main.gameConfig.marketItems)
		{
			if(item.tag == entityID)
			{
				EAdvisorCategory category = GetCategoryFromString(item.category);
				return category;
			}
		}
		return EAdvisorCategory.None;
	}

	/// <summary>
	/// The result holds one entry per category in enum order, nulls included, so callers depend on
	/// each entry's position and must handle null.
	/// </summary>
	public List<AdvisorElement> GetElementsToBeShown()
	{
		List<AdvisorElement> elementList = new List<AdvisorElement>();
		EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);		
		
		// Starts at 1 so the enum's value 0 is skipped, assuming that value is None. Every other
		// enum value gets one entry, which is either the first showable element of that category
		// or null.
		for (int i = 1; i < System.Enum.GetNames(typeof(EAdvisorCategory)).Length; i++)
		{
			AdvisorElement element = Main.GetInstance().advisorModel.FindLatestItemAvailable((EAdvisorCategory)i, library);
			elementList.Add(element);
		}
		return elementList;
	}
}
