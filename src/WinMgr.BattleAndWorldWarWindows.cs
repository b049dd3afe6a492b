/*
 * Lazily builds and caches the battle, replay, world-war, HUD, loading, encyclopedia and debug
 * windows of WinMgr. Each lazy getter checks its backing field and, on the first read,
 * instantiates a prefab through GetOneFromPrefab and stores it. It then records the result in
 * m_registeredWindows when a bare GameObject is kept, or in m_registeredControllers when a
 * controller component is kept. Most controllers get Init right after creation, and a few are
 * initialized again when found neither initialized nor initializing. The world-war maps are
 * parented under the world-war window, and the combat test windows exist only after an explicit
 * setup call.
 */
using UnityEngine;

/// <summary>
/// This class handles the creation and access of UI windows gameobjects in the scene.
/// If we ever revert back to scene-only UI, this is the only class that needs to be changed.
/// </summary>
public partial class WinMgr : MonoBehaviour
{
	/// <summary>
	/// Creates the account sync window on first read and keeps its controller component rather than
	/// the GameObject. It registers that controller and then calls Init, and later reads return the
	/// cached controller.
	/// </summary>
	public AccountSyncWinController accountSyncWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.accountSyncWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				// Unity overloads == so a destroyed object compares equal to null, so this branch
				// also runs after the window was destroyed, rebuilding and registering it again.
				if (m_accountSyncWin == null)
				{
					GameObject newWin = GetOneFromPrefab("AccountSyncWin");
					m_accountSyncWin = newWin.GetComponent<AccountSyncWinController>();
					m_registeredControllers.Add(m_accountSyncWin);
					m_accountSyncWin.Init();
				}

