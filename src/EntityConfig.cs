/*
 * Builds one entity type from its XML node and answers questions about it. GetByXml reads the name
 * and tag children, then walks each child node and stores the sub-config that matches the node's
 * name. After that it derives cost, citizens and build time. Attributes on the node win, else the
 * values come from upgrade level 1. It also records the upgrade helper config in a static table on
 * UpgradeConfig keyed by entity id. Get finds a loaded type through Main.gameConfig, and the name
 * and description getters defer to the description helper config when there is one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One entity type of the config (building, troop, decoration, ...): its tags, costs and the settings
/// of each helper it has. A helper config is null when the entity's XML has no node for it, so a
/// non-null helper config is what marks the entity as having that helper.
/// </summary>
public class EntityConfig
{
	/// <summary>
	/// Raw name attribute, empty when missing. It is also what the display name getters return when
	/// there is no description helper config.
	/// </summary>
	public string name;

	/// <summary>
	/// The same name attribute read as a TagEnum. UpgradeConfig.upgradeHelperConfigs is keyed by
	/// it.
	/// </summary>
	public TagEnum entityId;

	/// <summary>
	/// GetByXml always sets this, even with no tag children. A config made another way starts with
	/// it null, which HasTag guards against.
	/// </summary>
	public TagConfig tagConfig;

	public ExtraXmlConfig extraXMLConfig;

	public GridCodeExclusionConfig gridCodeExclusionConfig;

	public TroopDamageReductionConfig troopDamageReductionConfig;

	public IsoBodyConfig isoBodyConfig;

	public RotatableConfig rotatableConfig;

	/// <summary>
	/// Stays null when the node has no display child. DisplayConfig.Get then builds an empty
	/// display config for the entity.
	/// </summary>
	public List<DisplayAssetConfig> displayAssetConfigs;

	/// <summary>
	/// The cost, citizen, time and store fields are set only in GetByXml and read only through the
	/// getters below.
	/// </summary>
	private TagEnum costType;

	private int marketCostAmount;

	/// <summary>
	/// Equals marketCostAmount unless the XML or the build cost delta gives a separate nonzero
	/// original.
	/// </summary>
	private int originalMarketCostAmount;

	private int storeCostAmount;

	private int numRequiredCitizens;

	/// <summary>
	/// Defaults to level 1's override count, or to numRequiredCitizens when there is no level 1.
	/// </summary>
	private int overrideNumCitizens;

	private double buildTime;

	private int storeId;

	/// <summary>
	/// Read by Util.BXmlLocID from the displayNamePlural and displayNamePluralID attributes.
	/// </summary>
	private LocID displayNamePluralID;

	/// <summary>
	/// Each helper config stays null unless GetByXml meets a child node of the matching name. If
	/// the same child name appears twice, the later one replaces the earlier.
	/// </summary>
	public ActivationHelperConfig activationHelperConfig;
	public AgeDisplayHelperConfig ageDisplayHelperConfig;
	public AllianceGateHelperConfig allianceGateHelperConfig;
	public AmmoBarHelperConfig ammoBarHelperConfig;
	public ArchiveHelperConfig archiveHelperConfig;
	public ArmoryHelperConfig armoryHelperConfig;
	public BoostHelperConfig boostHelperConfig;
	public BuildingHelperConfig buildingHelperConfig;
	public CaravanHelperConfig caravanHelperConfig;
	public CaravanLootHelperConfig caravanLootHelperConfig;
	public CitizenHelperConfig citizenHelperConfig;
	public CitizenHomeHelperConfig citizenHomeHelperConfig;
	public CoalitionHelperConfig coalitionHelperConfig;
	public CoolGuyHelperConfig coolGuyHelperConfig;
	public CoordinateDamageHelperConfig coordinateDamageHelperConfig;
	public CrownDockHelperConfig crownDockHelperConfig;
	public CrownPassBoatContainerHelperConfig crownPassBoatContainerHelperConfig;
	public CrownPassBoatHelperConfig crownPassBoatHelperConfig;
	public DamageHelperConfig damageHelperConfig;
	public DecorationHelperConfig decorationHelperConfig;
	public DecoyTrapHelperConfig decoyTrapHelperConfig;
	public DecoyTroopHelperConfig decoyTroopHelperConfig;
	public DefenderFactoryHelperConfig defenderFactoryHelperConfig;
	public DescriptionHelperConfig descriptionHelperConfig;
	public DisplayCollectionHelperConfig displayCollectionHelperConfig;
	public DoDamageAoEHelperConfig doDamageAoEHelperConfig;
	public DonatedDefendersHelperConfig donatedDefendersHelperConfig;
	public DonatedTroopsMarkerHelperConfig donatedTroopsMarkerHelperConfig;
	public DraggablePlacementHelperConfig draggablePlacementHelperConfig;
	public DraggablePurchaseHelperConfig draggablePurchaseHelperConfig;
	public EmbassyHelperConfig embassyHelperConfig;
	public EmissaryGuardHelperConfig emissaryGuardHelperConfig;
	public EmissaryHelperConfig emissaryHelperConfig;
	public EntityColorHelperConfig entityColorHelperConfig;
	public EventBuildingHelperConfig eventBuildingHelperConfig;
	public EventDonateBuildingHelperConfig eventDonateBuildingHelperConfig;
	public EventFillableBuildingHelperConfig eventFillableBuildingHelperConfig;
	public EventGeneralBuildingHelperConfig eventGeneralBuildingHelperConfig;
	public EventHarvestHelperConfig eventHarvestHelperConfig;
	public EventPresentWorkshopHelperConfig eventPresentWorkshopHelperConfig;
	public EventPresentWorkshopV2HelperConfig eventPresentWorkshopV2HelperConfig;
	public EventSpellFactoryHelperConfig eventSpellFactoryHelperConfig;
	public ExpandSelectionHelperConfig expandSelectionHelperConfig;
	public ExpansionDisplayHelperConfig expansionDisplayHelperConfig;
	public ExpansionHelperConfig expansionHelperConfig;
	public ExpeditionBoatHelperConfig expeditionBoatHelperConfig;
	public FaunaHelperConfig faunaHelperConfig;
	public FtueHelperConfig ftueHelperConfig;
	public GarrisonedDefenderHelperConfig garrisonedDefenderHelperConfig;
	public GateHelperConfig gateHelperConfig;
	public GatherableHelperConfig gatherableHelperConfig;
	public GeneralDefenderHelperConfig generalDefenderHelperConfig;
	public GeneralHelperConfig generalHelperConfig;
	public GoodyCampHelperConfig goodyCampHelperConfig;
	public GoodyHutHelperConfig goodyHutHelperConfig;
	public GoodySpawnerHelperConfig goodySpawnerHelperConfig;
	public GraveStoneHelperConfig graveStoneHelperConfig;
	public GroupHelperConfig groupHelperConfig;
	public HarvestHelperConfig harvestHelperConfig;
	public HealHelperConfig healHelperConfig;
	public HealthBarHelperConfig healthBarHelperConfig;
	public HiddenObjectHelperConfig hiddenObjectHelperConfig;
	public HuntableHelperConfig huntableHelperConfig;
	public InventoryCategoryHelperConfig inventoryCategoryHelperConfig;
	public ItemHelperConfig itemHelperConfig;
	public LeagueBoatHelperConfig leagueBoatHelperConfig;
	public LeagueDockHelperConfig leagueDockHelperConfig;
	public LibraryHelperConfig libraryHelperConfig;
	public MeleeFollowerHelperConfig meleeFollowerHelperConfig;
	public MercenaryArmyMarkerHelperConfig mercenaryArmyMarkerHelperConfig;
	public MongolGeneralHelperConfig mongolGeneralHelperConfig;
	public MultidropHelperConfig multidropHelperConfig;
	public MuseumHelperConfig museumHelperConfig;
	public NationSelecterHelperConfig nationSelecterHelperConfig;
	public NextHelperConfig nextHelperConfig;
	public NinjaCampHelperConfig ninjaCampHelperConfig;
	public PartisanHelperConfig partisanHelperConfig;
	public PortHelperConfig portHelperConfig;
	public PowerPlantHelperConfig powerPlantHelperConfig;
	public PurchasedCollectibleHelperConfig purchasedCollectibleHelperConfig;
	public PurchasedResourceHelperConfig purchasedResourceHelperConfig;
	public ReinforcementHelperConfig reinforcementHelperConfig;
	public ReplaceOnBuiltHelperConfig replaceOnBuiltHelperConfig;
	public ResourceContainerHelperConfig resourceContainerHelperConfig;
	public RoadHelperConfig roadHelperConfig;
	public RoadLootHelperConfig roadLootHelperConfig;
	public RoadUpgradeHelperConfig roadUpgradeHelperConfig;
	public RotatingShooterHelperConfig rotatingShooterHelperConfig;
	public ServerHarvestHelperConfig serverHarvestHelperConfig;
	public ShipmentHelperConfig shipmentHelperConfig;
	public SpecialDealHelperConfig specialDealHelperConfig;
	public SpellFactoryHelperConfig spellFactoryHelperConfig;
	public SpellMarkerHelperConfig spellMarkerHelperConfig;
	public SpellResearchHelperConfig spellResearchHelperConfig;
	public StashableHelperConfig stashableHelperConfig;
	public SummonArmyMarkerHelperConfig summonArmyMarkerHelperConfig;
	public SupplyDropBuildingHelperConfig supplyDropBuildingHelperConfig;
	public SupplyDropHelperConfig supplyDropHelperConfig;
	public SupplyDropSpawnerHelperConfig supplyDropSpawnerHelperConfig;
	public TendHelperConfig tendHelperConfig;
	public TerraCottaArmyMarkerHelperConfig terraCottaArmyMarkerHelperConfig;
	public TerraCottaCampHelperConfig terraCottaCampHelperConfig;
	public TestHelperConfig testHelperConfig;
	public ThreatHelperConfig threatHelperConfig;
	public TilesetHelperConfig tilesetHelperConfig;
	public TKUIScaleHelperConfig tkUIScaleHelperConfig;
	public TollCollectorHelperConfig tollCollectorHelperConfig;
	public TollHelperConfig tollHelperConfig;
	public TownHallHelperConfig townHallHelperConfig;
	public TradeGoodContainerHelperConfig tradeGoodContainerHelperConfig;
	public TradeHelperConfig tradeHelperConfig;
	public TravelingMerchantDebrisHelperConfig travelingMerchantDebrisHelperConfig;
	public TravelingMerchantHelperConfig travelingMerchantHelperConfig;
	public TreatyHelperConfig treatyHelperConfig;
	public TroopCampHelperConfig troopCampHelperConfig;
	public TroopContainerHelperConfig troopContainerHelperConfig;
	public TroopFactoryHelperConfig troopFactoryHelperConfig;
	public TroopHelperConfig troopHelperConfig;
	public TroopSpellContainerHelperConfig troopSpellContainerHelperConfig;
	public TroopZoneHelperConfig troopZoneHelperConfig;
	public TurtleShipHelperConfig turtleShipHelperConfig;
	public UniversityHelperConfig universityHelperConfig;
	public UpgradeHelperConfig upgradeHelperConfig;
	public VaultHelperConfig vaultHelperConfig;
	public WallHelperConfig wallHelperConfig;
	public WonderHelperConfig wonderHelperConfig;
	public WorldWarLootHelperConfig worldWarLootHelperConfig;
	public WorldWarPlanHelperConfig worldWarPlanHelperConfig;

	/// <summary>
	/// Returns null for a type the loaded config lacks, because TryGetValue leaves the out value at
	/// its default on a miss. Main.gameConfig and its entities table must exist before the first
	/// call.
	/// </summary>
	public static EntityConfig Get(TagEnum type)
	{
		EntityConfig entityConfig;
		Main.gameConfig.entities.TryGetValue(type, out entityConfig);
		return entityConfig;
	}

	/// <summary>
	/// False when there is no tag config, so a config built without GetByXml reports no tags.
	/// </summary>
	public bool HasTag(TagEnum tag)
	{
		return tagConfig != null && tagConfig.HasTag(tag);
	}

	/// <summary>
	/// The market cost and citizens default to those of upgrade level 1 (building it).
	/// </summary>
	public static EntityConfig GetByXml(BXmlNode node)
	{
		// Every field not set below keeps its default, so helper configs, the display asset list
		// and the extra configs stay null.
		EntityConfig entityConfig = new EntityConfig();
		// name keeps the raw text, empty when absent, and entityId is the tag parsed from the same
		// attribute.
		entityConfig.name = Util.BXmlString(node, "name", string.Empty);
		entityConfig.entityId = Util.BXmlTagEnumNoEdit(node, "name");
		// Tag children are read only here. The switch below has no "tag" case, so it skips them.
		entityConfig.tagConfig = new TagConfig(node.FindChildren("tag"));
		// Children are handled in document order. A name that matches no case is skipped without
		// error.
		foreach (BXmlNode child in node.Children)
		{
			switch (child.Name)
			{
			case "extraXML":
				// Only the line children are passed on, not the extraXML node itself.
				entityConfig.extraXMLConfig = new ExtraXmlConfig(child.FindChildren("line"));
				break;
			case "gridCodeExclusion":
				entityConfig.gridCodeExclusionConfig = new GridCodeExclusionConfig(child);
				break;
			case "troopDamageReduction":
				entityConfig.troopDamageReductionConfig = new TroopDamageReductionConfig(child);
				break;
			case "isoBody":
				entityConfig.isoBodyConfig = new IsoBodyConfig(child);
				break;
			case "rotatable":
				entityConfig.rotatableConfig = new RotatableConfig(child);
				break;
			case "display":
				// Only asset children count. DisplayConfig later sorts them into layers and
				// states.
				entityConfig.displayAssetConfigs = DisplayAssetConfig.GetManyByXml(child.FindChildren("asset"));
				break;
			case "activationHelper":
				// Node names are matched exactly and case-sensitively, so a misspelt helper node
				// leaves that helper off without any error.
				entityConfig.activationHelperConfig = new ActivationHelperConfig(child);
				break;
			case "ageDisplayHelper":
				entityConfig.ageDisplayHelperConfig = new AgeDisplayHelperConfig(child);
				break;
			case "allianceGateHelper":
				// Several helper configs are built without the node. Attributes on such a node are
				// not read, and only the node's presence turns the helper on.
				entityConfig.allianceGateHelperConfig = new AllianceGateHelperConfig();
				break;
			case "ammoBarHelper":
				entityConfig.ammoBarHelperConfig = new AmmoBarHelperConfig();
				break;
			case "archiveHelper":
				entityConfig.archiveHelperConfig = new ArchiveHelperConfig(child);
				break;
			case "armoryHelper":
				entityConfig.armoryHelperConfig = new ArmoryHelperConfig(child);
				break;
			case "boostHelper":
				entityConfig.boostHelperConfig = new BoostHelperConfig(child);
				break;
			case "buildingHelper":
				entityConfig.buildingHelperConfig = new BuildingHelperConfig(child);
				break;
			case "caravanHelper":
				entityConfig.caravanHelperConfig = new CaravanHelperConfig();
				break;
			case "caravanLootHelper":
				entityConfig.caravanLootHelperConfig = new CaravanLootHelperConfig();
				break;
			case "citizenHelper":
				entityConfig.citizenHelperConfig = new CitizenHelperConfig(child);
				break;
			case "citizenHomeHelper":
				entityConfig.citizenHomeHelperConfig = new CitizenHomeHelperConfig(child);
				break;
			case "coalitionHelper":
				entityConfig.coalitionHelperConfig = new CoalitionHelperConfig(child);
				break;
			case "coolGuyHelper":
				entityConfig.coolGuyHelperConfig = new CoolGuyHelperConfig();
				break;
			case "coordinateDamageHelper":
				entityConfig.coordinateDamageHelperConfig = new CoordinateDamageHelperConfig(child);
				break;
			case "crownDockHelper":
				entityConfig.crownDockHelperConfig = new CrownDockHelperConfig();
				break;
			case "crownPassBoatContainerHelper":
				entityConfig.crownPassBoatContainerHelperConfig = new CrownPassBoatContainerHelperConfig();
				break;
			case "crownPassBoatHelper":
				entityConfig.crownPassBoatHelperConfig = new CrownPassBoatHelperConfig();
				break;
			case "damageHelper":
				entityConfig.damageHelperConfig = new DamageHelperConfig();
				break;
			case "decorationHelper":
				entityConfig.decorationHelperConfig = new DecorationHelperConfig();
				break;
			case "decoyTrapHelper":
				entityConfig.decoyTrapHelperConfig = new DecoyTrapHelperConfig(child);
				break;
			case "decoyTroopHelper":
				entityConfig.decoyTroopHelperConfig = new DecoyTroopHelperConfig();
				break;
			case "defenderFactoryHelper":
				entityConfig.defenderFactoryHelperConfig = new DefenderFactoryHelperConfig(child);
				break;
			case "descriptionHelper":
				entityConfig.descriptionHelperConfig = new DescriptionHelperConfig(child);
				break;
			case "displayCollectionHelper":
				entityConfig.displayCollectionHelperConfig = new DisplayCollectionHelperConfig(child);
				break;
			case "doDamageAoEHelper":
				entityConfig.doDamageAoEHelperConfig = new DoDamageAoEHelperConfig(child);
				break;
			case "donatedDefendersHelper":
				entityConfig.donatedDefendersHelperConfig = new DonatedDefendersHelperConfig(child);
				break;
			case "donatedTroopsMarkerHelper":
				entityConfig.donatedTroopsMarkerHelperConfig = new DonatedTroopsMarkerHelperConfig();
				break;
			case "draggablePlacementHelper":
				entityConfig.draggablePlacementHelperConfig = new DraggablePlacementHelperConfig();
				break;
			case "draggablePurchaseHelper":
				entityConfig.draggablePurchaseHelperConfig = new DraggablePurchaseHelperConfig();
				break;
			case "embassyHelper":
				entityConfig.embassyHelperConfig = new EmbassyHelperConfig(child);
				break;
			case "emissaryGuardHelper":
				entityConfig.emissaryGuardHelperConfig = new EmissaryGuardHelperConfig();
				break;
			case "emissaryHelper":
				entityConfig.emissaryHelperConfig = new EmissaryHelperConfig(child);
				break;
			case "entityColorHelper":
				entityConfig.entityColorHelperConfig = new EntityColorHelperConfig();
				break;
			case "eventBuildingHelper":
				entityConfig.eventBuildingHelperConfig = new EventBuildingHelperConfig(child);
				break;
			case "eventDonateBuildingHelper":
				entityConfig.eventDonateBuildingHelperConfig = new EventDonateBuildingHelperConfig(child);
				break;
			case "eventFillableBuildingHelper":
				entityConfig.eventFillableBuildingHelperConfig = new EventFillableBuildingHelperConfig();
				break;
			case "eventGeneralBuildingHelper":
				entityConfig.eventGeneralBuildingHelperConfig = new EventGeneralBuildingHelperConfig(child);
				break;
			case "eventHarvestHelper":
				entityConfig.eventHarvestHelperConfig = new EventHarvestHelperConfig(child);
				break;
			case "eventPresentWorkshopHelper":
				entityConfig.eventPresentWorkshopHelperConfig = new EventPresentWorkshopHelperConfig(child);
				break;
			case "eventPresentWorkshopV2Helper":
				entityConfig.eventPresentWorkshopV2HelperConfig = new EventPresentWorkshopV2HelperConfig(child);
				break;
			case "eventSpellFactoryHelper":
				entityConfig.eventSpellFactoryHelperConfig = new EventSpellFactoryHelperConfig(child);
				break;
			case "expandSelectionHelper":
				entityConfig.expandSelectionHelperConfig = new ExpandSelectionHelperConfig();
				break;
			case "expansionDisplayHelper":
				entityConfig.expansionDisplayHelperConfig = new ExpansionDisplayHelperConfig();
				break;
			case "expansionHelper":
				entityConfig.expansionHelperConfig = new ExpansionHelperConfig();
				break;
			case "expeditionBoatHelper":
				entityConfig.expeditionBoatHelperConfig = new ExpeditionBoatHelperConfig();
				break;
			case "faunaHelper":
				entityConfig.faunaHelperConfig = new FaunaHelperConfig();
				break;
			case "ftueHelper":
				entityConfig.ftueHelperConfig = new FtueHelperConfig(child);
				break;
			case "garrisonedDefenderHelper":
				entityConfig.garrisonedDefenderHelperConfig = new GarrisonedDefenderHelperConfig(child);
				break;
			case "gateHelper":
				entityConfig.gateHelperConfig = new GateHelperConfig();
				break;
			case "gatherableHelper":
				entityConfig.gatherableHelperConfig = new GatherableHelperConfig(child);
				break;
			case "generalDefenderHelper":
				entityConfig.generalDefenderHelperConfig = new GeneralDefenderHelperConfig(child);
				break;
			case "generalHelper":
				entityConfig.generalHelperConfig = new GeneralHelperConfig(child);
				break;
			case "goodyCampHelper":
				entityConfig.goodyCampHelperConfig = new GoodyCampHelperConfig(child);
				break;
			case "goodyHutHelper":
				entityConfig.goodyHutHelperConfig = new GoodyHutHelperConfig(child);
				break;
			case "goodySpawnerHelper":
				entityConfig.goodySpawnerHelperConfig = new GoodySpawnerHelperConfig(child);
				break;
			case "graveStoneHelper":
				entityConfig.graveStoneHelperConfig = new GraveStoneHelperConfig();
				break;
			case "groupHelper":
				entityConfig.groupHelperConfig = new GroupHelperConfig(child);
				break;
			case "harvestHelper":
				entityConfig.harvestHelperConfig = new HarvestHelperConfig(child);
				break;
			case "healHelper":
				entityConfig.healHelperConfig = new HealHelperConfig();
				break;
			case "healthBarHelper":
				entityConfig.healthBarHelperConfig = new HealthBarHelperConfig();
				break;
			case "hiddenObjectHelper":
				entityConfig.hiddenObjectHelperConfig = new HiddenObjectHelperConfig();
				break;
			case "huntableHelper":
				entityConfig.huntableHelperConfig = new HuntableHelperConfig(child);
				break;
			case "inventoryCategoryHelper":
				entityConfig.inventoryCategoryHelperConfig = new InventoryCategoryHelperConfig(child);
				break;
			case "itemHelper":
				entityConfig.itemHelperConfig = new ItemHelperConfig(child);
				break;
			case "leagueBoatHelper":
				entityConfig.leagueBoatHelperConfig = new LeagueBoatHelperConfig();
				break;
			case "leagueDockHelper":
				entityConfig.leagueDockHelperConfig = new LeagueDockHelperConfig();
				break;
			case "libraryHelper":
				entityConfig.libraryHelperConfig = new LibraryHelperConfig(child);
				break;
			case "meleeFollowerHelper":
				entityConfig.meleeFollowerHelperConfig = new MeleeFollowerHelperConfig();
				break;
			case "mercenaryArmyMarkerHelper":
				entityConfig.mercenaryArmyMarkerHelperConfig = new MercenaryArmyMarkerHelperConfig();
				break;
			case "mongolGeneralHelper":
				entityConfig.mongolGeneralHelperConfig = new MongolGeneralHelperConfig(child);
				break;
			case "multidropHelper":
				entityConfig.multidropHelperConfig = new MultidropHelperConfig();
				break;
			case "museumHelper":
				entityConfig.museumHelperConfig = new MuseumHelperConfig();
				break;
			case "nationSelecterHelper":
				entityConfig.nationSelecterHelperConfig = new NationSelecterHelperConfig();
				break;
			case "nextHelper":
				entityConfig.nextHelperConfig = new NextHelperConfig(child);
				break;
			case "ninjaCampHelper":
				entityConfig.ninjaCampHelperConfig = new NinjaCampHelperConfig(child);
				break;
			case "partisanHelper":
				entityConfig.partisanHelperConfig = new PartisanHelperConfig(child);
				break;
			case "portHelper":
				entityConfig.portHelperConfig = new PortHelperConfig();
				break;
			case "powerPlantHelper":
				entityConfig.powerPlantHelperConfig = new PowerPlantHelperConfig(child);
				break;
			case "purchasedCollectibleHelper":
				entityConfig.purchasedCollectibleHelperConfig = new PurchasedCollectibleHelperConfig(child);
				break;
			case "purchasedResourceHelper":
				entityConfig.purchasedResourceHelperConfig = new PurchasedResourceHelperConfig(child);
				break;
			case "reinforcementHelper":
				entityConfig.reinforcementHelperConfig = new ReinforcementHelperConfig();
				break;
			case "replaceOnBuiltHelper":
				entityConfig.replaceOnBuiltHelperConfig = new ReplaceOnBuiltHelperConfig(child);
				break;
			case "resourceContainerHelper":
				entityConfig.resourceContainerHelperConfig = new ResourceContainerHelperConfig(child);
				break;
			case "roadHelper":
				entityConfig.roadHelperConfig = new RoadHelperConfig();
				break;
			case "roadLootHelper":
				entityConfig.roadLootHelperConfig = new RoadLootHelperConfig();
				break;
			case "roadUpgradeHelper":
				entityConfig.roadUpgradeHelperConfig = new RoadUpgradeHelperConfig();
				break;
			case "rotatingShooterHelper":
				entityConfig.rotatingShooterHelperConfig = new RotatingShooterHelperConfig();
				break;
			case "serverHarvestHelper":
				entityConfig.serverHarvestHelperConfig = new ServerHarvestHelperConfig(child);
				break;
			case "shipmentHelper":
				entityConfig.shipmentHelperConfig = new ShipmentHelperConfig(child);
				break;
			case "specialDealHelper":
				entityConfig.specialDealHelperConfig = new SpecialDealHelperConfig(child);
				break;
			case "spellFactoryHelper":
				entityConfig.spellFactoryHelperConfig = new SpellFactoryHelperConfig(child);
				break;
			case "spellMarkerHelper":
				entityConfig.spellMarkerHelperConfig = new SpellMarkerHelperConfig();
				break;
			case "spellResearchHelper":
				entityConfig.spellResearchHelperConfig = new SpellResearchHelperConfig();
				break;
			case "stashableHelper":
				entityConfig.stashableHelperConfig = new StashableHelperConfig();
				break;
			case "summonArmyMarkerHelper":
				entityConfig.summonArmyMarkerHelperConfig = new SummonArmyMarkerHelperConfig();
				break;
			case "supplyDropBuildingHelper":
				entityConfig.supplyDropBuildingHelperConfig = new SupplyDropBuildingHelperConfig();
				break;
			case "supplyDropHelper":
				entityConfig.supplyDropHelperConfig = new SupplyDropHelperConfig(child);
				break;
			case "supplyDropSpawnerHelper":
				entityConfig.supplyDropSpawnerHelperConfig = new SupplyDropSpawnerHelperConfig();
				break;
			case "tendHelper":
				entityConfig.tendHelperConfig = new TendHelperConfig();
				break;
			case "terraCottaArmyMarkerHelper":
				entityConfig.terraCottaArmyMarkerHelperConfig = new TerraCottaArmyMarkerHelperConfig();
				break;
			case "terraCottaCampHelper":
				entityConfig.terraCottaCampHelperConfig = new TerraCottaCampHelperConfig();
				break;
			case "testHelper":
				entityConfig.testHelperConfig = new TestHelperConfig(child);
				break;
			case "threatHelper":
				entityConfig.threatHelperConfig = new ThreatHelperConfig(child);
				break;
			case "tilesetHelper":
				entityConfig.tilesetHelperConfig = new TilesetHelperConfig();
				break;
			case "tkUIScaleHelper":
				entityConfig.tkUIScaleHelperConfig = new TKUIScaleHelperConfig(child);
				break;
			case "tollCollectorHelper":
				entityConfig.tollCollectorHelperConfig = new TollCollectorHelperConfig();
				break;
			case "tollHelper":
				entityConfig.tollHelperConfig = new TollHelperConfig();
				break;
			case "townHallHelper":
				entityConfig.townHallHelperConfig = new TownHallHelperConfig();
				break;
			case "tradeGoodContainerHelper":
				entityConfig.tradeGoodContainerHelperConfig = new TradeGoodContainerHelperConfig();
				break;
			case "tradeHelper":
				entityConfig.tradeHelperConfig = new TradeHelperConfig(child);
				break;
			case "travelingMerchantDebrisHelper":
				entityConfig.travelingMerchantDebrisHelperConfig = new TravelingMerchantDebrisHelperConfig();
				break;
			case "travelingMerchantHelper":
				entityConfig.travelingMerchantHelperConfig = new TravelingMerchantHelperConfig();
				break;
			case "treatyHelper":
				entityConfig.treatyHelperConfig = new TreatyHelperConfig(child);
				break;
			case "troopCampHelper":
				entityConfig.troopCampHelperConfig = new TroopCampHelperConfig();
				break;
			case "troopContainerHelper":
				entityConfig.troopContainerHelperConfig = new TroopContainerHelperConfig();
				break;
			case "troopFactoryHelper":
				entityConfig.troopFactoryHelperConfig = new TroopFactoryHelperConfig(child);
				break;
			case "troopHelper":
				entityConfig.troopHelperConfig = new TroopHelperConfig(child);
				break;
			case "troopSpellContainerHelper":
				entityConfig.troopSpellContainerHelperConfig = new TroopSpellContainerHelperConfig();
				break;
			case "troopZoneHelper":
				entityConfig.troopZoneHelperConfig = new TroopZoneHelperConfig(child);
				break;
			case "turtleShipHelper":
				entityConfig.turtleShipHelperConfig = new TurtleShipHelperConfig();
				break;
			case "universityHelper":
				entityConfig.universityHelperConfig = new UniversityHelperConfig();
				break;
			case "upgradeHelper":
				entityConfig.upgradeHelperConfig = new UpgradeHelperConfig(child);
				break;
			case "vaultHelper":
				entityConfig.vaultHelperConfig = new VaultHelperConfig();
				break;
			case "wallHelper":
				entityConfig.wallHelperConfig = new WallHelperConfig();
				break;
			case "wonderHelper":
				entityConfig.wonderHelperConfig = new WonderHelperConfig(child);
				break;
			case "worldWarLootHelper":
				entityConfig.worldWarLootHelperConfig = new WorldWarLootHelperConfig();
				break;
			case "worldWarPlanHelper":
				entityConfig.worldWarPlanHelperConfig = new WorldWarPlanHelperConfig();
				break;
			}
		}
		if (entityConfig.upgradeHelperConfig != null)
		{
			// A later entity with the same id overwrites this entry in the shared table.
			UpgradeConfig.upgradeHelperConfigs[entityConfig.entityId] = entityConfig.upgradeHelperConfig;
		}
		// Index 1 is the build level, so the upgrade list needs at least two entries. With one or
		// none, build stays null and the defaults below come from plain fallbacks instead of a
		// level.
		UpgradeConfig build = null;
		if (entityConfig.upgradeHelperConfig != null && entityConfig.upgradeHelperConfig.upgradeConfigs.Count > 1)
		{
			build = entityConfig.upgradeHelperConfig.upgradeConfigs[1];
		}
		// Only the first persistent cost delta of level 1 feeds the market cost. Any further
		// deltas are not used here.
		DeltaConfig buildCost = build != null && build.persistentCostDeltas.Count > 0 ? build.persistentCostDeltas[0] : null;
		// An attribute on the node wins over the level 1 value. For example, with no costType or
		// costAmount attribute and a first delta of tag T whose GetAmount returns 500, the result
		// is cost type T and market cost 500. With no level 1, it is NULL and 0.
		entityConfig.costType = Util.BXmlTagEnum(node, "costType", buildCost != null ? buildCost.tag : TagEnum.NULL);
		entityConfig.marketCostAmount = Util.BXmlInt(node, "costAmount", buildCost != null ? buildCost.GetAmount() : 0);
		// Falls back to the delta's originalAmount only when that is nonzero, otherwise to the
		// market cost just read, so this must follow the line above. For example, market cost 500
		// with originalAmount 0 gives 500, and originalAmount 800 gives 800.
		entityConfig.originalMarketCostAmount = Util.BXmlInt(node, "originalCostAmount", buildCost != null && buildCost.originalAmount != 0 ? buildCost.originalAmount : entityConfig.marketCostAmount);
		// The store price and store id have no level fallback and are 0 when their attributes are
		// absent.
		entityConfig.storeCostAmount = Util.BXmlInt(node, "storeCostAmount", 0);
		entityConfig.storeId = Util.BXmlInt(node, "storeId", 0);
		entityConfig.displayNamePluralID = Util.BXmlLocID(node, "displayNamePlural", "displayNamePluralID");
		// Level 1's citizen count is the default, or 0 without level 1.
		entityConfig.numRequiredCitizens = Util.BXmlInt(node, "numCitizens", build != null ? build.numCitizens : 0);
		// Reads numRequiredCitizens, so it must follow the line above. Without level 1 and without
		// an overrideNumCitizens attribute, numCitizens 4 gives an override of 4.
		entityConfig.overrideNumCitizens = Util.BXmlInt(node, "overrideNumCitizens", build != null ? build.overrideNumCitizens : entityConfig.numRequiredCitizens);
		// Level 1's time is widened to double, or 0 without level 1.
		entityConfig.buildTime = Util.BXmlDouble(node, "buildTime", build != null ? (double)build.time : 0.0);
		return entityConfig;
	}

	public string GetDisplayName(EntityController ec = null)
	{
		// With a description helper config the name comes from it and may depend on the given
		// controller. Otherwise the raw name attribute is returned and the controller is ignored.
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetDisplayName(ec) : name;
	}

	public string GetDisplayName(int forceLevel)
	{
		// Same fallback as above, but for a fixed level instead of a live entity.
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetDisplayName(forceLevel) : name;
	}

	public string GetAltDisplayName()
	{
		// Without a description helper config this is the raw name, reached through
		// GetDisplayName.
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetAltDisplayName() : GetDisplayName();
	}

	public string GetDisplayNamePlural()
	{
		// Unlike the singular name, this does not consult the description helper config.
		return LocMgr.instance.Get(displayNamePluralID);
	}

	/// <summary>
	/// The store item that sells the entity (packages bought with cash).
	/// </summary>
	public int GetStoreId()
	{
		return storeId;
	}

	public string GetDescription(EntityController ec = null)
	{
		// The description, strength and weakness texts are empty strings, never null, when there
		// is no description helper config.
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetDescription(ec) : string.Empty;
	}

	public string GetStrengthDescription()
	{
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetStrengthDescription() : string.Empty;
	}

	public string GetWeaknessDescription()
	{
		return descriptionHelperConfig != null ? descriptionHelperConfig.GetWeaknessDescription() : string.Empty;
	}

	public TagEnum GetCostType()
	{
		// NULL when neither the node nor level 1 names a cost type.
		return costType;
	}

	public int GetMarketCostAmount()
	{
		// These getters return the values fixed in GetByXml. The fields are private and nothing
		// shown changes them afterwards.
		return marketCostAmount;
	}

	public int GetOriginalMarketCostAmount()
	{
		return originalMarketCostAmount;
	}

	/// <summary>
	/// The price of a store item, in cents.
	/// </summary>
	public int GetStoreCostAmount()
	{
		return storeCostAmount;
	}

	public int GetNumRequiredCitizens()
	{
		return numRequiredCitizens;
	}

	public int GetOverrideNumCitizens()
	{
		return overrideNumCitizens;
	}

	public double GetBuildTime()
	{
		// Holds the node's buildTime attribute, else level 1's time, else 0.
		return buildTime;
	}
}
