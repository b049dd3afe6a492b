/*
 * Runs an entity's life in the simulation by passing each event on to the helper objects it owns.
 * InitOnceOnCreateNew builds one helper for each config block or tag the entity's type has and
 * leaves every other helper field unassigned. Each later method checks a field for null before
 * calling it, so an entity acts only through the helpers its type has. OnAddedToSimulation and
 * OnRemovedFromSimulation set InSimulation and keep a static count per type, and FixedUpdate
 * drives SimTick only while InSimulation is true. GetPersistenceData and GetSaveObject write the
 * state that LoadPersistenceData and LoadObject read back, and the remaining methods answer UI,
 * rebate, collection and resource queries by asking the first present helper, or every present
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EntityController : MonoBehaviour
{
   /// <summary>
   /// Undoes OnAddedToSimulation for this entity. After the count and the flag, each present helper
   /// and scene component gets its removal callback in the fixed order below, and absent ones are
   /// skipped by their null checks. The set called here is not the set called on add: m_upgrade,
   /// m_cannon and m_wall, for instance, are told when added but get no call here, while m_tag,
   /// m_road, m_harvest and m_tollCollector are called only here.
   /// </summary>
   public void OnRemovedFromSimulation()
   {
      // The per-type count is decremented first, before any component is told, and InSimulation is
      // cleared before any component callback runs.
      this.RemoveCountByType(this.entityId);
      // From its next call on, FixedUpdate stops calling SimTick for this entity.
      this.InSimulation = false;
      // isobody is the first component told, right after the flag and before deselection or any UI
      // teardown.
      if (this.isobody != null)
      {
         this.isobody.OnRemovedFromSimulation();
      }

      if (this.m_tag != null)
      {
         this.m_tag.OnRemovedFromSimulation();
      }

      // Deselection happens before the display and overlays are torn down, so the selection UI
      // does not keep pointing at the removed entity.
      if (Main.GetInstance().GameInput.isSelected(this))
      {
         Main.GetInstance().GameInput.DoUnselect(false);
      }

      if (this.display != null)
      {
         this.display.OnRemovedFromSimulation();
      }

      if (this.m_healthBar != null)
      {
         this.m_healthBar.OnRemoveFromSimulation();
      }

      if (this.m_overlay != null)
      {
         this.m_overlay.OnRemovedFromSimulation();
      }

      // The Unity null check on gameObject guards GetComponent against an entity whose GameObject
      // has already been destroyed.
      if (base.gameObject != null)
      {
         // The SelectedUnitCircle is looked up on each removal rather than kept in a field.
         SelectedUnitCircle component = base.GetComponent<SelectedUnitCircle>();
         if (component && component)
         {
            component.OnRemovedFromSimulation();
         }
      }

      if (this.m_building != null)
      {
         this.m_building.OnRemovedFromSimulation();
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.OnRemovedFromSimulation();
      }

      if (this.m_troop != null)
      {
         this.m_troop.OnRemovedFromSimulation();
      }

      if (this.m_group != null)
      {
         this.m_group.OnRemovedFromSimulation();
      }

      if (this.m_ammoBar != null)
      {
         this.m_ammoBar.OnRemovedFromSimulation();
      }

      if (this.m_citizenHome != null)
      {
         this.m_citizenHome.OnRemovedFromSimulation();
      }

      if (this.m_garrisonedDefender != null)
      {
         this.m_garrisonedDefender.OnRemovedFromSimulation();
      }

      if (this.m_spellResearch != null)
      {
         this.m_spellResearch.OnRemovedFromSimulation();
      }

      if (this.m_gatherable != null)
      {
         this.m_gatherable.OnRemovedFromSimulation();
      }

      if (this.m_huntable != null)
      {
         this.m_huntable.OnRemovedFromSimulation();
      }

      if (this.m_terraCottaCamp != null)
      {
         this.m_terraCottaCamp.OnRemovedFromSimulation();
      }

      if (this.m_spellMarker != null)
      {
         this.m_spellMarker.OnRemovedFromSimulation();
      }

      if (this.m_road != null)
      {
         this.m_road.OnRemovedFromSimulation();
      }

      if (this.m_trap != null)
      {
         this.m_trap.OnRemovedFromSimulation();
      }

      if (this.m_wonder != null)
      {
         this.m_wonder.OnRemovedFromSimulation();
      }

      if (this.m_ninjaCamp != null)
      {
         this.m_ninjaCamp.OnRemovedFromSimulation();
      }

      if (this.m_eventBuilding != null)
      {
         this.m_eventBuilding.OnRemovedFromSimulation();
      }

      if (this.m_eventGeneralBuilding != null)
      {
         this.m_eventGeneralBuilding.OnRemovedFromSimulation();
      }

      if (this.m_eventSpellFactory != null)
      {
         this.m_eventSpellFactory.OnRemovedFromSimulation();
      }

      if (this.m_tollCollector != null)
      {
         this.m_tollCollector.OnRemovedFromSimulation();
      }

      if (this.m_harvest != null)
      {
         this.m_harvest.OnRemovedFromSimulation();
      }

      if (this.m_armory != null)
      {
         this.m_armory.OnRemovedFromSimulation();
      }

      if (this.m_university != null)
      {
         this.m_university.OnRemovedFromSimulation();
      }

      if (this.m_museum != null)
      {
         this.m_museum.OnRemovedFromSimulation();
      }

      if (this.m_serverHarvest != null)
      {
         this.m_serverHarvest.OnRemovedFromSimulation();
      }

      if (this.m_emissary != null)
      {
         this.m_emissary.OnRemovedFromSimulation();
      }

      if (this.m_eventPresentWorkshop != null)
      {
         this.m_eventPresentWorkshop.OnRemovedFromSimulation();
      }

      if (this.m_eventPresentWorkshopV2 != null)
      {
         this.m_eventPresentWorkshopV2.OnRemovedFromSimulation();
      }

      if (this.m_leagueBoat != null)
      {
         this.m_leagueBoat.OnRemovedFromSimulation();
      }

      if (this.m_port != null)
      {
         this.m_port.OnRemovedFromSimulation();
      }

      if (this.m_turtleShip != null)
      {
         this.m_turtleShip.OnRemovedFromSimulation();
      }

      if (this.m_library != null)
      {
         this.m_library.OnRemovedFromSimulation();
      }

      if (this.m_upgrade != null)
      {
         this.m_upgrade.OnRemovedFromSimulation();
      }

      if (this.m_vault != null)
      {
         this.m_vault.OnRemovedFromSimulation();
      }

      if (this.m_activation != null)
      {
         this.m_activation.OnRemovedFromSimulation();
      }

      if (this.m_generalDefender != null)
      {
         this.m_generalDefender.OnRemovedFromSimulation();
      }

      if (this.m_supplyDrop != null)
      {
         this.m_supplyDrop.OnRemovedFromSimulation();
      }

      if (this.m_eventHarvest != null)
      {
         this.m_eventHarvest.OnRemoveFromSimulation();
      }

      if (this.m_decoyTrap != null)
      {
         this.m_decoyTrap.OnRemovedFromSimulation();
      }

      if (this.m_crownDock != null)
      {
         this.m_crownDock.OnRemovedFromSimulation();
      }

      if (this.m_archiveHelper != null)
      {
         this.m_archiveHelper.OnRemovedFromSimulation();
      }

      if (this.m_worldWarLoot != null)
      {
         this.m_worldWarLoot.OnRemovedFromSimulation();
      }
   }

   /// <summary>
   /// Returns the Tag that InitOnceOnCreateNew builds for this entity; OnRemovedFromSimulation also
   /// notifies it.
   /// </summary>
   public Tag GetTagComponent()
   {
      return this.m_tag;
   }

   /// <summary>
   /// The GroupChild is a plain object that InitOnceOnCreateNew creates with new, not a Unity
   /// component.
   /// </summary>
   public GroupChild GetGroupChild()
   {
      return this.m_groupChild;
   }

   /// <summary>
   /// The Overlay is found with GetComponent in InitOnceOnCreateNew, so this returns null for a
   /// GameObject without one.
   /// </summary>
   public Overlay GetOverlayComponent()
   {
      return this.m_overlay;
   }

   /// <summary>
   /// Restores an entity from the structure GetPersistenceData builds: a dictionary whose
   /// "components" entry is an array of dictionaries, each with a "componentType" string and a
   /// "data" object. A null argument returns at once with nothing loaded, and the "entityId" entry
   /// is not read here. Components are applied in array order, so a save from GetPersistenceData
   /// loads the EntityController data before the IsoBody data.
   /// </summary>
   public void LoadPersistenceData(object jsonEntity)
   {
      if (jsonEntity == null)
      {
         return;
      }

      // jsonEntity must be a dictionary holding a "components" key whose value is a
      // Dictionary<string, object>[] itself; the as casts give null for any other type, such as a
      // List of the same dictionaries.
      Dictionary<string, object>[] array =
          (jsonEntity as Dictionary<string, object>)["components"] as Dictionary<string, object>[];
      foreach (Dictionary<string, object> dictionary in array)
      {
         // A missing "componentType" key throws KeyNotFoundException, and a non-string value
         // throws on the cast.
         string componentType = (string)dictionary["componentType"];
         // Both the current and the legacy IsoBody type strings load into the same isobody, so
         // older saves still place the entity.
         if (!(componentType == "I2") && !(componentType == "IsoBody"))
         {
            // Any component type other than EntityController and the IsoBody strings is ignored at
            // this level.
            if (componentType == "EntityController")
            {
               // Goes to this class's LoadObject, which fills uniqueId, the stats and the helpers
               // from the saved keys.
               this.LoadObject(dictionary["data"]);
            }
         }
         else
         {
            // A version mismatch is only logged; the data is still loaded into isobody below, so a
            // wrong-version save is not rejected here.
            if (!(componentType == Util.GetCorrectIsoBodyString(this.isobody.ec.pm)))
            {
               UnityEngine.Debug.LogError("Mismatched IsoBody Version");
            }

            this.isobody.LoadObject(dictionary["data"]);
         }
      }
   }

   /// <summary>
   /// Forwards to the upgrade helper only. FinalFactoryCall is the method here that sets the item
   /// stats through SetNonPersistentItemStats, and an entity without an upgrade helper does nothing
   /// in either method.
   /// </summary>
   public void RemoveNonPersistentStats()
   {
      if (this.m_upgrade != null)
      {
         this.m_upgrade.RemoveNonPersistentStats();
      }
   }

   /// <summary>
   /// val is added unchanged, so a negative val lowers the count; nothing here clamps the result at
   /// zero or bounds it.
   /// </summary>
   public void DeltaCitizensReadyToAttack(int val)
   {
      // Only huntable entities track citizens ready to attack; on others the delta is dropped.
      if (this.m_huntable != null)
      {
         this.m_huntable.numCitizensReadyToAttack += val;
      }
   }

   /// <summary>
   /// Called by LoadObject with the saved "upgrade" entry. When the entity type has no upgrade
   /// helper, or the dictionary is empty, the saved data is dropped and the helper keeps its
   /// current state.
   /// </summary>
   public void LoadUpgradeHelper(object obj)
   {
      // obj must be a dictionary; a null or non-dictionary value throws here, unlike
      // LoadStatsHelper which returns quietly.
      if ((obj as Dictionary<string, object>).Count > 0 && this.m_upgrade != null)
      {
         this.m_upgrade.LoadObject(obj);
      }
   }

   /// <summary>
   /// Called by LoadObject with the saved "stats" entry, which GetSaveObject always writes; null, a
   /// list or any other non-dictionary value is ignored.
   /// </summary>
   public void LoadStatsHelper(object obj)
   {
      if (!(obj is Dictionary<string, object>))
      {
         return;
      }

      // An empty stats dictionary leaves the current stats as they are instead of loading over
      // them.
      if ((obj as Dictionary<string, object>).Count > 0)
      {
         this.m_stats.LoadObject(obj);
      }
   }

   /// <summary>
   /// Runs once when the factory makes a new entity of this type: finds its components and
   /// creates one helper for each helper block in the entity's config.
   /// </summary>
   public void InitOnceOnCreateNew(TagEnum entityId)
   {
      // entityId and c are set before any helper exists, because every creation test below reads c
      // and each helper receives this entity.
      this.entityId = entityId;
      this.c = EntityConfig.Get(entityId);
      // These four fields come from Unity components on the same GameObject, and GetComponent
      // leaves a field null when its component is missing. GetPersistenceData and
      // LoadPersistenceData use isobody without a check, so persistence needs an IsoBody on the
      // GameObject.
      this.isobody = base.GetComponent<IsoBody>();
      this.display = base.GetComponent<Display>();
      this.m_overlay = base.GetComponent<Overlay>();
      this.m_arrows = base.GetComponent<MovableArrows>();
      // From here on the objects are made with new, so each call builds fresh, empty ones in place
      // of any earlier ones.
      this.m_groupChild = new GroupChild();
      this.m_tag = new Tag(this);
      // There are two separate stat stores. m_stats holds the current amounts that AddResource,
      // SetResource, RemoveResource and GetResourceAvailable use and that GetSaveObject saves;
      // m_maxStats is handed out by GetMaxStats.
      this.m_stats = new StatsHelper2();
      this.m_maxStats = new StatsHelper2();
      this.m_selectedInfo = new SelectedInfoHelper(this);
      // The particle-effect tracking list starts empty for every new entity.
      this.m_particleEffectsTracking = new List<TagEnum>();

      // Each helper is created only when the config has its block; otherwise its field is left
      // unassigned, and that null is how every other method here tells whether the entity has the
      // feature. Example: a config with upgradeHelperConfig and buildingHelperConfig but no
      // harvestHelperConfig gets m_upgrade and m_building, while m_harvest stays null and every
      // harvest call below is skipped.
      if (c.upgradeHelperConfig != null) m_upgrade = new UpgradeHelper(this);
      if (c.roadUpgradeHelperConfig != null) m_roadUpgrade = new RoadUpgradeHelper(this);
      if (c.buildingHelperConfig != null) m_building = new BuildingHelper(this);
      if (c.townHallHelperConfig != null) m_townHall = new TownHallHelper(this);
      if (c.resourceContainerHelperConfig != null) m_resourceContainer = new ResourceContainerHelper(this);
      if (c.tradeGoodContainerHelperConfig != null) m_tradeGoodContainer = new TradeGoodContainerHelper(this);
      if (c.doDamageAoEHelperConfig != null) m_doDamageAoE = new DoDamageAoEHelper(this);
      if (c.rotatingShooterHelperConfig != null) m_rotatingShooter = new RotatingShooterHelper(this);
      if (c.ageDisplayHelperConfig != null) m_ageDisplay = new AgeDisplayHelper(this);
      if (c.caravanHelperConfig != null) m_caravan = new CaravanHelper(this);
      if (c.nextHelperConfig != null) m_next = new NextHelper(this);
      if (c.caravanLootHelperConfig != null) m_caravanLoot = new CaravanLootHelper(this);
      if (c.citizenHelperConfig != null) m_citizen = new CitizenHelper(this);
      if (c.decorationHelperConfig != null) m_decoration = new DecorationHelper(this);
      if (c.expansionHelperConfig != null) m_expansion = new ExpansionHelper(this);
      if (c.goodyHutHelperConfig != null) m_goodyHut = new GoodyHutHelper(this);
      if (c.itemHelperConfig != null) m_item = new ItemHelper(this);
      if (c.goodyCampHelperConfig != null) m_goodyCamp = new GoodyCampHelper(this);
      if (c.huntableHelperConfig != null) m_huntable = new HuntableHelper(this);
      if (c.wonderHelperConfig != null) m_wonder = new WonderHelper(this);
      if (c.graveStoneHelperConfig != null) m_gravestone = new GravestoneHelper(this);
      if (c.troopHelperConfig != null) m_troop = new TroopHelper(this);
      if (c.armoryHelperConfig != null) m_armory = new ArmoryHelper(this);
      if (c.citizenHomeHelperConfig != null) m_citizenHome = new CitizenHomeHelper(this);
      if (c.harvestHelperConfig != null) m_harvest = new HarvestHelper(this);
      if (c.libraryHelperConfig != null) m_library = new LibraryHelper(this);
      if (c.universityHelperConfig != null) m_university = new UniversityHelper(this);
      if (c.museumHelperConfig != null) m_museum = new MuseumHelper(this);
      if (c.serverHarvestHelperConfig != null) m_serverHarvest = new ServerHarvestHelper(this);
      if (c.roadHelperConfig != null) m_road = new RoadHelper(this);
      if (c.tollHelperConfig != null) m_toll = new TollHelper(this);
      if (c.wallHelperConfig != null) m_wall = new WallHelper(this);
      if (c.gateHelperConfig != null) m_gate = new GateHelper(this);
      if (c.descriptionHelperConfig != null) m_description = new DescriptionHelper(this);
      if (c.gatherableHelperConfig != null) m_gatherable = new GatherableHelper(this);
      if (c.purchasedResourceHelperConfig != null) m_purchasedResource = new PurchasedResourceHelper(this);
      if (c.purchasedCollectibleHelperConfig != null) m_purchasedCollectible = new PurchasedCollectibleHelper(this);
      if (c.specialDealHelperConfig != null) m_specialDeal = new SpecialDealHelper(this);
      if (c.faunaHelperConfig != null) m_fauna = new FaunaHelper(this);
      if (c.troopContainerHelperConfig != null) m_troopContainer = new TroopContainerHelper(this);
      if (c.terraCottaCampHelperConfig != null) m_terraCottaCamp = new TerraCottaCampModel(this);
      if (c.troopFactoryHelperConfig != null) m_troopFactory = new TroopFactoryHelper(this);
      if (c.spellFactoryHelperConfig != null) m_spellFactory = new SpellFactoryHelper(this);
      if (c.troopSpellContainerHelperConfig != null) m_troopSpellContainer = new TroopSpellContainerHelper(this);
      if (c.troopCampHelperConfig != null) m_troopCamp = new TroopCampHelper(this);
      if (c.spellResearchHelperConfig != null) m_spellResearch = new SpellResearchHelper(this);
      if (c.tradeHelperConfig != null) m_trade = new TradeHelper(this);
      if (c.groupHelperConfig != null) m_group = new GroupHelper(this);
      if (c.defenderFactoryHelperConfig != null) m_defenderFactory = new DefenderFactoryHelper(this);
      if (c.testHelperConfig != null) m_testHelper = new TestHelper(this);
      if (c.garrisonedDefenderHelperConfig != null) m_garrisonedDefender = new GarrisonedDefenderHelper(this);
      if (c.nationSelecterHelperConfig != null) m_nationSelecter = new NationSelecterHelper(this);
      if (c.healthBarHelperConfig != null) m_healthBar = new HealthBarHelper(this);
      if (c.ammoBarHelperConfig != null) m_ammoBar = new AmmoBarHelper(this);
      if (c.entityColorHelperConfig != null) m_entityColor = new EntityColorHelper(this);
      if (c.replaceOnBuiltHelperConfig != null) m_replaceOnBuilt = new ReplaceOnBuiltHelper(this);
      if (c.goodySpawnerHelperConfig != null) m_goodySpawner = new GoodySpawnerHelper(this);
      if (c.tollCollectorHelperConfig != null) m_tollCollector = new TollCollectorHelper(this);
      if (c.multidropHelperConfig != null) m_multidrop = new MultidropHelper(this);
      if (c.draggablePurchaseHelperConfig != null) m_draggablePurchase = new DraggablePurchaseHelper(this);
      if (c.draggablePlacementHelperConfig != null) m_draggablePlacement = new DraggablePlacementHelper(this);
      if (c.stashableHelperConfig != null) m_stashable = new StashableHelper(this);
      if (c.expandSelectionHelperConfig != null) m_expandSelection = new ExpandSelectionHelper(this);
      if (c.emissaryHelperConfig != null) m_emissary = new EmissaryHelper(this);
      if (c.leagueBoatHelperConfig != null) m_leagueBoat = new LeagueBoatHelper(this);
      if (c.leagueDockHelperConfig != null) m_leagueDock = new LeagueDockHelper(this);
      if (c.portHelperConfig != null) m_port = new PortHelper(this);
      if (c.turtleShipHelperConfig != null) m_turtleShip = new TurtleShipHelper(this);
      if (c.expeditionBoatHelperConfig != null) m_expeditionBoat = new ExpeditionBoatHelper(this);
      if (c.crownPassBoatHelperConfig != null) m_crownPassBoat = new CrownPassBoatHelper(this);
      if (c.crownPassBoatContainerHelperConfig != null) m_crownPassBoatContainer = new CrownPassBoatContainerHelper(this);
      if (c.emissaryGuardHelperConfig != null) m_emissaryGuard = new EmissaryGuardHelper(this);
      if (c.donatedTroopsMarkerHelperConfig != null) m_donatedTroopsMarker = new DonatedTroopsMarkerHelper(this);
      if (c.mercenaryArmyMarkerHelperConfig != null) m_mercenaryArmyMarker = new MercenaryArmyMarkerHelper(this);
      if (c.terraCottaArmyMarkerHelperConfig != null) m_terraCottaArmyMarker = new TerraCottaArmyMarkerHelper(this);
      if (c.summonArmyMarkerHelperConfig != null) m_summonArmyMarker = new SummonArmyMarkerHelper(this);
      if (c.reinforcementHelperConfig != null) m_reinforcements = new ReinforcementHelper(this);
      if (c.tendHelperConfig != null) m_tend = new TendHelper(this);
      if (c.boostHelperConfig != null) m_boost = new BoostHelper(this);
      if (c.powerPlantHelperConfig != null) m_powerPlant = new PowerPlantHelper(this);
      if (c.activationHelperConfig != null) m_activation = new ActivationHelper(this);
      if (c.tilesetHelperConfig != null) m_tileset = new TilesetHelper(this);
      if (c.ftueHelperConfig != null) m_ftue = new FTUEHelper(this);
      if (c.roadLootHelperConfig != null) m_roadLoot = new RoadLootHelper(this);
      if (c.vaultHelperConfig != null) m_vault = new VaultHelper(this);
      if (c.shipmentHelperConfig != null) m_shipment = new ShipmentHelper(this);
      if (c.allianceGateHelperConfig != null) m_allianceGate = new AllianceGateHelper(this);
      if (c.embassyHelperConfig != null) m_embassy = new EmbassyHelper(this);
      if (c.coalitionHelperConfig != null) m_coalition = new CoalitionHelper(this);
      if (c.generalHelperConfig != null) m_general = new GeneralHelper(this);
      if (c.generalDefenderHelperConfig != null) m_generalDefender = new GeneralDefenderHelper(this);
      if (c.spellMarkerHelperConfig != null) m_spellMarker = new SpellMarkerHelper(this);
      if (c.donatedDefendersHelperConfig != null) m_donatedDefenders = new DonatedDefendersHelper(this);
      if (c.healHelperConfig != null) m_heal = new HealHelper(this);
      if (c.damageHelperConfig != null) m_damage = new DamageHelper(this);
      if (c.expansionDisplayHelperConfig != null) m_expansionDisplay = new ExpansionDisplayHelper(this);
      if (c.hiddenObjectHelperConfig != null) m_hiddenObject = new HiddenObjectHelper(this);
      if (c.mongolGeneralHelperConfig != null) m_mongolGeneral = new MongolGeneralHelper(this);
      if (c.troopZoneHelperConfig != null) m_troopZone = new TroopZoneHelper(this);
      if (c.treatyHelperConfig != null) m_treaty = new TreatyHelper(this);
      if (c.partisanHelperConfig != null) m_partisan = new PartisanHelper(this);
      if (c.worldWarLootHelperConfig != null) m_worldWarLoot = new WorldWarLootHelper(this);
      if (c.worldWarPlanHelperConfig != null) m_worldWarPlan = new WorldWarPlanHelper(this);
      if (c.ninjaCampHelperConfig != null) m_ninjaCamp = new NinjaCampHelper(this);
      if (c.eventBuildingHelperConfig != null) m_eventBuilding = new EventBuildingHelper(this);
      if (c.eventGeneralBuildingHelperConfig != null) m_eventGeneralBuilding = new EventGeneralBuildingHelper(this);
      if (c.eventPresentWorkshopHelperConfig != null) m_eventPresentWorkshop = new EventPresentWorkshopHelper(this);
      if (c.eventPresentWorkshopV2HelperConfig != null) m_eventPresentWorkshopV2 = new EventPresentWorkshopV2Helper(this);
      if (c.eventSpellFactoryHelperConfig != null) m_eventSpellFactory = new EventSpellFactoryHelper(this);
      if (c.eventDonateBuildingHelperConfig != null) m_eventDonateBuilding = new EventDonateBuildingHelper(this);
      if (c.eventFillableBuildingHelperConfig != null) m_eventFillableBuilding = new EventFillableBuildingHelper(this);
      if (c.eventHarvestHelperConfig != null) m_eventHarvest = new EventHarvestHelper(this);
      if (c.decoyTroopHelperConfig != null) m_decoyTroopHelper = new DecoyTroopHelper(this);
      if (c.travelingMerchantHelperConfig != null) m_travelingMerchant = new TravelingMerchantHelper(this);
      if (c.travelingMerchantDebrisHelperConfig != null) m_travelingMerchantDebris = new TravelingMerchantDebrisHelper(this);
      if (c.tkUIScaleHelperConfig != null) m_tkUIScaleHelper = new TKUIScaleHelper(this);
      if (c.threatHelperConfig != null) m_threat = new ThreatHelper(this);
      if (c.supplyDropSpawnerHelperConfig != null) m_supplyDropSpawner = new SupplyDropSpawnerHelper(this);
      if (c.supplyDropHelperConfig != null) m_supplyDrop = new SupplyDropHelper(this);
      if (c.decoyTrapHelperConfig != null) m_decoyTrap = new DecoyTrapHelper(this);
      if (c.crownDockHelperConfig != null) m_crownDock = new CrownDockHelper(this);
      if (c.archiveHelperConfig != null) m_archiveHelper = new ArchiveHelper(this);
      if (c.rotatableConfig != null) m_rotatableHelper = new RotatableHelper(this);
      if (c.troopDamageReductionConfig != null) m_troopDamageReductionHelper = new TroopDamageReductionHelper(this);
      // These helpers have no config block of their own; the entity's tags decide them.
      if (c.HasTag(TagEnum.cannon)) m_cannon = new CannonHelper(this);
      if (c.HasTag(TagEnum.trap)) m_trap = new TrapHelper(this);
      if (c.HasTag(TagEnum.bastion)) m_bastion = new BastionHelper(this);
      if (c.HasTag(TagEnum.debris)) m_debris = new DebrisHelper(this);
      if (c.HasTag(TagEnum.gold_mine)) m_goldMine = new GoldMineHelper(this);
      if (c.HasTag(TagEnum.huntable_spawner)) m_huntableSpawner = new HuntableSpawnerHelper(this);

      // This second pass runs only after every helper field above is assigned, so an init step
      // that reaches a sibling helper through the entity finds it already in place. Only the
      // helpers listed here have such a step, and they run in this order.
      if (m_building != null) m_building.InitOnceOnCreateNew();
      if (m_expansion != null) m_expansion.InitOnceOnCreateNew();
      if (m_goodyHut != null) m_goodyHut.InitOnceOnCreateNew();
      if (m_goodyCamp != null) m_goodyCamp.InitOnceOnCreateNew();
      if (m_wonder != null) m_wonder.InitOnceOnCreateNew();
      if (m_troop != null) m_troop.InitOnceOnCreateNew();
      if (m_harvest != null) m_harvest.InitOnceOnCreateNew();
      if (m_university != null) m_university.InitOnceOnCreateNew();
      if (m_fauna != null) m_fauna.InitOnceOnCreateNew();
      if (m_troopSpellContainer != null) m_troopSpellContainer.InitOnceOnCreateNew();
      if (m_defenderFactory != null) m_defenderFactory.InitOnceOnCreateNew();
      if (m_emissary != null) m_emissary.InitOnceOnCreateNew();
      if (m_leagueBoat != null) m_leagueBoat.InitOnceOnCreateNew();
      if (m_leagueDock != null) m_leagueDock.InitOnceOnCreateNew();
      if (m_port != null) m_port.InitOnceOnCreateNew();
      if (m_turtleShip != null) m_turtleShip.InitOnceOnCreateNew();
      if (m_expeditionBoat != null) m_expeditionBoat.InitOnceOnCreateNew();
      if (m_crownPassBoat != null) m_crownPassBoat.InitOnceOnCreateNew();
      if (m_emissaryGuard != null) m_emissaryGuard.InitOnceOnCreateNew();
      if (m_boost != null) m_boost.InitOnceOnCreateNew();
      if (m_powerPlant != null) m_powerPlant.InitOnceOnCreateNew();
      if (m_ftue != null) m_ftue.InitOnceOnCreateNew();
      if (m_generalDefender != null) m_generalDefender.InitOnceOnCreateNew();
      if (m_donatedDefenders != null) m_donatedDefenders.InitOnceOnCreateNew();
      if (m_heal != null) m_heal.InitOnceOnCreateNew();
      if (m_ninjaCamp != null) m_ninjaCamp.InitOnceOnCreateNew();
      if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.InitOnceOnCreateNew();
      if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.InitOnceOnCreateNew();
      if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.InitOnceOnCreateNew();
      if (m_eventSpellFactory != null) m_eventSpellFactory.InitOnceOnCreateNew();
      if (m_eventFillableBuilding != null) m_eventFillableBuilding.InitOnceOnCreateNew();
      if (m_eventHarvest != null) m_eventHarvest.InitOnceOnCreateNew();
      if (m_threat != null) m_threat.InitOnceOnCreateNew();
      if (m_supplyDropSpawner != null) m_supplyDropSpawner.InitOnceOnCreateNew();
      if (m_supplyDrop != null) m_supplyDrop.InitOnceOnCreateNew();
      if (m_decoyTrap != null) m_decoyTrap.InitOnceOnCreateNew();
      if (m_crownDock != null) m_crownDock.InitOnceOnCreateNew();
      // Called last, after all helpers exist and have run their init step.
      this.InitRangeRadiusGraphic();
   }

   /// <summary>
   /// The factory's last step, after Reset and the saved data: the item stats of the loaded
   /// level are set.
   /// </summary>
   public void FinalFactoryCall()
   {
      if (this.m_upgrade != null)
      {
         // Without an upgrade helper no item stats are set, but the caches are still invalidated
         // below.
         this.m_upgrade.SetNonPersistentItemStats(this.m_upgrade.GetLevel());
      }

      this.InvalidateCaches();
   }

   /// <summary>
   /// Mirrors the removal path. The flag and the per-type count change first, then each present
   /// helper gets OnAddedToSimulation in this fixed order, and the building helper's post-add step
   /// closes the sequence.
   /// </summary>
   public void OnAddedToSimulation()
   {
      // Once this is true, FixedUpdate calls SimTick every fixed step until
      // OnRemovedFromSimulation clears it.
      this.InSimulation = true;
      // Uses entityId as the key, the same key OnRemovedFromSimulation decrements, so one add
      // followed by one remove leaves the count where it was.
      this.AddCountByType(this.entityId);
      if (m_upgrade != null) m_upgrade.OnAddedToSimulation();
      if (m_building != null) m_building.OnAddedToSimulation();
      if (m_cannon != null) m_cannon.OnAddedToSimulation();
      if (m_doDamageAoE != null) m_doDamageAoE.OnAddedToSimulation();
      if (m_decoration != null) m_decoration.OnAddedToSimulation();
      if (m_expansion != null) m_expansion.OnAddedToSimulation();
      if (m_goodyHut != null) m_goodyHut.OnAddedToSimulation();
      if (m_goodyCamp != null) m_goodyCamp.OnAddedToSimulation();
      if (m_wonder != null) m_wonder.OnAddedToSimulation();
      if (m_trap != null) m_trap.OnAddedToSimulation();
      if (m_troop != null) m_troop.OnAddedToSimulation();
      if (m_library != null) m_library.OnAddedToSimulation();
      if (m_museum != null) m_museum.OnAddedToSimulation();
      if (m_wall != null) m_wall.OnAddedToSimulation();
      if (m_gate != null) m_gate.OnAddedToSimulation();
      if (m_fauna != null) m_fauna.OnAddedToSimulation();
      if (m_troopSpellContainer != null) m_troopSpellContainer.OnAddedToSimulation();
      if (m_troopCamp != null) m_troopCamp.OnAddedToSimulation();
      if (m_group != null) m_group.OnAddedToSimulation();
      if (m_defenderFactory != null) m_defenderFactory.OnAddedToSimulation();
      if (m_garrisonedDefender != null) m_garrisonedDefender.OnAddedToSimulation();
      if (m_healthBar != null) m_healthBar.OnAddedToSimulation();
      if (m_ammoBar != null) m_ammoBar.OnAddedToSimulation();
      if (m_emissary != null) m_emissary.OnAddedToSimulation();
      if (m_leagueBoat != null) m_leagueBoat.OnAddedToSimulation();
      if (m_leagueDock != null) m_leagueDock.OnAddedToSimulation();
      if (m_turtleShip != null) m_turtleShip.OnAddedToSimulation();
      if (m_expeditionBoat != null) m_expeditionBoat.OnAddedToSimulation();
      if (m_crownPassBoat != null) m_crownPassBoat.OnAddedToSimulation();
      if (m_crownPassBoatContainer != null) m_crownPassBoatContainer.OnAddedToSimulation();
      if (m_donatedTroopsMarker != null) m_donatedTroopsMarker.OnAddedToSimulation();
      if (m_mercenaryArmyMarker != null) m_mercenaryArmyMarker.OnAddedToSimulation();
      if (m_boost != null) m_boost.OnAddedToSimulation();
      if (m_activation != null) m_activation.OnAddedToSimulation();
      if (m_allianceGate != null) m_allianceGate.OnAddedToSimulation();
      if (m_embassy != null) m_embassy.OnAddedToSimulation();
      if (m_generalDefender != null) m_generalDefender.OnAddedToSimulation();
      if (m_spellMarker != null) m_spellMarker.OnAddedToSimulation();
      if (m_donatedDefenders != null) m_donatedDefenders.OnAddedToSimulation();
      if (m_heal != null) m_heal.OnAddedToSimulation();
      if (m_expansionDisplay != null) m_expansionDisplay.OnAddedToSimulation();
      if (m_troopZone != null) m_troopZone.OnAddedToSimulation();
      if (m_ninjaCamp != null) m_ninjaCamp.OnAddedToSimulation();
      if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.OnAddedToSimulation();
      if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.OnAddedToSimulation();
      if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.OnAddedToSimulation();
      if (m_eventSpellFactory != null) m_eventSpellFactory.OnAddedToSimulation();
      if (m_eventFillableBuilding != null) m_eventFillableBuilding.OnAddedToSimulation();
      if (m_eventHarvest != null) m_eventHarvest.OnAddedToSimulation();
      if (m_travelingMerchant != null) m_travelingMerchant.OnAddedToSimulation();
      if (m_travelingMerchantDebris != null) m_travelingMerchantDebris.OnAddedToSimulation();
      if (m_threat != null) m_threat.OnAddedToSimulation();
      if (m_supplyDrop != null) m_supplyDrop.OnAddedToSimulation();
      if (m_crownDock != null) m_crownDock.OnAddedToSimulation();
      // Runs after every OnAddedToSimulation above, the building helper's own included, so its
      // post-add step sees all helpers already added.
      if (m_building != null) m_building.OnPostAddedToSimulation();
   }

   /// <summary>
   /// Leaves the simulation at the start of the next fixed step.
   /// </summary>
   public void RemoveFromSimulation()
   {
      // Only forwards to Main; InSimulation and the per-type count change when
      // OnRemovedFromSimulation runs, not here.
      Main.GetInstance().RemoveFromSimulation(this);
   }

   /// <summary>
   /// One static coefficient set is shared by every EntityController. Each count is stored with
   /// FuzzedInt.Create and read with Get using this same set, so the three count methods below must
   /// keep passing it and no other.
   /// </summary>
   private static FuzzingCoefficients countCoefficients = new FuzzingCoefficients()
   {
      random = FAKE_RANDOM,
      xor1 = XOR1,
      xor2 = XOR2
   };

   /// <summary>
   /// Static and shared across all instances, so it sums adds minus removes for every entity of
   /// that type together. It returns 0 when no count has been stored yet, either because the
   /// dictionary does not exist or because the type has no entry. Example: three adds and one
   /// remove of the same type give 3 - 1 = 2.
   /// </summary>
   public static int GetCountByType(TagEnum type)
   {
      FuzzedInt count;
      if (countByType == null || !countByType.TryGetValue(type, out count))
      {
         return 0;
      }

      return count.Get(ref countCoefficients);
   }

   /// <summary>
   /// Reads the current count (0 if absent), adds one and stores a new FuzzedInt in place of the
   /// old one, so the first add of a type stores 1. The dictionary itself is created on the first
   /// add of any type, and the count is static even though the method is called on an instance.
   /// </summary>
   public void AddCountByType(TagEnum type)
   {
      if (countByType == null)
      {
         countByType = new Dictionary<TagEnum, FuzzedInt>();
      }

      countByType[type] = FuzzedInt.Create(ref countCoefficients, GetCountByType(type) + 1);
   }

   /// <summary>
   /// A type with no entry stays without one instead of being stored as 0. The result is clamped at
   /// 0, so a remove on a count of 0 stores 0 rather than -1. Example: starting from 2, three
   /// removes store 1, then 0, then 0 again.
   /// </summary>
   public void RemoveCountByType(TagEnum type)
   {
      if (countByType != null && countByType.ContainsKey(type))
      {
         countByType[type] = FuzzedInt.Create(ref countCoefficients, Math.Max(0, GetCountByType(type) - 1));
      }
   }

   /// <summary>
   /// Unity calls this once per physics step. SimTick runs from here only while InSimulation is
   /// true, so an entity not yet added, or already removed, does not tick through this path.
   /// </summary>
   private void FixedUpdate()
   {
      if (this.InSimulation)
      {
         this.SimTick();
      }
   }

   /// <summary>
   /// Starts at -1 so the first SimTick never matches, since Time.fixedTime is never negative.
   /// </summary>
   private float m_lastSimTickTime = -1f;

   /// <summary>
   /// One fixed step of every helper that runs over time. A container that ticks its child calls
   /// this as well; the child still runs once per step.
   /// </summary>
   public void SimTick()
   {
      // Example: a container ticks its child at fixedTime 2.0, and then the child's own
      // FixedUpdate calls SimTick at 2.0 as well; the second call finds 2.0 stored and returns. At
      // the next step the times differ and the helpers tick again.
      if (m_lastSimTickTime == Time.fixedTime)
      {
         return;
      }

      // The time is stored before any helper ticks, so a helper that calls back into SimTick
      // during this step returns at the guard instead of ticking twice.
      m_lastSimTickTime = Time.fixedTime;
      // Helpers tick in this fixed order every step, so a helper later in the list sees the
      // changes made by earlier ones in the same step.
      if (m_upgrade != null) m_upgrade.FixedUpdate();
      if (m_building != null) m_building.FixedUpdate();
      if (m_cannon != null) m_cannon.FixedUpdate();
      if (m_doDamageAoE != null) m_doDamageAoE.FixedUpdate();
      if (m_expansion != null) m_expansion.FixedUpdate();
      if (m_goodyHut != null) m_goodyHut.FixedUpdate();
      if (m_goodyCamp != null) m_goodyCamp.FixedUpdate();
      if (m_goldMine != null) m_goldMine.FixedUpdate();
      if (m_wonder != null) m_wonder.FixedUpdate();
      if (m_trap != null) m_trap.FixedUpdate();
      if (m_troop != null) m_troop.FixedUpdate();
      if (m_harvest != null) m_harvest.FixedUpdate();
      if (m_university != null) m_university.FixedUpdate();
      if (m_museum != null) m_museum.FixedUpdate();
      if (m_serverHarvest != null) m_serverHarvest.FixedUpdate();
      if (m_wall != null) m_wall.FixedUpdate();
      if (m_gate != null) m_gate.FixedUpdate();
      if (m_gatherable != null) m_gatherable.FixedUpdate();
      if (m_huntable != null) m_huntable.FixedUpdate();
      if (m_fauna != null) m_fauna.FixedUpdate();
      if (m_troopFactory != null) m_troopFactory.FixedUpdate();
      if (m_spellFactory != null) m_spellFactory.FixedUpdate();
      if (m_troopSpellContainer != null) m_troopSpellContainer.FixedUpdate();
      if (m_troopCamp != null) m_troopCamp.FixedUpdate();
      if (m_spellResearch != null) m_spellResearch.FixedUpdate();
      if (m_trade != null) m_trade.FixedUpdate();
      if (m_defenderFactory != null) m_defenderFactory.FixedUpdate();
      if (m_garrisonedDefender != null) m_garrisonedDefender.FixedUpdate();
      if (m_goodySpawner != null) m_goodySpawner.FixedUpdate();
      if (m_tollCollector != null) m_tollCollector.FixedUpdate();
      if (m_emissary != null) m_emissary.FixedUpdate();
      if (m_leagueBoat != null) m_leagueBoat.FixedUpdate();
      if (m_port != null) m_port.FixedUpdate();
      if (m_turtleShip != null) m_turtleShip.FixedUpdate();
      if (m_expeditionBoat != null) m_expeditionBoat.FixedUpdate();
      if (m_crownPassBoat != null) m_crownPassBoat.FixedUpdate();
      if (m_crownPassBoatContainer != null) m_crownPassBoatContainer.FixedUpdate();
      if (m_emissaryGuard != null) m_emissaryGuard.FixedUpdate();
      if (m_boost != null) m_boost.FixedUpdate();
      if (m_ftue != null) m_ftue.FixedUpdate();
      if (m_vault != null) m_vault.FixedUpdate();
      if (m_generalDefender != null) m_generalDefender.FixedUpdate();
      if (m_spellMarker != null) m_spellMarker.FixedUpdate();
      if (m_donatedDefenders != null) m_donatedDefenders.FixedUpdate();
      if (m_heal != null) m_heal.FixedUpdate();
      if (m_partisan != null) m_partisan.FixedUpdate();
      if (m_ninjaCamp != null) m_ninjaCamp.FixedUpdate();
      if (m_eventBuilding != null) m_eventBuilding.FixedUpdate();
      if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.FixedUpdate();
      if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.FixedUpdate();
      if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.FixedUpdate();
      if (m_eventSpellFactory != null) m_eventSpellFactory.FixedUpdate();
      if (m_eventFillableBuilding != null) m_eventFillableBuilding.FixedUpdate();
      if (m_eventHarvest != null) m_eventHarvest.FixedUpdate();
      if (m_travelingMerchant != null) m_travelingMerchant.FixedUpdate();
      if (m_travelingMerchantDebris != null) m_travelingMerchantDebris.FixedUpdate();
      if (m_gateControlHelper != null) m_gateControlHelper.FixedUpdate();
      if (m_threat != null) m_threat.FixedUpdate();
      if (m_supplyDropSpawner != null) m_supplyDropSpawner.FixedUpdate();
      if (m_supplyDrop != null) m_supplyDrop.FixedUpdate();
      if (m_decoyTrap != null) m_decoyTrap.FixedUpdate();
      if (m_crownDock != null) m_crownDock.FixedUpdate();
   }

   /// <summary>
   /// Builds the "data" dictionary that GetPersistenceData wraps: uniqueId and stats always, then
   /// one key for each present helper that keeps saved state. Each key written here is the key
   /// LoadObject reads for the same helper, so adding a saved helper means adding it to both
   /// methods with the same string.
   /// </summary>
   public Dictionary<string, object> GetSaveObject()
   {
      Dictionary<string, object> data = new Dictionary<string, object>();
      // Read back with Convert.ToInt32, so a parser may hand the value back as any numeric type.
      data["uniqueId"] = this.uniqueId;
      // Written for every entity, even one with no resources, so a save from this method always
      // carries a stats entry.
      data["stats"] = this.m_stats.GetSaveObject();
      // Helpers without a key here, such as m_building or m_cannon, store nothing in the save.
      if (m_upgrade != null) data["upgrade"] = m_upgrade.GetSaveObject();
      if (m_expansion != null) data["expansion"] = m_expansion.GetSaveObject();
      if (m_goodyHut != null) data["goodyHut"] = m_goodyHut.GetSaveObject();
      if (m_goodyCamp != null) data["goodyCamp"] = m_goodyCamp.GetSaveObject();
      if (m_goldMine != null) data["goldMine"] = m_goldMine.GetSaveObject();
      if (m_wonder != null) data["wonder"] = m_wonder.GetSaveObject();
      if (m_trap != null) data["trap"] = m_trap.GetSaveObject();
      if (m_armory != null) data["armory"] = m_armory.GetSaveObject();
      if (m_harvest != null) data["harvest"] = m_harvest.GetSaveObject();
      if (m_library != null) data["library"] = m_library.GetSaveObject();
      if (m_university != null) data["university"] = m_university.GetSaveObject();
      if (m_troopContainer != null) data["troopContainer"] = m_troopContainer.GetSaveObject();
      if (m_troopFactory != null) data["troopFactory"] = m_troopFactory.GetSaveObject();
      if (m_spellFactory != null) data["spellFactory"] = m_spellFactory.GetSaveObject();
      if (m_spellResearch != null) data["spellResearch"] = m_spellResearch.GetSaveObject();
      if (m_trade != null) data["trade"] = m_trade.GetSaveObject();
      if (m_emissary != null) data["emissary"] = m_emissary.GetSaveObject();
      if (m_leagueBoat != null) data["leagueBoat"] = m_leagueBoat.GetSaveObject();
      if (m_port != null) data["port"] = m_port.GetSaveObject();
      if (m_expeditionBoat != null) data["expeditionBoat"] = m_expeditionBoat.GetSaveObject();
      if (m_tend != null) data["tend"] = m_tend.GetSaveObject();
      if (m_boost != null) data["boost"] = m_boost.GetSaveObject();
      if (m_powerPlant != null) data["powerPlant"] = m_powerPlant.GetSaveObject();
      if (m_activation != null) data["activation"] = m_activation.GetSaveObject();
      if (m_ftue != null) data["ftue"] = m_ftue.GetSaveObject();
      if (m_vault != null) data["vault"] = m_vault.GetSaveObject();
      if (m_general != null) data["general"] = m_general.GetSaveObject();
      if (m_generalDefender != null) data["generalDefender"] = m_generalDefender.GetSaveObject();
      if (m_treaty != null) data["treaty"] = m_treaty.GetSaveObject();
      if (m_ninjaCamp != null) data["ninjaCamp"] = m_ninjaCamp.GetSaveObject();
      if (m_eventBuilding != null) data["eventBuilding"] = m_eventBuilding.GetSaveObject();
      if (m_eventGeneralBuilding != null) data["eventGeneralBuilding"] = m_eventGeneralBuilding.GetSaveObject();
      if (m_eventPresentWorkshop != null) data["eventPresentWorkshop"] = m_eventPresentWorkshop.GetSaveObject();
      if (m_eventPresentWorkshopV2 != null) data["eventPresentWorkshopV2"] = m_eventPresentWorkshopV2.GetSaveObject();
      if (m_eventSpellFactory != null) data["eventSpellFactory"] = m_eventSpellFactory.GetSaveObject();
      if (m_eventHarvest != null) data["eventHarvest"] = m_eventHarvest.GetSaveObject();
      if (m_supplyDrop != null) data["supplyDrop"] = m_supplyDrop.GetSaveObject();
      return data;
   }

   /// <summary>
   /// Reads the dictionary GetSaveObject writes; anything that is not a Dictionary&lt;string,
   /// object&gt;, null included, loads nothing. uniqueId, stats and upgrade are read first. Each
   /// helper entry is then loaded only when both the helper and its key exist, so saved data for a
   /// helper the entity type lacks is ignored, and a missing key leaves that helper as it was.
   /// </summary>
   public void LoadObject(object obj)
   {
      Dictionary<string, object> data = obj as Dictionary<string, object>;
      if (data == null)
      {
         return;
      }

      // Convert.ToInt32 accepts any numeric value or numeric string, rounds a double to the
      // nearest integer and throws OverflowException for a value outside the int range.
      if (data.ContainsKey("uniqueId")) this.uniqueId = Convert.ToInt32(data["uniqueId"]);
      if (data.ContainsKey("stats")) this.LoadStatsHelper(data["stats"]);
      // Unlike the helper lines below, the upgrade entry is passed on even without m_upgrade;
      // LoadUpgradeHelper makes that check itself, after testing the dictionary's Count.
      if (data.ContainsKey("upgrade")) this.LoadUpgradeHelper(data["upgrade"]);
      if (m_expansion != null && data.ContainsKey("expansion")) m_expansion.LoadObject(data["expansion"]);
      if (m_goodyHut != null && data.ContainsKey("goodyHut")) m_goodyHut.LoadObject(data["goodyHut"]);
      if (m_goodyCamp != null && data.ContainsKey("goodyCamp")) m_goodyCamp.LoadObject(data["goodyCamp"]);
      if (m_goldMine != null && data.ContainsKey("goldMine")) m_goldMine.LoadObject(data["goldMine"]);
      if (m_wonder != null && data.ContainsKey("wonder")) m_wonder.LoadObject(data["wonder"]);
      if (m_trap != null && data.ContainsKey("trap")) m_trap.LoadObject(data["trap"]);
      if (m_armory != null && data.ContainsKey("armory")) m_armory.LoadObject(data["armory"]);
      if (m_harvest != null && data.ContainsKey("harvest")) m_harvest.LoadObject(data["harvest"]);
      if (m_library != null && data.ContainsKey("library")) m_library.LoadObject(data["library"]);
      if (m_university != null && data.ContainsKey("university")) m_university.LoadObject(data["university"]);
      if (m_troopContainer != null && data.ContainsKey("troopContainer")) m_troopContainer.LoadObject(data["troopContainer"]);
      if (m_troopFactory != null && data.ContainsKey("troopFactory")) m_troopFactory.LoadObject(data["troopFactory"]);
      if (m_spellFactory != null && data.ContainsKey("spellFactory")) m_spellFactory.LoadObject(data["spellFactory"]);
      if (m_spellResearch != null && data.ContainsKey("spellResearch")) m_spellResearch.LoadObject(data["spellResearch"]);
      if (m_trade != null && data.ContainsKey("trade")) m_trade.LoadObject(data["trade"]);
      if (m_emissary != null && data.ContainsKey("emissary")) m_emissary.LoadObject(data["emissary"]);
      if (m_leagueBoat != null && data.ContainsKey("leagueBoat")) m_leagueBoat.LoadObject(data["leagueBoat"]);
      if (m_port != null && data.ContainsKey("port")) m_port.LoadObject(data["port"]);
      if (m_expeditionBoat != null && data.ContainsKey("expeditionBoat")) m_expeditionBoat.LoadObject(data["expeditionBoat"]);
      if (m_tend != null && data.ContainsKey("tend")) m_tend.LoadObject(data["tend"]);
      if (m_boost != null && data.ContainsKey("boost")) m_boost.LoadObject(data["boost"]);
      if (m_powerPlant != null && data.ContainsKey("powerPlant")) m_powerPlant.LoadObject(data["powerPlant"]);
      if (m_activation != null && data.ContainsKey("activation")) m_activation.LoadObject(data["activation"]);
      if (m_ftue != null && data.ContainsKey("ftue")) m_ftue.LoadObject(data["ftue"]);
      if (m_vault != null && data.ContainsKey("vault")) m_vault.LoadObject(data["vault"]);
      if (m_general != null && data.ContainsKey("general")) m_general.LoadObject(data["general"]);
      if (m_generalDefender != null && data.ContainsKey("generalDefender")) m_generalDefender.LoadObject(data["generalDefender"]);
      if (m_treaty != null && data.ContainsKey("treaty")) m_treaty.LoadObject(data["treaty"]);
      if (m_ninjaCamp != null && data.ContainsKey("ninjaCamp")) m_ninjaCamp.LoadObject(data["ninjaCamp"]);
      if (m_eventBuilding != null && data.ContainsKey("eventBuilding")) m_eventBuilding.LoadObject(data["eventBuilding"]);
      if (m_eventGeneralBuilding != null && data.ContainsKey("eventGeneralBuilding")) m_eventGeneralBuilding.LoadObject(data["eventGeneralBuilding"]);
      if (m_eventPresentWorkshop != null && data.ContainsKey("eventPresentWorkshop")) m_eventPresentWorkshop.LoadObject(data["eventPresentWorkshop"]);
      if (m_eventPresentWorkshopV2 != null && data.ContainsKey("eventPresentWorkshopV2")) m_eventPresentWorkshopV2.LoadObject(data["eventPresentWorkshopV2"]);
      if (m_eventSpellFactory != null && data.ContainsKey("eventSpellFactory")) m_eventSpellFactory.LoadObject(data["eventSpellFactory"]);
      if (m_eventHarvest != null && data.ContainsKey("eventHarvest")) m_eventHarvest.LoadObject(data["eventHarvest"]);
      if (m_supplyDrop != null && data.ContainsKey("supplyDrop")) m_supplyDrop.LoadObject(data["supplyDrop"]);
   }

   /// <summary>
   /// The saved form of the entity, as LoadPersistenceData reads it back.
   /// </summary>
   public Dictionary<string, object> GetPersistenceData()
   {
      // Produces an entity dictionary with an "entityId" string and a two-element "components"
      // array. The EntityController entry comes first and holds GetSaveObject; the IsoBody entry
      // comes second and holds isobody's save data. LoadPersistenceData reads this shape back and
      // tells the entries apart by componentType, not by position.
      Dictionary<string, object> ecComponent = new Dictionary<string, object>();
      ecComponent["componentType"] = "EntityController";
      ecComponent["data"] = this.GetSaveObject();
      Dictionary<string, object> isoComponent = new Dictionary<string, object>();
      // The type string from Util.GetCorrectIsoBodyString is the one LoadPersistenceData compares
      // against when it logs a version mismatch.
      isoComponent["componentType"] = Util.GetCorrectIsoBodyString(this.pm);
      isoComponent["data"] = this.isobody.GetSaveObject();
      Dictionary<string, object> entity = new Dictionary<string, object>();
      // Tag.GetStringFromTag stores the type as a string; LoadPersistenceData does not read this
      // entry.
      entity["entityId"] = Tag.GetStringFromTag(this.entityId);
      // The array is a Dictionary<string, object>[], the exact type LoadPersistenceData's cast
      // expects when this object is passed back unchanged.
      entity["components"] = new Dictionary<string, object>[] { ecComponent, isoComponent };
      return entity;
   }

   /// <summary>
   /// Appends rows to the caller's list without clearing it, one section for each present helper,
   /// in the order of the checks below, so sections appear in the list in this order.
   /// includeBonuses reaches only the building, cannon, m_doDamageAoE and troop helpers, and simple
   /// reaches only the boost helper.
   /// </summary>
   public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses = false, bool simple = false)
   {
      if (this.m_building != null)
      {
         this.m_building.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_townHall != null)
      {
         this.m_townHall.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_activation != null)
      {
         this.m_activation.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_cannon != null)
      {
         this.m_cannon.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_doDamageAoE != null)
      {
         this.m_doDamageAoE.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_goldMine != null)
      {
         this.m_goldMine.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_item != null)
      {
         this.m_item.FillInfoBarDataList(infoBarDataList);
      }

      // Entities that harvest show only the harvest data; container and server-harvest data appear
      // only when there is no m_harvest.
      if (this.m_harvest != null)
      {
         this.m_harvest.FillInfoBarDataList(infoBarDataList);
      }
      else
      {
         if (this.m_resourceContainer != null)
         {
            this.m_resourceContainer.FillInfoBarDataList(infoBarDataList);
         }

         if (this.m_serverHarvest != null)
         {
            this.m_serverHarvest.FillInfoBarDataList(infoBarDataList);
         }
      }

      if (this.m_toll != null)
      {
         this.m_toll.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_trade != null)
      {
         this.m_trade.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_port != null)
      {
         this.m_port.FillInfoBarData(infoBarDataList);
      }

      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_defenderFactory != null)
      {
         this.m_defenderFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_trap != null)
      {
         this.m_trap.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_general != null)
      {
         this.m_general.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_generalDefender != null)
      {
         this.m_generalDefender.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_allianceGate != null)
      {
         this.m_allianceGate.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_spellFactory != null)
      {
         this.m_spellFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopSpellContainer != null)
      {
         this.m_troopSpellContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_huntable != null)
      {
         this.m_huntable.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_gatherable != null)
      {
         this.m_gatherable.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_vault != null)
      {
         this.m_vault.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_powerPlant != null)
      {
         this.m_powerPlant.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventBuilding != null)
      {
         this.m_eventBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_boost != null)
      {
         this.m_boost.FillInfoBarDataList(infoBarDataList, simple);
      }

      if (this.m_ninjaCamp != null)
      {
         this.m_ninjaCamp.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventGeneralBuilding != null)
      {
         this.m_eventGeneralBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventSpellFactory != null)
      {
         this.m_eventSpellFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventDonateBuilding != null)
      {
         this.m_eventDonateBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_embassy != null)
      {
         this.m_embassy.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_coalition != null)
      {
         this.m_coalition.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troop != null)
      {
         this.m_troop.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_eventHarvest != null)
      {
         this.m_eventHarvest.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_museum != null)
      {
         this.m_museum.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_partisan != null)
      {
         this.m_partisan.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_bastion != null)
      {
         this.m_bastion.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopDamageReductionHelper != null)
      {
         this.m_troopDamageReductionHelper.FillInfoBarDataList(infoBarDataList);
      }
   }

   /// <summary>
   /// Decided by the tower_troop tag alone, unlike IsTower, which looks at helpers.
   /// </summary>
   public bool IsTowerTroop()
   {
      return Tag.HasTag(this, TagEnum.tower_troop);
   }

   /// <summary>
   /// An entity counts as a tower when it has m_cannon, created for the cannon tag, or
   /// m_doDamageAoE, created for its config block; either one is enough.
   /// </summary>
   public bool IsTower()
   {
      return this.m_cannon != null || this.m_doDamageAoE != null;
   }

   /// <summary>
   /// Sets the flag on whichever of the two helpers exist, or on both if both do. An entity with
   /// neither keeps no flag, so IsChildInExpandSelection stays false for it.
   /// </summary>
   public void SetIsExpandSelectionChild(bool value)
   {
      if (this.m_expandSelection != null)
      {
         this.m_expandSelection.IsChild = value;
      }

      if (this.m_gate != null)
      {
         this.m_gate.IsChild = value;
      }
   }

   /// <summary>
   /// True when either helper is marked as a child; each side is null-checked first, so an entity
   /// with neither helper returns false.
   /// </summary>
   public bool IsChildInExpandSelection()
   {
      return (this.m_expandSelection != null && this.m_expandSelection.IsChild) ||
             (this.m_gate != null && this.m_gate.IsChild);
   }

   /// <summary>
   /// An entity is a parent only while its own expand-selection helper reports at least one
   /// selected entity.
   /// </summary>
   public bool IsParentInExpandSelection()
   {
      return this.m_expandSelection != null && this.m_expandSelection.GetAllSelected().Count > 0;
   }

   public bool IsRebateAvailable()
   {
      // Child entities in an expanded selection never offer a rebate themselves; the parent
      // handles the group.
      if (this.IsChildInExpandSelection())
      {
         return false;
      }

      // An entity without an upgrade helper skips this block, and the final test alone decides for
      // it.
      if (this.m_upgrade != null)
      {
         // The rebate is checked with index 0 for an upgrade; a gem rebate is never offered.
         KeyValuePair<TagEnum, int> rebate = this.m_upgrade.GetRebate(true, 0, false);
         if (rebate.Key == TagEnum.GEMS || !this.m_upgrade.CanDoRebate())
         {
            return false;
         }
      }

      // A port at level 0 gets no rebate, and no entity gets one unless the player's
      // BUILDING_REBATE_AMOUNT stat is positive.
      return !this.IsEventBuilding() && (this.m_port == null || this.GetLevel() != 0) &&
             this.pm.GetTotalStat(TagEnum.BUILDING_REBATE_AMOUNT) > 0;
   }

   public bool IsInLowestEntitiesSelection()
   {
      // Without an expanded selection, or with an empty lowest set, every entity counts as lowest.
      return this.m_expandSelection == null ||
             (this.m_expandSelection.GetLowestEntitiesInSelection().Count == 0 ||
              this.m_expandSelection.GetLowestEntitiesInSelection().Contains(this));
   }

   /// <summary>
   /// Credits the rebate for an upgrade or a placement, starts the upgrades for an expanded
   /// selection, and then shows at most one message. With an expanded selection that has lowest
   /// entities, each of them with an upgrade helper is rebated and started; otherwise only this
   /// entity is rebated and nothing is started here. The message rules depend on whether this
   /// entity is an ordinary building, a wall or a road, and walls and roads placed in a batch
   /// announce only on the last one.
   /// </summary>
   public void GiveRebate_Upgrade_SingleAndExpandedSelection(bool isUpgrade = true, int numPreviousAdded = 0,
       bool isLastRoad = false, bool useAlternateResource = false)
   {
      // flag means "rebate the whole expanded selection", flag2 means "rebate this entity alone".
      bool flag = this.m_expandSelection != null;
      bool flag2 = this.m_upgrade != null;
      // Roads never use the expanded-selection path even when they have m_expandSelection, so each
      // road segment rebates on its own.
      if (this.HasTag(TagEnum.road))
      {
         flag = false;
      }

      // An entity with neither helper gets no rebate and no message.
      if (!flag2 && !flag)
      {
         return;
      }

      // key stays DEFAULT and total_value stays 0 when no DoRebate runs, and DoRebateMessage shows
      // nothing for 0.
      TagEnum key = TagEnum.DEFAULT;
      int total_value = 0;
      // When there is no expanded selection an empty list stands in, so the loop below is skipped
      // and the single-entity branch runs.
      List<EntityController> list = flag ? this.m_expandSelection.GetLowestEntitiesInSelection() : new List<EntityController>();
      // An expanded selection with no lowest entities falls through to the single-entity rebate,
      // as if nothing were selected.
      if (flag && list.Count > 0)
      {
         // Each rebate is added to total_value, and key ends as the last entity's rebate key, so
         // one message reports the sum under that key. Example: three selected buildings rebating
         // 100, 150 and 200 give a total_value of 450. Selected entities without an upgrade helper
         // are neither rebated nor started.
         foreach (EntityController entityController in list)
         {
            if (entityController.m_upgrade != null)
            {
               // The rebate amount comes from the selected entity, but DoRebate credits it through
               // this entity's pm and reports it under this entity in analytics.
               this.DoRebate(entityController, ref key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
               // Only the entity that started the action pays through StartUpgrade_WithPay; the
               // other selected entities start without paying.
               if (entityController != this)
               {
                  entityController.StartUpgrade(false, useAlternateResource);
               }
               else
               {
                  entityController.StartUpgrade_WithPay(false, useAlternateResource);
               }
            }
         }
      }
      else if (flag2)
      {
         // Only this entity's rebate is credited. Unlike the loop above, no upgrade is started
         // here, and the player state is saved.
         this.DoRebate(this, ref key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
         // The state is saved right after the single rebate, because the rebate has already been
         // added to the player's stats.
         Main.GetInstance().SavePlayerState();
      }

      // Ordinary buildings always show one message carrying the summed rebate of everything
      // upgraded in this call.
      if (!this.HasTag(TagEnum.road) && !this.HasTag(TagEnum.wall))
      {
         this.DoRebateMessage(key, total_value, true);
         return;
      }

      // Walls can take the expanded-selection path above, unlike roads.
      if (this.HasTag(TagEnum.wall))
      {
         if (isUpgrade)
         {
            this.DoRebateMessage(key, total_value, true);
            return;
         }

         // A wall placement shows a message only for the last wall in a batch, scaling one rebate
         // by the count, e.g. a rebate of 50 with numPreviousAdded 3 shows 50 * 4 = 200.
         if (isLastRoad)
         {
            this.DoRebateMessage(key, total_value * (numPreviousAdded + 1), true);
            return;
         }

         // A wall placed earlier in a batch shows no message, though DoRebate has already credited
         // its rebate above.
         return;
      }
      else
      {
         // Clears the flag set by RoadUpgradeStarted; m_upgrade is used here without a null check,
         // so a road reaching this point must have an upgrade component.
         this.m_upgrade.isRoadUpgrading = false;
         if (isUpgrade)
         {
            this.DoRebateMessage(key, total_value, true);
            return;
         }

         // Road placements only announce on the last road, adding up the rebate for each index
         // 0..numPreviousAdded, since the rebate can change with that index.
         if (isLastRoad)
         {
            int num = 0;
            // Example: a numPreviousAdded of 2 reads GetRebate at indices 0, 1 and 2 and sums the
            // three values. Nothing is credited in this loop; the crediting happened in DoRebate
            // above, and these reads only build the message total.
            for (int i = 0; i <= numPreviousAdded; i++)
            {
               KeyValuePair<TagEnum, int> rebate = this.m_upgrade.GetRebate(isUpgrade, i, false);
               num += rebate.Value;
            }

            // isUpgrade is false here, so the message always uses the construction text.
            this.DoRebateMessage(key, num, isUpgrade);
         }
      }
   }

   /// <summary>
   /// Sets the flag that the road branch of GiveRebate_Upgrade_SingleAndExpandedSelection clears.
   /// m_upgrade is used directly, so this is only for entities with an upgrade helper.
   /// </summary>
   public void RoadUpgradeStarted()
   {
      this.m_upgrade.isRoadUpgrading = true;
   }

   /// <summary>
   /// isUpdate and numPreviousAdded go straight to GetRebate on ec's upgrade helper, so ec must
   /// have one; both callers in this class check m_upgrade before calling.
   /// </summary>
   private void DoRebate(EntityController ec, ref TagEnum key, ref int total_value, bool isUpdate = true,
       int numPreviousAdded = 0, bool useAlternateResource = false)
   {
      // The rebate's key decides which resource is credited; key and total_value keep the last key
      // and the running sum over every call in a batch.
      KeyValuePair<TagEnum, int> rebate = ec.m_upgrade.GetRebate(isUpdate, numPreviousAdded, useAlternateResource);
      // These totals are read before SimAdd, so the analytics event records the player's balance
      // before the rebate.
      int totalStat = this.pm.GetTotalStat(rebate.Key);
      int totalMaxStat = this.pm.GetTotalMaxStat(rebate.Key);
      Analytics.GetEvent<EarnEvent>(null).Rebate(this, rebate.Key, rebate.Value, totalStat, totalMaxStat);
      // The amount is credited to this entity's pm even when ec is another entity from the
      // selection.
      this.pm.SimAdd(rebate.Key, rebate.Value);
      key = rebate.Key;
      total_value += rebate.Value;
   }

   private void DoRebateMessage(TagEnum rebate_key, int rebate_value, bool isUpdate = true)
   {
      // A zero or negative rebate shows no message at all.
      if (rebate_value > 0)
      {
         // The upgrade text needs both a level above 0 and an upgrade; a level-0 entity always
         // gets the construction text.
         string key = this.GetLevel() > 0 && isUpdate ? "upgrade_complete_rebate" : "construction_complete_rebate";
         // The localized template receives the formatted amount as argument 0, the resource's text
         // icon as argument 1 and the display name as argument 2.
         string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
         GlobalMessage.Add(string.Format(withLoc, NumericFormatter.ToDelimitedString(rebate_value),
             UIMarkup.GetResourceTextIcon(rebate_key),
             this.GetDisplayName()));
      }
   }

   /// <summary>
   /// Starts upgrades across the expanded selection without granting rebates; only the initiating
   /// entity pays.
   /// </summary>
   public void Upgrade_ExpandedSelection(bool useAlternateResource)
   {
      // The initiating entity must itself be upgradeable, or nothing in the selection is started.
      if (this.m_upgrade == null)
      {
         return;
      }

      // Unlike the rebate method, an absent expand selection or an empty lowest set starts nothing
      // here, not even this entity.
      if (this.m_expandSelection != null)
      {
         List<EntityController> lowestEntitiesInSelection = this.m_expandSelection.GetLowestEntitiesInSelection();
         if (lowestEntitiesInSelection.Count > 0)
         {
            foreach (EntityController entityController in lowestEntitiesInSelection)
            {
               if (entityController.m_upgrade != null)
               {
                  // The same pay rule as in the rebate loop: this entity pays through
                  // StartUpgrade_WithPay, and every other selected entity with an upgrade helper
                  // starts without paying.
                  if (entityController != this)
                  {
                     entityController.StartUpgrade(false, useAlternateResource);
                  }
                  else
                  {
                     entityController.StartUpgrade_WithPay(false, useAlternateResource);
                  }
               }
            }
         }
      }
   }

   /// <summary>
   /// Appends next-level rows to the caller's list in the order of the checks below. Fewer helpers
   /// take part than in FillInfoBarDataList, and none of them receives includeBonuses.
   /// </summary>
   public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
   {
      // Building rows are added before the wonder check, so a wonder with a building helper keeps
      // them.
      if (this.m_building != null)
      {
         this.m_building.FillNextLevelDataList(infoBarDataList);
      }

      // A wonder shows only its current-level list in the next-level panel, and every component
      // after it is skipped.
      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
         return;
      }

      if (this.m_cannon != null)
      {
         this.m_cannon.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_doDamageAoE != null)
      {
         this.m_doDamageAoE.FillNextLevelDataList(infoBarDataList);
      }

      // The same harvest-first rule as the current-level list, so both panels list the same
      // sections.
      if (this.m_harvest != null)
      {
         this.m_harvest.FillNextLevelDataList(infoBarDataList);
      }
      else
      {
         if (this.m_resourceContainer != null)
         {
            this.m_resourceContainer.FillNextLevelDataList(infoBarDataList);
         }

         if (this.m_serverHarvest != null)
         {
            this.m_serverHarvest.FillNextLevelDataList(infoBarDataList);
         }
      }

      if (this.m_toll != null)
      {
         this.m_toll.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_trade != null)
      {
         this.m_trade.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_defenderFactory != null)
      {
         this.m_defenderFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_trap != null)
      {
         this.m_trap.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_allianceGate != null)
      {
         this.m_allianceGate.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_vault != null)
      {
         this.m_vault.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_spellFactory != null)
      {
         this.m_spellFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopSpellContainer != null)
      {
         this.m_troopSpellContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_embassy != null)
      {
         this.m_embassy.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_activation != null)
      {
         this.m_activation.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_port != null)
      {
         this.m_port.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopFactory != null)
      {
         this.m_troopFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_museum != null)
      {
         this.m_museum.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_bastion != null)
      {
         this.m_bastion.FillNextLevelDataList(infoBarDataList);
      }
   }

   /// <summary>
   /// Only m_replaceOnBuilt reacts to a soft reset; on other entities this does nothing.
   /// </summary>
   public void OnSoftReset()
   {
      if (this.m_replaceOnBuilt != null)
      {
         this.m_replaceOnBuilt.OnSoftReset();
      }
   }

   /// <summary>
   /// Adds the same rows the wonder helper gives FillInfoBarDataList; a non-wonder adds nothing.
   /// </summary>
   public void FillWonderPowerList(List<InfoBarData> infoBarDataList)
   {
      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
      }
   }

   /// <summary>
   /// The trade helper wins when an entity has both helpers; with neither, the result is
   /// string.Empty, never null.
   /// </summary>
   public string GetRecipeDisplayName(string recipeName)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipeDisplayName(recipeName);
      }

      if (this.m_shipment != null)
      {
         return this.m_shipment.GetRecipeDisplayName(recipeName);
      }

      return string.Empty;
   }

   /// <summary>
   /// Returns 0 for an entity without a trade helper.
   /// </summary>
   public int GetTradeLevelRequirement(string recipeName)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetTradeLevelRequirement(recipeName);
      }

      return 0;
   }

   /// <summary>
   /// Returns null, not an empty list, when there is no trade helper, so callers must test for
   /// null; GetResourceTypes returns an empty list instead.
   /// </summary>
   public List<RecipeConfig> GetRecipes()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipes();
      }

      return null;
   }

   /// <summary>
   /// Also null when there is no trade helper.
   /// </summary>
   public List<TagEnum> GetMercenaryTypes()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetMercenaryTypes();
      }

      return null;
   }

   /// <summary>
   /// null when there is no trade helper.
   /// </summary>
   public RecipeConfig GetRecipe(string name)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipe(name);
      }

      return null;
   }

   /// <summary>
   /// Without a trade helper OnComplete is never invoked, so a caller waiting on it gets no
   /// callback.
   /// </summary>
   public void GetAndUpdateCoalitionInputs(Action OnComplete)
   {
      if (this.m_trade != null)
      {
         this.m_trade.GetAndUpdateCoalitionInputs(OnComplete);
      }
   }

   /// <summary>
   /// Returns 0 without a trade helper; GetMercenaryCap below does not need one.
   /// </summary>
   public int GetQueuedMercenaryCount()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetQueuedMercenaryCount();
      }

      return 0;
   }

   /// <summary>
   /// The cap is the player's total MERCENARIES stat read through pm, the same for any entity.
   /// </summary>
   public int GetMercenaryCap()
   {
      return this.pm.GetTotalStat(TagEnum.MERCENARIES);
   }

   /// <summary>
   /// The gold mine answers first, then the goody hut. The goody camp is not consulted, so a camp
   /// alone reports TagEnum.NULL.
   /// </summary>
   public TagEnum GetRewardType()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetRewardType();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetRewardType();
      }

      return TagEnum.NULL;
   }

   /// <summary>
   /// Unlike the getters, which ask only the first present helper, this method and the two collect
   /// methods below call every present one of the three.
   /// </summary>
   public void CancelExplore()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.CancelMine();
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.CancelExplore();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.CancelExplore();
      }
   }

   public void FinishCollect()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.FinishCollect(false);
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.FinishCollect();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.FinishCollect();
      }
   }

   public void StartCollect()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.StartCollect();
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.StartCollect();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.StartCollect();
      }
   }

   public bool CanCollect()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.CanCollect();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.CanCollect();
      }

      // Gold mine first, then goody hut, then goody camp; only the first present component
      // answers.
      return this.m_goodyCamp != null && this.m_goodyCamp.CanCollect();
   }

   public int GetMaxUpgradeLevel()
   {
      if (this.m_upgrade != null)
      {
         return this.m_upgrade.GetMaxUpgradeLevel();
      }

      // Entities without an upgrade component report 100 as their level cap.
      return 100;
   }

   /// <summary>
   /// For a gold mine the count is its maximum uses. A goody camp is not consulted and, like any
   /// other entity, reports 0.
   /// </summary>
   public int GetExplorations()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetMaxUses();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetExplorations();
      }

      return 0;
   }

   /// <summary>
   /// Only the goody camp reports collecting; a gold mine or a goody hut always gives false here.
   /// </summary>
   public bool IsCollecting()
   {
      return this.m_goodyCamp != null && this.m_goodyCamp.IsCollecting();
   }

   /// <summary>
   /// The precedence is gold mine, goody hut, huntable, gatherable, then goody camp; the first
   /// present helper answers and the rest are not asked.
   /// </summary>
   public int GetRewardAmount()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetRewardAmount();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetRewardAmount();
      }

      if (this.m_huntable != null)
      {
         return this.m_huntable.GetRewardAmount();
      }

      if (this.m_gatherable != null)
      {
         return this.m_gatherable.GetRewardAmount();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetRewardAmount();
      }

      return 0;
   }

   /// <summary>
   /// Precedence is gold mine, goody hut, then goody camp, with 0 for any other entity.
   /// </summary>
   public float GetCooldownTime()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetCooldownTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCooldownTime();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetCooldownTime();
      }

      return 0f;
   }

   /// <summary>
   /// The gold mine's float is widened to double, while the other two helpers return the time left
   /// themselves.
   /// </summary>
   public double GetCooldownTimeLeft()
   {
      if (this.m_goldMine != null)
      {
         // A gold mine's cooldown time is already the time left.
         return this.m_goldMine.GetCooldownTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCooldownTimeLeft();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetCooldownTimeLeft();
      }

      return 0.0;
   }

   /// <summary>
   /// Same gold mine, goody hut, goody camp precedence, with 0 otherwise.
   /// </summary>
   public float GetCollectTime()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetCollectTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCollectTime();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetCollectTime();
      }

      return 0f;
   }

   /// <summary>
   /// Returns a new empty list on each call when there is no resource container, never null.
   /// </summary>
   public List<TagEnum> GetResourceTypes()
   {
      if (this.m_resourceContainer != null)
      {
         return this.m_resourceContainer.GetResourceTypes();
      }

      return new List<TagEnum>();
   }

   public bool HasResourceType(TagEnum type)
   {
      // No null check: callers must only ask entities that have m_resourceContainer.
      return this.m_resourceContainer.HasResourceType(type);
   }

   public void AddResource(TagEnum type, int amount)
   {
      // These helpers write m_stats directly and do not check that the entity is a container.
      this.m_stats.Add(type, amount);
   }

   /// <summary>
   /// Set and Remove write the same m_stats entry that AddResource adds to and GetResourceAvailable
   /// reads.
   /// </summary>
   public void SetResource(TagEnum type, int amount)
   {
      this.m_stats.Set(type, amount);
   }

   public void RemoveResource(TagEnum type, int amount)
   {
      this.m_stats.Remove(type, amount);
   }

   /// <summary>
   /// Every Get*Available and Get*AvailableInContainer method in this class ends here, reading
   /// m_stats for the given type.
   /// </summary>
   public int GetResourceAvailable(TagEnum type)
   {
      return this.m_stats.Get(type);
   }

   /// <summary>
   /// Generator means having a harvest helper, whatever resource it harvests.
   /// </summary>
   public bool IsResourceGenerator()
   {
      return this.m_harvest != null;
   }

   /// <summary>
   /// Container means having a resource container helper, although the container amounts in this
   /// class still come from m_stats.
   /// </summary>
   public bool IsResourceContainer()
   {
      return this.m_resourceContainer != null;
   }

   /// <summary>
   /// The three container initializers forward to m_resourceContainer and do nothing when the
   /// entity has none.
   /// </summary>
   public void InitLootableContainerFood(int amount)
   {
      if (this.m_resourceContainer != null)
      {
          m_resourceContainer.InitLootableFood(amount);
      }
   }

   public void InitLootableContainerGold(int amount)
   {
      if (this.m_resourceContainer != null)
      {
         this.m_resourceContainer.InitLootableGold(amount);
      }
   }

   public void InitLootableContainerOil(int amount)
   {
      if (this.m_resourceContainer != null)
      {
         this.m_resourceContainer.InitLootableOil(amount);
      }
   }

   /// <summary>
   /// The generator versions forward to m_harvest instead and likewise do nothing without it.
   /// </summary>
   public void InitLootableGeneratorFood(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableFood(amount);
      }
   }

   public void InitLootableGeneratorGold(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableGold(amount);
      }
   }

   public void InitLootableGeneratorOil(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableOil(amount);
      }
   }

   /// <summary>
   /// Does nothing when there is no trade good container.
   /// </summary>
   public void InitLootableTradeGoodContainer(TagEnum key)
   {
      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.InitLootableTradeGoodContainer(key);
      }
   }

   public int GetAvailableBattleResources(TagEnum type)
   {
      // A harvester that also has a caravan reports the caravan's loot instead of the harvester's.
      if (this.m_harvest != null)
      {
         if (this.m_caravan != null)
         {
            return this.m_caravan.GetAvailableBattleResources(type);
         }

         return this.m_harvest.GetAvailableBattleResources(type);
      }
      else
      {
         // Caravan loot is used only when the entity has neither a harvester nor a resource
         // container.
         if (this.m_resourceContainer != null)
         {
            return this.m_resourceContainer.GetAvailableBattleResources(type);
         }

         if (this.m_caravanLoot != null)
         {
            return this.m_caravanLoot.GetAvailableBattleResources(type);
         }
      }

      // Reached only when there is no harvester, no resource container and no caravan loot.
      return 0;
   }

   // Loot taken in battle comes out of the part that GetAvailableBattleResources reads it from.
   public void StealResource(TagEnum type, int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.StealResource(type, amount);
      }
      else if (this.m_resourceContainer != null)
      {
         this.m_resourceContainer.StealResource(type, amount);
      }
   }

   public int GetFoodAvailableInGenerator()
   {
      // Food counts both the FOOD resource and the food_mine type; the gold and oil pairs below
      // follow the same pattern.
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   /// <summary>
   /// Returns 0 for a harvester of any resource other than FOOD or food_mine, and for an entity
   /// without a harvester.
   /// </summary>
   public float GetGeneratorFoodCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0f;
   }

   /// <summary>
   /// For gold the second accepted type is caravan rather than a mine tag; the cap below uses the
   /// same pair.
   /// </summary>
   public int GetGoldAvailableInGenerator()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public int GetGeneratorGoldCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0;
   }

   public int GetOilAvailableInGenerator()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.OIL ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public float GetGeneratorOilCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.OIL ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0f;
   }

   /// <summary>
   /// Only the server harvest is asked, and only when it harvests MYSTERIOUS_FRAGMENT or museum;
   /// otherwise the result is 0.
   /// </summary>
   public int GetFragmentAvailable()
   {
      if (this.m_serverHarvest != null && (this.m_serverHarvest.GetHarvestResourceType() ==
                                           TagEnum.MYSTERIOUS_FRAGMENT ||
                                           this.m_serverHarvest.GetHarvestResourceType() == TagEnum.museum))
      {
         return this.m_serverHarvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   /// <summary>
   /// Uses the same type test as GetFragmentAvailable but returns the maximum amount instead.
   /// </summary>
   public int GetFragmentCap()
   {
      if (this.m_serverHarvest != null && (this.m_serverHarvest.GetHarvestResourceType() ==
                                           TagEnum.MYSTERIOUS_FRAGMENT ||
                                           this.m_serverHarvest.GetHarvestResourceType() == TagEnum.museum))
      {
         return this.m_serverHarvest.GetMaxResourceAmount();
      }

      return 0;
   }

   /// <summary>
   /// The harvest helper answers when its type is one of the six listed.
   /// </summary>
   public double GetTimeUntilCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.OIL))
      {
         return this.m_harvest.GetTimeUntilCap();
      }

      // Also reached by a harvester of an unlisted type; the server harvest then answers, whatever
      // its resource type.
      if (this.m_serverHarvest != null)
      {
         return this.m_serverHarvest.GetTimeUntilCap();
      }

      // -1 means the entity has no harvester of a listed type and no server harvest, so there is
      // no cap time.
      return -1.0;
   }

   /// <summary>
   /// The container amounts come from m_stats, not from the resource container component.
   /// </summary>
   public int GetGoldAvailableInContainer()
   {
      return this.GetGoldAvailable();
   }

   public int GetFoodAvailableInContainer()
   {
      return this.GetFoodAvailable();
   }

   public int GetOilAvailableInContainer()
   {
      return this.GetOilAvailable();
   }

   /// <summary>
   /// Road loot is kept apart from GetAvailableBattleResources, and the result is 0 when the entity
   /// has no road loot helper.
   /// </summary>
   public int GetAvailableBattleRoadResources(TagEnum type)
   {
      if (this.m_roadLoot != null)
      {
         return this.m_roadLoot.GetAvailableBattleResources(type);
      }

      return 0;
   }

   /// <summary>
   /// Returns the m_maxStats store made in InitOnceOnCreateNew.
   /// </summary>
   public StatsHelper2 GetMaxStats()
   {
      return this.m_maxStats;
   }

   /// <summary>
   /// Returns the store behind AddResource, SetResource, RemoveResource and GetResourceAvailable,
   /// which is also the one GetSaveObject saves.
   /// </summary>
   public StatsHelper2 GetStats()
   {
      return this.m_stats;
   }

   /// <summary>
   /// GOLD here, and FOOD and OIL below, all read m_stats through GetResourceAvailable.
   /// </summary>
   public int GetGoldAvailable()
   {
      return this.GetResourceAvailable(TagEnum.GOLD);
   }

   public int GetFoodAvailable()
   {
      return this.GetResourceAvailable(TagEnum.FOOD);
   }

   public int GetOilAvailable()
   {
      return this.GetResourceAvailable(TagEnum.OIL);
   }
}
