using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Core.Enums;

/// <summary>
/// The start class and hub of the game. It sits on the start object; Awake builds the services,
/// Start runs the start sequence (config, server, player, world, home screen), FixedUpdate runs
/// the simulation and Update the play states (home, visiting, attack, replay).
/// </summary>
public class Main : MonoBehaviour
{
	public enum GamePlayState
	{
		Loading,
		Home,
		Home_Defense,
		Visit,
		Attack_Single_Player,
		Attack_Multi_Player,
		Attack_Friendly_Battle,
		Replay
	}

	/// <summary>
	/// Where the asset bundles are taken from: the hashes in the config, the latest on the server,
	/// or none at all.
	/// </summary>
	public enum AssetSource
	{
		Config,
		Latest,
		Skip
	}

	/// <summary>
	/// Downloads the player must allow before they start.
	/// </summary>
	public enum DownloadGate
	{
		event_loc
	}

	public const int SECONDS_IN_A_DAY = 86400;
	private const double ENTITY_SAVE_DELAY = 2.0;
	private const double PLAYER_SAVE_DELAY = 2.0;

	public static readonly DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static GameConfig gameConfig;
	public static bool godMode;
	public static bool fuzzedMemoryModified;

	private static Main s_instance;
	private static int s_libGCDivisor = 1;
	private static bool s_battleClock;
	private static double s_battleStartTime;
	private static double s_battleElapsed;

	// services
	public PlayerModel pm;
	public Player player;
	public PlayerStatusModel psm;
	public string pid;
	public TagQuery tagQuery;
	public MiscMessageMgr miscMessagesMgr;
	public FlavorTextMgr flavorText;
	public BuildVersion buildVersion;
	public BattleMgr battleMgr;
	public WorldWarMgr worldWarMgr;
	public TroopMgr troopMgr;
	public CitizenManager citizenManager;
	public AoeManager aoeManager;
	public CampaignMgr campaignMgr;
	public AdvisorModel advisorModel;
	public ReplayTester replayTester;
	public CountryMgr countryMgr;
	public IAPPurchaseMgr m_purchaseMgr;
	public SplashManager EventSplashManager;
	public TerminalHelper terminalHelper;
	public GameInputArbitrator GameInput;
	public GameInputArbitrator inputHandler;
	public World m_world;
	public MD5 m_md5;
	public MonoBehaviour initCoroutines;

	// scene objects
	public GameObject uiRoot;
	public GameObject wwCamera;
	public GameObject noTroopsZoneManager;

	// network settings
	public string AssetHashFromServer = string.Empty;
	public BinaryDataFormat BinaryDataFormatPost;
	public BinaryDataFormat BinaryDataFormatResponseRequest;
	public bool LAN = true;

	// start and debug flags
	public bool m_configLoaded;
	public bool initPlayerComplete;
	public bool initializedWorld;
	public bool InCombatTest;
	public bool InstantRetrainPending;
	public bool PostFTUEAssetsRequired;
	public bool hasBeenDebugInterrupted;
	public bool isInDebugInterrupt;
	public bool isWaitingTerminalCommand;

	private ServerNXMREST m_server;
	private GamePlayState m_playState = GamePlayState.Loading;
	private int m_fixedUpdateCount;
	private bool m_simulationRunning;

	private readonly List<EntityController> m_simulation = new List<EntityController>();
	private readonly List<EntityController> m_addQueue = new List<EntityController>();
	private readonly List<EntityController> m_removeQueue = new List<EntityController>();
	private readonly Queue<TroopRequest> m_troopRequests = new Queue<TroopRequest>();
	private readonly Queue<SpellMgr.CastSpellConfig> m_spellCasts = new Queue<SpellMgr.CastSpellConfig>();
	private readonly List<Bounds> m_navGridUpdates = new List<Bounds>();
	private readonly HashSet<EntityController> m_dirtyEntities = new HashSet<EntityController>();

	private double m_entitySaveTime = -1.0;
	private double m_playerSaveTime = -1.0;
	private int m_paidResourceTotal;

	private Replay m_replay;
	private AttackHistoryData m_replayAHD;
	private bool m_replayIsFriendly;
	private HomeAttackSequence m_sequence;
	private float m_cameraDampeningResume = -1f;
	private string m_loadTimeLabel;
	private double m_loadTimeStart;

	#region statics

	public static Main GetInstance()
	{
		return s_instance;
	}

	/// <summary>
	/// Seconds since the epoch on the game clock. During a battle this is the battle's own clock
	/// (start time plus simulated seconds) so that replays give the same times; otherwise it is the
	/// real time moved by the player's time warp.
	/// </summary>
	public static double getTime()
	{
		if (s_battleClock)
		{
			return s_battleStartTime + s_battleElapsed;
		}
		double time = getUnwarpedTime();
		if (s_instance != null && s_instance.pm != null)
		{
			time += s_instance.pm.GetTimeWarpTime();
		}
		return time;
	}

	public static double getUnwarpedTime()
	{
		return (DateTime.UtcNow - epochStart).TotalSeconds;
	}

	public static long GetUnwarpedTimeMilliseconds()
	{
		return (long)(getUnwarpedTime() * 1000.0);
	}

	/// <summary>
	/// The device's own clock in seconds, for idle checks that must not follow the game clock.
	/// </summary>
	public static double GetLocalTime()
	{
		return Time.realtimeSinceStartup;
	}

	public static double GetOriginalBattleStartTime()
	{
		return s_battleClock ? s_battleStartTime : getTime();
	}

