/*
 * Runs a defending troop's AI once per fixed tick. It picks the nearest enemy player troop, or a
 * preferred kind when any exist, and has the target selector search for a path to it. Search
 * results come back through callbacks into OnTargetFound, which sets the target, the attack
 * delegate and the waypoints. FixedUpdate counts the cooldowns down and then calls
 * FixedUpdate_Default, which works through target checks, range checks, starting an attack,
 * multi-attack volleys and movement in that order. The state is shared between these steps through
 * flags such as m_isMoving, m_isAttacking and m_searchingForCurrentTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DefensiveSoldierTroopExtendedAI : TroopAI
{
	/// <summary>
	/// Builds the helpers from the entity's tags: an APC helper only with has_apc, and a
	/// dual-attack delegate only with dual_attack, so m_attackDual is otherwise null. It ends with
	/// Reset so the flags start cleared and the burst counter is primed.
	/// </summary>
	public DefensiveSoldierTroopExtendedAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		this.troop = troop;
		this.ec = troop.ec;
		this.attackHelper = attackHelper;
		this.fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref this.aiCoefficients, 0f);
		this.mIsMultiAttack = this.ec.HasTag(TagEnum.multi_attack);
		this.m_paratrooperHelper = troop.GetParatrooperHelper();
		if (this.ec.HasTag(TagEnum.has_apc))
		{
			this.m_apcHelper = new APCHelper(troop, this.ec);
		}
		this.m_attackNormal = new Action<Action>(attackHelper.Attack);
		if (this.ec.HasTag(TagEnum.dual_attack))
		{
			this.m_attackDual = new Action<Action>(attackHelper.Attack);
		}
		this.m_targetSelector = new DefensiveSoldierTargetSelector(Main.GetInstance().GetWorld(), this.troop);
		this.m_waypointer = new WaypointHelper(this.ec);
		this.Reset();
	}

	/// <summary>
	/// Every read and write goes through FuzzedInt with aiCoefficients, so a `+=` or `*=` reads the
	/// stored value, computes a new one and stores it again.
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

	public bool HasBurstAttack
	{
		get
		{
			return this.ec.HasTag(TagEnum.has_burst_attack);
		}
	}

	/// <summary>
	/// These troops skip the plain-cooldown early exit in FixedUpdate_Default, so bursts and
	/// volleys keep running between cooldowns.
	/// </summary>
	public bool HasSpecialAttacks
	{
		get
		{
			bool flag = true;
			return this.mIsMultiAttack || this.HasBurstAttack == flag;
		}
	}

	/// <summary>
	/// Returns a new AI for the same troop and attack helper, a commando AI when the troop is
	/// tagged uses_commando_AI. None of this instance's target or timer state carries over.
	/// </summary>
	public TroopAI GetConvertAI()
	{
		if (this.troop.ec.HasTag(TagEnum.uses_commando_AI))
		{
			return new CommandoTroopAI(this.troop, this.attackHelper);
		}
		return new SoldierTroopExtendedAI(this.troop, this.attackHelper);
	}

	public WaypointHelper GetWaypointer()
	{
		return this.m_waypointer;
	}

	/// <summary>
	/// Zeroes the timers so the first tick can search and attack at once. Paratroopers skip the
	/// idle animation. m_patternRand gives each troop its own starting point in the cast-on-attack
	/// offset pattern.
	/// </summary>
	public override void OnAddedToSimulation()
	{
		this.m_attackTargetSet = false;
		this.attackCooldown = 0f;
		this.m_cachedSpeedInvalidationCooldown = 0f;
		this.m_searchCooldown = 0f;
		this.m_usesCommandoAI = this.ec.HasTag(TagEnum.uses_commando_AI);
		this.m_attackSpeed = this.troop.GetAttackSpeedWithBonuses();
		if (this.m_paratrooperHelper == null)
		{
			this.StartIdleAnimation();
		}
		this.m_patternRand = Util.RandomRangeForBattle(0, 1000);
	}

	public override int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		return this.m_targetSelector.GetFloodSearchGridCost(gridParams);
	}

	public override void ShowBlessingBuffEffects()
	{
		Main.GetInstance().StartCoroutine(this._ShowBlessingBuffEffects());
	}

	/// <summary>
	/// Waits 0.75 s after each shown effect, so three shown blessings appear at 0, 0.75 and 1.5 s,
	/// and the coroutine ends at 2.25 s.
	/// </summary>
	private IEnumerator _ShowBlessingBuffEffects()
	{
		foreach (TagEnum blessing in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs())
		{
			if (blessing != TagEnum.boost_air_unit_hitpoints)
			{
				Util.ShowBuffEffect(this.ec, blessing);
				yield return new WaitForSeconds(0.75f);
			}
		}
		yield break;
	}

	public override bool IsRallying()
	{
		return this.m_isRallying;
	}

	/// <summary>
	/// Does nothing while the paratrooper is falling. A dead target turns into a rally to its
	/// position, and the caller's callback is invoked. While m_isRallying is set, SetAttackTarget
	/// and the automatic search in FixedUpdate_Default do nothing.
	/// </summary>
	public override void Rally(EntityController target, Action OnTargetFoundDead)
	{
		if (this.m_paratrooperHelper != null && this.m_paratrooperHelper.IsFalling())
		{
			return;
		}
		if (target.IsDead())
		{
			this.Rally(target.isobody.position);
			OnTargetFoundDead();
			return;
		}
		this.m_isRallying = true;
		this.m_rallyTarget = target;
		this.ResetForNewPathing();
		this.m_targetSelector.Search(target, delegate(TargetSelectorSearchResult result)
		{
			this.OnTargetFound(result);
		});
	}

	/// <summary>
	/// Returns the nearest candidate by squared distance, which keeps the same order as true
	/// distance without a square root. Dead units and the unit's current target are skipped, and
	/// the result is null when nothing qualifies.
	/// </summary>
	private EntityController PickTarget()
	{
		float num = 3.40282347E+38f;
		EntityController result = null;
		List<EntityController> list = new List<EntityController>();
		List<EntityController> list2 = new List<EntityController>();
		// Candidates are ground units, plus air-hover units when the troop can target them,
		// excluding falling paratroopers.
		if (this.ec.GetTroopHelper().canTargetAirHoverUnits)
		{
			foreach (EntityController entityController in Main.GetInstance().tagQuery.Get(TagEnum.player_troop))
			{
				if ((entityController.HasTag(TagEnum.ground_unit) || entityController.IsAirHoverUnit()) && !entityController.IsFallingParatrooper())
				{
					list.Add(entityController);
				}
			}
		}
		else
		{
			foreach (EntityController entityController2 in Main.GetInstance().tagQuery.Get(TagEnum.player_troop))
			{
				if (entityController2.HasTag(TagEnum.ground_unit) && !entityController2.IsFallingParatrooper())
				{
					list.Add(entityController2);
				}
			}
		}
		// Preferred targets are gathered without the ground or paratrooper filter.
		// air_and_hover_units matches both air and air-hover units.
		if (this.ec.GetTroopHelper().preferredTargetOnDefense != TagEnum.NULL)
		{
			if (this.ec.GetTroopHelper().preferredTargetOnDefense == TagEnum.air_and_hover_units)
			{
				foreach (EntityController entityController3 in Main.GetInstance().tagQuery.Get(TagEnum.player_troop))
				{
					if (entityController3.IsAirUnit() || entityController3.IsAirHoverUnit())
					{
						list2.Add(entityController3);
					}
				}
			}
			else
			{
				foreach (EntityController entityController4 in Main.GetInstance().tagQuery.Get(TagEnum.player_troop))
				{
					if (entityController4.HasTag(this.ec.GetTroopHelper().preferredTargetOnDefense))
					{
						list2.Add(entityController4);
					}
				}
			}
		}
		// If any preferred target exists, the preferred list replaces the normal candidates
		// instead of being merged with them.
		List<EntityController> list3 = list;
		if (list2.Count > 0)
		{
			list3 = list2;
		}
		foreach (EntityController entityController5 in list3)
		{
			if (!entityController5.IsDead() && entityController5 != this.ec.GetCurrentTarget())
			{
				float num2 = Vector3.SqrMagnitude(entityController5.isobody.position - this.ec.isobody.position);
				if (num2 < num)
				{
					num = num2;
					result = entityController5;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Does nothing for a null or dead target, while rallying, or once a target is set, until a
	/// reset clears m_attackTargetSet. The callback accepts whatever target the selector returns,
	/// even a different one. A null result leaves the state as it was, apart from clearing the
	/// search flag.
	/// </summary>
	public override void SetAttackTarget(EntityController target)
	{
		if (target == null || target.IsDead() || this.m_isRallying || this.m_attackTargetSet)
		{
			return;
		}
		if (this.m_paratrooperHelper != null && this.m_paratrooperHelper.IsFalling())
		{
			return;
		}
		if (this.ec.IsDead())
		{
			Debug.LogError("I'm dead: " + this.ec.GetHashCode());
		}
		this.ResetForNewTarget();
		this.m_attackTargetSet = true;
		this.m_searchingForCurrentTarget = true;
		this.m_targetSelector.Search(target, delegate(TargetSelectorSearchResult result)
		{
			if (result.target != null)
			{
				if (result.target != target)
				{
					Debug.Log("not attacking proper target ec: " + this.ec.debugC + " fc: " + Main.GetInstance().GetFixedUpdateCount());
				}
				this.OnTargetFound(result);
			}
			this.m_searchingForCurrentTarget = false;
		});
	}

	/// <summary>
	/// After a knockback, a live target that is now out of range is passed back through
	/// SetAttackTarget. Clearing m_isMoving lets the next movement tick start the walk animation
	/// again.
	/// </summary>
	public override void OnKnockbackWakeup()
	{
		if (this.m_isAttacking && this.m_currentTarget != null && !this.m_currentTarget.IsDead() && !Util.AttackerRangeCheck2D(this.m_currentTarget, this.ec, this.troop.attackRadius))
		{
			this.SetAttackTarget(this.m_currentTarget);
		}
		this.m_isMoving = false;
	}

	public override bool IsAttacking(TagEnum tag)
	{
		return this.m_currentTarget != null && this.m_currentTarget.HasTag(tag);
	}

	/// <summary>
	/// Fires one attack outside the normal flow. It pauses the AI for 1 s, because FixedUpdate
	/// returns early while m_interruptTime is positive, and it adds the attack time to the cooldown
	/// instead of replacing it.
	/// </summary>
	public override void ShootAtTarget(EntityController target)
	{
		this.m_interruptTime = 1f;
		this.attackHelper.attackTarget = target;
		this.m_attack(delegate
		{
		});
		if (this.m_usesCommandoAI)
		{
			this.attackCooldown += this.troop.GetCommandoAttackSpeed(target);
			return;
		}
		this.attackCooldown += this.troop.GetAttackSpeedWithBonuses();
	}

	/// <summary>
	/// Once GetSpeed caches a speed, the cache lasts 2 s of fixed time before the next GetSpeed
	/// recomputes it. With a fixedDeltaTime of 0.02 s that is 100 ticks.
	/// </summary>
	private void UpdateSpeed()
	{
		if (this.troop.cachedSpeedValid && this.m_cachedSpeedInvalidationCooldown > 0f)
		{
			this.m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (this.m_cachedSpeedInvalidationCooldown <= 0f)
			{
				this.troop.cachedSpeedValid = false;
			}
		}
	}

	private void FixedUpdate_Default()
	{
		if (this.m_paratrooperHelper != null)
		{
			this.m_paratrooperHelper.FixedUpdate();
			if (this.m_paratrooperHelper.IsFalling())
			{
				return;
			}
		}
		if (this.m_apcHelper != null)
		{
			this.m_apcHelper.FixedUpdate();
		}
		// Plain troops skip everything while cooling down, including movement, unless they are
		// rallying.
		if (!this.m_isRallying && !this.HasSpecialAttacks && this.attackCooldown > 0f)
		{
			return;
		}
		// The search cooldown only counts down on ticks that get past the early exit.
		this.m_searchCooldown -= Time.fixedDeltaTime;
		if (!this.HasSpecialAttacks || !this.m_isAttacking)
		{
			if (this.m_currentTarget == null)
			{
				// m_searchingForCurrentTarget blocks overlapping searches. A failed pick or a null
				// result waits 2 s before the next search.
				if (!this.m_searchingForCurrentTarget && this.m_searchCooldown <= 0f && !this.m_isRallying)
				{
					this.m_searchingForCurrentTarget = true;
					EntityController entityController = this.PickTarget();
					if (entityController == null)
					{
						this.m_searchCooldown = 2f;
						this.m_searchingForCurrentTarget = false;
					}
					else
					{
						this.m_targetSelector.Search(entityController, delegate(TargetSelectorSearchResult result)
						{
							if (result.target == null)
							{
								this.m_searchCooldown = 2f;
							}
							else
							{
								this.OnTargetFound(result);
							}
							this.m_searchingForCurrentTarget = false;
						});
					}
				}
			}
			else if (this.m_currentTarget.IsDead())
			{
				// While rallying, a dead target only causes a reset if it is the rally target.
				// Either way the tick ends here.
				if (this.m_isRallying)
				{
					if (this.m_rallyTarget == this.m_currentTarget)
					{
						this.ResetForNewTarget();
					}
				}
				else
				{
					this.ResetForNewTarget();
				}
				return;
			}
			else
			{
				// Searches again when the target has moved at least 2 units from where it was
				// found and the bearing to it has turned by more than about 18 degrees (dot below
				// 0.95). A target that moves 3 units straight away keeps a dot near 1 and does not
				// trigger a new search.
				Vector3 normalized = (this.m_currentTarget.isobody.position - this.ec.isobody.position).normalized;
				float num = Vector3.Dot(normalized, this.m_targetStartingDirection);
				float num2 = Vector3.Distance(this.m_currentTarget.isobody.position, this.m_targetStartingLocation);
				if (num2 >= 2f && num < 0.95f)
				{
					this.m_targetSelector.Reset();
					this.m_waypointer.ClearWaypoints();
					this.m_searchingForCurrentTarget = true;
					this.m_targetSelector.Search(this.m_currentTarget, delegate(TargetSelectorSearchResult result)
					{
						// The callback checks m_currentTarget, not result.target. When that is
						// null, the search flag clears only after 2 deterministic seconds.
						if (this.m_currentTarget == null)
						{
							Main.GetInstance().battleMgr.WaitSecondsDeterministic(2f, delegate
							{
								if (this.m_searchingForCurrentTarget)
								{
									this.m_searchingForCurrentTarget = false;
								}
							});
						}
						else
						{
							this.m_searchingForCurrentTarget = false;
							this.OnTargetFound(result);
						}
					});
				}
			}
		}
		// flag means the troop may stop: the path is done, or the target is in range and the troop
		// is ranged, the target is a heli, or there is line of sight. flag3 means the target is in
		// range, and flag2 means an attack starts this tick.
		bool flag = this.m_waypointer.IsFinalDestinationReached();
		bool flag2 = false;
		bool flag3 = false;
		if (this.m_currentTarget != null && Util.AttackerRangeCheck2D(this.m_currentTarget, this.ec, this.troop.attackRadius))
		{
			flag3 = true;
			if (this.troop.IsRangedUnit() || this.m_currentTarget.HasTag(TagEnum.heli))
			{
				flag = true;
			}
			else if (Util.HasLineOfSight(this.ec.isobody.position, this.m_currentTarget.isobody.position))
			{
				flag = true;
			}
		}
		if (this.attackCooldown <= 0f && !this.m_isAttacking && this.m_currentTarget != null && !this.m_currentTarget.IsDead())
		{
			// A troop that has stopped but is out of range drops its target so it can search
			// again. A troop still moving may attack when in range if it is ranged or has line of
			// sight.
			if (flag && !this.m_isMoving)
			{
				if (flag3)
				{
					flag2 = true;
				}
				else
				{
					this.ResetForNewTarget();
					return;
				}
			}
			else if (flag3)
			{
				if (this.troop.IsRangedUnit())
				{
					flag2 = true;
				}
				else if (Util.HasLineOfSight(this.ec.isobody.position, this.m_currentTarget.isobody.position))
				{
					flag2 = true;
				}
			}
		}
		// m_isAttacking blocks another start until OnFinishedAttack or a burst branch clears it.
		if (flag2)
		{
			this.m_isAttacking = true;
			Vector3 targetPosition = this.m_currentTarget.isobody.position;
			float baseCooldown = this.m_attackSpeed;
			this.attackHelper.attackTarget = this.m_currentTarget;
			this.attackCooldown = this.troop.GetAttackSpeedWithBonuses();
			// Only plain troops cast on attack. The target position is captured now, so the spell
			// lands where the target stood when the attack began.
			if (this.troop.castOnAttackCount > 0 && !this.HasSpecialAttacks)
			{
				if (this.CheckForCastOnAttack())
				{
					this.troop.useCastOnAttackVariants = true;
				}
				this.m_attack(delegate
				{
					this.DoCastOnAttack(targetPosition);
				});
			}
			else if (!this.HasSpecialAttacks)
			{
				this.m_attack(new Action(this.OnFinishedAttack));
			}
			else if (this.HasBurstAttack)
			{
				// Burst shots clear m_isAttacking right away so the next shot can start when the
				// cooldown allows. Shots use burstAttackCooldown until the last one. For example,
				// with burstOnAttackCount 3 and numberOfBurstAttacks 2, three normal shots refill
				// the burst, then two quick shots fire.
				if (this.troop.burstAttacksRemaining > 0)
				{
					this.m_attack(new Action(this.OnFinishedAttack));
					this.troop.burstAttacksRemaining--;
					this.m_isAttacking = false;
					if (this.troop.burstAttacksRemaining > 0)
					{
						baseCooldown = this.troop.burstAttackCooldown;
					}
					else
					{
						this.mNonBurstAttackCount = 0;
					}
				}
				else if (this.troop.burstOnAttackCount == 0)
				{
					this.troop.burstAttacksRemaining = this.troop.numberOfBurstAttacks;
					this.mNonBurstAttackCount = 0;
					this.OnFinishedAttack();
					this.attackCooldown = 0f;
				}
				else
				{
					this.m_attack(new Action(this.OnFinishedAttack));
					this.mNonBurstAttackCount++;
					this.m_isAttacking = false;
					if (this.mNonBurstAttackCount >= this.troop.burstOnAttackCount)
					{
						this.troop.burstAttacksRemaining = this.troop.numberOfBurstAttacks;
						this.mNonBurstAttackCount = 0;
					}
				}
			}
			else if (this.mIsMultiAttack)
			{
				this.mMultiAttackCount = 0;
				this.mVolleyTarget = targetPosition;
			}
			// This overwrites every cooldown set above with m_attackSpeed, or the burst cooldown
			// mid-burst, scaled by the active effects. A ConvertReduction of 0.2 turns 1.0 s
			// into 1.2 s.
			this.attackCooldown = baseCooldown;
			if (this.ec.IsBerserk())
			{
				this.attackCooldown *= this.ec.BerserkAttackSpeedBonus();
			}
			if (this.ec.IsEnraged())
			{
				this.attackCooldown *= this.ec.EnragedAttackSpeedBonus();
			}
			if (this.ec.IsAlerted())
			{
				this.attackCooldown *= this.ec.AlertedAttackSpeedBonus();
			}
			if (this.ec.ConvertReduction() > 0f)
			{
				this.attackCooldown *= 1f + this.ec.ConvertReduction();
			}
		}
		// Sends one MultiAttack per multiAttackDelay, scaled by berserk, enraged and convert, at
		// the stored point. The volley finishes once the count reaches
		// GetMultiAttackCountWithBonuses.
		if (this.mIsMultiAttack && this.m_isAttacking)
		{
			if (this.mMultiAttackCount >= this.troop.GetMultiAttackCountWithBonuses())
			{
				this.OnFinishedAttack();
			}
			else if (this.mMultiAttackCooldown <= 0f)
			{
				this.attackHelper.MultiAttack(this.mMultiAttackCount, this.mVolleyTarget);
				this.mMultiAttackCount++;
				this.mMultiAttackCooldown = this.troop.multiAttackDelay;
				if (this.ec.IsBerserk())
				{
					this.mMultiAttackCooldown *= this.ec.BerserkAttackSpeedBonus();
				}
				if (this.ec.IsEnraged())
				{
					this.mMultiAttackCooldown *= this.ec.EnragedAttackSpeedBonus();
				}
				if (this.ec.ConvertReduction() > 0f)
				{
					this.mMultiAttackCooldown *= 1f + this.ec.ConvertReduction();
				}
			}
		}
		bool flag4 = false;
		// The troop moves when rallying, or when the cooldown is strictly below zero and no attack
		// is starting or running, unless flag says it may stop.
		if (this.m_isRallying || (this.attackCooldown < 0f && !flag2 && !this.m_isAttacking))
		{
			if (flag)
			{
				flag4 = false;
			}
			else if (this.m_currentTarget != null || this.m_isRallying)
			{
				flag4 = true;
			}
			else if (this.m_isRallying && !flag)
			{
				flag4 = true;
			}
			else
			{
				flag4 = false;
			}
		}
		// The walk animation starts only on the change into moving, while the waypointer advances
		// every tick. The idle animation is set once on stopping, unless an attack is running.
		if (flag4)
		{
			if (!this.m_isMoving)
			{
				this.StartMoveAnimation();
				this.m_isMoving = true;
			}
			this.m_waypointer.Update(this.ec, this.GetSpeed());
		}
		else if (this.m_isMoving && !this.m_isAttacking)
		{
			this.StartIdleAnimation();
			this.m_isMoving = false;
		}
		// A rally to a bare position ends when its destination is reached, which returns the troop
		// to normal searching.
		if (this.m_isRallying && this.m_waypointer.IsRunning() && this.m_waypointer.IsFinalDestinationReached() && this.m_currentTarget == null)
		{
			this.ResetForNewTarget();
		}
	}

	/// <summary>
	/// Returns true on every castOnAttackCount-th attack. With a count of 3, that is mAttackCount
	/// 2, 5 and 8, the 3rd, 6th and 9th attacks.
	/// </summary>
	private bool CheckForCastOnAttack()
	{
		return (this.mAttackCount + 1) % this.troop.castOnAttackCount == 0;
	}

	/// <summary>
	/// Runs as the attack's completion callback. mAttackCount is increased only after the check, so
	/// this check sees the same count as the one made when the attack started.
	/// </summary>
	private void DoCastOnAttack(Vector3 position)
	{
		if (this.CheckForCastOnAttack())
		{
			if (this.troop.multiAttackRadius > 0f)
			{
				// The index cycles through the offset table from a per-troop random start,
				// spreading successive casts around the target.
				int num = (this.mAttackCount + this.m_patternRand) % TroopAttackHelper.MULTI_PATTERN_OFFSET.Length;
				position += TroopAttackHelper.MULTI_PATTERN_OFFSET[num] * this.troop.multiAttackRadius;
			}
			SpellConfig spellConfig = SpellConfig.Get(this.troop.castSpell);
			// Self-cast spells are centred on the troop instead of the target position.
			if (spellConfig != null && spellConfig.selfCast)
			{
				SpellMgr.instance.CastUnitSpell(this.troop.castSpell, this.troop.spellLevel, this.ec.isobody.position, this.ec, this.ec, true, false);
			}
			else
			{
				SpellMgr.instance.CastUnitSpell(this.troop.castSpell, this.troop.spellLevel, position, this.ec);
			}
		}
		this.OnFinishedAttack();
		this.mAttackCount++;
	}

	/// <summary>
	/// A moving target that has left the padded attack range is dropped so the troop searches
	/// again, except while rallying.
	/// </summary>
	private void OnFinishedAttack()
	{
		this.m_isAttacking = false;
		this.troop.useCastOnAttackVariants = false;
		if (this.m_currentTarget != null && !this.m_currentTarget.IsDead() && this.m_currentTarget.Moves() && !this.m_isRallying && !Util.AttackerRangeCheck2D(this.m_currentTarget, this.ec, this.troop.attackRadius * GlobalVars.ATTACK_RANGE_PADDING))
		{
			this.ResetForNewTarget();
		}
	}

	/// <summary>
	/// A null or dead result drops the target unless the troop is rallying. A null target while
	/// rallying means a path to a position, which is smoothed and followed.
	/// </summary>
	private void OnTargetFound(TargetSelectorSearchResult result)
	{
		if (!this.m_isRallying && (result.target == null || result.target.IsDead()))
		{
			this.ResetForNewTarget();
			return;
		}
		EntityController target = result.target;
		if (target != null)
		{
			this.m_currentTarget = result.target;
			// The dual or normal attack is chosen once per found target and is what later attack
			// starts call.
			this.troop.CheckSetShouldUseDualAttack(this.m_currentTarget);
			if (this.troop.ShouldUseDualAttack())
			{
				this.m_attack = this.m_attackDual;
			}
			else
			{
				this.m_attack = this.m_attackNormal;
			}
			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
			{
				Main.GetInstance().replayTester.RecordReplayCall("targets_" + this.ec.entityId + this.ec.battleId, string.Concat(new string[]
				{
					target.entityId.ToString(),
					target.battleId.ToString(),
					" ",
					this.ec.isobody.position.x.ToString(),
					" ",
					this.ec.isobody.position.y.ToString()
				}));
			}
			// The starting location and direction recorded here are what FixedUpdate_Default
			// compares against to decide when to search again.
			this.m_targetSelector.Reset();
			this.ec.AddGatesForPath(result.gatesOnPath);
			this.m_targetStartingDirection = (result.target.isobody.position - this.ec.isobody.position).normalized;
			this.m_targetStartingLocation = result.target.isobody.position;
			this.m_attackSpeed = this.troop.GetAttackSpeedWithBonuses();
			if (this.m_usesCommandoAI)
			{
				this.m_attackSpeed = this.troop.GetCommandoAttackSpeed(this.m_currentTarget);
			}
			List<Vector3> list = new List<Vector3>(result.path);
			Util.PostProcessWaypoints(this.troop.ec, result.target, ref list);
			this.m_waypointer.SetAllWaypointsForPath(list);
		}
		else
		{
			List<Vector3> waypoints = Util.SmoothWaypoints(result.path, false);
			this.m_waypointer.SetAllWaypointsForPath(waypoints);
		}
	}

	/// <summary>
	/// Order matters: a dead unit does nothing, and an interrupt or knockback pauses everything,
	/// including the cooldowns. Cooldowns count down only while non-negative, so they stop just
	/// below zero; 0.05 with a 0.02 step goes 0.03, 0.01, -0.01.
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
		if (this.attackCooldown >= 0f)
		{
			this.attackCooldown -= Time.fixedDeltaTime;
		}
		if (this.mMultiAttackCooldown >= 0f)
		{
			this.mMultiAttackCooldown -= Time.fixedDeltaTime;
		}
		this.UpdateSpeed();
		this.FixedUpdate_Default();
	}

	private void StartMoveAnimation()
	{
		this.ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
	}

	/// <summary>
	/// The check matters because the constructor's Reset can run before the entity is in the
	/// simulation.
	/// </summary>
	private void StartIdleAnimation()
	{
		if (this.ec.InSimulation)
		{
			this.ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
		}
	}

	private bool HasValidTarget()
	{
		return this.m_currentTarget != null && !this.m_currentTarget.IsDead();
	}

	/// <summary>
	/// A full reset. Unlike ResetForNewTarget, it also clears mAttackCount and the APC helper.
	/// </summary>
	public override void Reset()
	{
		if (this.m_isMoving)
		{
			this.StartIdleAnimation();
		}
		if (!this.m_isMoving && !this.m_isAttacking && !this.HasValidTarget())
		{
			this.StartIdleAnimation();
		}
		// Releases one count on a wall target so the wall's attacker count stays balanced.
		if (this.m_currentTarget != null && this.m_currentTarget.IsWall())
		{
			EntityController currentTarget = this.m_currentTarget;
			int wallAttackerCount = currentTarget.wallAttackerCount;
			currentTarget.wallAttackerCount = wallAttackerCount - 1;
		}
		this.m_attackTargetSet = false;
		this.m_searchCooldown = 0f;
		this.m_searchingForCurrentTarget = false;
		this.m_targetSelector.Reset();
		this.m_rallyTarget = null;
		this.m_isRallying = false;
		this.m_isMoving = false;
		this.m_isAttacking = false;
		this.troop.cachedSpeedValid = false;
		this.m_interruptTime = 0f;
		this.m_currentTarget = null;
		this.m_attackSpeed = 0f;
		this.mAttackCount = 0;
		this.troop.burstAttacksRemaining = 0;
		// Troops that always burst start with a full burst. Other troops start empty until they
		// earn one.
		if (this.troop.burstOnAttackCount == 0)
		{
			this.troop.burstAttacksRemaining = this.troop.numberOfBurstAttacks;
		}
		if (this.m_apcHelper != null)
		{
			this.m_apcHelper.Reset();
		}
		this.m_waypointer.ClearWaypoints();
	}

	/// <summary>
	/// Leaves mAttackCount alone, so the cast-on-attack cycle carries on across targets.
	/// </summary>
	public void ResetForNewTarget()
	{
		if (this.m_isMoving)
		{
			this.StartIdleAnimation();
		}
		if (!this.m_isMoving && !this.m_isAttacking && !this.HasValidTarget())
		{
			this.StartIdleAnimation();
		}
		if (this.m_currentTarget != null && this.m_currentTarget.IsWall())
		{
			EntityController currentTarget = this.m_currentTarget;
			int wallAttackerCount = currentTarget.wallAttackerCount;
			currentTarget.wallAttackerCount = wallAttackerCount - 1;
		}
		this.m_attackTargetSet = false;
		this.m_searchCooldown = 0f;
		this.m_searchingForCurrentTarget = false;
		this.m_targetSelector.Reset();
		this.m_rallyTarget = null;
		this.m_isRallying = false;
		this.m_isMoving = false;
		this.m_isAttacking = false;
		this.troop.cachedSpeedValid = false;
		this.m_interruptTime = 0f;
		this.m_currentTarget = null;
		this.m_attackSpeed = 0f;
		this.m_waypointer.ClearWaypoints();
		this.troop.burstAttacksRemaining = 0;
		if (this.troop.burstOnAttackCount == 0)
		{
			this.troop.burstAttacksRemaining = this.troop.numberOfBurstAttacks;
		}
	}

	/// <summary>
	/// A lighter reset for Rally. It keeps m_isRallying, m_attackTargetSet, the rally target, the
	/// burst state and the wall count.
	/// </summary>
	private void ResetForNewPathing()
	{
		this.m_targetSelector.Reset();
		if (this.m_isMoving)
		{
			this.StartIdleAnimation();
		}
		this.m_isMoving = false;
		this.m_isAttacking = false;
		this.m_searchCooldown = 0f;
		this.troop.cachedSpeedValid = false;
		this.m_interruptTime = 0f;
		this.m_currentTarget = null;
		this.m_waypointer.ClearWaypoints();
	}

	public override void OnMinionDeath(EntityController ec)
	{
		if (this.m_apcHelper != null)
		{
			this.m_apcHelper.OnMinionDeath(ec);
		}
	}

	public override EntityController GetCurrentTarget()
	{
		return this.m_currentTarget;
	}

	/// <summary>
	/// Returns the cached speed while it is valid. Otherwise it multiplies the base speed by the
	/// soldier tech percent (a 20 bonus gives ×1.2), a positive general multiplier, quick march,
	/// suppression and alert, floors it at 0.1, caches it and arms the 2 s expiry.
	/// </summary>
	private float GetSpeed()
	{
		if (this.troop.cachedSpeedValid)
		{
			return this.troop.cachedSpeed;
		}
		float num = this.ec.isobody.speed;
		if (this.ec.GetTagComponent().HasTag(TagEnum.soldier))
		{
			num *= (100f + this.ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_SPEED_BONUS)) / 100f;
		}
		if (this.ec.IsGeneral())
		{
			float defenseMoveSpeedMultiplier = TroopConfig.GetDefenseMoveSpeedMultiplier(this.ec.entityId, this.ec.GetNation(), this.ec.GetLevel());
			if (defenseMoveSpeedMultiplier > 0f)
			{
				num *= defenseMoveSpeedMultiplier;
			}
		}
		if (this.ec.IsQuickMarch())
		{
			num *= this.ec.GetQuickMarchBonus();
		}
		if (this.ec.IsSuppressed())
		{
			num *= this.ec.GetSuppressionSpeed();
		}
		if (this.ec.IsAlerted())
		{
			num *= this.ec.AlertedMovementSpeedBonus();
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

	private bool m_isMoving;

	private bool m_isAttacking;

	/// <summary>
	/// Null until OnTargetFound picks the normal or dual delegate.
	/// </summary>
	private Action<Action> m_attack;

	private Action<Action> m_attackNormal;

	private Action<Action> m_attackDual;

	private TroopAttackHelper attackHelper;

	private WaypointHelper m_waypointer;

	private EntityController ec;

	private EntityController m_currentTarget;

	private TroopHelper troop;

	private ParatrooperTroopUnitHelper m_paratrooperHelper;

	private FuzzedInt fuzzedAttackCooldown;

	/// <summary>
	/// While positive, FixedUpdate does nothing but count this down.
	/// </summary>
	private float m_interruptTime;

	private const float SEARCH_AGAIN_COOLDOWN = 2f;

	private float m_cachedSpeedInvalidationCooldown = 2f;

	/// <summary>
	/// Together with m_targetStartingDirection, this is taken when a target is found and used to
	/// detect that the target has moved.
	/// </summary>
	private Vector3 m_targetStartingLocation;

	private Vector3 m_targetStartingDirection;

	private DefensiveSoldierTargetSelector m_targetSelector;

	private bool m_searchingForCurrentTarget;

	/// <summary>
	/// Makes repeat SetAttackTarget calls do nothing until a reset.
	/// </summary>
	private bool m_attackTargetSet;

	private bool m_usesCommandoAI;

	/// <summary>
	/// Copied into the base cooldown each time an attack starts. It is per target for commando AI.
	/// </summary>
	private float m_attackSpeed;

	private bool m_isRallying;

	private EntityController m_rallyTarget;

	private APCHelper m_apcHelper;

	private bool mIsMultiAttack;

	private int mMultiAttackCount;

	private float mMultiAttackCooldown;

	/// <summary>
	/// The volley aim point, fixed when the volley starts.
	/// </summary>
	private Vector3 mVolleyTarget;

	private int mAttackCount;

	private int m_patternRand;

	/// <summary>
	/// Counts normal shots toward the next burst when burstOnAttackCount is above zero.
	/// </summary>
	private int mNonBurstAttackCount;

	private float m_searchCooldown;
}
