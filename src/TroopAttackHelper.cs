using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hits of one troop. Each attack hits attackTarget: a melee troop or one without a projectile
/// hits at once, a ranged one when its projectile lands. A troop with a splash radius also hits the
/// target's side around the point of impact. Healers restore health instead of taking it.
/// </summary>
public class TroopAttackHelper
{
	/// <summary>
	/// Where the shots of a volley land around the volley target, in multiples of the troop's
	/// multi-attack radius: the centre, then the four sides, then the four corners.
	/// </summary>
	public static readonly Vector3[] MULTI_PATTERN_OFFSET = new Vector3[]
	{
		new Vector3(0f, 0f, 0f),
		new Vector3(1f, 0f, 0f),
		new Vector3(0f, 1f, 0f),
		new Vector3(-1f, 0f, 0f),
		new Vector3(0f, -1f, 0f),
		new Vector3(0.7f, 0.7f, 0f),
		new Vector3(-0.7f, 0.7f, 0f),
		new Vector3(-0.7f, -0.7f, 0f),
		new Vector3(0.7f, -0.7f, 0f)
	};

	private TroopHelper m_troop;

	private EntityController ec;

	public EntityController attackTarget;

	public float totalDamageDealt;

	public TroopAttackHelper(TroopHelper troop)
	{
		m_troop = troop;
		ec = troop.ec;
	}

	/// <summary>
	/// A shot leaves heightOffset above the ground point.
	/// </summary>
	public static Vector3 GetProjectileStartingPos(Vector3 position, float heightOffset)
	{
		return new Vector3(position.x, position.y, position.z + heightOffset);
	}

	public void OnAddedToSimulation()
	{
		totalDamageDealt = 0f;
	}

	public void Reset()
	{
		attackTarget = null;
		totalDamageDealt = 0f;
	}

	public void Taunt(EntityController taunter)
	{
		attackTarget = taunter;
	}

	/// <summary>
	/// Percent added to the troop's damage: university research, berserk and enrage. Debuffs can
	/// take it no lower than the game's debuff limit.
	/// </summary>
	public float GetDamageBonus()
	{
		float bonus = m_troop.GetUniversityDamageBonus(ec.entityId);
		if (ec.IsBerserk())
		{
			bonus += ec.BerserkDamageBonus();
		}
		if (ec.IsEnraged())
		{
			bonus += ec.EnragedDamageBonus();
		}
		return Mathf.Max(bonus, -(100f - GlobalVars.MAX_DEBUFF_AMOUNT));
	}

	public int GetFlatDamageBonus()
	{
		return TroopConfig.GetFlatDamageBonus(ec.entityId, ec.GetNation(), ec.GetLevel());
	}

	/// <summary>
	/// The damage with bonuses and the multiplier against the troop's favoured kind of target.
	/// </summary>
	public float GetApproximateDamageDoneToTarget_FAST(EntityController target)
	{
		float damage = m_troop.GetDamageWithBonuses();
		if (target != null && m_troop.damageBonusTarget != TagEnum.NULL && target.HasTag(m_troop.damageBonusTarget))
		{
			damage *= m_troop.GetDamageBonusModifierWithBonuses();
		}
		return damage;
	}

	/// <summary>
	/// As the fast estimate, plus an aura buff on the troop and the target's own damage reduction.
	/// </summary>
	public float GetDamageDoneToTarget(EntityController target)
	{
		float damage = GetApproximateDamageDoneToTarget_FAST(target);
		if (ec.HasAuraDamageBuff())
		{
			damage *= (100f + ec.GetAuraDamageBuffAmount()) / 100f;
		}
		if (target != null)
		{
			damage *= (100f - target.GetPercentReduction(ec.entityId)) / 100f;
		}
		return Mathf.Max(0f, damage);
	}

	private void Hit(EntityController target, float amount)
	{
		if (target == null || target.IsDead())
		{
			return;
		}
		if (ec.HasTag(TagEnum.healer))
		{
			target.UpdateHealth(amount);
			return;
		}
		float oldHealth = target.GetClampedHealth();
		target.UpdateHealth(-amount);
		totalDamageDealt += oldHealth - target.GetClampedHealth();
	}

