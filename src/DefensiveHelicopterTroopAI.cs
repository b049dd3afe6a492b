/*
 * Drives a defensive helicopter troop on each fixed tick. It waits out any interrupt time and
 * counts down the attack cooldown, then searches for a target with an asynchronous defensive
 * search, flies toward it through the waypoint helper, or fires through the attack helper. Targets
 * arrive from the search callback, SetAttackTarget or the target form of Rally, and each of these
 * goes through OnTargetFound, which asks for a spread position and lays waypoints to it.
 * StateReset clears the flags, cooldowns, selector and waypointer that these methods share, and
 * the troop's cached speed is recomputed after a reset or two seconds after it was last computed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DefensiveHelicopterTroopAI : TroopAI
{
	private EntityController m_ec;

	private TroopHelper m_troop;

	private bool m_isMoving;

	private bool m_isAttacking;

	private bool m_isRallying;

	private EntityController m_rallyTarget;

	private Vector3 m_rallyLocation;

	private TroopAttackHelper m_attackHelper;

	private WaypointHelper m_waypointer;

	private AirTroopTargetSelector m_targetSelector;

	private bool m_attackTargetSet;

	private EntityController m_currentTarget;

	private FuzzedInt fuzzedAttackCooldown;

	private float m_interruptTime;

	private float m_searchCooldown;

	private const float SEARCH_AGAIN_COOLDOWN = 2f;

	private bool m_searchingForCurrentTarget;

	private APCHelper m_apcHelper;

	private float m_cachedSpeedInvalidationCooldown = 2f;

	/// <summary>
	/// The cooldown is held as a FuzzedInt keyed with aiCoefficients, so every read goes through
	/// GetFloat and every write builds a new value with CreateFloat.
	/// </summary>
	private float m_attackCooldown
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

	/// <summary>
	/// The APC helper is created only for entities tagged has_apc, so every other member checks it
	/// for null; the closing Reset leaves a new instance in the same state as StateReset.
	/// </summary>
	public DefensiveHelicopterTroopAI(TroopHelper troop, TroopAttackHelper attackHelper)
	{
		m_troop = troop;
		m_ec = troop.ec;
		m_attackHelper = attackHelper;
		fuzzedAttackCooldown = FuzzedInt.CreateFloat(ref aiCoefficients, 0f);
		m_targetSelector = new AirTroopTargetSelector(m_troop);
		m_waypointer = new WaypointHelper(m_ec);
		m_waypointer.usesHeliAi = true;
		if (m_ec.HasTag(TagEnum.has_apc))
		{
			m_apcHelper = new APCHelper(troop, m_ec);
		}
		Reset();
	}

	public TroopAI GetConvertAI()
	{
		return new HeliTroopAI(m_troop, m_attackHelper);
	}

	public WaypointHelper GetWaypointer()
	{
		return m_waypointer;
	}

	/// <summary>
	/// Lowers the entity by the troop's minimum height along z and points it along the negated
	/// position, toward the origin. At peaceful home or while visiting, the transport visuals are
	/// hidden; otherwise the range graphic shows only if the pop cap qualifies or a persistent
	/// attack radius is set.
	/// </summary>
	public override void OnAddedToSimulation()
	{
		m_attackTargetSet = false;
		m_attackCooldown = 0f;
		m_cachedSpeedInvalidationCooldown = 0f;
		m_searchCooldown = 0f;
		m_waypointer.Reset();
		m_waypointer.ResetHeliState();
		m_waypointer.InitHeliParams(m_troop.turningSpeed, m_troop.attackRadius);
		m_ec.ForcePosition(m_ec.isobody.position - new Vector3(0f, 0f, m_troop.GetMinHeight()));
		m_ec.ForceDirection(-m_ec.isobody.position);
		m_ec.ChangeDisplayState(TagEnum.walk);
		if (Main.GetInstance().IsAtPeacefulHome() || Main.GetInstance().IsVisiting())
		{
			DisableTransportingVisuals();
		}
		else
		{
			int minValidSupplyHelicopterDeployTroopValueOnTray = Util.GetMinValidSupplyHelicopterDeployTroopValueOnTray();
			m_troop.m_remainingPopCap = m_troop.numUnitsDeployedPerUse;
			// The cap qualifies when it is positive, the tray minimum is nonzero and the cap is at
			// least that minimum: a cap of 5 with a minimum of 3 passes, a cap of 2 with a minimum
			// of 3 fails, and any cap fails when the minimum is 0.
			bool flag = m_troop.m_remainingPopCap > 0 && minValidSupplyHelicopterDeployTroopValueOnTray != 0 && m_troop.m_remainingPopCap >= minValidSupplyHelicopterDeployTroopValueOnTray;
			if (flag || m_troop.persistentAttackRadius > 0)
			{
				m_ec.ShowRangeRadiusGraphic();
			}
			else
			{
				DisableTransportingVisuals();
			}
		}
		if (m_apcHelper != null)
		{
			m_apcHelper.OnAddedToSimulation();
			m_apcHelper.Reset();
		}
	}

	private void DisableTransportingVisuals()
	{
		Overlay overlayComponent = m_ec.GetOverlayComponent();
		if (overlayComponent != null)
		{
			overlayComponent.SetProgressBarActive(false, TagEnum.deploy_timer);
		}
		m_ec.HideRangeRadiusGraphic();
	}

	public override void ShowBlessingBuffEffects()
	{
		Main.GetInstance().StartCoroutine(_ShowBlessingBuffEffects());
	}

	/// <summary>
	/// Runs as a coroutine on Main and skips boost_air_unit_hitpoints; after each effect it shows,
	/// it waits 0.75 seconds, so the effects appear one after another.
	/// </summary>
	private IEnumerator _ShowBlessingBuffEffects()
	{
		using (List<TagEnum>.Enumerator effects = Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs().GetEnumerator())
		{
			while (effects.MoveNext())
			{
				TagEnum activeBlessing = effects.Current;
				if (activeBlessing != TagEnum.boost_air_unit_hitpoints)
				{
					Util.ShowBuffEffect(m_ec, activeBlessing);
					yield return new WaitForSeconds(0.75f);
				}
			}
		}
	}

	public override void Rally(Vector3 target)
	{
		if (m_currentTarget != null && m_currentTarget.IsWall())
		{
			m_currentTarget.wallAttackerCount--;
		}
		m_isRallying = true;
		m_rallyLocation = target;
		PathTo(m_rallyLocation);
	}

	/// <summary>
	/// A dead target turns this into a point rally at its position and then calls
	/// OnTargetFoundDead. A live target keeps the rally flags that ResetForNewPathing leaves alone
	/// and becomes the current target through OnTargetFound.
	/// </summary>
	public override void Rally(EntityController target, Action OnTargetFoundDead)
	{
		if (m_currentTarget != null && m_currentTarget.IsWall() && !target.IsDead())
		{
			m_currentTarget.wallAttackerCount--;
		}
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
			using (TargetSelectorSearchResult one = TargetSelectorSearchResult.GetOne(target, target.isobody.position))
			{
				OnTargetFound(one);
			}
		}
	}

	/// <summary>
	/// Multiplies base speed by the quick march bonus and then by the suppression factor, with a
	/// floor of 0.1. For example, base 2 with a bonus of 1.5 and suppression of 0.02 gives 0.06,
	/// which is raised to 0.1. The result is cached on the troop, and the two second invalidation
	/// countdown restarts.
	/// </summary>
	public float GetSpeed()
	{
		if (m_troop.cachedSpeedValid)
		{
			return m_troop.cachedSpeed;
		}
		float num = m_ec.isobody.speed;
		if (m_ec.IsQuickMarch())
		{
			num *= m_ec.GetQuickMarchBonus();
		}
		if (m_ec.IsSuppressed())
		{
			num *= m_ec.GetSuppressionSpeed();
		}
		if (num < 0.1f)
		{
			num = 0.1f;
		}
		m_troop.cachedSpeed = num;
		m_troop.cachedSpeedValid = true;
		m_cachedSpeedInvalidationCooldown = 2f;
		return m_troop.cachedSpeed;
	}

	private void StartMoveAnimation()
	{
		m_ec.ChangeDisplayState(TagEnum.walk);
	}

	private void StartIdleAnimation()
	{
		m_ec.ChangeDisplayState(TagEnum.idle);
	}

	/// <summary>
	/// Unlike StateReset, this leaves the rally flags, the rally target, the attack cooldown and
	/// the searching flag untouched, so a rally that the caller has just started survives it.
	/// </summary>
	private void ResetForNewPathing()
	{
		m_targetSelector.Reset();
		if (m_isMoving)
		{
			StartIdleAnimation();
		}
		m_attackTargetSet = false;
		m_isMoving = false;
		m_isAttacking = false;
		m_searchCooldown = 0f;
		m_troop.cachedSpeedValid = false;
		m_interruptTime = 0f;
		m_currentTarget = null;
		m_waypointer.ClearWaypoints();
		m_waypointer.ResetHeliState();
	}

	public override void OnMinionDeath(EntityController ec)
	{
		if (m_apcHelper != null)
		{
			m_apcHelper.OnMinionDeath(ec);
		}
	}

	/// <summary>
	/// The cooldown is decremented only while it is nonnegative, so it can end just below zero; for
	/// example, 0.01 minus a 0.02 step gives -0.01. CheckShouldMove needs that strictly negative
	/// value before it allows movement outside a rally.
	/// </summary>
	public override void FixedUpdate()
	{
		if (!m_ec.IsDead())
		{
			if (m_interruptTime > 0f)
			{
				m_interruptTime -= Time.fixedDeltaTime;
				return;
			}
			if (m_attackCooldown >= 0f)
			{
				m_attackCooldown -= Time.fixedDeltaTime;
			}
			UpdateSpeed();
			FixedUpdate_Default();
		}
	}

	/// <summary>
	/// Outside a rally, nothing but the APC update runs while the attack cooldown is positive.
	/// </summary>
	private void FixedUpdate_Default()
	{
		if (m_apcHelper != null)
		{
			m_apcHelper.FixedUpdate();
		}
		if (!m_isRallying && m_attackCooldown > 0f)
		{
			return;
		}
		m_searchCooldown -= Time.fixedDeltaTime;
		if (m_currentTarget == null)
		{
			if (m_searchCooldown <= 0f && !m_searchingForCurrentTarget)
			{
				SearchForNewTarget();
			}
		}
		else if (CheckCurrentTargetDeath())
		{
			return;
		}
		// When the current target is found dead, the tick ends above, after
		// CheckCurrentTargetDeath may have reset state.
		bool flag = m_waypointer.IsFinalDestinationReached();
		bool flag2 = false;
		// Being within the target's 2D attack radius also counts as reaching the destination, so
		// the helicopter stops and fires from where it is. The attack decision is made first
		// because the move decision depends on it.
		if (m_currentTarget != null && Util.AttackerRangeCheck2D(m_currentTarget, m_ec, m_troop.attackRadius))
		{
			flag2 = true;
			flag = true;
		}
		bool flag3 = CheckShouldAttack(flag, flag2);
		Attack(flag3);
		bool shouldMove = CheckShouldMove(flag3, flag);
		Move(shouldMove);
		UpdateRallyStatus();
	}

	/// <summary>
	/// While rallying, only the death of the rally target resets state; any other dead target is
	/// kept, but this still returns true and ends the tick.
	/// </summary>
	private bool CheckCurrentTargetDeath()
	{
		if (m_currentTarget.IsDead())
		{
			if (m_isRallying)
			{
				if (m_rallyTarget == m_currentTarget)
				{
					StateReset();
				}
			}
			else
			{
				StateReset();
			}
			return true;
		}
		return false;
	}

	private bool CanSearchForNewTarget()
	{
		return m_searchCooldown <= 0f && !m_searchingForCurrentTarget && !m_isRallying;
	}

	/// <summary>
	/// The search callback may run on a later tick. It clears the searching flag on both outcomes,
	/// and an empty result holds off the next search for two seconds.
	/// </summary>
	private void SearchForNewTarget()
	{
		if (CanSearchForNewTarget())
		{
			m_searchingForCurrentTarget = true;
			m_targetSelector.DefensiveSearch(m_ec.isobody.position, delegate(EntityController target, List<Vector3> path)
			{
				if (target == null)
				{
					m_searchCooldown = 2f;
				}
				else
				{
					using (TargetSelectorSearchResult one = TargetSelectorSearchResult.GetOne(target, target.isobody.position))
					{
						OnTargetFound(one);
					}
				}
				m_searchingForCurrentTarget = false;
			});
		}
	}

	/// <summary>
	/// A rally counts as finished once the running waypointer has reached its final destination
	/// without a target, and then a full Reset runs.
	/// </summary>
	private void UpdateRallyStatus()
	{
		if (m_isRallying && m_waypointer.IsRunning() && m_waypointer.IsFinalDestinationReached() && m_currentTarget == null)
		{
			Reset();
		}
	}

	/// <summary>
	/// An attack requires an expired cooldown and a live target, and then either being parked at
	/// the destination and not moving, or being within attack range.
	/// </summary>
	private bool CheckShouldAttack(bool finalDestinationReached, bool isInAttackRange)
	{
		bool result = false;
		if (m_attackCooldown <= 0f && m_currentTarget != null && !m_currentTarget.IsDead())
		{
			if (finalDestinationReached && !m_isMoving)
			{
				result = true;
			}
			else if (isInAttackRange)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// The cooldown restarts as soon as the attack is issued. The HeliAttack callback later clears
	/// the attacking flag and drops a target that has died, or a moving target that has left the
	/// padded attack radius.
	/// </summary>
	private void Attack(bool shouldAttack)
	{
		if (shouldAttack)
		{
			m_isAttacking = true;
			m_attackHelper.attackTarget = m_currentTarget;
			m_attackHelper.HeliAttack(delegate
			{
				m_isAttacking = false;
				if (m_currentTarget != null)
				{
					if (!m_currentTarget.IsDead() && m_currentTarget.Moves())
					{
						if (!Util.AttackerRangeCheck2D(m_currentTarget, m_ec, m_troop.attackRadius * GlobalVars.ATTACK_RANGE_PADDING))
						{
							StateReset();
						}
					}
					else if (m_currentTarget.IsDead())
					{
						StateReset();
					}
				}
			});
			UpdateAttackCooldown();
		}
	}

	/// <summary>
	/// Attack speed with bonuses is multiplied by the berserk factor and then by one plus the
	/// convert reduction. For example, 1.0 with berserk 0.5 and reduction 0.2 gives 1.0 × 0.5 × 1.2
	/// = 0.6.
	/// </summary>
	private void UpdateAttackCooldown()
	{
		m_attackCooldown = m_troop.GetAttackSpeedWithBonuses();
		if (m_ec.IsBerserk())
		{
			m_attackCooldown *= m_ec.BerserkAttackSpeedBonus();
		}
		if (m_ec.ConvertReduction() > 0f)
		{
			m_attackCooldown *= 1f + m_ec.ConvertReduction();
		}
	}

	/// <summary>
	/// Movement requires a rally or a strictly negative cooldown, no attack this tick, an unreached
	/// destination, and either a current target or a rally.
	/// </summary>
	private bool CheckShouldMove(bool shouldAttack, bool finalDestinationReached)
	{
		bool result = false;
		if (m_isRallying || m_attackCooldown < 0f)
		{
			if (!shouldAttack)
			{
				if (finalDestinationReached)
				{
					result = false;
				}
				else if (m_currentTarget != null || m_isRallying)
				{
					result = true;
				}
				else if (m_isRallying && !finalDestinationReached)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The walk animation starts only on the change into moving. While an attack is in progress,
	/// m_isMoving stays true.
	/// </summary>
	private void Move(bool shouldMove)
	{
		if (shouldMove)
		{
			if (!m_isMoving)
			{
				StartMoveAnimation();
				m_isMoving = true;
			}
			m_waypointer.Update(m_ec, GetSpeed());
		}
		else if (m_isMoving && !m_isAttacking)
		{
			m_isMoving = false;
		}
	}

	/// <summary>
	/// Counts down only while a cached speed is valid, and invalidates it at zero so that the next
	/// GetSpeed call recomputes it.
	/// </summary>
	private void UpdateSpeed()
	{
		if (m_troop.cachedSpeedValid && m_cachedSpeedInvalidationCooldown > 0f)
		{
			m_cachedSpeedInvalidationCooldown -= Time.fixedDeltaTime;
			if (m_cachedSpeedInvalidationCooldown <= 0f)
			{
				m_troop.cachedSpeedValid = false;
			}
		}
	}

	/// <summary>
	/// Ignored for a null or dead target, during a rally, or while a set target is already held.
	/// Otherwise it clears state, and the target stays locked in until the next StateReset.
	/// </summary>
	public override void SetAttackTarget(EntityController target)
	{
		if (target == null || target.IsDead() || m_isRallying || m_attackTargetSet)
		{
			return;
		}
		StateReset();
		m_attackTargetSet = true;
		using (TargetSelectorSearchResult one = TargetSelectorSearchResult.GetOne(target, target.isobody.position))
		{
			OnTargetFound(one);
		}
	}

	public override bool IsRallying()
	{
		return m_isRallying;
	}

	public override bool IsAttacking(TagEnum tag)
	{
		return m_isAttacking;
	}

	/// <summary>
	/// Outside a rally, a null or dead result resets state. A live target becomes current, is
	/// recorded for replay logging when that is enabled, and is approached at a position that
	/// TroopSpreader picks from the attack radius. A null target during a rally follows the path in
	/// the result.
	/// </summary>
	private void OnTargetFound(TargetSelectorSearchResult result)
	{
		if (!m_isRallying && (result.target == null || result.target.IsDead()))
		{
			StateReset();
			return;
		}
		EntityController target = result.target;
		if (target != null)
		{
			m_currentTarget = result.target;
			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
			{
				ReplayTester replayTester = Main.GetInstance().replayTester;
				string key = "targets_" + m_ec.entityId + m_ec.battleId;
				string[] obj = new string[6]
				{
					target.entityId.ToString(),
					target.battleId.ToString(),
					" ",
					null,
					null,
					null
				};
				Vector3 position = m_ec.isobody.position;
				obj[3] = position.x.ToString();
				obj[4] = " ";
				Vector3 position2 = m_ec.isobody.position;
				obj[5] = position2.y.ToString();
				replayTester.RecordReplayCall(key, string.Concat(obj));
			}
			Vector3 pathFinalDestination = TroopSpreader.RequestPosition(m_ec, m_currentTarget, m_ec.isobody.position, m_troop.attackRadius);
			m_waypointer.SetAllWaypointsForPath(pathFinalDestination);
		}
		else
		{
			m_waypointer.SetAllWaypointsForPath(result.path);
		}
	}

	private bool HasValidTarget()
	{
		return m_currentTarget != null && !m_currentTarget.IsDead();
	}

	/// <summary>
	/// Clears the rally, the search and all cooldowns, and empties the waypointer, so the
	/// helicopter stays put until a new target or rally sets waypoints.
	/// </summary>
	private void StateReset()
	{
		m_attackCooldown = 0f;
		m_searchCooldown = 0f;
		m_interruptTime = 0f;
		m_attackTargetSet = false;
		m_rallyTarget = null;
		m_isRallying = false;
		m_isMoving = false;
		m_isAttacking = false;
		m_troop.cachedSpeedValid = false;
		m_currentTarget = null;
		m_currentTarget = null;
		m_searchingForCurrentTarget = false;
		m_targetSelector.Reset();
		m_waypointer.ClearWaypoints();
		m_waypointer.ResetHeliState();
	}

	/// <summary>
	/// Adds the optional APC helper's reset to StateReset; the constructor and UpdateRallyStatus
	/// use this fuller reset.
	/// </summary>
	public override void Reset()
	{
		StateReset();
		if (m_apcHelper != null)
		{
			m_apcHelper.Reset();
		}
	}
}