	public static double ConvertToUnixEpochMilliSeconds(DateTime date)
	{
		return (date.ToUniversalTime() - epochStart).TotalMilliseconds;
	}

	public static double ConvertToUnixEpochSeconds(DateTime date)
	{
		return (date.ToUniversalTime() - epochStart).TotalSeconds;
	}

	public static void SetLibGCDivisor(int divisor)
	{
		s_libGCDivisor = Math.Max(1, divisor);
	}

	public static void GCForAllLoadScreens()
	{
		GC.Collect();
	}

	public static void GCForFtueBattleLoadScreen()
	{
		if (s_libGCDivisor > 1)
		{
			GC.Collect();
		}
	}

	#endregion

	#region start

	private void Awake()
	{
		s_instance = this;
		initCoroutines = this;
		m_md5 = MD5.Create();
		buildVersion = new BuildVersion();
		tagQuery = new TagQuery();
		miscMessagesMgr = new MiscMessageMgr(MiscMessageMgr.MISC_MESSAGES);
		flavorText = new FlavorTextMgr();
		replayTester = new ReplayTester();
		countryMgr = new CountryMgr();
		terminalHelper = new TerminalHelper();
		m_world = new World();
		m_world.Init(GlobalVars.WorldWidth, GlobalVars.WorldHeight);
		uiRoot = AddChildComponent<WinMgr>("UIRoot").gameObject;
		if (Camera.main == null)
		{
			GameObject mainCamera = new GameObject("Main Camera");
			mainCamera.tag = "MainCamera";
			Camera camera = mainCamera.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;
			mainCamera.AddComponent<CameraShake>();
		}
		wwCamera = AddChildComponent<Camera>("WWCamera").gameObject;
		noTroopsZoneManager = AddChildComponent<NoTroopsZoneManager>("NoTroopsZoneManager").gameObject;
		AddChildComponent<RailsMgr>("RailsMgr");
		AddChildComponent<DeepLinkHandler>("DeepLinkHandler");
		AddChildComponent<InputObserver>("InputObserver");
	}

	private T AddChildComponent<T>(string name) where T : Component
	{
		// The scene's managers, from their prefab; WinMgr sets its own roots and windows in code.
		GameObject child = typeof(T) == typeof(WinMgr) ? new GameObject(name) : (GameObject)Instantiate(Resources.Load<GameObject>(name));
		child.name = name;
		child.transform.parent = transform;
		return child.AddComponent<T>();
	}

	private void Start()
	{
		StartCoroutine(StartSequence());
	}

	/// <summary>
	/// The start: game config, server, the player's model and state, the world and its entities,
	/// then the home screen.
	/// </summary>
	private IEnumerator StartSequence()
	{
		WinMgr.GetInstance().SetLoadingWinActive(true);
		LocMgr.instance.Init();
		if (!LoadGameConfig())
		{
			yield break;
		}
		AssetBundleDownloader.Initialize();
		AssetBundleDownloader.LoadFromCacheOrDownload(delegate { }, delegate(AssetBundleDownloader.Error error, Exception e)
		{
			DBG.Log("Asset bundles failed: " + error + " " + e, DBG.LogSeverity.ERROR, DBG.Category.System);
		});
		yield return null;

		// A restart's saves still queued on the old connection go out (Update sends them) before a new one logs in.
		while (m_server != null && m_server.GetQueueSize() > 0)
		{
			yield return null;
		}
		m_server = new ServerNXMREST();
		m_server.Init(new ServerInitValues());
		PlayerStatusQuery.SetServer(m_server);
		while (!m_server.IsConnected())
		{
			if (m_server.ConnectionFailed())
			{
				ShowConnectionError();
				yield break;
			}
			yield return null;
		}

		bool loggedIn = false;
		bool loginFailed = false;
		GlobalVars.isLoadingPlayer = true;
		LoadPlayer(delegate(bool success)
		{
			loggedIn = success;
			loginFailed = !success;
		});
		while (!loggedIn && !loginFailed)
		{
			yield return null;
		}
		GlobalVars.isLoadingPlayer = false;
		if (loginFailed)
		{
			ShowConnectionError();
			yield break;
		}
		initPlayerComplete = true;

		bool worldBuilt = false;
		GlobalVars.isInWorldInitialization = true;
		BuildHomeWorld(delegate { worldBuilt = true; });
		while (!worldBuilt)
		{
			yield return null;
		}
		GlobalVars.isInWorldInitialization = false;
		initializedWorld = true;

		OpenHomeScreen();
	}

	private bool LoadGameConfig()
	{
		// The server's supply drop event stays while the files are read again (the log-in brings it anew).
		SupplyDropEventConfig supplyDropEvent = gameConfig != null ? gameConfig.supplyDropEventConfig : null;
		try
		{
			gameConfig = GameConfig.Load(GameConfig.DefaultFolder);
			gameConfig.supplyDropEventConfig = supplyDropEvent;
		}
		catch (Exception e)
		{
			DBG.Log("Game config failed to load: " + e, DBG.LogSeverity.SEVERE, DBG.Category.System);
			gameConfig = null;
		}
		m_configLoaded = gameConfig != null;
		if (!m_configLoaded)
		{
			return false;
		}
		miscMessagesMgr.Load();
		// Purchasing starts once: a restart keeps the manager, whose billing events stay hooked.
		if (m_purchaseMgr == null)
		{
			m_purchaseMgr = new IAPPurchaseMgr();
			m_purchaseMgr.Init(delegate { }, delegate { });
			m_purchaseMgr.GetAllItemsFromStore();
		}
		EventSplashManager = new SplashManager(IOUtil.PersistentDataPath + "splash");
		return true;
	}

