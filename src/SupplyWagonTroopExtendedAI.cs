/*
 * Drives a supply wagon troop that walks to wounded allies and triggers its attack helper on them
 * when in range. Each fixed step, FixedUpdate counts down the attack cooldown and the speed-cache
 * timer. It then rescans for a candidate while m_searchForWoundedTargets is set, and hands off to
 * FixedUpdate_Healer. That method either follows a rally path or requests a path to the candidate,
 * adopts the result as m_currentTarget, and walks the waypointer toward it. m_isSearching keeps
 * only one path request outstanding; SoftReset and Reset clear the shared target, path and flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SupplyWagonTroopExtendedAI : TroopAI {
	private bool m_isMoving;
	private bool m_isAttacking;
	private TroopAttackHelper attackHelper;
	private WaypointHelper m_waypointer;
	private SoldierTargetSelector m_targetSelector;
	private EntityController ec;
	private EntityController m_currentTarget;
	/// <summary>
	/// Seconds of fixed time a valid cached speed may live before UpdateSpeed invalidates it;
	/// GetSpeed sets it back to 2 on each recompute.
	/// </summary>
	private float m_cachedSpeedInvalidationCooldown = 2f;
	private FuzzedInt fuzzedAttackCooldown;
	/// <summary>
	/// Stored as a fuzzed value through aiCoefficients, so every read, += and -= round-trips
	/// through FuzzedInt.
	/// </summary>
	private float attackCooldown
	{
		get
		{
			return this.fuzzedAttackCooldown.GetFloat(ref this.aiCoefficients);
		}
		set
		{
			this.fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref this.aiCoefficients, value);
		}
	}
	private float m_interruptTime;
	private bool m_isRallying;
	private TroopHelper troop;
	private EntityController m_bestHealingCandidate;
	private Vector3 m_targetStartingLocation;
	private World m_world;
	private bool m_healed_target;
	private bool m_searchForWoundedTargets;
	private int mAttackCount;
	private int m_patternRand;
	
	public SupplyWagonTroopExtendedAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		this.troop = troop;
		this.ec = troop.ec;
		this.attackHelper = attackHelper;
		// Starting at zero lets the first heal fire as soon as a target is in range.
		this.fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref this.aiCoefficients, 0f);
		this.m_world = Main.GetInstance().GetWorld();
		this.InitPathingStuff();
	}
	
	public override bool IsRallying()
	{
		return this.m_isRallying;
	}
	
	public override void OnAddedToSimulation()
	{
		// Random offset into the multi-attack pattern table, fixed for the lifetime of this unit
		// in the simulation.
		this.m_patternRand = Util.RandomRangeForBattle(0, 1000);
		if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
		{
			if (this.ec.pm == Main.GetInstance().battleMgr.GetAttackerModel())
			{
				this.ShowBlessingBuffEffects();
			}
		}
		// Target searching is switched on only outside the peaceful home and visiting modes;
		// otherwise the unit stays idle until rallied.
		if (!Main.GetInstance().IsAtPeacefulHome() && !Main.GetInstance().IsVisiting())
		{
			this.StartSearchingForWoundedTargets();
		}
		this.m_healed_target = false;
	}
	
	private void StartSearchingForWoundedTargets()
	{
		this.m_searchForWoundedTargets = true;
	}
	
	/// <summary>
	/// Picks m_bestHealingCandidate, keeping the current target while it is alive and not yet
	/// marked healed. Otherwise it scores every candidate, favouring low health and short distance.
	/// </summary>
	private void _StartSearchingForWoundedTargets()
	{
		float num = 0.2f;
		if (this.ec.IsDead())
		{
			return;
		}
		// Units tagged defender look among defender_medic entities; all others look among healer
		// entities.
		TagEnum type = (!this.ec.GetTagComponent().HasTag(TagEnum.defender)) ? TagEnum.healer : TagEnum.defender_medic;
		List<EntityController> list = new List<EntityController>();
		list.AddRange(Main.GetInstance().tagQuery.Get(type));
		EntityController m_bestHealingCandidate = null;
		float num2 = 0f;
		if (this.m_currentTarget == null || this.m_currentTarget.IsDead() || this.m_healed_target)
		{
			foreach (EntityController current in list)
			{
				if (!current.IsDead() && !current.IsHealer())
				{
					if (!current.IsAirUnit())
					{
						if (!current.IsDecoy())
						{
							// Subtracting 0.01 keeps the missing fraction above zero even at full
							// health, so an eligible full-health unit still beats the starting
							// score of 0.
							float num3 = (current.GetHealth() - 0.01f) / current.GetMaxHealth();
							float num4 = 1f - num3;
							float num5 = Vector3.SqrMagnitude(current.isobody.position - this.ec.isobody.position);
							// Example: health 50 of 100 gives missing ≈ 0.5; at squared distance
							// 25 the score is 0.5 / (1 + 25 × 0.2) ≈ 0.083.
							float num6 = num4 / (1f + num5 * num);
							if (num6 > num2)
							{
								num2 = num6;
								m_bestHealingCandidate = current;
							}
						}
					}
				}
			}
		}
		else
		{
			if (this.m_currentTarget != null && !this.m_currentTarget.IsDead() && !this.m_healed_target)
			{
				m_bestHealingCandidate = this.m_currentTarget;
			}
		}
		// Stays null when the list has no eligible entity, which makes FixedUpdate_Healer return
		// early after rally handling.
		this.m_bestHealingCandidate = m_bestHealingCandidate;
	}
	
	public override void ShowBlessingBuffEffects()
	{
		Main.GetInstance().StartCoroutine(this._ShowBlessingBuffEffects());
	}
	
	public override void AttackType(TagEnum type)
	{
	}
	
	/// <summary>
	/// Shows one buff effect every 0.75 seconds. With coalitions only the two listed blessings are
	/// shown; otherwise every blessing except the air-unit hitpoints one is.
	/// </summary>
	private IEnumerator _ShowBlessingBuffEffects()
	{
		foreach (TagEnum activeBlessing in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs())
		{
			if (Main.GetInstance().ShouldApplyCoalitions())
			{
				if (activeBlessing == TagEnum.boost_coalition_supply_wagon_healing
				    || activeBlessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED)
				{
					Util.ShowBuffEffect(this.ec, activeBlessing);
					yield return new WaitForSeconds(0.75f);
				}
			}
			else
			{
				if (activeBlessing != TagEnum.boost_air_unit_hitpoints)
				{
					Util.ShowBuffEffect(this.ec, activeBlessing);
					yield return new WaitForSeconds(0.75f);
				}
			}
		}
		yield break;
	}
	
	public override void OnKnockbackWakeup()
	{
		if (this.m_isAttacking)
		{
			if (this.m_currentTarget != null && !this.m_currentTarget.IsDead() && !Util.AttackerRangeCheck(this.m_currentTarget, this.ec, this.troop.attackRadius))
			{
				this.ApproachTarget(this.m_currentTarget, delegate
				{
				});
			}
		}
		// Clearing m_isMoving makes the next healer step restart the walk animation if the unit
		// still needs to move.
		this.m_isMoving = false;
	}
	
	public override void Rally(Vector3 target)
	{
		this.m_wasRalliedInPlace = false;
		// SoftReset clears the search flag, so it is turned back on after the reset to resume
		// scanning once the rally ends.
		this.SoftReset();
		this.m_isRallying = true;
		this.m_searchForWoundedTargets = true;
		// PathTo clears m_currentTarget; the waypoints arrive later through the path callback.
		this.PathTo(target, null);
	}
	
	private bool m_wasRalliedInPlace;
	public override void Rally(EntityController target, Action OnComplete)
	{
		if (target.IsDead())
		{
			// For a dead target the unit rallies to where it fell and OnComplete runs at once.
			this.Rally(target.isobody.position);
			OnComplete();
			return;
		}
		this.Rally(this.ec.isobody.position);
		// Must follow the Rally call, which sets this flag to false; while true the rally branch
		// updates the waypointer without starting the walk animation.
		this.m_wasRalliedInPlace = true;
	}
	
	public override bool IsAttacking(TagEnum tag)
	{
		if (this.m_currentTarget != null)
		{
			if (this.m_currentTarget.HasTag(tag))
			{
				return true;
			}
		}
		return false;
	}
	
	public override void SetAttackTarget(EntityController target)
	{
	}
	
	private bool m_isSearching;
	private void InitPathingStuff()
	{
		this.m_waypointer = new WaypointHelper(this.ec);
		this.m_targetSelector = new SoldierTargetSelector(this.troop);
	}
	
	public override void PathTo(Vector3 location, Action OnComplete = null)
	{
		this.m_currentTarget = null;
		this.m_targetSelector.FindPath(location, delegate(TargetSelectorSearchResult result)
		{
			// The path is copied so post-processing by reference works on a fresh list rather than
			// on result.path.
			List<Vector3> list = new List<Vector3>(result.path);
			Util.PostProcessWaypoints(this.troop.ec, result.target, ref list);
			this.m_waypointer.SetAllWaypointsForPath(list);
		});
	}
	
	public override void ApproachTarget(EntityController go, Action OnComplete)
	{
		if (go == null || go.IsDead())
		{
			DBG.Log("Approaching dead or non existint target", DBG.LogSeverity.ERROR);
			return;
		}
	}
	
	private void UpdateSpeed()
	{
		// Counts down only while a cached speed is valid; when the timer passes zero the cache is
		// dropped and GetSpeed recomputes on its next call.
		if (this.troop.cachedSpeedValid && this.m_cachedSpeedInvalidationCooldown > 0f)
		{
			this.m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (this.m_cachedSpeedInvalidationCooldown <= 0f)
			{
				this.troop.cachedSpeedValid = false;
			}
		}
	}
	
	private void PostProcessWaypoints(EntityController target, ref List<Vector3> waypoints)
	{
		if (waypoints.Count == 0)
		{
			return;
		}
		Vector3 vector = Vector3.zero;
		// The random end spot is taken from the raw last waypoint, before noise and smoothing move
		// it.
		vector = Util.RandomSpotCloseToForBattle(waypoints[waypoints.Count - 1]);
		waypoints = Util.AddNoiseToPath(waypoints, true);
		waypoints = Util.SmoothWaypoints(waypoints, false);
		// Pins the path start to the unit's current position after smoothing.
		waypoints[0] = this.ec.isobody.position;
		if (this.troop.isMeleeUnit)
		{
			if (!target.IsWall())
			{
				waypoints[waypoints.Count - 1] = vector;
			}
		}
	}
	
	/// <summary>
	/// Rallying takes priority and returns early until the final waypoint is reached, then idles
	/// and resets the selector.
	/// </summary>
	private void FixedUpdate_Healer()
	{
		if (this.IsRallying())
		{
			if (this.m_waypointer.IsFinalDestinationReached())
			{
				this.m_isRallying = false;
				this.m_isMoving = false;
				this.StartIdleAnimation();
				this.m_targetSelector.Reset();
			}
			else
			{
				if (!this.m_isMoving)
				{
					if (!this.m_wasRalliedInPlace)
					{
						this.StartMoveAnimation();
						this.m_isMoving = true;
					}
				}
				this.m_waypointer.Update(this.ec, this.GetSpeed());
				return;
			}
		}
		if (this.m_bestHealingCandidate == null)
		{
			return;
		}
		bool inRangeOfTarget = false;
		if (this.m_currentTarget != null)
		{
			inRangeOfTarget = Util.RangeCheck(this.troop.attackRadius, this.ec.isobody.position, this.m_currentTarget);
			// If the target has moved more than 2 units since it was picked, everything is dropped
			// and a rescan is requested.
			if (Vector3.Distance(this.m_targetStartingLocation, this.m_currentTarget.isobody.position) > 2f)
			{
				this.SoftReset();
				this.m_searchForWoundedTargets = true;
				return;
			}
			if (this.m_currentTarget.IsDead())
			{
				this.m_currentTarget = null;
			}
		}
		// A heal needs an expired cooldown, a live target, and the range check made earlier in
		// this step.
		if (this.attackCooldown <= 0f && this.m_currentTarget != null && !this.m_currentTarget.IsDead() && inRangeOfTarget)
		{
			// Set even when the target is at full health, so the next scan is free to choose a
			// different candidate.
			this.m_healed_target = true;
			if (this.m_currentTarget.GetHealth() < this.m_currentTarget.GetMaxHealth())
			{
				Vector3 position = this.m_currentTarget.isobody.position;
				this.attackHelper.attackTarget = this.m_currentTarget;
				if (this.troop.castOnAttackCount > 0)
				{
					// Every castOnAttackCount-th attack also casts the troop spell: with a count
					// of 3 that is the 3rd, 6th and so on. The cast point is shifted by a pattern
					// offset chosen from (count + m_patternRand) modulo the table length.
					this.attackHelper.Attack(delegate
					{
						this.mAttackCount++;
						if (this.mAttackCount % this.troop.castOnAttackCount == 0)
						{
							if (this.troop.multiAttackRadius > 0f)
							{
								position += TroopAttackHelper.MULTI_PATTERN_OFFSET[(this.mAttackCount + this.m_patternRand) % TroopAttackHelper.MULTI_PATTERN_OFFSET.Length] * this.troop.multiAttackRadius;
							}
							SpellMgr.instance.CastUnitSpell(this.troop.castSpell, this.troop.spellLevel, position, this.ec);
						}
					});
				}
				else
				{
					this.attackHelper.Attack();
				}
				// Adds the attack interval, so the cooldown counts down from here before the next
				// heal.
				this.attackCooldown += this.troop.GetAttackSpeedWithBonuses();
			}
		}
		// m_bestHealingCandidate is usually non-null here, so a new path request is issued
		// whenever no request is in flight.
		if (this.m_currentTarget == null || this.m_bestHealingCandidate != null)
		{
			if (!this.m_isSearching)
			{
				if (this.m_bestHealingCandidate != null)
				{
					if (!this.m_bestHealingCandidate.IsDead())
					{
						this.m_isSearching = true;
						this.m_targetSelector.FindPathToTarget(this.m_bestHealingCandidate, delegate(TargetSelectorSearchResult searchResult)
						{
							this.m_isSearching = false;
							EntityController target = searchResult.target;
							if (target == null || target.IsDead() || target.IsWall())
							{
								this.SoftReset();
								this.m_searchForWoundedTargets = true;
								return;
							}
							// A new target replaces the current one only when there is none, or
							// when the current one was in range at the start of this step or the
							// path end was reached.
							if ((this.m_currentTarget != null && (inRangeOfTarget || this.m_waypointer.IsFinalDestinationReached())) || this.m_currentTarget == null)
							{
								if (target != this.m_currentTarget)
								{
									this.m_healed_target = false;
								}
								// Records where the target stood, for the 2-unit drift check
								// above.
								this.m_targetStartingLocation = target.isobody.position;
								this.m_currentTarget = target;
								// Logs the target ids and this unit's x and y under a per-unit key
								// for battle or replay logging.
								if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
								{
									ReplayTester replayTester = Main.GetInstance().replayTester;
									string functionName = "targets_" + this.ec.entityId + this.ec.battleId;
									string[] array = new string[6];
									array[0] = this.m_currentTarget.entityId.ToString();
									array[1] = this.m_currentTarget.battleId.ToString();
									array[2] = " ";
									int num = 3;
									Vector3 position = this.ec.isobody.position;
									array[num] = position.x.ToString();
									array[4] = " ";
									int num2 = 5;
									Vector3 position2 = this.ec.isobody.position;
									array[num2] = position2.y.ToString();
									replayTester.RecordReplayCall(functionName, string.Concat(array));
								}
								List<Vector3> list = new List<Vector3>(searchResult.path);
								Util.PostProcessWaypoints(this.ec, this.m_currentTarget, ref list);
								this.m_waypointer.SetAllWaypointsForPath(list);
							}
						});
					}
				}
			}
		}
		// Stops and idles once in range or at the path end; otherwise keeps walking the waypoints
		// at the current speed.
		if (inRangeOfTarget || this.m_waypointer.IsFinalDestinationReached())
		{
			if (this.m_isMoving)
			{
				this.StartIdleAnimation();
				this.m_isMoving = false;
			}
		}
		else
		{
			if (!this.m_isMoving)
			{
				this.StartMoveAnimation();
				this.m_isMoving = true;
			}
			this.m_waypointer.Update(this.ec, this.GetSpeed());
		}
	}
	
	/// <summary>
	/// Order matters: a dead unit, an interruption or a knockback skips the whole step, including
	/// cooldown countdown and searching.
	/// </summary>
	public override void FixedUpdate()
	{
		if (this.ec.IsDead())
		{
			return;
		}
		if (this.m_interruptTime > 0f)
		{
			this.m_interruptTime -= Time.fixedDeltaTime;
			return;
		}
		if (this.troop.IsBeingKnockedBack())
		{
			return;
		}
		// Decrements only while non-negative, so the cooldown settles just below zero until the
		// next heal adds to it.
		if (this.attackCooldown >= 0f)
		{
			this.attackCooldown -= Time.fixedDeltaTime;
		}
		this.UpdateSpeed();
		if (this.m_searchForWoundedTargets)
		{
			this._StartSearchingForWoundedTargets();
		}
		this.FixedUpdate_Healer();
	}
	
	private void StartMoveAnimation()
	{
		this.ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
	}
	
	private void StartIdleAnimation()
	{
		this.ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
	}
	
	/// <summary>
	/// Same as SoftReset but also zeroes the attack counter, which restarts the spell-cast rhythm.
	/// </summary>
	public override void Reset()
	{
		this.m_isSearching = false;
		this.m_isMoving = false;
		this.m_isAttacking = false;
		this.troop.cachedSpeedValid = false;
		this.attackCooldown = 0f;
		this.m_interruptTime = 0f;
		this.m_currentTarget = null;
		this.m_isRallying = false;
		this.m_waypointer.ClearWaypoints();
		this.m_targetSelector.Reset();
		this.m_bestHealingCandidate = null;
		this.m_searchForWoundedTargets = false;
		this.mAttackCount = 0;
	}
	
	public void SoftReset()
	{
		this.m_isSearching = false;
		this.m_isMoving = false;
		this.m_isAttacking = false;
		this.troop.cachedSpeedValid = false;
		this.attackCooldown = 0f;
		this.m_interruptTime = 0f;
		this.m_currentTarget = null;
		this.m_isRallying = false;
		this.m_waypointer.ClearWaypoints();
		this.m_targetSelector.Reset();
		this.m_bestHealingCandidate = null;
		this.m_searchForWoundedTargets = false;
	}
	
	public override void ShootAtTarget(EntityController target)
	{
	}
	
	/// <summary>
	/// Expansion cells win over walls and buildings; the blocked flag is set independently of cost.
	/// Example with a base cost of 10: a full building costs 200 and 230 diagonally, since the
	/// ×1.15 product is truncated to an int.
	/// </summary>
	public override int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		int codes = this.m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
		int num = GlobalVars.BASE_MOVE_COST;
		if (World.CheckCodeBit(codes, World.GridCode.Blocked))
		{
			gridParams.node.blocked = true;
		}
		if (World.CheckCodeBit(codes, World.GridCode.Expansion))
		{
			num *= 5;
		}
		else
		{
			if (World.CheckCodeBit(codes, World.GridCode.Wall))
			{
				num *= 100;
				gridParams.node.wall = true;
			}
			else
			{
				if (World.CheckCodeBit(codes, World.GridCode.Building))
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
			}
		}
		if (gridParams.isDiagonal)
		{
			num = (int)((float)num * 1.15f);
		}
		return num;
	}
	
	public override EntityController GetCurrentTarget()
	{
		return this.m_currentTarget;
	}
	
	private float GetSpeed()
	{
		// Returns the cached value while valid; otherwise it recomputes, floors the result at 0.1,
		// caches it and restarts the 2-second timer.
		if (this.troop.cachedSpeedValid)
		{
			return this.troop.cachedSpeed;
		}
		float num = this.ec.isobody.speed;
		if (this.ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			// Example: base 2 with a 10 speed bonus gives 2 × 110 / 100 = 2.2.
			num *= (100f + this.ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
		}
		if (this.ec.IsQuickMarch())
		{
			num *= this.ec.GetQuickMarchBonus();
		}
		if (this.ec.GetTagComponent().HasTag(TagEnum.player_troop))
		{
			IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.trap_slow);
			using (IEnumerator<EntityController> enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					EntityController current = enumerator.Current;
					// Only the first slowing trap in range applies; a 50 slow would halve 2.2 to
					// 1.1.
					if (Util.AttackerRangeCheck(this.ec, current, current.GetRange()) && current.ShouldSlow())
					{
						num *= (100f - current.GetSlow()) / 100f;
						break;
					}
				}
			}
		}
		if (num < 0.1f)
		{
			num = 0.1f;
		}
		this.troop.cachedSpeed = num;
		this.troop.cachedSpeedValid = true;
		this.m_cachedSpeedInvalidationCooldown = 2f;
		return this.troop.cachedSpeed;
	}
}
