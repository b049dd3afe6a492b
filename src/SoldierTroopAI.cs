/*
 * Drives one soldier-type troop each fixed step: it finds a target or follows a rally order, walks
 * a waypoint path toward it, attacks on a cooldown, and drops the target when it dies, moves away
 * or a defender nearby should be attacked first. SoldierTargetSelector does the searching and
 * pathing asynchronously and reports back through OnTargetFound, which stores the target and loads
 * the path into the WaypointHelper. FixedUpdate gates everything behind the interrupt timer and
 * knockback, then FixedUpdate_Default runs the target, attack, move and rally checks in that
 * order. ResetForNewPathing, ResetForNewTarget and Reset clear the shared state at different
 * depths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;



using UnityEngine;


public class SoldierTroopAI : TroopAI
{
	private bool m_isMoving;

	private bool m_isAttacking;

	private bool m_attackLimiterSet;

	/// <summary>
	/// Attack routine picked once in the constructor; it is handed a completion callback, which the
	/// attack loop uses to re-check range afterwards.
	/// </summary>
	private Action<Action> m_attack;

	private TroopAttackHelper attackHelper;

	private WaypointHelper m_waypointer;

	private TroopHelper troop;

	private ParatrooperTroopUnitHelper m_paratrooperHelper;

	private APCHelper m_apcHelper;

	private EntityController ec;

	private EntityController m_currentTarget;

	private EntityController m_originalNonWallTarget;

	/// <summary>
	/// Backing store for attackCooldown; it is only read and written through FuzzedInt with
	/// aiCoefficients, never as a plain float.
	/// </summary>
	private FuzzedInt fuzzedAttackCooldown;

	private float m_interruptTime;

	private bool m_attackTargetSet;

	private bool m_firstTarget;

	private bool m_isRallying;

	/// <summary>
	/// Entity being rallied to; null for a rally to a plain position, which is how the dead-target
	/// handling tells the two rally kinds apart.
	/// </summary>
	private EntityController m_rallyTarget;

	private Vector3 m_rallyLocation;

	/// <summary>
	/// Snapshot taken in OnTargetFound; FixedUpdate_Default compares a moving target's later
	/// position and direction against these to decide when to re-target.
	/// </summary>
	private Vector3 m_targetStartingLocation;

	private Vector3 m_targetStartingDirection;

	private bool m_playedTargetFoundAnimation;

    private float m_cachedAttackRadius;

	private SoldierTargetSelector m_targetSelector;

	private Action<TargetSelectorSearchResult> m_targetSearchAction;

	private float m_searchCooldown;

	private float m_scanForDefendersCooldown;

	private bool m_shouldScanForDefenders;

	/// <summary>
	/// Counts down after GetSpeed caches a value; when it runs out UpdateSpeed marks the troop's
	/// cached speed stale so it is recomputed.
	/// </summary>
	private float m_cachedSpeedInvalidationCooldown = 2f;

	public SoldierTroopAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		this.troop = troop;
		ec = troop.ec;
		this.attackHelper = attackHelper;
		// Cooldown starts at zero, so the first attack is not delayed.
		fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
		m_paratrooperHelper = troop.GetParatrooperHelper();
		m_cachedAttackRadius = ec.GetAttackRadius(null);
		// Light siege units use the mortar attack; all others use the normal one.
		if (ec.HasTag(TagEnum.lightsiege))
		{
			m_attack = attackHelper.MortarAttack;
		}
		else
		{
			m_attack = attackHelper.Attack;
		}
		if (ec.HasTag(TagEnum.has_apc))
		{
			m_apcHelper = new APCHelper(troop, ec);
		}
		m_targetSelector = new SoldierTargetSelector(this.troop);
		// Shared callback for free searches: a miss waits 2 seconds before FixedUpdate_Default
		// searches again, a hit goes through the same OnTargetFound as directed paths.
		m_targetSearchAction = delegate (TargetSelectorSearchResult searchResult)
		{
			if (searchResult.target == null)
			{
				m_searchCooldown = 2f;
			}
			else
			{
				OnTargetFound(searchResult);
			}
		};
		m_waypointer = new WaypointHelper(ec);
		m_shouldScanForDefenders = false;
		// Archers, machine guns and anything tagged scan_for_defenders periodically check for
		// nearby defenders while hitting a static target.
		if (ec.entityId == TagEnum.archer || ec.entityId == TagEnum.machinegun || ec.HasTag(TagEnum.scan_for_defenders))
		{
			m_shouldScanForDefenders = true;
		}
		ResetForNewTarget();
	}

	/// <summary>
	/// Every read decodes and every write re-creates the FuzzedInt, so compound updates such as +=
	/// and *= do one of each.
	/// </summary>
	private float attackCooldown
	{
		get
		{
			return fuzzedAttackCooldown.GetFloat(ref aiCoefficients);
		}
		set
		{
			fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, value);
		}
	}

	public WaypointHelper GetWaypointer()
	{
		return m_waypointer;
	}

	public override bool IsRallying()
	{
		return m_isRallying;
	}

	public override void OnAddedToSimulation()
	{
		// Clears per-battle timers so a re-added troop starts able to search, attack and recompute
		// speed at once; the radius is re-read because it is cached only here and in the
		// constructor.
		m_scanForDefendersCooldown = 0f;
		m_attackLimiterSet = false;
		attackCooldown = 0f;
		m_searchCooldown = 0f;
		m_playedTargetFoundAnimation = false;
		m_cachedSpeedInvalidationCooldown = 0f;
		m_firstTarget = true;
		m_cachedAttackRadius = ec.GetAttackRadius(null);
		// Buff effects are shown only for the attacking player's troops during an attack or a
		// replay.
		if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
		{
			if (ec.pm == Main.GetInstance().battleMgr.GetAttackerModel())
			{
				ShowBlessingBuffEffects();
			}
		}
		if (m_apcHelper != null)
		{
			m_apcHelper.OnAddedToSimulation();
		}
	}

	public override void ShowBlessingBuffEffects()
	{
		if (!ec.IsDecoy())
		{
			Main.GetInstance().StartCoroutine(_ShowBlessingBuffEffects());
		}
	}

	/// <summary>
	/// Coroutine that shows each active attacker blessing this troop qualifies for, one after
	/// another with 0.75 seconds between them. With coalitions on, factory, mercenary, barracks and
	/// general troops each see only their own coalition boosts; otherwise non-barracks troops skip
	/// the damage, hitpoint and air hitpoint boosts and barracks troops skip only the air one.
	/// </summary>
	private IEnumerator _ShowBlessingBuffEffects()
	{
		foreach (TagEnum activeBlessing in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs())
		{
			if (Main.GetInstance().ShouldApplyCoalitions())
			{
				if (ec.HasTag(TagEnum.oil_barracks_troop))
				{
					if (activeBlessing == TagEnum.boost_coalition_factory_troop_attack || activeBlessing == TagEnum.boost_coalition_factory_troop_health || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
					{
						Util.ShowBuffEffect(ec, activeBlessing);
						yield return new WaitForSeconds(0.75f);
					}
				}
				else if (ec.HasTag(TagEnum.mercenary))
				{
					if (activeBlessing == TagEnum.boost_coalition_mercenary_attack || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
					{
						Util.ShowBuffEffect(ec, activeBlessing);
						yield return new WaitForSeconds(0.75f);
					}
				}
				else if (Util.IsBarracksUnit(ec.entityId))
				{
					if (activeBlessing == TagEnum.boost_coalition_barracks_troop_attack || activeBlessing == TagEnum.boost_coalition_barracks_troop_health || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
					{
						Util.ShowBuffEffect(ec, activeBlessing);
						yield return new WaitForSeconds(0.75f);
					}
				}
				else if (Util.IsGeneral(ec.entityId) && activeBlessing == TagEnum.boost_coalition_general_attack)
				{
					Util.ShowBuffEffect(ec, activeBlessing);
					yield return new WaitForSeconds(0.75f);
				}
			}
			else if (!Util.IsBarracksUnit(ec.entityId))
			{
				if (activeBlessing != TagEnum.boost_attack_damage && activeBlessing != TagEnum.boost_attack_hitpoints && activeBlessing != TagEnum.boost_air_unit_hitpoints)
				{
					Util.ShowBuffEffect(ec, activeBlessing);
					yield return new WaitForSeconds(0.75f);
				}
			}
			else if (activeBlessing != TagEnum.boost_air_unit_hitpoints)
			{
				Util.ShowBuffEffect(ec, activeBlessing);
				yield return new WaitForSeconds(0.75f);
			}
		}
	}

	public bool firstTarget
	{
		get
		{
			return m_firstTarget;
		}
		set
		{
			m_firstTarget = value;
		}
	}

	public override void SetAttackTarget(EntityController target)
	{
		// Orders are ignored while a paratrooper is still falling.
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		// A rallying troop or one already given an attack order ignores further orders until a
		// reset clears m_attackTargetSet.
		if (target == null || target.IsDead() || m_isRallying || m_attackTargetSet)
		{
			return;
		}
		// ResetForNewPathing clears m_attackTargetSet, so the flag is set only after it.
		ResetForNewPathing();
		m_attackTargetSet = true;
		// The attack limiter is started only for moving targets; OnTargetFound checks
		// m_attackLimiterSet so it does not start it twice.
		if (target.Moves())
		{
			m_attackLimiterSet = true;
			ec.AttackLimiterStartAttack(target);
		}
		m_targetSelector.FindPathToTarget(target, OnTargetFound);
	}

	/// <summary>
	/// Same as SetAttackTarget but without the rallying and already-ordered guards; the rally flag
	/// survives because ResetForNewPathing leaves it as it is.
	/// </summary>
	public override void ForceAttackTarget(EntityController target)
	{
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		if (target == null || target.IsDead())
		{
			return;
		}
		ResetForNewPathing();
		m_attackTargetSet = true;
		if (target.Moves())
		{
			m_attackLimiterSet = true;
			ec.AttackLimiterStartAttack(target);
		}
		m_targetSelector.FindPathToTarget(target, OnTargetFound);
	}

	public override void OnKnockbackWakeup()
	{
		// After a knockback, a target that is still alive but now out of range is re-pathed; the
		// flag is cleared first so SetAttackTarget's guard lets it through.
		if (m_isAttacking && m_currentTarget != null && !m_currentTarget.IsDead() && !Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius()))
		{
			m_attackTargetSet = false;
			SetAttackTarget(m_currentTarget);
		}
		m_isMoving = false;
	}

	public override int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		return m_targetSelector.GetFloodSearchGridCost(gridParams);
	}

	public override UnitNodeCostData GetUnitNodeCostData()
	{
		return new UnitNodeCostData(FloodSearchManager.FloodSearchCategory.BaseAttacker, GetFloodSearchGridCost);
	}

	public override void Rally(Vector3 target)
	{
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		// Leaving a wall target gives back its attacker count, which OnTargetFound raised.
		if (m_currentTarget != null && m_currentTarget.IsWall())
		{
			m_currentTarget.wallAttackerCount--;
		}
		m_isRallying = true;
		m_rallyLocation = target;
		// m_isRallying is set before PathTo because ResetForNewPathing keeps it, so the resulting
		// OnTargetFound accepts a result with no target.
		PathTo(target);
	}

	public override void Rally(EntityController target, Action OnTargetFoundDead)
	{
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		// The count is given back here only for a live rally target; a dead one goes through
		// Rally(Vector3), which gives it back itself, so it is not taken twice.
		if (m_currentTarget != null && m_currentTarget.IsWall() && !target.IsDead())
		{
			m_currentTarget.wallAttackerCount--;
		}
		// A dead rally target turns into a rally to where it stood, and the caller is told through
		// OnTargetFoundDead.
		if (target.IsDead())
		{
			Rally(target.isobody.position);
			OnTargetFoundDead();
		}
		else
		{
			m_isRallying = true;
			m_rallyTarget = target;
			ResetForNewPathing();
			m_targetSelector.FindPathToTarget(target, delegate (TargetSelectorSearchResult result)
			{
				OnTargetFound(result);
			});
		}
	}

	public override bool IsAttacking(TagEnum tag)
	{
		if (m_currentTarget != null && m_currentTarget.HasTag(tag))
		{
			return true;
		}
		return false;
	}

	public override void OnMinionDeath(EntityController ec)
	{
		if (m_apcHelper != null)
		{
			m_apcHelper.OnMinionDeath(ec);
		}
	}

	public override void OnMinionSpawn(EntityController ec)
	{
		if (m_apcHelper != null)
		{
			m_apcHelper.OnMinionSpawn(ec);
		}
	}

	public override void DirectMinionsToAttack(EntityController ec)
	{
		if (m_apcHelper != null)
		{
			m_apcHelper.DirectMinionsToAttack(ec);
		}
	}

	public override void ShootAtTarget(EntityController target)
	{
		// A shot fired from outside the normal loop pauses FixedUpdate's default logic for about
		// one second and adds the shot's cost onto any cooldown already running.
		m_interruptTime = 1f;
		attackHelper.attackTarget = target;
		m_attack(delegate
		{
		});
		attackCooldown += troop.GetAttackSpeedWithBonuses();
	}

	public override void PathTo(Vector3 location, Action OnComplete = null)
	{
		ResetForNewPathing();
		m_targetSelector.FindPath(location, delegate (TargetSelectorSearchResult result)
		{
			OnTargetFound(result);
		});
	}

	private void UpdateSpeed()
	{
		// Only counts down while a cached speed exists; a cooldown of zero, as set in
		// OnAddedToSimulation, leaves the cache alone.
		if (troop.cachedSpeedValid && m_cachedSpeedInvalidationCooldown > 0f)
		{
			m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (m_cachedSpeedInvalidationCooldown <= 0f)
			{
				troop.cachedSpeedValid = false;
			}
		}
	}

	private void FixedUpdate_Default()
	{
		using (ScopeProfiler profiler = new ScopeProfiler("SoldierTroopAI.FixedUpdate_Default", ProfileCategory.GamePlay))
		{
			if (ec.IsDecoy())
			{
				return;
			}
			if (m_paratrooperHelper != null)
			{
				m_paratrooperHelper.FixedUpdate();
				if (m_paratrooperHelper.IsFalling())
				{
					return;
				}
			}
			if (m_apcHelper != null)
			{
				m_apcHelper.FixedUpdate();
			}
			// During an attack cooldown the whole loop is skipped, including the search and scan
			// timers, unless the troop is rallying.
			if (!m_isRallying && attackCooldown > 0f)
			{
				return;
			}
			m_scanForDefendersCooldown -= Time.fixedDeltaTime;
			m_searchCooldown -= Time.fixedDeltaTime;
			if (m_currentTarget == null)
			{
				using (new ScopeProfiler("NoTarget", ProfileCategory.GamePlay))
				{
					if (!m_targetSelector.IsSearching() && m_searchCooldown <= 0f && !m_isRallying)
					{
						// A deploy target given at placement is used once and then cleared, so
						// later searches are free searches.
						if (troop.m_defaultDeployTarget != null && !troop.m_defaultDeployTarget.IsDead())
						{
							using (new ScopeProfiler("m_targetSelector.findPathToTarget", ProfileCategory.GamePlay))
							{
								m_targetSelector.FindPathToTarget(troop.m_defaultDeployTarget, OnTargetFound);
								troop.m_defaultDeployTarget = null;
							}
						}
						else
						{
							using (new ScopeProfiler("m_targetSelector.search", ProfileCategory.GamePlay))
							{
								m_targetSelector.Search(m_targetSearchAction);
							}
						}
					}
				}
			}
			else
			{
				using (new ScopeProfiler("HasTarget", ProfileCategory.GamePlay))
				{
					// A target carrying player_troop is dropped at once.
					if (m_currentTarget.HasTag(TagEnum.player_troop))
					{
						ResetForNewTarget();
						return;
					}
					// A wall reached on the way to another target is abandoned when that original
					// target dies, even if the wall is still standing.
					bool isDead = m_originalNonWallTarget != null && m_originalNonWallTarget.IsDead();
					if (m_currentTarget.IsDead() || isDead)
					{
						if (m_isRallying)
						{
							// A wall blocking a rally is dead: after a 0.1 second deterministic
							// wait the rally to the entity is retried, a dead rally target ends
							// the rally, and a position rally is re-pathed.
							if (m_currentTarget.IsWall())
							{
								if (m_rallyTarget != null)
								{
									if (!m_rallyTarget.IsDead())
									{
										Main.GetInstance().battleMgr.WaitSecondsDeterministic(0.1f, delegate
										{
											Rally(m_rallyTarget, delegate
											{
											});
										});
									}
									else
									{
										ResetForNewTarget();
									}
								}
								else
								{
									PathTo(m_rallyLocation);
								}
							}
							else if (m_rallyTarget == m_currentTarget)
							{
								ResetForNewTarget();
							}
						}
						else
						{
							ResetForNewTarget();
						}
						return;
					}
					if (m_currentTarget.Moves())
					{
						// A moving target is re-acquired once it is at least 2 units from its
						// starting location and its direction from this troop has turned so that
						// the dot product with the starting direction is under 0.95, roughly more
						// than 18 degrees, and the search timer has expired.
						Vector3 normalized = (m_currentTarget.isobody.position - ec.isobody.position).normalized;
						float num = Vector3.Dot(normalized, m_targetStartingDirection);
						float num2 = Vector3.Distance(m_currentTarget.isobody.position, m_targetStartingLocation);
						if (num2 >= 2f && num < 0.95f && m_searchCooldown <= 0f)
						{
							ResetForNewTarget();
							return;
						}
					}
				}
			}
			bool flag = m_waypointer.IsFinalDestinationReached();
			bool shouldAttack = false;
			if (attackCooldown <= 0f)
			{
				using (new ScopeProfiler("CalcShouldAttack", ProfileCategory.GamePlay))
				{
					if (!(m_currentTarget == null) && !m_currentTarget.IsDead())
					{
						// At the end of the path a static target is always attacked; a moving one
						// must still be in range, checked from its center for cone attackers, or
						// the target is dropped.
						if (flag && !m_isMoving)
						{
							if (m_currentTarget.Moves())
							{
								if (troop.isConeAttack && Util.AttackerRangeCheckCenter(m_currentTarget, ec, GetAttackRadius()))
								{
									shouldAttack = true;
								}
								else if (Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius()))
								{
									shouldAttack = true;
								}
								else
								{
									ResetForNewTarget();
									return;
								}
							}
							else
							{
								shouldAttack = true;
							}
						}
						else if (m_currentTarget.Moves())
						{
							// While still walking, only a moving target in range can be attacked,
							// and melee units also need line of sight.
							if (troop.isConeAttack ? Util.AttackerRangeCheckCenter(m_currentTarget, ec, GetAttackRadius()) : Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius()))
							{
								if (troop.IsRangedUnit())
								{
									shouldAttack = true;
								}
								else if (Util.HasLineOfSight(ec.isobody.position, m_currentTarget.isobody.position))
								{
									shouldAttack = true;
								}
							}
						}
					}
				}
			}
			if (shouldAttack)
			{
				using (new ScopeProfiler("ShouldAttack", ProfileCategory.GamePlay))
				{
					// At most every 3 seconds, while hitting a static target and not rallying, any
					// defender in the scaled attack range that the limiter says to attack causes
					// the current target to be dropped so the next search can choose again.
					if (m_shouldScanForDefenders && m_scanForDefendersCooldown < 0f && !m_currentTarget.Moves() && !m_isRallying)
					{
						m_scanForDefendersCooldown = 3f;
						using (ReleasableList<EntityController> list = Util.GetUnitsByTagByLocation(TagEnum.defender, ec.isobody.position, GetAttackRadius() * GlobalVars.RANGE_SCAN_COEFFICIENT))
						{
							foreach (EntityController item in list.List)
							{
								if (ec.AttackLimiterShouldAttack(item))
								{
									ResetForNewTarget();
									return;
								}
							}
						}
					}
					m_isAttacking = true;
					attackHelper.attackTarget = m_currentTarget;
					// When the attack finishes, a moving target that has left the padded attack
					// radius is dropped.
					m_attack(delegate
					{
						using (new ScopeProfiler("SoldierTroopAI.AttackCallback", ProfileCategory.GamePlay))
						{
							m_isAttacking = false;
							if (!(m_currentTarget == null) && !m_currentTarget.IsDead() && m_currentTarget.Moves() && !Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius() * GlobalVars.ATTACK_RANGE_PADDING))
							{
								ResetForNewTarget();
							}
						}
					});
					// Cooldown is the bonus-adjusted attack speed times each active modifier; for
					// example 1.5 seconds with a convert reduction of 0.2 becomes 1.5 × 1.2 = 1.8
					// seconds.
					attackCooldown = troop.GetAttackSpeedWithBonuses();
					if (ec.HasTag(TagEnum.directs_minions))
					{
						DirectMinionsToAttack(m_currentTarget);
					}
					if (ec.IsBerserk())
					{
						attackCooldown *= ec.BerserkAttackSpeedBonus();
					}
					if (ec.IsEnraged())
					{
						attackCooldown *= ec.EnragedAttackSpeedBonus();
					}
					if (ec.ConvertReduction() > 0f)
					{
						attackCooldown *= 1f + ec.ConvertReduction();
					}
				}
			}
			bool shouldMove = false;
			using (new ScopeProfiler("CalcShouldMove", ProfileCategory.GamePlay))
			{
				// Movement is only considered while rallying or once the cooldown has gone below
				// zero, and never on a step that attacked.
				if (m_isRallying || attackCooldown < 0f)
				{
					if (!shouldAttack)
					{
						// A finished path means standing still; otherwise the troop walks when it
						// has a target or is rallying.
						if (flag)
						{
							shouldMove = false;
						}
						else if (m_currentTarget != null || m_isRallying)
						{
							shouldMove = true;
						}
						else if (m_isRallying && !flag)
						{
							shouldMove = true;
						}
						else
						{
							shouldMove = false;
						}
					}
				}
			}
			if (shouldMove)
			{
				using (new ScopeProfiler("ShouldMove", ProfileCategory.GamePlay))
				{
					if (!m_isMoving)
					{
						StartMoveAnimation();
						m_isMoving = true;
					}
					// Speed comes from GetSpeed, so the cached value is reused until UpdateSpeed
					// invalidates it.
					m_waypointer.Update(ec, GetSpeed());
				}
			}
			else
			{
				using (new ScopeProfiler("ShouldNotMove", ProfileCategory.GamePlay))
				{
					// The idle animation is not played mid-attack so the attack animation is not
					// cut off.
					if (m_isMoving && !m_isAttacking)
					{
						StartIdleAnimation();
						m_isMoving = false;
					}
				}
			}
			using (new ScopeProfiler("Rally", ProfileCategory.GamePlay))
			{
				// A position rally ends once the waypointer reaches its destination, which returns
				// the troop to free searching.
				if (m_isRallying && m_waypointer.IsRunning() && m_waypointer.IsFinalDestinationReached() && m_currentTarget == null)
				{
					ResetForNewTarget();
				}
			}
		}
	}

	private void OnTargetFound(TargetSelectorSearchResult result)
	{
        // Results can arrive after the troop died, so they are ignored then.
        if (ec.IsDead())
        {
            return;
        }
		EntityController target = result.target;
		ReadOnlyCollection<Vector3> path = result.path;
		// Outside a rally a missing or dead target means starting over; during a rally a null
		// target is the normal result of pathing to a position.
		if (!m_isRallying)
		{
			if (target == null || target.IsDead())
			{
				ResetForNewTarget();
				return;
			}
		}
		m_originalNonWallTarget = result.originalNonWallTarget;
		if (target != null)
		{
			m_currentTarget = target;
            if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
            {
                Main.GetInstance().replayTester.RecordReplayCall("targets_" + ec.entityId.ToString() + ec.battleId.ToString(), string.Concat(target.entityId.ToString(), target.battleId.ToString(), " ", ec.isobody.position.x.ToString(), " ", ec.isobody.position.y.ToString()));
            }
			m_targetStartingDirection = (target.isobody.position - ec.isobody.position).normalized;
			m_targetStartingLocation = Util.GetTargetLocation(target, m_targetStartingDirection);
			// The target marker effect plays only for the first target found after being added to
			// the simulation, since only OnAddedToSimulation clears the flag.
			if (!m_playedTargetFoundAnimation)
			{
				m_playedTargetFoundAnimation = true;
				ParticleEffectsMgr.instance.Play(TagEnum.troop_target, IsoTransform.iso2Screen(m_targetStartingLocation), (int)target.isobody.box.x, -1, target);
			}
			if (!m_attackLimiterSet && m_currentTarget.Moves())
			{
				m_attackLimiterSet = true;
				ec.AttackLimiterStartAttack(m_currentTarget);
			}
			// Counts troops attacking this wall; Rally gives the count back when the troop is
			// redirected.
			if (m_currentTarget.IsWall())
			{
				m_currentTarget.wallAttackerCount++;
			}
			// Target paths are post-processed for the target; a position path is only smoothed.
			List<Vector3> list = new List<Vector3>(path);
			Util.PostProcessWaypoints(troop.ec, target, ref list);
			m_waypointer.SetAllWaypointsForPath(list);
		}
		else
		{
			List<Vector3> path2 = Util.SmoothWaypoints(path);
			m_waypointer.SetAllWaypointsForPath(path2);
		}
		if (ec.DoesSneakThroughGates())
		{
			ec.AddGatesForPath(result.gatesOnPath);
		}
	}

	public override void FixedUpdate()
	{
		if (ec.IsDead())
		{
			return;
		}
		// While the interrupt timer runs nothing else happens, not even the attack cooldown
		// countdown.
		if (m_interruptTime > 0f)
		{
			m_interruptTime -= Time.fixedDeltaTime;
		}
		else
		{
			if (troop.IsBeingKnockedBack())
			{
				return;
			}
			// Counting stops once the cooldown is below zero, so it ends just under zero, which
			// the move check relies on.
			if (attackCooldown >= 0f)
			{
				attackCooldown -= Time.fixedDeltaTime;
			}
			UpdateSpeed();
			FixedUpdate_Default();
		}
	}

	private void StartMoveAnimation()
	{
		ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
	}

	private void StartIdleAnimation()
	{
		ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
	}

	/// <summary>
	/// Clears the current target, path and attack state before a new path request but keeps the
	/// rally target and rally flag, and switches a walking troop back to idle.
	/// </summary>
	private void ResetForNewPathing()
	{
		m_targetSelector.Reset();
		if (m_isMoving)
		{
			StartIdleAnimation();
		}
		m_attackTargetSet = false;
		m_attackLimiterSet = false;
		m_isMoving = false;
		m_isAttacking = false;
		m_searchCooldown = 0f;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_originalNonWallTarget = null;
		m_waypointer.ClearWaypoints();
	}

	/// <summary>
	/// Fuller reset that also ends any rally and forgets the rally target; it does not change the
	/// animation.
	/// </summary>
	public void ResetForNewTarget()
	{
		m_attackTargetSet = false;
		m_attackLimiterSet = false;
		m_rallyTarget = null;
		m_targetSelector.Reset();
		m_originalNonWallTarget = null;
		m_isMoving = false;
		m_isAttacking = false;
		m_searchCooldown = 0f;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
	}

	/// <summary>
	/// Same as ResetForNewTarget and also resets the APC helper.
	/// </summary>
	public override void Reset()
	{
		m_attackTargetSet = false;
		m_attackLimiterSet = false;
		m_rallyTarget = null;
		m_targetSelector.Reset();
		m_originalNonWallTarget = null;
		m_isMoving = false;
		m_isAttacking = false;
		m_searchCooldown = 0f;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
		if (m_apcHelper != null)
		{
			m_apcHelper.Reset();
		}
	}

	public override EntityController GetCurrentTarget()
	{
		return m_currentTarget;
	}

    /// <summary>
    /// Returns the radius cached in the constructor and OnAddedToSimulation, so later radius
    /// changes are not seen until the troop is re-added.
    /// </summary>
    private float GetAttackRadius()
    {
        return m_cachedAttackRadius;
    }

	/// <summary>
	/// Computes movement speed and caches it on the troop for 2 seconds. Base speed is scaled by
	/// the soldier tech bonus as a percentage (speed 2 with a bonus of 25 gives 2 × 125 / 100 =
	/// 2.5), then by quick march and suppression multipliers.
	/// </summary>
	private float GetSpeed()
	{
		if (troop.cachedSpeedValid)
		{
			return troop.cachedSpeed;
		}
		float num = ec.isobody.speed;
		if (ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			num *= (100f + ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
		}
		if (ec.IsQuickMarch())
		{
			num *= ec.GetQuickMarchBonus();
		}
		if (ec.IsSuppressed())
		{
			num *= ec.GetSuppressionSpeed();
		}
		if (ec.GetTagComponent().HasTag(TagEnum.player_troop))
		{
			// Player troops take the slow of the first active slow trap in range only; a slow of
			// 30 multiplies speed by 0.7.
			IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.trap_slow);
			foreach (EntityController item in list)
			{
				if (Util.AttackerRangeCheck2D(ec, item, item.GetRange()) && item.ShouldSlow())
				{
					num *= (100f - item.GetSlow()) / 100f;
					break;
				}
			}
		}
		// Speed never drops below 0.1, so slows cannot stop the troop completely.
		if (num < 0.1f)
		{
			num = 0.1f;
		}
		troop.cachedSpeed = num;
		troop.cachedSpeedValid = true;
		m_cachedSpeedInvalidationCooldown = 2f;
		return troop.cachedSpeed;
	}

	public override bool HasRallyTarget()
	{
		return m_rallyTarget != null;
	}
}
