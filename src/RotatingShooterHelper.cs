using UnityEngine;

/// <summary>
/// A tower that turns to face what it shoots at. The damage of its shots is dealt by the tower's
/// damage helper; this helper keeps the target, turns the tower toward it on each shot and plays
/// the attack animation, and stops when the tower dies.
/// </summary>
public class RotatingShooterHelper
{
	private EntityController ec;

	private EntityController m_target;

	private bool m_killed;

	public RotatingShooterHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_target = null;
		m_killed = false;
	}

	public void SetTarget(EntityController target)
	{
		m_target = target;
	}

	public void FireProjectile()
	{
		if (m_killed || m_target == null || m_target.IsDead())
		{
			return;
		}
		Vector3 direction = m_target.isobody.position - ec.isobody.position;
		if (direction != Vector3.zero)
		{
			ec.ForceDirection(direction.normalized);
		}
		ec.ChangeDisplayState(TagEnum.attack, TagEnum.NULL);
	}

	public void OnKilled()
	{
		m_killed = true;
		m_target = null;
		ec.StopTargetedParticle();
	}
}
