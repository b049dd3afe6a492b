/*
 * Runs one tower through a battle. OnAddedToSimulation registers it with the AoE manager. Each
 * FixedUpdate then advances the tower's attack clock, ends suppression and lockdown when they run
 * out, drops a dead or out-of-range target and, once the interval has passed, picks a target and
 * has the entity fire. Projectile callbacks apply damage on arrival and add the health actually
 * removed to a running total. The info bar methods turn DAMAGE and ATTACK_SPEED into a
 * damage-per-second figure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single-target defensive tower. While the battle runs it keeps the nearest receiver inside
/// RANGE (and outside its minimum range) as its target and fires a projectile every ATTACK_SPEED/10
/// seconds; the DAMAGE stat lands when the projectile arrives. As for the AoE towers, lockdown and
/// suppression are timed on the tower's own attack clock.
/// </summary>
public class CannonHelper
{
	private EntityController ec;

	private StatsHelper2 m_stats;

	private EntityController m_currentTarget;

	private EntityController m_taunter;

	private float m_attackTime;

	private float m_sigmaDelta;

	private bool m_lockdown;

	private float m_durationLockdown;

	private float m_startLockdownTime;

	private bool m_suppressed;

	private float m_durationSuppressed;

	private float m_startSuppressedTime;

	private int m_suppressedAmount;

	private float m_damageDealt;

	public CannonHelper(EntityController ec)
	{
		this.ec = ec;
		this.m_stats = ec.m_stats;
	}

	public void OnAddedToSimulation()
	{
		// Air towers look for air units and the others for ground units; the minimum and maximum
		// ranges are passed in at registration.
		AoeManager.PossibleTargets flags = AoeManager.GetPossibleTargetFlags(ec.HasTag(TagEnum.tower_air) ? TagEnum.air_unit : TagEnum.ground_unit);
		Main.GetInstance().aoeManager.RegisterAoeSource(ec, flags, GetMinRange(), GetRange());
		ec.SetEntityColor(Util.GetDefenderColor());
	}

	public void Reset()
	{
		m_currentTarget = null;
		m_taunter = null;
		m_attackTime = 0f;
		m_sigmaDelta = 0f;
		m_lockdown = false;
		m_suppressed = false;
		m_damageDealt = 0f;
	}

	public float GetRange()
	{
		// Adds the tower's attack-bounds half-width, so range is measured from its edge; RANGE 5
		// with extents.x 1.5 gives 6.5.
		return m_stats.Get(TagEnum.RANGE) + ec.GetAttackBounds().extents.x;
	}

	/// <summary>
	/// Towers tagged has_min_range can't hit anything closer than half their range.
	/// </summary>
	public float GetMinRange()
	{
		// Unlike GetRange, no bounds are added here; RANGE 6 gives a minimum of 3.
		return ec.HasTag(TagEnum.has_min_range) ? m_stats.Get(TagEnum.RANGE) / 2f : 0f;
	}

	public bool IsLockdown()
	{
		return m_lockdown;
	}

	public void SetLockdown(bool onoff, double duration)
	{
		if (onoff)
		{
			m_durationLockdown = (float)duration;
			// The start is taken from the attack clock, which only advances while the tower is
			// alive, not at a peaceful home and not upgrading, so lockdown does not run down at
			// those times.
			m_startLockdownTime = m_attackTime;
		}
		m_lockdown = onoff;
	}

	public bool IsSuppressed()
	{
		return m_suppressed;
	}

	/// <summary>
	/// A later call restarts the timer and replaces the amount.
	/// </summary>
	public void SetSuppressed(double duration, int amount)
	{
		m_durationSuppressed = (float)duration;
		m_startSuppressedTime = m_attackTime;
		m_suppressedAmount = amount;
		m_suppressed = true;
		ec.PlayParticle(TagEnum.building_suppressed);
	}

	public bool CanBeTaunted()
	{
		return !ec.IsDead() && m_taunter == null;
	}

	/// <summary>
	/// The taunter stays the target while it lives and is in range.
	/// </summary>
	public void Taunt(EntityController taunter)
	{
		m_taunter = taunter;
		m_currentTarget = taunter;
	}

	public void SetTarget(EntityController target)
	{
		m_currentTarget = target;
	}

	private bool InRange(EntityController target)
	{
		// The target must be within the full range but outside the minimum range; with no minimum
		// range, only the outer check applies.
		return Util.AttackerRangeCheck(target, ec, GetRange()) && (GetMinRange() <= 0f || !Util.AttackerRangeCheck(target, ec, GetMinRange()));
	}

	public void FixedUpdate()
	{
		if (ec.IsDead())
		{
			// A dead tower drops suppression at once so its particle stops.
			if (m_suppressed)
			{
				m_suppressed = false;
				ec.StopParticle(TagEnum.building_suppressed);
			}
			return;
		}
		if (Main.GetInstance().IsAtPeacefulHome() || ec.IsUpgrading())
		{
			return;
		}

		m_attackTime += Time.fixedDeltaTime;
		if (m_suppressed && m_attackTime - m_startSuppressedTime >= m_durationSuppressed)
		{
			m_suppressed = false;
			ec.StopParticle(TagEnum.building_suppressed);
		}
		// While locked down, the tower neither counts toward its next shot nor updates its
		// targets.
		if (m_lockdown)
		{
			if (m_attackTime - m_startLockdownTime >= m_durationLockdown)
			{
				m_lockdown = false;
			}
			else
			{
				return;
			}
		}

		m_sigmaDelta += Time.fixedDeltaTime;
		float seconds = m_stats.Get(TagEnum.ATTACK_SPEED) / 10.0f;
		if (m_suppressed)
		{
			// Suppression multiplies the interval: ATTACK_SPEED 8 gives 0.8 s, and amount 2 makes
			// it 1.6 s. A zero or negative result falls back to 1 s.
			seconds *= m_suppressedAmount;
		}
		if (seconds <= 0)
		{
			seconds = 1;
		}

		// The taunter is released once it is dead or out of range, so a taunt lasts only while
		// both hold.
		if (m_taunter != null && (m_taunter.IsDead() || !InRange(m_taunter)))
		{
			m_taunter = null;
		}
		if (m_currentTarget != null && (m_currentTarget.IsDead() || !InRange(m_currentTarget)))
		{
			m_currentTarget = null;
		}

		// The shot needs strictly more than the interval, and the counter resets to zero, so any
		// leftover time is dropped.
		if (m_sigmaDelta > seconds)
		{
			m_sigmaDelta = 0f;
			if (m_currentTarget == null)
			{
				m_currentTarget = m_taunter;
			}
			if (m_currentTarget == null)
			{
				// Only the closest receiver is checked. If it is a falling paratrooper or outside
				// the range band, no shot fires this interval, although the counter has already
				// reset.
				EntityController closest = Main.GetInstance().aoeManager.GetClosestReceiver(ec, true);
				if (closest != null && !closest.IsFallingParatrooper() && InRange(closest))
				{
					m_currentTarget = closest;
				}
			}
			if (m_currentTarget != null)
			{
				ec.SetTarget(m_currentTarget);
				ec.FireProjectile();
			}
		}
	}

	/// <summary>
	/// Fires at the current target. A non-zero start (a garrisoned defender's position) replaces
	/// the tower's own position as the launch point.
	/// </summary>
	public void FireProjectile(Vector3 start)
	{
		// The target is captured now, so the hit lands on this entity even if m_currentTarget
		// changes before impact.
		EntityController target = m_currentTarget;
		if (target == null)
		{
			return;
		}
		Vector3 from = start != Vector3.zero ? start : ec.isobody.position;
		float damage = m_stats.Get(TagEnum.DAMAGE);
		Projectile.Fire(TagEnum.NULL, from, target.isobody.position, (Action)delegate()
		{
			if (target.IsDead())
			{
				return;
			}
			// The drop in clamped health is counted, so overkill is not: a target with 30 health
			// hit for 50 adds 30.
			float oldHealth = target.GetClampedHealth();
			target.UpdateHealth(-damage);
			m_damageDealt += oldHealth - target.GetClampedHealth();
			AudioMgr.Play(TagEnum.cannon_impact);
		});
	}

	/// <summary>
	/// Fires at a map tile; everything the tower can hit within one tile of it takes the damage.
	/// </summary>
	public void FireProjectileAtCoordinate(Vector3 coordinate)
	{
		float damage = m_stats.Get(TagEnum.DAMAGE);
		Projectile.Fire(TagEnum.NULL, ec.isobody.position, coordinate, (Action)delegate()
		{
			foreach (EntityController receiver in Main.GetInstance().aoeManager.GetReceiversInRange(ec, true))
			{
				// Only receivers in the tower's range and within one world unit of the point are
				// hit.
				if (!receiver.IsDead() && Vector3.Distance(receiver.isobody.position, coordinate) <= 1f)
				{
					float oldHealth = receiver.GetClampedHealth();
					receiver.UpdateHealth(-damage);
					m_damageDealt += oldHealth - receiver.GetClampedHealth();
				}
			}
			AudioMgr.Play(TagEnum.cannon_impact);
		});
	}

	public float GetTotalDamageDealt()
	{
		return m_damageDealt;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses)
	{
		float damage = m_stats.Get(TagEnum.DAMAGE);
		float shotsPerSec = m_stats.Get(TagEnum.ATTACK_SPEED) / 10.0f;
		InfoBarData dps = new InfoBarData();
		// Damage over the seconds between shots: DAMAGE 40 and ATTACK_SPEED 8 give 40 / 0.8 = 50.
		dps.current = shotsPerSec > 0 ? (int)(damage / shotsPerSec) : 0;
		dps.max = ec.GetMaxLevelAmount(TagEnum.DAMAGE);
		dps.title = dps.current.ToString();
		dps.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
		dps.spriteId = "icon_action_dps";
		infoBarDataList.Add(dps);

		InfoBarData range = new InfoBarData();
		range.current = (int)Mathf.Ceil(GetRange());
		range.title = range.current.ToString();
		range.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_range");
		range.spriteId = "icon_action_radius";
		infoBarDataList.Add(range);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		float damage = m_stats.Get(TagEnum.DAMAGE);
		float shotsPerSec = m_stats.Get(TagEnum.ATTACK_SPEED) / 10.0f;
		if (shotsPerSec <= 0)
		{
			return;
		}
		int dpsCur = (int)(damage / shotsPerSec);
		int dpsNext = (int)((damage + ec.GetNextLevelAmount(TagEnum.DAMAGE)) / shotsPerSec);
		// A row is added only when the next level raises the figure; max divides the max-level
		// damage by the same interval.
		if (dpsNext <= dpsCur)
		{
			return;
		}
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = dpsCur;
		infoBarData.max = (int)(ec.GetMaxLevelAmount(TagEnum.DAMAGE) / shotsPerSec);
		infoBarData.changedAmount = (dpsNext - dpsCur).ToString();
		infoBarData.title = dpsCur.ToString();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
		infoBarData.spriteId = "icon_action_dps";
		infoBarDataList.Add(infoBarData);
	}
}
