/*
 * Holds the client-side state of one player on top of the shared PlayerModel: stats, looted
 * resources, spells, videos, retraining, alliance, chat and popup bookkeeping. Many counters are
 * stored as FuzzedInt and read or written only through properties that pass the matching
 * coefficient set, so the raw int is never kept in a field. The constructor allocates every
 * collection and builds the XP-per-level table before calling ClientModelReset. After a battle,
 * ProcessBattleConsumptionHistory moves the buffered loot, bonuses, costs and league rewards into
 * the player's stats, reports them to analytics and then resets the buffer. StartChatUpdates
 * requests a chat init from the server, whose callback, HandleSuccessfulInit, fills chatMessages
 * and refreshes an open chat window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Encapsulates a player based on the client specific things
/// </summary>
public partial class ClientModel
{
    // player model
    public PlayerModel pm;

    // constants
    public const int MAX_LEVEL = 500;
    /// <summary>
    /// Used by the constructor's XP table: going from level L-1 to level L costs
    /// XP_DELTA_PER_LEVEL*(L-1) plus STACKING_XP_DELTA_PER_LEVEL*(L-2), so each step costs 105 more
    /// XP than the step before it.
    /// </summary>
    public const int XP_DELTA_PER_LEVEL = 100;
    public const int STACKING_XP_DELTA_PER_LEVEL = 5;
    
    // Attributes are stored between the entity rebuilds
    public const string ATTRIB_NATION = "nation";
    public const string ATTRIB_DESIRED_NATION = "desired_nation";
    public const string ATTRIB_ALLIANCE_ID = "clanId";
    public const string ATTRIB_ALLIANCE_NAME = "allianceCrest";
    public const string ATTRIB_ALLIANCE_CREST = "allianceName";
    public const string ATTRIB_ALLIANCE_NAME64 = "allianceName64";
    public const string ATTRIB_ALLIANCE_DISPLAY_LEVEL = "allianceDisplayLevel";
    public const string ATTRIB_RAIL = "rail";
    public const string ATTRIB_RAIL_POSITION = "rail_child";
    public const string ATTRIB_LAST_MESSAGE_SEEN_TIME = "ATTRIB_LAST_MESSAGE_SEEN_TIME";
    public const string ATTRIB_LAST_MAIL_SEEN_TIME = "ATTRIB_LAST_MAIL_SEEN_TIME";
    public const string ATTRIB_CURRENT_STORE_TAB = "current_store_tab";
    public const string ATTRIB_LAST_TROOP_REQUEST_TIME = "lastTroopRequestTime";
    public const string ATTRIB_DONATE_TROOP_MESSAGE = "donateTroopMessage";
    public const string ATTRIB_TRAVELING_MERCHANT_HASH = "travelingMerchantHash";
    
    // Road level of the player
    public const string ROAD_LEVEL = "road_level";
    
    //adding a cap to current town hall level 
    public const int MAX_TOWN_HALL = 1;
    public const int MAX_EXPLORABLE_GOLDMINE = 2;
    
    // Simple attributes that do not fit into the accounting system
    public SimpleAttribs attribs;

    // Current player level
    public int m_playerLevel;
    public int m_defenseCount = 0;

    // bookkeeping of XP for each level for the player
    Dictionary<int, int> m_totalXPForLevel;
    
    Dictionary<string, Dictionary<int, int>> m_stash;

    // === statistics
    // helper of all stats
    StatsHelper m_stats;
    
    StatsHelper m_lifetimeQuestStats;

    FtueStatsHelper m_ftueStats;

    // Local attack resources looted tracker
    int m_goldLooted;
    int m_foodLooted;
    int m_oilLooted;
    Dictionary<TagEnum, int> m_tradeGoodsLooted;

    Dictionary<TagEnum, MarbleBag> m_marbleBags;
    
    // local battle consumption history
    public BattleConsumptionHistory battleConsumptionHistory; 

    /// <summary>
    /// Keyed with TagEnumComparer like the other TagEnum dictionaries here; each count is held as a
    /// FuzzedInt rather than a plain int.
    /// </summary>
    Dictionary<TagEnum, FuzzedInt> m_boostInventory = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);

	// store number of unseen battle history entries
    int m_unseenDefenseHistories;
    int m_unseenAttackHistories;

    int m_unseenBattleNotifs;
    
    const int MESSAGE_COOLDOWN = 3;  // 3 seconds between messages (a bit larger than 2 seconds for the server)

    double m_lastSpeedupRequestFulfilledTime; // time a speedup request was fulfilled

    Clan2 m_alliance;

    AllianceRank m_allianceRank;

    bool m_warPreference;

    FuzzedLong m_tollCollectTime;

    Dictionary<TagEnum, FuzzedInt> m_spellInventory;
    Dictionary<TagEnum, FuzzedInt> m_spellLevels;
    Dictionary<TagEnum, FuzzedInt> m_spellsUsed;

    double m_leagueBoatLastSpawnTime;

    LeagueObj m_league;

    List<TagEnum>  m_attackBlessings;

    List<string> m_spoilsOfWarTechs;

    public List<IMessage> chatMessages = new List<IMessage>();

    private string challengeMessage = string.Empty;
    private string challengeString = string.Empty;

    private Queue<AllNewMessages> m_messagesToProcess = new Queue<AllNewMessages>();
    private Queue<AllNewMessages> m_messagesToProcessForChatWin = new Queue<AllNewMessages>();

    private const int FAKE_RANDOM = 123456789;
    private const uint SERVER_XOR1 = 4197233315;
    private const uint SERVER_XOR2 = 600678164;
    private const uint AMOUNT_XOR1 = 882503663;
    private const uint AMOUNT_XOR2 = 3544255921;
    private const uint SPELLCOUNT_XOR1 = 3096770492;
    private const uint SPELLCOUNT_XOR2 = 2610937087;
    private const uint SPELLLEVEL_XOR1 = 842641608;
    private const uint SPELLLEVEL_XOR2 = 1201871419;
    private const uint XOR1 = 2714890842;
    private const uint XOR2 = 2267776551;
    /// <summary>
    /// Replaced as a whole by SetServerStats; ResetServerStats clears only the deals and leaves
    /// this value as it is.
    /// </summary>
    private FuzzedInt m_serverCrowns;
    /// <summary>
    /// Keyed by the killStat of the SpecialDealConfig that matches each entry's one-based position
    /// in the server's deal array; when two configs share a killStat, only the first one is kept.
    /// </summary>
    private Dictionary<TagEnum, FuzzedInt> m_serverDeals;

    private Dictionary<string, object> networkPreferences;

    // base layouts
    private int m_currentBaseLayout;
    private int m_currentWorldWarLayout;

    // ambient effects
    private bool cloudActive;
    private int currentCloudChunk;
    private int cloudChunk;
    private int newCloudChunk;
    private bool birdActive;
    private int currentBirdChunk;
    private int birdChunk;
    private int newBirdChunk;
    private bool skyActive;
    private int currentSkyChunk;
    private int skyChunk;
    private int newSkyChunk;
    private bool sunActive;
    private int currentSunChunk;
    private int sunChunk;
    private int newSunChunk;

    private List<string> m_treasurePassIdsSeen;

    // special deals and popups
    private int m_currentSpecialDealIndex;
    private double m_currentSpecialDealExpireTime;
    private Dictionary<int, double> m_specialDealCooldownTimes;
    private List<AllianceBookmarkData> allianceBookmarks;
    private Dictionary<string, PopupInfo> m_promoInfos;
    private Dictionary<string, PopupInfo> m_saleInfos;
    private string m_lastSeenSpecialDeal;
    private double m_seenSpecialDealLength;
    private string m_lastPurchasedAgeUpDeal;
    private double m_seenAgeUpDealLength;
    private string m_lastSeenTravelingMerchantPopup;
    private Dictionary<string, ConditionalInfo> m_conditionalInfos;
    private List<FuzzedInt> saleIds;

    private Dictionary<TagEnum, int> m_cachedCoalitionLevels;
    private List<TagEnum> m_troopTacticsUsed;

    public double starBonusResetTime;
    private FuzzedInt fuzzedStarProgress;

    // videos
    private long m_lastDailyVideosWatchedResetTime;
    private long m_dailyVideosWatchedResetTime;
    private FuzzedInt m_fuzzedDailyVideosCompleted;
    private FuzzedInt m_fuzzedDailyVideosWatched;
    private double m_retrainVideoResetTime;
    private FuzzedInt m_fuzzedRetrainVideosWatched;
    private double m_speedupVideoResetTime;
    private FuzzedInt m_fuzzedSpeedupVideosWatched;
    private double m_artifactVideoResetTime;
    private FuzzedInt m_fuzzedArtifactVideosWatched;

    public double travelingMerchantLoginResetTime;
    private int travelingMerchantNumLogins;
    private string m_lastTravelingMerchantHashSeen;

    private double m_timedQuestTimestamp;
    private double m_adDailyEventResetTime;
    private bool m_hasSentAdDailyEvent;

    // retraining
    private Dictionary<TagEnum, FuzzedInt> m_retrainArmy;
    private Dictionary<TagEnum, FuzzedInt> m_retrainSpells;
    private Dictionary<TagEnum, FuzzedInt> m_retrainMercenaries;
    private List<TagEnum> m_retrainGenerals;

    private bool m_notification_preference;
    private List<TagEnum> m_notification_settings;

    private object m_commandPostStatsHelper;

    private PlayerID m_id;

    // storages at home
    private int m_maxGoldStorageAtHome;
    private int m_maxFoodStorageAtHome;
    private int m_maxOilStorageAtHome;
    private int m_goldInStoragesAtHome;
    private int m_foodInStoragesAtHome;
    private int m_oilInStoragesAtHome;

    private double m_replayShareTime;
    private double m_challengeRequestTime;
    /// <summary>
    /// One slot per layout: the first GlobalVars.numLayouts entries are base layouts and the world
    /// war layouts follow them, as sized in the constructor.
    /// </summary>
    private double[] m_mapEditTimes;

    private Dictionary<TagEnum, int> m_offensiveCoalitionData;
    private Dictionary<TagEnum, int> m_defensiveCoalitionData;

    private List<TroopModel> m_donatedTroopsAtHome;
    private List<TroopModel> m_donatedWorldWarDefenders;
    private List<SpellBucket> m_donatedWorldWarTroopSpells;

    private List<string> m_challengesAttacked;

    private double lastMessageSeenTime;

    /// <summary>
    /// May be null until the m_currentAllianceLevel property is first read or set; the getter
    /// creates a zero value on demand.
    /// </summary>
    private FuzzedInt m_fuzzedCurrentAllianceLevel;

    private static Action aou;
    private static Action<bool> aov;


    // === constructor
    public ClientModel()
    {    
        // Both nation fields start at DEFAULT, so code that reads them before any real nation is
        // assigned sees DEFAULT instead of an unset value.
        m_desiredNation = TagEnum.DEFAULT;
        m_nation = TagEnum.DEFAULT;

        m_goldLooted = 0;
        m_foodLooted = 0;
        m_oilLooted = 0;
        m_tradeGoodsLooted = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);

        battleConsumptionHistory = new BattleConsumptionHistory();
        // Reset is called right away, so the history starts in its cleared state before any battle
        // is processed.
        battleConsumptionHistory.Reset();

        m_cachedTroopLevels = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
        m_cachedCoalitionLevels = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);

        m_troopTacticsUsed = new List<TagEnum>();

        m_stats = new StatsHelper();
        m_lifetimeQuestStats = new StatsHelper();
        m_ftueStats = new FtueStatsHelper();
        m_lifetimeQuestStatResetPoints = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);

        m_stash = new Dictionary<string, Dictionary<int, int>>();

        m_marbleBags = new Dictionary<TagEnum, MarbleBag>(TagEnumComparer.Instance);

        m_specialDealCooldownTimes = new Dictionary<int,double>();

        attribs = new SimpleAttribs();

        m_spellInventory = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
        m_spellLevels = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
        m_spellsUsed = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);

        m_tollCollectTime = null;

        m_leagueBoatLastSpawnTime = 0;

        m_league = new LeagueObj();

        // Maps a level to the total XP needed to reach it. Level 1 needs 0, and the loop fills
        // levels 2 through MAX_LEVEL-1.
        m_totalXPForLevel = new Dictionary<int, int>();
        m_totalXPForLevel[1] = 0;
        int xpForLevel = 0;
        for (int level = 2; level < MAX_LEVEL; ++level)
        {
            // Example of the running sum: level 2 adds 100*1+5*0=100 (total 100), level 3 adds
            // 200+5 (total 305), and level 4 adds 300+10 (total 615).
            xpForLevel += (XP_DELTA_PER_LEVEL * (level - 1)) + (STACKING_XP_DELTA_PER_LEVEL * (level - 2));
            m_totalXPForLevel[level] = xpForLevel;
        }
        // Crowns start at zero under serverCrownCoefficients. Every later Get on this value must
        // use the same coefficients.
        m_serverCrowns = FuzzedInt.Create(ref serverCrownCoefficients, 0);
        m_serverDeals = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);

        m_currentBaseLayout = 0;
        m_currentWorldWarLayout = 0;
        allianceBookmarks = new List<AllianceBookmarkData>();
        m_promoInfos = new Dictionary<string, PopupInfo>();
        m_saleInfos = new Dictionary<string, PopupInfo>();
        m_conditionalInfos = new Dictionary<string, ConditionalInfo>();
        saleIds = new List<FuzzedInt>();

        // Star progress and daily videos completed are created here under amountCoefficients.
        // Their properties below read and write them with the same set.
        fuzzedStarProgress = FuzzedInt.Create(ref amountCoefficients, 0);

        m_fuzzedDailyVideosCompleted = FuzzedInt.Create(ref amountCoefficients, 0);

        m_retrainArmy = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
        m_retrainSpells = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
        m_retrainMercenaries = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
        m_retrainGenerals = new List<TagEnum>();

        m_commandPostStatsHelper = null;

        // Sized for all base layouts plus all world war layouts, so a world war layout is indexed
        // after the numLayouts base slots.
        m_mapEditTimes = new double[GlobalVars.numLayouts+GlobalVars.numWorldWarLayouts ];

        m_offensiveCoalitionData = new Dictionary<TagEnum, int>();
        m_defensiveCoalitionData = new Dictionary<TagEnum, int>();

        m_notification_preference = false;
        m_notification_settings = new List<TagEnum>();
        
        m_challengeRequestTime = 0;
        // Goes through the m_currentAllianceLevel property setter, which stores a new FuzzedInt
        // under cmCoef.
        m_currentAllianceLevel = 0;

        m_challengesAttacked = new List<string>();

        m_researchedTechs = new HashSet<string>();
        m_skillData = new Dictionary<int, MasterySkillInfo>();
        
        m_treasurePassIdsSeen = new List<string>();

        // Runs only after every collection above has been allocated. The player id is assigned
        // after this call.
        ClientModelReset();

        id = new PlayerID();
    }

    public int starProgress 
    {
        // Every get decodes the FuzzedInt with amountCoefficients, and every set replaces it with
        // a new FuzzedInt. Callers therefore never touch the stored encoded value.
        get { return fuzzedStarProgress.Get(ref amountCoefficients); }
        set { fuzzedStarProgress = FuzzedInt.Create(ref amountCoefficients, value); }
    }
    
    /// <summary>
    /// Like the other video counters below, this wraps a FuzzedInt field under amountCoefficients.
    /// Each assignment creates a new FuzzedInt instead of changing the old one.
    /// </summary>
    private int m_dailyVideosCompleted
    {
        get { return m_fuzzedDailyVideosCompleted.Get(ref amountCoefficients); }
        set { m_fuzzedDailyVideosCompleted = FuzzedInt.Create(ref amountCoefficients, value); }
    }

    private int m_dailyVideosWatched
    {
        get { return m_fuzzedDailyVideosWatched.Get(ref amountCoefficients); }
        set { m_fuzzedDailyVideosWatched = FuzzedInt.Create(ref amountCoefficients, value); }
    }

    private int m_retrainVideosWatched
    {
        get { return m_fuzzedRetrainVideosWatched.Get(ref amountCoefficients); }
        set { m_fuzzedRetrainVideosWatched = FuzzedInt.Create(ref amountCoefficients, value); }
    }

    private int m_speedupVideosWatched
    {
        get { return m_fuzzedSpeedupVideosWatched.Get(ref amountCoefficients); }
        set { m_fuzzedSpeedupVideosWatched = FuzzedInt.Create(ref amountCoefficients, value); }
    }
    
    private int m_artifactVideosWatched
    {
        get { return m_fuzzedArtifactVideosWatched.Get(ref amountCoefficients); }
        set { m_fuzzedArtifactVideosWatched = FuzzedInt.Create(ref amountCoefficients, value); }
    }
    
    public string LastTravelingMerchantHashSeen
    {
        get { return m_lastTravelingMerchantHashSeen; }
        set 
        {
            m_lastTravelingMerchantHashSeen = value;
            // Each assignment saves the player model at once, so avoid setting this in a tight
            // loop.
            Main.GetInstance().SavePlayerModelImmediate();
        }
    }

    public PlayerID id
    {
        get
        {
            return m_id;
        }

        set
        {
            m_id = value;
        }
    }
    /// <summary>
    /// Returns the same value as the id property getter.
    /// </summary>
    public PlayerID GetPlayerID()
    {
        return m_id;
    }

    //Don't Save Alliance. Save clanId and Clan2.GetInstance() will load it back in. (look at CustomMasterResourceMonoBehaviour)
    public Clan2 Alliance
    {
        get
        {
            return m_alliance;
        }
        set
        {
            m_alliance = value;
        }
    }

    // ======================================================================
    // Alliance Level

    // This is the level of your alliance from server
    private int m_currentAllianceLevel
    {
        get
        {
            // Reading before any value has been set creates a zero-valued FuzzedInt, so the getter
            // returns 0 rather than failing on a null or null-state value.
            if ((m_fuzzedCurrentAllianceLevel == null) || m_fuzzedCurrentAllianceLevel.IsNull)
                m_fuzzedCurrentAllianceLevel = FuzzedInt.Create(ref cmCoef, 0);
            return m_fuzzedCurrentAllianceLevel.Get(ref cmCoef);
        }
        set
        {
            m_fuzzedCurrentAllianceLevel = FuzzedInt.Create(ref cmCoef, value);
        }
    }    

    // ======================================================================
    // Research
    public HashSet<string> ResearchedTechs
    {
        get { return m_researchedTechs; }
        set { m_researchedTechs = value; }
    }

    private HashSet<string> m_researchedTechs;

    // ======================================================================
    // Mastery Skills
    public Dictionary<int, MasterySkillInfo> MasterySkillData { get { return m_skillData; } set { m_skillData = value; } }

    private Dictionary<int, MasterySkillInfo> m_skillData;

    /// <summary>
    /// Having an entry in m_skillData counts as researched, whatever its level.
    /// </summary>
    public bool HasResearchedMasterySkill(int id)
    {
        return m_skillData.ContainsKey(id);
    }
    public int GetMasterySkillLevel(int id)
    {
        // A skill with no entry reports level 0, so callers can't tell an unresearched skill from
        // one stored at level 0.
        if (m_skillData.ContainsKey(id))
        {
            return m_skillData[id].level;
        }
        else
        {
            return 0;
        }
    }

    public double GetTotalTimePlayed()
    {
        // If the initial start time has not been set yet, set it now
        if (GetInitialStartTime() == 0)
        {
            SetInitialStartTime(Main.getTime());
        }
        return Main.getTime() - GetInitialStartTime();
    }

    public void SetServerStats(int serverCrowns, int[] serverDeals)
    {
        // The crown count is replaced even when serverDeals is null. In that case the existing
        // deals are kept unchanged.
        m_serverCrowns = FuzzedInt.Create(ref serverCrownCoefficients, serverCrowns);
        if (serverDeals != null)
        {
            m_serverDeals.Clear();
            // Deal configs are looked up from index 1, so serverDeals[0] maps to SpecialDealConfig
            // 1, serverDeals[1] to config 2, and so on.
            int index = 1;
            foreach (int val in serverDeals)
            {
                SpecialDealConfig specialDealConfig = SpecialDealConfig.Get(index);
                // A position with no matching config is skipped, but index still advances, so
                // later values stay aligned with their configs.
                if (specialDealConfig != null)
                {
                    if (!m_serverDeals.ContainsKey(specialDealConfig.killStat))
                    {
                        m_serverDeals.Add(specialDealConfig.killStat, FuzzedInt.Create(ref serverStarterCoefficients, val));
                    }
                    else
                    {
                        // When a killStat repeats, the first value is kept and later ones are only
                        // logged. For example, if configs 2 and 5 share a killStat, the value at
                        // position 5 is ignored.
                        DBG.Log("Duplicate special deal detected: " + Tag.GetStringFromTag(specialDealConfig.killStat), DBG.LogSeverity.WARN);
                    }
                }
                index++;
            }
        }
    }

    public void ResetServerStats()
    {
        // Only the deals are cleared. m_serverCrowns keeps its last value.
        m_serverDeals.Clear();
    }

    public void ProcessBattleConsumptionHistory()
    {
        // Only logs a warning when this isn't the active player's model. Processing still
        // continues on this instance.
        if (Main.GetInstance().pm.cm != this)
        {
            DBG.Log("Trying to process battle consumption history of another player", DBG.LogSeverity.SEVERE);
        }

        // Donated troops are cleared before any loot is counted, whenever the battle used them.
        if (battleConsumptionHistory.donatedTroopsConsumed)
        {
            ClearDonatedTroops2();
        }

        // The looted amounts are copied into FuzzedInts under amountCoefficients. Each bonus below
        // makes a new FuzzedInt through CreateAndAdd.
        FuzzedInt foodLooted = FuzzedInt.Create(ref amountCoefficients, battleConsumptionHistory.foodLooted);
        FuzzedInt goldLooted = FuzzedInt.Create(ref amountCoefficients, battleConsumptionHistory.goldLooted);
        FuzzedInt oilLooted = FuzzedInt.Create(ref amountCoefficients, battleConsumptionHistory.oilLooted);
        Dictionary<string, object> tradeGoodsLooted = battleConsumptionHistory.tradeGoodsLooted;
        BattleMgr bmgr = Main.GetInstance().battleMgr;
        int level = battleConsumptionHistory.defenderAge;
        int stars = battleConsumptionHistory.starRating;

        // The bonus is added only when its flag is set. With EnableDominationBonus on, it also
        // depends on the defender age, this player's model and the star rating.
        if (battleConsumptionHistory.foodBonus)
        {
            if (GlobalVars.EnableDominationBonus)
            {
                foodLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, foodLooted, GlobalVars.victoryFoodBonus(level, pm, stars));
            }
            else
            {
                foodLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, foodLooted, GlobalVars.victoryFoodBonus(level, null, 0));
            }
        }

        if (battleConsumptionHistory.goldBonus)
        {
            if (GlobalVars.EnableDominationBonus)
            {
                goldLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, goldLooted, GlobalVars.victoryGoldBonus(level, pm, stars));
            }
            else
            {
                goldLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, goldLooted, GlobalVars.victoryGoldBonus(level, pm, 0));
            }
        }
        
        if (battleConsumptionHistory.oilBonus)
        {
            if (GlobalVars.EnableDominationBonus)
            {
                oilLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, oilLooted, GlobalVars.victoryOilBonus(level, pm, stars));
            }
            else
            {
                oilLooted = FuzzedInt.CreateAndAdd(ref amountCoefficients, oilLooted, GlobalVars.victoryOilBonus(level, null, 0));
            }
        }

        // When the battle manager has no valid battle data, the analytics keys stay "disconnect"
        // and no per-resource earn or spend events are sent, but the loot is still granted below.
        string winKey = "disconnect";
        string againstKey = "disconnect";
        string pvKey = "disconnect";

        if (bmgr.ValidBattleData())
        {
            winKey = (bmgr.GetVictoryCount() > 0) ? "won" : "lost";
            pvKey = (bmgr.GetBattleState() == Main.GamePlayState.Attack_Multi_Player) ? "pvp" : "pve";			
            
            // In a multiplayer attack the opponent key is the defender's numeric player id.
            // Otherwise it is the battle manager's name.
            againstKey = bmgr.GetBattleState() == Main.GamePlayState.Attack_Multi_Player ? bmgr.GetDefenderModel().GetPlayerID().id.ToString() : bmgr.GetName() ;

            // The earn event reports the amount including any bonus. The matching spend event
            // reports the stored amount that was taken from the defender.
            if (foodLooted.Get(ref amountCoefficients) > 0)
            {
                int new_value = GetTotalStat(TagEnum.FOOD);
                int new_max = GetTotalMaxStat(TagEnum.FOOD);
                Analytics.Platform.EarnEvent(winKey, "battle", againstKey, TagEnum.FOOD, foodLooted.Get(ref amountCoefficients), foodLooted.Get(ref amountCoefficients), 0, 0, 0, pvKey, 0, 0, 1, new_value, new_max);
                
                int starting_value = bmgr.GetStartingFood();
                int cap_amount = bmgr.GetFoodCap();
                Analytics.Platform.SpendEvent("lost", "battle", id.id.ToString(), TagEnum.FOOD, battleConsumptionHistory.storedFoodLooted, "pvp", 0, 1, starting_value, cap_amount, bmgr.GetDefenderModel());
            }

            if (goldLooted.Get(ref amountCoefficients) > 0)
            {
                int new_value = GetTotalStat(TagEnum.GOLD);
                int new_max = GetTotalMaxStat(TagEnum.GOLD);
                Analytics.Platform.EarnEvent(winKey, "battle", againstKey, TagEnum.GOLD, goldLooted.Get(ref amountCoefficients), goldLooted.Get(ref amountCoefficients), 0, 0, 0, pvKey, 0, 0, 1, new_value, new_max);
                
                int starting_value = bmgr.GetStartingGold();
                int cap_amount = bmgr.GetGoldCap();
                Analytics.Platform.SpendEvent("lost", "battle", id.id.ToString(), TagEnum.GOLD, battleConsumptionHistory.storedGoldLooted, "pvp", 0, 1, starting_value, cap_amount, bmgr.GetDefenderModel());
            }

            if (oilLooted.Get(ref amountCoefficients) > 0)
            {
                int new_value = GetTotalStat(TagEnum.OIL);
                int new_max = GetTotalMaxStat(TagEnum.OIL);
                Analytics.Platform.EarnEvent(winKey, "battle", againstKey, TagEnum.OIL, oilLooted.Get(ref amountCoefficients), oilLooted.Get(ref amountCoefficients), 0, 0, 0, pvKey, 0, 0, 1, new_value, new_max);

                int starting_value = bmgr.GetStartingOil();
                int cap_amount = bmgr.GetOilCap();
                Analytics.Platform.SpendEvent("lost", "battle", id.id.ToString(), TagEnum.OIL, battleConsumptionHistory.storedOilLooted, "pvp", 0, 1, starting_value, cap_amount, bmgr.GetDefenderModel());
            }


            // Per-good analytics are sent for every entry in the trade goods dictionary. The loot
            // actually granted is handled later, from GetTradeGoodsLooted.
            if (tradeGoodsLooted != null)
            {
                foreach (string stradeGoodTag in Extensions._foreach<string, object>(tradeGoodsLooted.Keys))
                {
                    TagEnum intTagKey = Tag.GetTagFromString(stradeGoodTag);
                    int newValue = (int)tradeGoodsLooted[stradeGoodTag];

                    int new_value = GetTotalStat(intTagKey);
                    int new_max = GetTotalMaxStat(intTagKey);
                    if (bmgr.GetVictoryCount() > 0)
                    {
                        Analytics.GetEvent<EarnEvent>().BattleWon(againstKey, pvKey, intTagKey, newValue, new_value, new_max);
                    }
                    else
                    {
                        Analytics.GetEvent<EarnEvent>().BattleLost(againstKey, pvKey, intTagKey, newValue, new_value, new_max);
                    }

                    // Trade good spend events always send zero for the starting value and the cap.
                    int cap_amount = 0;
                    int starting_value = 0;
                    Analytics.Platform.SpendEvent("lost", "battle", id.id.ToString(), intTagKey, newValue, "pvp", 0, 1, starting_value, cap_amount, bmgr.GetDefenderModel());
                }
            }
        }

        // The base resources are granted here, after analytics, whether or not the battle data was
        // valid.
        SimAdd(TagEnum.FOOD, foodLooted.Get(ref amountCoefficients));
        SimAdd(TagEnum.GOLD, goldLooted.Get(ref amountCoefficients));
        SimAdd(TagEnum.OIL, oilLooted.Get(ref amountCoefficients));
        // The cost of finding the next match is taken from the resource named by
        // GlobalVars.nextMatchCostKey.
        SimSubtract(GlobalVars.nextMatchCostKey, battleConsumptionHistory.findNextMatchCost);

        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, foodLooted.Get(ref amountCoefficients));
        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, goldLooted.Get(ref amountCoefficients));
        // Oil counts toward the shared food/gold/oil event stat scaled by
        // EVENT_OIL_COLLECT_MULTIPLIER, while food and gold count one to one.
        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, oilLooted.Get(ref amountCoefficients) * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);

        // Trade goods
        foreach (KeyValuePair<TagEnum, int> pair in Extensions._foreach<TagEnum, int>(battleConsumptionHistory.GetTradeGoodsLooted()))
        {
            // Each good is capped against the shared collectibles maximum. For example, holding 90
            // with a cap of 100 and looting 25 grants 10, and holding 100 or more grants nothing.
            int oldAmount = GetTotalStat(pair.Key);

            int maxCollectiblesStorage = GetTotalMaxStat(TagEnum.COLLECTIBLES);
            int amount = pair.Value;
            if (amount + oldAmount > maxCollectiblesStorage)
            {
                amount = maxCollectiblesStorage - oldAmount;
            }

            // Skipping zero or negative amounts means a good already at or above the cap gets no
            // quest stats and no analytics.
            if (amount <= 0)
                continue;

            SimAdd(pair.Key, amount);

            QuestMgr.AddLifetimeStat(TagEnum.trade_good_stolen, amount);
            QuestMgr.AddLifetimeStat(TagEnum.trade_good_collected, amount);
            QuestMgr.AddLifetimeStat(TagEnum.event_trade_good_collected, amount);
            // Diamonds and national collectibles also count toward the diamonds-and-NTGs event
            // stat.
            if (pair.Key == TagEnum.collectible_type3 || Util.IsNationalCollectible(pair.Key))
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_diamonds_and_ntgs, amount);

            // Analytics for trade goods
            Analytics.Platform.EarnEvent(winKey, "battle", againstKey, pair.Key, amount, amount, 0, 0, 0, pvKey, 0, 0, 1, oldAmount, maxCollectiblesStorage);
        }

        // Should not give league rewards in a world war battle
        if (!battleConsumptionHistory.isWorldWar)
        {
            // League Rewards
            foreach (KeyValuePair<TagEnum, int> pair in Extensions._foreach<TagEnum, int>(battleConsumptionHistory.GetLeagueBattleRewards()))
            {
                // League rewards are granted in full. Unlike trade goods, they are not capped
                // here.
                SimAdd(pair.Key, pair.Value);

                if (pair.Key == TagEnum.FOOD || pair.Key == TagEnum.GOLD)
                {
                    QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, pair.Value);
                }
                else if (pair.Key == TagEnum.OIL)
                {
                    // Oil rewards are scaled by the same multiplier as looted oil. Any other
                    // reward key adds nothing to the event stat.
                    QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, pair.Value * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
                }

                // Analytics for leagues

                Analytics.Platform.EarnEvent(winKey, "league_battle_reward", againstKey, pair.Key, pair.Value, pair.Value, 0, 0, 0, pvKey, 0, 0, 1, GetTotalStat(pair.Key), GetTotalMaxStat(pair.Key));
            }

            // update battle uses on toys
            if (battleConsumptionHistory.returningFromBattle)
            {
                // All entities tagged attack_blessing are copied into a list first, and their uses
                // are updated from that copy.
                List<EntityController> attackBlessings = new List<EntityController>();
                
                foreach(EntityController ec in Extensions._foreach<EntityController>(Main.GetInstance().tagQuery.Get(TagEnum.attack_blessing)))
                {
                    attackBlessings.Add(ec);
                }
                
                foreach (EntityController ec in Extensions._foreach<EntityController>(attackBlessings))
                {
                    // An entity's attack uses are updated only when ShouldUpdateBoostUses returns
                    // true for its entity id.
                    if (ShouldUpdateBoostUses(ec.entityId))
                    {
                        ec.UpdateAttackUses();
                    }
                }
            }
        }

        // The reset happens only after everything above has read from battleConsumptionHistory.
        // Moving it earlier would lose the loot and rewards.
        battleConsumptionHistory.Reset();

        // The save is triggered only by base resource loot. A battle that yielded only trade goods
        // or league rewards does not save here.
        if (foodLooted.Get(ref amountCoefficients) > 0 || goldLooted.Get(ref amountCoefficients) > 0 || oilLooted.Get(ref amountCoefficients) > 0)
        {
            Main.GetInstance().SavePlayerState();
        }
    }

    private bool ShouldUpdateBoostUses(TagEnum boost)
    {
        // An air boost counts as used only if an air unit was deployed, and a barracks boost only
        // if a barracks unit was. Any other boost always counts.
        if (Util.IsAirUnitsBoost(boost))
        {
            return battleConsumptionHistory.usedAirUnit;
        }
        else if(Util.IsBarrackUnitsBoost(boost))
        {
            return battleConsumptionHistory.usedBarracksUnit;
        }
        return true;
    }
    
    public bool IsInFTUE()
    {
        // The player counts as in the FTUE until the initial-finished stat is nonzero.
        return GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) == 0;
    }

    public double GetTimeWarpTime()
    {
        return m_stats.Get(TagEnum.time_warp_time);
    }

    public void UpdateTimeWarpTime(double time)
    {
        // The time is truncated to int before Update receives it.
        m_stats.Update(TagEnum.time_warp_time, (int)time);
    }

    public void ResetWarpTime()
    {
        m_stats.Set(TagEnum.time_warp_time, 0);
    }

    public double GetInitialStartTime()
    {
        return m_stats.Get(TagEnum.initial_start_time);
    }

    public void SetInitialStartTime(double time)
    {
        // The time is cast to int before it is stored, so fractional seconds are dropped.
        m_stats.Set(TagEnum.initial_start_time, (int)time);
    }
    
    // The ChatWinController messed with infScroller before the view stuff was
    // set up with infScroller.init because both were being called in the same
    // frame: (Unity: wait a frame)
    public void StartChatUpdates()
    {
        // A clan id of -1 means the player has no alliance, so chat is not started.
        if (GetClanId2() == -1)
            return;
        
        // Any running chat updates are ended first, so restarting doesn't leave two update loops
        // behind.
        EndChatUpdates();

        DBG.Log("Starting chat updates", DBG.LogSeverity.INFO, DBG.Category.Player);
        m_messagesToProcess.Clear();
        m_messagesToProcessForChatWin.Clear();
        m_lastChatMessageTime = Main.getTime();

        // The pending flag is set before InitChat is called. HandleSuccessfulInit is the callback
        // that receives the first batch of messages.
        m_pendingInit = true;
        Main.GetInstance().GetServer().InitChat(pm, HandleSuccessfulInit);

        // The flag is cleared before the update coroutine starts, so the loop begins as if no
        // messages have arrived yet.
        HasGottenMessages = false;
        Main.GetInstance().StartCoroutine(UpdateChatLoop());
    }

    private void HandleSuccessfulInit(List<IMessage> messages)
    {
        // Set last message time to the last message sent
        // this will guarantee a refresh in the next GetMessages call.
        if (messages != null && messages.Count > 0)
        {
            // Replay and challenge messages are filtered out only while their features are off.
            // With both features on, the server list is used as is.
            if (!GlobalVars.shareReplaysEnabled || !GlobalVars.FriendlyBattlesEnabled)
            {
                // The loop walks backward, so removing a message doesn't shift the ones still to
                // be checked.
                for (int i = messages.Count - 1; i >= 0; --i)
                {
                    IMessage message = messages[i];
                    if (!GlobalVars.shareReplaysEnabled && message.GetMessage().type == CoreMessage.Type.REPLAY)
                        messages.Remove(message);
                    if (!GlobalVars.FriendlyBattlesEnabled && message.GetMessage().type == CoreMessage.Type.CHALLENGE_BASE_ENTRY)
                        messages.Remove(message);
                }
            }

            // The last-seen time comes from the newest message left after filtering. If every
            // message was removed, the current time is used instead.
            lastMessageSeenTime = messages.Count > 0 ? messages[messages.Count-1].GetMessage().time : Main.getTime();
            chatMessages = messages;
        }
        else
        {
            lastMessageSeenTime = Main.getTime();
            chatMessages = new List<IMessage>();
        }

        // The chat window is filled only if it is open. The UI and scroller refresh waits on
        // Util.WaitForUI so the view is ready first.
        if (WinMgr.GetInstance().IsChatOpen())
        {
            ChatWinController chatWin = WinMgr.GetInstance().chatWin;
            chatWin.InitMessages(chatMessages);
            Util.WaitForUI(() =>
            {
                chatWin.UpdateUI();
                chatWin.infScroller.Update();
            });
        }
    }
    
    private double m_lastMessageSeenTime;

    private double m_lastMailSeenTime;

    /// <summary>
    /// Of these chat flags, only m_pendingInit is set here, by StartChatUpdates.
    /// </summary>
    private bool m_loadComplete;
    private bool m_chatConnected;
    private bool m_pendingInit;
    private bool m_pendingGetMessages;

    /// <summary>
    /// Set to the current time whenever chat updates start.
    /// </summary>
    private double m_lastChatMessageTime;
    public bool HasGottenMessages;

    private Dictionary<TagEnum, int> m_lifetimeQuestStatResetPoints;

    TagEnum m_desiredNation;
    /// <summary>
    /// This initializer and the constructor both set DEFAULT, so the nation starts as DEFAULT
    /// either way.
    /// </summary>
    TagEnum m_nation = TagEnum.DEFAULT;

    double m_lastTroopRequestTime;
    bool m_spellDataLoaded;
    
    private int m_objectBlobVersion;

    /// <summary>
    /// Allocated in the constructor with TagEnumComparer, like m_cachedCoalitionLevels.
    /// </summary>
    private Dictionary<TagEnum, int> m_cachedTroopLevels;
}
