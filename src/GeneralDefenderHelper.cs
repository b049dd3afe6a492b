/*
 * Releases a building's garrisoned generals as battle defenders once a ground enemy enters its
 * aggro range. A state machine moves between searching, spawning and inactive, and FixedUpdate
 * drives it by adding 130 ms to a timer on each call and then ticking it. Entering the spawn state
 * copies the active generals into a queue. SpawnTick then releases one general per initial delay,
 * and each general may queue retinue troops that CreateDefenders releases one per FixedUpdate. The
 * generals come from the normal list or the world-war list depending on battle mode.
 * InitOnceOnCreateNew must run before Reset, FixedUpdate or anything that reaches
 * ProcessGuitarPick, because they all read m_stateMachine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GeneralDefenderHelper
{
	private EntityController ec;//!< The owning instance
	
	/// <summary>
	/// Created in InitOnceOnCreateNew and null until then.
	/// </summary>
	StateMachine m_stateMachine;
	public bool init = false;
	
	/// <summary>
	/// Milliseconds counted toward the initial delay before the next general spawns. It rises by
	/// 130 on each FixedUpdate outside lockdown, and it resets when the spawn state is entered and
	/// after each general that still has others queued behind it.
	/// </summary>
	int m_spawnCooldownTimeElapsed = 0;
	
	/// <summary>
	/// Generals released in the current spawn state, compared against DefenderWaveSize to decide
	/// when the wave is over.
	/// </summary>
	int m_defendersCreated = 0;
	
	/// <summary>
	/// Re-entry guard that is true only while _LookForEnemy is scanning.
	/// </summary>
	bool m_lookingForEnemy = false;
	
	/// <summary>
	/// Holds only spawned generals, not retinue troops, and is summed by GetTotalDamageDealt.
	/// </summary>
	List<EntityController> m_spawnedDefenders;

	private StatsHelper2 m_stats;
	
	/// <summary>
	/// While on, the spawn cooldown stops advancing and CanCreateDefenders refuses to spawn.
	/// </summary>
	private bool m_lockdown = false;
	private int m_durationLockdown = 0;
	private int m_lockdownTimeElapsed = 0;

	private bool m_overlayInitialized = false;
	
	private static string STATE_SEARCH_FOR_ENEMY = "search_for_enemy";
	private static string STATE_SPAWN_DEFENDER = "spawn_defender";
	
	private static string STATE_INACTIVE = "inactive";

	/// <summary>
	/// Set after a general spawns, so FixedUpdate keeps calling CreateDefenders until the retinue
	/// queue is empty.
	/// </summary>
	private bool m_spawnDefenders = false;
	public const bool MAKE_DEFENDERS = true;

	
	private GuitarPickController m_guitarPick;
	
	private List<TagEnum> m_activeGeneral;
	private List<TagEnum> m_worldWarGenerals;
	/// <summary>
	/// Snapshot of the generals taken when spawning begins, with the next general to release at
	/// index 0. It is null before the first PopulateGenerals and after Reset.
	/// </summary>
	private List<TagEnum> m_generalsToSpawn;
	/// <summary>
	/// Retinue queue holding one entry per troop, so a type with amount 3 appears three times.
	/// </summary>
	private List<TagEnum> m_defenders;
	/// <summary>
	/// Level for each retinue type, created on first use.
	/// </summary>
	private Dictionary<TagEnum, int> m_defenderLevels;
	
	/// <summary>
	/// m_generalsToSpawn, m_defenderLevels and the state machine stay null here.
	/// </summary>
	public GeneralDefenderHelper(EntityController ec)
	{
		this.ec = ec;
		m_stats = ec.GetStats();
		m_spawnedDefenders = new List<EntityController>();
		
		m_activeGeneral = new List<TagEnum>();
		m_worldWarGenerals = new List<TagEnum>();
		
		m_defenders = new List<TagEnum>();
	}
	
	public void Reset()
	{
		m_stats.Reset();
		m_spawnedDefenders.Clear();
		m_overlayInitialized = false;
		m_lookingForEnemy = false;
		m_lockdown = false;
		// Current and next state are both set, which puts the machine straight into search instead
		// of waiting for a transition.
		m_stateMachine.nextState = STATE_SEARCH_FOR_ENEMY;
		m_stateMachine.currentState = STATE_SEARCH_FOR_ENEMY;
		m_activeGeneral.Clear();
		m_worldWarGenerals.Clear();
		m_spawnDefenders = false;
		m_defenders.Clear();
		// Makes GetUnspawnedDefenders take a fresh snapshot of the generals.
		m_hasPopulatedGenerals = false;
		m_generalsToSpawn = null;
		ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_defender);
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}
	
	public bool IsLockdown()
	{
		return m_lockdown;
	}
	
	/// <summary>
	/// The duration is given in seconds and stored in milliseconds. For example, 2.5 becomes 2500,
	/// and at 130 per tick lockdown ends on the 20th FixedUpdate (2600 ≥ 2500). Switching lockdown
	/// off leaves the stored duration as it is.
	/// </summary>
	public void SetLockdown(bool onoff, double duration)
	{
		if(onoff == true)
		{
			m_durationLockdown = (int)(duration * 1000.0);
			m_lockdownTimeElapsed = 0;
		}
		
		this.m_lockdown = onoff;
	}
	
	/// <summary>
	/// Also checks nextState, so a pending inactive transition is not requested a second time.
	/// </summary>
	private bool IsInactive()
	{
		return m_stateMachine.currentState == STATE_INACTIVE || m_stateMachine.nextState == STATE_INACTIVE;
	}
	
	public void FixedUpdate()
	{
		
		if(!Main.GetInstance().IsAtPeacefulHome())
		{
			if( ec.IsConstructed() == true )
			{
				List<TagEnum> generals = GetActiveGenerals();
				if (GlobalVars.worldWarEnabled && Main.GetInstance().battleMgr.IsWorldWar())
				{
					generals = GetWorldWarGenerals();
				}
				
				// With no generals nothing advances: timers freeze and the machine is not ticked.
				if (generals.Count < 1) return;
				
				bool isDead = ec.IsDead();
				
				// A dead or upgrading building is forced inactive whatever state it is in.
				if ( isDead == true || ec.IsUpgrading() == true)
				{
					if(!IsInactive())
					{
						m_stateMachine.nextState = STATE_INACTIVE;
					}
				}
				
				if(m_lockdown == true)
				{
					m_lockdownTimeElapsed += 130;
					if(m_lockdownTimeElapsed >= m_durationLockdown)
					{
						m_lockdown = false;
					}

				}
				else
				{
					// The spawn cooldown only advances outside lockdown, so lockdown postpones the
					// next general.
					m_spawnCooldownTimeElapsed += 130;
				}
				// Ticks after the timers change, so the states see this call's elapsed time.
				m_stateMachine.Tick();
				
				// Retinue troops come out one per call, after the state machine tick.
				if (m_spawnDefenders)
				{
					CreateDefenders();
				}
			}
		}
	}
	
	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.AssignedGeneral);
		}
	}
	
	private void LookForEnemy()
	{
		if (m_lookingForEnemy)
		{
			return;
		}
		
		_LookForEnemy();
	}
	
	/// <summary>
	/// Spawning starts at the first receiver in the registered range that is not tagged defender,
	/// not an air unit and not dead. If none is found the state stays unchanged.
	/// </summary>
	private void _LookForEnemy()
	{
		bool foundEnemyInAggroRange = false;
		
		m_lookingForEnemy = true;
		foreach(EntityController entityInRange in Main.GetInstance().aoeManager.GetReceiversInRange(ec, true)._foreach())
		{
			if (entityInRange != ec.gameObject && !entityInRange.GetTagComponent().HasTag(TagEnum.defender) && !Util.IsAirUnit(entityInRange.entityId) && !Util.IsDead(entityInRange))
			{
				foundEnemyInAggroRange = true;
				break;
			}
		}
		
		if (foundEnemyInAggroRange)
		{
			m_stateMachine.nextState = STATE_SPAWN_DEFENDER;
		}
		m_lookingForEnemy = false;
	}

	public void OnAddedToSimulation()
	{
		// Registers the building as an area source using GetRange, so aoeManager can later report
		// the receivers within that distance.
		AoeManager.PossibleTargets possibleTargets = AoeManager.GetPossibleTargetFlags(Config().targetType);
		Main.GetInstance().aoeManager.RegisterAoeSource(ec, possibleTargets, 0.0f, GetRange());
		
		ProcessGuitarPick();
	}
	
	public void OnRemovedFromSimulation()
	{
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		// Drops the reference, so EnsureGuitarPick attaches a new pick next time.
		m_guitarPick = null;
	}
	
	public void InitOnceOnCreateNew()
	{
		Overlay overlay = ec.GetOverlayComponent();
		if (overlay != null && overlay.progressBar != null)
		{
			overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
			overlay.progressBar.GetComponent<UISlider>().value = 0.0f;
		}
		
		// The overlay fetched above is captured by the spawn and inactive enter handlers, which
		// use it without a null check.
		m_stateMachine = new StateMachine();
		m_stateMachine.register(STATE_SEARCH_FOR_ENEMY, StateMachine.ON_ENTER, delegate()
			{
				ProcessGuitarPick();
			});
		m_stateMachine.register(STATE_SEARCH_FOR_ENEMY, StateMachine.ON_TICK, delegate()
			{
				bool isDead = ec.IsDead();		
				
				if( isDead == true || ec.IsUpgrading() == true)
				{
					m_stateMachine.nextState = STATE_INACTIVE;
					return;
				}
				
				if(m_lockdown)
				{
					return;
				}
				
				if(!m_lookingForEnemy)
				{
					LookForEnemy();
				}
			});
		
		// Takes the snapshot of generals and zeroes both counters, so the initial delay counts
		// from the moment of entry.
		m_stateMachine.register(STATE_SPAWN_DEFENDER, StateMachine.ON_ENTER, delegate () 
			{
				ProcessGuitarPick();

				PopulateGenerals();

				m_defendersCreated = 0;
				m_spawnCooldownTimeElapsed = 0;
				
				overlay.SetProgressBarActive(true, TagEnum.progress_bar_defender);
				m_overlayInitialized = true;
			});

		
		m_stateMachine.register(STATE_SPAWN_DEFENDER, StateMachine.ON_TICK, delegate () {
			SpawnTick();
		});
		
		// Hides the progress bar. In this class only Reset moves the machine out of inactive, so
		// each building spawns one wave until it is reset.
		m_stateMachine.register(STATE_INACTIVE, StateMachine.ON_ENTER, delegate () 
			{
				if(overlay.progressBar != null && overlay.progressBar.activeSelf)
				{
					overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
				}
				
				ProcessGuitarPick();
			});
	}
	
	public GeneralDefenderHelperConfig Config()
	{
		return ec.c.generalDefenderHelperConfig;
	}
	
	private void SpawnTick()
	{
		bool isDead = ec.IsDead();		
	
		if( isDead == true || ec.IsUpgrading() == true)
		{
			m_stateMachine.nextState = STATE_INACTIVE;
			return;
		}
	
		// Example: an initialDelay of 3 s gives delay 3000. After 10 ticks elapsed is 1300, so t
		// is 1700 and the bar shows 1 − 1700/3000 ≈ 0.43. The icon shows the next general in the
		// queue.
		int delay = (int)(Config().initialDelay * 1000);
		if (m_spawnCooldownTimeElapsed < delay)
		{
			int t = delay - m_spawnCooldownTimeElapsed;
			if (m_overlayInitialized)
			{
				Overlay overlay = ec.GetOverlayComponent();
				string sprite = Util.GetUnitSpriteName(m_generalsToSpawn[0], GetDefenderLevel(), "");
				overlay.SetProgressBarIcon(sprite, "isSpriteLarge");
				overlay.progressBar.GetComponent<UISlider>().value = Mathf.Max(0, 1.0f-((float)t/(float)delay));
			}
		}
		else if (CanCreateDefenders())
		{
			// SpawnDefender sets elapsed back to 0 while generals remain, so each later general
			// waits a full delay.
			SpawnDefender();
		}
		
		// After the last general elapsed is not reset, so the next tick with elapsed above delay
		// ends the wave.
		if (m_spawnCooldownTimeElapsed > delay && m_defendersCreated >= DefenderWaveSize())
		{
			m_stateMachine.nextState = STATE_INACTIVE;
		}
	}
	
	private bool CanCreateDefenders()
	{
		return !m_lockdown && m_defendersCreated< DefenderWaveSize();
	}

	/// <summary>
	/// Counted from the live generals list on every call, not from the snapshot taken when spawning
	/// began.
	/// </summary>
	private int DefenderWaveSize()
	{
		List<TagEnum> activeGeneral = GetActiveGenerals();
		if (GlobalVars.worldWarEnabled && !Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().battleMgr.IsWorldWar())
		{
			activeGeneral = GetWorldWarGenerals();
		}
		return activeGeneral.Count;
	}
	
	private int GetDefenderLevel()
	{
		return ec.pm.GetTroopLevel(m_generalsToSpawn[0]);
	}
	
	public float GetTotalDamageDealt()
	{
		float totalDamage = 0.0f;
		foreach(EntityController generalSummoned in m_spawnedDefenders)
		{
			totalDamage += generalSummoned.GetTotalDamageDealt();
		}
		return totalDamage;
	}
	
	/// <summary>
	/// Places the general at a random point on the edge of the building's bounds, puts it into
	/// attack and defense mode, and registers it for damage totals.
	/// </summary>
	private void SpawnDefender()
	{
		EntityController generalSummoned = GameObjectFactory.CreateEntityByConfig(m_generalsToSpawn[0],  ec.pm);
		generalSummoned.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(ec.isobody.GetBounds(), false));
		generalSummoned.SetLevel( GetDefenderLevel() );
		generalSummoned.SetAttackMode(true);
		generalSummoned.SwitchToDefense();
		m_spawnedDefenders.Add(generalSummoned);

		Main.GetInstance().AddToSimulation(generalSummoned);
		
		m_defendersCreated++;
		
		Main.GetInstance().battleMgr.RecordDefenderCreation();
		if(Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
		{
			Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", generalSummoned.entityId.ToString() + generalSummoned.battleId.ToString() + " " + generalSummoned.isobody.position.x + " " + generalSummoned.isobody.position.y);	
		}
		
		// Must run before RemoveAt(0), because it reads the general at index 0 to build that
		// general's retinue.
		PopulateDefenders();
		m_spawnDefenders = true;
		
		Main.GetInstance().battleMgr.RecordGeneralDefenseActivation(generalSummoned);
		
		ec.RemoveGarrisonedGeneral(m_generalsToSpawn[0]);
		m_generalsToSpawn.RemoveAt(0);
		// The delay restarts only if another general is waiting.
		if(m_generalsToSpawn.Count > 0)
		{
			m_spawnCooldownTimeElapsed = 0;
		}
	}
	
	/// <summary>
	/// Builds the retinue only while the owner has TECH_GENERAL_DEFENDER_BONUS, and uses the
	/// upgraded entries when TECH_MACHINEGUN_RETINUE is present. Clearing first drops any retinue
	/// troops not yet released. When two entries share a type, the level of the last one wins.
	/// </summary>
	private void PopulateDefenders()
	{
		m_defenders.Clear();
		
		if (m_defenderLevels == null)
		{
			m_defenderLevels = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		}
		else
		{
			m_defenderLevels.Clear(); // should have all been spawned
		}
		
		if (ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_DEFENDER_BONUS) > 0)
		{
			bool hasMachineGunRetinue = ec.pm.GetTotalStat(TagEnum.TECH_MACHINEGUN_RETINUE) > 0;
			TagEnum type = TagEnum.NULL;
			int amount = 0;
			int level = 1;
			
			foreach (GeneralDefenderData data in TroopConfig.GetGeneralDefenders(m_generalsToSpawn[0], ec.GetNation(), GetDefenderLevel()))
			{
				if (hasMachineGunRetinue && data.upgradedType != TagEnum.NULL)
				{
					amount = data.upgradedAmount;
					type = data.upgradedType;
					level = data.upgradedLevel;
				}
				else
				{
					amount = data.amount;
					type = data.type;
					level = data.level;
				}
				
				for (int i = 0; i < amount; i++)
				{
					m_defenders.Add(type);
				}
				
				m_defenderLevels[type] = level;
			}
		}
	}
	
	/// <summary>
	/// Releases the front retinue troop at its recorded level, one per call. An empty queue ends
	/// retinue spawning.
	/// </summary>
	private void CreateDefenders()
	{
		if (m_defenders.Count > 0)
		{
			TagEnum defenderType = m_defenders[0];
			EntityController defender = GameObjectFactory.CreateEntityByConfig(defenderType,  ec.pm);
			defender.SetLevel(m_defenderLevels[defenderType]);
		    defender.SetAttackMode(true);
		    defender.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(ec.isobody.GetBounds(), false));

		    Main.GetInstance().AddToSimulation(defender);
		    
		    Main.GetInstance().battleMgr.RecordDefenderCreation();
		    if(Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
		    {
		       Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", defender.entityId.ToString() + defender.battleId.ToString() + " " + defender.isobody.position.x + " " + defender.isobody.position.y);	
		    }
		   
		    if(m_defenders != null && m_defenders.Count > 0)
		    {
		    	m_defenders.RemoveAt(0);
		    }
		}
		else
		{
			m_spawnDefenders = false;
		}
	}
	
	public void UpdateGeneralLevels()
	{
		ProcessGuitarPick();
	}

	// Interface
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (!ec.IsConstructed())
			return;
		
		// The castle is looked up once when the list is built, and the canDo and action delegates
		// capture that result.
		EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.castle);
		ActionIconData actionIconData = new ActionIconData();
		actionIconData.id = "action_generals";
		actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(actionIconData.id);
		actionIconData.icon = "helmet";
		actionIconData.canDo = delegate { return castle != null; };
		actionIconData.action = delegate {
			if (castle != null)
			{
				WinMgr.GetInstance().ShowAddGeneralOnDefenseWin(ec);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("build_a_castle"));
			}
		};
		actionIconDataList.Add(actionIconData);
	}
	
	/// <summary>
	/// Adds one row for each normal active general, plus an initial-delay row when there is at
	/// least one general and the delay is positive. World-war generals are not listed.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		foreach(TagEnum general in m_activeGeneral)
		{
			InfoBarData infoBarData;
			infoBarData = new InfoBarData();
			infoBarData.current = 1;
			infoBarData.max = 1;
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defender_type");
			infoBarData.title = TroopConfig.GetDisplayName(general, ec.GetNation(), ec.pm.GetTroopLevel(general));
			infoBarData.spriteId = "icon_action_defender_type";
			infoBarDataList.Add(infoBarData);
		}
		
		if (m_activeGeneral.Count > 0 && Config().initialDelay > 0)
		{
			InfoBarData infoBarData;
			infoBarData = new InfoBarData();
			infoBarData.current = 1;
			infoBarData.max = 1;
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_initial_delay");
			infoBarData.title = UIMarkup.GetTimeString(Config().initialDelay, false);
			infoBarData.spriteId = "icon_action_initial_delay";
			infoBarDataList.Add(infoBarData);
		}
	}
	
	public int GetRange()
	{
		//Add the bounds to the aggro range, because an entity isn't aggro'd until it's center is in range
		Bounds entityBounds = ec.GetAttackBounds();
		// Example: an aggroRange of 10 with extents.x of 1.2 gives 10 + 2 = 12.
		return Config().aggroRange + (int)Math.Ceiling(entityBounds.extents.x);
	}
	
	#region GENERAL STUFF
	
		/// <summary>
		/// A duplicate is logged and not added, but the guitar pick is refreshed either way.
		/// </summary>
		public void SetActiveGeneral(TagEnum general)
		{
			if (m_activeGeneral.Contains(general))
			{
				DBG.Log("Tried to activate " + general + " a second time!", DBG.LogSeverity.ERROR);
			}
			else
			{
				m_activeGeneral.Add(general);
				Main.GetInstance().UpdateEntity(ec);
			}
			
			ProcessGuitarPick();
		}
		
		public void DeactivateGenerals()
		{
			m_activeGeneral.Clear();
			
			ProcessGuitarPick();
		}
		
		public void DeactivateGeneral(TagEnum general)
		{
			// Removes only the first matching entry and, unlike SetActiveGeneral, does not call
			// UpdateEntity.
			m_activeGeneral.Remove(general);
			ProcessGuitarPick();
		}
		
		/// <summary>
		/// Returns the live list, so callers that change it change this helper's state.
		/// </summary>
		public List<TagEnum> GetActiveGenerals()
		{
			return m_activeGeneral;
		}
	
		public List<TagEnum> GetWorldWarGenerals()
		{
			return m_worldWarGenerals;
		}
	
		public void ClearActiveWarGenerals()
		{
			m_worldWarGenerals.Clear();
		}

		public void SetActiveWorldWarGeneral(TagEnum general)
		{
			// No duplicate check here, unlike SetActiveGeneral.
			m_worldWarGenerals.Add(general);
			ProcessGuitarPick();
		}
	
		public void RemoveActiveWorldWarGeneral(TagEnum general)
		{
			m_worldWarGenerals.Remove(general);
		}
		
		/// <summary>
		/// At 100 or above nothing happens. Below that, the troop is taken from the building and,
		/// if a castle exists, that castle starts the general's cooldown at the given percent.
		/// </summary>
		public void DeactivateAndRecooldownGeneral(TagEnum general, int percent)
		{
			//make sure the unit won't get reimbursed when it's deactivated
			if (percent < 100)
			{
				ec.RemoveTroop(general);
				EntityController entityController = Main.GetInstance().tagQuery.GetOne(TagEnum.castle);
				if(entityController != null)
				{
					entityController.StartGeneralCooldown(general, percent);
				}
				Main.GetInstance().UpdateEntity(ec);
			}
		}
	
	#endregion
	
	#region SAVE AND LOAD
	
		public object GetSaveObject()
		{
			// Only the normal active generals are saved. World-war generals and spawn progress are
			// not.
			return new Dictionary<string, object>
			{
				{ "m_activeGeneral", m_activeGeneral.Convert2FastSerializableList() }
			};
		}
		
		/// <summary>
		/// Appends to the current list instead of replacing it, reads only a string array, and
		/// skips tags that resolve to NULL.
		/// </summary>
		public void LoadObject(object obj)
		{
			Dictionary<string, object> data = obj as Dictionary<string, object>;
			if(data.ContainsKey("m_activeGeneral"))
			{
				if(data["m_activeGeneral"] is string[])
				{
					string[] arr = data["m_activeGeneral"] as string[];
					foreach (string general in arr)
					{
						TagEnum tag = Tag.GetTagFromString(general);
						if (tag != TagEnum.NULL)
						{
							m_activeGeneral.Add(tag);
						}
					}
				}
			}
		}
	
	#endregion
	
	#region GUITAR PICK
	
		/// <summary>
		/// The pick is visible only while the next state is search and at least one general is
		/// active. It shows the first general's sprite and level. Unlike FixedUpdate, this choice
		/// of list does not check GlobalVars.worldWarEnabled.
		/// </summary>
		private void ProcessGuitarPick()
		{
			List<TagEnum> activeGeneral = m_activeGeneral;
			if (!Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().battleMgr.IsWorldWar())
			{
				activeGeneral = m_worldWarGenerals;
			}
			
			if (m_stateMachine.nextState == STATE_SEARCH_FOR_ENEMY && activeGeneral.Count > 0)
			{
				EnsureGuitarPick();
				Util.EnableGameObject(m_guitarPick.gameObject);
				TagEnum activeGeneral2 = activeGeneral[0];
				int level = ec.pm.GetTroopLevel(activeGeneral2);
				string sprite = Util.GetUnitSpriteName(activeGeneral2, level, "");
				m_guitarPick.SetGeneralIcon(sprite);
				m_guitarPick.SetShieldLabel(level.ToString());
			}
			else if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
		
	
	#endregion
	
	#region generals in castle
	
	/// <summary>
	/// Before spawning starts this counts the active generals. After that it counts the generals
	/// still queued, which drops by one per spawn.
	/// </summary>
	public int GetGeneralsInCastle()
	{
		if(m_generalsToSpawn == null)
		{
			List<TagEnum> activeGeneral = GetActiveGenerals();
			if (GlobalVars.worldWarEnabled && !Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().battleMgr.IsWorldWar())
			{
				activeGeneral = GetWorldWarGenerals();
			}
			
			if(activeGeneral == null) return 0;
			return activeGeneral.Count;
		}
		
		return 	m_generalsToSpawn.Count;
	}
	
	private bool m_hasPopulatedGenerals = false;
	
	private void PopulateGenerals()
	{
		List<TagEnum> activeGeneral = GetActiveGenerals();
		if (GlobalVars.worldWarEnabled && !Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().battleMgr.IsWorldWar())
		{
			activeGeneral = GetWorldWarGenerals();
		}
		
		m_generalsToSpawn = new List<TagEnum>(activeGeneral);
		m_hasPopulatedGenerals = true;
	}
	
	/// <summary>
	/// Takes the snapshot if none exists yet, so calling this before the fight fixes the list in
	/// advance. Each general becomes a TroopModel with amount 1 at its player troop level.
	/// </summary>
	public List<TroopModel> GetUnspawnedDefenders()
	{
		List<TroopModel> returnList = new List<TroopModel>();
		
		if (!m_hasPopulatedGenerals)
		{
			PopulateGenerals();
		}
		
		for(int i=0;i<m_generalsToSpawn.Count;i++)
		{
			TagEnum general = m_generalsToSpawn[i];

			int generalAmount = 1; // always 1 for generals right now

			int generalLevel = ec.pm.GetTroopLevel(general);

			TagEnum nationType = ec.GetNation();
			TroopModel generalTroopModel = new TroopModel(general, generalLevel, nationType, generalAmount, 0);
			returnList.Add(generalTroopModel);
		}

		return returnList;
	}
	
	#endregion
}