	/// <summary>
	/// Logs the player in (id 0 makes a new player), then reads the model from the reply's "model",
	/// the status (rating), the crown passes on sale and the player's services.
	/// </summary>
	private void LoadPlayer(Action<bool> onComplete)
	{
		pm = new PlayerModel();
		m_server.LoginPlayer(PlayerPrefs.GetInt("player_id", 0), delegate(ServerTransportData data)
		{
			if (data == null || !data.Success)
			{
				onComplete(false);
				return;
			}
			Dictionary<string, object> reply = m_server.DeserializeStringData(data.StringData);
			object value;
			if (reply != null && reply.TryGetValue("data", out value) && value != null)
			{
				pm.LoadData(value);
			}
			// The supply drop event running on the server comes with the log-in.
			if (reply != null && reply.TryGetValue("supplyDropEvent", out value) && value is Dictionary<string, object>)
			{
				gameConfig.supplyDropEventConfig = SupplyDropEventConfig.GetByServer((Dictionary<string, object>)value);
			}
			if (reply != null && reply.TryGetValue("userId", out value) && value != null && pm.id.id <= 0)
			{
				pm.id.id = Convert.ToInt32(value);
			}
			pid = pm.id.id.ToString();
			PlayerPrefs.SetInt("player_id", pm.id.id);
			PlayerPrefs.SetString("age", pm.GetAge().ToString());
			// A new player's clock starts now; a player who comes back keeps his start and his time warp.
			if (pm.GetInitialStartTime() == 0)
			{
				pm.InitStartTime();
			}
			player = new Player(pm);
			m_server.GetServerModelData(pm.id, delegate(Dictionary<string, object> serverModel)
			{
				pm.sm.LoadData(serverModel);
				// The artifacts on display give their bonuses again (MuseumData.LoadData leaves that to this call).
				pm.sm.LoadNonPersistentMuseumBonuses(false);
			});
			m_server.GetTreasurePassInfo(null, null);
			m_server.GetPlayerStatusData(pm.id, delegate(PlayerStatusModel status)
			{
				if (status == null)
				{
					// A new player has no status yet: a fresh one is made and kept on the server.
					PlayerStatusQuery.Reset(pm.id, delegate(PlayerStatusModel fresh) { status = fresh; });
				}
				psm = status;
				CreatePlayerServices();
				onComplete(true);
			});
		});
	}

	private void CreatePlayerServices()
	{
		GameInput = new GameInputArbitrator();
		GameInput.Init();
		inputHandler = GameInput;
		aoeManager = new AoeManager();
		troopMgr = new TroopMgr();
		troopMgr.Init();
		SpellMgr.instance = new SpellMgr();
		SpellMgr.instance.Init();
		citizenManager = new CitizenManager();
		battleMgr = new BattleMgr();
		worldWarMgr = new WorldWarMgr();
		campaignMgr = new CampaignMgr();
		if (pm.cm.campaignData != null)
		{
			campaignMgr.LoadObject(pm.cm.campaignData);
		}
		advisorModel = new AdvisorModel();
		AchievementMgr.instance = new AchievementMgr();
		AchievementMgr.instance.Init(gameConfig.achievements);
		QuestMgr.instance = new QuestMgr();
		QuestMgr.instance.Init(gameConfig.quests);
		AchievementMgr.instance.LoadObject(pm.cm.achievementsData);
		worldWarMgr.ServerLoadData(null);
	}

	/// <summary>
	/// Sets the world grid up and puts the player's entities from persistence into it.
	/// </summary>
	private void BuildHomeWorld(Action onComplete)
	{
		ClearSimulation();
		m_world.Init(GlobalVars.WorldWidth, GlobalVars.WorldHeight);
		FloodSearchManager.SetWorld(m_world);
		m_server.GetPlayerGameObjectsFromPersistence(pm.id, pm, delegate(List<EntityController> entities)
		{
			// The entities come into the peaceful home (those shown only there show themselves).
			SetPlayState(GamePlayState.Home);
			int nextUniqueId = 0;
			foreach (EntityController ec in entities)
			{
				AddToSimulation(ec);
				nextUniqueId = Math.Max(nextUniqueId, ec.uniqueId + 1);
			}
			// New entities take their ids from the player's counter: it starts above the loaded ones.
			pm.SimAdd(TagEnum.unique_id_counter, Math.Max(0, nextUniqueId - pm.GetTotalStat(TagEnum.unique_id_counter)));
			ProcessSimulationQueues();
			// A camp's stored troops stand in it again.
			foreach (EntityController camp in entities)
			{
				foreach (TagEnum type in camp.GetTroopsByTagEnum())
				{
					for (int i = 0; i < camp.GetTroopCount(type); i++)
					{
						camp.AddTroopToCamp(Util.AddTroopToSimulation(camp, type, TroopCampHelper.MethodToFormation.SNAP, false));
					}
				}
			}
			foreach (EntityController ec in entities)
			{
				ec.OnNewWorldWakeUp();
			}
			pm.LoadNonPersistentNationBonuses();
			GlobalVars.isWorldFinishedPopulating = true;
			onComplete();
		});
	}

	private void OpenHomeScreen()
	{
		SetPlayState(GamePlayState.Home);
		m_simulationRunning = true;
		WinMgr.GetInstance().SetLoadingWinActive(false);
		WinMgr.GetInstance().ShowHomeScreen();
		// The tutorial: a saved rail resumes; a player still in the first-time flow without one starts its first rail.
		RailsMgr.Instance.LoadObject();
		if (pm.IsInFTUE() && RailsMgr.Instance.RailId == null)
		{
			RailsMgr.Instance.Go("ftue1");
		}
		pm.StartChatUpdates();
		StopTrackingLoadTime();
	}