	/// <summary>
	/// Hits the target and, with a splash radius, the target's side within it of the point.
	/// </summary>
	private void HitAt(EntityController target, Vector3 point)
	{
		float radius = m_troop.GetSplashDamageRadius();
		if (target != null)
		{
			Hit(target, GetDamageDoneToTarget(target));
		}
		if (radius <= 0f)
		{
			return;
		}
		PlayerModel side = target != null ? target.pm : null;
		Vector3 cell = Util.GetWorldCoordinatesOfPosition(point);
		using (ReleasableList<EntityController> near = Main.GetInstance().GetWorld().GetAllInAreaOfType((int)cell.x, (int)cell.y, Mathf.CeilToInt(radius), TagEnum.attackable))
		{
			foreach (EntityController other in near.List)
			{
				if (other == target || other == ec || other.IsDead() || (side != null ? other.pm != side : other.pm == ec.pm))
				{
					continue;
				}
				if (Vector3.Distance(other.isobody.position, point) <= radius)
				{
					Hit(other, GetDamageDoneToTarget(other));
				}
			}
		}
	}

	private void Shoot(EntityController target, Vector3 point, Action onComplete)
	{
		if (m_troop.isMeleeUnit || m_troop.projectileAnimation == TagEnum.NULL)
		{
			HitAt(target, point);
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		Vector3 start = GetProjectileStartingPos(ec.isobody.position, m_troop.projectileAnimationHeightOffset);
		Projectile.Fire(m_troop.projectileAnimation, start, point, (Action)delegate()
		{
			HitAt(target, point);
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void Attack(Action onComplete = null)
	{
		if (attackTarget == null)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		Shoot(attackTarget, attackTarget.isobody.position, onComplete);
	}

	/// <summary>
	/// A lobbed shot: it lands where the target stood when fired, and hits whatever is there then.
	/// </summary>
	public void MortarAttack(Action onComplete = null)
	{
		if (attackTarget == null)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		EntityController target = attackTarget;
		Vector3 point = target.isobody.position;
		Shoot(null, point, (Action)delegate()
		{
			if (!target.IsDead() && Vector3.Distance(target.isobody.position, point) <= Mathf.Max(1f, m_troop.GetSplashDamageRadius()))
			{
				Hit(target, GetDamageDoneToTarget(target));
			}
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	/// <summary>
	/// One shot of a volley, aimed at volleyTarget offset by the index-th pattern point.
	/// </summary>
	public void MultiAttack(int index, Vector3 volleyTarget)
	{
		Vector3 point = volleyTarget + MULTI_PATTERN_OFFSET[index % MULTI_PATTERN_OFFSET.Length] * m_troop.multiAttackRadius;
		Shoot(attackTarget != null && Vector3.Distance(attackTarget.isobody.position, point) <= Mathf.Max(1f, m_troop.multiAttackRadius) ? attackTarget : null, point, null);
	}

	public void HeliAttack(Action onComplete = null)
	{
		Attack(onComplete);
	}

	/// <summary>
	/// The steady fire of a helicopter with a persistent radius: each step every enemy in the list
	/// takes the share of one attack that the step is of the attack time.
	/// </summary>
	public void HeliRadialAttack(ReleasableList<EntityController> targets)
	{
		float attackSpeed = Mathf.Max(m_troop.GetAttackSpeedWithBonuses(), 0.01f);
		float share = Time.fixedDeltaTime / attackSpeed;
		foreach (EntityController target in targets.List)
		{
			if (target != ec && target.pm != ec.pm)
			{
				Hit(target, GetDamageDoneToTarget(target) * share);
			}
		}
	}

	/// <summary>
	/// A commando's charge placed on a building: the building takes the hit at once.
	/// </summary>
	public void CommandoBuilding()
	{
		if (attackTarget != null)
		{
			Hit(attackTarget, GetDamageDoneToTarget(attackTarget));
		}
	}

	/// <summary>
	/// A spy disarms the trap it stands at once the delay has passed, unless it died meanwhile.
	/// </summary>
	public void AttackSpyDisarm(float delay, Action<EntityController> onComplete)
	{
		EntityController target = attackTarget;
		Main.GetInstance().battleMgr.WaitSecondsDeterministic(delay, (Action)delegate()
		{
			if (ec.IsDead() || target == null)
			{
				return;
			}
			target.DisarmTrap();
			if (onComplete != null)
			{
				onComplete(target);
			}
		});
	}

	/// <summary>
	/// A spy shuts a defensive building down for its lockdown duration once the delay has passed.
	/// </summary>
	public void AttackSpyLockdown(float delay, Action onComplete)
	{
		EntityController target = attackTarget;
		Main.GetInstance().battleMgr.WaitSecondsDeterministic(delay, (Action)delegate()
		{
			if (ec.IsDead() || target == null)
			{
				return;
			}
			if (target.CanBeLockDowned())
			{
				target.SetLockdown(true, false, m_troop.lockdownDuration);
			}
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
}