				return m_accountSyncWin;
			}
		}
	}


	/// <summary>
	/// Bare GameObject window: it goes into m_registeredWindows, and no controller Init is run
	/// here.
	/// </summary>
	public GameObject battleLaunchWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.battleLaunchWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_battleLaunchWin == null)
				{
					m_battleLaunchWin = GetOneFromPrefab("BattleLaunchWin");
					m_registeredWindows.Add(m_battleLaunchWin);
				}
				return m_battleLaunchWin;
			}
		}
	}

	public GameObject battleReplayWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.battleReplayWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_battleReplayWin == null)
				{
					m_battleReplayWin = GetOneFromPrefab("BattleReplayWin");
					m_registeredWindows.Add(m_battleReplayWin);
				}
				return m_battleReplayWin;
			}
		}
	}

	public GameObject battleResultWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.battleResultWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_battleResultWin == null)
				{
					m_battleResultWin = GetOneFromPrefab("BattleResultWin");
					m_registeredWindows.Add(m_battleResultWin);
				}
				return m_battleResultWin;
			}
		}
	}

	public SendingBattleResultsController sendingBattleResultsWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.sendingBattleResultsWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_sendingBattleResultsWin == null)
				{
					GameObject newWin = GetOneFromPrefab("SendingBattleResultsWin");
					m_sendingBattleResultsWin = newWin.GetComponent<SendingBattleResultsController>();
					m_registeredControllers.Add(m_sendingBattleResultsWin);
					m_sendingBattleResultsWin.Init();
				}

				return m_sendingBattleResultsWin;
			}
		}
	}

	/// <summary>
	/// Creates the battle window and, before calling Init, caches the DeployTroopsWinController
	/// found on its deployTroopsWin object into m_deployTroopsWinController, so that controller is
	/// set as soon as the battle window exists.
	/// </summary>
	public BattleWinController battleWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.battleWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_battleWin == null)
				{
					GameObject newWin = GetOneFromPrefab("BattleWin");
					m_battleWin = newWin.GetComponent<BattleWinController>();
					m_deployTroopsWinController = m_battleWin.deployTroopsWin.GetComponent<DeployTroopsWinController>();
					m_registeredControllers.Add(m_battleWin);
					m_battleWin.Init();
				}
				else if (!m_battleWin.IsInitialized() && !m_battleWin.IsInitializing())
				{
					// An existing window that reports neither initialized nor initializing is
					// initialized again; the IsInitializing check keeps a window whose Init is
					// under way from being started a second time.
					m_battleWin.Init();
				}

				return m_battleWin;
			}
		}
	}

	/// <summary>
	/// The replay HUD follows the same create-or-reinitialize pattern as battleWin.
	/// </summary>
	public ReplayHudController replayHud
	{
		get
		{
			using (new ScopeProfiler("WinMgr.replayHud", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_replayHud == null)
				{
					GameObject newWin = GetOneFromPrefab("ReplayHud");
					m_replayHud = newWin.GetComponent<ReplayHudController>();
					m_registeredControllers.Add(m_replayHud);
					m_replayHud.Init();
				}
				else if (!m_replayHud.IsInitialized() && !m_replayHud.IsInitializing())
				{
					m_replayHud.Init();
				}

				return m_replayHud;
			}
		}
	}

	/// <summary>
	/// Unlike most controllers here, the replay result controller is registered but Init is not
	/// called on creation.
	/// </summary>
	public ReplayResultWinController replayResultWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.replayResultWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_replayResultWin == null)
				{
					GameObject newWin = GetOneFromPrefab("ReplayResultWin");
					m_replayResultWin = newWin.GetComponent<ReplayResultWinController>();
					m_registeredControllers.Add(m_replayResultWin);
				}

				return m_replayResultWin;
			}
		}
	}

	/// <summary>
	/// The getter named combatSelectWin builds the CampaignWin prefab and also uses the
	/// create-or-reinitialize pattern.
	/// </summary>
	public CampaignWinController combatSelectWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.combatSelectWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_combatSelectWin == null)
				{
					GameObject newWin = GetOneFromPrefab("CampaignWin");
					m_combatSelectWin = newWin.GetComponent<CampaignWinController>();
					m_registeredControllers.Add(m_combatSelectWin);
					// Campaign data is loaded before the window's Init runs on first creation; the
					// reinitialize branch below calls Init without reloading it.
					Main.GetInstance().campaignMgr.LoadCampaign();
					m_combatSelectWin.Init();
				}
				else if( !m_combatSelectWin.IsInitialized() && !m_combatSelectWin.IsInitializing() )
				{
					m_combatSelectWin.Init();
				}

				return m_combatSelectWin;
			}
		}
	}

	public CollectionsWinController collectionsWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.collectionsWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_collectionsWin == null)
				{
					GameObject newWin = GetOneFromPrefab("CollectionsWin");
					m_collectionsWin = newWin.GetComponent<CollectionsWinController>();
					m_registeredControllers.Add(m_collectionsWin);
					m_collectionsWin.Init();
				}

				return m_collectionsWin;
			}
		}
	}

	/// <summary>
	/// The getter named mercWin instantiates the TrainMercWin prefab.
	/// </summary>
	public MercWinController mercWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.mercWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_mercWin == null)
				{
					GameObject newWin = GetOneFromPrefab("TrainMercWin");
					m_mercWin = newWin.GetComponent<MercWinController>();
					m_registeredControllers.Add(m_mercWin);
					m_mercWin.Init();
				}

				return m_mercWin;
			}
		}
	}


	/// <summary>
	/// Returns m_combatTestWin as it is, so it stays null until TempInitCombatTestStuff has run;
	/// this getter never creates the window.
	/// </summary>
	public CombatTestWinController combatTestWin
	{
		get
		{
			//Special Case. Must have been initialized in TempInitCombatTestStuff prior
			return m_combatTestWin;			
		}
	}

	/// <summary>
	/// Builds the combat test window and its child army config window once and initializes both
	/// from the same config node. Later calls return at once because of m_hasInitCombatTest, even
	/// when given a different config.
	/// </summary>
	public void TempInitCombatTestStuff(BXmlNode config)
	{
		using (new ScopeProfiler("WinMgr.TempInitCombatTestStuff", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			if (m_hasInitCombatTest)
			{
				return;
			}

			// Setting the flag before anything is created means a call made after a failed setup
			// returns without retrying.
			m_hasInitCombatTest = true;
			GameObject combatTestWinPrefab = GetOneFromPrefab("CombatTestWin");
			// This window is passed to WhitelistNewlyCreatedWindow instead of being added to
			// m_registeredWindows or m_registeredControllers.
			WhitelistNewlyCreatedWindow(combatTestWinPrefab);

			m_combatTestWin = combatTestWinPrefab.GetComponent<CombatTestWinController>();
			m_combatTestWin.Init(config);

			// combatTestWin only returns the field assigned above, so the assignment must come
			// first. The prefab must also contain a child named CombatTestArmyConfigWin, because
			// transform.Find returns null when it is missing.
			m_combatTestArmyConfigWin = combatTestWin.transform.Find("CombatTestArmyConfigWin").GetComponent<CombatTestArmyConfigWinController>();
			m_combatTestArmyConfigWin.Init(config);
		}
	}

	/// <summary>
	/// Like combatTestWin, this is null until TempInitCombatTestStuff has run.
	/// </summary>
	public CombatTestArmyConfigWinController combatTestArmyConfigWin
	{
		get
		{
			return m_combatTestArmyConfigWin;
		}
	}

	public UnitTestWinController unitTestWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.unitTestWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_unitTestWin == null)
				{
					GameObject newWin = GetOneFromPrefab("UnitTestWin");
					m_unitTestWin = newWin.GetComponent<UnitTestWinController>();
					m_registeredControllers.Add(m_unitTestWin);
					m_unitTestWin.Init();
				}

				return m_unitTestWin;
			}
		}
	}

	/// <summary>
	/// Returns the GameObject, yet on first creation it calls Init on the CreditsWinController
	/// attached to the prefab root, so that component must be present there.
	/// </summary>
	public GameObject creditsWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.creditsWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_creditsWin == null)
				{
					m_creditsWin = GetOneFromPrefab("creditsWin");
					m_registeredWindows.Add(m_creditsWin);
					// the credits window controller requests the web service and this causes a crash due to stuff not initialized in the main view yet.
					// so we delay it here.
					m_creditsWin.GetComponent<CreditsWinController>().Init();
				}

				return m_creditsWin;
			}
		}
	}

	/// <summary>
	/// On first creation the debug message label is reset to unit local scale and activated; later
	/// reads return it as it was left, active or not.
	/// </summary>
	public GameObject debugMessageWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.debugMessageWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_debugMessageWin == null)
				{
					m_debugMessageWin = GetOneFromPrefab("DebugMessageLabel");
					m_registeredWindows.Add(m_debugMessageWin);
					m_debugMessageWin.transform.localScale = new Vector3(1f, 1f, 1f);
					m_debugMessageWin.SetActive(true);
				}

				return m_debugMessageWin;
			}
		}
	}

	public GameObject debugTooltip
	{
		get
		{
			using (new ScopeProfiler("WinMgr.debugTooltip", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_debugTooltip == null)
				{
					m_debugTooltip = GetOneFromPrefab("DebugTooltip");
					m_registeredWindows.Add(m_debugTooltip);
				}

				return m_debugTooltip;
			}
		}
	}

	/// <summary>
	/// Registered without an Init call, like replayResultWin.
	/// </summary>
	public DonateTroopsWinController donateTroopsWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.donateTroopsWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_donateTroopsWin == null)
				{
					GameObject newWin = GetOneFromPrefab("DonateTroopsWin");
					m_donateTroopsWin = newWin.GetComponent<DonateTroopsWinController>();
					m_registeredControllers.Add(m_donateTroopsWin);
				}

				return m_donateTroopsWin;
			}
		}
	}

	/// <summary>
	/// The getter named facebookFriendListWin builds the FriendListWin prefab.
	/// </summary>
	public FacebookFriendListController facebookFriendListWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.facebookFriendListWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_facebookFriendListWin == null)
				{
					GameObject newWin = GetOneFromPrefab("FriendListWin");
					m_facebookFriendListWin = newWin.GetComponent<FacebookFriendListController>();
					m_registeredControllers.Add(m_facebookFriendListWin);
					m_facebookFriendListWin.Init();
				}

				return m_facebookFriendListWin;
			}
		}
	}

	public GameObject ftueHandWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.ftueHandWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_ftueHandWin == null)
				{
					m_ftueHandWin = GetOneFromPrefab("FTUEHandWin");
					m_registeredWindows.Add(m_ftueHandWin);
				}

				return m_ftueHandWin;
			}
		}
	}

	/// <summary>
	/// Checks the field directly, so unlike the globalMessageWin getter it never creates the label.
	/// </summary>
	public bool IsGlobalMessageWinInitialized()
	{
		return m_globalMessageWin != null;
	}

	/// <summary>
	/// First creation resets local scale to one but, unlike debugMessageWin, does not activate the
	/// label.
	/// </summary>
	public GameObject globalMessageWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.globalMessageWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_globalMessageWin == null)
				{
					m_globalMessageWin = GetOneFromPrefab("GlobalMessageLabel");
					m_registeredWindows.Add(m_globalMessageWin);
					m_globalMessageWin.transform.localScale = new Vector3(1f, 1f, 1f);
				}

				return m_globalMessageWin;
			}
		}
	}

	public GameObject ageUpWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.ageUpWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_ageUpWin == null)
				{
					m_ageUpWin = GetOneFromPrefab("AgeUpLabel");
					m_registeredWindows.Add(m_ageUpWin);
					m_ageUpWin.transform.localScale = new Vector3(1f, 1f, 1f);
				}

				return m_ageUpWin;
			}
		}
	}

	// HUD Stuff start

	public HudWinController hudWin
	{
		// Created and initialized on first read. laypWin also reads through this getter, so asking
		// for laypWin can create the HUD.
		get
		{
			using (new ScopeProfiler("WinMgr.hudWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_hudWin == null)
				{
					GameObject newWin = GetOneFromPrefab("HudWin");
					m_hudWin = newWin.GetComponent<HudWinController>();
					m_registeredControllers.Add(m_hudWin);
					m_hudWin.Init();
				}

				return m_hudWin;
			}
		}
	}

	// Legacy: this function seems to test NULL equality of the win especially for campaign
	public bool DoesExist_Hudwin()
	{
		// Unlike the hudWin getter, this only checks the field: it logs a warning and returns
		// false when the HUD was never created or was destroyed, without creating it.
		if (m_hudWin == null)
		{
			DBG.Log("HudWin is NULL. We don't expect it to be.", DBG.LogSeverity.WARN);
			return false;
		}
		return true;
	}
	/// <summary>
	/// Reports the HUD's own activeSelf flag, so it can return true while a parent object is
	/// inactive and the HUD is not visible. A missing HUD gives false rather than being created.
	/// </summary>
	public bool IsHudWinActive ()
	{
		if (m_hudWin == null) 
		{
			return false;
		}
		if (m_hudWin.gameObject == null) 
		{
			return false;
		}
		return m_hudWin.gameObject.activeSelf;
	}
	public InfoWinController infoWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.infoWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_infoWin == null)
				{
					GameObject newWin = GetOneFromPrefab("InfoWin");
					m_infoWin = newWin.GetComponent<InfoWinController>();
					m_registeredControllers.Add(m_infoWin);
					m_infoWin.Init();
				}

				return m_infoWin;
			}
		}
	}

	public InfoWinTradeItemController infoWinTradeItem
	{
		get
		{
			using (new ScopeProfiler("WinMgr.infoWinTradeItem", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_infoWinTradeItem == null)
				{
					GameObject newWin = GetOneFromPrefab("TradeItemInfoWin");
					m_infoWinTradeItem = newWin.GetComponent<InfoWinTradeItemController>();
					m_registeredControllers.Add(m_infoWinTradeItem);
					m_infoWinTradeItem.Init();
				}
				
				return m_infoWinTradeItem;
			}
		}
	}

	/// <summary>
	/// The loading window and loading snake controllers are registered without Init, whereas
	/// loadingVideoWin below does call Init.
	/// </summary>
	public LoadingWinController loadingWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.loadingWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_loadingWin == null)
				{
					GameObject newWin = GetOneFromPrefab("LoadingWin");
					m_loadingWin = newWin.GetComponent<LoadingWinController>();
					m_registeredControllers.Add(m_loadingWin);
				}

				return m_loadingWin;
			}
		}
	}

	public LoadingSnakeController loadingSnakeWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.loadingSnakeWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_loadingSnakeWin == null)
				{
					GameObject newWin = GetOneFromPrefab("LoadingSnakeWin");
					m_loadingSnakeWin = newWin.GetComponent<LoadingSnakeController>();
					m_registeredControllers.Add(m_loadingSnakeWin);
				}

				return m_loadingSnakeWin;
			}
		}
	}

	public LoadingVideoController loadingVideoWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.loadingVideoWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_loadingVideoWin == null)
				{
					GameObject newWin = GetOneFromPrefab("LoadingVideoWin");
					m_loadingVideoWin = newWin.GetComponent<LoadingVideoController>();
					m_registeredControllers.Add(m_loadingVideoWin);
					m_loadingVideoWin.Init();
				}

				return m_loadingVideoWin;
			}
		}
	}

	public LibraryTreeWinController libraryWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.libraryWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_libraryWin == null)
				{
					GameObject newWin = GetOneFromPrefab("LibraryTreeWin");
					m_libraryWin = newWin.GetComponent<LibraryTreeWinController>();
					m_registeredControllers.Add(m_libraryWin);
					m_libraryWin.Init();
				}

				return m_libraryWin;
			}
		}
	}

	/// <summary>
	/// No prefab is instantiated here. The controller is taken from the HUD's laypWin member by
	/// reading hudWin, which creates and initializes the HUD if needed, and it is registered
	/// without an Init call.
	/// </summary>
	public LAYPWinController laypWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.laypWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_laypWin == null)
				{
					m_laypWin = hudWin.laypWin;
					m_registeredControllers.Add(m_laypWin);
				}

				return m_laypWin;
			}
		}
	}

	public LeaderboardWinController leaderboardWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.leaderboardWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_leaderboardWin == null)
				{
					GameObject newWin = GetOneFromPrefab("leaderboardWin");
					m_leaderboardWin = newWin.GetComponent<LeaderboardWinController>();
					m_registeredControllers.Add(m_leaderboardWin);
					m_leaderboardWin.Init();
				}

				return m_leaderboardWin;
			}
		}
	}

	/// <summary>
	/// Each world-war map getter instantiates its own prefab with false as GetOneFromPrefab's
	/// second argument and parents it under the world-war window. Maps are kept in neither
	/// registration list, and the 50 map uses the WorldWar_Map prefab with no suffix.
	/// </summary>
	public GameObject worldWarMap24
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarMap24", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarMap24 == null)
				{
					m_worldWarMap24 = GetOneFromPrefab(
							"WorldWar_Map_24"
							, false
							);
					// ParentWWMap reads m_worldWarWin directly rather than through the worldWarWin
					// getter, so worldWarWin must already have been created before any map is
					// first read.
					ParentWWMap(m_worldWarMap24);
				}
				return m_worldWarMap24;
			}
		}
	}

	public GameObject worldWarMap50
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarMap50", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarMap50 == null)
				{
					m_worldWarMap50 = GetOneFromPrefab(
							"WorldWar_Map"
							, false
							);
					ParentWWMap(m_worldWarMap50);
				}
				return m_worldWarMap50;
			}
		}
	}

	public GameObject worldWarMap100
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarMap100", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarMap100 == null)
				{
					m_worldWarMap100 = GetOneFromPrefab(
							"WorldWar_Map_100"
							, false
							);
					ParentWWMap(m_worldWarMap100);
				}
				return m_worldWarMap100;
			}
		}
	}
	/// <summary>
	/// Moves a map under the world-war window while keeping its own local rotation. Assigning
	/// transform.parent keeps the world pose and recomputes local values against the new parent, so
	/// the rotation is saved first and restored afterwards. Local scale and position are reset to
	/// one and zero.
	/// </summary>
	private void ParentWWMap(GameObject wwmap)
	{
		Quaternion tmp = wwmap.transform.localRotation;
		wwmap.transform.parent = m_worldWarWin.transform;  // Needed for scale
		wwmap.transform.localScale = Vector3.one;					// Needed for scale
		wwmap.transform.localPosition = Vector3.zero;		// Needed for scale
		wwmap.transform.localRotation = tmp;
	}

	public WorldWarWinController worldWarWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarWin == null)
				{
					GameObject newWin = GetOneFromPrefab("WorldWarWin", false);
					m_worldWarWin = newWin.GetComponent<WorldWarWinController>();
					m_registeredControllers.Add(m_worldWarWin);
					m_worldWarWin.Init();


					// Pre-fills the static WorldWarWinController.dotInfoPool with instantiated
					// copies of dotInfo, sized to the current map: 24 for TWENTYTHREE, 50 for
					// FIFTY and 100 for any other value. For example, a FIFTY map pushes 50 new
					// objects onto the pool.
					WorldWarMap currentMap = Main.GetInstance().worldWarMgr.GetMap();
					if (currentMap == WorldWarMap.TWENTYTHREE)
					{
						// The pool is static and is filled only here, when the window is created,
						// so a rebuilt window pushes another batch on top of whatever the pool
						// still holds.
						for (int i = 0; i < 24; i++) 
						{
							WorldWarWinController.dotInfoPool.Push((GameObject)Object.Instantiate(m_worldWarWin.dotInfo));
						}
					}
					else if (currentMap == WorldWarMap.FIFTY)
					{
						for (int i = 0; i < 50; i++) 
						{
							WorldWarWinController.dotInfoPool.Push((GameObject)Object.Instantiate(m_worldWarWin.dotInfo));
						}
					}
					else
					{
						for (int i = 0; i < 100; i++) 
						{
							WorldWarWinController.dotInfoPool.Push((GameObject)Object.Instantiate(m_worldWarWin.dotInfo));
						}
					}
				}


				return m_worldWarWin;
			}
		}
	}

	/// <summary>
	/// The world-war HUD, report and post screen pass true explicitly as GetOneFromPrefab's second
	/// argument, then register and initialize as usual.
	/// </summary>
	public WorldWarHudController worldWarHud
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarHud", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarHud == null)
				{
					GameObject newWin = GetOneFromPrefab(
							"WorldWarHud",
							true
							);
					m_worldWarHud = newWin.GetComponent<WorldWarHudController>();
					m_registeredControllers.Add(m_worldWarHud);
					m_worldWarHud.Init();
				}

				return m_worldWarHud;
			}
		}
	}

	public WorldWarReportController worldWarReport
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarReport", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarReport == null)
				{
					GameObject newWin = GetOneFromPrefab(
							"WorldWarReport",
							true
							);
					m_worldWarReport = newWin.GetComponent<WorldWarReportController>();
					m_registeredControllers.Add(m_worldWarReport);
					m_worldWarReport.Init();
				}

				return m_worldWarReport;
			}
		}
	}

	public WorldWarPostScreenController worldWarPostScreen
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarPostScreen", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarPostScreen == null)
				{
					GameObject newWin = GetOneFromPrefab(
							"WorldWarPostScreen",
							true
							);
					m_worldWarPostScreen = newWin.GetComponent<WorldWarPostScreenController>();
					m_registeredControllers.Add(m_worldWarPostScreen);
					m_worldWarPostScreen.Init();
				}

				return m_worldWarPostScreen;
			}
		}
	}

	public WorldWarDonateTroopsWinController worldWarDonateTroopsWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarDonateTroopsWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_worldWarDonateTroopsWin == null)
				{
					GameObject newWin = GetOneFromPrefab("WorldWarDonateTroopsWin");
					m_worldWarDonateTroopsWin = newWin.GetComponent<WorldWarDonateTroopsWinController>();
					m_registeredControllers.Add(m_worldWarDonateTroopsWin);
					m_worldWarDonateTroopsWin.Init();
				}

				return m_worldWarDonateTroopsWin;
			}
		}
	}

	//encyclopedia

	public EncyclopediaWinController EncyclopediaWin
	{
		// Created and initialized on first read; the show and hide methods below reuse this one
		// window for every topic.
		get
		{
			using (new ScopeProfiler("WinMgr.EncyclopediaWin", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (m_encyclopediaWin == null)
				{
					GameObject newWin = GetOneFromPrefab("EncyclopediaWin");
					m_encyclopediaWin = newWin.GetComponent<EncyclopediaWinController>();
					m_registeredControllers.Add(m_encyclopediaWin);
					m_encyclopediaWin.Init();
				}

				return m_encyclopediaWin;
			}
		}
	}

	/// <summary>
	/// Reading EncyclopediaWin creates the window if needed, then SetupWindow prepares it for the
	/// topic and optional entry id. The window is shown with SetActiveAnimated only when
	/// SetupWindow returns true, otherwise it is left as it was.
	/// </summary>
	public void ShowEncyclopediaWin(EncyclopediaConfig.Topic topic, string initialEntryId = "")
	{
		bool isInitialized = EncyclopediaWin.SetupWindow(topic, initialEntryId);
		if (isInitialized)
		{
			SetActiveAnimated(EncyclopediaWin.gameObject, true);
		}
	}


	public void HideEncyclopediaWin()
	{
		
		// Checks the field so that hiding never instantiates a window that was never created.
		if (m_encyclopediaWin == null)
		{
			return;
		}

		SetActiveAnimated(EncyclopediaWin.gameObject, false);
	}

	/// <summary>
	/// Hides only when the window currently holds the given topic, so a caller cannot close the
	/// window while it shows a different topic.
	/// </summary>
	public void HideEncyclopediaWin(EncyclopediaConfig.Topic topic)
	{
		
		if (m_encyclopediaWin == null)
		{
			return;
		}

		if (m_encyclopediaWin.Topic != topic)
		{
			return;
		}

		SetActiveAnimated(EncyclopediaWin.gameObject, false);
	}

	/// <summary>
	/// False when the window was never created, is itself inactive, or shows another topic. The
	/// short-circuit order keeps gameObject from being read on a missing window.
	/// </summary>
	public bool IsEncyclopediaWinActive(EncyclopediaConfig.Topic topic)
	{
		return (m_encyclopediaWin != null
			&& m_encyclopediaWin.gameObject.activeSelf
			&& m_encyclopediaWin.Topic == topic);
	}
}