	private void ShowConnectionError()
	{
		WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("error_connection_title"),
			miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + miscMessagesMgr.GetWithLoc("settings_win_player_id") + pid,
			(Action)SoftReset, miscMessagesMgr.GetWithLoc("action_try_again"));
	}

	public void OnLocLoadFailed(Exception e)
	{
		DBG.Log("Localisation failed to load: " + e.Message, DBG.LogSeverity.ERROR, DBG.Category.Localization);
		LocMgr.instance.ChangeLanguage(0);
	}

	public void ShowServerMaintenanceScreen(string message)
	{
		m_simulationRunning = false;
		WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("server_maintenance_title"), message, (Action)SoftReset,
			miscMessagesMgr.GetWithLoc("action_try_again"));
	}

	/// <summary>
	/// Drops the world and the player and runs the start sequence again.
	/// </summary>
	public void SoftReset()
	{
		GlobalVars.isResetting = true;
		GlobalVars.isInSoftReset = true;
		StopAllCoroutines();
		FlushPersistenceQueues();
		if (pm != null)
		{
			pm.StopChatUpdates();
		}
		ClearSimulation();
		EndBattleClock();
		m_replay = null;
		m_replayAHD = null;
		m_sequence = null;
		initPlayerComplete = false;
		initializedWorld = false;
		GlobalVars.isWorldFinishedPopulating = false;
		SetPlayState(GamePlayState.Loading);
		if (m_server != null)
		{
			m_server.Close();
		}
		GlobalVars.isResetting = false;
		StartCoroutine(StartSequence());
	}

	public string GetDataVersion(bool withBuild = true)
	{
		return withBuild ? buildVersion.GetVersionString() + "/" + BuildVersion.DataVersion : BuildVersion.DataVersion;
	}

	public void ChangePermission(DownloadGate gate, bool allowed)
	{
		PlayerPrefs.SetInt("download_gate_" + gate, allowed ? 1 : 0);
	}

	public void StartTrackingLoadTime(string label, bool pvp, bool nextMatch = false)
	{
		m_loadTimeLabel = label + (pvp ? "_pvp" : "_pve") + (nextMatch ? "_next" : string.Empty);
		m_loadTimeStart = GetLocalTime();
	}

	private void StopTrackingLoadTime()
	{
		if (m_loadTimeLabel != null)
		{
			DBG.Log("load time " + m_loadTimeLabel + ": " + (GetLocalTime() - m_loadTimeStart).ToString("0.00") + "s", DBG.LogSeverity.INFO, DBG.Category.System);
			m_loadTimeLabel = null;
		}
	}

	#endregion

	#region play state

	public GamePlayState GetCurrentPlayState()
	{
		return m_playState;
	}

	private void SetPlayState(GamePlayState state)
	{
		m_playState = state;
		GlobalVars.worldWarMode = state != GamePlayState.Home && state != GamePlayState.Loading && battleMgr != null && battleMgr.IsWorldWar();
	}

	public bool IsAtPeacefulHome()
	{
		return m_playState == GamePlayState.Home;
	}

	public bool IsVisiting()
	{
		return m_playState == GamePlayState.Visit;
	}

	public bool IsInReplay()
	{
		return m_playState == GamePlayState.Replay;
	}

	public bool IsInAttackState()
	{
		return m_playState == GamePlayState.Attack_Single_Player || m_playState == GamePlayState.Attack_Multi_Player
			|| m_playState == GamePlayState.Attack_Friendly_Battle;
	}

	public bool IsInSinglePlayerAttack()
	{
		return m_playState == GamePlayState.Attack_Single_Player;
	}

	public bool IsInMultiplayerPlayerAttack()
	{
		return m_playState == GamePlayState.Attack_Multi_Player || m_playState == GamePlayState.Attack_Friendly_Battle;
	}

	/// <summary>
	/// An attack on another player that counts: not a friendly battle.
	/// </summary>
	public bool IsInRealMultiplayerPlayerAttack()
	{
		return m_playState == GamePlayState.Attack_Multi_Player;
	}

	public bool IsAttackingRealPerson()
	{
		return IsInRealMultiplayerPlayerAttack();
	}

	public bool IsInFriendlyBattle()
	{
		return m_playState == GamePlayState.Attack_Friendly_Battle;
	}

	public bool IsInFriendlyChallengeReplay()
	{
		return IsInReplay() && m_replayIsFriendly;
	}

	/// <summary>
	/// Coalitions fight for the attacker in attacks on other players and in their replays.
	/// </summary>
	public bool ShouldApplyCoalitions()
	{
		return IsInMultiplayerPlayerAttack() || (IsInReplay() && !m_replayIsFriendly);
	}

	/// <summary>
	/// In a counted attack the attacker's spending and loot are saved as the battle goes.
	/// </summary>
	public bool ShouldSaveInBattle()
	{
		return IsInRealMultiplayerPlayerAttack() && !InCombatTest;
	}

	public bool ShouldBattleLogData()
	{
		return GlobalVars.ENABLE_VALIDATE_REPLAYS && IsInAttackState();
	}

	public bool ShouldReplayLogData()
	{
		return GlobalVars.ENABLE_VALIDATE_REPLAYS && IsInReplay();
	}

	public bool IsSimulationRunning()
	{
		return m_simulationRunning;
	}

	public int GetFixedUpdateCount()
	{
		return m_fixedUpdateCount;
	}

	#endregion

	#region battles

	private void BeginBattle(GamePlayState state)
	{
		GlobalVars.inStartPlayerAttack = true;
		SavePlayerModelImmediate();
		// Away from home the player's resources are what his storages held now, plus the loot.
		pm.GatherHomeResourcesForBattle();
		ClearSimulation();
		m_world.Init(GlobalVars.WorldWidth, GlobalVars.WorldHeight);
		s_battleStartTime = getTime();
		s_battleElapsed = 0.0;
		s_battleClock = true;
		m_fixedUpdateCount = 0;
		SetPlayState(state);
		GlobalVars.isInBattleCompletion = false;
		GlobalVars.inStartPlayerAttack = false;
	}

	private void EndBattleClock()
	{
		s_battleClock = false;
		s_battleElapsed = 0.0;
	}

	public void StartPlayerAttack(PlayerID target, int[] ratingDelta, PlayerStatusModel targetStatus, bool isRevenge, int lossRatingDelta)
	{
		m_simulationRunning = false;
		PlayerModel defender = new PlayerModel();
		defender.id = target;
		m_server.GetPlayerGameObjectsFromPersistence(target, defender, delegate(List<EntityController> entities)
		{
			BeginBattle(GamePlayState.Attack_Multi_Player);
			battleMgr.StartPlayerAttack(pm, defender, targetStatus, ratingDelta, lossRatingDelta, isRevenge);
			InsertBattleEntities(entities);
			WinMgr.GetInstance().ShowBattleWin();
		});
	}

	public void StartFriendlyBattle(PlayerID target, int baseLayout, bool isWorldWar, ChallengeMessage challenge)
	{
		m_simulationRunning = false;
		PlayerModel defender = new PlayerModel();
		defender.id = target;
		m_server.GetPlayerGameObjectsFromPersistence(target, defender, delegate(List<EntityController> entities)
		{
			BeginBattle(GamePlayState.Attack_Friendly_Battle);
			battleMgr.StartFriendlyBattle(pm, defender, baseLayout, isWorldWar, challenge);
			InsertBattleEntities(entities);
			WinMgr.GetInstance().ShowBattleWin();
		});
	}

	public void StartPredefinedSingleplayMapAttack_PredefinedTroops(string mapFile, bool isCombatTest, string ftue)
	{
		m_simulationRunning = false;
		InCombatTest = isCombatTest;
		PlayerModel defender = new PlayerModel();
		BeginBattle(GamePlayState.Attack_Single_Player);
		battleMgr.StartSinglePlayerAttack(pm, defender, mapFile, ftue);
		InsertBattleEntities(LoadJustWorldByFile(defender, mapFile));
		WinMgr.GetInstance().ShowBattleWin();
	}

	public void StartPlayerVisit(PlayerID target, bool fromBattle)
	{
		if (target == null)
		{
			return;
		}
		m_simulationRunning = false;
		PlayerModel visited = new PlayerModel();
		visited.id = target;
		m_server.GetPlayerGameObjectsFromPersistence(target, visited, delegate(List<EntityController> entities)
		{
			if (!fromBattle)
			{
				SavePlayerModelImmediate();
			}
			ClearSimulation();
			m_world.Init(GlobalVars.WorldWidth, GlobalVars.WorldHeight);
			EndBattleClock();
			SetPlayState(GamePlayState.Visit);
			battleMgr.StartVisit(pm, visited);
			InsertBattleEntities(entities);
			WinMgr.GetInstance().ShowBattleWin();
		});
	}

	/// <summary>
	/// Plays a recorded battle back: the defender's base is rebuilt from the replay and the
	/// recorded commands run at their frames.
	/// </summary>
	public void StartReplay(Replay replay, AttackHistoryData ahd, Action onLoaded, bool isWorldWar, bool isFriendlyBattle)
	{
		if (replay == null)
		{
			return;
		}
		GlobalVars.isInReplayInitialization = true;
		m_simulationRunning = false;
		m_server.GetReplayDataBlob(replay, delegate(ReplayData data)
		{
			m_replay = replay;
			m_replayAHD = ahd;
			m_replayIsFriendly = isFriendlyBattle;
			PlayerModel attacker = new PlayerModel();
			PlayerModel defender = new PlayerModel();
			BeginBattle(GamePlayState.Replay);
			battleMgr.StartReplay(replay, data, attacker, defender, isWorldWar);
			InsertBattleEntities(battleMgr.CreateReplayEntities(defender));
			GlobalVars.isInReplayInitialization = false;
			WinMgr.GetInstance().ShowReplayHud();
			if (onLoaded != null)
			{
				onLoaded();
			}
		});
	}

	public Replay GetReplay()
	{
		// While a battle is recorded, its own replay (read by EndBattleCommand as it is saved).
		return m_replay != null ? m_replay : battleMgr.GetReplay();
	}

	public long GetCurrentReplayId()
	{
		return m_replayAHD != null ? m_replayAHD.replayId : 0L;
	}

	public void TryShareReplay(AttackHistoryData ahd)
	{
		if (ahd == null || !GlobalVars.shareReplaysEnabled || !pm.IsInAlliance())
		{
			return;
		}
		pm.SendOutReplayMessage(miscMessagesMgr.GetWithLoc("chat_replay_shared"), ahd, GlobalVars.ReplayDataVersion.ToString());
	}

	private void InsertBattleEntities(List<EntityController> entities)
	{
		foreach (EntityController ec in entities)
		{
			AddToSimulation(ec);
		}
		ProcessSimulationQueues();
		m_simulationRunning = true;
	}

	/// <summary>
	/// Builds a base from a map file of the config data (maps/NAME.json: {"entities": [...]}, each
	/// entity in the persistence form with its "entityId") for the given owner, and puts it in the
	/// simulation.
	/// </summary>
	public List<EntityController> LoadJustWorldByFile(PlayerModel owner, string mapFile)
	{
		List<EntityController> entities = new List<EntityController>();
		string path = System.IO.Path.Combine(GameConfig.DefaultFolder, "maps", mapFile + ".json");
		IEnumerable map;
		try
		{
			using (System.IO.StreamReader reader = new System.IO.StreamReader(IOUtil.OpenRead(path)))
			{
				Dictionary<string, object> root = Util.JsonDeserialize<Dictionary<string, object>>(reader.ReadToEnd());
				map = (IEnumerable)root["entities"];
			}
		}
		catch (Exception e)
		{
			DBG.Log("No map " + mapFile + ": " + e.Message, DBG.LogSeverity.ERROR, DBG.Category.System);
			return entities;
		}
		foreach (object item in map)
		{
			Dictionary<string, object> entity = item as Dictionary<string, object>;
			if (entity == null || !entity.ContainsKey("entityId"))
			{
				continue;
			}
			EntityController ec = GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString(entity["entityId"] as string), owner ?? pm, entity);
			if (ec != null)
			{
				entities.Add(ec);
				AddToSimulation(ec);
			}
		}
		ProcessSimulationQueues();
		return entities;
	}

	/// <summary>
	/// Leaves a battle, visit or replay and puts the player's home back.
	/// </summary>
	public void GoHomeFromBattle(Action onComplete = null)
	{
		m_simulationRunning = false;
		if (battleMgr != null && !IsAtPeacefulHome())
		{
			battleMgr.EndBattle();
		}
		EndBattleClock();
		m_replay = null;
		m_replayAHD = null;
		m_replayIsFriendly = false;
		InCombatTest = false;
		m_troopRequests.Clear();
		m_spellCasts.Clear();
		BuildHomeWorld(delegate
		{
			OpenHomeScreen();
			// The loot of the battle goes into the home's storages.
			pm.ProcessBattleConsumptionHistory();
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void StartSequence(HomeAttackSequence sequence)
	{
		m_sequence = sequence;
		m_sequence.Start();
	}

	#endregion

	#region simulation

	/// <summary>
	/// Queued; the entity joins the simulation at the start of the next fixed step.
	/// </summary>
	public void AddToSimulation(EntityController ec)
	{
		if (ec == null || m_addQueue.Contains(ec) || m_simulation.Contains(ec))
		{
			return;
		}
		m_removeQueue.Remove(ec);
		m_addQueue.Add(ec);
	}

	public void RemoveFromSimulation(EntityController ec)
	{
		if (ec == null)
		{
			return;
		}
		if (m_addQueue.Remove(ec))
		{
			return;
		}
		if (m_simulation.Contains(ec) && !m_removeQueue.Contains(ec))
		{
			m_removeQueue.Add(ec);
		}
	}

	public bool IsInAddToSimulationQueue(TagEnum tag)
	{
		foreach (EntityController ec in m_addQueue)
		{
			if (ec.entityId == tag || ec.HasTag(tag))
			{
				return true;
			}
		}
		return false;
	}

	public List<EntityController> GetObjectsInSimulation()
	{
		return m_simulation;
	}

	private void ProcessSimulationQueues()
	{
		if (m_removeQueue.Count > 0)
		{
			EntityController[] leaving = m_removeQueue.ToArray();
			m_removeQueue.Clear();
			foreach (EntityController ec in leaving)
			{
				m_simulation.Remove(ec);
				ec.OnRemovedFromSimulation();
			}
		}
		if (m_addQueue.Count > 0)
		{
			EntityController[] joining = m_addQueue.ToArray();
			m_addQueue.Clear();
			foreach (EntityController ec in joining)
			{
				m_simulation.Add(ec);
				ec.gameObject.SetActive(true);
				ec.GetTagComponent().OnAddedToSimulation();
				ec.OnAddedToSimulation();
			}
		}
	}

	private void ClearSimulation()
	{
		m_addQueue.Clear();
		foreach (EntityController ec in m_simulation.ToArray())
		{
			ec.OnRemovedFromSimulation();
			GameObjectFactory.DismissObject(ec);
		}
		m_simulation.Clear();
		m_removeQueue.Clear();
		m_dirtyEntities.Clear();
		tagQuery.Clear();
		m_world.Reset();
		FloodSearchManager.Reset();
	}

	public void DeleteGameObject(EntityController ec)
	{
		m_addQueue.Remove(ec);
		m_removeQueue.Remove(ec);
		if (m_simulation.Remove(ec))
		{
			ec.OnRemovedFromSimulation();
		}
		m_dirtyEntities.Remove(ec);
		if (IsAtPeacefulHome() && ec.pm == pm)
		{
			m_server.DeleteGameObject(ec, null);
		}
		GameObjectFactory.DismissObject(ec);
	}

	public void QueueTroopRequest(TroopRequest request)
	{
		m_troopRequests.Enqueue(request);
	}

	public void QueueSpellCast(TagEnum spell, Vector3 location)
	{
		SpellMgr.CastSpellConfig config = new SpellMgr.CastSpellConfig();
		config.spellToCast = spell;
		config.posX = location.x;
		config.posY = location.y;
		m_spellCasts.Enqueue(config);
	}

	public void InternalCastQueuedSpellNow(SpellMgr.CastSpellConfig config)
	{
		SpellMgr.instance.CastSpell(config.spellToCast, new Vector3(config.posX, config.posY, 0f), null);
	}

	public void CastMissileSpell()
	{
		List<Vector3> locations = SpellMgr.instance.GetMissileCastLocations();
		for (int i = 0; i < locations.Count; i++)
		{
			SpellMgr.instance.CastMissileSpell(i);
		}
	}

	/// <summary>
	/// Creates the troop of a model at a spot, for its player, and starts it in the battle.
	/// </summary>
	public EntityController DeployTroopByModel(TroopModel model, Vector3 position, PlayerModel owner)
	{
		EntityController ec = GameObjectFactory.CreateEntityByConfig(model.troopType, owner ?? pm, true);
		ec.SetLevel(model.level);
		ec.SetAttackMode(true);
		ec.ForcePosition(position);
		AddToSimulation(ec);
		return ec;
	}

	/// <summary>
	/// The player's queued drops run at the start of a fixed step, each recorded for the replay.
	/// </summary>
	private void ProcessBattleInput()
	{
		while (m_troopRequests.Count > 0)
		{
			TroopRequest request = m_troopRequests.Dequeue();
			TroopRequestReplayCommand command = new TroopRequestReplayCommand();
			command.troopModel = request.model;
			command.position = request.position;
			command.SetPlayerModel(pm);
			battleMgr.RecordReplayCommand(command);
			command.Execute();
		}
		while (m_spellCasts.Count > 0)
		{
			SpellCastReplayCommand command = new SpellCastReplayCommand(m_spellCasts.Dequeue());
			battleMgr.RecordReplayCommand(command);
			command.Execute();
		}
	}

	public void RequestDelayedNavGridUpdate(Bounds area)
	{
		m_navGridUpdates.Add(area);
	}

	private void FixedUpdate()
	{
		if (!m_simulationRunning)
		{
			return;
		}
		m_fixedUpdateCount++;
		if (s_battleClock)
		{
			s_battleElapsed += Time.fixedDeltaTime;
		}
		ProcessSimulationQueues();
		if (IsInAttackState())
		{
			ProcessBattleInput();
		}
		if (!IsAtPeacefulHome() && m_playState != GamePlayState.Loading && battleMgr != null)
		{
			battleMgr.FixedUpdate();
		}
		if (m_navGridUpdates.Count > 0)
		{
			m_navGridUpdates.Clear();
			FloodSearchManager.DirtyAllLandmarks();
		}
		FloodSearchManager.FixedUpdate();
		m_world.Update();
		// The entities step in the order they joined the simulation, so a replay steps them as the battle did.
		foreach (EntityController ec in m_simulation.ToArray())
		{
			if (ec.InSimulation)
			{
				ec.SimTick();
			}
		}
	}

	private void Update()
	{
		MainThreadQueue.Execute();
		if (isWaitingTerminalCommand && GameInput != null)
		{
			GameInput.ExecuteKeyboardCommand();
		}
		if (m_server != null)
		{
			m_server.Update();
		}
		if (!m_simulationRunning)
		{
			return;
		}
		switch (m_playState)
		{
		case GamePlayState.Home:
			UpdateHome();
			break;
		case GamePlayState.Visit:
		case GamePlayState.Attack_Single_Player:
		case GamePlayState.Attack_Multi_Player:
		case GamePlayState.Attack_Friendly_Battle:
		case GamePlayState.Replay:
		case GamePlayState.Home_Defense:
			battleMgr.Update();
			break;
		}
		if (m_cameraDampeningResume >= 0f && Time.realtimeSinceStartup >= m_cameraDampeningResume)
		{
			GlobalVars.MUTABLE_CAMERA_DAMPENING_FACTOR = GlobalVars.IMMUTABLE_CAMERA_DAMPENING_FACTOR;
			m_cameraDampeningResume = -1f;
		}
	}

	private void UpdateHome()
	{
		if (m_sequence != null && m_sequence.IsFinished())
		{
			m_sequence = null;
		}
		double now = getUnwarpedTime();
		if (m_entitySaveTime >= 0.0 && now >= m_entitySaveTime)
		{
			FlushEntitySaves();
		}
		if (m_playerSaveTime >= 0.0 && now >= m_playerSaveTime)
		{
			SavePlayerModelImmediate();
		}
	}

	#endregion

	#region persistence

	/// <summary>
	/// Marks an entity changed; changes are sent together a moment later.
	/// </summary>
	public void UpdateEntity(EntityController ec)
	{
		if (ec == null || !(IsAtPeacefulHome() || ShouldSaveInBattle()) || ec.pm != pm)
		{
			return;
		}
		m_dirtyEntities.Add(ec);
		if (m_entitySaveTime < 0.0)
		{
			m_entitySaveTime = getUnwarpedTime() + ENTITY_SAVE_DELAY;
		}
	}

	/// <summary>
	/// With OnComplete, the changed entities are sent now and OnComplete is called after.
	/// </summary>
	public void UpdateEntity(EntityController ec, Action OnComplete)
	{
		UpdateEntity(ec);
		if (OnComplete != null)
		{
			FlushEntitySaves();
			OnComplete();
		}
	}

	public void InsertEntity(EntityController ec)
	{
		if (ec != null && IsAtPeacefulHome() && ec.pm == pm)
		{
			if (ec.uniqueId < 0)
			{
				ec.uniqueId = pm.GetNewUniqueId();
			}
			m_server.InsertGameObject(ec);
		}
	}

	public void InsertEntitiesOfPlayer(PlayerID id, List<EntityController> entities)
	{
		if (IsAtPeacefulHome())
		{
			foreach (EntityController ec in entities)
			{
				if (ec.uniqueId < 0)
				{
					ec.uniqueId = ec.pm.GetNewUniqueId();
				}
			}
			m_server.InsertGameObjectsOfPlayer(id, entities);
		}
	}

	private void FlushEntitySaves()
	{
		m_entitySaveTime = -1.0;
		if (m_dirtyEntities.Count == 0)
		{
			return;
		}
		List<EntityController> entities = new List<EntityController>(m_dirtyEntities);
		m_dirtyEntities.Clear();
		m_server.UpdateGameObjectsOfPlayer(pm.id, entities);
	}

	public void SavePlayerModel()
	{
		if (m_playerSaveTime < 0.0)
		{
			m_playerSaveTime = getUnwarpedTime() + PLAYER_SAVE_DELAY;
		}
	}

	public void SavePlayerModelImmediate()
	{
		m_playerSaveTime = -1.0;
		if (pm == null || m_server == null || !pm.HasBeenLoaded() || GlobalVars.inPersistenceError)
		{
			return;
		}
		if (IsAtPeacefulHome() || ShouldSaveInBattle())
		{
			m_server.UpdatePlayerBlobs(pm.id, null);
		}
	}

	/// <summary>
	/// Saves the game now: the changed entities, the model and the status. Inside a
	/// DeferSavePlayerStateObject block the save waits for the block's end.
	/// </summary>
	public void SavePlayerState()
	{
		if (DeferSavePlayerStateObject.IsDeferring)
		{
			DeferSavePlayerStateObject.RequestSave();
			return;
		}
		FlushPersistenceQueues();
	}

	public void FlushPersistenceQueues()
	{
		if (m_server == null || pm == null)
		{
			return;
		}
		FlushEntitySaves();
		SavePlayerModelImmediate();
		if (psm != null && IsAtPeacefulHome())
		{
			m_server.UpdatePlayerStatusQuery(psm);
		}
	}

	/// <summary>
	/// The player leaves the game (paused) or comes back to it: leaving saves the game and schedules the
	/// reminders of the jobs under way, coming back takes them off again.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SavePlayerState();
			LocalNotificationCenter.Instance.ScheduleLocalNotifications();
		}
		else
		{
			LocalNotificationCenter.Instance.InvalidateLocalNotifications();
		}
	}

	private void OnApplicationQuit()
	{
		SavePlayerState();
	}

	public void OnHarvestSave(EntityController ec)
	{
		UpdateEntity(ec);
		SavePlayerModel();
	}

	/// <summary>
	/// Adds a purchase made with paid crowns to the running total and returns the new total.
	/// </summary>
	public int IncrementPaidResourceTotal(TagEnum resource, int crownsSpent, int amount)
	{
		m_paidResourceTotal += crownsSpent;
		SavePlayerModel();
		return m_paidResourceTotal;
	}

	#endregion

	#region home

	public World GetWorld()
	{
		return m_world;
	}

	public ServerNXMREST GetServer()
	{
		return m_server;
	}

	public CameraHelper GetCameraInputHandler()
	{
		return GameInput.GetCameraHelper();
	}

	public void RestartChat()
	{
		pm.StopChatUpdates();
		m_server.CloseChat();
		pm.StartChatUpdates();
	}

	public void SchedulePlayerLevelUpRewards()
	{
		m_server.GetPlayerRewards(pm.id, delegate(Dictionary<string, object> rewards)
		{
			if (rewards != null)
			{
				pm.LoadData(rewards);
				SavePlayerModel();
			}
		});
	}

	/// <summary>
	/// Places a building the player does not have yet at a free spot of the home base.
	/// </summary>
	private void PlaceFromConfig(TagEnum type)
	{
		if (!IsAtPeacefulHome() || tagQuery.Get(type).Count > 0)
		{
			return;
		}
		EntityController ec = GameObjectFactory.CreateEntityByConfig(type, pm);
		Vector3 spot;
		Util.FindCanPlaceSpot(ec, out spot, Vector3.zero, 20);
		ec.ForcePosition(spot);
		ec.display.FadeIn();
		ec.isobody.MarkPositionSafeForPersistence();
		AddToSimulation(ec);
		InsertEntity(ec);
	}

	public void TryPlaceMuseum()
	{
		PlaceFromConfig(TagEnum.museum);
	}

	public void PlaceCrownDock()
	{
		PlaceFromConfig(TagEnum.crown_dock);
	}

	public void DoCommandPostFtue()
	{
		PlaceFromConfig(TagEnum.command_post);
	}

	public void TryVideoAdsFTUE()
	{
		if (QuestWinController.VideosEnabled() && RailsMgr.Instance.RailId == null)
		{
			RailsMgr.Instance.CheckAndGo(TagEnum.watch_video, "watch_video");
		}
	}

	public void ParticleAttackTap(Vector3 screenPosition, int count)
	{
		ParticleEffectsMgr.instance.Play(TagEnum.buildingTap, screenPosition, count, -1, null, 0);
	}

	public void PauseCameraDampening(float seconds)
	{
		GlobalVars.MUTABLE_CAMERA_DAMPENING_FACTOR = 0f;
		m_cameraDampeningResume = Time.realtimeSinceStartup + seconds;
	}

	public void SetMainCameraRender(bool render)
	{
		// Camera.main is only an enabled camera, so the camera turned off is found again by its tag.
		GameObject mainCamera = GameObject.FindWithTag("MainCamera");
		if (mainCamera != null)
		{
			mainCamera.GetComponent<Camera>().enabled = render;
		}
	}

	public void ShowMainCameraRender()
	{
		SetMainCameraRender(true);
	}

	#endregion
}
