/*
 * Spawns a building's donated troops as defenders once an enemy comes within range. FixedUpdate
 * checks that there is something to spawn (world-war donated troop spells for a stronghold, the
 * player's donated troops otherwise). It then advances the lockdown or spawn-cooldown timer and
 * ticks a state machine that moves from search_for_enemy to spawn_defender to inactive. Spawning
 * fills m_defenders and raises m_spawnDefenders, after which CreateDefenders puts one entity into
 * the battle per tick until the list is empty. InitOnceOnCreateNew must run before Reset and
 * FixedUpdate, since both use the state machine it builds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DonatedDefendersHelper
{
	private EntityController ec;

	private StateMachine m_stateMachine;

	public bool init;

	/// <summary>
	/// Milliseconds since spawn_defender was entered; grows by 130 per tick only while not in
	/// lockdown.
	/// </summary>
	private int m_spawnCooldownTimeElapsed;

	/// <summary>
	/// Every entity this helper has put into the battle, kept so their damage can be summed.
	/// </summary>
	private List<EntityController> m_spawnedDefenders = new List<EntityController>();

	private const string STATE_SEARCH_FOR_ENEMY = "search_for_enemy";

	private const string STATE_SPAWN_DEFENDER = "spawn_defender";

	private const string STATE_INACTIVE = "inactive";

	/// <summary>
	/// Guards _LookForEnemy against being entered again while a scan is in progress.
	/// </summary>
	private bool m_lookingForEnemy;

	private StatsHelper2 m_stats;

	private bool m_lockdown;

	/// <summary>
	/// Lockdown length in milliseconds, compared against m_lockdownTimeElapsed.
	/// </summary>
	private int m_durationLockdown;

	private int m_lockdownTimeElapsed;

	/// <summary>
	/// While set, each FixedUpdate spawns one entity from m_defenders; it is cleared by the first
	/// tick that finds the list empty.
	/// </summary>
	private bool m_spawnDefenders;

	/// <summary>
	/// Queue of troop models still to spawn; index 0 is always the next one.
	/// </summary>
	private List<TroopModel> m_defenders;

	/// <summary>
	/// Stops GetUnspawnedDefenders from refilling the queue once spawning has begun, so an emptied
	/// queue stays empty.
	/// </summary>
	private bool m_hasSpawnedDefenders;

	/// <summary>
	/// Starts false, so the null and missing-data errors in FixedUpdate are logged only after
	/// Reset, and at most once until the next Reset.
	/// </summary>
	private bool m_shouldSendSplunkLog;

	public DonatedDefendersHelper(EntityController ec)
	{
		this.ec = ec;
		m_stats = ec.GetStats();
		m_defenders = new List<TroopModel>();
	}

	public void Reset()
	{
		m_stats.Reset();
		m_lookingForEnemy = false;
		m_lockdown = false;
		// Both states are written so the machine restarts in searching without running a pending
		// transition; within this class this is the only way back out of inactive.
		m_stateMachine.nextState = "search_for_enemy";
		m_stateMachine.currentState = "search_for_enemy";
		m_spawnedDefenders.Clear();
		m_spawnDefenders = false;
		m_defenders.Clear();
		m_hasSpawnedDefenders = false;
		m_shouldSendSplunkLog = true;
	}

	public bool IsLockdown()
	{
		return m_lockdown;
	}

	public void SetLockdown(bool onoff, double duration)
	{
		if (onoff)
		{
			// Seconds become milliseconds so the duration matches the 130 added per tick; for
			// example 1.0 gives 1000, which is reached on the 8th tick (1040).
			m_durationLockdown = (int)(duration * 1000.0);
			m_lockdownTimeElapsed = 0;
		}
		m_lockdown = onoff;
	}

	private bool IsInactive()
	{
		// A pending switch to inactive counts too, so the state is not requested again.
		return m_stateMachine.currentState == "inactive" || m_stateMachine.nextState == "inactive";
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		if (ec == null)
		{
			if (m_shouldSendSplunkLog)
			{
				DBG.Log("EntityController in DonatedDefendersHelper is null!", DBG.LogSeverity.ERROR);
				m_shouldSendSplunkLog = false;
			}
			return;
		}
		if (m_stateMachine == null)
		{
			if (m_shouldSendSplunkLog)
			{
				DBG.Log("StateMachine in DonatedDefendersHelper is null!", DBG.LogSeverity.ERROR);
				m_shouldSendSplunkLog = false;
			}
			return;
		}
		// Checks that there is anything to spawn; an empty list returns before the state machine
		// ticks, while a stronghold outside world war keeps ticking but is forced inactive.
		if (ec.GetTagComponent().HasTag(TagEnum.stronghold))
		{
			if (!Main.GetInstance().battleMgr.IsWorldWar() || Main.GetInstance().IsInFriendlyBattle() || Main.GetInstance().IsInFriendlyChallengeReplay())
			{
				m_stateMachine.nextState = "inactive";
			}
			else
			{
				WorldWarMgr worldWarMgr = Main.GetInstance().worldWarMgr;
				if (worldWarMgr == null)
				{
					if (m_shouldSendSplunkLog)
					{
						DBG.Log("WorldWarMgr is null for stronghold!", DBG.LogSeverity.ERROR);
						m_shouldSendSplunkLog = false;
					}
					return;
				}
				WorldWarDotData dot = worldWarMgr.GetDot(ec.pm.GetPlayerID().id);
				if (dot == null)
				{
					if (m_shouldSendSplunkLog)
					{
						DBG.Log("WorldWarDotData is null for stronghold!", DBG.LogSeverity.ERROR);
						m_shouldSendSplunkLog = false;
					}
					return;
				}
				List<SpellBucket> currentDonatedTroopSpells = dot.currentDonatedTroopSpells;
				if (currentDonatedTroopSpells == null || currentDonatedTroopSpells.Count < 1)
				{
					if (currentDonatedTroopSpells == null && m_shouldSendSplunkLog)
					{
						DBG.Log("CurrentDonatedTroopSpells is null for stronghold!", DBG.LogSeverity.ERROR);
						m_shouldSendSplunkLog = false;
					}
					return;
				}
			}
		}
		else
		{
			List<TroopModel> donatedTroops = ec.pm.GetDonatedTroops2();
			if (donatedTroops == null || donatedTroops.Count < 1)
			{
				if (donatedTroops == null && m_shouldSendSplunkLog)
				{
					DBG.Log("GetDonatedTroops2 is null for town hall!", DBG.LogSeverity.ERROR);
					m_shouldSendSplunkLog = false;
				}
				return;
			}
		}
		// Checked before the tick so that a dead or upgrading building stops in any state, not
		// only in the states whose handlers check this themselves.
		bool isDead = ec.IsDead();
		if (isDead || ec.IsUpgrading())
		{
			if (!IsInactive())
			{
				m_stateMachine.nextState = "inactive";
			}
		}
		if (m_lockdown)
		{
			// Lockdown pauses the spawn cooldown, so initialDelay counts only time spent outside
			// lockdown.
			m_lockdownTimeElapsed += 130;
			if (m_lockdownTimeElapsed >= m_durationLockdown)
			{
				m_lockdown = false;
			}
		}
		else
		{
			m_spawnCooldownTimeElapsed += 130;
		}
		m_stateMachine.Tick();
		// Runs after Tick so that defenders queued by SpawnTick start appearing in the same
		// update.
		if (m_spawnDefenders)
		{
			CreateDefenders();
		}
	}

	public float GetTotalDamageDealt()
	{
		float total = 0f;
		foreach (EntityController spawnedDefender in m_spawnedDefenders)
		{
			total += spawnedDefender.GetTotalDamageDealt();
		}
		return total;
	}

	private void LookForEnemy()
	{
		if (!m_lookingForEnemy)
		{
			_LookForEnemy();
		}
	}

	private void _LookForEnemy()
	{
		bool enemyFound = false;
		m_lookingForEnemy = true;
		// Asks the area manager for receivers near this source, as registered in
		// OnAddedToSimulation, then checks exact distance against GetRange.
		foreach (EntityController item in Extensions._foreach(Main.GetInstance().aoeManager.GetReceiversInRange(ec, true)))
		{
			// Skips this building itself, other defenders, stealth defender factories and dead
			// entities; any other receiver in range counts as an enemy.
			if (!(item != ec.gameObject) || item.GetTagComponent().HasTag(TagEnum.defender) || item.GetTagComponent().HasTag(TagEnum.defender_factory_stealth) || Util.IsDead(item))
			{
				continue;
			}
			float distance = Vector3.Distance(ec.isobody.position, item.isobody.position);
			if (distance <= (float)GetRange())
			{
				enemyFound = true;
				break;
			}
		}
		if (enemyFound)
		{
			m_stateMachine.nextState = "spawn_defender";
		}
		// Cleared even when nothing is found, so the next search tick scans again.
		m_lookingForEnemy = false;
	}

	public void OnAddedToSimulation()
	{
		AoeManager.PossibleTargets possibleTargetFlags = AoeManager.GetPossibleTargetFlags(Config().targetType);
		// Registers with GetRange as radius, so the search in _LookForEnemy sees receivers out to
		// the same distance it checks.
		Main.GetInstance().aoeManager.RegisterAoeSource(ec, possibleTargetFlags, 0f, GetRange());
	}

	public void InitOnceOnCreateNew()
	{
		m_stateMachine = new StateMachine();
		m_stateMachine.register("search_for_enemy", StateMachine.ON_TICK, delegate
		{
			bool isDead = ec.IsDead();
			if (isDead || ec.IsUpgrading())
			{
				m_stateMachine.nextState = "inactive";
			}
			else if (!m_lockdown && !m_lookingForEnemy)
			{
				LookForEnemy();
			}
		});
		m_stateMachine.register("spawn_defender", StateMachine.ON_ENTER, delegate
		{
			// Restarts the cooldown so initialDelay is measured from the moment an enemy was seen.
			m_spawnCooldownTimeElapsed = 0;
		});
		m_stateMachine.register("spawn_defender", StateMachine.ON_TICK, delegate
		{
			SpawnTick();
		});
		m_stateMachine.register("inactive", StateMachine.ON_ENTER, delegate
		{
		});
	}

	public DonatedDefendersHelperConfig Config()
	{
		return ec.c.donatedDefendersHelperConfig;
	}

	private void SpawnTick()
	{
		bool isDead = ec.IsDead();
		if (isDead || ec.IsUpgrading())
		{
			m_stateMachine.nextState = "inactive";
			return;
		}
		// initialDelay is in seconds; for example 0.5 gives 500 ms, met on the 4th tick (520).
		int initialDelay = (int)(Config().initialDelay * 1000f);
		if (m_spawnCooldownTimeElapsed >= initialDelay && CanCreateDefenders())
		{
			SpawnDefenders();
			// Spawning happens once; after this only Reset brings the machine back to searching.
			m_stateMachine.nextState = "inactive";
		}
	}

	private bool CanCreateDefenders()
	{
		return !m_lockdown;
	}

	private void SpawnDefenders()
	{
		PopulateDefenders();
		m_spawnDefenders = true;
		m_hasSpawnedDefenders = true;
	}

	private void PopulateDefenders()
	{
		m_defenders.Clear();
		if (ec.GetTagComponent().HasTag(TagEnum.stronghold))
		{
			if (Main.GetInstance().battleMgr.IsWorldWar())
			{
				WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot(ec.pm.GetPlayerID().id);
				if (dot == null)
				{
					return;
				}
				{
					foreach (SpellBucket currentDonatedTroopSpell in dot.currentDonatedTroopSpells)
					{
						// Buckets whose spell has no summon effect add nothing.
						SpellEffectConfig summonTroopEffect = SpellConfig.GetSummonTroopEffect(currentDonatedTroopSpell.spellType);
						if (summonTroopEffect == null)
						{
							continue;
						}
						for (int i = 0; i < summonTroopEffect.summonedTroopKeys.Count; i++)
						{
							int amount = summonTroopEffect.summonedTroopAmounts[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
							int level = summonTroopEffect.summonedTroopLevels[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
							TagEnum nation = summonTroopEffect.summonedTroopNations[i];
							// Troop count is the per-spell amount times the bucket's count; for
							// example an amount of 2 in a bucket of 3 gives a model with 6 troops.
							m_defenders.Add(new TroopModel(summonTroopEffect.summonedTroopKeys[i], level, nation, amount * currentDonatedTroopSpell.count));
						}
					}
					return;
				}
			}
			// A stronghold outside world war gets an empty queue.
			return;
		}
		// Any other building queues the player's donated troop models as they are.
		List<TroopModel> donatedTroops = ec.pm.GetDonatedTroops2();
		using (List<TroopModel>.Enumerator enumerator = donatedTroops.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				TroopModel current = enumerator.Current;
				m_defenders.Add(current);
			}
		}
	}

	private void CreateDefenders()
	{
		if (m_defenders.Count > 0)
		{
			TroopModel troopModel = m_defenders[0];
			EntityController entityController = GameObjectFactory.CreateEntityByConfig(troopModel.troopType, ec.pm);
			entityController.OverrideNation(troopModel.nation);
			entityController.SetLevel(troopModel.level);
			entityController.SetAttackMode(forced: true);
			Bounds bounds = ec.isobody.GetBounds();
			// Shrinks the footprint by half a unit before choosing a point on its edge, so troops
			// appear just inside the building's outline.
			bounds.Expand(-0.5f);
			entityController.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(bounds));
			entityController.display.DoWarpInTween();
			entityController.GetTagComponent().AddTag(TagEnum.donated_troop);
			entityController.SwitchToDefense();
			Main.GetInstance().AddToSimulation(entityController);
			m_spawnedDefenders.Add(entityController);
			Main.GetInstance().battleMgr.RecordDefenderCreation();
			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
			{
				ReplayTester replayTester = Main.GetInstance().replayTester;
				string methodName = "defender_spawned";
				// Replay record text joins entity id, battle id and the x and y position.
				string[] parts = new string[6]
				{
					entityController.entityId.ToString(),
					entityController.battleId.ToString(),
					" ",
					null,
					null,
					null
				};
				Vector3 position = entityController.isobody.position;
				parts[3] = position.x.ToString();
				parts[4] = " ";
				position = entityController.isobody.position;
				parts[5] = position.y.ToString();
				replayTester.RecordReplayCall(methodName, string.Concat(parts));
			}
			if (m_defenders.Count > 0)
			{
				// For a non-town-hall building, each model spawns numTroops entities, one per
				// tick: it stays at the head while its count before the decrement was above 1. A
				// town hall spawns one entity per model.
				if (!ec.HasTag(TagEnum.town_hall))
				{
					TroopModel troopModel2 = m_defenders[0];
					int numTroops = troopModel2.numTroops;
					troopModel2.numTroops = numTroops - 1;
					if (numTroops > 1)
					{
						return;
					}
				}
				m_defenders.RemoveAt(0);
			}
			else
			{
				DBG.Log("Donated Defender Helper tried to remove an element from an empty list.", DBG.LogSeverity.ERROR);
			}
		}
		else
		{
			m_spawnDefenders = false;
		}
	}

	public int GetRange()
	{
		Bounds attackBounds = ec.GetAttackBounds();
		// Aggro range plus the attack bounds' half-width rounded up; for example 5 and 1.2 give 7.
		return Config().aggroRange + (int)Mathf.Ceil(attackBounds.extents.x);
	}

	public List<TroopModel> GetUnspawnedDefenders()
	{
		// Before the first spawn, the queue is filled on demand so that the pending defenders can
		// be read; once spawning has begun it returns what remains.
		if (m_defenders.Count < 1 && !m_hasSpawnedDefenders)
		{
			PopulateDefenders();
		}
		return m_defenders;
	}
}
