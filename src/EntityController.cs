/*
 * Holds per-entity state for a Unity game object: identity fields, a config reference `c`, and a
 * long set of optional helper objects whose presence (non-null) decides which behaviours an entity
 * has. The shown logic works out the grid tiles an entity occupies. GetBlockedCoordinates asks the
 * world for the entity's tile extents and gets the exclusion coordinates from the config. Those
 * exclusions pass through the rotatable helper when one exists and are shifted by the extents'
 * minimum corner. The result is every tile in the extent box that is not excluded. Orientation
 * calls forward to the rotatable helper and fall back to doing nothing or returning TagEnum.NULL,
 * and wallAttackerCount clamps negative writes to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class EntityController : MonoBehaviour
{
  const int FAKE_RANDOM = 123456789;
  const uint XOR1 = 3287472563u;
  const uint XOR2 = 3549484382u;

  public int initialOwnerId;

	/// <summary>
	/// Static, so a single map is shared by every EntityController instance rather than kept per
	/// entity; nothing here assigns it, so it is null until some code sets it.
	/// </summary>
	public static Dictionary<TagEnum, FuzzedInt> countByType;
	
  public TagEnum entityId;    
  public int battleId;

  /// <summary>
  /// Starts at -1, which the uniqueId getter returns until a value is written; the setter stores
  /// any value without checking it.
  /// </summary>
  private int m_uniqueId = -1;
  /// <summary>
  /// Gets or sets the unique identifier.
  /// </summary>
  public int uniqueId
  {
    get
    {
      return m_uniqueId;
    }
    set
    {
      m_uniqueId = value;
    }
  }

  private int m_towerTroopLevel = 1;

  public PlayerModel pm;

  public EventMgr eventMgr;

  public bool isInAnimationInterrupt = false;

  public bool attackMode = false;

  /// <summary>
  /// This is to keep track if the entity is in simulation
  /// </summary>
  public bool InSimulation { get; private set; }

  /// <summary>
  /// Stores a text message. This is useful for tagging towns and showing info on a town in the inspect screen instead of the player name
  /// </summary>
  private string m_bubbleTextMessage = null;

  public ParticleSystem m_currentTargetSystem;


  /// <summary>
  /// Per-instance flags, all false at construction; each is independent, and nothing here enforces
  /// any combination between them.
  /// </summary>
  private bool m_errorSent = false;
  private bool m_isAirUnit = false;
  private bool m_isAirFighterUnit = false;
  private bool m_isBomberUnit = false;
  private bool m_isTransportUnit = false;
  private bool m_isParatrooperUnit = false;
  private bool m_isSingleBattleUnit = false;
  private bool m_isHiddenInAttackHistory = false;
  private EntityController m_creatingFactory = null;
  private bool m_killedAudioFlag = false;

  #region helper classes
  //STATS
  protected UpgradeHelper m_upgrade;
  /// <summary>
  /// Each helper stays null unless the entity has that behaviour, and callers test for null (as
  /// IsRotatingShooter and IsRotatable do) instead of keeping separate feature flags.
  /// </summary>
  protected RoadUpgradeHelper m_roadUpgrade;
  protected BuildingHelper m_building;
  protected TownHallHelper m_townHall;
  public StatsHelper2 m_stats;
  public StatsHelper2 m_maxStats;

  /// <summary>
  /// ResourceContainerHelper: This can be used for the corral.  Store stolen food in it and take it out later.
  /// </summary>
  private ResourceContainerHelper m_resourceContainer;

  private TradeGoodContainerHelper m_tradeGoodContainer;
  //MECHANISMS
  protected CannonHelper m_cannon;
  protected DoDamageAoEHelper m_doDamageAoE;

  protected RotatingShooterHelper m_rotatingShooter;

  protected AgeDisplayHelper m_ageDisplay;
  protected CaravanHelper m_caravan;
  protected NextHelper m_next;
  protected CaravanLootHelper m_caravanLoot;
  protected CitizenHelper m_citizen;
  protected DebrisHelper m_debris;
  protected DecorationHelper m_decoration;
  protected ExpansionHelper m_expansion;
  protected GoodyHutHelper m_goodyHut;
  protected ItemHelper m_item;
  protected GoodyCampHelper m_goodyCamp;
  protected GoldMineHelper m_goldMine;
  protected HuntableHelper m_huntable;
  protected WonderHelper m_wonder;
  protected TrapHelper m_trap;
  protected GravestoneHelper m_gravestone;
  protected TroopHelper m_troop;
  protected ArmoryHelper m_armory;
  protected CitizenHomeHelper m_citizenHome;
  protected HarvestHelper m_harvest;
  protected LibraryHelper m_library;
  protected UniversityHelper m_university;
  protected MuseumHelper m_museum;
  protected ServerHarvestHelper m_serverHarvest;
  protected RoadHelper m_road;
  protected TollHelper m_toll;
  protected WallHelper m_wall;
  protected GateHelper m_gate;
  protected DescriptionHelper m_description;
  protected GatherableHelper m_gatherable;
  protected PurchasedResourceHelper m_purchasedResource;
  protected PurchasedCollectibleHelper m_purchasedCollectible;
  protected SpecialDealHelper m_specialDeal;
  protected FaunaHelper m_fauna;
  protected TroopContainerHelper m_troopContainer;
  protected TerraCottaCampModel m_terraCottaCamp;
  protected TroopFactoryHelper m_troopFactory;
  protected SpellFactoryHelper m_spellFactory;
  protected TroopSpellContainerHelper m_troopSpellContainer;
  protected TroopCampHelper m_troopCamp;
  protected SpellResearchHelper m_spellResearch;
  protected TradeHelper m_trade;
  protected GroupHelper m_group;
  protected DefenderFactoryHelper m_defenderFactory;
  protected TestHelper m_testHelper;
  protected GarrisonedDefenderHelper m_garrisonedDefender;
  protected NationSelecterHelper m_nationSelecter;
  protected SelectedInfoHelper m_selectedInfo;
  protected HealthBarHelper m_healthBar;
  protected AmmoBarHelper m_ammoBar;
  protected EntityColorHelper m_entityColor;
  protected ReplaceOnBuiltHelper m_replaceOnBuilt;
  protected HuntableSpawnerHelper m_huntableSpawner;
  protected DebrisSpawnerHelper m_debrisSpawner;
  protected GoodySpawnerHelper m_goodySpawner;
  protected TollCollectorHelper m_tollCollector;
  protected MultidropHelper m_multidrop;
  protected DraggablePurchaseHelper m_draggablePurchase;
  protected DraggablePlacementHelper m_draggablePlacement;
  protected StashableHelper m_stashable;
  protected ExpandSelectionHelper m_expandSelection;
  protected EmissaryHelper m_emissary;
  protected LeagueBoatHelper m_leagueBoat;
  protected LeagueDockHelper m_leagueDock;
  protected PortHelper m_port;
  protected TurtleShipHelper m_turtleShip;
  protected ExpeditionBoatHelper m_expeditionBoat;
  protected CrownPassBoatHelper m_crownPassBoat;
  protected CrownPassBoatContainerHelper m_crownPassBoatContainer;
  protected EmissaryGuardHelper m_emissaryGuard;
  protected DonatedTroopsMarkerHelper m_donatedTroopsMarker;
  protected MercenaryArmyMarkerHelper m_mercenaryArmyMarker;
  protected TerraCottaArmyMarkerHelper m_terraCottaArmyMarker;
  protected SummonArmyMarkerHelper m_summonArmyMarker;
  protected ReinforcementHelper m_reinforcements;
  protected TendHelper m_tend;
  protected BoostHelper m_boost;
  protected PowerPlantHelper m_powerPlant;
  protected ActivationHelper m_activation;
  protected TilesetHelper m_tileset;
  protected FTUEHelper m_ftue;
  protected RoadLootHelper m_roadLoot;
  protected VaultHelper m_vault;
  protected ShipmentHelper m_shipment;
  protected AllianceGateHelper m_allianceGate;
  protected EmbassyHelper m_embassy;
  protected CoalitionHelper m_coalition;
  protected GeneralHelper m_general;
  protected GeneralDefenderHelper m_generalDefender;
  protected SpellMarkerHelper m_spellMarker;
  protected DonatedDefendersHelper m_donatedDefenders;
  protected HealHelper m_heal;
  protected DamageHelper m_damage;
  protected ExpansionDisplayHelper m_expansionDisplay;
  protected HiddenObjectHelper m_hiddenObject;
  protected MongolGeneralHelper m_mongolGeneral;
  protected TroopZoneHelper m_troopZone;
  protected TreatyHelper m_treaty;
  protected PartisanHelper m_partisan;
  protected WorldWarLootHelper m_worldWarLoot;
  protected WorldWarPlanHelper m_worldWarPlan;
  protected NinjaCampHelper m_ninjaCamp;
  protected EventBuildingHelper m_eventBuilding;
  protected EventGeneralBuildingHelper m_eventGeneralBuilding;
  protected EventPresentWorkshopHelper m_eventPresentWorkshop;
  protected EventPresentWorkshopV2Helper m_eventPresentWorkshopV2;
  protected EventSpellFactoryHelper m_eventSpellFactory;
  protected EventDonateBuildingHelper m_eventDonateBuilding;
  protected EventFillableBuildingHelper m_eventFillableBuilding;
  protected EventHarvestHelper m_eventHarvest;
  protected DecoyTroopHelper m_decoyTroopHelper;
  protected TravelingMerchantHelper m_travelingMerchant;
  protected TravelingMerchantDebrisHelper m_travelingMerchantDebris;
  protected GateControlHelper m_gateControlHelper;
  protected TKUIScaleHelper m_tkUIScaleHelper;
  protected ThreatHelper m_threat;
  protected SupplyDropSpawnerHelper m_supplyDropSpawner;
  protected SupplyDropHelper m_supplyDrop;
  protected DecoyTrapHelper m_decoyTrap;
  protected CrownDockHelper m_crownDock;
  protected ArchiveHelper m_archiveHelper;
  /// <summary>
  /// Drives every rotation and orientation call below; when null the entity is treated as not
  /// rotatable and coordinates pass through unrotated.
  /// </summary>
  protected RotatableHelper m_rotatableHelper;
  protected BastionHelper m_bastion;
  protected TroopDamageReductionHelper m_troopDamageReductionHelper;

  public IsoBody isobody;
  public Display display;
  private Tag m_tag;
  private Overlay m_overlay;
  private GroupChild m_groupChild;
  private MovableArrows m_arrows;
  #endregion
  /// <summary>
  /// Read directly by HasGridCodeExclusions and GetGridCodeExclusions with no null check on `c`
  /// itself, so it must be assigned before either is called.
  /// </summary>
  public EntityConfig c;

  public TagEnum currentDisplayAction;

  /// <summary>
  /// Particle effect tracking. The list indicates if a certain particleying to track has been played and then deployed (by sending a ParticleEffectDeploymentEvent) 
  /// So anyone can either wait for some effect found in the list to be deployed or check directly (via the Contains method) if an effect they care about has
  /// been deployed
  /// </summary>
  private List<TagEnum> m_particleEffectsTracking;
  /// <summary>
  /// Backing field for wallAttackerCount; writes through the property can never leave it below
  /// zero.
  /// </summary>
  private int m_wallAttackerCount;

  // use this if we need to override the nation for this instance
  private bool m_isNationOverriden = false;
  private TagEnum m_cachedArtset;
  /// <summary>
  /// The override value is kept apart from the m_isNationOverriden flag, so DEFAULT here does not
  /// by itself mean an override is active.
  /// </summary>
  private TagEnum m_nationOverride = TagEnum.DEFAULT;
  private bool m_fireBubbleText = false;
  private bool m_multiLines = false;
  private bool m_isSafeToDismiss = false;
  private bool m_buildingRegenerating = false;

  private GameObject m_targetedParticle = null;
  private GameObject m_targetedParticleContainer = null;
  private GameObject m_particle = null;

  public int debugC;

  private GameObject m_rangeRadiusGraphic;
  private GameObject m_minRangeRadiusGraphic;
  private GameObject m_damageRangeRadiusGraphic;

  private float m_tradeGoodThreshold;

    /// <summary>
    /// Each resource gets its own counter instance, created when the component is constructed, so
    /// gold, food and oil counts never share state.
    /// </summary>
    private StolenParticleCounter stolenGoldParticleCounter = new StolenParticleCounter();
    private StolenParticleCounter stolenFoodParticleCounter = new StolenParticleCounter();
    private StolenParticleCounter stolenOilParticleCounter = new StolenParticleCounter();

  private bool m_reenableOverlay;

  public int wallAttackerCount
  {
    get
    {
      return m_wallAttackerCount;
    }
    // Clamps at zero: if the count is 0 and a caller does wallAttackerCount--, the setter receives
    // -1 and stores 0, so extra decrements cannot drive it negative.
    set
    {
      m_wallAttackerCount = value;
      if (m_wallAttackerCount < 0)
      {
        m_wallAttackerCount = 0;
      }
    }
  }

  /// <summary>
  /// True only when the rotating-shooter helper has been assigned.
  /// </summary>
  public bool IsRotatingShooter()
  {
    return m_rotatingShooter != null;
  }

  public bool HasGridCodeExclusions()
  {
    return c.gridCodeExclusionConfig != null;
  }

  /// <summary>
  /// Returns null, not an empty list, when there is no exclusion config, so callers must
  /// null-check; GetBlockedCoordinates does.
  /// </summary>
  public List<Vector2> GetGridCodeExclusions(bool addEntityOffset = true)
  {
    if (c.gridCodeExclusionConfig != null)
    {
      return GetCoordinates(c.gridCodeExclusionConfig.GetCoordinates(), addEntityOffset);
    }

    return null;
  }

  /// <summary>
  /// Rotates the given offsets first when the entity is rotatable, then optionally adds the
  /// extents' minimum corner. Example: offset (1,0) with minX=10 and minY=4 becomes (11,4). The
  /// world extents are queried even when addEntityOffset is false.
  /// </summary>
  public List<Vector2> GetCoordinates(List<Vector2> coordinates, bool addEntityOffset = true)
  {
    int minX;
    int minY;
    int maxX;
    int maxY;

    Main.GetInstance().m_world.GetEntityExtents(this, out minX, out maxX, out minY, out maxY);

    List<Vector2> rotatedCoordinates = new List<Vector2>();

    if (IsRotatable())
    {
      rotatedCoordinates = RotateCoordinates(coordinates);
    }
    else
    {
      rotatedCoordinates = coordinates;
    } 

    // Without the offset, a non-rotatable entity gets back the very list it passed in, so changing
    // the result changes the caller's list.
    if (addEntityOffset)
    {
      // A new list is built here, so the input coordinates are left untouched when the offset is
      // applied.
      List<Vector2> returnValue = new List<Vector2>();
      foreach (Vector2 coordOffset in rotatedCoordinates)
      {
        returnValue.Add(new Vector2(coordOffset.x + minX, coordOffset.y + minY));
      }
      return returnValue;
    }

    return rotatedCoordinates;
  }

  /// <summary>
  /// Walks the inclusive extent box, with rows by y on the outside and x on the inside, so results
  /// come out row by row from minY. Example: minX=2, maxX=3, minY=maxY=5 with exclusion (3,5)
  /// yields only (2,5).
  /// </summary>
  public List<Vector2> GetBlockedCoordinates()
  {
    List<Vector2> exclusions = GetGridCodeExclusions(true);
    List<Vector2> result = new List<Vector2>();

    int minX;
    int maxX;
    int minY;
    int maxY;
    Main.GetInstance().m_world.GetEntityExtents(this, out minX, out maxX, out minY, out maxY);

    for (int y = minY; y <= maxY; y++)
    {
      for (int x = minX; x <= maxX; x++)
      {
        // List.Contains compares with Vector2.Equals, so a tile is skipped only when an exclusion
        // matches its integer coordinates exactly. The check is linear per tile, and a null list
        // (no exclusion config) excludes nothing.
        if (exclusions != null && exclusions.Contains(new Vector2(x, y)))
        {
          continue;
        }
        result.Add(new Vector2(x, y));
      }
    }

    return result;
  }

  public bool IsRotatable()
  {
    return m_rotatableHelper != null;
  }

  /// <summary>
  /// Hands back the same list unchanged when no rotatable helper exists.
  /// </summary>
  public List<Vector2> RotateCoordinates(List<Vector2> coordinates)
  {
    if (m_rotatableHelper != null)
    {
      return m_rotatableHelper.RotateCoordinates(coordinates);
    }
    return coordinates;
  }

  /// <summary>
  /// TagEnum.NULL signals "not rotatable" rather than a real orientation.
  /// </summary>
  public TagEnum GetOrientation()
  {
    if (m_rotatableHelper != null)
    {
      return m_rotatableHelper.GetOrientation();
    }
    return TagEnum.NULL;
  }

  /// <summary>
  /// Silently ignored for non-rotatable entities, so a later GetOrientation still returns
  /// TagEnum.NULL.
  /// </summary>
  public void SetOrientation(TagEnum orientation)
  {
    if (m_rotatableHelper != null)
    {
      m_rotatableHelper.SetOrientation(orientation);
    }
  }

  /// <summary>
  /// the Total damage being done to me
  /// </summary>
  public float troopDamageBeingDoneToMe;

  /// <summary>
  /// Current target of troop attack. This is used for the insert into
  /// healing queue button.
  /// </summary>
  /// <value>The troop target.</value>
  public EntityController myCurrentTroopTarget;

  /// <summary>
  /// Not initialized in this code, so it is null until assigned and must be checked before adding
  /// to it or iterating it.
  /// </summary>
  public List<EntityController> troopsAttackingMe;
}
