/*
 * Holds the game's tuning values and switches as public static fields with built-in defaults, plus
 * run-time flags that the game sets as it runs. Load walks a config node and hands each name and
 * value to Set. Set finds the public static field of that name by reflection, converts the text by
 * the field's type in Parse, and assigns it. An unknown name, a constant or an unparsable value
 * leaves the field unchanged. The per-age tables are read through ByAge, which returns a fixed
 * fallback when a table is empty and clamps the age into range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Core.Enums;

/// <summary>
/// Game-wide tuning values, feature switches and shared run-time flags. The tuning values start
/// at the defaults below; Load copies over every value that the config data names (an attribute
/// or a child node named like the field). The run-time flags are set by the game as it runs.
/// </summary>
public static class GlobalVars
{
	public enum TroopRequestErrorType
	{
		None,
		WrongVersion,
		NotEnoughRoom
	}

	// --- world and ages
	public static int NUM_AGES = 9;
	// The world's grid, as World.Init's 60x66 and the flood search's 60 cells a side take it.
	public static int WorldWidth = 60;
	public static int WorldHeight = 66;
	public static bool DoMapExpansion = true;
	public static int BASE_MOVE_COST = 10;
	public static float CAMERA_DEFAULT_ZOOM = 6f;
	public static float TouchPadding = 0.1f;
	public static float TouchCornerRadius = 0.1f;
	public static double DOUBLE_TAP_TIME = 0.3;
	public static double IDLE_TIMEOUT = 300.0;
	public static float IMMUTABLE_CAMERA_DAMPENING_FACTOR = 0.9f;
	public static float MUTABLE_CAMERA_DAMPENING_FACTOR = 0.9f;
	public static int AnimMgrMaxCachedFrames = 256;
	public static int AUDIO_STACKING_THRESHOLD_MS = 100;
	public static bool TrainNavSlide = true;

	// --- troop camps
	public static int TROOP_CAMP_MAX_COLUMNS_PER_ROW = 4;
	public static float TROOP_CAMP_COLUMN_CUSHION = 0.25f;
	public static float TROOP_CAMP_ROW_CUSHION = 0.25f;
	/// <summary>
	/// In config, vectors are written "x,y" or "x,y,z", and a missing z reads as 0.
	/// </summary>
	public static Vector3 TROOP_CAMP_OFFSET = new Vector3(0.5f, 0.5f, 0f);
	public static int OIL_BARRACKS_MAX_COLUMNS_PER_ROW = 4;
	public static float OIL_BARRACKS_COLUMN_CUSHION = 0.25f;
	public static float OIL_BARRACKS_ROW_CUSHION = 0.25f;
	public static Vector3 OIL_BARRACKS_OFFSET = new Vector3(0.5f, 0.5f, 0f);
	public static int AIR_BARRACKS_MAX_COLUMNS_PER_ROW = 3;
	public static float AIR_BARRACKS_COLUMN_CUSHION = 0.5f;
	public static float AIR_BARRACKS_ROW_CUSHION = 0.5f;
	public static Vector3 AIR_BARRACKS_OFFSET = new Vector3(0.5f, 0.5f, 1f);

	// --- positions
	public static Vector3 CrownDockGuitarPickPosition = new Vector3(0f, 2f, 0f);
	public static Vector3 MuseumGuitarPickPosition = new Vector3(0f, 2f, 0f);
	public static Vector3 TravelingMerchantLocation = new Vector3(0f, 2f, 0f);
	public static Vector3 LeagueBoatStartingLoc = new Vector3(-10f, -10f, 0f);
	public static Vector3 LeagueBoatTargetLoc = new Vector3(-4f, -4f, 0f);
	public static Vector3 LeagueBoatEndingLoc = new Vector3(-10f, 2f, 0f);
	public static Vector3 CrownPassBoatTargetLoc = new Vector3(-5f, -3f, 0f);
	public static Vector3 ExpeditionBoatEndingLoc = new Vector3(-12f, 4f, 0f);
	public static Vector3 TurtleShipLoc = new Vector3(-8f, -8f, 0f);

	// --- colours
	public static Color GoodGuyColor = new Color(0.2f, 0.4f, 1f, 1f);
	/// <summary>
	/// In config, colours are written "r,g,b" or "r,g,b,a" as floats from 0 to 1. A missing alpha
	/// becomes 1, so leaving it out gives an opaque colour.
	/// </summary>
	public static Color BadGuyColor = new Color(1f, 0.2f, 0.2f, 1f);
	public static Color NeutralColor = new Color(0.8f, 0.8f, 0.8f, 1f);
	public static Color WorldWarPlayerColor = new Color(0.2f, 1f, 0.2f, 1f);
	public static Color WorldWarGoodGuyColor = new Color(0.2f, 0.4f, 1f, 1f);
	public static Color WorldWarBadGuyColor = new Color(1f, 0.2f, 0.2f, 1f);
	public static Color WorldWarNeutralColor = new Color(0.8f, 0.8f, 0.8f, 1f);

	// --- combat
	public static float ATTACK_RANGE_PADDING = 1.1f;
	public static float RANGE_SCAN_COEFFICIENT = 1.5f;
	public static float MAX_DEBUFF_AMOUNT = -50f;
	public static float MAX_SPEEDUP_SCALE = 4f;
	public static bool FIGHT_SPEEDUP_ENABLED = true;
	/// <summary>
	/// VictoryBonus divides by MAX_VICTORY_STARS and also uses it to cap the stars it counts.
	/// </summary>
	public static int MAX_VICTORY_STARS = 5;
	public static int MAX_STAR_INDEX = 2;
	public static int QUICK_VICTORY_TIME = 60;
	// The share (percent) of a defender's stored and of his produced resources an attacker can loot.
	public static int LOOT_PERCENT_STORAGE = 20;
	public static int LOOT_PERCENT_GENERATOR = 50;
	public static int PLAYER_STARTING_TROPHIES = 0;
	public static bool ENABLE_TARGET_SELECTOR_NULL_CHECK_FAIL = false;
	public static bool ENABLE_VALIDATE_REPLAYS = false;
	public static double MissileLaunchWaitTime = 60.0;
	public static float MissileScanSpeed = 0.5f;
	public static float MissileTargetMinDist = 2f;
	/// <summary>
	/// Loading a list replaces the list object. Any code that kept the earlier list goes on reading
	/// the old contents.
	/// </summary>
	public static List<TagEnum> MissileUntargetables = new List<TagEnum>();
	public static TagEnum COALITION_SUMMON_ARMY_SPELL = TagEnum.NULL;
	public static int MIN_TRAINING_TIME_BONUS_PERCENT = 10;
	public static float SHIPMENT_RANDOMNESS = 10f;
	public static double minDefenderFactoryInitialDelay = 1.0;
	public static float jannisaryBoostMultiplier = 1f;
	public static bool GeneralsRequireTraining = true;
	public static float thirdGeneralCostMultiplier = 1.5f;
	public static int RetrainAge = 1;
	public static int MercArmyBlockSize = 100;
	public static int MAX_COST_DISCOUNT = 50;

	// --- matchmaking and battle results
	public static int matchmakingLowerStep = 1;
	public static int matchmakingUpperStep = 1;
	public static TagEnum nextMatchCostKey = TagEnum.GOLD;
	public static int peaceTreatyCancelBonusMax = 0;
	public static double sendingResultsTimeout = 30.0;
	public static int rubiesMinAgeDelta = -2;
	public static int rubiesMaxAgeDelta = 2;
	/// <summary>
	/// There is one entry per age gap from rubiesMinAgeDelta to rubiesMaxAgeDelta. The default
	/// range -2..2 covers five gaps, matching the five entries.
	/// </summary>
	public static int[] rubiesMultipliers = new int[] { 1, 1, 1, 1, 1 };
	public static int[] rubiesDivisors = new int[] { 4, 3, 2, 2, 2 };
	/// <summary>
	/// These are empty by default, so every victory bonus is 0 until config fills the tables.
	/// </summary>
	public static int[] victoryFoodBonusByAge = new int[0];
	public static int[] victoryGoldBonusByAge = new int[0];
	public static int[] victoryOilBonusByAge = new int[0];
	public static double ReplayDataVersion = 1.0;
	public static bool ReplayDebugWriteLocal = false;
	public static bool fastReplays = false;
	public static bool worldWarReplayBeta = false;

	// --- buildings, events, timers
	public static int[] estateHealthByAge = new int[0];
	public static int[] houseHealthByAge = new int[0];
	public static double EVENT_BONUS_PROCESS_TIME = 3600.0;
	public static double EVENT_GENERAL_COLLECT_PROCESS_TIME = 3600.0;
	public static double EVENT_PRESENTS_COLLECT_PROCESS_TIME = 3600.0;
	public static int EVENT_OIL_COLLECT_MULTIPLIER = 1;
	public static double WONDER_BONUS_PROCESS_TIME = 3600.0;
	public static TagEnum WONDER_REPLACE_COST_TYPE = TagEnum.GOLD;
	/// <summary>
	/// Read by GetWonderReplaceCostAmount and GetWonderReplaceTime, which both give 0 while their
	/// table is empty.
	/// </summary>
	public static int[] wonderReplaceCostByAge = new int[0];
	public static double[] wonderReplaceTimeByAge = new double[0];
	public static double FREE_CANCEL_BUFFER = 10.0;
	public static double ReminderTime = 300.0;
	public static double expeditionRefreshTime = 3600.0;
	public static int maxExpeditionSlots = 3;
	public static double LeagueBoatSpawnTime = 3600.0;
	public static double TravelingMerchantLoginReset = 3600.0;
	public static int harvest_icon_min_cap_threshold = 1;
	public static float harvest_icon_storage_threshold = 0.5f;
	public static double harvest_icon_time_threshold = 3600.0;
	public static bool TimeCitizenConfigEnabled = false;
	public static int NATION_CHANGE_AGE = 2;
	public static TagEnum NATION_CHANGE_COST_TYPE = TagEnum.GEMS;
	/// <summary>
	/// Indexed by the change count, and counts past the end reuse the last entry.
	/// </summary>
	public static int[] nationChangeCosts = new int[] { 0 };
	/// <summary>
	/// Read through GeneralCooldownCostDivisor, which never returns less than 1.
	/// </summary>
	public static int generalCooldownCostDivisor = 1;
	public static int troopQueueOverflowAmount = 0;
	public static int defenderBlessingTankReduction = 0;
	public static int MaxArtifactLevel = 10;
	public static int CurrencyOverflowLimit = 999999;
	public static float MysteryBoxRarityThreshold = 10f;
	public static int MuseumVisualQualityPivotsNormalLow = 33;
	public static int MuseumVisualQualityPivotsNormalHigh = 66;
	public static int MuseumVisualQualityPivotsWarLow = 33;
	public static int MuseumVisualQualityPivotsWarHigh = 66;
	public static bool UseArtifactShaders = false;
	public static double MultipopViewLengthSec = 2.0;
	/// <summary>
	/// Parse has no branch for dictionaries. A config value for this field, FontReplacements or
	/// OffScreenNotifSwitches is logged as bad and ignored, so they keep their defaults.
	/// </summary>
	public static Dictionary<string, TagEnum> crownSalePackages = new Dictionary<string, TagEnum>();
	/// <summary>
	/// The entity kinds that may show an off-screen marker (the ones that register for it).
	/// </summary>
	public static Dictionary<TagEnum, bool> OffScreenNotifSwitches = new Dictionary<TagEnum, bool>
	{
		{ TagEnum.crown_dock, true },
		{ TagEnum.museum, true },
		{ TagEnum.traveling_merchant, true }
	};

	// --- alliances and chat
	public static int CreateAllianceCost = 1000;
	public static int AllianceMemberCap = 50;
	public static int AllianceBookmarkCap = 20;
	public static int SuggestedAllianceMemberCutoff = 45;
	public static int MaxRatingReq = 3000;
	public static int allianceCrestID = 0;
	public static int alliance_xp_war_win_bonus = 0;
	public static int alliance_xp_war_40pct_stars_bonus = 0;
	public static int alliance_xp_war_60pct_stars_bonus = 0;
	public static int[] allianceXPWarBaseDefeatedByAge = new int[0];
	public static int MAX_TROOP_DONATIONS = 5;
	public static List<TagEnum> DonatableTroopsWW = new List<TagEnum>();
	public static float CHAT_HEARTBEAT = 10f;
	public static int CHAT_MESSAGE_RETRY = 3;
	public static double OldestChatMessageCheck = 7.0;
	public static int OFFLINE_TIMEOUT = 300;
	public static double DeviceLinkCodeLife = 600.0;

	// --- network
	public static float DEFAULT_SERVER_CONNECT_TIMEOUT_TIME = 15f;
	public static float MINOR_REQUEST_TIMEOUT_TIME = 15f;
	public static int MINOR_REQUEST_RETRIES = 3;
	public static float REQUEST_RETRY_TIME = 5f;
	public static int Network_MinPOSTDataCompressionSize = 1024;
	public static int Network_MaxPOSTDataCompressionSize = 1048576;
	public static double ServerReturnValidationTimeoutMinutes = 10.0;
	public static int LIB_GC_DIVISOR_DEFAULT = 1;
	public static int LIB_GC_DIVISOR_SAVE_MEMORY = 4;
	public static bool SPLUNK_RETRY_LOGS = false;
	public static bool outputServerErrorsToSplunk = false;
	public static bool overrideServerErrorsToSplunk = false;
	public static int BundleDownloadDataPreviewSize = 65536;
	public static int MaxBundleDownloadThreadsSD = 2;
	public static int MaxBundleDownloadThreadsHD = 4;
	/// <summary>
	/// Loads from a comma list, with each name trimmed.
	/// </summary>
	public static List<string> StarterAssetBundles = new List<string>();
	/// <summary>
	/// Strings are taken verbatim, commas included.
	/// </summary>
	public static string ASSET_BUNDLE_INDEX_HASH_IPHONE = "0";
	public static string ASSET_BUNDLE_INDEX_HASH_ANDROID_ETC = "0";
	public static string ASSET_BUNDLE_INDEX_HASH_ANDROID_PVRTC = "0";
	public static string ASSET_BUNDLE_INDEX_HASH_ANDROID_ATC = "0";
	public static string ASSET_BUNDLE_INDEX_HASH_ANDROID_DXT = "0";
	public static string ASSET_BUNDLE_INDEX_HASH_WEBPLAYER = "0";
	public static bool MasterAnalyticsEnable = false;
	public static string DEV_ANALYTICS_URL = "";
	public static string QA_ANALYTICS_URL = "";
	public static string LIVE_ANALYTICS_URL = "";

	// --- texts and addresses
	public static string Gamename = "";
	public static string CSEmail = "";
	public static string FeedbackEmail = "";
	public static string HelpShift_Notification_Help_iOS = "";
	public static string HelpShift_Notification_Help_ANDROID = "";
	public static string jpCommercialTransactionURL = "";
	public static string jpSettlementFundsURL = "";
	public static string krRefundURL = "";
	public static Dictionary<string, string> FontReplacements = new Dictionary<string, string>();
	public static bool UnlockLanguages = true;
	public static bool UnlockAsianLanguages = true;

	// --- feature switches
	public static bool AdvisorEnabled = true;
	/// <summary>
	/// Switches turn on only for "1" or "true" in any case. Any other text, "0" included, turns
	/// them off.
	/// </summary>
	public static bool AgeUpDealEnabled = false;
	public static bool BundlePromptEventAos = false;
	public static bool CTW_EVENTS_ENABLED = false;
	public static bool CTW_EVENT_ACTIVE = false;
	public static bool CoalitionDynamicPricingEnabled = false;
	public static bool Enable2XEvent = false;
	public static bool EnableAllianceCurrency = false;
	public static bool EnableAllianceGifting = false;
	public static bool EnableArtifactReroll = false;
	public static bool EnableDominationBonus = false;
	public static bool EnableMuseumWarWing = false;
	public static bool EnablePurchasedResourceDisplay = false;
	public static bool EnableVideoRewardsDaily = false;
	public static bool EnableVideoRewardsMerchant = false;
	public static bool EnableVideoRewardsMuseum = false;
	public static bool EnableVideoRewardsSpeedUp = false;
	public static bool EventSystemEnabled = false;
	public static string EventSystemHash = "0";
	public static string EventDetailHash = "0";
	public static bool FriendlyBattlesEnabled = true;
	public static bool InstantToSpeedUpOverride = false;
	public static bool IronsourceAsia = false;
	public static bool NotificationFilteringEnabled = false;
	public static bool PurchasingV2 = false;
	public static bool ResourcePurchaseActive = true;
	public static bool STOREHOUSE_ENABLED = false;
	public static bool battlePrepScreenForNormalBattleEnabled = false;
	public static bool library_second_slot_enabled = false;
	public static bool shareReplaysEnabled = true;
	public static bool shareWorldWarReplaysEnabled = false;
	public static bool videoAdsEnabled = false;
	public static int videoAdStartAge = 2;
	public static int VideoRewardArtifactWatchAmount = 0;
	public static int VideoRewardSpeedUpWatchAmount = 0;
	public static string VideoRewardSpeedUpItem = "";
	public static bool worldWarChestEnabled = false;
	public static bool worldWarEnabled = false;
	public static bool worldWarLoadingUI = false;
	public static bool jpAgeConfirm = false;
	public static bool matchmakingUnavailable = false;
	public static bool purchasingUnavailable = false;
	public static string TravelingMerchantHash = "0";
	public static bool TravelingMerchantIsActive = false;
	public static int numLayouts = 3;
	public static int numWorldWarLayouts = 1;

	// --- persistence error reports
	public static bool ResourcePersistenceError = false;
	public static bool TroopPersistenceError = false;
	public static bool TrayPersistenceError = false;
	public static bool BlessingAmountPersistenceError = false;
	public static int BlessingAmountPersistenceErrorThreshold = 1000;
	public static bool TechBlessingAmountPersistenceError = false;
	public static int TechBlessingAmountPersistenceErrorThreshold = 1000;
	public static bool TechDamagePersistenceError = false;
	public static int TechDamagePersistenceErrorThreshold = 1000;

	// --- tag lists
	/// <summary>
	/// The first-time-user stats kept as bits (FtueStatsHelper): every STAT_FTUE_ tag, in TagEnum order.
	/// </summary>
	public static List<TagEnum> FtueStats = new List<TagEnum>(Array.FindAll((TagEnum[])Enum.GetValues(typeof(TagEnum)), t => t.ToString().StartsWith("STAT_FTUE_")));
	/// <summary>
	/// These lists stay empty until config supplies a comma-separated tag list for them.
	/// </summary>
	public static List<TagEnum> blessings = new List<TagEnum>();
	public static List<TagEnum> coalitions = new List<TagEnum>();
	public static List<TagEnum> coalitionsWithOffensiveTroopArmies = new List<TagEnum>();
	public static List<TagEnum> tradeGoodTypes = new List<TagEnum>();
	public static List<TagEnum> nationalTradeGoodTypes = new List<TagEnum>();
	public static List<TagEnum> troopTypes = new List<TagEnum>();
	public static List<TagEnum> airTroopTypes = new List<TagEnum>();
	public static List<TagEnum> factoryTroopTypes = new List<TagEnum>();
	public static List<TagEnum> generalTypes = new List<TagEnum>();
	public static List<TagEnum> mercTypes = new List<TagEnum>();
	public static List<TagEnum> defenderTypes = new List<TagEnum>();
	public static List<TagEnum> faunaTypes = new List<TagEnum>();
	public static List<TagEnum> troopActions = new List<TagEnum>();
	public static List<TagEnum> citizenActions = new List<TagEnum>();
	public static List<TagEnum> caravanActions = new List<TagEnum>();
	public static List<TagEnum> merchantActions = new List<TagEnum>();
	public static List<TagEnum> sapperActions = new List<TagEnum>();
	public static List<TagEnum> faunaActions = new List<TagEnum>();

	// --- run-time state shared across the game
	public static bool inputEnabled = true;
	/// <summary>
	/// Set matches any public static field by name, so config can reach these flags too. Otherwise
	/// they start at false and 0.
	/// </summary>
	public static double lastInputTime;
	public static bool inPersistenceError;
	public static bool inFindingNextMatch;
	public static bool noOpponentFound;
	public static bool inMapEditorMode;
	public static bool inStartPlayerAttack;
	public static bool inUnitTestMode;
	public static bool isDoingCombatTest;
	public static bool isInBattleCompletion;
	public static bool isInReplayInitialization;
	public static bool isInReplayPausedState;
	public static bool isInSoftReset;
	public static bool isInWorldInitialization;
	public static bool isLoadingPlayer;
	public static bool isPossiblyAFK;
	public static bool isPossiblyIdle;
	public static bool isPurchasingBuilding;
	public static bool isResetting;
	public static bool isWakingUp;
	public static bool isWorldFinishedPopulating;
	public static bool worldWarMode;
	public static bool useWorldWarLayout;
	public static bool requestingInventoryUpdate;
	public static bool PendingRetrainWin;
	public static int SpeedUpInFlight;
	public static int ManualsInFlight;
	public static int emissaryCounter;
	public static int createdAlliance;
	public static int currentLayout;
	public static int currentWorldWarLayout;

	private static T ByAge<T>(T[] values, int age, T fallback)
	{
		// A null or empty table gives the caller's fallback. Otherwise ages count from 1 and
		// out-of-range ages are clamped: age 0 reads index 0, and age 12 with nine entries reads
		// index 8.
		if (values == null || values.Length == 0)
		{
			return fallback;
		}
		return values[Mathf.Clamp(age - 1, 0, values.Length - 1)];
	}

	public static int EstateHealth(int age)
	{
		return ByAge(estateHealthByAge, age, 100 * age);
	}

	public static int HouseHealth(int age)
	{
		return ByAge(houseHealthByAge, age, 100 * age);
	}

	public static int GetAllianceXPWarBaseDefeated(int age)
	{
		// With no table, the XP equals the age itself.
		return ByAge(allianceXPWarBaseDefeatedByAge, age, age);
	}

	public static int GetWonderReplaceCostAmount(int age)
	{
		return ByAge(wonderReplaceCostByAge, age, 0);
	}

	public static double GetWonderReplaceTime(int age)
	{
		return ByAge(wonderReplaceTimeByAge, age, 0.0);
	}

	public static int GetNationChangeCostAmount(int changeCount)
	{
		// The change count is clamped to the table. With a table of 100, 200 and 400, count 4
		// reads the last entry and costs 400.
		return nationChangeCosts[Mathf.Clamp(changeCount, 0, nationChangeCosts.Length - 1)];
	}

	public static int GeneralCooldownCostDivisor()
	{
		// Floors the divisor at 1, so a config value of 0 or below still returns 1.
		return Math.Max(1, generalCooldownCostDivisor);
	}

	public static int GetTroopQueueOverflowAmount()
	{
		return troopQueueOverflowAmount;
	}

	public static int GetDefenderBlessingTankReduction()
	{
		return defenderBlessingTankReduction;
	}

	public static TagEnum GetCrownSalePackage(string productId)
	{
		TagEnum package;
		// The null test is needed because Dictionary.TryGetValue throws on a null key. An unknown
		// or null id gives TagEnum.NULL.
		if (productId != null && crownSalePackages.TryGetValue(productId, out package))
		{
			return package;
		}
		return TagEnum.NULL;
	}

	/// <summary>
	/// The age gap is first clamped to rubiesMinAgeDelta..rubiesMaxAgeDelta; the tables are indexed
	/// from the smallest gap.
	/// </summary>
	public static int rubiesDeltaMultiplier(int delta)
	{
		// The gap is shifted by rubiesMinAgeDelta and then clamped to the table. With min -2, a
		// gap of -5 reads index 0 (clamped from -3), a gap of 0 reads index 2, and a gap of 4
		// reads index 4 (clamped from 6).
		return rubiesMultipliers[Mathf.Clamp(delta - rubiesMinAgeDelta, 0, rubiesMultipliers.Length - 1)];
	}

	public static int rubiesDeltaDivisor(int delta)
	{
		// With the default divisors, gap 0 gives 2 and gap -2 gives 4. Max keeps the result at
		// least 1 even if config puts a 0 in the table.
		return Math.Max(1, rubiesDivisors[Mathf.Clamp(delta - rubiesMinAgeDelta, 0, rubiesDivisors.Length - 1)]);
	}

	/// <summary>
	/// Bonus resources for a win against a base of the given age. With no player (or stars),
	/// only the age part counts; each victory star adds another third.
	/// </summary>
	public static int victoryFoodBonus(int age, PlayerModel pm, int stars)
	{
		return VictoryBonus(victoryFoodBonusByAge, age, pm, stars);
	}

	public static int victoryGoldBonus(int age, PlayerModel pm, int stars)
	{
		return VictoryBonus(victoryGoldBonusByAge, age, pm, stars);
	}

	public static int victoryOilBonus(int age, PlayerModel pm, int stars)
	{
		return VictoryBonus(victoryOilBonusByAge, age, pm, stars);
	}

	private static int VictoryBonus(int[] byAge, int age, PlayerModel pm, int stars)
	{
		int amount = ByAge(byAge, age, 0);
		// Stars of 0 or below, or a null player, return the table amount unchanged; pm is only
		// tested for null here.
		if (pm == null || stars <= 0)
		{
			return amount;
		}
		// The math is integer. Amount 300 with 2 stars gives 300 + 600 / 5 = 420, and 7 stars are
		// capped at 5 and give 600. Amount 7 with 1 star gives 7 + 7 / 5 = 8.
		return amount + amount * Mathf.Min(stars, MAX_VICTORY_STARS) / MAX_VICTORY_STARS;
	}

	/// <summary>
	/// Copies the values named in a config node: each attribute, and each child node with a
	/// "name" and a "value" attribute, sets the field of that name. Lists and tables are
	/// comma separated; vectors and colours are "x,y,z" and "r,g,b,a".
	/// </summary>
	public static void Load(BXmlNode node)
	{
		// An absent node leaves every field at its current value.
		if (node.IsNull)
		{
			return;
		}
		foreach (BXmlAttribute attribute in node.Attributes)
		{
			// Attributes are applied first and child nodes after, so a child naming the same field
			// overrides the attribute.
			Set(attribute.Name, attribute.Value);
		}
		foreach (BXmlNode child in node.Children)
		{
			BXmlAttribute name = child.FindAttribute("name");
			BXmlAttribute value = child.FindAttribute("value");
			// A child without both attributes is skipped. Only direct children are read, not nodes
			// nested deeper.
			if (name.IsValid && value.IsValid)
			{
				Set(name.Value, value.Value);
			}
		}
	}

	public static bool Set(string name, string value)
	{
		// Only public static fields match, and the lookup is case sensitive, so
		// Set("maxExpeditionSlots", "4") works only with the field name exactly as written.
		FieldInfo field = typeof(GlobalVars).GetField(name, BindingFlags.Public | BindingFlags.Static);
		// Constants are refused because reflection cannot assign them. A null value or an unknown
		// name also returns false, without logging.
		if (field == null || field.IsLiteral || value == null)
		{
			return false;
		}
		try
		{
			// The field is assigned only after Parse returns, so a bad value leaves the old value
			// in place.
			field.SetValue(null, Parse(field.FieldType, value));
			return true;
		}
		catch (Exception e)
		{
			// Parse errors land here, for example "1.5" for an int, a vector with one part, or an
			// unsupported type. They are logged as a warning and Set returns false.
			DBG.Log("GlobalVars: bad value for " + name + ": " + e.Message, DBG.LogSeverity.WARN);
			return false;
		}
	}

	private static object Parse(Type type, string value)
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		// The value is split before its type is known. An empty value gives no parts, so an empty
		// list or table loads as empty rather than as one blank entry.
		string[] parts = value.Length == 0 ? new string[0] : value.Split(',');
		if (type == typeof(string)) return value;
		// Only "1" and "true" in any case are true. Every other text, "yes" included, gives false
		// rather than an error.
		if (type == typeof(bool)) return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
		if (type == typeof(int)) return int.Parse(value, inv);
		// Invariant culture keeps "." as the decimal point whatever the device locale.
		if (type == typeof(float)) return float.Parse(value, inv);
		if (type == typeof(double)) return double.Parse(value, inv);
		// The whole value is trimmed before the tag lookup.
		if (type == typeof(TagEnum)) return Tag.GetTagFromString(value.Trim());
		// A missing z is 0. Fewer than two parts throws, and Set catches it.
		if (type == typeof(Vector3)) return new Vector3(float.Parse(parts[0], inv), float.Parse(parts[1], inv), parts.Length > 2 ? float.Parse(parts[2], inv) : 0f);
		// A missing alpha is 1. Fewer than three parts throws.
		if (type == typeof(Color)) return new Color(float.Parse(parts[0], inv), float.Parse(parts[1], inv), float.Parse(parts[2], inv), parts.Length > 3 ? float.Parse(parts[3], inv) : 1f);
		// int.Parse and double.Parse accept spaces around a number. A bad part throws, so the
		// whole table is left unchanged.
		if (type == typeof(int[])) return Array.ConvertAll(parts, p => int.Parse(p, inv));
		if (type == typeof(double[])) return Array.ConvertAll(parts, p => double.Parse(p, inv));
		if (type == typeof(List<string>)) return new List<string>(Array.ConvertAll(parts, p => p.Trim()));
		// Each part is trimmed before the tag lookup, so "a, b" reads the same as "a,b".
		if (type == typeof(List<TagEnum>)) return new List<TagEnum>(Array.ConvertAll(parts, p => Tag.GetTagFromString(p.Trim())));
		// Any type without a branch above ends here, and Set reports it.
		throw new ArgumentException("unsupported type " + type.Name);
	}
}
