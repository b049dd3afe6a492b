/*
 * Runs a building that spawns defender troops in battle, using a three-state machine:
 * search_for_enemy, spawn_defender and inactive. FixedUpdate advances the lockdown, suppression
 * and spawn-cooldown timers in 130 ms steps, then ticks the machine. The search state scans
 * receivers in the building's aoe range and switches to spawning once a valid enemy appears. The
 * spawn state waits out a cooldown (the initial delay for the first wave, the spawn interval after
 * that), then releases defenders up to the wave size and the living cap, and afterwards either
 * loops back to search or goes inactive. InitOnceOnCreateNew must run before Reset or FixedUpdate,
 * because it creates the state machine that both of them use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefenderFactoryHelper
{
	/// <summary>
	/// The owning building; stats, overlay, config (through c) and the player model pm are all read
	/// through it.
	/// </summary>
	private EntityController ec;
	/// <summary>
	/// Null until InitOnceOnCreateNew builds it, and Reset and FixedUpdate dereference it without a
	/// check.
	/// </summary>
	private StateMachine m_stateMachine;
	public bool init;
	/// <summary>
	/// Milliseconds counted toward the current cooldown: FixedUpdate adds 130 per tick, less while
	/// suppressed and nothing during lockdown. Entering spawn_defender sets it back to 0.
	/// </summary>
	private int m_spawnCooldownTimeElapsed;
	private const string STATE_SEARCH_FOR_ENEMY = "search_for_enemy";
	private const string STATE_SPAWN_DEFENDER = "spawn_defender";
	private const string STATE_INACTIVE = "inactive";
	/// <summary>
	/// Tracked spawns in the current wave; compared against DefenderWaveSize to decide when the
	/// wave is over.
	/// </summary>
	private int m_defendersCreated;
	/// <summary>
	/// Count of finished continuous waves; while it is 0, SpawnTick and GetUnspawnedDefenders use
	/// the initial delay instead of the spawn interval.
	/// </summary>
	private int m_wavesCreated;
	/// <summary>
	/// Defenders spawned with tracking. Entries leave only through OnDefenderDeath or Reset, so the
	/// list can hold dead units and every count over it filters them.
	/// </summary>
	private List<EntityController> m_myDefenders;
	/// <summary>
	/// Guard set while _LookForEnemy runs; LookForEnemy returns early when it is set.
	/// </summary>
	private bool m_lookingForEnemy;
	private StatsHelper2 m_stats;
	private bool m_lockdown;
	private int m_durationLockdown;
	private int m_lockdownTimeElapsed;
	private bool m_suppressed;
	private int m_durationSuppressed;
	/// <summary>
	/// Divisor for the per-tick cooldown gain while suppressed, using integer division: 2 gives 65
	/// ms per tick and 3 gives 43.
	/// </summary>
	private int m_suppressedAmount;
	private int m_suppressedTimeElapsed;
	/// <summary>
	/// When true, the next FixedUpdate that gets past the early exits recomputes m_boostAmount
	/// once; Reset sets it back to true.
	/// </summary>
	private bool m_initBoost;
	/// <summary>
	/// Percentage points taken off both the initial delay and the spawn interval, summed from boost
	/// buildings in range by CalculateBoostAmount.
	/// </summary>
	private int m_boostAmount;
	public const bool MAKE_DEFENDERS = true;
	private const int STABLE_LEVEL_FOR_TANK_DEFENDERS = 7;
	/// <summary>
	/// Progress-bar icon name, built lazily on the first spawn tick and cleared by Reset so it is
	/// rebuilt for the current level.
	/// </summary>
	private string m_spriteName = string.Empty;
	/// <summary>
	/// False until spawn_defender has been entered once, so the first entry plays no ping or sound.
	/// Reset makes the next entry silent again.
	/// </summary>
	private bool m_overlayInitialized;
	/// <summary>
	/// Limits the missing-unique-unit log in GetDefenderType to one message per instance.
	/// </summary>
	private bool m_errorSent;

	/// <summary>
	/// Only caches the stats and creates the empty list; the state machine comes later, from
	/// InitOnceOnCreateNew.
	/// </summary>
	public DefenderFactoryHelper(EntityController ec)
	{
		this.ec = ec;
		this.m_stats = ec.GetStats();
		this.m_myDefenders = new List<EntityController>();
	}

	/// <summary>
	/// Puts the helper back at the start of a fresh search: counters, flags and the icon cache are
	/// cleared and the bar is hidden. Both currentState and nextState are set, so the machine sits
	/// in search_for_enemy directly. m_errorSent, the lockdown/suppression durations and the
	/// particle are left as they are.
	/// </summary>
	public void Reset()
	{
		this.m_stats.Reset();
		this.m_spawnCooldownTimeElapsed = 0;
		this.m_defendersCreated = 0;
		this.m_lookingForEnemy = false;
		this.m_myDefenders.Clear();
		this.m_lockdown = false;
		this.m_suppressed = false;
		this.m_overlayInitialized = false;
		this.m_stateMachine.nextState = STATE_SEARCH_FOR_ENEMY;
		this.m_stateMachine.currentState = STATE_SEARCH_FOR_ENEMY;
		this.m_wavesCreated = 0;
		this.m_initBoost = true;
		this.m_boostAmount = 0;
		Overlay overlayComponent = this.ec.GetOverlayComponent();
		this.m_spriteName = string.Empty;
		if (overlayComponent != null)
		{
			overlayComponent.SetProgressBarActive(false, TagEnum.progress_bar_defender);
		}
	}

	public bool IsUpgradable()
	{
		return true;
	}

	public bool IsLockdown()
	{
		return this.m_lockdown;
	}

	/// <summary>
	/// The duration is in seconds and is stored as milliseconds: 2.5 becomes 2500, which runs out
	/// on the 20th tick (20 × 130 = 2600). Switching off keeps the old duration.
	/// </summary>
	public void SetLockdown(bool onoff, double duration)
	{
		if (onoff)
		{
			this.m_durationLockdown = (int)(duration * 1000.0);
			this.m_lockdownTimeElapsed = 0;
		}
		this.m_lockdown = onoff;
	}

	public bool IsSuppressed()
	{
		return this.m_suppressed;
	}

	/// <summary>
	/// Each call restarts the timer and replaces the earlier divisor, so the last call wins.
	/// </summary>
	public void SetSuppressed(double duration, int amount)
	{
		this.m_durationSuppressed = (int)(duration * 1000.0);
		this.m_suppressedAmount = amount;
		this.m_suppressedTimeElapsed = 0;
		this.m_suppressed = true;
		this.ec.PlayParticle(TagEnum.building_suppressed);
	}

	/// <summary>
	/// Also checks nextState, so a transition already requested counts and is not requested again.
	/// </summary>
	private bool IsInactive()
	{
		return this.m_stateMachine.currentState == STATE_INACTIVE || this.m_stateMachine.nextState == STATE_INACTIVE;
	}

	public void FixedUpdate()
	{
		// At the peaceful home nothing runs, including the timers.
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		// Clears the suppression particle on death before the wave-size exit below, so factories
		// with no wave also lose it.
		if (this.ec.IsDead() && this.m_suppressed)
		{
			this.m_suppressed = false;
			this.ec.StopParticle(TagEnum.building_suppressed);
		}
		// A town hall without defender bonuses has a wave size of 0 and never gets past this
		// point.
		if (this.DefenderWaveSize() < 1)
		{
			return;
		}
		// Buildings that need activation wait until their battle fill reaches at least 1.
		if (this.ec.HasActivation() && this.ec.GetBattleFill() < 1)
		{
			return;
		}
		if (this.m_initBoost)
		{
			this.m_initBoost = false;
			this.CalculateBoostAmount();
		}
		// Requests inactive here as well as in the state handlers, so dying or upgrading stops
		// spawning even while lockdown holds the cooldown still.
		if (this.ec.IsDead() || this.ec.IsUpgrading())
		{
			if (!this.IsInactive())
			{
				this.m_stateMachine.nextState = STATE_INACTIVE;
			}
		}
		if (this.m_suppressed)
		{
			this.m_suppressedTimeElapsed += 130;
			if (this.m_suppressedTimeElapsed >= this.m_durationSuppressed)
			{
				this.m_suppressed = false;
				this.ec.StopParticle(TagEnum.building_suppressed);
			}
		}
		// Lockdown freezes the spawn cooldown completely; suppression still counts down at the
		// same time because the check above is separate.
		if (this.m_lockdown)
		{
			this.m_lockdownTimeElapsed += 130;
			if (this.m_lockdownTimeElapsed >= this.m_durationLockdown)
			{
				this.m_lockdown = false;
			}
		}
		else if (this.m_suppressed)
		{
			this.m_spawnCooldownTimeElapsed += 130 / this.m_suppressedAmount;
		}
		else
		{
			this.m_spawnCooldownTimeElapsed += 130;
		}
		// Ticks after the timers are advanced, so SpawnTick sees this tick's cooldown progress.
		this.m_stateMachine.Tick();
	}

	private void LookForEnemy()
	{
		if (this.m_lookingForEnemy)
		{
			return;
		}
		this._LookForEnemy();
	}

	/// <summary>
	/// True if any player troop is a ground unit or an air-hover unit; purely airborne troops alone
	/// do not wake the factory.
	/// </summary>
	private bool IsGroundUnitDeployed()
	{
		IList<EntityController> troops = Main.GetInstance().tagQuery.Get(TagEnum.player_troop);
		using (IEnumerator<EntityController> enumerator = troops.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController troop = enumerator.Current;
				if (troop.HasTag(TagEnum.ground_unit) || troop.IsAirHoverUnit())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Takes the first receiver in range that is not this building, not a defender, not tagged
	/// defender_factory_stealth and not dead, and that matches while some ground or hover troop is
	/// deployed. Finding none leaves the state unchanged, so the search repeats on the next tick.
	/// </summary>
	private void _LookForEnemy()
	{
		bool enemyFound = false;
		this.m_lookingForEnemy = true;
		using (IEnumerator<EntityController> enumerator = Main.GetInstance().aoeManager.GetReceiversInRange(this.ec, true)._foreach<EntityController>().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController receiver = enumerator.Current;
				if (!(receiver == this.ec.gameObject) && !receiver.GetTagComponent().HasTag(TagEnum.defender) && !receiver.GetTagComponent().HasTag(TagEnum.defender_factory_stealth) && this.IsGroundUnitDeployed() && !Util.IsDead(receiver))
				{
					enemyFound = true;
					break;
				}
			}
		}
		if (enemyFound)
		{
			this.m_stateMachine.nextState = STATE_SPAWN_DEFENDER;
			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
			{
				// The replay key joins the entity id and the battle id with no separator.
				Main.GetInstance().replayTester.RecordReplayCall("defender_factory_triggered", this.ec.entityId.ToString() + this.ec.battleId.ToString());
			}
		}
		this.m_lookingForEnemy = false;
	}

	/// <summary>
	/// Registers the building as an aoe source over GetRange, with target flags from the config's
	/// targetType; _LookForEnemy relies on this to get any receivers.
	/// </summary>
	public void OnAddedToSimulation()
	{
		AoeManager.PossibleTargets possibleTargetFlags = AoeManager.GetPossibleTargetFlags(this.Config().targetType);
		Main.GetInstance().aoeManager.RegisterAoeSource(this.ec, possibleTargetFlags, 0f, this.GetRange());
	}

	/// <summary>
	/// Hides the bar, zeroes its slider and builds the state machine. The handlers capture the
	/// overlay fetched at this moment. Within this class only Reset moves the machine out of
	/// inactive.
	/// </summary>
	public void InitOnceOnCreateNew()
	{
		Overlay overlay = this.ec.GetOverlayComponent();
		if (overlay != null)
		{
			overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
			if (overlay.progressBar != null)
			{
				UISlider slider = overlay.progressBar.GetComponent<UISlider>();
				if (slider != null)
				{
					slider.value = 0f;
				}
			}
		}
		this.m_stateMachine = new StateMachine();
		this.m_stateMachine.register("search_for_enemy", StateMachine.ON_TICK, delegate
		{
			if (this.ec.IsDead() || this.ec.IsUpgrading())
			{
				this.m_stateMachine.nextState = STATE_INACTIVE;
				return;
			}
			// Lockdown pauses the search itself, not only the cooldown.
			if (this.m_lockdown)
			{
				return;
			}
			if (!this.m_lookingForEnemy)
			{
				this.LookForEnemy();
			}
		});
		this.m_stateMachine.register("spawn_defender", StateMachine.ON_ENTER, delegate
		{
			// Each wave starts with a zero count and a zero cooldown, so continuous waves wait a
			// full spawn interval from the moment of re-entry.
			this.m_defendersCreated = 0;
			this.m_spawnCooldownTimeElapsed = 0;
			if (overlay != null)
			{
				overlay.SetProgressBarActive(true, TagEnum.progress_bar_defender);
			}
			if (this.m_overlayInitialized)
			{
				ParticleEffectsMgr.instance.Play(TagEnum.garrison_ping, this.ec);
				AudioMgr.Play(TagEnum.defender_troop_deployed);
			}
			this.m_overlayInitialized = true;
		});
		this.m_stateMachine.register("spawn_defender", StateMachine.ON_TICK, delegate
		{
			this.SpawnTick();
		});
		this.m_stateMachine.register("inactive", StateMachine.ON_ENTER, delegate
		{
			if (overlay != null && overlay.progressBar != null && overlay.progressBar.activeSelf)
			{
				overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
			}
		});
	}

	/// <summary>
	/// Builds an entity of the current defender type and level without positioning it, adding it to
	/// the simulation or tracking it.
	/// </summary>
	public EntityController GetSpawnedDefender()
	{
		EntityController defender = GameObjectFactory.CreateEntityByConfig(this.GetDefenderType(), this.ec.pm);
		defender.SetLevel(this.GetDefenderLevel());
		return defender;
	}

	/// <summary>
	/// Handles one spawn-state tick: checks for death or upgrade, fills the icon cache, then either
	/// advances the progress bar or spawns at most one defender, and finally checks whether the
	/// wave is over.
	/// </summary>
	private void SpawnTick()
	{
		if (this.ec.IsDead() || this.ec.IsUpgrading())
		{
			this.m_stateMachine.nextState = STATE_INACTIVE;
			return;
		}
		if (string.IsNullOrEmpty(this.m_spriteName))
		{
			// The icon level is offset by type: a soldier adds 1 and a bazooka adds 4. For unique
			// units GetDefenderType returns a defender_unique_ tag, so only the soldier fallback
			// below adds 1.
			int iconLevel = this.GetDefenderLevel();
			if (this.GetDefenderType() == TagEnum.defender_soldier)
			{
				iconLevel++;
			}
			else if (this.GetDefenderType() == TagEnum.defender_bazooka)
			{
				iconLevel += 4;
			}
			if (this.Config().defenderType == TagEnum.defender_unique_unit)
			{
				TagEnum nation = this.ec.pm.GetNation();
				NationConfig nationConfig = NationConfig.Get(nation);
				TagEnum unitType = nationConfig.uniqueUnit;
				if (unitType == TagEnum.NULL)
				{
					unitType = TagEnum.soldier;
				}
				if (unitType == TagEnum.soldier)
				{
					iconLevel++;
				}
				this.m_spriteName = Util.GetUnitSpriteName(unitType, iconLevel, Tag.GetStringFromTag(this.ec.GetNation()));
			}
			else
			{
				this.m_spriteName = Util.GetUnitSpriteName(this.GetDefenderType(), iconLevel, Tag.GetStringFromTag(this.ec.GetNation()));
			}
		}
		int cooldownMs = 0;
		// Example: an initial delay of 3 s gives 3000 ms. After 10 ticks 1300 ms have passed, 1700
		// ms remain, and the slider shows 1 − 1700/3000 ≈ 0.43.
		if (this.m_wavesCreated < 1 && this.GetInitialDelay() > 0f)
		{
			cooldownMs = (int)(this.GetInitialDelay() * 1000f);
		}
		else
		{
			cooldownMs = (int)(this.GetSpawnInterval() * 1000f);
		}
		if (this.m_spawnCooldownTimeElapsed < cooldownMs)
		{
			int remainingMs = cooldownMs - this.m_spawnCooldownTimeElapsed;
			if (this.m_overlayInitialized)
			{
				Overlay overlayComponent = this.ec.GetOverlayComponent();
				if (overlayComponent != null && overlayComponent.progressBar != null)
				{
					overlayComponent.SetProgressBarIcon(this.m_spriteName, "isSpriteMedium");
					UISlider slider = overlayComponent.progressBar.GetComponent<UISlider>();
					if (slider != null)
					{
						slider.value = Mathf.Max(0f, 1f - (float)remainingMs / (float)cooldownMs);
					}
				}
			}
		}
		else if (this.CanCreateDefenders())
		{
			// The cooldown is not reset after a spawn, so the rest of the wave comes out one per
			// tick for as long as CanCreateDefenders holds.
			this.SpawnDefender(true);
		}
		// The wave ends only when the cooldown was strictly exceeded and enough defenders were
		// made. While the living cap blocks spawning, the state stays here and waits.
		if (this.m_spawnCooldownTimeElapsed > cooldownMs && this.m_defendersCreated >= this.DefenderWaveSize())
		{
			if (this.Config().continous)
			{
				this.m_lookingForEnemy = false;
				Overlay overlayComponent = this.ec.GetOverlayComponent();
				if (overlayComponent != null)
				{
					overlayComponent.SetProgressBarActive(false, TagEnum.progress_bar_defender);
				}
				this.m_stateMachine.nextState = STATE_SEARCH_FOR_ENEMY;
				this.m_wavesCreated++;
			}
			else
			{
				this.m_stateMachine.nextState = STATE_INACTIVE;
			}
		}
	}

	public DefenderFactoryHelperConfig Config()
	{
		return this.ec.c.defenderFactoryHelperConfig;
	}

	/// <summary>
	/// Blocks spawning during lockdown, after the wave is complete, or while tracked living
	/// defenders are at the cap.
	/// </summary>
	private bool CanCreateDefenders()
	{
		return !this.m_lockdown && this.m_defendersCreated < this.DefenderWaveSize() && this.NumLivingDefenders() < this.MaxDefenders();
	}

	/// <summary>
	/// A single-wave factory is capped at its wave size. A continuous one starts from the max stat,
	/// adds the tech bonus for its tower tag, and adds the base or boosted effect of each power
	/// plant whose range check passes.
	/// </summary>
	public int MaxDefenders()
	{
		if (!this.Config().continous)
		{
			return this.DefenderWaveSize();
		}
		int maxDefenders = this.ec.GetMaxStats().Get(this.GetMaxDefendersTag());
		int bunkerBonus = 0;
		if (this.ec.GetTagComponent().HasTag(TagEnum.defender_tower_soldier))
		{
			maxDefenders += this.ec.pm.GetTotalStat(TagEnum.TECH_GARRISON_DEFENDER_BONUS);
		}
		if (this.ec.GetTagComponent().HasTag(TagEnum.defender_tower_cavalry))
		{
			maxDefenders += this.ec.pm.GetTotalStat(TagEnum.TECH_STABLE_DEFENDER_BONUS);
		}
		if (this.ec.GetTagComponent().HasTag(TagEnum.defender_tower_elite))
		{
			bunkerBonus += this.ec.pm.GetTotalStat(TagEnum.TECH_BUNKER_DEFENDER_BONUS);
			maxDefenders += bunkerBonus;
		}
		IList<EntityController> powerPlants = Main.GetInstance().tagQuery.Get(TagEnum.power_plant);
		using (IEnumerator<EntityController> enumerator = powerPlants.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController powerPlant = enumerator.Current;
				if (Util.AttackerRangeCheck(this.ec, powerPlant, powerPlant.GetRange()))
				{
					if (powerPlant.IsBoosted())
					{
						maxDefenders += powerPlant.GetPowerPlantBoostedEffect(this.ec.entityId, TagEnum.power_plant_max_defenders_boosted);
					}
					else
					{
						maxDefenders += powerPlant.GetPowerPlantBaseEffect(this.ec.entityId, TagEnum.power_plant_max_defenders);
					}
				}
			}
		}
		return maxDefenders;
	}

	/// <summary>
	/// Example for a town hall: a stat of 0, BONUS_DEFENDERS 2, a per-age bonus of 1 and age 3 give
	/// 0 + 2 + 3 = 5.
	/// </summary>
	private int DefenderWaveSize()
	{
		int waveSize = this.ec.GetStats().Get(this.GetNumDefendersTag());
		if (this.ec.GetTagComponent().HasTag(TagEnum.town_hall))
		{
			waveSize += this.ec.pm.GetTotalStat(TagEnum.BONUS_DEFENDERS);
			waveSize += this.ec.pm.GetTotalStat(TagEnum.BONUS_DEFENDERS_PER_AGE) * this.ec.pm.GetAge();
		}
		return waveSize;
	}

	/// <summary>
	/// Town halls and wonders use the highest garrison defender level, taken from Util at home and
	/// from battleMgr in battle; other buildings read their own level stat.
	/// </summary>
	private int GetDefenderLevel()
	{
		TagEnum defenderLevelName = this.GetDefenderLevelName();
		if (this.ec.GetTagComponent().HasTag(TagEnum.town_hall) || this.ec.GetTagComponent().HasTag(TagEnum.wonder))
		{
			if (Main.GetInstance().IsAtPeacefulHome())
			{
				return Util.GetHighestGarrisonDefenderLevel();
			}
			return Main.GetInstance().battleMgr.GetHighestGarrisonDefenderLevel();
		}
		else
		{
			return this.ec.GetStats().Get(defenderLevelName);
		}
	}

	/// <summary>
	/// Scales the config delay by a percent. Example: 10 s with boost 10, leader 5 and tower 5
	/// gives percent 80, so 8 s, then it is raised to GlobalVars.minDefenderFactoryInitialDelay.
	/// The attacker's increase artifact is subtracted from the reduction, so it can push the
	/// percent above 100.
	/// </summary>
	private float GetInitialDelay()
	{
		float delay = this.Config().initialDelay;
		float towerBonus = 0f;
		float leaderBonus = 0f;
		if (this.ec.HasTag(TagEnum.defender_tower_cavalry) || this.ec.HasTag(TagEnum.defender_tower_soldier))
		{
			leaderBonus = this.ec.pm.GetTotalStat(TagEnum.TECH_LEADER_SALADIN);
		}
		if (this.ec.HasTag(TagEnum.defender_tower_cavalry))
		{
			towerBonus += this.ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_TOWER_CAV_INITIAL_INTERVAL_BONUS);
		}
		if (this.ec.HasTag(TagEnum.defender_tower_soldier))
		{
			towerBonus += this.ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_TOWER_SOLDIER_INITIAL_INTERVAL_BONUS);
		}
		float artifactBonus = this.ec.pm.GetTotalStat(TagEnum.artifactMod_ReducedSpawnTime_Defenders);
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			artifactBonus -= Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.artifactMod_IncreaseSpawnTime_Defenders);
		}
		float percent = 100f - (float)this.m_boostAmount - (leaderBonus + towerBonus + artifactBonus);
		delay *= percent / 100f;
		delay = Mathf.Max((float)GlobalVars.minDefenderFactoryInitialDelay, delay);
		return delay;
	}

	/// <summary>
	/// Subtracts the stat reduction first, then applies the same percent scaling. Example: 30 − 5 =
	/// 25 s, at percent 80 it becomes 20 s, and the result is never below 10 s.
	/// </summary>
	private float GetSpawnInterval()
	{
		float interval = this.Config().spawnInterval - this.ec.GetStats().Get(this.GetSpawnIntervalTag());
		float leaderBonus = 0f;
		float wonderBonus = 0f;
		if (this.ec.HasTag(TagEnum.wonder_colosseum))
		{
			wonderBonus = this.ec.pm.GetTotalStat(TagEnum.TECH_WONDER_DEFENDER_INTERVAL_BONUS);
		}
		if (this.ec.HasTag(TagEnum.defender_tower_cavalry) || this.ec.HasTag(TagEnum.defender_tower_soldier))
		{
			leaderBonus = this.ec.pm.GetTotalStat(TagEnum.TECH_LEADER_SALADIN);
		}
		float artifactBonus = this.ec.pm.GetTotalStat(TagEnum.artifactMod_ReducedSpawnTime_Defenders);
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			artifactBonus -= Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.artifactMod_IncreaseSpawnTime_Defenders);
		}
		float percent = 100f - (float)this.m_boostAmount - (leaderBonus + wonderBonus + artifactBonus);
		interval *= percent / 100f;
		interval = Mathf.Max(10f, interval);
		return interval;
	}

	/// <summary>
	/// Places the defender at a random point on the edge of the building's bounds, shrunk by 1.25,
	/// and sets its level, attack mode and creating factory before adding it to the simulation.
	/// With track set, it counts toward the wave and the cap and charges a battle use on activation
	/// buildings.
	/// </summary>
	private EntityController SpawnDefender(bool track = true)
	{
		EntityController defender = GameObjectFactory.CreateEntityByConfig(this.GetDefenderType(), this.ec.pm);
		Bounds bounds = this.ec.isobody.GetBounds();
		bounds.Expand(-1.25f);
		defender.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(bounds, false));
		defender.SetLevel(this.GetDefenderLevel());
		defender.SetAttackMode(true);
		defender.SetCreatingFactory(this.ec);
		if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
		{
			Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", string.Concat(new string[]
			{
				defender.entityId.ToString(),
				defender.battleId.ToString(),
				" ",
				defender.isobody.position.x.ToString(),
				" ",
				defender.isobody.position.y.ToString()
			}));
		}
		Main.GetInstance().AddToSimulation(defender);
		Main.GetInstance().battleMgr.RecordDefenderCreation();
		if (track)
		{
			this.m_defendersCreated++;
			this.m_myDefenders.Add(defender);
			if (this.ec.HasActivation())
			{
				this.ec.ChargeBattleUse();
			}
		}
		return defender;
	}

	/// <summary>
	/// Spawns untracked defenders, which count toward neither the wave nor the living cap. It
	/// returns an empty list when the activation fill is below 1 or the entity reports lockdown.
	/// </summary>
	public List<EntityController> SpawnExtraDefenders(int count)
	{
		List<EntityController> defenders = new List<EntityController>();
		if ((this.ec.HasActivation() && this.ec.GetFillLevel() < 1) || this.ec.IsLockdown())
		{
			return defenders;
		}
		for (int i = 0; i < count; i++)
		{
			defenders.Add(this.SpawnDefender(false));
		}
		return defenders;
	}

	/// <summary>
	/// The use charge happens even for defenders that are not in the tracked list.
	/// </summary>
	public void OnDefenderDeath(EntityController defender)
	{
		if (this.m_myDefenders.Contains(defender))
		{
			this.m_myDefenders.Remove(defender);
		}
		if (this.ec.HasActivation())
		{
			this.ec.ChargeUse();
		}
	}

	/// <summary>
	/// Counts tracked entries that are alive and still carry the defender tag.
	/// </summary>
	private int NumLivingDefenders()
	{
		int living = 0;
		using (List<EntityController>.Enumerator enumerator = this.m_myDefenders.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController defender = enumerator.Current;
				if (!defender.IsDead() && defender.GetTagComponent().HasTag(TagEnum.defender))
				{
					living++;
				}
			}
		}
		return living;
	}

	/// <summary>
	/// Sums over every tracked entry, dead ones included; untracked extras are left out.
	/// </summary>
	public float GetTotalDamageDealt()
	{
		float total = 0f;
		using (List<EntityController>.Enumerator enumerator = this.m_myDefenders.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController defender = enumerator.Current;
				total += defender.GetTroopHelper().GetTotalDamageDealt();
			}
		}
		return total;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		// A town hall without either bonus, or an unfinished building, shows no defender rows.
		if (this.ec.GetTagComponent().HasTag(TagEnum.town_hall) && this.ec.pm.GetTotalStat(TagEnum.BONUS_DEFENDERS) < 1 && this.ec.pm.GetTotalStat(TagEnum.BONUS_DEFENDERS_PER_AGE) < 1)
		{
			return;
		}
		if (!this.ec.IsConstructed())
		{
			return;
		}
		InfoBarData defenderTypeData = new InfoBarData
		{
			current = 1f,
			max = 1f,
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defender_type"),
			title = TroopConfig.GetDisplayName(this.GetDefenderType(), this.ec.GetNation(), this.GetDefenderLevel()),
			spriteId = "icon_action_defender_type"
		};
		infoBarDataList.Add(defenderTypeData);
		InfoBarData waveSizeData = new InfoBarData
		{
			current = 1f,
			max = 1f,
			subtitle = (!this.Config().continous ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_single_wave") : ((this.ec.HasTag(TagEnum.defender_tower_cavalry) && this.ec.GetLevel() >= STABLE_LEVEL_FOR_TANK_DEFENDERS) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_tank_wave_size") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_wave_size"))),
			title = NumericFormatter.ToDelimitedString((long)this.DefenderWaveSize()),
			spriteId = "icon_action_wave_size"
		};
		infoBarDataList.Add(waveSizeData);
		if (this.Config().continous)
		{
			InfoBarData maxDefendersData = new InfoBarData
			{
				current = 1f,
				max = 1f,
				subtitle = ((this.ec.HasTag(TagEnum.defender_tower_cavalry) && this.ec.GetLevel() >= STABLE_LEVEL_FOR_TANK_DEFENDERS) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_max_tank_defenders") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_max_defenders")),
				title = NumericFormatter.ToDelimitedString((long)this.MaxDefenders()),
				spriteId = "icon_action_max_defenders"
			};
			infoBarDataList.Add(maxDefendersData);
		}
		// Refreshes the boost before the delay rows so they reflect current boosters; this also
		// overwrites the value FixedUpdate uses.
		this.CalculateBoostAmount();
		if (this.GetInitialDelay() > 0f)
		{
			InfoBarData initialDelayData = new InfoBarData
			{
				current = 1f,
				max = 1f,
				subtitle = (this.Config().continous ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_initial_delay") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_delay")),
				title = UIMarkup.GetTimeString(this.GetInitialDelay(), false),
				spriteId = "icon_action_initial_delay"
			};
			infoBarDataList.Add(initialDelayData);
		}
		if (this.Config().continous)
		{
			InfoBarData creationIntervalData = new InfoBarData
			{
				current = 1f,
				max = 1f,
				subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_creation_interval"),
				title = UIMarkup.GetTimeString(this.GetSpawnInterval(), false),
				spriteId = "icon_action_creation_interval"
			};
			infoBarDataList.Add(creationIntervalData);
		}
	}

	/// <summary>
	/// Builds upgrade-preview rows. A positive next-level change is shown as changedAmount; a
	/// negative one is added to the current value and shown highlighted in the title. The tank
	/// wording is chosen from level + 1, so a level-6 cavalry tower already previews tank text.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		if (this.ec.GetTagComponent().HasTag(TagEnum.town_hall) && this.ec.pm.GetTotalStat(TagEnum.BONUS_DEFENDERS) < 1)
		{
			return;
		}
		int defenderLevel = this.GetDefenderLevel();
		TagEnum defenderLevelName = this.GetDefenderLevelName();
		int nextLevelAmount = this.ec.GetNextLevelAmount(defenderLevelName);
		int maxLevelAmount = this.ec.GetMaxLevelAmount(defenderLevelName);
		InfoBarData defenderTypeData = new InfoBarData
		{
			current = (float)defenderLevel,
			max = (float)maxLevelAmount,
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defender_type"),
			title = ((nextLevelAmount > 0) ? (UIMarkup.upgradeColor + TroopConfig.GetDisplayName(this.GetDefenderType(), this.ec.GetNation(), defenderLevel + nextLevelAmount) + UIMarkup.endMarkup) : TroopConfig.GetDisplayName(this.GetDefenderType(), this.ec.GetNation(), defenderLevel)),
			spriteId = "icon_action_defender_type"
		};
		infoBarDataList.Add(defenderTypeData);
		int waveSize = this.DefenderWaveSize();
		int nextLevelAmount2 = this.ec.GetNextLevelAmount(this.GetNumDefendersTag());
		int maxLevelAmount2 = this.ec.GetMaxLevelAmount(this.GetNumDefendersTag());
		int nextLevel = this.ec.GetLevel() + 1;
		InfoBarData waveSizeData = new InfoBarData
		{
			current = (float)waveSize,
			max = (float)maxLevelAmount2,
			subtitle = ((this.ec.HasTag(TagEnum.defender_tower_cavalry) && nextLevel >= STABLE_LEVEL_FOR_TANK_DEFENDERS) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_tank_wave_size") : (!this.Config().continous ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_single_wave") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_wave_size"))),
			title = this.DefenderWaveSize().ToString(),
			changedAmount = ((nextLevelAmount2 > 0) ? nextLevelAmount2.ToString() : null),
			spriteId = "icon_action_wave_size"
		};
		if (nextLevelAmount2 < 0)
		{
			int upgradedWaveSize = this.DefenderWaveSize() + nextLevelAmount2;
			waveSizeData.title = UIMarkup.upgradeColor + upgradedWaveSize.ToString() + UIMarkup.endMarkup;
		}
		infoBarDataList.Add(waveSizeData);
		int maxDefenders = this.MaxDefenders();
		int nextLevelAmount3 = this.ec.GetNextLevelAmount(this.GetMaxDefendersTag());
		int maxLevelAmount3 = this.ec.GetMaxLevelAmount(this.GetMaxDefendersTag());
		if (this.Config().continous)
		{
			InfoBarData maxDefendersData = new InfoBarData
			{
				current = (float)maxDefenders,
				max = (float)maxLevelAmount3,
				subtitle = ((this.ec.HasTag(TagEnum.defender_tower_cavalry) && nextLevel >= STABLE_LEVEL_FOR_TANK_DEFENDERS) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_max_tank_defenders") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_max_defenders")),
				title = this.MaxDefenders().ToString(),
				changedAmount = ((nextLevelAmount3 > 0) ? nextLevelAmount3.ToString() : null),
				spriteId = "icon_action_max_defenders"
			};
			if (nextLevelAmount3 < 0)
			{
				int upgradedMaxDefenders = this.MaxDefenders() + nextLevelAmount3;
				maxDefendersData.title = UIMarkup.upgradeColor + upgradedMaxDefenders.ToString() + UIMarkup.endMarkup;
			}
			infoBarDataList.Add(maxDefendersData);
		}
		// Unlike FillInfoBarDataList, this row is added even when the initial delay is 0.
		InfoBarData initialDelayData = new InfoBarData
		{
			current = 1f,
			max = 1f,
			subtitle = (this.Config().continous ? Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_initial_delay") : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_delay")),
			title = UIMarkup.GetTimeString(this.GetInitialDelay(), false),
			spriteId = "icon_action_initial_delay"
		};
		infoBarDataList.Add(initialDelayData);
		if (!this.ec.HasTag(TagEnum.town_hall) && this.Config().continous)
		{
			this.CalculateBoostAmount();
			int nextLevelAmount4 = this.ec.GetNextLevelAmount(this.GetSpawnIntervalTag());
			// The bar's maximum is the config interval plus the max-level reduction amount;
			// negativeChange is set whenever the next level's reduction is positive.
			double maxInterval = (double)(this.Config().spawnInterval + (float)this.ec.GetMaxLevelAmount(this.GetSpawnIntervalTag()));
			InfoBarData creationIntervalData = new InfoBarData
			{
				current = this.GetSpawnInterval(),
				max = (float)maxInterval,
				subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_creation_interval"),
				title = UIMarkup.GetTimeString(this.GetSpawnInterval(), false),
				changedAmount = ((nextLevelAmount4 > 0) ? UIMarkup.GetTimeString(nextLevelAmount4, false) : null),
				spriteId = "icon_action_creation_interval"
			};
			if (nextLevelAmount4 > 0)
			{
				creationIntervalData.negativeChange = 1;
			}
			infoBarDataList.Add(creationIntervalData);
		}
	}

	/// <summary>
	/// Example: an aggro range of 5 and attack-bound extents.x of 2.3 give 5 + 3 = 8.
	/// </summary>
	public int GetRange()
	{
		Bounds attackBounds = this.ec.GetAttackBounds();
		return this.Config().aggroRange + (int)Mathf.Ceil(attackBounds.extents.x);
	}

	/// <summary>
	/// Starts from 0, so repeated calls replace the value rather than add to it; only boost
	/// buildings passing the range check contribute.
	/// </summary>
	private void CalculateBoostAmount()
	{
		this.m_boostAmount = 0;
		IList<EntityController> boosters = Main.GetInstance().tagQuery.Get(TagEnum.boost);
		using (IEnumerator<EntityController> enumerator = boosters.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController booster = enumerator.Current;
				if (Util.AttackerRangeCheck(this.ec, booster, booster.GetRange()))
				{
					this.m_boostAmount += booster.GetBoostAmount(TagEnum.boost_defender_spawn_time, TagEnum.NULL);
				}
			}
		}
	}

	/// <summary>
	/// Unique defenders map to a "defender_unique_" tag built from the nation's unique unit,
	/// falling back to soldier, with one severe log per instance.
	/// </summary>
	private TagEnum GetDefenderType()
	{
		if (this.Config().defenderType == TagEnum.defender_unique_unit)
		{
			TagEnum nation = this.ec.pm.GetNation();
			NationConfig nationConfig = NationConfig.Get(nation);
			TagEnum uniqueUnit = nationConfig.uniqueUnit;
			if (uniqueUnit == TagEnum.NULL)
			{
				uniqueUnit = TagEnum.soldier;
				if (!this.m_errorSent)
				{
					this.m_errorSent = true;
					DBG.Log("NULL DEFENDER TYPE FOUND REPLACING WITH SOLDIER: Nation is " + Tag.GetStringFromTag(nation), DBG.LogSeverity.SEVERE);
				}
			}
			return Tag.GetTagFromString("defender_unique_" + Tag.GetStringFromTag(uniqueUnit));
		}
		return this.Config().defenderType;
	}

	/// <summary>
	/// For non-unique types the enum value is turned into its name and given the "_level" suffix.
	/// </summary>
	private TagEnum GetDefenderLevelName()
	{
		if (this.Config().defenderType == TagEnum.defender_unique_unit)
		{
			TagEnum nation = this.ec.pm.GetNation();
			NationConfig nationConfig = NationConfig.Get(nation);
			TagEnum uniqueUnit = nationConfig.uniqueUnit;
			if (uniqueUnit == TagEnum.NULL)
			{
				uniqueUnit = TagEnum.soldier;
			}
			return Tag.GetTagFromString("defender_unique_" + Tag.GetStringFromTag(uniqueUnit) + "_level");
		}
		return Tag.GetTagFromString(this.GetDefenderType() + "_level");
	}

	/// <summary>
	/// Unique types use an upper-cased per-unit stat name, with the same soldier fallback as
	/// GetDefenderType.
	/// </summary>
	private TagEnum GetNumDefendersTag()
	{
		if (this.Config().defenderType == TagEnum.defender_unique_unit)
		{
			TagEnum nation = this.ec.pm.GetNation();
			NationConfig nationConfig = NationConfig.Get(nation);
			TagEnum uniqueUnit = nationConfig.uniqueUnit;
			if (uniqueUnit == TagEnum.NULL)
			{
				uniqueUnit = TagEnum.soldier;
			}
			return Tag.GetTagFromString("NUM_UNIQUE_" + Tag.GetStringFromTag(uniqueUnit).ToUpper() + "_DEFENDERS");
		}
		return TagEnum.NUM_DEFENDERS;
	}

	private TagEnum GetMaxDefendersTag()
	{
		if (this.Config().defenderType == TagEnum.defender_unique_unit)
		{
			TagEnum nation = this.ec.pm.GetNation();
			NationConfig nationConfig = NationConfig.Get(nation);
			TagEnum uniqueUnit = nationConfig.uniqueUnit;
			if (uniqueUnit == TagEnum.NULL)
			{
				uniqueUnit = TagEnum.soldier;
			}
			return Tag.GetTagFromString("UNIQUE_" + Tag.GetStringFromTag(uniqueUnit).ToUpper() + "_DEFENDERS");
		}
		return TagEnum.DEFENDERS;
	}

	private TagEnum GetSpawnIntervalTag()
	{
		if (this.Config().defenderType == TagEnum.defender_unique_unit)
		{
			TagEnum nation = this.ec.pm.GetNation();
			NationConfig nationConfig = NationConfig.Get(nation);
			TagEnum uniqueUnit = nationConfig.uniqueUnit;
			if (uniqueUnit == TagEnum.NULL)
			{
				uniqueUnit = TagEnum.soldier;
			}
			return Tag.GetTagFromString("UNIQUE_" + Tag.GetStringFromTag(uniqueUnit).ToUpper() + "_SPAWN_INTERVAL_REDUCTION");
		}
		return TagEnum.SPAWN_INTERVAL_REDUCTION;
	}

	/// <summary>
	/// Uses the same cooldown choice as SpawnTick. When the factory is not spawning, or is still
	/// cooling down, it returns one entry whose count is the free capacity limited to the wave
	/// size: a cap of 6, 4 living and a wave of 3 give 2. Otherwise the list is empty.
	/// </summary>
	public List<TroopModel> GetUnspawnedDefenders()
	{
		List<TroopModel> pending = new List<TroopModel>();
		int cooldownMs = 0;
		if (this.m_wavesCreated < 1 && this.GetInitialDelay() > 0f)
		{
			cooldownMs = (int)(this.GetInitialDelay() * 1000f);
		}
		else
		{
			cooldownMs = (int)(this.GetSpawnInterval() * 1000f);
		}
		if (this.m_stateMachine.currentState != STATE_SPAWN_DEFENDER || this.m_spawnCooldownTimeElapsed < cooldownMs)
		{
			TagEnum defenderType = this.GetDefenderType();
			int count = Math.Min(this.MaxDefenders() - this.NumLivingDefenders(), this.DefenderWaveSize());
			int defenderLevel = this.GetDefenderLevel();
			TagEnum nation = this.ec.GetNation();
			pending.Add(new TroopModel(defenderType, defenderLevel, nation, count, 0, -1));
		}
		return pending;
	}
}
