/*
 * Drives a healing troop one physics tick at a time. FixedUpdate counts down interrupt time and
 * the heal cooldown and expires the cached speed. While the search flag is set, it rescores allies
 * to choose the best wounded candidate. FixedUpdate_Healer then either follows a rally path, or
 * heals the current target when it is in range and asks for a path to the candidate. The fields
 * m_currentTarget, m_bestHealingCandidate and m_healed_target carry state between ticks and path
 * callbacks, and Reset clears all of them. GetFloodSearchGridCost prices grid cells for path
 * searches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupplyWagonTroopAI : TroopAI
{
	/// <summary>
	/// Seconds left before the cached speed is dropped. UpdateSpeed counts it down, and GetSpeed
	/// sets it back to 2 on each recompute.
	/// </summary>
	private float m_cachedSpeedInvalidationCooldown = 2f;

	private bool m_isMoving;

	private bool m_isAttacking;

	private TroopAttackHelper attackHelper;

	private WaypointHelper m_waypointer;

	private SoldierTargetSelector m_targetSelector;

	private EntityController ec;

	private EntityController m_currentTarget;

	private FuzzedInt fuzzedAttackCooldown;

	/// <summary>
	/// While above zero, FixedUpdate only counts this down, so the whole tick is skipped.
	/// </summary>
	private float m_interruptTime;

	private bool m_isRallying;

	/// <summary>
	/// Set when a rally targets a living entity. The troop then rallies at its own position, and
	/// the walk animation stays off.
	/// </summary>
	private bool m_wasRalliedInPlace;

	private TroopHelper troop;

	private EntityController m_bestHealingCandidate;

	/// <summary>
	/// Where the current target stood when it was chosen. If the target moves more than 2 units
	/// from here, the healer resets and rescans.
	/// </summary>
	private Vector3 m_targetStartingLocation;

	private World m_world;

	/// <summary>
	/// Set once a heal attempt happens in range. The next scan then picks a fresh candidate instead
	/// of keeping the current target.
	/// </summary>
	private bool m_healed_target;

	private bool m_searchForWoundedTargets;

	/// <summary>
	/// True while a FindPathToTarget request is still waiting, so requests never overlap.
	/// </summary>
	private bool m_isSearching;

	private float attackCooldown
	{
		get
		{
			// The cooldown is held as a FuzzedInt built with aiCoefficients and read back through
			// GetFloat.
			return fuzzedAttackCooldown.GetFloat(ref aiCoefficients);
		}
		set
		{
			fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, value);
		}
	}

	public SupplyWagonTroopAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		this.troop = troop;
		ec = troop.ec;
		this.attackHelper = attackHelper;
		fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
		m_world = Main.GetInstance().GetWorld();
		InitPathingStuff();
	}

	public override bool IsRallying()
	{
		return m_isRallying;
	}

	public override void OnAddedToSimulation()
	{
		// Blessing effects show only in attack or replay mode, and only for a troop owned by the
		// attacker.
		if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
		{
			PlayerModel attackerModel = Main.GetInstance().battleMgr.GetAttackerModel();
			if (ec.pm == attackerModel)
			{
				ShowBlessingBuffEffects();
			}
		}
		// Healing search starts everywhere except the peaceful home base and visits.
		if (!Main.GetInstance().IsAtPeacefulHome() && !Main.GetInstance().IsVisiting())
		{
			StartSearchingForWoundedTargets();
		}
		m_healed_target = false;
	}

	private void StartSearchingForWoundedTargets()
	{
		m_searchForWoundedTargets = true;
	}

	private void _StartSearchingForWoundedTargets()
	{
		float healing_priority_distance_mul = 0.2f;
		if (ec.IsDead())
		{
			return;
		}
		// Heals its own side: defenders look at defenders, and everyone else looks at player
		// troops.
		TagEnum tagToFindTeam = (!ec.GetTagComponent().HasTag(TagEnum.defender)) ? TagEnum.player_troop : TagEnum.defender;
		List<EntityController> list = new List<EntityController>();
		list.AddRange(Main.GetInstance().tagQuery.Get(tagToFindTeam));
		EntityController entityController = null;
		float num = 0f;
		// Keeps an unhealed, living current target. Otherwise it scores every eligible ally and
		// keeps the strictly highest score, so ties go to the first one found.
		if (m_currentTarget == null || m_currentTarget.IsDead() || m_healed_target)
		{
			foreach (EntityController item in list)
			{
				if (!item.IsDead() && !item.IsHealer() && !item.IsAirUnit() && !item.IsDecoy())
				{
					// Score is missing health fraction divided by 1 + 0.2·squared distance.
					// Example: 50/100 HP at squared distance 10 gives 0.5001/3 ≈ 0.167.
					// Subtracting 0.01 keeps full-health allies just above zero, so one can still
					// be chosen.
					float num2 = (item.GetHealth() - 0.01f) / item.GetMaxHealth();
					float num3 = 1f - num2;
					float sqrMagnitude = (item.isobody.position - ec.isobody.position).sqrMagnitude;
					float num4 = num3 / (1f + sqrMagnitude * healing_priority_distance_mul);
					if (num4 > num)
					{
						num = num4;
						entityController = item;
					}
				}
			}
		}
		else if (m_currentTarget != null && !m_currentTarget.IsDead() && !m_healed_target)
		{
			entityController = m_currentTarget;
		}
		m_bestHealingCandidate = entityController;
	}

	public override void ShowBlessingBuffEffects()
	{
		Main.GetInstance().StartCoroutine(_ShowBlessingBuffEffects());
	}

	public override void AttackType(TagEnum type)
	{
	}

	private IEnumerator<WaitForSeconds> _ShowBlessingBuffEffects()
	{
		// Waits 0.75 s between buff effects. In coalition mode only two tags are shown; otherwise
		// every buff except air-unit hitpoints is shown.
		foreach (TagEnum item in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs())
		{
			if (Main.GetInstance().ShouldApplyCoalitions())
			{
				if (item == TagEnum.boost_coalition_supply_wagon_healing || item == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
				{
					Util.ShowBuffEffect(ec, item);
					yield return new WaitForSeconds(0.75f);
				}
			}
			else if (item != TagEnum.boost_air_unit_hitpoints)
			{
				Util.ShowBuffEffect(ec, item);
				yield return new WaitForSeconds(0.75f);
			}
		}
	}

	public override void OnKnockbackWakeup()
	{
		if (m_isAttacking && m_currentTarget != null && !m_currentTarget.IsDead() && !Util.AttackerRangeCheck(m_currentTarget, ec, troop.attackRadius))
		{
			ApproachTarget(m_currentTarget, delegate
			{
			});
		}
		// Clearing this makes the next healer tick restart the walk animation.
		m_isMoving = false;
	}

	public override void Rally(Vector3 target)
	{
		m_wasRalliedInPlace = false;
		// Reset clears the search flag, so it is set again here after rallying begins.
		Reset();
		m_isRallying = true;
		m_searchForWoundedTargets = true;
		PathTo(target, null);
	}

	public override void Rally(EntityController target, Action OnComplete)
	{
		// For a dead target, the troop rallies to its position and OnComplete runs at once. That
		// is the only branch that calls OnComplete.
		if (target.IsDead())
		{
			Rally(target.isobody.position);
			OnComplete();
			return;
		}
		Rally(ec.isobody.position);
		m_wasRalliedInPlace = true;
	}

	public override bool IsAttacking(TagEnum tag)
	{
		if (m_currentTarget != null && m_currentTarget.HasTag(tag))
		{
			return true;
		}
		return false;
	}

	public override void SetAttackTarget(EntityController target)
	{
	}

	private void InitPathingStuff()
	{
		m_waypointer = new WaypointHelper(ec);
		m_targetSelector = new SoldierTargetSelector(troop);
	}

	public override void PathTo(Vector3 location, Action OnComplete = null)
	{
		// Waypoints are set later, in the path callback; the current target is dropped right away.
		m_currentTarget = null;
		m_targetSelector.FindPath(location, delegate(TargetSelectorSearchResult result)
		{
			List<Vector3> list = new List<Vector3>(result.path);
			Util.PostProcessWaypoints(troop.ec, result.target, ref list);
			m_waypointer.SetAllWaypointsForPath(list);
		});
	}

	public override void ApproachTarget(EntityController go, Action OnComplete)
	{
		if (go == null || go.IsDead())
		{
			DBG.Log("Approaching dead or non existint target", DBG.LogSeverity.ERROR);
		}
	}

	private void UpdateSpeed()
	{
		if (troop.cachedSpeedValid && m_cachedSpeedInvalidationCooldown > 0f)
		{
			// Counts down only while the cache is valid. When it expires, GetSpeed recomputes, so
			// trap and buff changes take effect within about 2 seconds.
			m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (m_cachedSpeedInvalidationCooldown <= 0f)
			{
				troop.cachedSpeedValid = false;
			}
		}
	}

	private void PostProcessWaypoints(EntityController target, ref List<Vector3> waypoints)
	{
		if (waypoints.Count == 0)
		{
			return;
		}
		Vector3 zero = Vector3.zero;
		// The random end spot is taken from the last waypoint before noise and smoothing change
		// the path.
		zero = Util.RandomSpotCloseToForBattle(waypoints[waypoints.Count - 1]);
		waypoints = Util.AddNoiseToPath(waypoints, doLogging: true);
		waypoints = Util.SmoothWaypoints(waypoints, doLogging: false);
		// The first waypoint is snapped to the current position so movement starts where the troop
		// stands.
		waypoints[0] = ec.isobody.position;
		if (troop.isMeleeUnit && !target.IsWall())
		{
			waypoints[waypoints.Count - 1] = zero;
		}
	}

	private void FixedUpdate_Healer()
	{
		if (IsRallying())
		{
			// When a rally ends, this falls through to healing in the same tick.
			if (m_waypointer.IsFinalDestinationReached())
			{
				m_isRallying = false;
				m_isMoving = false;
				StartIdleAnimation();
				m_targetSelector.Reset();
			}
			else
			{
				if (!m_isMoving && !m_wasRalliedInPlace)
				{
					StartMoveAnimation();
					m_isMoving = true;
				}
				m_waypointer.Update(ec, GetSpeed());
				return;
			}
		}
		if (m_bestHealingCandidate == null)
		{
			return;
		}
		bool flag = false;
		if (m_currentTarget != null)
		{
			// The in-range result from this tick is also captured by the path callback below.
			flag = Util.RangeCheck(troop.attackRadius, ec.isobody.position, m_currentTarget);
			if (Vector3.Distance(m_targetStartingLocation, m_currentTarget.isobody.position) > 2f)
			{
				Reset();
				m_searchForWoundedTargets = true;
				return;
			}
			if (m_currentTarget.IsDead())
			{
				m_currentTarget = null;
			}
		}
		if (attackCooldown <= 0f && m_currentTarget != null && !m_currentTarget.IsDead() && flag)
		{
			// Marked healed after any in-range attempt, even when the target is already at full
			// health and no attack is made.
			m_healed_target = true;
			if (m_currentTarget.GetHealth() < m_currentTarget.GetMaxHealth())
			{
				attackHelper.attackTarget = m_currentTarget;
				attackHelper.Attack();
				// The cooldown is added to, not set; it starts the heal just under zero, so the
				// overshoot carries into the next wait.
				attackCooldown += troop.GetAttackSpeedWithBonuses();
			}
		}
		if (m_currentTarget == null || m_bestHealingCandidate != null)
		{
			if (!m_isSearching && m_bestHealingCandidate != null && !m_bestHealingCandidate.IsDead())
			{
				m_isSearching = true;
				m_targetSelector.FindPathToTarget(m_bestHealingCandidate, delegate(TargetSelectorSearchResult searchResult)
				{
					m_isSearching = false;
					EntityController target = searchResult.target;
					if (target == null || target.IsDead() || target.IsWall())
					{
						Reset();
						m_searchForWoundedTargets = true;
					}
					else if ((m_currentTarget != null && (flag || m_waypointer.IsFinalDestinationReached())) || m_currentTarget == null)
					{
						if (target != m_currentTarget)
						{
							m_healed_target = false;
						}
						m_targetStartingLocation = target.isobody.position;
						m_currentTarget = target;
						if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
						{
							ReplayTester replayTester = Main.GetInstance().replayTester;
							// The replay record is keyed by entity and battle id, and holds the
							// target ids and this troop's x and y position.
							string functionHash = "targets_" + ec.entityId + ec.battleId;
							Vector3 position = ec.isobody.position;
							string p = position.x.ToString();
							position = ec.isobody.position;
							replayTester.RecordReplayCall(functionHash, m_currentTarget.entityId.ToString() + m_currentTarget.battleId + " " + p + " " + position.y.ToString());
						}
						List<Vector3> list = new List<Vector3>(searchResult.path);
						Util.PostProcessWaypoints(ec, m_currentTarget, ref list);
						m_waypointer.SetAllWaypointsForPath(list);
					}
				});
			}
		}
		// The troop stops in range or at the path's end, switching to idle only once.
		if (flag || m_waypointer.IsFinalDestinationReached())
		{
			if (m_isMoving)
			{
				StartIdleAnimation();
				m_isMoving = false;
			}
			return;
		}
		if (!m_isMoving)
		{
			StartMoveAnimation();
			m_isMoving = true;
		}
		m_waypointer.Update(ec, GetSpeed());
	}

	public override void FixedUpdate()
	{
		if (!ec.IsDead())
		{
			if (m_interruptTime > 0f)
			{
				m_interruptTime -= Time.fixedDeltaTime;
				return;
			}
			if (troop.IsBeingKnockedBack())
			{
				return;
			}
			// Counts down only while non-negative, so the cooldown settles just below zero instead
			// of growing more negative.
			if (attackCooldown >= 0f)
			{
				attackCooldown -= Time.fixedDeltaTime;
			}
			// The speed cache expires before the healer step reads GetSpeed.
			UpdateSpeed();
			if (m_searchForWoundedTargets)
			{
				_StartSearchingForWoundedTargets();
			}
			FixedUpdate_Healer();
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

	public override void Reset()
	{
		m_isSearching = false;
		m_isMoving = false;
		m_isAttacking = false;
		troop.cachedSpeedValid = false;
		attackCooldown = 0f;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
		m_targetSelector.Reset();
		m_bestHealingCandidate = null;
		// The search flag is cleared too, so callers that want healing to go on must set it again.
		m_searchForWoundedTargets = false;
	}

	public override void ShootAtTarget(EntityController target)
	{
	}

	public override int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		int codes = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
		int num = GlobalVars.BASE_MOVE_COST;
		// Blocked only marks the node; it does not change the cost.
		if (World.CheckCodeBit(codes, World.GridCode.Blocked))
		{
			gridParams.node.blocked = true;
		}
		// Expansion wins over wall and building because of the else-if order. Multipliers:
		// expansion ×5, wall ×100, partial building ×2, full building ×20.
		if (World.CheckCodeBit(codes, World.GridCode.Expansion))
		{
			num *= 5;
		}
		else if (World.CheckCodeBit(codes, World.GridCode.Wall))
		{
			num *= 100;
			gridParams.node.wall = true;
		}
		else if (World.CheckCodeBit(codes, World.GridCode.Building))
		{
			gridParams.node.building = true;
			if (World.CheckCodeBit(codes, World.GridCode.PartialBlocked))
			{
				num *= 2;
				gridParams.node.partial = true;
			}
			else
			{
				num *= 20;
			}
		}
		if (gridParams.isDiagonal)
		{
			// Diagonal cost is ×1.15, then truncated. For example, a base of 10 on a diagonal wall
			// gives 1000 → 1150.
			num = (int)((float)num * 1.15f);
		}
		return num;
	}

	public override EntityController GetCurrentTarget()
	{
		return m_currentTarget;
	}

	private float GetSpeed()
	{
		if (troop.cachedSpeedValid)
		{
			return troop.cachedSpeed;
		}
		float num = ec.isobody.speed;
		if (ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			// Example: speed 1 with a +20 tech bonus gives 1.2, and a 50 slow trap then brings it
			// to 0.6.
			num *= (100f + ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
		}
		if (ec.IsQuickMarch())
		{
			num *= ec.GetQuickMarchBonus();
		}
		if (ec.GetTagComponent().HasTag(TagEnum.player_troop))
		{
			IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.trap_slow);
			foreach (EntityController item in list)
			{
				if (Util.AttackerRangeCheck(ec, item, item.GetRange()) && item.ShouldSlow())
				{
					num *= (100f - item.GetSlow()) / 100f;
					// Only the first slowing trap found in range applies; several traps do not
					// stack.
					break;
				}
			}
		}
		// Speed is kept at 0.1 or more, so heavy slows never stop the troop.
		if (num < 0.1f)
		{
			num = 0.1f;
		}
		troop.cachedSpeed = num;
		troop.cachedSpeedValid = true;
		m_cachedSpeedInvalidationCooldown = 2f;
		return troop.cachedSpeed;
	}
}
