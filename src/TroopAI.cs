/*
 * Base class for troop behaviour that subclasses override. Every method here either does nothing
 * or returns a neutral default such as false, null or 0, so a unit with this plain AI neither
 * targets, rallies nor paths.
 */
using System;
using UnityEngine;

public class TroopAI
{
  // You can never see this value in the save file.
  private const int FAKE_RANDOM = 123456789;
  private const uint XOR1 = 0x9AEAA012;
  private const uint XOR2 = 0x0F3549C1;

  /// <summary>
  /// Protected so derived AIs can create and read fuzzed values with one shared set of
  /// coefficients.
  /// </summary>
  protected FuzzingCoefficients aiCoefficients = new FuzzingCoefficients
  {
	random = FAKE_RANDOM,
	xor1 = XOR1,
	xor2 = XOR2,
  };

  public virtual bool IsRallying()
  {
	return false;
  }

  public virtual bool HasRallyTarget()
  {
	return false;
  }

  public virtual void OnAddedToSimulation()
  {
  }

  public virtual void ShowBlessingBuffEffects()
  {
  }

  public virtual void OnKnockbackWakeup()
  {
  }

  public virtual void Rally(Vector3 target)
  {
  }

  /// <summary>
  /// The death callback is accepted but never called here.
  /// </summary>
  public virtual void Rally(EntityController target, Action OnTargetFoundDead)
  {
  }

  public virtual bool IsAttacking(TagEnum tag)
  {
	return false;
  }

  public virtual void SetAttackTarget(EntityController target)
  {
  }

  public virtual void ForceAttackTarget(EntityController target)
  {
  }

  public virtual void ShootAtTarget(EntityController target)
  {
  }

  public virtual void AttackType(TagEnum pref)
  {
  }

  public virtual void PathTo(Vector3 location, Action OnComplete = null)
  {
  }

  public virtual void ApproachTarget(EntityController go, Action OnComplete)
  {
  }

  public virtual void FixedUpdate()
  {
  }

  public virtual void Reset()
  {
  }

  public virtual EntityController GetCurrentTarget()
  {
	return null;
  }

  public virtual int GetFloodSearchGridCost(GridCostParameters gridParams)
  {
	return 0;
  }

  /// <summary>
  /// The cost callback is bound to the virtual GetFloodSearchGridCost, so an override of that
  /// method takes effect even when this one is not overridden; by default it is paired with the
  /// Invalid category.
  /// </summary>
  public virtual UnitNodeCostData GetUnitNodeCostData()
  {
	return new UnitNodeCostData(FloodSearchManager.FloodSearchCategory.Invalid, GetFloodSearchGridCost);
  }

  public virtual void SetTargetLocation(Vector3 target)
  {
  }

  public virtual void OnDeath()
  {
  }

  public virtual void OnMinionDeath(EntityController ec)
  {
  }

  public virtual void OnMinionSpawn(EntityController ec)
  {
  }

  public virtual void DirectMinionsToAttack(EntityController ec)
  {
  }
}
