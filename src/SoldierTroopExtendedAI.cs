/*
 * Runs one soldier troop's combat behaviour each physics tick: it picks a target through a
 * SoldierTargetSelector, follows the waypoints it returns, and fires attacks through
 * TroopAttackHelper delegates. FixedUpdate counts down the interrupt timer and the cooldowns, then
 * FixedUpdate_Default works in a fixed order: keep or drop the target, decide whether to attack,
 * run multi-attack volleys, then move or idle. Search results come back through callbacks into
 * OnTargetFound, which sets the current target, chooses the normal or dual attack delegate and
 * loads the path. Rally orders take over from normal targeting until they finish, and the three
 * reset methods clear the shared state between targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoldierTroopExtendedAI : TroopAI
{
	/// <summary>
	/// Seconds left before the troop's cached speed is marked stale. GetSpeed sets it to 2 whenever
	/// it recomputes, and UpdateSpeed counts it down.
	/// </summary>
	float m_cachedSpeedInvalidationCooldown = 2f;
	bool m_isMoving;
	bool m_isAttacking;
	/// <summary>
	/// Set once AttackLimiterStartAttack has been called for the current moving target, so the
	/// limiter is started at most once per target until a reset clears the flag.
	/// </summary>
	bool m_attackLimiterSet;
	/// <summary>
	/// The delegate that is actually fired. OnTargetFound points it at m_attackNormal or
	/// m_attackDual, and each takes a callback that runs when the attack completes.
	/// </summary>
	Action<Action> m_attack;
	Action<Action> m_attackNormal;
	Action<Action> m_attackDual;
	TroopAttackHelper attackHelper;
	WaypointHelper m_waypointer;
	TroopHelper troop;
	ParatrooperTroopUnitHelper m_paratrooperHelper;
	APCHelper m_apcHelper;
	EntityController ec;
	EntityController m_currentTarget;
	/// <summary>
	/// Filled from the search result. When the path runs through a wall, this is the target behind
	/// the wall, and the wall target is dropped once this one dies.
	/// </summary>
	EntityController m_originalNonWallTarget;
	FuzzedInt fuzzedAttackCooldown;
	/// <summary>
	/// Every read and write goes through the FuzzedInt and aiCoefficients, so a compound assignment
	/// such as += reads the value, then stores a newly created one.
	/// </summary>
	float attackCooldown
	{
		get { return fuzzedAttackCooldown.GetFloat(ref aiCoefficients); }
		set { fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, value); }
	}
	/// <summary>
	/// While this is positive, FixedUpdate only counts it down. ShootAtTarget sets it to one
	/// second.
	/// </summary>
	float m_interruptTime = 0f;
	/// <summary>
	/// Set by SetAttackTarget so that a second explicit target is ignored until a reset or a
	/// knockback wakeup clears the flag.
	/// </summary>
	bool m_attackTargetSet = false;
	bool m_firstTarget = true;

	bool m_isRallying = false;
	EntityController m_rallyTarget = null;
	Vector3 m_rallyLocation;

	/// <summary>
	/// This field and the next are captured in OnTargetFound and later compared against the
	/// target's position to see whether a moving target has drifted away.
	/// </summary>
	Vector3 m_targetStartingLocation;
	Vector3 m_targetStartingDirection;
	bool m_playedTargetFoundAnimation = false;
	float m_cachedAttackRadius;

	SoldierTargetSelector m_targetSelector;
	Action<TargetSelectorSearchResult> m_targetSearchAction;

	/// <summary>
	/// Volley state: shots fired in the current volley, a cooldown between shots, and an aim point
	/// fixed when the volley starts.
	/// </summary>
	bool mIsMultiAttack;
	int mMultiAttackCount;
	FuzzedInt fuzzedMultiAttackCooldown;
	Vector3 mVolleyTarget;
	/// <summary>
	/// Counts completed cast-on-attack attacks or volleys, and decides which of them casts the
	/// spell.
	/// </summary>
	int mAttackCount;
	/// <summary>
	/// A random offset into MULTI_PATTERN_OFFSET, so troops do not all place their spell offsets in
	/// the same order.
	/// </summary>
	int m_patternRand;
	/// <summary>
	/// Normal attacks fired since the last burst. When it reaches burstOnAttackCount, the burst is
	/// rearmed.
	/// </summary>
	int mNonBurstAttackCount;
	float m_searchCooldown;
	float m_scanForDefendersCooldown;
	bool m_shouldScanForDefenders;

	/// <summary>
	/// Chooses the attack delegates from tags. Lightsiege troops use MortarAttack. Dual-attack
	/// troops use Attack for the second delegate unless their dual attack type is mortar.
	/// ResetForNewTarget must stay last because it uses the selector and the waypointer created
	/// above.
	/// </summary>
	public SoldierTroopExtendedAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		this.troop = troop;
		this.ec = troop.ec;
		this.attackHelper = attackHelper;
		fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
		fuzzedMultiAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
		m_paratrooperHelper = troop.GetParatrooperHelper();
		m_cachedAttackRadius = ec.GetAttackRadius();
		mIsMultiAttack = ec.HasTag(TagEnum.multi_attack);
		if (ec.HasTag(TagEnum.has_apc))
		{
			m_apcHelper = new APCHelper(troop, ec);
		}
		m_targetSelector = new SoldierTargetSelector(this.troop);
		// A general search that finds nothing sets a 2 second search cooldown, so the troop does
		// not search again on every tick.
		m_targetSearchAction = delegate(TargetSelectorSearchResult searchResult)
		{
			if (searchResult.target == null)
			{
				m_searchCooldown = 2f;
				return;
			}
			OnTargetFound(searchResult);
		};
		if (ec.HasTag(TagEnum.lightsiege))
		{
			m_attackNormal = new Action<Action>(attackHelper.MortarAttack);
		}
		else
		{
			m_attackNormal = new Action<Action>(attackHelper.Attack);
		}
		if (ec.HasTag(TagEnum.dual_attack))
		{
			m_attackDual = new Action<Action>(attackHelper.Attack);
			switch (troop.dualAttackType)
			{
				case TagEnum.dual_attack_type_mortar:
					m_attackDual = new Action<Action>(attackHelper.MortarAttack);
					break;
				default:
					break;
			}
		}

		m_attack = m_attackNormal;
		m_waypointer = new WaypointHelper(ec);
		m_shouldScanForDefenders = false;
		// Archers, machine guns and troops tagged scan_for_defenders look for nearby defenders
		// while they attack static targets.
		if (ec.entityId == TagEnum.archer || ec.entityId == TagEnum.machinegun || ec.HasTag(TagEnum.scan_for_defenders))
		{
			m_shouldScanForDefenders = true;
		}

		ResetForNewTarget();
	}

	float mMultiAttackCooldown
	{
		get { return fuzzedMultiAttackCooldown.GetFloat(ref aiCoefficients); }
		set { fuzzedMultiAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, value); }
	}

	public bool HasBurstAttack
	{
		get { return ec.HasTag(TagEnum.has_burst_attack); }
	}

	public bool HasSpecialAttacks
	{
		get
        {
			bool value = true;
			// True for multi-attack troops and for troops with a burst attack. These troops keep
			// ticking through their cooldown and skip target upkeep while they are attacking.
			return mIsMultiAttack || HasBurstAttack == value;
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
		// Clears the cooldowns so the troop can search and attack on its first tick.
		m_scanForDefendersCooldown = 0f;
		m_attackLimiterSet = false;
		attackCooldown = 0f;
		m_searchCooldown = 0f;
		m_playedTargetFoundAnimation = false;
		m_cachedSpeedInvalidationCooldown = 0f;

		m_firstTarget = true;
		m_patternRand = Util.RandomRangeForBattle(0, 1000);

		// Reads the attack radius again, because every range check uses this cached value.
		m_cachedAttackRadius = ec.GetAttackRadius();

		// Buff effects are shown only during a live attack or a replay, and only for troops that
		// belong to the attacker.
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

		// If this unit creates a structure then make sure the structure is there
		if (troop.castSpell == TagEnum.trade_turtle_boat)
        {
			// If no turtleShip entity exists, one is created for Main's player model, added to the
			// simulation and placed at the fixed turtle ship location.
			EntityController turtleBoat = Main.GetInstance().tagQuery.GetOne(TagEnum.turtleShip);
			if (turtleBoat == null)
            {
				turtleBoat = GameObjectFactory.CreateEntityByConfig(TagEnum.turtleShip, Main.GetInstance().pm);
				Main.GetInstance().AddToSimulation(turtleBoat);
				turtleBoat.ForcePosition(GlobalVars.TurtleShipLoc);
			}
        }
	}

	public override void ShowBlessingBuffEffects()
	{
		// Decoys show no buff effects. The coroutine runs on Main.
		if (!ec.IsDecoy())
		{
			Main.GetInstance().StartCoroutine(_ShowBlessingBuffEffects());
		}
	}

    /// <summary>
    /// Goes through the attacker's active blessings and shows one effect every 0.75 seconds, so
    /// three matching blessings appear at 0, 0.75 and 1.5 seconds. With coalitions, each troop
    /// category shows only its own coalition boosts, and troops outside these categories show none.
    /// Without coalitions, non-barracks units skip the attack damage, attack hitpoints and air unit
    /// hitpoints boosts, while barracks units skip only air unit hitpoints.
    /// </summary>
    IEnumerator _ShowBlessingBuffEffects()
	{		
		// Only show buff effects for attacker's troops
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
				// we use IsBarracksUnit instead of HasTag(TagEnum.barracks_unit) because hybrids are not marked as barracks_unit
				else if (Util.IsBarracksUnit(ec.entityId))
				{
					if (activeBlessing == TagEnum.boost_coalition_barracks_troop_attack || activeBlessing == TagEnum.boost_coalition_barracks_troop_health || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
					{
						Util.ShowBuffEffect(ec, activeBlessing);
						yield return new WaitForSeconds(0.75f);
					}
				}
				else if (Util.IsGeneral(ec.entityId))
				{
					if (activeBlessing == TagEnum.boost_coalition_general_attack)
					{
						Util.ShowBuffEffect(ec, activeBlessing);
						yield return new WaitForSeconds(0.75f);
					}
				}
			}
			else
			{
				// tech blessings apply to every trooper, including hybrids. So just show all those for the non-coalition case.
				if (!Util.IsBarracksUnit(ec.entityId))
				{
					if (activeBlessing != TagEnum.boost_attack_damage
						&& activeBlessing != TagEnum.boost_attack_hitpoints
						&& activeBlessing != TagEnum.boost_air_unit_hitpoints)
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
	}

	public bool firstTarget
	{
		get { return m_firstTarget; }
		set { m_firstTarget = value; }
	}

	public override void SetAttackTarget(EntityController target)
	{
		// Ignored while the troop is falling as a paratrooper, for a null or dead target, while
		// rallying, or when a target is already set.
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		if (target == null || target.IsDead() || m_isRallying || m_attackTargetSet)
		{
			return;
		}

		// This clears m_attackTargetSet, so the flag has to be set again afterwards.
		ResetForNewPathing();

		m_attackTargetSet = true;

		if (target.Moves())
		{
			// The limiter is started here, before the search, so OnTargetFound sees the flag and
			// does not start it a second time.
			m_attackLimiterSet = true;
			ec.AttackLimiterStartAttack(target);
		}

		m_targetSelector.FindPathToTarget(target, OnTargetFound);
	}

	public override void OnKnockbackWakeup()
	{
		//Target may have moved or we're off our original path because of defense squad. Stop attack and run new search.
		if (m_isAttacking && m_currentTarget != null && !m_currentTarget.IsDead() &&
				!Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius()))
		{
			// Both flags are cleared first, because SetAttackTarget returns early while
			// m_attackTargetSet is true.
			m_attackTargetSet = false;
			m_isAttacking = false;
			SetAttackTarget(m_currentTarget);
		}

		m_isMoving = false;
	}

	public override int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		return m_targetSelector.GetFloodSearchGridCost(gridParams);
	}

	public override void Rally(Vector3 target)
	{
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		// Undoes the wallAttackerCount increment that OnTargetFound made when this wall was taken
		// as the target.
		if (m_currentTarget != null && m_currentTarget.IsWall())
		{
			m_currentTarget.wallAttackerCount -= 1;
		}
		// m_isRallying is set before PathTo, so OnTargetFound keeps a path result that has no
		// target instead of calling ResetForNewTarget.
		m_isRallying = true;
		m_rallyLocation = target;
		PathTo(target);
	}

	public override void Rally(EntityController target, Action OnTargetFoundDead)
	{
		if (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling())
		{
			return;
		}
		if (m_currentTarget != null && m_currentTarget.IsWall() && !target.IsDead())
		{
			m_currentTarget.wallAttackerCount -= 1;
		}
		// A dead rally target turns into a rally to its position, and the caller's callback runs
		// at once.
		if (target.IsDead())
		{
			Rally(target.isobody.position);
			OnTargetFoundDead();
			return;
		}
		m_isRallying = true;
		m_rallyTarget = target;
		ResetForNewPathing();
		m_targetSelector.FindPathToTarget(target, delegate(TargetSelectorSearchResult result)
		{
			OnTargetFound(result);
		});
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

	public override void ShootAtTarget(EntityController target)
	{
		// Fires one attack outside the normal cycle. It pauses all AI updates for one second and
		// adds the attack speed to the cooldown instead of replacing it. For example, a cooldown
		// of 0.3 with an attack speed of 1.5 becomes 1.8.
		m_interruptTime = 1.0f;
		attackHelper.attackTarget = target;
		m_attack(delegate
		{
		});
		attackCooldown += troop.GetAttackSpeedWithBonuses();
	}

	/// <summary>
	/// OnComplete is not used. The result goes to OnTargetFound like any other search.
	/// </summary>
	public override void PathTo(Vector3 location, Action OnComplete = null)
	{
		ResetForNewPathing();
		m_targetSelector.FindPath(location, delegate(TargetSelectorSearchResult result)
		{
			OnTargetFound(result);
		});
	}

	void UpdateSpeed()
	{
		// Two seconds after GetSpeed recomputes the speed, the cache is marked stale, so the next
		// GetSpeed call picks up changes such as slows or quick march.
		if (troop.cachedSpeedValid && m_cachedSpeedInvalidationCooldown > 0f)
		{
			m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (m_cachedSpeedInvalidationCooldown <= 0f)
			{
				troop.cachedSpeedValid = false;
			}
		}
	}

	void FixedUpdate_Default()
	{
		using (new ScopeProfiler("SoldierTroopExtendedAI.FixedUpdate_Default", ProfileCategory.GamePlay))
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

			// Ordinary troops do nothing while their cooldown runs. Rallying troops and
			// special-attack troops carry on, because they move or fire volley shots during the
			// cooldown. The search and scan cooldowns below tick only when this check is passed.
			if (!m_isRallying && !HasSpecialAttacks && attackCooldown > 0)
			{
				return;
			}

			m_scanForDefendersCooldown -= Time.fixedDeltaTime;
			m_searchCooldown -= Time.fixedDeltaTime;

			if (!HasSpecialAttacks || !m_isAttacking)
			{
				if (m_currentTarget == null)
				{
					using (new ScopeProfiler("NoTarget", ProfileCategory.GamePlay))
					{
						// A default deploy target is used for the first search only and is then
						// cleared. Later searches are general searches.
						if (!m_targetSelector.IsSearching() && m_searchCooldown <= 0f && !m_isRallying)
                        {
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
						// A current target tagged player_troop is dropped at once.
						if (m_currentTarget.HasTag(TagEnum.player_troop))
						{
							ResetForNewTarget();
							return;
						}

						// A wall chosen on the way to another target is abandoned as soon as that
						// target dies.
						bool origNonWallTargetDead = m_originalNonWallTarget != null && m_originalNonWallTarget.IsDead();

						if (m_currentTarget.IsDead() || origNonWallTargetDead)
						{
							// While rallying, a dead wall in the way leads either to a rally to
							// the rally target again after 0.1 deterministic seconds, to a reset
							// if that target is dead, or to a new path to the rally location. The
							// rally ends only when the dead target is the rally target itself.
							if (m_isRallying)
							{
								if (m_currentTarget.IsWall())
								{
									if (m_rallyTarget != null)
									{
										if (!m_rallyTarget.IsDead())
										{
											Main.GetInstance().battleMgr.WaitSecondsDeterministic(0.1f, delegate ()
											{
												Rally(m_rallyTarget, delegate ()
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

						else if (m_currentTarget.Moves())
						{
							Vector3 currentDirection = (m_currentTarget.isobody.position - ec.isobody.position);
							currentDirection.Normalize();
							float dot = Vector3.Dot(currentDirection, m_targetStartingDirection);
							float targetDistance = Vector3.Distance(m_currentTarget.isobody.position, m_targetStartingLocation);
							// The troop retargets when a moving target has moved at least 2 units
							// from its starting location and its bearing has turned by more than
							// about 18 degrees, since cos 18° is about 0.95. For example, a
							// distance of 3 with a dot of 0.9 causes a reset.
							if (targetDistance >= 2.0f && dot < 0.95f && m_searchCooldown <= 0f)
							{
								ResetForNewTarget();
								return;
							}
						}
					}
				}
			}

			bool finalDestinationReached = m_waypointer.IsFinalDestinationReached();
			bool shouldAttack = false;

			// At the end of the path, a static target is always attacked, while a moving target
			// must be in range or the troop retargets. Before the end of the path, only moving
			// targets can be attacked, and they must be in range. Units that are not ranged also
			// need line of sight.
			if (attackCooldown <= 0f && !m_isAttacking)
			{
				using (new ScopeProfiler("CalcShouldAttack", ProfileCategory.GamePlay))
				{
					if (m_currentTarget != null && !m_currentTarget.IsDead())
					{
						if (finalDestinationReached && !m_isMoving)
						{
							if (m_currentTarget.Moves())
							{
								// Cone attackers measure range from the target's center. All other
								// troops use the 2D check.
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
						else
						{
							if (m_currentTarget.Moves())
							{
								bool inRange = false;
								if (troop.isConeAttack)
								{
									inRange = Util.AttackerRangeCheckCenter(m_currentTarget, ec, GetAttackRadius());
								}
								else
								{
									inRange = Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius());
								}

								if (inRange)
								{
									if (troop.IsRangedUnit() || Util.HasLineOfSight(ec.isobody.position, m_currentTarget.isobody.position))
									{
										shouldAttack = true;
									}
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
					// At most every 3 seconds, a scanning troop that is attacking a static target
					// looks for defenders within the attack radius times RANGE_SCAN_COEFFICIENT.
					// Any defender that the attack limiter allows makes it drop the current
					// target.
					if (m_shouldScanForDefenders && m_scanForDefendersCooldown < 0 && !m_currentTarget.Moves() && !m_isRallying)
					{
						m_scanForDefendersCooldown = 3.0f;
						using (ReleasableList<EntityController> defenders = Util.GetUnitsByTagByLocation(TagEnum.defender, ec.isobody.position, GetAttackRadius()*GlobalVars.RANGE_SCAN_COEFFICIENT))
						{
							foreach (EntityController def in defenders.List)
							{
								if (ec.AttackLimiterShouldAttack(def))
								{
									ResetForNewTarget();
									return;
								}
							}
						}
					}

					if(troop.isMeleeAndRanged)
					{
						// Melee mode is used for targets within the melee radius that are not air
						// hover units. Troops that do not melee buildings fire ranged at walls and
						// buildings.
						if(!m_currentTarget.IsAirHoverUnit() && Util.AttackerRangeCheck2D(m_currentTarget, ec, troop.meleeAttackRadius))
						{
							if(!troop.doesMeleeBuildings)
							{
								if(!m_currentTarget.IsWall() && !m_currentTarget.HasTag(TagEnum.building))
								{
									troop.useMeleeMode = true;
								}
								else
								{
									troop.useMeleeMode = false;
								}
							}
							else
							{
								troop.useMeleeMode = true;
							}
						}
						else
						{
							troop.useMeleeMode = false;
						}
					}

					m_isAttacking = true;
					// The position is captured now, so a spell cast after the attack completes
					// aims where the target was when the attack started.
					var position = m_currentTarget.isobody.position;
					attackHelper.attackTarget = m_currentTarget;
					// The full attack speed is set here, then scaled by berserk, enrage and
					// convert reduction below.
					attackCooldown = troop.GetAttackSpeedWithBonuses();
					if (troop.castOnAttackCount > 0 && !HasSpecialAttacks)
					{
						//Variants with special effects like AOE ignoring walls
						if (CheckForCastOnAttack())
						{
							troop.useCastOnAttackVariants = true;
						}

						m_attack(delegate
							{
								DoCastOnAttack(position);
							});
					}
					else if (!HasSpecialAttacks)
					{
						m_attack(delegate
							{
								OnFinishedAttack();
							});

					}
					else if(HasBurstAttack)
					{
						// m_isAttacking is cleared at once, so only the cooldown spaces the shots.
						// With 3 burst attacks and a burstOnAttackCount of 2, the troop fires two
						// normal shots, then three burst shots spaced by burstAttackCooldown. The
						// last burst shot keeps the full attack speed as its cooldown.
						if (troop.burstAttacksRemaining > 0)
						{
							m_attack(delegate
							{
								OnFinishedAttack();
							});
							troop.burstAttacksRemaining -= 1;
							m_isAttacking = false;
							if (troop.burstAttacksRemaining > 0)
							{
								attackCooldown = troop.burstAttackCooldown;

							}
							else
							{
								mNonBurstAttackCount = 0;
							}
						}
						else
						{
							// With burstOnAttackCount at 0, bursts rearm immediately with zero
							// cooldown and no normal shot between them.
							if (troop.burstOnAttackCount == 0)
							{
								troop.burstAttacksRemaining = troop.numberOfBurstAttacks;
								mNonBurstAttackCount = 0;
								OnFinishedAttack();
								attackCooldown = 0;
							}
							else
							{
								m_attack(delegate
								{
									OnFinishedAttack();
								});

								mNonBurstAttackCount += 1;
								m_isAttacking = false;
								if (mNonBurstAttackCount >= troop.burstOnAttackCount)
								{
									troop.burstAttacksRemaining = troop.numberOfBurstAttacks;
									mNonBurstAttackCount = 0;
								}
							}
						}
					}
					else if (mIsMultiAttack)
					{
						// Starts a volley aimed at the captured position. The shots are fired in
						// the multi-attack block below.
						mMultiAttackCount = 0;
						mVolleyTarget = position;
					}					

					if (ec.IsBerserk())
					{
						attackCooldown *= ec.BerserkAttackSpeedBonus();
					}
					if (ec.IsEnraged())
					{
						attackCooldown *= ec.EnragedAttackSpeedBonus();
					}

					if (ec.ConvertReduction() > 0)
					{
						// For example, a cooldown of 2 with a convert reduction of 0.25 becomes
						// 2.5.
						attackCooldown *= (1 + ec.ConvertReduction());
					}
				}
			}

			if (mIsMultiAttack && m_isAttacking)
			{
				using (new ScopeProfiler("MultiAttack", ProfileCategory.GamePlay))
				{
					// Each shot waits multiAttackDelay, scaled like the attack cooldown. After the
					// bonus-adjusted shot count, the volley ends. Every castOnAttackCount-th
					// volley also casts the spell at the volley point, which is moved in place by
					// a pattern offset when multiAttackRadius is positive.
					if (mMultiAttackCount >= troop.GetMultiAttackCountWithBonuses())
					{
						if (troop.castOnAttackCount > 0)
						{
							mAttackCount += 1;
							if (mAttackCount % troop.castOnAttackCount == 0)
							{
								if (troop.multiAttackRadius > 0)
								{
									int i = (mAttackCount + m_patternRand) % TroopAttackHelper.MULTI_PATTERN_OFFSET.Length;
									mVolleyTarget += TroopAttackHelper.MULTI_PATTERN_OFFSET[i] * troop.multiAttackRadius;
								}

								SpellMgr.instance.CastUnitSpell(troop.castSpell, troop.spellLevel, mVolleyTarget, ec);
							}
						}

						OnFinishedAttack();
					}
					else if (mMultiAttackCooldown <= 0)
					{
						attackHelper.MultiAttack(mMultiAttackCount, mVolleyTarget);
						mMultiAttackCount += 1;
						mMultiAttackCooldown = troop.multiAttackDelay;

						if (ec.IsBerserk())
						{
							mMultiAttackCooldown *= ec.BerserkAttackSpeedBonus();
						}
						if (ec.IsEnraged())
						{
							mMultiAttackCooldown *= ec.EnragedAttackSpeedBonus();
						}

						if (ec.ConvertReduction() > 0)
						{
							mMultiAttackCooldown *= (1 + ec.ConvertReduction());
						}
					}
				}
			}

			bool shouldMove = false;
			using (new ScopeProfiler("CalcShouldMove", ProfileCategory.GamePlay))
			{
				// A rallying troop moves until its final waypoint. Any other troop moves only when
				// its cooldown is below zero, it is neither attacking nor about to attack, a
				// target exists, and its path is unfinished.
				if (m_isRallying || (attackCooldown < 0 && !shouldAttack && !m_isAttacking))
				{
					if (finalDestinationReached)
					{
						shouldMove = false;
					}
					else
					{
						if (m_currentTarget != null || m_isRallying)
						{
							shouldMove = true;
						}
						else
						{
							if (m_isRallying && !finalDestinationReached)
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
			}

			if (shouldMove)
			{
				using (new ScopeProfiler("ShouldMove", ProfileCategory.GamePlay))
				{
					// The walk animation starts only on the change from standing to moving.
					if (!m_isMoving)
					{
						StartMoveAnimation();
						m_isMoving = true;
					}
					m_waypointer.Update(ec, GetSpeed());
				}
			}
			else
			{
				using (new ScopeProfiler("ShouldNotMove", ProfileCategory.GamePlay))
				{
					//if not on attack cooldown turn to idle
					if (m_isMoving && !m_isAttacking)
					{
						StartIdleAnimation();
						m_isMoving = false;
					}
				}
			}

			using (new ScopeProfiler("Rally", ProfileCategory.GamePlay))
			{
				// A rally to a position ends once the waypointer reaches its final destination
				// with no target.
				if (m_isRallying && m_waypointer.IsRunning() && m_waypointer.IsFinalDestinationReached() && m_currentTarget == null)
				{
					ResetForNewTarget();
				}
			}
		}
	}

	bool CheckForCastOnAttack()
	{
		// Checks whether the next attack is a multiple of castOnAttackCount. It is reached only
		// when that count is above zero.
		return ((mAttackCount + 1) % troop.castOnAttackCount == 0);
	}

	/// <summary>
	/// Runs as the attack completion callback. Self-cast spells are centered on the troop, and
	/// other spells land at the captured position, moved by the pattern offset. mAttackCount is
	/// increased afterwards, so this check matches the one made when the attack started.
	/// </summary>
	void DoCastOnAttack(Vector3 position)
	{
		if (CheckForCastOnAttack())
		{
			if (troop.multiAttackRadius > 0)
			{
				int patternIdx = (mAttackCount + m_patternRand) % TroopAttackHelper.MULTI_PATTERN_OFFSET.Length;
				position += TroopAttackHelper.MULTI_PATTERN_OFFSET[patternIdx] * troop.multiAttackRadius;
			}

			SpellConfig spellConfig = SpellConfig.Get(troop.castSpell);

			if (spellConfig != null && spellConfig.selfCast)
			{
				SpellMgr.instance.CastUnitSpell(troop.castSpell, troop.spellLevel, ec.isobody.position, ec, ec, true, false);
			}
			else
			{
				SpellMgr.instance.CastUnitSpell(troop.castSpell, troop.spellLevel, position, ec);
			}
		}

		OnFinishedAttack();
		mAttackCount += 1;
	}

	void OnFinishedAttack()
	{
		using (new ScopeProfiler("SoldierTroopExtendedAI.OnFinishedAttack", ProfileCategory.GamePlay))
		{
			m_isAttacking = false;
			troop.useCastOnAttackVariants = false;

			if (m_currentTarget != null)
			{
				// A moving target that ends up beyond the padded attack radius makes the troop
				// retarget. Static targets are kept.
				if (!m_currentTarget.IsDead() && m_currentTarget.Moves())
				{
					//Out of Range?
					if (!Util.AttackerRangeCheck2D(m_currentTarget, ec, GetAttackRadius() * GlobalVars.ATTACK_RANGE_PADDING))
					{
						ResetForNewTarget();
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Callback for every search. It is ignored if the troop is dead. Outside a rally, a missing or
	/// dead target resets the troop. With a target, it sets up attack state and the post-processed
	/// path. A rally to a position has no target and follows a smoothed path.
	/// </summary>
	void OnTargetFound(TargetSelectorSearchResult result)
	{
		if (ec.IsDead())
		{
			return;
		}
		EntityController target = result.target;
		var path = result.path;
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

			troop.CheckSetShouldUseDualAttack(m_currentTarget);
			if (troop.ShouldUseDualAttack())
            {
				m_attack = m_attackDual;
            }
			else
            {
				m_attack = m_attackNormal;
            }

			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
			{
				ReplayTester replayTester = Main.GetInstance().replayTester;
				String attackerString = "targets_" + ec.entityId + ec.battleId;
				replayTester.RecordReplayCall(attackerString, target.entityId.ToString() + target.battleId.ToString() + " " + ec.isobody.position.x + " " + ec.isobody.position.y);
			}

			m_targetStartingDirection = (target.isobody.position - ec.isobody.position).normalized;
			m_targetStartingLocation = Util.GetTargetLocation(target, m_targetStartingDirection);
			if (!m_playedTargetFoundAnimation)
			{
				// The marker effect plays only for the first target found after the troop is added
				// to the simulation.
				m_playedTargetFoundAnimation = true;
				ParticleEffectsMgr.instance.Play(TagEnum.troop_target, IsoTransform.iso2Screen(m_targetStartingLocation), (int)target.isobody.box.x, -1, target, 0);
			}

			if (!m_attackLimiterSet && m_currentTarget.Moves())
			{
				m_attackLimiterSet = true;
				ec.AttackLimiterStartAttack(m_currentTarget);
			}

			if (m_currentTarget.IsWall())
			{
				// Walls count their attackers. Rally and Rally-to-target decrement this count when
				// they leave a wall.
				m_currentTarget.wallAttackerCount += 1;
			}

			// The path is copied, so the post-processing by ref does not change the result's own
			// list.
			List<Vector3> shortPath = new List<Vector3>(path);

			//Post process way points to consider buildings preventing conversion
			Util.PostProcessWaypoints(troop.ec, target, ref shortPath);
			m_waypointer.SetAllWaypointsForPath(shortPath);
		}
		else
		{
			var displayWayPoints = Util.SmoothWaypoints(path, false);
			
            m_waypointer.SetAllWaypointsForPath(displayWayPoints);
		}
		if (ec.DoesSneakThroughGates())
		{
			ec.AddGatesForPath(result.gatesOnPath);
		}
	}

	public override void FixedUpdate()
	{
		// Interrupt time and knockback stop all updates, the cooldowns included. Cooldowns are
		// lowered only while they are non-negative, so they stop just below zero. For example,
		// 0.01 minus a 0.02 step gives -0.01, which the move check tests with < 0.
		if (ec.IsDead())
		{
			return;
		}

		if (m_interruptTime > 0)
		{
			m_interruptTime -= Time.fixedDeltaTime;
			return;
		}

		if (troop.IsBeingKnockedBack())
		{
			return;
		}

		if (attackCooldown >= 0)
		{
			attackCooldown -= Time.fixedDeltaTime;
		}

		if (mMultiAttackCooldown >= 0)
		{
			mMultiAttackCooldown -= Time.fixedDeltaTime;
		}

		UpdateSpeed();
		FixedUpdate_Default();
	}

	void StartMoveAnimation()
	{
		ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
	}

	void StartIdleAnimation()
	{
		ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
	}

	/// <summary>
	/// Clears the target, the path and the attack flags but keeps the rally state and rally target,
	/// so Rally and PathTo can start a search while rallying.
	/// </summary>
	void ResetForNewPathing()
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
		m_searchCooldown = 0;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_originalNonWallTarget = null;
		m_waypointer.ClearWaypoints();
	}

	/// <summary>
	/// Also ends any rally and rearms bursts: immediately when burstOnAttackCount is 0, otherwise
	/// after normal attacks are counted again. mNonBurstAttackCount and mAttackCount are left as
	/// they are.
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
		m_searchCooldown = 0;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
		troop.burstAttacksRemaining = 0;
		if (troop.burstOnAttackCount == 0)
		{
			troop.burstAttacksRemaining = troop.numberOfBurstAttacks;
		}
	}

	/// <summary>
	/// Does the same as ResetForNewTarget, and also zeroes mAttackCount and resets the APC helper.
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
		m_searchCooldown = 0;
		m_firstTarget = false;
		troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_isRallying = false;
		m_waypointer.ClearWaypoints();
		mAttackCount = 0;
		troop.burstAttacksRemaining = 0;
		if (troop.burstOnAttackCount == 0)
		{
			troop.burstAttacksRemaining = troop.numberOfBurstAttacks;
		}
		if (m_apcHelper != null)
		{
			m_apcHelper.Reset();
		}
	}

	public override EntityController GetCurrentTarget()
	{
		return m_currentTarget;
	}

	float GetAttackRadius()
	{
		return m_cachedAttackRadius;
	}

	/// <summary>
	/// Returns the cached speed while it is valid. Otherwise it multiplies the base speed by the
	/// soldier tech bonus (a stat of 20 gives ×1.2), quick march, suppression and one slowing trap
	/// (a slow of 30 gives ×0.7). The result is floored at 0.1 and cached for 2 seconds.
	/// </summary>
	float GetSpeed()
	{
		if (troop.cachedSpeedValid)
		{
			return troop.cachedSpeed;
		}

		float speed;

		speed = ec.isobody.speed;

		if (ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			speed *= (100 + ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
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
			IList<EntityController> slowers = Main.GetInstance().tagQuery.Get(TagEnum.trap_slow);
			// Only the first trap in range that is currently slowing applies, so trap slows never
			// stack.
			foreach (EntityController slower in slowers)
			{
				if (Util.AttackerRangeCheck2D(ec, slower, slower.GetRange()) && slower.ShouldSlow())
				{
					speed *= (100f - slower.GetSlow()) / 100f;
					break;
				}
			}
		}

		if (speed < 0.1f)
		{
			speed = 0.1f;
		}

		troop.cachedSpeed = speed;
		troop.cachedSpeedValid = true;
		m_cachedSpeedInvalidationCooldown = 2f;

		return troop.cachedSpeed;
	}

	public override bool HasRallyTarget()
	{
		return m_rallyTarget != null;
	}
}
