/*
 * Runs one commando troop each fixed step: it finds a target through SoldierTargetSelector, walks
 * the returned waypoints with WaypointHelper, and fires through TroopAttackHelper once cooldown
 * and range allow. The constructor picks one of two per-tick behaviors, spy or default, and stores
 * it as a delegate that FixedUpdate calls after its timers and knockback checks. Searches finish
 * asynchronously in OnTargetSelectionComplete or its spy variant, which set the current target and
 * load the path. Reset clears target, flags, waypoints and attack-limiter state, and
 * SetCurrentTarget calls it first. Movement speed is cached on the TroopHelper and expires two
 * seconds after GetSpeed refills it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommandoTroopAI : TroopAI
{
    private bool m_isMoving;

	private bool m_isAttacking;

	private World m_world;

	private TroopAttackHelper attackHelper;

	private SoldierTargetSelector m_targetSelector;

	private WaypointHelper m_waypointer;

	private EntityController ec;

	private EntityController m_currentTarget;

	/// <summary>
	/// Holds the cooldown encoded through FuzzedInt with aiCoefficients; read and write it only
	/// through the attackCooldown property so the encoding stays consistent.
	/// </summary>
	private FuzzedInt fuzzedAttackCooldown;

	/// <summary>
	/// While positive, FixedUpdate only counts this down and skips the behavior; ShootAtTarget sets
	/// it to 1 second.
	/// </summary>
	private float m_interruptTime;

	private bool m_isRallying;

	/// <summary>
	/// Snapshot of where a moving target stood when it was chosen; the behaviors re-path once the
	/// target drifts 3 or more units from here.
	/// </summary>
	private Vector3 m_targetStartingLocation;

	/// <summary>
	/// Unit vector from this troop to the target at selection time, compared by dot product each
	/// tick to detect a target that has swung away.
	/// </summary>
	private Vector3 m_targetStartingDirection;

	private TroopHelper troop;

	private bool m_targetIsCommandoRangedUnit;

	private float m_commandoAttackRadius;

	private float m_attackSpeed;

	/// <summary>
	/// Either BehaviorSpy or BehaviorDefault, fixed in the constructor and invoked once per
	/// unpaused FixedUpdate.
	/// </summary>
	private Action m_behavior;

	/// <summary>
	/// Targets whose path search ended on a wall; spy searches skip them until a target dies or a
	/// disarm finishes and the list is cleared.
	/// </summary>
	private List<EntityController> m_unreachableTargets;

	/// <summary>
	/// Seconds left before the cached speed on the TroopHelper is invalidated; GetSpeed sets it
	/// back to 2 on every refill.
	/// </summary>
	private float m_cachedSpeedInvalidationCooldown = 2f;

    public CommandoTroopAI(TroopHelper troop, TroopAttackHelper attackHelper)
    {
        m_world = Main.GetInstance().GetWorld();

        this.troop = troop;
        ec = troop.ec;
        
        this.attackHelper = attackHelper;
        // Starts with a zero cooldown so the first tick may attack at once.
        fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
        m_waypointer = new WaypointHelper(ec);
        m_targetSelector = new SoldierTargetSelector(troop);
        m_unreachableTargets = new List<EntityController>();
        // Troops tagged spy get the disarm and lockdown behavior; all others use the default
        // attack loop.
        if (ec.HasTag(TagEnum.spy))
        {
            m_behavior = BehaviorSpy;
            return;
        }
        m_behavior = BehaviorDefault;
    }

    /// <summary>
    /// Decodes and re-encodes the fuzzed value on every access, so a compound assignment such as +=
    /// or *= is a get followed by a fresh CreateFloat.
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
    
    public override bool IsRallying()
    {
        return m_isRallying;
    }

    public override void OnAddedToSimulation()
    {
        // Clears per-battle state so a troop re-added to the simulation starts with no cooldown,
        // no attack speed and no remembered unreachable targets.
        attackCooldown = 0f;
        m_attackSpeed = 0f;
        m_unreachableTargets.Clear();
        // Blessing effects are shown only for the attacker's own troops, during a live attack or a
        // replay.
        if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
        {
            if (ec.pm == Main.GetInstance().battleMgr.GetAttackerModel())
            {
                ShowBlessingBuffEffects();
            }
        }
        // The general glow is hidden at a peaceful home and shown everywhere else, and only for
        // displays configured with it.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            if (ec.display.config.hasGeneralGlow)
            {
                ec.display.HideGeneralGlow();
                return;
            }
        } else if (ec.display.config.hasGeneralGlow)
        {
            ec.display.ShowGeneralGlow();
        }
    }

    public override void ShowBlessingBuffEffects()
    {
        // Runs on Main's coroutine host so the staggered effects keep playing independently of
        // this AI's update.
        Main.GetInstance().StartCoroutine(_ShowBlessingBuffEffects());
    }

    private System.Collections.IEnumerator _ShowBlessingBuffEffects()
    {
        // Shows one buff effect and then waits 0.75 s before the next; three eligible buffs take
        // 2.25 s in all. With coalitions only the three listed coalition and bonus tags are shown;
        // without them every active buff except the three listed boosts is shown.
        foreach (TagEnum activeBlessing in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs())
        {
            if (Main.GetInstance().ShouldApplyCoalitions())
            {
                if (activeBlessing == TagEnum.boost_coalition_factory_troop_attack || activeBlessing == TagEnum.boost_coalition_factory_troop_health || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
                {
                    Util.ShowBuffEffect(ec, activeBlessing);
                    yield return new WaitForSeconds(0.75f);
                }
            }
            else
            {
                if (activeBlessing != TagEnum.boost_attack_damage && activeBlessing != TagEnum.boost_attack_hitpoints && activeBlessing != TagEnum.boost_air_unit_hitpoints)
                {
                    Util.ShowBuffEffect(ec, activeBlessing);
                    yield return new WaitForSeconds(0.75f);
                }
            }
        }
        yield break;
    }

    public void SetCurrentTarget(EntityController target)
    {
        SetCurrentTarget(target, delegate
        {
            return;
        });
    }

    private void SetCurrentTarget(EntityController target, Action OnComplete)
    {
        // Reset runs before the dead check, so a dead target still clears the old target and
        // leaves the troop with none.
        Reset();
        if (target.IsDead())
        {
            return;
        }
        m_currentTarget = target;
        m_targetIsCommandoRangedUnit = ec.IsCommandoRangedUnit(m_currentTarget);
        m_commandoAttackRadius = troop.GetCommandoAttackRadius(m_currentTarget);
        m_attackSpeed = troop.GetCommandoAttackSpeed(m_currentTarget);
        m_waypointer.ClearWaypoints();
        // Records direction and start location so the behaviors can later tell whether a moving
        // target has left its starting line.
        m_targetStartingDirection = target.isobody.position - ec.isobody.position;
        m_targetStartingDirection.Normalize();
        m_targetStartingLocation = Util.GetTargetLocation(target, m_targetStartingDirection);
    }

    public override void OnKnockbackWakeup()
    {
        // After knockback the troop may have been pushed out of range; if it was mid-attack on a
        // live target beyond the attack radius, it approaches again.
        if (m_isAttacking && m_currentTarget != null && !m_currentTarget.IsDead() && !Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius))
        {
            ApproachTarget(m_currentTarget, delegate
            {
                return;
            });
        }
        m_isMoving = false;
    }

    public override void PathTo(Vector3 location, Action OnComplete = null)
    {
        // Uses ResetForPathing rather than Reset, so m_isRallying survives; Rally sets the flag
        // before calling here and relies on that.
        ResetForPathing();
        m_targetSelector.FindPath(location, OnTargetSelectionComplete);
    }

    public override void Rally(Vector3 target)
    {
        m_isRallying = true;
        PathTo(target, null);
    }

    public override void Rally(EntityController target, Action OnComplete)
    {
        // A dead target cannot be pathed to, so the troop rallies to where it lies and OnComplete
        // fires at once instead of after a search.
        if (target.IsDead())
        {
            Rally(target.isobody.position);
            OnComplete();
            return;
        }
        Reset();
        m_isRallying = true;
        m_targetSelector.FindPathToTarget(target, delegate(TargetSelectorSearchResult searchResult)
        {
            OnTargetSelectionComplete(searchResult);
            // OnTargetSelectionComplete calls SetCurrentTarget, which calls Reset and clears
            // m_isRallying, so the flag is set again after it returns.
            m_isRallying = true;
        });
    }

    public override bool IsAttacking(TagEnum tag)
    {
        // Checks only the tag of the current target, so it is true between shots and while still
        // walking toward that target.
        if (m_currentTarget != null && m_currentTarget.HasTag(tag))
        {
            return true;
        }
        return false;
    }

    public override void SetAttackTarget(EntityController target)
    {
        // Null or dead targets are ignored and leave the current target and path untouched.
        if (target == null || target.IsDead())
        {
            return;
        }
        Reset();
        m_targetSelector.FindPathToTarget(target, OnTargetSelectionComplete);
    }

    /// <summary>
    /// Returns the cost of stepping onto one grid cell and marks the node's flags. Checks run in
    /// order expansion, gate, wall, building, so an expansion cell never gets gate or wall flags
    /// and a gate clears the wall flag. With a base cost of 10, a wall cell costs 500 and the same
    /// cell reached diagonally costs (int)(500 × 1.1423) = 571.
    /// </summary>
    public override int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        int code = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
        int cost = GlobalVars.BASE_MOVE_COST;
        // Blocked only marks the node and adds no cost; it still falls through to the cost checks
        // below.
        if (World.CheckCodeBit(code, World.GridCode.Blocked))
        {
            gridParams.node.blocked = true;
        }
        if (World.CheckCodeBit(code, World.GridCode.Expansion))
        {
            gridParams.node.expansion = true;
            cost *= 3;
        }
        else
        {
            if (World.CheckCodeBit(code, World.GridCode.Gate))
            {
                gridParams.node.gate = true;
                gridParams.node.wall = false;
            }
            else
            {
                if (World.CheckCodeBit(code, World.GridCode.Wall))
                {
                    cost *= 50;
                    gridParams.node.wall = true;
                }
                else
                {
                    if (World.CheckCodeBit(code, World.GridCode.Building))
                    {
                        gridParams.node.building = true;
                        EntityController buildingAt = m_world.GetBuildingAt(gridParams.node.worldX, gridParams.node.worldY);
                        // The building this troop is targeting is not treated as an obstacle and
                        // keeps the base cost, so paths can end inside it.
                        if (buildingAt == troop.GetCurrentTarget())
                        {
                            gridParams.node.building = false;
                        }
                        else
                        {
                            // Partially blocked buildings cost 3 times the base, other buildings
                            // 10 times.
                            if (World.CheckCodeBit(code, World.GridCode.PartialBlocked))
                            {
                                cost *= 3;
                                gridParams.node.partial = true;
                            }
                            else
                            {
                                cost *= 10;
                            }
                        }
                    }
                }
            }
        }
        if (gridParams.isDiagonal)
        {
            cost = (int)((float)cost * 1.1423f);
        }
        return cost;
    }

    public override void ShootAtTarget(EntityController target)
    {
        // Pauses the behavior for 1 second and adds this target's attack speed to the cooldown
        // instead of overwriting it.
        m_interruptTime = 1f;
        attackHelper.attackTarget = target;
        attackHelper.Attack();
        attackCooldown += troop.GetCommandoAttackSpeed(target);
    }

    public override void AttackType(TagEnum pref)
    {
        // Picks the nearest live, attackable candidate with the given tag and approaches it as a
        // rally, so BehaviorDefault will not attack until the rally ends on arrival.
        EntityController entityController = FindNearestAliveByTag(pref);
        if (entityController != null)
        {
            if (entityController.IsDead())
            {
                Reset();
                return;
            }
            m_isRallying = true;
            m_waypointer.ClearWaypoints();
            m_currentTarget = entityController;
            m_targetIsCommandoRangedUnit = ec.IsCommandoRangedUnit(m_currentTarget);
            m_commandoAttackRadius = troop.GetCommandoAttackRadius(m_currentTarget);
            m_attackSpeed = troop.GetCommandoAttackSpeed(m_currentTarget);
            ApproachTarget(m_currentTarget, delegate
            {
                return;
            });
        }
    }

    private EntityController FindNearestAliveByTag(TagEnum targetType)
    {
        Vector3 position = ec.isobody.position;
        // Starts at float.MaxValue so the first eligible candidate always becomes the nearest.
        float closestDistance = 3.40282347E+38f;
        EntityController entityController = null;
        IList<EntityController> candidates = Main.GetInstance().tagQuery.Get(targetType);
        if (candidates.Count > 0)
        {
            // The loop runs over a copy of the query result rather than the list returned by the
            // tag query.
            List<EntityController> candidatesCopy = new List<EntityController>();
            foreach (EntityController candidate in candidates)
            {
                candidatesCopy.Add(candidate);
            }
            foreach (EntityController candidate in candidatesCopy)
            {
                // Candidates must pass the attack limiter, be alive and carry the attackable tag;
                // ties keep the first one found.
                bool shouldAttack = ec.AttackLimiterShouldAttack(candidate);
                if (!candidate.IsDead() && shouldAttack && candidate.GetTagComponent().HasTag(TagEnum.attackable))
                {
                    float distance = (candidate.isobody.position - position).magnitude;
                    if (distance < closestDistance)
                    {
                        entityController = candidate;
                        closestDistance = distance;
                    }
                }
            }
        }
        return entityController;
    }

	private void UpdateSpeed()
	{
		// Counts down only while the cache is valid; once it reaches 0 the cache is invalidated
		// and the count stays there until GetSpeed sets it to 2 again.
		if (troop.cachedSpeedValid && this.m_cachedSpeedInvalidationCooldown > 0f)
		{
			this.m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (this.m_cachedSpeedInvalidationCooldown <= 0f)
			{
				troop.cachedSpeedValid = false;
			}
		}
	}

	private void OnTargetSelectionComplete(TargetSelectorSearchResult searchResult)
	{
		// A null target still loads the path, which is how PathTo walks to a bare location.
		if (searchResult.target != null)
		{
			SetCurrentTarget(searchResult.target);
			ParticleEffectsMgr.instance.Play(TagEnum.troop_target, IsoTransform.iso2Screen(m_targetStartingLocation), (int)searchResult.target.isobody.box.x, -1, searchResult.target, 0);
		}
		// Copies the search path before post-processing so the waypoints can be changed without
		// touching the search result.
		List<Vector3> list = new List<Vector3>(searchResult.path);
		Util.PostProcessWaypoints(troop.ec, searchResult.target, ref list);
		// Registers the gates crossed by the path with the entity before the waypoints are loaded.
		ec.AddGatesForPath(searchResult.gatesOnPath);
		m_waypointer.SetAllWaypointsForPath(list);
	}

	private void OnTargetSelectionCompleteSpy(TargetSelectorSearchResult searchResult)
	{
		if (searchResult.target != null)
		{
			// A wall result means the path was blocked; the original target goes into the
			// unreachable list and the troop resets so the next search skips it.
			if (searchResult.target.IsWall())
			{
				m_unreachableTargets.Add(searchResult.originalNonWallTarget);
				Reset();
				return;
			}
		}
		OnTargetSelectionComplete(searchResult);
	}

	private void TryHighlightSpyTargets()
	{
		using (ScopeProfiler scopeProfiler = new ScopeProfiler("BehaviorSpy.TryHighlightSpyTargets", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			foreach (EntityController entityController in Extensions._foreach<EntityController>(Main.GetInstance().tagQuery.Get(TagEnum.can_be_spy_highlighted)))
			{
				float distance = Vector3.Distance(ec.isobody.position, entityController.isobody.position);
				// Highlights each spy-highlightable entity within the super-preferred range once;
				// removing the tag keeps later queries from returning it again.
				if (distance <= troop.superPreferredTargetAttackRange && !entityController.HasHighlight() && Util.IsTrapSpyTargetable(entityController))
				{
					entityController.GiveHighlight(ec.display.config.highlightType);
					entityController.GetTagComponent().RemoveTag(TagEnum.can_be_spy_highlighted);
				}
			}
		}
	}

	private bool TrySearchForTrapTarget()
	{
		using (ScopeProfiler scopeProfiler = new ScopeProfiler("BehaviorSpy.TrySearchForTrapTarget", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			EntityController entityController = null;
			float closestDistance = 3.40282347E+38f;
			foreach (EntityController entityController2 in Extensions._foreach<EntityController>(Main.GetInstance().tagQuery.Get(troop.superPreferredTarget)))
			{
				float distance = Vector3.Distance(ec.isobody.position, entityController2.isobody.position);
				// Chooses the nearest targetable trap of the super-preferred type within range,
				// excluding unreachable ones. Returns true only if a search was started, which
				// happens only when the trap differs from the current target.
				if (!m_unreachableTargets.Contains(entityController2) && Util.IsTrapSpyTargetable(entityController2) && distance <= troop.superPreferredTargetAttackRange && distance < closestDistance)
				{
					closestDistance = distance;
					entityController = entityController2;
				}
			}
			if (entityController != null && entityController != m_currentTarget)
			{
				m_targetSelector.FindTargetAndPath(entityController, OnTargetSelectionCompleteSpy);
				return true;
			}
		}
		return false;
	}

	private bool TrySearchForLockdownTarget()
	{
		using (ScopeProfiler scopeProfiler = new ScopeProfiler("BehaviorSpy.TrySearchForLockdownTarget", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			EntityController entityController = null;
			float closestDistance = 3.40282347E+38f;
			foreach (EntityController entityController2 in Extensions._foreach<EntityController>(Main.GetInstance().tagQuery.Get(troop.preferredTarget)))
			{
				float distance = Vector3.Distance(ec.isobody.position, entityController2.isobody.position);
				// Like the trap search but over preferred targets, with no range limit; candidates
				// must be alive, tamperable and spy-targetable.
				if (!entityController2.IsDead() && !m_unreachableTargets.Contains(entityController2) && distance < closestDistance && entityController2.HasTag(TagEnum.can_be_spy_tampered) && Util.IsBuildingSpyTargetable(entityController2))
				{
					closestDistance = distance;
					entityController = entityController2;
				}
			}
			if (entityController != null && entityController != m_currentTarget)
			{
				m_targetSelector.FindTargetAndPath(entityController, OnTargetSelectionCompleteSpy);
				return true;
			}
		}
		return false;
	}

	private void BehaviorDefault()
	{
		if (m_currentTarget == null)
		{
			if (!m_isRallying && !m_targetSelector.IsSearching())
			{
				m_targetSelector.Search(OnTargetSelectionComplete);
			}
		}
		else
		{
			// A player troop is never kept as a target; the AI resets and searches again on a
			// later tick.
			if (m_currentTarget.HasTag(TagEnum.player_troop))
			{
				Reset();
				return;
			}
			if (m_currentTarget.IsDead())
			{
				Reset();
				return;
			}
			if (m_currentTarget.Moves())
			{
				Vector3 normalized = (m_currentTarget.isobody.position - ec.isobody.position).normalized;
				float directionDot = Vector3.Dot(normalized, m_targetStartingDirection);
				float distanceMoved = Vector3.Distance(m_currentTarget.isobody.position, m_targetStartingLocation);
				// Re-paths when the target's bearing has turned about 41 degrees or more from the
				// start (dot below 0.75) and it has moved at least 3 units; both must hold, so a
				// target walking straight away does not trigger it.
				if (directionDot < 0.75f && distanceMoved >= 3f)
				{
					m_targetSelector.Reset();
					m_waypointer.ClearWaypoints();
					m_targetSelector.UseDefaultStrategy();
					m_targetSelector.FindTargetAndPath(m_currentTarget, OnTargetSelectionComplete);
				}
			}
		}
		// Attack checks in order: cooldown running, then rallying, then arrived and standing still
		// next to a live target (moving targets must also be within radius + 3), then a moving
		// target within radius + 1 that is either a ranged unit or in line of sight.
		bool shouldAttack = false;
		if (attackCooldown > 0f)
		{
			shouldAttack = false;
		}
		else if (m_isRallying)
		{
			shouldAttack = false;
		}
		else if (m_waypointer.IsFinalDestinationReached() && !m_isMoving && m_currentTarget != null && !m_currentTarget.IsDead())
		{
			if (m_currentTarget.Moves())
			{
				shouldAttack = Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius + 3f);
			}
			else
			{
				shouldAttack = true;
			}
		}
		else if (m_currentTarget != null && m_currentTarget.Moves() && Vector3.Distance(m_currentTarget.isobody.position, ec.isobody.position) <= m_commandoAttackRadius + 1f)
		{
			if (m_targetIsCommandoRangedUnit)
			{
				shouldAttack = true;
			}
			else if (Util.HasLineOfSight(ec.isobody.position, m_currentTarget.isobody.position))
			{
				shouldAttack = true;
			}
		}
		if (shouldAttack)
		{
			m_isAttacking = true;
			attackHelper.attackTarget = m_currentTarget;
			if (m_targetIsCommandoRangedUnit)
			{
				// For ranged targets the completion callback clears m_isAttacking and approaches
				// again if the target has moved beyond 1.25 times the attack radius.
				attackHelper.Attack(delegate
				{
					m_isAttacking = false;
					if (m_currentTarget != null && !m_currentTarget.IsDead() && m_currentTarget.Moves() && !Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius * 1.25f))
					{
						ApproachTarget(m_currentTarget, delegate
						{
							return;
						});
					}
				});
			}
			else
			{
				attackHelper.CommandoBuilding();
			}
			// Cooldown is the per-target attack speed scaled by each active modifier; for example
			// 1.5 with a berserk bonus of 0.5 and a convert reduction of 0.2 gives 1.5 × 0.5 × 1.2
			// = 0.9 s.
			attackCooldown = m_attackSpeed;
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
		bool shouldMove = false;
		// Movement waits until the cooldown has gone below zero; at exactly 0 the troop may attack
		// but not move. FixedUpdate stops decrementing once it is negative, so it stays there
		// until the next attack.
		if (attackCooldown < 0f)
		{
			if (m_waypointer.IsFinalDestinationReached())
			{
				// Reaching the final waypoint ends any rally, which allows attacks on later ticks.
				m_isRallying = false;
				shouldMove = false;
			}
			else
			{
				if (m_currentTarget != null)
				{
					shouldMove = true;
				}
				else
				{
					shouldMove = true;
				}
			}
		}
		// A tick that attacks never also moves.
		if (shouldMove && !shouldAttack)
		{
			if (!m_isMoving)
			{
				StartMoveAnimation();
				m_isMoving = true;
			}
			m_waypointer.Update(ec, GetSpeed());
			return;
		}
		// The idle animation is skipped while an attack is still in progress.
		if (m_isMoving && !m_isAttacking)
		{
			StartIdleAnimation();
			m_isMoving = false;
		}
	}

	private void BehaviorSpy()
	{
		using (ScopeProfiler scopeProfiler = new ScopeProfiler("BehaviorSpy", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			// Highlighting runs on every spy tick, whatever the current target.
			TryHighlightSpyTargets();
			if (m_currentTarget == null)
			{
				if (!m_isRallying && !m_targetSelector.IsSearching())
				{
					// Searches skip targets already found unreachable.
					m_targetSelector.SearchSuperPreferred(m_unreachableTargets, OnTargetSelectionCompleteSpy);
				}
			}
			else
			{
				if (m_currentTarget.HasTag(TagEnum.player_troop))
				{
					Reset();
					return;
				}
				if (m_currentTarget.IsDead())
				{
					Reset();
					// A dead target clears the unreachable list, so previously blocked targets are
					// tried again.
					m_unreachableTargets.Clear();
					return;
				}
				if (m_currentTarget.Moves())
				{
					Vector3 normalized = (m_currentTarget.isobody.position - ec.isobody.position).normalized;
					float directionDot = Vector3.Dot(normalized, m_targetStartingDirection);
					float distanceMoved = Vector3.Distance(m_currentTarget.isobody.position, m_targetStartingLocation);
					if (directionDot < 0.75f && distanceMoved >= 3f)
					{
						m_targetSelector.Reset();
						m_waypointer.ClearWaypoints();
						m_targetSelector.UseDefaultStrategy();
						m_targetSelector.FindTargetAndPath(m_currentTarget, OnTargetSelectionCompleteSpy);
					}
				}
				else
				{
					if (m_currentTarget.HasTag(TagEnum.trap))
					{
						if (!Util.IsTrapSpyTargetable(m_currentTarget))
						{
							Reset();
							m_unreachableTargets.Clear();
							return;
						}
					}
					else
					{
						// A tamperable building stops being a target only once it is no longer
						// spy-targetable and the troop is also beyond radius + 3.
						if (m_currentTarget.HasTag(TagEnum.can_be_spy_tampered) && !Util.IsBuildingSpyTargetable(m_currentTarget) && !Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius + 3f))
						{
							Reset();
							m_unreachableTargets.Clear();
							return;
						}
						// Unless the target is a defender decoy or the troop is rallying, a nearer
						// trap or lockdown target takes over, with traps tried first; a switch
						// ends this tick before any attack.
						if (!m_currentTarget.HasTag(TagEnum.defender_decoy) && !m_isRallying)
						{
							if (TrySearchForTrapTarget())
							{
								return;
							}
							if (TrySearchForLockdownTarget())
							{
								return;
							}
						}
					}
				}
			}
			bool shouldAttack = false;
			if (attackCooldown > 0f)
			{
				shouldAttack = false;
			}
			else if (m_isRallying)
			{
				shouldAttack = false;
			}
			else if (m_waypointer.IsFinalDestinationReached() && !m_isMoving && m_currentTarget != null && !m_currentTarget.IsDead())
			{
				if (m_currentTarget.Moves())
				{
					shouldAttack = Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius + 3f);
				}
				else
				{
					shouldAttack = true;
				}
			}
			else if (m_currentTarget != null && m_currentTarget.Moves() && Vector3.Distance(m_currentTarget.isobody.position, ec.isobody.position) <= m_commandoAttackRadius + 1f)
			{
				if (m_targetIsCommandoRangedUnit)
				{
					shouldAttack = true;
				}
				else if (Util.HasLineOfSight(ec.isobody.position, m_currentTarget.isobody.position))
				{
					shouldAttack = true;
				}
			}
			if (shouldAttack)
			{
				m_isAttacking = true;
				attackHelper.attackTarget = m_currentTarget;
				if (m_targetIsCommandoRangedUnit)
				{
					attackHelper.Attack(delegate
					{
						m_isAttacking = false;
						if (m_currentTarget != null && !m_currentTarget.IsDead() && m_currentTarget.Moves() && !Util.AttackerRangeCheck(m_currentTarget, ec, m_commandoAttackRadius * 1.25f))
						{
							ApproachTarget(m_currentTarget, delegate
							{
								return;
							});
						}
					});
				}
				else
				{
					if (m_currentTarget.HasTag(TagEnum.trap))
					{
						if (Util.IsTrapSpyTargetable(m_currentTarget))
						{
							// Disarming waits for the shorter of disarmDelay and the attack speed;
							// on completion the trap gets a disarm highlight and the troop resets
							// and forgets unreachable targets.
							float attackDelay = Mathf.Min(troop.disarmDelay, m_attackSpeed);
							attackHelper.AttackSpyDisarm(attackDelay, delegate(EntityController attackTarget)
							{
								attackTarget.GiveDisarmHighlight(ec.display.config.disarmHighlightType);
								Reset();
								m_unreachableTargets.Clear();
							});
						}
					}
					else
					{
						if (m_currentTarget.HasTag(TagEnum.can_be_spy_tampered) && Util.IsBuildingSpyTargetable(m_currentTarget))
						{
							// Lockdown waits for the shorter of lockdownDelay and the attack
							// speed, then starts the next super-preferred search if none is
							// running and the troop is not rallying.
							float attackDelay2 = Mathf.Min(troop.lockdownDelay, m_attackSpeed);
							attackHelper.AttackSpyLockdown(attackDelay2, delegate
							{
								if (!m_isRallying && !m_targetSelector.IsSearching())
								{
									m_targetSelector.SearchSuperPreferred(m_unreachableTargets, OnTargetSelectionCompleteSpy);
								}
							});
						}
						else
						{
							attackHelper.Attack();
						}
					}
				}
				attackCooldown = m_attackSpeed;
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
			bool shouldMove = false;
			if (attackCooldown < 0f)
			{
				if (m_waypointer.IsFinalDestinationReached())
				{
					m_isRallying = false;
					shouldMove = false;
				}
				else
				{
					if (m_currentTarget != null)
					{
						shouldMove = true;
					}
					else
					{
						shouldMove = true;
					}
				}
			}
			if (shouldMove && !shouldAttack)
			{
				if (!m_isMoving)
				{
					StartMoveAnimation();
					m_isMoving = true;
				}
				m_waypointer.Update(ec, GetSpeed());
				return;
			}
			if (m_isMoving && !m_isAttacking)
			{
				StartIdleAnimation();
				m_isMoving = false;
			}
		}
	}

	public override void FixedUpdate()
	{
		// Interrupt time and knockback freeze the attack cooldown too, since both return before
		// the cooldown is decremented.
		if (ec.IsDead())
		{
			return;
		}
		if (m_interruptTime > 0f)
		{
			m_interruptTime -= Time.fixedDeltaTime;
			return;
		}
		if (troop.IsBeingKnockedBack())
		{
			return;
		}
		if (attackCooldown >= 0f)
		{
			attackCooldown -= Time.fixedDeltaTime;
		}
		UpdateSpeed();
		m_behavior();
	}

	private void StartMoveAnimation()
	{
		ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
	}

	private void StartIdleAnimation()
	{
		ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
	}

	private void ResetForPathing()
	{
		// Decrements the wall's attacker count, as Reset does, but leaves the rally flag, attack
		// limiter and targeted particle unchanged.
		if (m_currentTarget != null && m_currentTarget.IsWall())
		{
			m_currentTarget.wallAttackerCount--;
		}
		m_targetSelector.Reset();
		// Plays idle only if the troop was walking, before m_isMoving is cleared.
		if (m_isMoving)
		{
			StartIdleAnimation();
		}
		m_isMoving = false;
		m_isAttacking = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_waypointer.ClearWaypoints();
	}

	public override void Reset()
	{
		if (m_currentTarget != null)
		{
			if (m_currentTarget.IsWall())
			{
				m_currentTarget.wallAttackerCount--;
			}
			// The attack limiter is reset only when a target was held.
			ec.AttackLimiterReset();
		}
		m_targetSelector.Reset();
		m_isMoving = false;
		m_isAttacking = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_targetIsCommandoRangedUnit = false;
		m_commandoAttackRadius = 0f;
		m_attackSpeed = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
		ec.StopTargetedParticle();
	}

	public override EntityController GetCurrentTarget()
	{
		return m_currentTarget;
	}

	private float GetSpeed()
	{
		// Multiplies base speed by the soldier tech bonus, quick march and suppression, then by
		// the slow of the first slow trap in range that should slow. For example 2 with a 10 tech
		// bonus, suppression 0.5 and a 30 slow gives 2 × 1.1 × 0.5 × 0.7 = 0.77.
		if (troop.cachedSpeedValid)
		{
			return troop.cachedSpeed;
		}
		float speed = ec.isobody.speed;
		if (ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			speed *= (100f + this.ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
		}
		if (ec.IsQuickMarch())
		{
			speed *= ec.GetQuickMarchBonus();
		}
		if (ec.IsSuppressed())
		{
			speed *= ec.GetSuppressionSpeed();
		}
		if (ec.GetTagComponent().HasTag(TagEnum.player_troop))
		{
			IList<EntityController> slowTraps = Main.GetInstance().tagQuery.Get(TagEnum.trap_slow);
			foreach (EntityController entityController in slowTraps)
			{
				if (Util.AttackerRangeCheck(ec, entityController, entityController.GetRange()) && entityController.ShouldSlow())
				{
					speed *= (100f - entityController.GetSlow()) / 100f;
					break;
				}
			}
		}
		// Speed is floored at 0.1 so stacked slows can never stop the troop completely.
		if (speed < 0.1f)
		{
			speed = 0.1f;
		}
		// Caches the result and restarts the two-second invalidation countdown that UpdateSpeed
		// runs.
		troop.cachedSpeed = speed;
		troop.cachedSpeedValid = true;
		m_cachedSpeedInvalidationCooldown = 2f;
		return troop.cachedSpeed;
	}
}
