/*
 * Routes requests made on one entity to whichever optional helper components it carries, so
 * callers can query or command any entity the same way whatever its kind. Most members take one of
 * two shapes: queries return the answer of the first present helper in a fixed order, and a
 * neutral default (false, 0, TagEnum.NULL, null or an empty collection) when none is present,
 * while commands and events such as SetLockdown, OnDeath, Select, UpdateDisplay and LevelUp go to
 * every present helper in turn. The rest holds its own logic on the entity's fields: paying for
 * purchases and upgrades through the owner's player model `pm`, health changes that fire OnDeath
 * once on the change to dead, looped particle tracking, timed interrupting animations,
 * server-confirmed research speed-ups, a limit of three attackers per moving target and a road
 * flood search from the town hall. Changes are persisted through Main's UpdateEntity or
 * SavePlayerState once the helpers have been updated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides a common interface for all controller components of an entity.
/// </summary>
public partial class EntityController : MonoBehaviour
{
	//vault
	public bool CanDepositOil() { if (m_vault != null) return m_vault.CanDepositOil(); return false; }
	/// <summary>
	/// Each vault query answers 0 or false when the entity has no vault helper, so any entity can
	/// be asked without first checking whether it is a vault.
	/// </summary>
	public int GetStoredAmount(TagEnum resourceKey) { if (m_vault != null) return m_vault.GetStoredAmount(resourceKey); return 0; }
	public int GetFoodGoldCapacity() { if (m_vault != null) return m_vault.GetFoodGoldCapacity(); return 0; }
	public int GetOilCapacity() { if (m_vault != null) return m_vault.GetOilCapacity(); return 0; }
	public int GetPotentialOilCapacity() { if (m_vault != null) return m_vault.GetPotentialOilCapacity(); return 0; }
	public double GetDepositTime() { if (m_vault != null) return m_vault.GetDepositTime(); return 0; }

	/// <summary>
	/// Sets the invulnerable.
	/// </summary>
	/// <param name="onoff">If set to <c>true</c> ignore all damage until the invulnerable timer expires.</param>
	/// <param name="duration">The timer until invulnerable state expires.</param>
	public void SetInvulnerable(bool onoff, double duration)
	{
		// Invulnerability is kept by the troop helper only; on a building this call does nothing,
		// and the same holds for every troop status setter below.
		if (m_troop != null)
			m_troop.SetInvulnerable(onoff, duration);
	}

	//troop
	public void StartProtection(double duration, float protection)
	{
		// The protection timer and amount live in the troop helper; the controller keeps no copy,
		// so the values can only be read back through that helper.
		if (m_troop != null)
			m_troop.StartProtection(duration, protection);
	}
	
	/// <summary>
	/// The troop getters below report false or 0 for an entity without a troop helper, so a
	/// building reads as not enraged, not berserk and not alerted rather than failing.
	/// </summary>
	public bool CanSalute()
	{
		if (m_troop != null)
			return m_troop.CanSalute();

		return false;
	}

	/// <summary>
	/// With freeze set, the troop helper is asked to hold the salute; the default false lets it go
	/// back to what it was doing.
	/// </summary>
	public void Salute(bool freeze = false)
	{
		if (m_troop != null)
			m_troop.Salute(freeze);
	}

	public bool HasAuraDamageBuff()
	{
		if (m_troop != null)
			return m_troop.HasAuraDamageBuff();

		return false;
	}

	/// <summary>
	/// The aura bonus is read back from the troop helper as it was last given to
	/// SetAuraDamageBuffed.
	/// </summary>
	public float GetAuraDamageBuffAmount()
	{
		if (m_troop != null)
			return m_troop.GetAuraDamageBuffAmount();

		return 0f;
	}

	public bool IsEnraged()
	{
		if (m_troop != null)
			return m_troop.IsEnraged();

		return false;
	}

	/// <summary>
	/// The method names differ from the helper's names (GetEnragedBoostDamage,
	/// GetEnragedBoostAttackSpeed), but the values are passed through unchanged.
	/// </summary>
	public float EnragedDamageBonus()
	{
		if (m_troop != null)
			return m_troop.GetEnragedBoostDamage();

		return 0f;
	}

	public float EnragedAttackSpeedBonus()
	{
		if (m_troop != null)
			return m_troop.GetEnragedBoostAttackSpeed();

		return 0f;
	}

	public bool IsBerserk()
	{
		if (m_troop != null)
			return m_troop.IsBerserk();

		return false;
	}

	/// <summary>
	/// The berserk bonuses come back as the helper stores them from SetBerserk below; without a
	/// troop helper both read 0.
	/// </summary>
	public float BerserkDamageBonus()
	{
		if (m_troop != null)
			return m_troop.BerserkDamageBonus();

		return 0f;
	}

	public float BerserkAttackSpeedBonus()
	{
		if (m_troop != null)
			return m_troop.BerserkAttackSpeedBonus();

		return 0f;
	}

	/// <summary>
	/// All four values go to the troop helper in one call, so turning berserk on and setting its
	/// bonuses cannot be split.
	/// </summary>
	public void SetBerserk(bool onoff, double duration, float damageBonus, float attackSpeedBonus)
	{
		if (m_troop != null)
			m_troop.SetBerserk(onoff, duration, damageBonus, attackSpeedBonus);
	}

	/// <summary>
	/// Undetectable is a plain flag on the troop helper, set and cleared only through
	/// SetUndetectable, with no duration of its own.
	/// </summary>
	public bool IsUndetectable()
	{
		if (m_troop != null)
			return m_troop.IsUndetectable();

		return false;
	}

	public void SetUndetectable(bool onoff)
	{
		if (m_troop != null)
			m_troop.SetUndetectable(onoff);
	}

	public void SetAuraDamageBuffed(bool onoff, double duration, float damageBonus)
	{
		if (m_troop != null)
			m_troop.SetAuraDamageBuffed(duration, damageBonus);
	}

	/// <summary>
	/// Alerted carries separate attack and movement speed bonuses, read back through
	/// AlertedAttackSpeedBonus and AlertedMovementSpeedBonus.
	/// </summary>
	public void SetAlerted(double duration, float attackSpeedBonus, float movementSpeedBonus)
	{
		if (m_troop != null)
			m_troop.SetAlerted(duration, attackSpeedBonus, movementSpeedBonus);
	}

	public bool IsAlerted()
	{
		if (m_troop != null)
			return m_troop.IsAlerted();

		return false;
	}

	public float AlertedAttackSpeedBonus()
	{
		if (m_troop != null)
			return m_troop.AlertedAttackSpeedBonus();

		return 0f;
	}

	public float AlertedMovementSpeedBonus()
	{
		if (m_troop != null)
			return m_troop.AlertedMovementSpeedBonus();

		return 0f;
	}

	//generic suppression interface
	public bool IsSuppressed()
	{
		// The first present helper in the order troop, cannon, area damage, defender factory gives
		// the answer; an entity with more than one of them reports only the first one's state.
		if (m_troop != null) return m_troop.IsSuppressed();
		if (m_cannon != null) return m_cannon.IsSuppressed();
		if (m_doDamageAoE != null) return m_doDamageAoE.IsSuppressed();
		if (m_defenderFactory != null) return m_defenderFactory.IsSuppressed();

		return false;
	}

	/// <summary>
	/// Suppression damage and speed exist on troops only; buildings are suppressed through
	/// SetSuppressed further down, which takes a duration and an int amount instead.
	/// </summary>
	public float GetSuppressionDamage()
	{
		if (m_troop != null) return m_troop.GetSuppressionDamage();

		return 0f;
	}

	public float GetSuppressionSpeed()
	{
		if (m_troop != null) return m_troop.GetSuppressionSpeed();

		return 0f;
	}

	/// <summary>
	/// Starting and stopping suppression reaches troops only; a building passed here stays
	/// unchanged.
	/// </summary>
	public void StartSuppression(double duration, float damage, float speed)
	{
		if (m_troop != null) m_troop.StartSuppression(duration, damage, speed);
	}

	public void StopSuppression()
	{
		if (m_troop != null) m_troop.StopSuppression();
	}

	//troop conversion
	/// <summary>
	/// Do the conversion process.
	/// </summary>
	/// <param name="convertReduction">The percentage reduction to the convert time.</param>
	public void DoConvert(float convertReduction)
	{
		// The reduction is handed to the troop helper as given; ConvertReduction below reads the
		// troop's current value back.
		if (m_troop != null)
			m_troop.DoConvert(convertReduction);
	}
	
	public void SwitchToDefense()
	{
		m_troop.SwitchToDefense();
	}

	/// <summary>
	/// Quick march is a troop state; every entity without a troop helper reads as not marching with
	/// a bonus of 0.
	/// </summary>
	public bool IsQuickMarch()
	{
		if (m_troop != null)
			return m_troop.IsQuickMarch();

		return false;
	}

	/// <summary>
	/// speedBonus defaults to 1 and showEffect to true, so a call with only a duration uses those
	/// values.
	/// </summary>
	public void StartQuickMarch(double duration, float speedBonus = 1f, bool showEffect = true)
	{
		if (m_troop != null)
			m_troop.StartQuickMarch(duration, speedBonus, showEffect);
	}

	public void StopQuickMarch()
	{
		if (m_troop != null)
			m_troop.StopQuickMarch();
	}

	/// <summary>
	/// Gets the quick march bonus.
	/// </summary>
	public float GetQuickMarchBonus()
	{
		if (m_troop != null)
			return m_troop.GetQuickMarchBonus();

		return 0f;
	}

	/// <summary>
	/// Gets the convert reduction.
	/// </summary>
	public float ConvertReduction()
	{
		if (m_troop != null)
			return m_troop.ConvertReduction();
		
		return 0f;
	}

	//generic lockdown interface
	public bool IsLockdown()
	{
		// Lockdown state is read from the first present defensive helper in this order; troops
		// have no lockdown state and fall through to false.
		if (m_cannon != null) return m_cannon.IsLockdown();
		if (m_doDamageAoE != null) return m_doDamageAoE.IsLockdown();
		if (m_defenderFactory != null) return m_defenderFactory.IsLockdown();
		if (m_general != null) return m_general.IsLockdown();
		if (m_generalDefender != null) return m_generalDefender.IsLockdown();
		if (m_donatedDefenders != null) return m_donatedDefenders.IsLockdown();
		if (m_mongolGeneral != null) return m_mongolGeneral.IsLockdown();
		if (m_eventGeneralBuilding != null) return m_eventGeneralBuilding.IsLockdown();

		return false;
	}

	public bool CanBeLockDowned()
	{
		// The ignore_lockdown tag wins over every helper, so a tagged cannon still reports false
		// here.
		if (HasTag(TagEnum.ignore_lockdown)) return false;

		// Any one of these eight helpers makes the entity lockable; the list matches the helpers
		// SetLockdown applies to, and IsLockdown asks the same ones.
		if (m_cannon != null) return true;
		if (m_doDamageAoE != null) return true;
		if (m_defenderFactory != null) return true;
		if (m_general != null) return true;
		if (m_generalDefender != null) return true;
		if (m_mongolGeneral != null) return true;
		if (m_donatedDefenders != null) return true;
		if (m_eventGeneralBuilding != null) return true;

		return false;
	}

	public void SetLockdown(bool onoff, bool bIsBlitzkrieg, double duration)
	{
		// bApplied records whether any helper took the lockdown, so effects are played and timed
		// only on entities that can be locked down.
		bool bApplied = false;
		// Unlike the getters, every present helper receives the lockdown, so an entity with both a
		// cannon and an area damage helper is locked on both.
		if (m_cannon != null) { m_cannon.SetLockdown(onoff, duration); bApplied = true; }
		if (m_doDamageAoE != null) { m_doDamageAoE.SetLockdown(onoff, duration); bApplied = true; }
		if (m_defenderFactory != null) { m_defenderFactory.SetLockdown(onoff, duration); bApplied = true; }
		if (m_general != null) { m_general.SetLockdown(onoff, duration); bApplied = true; }
		if (m_generalDefender != null) { m_generalDefender.SetLockdown(onoff, duration); bApplied = true; }
		if (m_mongolGeneral != null) { m_mongolGeneral.SetLockdown(onoff, duration); bApplied = true; }
		if (m_donatedDefenders != null) { m_donatedDefenders.SetLockdown(onoff, duration); bApplied = true; }
		if (m_eventGeneralBuilding != null) { m_eventGeneralBuilding.SetLockdown(onoff, duration); bApplied = true; }

		//par fx
		if (bApplied)
		{
			// The two effects replace each other: a blitzkrieg lockdown stops the plain lockdown
			// effect before playing its own, and the other way round, so at most one of them
			// shows.
			if (onoff)
			{
				if (bIsBlitzkrieg)
				{
					StopParticle(TagEnum.lockdown_debuff);
					PlayParticle(TagEnum.onslaught_debuff);
				}
				else
				{
					StopParticle(TagEnum.onslaught_debuff);
					PlayParticle(TagEnum.lockdown_debuff);
				}
			}

			// The stop is scheduled with the lockdown's duration whenever any helper took the
			// call, including a call with onoff false; e.g. a blitzkrieg lockdown of 8 seconds
			// stops onslaught_debuff 8 seconds later.
			Util.WaitSeconds((float)duration, delegate()
			{
				if (bIsBlitzkrieg)
				{
					StopParticle(TagEnum.onslaught_debuff);
				}
				else
				{
					StopParticle(TagEnum.lockdown_debuff);
				}

			});
		}
	}

	//generic suppression interface
	public void SetSuppressed(double duration, int amount)
	{
		// The building form of suppression goes to all three present helpers; troops are
		// suppressed through StartSuppression instead.
		if (m_cannon != null) m_cannon.SetSuppressed(duration, amount);
		if (m_defenderFactory != null) m_defenderFactory.SetSuppressed(duration, amount);
		if (m_doDamageAoE != null) m_doDamageAoE.SetSuppressed(duration, amount);
	}

	//donated troop
	public void ClearDonatedTroops()
	{
		// Only the town hall keeps donated troops; the call does nothing on any other entity.
		if (m_townHall != null) m_townHall.ClearDonatedTroops();
	}

	public bool HasDonatedTroops()
	{
		// The town hall is asked first; a donated troops marker is asked only when the entity has
		// no town hall helper.
		if (m_townHall != null) return m_townHall.HasDonatedTroops();
		if (m_donatedTroopsMarker != null) return m_donatedTroopsMarker.HasDonatedTroops();

		return false;
	}

	/// <summary>
	/// Master and minion links are kept on the troop helper; HasTroopMaster and GetTroopMaster read
	/// them back and answer false and null on non-troops.
	/// </summary>
	public void SetTroopMaster(EntityController master)
	{
		if (m_troop != null)
			m_troop.SetMaster(master);
	}

	/// <summary>
	/// The replay flag is stored on the troop helper only, so IsMinionInReplay is false for any
	/// entity without one.
	/// </summary>
	public void SetIsMinionInReplayFlag(bool b)
	{
		if(this.m_troop != null)
			this.m_troop.SetIsMinionInReplayFlag(b);
	}

	public bool IsMinionInReplay()
	{
		if (this.m_troop != null)
			return this.m_troop.IsMinionInReplay();
		return false;
	}

	public bool HasTroopMaster()
	{
		if(this.m_troop != null)
			return this.m_troop.HasMaster();
		return false;
	}

	public EntityController GetTroopMaster()
	{
		if (this.m_troop != null)
			return this.m_troop.GetTroopMaster();
		return null;
	}

	//minion
	public void OnMinionDeath(EntityController ec)
	{
		// Minion deaths and spawns are reported to the master's troop helper, which tracks its
		// minions.
		if (m_troop != null) m_troop.OnMinionDeath(ec);
	}

	public void OnMinionSpawn(EntityController ec)
	{
		if (m_troop != null) m_troop.OnMinionSpawn(ec);
	}

	public void DirectMinionsToAttack(EntityController ec)
	{
		if (m_troop != null) m_troop.DirectMinionsToAttack(ec);
	}

	/// <summary>
	/// The town hall returns its own list; a donated defenders building returns the list from its
	/// owner's player model; anything else returns null, not an empty list, so callers must check
	/// for null.
	/// </summary>
	public List<TroopModel> GetDonatedTroops()
	{
		if (m_townHall != null) return m_townHall.GetDonatedTroops();
		if (m_donatedDefenders != null) return pm.GetDonatedTroops2();

		return null;
	}

	public void OnDonatedTroopDeath(EntityController ec)
	{
		if (m_townHall != null) m_townHall.OnDonatedTroopDeath(ec);
	}

	public void AddLoot(TagEnum key, int amount)
	{
		if (m_worldWarLoot != null) m_worldWarLoot.AddLoot(key, amount);
	}

	/// <summary>
	/// Only a troop can answer true: it has a current target and that target's own current target
	/// is this entity, i.e. the two are fighting each other.
	/// </summary>
	public bool IsBeingAttackedByTheirTarget()
	{
		if (m_troop != null && GetCurrentTarget() != null)
			return GetCurrentTarget().GetCurrentTarget() == this;

		return false;
	}

	public bool CanBeTaunted()
	{
		// The cannon helper is asked before the troop helper; only the first present one answers.
		if (m_cannon != null) return m_cannon.CanBeTaunted();
		if (m_troop != null) return m_troop.CanBeTaunted();

		return false;
	}
	
	public void Taunt(EntityController taunter)
	{
		// Unlike CanBeTaunted, both present helpers receive the taunt.
		if (m_cannon != null) m_cannon.Taunt(taunter);
		if (m_troop != null) m_troop.Taunt(taunter);
	}

	public PlayerID GetOwnerPlayerId()
	{
		// Reads the id straight from the owner's player model, with no check that the entity has
		// an owner.
		return this.pm.id;
	}

	public void AddDonatedTroop(TroopModel model)
	{
		if (m_townHall != null) m_townHall.AddDonatedTroop(model);
	}

	public bool CanBeAttacked(EntityController attacker = null)
	{
		// Being attackable is the first gate; an entity without the attackable tag is never a
		// target, whatever its helpers say.
		if (!m_tag.HasTag(TagEnum.attackable)) return false;	// building still under construction or shared menu background
		// This entity is known to have the attackable tag at this point, so the XOR is true only
		// when the attacker lacks it; an attacker that carries the attackable tag gets false here.
		if (attacker != null && !(Tag.HasTag(attacker, TagEnum.attackable) ^ m_tag.HasTag(TagEnum.attackable))) return false;

		// Building and troop helpers have the final say; other entities fall back to the
		// attack_lootable tag below.
		if (m_building != null) return m_building.CanBeAttacked();
		if (m_troop != null) return m_troop.CanBeAttacked();

		return HasTag(TagEnum.attack_lootable);	//use tag to determine
	}

	public bool CanBeNuked()
	{
		if (CanBeAttacked() || m_tag.HasTag(TagEnum.wall)) return true;	//it goes without saying that a wall segment can obviously be attacked but we want it in its own category since we want to exclude it from the song and dance when it comes to troop targeting/aoe/etc
		return false;
	}

	/// <summary>
	/// Only defender factories and cannons count as area sources, whatever other damage helpers the
	/// entity has.
	/// </summary>
	public bool IsAoeSource()
	{
		if (m_defenderFactory != null || m_cannon != null) return true;

		return false;
	}

	//gets min range (primarily for cannon and the textures that get shown to a user)
	public float GetMinRange()
	{
		// Only cannons have a minimum range; every other entity reports 0, so
		// ShowRangeRadiusGraphic draws its inner ring with scale 0.
		if (m_cannon != null) return m_cannon.GetMinRange();

		return 0f;
	}		

	//gets the attack radius (if it has any)
	public float GetRange()
	{
		// The first present helper in this order gives the range; e.g. an entity with both an area
		// damage and a cannon helper reports the area damage range. Troops read the attackRadius
		// field directly.
		if (m_doDamageAoE != null) return m_doDamageAoE.GetRange();
		if (m_cannon != null) return m_cannon.GetRange();
		if (m_defenderFactory != null) return m_defenderFactory.GetRange();
		if (m_general != null) return m_general.GetRange();
		if (m_generalDefender != null) return m_generalDefender.GetRange();
		if (m_boost != null) return m_boost.GetRange();
		if (m_trap != null) return m_trap.GetRange();
		if (m_wonder != null) return m_wonder.GetRange();
		if (m_spellMarker != null) return m_spellMarker.GetRange();
		if (m_donatedDefenders != null) return m_donatedDefenders.GetRange();
		if (m_heal != null) return m_heal.GetRange();
		if (m_mongolGeneral != null) return m_mongolGeneral.GetRange();
		if (m_powerPlant != null) return m_powerPlant.GetRange();
		if (m_troop != null) return m_troop.attackRadius;
		if (m_eventGeneralBuilding != null) return m_eventGeneralBuilding.GetRange();
		if (m_decoyTrap != null) return m_decoyTrap.GetRange();
		if (m_bastion != null) return m_bastion.GetRange();
		
		return 0f;
	}

	public void SetActiveGeneral(TagEnum general)
	{
		// Each of the three general helpers present receives the general; none of them is skipped
		// because another answered.
		if (m_general != null) m_general.SetActiveGeneral(general);
		if (m_generalDefender != null) m_generalDefender.SetActiveGeneral(general);
		if (m_mongolGeneral != null) m_mongolGeneral.SetActiveGeneral(general);
	}

	public void DeactivateGeneral()
	{
		// The mongol helper's method is singular (DeactivateGeneral), while the other two
		// deactivate all their generals.
		if (m_general != null) m_general.DeactivateGenerals();
		if (m_generalDefender != null) m_generalDefender.DeactivateGenerals();
		if (m_mongolGeneral != null) m_mongolGeneral.DeactivateGeneral();
	}

	public bool IsGeneralOnCooldown(TagEnum general)
	{
		// Cooldown, expedition and timing queries for generals read only the castle's general
		// helper; a general defender building answers false or 0.
		if (m_general != null) return m_general.IsGeneralOnCooldown(general);

		return false;
	}

	public bool IsGeneralOnExpedition(TagEnum general)
	{
		if (m_general != null) return m_general.IsGeneralOnExpedition(general);

		return false;
	}

	public bool IsGeneralOnActiveExpedition(TagEnum general)
	{
		if (m_general != null) return m_general.IsGeneralOnActiveExpedition(general);

		return false;
	}

	public bool IsGeneralOnLoadingExpedition(TagEnum general)
	{
		if (m_general != null) return m_general.IsGeneralOnLoadingExpedition(general);

		return false;
	}

	public List<TagEnum> GetActiveGenerals()
	{
		// A fresh empty list is returned when neither helper is present, so callers may iterate or
		// add to the result without a null check.
		if (m_general != null) return m_general.GetActiveGenerals();
		if (m_generalDefender != null) return m_generalDefender.GetActiveGenerals();

		return new List<TagEnum>();
	}

	public int GetGeneralsInCastle()
	{
		// The castle's general helper is asked before the general defender helper; only the first
		// present one counts.
		if (m_general != null) return m_general.GetGeneralsInCastle();
		if (m_generalDefender != null) return m_generalDefender.GetGeneralsInCastle();

		return 0;
	}

	public List<TagEnum> GetWorldWarGenerals()
	{
		if (m_general != null) return m_general.GetWorldWarGenerals();

		return new List<TagEnum>();
	}

	public void SetActiveWorldWarGeneral(TagEnum general)
	{
		// Both general helpers present get the world war general, so the castle and a defender
		// building stay in step.
		if (m_general != null) m_general.SetActiveWorldWarGeneral(general);
		if (m_generalDefender != null) m_generalDefender.SetActiveWorldWarGeneral(general);
	}

	public void RemoveActiveWorldWarGeneral(TagEnum general)
	{
		if (m_general != null) m_general.RemoveActiveWorldWarGeneral(general);
		if (m_generalDefender != null) m_generalDefender.RemoveActiveWorldWarGeneral(general);
	}

	public TagEnum GetActiveMongolGeneral()
	{
		// Without a mongol general helper the answer is TagEnum.NULL, meaning no general is
		// active.
		if (m_mongolGeneral != null) return m_mongolGeneral.GetActiveMongolGeneral();

		return TagEnum.NULL;
	}

	public double GetGeneralCooldownStartTime(TagEnum general)
	{
		if (m_general != null) return m_general.GetGeneralCooldownStartTime(general);

		return 0d;
	}

	public double GetGeneralMaxCooldown(TagEnum general)
	{
		if (m_general != null) return m_general.GetGeneralMaxCooldown(general);

		return 0d;
	}

	public double GetGeneralCooldownRemainingTime(TagEnum general)
	{
		if (m_general != null) return m_general.GetGeneralCooldownRemainingTime(general);

		return 0d;
	}

	public void StartGeneralCooldown(TagEnum general, int percent)
	{
		// percent is handed to the general helper unchanged; what range it expects is set there.
		if (m_general != null) m_general.StartGeneralCooldown(general, percent);
	}

	public void FinishGeneralCooldown(TagEnum general)
	{
		if (m_general != null) m_general.FinishGeneralCooldown(general);
	}

	public void DeactivateAndRecooldownGeneral(TagEnum general, int percent)
	{
		// Both present general helpers receive the call, unlike the queries above, which read only
		// the castle.
		if (m_general != null) m_general.DeactivateAndRecooldownGeneral(general, percent);
		if (m_generalDefender != null) m_generalDefender.DeactivateAndRecooldownGeneral(general, percent);
	}

	public bool ShouldGeneralDefend()
	{
		if (m_general != null) return m_general.ShouldGeneralDefend();
		// A mongol general building always defends; no setting is kept for it, and
		// SetGeneralDefend reaches only the castle's helper.
		if (m_mongolGeneral != null) return true;

		return false;
	}

	public void SetGeneralDefend(bool shouldDefend)
	{
		if (m_general != null) m_general.SetGeneralDefend(shouldDefend);
	}

	public int GetBoostAmount(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		// A boost building is asked before a wonder; the effect parameter is not passed on to
		// either.
		if (m_boost != null) return m_boost.GetBoostAmount(key);
		if (m_wonder != null) return m_wonder.GetBoostAmount(key);

		return 0;
	}

	public int GetLotusTempleBoostAmount(TagEnum resourceKey)
	{
		// Lotus temple boosts are read from the wonder helper only.
		if (m_wonder != null) return m_wonder.GetLotusTempleBoostAmount(resourceKey);

		return 0;
	}

	//power plant
	public int GetPowerPlantBaseEffect(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		// Base and boosted effects are read straight from the power plant helper, with no default
		// for entities without one.
		return m_powerPlant.GetBaseAmount(key, effect);
	}

	public int GetPowerPlantBoostedEffect(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		return m_powerPlant.GetBoostedAmount(key, effect);
	}

	public bool IsBoosted()
	{
		// A power plant is asked before a vault; an entity with neither reads as not boosted.
		if (m_powerPlant != null) return m_powerPlant.IsBoosted();
		if (m_vault != null) return m_vault.IsBoosted();
		return false;
	}

	public bool IsABoost()
	{
		// True for any entity with a boost helper, whatever that boost's state or remaining time.
		if (m_boost != null) return true;

		return false;
	}

	public double GetBoostTimeRemaining()
	{
		if (m_boost != null) return m_boost.GetBoostTimeRemaining();

		return 0f;
	}

	public bool HasDefenseUsesRemaining()
	{
		if (m_boost != null) return m_boost.HasDefenseUsesRemaining();

		return false;
	}

	//updates defense side
	public void UpdateDefenseUses()
	{
		// Both boosts and power plants count defense uses; attack uses below are counted by boosts
		// only.
		if (m_boost != null) m_boost.UpdateDefenseUses();
		if (m_powerPlant != null) m_powerPlant.UpdateDefenseUses();
	}

	//updates attack side
	public void UpdateAttackUses()
	{
		if (m_boost != null) m_boost.UpdateAttackUses();
	}

	public bool IsEventBuilding()
	{
		// Event buildings and traveling merchants are recognised by their helpers, event troops by
		// a tag.
		return m_eventBuilding != null;
	}

	public bool IsEventTroop()
	{
		return HasTag(TagEnum.event_troop);
	}

	public bool IsTravelingMerchant()
	{
		return m_travelingMerchant != null;
	}

	public int GetEventExtraDonationCap()
	{
		// Event donation buildings add their amount to the donation cap; everything else adds 0.
		if (m_eventDonateBuilding != null) return m_eventDonateBuilding.GetAmount();

		return 0;
	}

	public int GetHarvestCapUnBoosted()
	{
		// Each harvest query asks the same four sources in this order: client harvest, server
		// harvest, gatherable, huntable. Only the first present one answers.
		if (m_harvest != null) return m_harvest.GetMaxResourceAmountUnBoosted();
		if (m_serverHarvest != null) return m_serverHarvest.GetMaxResourceAmountUnBoosted();
		if (m_gatherable != null) return m_gatherable.GetMaxResourceAmountUnBoosted();
		if (m_huntable != null) return m_huntable.GetMaxRewardAmountUnBoosted();

		return 0;
	}

	public float GetHarvestTimeUnBoosted()
	{
		if (m_harvest != null) return m_harvest.GetBaseMaxResourceRate();
		if (m_serverHarvest != null) return m_serverHarvest.GetBaseMaxResourceRate();
		if (m_gatherable != null) return m_gatherable.GetGatherTimeUnboosted();
		if (m_huntable != null) return m_huntable.GetTotalHarvestTimeUnBoosted();

		return 0f;
	}

	public int GetHarvestAmount()
	{
		if (m_harvest != null) return m_harvest.GetMaxResourceAmount();
		if (m_serverHarvest != null) return m_serverHarvest.GetMaxResourceAmount();
		if (m_gatherable != null) return m_gatherable.GetRewardAmount();
		if (m_huntable != null) return m_huntable.GetRewardAmount();

		return 0;
	}

	public float GetHarvestTime()
	{
		if (m_harvest != null) return m_harvest.GetMaxResourceRate();
		if (m_serverHarvest != null) return m_serverHarvest.GetMaxResourceRate();
		if (m_gatherable != null) return m_gatherable.GetGatherTime();
		if (m_huntable != null) return m_huntable.GetTotalHarvestTime();

		return 0f;
	}

	public double GetDuration()
	{
		// Duration is kept by event buildings and traveling merchants; boosts have their own
		// GetOriginalBoostDuration.
		if (m_eventBuilding != null) return m_eventBuilding.GetDuration();
		if (m_travelingMerchant != null) return m_travelingMerchant.GetDuration();

		return 0d;
	}

	public double GetOriginalBoostDuration()
	{
		if (m_boost != null) return m_boost.GetOriginalDuration();

		return 0d;
	}

	public void SetDuration(double durationMinutes, bool isGlobalExpiration = false)
	{
		// Both helpers are set when present, unlike GetDuration, which reads only event buildings
		// and merchants.
		if (m_eventBuilding != null) m_eventBuilding.SetDuration(durationMinutes, isGlobalExpiration);
		if (m_boost != null) m_boost.SetDuration(durationMinutes, isGlobalExpiration);
	}

	public void AddDuration(double duration)
	{
		// Only event buildings can be extended; boosts take extra time through AddEventStats
		// instead.
		if (m_eventBuilding != null) m_eventBuilding.AddDuration(duration);
	}

	public void SetEventStats(int uses, double duration)
	{
		if (m_boost != null) m_boost.SetEventStats(uses, duration);
	}

	public void AddEventStats(int uses, double duration)
	{
		if (m_boost != null) m_boost.AddEventStats(uses, duration);
	}

	public bool IsDamaged()
	{
		// Both values are rounded before comparing, so a loss under half a point does not count;
		// e.g. 99.6 of 100 rounds to 100 and the entity is not damaged, while 99.4 rounds to 99
		// and is.
		int currentHealth = Mathf.RoundToInt(GetHealth());
		int maxHealth = Mathf.RoundToInt(GetMaxHealth());

		if (currentHealth < maxHealth)
			return true;

		return false;
	}

	public bool IsDead()
	{
		// The whole check is guarded, so a helper that fails while the entity is being torn down
		// makes the entity count as dead instead of passing the exception to the caller.
		try
		{
			//ok problematic way to grapple is a state command will have an entity 'layercake' or some other event that changes the state
			//then in th middle of doing initialization a server event comes in and destroys the entity so i'll check for null
			//there (even though it shouldn't happen
			 if (gameObject == null || !gameObject.activeSelf) return true;

			// The first present helper decides; an entity with none of them and still active
			// counts as alive.
			if (m_building != null) return m_building.IsDead();
			if (m_troop != null) return m_troop.IsDead();
			if (m_fauna != null) return m_fauna.IsDead();
			if (m_goodyHut != null) return m_goodyHut.IsDead();
			if (m_caravanLoot != null) return m_caravanLoot.IsDead();
		}
		catch (Exception e) 
		{
			// m_errorSent limits the log to the first failure for this entity, so a check that
			// runs every frame does not flood the log.
			if (!m_errorSent) 
			{
				DBG.Log("Exception in EC.IsDead() found. e=" + e, DBG.LogSeverity.ERROR);
				m_errorSent = true;
			}

			// Any exception makes the entity count as dead, so callers stop targeting or updating
			// it.
			return true;	//unknown but it must be set to dead
		}

		// Reached only by an active object whose helpers all are absent, such as a plain
		// decoration, which counts as alive.
		return false;
	}

	public bool IsStealth()
	{
		if (m_troop != null)
			return m_troop.IsStealth();

		return false;
	}

	public bool KillTroop()
	{
		//in some cases we have already destroyed ourselves so just return true
		if (gameObject == null || !gameObject.activeSelf) return true;

		// The troop helper does the killing; a non-troop entity that is still active is left as it
		// is.
		if (m_troop != null)
			m_troop.KillTroop();

		// true means the object was already gone or inactive; killing an active troop still
		// returns false.
		return false;
	}

	public bool IsTrapSpent()
	{
		// Trap queries return false, 0 or TagEnum.NULL on any entity without a trap helper, so
		// they can be asked of any building.
		if (m_trap != null) return m_trap.IsTrapSpent();
		
		return false;
	}

	public bool IsTrapFired()
	{
		if (m_trap != null) return m_trap.IsTrapFired();
		
		return false;
	}
	
	public bool IsTrapDisarmed()
	{
		if (m_trap != null) return m_trap.IsTrapDisarmed();
		
		return false;
	}

	public void DisarmTrap()
	{
		if (m_trap != null) m_trap.Disarm();
	}

	public void GiveHighlight(string glowType)
	{
		// The glow type string is handed to the trap helper as given; HasHighlight and
		// HasDisarmHighlight read the matching state back.
		if (m_trap != null) m_trap.GiveHighlight(glowType);
	}

	public bool HasHighlight()
	{
		if (m_trap != null) return m_trap.HasHighlight();
		
		return false;
	}

	public void GiveDisarmHighlight(string glowType)
	{
		if (m_trap != null) m_trap.GiveDisarmHighlight(glowType);
	}

	public bool HasDisarmHighlight()
	{
		if (m_trap != null) return m_trap.HasDisarmHighlight();
		
		return false;
	}
	
	public int GetSlow()
	{
		// Slow comes from the first present of trap, wonder and bastion, the same order ShouldSlow
		// uses.
		if (m_trap != null) return m_trap.GetSlow();
		if (m_wonder != null) return m_wonder.GetSlow();
		if (m_bastion != null) return m_bastion.GetSlow();

		return 0;
	}

	public int GetWallLevel()
	{
		// Entities without a bastion report wall level 1, not 0, so a level-based lookup still
		// gets a valid level.
		if (m_bastion != null) return m_bastion.GetWallLevel();

		return 1;
	}

	//returns the amount of damage reduction that would be dished out to a target that hits this trap
	public int GetDamageReduction()
	{
		// Only traps reduce damage here; troop-specific percentages come from the troop damage
		// reduction helper below.
		if (m_trap != null) return m_trap.GetDamageReduction();

		return 0;
	}


	public bool HasTroopDamageReduction()
	{
		// True only when the entity carries that helper; GetPercentReduction returns 0 without it.
		return m_troopDamageReductionHelper != null;
	}

	/// <summary>
	/// The percent a trap will reduce the damage by per troop
	/// </summary>
	public float GetPercentReduction(TagEnum troop)
	{
		if (m_troopDamageReductionHelper != null) return m_troopDamageReductionHelper.GetPercentReduction(troop);

		return 0f;
	}

	public void OnDeath()
	{
		// TagEnum.NULL stops every looped particle on the entity before the helpers run, so buffs
		// and debuffs do not keep playing on a dead entity.
		StopParticle(TagEnum.NULL);

		// Every present helper is told in turn; the display, health bar and ammo bar are among
		// them, so all of them clear their state in the same call.
		if (m_building != null) m_building.OnDeath();
		if (m_troop != null) m_troop.OnDeath();
		if (m_gateControlHelper != null) m_gateControlHelper.OnDeath();
		if (m_ammoBar != null) m_ammoBar.OnKilled();
		if (display != null) display.OnDeath();
		if (m_wall != null) m_wall.OnKilled();
		if (m_gate != null) m_gate.OnKilled();
		if (m_fauna != null) m_fauna.OnKilled();
		if (m_healthBar != null) m_healthBar.OnDeath();
		if (m_garrisonedDefender != null) m_garrisonedDefender.OnKilled();
		if (m_rotatingShooter != null) m_rotatingShooter.OnKilled();
		if (m_powerPlant != null) m_powerPlant.OnKilled();
		if (m_partisan != null) m_partisan.OnKilled();
		if (m_decoyTroopHelper != null) m_decoyTroopHelper.OnKilled();
		if (m_decoyTrap != null) m_decoyTrap.OnKilled();
		if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.OnKilled();
	}

	public void NotifyDecoyKilled()
	{
		// Called on the trap that spawned the decoy; there is no null check, so only entities with
		// a trap helper may be told.
		m_trap.CleanupDecoy();
	}

	public bool ShouldSlow()
	{
		// Slow is checked in the same order as GetSlow, so the helper that decides whether to slow
		// also gives the amount.
		if (m_trap != null) return m_trap.ShouldSlow();
		if (m_wonder != null) return m_wonder.ShouldSlow();
		if (m_bastion != null) return m_bastion.ShouldSlow();

		return false;
	}

	public bool ShouldDamageReduction()
	{
		if (m_trap != null) return m_trap.ShouldDamageReduction();

		return false;
	}

	public int GetRearmCost()
	{
		// Rearm cost and the resource it is paid in come from the trap; non-traps report 0 and
		// TagEnum.NULL.
		if (m_trap != null) return m_trap.GetRearmCost();
		
		return 0;
	}

	public TagEnum GetRearmKey()
	{
		if (m_trap != null) return m_trap.GetRearmKey();
		
		return TagEnum.NULL;
	}

	public void RearmTrap()
	{
		if (m_trap != null)
			m_trap.RearmTrap();
	}

	public void FreeRearmTrap()
	{
		// The free rearm goes to the trap helper, which decides what it skips compared with
		// RearmTrap.
		if (m_trap != null)
		{
			m_trap.FreeRearmTrap();
		}
	}

	public int GetNumberBattlesSinceTriggered()
	{
		if (m_trap != null) return m_trap.GetNumberBattlesSinceTriggered();
		
		return 0;
	}

	public void ResetRearmCost()
	{
		if (m_trap != null) m_trap.ResetRearmCost();
	}

	public bool IsFleeing()
	{
		// Only fauna can flee; troops and buildings always read false here.
		if (m_fauna != null) return m_fauna.IsFleeing();
		
		return false;
	}

	public void SwitchTarget(EntityController newTarget)
	{
		// Targets are kept only by troop helpers; calling on a building changes nothing and
		// GetCurrentTarget then returns null.
		if (m_troop != null) m_troop.SetTarget(newTarget);
	}

	public EntityController GetCurrentTarget()
	{
		if (m_troop != null) return m_troop.GetCurrentTarget();
		
		return null;
	}

	public int GetInitialBattleResourcesAvailable(TagEnum type)
	{
		// Initial battle resources come from harvest, resource container or caravan loot, in that
		// order; road loot has its own query below.
		if (m_harvest != null) return m_harvest.GetInitialBattleResourcesAvailable(type);
		if (m_resourceContainer != null) return m_resourceContainer.GetInitialBattleResourcesAvailable(type);
		if (m_caravanLoot != null) return m_caravanLoot.GetInitialBattleResourcesAvailable(type);
		
		return 0;
	}

	public int GetInitialBattleRoadResourcesAvailable(TagEnum type)
	{
		if (m_roadLoot != null) return m_roadLoot.GetInitialBattleResourcesAvailable(type);
		
		return 0;
	}

	public int GetFillPercent()
	{
		// Fill percent is read from the client harvest helper only; server harvest buildings
		// report 0.
		if (m_harvest != null)
			return m_harvest.GetFillPercent();
		return 0;
	}

	// forwarded to the helper that owns the behaviour
	public void ActivateTroopSpell(TagEnum spellType, Action OnComplete, bool fromServer = false) { if (m_troopSpellContainer != null) m_troopSpellContainer.ActivateTroopSpell(spellType, OnComplete, fromServer); }
	/// <summary>
	/// The forwarders from here on share one rule: with the named helper present the call is passed
	/// through unchanged, and without it commands do nothing while queries give false, 0,
	/// TagEnum.NULL, null or an empty collection.
	/// </summary>
	public void AddTend() { if (m_tend != null) m_tend.AddTend(); }
	public void AddTroop(TagEnum type) { if (m_troopContainer != null) m_troopContainer.AddTroop(type); }
	public void AddTroopToCamp(EntityController troop) { if (m_troopCamp != null) m_troopCamp.AddTroopToCamp(troop); }
	public bool AtMaxUpgrades() { if (m_upgrade != null) return m_upgrade.AtMaxUpgrades(); return false; }
	public bool CanActivateTroopSpells() { if (m_troopSpellContainer != null) return m_troopSpellContainer.CanActivateTroopSpells(); return false; }
	public bool CanActivateUnavailableExpedition() { if (m_port != null) return m_port.CanActivateUnavailableExpedition(); return false; }
	public bool CanBuyThroughAll() { if (m_university != null) return m_university.CanBuyThroughAll(); return false; }
	public bool CanClear() { if (m_expansion != null) return m_expansion.CanClear(); return false; }
	public bool CanCreateRecipe(string recipeName) { if (m_trade != null) return m_trade.CanCreateRecipe(recipeName); return false; }
	public bool CanPlaceSelection() { if (m_expandSelection != null) return m_expandSelection.CanPlaceSelection(); return false; }
	public bool CanResearchWithoutCheckingResource(MasterySkillConfig config) { if (m_university != null) return m_university.CanResearchWithoutCheckingResource(config); return false; }
	public bool CanStartLibraryResearch(string tech) { if (m_library != null) return m_library.CanStartLibraryResearch(tech); return false; }
	/// <summary>
	/// Both overloads check by tech id, so the string and TechConfig forms give the same answer for
	/// the same tech.
	/// </summary>
	public bool CanStartLibraryResearch(TechConfig tech) { return CanStartLibraryResearch(tech.id); }
	public bool CanUseConsumable(TagEnum id, int level) { if (m_archiveHelper != null) return m_archiveHelper.CanUseConsumable(id, level); return false; }
	public void CancelCurrentSpeedUpRequest() { if (m_tend != null) m_tend.CancelCurrentSpeedUpRequest(); }
	/// <summary>
	/// Gates and draggable purchases can both be cancelled; each present helper cancels its own
	/// part.
	/// </summary>
	public void CancelPurchase()
	{
		if (m_gate != null) m_gate.CancelPurchase();
		if (m_draggablePurchase != null) m_draggablePurchase.CancelPurchase();
	}
	public TagEnum CapStat() { if (m_troopFactory != null) return m_troopFactory.CapStat(); return TagEnum.NULL; }
	public void ChargeBattleUse() { if (m_activation != null) m_activation.ChargeBattleUse(); }
	public void ChargeUse() { if (m_activation != null) m_activation.ChargeUse(); }
	public bool CheckMasterySkillRequirement(MasterySkillConfig skill) { if (m_university != null) return m_university.CheckMasterySkillRequirement(skill); return false; }
	public void ClaimExpedition(int idx, bool instantFinish) { if (m_port != null) m_port.ClaimExpedition(idx, instantFinish); }
	public void DeactivateTroopSpell(TagEnum spellType, Action OnComplete, bool fromServer = false) { if (m_troopSpellContainer != null) m_troopSpellContainer.DeactivateTroopSpell(spellType, OnComplete, fromServer); }
	public void DismissGuitarPick() { if (m_port != null) m_port.DismissGuitarPick(); }
	public void DoBuySecondLibrarySlot() { if (m_library != null) m_library.DoBuySecondLibrarySlot(); }
	public void DoBuyThroughAll() { if (m_university != null) m_university.DoBuyThroughAll(); }
	/// <summary>
	/// Every helper that reacts to a double tap gets it; on an entity with an expand selection
	/// helper the tap expands the selection.
	/// </summary>
	public void DoDoubleTapAction()
	{
		if (m_university != null) m_university.DoDoubleTapAction();
		if (m_museum != null) m_museum.DoDoubleTapAction();
		if (m_troopSpellContainer != null) m_troopSpellContainer.DoDoubleTapAction();
		if (m_troopFactory != null) m_troopFactory.DoDoubleTapAction();
		if (m_port != null) m_port.DoDoubleTapAction();
		if (m_allianceGate != null) m_allianceGate.DoDoubleTapAction();
		if (m_travelingMerchant != null) m_travelingMerchant.DoDoubleTapAction();
		if (m_travelingMerchantDebris != null) m_travelingMerchantDebris.DoDoubleTapAction();
		if (m_supplyDrop != null) m_supplyDrop.DoDoubleTapAction();
		if (m_crownDock != null) m_crownDock.DoDoubleTapAction();
		if (m_expandSelection != null) m_expandSelection.Expand();
	}
	public void DoFreeBuyThrough()
	{
		// Free buy-throughs are handled by expansions and goody huts; both run if both are
		// present.
		if (m_expansion != null) m_expansion.DoFreeBuyThrough();
		if (m_goodyHut != null) m_goodyHut.DoFreeBuyThrough();
	}
	public bool DoesSneakThroughGates() { if (m_troop != null) return m_troop.DoesSneakThroughGates(); return false; }
	/// <summary>
	/// Road buff mode is ended on the building and on its draggable placement, so a building being
	/// placed stops its buff as well.
	/// </summary>
	public void EndRoadBuffMode()
	{
		if (m_building != null) m_building.EndRoadBuffMode();
		if (m_draggablePlacement != null) m_draggablePlacement.EndRoadBuffMode();
	}
	public void EnqueueSpell(TagEnum spell) { if (m_spellFactory != null) m_spellFactory.EnqueueSpell(spell); }
	public void Fill() { if (m_activation != null) m_activation.Fill(); }
	public void FillHealth() { if (m_building != null) m_building.FillHealth(); }
	public void FinishRegenerating() { if (m_eventFillableBuilding != null) m_eventFillableBuilding.FinishRegenerating(); }
	public void ForceToBeReady()
	{
		if (m_eventSpellFactory != null) m_eventSpellFactory.ForceToBeReady();
		if (m_crownDock != null) m_crownDock.ForceToBeReady();
	}
	public void FreeFill() { if (m_activation != null) m_activation.FreeFill(); }
	/// <summary>
	/// A new empty dictionary is returned without an embassy, so the result can be read and changed
	/// freely.
	/// </summary>
	public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels() { if (m_embassy != null) return m_embassy.GetActiveCoalitionsAndLevels(); return new Dictionary<TagEnum, int>(); }
	public int GetActiveTroopSpellCount() { if (m_troopSpellContainer != null) return m_troopSpellContainer.GetActiveTroopSpellCount(); return 0; }
	public List<SpellBucket> GetActiveTroopSpells() { if (m_troopSpellContainer != null) return m_troopSpellContainer.GetActiveTroopSpells(); return new List<SpellBucket>(); }
	public int GetAgeLimit(int age) { if (m_expansion != null) return m_expansion.GetAgeLimit(age); return 0; }
	public double GetArmoryResearchTimeLeft(bool firstSlot) { if (m_armory != null) return m_armory.GetArmoryResearchTimeLeft(firstSlot); return 0d; }
	// A troop's attack radius is the same against every target; the target is accepted for callers that name it.
	public float GetAttackRadius(EntityController target = null) { if (m_troop != null) return m_troop.GetAttackRadius(); return 0f; }
	public int GetAvailableCountByTroopSpell(TagEnum spellType) { if (m_troopSpellContainer != null) return m_troopSpellContainer.GetAvailableCountByTroopSpell(spellType); return 0; }
	public float GetBattleFill() { if (m_activation != null) return m_activation.GetBattleFill(); return 0f; }
	public int GetContributionAmount() { if (m_wonder != null) return m_wonder.GetContributionAmount(); return 0; }
	public List<int> GetCurrentSkillsBeingResearched() { if (m_university != null) return m_university.GetCurrentSkillsBeingResearched(); return new List<int>(); }
	public int GetEnqueuedSpellCount() { if (m_spellFactory != null) return m_spellFactory.GetEnqueuedSpellCount(); return 0; }
	public int GetEnqueuedTroopPopulation() { if (m_troopFactory != null) return m_troopFactory.GetEnqueuedTroopPopulation(); return 0; }
	/// <summary>
	/// White is the neutral tint, so entities without a color helper draw with their own colors.
	/// </summary>
	public Color GetEntityColor() { if (m_entityColor != null) return m_entityColor.GetEntityColor(); return Color.white; }
	public double GetExpeditionTime(int idx) { if (m_port != null) return m_port.GetExpeditionTime(idx); return 0d; }
	public LocalNotif GetFarmCapNotification() { if (m_harvest != null) return m_harvest.GetFarmCapNotification(); return null; }
	public int GetFillCost() { if (m_activation != null) return m_activation.GetFillCost(); return 0; }
	public float GetFillLevel() { if (m_activation != null) return m_activation.GetFillLevel(); return 0f; }
	public TagEnum GetFillResource() { if (m_activation != null) return m_activation.GetFillResource(); return TagEnum.NULL; }
	public List<EntityController> GetFlags() { if (m_embassy != null) return m_embassy.GetFlags(); return new List<EntityController>(); }
	public int GetForceCycleCost(int idx) { if (m_port != null) return m_port.GetForceCycleCost(idx); return 0; }
	public LocalNotif GetFragmentCapNotification() { if (m_serverHarvest != null) return m_serverHarvest.GetFragmentCapNotification(); return null; }
	public LocalNotif GetGoldCapNotification() { if (m_harvest != null) return m_harvest.GetGoldCapNotification(); return null; }
	public List<EntityController> GetGroupObjects() { if (m_group != null) return m_group.GetGroupObjects(); return new List<EntityController>(); }
	public List<InfoBarData> GetInfoBarDataList(bool includeBonuses=false, bool simple=false) { if (m_selectedInfo != null) return m_selectedInfo.GetInfoBarDataList(includeBonuses, simple); return new List<InfoBarData>(); }
	public double GetLibraryResearchTimeLeft(bool firstSlot) { if (m_library != null) return m_library.GetLibraryResearchTimeLeft(firstSlot); return 0d; }
	public void GetMasterySkillRequirementDataList(MasterySkillConfig skill, List<InfoBarData> infoBarDataList) { if (m_university != null) m_university.GetMasterySkillRequirementDataList(skill, infoBarDataList); }
	public TagEnum GetMercenaryName(string recipeName) { if (m_trade != null) return m_trade.GetMercenaryName(recipeName); return TagEnum.NULL; }
	public double GetNextClearTime() { if (m_expansion != null) return m_expansion.GetNextClearTime(); return 0d; }
	public int GetNumActiveCoalitions() { if (m_embassy != null) return m_embassy.GetNumActiveCoalitions(); return 0; }
	public int GetNumExpansionsBeingCleared() { if (m_expansion != null) return m_expansion.GetNumExpansionsBeingCleared(); return 0; }
	public LocalNotif GetOilWellCapNotification() { if (m_harvest != null) return m_harvest.GetOilWellCapNotification(); return null; }
	public int GetQueueCapacity() { if (m_spellFactory != null) return m_spellFactory.GetQueueCapacity(); return 0; }
	/// <summary>
	/// A troop factory answers before a spell factory; a building with neither has a queue time of
	/// 0.
	/// </summary>
	public double GetQueueTime()
	{
		if (m_troopFactory != null) return m_troopFactory.GetQueueTime();
		if (m_spellFactory != null) return m_spellFactory.GetQueueTime();
		return 0d;
	}
	public int GetRampingCostAmount() { if (m_expansion != null) return m_expansion.GetRampingCostAmount(); return 0; }
	public TagEnum GetRampingCostType() { if (m_expansion != null) return m_expansion.GetRampingCostType(); return TagEnum.NULL; }
	public TagEnum GetRecipeOutput(string recipeName) { if (m_trade != null) return m_trade.GetRecipeOutput(recipeName); return TagEnum.NULL; }
	public TagEnum GetRecipeType(string recipeName) { if (m_trade != null) return m_trade.GetRecipeType(recipeName); return TagEnum.NULL; }
	public int GetRemainingPopCap() { if (m_troop != null) return m_troop.GetRemainingPopCap(); return 0; }
	/// <summary>
	/// Remaining queue time is asked of troop factory, spell factory and trade helper in that
	/// order.
	/// </summary>
	public double GetRemainingTimeInQueue()
	{
		if (m_troopFactory != null) return m_troopFactory.GetRemainingTimeInQueue();
		if (m_spellFactory != null) return m_spellFactory.GetRemainingTimeInQueue();
		if (m_trade != null) return m_trade.GetRemainingTimeInQueue();
		return 0d;
	}
	public double GetRemainingTimeInQueues() { if (m_troopFactory != null) return m_troopFactory.GetRemainingTimeInQueues(); return 0d; }
	public int GetResearchedMasterySkillLevel(MasterySkillConfig config) { if (m_university != null) return m_university.GetResearchedMasterySkillLevel(config); return 0; }
	public int GetSecondLibrarySlotCost() { if (m_library != null) return m_library.GetSecondLibrarySlotCost(); return 0; }
	public TagEnum GetSecondLibrarySlotCostType() { if (m_library != null) return m_library.GetSecondLibrarySlotCostType(); return TagEnum.NULL; }
	public string GetShipmentName() { if (m_emissary != null) return m_emissary.GetShipmentName(); return string.Empty; }
	public MasterySkillConfig GetShortestResearchSkill() { if (m_university != null) return m_university.GetShortestResearchSkill(); return null; }
	/// <summary>
	/// A spell factory gives its buckets; otherwise a troop spell container gives its stronghold
	/// buckets; otherwise an empty list.
	/// </summary>
	public List<SpellBucket> GetSpellBuckets() { if (m_spellFactory != null) return m_spellFactory.GetSpellBuckets(); if (m_troopSpellContainer != null) return m_troopSpellContainer.GetStrongholdBuckets(); return new List<SpellBucket>(); }
	public List<TagEnum> GetSpellTypes() { if (m_spellFactory != null) return m_spellFactory.GetSpellTypes(); return new List<TagEnum>(); }
	public List<TroopBucket> GetTroopBuckets() { if (m_troopFactory != null) return m_troopFactory.GetTroopBuckets(); return new List<TroopBucket>(); }
	public int GetTroopPopulation() { if (m_troopContainer != null) return m_troopContainer.GetTroopPopulation(); return 0; }
	public int GetTroopSpellCapacity() { if (m_troopSpellContainer != null) return m_troopSpellContainer.GetTroopSpellCapacity(); return 0; }
	public List<TagEnum> GetTroopTypes() { if (m_troopFactory != null) return m_troopFactory.GetTroopTypes(); return new List<TagEnum>(); }
	public List<TagEnum> GetTroopsByTagEnum() { if (m_troopContainer != null) return m_troopContainer.GetTroopsByTagEnum(); return new List<TagEnum>(); }
	public int GetUnavailableExpeditionCost() { if (m_port != null) return m_port.GetUnavailableExpeditionCost(); return 0; }
	public double GetUnavailableExpeditionTime() { if (m_port != null) return m_port.GetUnavailableExpeditionTime(); return 0d; }
	/// <summary>
	/// Troops give their own cost data; fauna are wrapped with the Invalid flood search category
	/// and their grid cost; all others get the default struct.
	/// </summary>
	public UnitNodeCostData GetUnitNodeCostData() { if (m_troop != null) return m_troop.GetUnitNodeCostData(); if (m_fauna != null) return new UnitNodeCostData(FloodSearchManager.FloodSearchCategory.Invalid, m_fauna.GetFloodSearchGridCost); return default(UnitNodeCostData); }
	public int GetUpgradeAmount(bool alternate = false) { if (m_upgrade != null) return m_upgrade.GetUpgradeAmount(alternate); return 0; }
	public double GetUpgradeTime() { if (m_upgrade != null) return m_upgrade.GetUpgradeTime(); return 0d; }
	public TagEnum GetUpgradeType(bool alternate = false) { if (m_upgrade != null) return m_upgrade.GetUpgradeType(alternate); return TagEnum.NULL; }
	public EntityController GetUpgradingRoad() { if (m_roadUpgrade != null) return m_roadUpgrade.GetUpgradingRoad(); return null; }
	public int GetWonderHarvestBonus() { if (m_wonder != null) return m_wonder.GetWonderHarvestBonus(); return 0; }
	/// <summary>
	/// The library is asked before spell research; a building with neither has no open slot.
	/// </summary>
	public bool HasOpenResearchSlot()
	{
		if (m_library != null) return m_library.HasOpenResearchSlot();
		if (m_spellResearch != null) return m_spellResearch.HasOpenResearchSlot();
		return false;
	}
	public bool HasResearchedTech(string tech) { if (m_library != null) return m_library.HasResearchedTech(tech); return false; }
	public bool HasResearchedTech(TechConfig tech) { return HasResearchedTech(tech.id); }
	public bool HasSecondArmorySlotUnlocked() { if (m_armory != null) return m_armory.HasSecondArmorySlotUnlocked(); return false; }
	public bool HasSecondLibrarySlotUnlocked() { if (m_library != null) return m_library.HasSecondLibrarySlotUnlocked(); return false; }
	public bool HasTroop(TagEnum type) { if (m_troopContainer != null) return m_troopContainer.HasTroop(type); return false; }
	public bool HasUsedBatteringRamSkill() { if (m_troop != null) return m_troop.HasUsedBatteringRamSkill(); return false; }
	public void HideGroupObjects(string groupId) { if (m_group != null) m_group.HideGroupObjects(groupId); }
	public bool IgnoresLibraryTechs() { if (m_troop != null) return m_troop.IgnoresLibraryTechs(); return false; }
	public void InstantResearch(MasterySkillConfig config) { if (m_university != null) m_university.InstantResearch(config); }
	public void InstantResearch(TechConfig tech) { if (m_library != null) m_library.InstantResearch(tech.id); }
	public bool IsAirHoverUnit() { if (m_troop != null) return m_troop.IsAirHoverUnit(); return false; }
	public bool IsArmoryResearching(bool firstSlot) { if (m_armory != null) return m_armory.IsArmoryResearching(firstSlot); return false; }
	/// <summary>
	/// Spell factories check their own capacity, troop spell containers their troop spell capacity.
	/// </summary>
	public bool IsAtSpellCapacity() { if (m_spellFactory != null) return m_spellFactory.IsAtSpellCapacity(); if (m_troopSpellContainer != null) return m_troopSpellContainer.IsAtTroopSpellCapacity(); return false; }
	public bool IsBeingCleared() { if (m_expansion != null) return m_expansion.IsBeingCleared(); return false; }
	/// <summary>
	/// A wonder reports its own construction state; any other entity counts as constructed once its
	/// level is above 0.
	/// </summary>
	public bool IsConstructed() { if (m_wonder != null) return m_wonder.IsConstructed(); return GetLevel() > 0; }
	public bool IsDecoy() { if (m_troop != null) return m_troop.IsDecoy(); return false; }
	public bool IsDragging() { if (m_draggablePurchase != null) return m_draggablePurchase.IsDragging(); return false; }
	public bool IsGateOpen() { if (m_gate != null) return m_gate.IsGateOpen(); return false; }
	public bool IsGeneral() { if (m_troop != null) return m_troop.IsGeneral(); return false; }
	/// <summary>
	/// A boost is asked before an event building.
	/// </summary>
	public bool IsGlobalExpiration()
	{
		if (m_boost != null) return m_boost.IsGlobalExpiration();
		if (m_eventBuilding != null) return m_eventBuilding.IsGlobalExpiration();
		return false;
	}
	public bool IsLibraryResearching(bool firstSlot) { if (m_library != null) return m_library.IsLibraryResearching(firstSlot); return false; }
	public bool IsOnExpedition() { if (m_port != null) return m_port.IsOnExpedition(); return false; }
	public bool IsPurchaseMode() { if (m_draggablePurchase != null) return m_draggablePurchase.IsPurchaseMode(); return false; }
	public bool IsResearchingUniversityMaster(int masterId) { if (m_university != null) return m_university.IsResearchingUniversityMaster(masterId); return false; }
	public bool IsRoadNetworkUpgrading() { if (m_roadUpgrade != null) return m_roadUpgrade.IsRoadNetworkUpgrading(); return false; }
	public int MaxAnimals() { if (m_huntableSpawner != null) return m_huntableSpawner.MaxAnimals(); return 0; }
	public void ModifyRemainingPopCap(int delta) { if (m_troop != null) m_troop.ModifyRemainingPopCap(delta); }
	public void MoveSelection(Vector3 anchor, Vector3 newPos) { if (m_expandSelection != null) m_expandSelection.MoveSelection(anchor, newPos); }
	public void MoveSelectionBack() { if (m_expandSelection != null) m_expandSelection.MoveSelectionBack(); }
	/// <summary>
	/// The first present helper of these six gives the citizen count; the order matters only for
	/// entities that carry several.
	/// </summary>
	public int NumCitizensConsumed()
	{
		if (m_expansion != null) return m_expansion.NumCitizensConsumed();
		if (m_goodyHut != null) return m_goodyHut.NumCitizensConsumed();
		if (m_goodyCamp != null) return m_goodyCamp.NumCitizensConsumed();
		if (m_huntable != null) return m_huntable.NumCitizensConsumed();
		if (m_wonder != null) return m_wonder.NumCitizensConsumed();
		if (m_gatherable != null) return m_gatherable.NumCitizensConsumed();
		return 0;
	}
	public int NumStagesComplete() { if (m_wonder != null) return m_wonder.NumStagesComplete(); return 0; }
	/// <summary>
	/// The home world is built anew (the game starts, the player comes home): the stronghold asks the server for its
	/// troop spells, the port, the university and the museum take up their state.
	/// </summary>
	public void OnNewWorldWakeUp()
	{
		if (m_troopSpellContainer != null) m_troopSpellContainer.OnNewWorldWakeUp();
		if (m_port != null) m_port.OnNewWorldWakeUp();
		if (m_university != null) m_university.OnNewWorldWakeUp();
		if (m_museum != null) m_museum.OnNewWorldWakeUp();
	}
	/// <summary>
	/// Both helpers can run: a special deal completes and a purchased resource gives its resource
	/// in the same call.
	/// </summary>
	public void OnCompletePurchase() { if (m_specialDeal != null) m_specialDeal.OnCompletePurchase(); if (m_purchasedResource != null) m_purchasedResource.GiveResource(); }
	/// <summary>
	/// Ends the purchase of a placed entity: a piece from the stash or a free one costs nothing,
	/// else its price is paid (ramping prices by its place among its kind, index counting the
	/// pieces of the row before it). rowCount is the number bought together.
	/// </summary>
	public void OnCompletePurchase(bool fromStash, int index, bool isFree, int rowCount = 0, bool save = false, bool updateDisplay = true)
	{
		// The draggable purchase is told first whether the piece came from the stash, so it can
		// finish its placement before any cost is paid.
		if (m_draggablePurchase != null) m_draggablePurchase.OnCompletePurchase(fromStash);
		// Only a bought piece is charged; a piece taken from the stash or given free skips the
		// payment but still completes below.
		if (!fromStash && !isFree)
		{
			TagEnum costType = GetCostType();
			int cost = GetCostAmount();
			// With ramping costs the price depends on how many of this entity already exist plus
			// the place in the row; e.g. 4 existing and index 2 ask for ramping step 7, whose tag
			// and amount replace the plain cost.
			if (MarketItemConfig.HasRampingCosts(entityId))
			{
				DeltaConfig ramping = MarketItemConfig.GetRampingCost(entityId, Main.GetInstance().tagQuery.Get(entityId).Count + index + 1);
				costType = ramping.tag;
				cost = ramping.GetAmount();
			}
			// Nothing is subtracted when the cost type is NULL or the amount is 0 or less, so free
			// configs pass without an analytics event.
			if (costType != TagEnum.NULL && cost > 0)
			{
				// The analytics event reports at least 1 item, since rowCount defaults to 0 for a
				// single purchase.
				Analytics.Platform.SpendEvent("buy", "entity", string.Empty, costType, cost, Tag.GetStringFromTag(entityId), GetLevel(), Math.Max(rowCount, 1), pm.GetTotalStat(costType), pm.GetTotalMaxStat(costType));
				pm.SimSubtract(costType, cost);
			}
		}
		// The parameterless overload runs last, so a special deal or purchased resource completes
		// only after the price is paid.
		OnCompletePurchase();
		// A building bought new stands at level 0 until its build, the upgrade to level 1, is done;
		// a new wonder waits for its stages to be worked on.
		if (m_upgrade != null && GetLevel() == 0) StartUpgrade();
		if (m_wonder != null && !fromStash) m_wonder.StartConstruction();
		// updateDisplay forces a redraw, and save persists the entity through Main; both can be
		// turned off when a row of purchases is completed together.
		if (updateDisplay) UpdateDisplay(true);
		if (save) Main.GetInstance().UpdateEntity(this);
	}
	public void OnMoving(Vector3 endPosition)
	{
		if (m_draggablePurchase != null) m_draggablePurchase.OnMoving(endPosition);
		if (m_draggablePlacement != null) m_draggablePlacement.OnMoving(endPosition);
	}
	public void OnTerrainTap(Vector3 isoPoint) { if (m_fauna != null) m_fauna.OnTerrainTap(isoPoint); }
	public void OpenGate(bool onOff) { if (m_gate != null) m_gate.OpenGate(onOff); }
	public void PerformSpellAttack(SpellConfig spell, int spellLevel, Vector3 targetLocation) { if (m_turtleShip != null) m_turtleShip.PerformSpellAttack(spell, spellLevel, targetLocation); }
	public void ProcessWonderPower(WonderHelper.IncomingData id) { if (m_wonder != null) m_wonder.ProcessWonderPower(id); }
	public void RecalculateRearmCost() { if (m_trap != null) m_trap.RecalculateRearmCost(); }
	public void ReleaseGroupChildren() { if (m_group != null) m_group.ReleaseGroupChildren(); }
	public void ResetTends() { if (m_tend != null) m_tend.ResetTends(); }
	public void SetAttackMode(bool forced) { if (m_troop != null) m_troop.SetAttackMode(forced); }
	public void SetCancelAction(Action action) { if (m_draggablePurchase != null) m_draggablePurchase.SetCancelAction(action); }
	public void SetConfirmationAction(Action action) { if (m_draggablePurchase != null) m_draggablePurchase.SetConfirmationAction(action); }
	public void SetContributedResources(int amount) { if (m_wonder != null) m_wonder.SetContributedResources(amount); }
	public void SetEntityColor(Color color) { if (m_entityColor != null) m_entityColor.SetEntityColor(color); }
	public void SetNonPersistentItemStats(int level) { if (m_upgrade != null) m_upgrade.SetNonPersistentItemStats(level); }
	public void SetSelectedInfoWin(SelectedInfoWinController controller) { if (m_draggablePurchase != null) m_draggablePurchase.SetSelectedInfoWin(controller); }
	public bool ShouldSnapToCamp() { if (m_troop != null) return m_troop.ShouldSnapToCamp(); return false; }
	public void ShowGroupObjects(string groupId) { if (m_group != null) m_group.ShowGroupObjects(groupId); }
	public EntityController SpawnAnimal(TagEnum animal) { if (m_huntableSpawner != null) return m_huntableSpawner.SpawnAnimal(animal); return null; }
	public void StartChange() { if (m_wonder != null) m_wonder.StartChange(); }
	public void StartClear(bool instantOverride = false) { if (m_expansion != null) m_expansion.StartClear(instantOverride); }
	public void StartInstantClear() { if (m_expansion != null) m_expansion.StartInstantClear(); }
	public void StartLibraryResearch(string tech) { if (m_library != null) m_library.StartLibraryResearch(tech); }
	/// <summary>
	/// Starts the tech in the first free slot and hands its level-one config to the library window
	/// for that slot's info popup.
	/// </summary>
	public void StartLibraryResearch(TechConfig tech, TechConfig levelOneTech)
	{
		// The first slot is used when it is idle, else the second, and this is read before
		// starting so the slot chosen can be checked afterwards.
		bool firstSlot = !IsLibraryResearching(true);
		StartLibraryResearch(tech.id);
		// The window is told only if the slot really holds this tech now; if the start did not
		// take, no level-one config is set.
		if (m_library != null && m_library.GetTechIdBeingResearched(firstSlot) == tech.id)
		{
			WinMgr.GetInstance().libraryWin.SetLevelOneTech(firstSlot, levelOneTech);
		}
	}
	public void StartMasterySkillResearch(MasterySkillConfig config, bool instant = false) { if (m_university != null) m_university.StartMasterySkillResearch(config, instant); }
	public void StartPurchaseMode()
	{
		if (m_gate != null) m_gate.StartPurchaseMode();
		if (m_draggablePurchase != null) m_draggablePurchase.StartPurchaseMode();
	}
	public void StartReplace() { if (m_wonder != null) m_wonder.StartReplace(); }
	public void StartRoadBuffMode(float time) { if (m_building != null) m_building.StartRoadBuffMode(time); }
	public void UpdateGroupPositions() { if (m_group != null) m_group.UpdateGroupPositions(); }
	public void UpdateSecondaryDisplay()
	{
		if (m_troopSpellContainer != null) m_troopSpellContainer.UpdateSecondaryDisplay();
		if (m_powerPlant != null) m_powerPlant.UpdateSecondaryDisplay();
		if (m_threat != null) m_threat.UpdateSecondaryDisplay();
	}
	public void UpdateSelectedWorldLocations(Vector3 boxDimension) { if (m_expandSelection != null) m_expandSelection.UpdateSelectedWorldLocations(boxDimension); }

	// entity state: level, age, names, tags
	public bool HasTag(TagEnum tag) { return m_tag != null && m_tag.HasTag(tag); }

	/// <summary>
	/// Level is read from the first present of upgrade, troop, expedition boat and crown pass boat;
	/// other entities are level 0.
	/// </summary>
	public int GetLevel()
	{
		if (m_upgrade != null) return m_upgrade.GetLevel();
		if (m_troop != null) return m_troop.level;
		if (m_expeditionBoat != null) return m_expeditionBoat.GetLevel();
		if (m_crownPassBoat != null) return m_crownPassBoat.GetLevel();

		return 0;
	}

	public void SetLevel(int level)
	{
		// Unlike GetLevel, every present level holder is set, so they cannot disagree after this
		// call.
		if (m_upgrade != null) m_upgrade.SetLevel(level);
		if (m_troop != null) m_troop.level = level;
		if (m_expeditionBoat != null) m_expeditionBoat.SetLevel(level);
		if (m_crownPassBoat != null) m_crownPassBoat.SetLevel(level);
		// The cached artset is cleared because art depends on the level; it is chosen again on
		// next use.
		InvalidateCachedArtset();
	}

	/// <summary>
	/// The age of the entity's owner; an entity without one is counted in the first age.
	/// </summary>
	public int GetAge() { return pm != null ? pm.GetAge() : 1; }

	public int GetMaxLevel() { return GetMaxUpgradeLevel(); }

	/// <summary>
	/// An override set by OverrideNation wins; otherwise the owner's nation is used, and
	/// TagEnum.DEFAULT when there is no owner.
	/// </summary>
	public TagEnum GetNation() { return m_isNationOverriden ? m_nationOverride : (pm != null ? pm.GetNation() : TagEnum.DEFAULT); }

	/// <summary>
	/// Makes this entity draw and fight as the given nation, whatever its owner's nation.
	/// </summary>
	public void OverrideNation(TagEnum nation)
	{
		m_isNationOverriden = true;
		m_nationOverride = nation;
		// The artset depends on the nation, so the cached one is dropped.
		InvalidateCachedArtset();
	}

	public void InvalidateCachedArtset() { m_cachedArtset = TagEnum.NULL; }

	/// <summary>
	/// Rereads the flags that depend on the entity type only.
	/// </summary>
	public void InvalidateCaches()
	{
		// These flags depend only on entityId and are cached so the getters below avoid the Util
		// lookups; call this again whenever entityId changes.
		m_isAirUnit = Util.IsAirUnit(entityId);
		m_isAirFighterUnit = Util.IsAirFighterUnit(entityId);
		m_isBomberUnit = Util.IsAirBomberUnit(entityId);
		m_isTransportUnit = Util.IsTransportType(entityId);
		m_isParatrooperUnit = Util.IsParatrooperUnit(entityId);
		m_isHiddenInAttackHistory = Util.IsHiddenInAttackHistory(entityId);
		m_cachedArtset = TagEnum.NULL;
	}

	public bool IsAirUnit() { return m_isAirUnit; }
	public bool IsParatrooper() { return m_isParatrooperUnit; }
	/// <summary>
	/// A paratrooper counts as falling while its iso body is above the ground, i.e. its height z is
	/// above 0.
	/// </summary>
	public bool IsFallingParatrooper() { return m_isParatrooperUnit && isobody != null && isobody.position.z > 0f; }
	public bool IsWall() { return HasTag(TagEnum.wall); }
	public bool IsGate() { return m_gate != null; }
	public bool IsBastion() { return m_bastion != null; }
	public bool IsBatteringRam() { return HasTag(TagEnum.batteringram); }
	public bool IsMultiDrop() { return m_multidrop != null; }
	public bool IsDraggablePurchase() { return m_draggablePurchase != null; }
	public bool HasActivation() { return m_activation != null; }
	/// <summary>
	/// A defender factory decides alone; otherwise the entity needs an upgrade helper, must not be
	/// at max level and must not be upgrading now.
	/// </summary>
	public bool IsUpgradable() { if (m_defenderFactory != null) return m_defenderFactory.IsUpgradable(); return m_upgrade != null && !AtMaxUpgrades() && !IsUpgrading(); }

	/// <summary>
	/// Troops and fauna walk about; buildings stay where they are built.
	/// </summary>
	public bool Moves() { return m_troop != null || m_fauna != null; }

	public bool IsUpgrading()
	{
		if (m_upgrade != null) return m_upgrade.IsUpgrading();
		if (m_wonder != null) return m_wonder.IsUpgrading();

		return false;
	}

	public string GetDisplayName()
	{
		// A troop without a description object takes its name from the troop config; all other
		// entities ask the config object c.
		if (m_troop != null && m_description == null) return TroopConfig.GetDisplayName(entityId);

		return c.GetDisplayName(this);
	}

	public string GetDescription()
	{
		return c.GetDescription(this);
	}

	public void SetCreatingFactory(EntityController factory) { m_creatingFactory = factory; }
	public EntityController GetCreatingFactory() { return m_creatingFactory; }
	public TroopHelper GetTroopHelper() { return m_troop; }
	public WonderHelper GetWonderHelper() { return m_wonder; }
	public TroopFactoryHelper GetTroopFactoryHelper() { return m_troopFactory; }

	/// <summary>
	/// The footprint is the tile count of the iso box; e.g. a 3 by 4 box gives 12. Without an iso
	/// body it is 0.
	/// </summary>
	public int GetFootprintSize() { return isobody != null ? (int)(isobody.box.x * isobody.box.y) : 0; }
	public Bounds GetBounds() { return isobody.GetBounds(); }

	/// <summary>
	/// The area attackers aim at: the footprint, less the grass border of large buildings.
	/// </summary>
	public Bounds GetAttackBounds() { return isobody.GetBaseBounds(); }

	// health
	public float GetHealth()
	{
		// Health is read from building, goody hut or troop, in that order; other entities report
		// 0, as does GetMaxHealth.
		if (m_building != null) return m_building.GetHealth();
		if (m_goodyHut != null) return m_goodyHut.GetHealth();
		if (m_troop != null) return m_troop.GetHealth();

		return 0f;
	}

	public float GetMaxHealth()
	{
		if (m_building != null) return m_building.GetMaxHealth();
		if (m_goodyHut != null) return m_goodyHut.GetMaxHealth();
		if (m_troop != null) return m_troop.GetMaxHealth();

		return 0f;
	}

	/// <summary>
	/// Keeps the health within 0 and the maximum, so an overkill below 0 reads as 0.
	/// </summary>
	public float GetClampedHealth() { return Mathf.Clamp(GetHealth(), 0f, GetMaxHealth()); }

	public void UpdateHealth(float delta, bool fireEffects = true)
	{
		// The dead state is taken before the change so OnDeath fires only on the change from alive
		// to dead, not on every later hit.
		bool wasDead = IsDead();
		// Only one health holder is changed: a building first, else a goody hut, else a troop;
		// fireEffects reaches buildings only.
		if (m_building != null) m_building.UpdateHealth(delta, fireEffects);
		else if (m_goodyHut != null) m_goodyHut.UpdateHealth(delta);
		else if (m_troop != null) m_troop.UpdateHealth(delta);

		// The health bar redraws after the value changes so it shows the new health.
		if (m_healthBar != null) m_healthBar.UpdateHealth();
		// The hit that takes the last health kills it.
		if (!wasDead && IsDead()) OnDeath();
	}

	/// <summary>
	/// Damage from a spell or a power plant: the attacker's damage bonuses do not apply.
	/// </summary>
	public void ApplyAttackDamage(float damage, PlayerModel attacker)
	{
		// Entities that cannot be attacked, or are already dead, take no damage; this also keeps
		// OnDeath from firing twice.
		if (!CanBeAttacked() || IsDead()) return;

		UpdateHealth(-damage);
	}

	public void SetStartingDamagePercent(float percent)
	{
		if (m_troop != null) m_troop.SetStartingDamagePercent(percent);
		// percent is a fraction of max health; e.g. 0.25 on a building with 1000 health takes 250
		// without effects. The building's change bypasses UpdateHealth, so no death check runs
		// here.
		if (m_building != null) m_building.UpdateHealth(-GetMaxHealth() * percent, false);
	}

	public bool IsRegenerating() { return m_buildingRegenerating; }

	/// <summary>
	/// A destroyed event building comes back: it is marked regenerating and filled again.
	/// </summary>
	public void RegenerateHealth()
	{
		// The flag is true only while the fill and finish run, so helpers that call IsRegenerating
		// from inside those calls see it set; after the method it is false again.
		m_buildingRegenerating = true;
		if (m_building != null) m_building.FillHealth();
		if (m_eventFillableBuilding != null) m_eventFillableBuilding.FinishRegenerating();
		m_buildingRegenerating = false;
	}

	public string GetDestroyedState() { return "destroyed"; }

	// display
	public void ChangeDisplayState(TagEnum action, TagEnum secondary = TagEnum.NULL)
	{
		// The action is stored before the display changes, so GetLastDisplayStateAction and
		// interrupting animations see the new state even when there is no display.
		currentDisplayAction = action;
		if (display != null) display.changeState(Tag.GetStringFromTag(action));
	}

	public TagEnum GetLastDisplayStateAction() { return currentDisplayAction; }

	/// <summary>
	/// An interrupting animation runs for 1 second; the same value goes to the display and to the
	/// timer that ends it.
	/// </summary>
	private const float INTERRUPT_ANIMATION_TIME = 1f;

	public void DoInteruptingAnimation(TagEnum action)
	{
		// The state before the interruption is kept so the timer can return to it.
		TagEnum previous = currentDisplayAction;
		isInAnimationInterrupt = true;
		currentDisplayAction = action;
		display.DoInteruptingAnimation(action, INTERRUPT_ANIMATION_TIME);
		Util.WaitSeconds(INTERRUPT_ANIMATION_TIME, delegate()
		{
			isInAnimationInterrupt = false;
			// The old state comes back only if nothing else changed the state during the
			// animation; e.g. a walk interrupted by a salute returns to walk, but a state set
			// during that second is kept.
			if (currentDisplayAction == action) ChangeDisplayState(previous);
		});
	}

	/// <summary>
	/// Like DoInteruptingAnimation, but the last frame stays until the next state change.
	/// </summary>
	public void DoInteruptingAnimation_FreezeAtEnd(TagEnum action)
	{
		// No previous state is kept: when the timer ends, animations stop on the last frame and
		// the entity stays there until the next state change.
		isInAnimationInterrupt = true;
		currentDisplayAction = action;
		display.DoInteruptingAnimation(action, INTERRUPT_ANIMATION_TIME);
		Util.WaitSeconds(INTERRUPT_ANIMATION_TIME, delegate()
		{
			isInAnimationInterrupt = false;
			display.StopAnimations();
		});
	}

	public void UpdateDisplay(bool force = false)
	{
		if (m_wall != null) m_wall.UpdateDisplay();
		if (m_gate != null) m_gate.UpdateDisplay();
		if (m_wonder != null) m_wonder.UpdateDisplay();
		if (m_museum != null) m_museum.UpdateDisplay();
		if (m_leagueDock != null) m_leagueDock.UpdateDisplay();
		if (m_allianceGate != null) m_allianceGate.UpdateDisplay();
		if (m_embassy != null) m_embassy.UpdateDisplay();
		if (m_eventFillableBuilding != null) m_eventFillableBuilding.UpdateDisplay();
		if (m_travelingMerchant != null) m_travelingMerchant.UpdateDisplay();
		if (m_travelingMerchantDebris != null) m_travelingMerchantDebris.UpdateDisplay();
		if (m_supplyDrop != null) m_supplyDrop.UpdateDisplay();
		if (m_crownDock != null) m_crownDock.UpdateDisplay();
		// force also invalidates the display so it rebuilds, after each helper has updated its own
		// part.
		if (force && display != null) display.InvalidateDisplay();
	}

	public void ChangeGateDisplaysToOpen() { if (display != null) display.changeState("open"); }
	public void ChangeGateDisplaysToClose() { if (display != null) display.changeState("closed"); }

	/// <summary>
	/// After an expansion is cleared the border of the playable area moves: the others redraw.
	/// </summary>
	public void HideOuterLayer() { UpdateDisplay(true); }

	public void AddBubbleText(string text)
	{
		// The text is kept as the last bubble message before it is shown.
		m_bubbleTextMessage = text;
		BubbleText.Fire(text, this);
	}

	// particles played on the entity
	public void PlayParticle(TagEnum particle)
	{
		// Each particle is tracked once, so playing the same buff twice starts it only once;
		// TagEnum.NULL is not a particle and is ignored.
		if (particle == TagEnum.NULL || m_particleEffectsTracking.Contains(particle)) return;

		m_particleEffectsTracking.Add(particle);
		ParticleEffectsMgr.instance.PlayBuffParticle(particle, this);
	}

	/// <summary>
	/// TagEnum.NULL stops every particle the entity plays.
	/// </summary>
	public void StopParticle(TagEnum particle = TagEnum.NULL)
	{
		// No tracking list means nothing was played, so there is nothing to stop.
		if (m_particleEffectsTracking == null) return;

		// The loop runs backwards so RemoveAt does not skip the next entry.
		for (int i = m_particleEffectsTracking.Count - 1; i >= 0; i--)
		{
			TagEnum playing = m_particleEffectsTracking[i];
			if (particle == TagEnum.NULL || playing == particle)
			{
				ParticleEffectsMgr.instance.StopLoopedParticle(playing, this);
				m_particleEffectsTracking.RemoveAt(i);
			}
		}
	}

	public void FireParticleInForward(TagEnum particle, float heightOffset, float offsetX, float offsetY)
	{
		// The offset goes offsetX along the facing direction plus offsetY sideways in y, and
		// heightOffset in z, before the iso position is turned into screen space.
		Vector3 position = isobody.position + isobody.direction.normalized * offsetX + new Vector3(0f, offsetY, heightOffset);
		ParticleEffectsMgr.instance.Play(particle, IsoTransform.iso2Screen(position), 1, 0, this, 0);
	}

	/// <summary>
	/// Keeps a particle on the target that this entity aims at, raised by the offset, until
	/// StopTargetedParticle. Called again with the same particle and target it keeps playing.
	/// </summary>
	public void TargetWithParticle(TagEnum particle, EntityController target, float offset = 0f)
	{
		// The same particle on the same target is left playing, so calling this every frame does
		// not restart it.
		if (target != null && target == m_targetedParticleTarget && particle == m_targetedParticleTag) return;
		// Any earlier targeted particle, on a target or at a location, is stopped first, so the
		// entity shows at most one at a time.
		StopTargetedParticle();
		// A null target only clears the old particle.
		if (target == null) return;

		GameObject go = ParticleEffectsMgr.instance.PlayBuffParticle(particle, target);
		// The offset lifts the effect on the screen y axis above the target's own anchor.
		if (go != null) go.transform.position += new Vector3(0f, offset, 0f);
		m_targetedParticleTag = particle;
		m_targetedParticleTarget = target;
	}

	/// <summary>
	/// Keeps a particle at a game position this entity aims at (e.g. a pulse that goes on after
	/// its target is lost), until StopTargetedParticle.
	/// </summary>
	public void TargetWithParticle(TagEnum particle, Vector3 location, float offset = 0f)
	{
		// The same particle at the same location keeps playing only while its pooled object still
		// belongs to this entity.
		if (TargetedParticleObjectPlaying() && particle == m_targetedParticleTag && location == m_targetedParticleLocation) return;
		StopTargetedParticle();

		// A lifetime of -1 is passed, and below the duration is set to float.MaxValue, so the
		// effect lasts until StopTargetedParticle returns it to the pool.
		m_targetedParticleObject = ParticleEffectsMgr.instance.Play(particle, IsoTransform.iso2Screen(location) + new Vector3(0f, offset, 0f), 1f, -1, this, 0);
		if (m_targetedParticleObject == null) return;
		m_targetedParticleObject.GetComponent<ParticleInfo>().duration = float.MaxValue;
		m_targetedParticleTag = particle;
		m_targetedParticleLocation = location;
	}

	/// <summary>
	/// Shared state of both TargetWithParticle forms: the tag, and either the target entity or the
	/// pooled object with its location; StopTargetedParticle clears the tag, target and object.
	/// </summary>
	private TagEnum m_targetedParticleTag = TagEnum.NULL;
	private EntityController m_targetedParticleTarget;
	private GameObject m_targetedParticleObject;
	private Vector3 m_targetedParticleLocation;

	// The pooled object may have ended and gone to another effect since.
	private bool TargetedParticleObjectPlaying()
	{
		// The object must still be active and assigned to this entity; otherwise the pool has
		// reused it and it must not be touched.
		return m_targetedParticleObject != null && m_targetedParticleObject.activeSelf && m_targetedParticleObject.GetComponent<ParticleInfo>().assignedEntity == this;
	}

	public void StopTargetedParticle()
	{
		// A target-bound effect is stopped on the target; a location effect is returned to the
		// pool; either one or neither can be present.
		if (m_targetedParticleTarget != null) ParticleEffectsMgr.instance.StopLoopedParticle(m_targetedParticleTag, m_targetedParticleTarget);
		if (TargetedParticleObjectPlaying()) ParticleEffectsMgr.instance.AddBackToPool(m_targetedParticleObject);
		// The fields are cleared in any case, so the next TargetWithParticle starts fresh.
		m_targetedParticleObject = null;
		m_targetedParticleTarget = null;
		m_targetedParticleTag = TagEnum.NULL;
	}

	public void ShowRangeRadiusGraphic()
	{
		// The graphic is scaled to the diameter; e.g. a range of 5 gives a scale of 10.
		float scale = GetRange() * 2f;
		if (m_rangeRadiusGraphic != null) { m_rangeRadiusGraphic.transform.localScale = new Vector3(scale, scale, 1f); m_rangeRadiusGraphic.SetActive(true); }
		// The inner ring uses the cannon's minimum range the same way; the damage range graphic is
		// only shown, not scaled.
		if (m_minRangeRadiusGraphic != null) { m_minRangeRadiusGraphic.transform.localScale = new Vector3(GetMinRange() * 2f, GetMinRange() * 2f, 1f); m_minRangeRadiusGraphic.SetActive(true); }
		if (m_damageRangeRadiusGraphic != null) m_damageRangeRadiusGraphic.SetActive(true);
	}

	public void HideRangeRadiusGraphic()
	{
		if (m_rangeRadiusGraphic != null) m_rangeRadiusGraphic.SetActive(false);
		if (m_minRangeRadiusGraphic != null) m_minRangeRadiusGraphic.SetActive(false);
		if (m_damageRangeRadiusGraphic != null) m_damageRangeRadiusGraphic.SetActive(false);
	}

	// selection, moving and tapping
	public bool CanBeSelected()
	{
		// The first present helper decides whether the entity can be selected; entities without
		// one fall back to the selectable tag.
		if (m_building != null) return m_building.CanBeSelected();
		if (m_goodyHut != null) return m_goodyHut.CanBeSelected();
		if (m_troop != null) return m_troop.CanBeSelected();
		if (m_doDamageAoE != null) return m_doDamageAoE.CanBeSelected();
		if (m_crownPassBoat != null) return m_crownPassBoat.CanBeSelected();
		if (m_crownDock != null) return m_crownDock.CanBeSelected();

		return HasTag(TagEnum.selectable);
	}

	public bool IsSelected() { return m_selectedInfo != null && m_selectedInfo.IsSelected(); }

	public void Select(bool reselect = false)
	{
		// The selected info helper is selected first, with no null check, then every present
		// helper gets its own Select.
		m_selectedInfo.Select();
		if (m_goodyHut != null) m_goodyHut.Select();
		if (m_wonder != null) m_wonder.Select();
		if (m_troop != null) m_troop.Select();
		if (m_fauna != null) m_fauna.Select();
		if (m_troopCamp != null) m_troopCamp.Select();
		if (m_draggablePurchase != null) m_draggablePurchase.Select();
		if (m_leagueDock != null) m_leagueDock.Select();
		if (m_boost != null) m_boost.Select();
		if (m_powerPlant != null) m_powerPlant.Select();
		if (m_allianceGate != null) m_allianceGate.Select();
		if (m_heal != null) m_heal.Select();
		if (m_treaty != null) m_treaty.Select();
		if (m_ninjaCamp != null) m_ninjaCamp.Select();
		if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.Select();
		if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.Select();
		if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.Select();
		if (m_eventSpellFactory != null) m_eventSpellFactory.Select();
		if (m_eventHarvest != null) m_eventHarvest.Select();
		if (m_travelingMerchantDebris != null) m_travelingMerchantDebris.Select();
		if (m_supplyDrop != null) m_supplyDrop.Select();
		if (m_crownDock != null) m_crownDock.Select();
		// A tap on a tree, debris or an animal sends citizens to it.
		if (m_gatherable != null) m_gatherable.StartGather();
		// Animals are hunted only if the huntable helper accepts the hunt; only then does the
		// fauna helper start reacting.
		if (m_huntable != null && m_huntable.StartHunt() && m_fauna != null) m_fauna.StartHunt();
		// A reselect keeps the range graphic as it is instead of showing it again.
		if (!reselect) ShowRangeRadiusGraphic();
	}

	public void Unselect(bool reselect = false)
	{
		m_selectedInfo.Unselect();
		if (m_goodyHut != null) m_goodyHut.Unselect();
		if (m_wonder != null) m_wonder.Unselect();
		if (m_troop != null) m_troop.Unselect();
		if (m_fauna != null) m_fauna.Unselect();
		if (m_leagueDock != null) m_leagueDock.Unselect();
		if (m_boost != null) m_boost.Unselect();
		if (m_powerPlant != null) m_powerPlant.Unselect();
		if (m_heal != null) m_heal.Unselect();
		if (m_treaty != null) m_treaty.Unselect();
		if (m_ninjaCamp != null) m_ninjaCamp.Unselect();
		if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.Unselect();
		if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.Unselect();
		if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.Unselect();
		if (m_eventSpellFactory != null) m_eventSpellFactory.Unselect();
		if (m_crownDock != null) m_crownDock.Unselect();
		// On a reselect the expanded selection and range graphic stay, so selecting the same
		// entity again does not drop them.
		if (m_expandSelection != null && !reselect) m_expandSelection.ClearSelection();
		if (!reselect) HideRangeRadiusGraphic();
	}

	/// <summary>
	/// Expanded means the expand selection helper holds at least one selected entity.
	/// </summary>
	public bool IsSelectionExpanded() { return m_expandSelection != null && m_expandSelection.GetAllSelected().Count > 0; }
	public bool IsInExpandedSelection(EntityController other) { return m_expandSelection != null && m_expandSelection.IsInSelection(other); }

	public void OnMoveStart(bool showArrows = false)
	{
		if (m_building != null) m_building.OnMoveStart();
		if (m_goodyHut != null) m_goodyHut.OnMoveStart();
		if (m_gate != null) m_gate.OnMoveStart();
		if (m_troopCamp != null) m_troopCamp.OnMoveStart();
		if (m_garrisonedDefender != null) m_garrisonedDefender.OnMoveStart();
		if (m_draggablePurchase != null) m_draggablePurchase.OnMoveStart();
		if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.OnMoveStart();
		if (m_bastion != null) m_bastion.OnMoveStart();
		// Arrows are shown only on request and are hidden in OnMoveComplete.
		if (showArrows) MovableArrows.ShowArrows(this);
	}

	/// <summary>
	/// The move has ended where the entity stands now; saveEntity writes the new spot.
	/// </summary>
	public void OnMoveComplete(bool saveEntity = true, bool showMessages = true, bool updateGroup = true, bool moveTroops = true, TroopCampHelper.MethodToFormation method = TroopCampHelper.MethodToFormation.MOVE)
	{
		// Arrows are hidden first and group children are moved before the helpers save, so saved
		// positions include the group's new layout.
		MovableArrows.HideArrows(this);
		if (updateGroup) UpdateGroupPositions();
		if (m_building != null) m_building.OnMoveComplete(saveEntity, showMessages);
		if (m_goodyHut != null) m_goodyHut.OnMoveComplete(saveEntity);
		if (m_wonder != null) m_wonder.OnMoveComplete(saveEntity);
		if (m_gate != null) m_gate.OnMoveComplete(saveEntity);
		// A troop camp's troops move to formation only when moveTroops is set, using the given
		// method, MOVE by default.
		if (m_troopCamp != null && moveTroops) m_troopCamp.OnMoveComplete(method);
		if (m_garrisonedDefender != null) m_garrisonedDefender.OnMoveComplete();
		if (m_boost != null) m_boost.OnMoveComplete(saveEntity);
		if (m_eventGeneralBuilding != null) m_eventGeneralBuilding.OnMoveComplete();
		if (m_supplyDrop != null) m_supplyDrop.OnMoveComplete(saveEntity);
		if (m_bastion != null) m_bastion.OnMoveComplete();
	}

	/// <summary>
	/// A second entity of a multi-drop purchase is placed: this one moves to its spot.
	/// </summary>
	public void MovePurchase(EntityController other)
	{
		// The draggable purchase moves to the other entity's iso position; entities without one
		// stay where they are.
		if (m_draggablePurchase != null) m_draggablePurchase.OnMoving(other.isobody.position);
	}

	public void OnObjectTap(EntityController tapped)
	{
		// Fauna react to taps on other entities as to a tap on that spot; a tap on the animal
		// itself is ignored here.
		if (m_fauna != null && tapped != this) m_fauna.OnTerrainTap(tapped.isobody.position);
	}

	public Dictionary<EntityController, Vector3> GetGroupPositions()
	{
		// Offsets are relative to this entity's iso position; an entity without a group gets an
		// empty dictionary.
		Dictionary<EntityController, Vector3> offsets = new Dictionary<EntityController, Vector3>();
		if (m_group == null) return offsets;

		List<EntityController> children = m_group.GetGroupObjects();
		List<Vector3> positions = m_group.GetGroupPositions();
		for (int i = 0; i < children.Count; i++)
		{
			// Children and positions are read as parallel lists, index for index; e.g. a child at
			// (12, 8) under a parent at (10, 10) gets the offset (2, -2).
			offsets[children[i]] = positions[i] - isobody.position;
		}

		return offsets;
	}

	// upgrades, jobs and their costs
	public int GetAlternateUpgradeAmount() { return GetUpgradeAmount(true); }
	public TagEnum GetAlternateUpgradeType() { return GetUpgradeType(true); }

	/// <summary>
	/// The level's cost before discounts (the config's own amount).
	/// </summary>
	public int GetOriginalCostAmount()
	{
		// An expansion gives its ramping cost; entities without an upgrade helper give their
		// market cost; upgradable ones give the next level's first cost delta.
		if (m_expansion != null) return m_expansion.GetOriginalRampingCostAmount();
		if (m_upgrade == null) return c.GetOriginalMarketCostAmount();

		return UpgradeConfigAt(GetLevel() + 1, 0);
	}

	/// <summary>
	/// Index 1 is the alternate resource's cost delta for the next level.
	/// </summary>
	public int GetOriginalAlternateUpgradeAmount() { return UpgradeConfigAt(GetLevel() + 1, 1); }

	private int UpgradeConfigAt(int level, int index)
	{
		List<UpgradeConfig> configs = c.upgradeHelperConfig.upgradeConfigs;
		// An empty upgrade table costs nothing.
		if (configs.Count == 0) return 0;

		// Levels past the table take the last entry; e.g. with 5 configs, level 7 reads
		// configs[4].
		UpgradeConfig next = configs[Mathf.Min(level, configs.Count - 1)];
		// index picks the cost delta, 0 for the main resource and 1 for the alternate; a level
		// with fewer deltas costs 0.
		return next.persistentCostDeltas.Count > index ? next.persistentCostDeltas[index].GetAmount() : 0;
	}

	public int GetOriginalNumCitizens()
	{
		if (m_expansion != null) return m_expansion.GetOriginalCitizenAmount();

		// Non-expansion entities take the original citizen count from their id and current level.
		return Util.GetOriginalNumCitizens(entityId, GetLevel());
	}

	public int GetPercentDiscount() { return m_expansion != null ? m_expansion.GetRampingCostPercentDiscount() : 0; }

	public TagEnum GetCostType()
	{
		// A purchased resource is asked before a collectible; otherwise the cost comes from the
		// config c.
		if (m_purchasedResource != null) return m_purchasedResource.GetCostType();
		if (m_purchasedCollectible != null) return m_purchasedCollectible.GetCostType();

		return c.GetCostType();
	}

	public int GetCostAmount()
	{
		if (m_purchasedResource != null) return m_purchasedResource.GetCostAmount();
		if (m_purchasedCollectible != null) return m_purchasedCollectible.GetCostAmount();

		return c.GetMarketCostAmount();
	}

	/// <summary>
	/// A stat of the entity at its current level, as its upgrade table adds it up.
	/// </summary>
	public int GetCurrentLevelAmount(TagEnum stat) { return m_upgrade != null ? UpgradeHelper.GetItemStatAtLevel(c.upgradeHelperConfig, stat, false, GetLevel()) : m_stats.Get(stat); }

	/// <summary>
	/// How much the stat grows with the next level.
	/// </summary>
	public int GetNextLevelAmount(TagEnum stat)
	{
		// Nothing grows past the max level or on entities without upgrades.
		if (m_upgrade == null || AtMaxUpgrades()) return 0;

		// The growth is the next level's stat minus the current one; e.g. 120 at the next level
		// and 100 now give 20.
		return UpgradeHelper.GetItemStatAtLevel(c.upgradeHelperConfig, stat, false, GetLevel() + 1) - GetCurrentLevelAmount(stat);
	}

	/// <summary>
	/// Upgradable entities read the stat at their max level from the upgrade table; others use the
	/// m_maxStats values.
	/// </summary>
	public int GetMaxLevelAmount(TagEnum stat) { return m_upgrade != null ? UpgradeHelper.GetItemStatAtLevel(c.upgradeHelperConfig, stat, false, GetMaxUpgradeLevel()) : m_maxStats.Get(stat); }

	/// <summary>
	/// Pays the next level's cost (the alternate resource when asked), then starts the upgrade.
	/// </summary>
	public void StartUpgrade_WithPay(bool instant = false, bool useAlternateResource = false)
	{
		// useAlternateResource picks the alternate cost type and amount, both from the upgrade
		// helper.
		TagEnum costType = GetUpgradeType(useAlternateResource);
		int cost = GetUpgradeAmount(useAlternateResource);
		// Nothing is charged when the type is NULL or the cost is 0; the upgrade starts either
		// way.
		if (costType != TagEnum.NULL && cost > 0)
		{
			// The analytics level is the one being upgraded to, one above the current level.
			Analytics.Platform.SpendEvent("start", "upgrade", string.Empty, costType, cost, Tag.GetStringFromTag(entityId), GetLevel() + 1, 1, pm.GetTotalStat(costType), pm.GetTotalMaxStat(costType));
			pm.SimSubtract(costType, cost);
		}

		StartUpgrade(instant, useAlternateResource);
	}

	public void StartUpgrade(bool instant = false, bool useAlternateResource = false)
	{
		// Entities without an upgrade helper do nothing, so no harvest or garrison helper is told
		// of an upgrade that did not start.
		if (m_upgrade == null) return;

		m_upgrade.StartUpgrade();
		if (m_harvest != null) m_harvest.StartUpgrade();
		if (m_serverHarvest != null) m_serverHarvest.StartUpgrade();
		if (m_garrisonedDefender != null) m_garrisonedDefender.StartUpgrade();
		// An instant upgrade speeds up by the whole time left, so the job finishes at once.
		if (instant) m_upgrade.SpeedUp(m_upgrade.GetJobTimeLeft());
		// The entity is persisted after the helpers are updated, so the saved state includes the
		// started upgrade.
		Main.GetInstance().UpdateEntity(this);
	}

	/// <summary>
	/// The level goes up by one and every helper that depends on the level follows.
	/// </summary>
	public void LevelUp(bool save = true, bool showMessage = true, bool instant = false, bool rebate = false, bool updateDisplay = true)
	{
		// The upgrade helper raises the level first, so the helpers told afterwards see the new
		// level.
		if (m_upgrade != null) m_upgrade.LevelUp();
		if (m_gate != null) m_gate.LevelUp();
		if (m_embassy != null) m_embassy.OnLevelUp();
		if (m_garrisonedDefender != null) m_garrisonedDefender.OnLevelUp();
		if (m_museum != null) m_museum.OnLevelUp();
		if (m_port != null) m_port.OnLevelUp(instant);
		// OnInstantUpgrade runs after the port is told, with the same instant flag the port got.
		if (instant) OnInstantUpgrade();
		if (m_serverHarvest != null) m_serverHarvest.OnLevelUp();
		if (m_troopSpellContainer != null) m_troopSpellContainer.OnLevelUp();
		// The artset depends on the level, so the cached one is dropped before the display
		// updates.
		InvalidateCachedArtset();
		if (updateDisplay) UpdateDisplay(true);
		if (save) Main.GetInstance().UpdateEntity(this);
	}

	public double GetJobTimeLeft()
	{
		// A running upgrade wins over any other job; an idle upgrade helper is asked only at the
		// end.
		if (m_upgrade != null && m_upgrade.IsUpgrading()) return m_upgrade.GetJobTimeLeft();
		if (m_expansion != null) return m_expansion.GetJobTimeLeft();
		if (m_goodyHut != null) return m_goodyHut.GetJobTimeLeft();
		if (m_goodyCamp != null) return m_goodyCamp.GetJobTimeLeft();
		if (m_wonder != null) return m_wonder.GetJobTimeLeft();
		// Reached by an upgradable entity with no running upgrade and none of the job helpers
		// above.
		if (m_upgrade != null) return m_upgrade.GetJobTimeLeft();

		return 0d;
	}

	public double GetJobStartTime()
	{
		// Start times come only from an expansion or the upgrade helper; everything else reads 0.
		if (m_expansion != null) return m_expansion.GetJobStartTime();
		if (m_upgrade != null) return m_upgrade.GetJobStartTime();

		return 0d;
	}

	/// <summary>
	/// The whole time of the entity's job; for an expansion, of the clear the given number of
	/// clears from now.
	/// </summary>
	public double GetJobTimeTotal(int rampingOffset = 0)
	{
		// rampingOffset chooses a later clear; e.g. 1 asks for the clear after the next one.
		if (m_expansion != null) return m_expansion.GetRampingTime(rampingOffset);
		if (m_upgrade != null) return GetUpgradeTime();

		// Entities with neither an expansion nor upgrades report their time left as the total.
		return GetJobTimeLeft();
	}

	/// <summary>
	/// Jobs of under five minutes are finished for free while the rails allow it.
	/// </summary>
	public bool FreeUnderFive() { return RailsMgr.Instance.AllowFreeUnderFive(); }

	public int GetJobBuyThroughCost(int rampingOffset = 0)
	{
		// The time left is what the player pays to skip.
		double time = GetJobTimeLeft();
		// An idle expansion has no time left, so the price is that of its next clear's whole time
		// instead.
		if (time <= 0d && m_expansion != null && !IsBeingCleared()) time = GetJobTimeTotal(rampingOffset);

		// Gems are converted from seconds; the second argument is false while free-under-five is
		// allowed.
		return BuyoutCalculator.ConvertTimeToGems(time, !FreeUnderFive());
	}

	public bool CanBuyThrough()
	{
		// Each job helper checks its own affordability; others compare the general buy-through
		// cost with the player's gems.
		if (m_expansion != null) return m_expansion.CanBuyThrough();
		if (m_goodyHut != null) return m_goodyHut.CanBuyThrough();
		if (m_goodyCamp != null) return m_goodyCamp.CanBuyThrough();
		if (m_wonder != null) return m_wonder.CanBuyThrough();
		if (m_eventSpellFactory != null) return m_eventSpellFactory.CanBuyThrough();
		if (m_university != null) return m_university.CanBuyThrough();
		if (m_port != null) return m_port.CanBuyThrough();

		// A cost equal to the gem total can still be paid.
		return GetBuyThroughCost() <= pm.GetTotalStat(TagEnum.GEMS);
	}

	public void DoBuyThrough()
	{
		// Only the first present helper buys through; the rest of the chain is skipped.
		if (m_expansion != null) m_expansion.DoJobBuyThrough();
		else if (m_goodyHut != null) m_goodyHut.DoJobBuyThrough();
		else if (m_goodyCamp != null) m_goodyCamp.DoJobBuyThrough();
		else if (m_wonder != null) m_wonder.DoJobBuyThrough();
		else if (m_eventSpellFactory != null) m_eventSpellFactory.DoJobBuyThrough();
		else if (m_university != null) m_university.DoBuyThrough();
		else if (m_port != null) m_port.DoBuyThrough();
		else if (m_fauna != null) m_fauna.DoBuyThrough();
		else if (m_troopFactory != null || m_upgrade != null)
		{
			// The troop factory queue is skipped before the upgrade job, and only one of them is
			// finished.
			int cost = GetBuyThroughCost();
			pm.SimSubtract(TagEnum.GEMS, cost);
			if (m_troopFactory != null) m_troopFactory.SpeedUp(m_troopFactory.GetRemainingTimeInQueues());
			else m_upgrade.SpeedUp(m_upgrade.GetJobTimeLeft());
			// Gems and jobs changed, so the player state is saved once both are done.
			Main.GetInstance().SavePlayerState();
		}
	}

	public void DoFreeBuyThrough(bool save)
	{
		// save adds a save of the player state after the free buy-through.
		DoFreeBuyThrough();
		if (save) Main.GetInstance().SavePlayerState();
	}

	public int GetBuyThroughCost()
	{
		// Troop factories price the whole queue; libraries and armories price the first slot;
		// everything else prices its current job.
		if (m_troopFactory != null) return BuyoutCalculator.ConvertTimeToGems(m_troopFactory.GetRemainingTimeInQueues());
		if (m_library != null) return GetLibraryBuyThroughCost(true);
		if (m_armory != null) return GetArmoryBuyThroughCost(true);

		return GetJobBuyThroughCost(0);
	}

	public int GetBuyThroughCost(int idx) { return m_port != null ? m_port.GetBuyThroughCost(idx) : 0; }
	public int GetBuyThroughCost(MasterySkillConfig config) { return m_university != null ? m_university.GetBuyThroughCost(config) : 0; }
	public int GetAllJobBuyThroughCost() { return m_university != null ? m_university.GetBuyThroughCostAll() : 0; }

	public LocalNotif GetUpgradeLocalNotification()
	{
		// null means there is no upgrade to notify about.
		if (!IsUpgrading()) return null;

		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");
		string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_body"), GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, GetJobTimeLeft());
	}

	private LocalNotif ResearchNotification(string itemName, double timeLeft)
	{
		// A finished or empty slot gives no notification.
		if (timeLeft <= 0d) return null;

		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");
		string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_research_body"), itemName);
		return LocalNotificationFactory.Instance.CreateNotification(title, body, timeLeft);
	}

	public LocalNotif GetClearingLocalNotification() { return m_expansion != null && m_expansion.HasLocalNotification() ? m_expansion.GetLocalNotification() : null; }
	public LocalNotif GetExpeditionLocalNotification() { return m_port != null && m_port.HasLocalNotification() ? m_port.GetLocalNotification() : null; }
	public LocalNotif GetUniversityLocalNotification() { return m_university != null && m_university.HasLocalNotification() ? m_university.GetLocalNotification() : null; }

	public LocalNotif GetLibraryLocalNotification()
	{
		if (m_library == null || !IsResearching()) return null;

		// The first slot is notified when it is researching and either the second is idle or the
		// first ends no later; e.g. 300 seconds against 120 notifies the second slot.
		bool first = IsLibraryResearching(true) && (!IsLibraryResearching(false) || GetLibraryResearchTimeLeft(true) <= GetLibraryResearchTimeLeft(false));
		return ResearchNotification(GetItemBeingResearchedDisplayName(first), GetLibraryResearchTimeLeft(first));
	}

	public LocalNotif GetArmoryLocalNotification()
	{
		if (m_armory == null || !IsArmoryResearching(true)) return null;

		// The first slot is chosen unless the second is also researching and ends sooner.
		bool first = !IsArmoryResearching(false) || GetArmoryResearchTimeLeft(true) <= GetArmoryResearchTimeLeft(false);
		return ResearchNotification(Util.GetDisplayName(GetItemBeingResearched(first)), GetArmoryResearchTimeLeft(first));
	}

	public LocalNotif GetTroopFactoryLocalNotification()
	{
		// An empty or finished troop queue gives no notification.
		if (m_troopFactory == null || m_troopFactory.GetRemainingTimeInQueues() <= 0d) return null;

		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");
		string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_troops_body"), GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, m_troopFactory.GetRemainingTimeInQueues());
	}

	/// <summary>
	/// When the citizens busy at this entity's job come free.
	/// </summary>
	public LocalNotif GetCitizenLocalNotification()
	{
		// Any job with time left gives a notification for when its citizens come free.
		double timeLeft = GetJobTimeLeft();
		if (timeLeft <= 0d) return null;

		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_upgrade_title");
		string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_citizen_body"), GetDisplayName());
		return LocalNotificationFactory.Instance.CreateNotification(title, body, timeLeft);
	}

	public void ApplySpeedUp(Dictionary<Consumable, int> consumables, Action onComplete)
	{
		// An expansion gets the speed-up before a wonder; only one receives it.
		if (m_expansion != null) m_expansion.ApplySpeedUp(consumables, onComplete);
		else if (m_wonder != null) m_wonder.ApplySpeedUp(consumables, onComplete);
	}

	public void ApplySpeedUpExpedition(Dictionary<Consumable, int> consumables, int idx, Action onComplete) { if (m_port != null) m_port.ApplySpeedUp(consumables, idx, onComplete); }
	public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, MasterySkillConfig skill, Action onComplete) { if (m_university != null) m_university.ApplySpeedUpResearch(consumables, skill, onComplete); }

	/// <summary>
	/// Speeds up the armory slot that researches the item; the server gives the new start.
	/// </summary>
	public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, TagEnum research, Action onComplete)
	{
		if (m_armory == null) return;

		// The slot is fixed before the server is called, so the callback speeds up the slot that
		// held the item at that time.
		bool first = IsResearchItemFirstSlot(research);
		// The delegates read the time left and total of that armory slot when the server answers.
		ApplySlotSpeedUp("armory", research.ToString(), consumables, onComplete, () => GetArmoryResearchTimeLeft(first), () => m_armory.GetResearchTime(first), (double seconds) => m_armory.SpeedUp(first, seconds));
	}

	public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, string techId, Action onComplete)
	{
		if (m_library == null) return;

		// The library tech is in the first slot if that slot holds its id; otherwise the second
		// slot is used.
		bool first = m_library.GetTechIdBeingResearched(true) == techId;
		ApplySlotSpeedUp("library", techId, consumables, onComplete, () => GetLibraryResearchTimeLeft(first), () => m_library.GetResearchTime(first), (double seconds) => m_library.SpeedUp(first, seconds));
	}

	private void ApplySlotSpeedUp(string type, string id, Dictionary<Consumable, int> consumables, Action onComplete, Func<double> timeLeft, Func<double> totalTime, Action<double> speedUp)
	{
		// Consumables are claimed locally at once, before the server answers.
		Main.GetInstance().player.ClaimConsumables(consumables);
		// A copy of the dictionary is kept, so the claim is finished with the same items even if
		// the caller changes its dictionary.
		Dictionary<Consumable, int> claimed = new Dictionary<Consumable, int>(consumables);
		// The server gives back the new start time of the slot's job.
		Main.GetInstance().GetServer().ApplySpeedUp(pm.GetPlayerID(), type, id, consumables, delegate(double startTime)
		{
			Main.GetInstance().player.FinishConsumableClaim(claimed);
			// A start time of -1 or less changes nothing but still ends the claim and calls
			// onComplete.
			if (startTime > -1.0)
			{
				// The new time left is total time minus time since the new start; e.g. 3600 total
				// and 1800 elapsed give 1800. The slot speeds up by its current time left minus
				// that, e.g. 3000 minus 1800, so 1200 seconds.
				double newTimeLeft = Math.Max(0.0, totalTime() - (Main.getTime() - startTime));
				speedUp(timeLeft() - newTimeLeft);
				Main.GetInstance().UpdateEntity(this);
			}

			// onComplete runs after the server answer in every case.
			if (onComplete != null) onComplete();
		});
	}

	// research: library, armory, university, spells
	public bool IsResearching()
	{
		// The first present research helper answers; an armory counts as researching when either
		// slot is busy.
		if (m_library != null) return m_library.IsResearching();
		if (m_university != null) return m_university.IsResearching();
		if (m_spellResearch != null) return m_spellResearch.IsResearching();
		if (m_armory != null) return IsArmoryResearching(true) || IsArmoryResearching(false);

		return false;
	}

	public void StartResearch(TagEnum item)
	{
		// Both armory and spell research start the item if present.
		if (m_armory != null) m_armory.StartResearch(item);
		if (m_spellResearch != null) m_spellResearch.StartResearch(item);
	}

	public void StartInstantResearch(TagEnum item)
	{
		// The research starts normally, then the armory slot holding it speeds up by its whole
		// time left before the research is completed.
		StartResearch(item);
		bool first = IsResearchItemFirstSlot(item);
		if (m_armory != null) m_armory.SpeedUp(first, GetArmoryResearchTimeLeft(first));
		CompleteResearch(true);
	}

	public void StartInstantMasterySkillResearch(MasterySkillConfig config) { StartMasterySkillResearch(config, true); }

	public double GetResearchTime(bool firstSlot)
	{
		if (m_library != null) return m_library.GetResearchTime(firstSlot);
		if (m_armory != null) return m_armory.GetResearchTime(firstSlot);

		return 0d;
	}

	/// <summary>
	/// The armory time is given only for an item in one of its slots; others read 0.
	/// </summary>
	public double GetResearchTime(TagEnum item) { return m_armory != null && IsItemBeingResearched(item) ? m_armory.GetResearchTime(IsResearchItemFirstSlot(item)) : 0d; }
	public double GetResearchTime(MasterySkillConfig config) { return m_university != null ? m_university.GetResearchTime(config) : 0d; }

	public double GetResearchTimeLeft()
	{
		if (m_spellResearch != null) return m_spellResearch.GetResearchTimeLeft();
		if (m_university != null) return m_university.GetResearchTimeLeft();
		// For an armory, the longer slot time tells when both slots are done; e.g. 120 and 900
		// seconds give 900.
		if (m_armory != null) return Math.Max(GetArmoryResearchTimeLeft(true), GetArmoryResearchTimeLeft(false));

		return 0d;
	}

	public double GetMasteryResearchTime(MasterySkillConfig config) { return GetResearchTime(config); }
	public double GetMasteryResearchTimeLeft(MasterySkillConfig config) { return m_university != null ? m_university.GetResearchTimeLeft(config) : 0d; }
	public MasterySkillConfig GetCurrentResearchByMaster(int masterId) { return m_university != null ? m_university.GetCurrentResearchByMaster(masterId) : null; }
	public bool MasterySkillAtMaxLevel(MasterySkillConfig config) { return m_university != null && m_university.HasCompletedMasterySkill(config); }
	public bool IsSpeedUpInFlightMastery(MasterySkillConfig config) { return m_university != null && m_university.IsSpeedUpInFlight(config); }
	public bool CanBuyThroughByMaster(int masterId) { return m_university != null && m_university.CanBuyThrough(masterId); }
	public void DoBuyThroughByMaster(int masterId, bool fromSpeedUp) { if (m_university != null) m_university.DoBuyThroughSingle(masterId); }

	/// <summary>
	/// Counts, for each leader, the skills researched and the skills there are.
	/// </summary>
	public void UpdateLeaderResearchedCount()
	{
		if (m_university == null) return;

		// Two counts per leader: researched skills and total skills, built from every mastery
		// skill config.
		Dictionary<int, int> researched = new Dictionary<int, int>();
		Dictionary<int, int> total = new Dictionary<int, int>();
		foreach (MasterySkillConfig config in Main.gameConfig.masterySkills.Values)
		{
			int count;
			// TryGetValue leaves count at 0 for a new leader, so the first skill counts as 1.
			total.TryGetValue(config.masterId, out count);
			total[config.masterId] = count + 1;
			researched.TryGetValue(config.masterId, out count);
			researched[config.masterId] = count + (m_university.HasResearchedMasterySkill(config) ? 1 : 0);
		}

		// Every leader with at least one skill gets both counts; e.g. a leader with 5 skills and 2
		// researched gets max 5 and current 2.
		foreach (KeyValuePair<int, int> leader in total)
		{
			m_university.SetMaxMasterySkillCountByMaster(leader.Value, leader.Key);
			m_university.SetCurMasterySkillCountByMaster(researched[leader.Key], leader.Key);
		}
	}

	public TagEnum GetItemBeingResearched(bool firstSlot)
	{
		if (m_armory != null) return m_armory.GetItemBeingResearched(firstSlot);
		if (m_spellResearch != null) return m_spellResearch.GetItemBeingResearched();

		return TagEnum.NULL;
	}

	public bool IsItemBeingResearched(TagEnum item)
	{
		// Spell research has one slot and compares its single item.
		if (m_spellResearch != null) return m_spellResearch.GetItemBeingResearched() == item;

		// Armory items are compared with both slots; NULL is excluded so an empty slot does not
		// match.
		return item != TagEnum.NULL && (GetItemBeingResearched(true) == item || GetItemBeingResearched(false) == item);
	}

	/// <summary>
	/// false for an item in the second slot or not being researched at all.
	/// </summary>
	public bool IsResearchItemFirstSlot(TagEnum item) { return GetItemBeingResearched(true) == item; }
	public bool HasArmoryTimeScale(bool firstSlot) { return false; }
	public bool HasArmoryTimeScale(TagEnum item) { return IsItemBeingResearched(item) && HasArmoryTimeScale(IsResearchItemFirstSlot(item)); }
	/// <summary>
	/// The first and second slots are read in order; empty slots are skipped, so the list holds 0
	/// to 2 items.
	/// </summary>
	public List<TagEnum> GetResearchingArmoryTags() { List<TagEnum> tags = new List<TagEnum>(); for (int i = 0; i < 2; i++) { TagEnum t = GetItemBeingResearched(i == 0); if (t != TagEnum.NULL) tags.Add(t); } return tags; }

	/// <summary>
	/// A copy of the coalition list is returned, so callers cannot change the armory's config
	/// through it.
	/// </summary>
	public List<TagEnum> GetCoalitionTypes() { return m_armory != null ? new List<TagEnum>(m_armory.Config().coalitionTypes) : new List<TagEnum>(); }
	/// <summary>
	/// FindAll builds a new list of the coalition types that match, e.g. the generals for
	/// GetGeneralTypes.
	/// </summary>
	private List<TagEnum> ArmoryTypes(Predicate<TagEnum> match) { return m_armory != null ? m_armory.Config().coalitionTypes.FindAll(match) : new List<TagEnum>(); }
	public List<TagEnum> GetGeneralTypes() { return ArmoryTypes(Util.IsGeneral); }
	public List<TagEnum> GetFactoryTypes() { return ArmoryTypes(Util.IsFactoryUnit); }
	public List<TagEnum> GetAircraftTypes() { return ArmoryTypes(Util.IsAirUnit); }
	/// <summary>
	/// Generals are also troops by Util, so they are excluded here and asked with IsGeneral.
	/// </summary>
	public bool IsTroop(TagEnum item) { return Util.IsTroop(item) && !Util.IsGeneral(item); }
	public bool IsGeneral(TagEnum item) { return Util.IsGeneral(item); }
	public bool IsFactory(TagEnum item) { return Util.IsFactoryUnit(item); }
	public bool IsAircraft(TagEnum item) { return Util.IsAirUnit(item); }
	public bool IsSpell(TagEnum item) { return Util.IsSpell(item); }
	public bool IsCoalition(TagEnum item) { return Util.IsCoalition(item); }
	public bool IsTroopUnlocked(TagEnum troop) { return pm.IsTroopUnlocked(troop); }
	/// <summary>
	/// A spell counts as unlocked once its level is above 0.
	/// </summary>
	public bool IsSpellUnlocked(TagEnum spell) { return pm.GetSpellLevel(spell) > 0; }

	public int GetArmoryBuyThroughCost(bool firstSlot) { return BuyoutCalculator.ConvertTimeToGems(GetArmoryResearchTimeLeft(firstSlot)); }
	/// <summary>
	/// The slot must be researching and the gem cost must be no more than the player's gems.
	/// </summary>
	public bool CanBuyThroughArmory(bool firstSlot) { return IsArmoryResearching(firstSlot) && GetArmoryBuyThroughCost(firstSlot) <= pm.GetTotalStat(TagEnum.GEMS); }
	public bool CanBuyThroughArmoryItem(TagEnum item) { return IsItemBeingResearched(item) && CanBuyThroughArmory(IsResearchItemFirstSlot(item)); }

	public void DoBuyThroughArmory(bool firstSlot)
	{
		// The cost is taken before the speed-up, while the slot still has time left.
		int cost = GetArmoryBuyThroughCost(firstSlot);
		Analytics.Platform.SpendEvent("finish", "armory", string.Empty, TagEnum.GEMS, cost, Tag.GetStringFromTag(GetItemBeingResearched(firstSlot)), GetLevel(), 1, pm.GetTotalStat(TagEnum.GEMS), 0);
		pm.SimSubtract(TagEnum.GEMS, cost);
		// The slot is sped up by its whole time left, then the armory finishes the research, and
		// the player state is saved.
		m_armory.SpeedUp(firstSlot, GetArmoryResearchTimeLeft(firstSlot));
		m_armory.FinishResearch();
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Asks first: the popup shows the price and the buy runs on yes, then the callback.
	/// </summary>
	public void DoBuyThroughArmoryWithCallback(string buttonText, string bodyText, bool firstSlot, Action onComplete)
	{
		// The popup gets the time left less one second; on yes the affordability is checked again,
		// since time passed while the popup was open.
		WinMgr.GetInstance().ShowYesNoPopup(buttonText, bodyText, true, (float)GetArmoryResearchTimeLeft(firstSlot) - 1f, delegate()
		{
			// A player short of crowns sees the not-enough popup instead, and onComplete does not
			// run.
			if (!CanBuyThroughArmory(firstSlot))
			{
				WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
				return;
			}

			DoBuyThroughArmory(firstSlot);
			if (onComplete != null) onComplete();
		});
	}

	/// <summary>
	/// The armory's second slot costs what the library's does.
	/// </summary>
	public int GetSecondArmorySlotCost() { EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library); return library != null ? library.GetSecondLibrarySlotCost() : 0; }
	/// <summary>
	/// The armory cost type also comes from the library, GEMS when the player has no library.
	/// </summary>
	public TagEnum GetSecondArmorySlotCostType() { EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library); return library != null ? library.GetSecondLibrarySlotCostType() : TagEnum.GEMS; }
	/// <summary>
	/// The price of the second slot when the player can pay it now, else 0.
	/// </summary>
	public int CanBuySecondArmorySlot() { return m_armory != null && !HasSecondArmorySlotUnlocked() && GetSecondArmorySlotCost() <= pm.GetTotalStat(GetSecondArmorySlotCostType()) ? GetSecondArmorySlotCost() : 0; }

	public void DoBuySecondArmorySlot()
	{
		// The cost is subtracted before the slot is unlocked and the player state saved; the
		// caller checks affordability first, e.g. with CanBuySecondArmorySlot.
		pm.SimSubtract(GetSecondArmorySlotCostType(), GetSecondArmorySlotCost());
		m_armory.UnlockSecondArmorySlot();
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// A price of 0 means the slot can't be bought now.
	/// </summary>
	public int CanBuySecondLibrarySlot() { return m_library != null && m_library.CanBuySecondLibrarySlot() ? m_library.GetSecondLibrarySlotCost() : 0; }

	public int GetLibraryBuyThroughCost(bool firstSlot) { return BuyoutCalculator.ConvertTimeToGems(GetLibraryResearchTimeLeft(firstSlot)); }
	public bool CanBuyThroughLibrary(bool firstSlot) { return IsLibraryResearching(firstSlot) && GetLibraryBuyThroughCost(firstSlot) <= pm.GetTotalStat(TagEnum.GEMS); }

	public void DoBuyThroughLibrary(bool firstSlot)
	{
		int cost = GetLibraryBuyThroughCost(firstSlot);
		Analytics.Platform.SpendEvent("finish", "library", string.Empty, TagEnum.GEMS, cost, m_library.GetTechIdBeingResearched(firstSlot), GetLevel(), 1, pm.GetTotalStat(TagEnum.GEMS), 0);
		pm.SimSubtract(TagEnum.GEMS, cost);
		m_library.SpeedUp(firstSlot, GetLibraryResearchTimeLeft(firstSlot));
		m_library.FinishResearch();
		Main.GetInstance().SavePlayerState();
	}

	public bool IsSpeedUpInFlightResearch(bool firstSlot) { return false; }
	public bool IsSpeedUpInFlightResearch(TagEnum item) { return IsItemBeingResearched(item) && IsSpeedUpInFlightResearch(IsResearchItemFirstSlot(item)); }

	public TechConfig GetTech(string techId) { return TechConfig.Get(techId); }

	public LibraryTech GetTechBeingResearched(bool firstSlot = true)
	{
		// null when there is no library or the slot holds no tech.
		string techId = m_library != null ? m_library.GetTechIdBeingResearched(firstSlot) : null;
		return techId != null ? new LibraryTech(techId, GetLibraryResearchTimeLeft(firstSlot)) : null;
	}

	public string GetItemBeingResearchedDisplayName(bool firstSlot)
	{
		string techId = m_library != null ? m_library.GetTechIdBeingResearched(firstSlot) : null;
		return techId != null ? TechConfig.Get(techId).GetDisplayName() : string.Empty;
	}

	public List<LibraryTech> GetResearchingLibraryTechs()
	{
		List<LibraryTech> techs = new List<LibraryTech>();
		// The first slot is read before the second, and empty slots are skipped.
		for (int i = 0; i < 2; i++)
		{
			LibraryTech tech = m_library != null ? GetTechBeingResearched(i == 0) : null;
			if (tech != null) techs.Add(tech);
		}

		return techs;
	}

	// expeditions
	public double GetExpeditionTimeLeft(int idx) { return m_port != null ? m_port.GetExpeditionTimeLeft(idx) : 0d; }
	/// <summary>
	/// -1 means there is no port, and so no expedition.
	/// </summary>
	public int GetShortestExpedition() { return m_port != null ? m_port.GetShortestExpeditionIdx() : -1; }
	public bool CanBuyThroughExpedition(int idx) { return m_port != null && m_port.CanBuyThrough(idx); }
	public int GetBuyThroughExpeditionCost(int idx) { return GetBuyThroughCost(idx); }
	public bool CanForceCycleExpedition(int idx) { return m_port != null && m_port.CanForceCycle(idx); }
	public void DoBuyThrough(int idx) { if (m_port != null) m_port.DoBuyThrough(idx); }

	// recipes: trade post, mercenary camp, temple
	private RecipeConfig RecipeOrNull(string recipeName) { return m_trade != null ? m_trade.GetRecipe(recipeName) : null; }

	private TagEnum RecipeOutputType(string recipeName)
	{
		RecipeConfig recipe = RecipeOrNull(recipeName);
		// The recipe's first output decides its type; a recipe without outputs gives NULL.
		return recipe != null && recipe.outputs.Count > 0 ? recipe.outputs[0].type : TagEnum.NULL;
	}

	public bool MinLevelCheck(string recipeName) { RecipeConfig recipe = RecipeOrNull(recipeName); return recipe != null && GetLevel() >= recipe.minLevel; }
	/// <summary>
	/// A maxLevel of 0 or less means no upper limit.
	/// </summary>
	public bool MaxLevelCheck(string recipeName) { RecipeConfig recipe = RecipeOrNull(recipeName); return recipe != null && (recipe.maxLevel <= 0 || GetLevel() <= recipe.maxLevel); }

	/// <summary>
	/// A blessing can't be bought while the player already has it.
	/// </summary>
	public bool BoostCountCheck(string recipeName) { return RecipeOutputType(recipeName) != TagEnum.BOOST || !pm.HasBoost(GetRecipeOutput(recipeName)); }

	/// <summary>
	/// A coalition can't be joined twice.
	/// </summary>
	public bool CoalitionCountCheck(string recipeName) { return RecipeOutputType(recipeName) != TagEnum.COALITION || !pm.sm.GetActiveCoalitionsAndLevels().ContainsKey(GetRecipeOutput(recipeName)); }

	/// <summary>
	/// No more coalitions than the player's cap.
	/// </summary>
	public bool CoalitionCapCheck(string recipeName) { return RecipeOutputType(recipeName) != TagEnum.COALITION || pm.sm.GetActiveCoalitionsAndLevels().Count < pm.GetTotalStat(TagEnum.COALITIONS); }

	public bool MercenaryCapCheck(string recipeName)
	{
		TagEnum merc = GetMercenaryName(recipeName);
		// The cost is the mercenary's queue cost for the owner's nation and troop level, or 1 when
		// the recipe makes no mercenary.
		int cost = merc != TagEnum.NULL ? TroopConfig.GetQueueCost(merc, GetNation(), pm.GetTroopLevel(merc)) : 1;
		// Queued plus existing mercenaries plus this cost must fit the cap; e.g. 2 queued, 5
		// existing and a cost of 3 fit a cap of 10 exactly.
		return GetQueuedMercenaryCount() + Main.GetInstance().troopMgr.GetTotalTroopPopulation(TagEnum.MERCENARIES) + cost <= GetMercenaryCap();
	}

	public bool RecipeComponentCheck(string recipeName) { return GetMissingComponents(recipeName).Count == 0; }

	/// <summary>
	/// The inputs of the recipe the player lacks, with how many are missing.
	/// </summary>
	public List<KeyValuePair<TagEnum, int>> GetMissingComponents(string recipeName)
	{
		List<KeyValuePair<TagEnum, int>> missing = new List<KeyValuePair<TagEnum, int>>();
		RecipeConfig recipe = RecipeOrNull(recipeName);
		if (recipe == null) return missing;

		foreach (DeltaConfig input in m_trade.GetInputs(recipe))
		{
			int have = pm.GetTotalStat(input.tag);
			// Only short inputs are listed, each with the shortfall; e.g. 30 held of 50 needed
			// lists 20.
			if (have < input.GetAmount()) missing.Add(new KeyValuePair<TagEnum, int>(input.tag, input.GetAmount() - have));
		}

		return missing;
	}

	public bool RecipeHasCrownCost(string recipeName) { return GetRecipeCrownCost(recipeName) > 0; }

	public int GetRecipeCrownCost(string recipeName)
	{
		RecipeConfig recipe = RecipeOrNull(recipeName);
		if (recipe == null) return 0;

		int crowns = 0;
		foreach (DeltaConfig input in m_trade.GetInputs(recipe))
		{
			// Only GEMS inputs count as crowns; other inputs are ignored here.
			if (input.tag == TagEnum.GEMS) crowns += input.GetAmount();
		}

		return crowns;
	}

	/// <summary>
	/// The recipe that makes the given mercenary.
	/// </summary>
	public RecipeConfig GetMercenaryRecipe(TagEnum merc)
	{
		List<RecipeConfig> recipes = GetRecipes();
		if (recipes == null) return null;

		// The first recipe whose first output is the mercenary is taken; null if none matches.
		return recipes.Find((RecipeConfig recipe) => recipe.outputs.Count > 0 && recipe.outputs[0].tag == merc);
	}

	/// <summary>
	/// The recipes that open at the given level of the building.
	/// </summary>
	public List<string> GetRecipeUnlocks(int level)
	{
		List<string> names = new List<string>();
		List<RecipeConfig> recipes = GetRecipes();
		if (recipes == null) return names;

		foreach (RecipeConfig recipe in recipes)
		{
			// Every recipe at or below the level is listed, so those from lower levels are
			// included; e.g. minLevels 1, 3 and 5 at level 3 list the first two.
			if (recipe.minLevel <= level) names.Add(recipe.name);
		}

		return names;
	}

	public void StartRecipeDelivery(string recipeName, bool instant = false, bool isTempleBattlePrep = false)
	{
		// Trade and present workshop helpers both start a delivery if present; the present
		// workshop ignores the recipe name.
		if (m_trade != null) m_trade.StartRecipeDelivery(recipeName);
		if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.StartRecipeDelivery();
	}

	/// <summary>
	/// A mercenary given for free: it joins the army without paying the recipe's inputs.
	/// </summary>
	public void DeliverFreeMercenary(string recipeName)
	{
		TagEnum merc = GetMercenaryName(recipeName);
		if (merc == TagEnum.NULL) return;

		// One mercenary is added to the player's stats and the lifetime stat counted, then the
		// player state is saved.
		pm.SimAdd(merc, 1);
		AddTroopTrainLifetimeStats(merc);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// The shipments this building has ordered are given up.
	/// </summary>
	public void CancelShipment()
	{
		// The trade helper is reset and the emissary's shipment name cleared, so both no longer
		// hold a shipment.
		if (m_trade != null) m_trade.Reset();
		if (m_emissary != null) m_emissary.SetShipmentName(string.Empty);
	}

	public void AddTroopTrainLifetimeStats(TagEnum troop) { pm.UpdateLifetimeQuestStat(troop, 1); }

	// troops held by the entity
	public int GetTroopCount() { return m_troopContainer != null ? m_troopContainer.GetTroopCount() : 0; }
	public int GetTroopCount(TagEnum type) { return m_troopContainer != null ? m_troopContainer.GetTroopCount(type) : 0; }

	public int GetTroopCapacity()
	{
		if (m_troopContainer != null) return m_troopContainer.GetTroopCapacity();
		if (m_wonder != null) return m_wonder.GetTroopCapacity();

		return 0;
	}

	public List<EntityController> GetTroops() { return m_troopCamp != null ? m_troopCamp.GetTroops() : new List<EntityController>(); }

	public void RemoveTroop(TagEnum type)
	{
		if (m_troopContainer != null) m_troopContainer.RemoveTroop(type);
		if (m_troopCamp != null) m_troopCamp.RemoveTroop(type);
		// Generals are also removed from a garrisoned defender, so the same call empties them
		// wherever they sit.
		if (m_garrisonedDefender != null && Util.IsGeneral(type)) m_garrisonedDefender.RemoveGeneral(type);
	}

	public void RemoveAllTroops()
	{
		if (m_troopContainer != null) m_troopContainer.RemoveAllTroops();
		if (m_troopCamp != null) m_troopCamp.RemoveAllTroops();
		if (m_garrisonedDefender != null) m_garrisonedDefender.RemoveAllTroops();
	}

	public void RemoveAllGarrisonedDefenders()
	{
		if (m_garrisonedDefender == null) return;

		// Both garrisoned troops and generals are removed, unlike RemoveAllTroops, which leaves
		// the garrisoned generals.
		m_garrisonedDefender.RemoveAllTroops();
		m_garrisonedDefender.RemoveAllGenerals();
	}

	public void RemoveGarrisonedGeneral(TagEnum general) { if (m_garrisonedDefender != null) m_garrisonedDefender.RemoveGeneral(general); }

	/// <summary>
	/// A defender set on a tower stands there at rest and does not walk.
	/// </summary>
	public void GarrisonDefenderInit()
	{
		// Attack mode off keeps the defender from seeking targets, and the idle_castle state shows
		// it standing.
		attackMode = false;
		ChangeDisplayState(TagEnum.idle_castle);
	}

	/// <summary>
	/// A troop factory is busy with queued troops; otherwise a spell factory is busy with queued
	/// spells.
	/// </summary>
	public bool IsBusy() { return m_troopFactory != null ? m_troopFactory.GetEnqueuedTroopPopulation() > 0 : (m_spellFactory != null && m_spellFactory.GetEnqueuedSpellCount() > 0); }

	public bool IsFull()
	{
		// A troop factory is full when the player's population of its cap stat reaches the
		// capacity.
		if (m_troopFactory != null) return Main.GetInstance().troopMgr.GetTotalTroopPopulation(CapStat()) >= Main.GetInstance().troopMgr.GetTroopCapacity(CapStat());
		if (m_spellFactory != null) return IsAtSpellCapacity();

		return false;
	}

	public void ForcePersistIfDirty() { Main.GetInstance().UpdateEntity(this); }
	public void SortTroopSpellBuckets(int sortType, bool ascending) { if (m_troopSpellContainer != null) m_troopSpellContainer.SortSpellBuckets(sortType, ascending); }
	public void UpdateTroopSpellsInStronghold() { if (m_troopSpellContainer != null) m_troopSpellContainer.UpdateTroopSpellsInStronghold(); }
	/// <summary>
	/// A camp gives one of its troops to a world war territory.
	/// </summary>
	public void DoTroopDonation(TagEnum troop) { RemoveTroop(troop); }
	public void DoTroopSpellDonation(TagEnum spell) { if (m_troopSpellContainer != null) m_troopSpellContainer.DonateTroopSpell(spell); }

	public float GetTotalDamageDealt()
	{
		// Damage totals come from the first present damage helper; an entity with several reports
		// only the first.
		if (m_troop != null) return m_troop.GetTotalDamageDealt();
		if (m_cannon != null) return m_cannon.GetTotalDamageDealt();
		if (m_doDamageAoE != null) return m_doDamageAoE.GetTotalDamageDealt();
		if (m_defenderFactory != null) return m_defenderFactory.GetTotalDamageDealt();
		if (m_generalDefender != null) return m_generalDefender.GetTotalDamageDealt();
		if (m_donatedDefenders != null) return m_donatedDefenders.GetTotalDamageDealt();
		if (m_eventGeneralBuilding != null) return m_eventGeneralBuilding.GetTotalDamageDealt();

		return 0f;
	}

	public List<TroopModel> GetUnspawnedDefenders()
	{
		List<TroopModel> defenders = new List<TroopModel>();
		// Unlike most queries, every present defender helper adds its unspawned defenders to the
		// list.
		if (m_defenderFactory != null) defenders.AddRange(m_defenderFactory.GetUnspawnedDefenders());
		if (m_generalDefender != null) defenders.AddRange(m_generalDefender.GetUnspawnedDefenders());
		if (m_donatedDefenders != null) defenders.AddRange(m_donatedDefenders.GetUnspawnedDefenders());
		if (m_eventGeneralBuilding != null) defenders.AddRange(m_eventGeneralBuilding.GetUnspawnedDefenders());

		return defenders;
	}

	public bool IsConnectedToTownHall()
	{
		// Area damage buildings and wonders report their road link; other entities read false.
		if (m_doDamageAoE != null) return m_doDamageAoE.IsConnectedToTownHall();
		if (m_wonder != null) return m_wonder.IsConnectedToTownHall();

		return false;
	}

	// attack limiter: how many troops chase one moving target
	private const int MAX_ATTACKERS_PER_MOVING_TARGET = 3;

	public void AttackLimiterStartAttack(EntityController target)
	{
		// The previous target is released first, so a troop is counted on at most one target.
		AttackLimiterReset();
		if (target == null) return;

		// The list is made on first use, so a target with no attackers yet has no list.
		if (target.troopsAttackingMe == null) target.troopsAttackingMe = new List<EntityController>();
		target.troopsAttackingMe.Add(this);
		myCurrentTroopTarget = target;
	}

	public bool AttackLimiterShouldAttack(EntityController target)
	{
		// A troop may attack if the target has no list, if it is already counted, or if fewer than
		// 3 are counted; e.g. with 3 others a fourth troop is turned away.
		return target.troopsAttackingMe == null || target.troopsAttackingMe.Contains(this) || target.troopsAttackingMe.Count < MAX_ATTACKERS_PER_MOVING_TARGET;
	}

	public void AttackLimiterReset()
	{
		// The troop is taken off its target's list and the link cleared.
		if (myCurrentTroopTarget != null && myCurrentTroopTarget.troopsAttackingMe != null) myCurrentTroopTarget.troopsAttackingMe.Remove(this);
		myCurrentTroopTarget = null;
	}

	/// <summary>
	/// The path-finding estimate from a node to the goal: one step of the cheapest cost per tile of
	/// the longer axis, which never overestimates.
	/// </summary>
	public int ApproximateCostToTarget(FloodNode node, int endX, int endY)
	{
		// The estimate is the larger axis distance times the base step cost; e.g. from (2, 3) to
		// (7, 5) it is 5 steps, as diagonals cost one step.
		return Mathf.Max(Mathf.Abs(node.worldX - endX), Mathf.Abs(node.worldY - endY)) * GlobalVars.BASE_MOVE_COST;
	}

	/// <summary>
	/// The gates on the troop's path open for it as it passes.
	/// </summary>
	public void AddGatesForPath(IList<EntityController> gates)
	{
		foreach (EntityController gate in gates)
		{
			// Only gates of the same owner open; enemy gates stay shut.
			if (gate.IsGate() && gate.pm == pm) gate.OpenGate(true);
		}
	}

	// citizens at work: while the player moves their job's building they stand and wait, then
	// they hurry to where it was put
	public void WaitWhileJobTargetMoving()
	{
		// The target is dropped, so the citizen stops and stands until RushToMovedJobTarget.
		if (m_troop != null) m_troop.ClearTarget();
		ChangeDisplayState(TagEnum.idle);
	}

	public void RushToMovedJobTarget() { ChangeDisplayState(TagEnum.walk); }

	/// <summary>
	/// A wave is an interrupting salute that returns to the previous state after one second.
	/// </summary>
	public void DoWave() { DoInteruptingAnimation(TagEnum.salute); }

	/// <summary>
	/// A hunter can chase this animal only while it is not hunted already.
	/// </summary>
	public bool CanHunt() { return m_huntable != null && m_huntable.numCitizensReadyToAttack == 0 && !IsDead(); }

	/// <summary>
	/// An expansion can't be cleared while something stands on it.
	/// </summary>
	public bool IsBlocked() { return m_expansion != null && Util.CheckIfAreaIsBlocked(isobody.position, (int)isobody.box.x); }

	// wonders, blessings, events
	public void AddTerraCottaArmy() { ShowGroupObjects("terra_cotta_army"); }
	/// <summary>
	/// The terra cotta army is a group whose objects are shown or hidden together.
	/// </summary>
	public void RemoveTerraCottaArmy() { HideGroupObjects("terra_cotta_army"); }
	public void CheckBoostUses() { if (m_boost != null) m_boost.CheckUses(); }
	/// <summary>
	/// Where the looping road buff animation stands now, so a restarted buff stays in step.
	/// </summary>
	public float GetRoadBuffModePlaybackPosition() { return Time.time; }
	/// <summary>
	/// Emptying sets the fillable building regenerating; RegenerateHealth and FinishRegenerating
	/// end that.
	/// </summary>
	public void EmptyEventFillableBuilding() { if (m_eventFillableBuilding != null) m_eventFillableBuilding.SetRegenerating(); }
	public bool HasUpgradedArtifacts() { return pm.sm.GetUpgradedArtifacts().Count > 0; }
	/// <summary>
	/// The overlay component is removed if present; there is nothing to undo otherwise.
	/// </summary>
	public void DestroySimpleConfirmationOverlay() { SimpleConfirmationOverlay overlay = GetComponent<SimpleConfirmationOverlay>(); if (overlay != null) Destroy(overlay); }
	public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, SupplyDropEventConfig eventConfig) { if (m_supplyDrop != null) m_supplyDrop.SetSupplyDropDetails(supplyDrop, eventConfig); }
	public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, string actionIcon) { if (m_supplyDrop != null) m_supplyDrop.SetSupplyDropDetails(supplyDrop, actionIcon); }

	public void StartDepart()
	{
		// Expedition and crown pass boats both depart if present.
		if (m_expeditionBoat != null) m_expeditionBoat.Depart();
		if (m_crownPassBoat != null) m_crownPassBoat.Depart();
	}

	public void UpdateOffScreenNotifications()
	{
		if (m_museum != null) m_museum.UpdateOffScreenNotifications();
		if (m_travelingMerchant != null) m_travelingMerchant.UpdateOffScreenNotifications();
		if (m_crownDock != null) m_crownDock.UpdateOffScreenNotifications();
	}

	/// <summary>
	/// The trade window opens for this entity, whether it is reached from battle prep or not.
	/// </summary>
	public void OpenCoalitionsWin(bool fromBattlePrep = false) { WinMgr.GetInstance().ShowTradeWin(this); }

	/// <summary>
	/// Share of the time left that one alliance member's help takes off the running upgrade.
	/// </summary>
	private const double ALLIANCE_HELP_SHARE = 0.1;

	/// <summary>
	/// An alliance member helped: the running upgrade ends sooner.
	/// </summary>
	public void ApplyAllianceHelpSpeedup()
	{
		// Each help takes a tenth of the time left; e.g. 600 seconds lose 60, and the next help
		// takes 54 of the 540 left.
		if (m_upgrade != null && m_upgrade.IsUpgrading()) m_upgrade.SpeedUp(m_upgrade.GetJobTimeLeft() * ALLIANCE_HELP_SHARE);
	}

	/// <summary>
	/// The actions the action bar shows for this entity, from every helper that has some.
	/// </summary>
	public List<ActionIconData> GetActionIconDataList()
	{
		// Every present helper appends its icons in this order, so the action bar lists them in
		// the same order.
		List<ActionIconData> list = new List<ActionIconData>();
		if (m_allianceGate != null) m_allianceGate.FillActionIconDataList(list);
		if (m_crownDock != null) m_crownDock.FillActionIconDataList(list);
		if (m_eventBuilding != null) m_eventBuilding.FillActionIconDataList(list);
		if (m_eventPresentWorkshop != null) m_eventPresentWorkshop.FillActionIconDataList(list);
		if (m_eventPresentWorkshopV2 != null) m_eventPresentWorkshopV2.FillActionIconDataList(list);
		if (m_eventSpellFactory != null) m_eventSpellFactory.FillActionIconDataList(list);
		if (m_expansion != null) m_expansion.FillActionIconDataList(list);
		if (m_generalDefender != null) m_generalDefender.FillActionIconDataList(list);
		if (m_goodyCamp != null) m_goodyCamp.FillActionIconDataList(list);
		if (m_goodyHut != null) m_goodyHut.FillActionIconDataList(list);
		if (m_harvest != null) m_harvest.FillActionIconDataList(list);
		if (m_leagueDock != null) m_leagueDock.FillActionIconDataList(list);
		if (m_museum != null) m_museum.FillActionIconDataList(list);
		if (m_next != null) m_next.FillActionIconDataList(list);
		if (m_port != null) m_port.FillActionIconDataList(list);
		if (m_powerPlant != null) m_powerPlant.FillActionIconDataList(list);
		if (m_serverHarvest != null) m_serverHarvest.FillActionIconDataList(list);
		if (m_supplyDrop != null) m_supplyDrop.FillActionIconDataList(list);
		if (m_travelingMerchant != null) m_travelingMerchant.FillActionIconDataList(list);
		if (m_treaty != null) m_treaty.FillActionIconDataList(list);
		if (m_troopSpellContainer != null) m_troopSpellContainer.FillActionIconDataList(list);
		if (m_troopFactory != null) m_troopFactory.FillActionIconDataList(list);
		if (m_university != null) m_university.FillActionIconDataList(list);
		if (m_wonder != null) m_wonder.FillActionIconDataList(list);

		return list;
	}

	/// <summary>
	/// What reaching the next age gives, as loot items (xml key and amount). The rewards come from
	/// the age's config, so they are always ready and onComplete, the call for rewards that must
	/// still arrive, is not needed.
	/// </summary>
	public List<LootItem> GetAgeUpRewards(bool claim, Action onComplete)
	{
		List<LootItem> rewards = new List<LootItem>();
		// Rewards come from the next age's config; an age past the table takes its last entry.
		foreach (DeltaConfig delta in AgeUpConfig(GetAge() + 1).persistentPlayerDeltas)
		{
			LootItem item = new LootItem();
			item.key = Tag.GetStringFromTag(delta.tag);
			item.amount = delta.GetAmount();
			rewards.Add(item);
		}
		return rewards;
	}

	private UpgradeConfig AgeUpConfig(int age)
	{
		List<UpgradeConfig> configs = c.upgradeHelperConfig.upgradeConfigs;
		// The age is clamped into the table; e.g. age 9 with 6 configs reads configs[5].
		return configs[Mathf.Clamp(age, 0, configs.Count - 1)];
	}

	/// <summary>
	/// The stats whose caps rise when the town hall reaches the given age, with the rise.
	/// </summary>
	public List<KeyValuePair<TagEnum, int>> GetQuantityIncreases(int age)
	{
		List<KeyValuePair<TagEnum, int>> increases = new List<KeyValuePair<TagEnum, int>>();
		// Each cap stat is listed with its rise, in the config's order.
		foreach (DeltaConfig delta in AgeUpConfig(age).nonPersistentMaxPlayerDeltas)
		{
			increases.Add(new KeyValuePair<TagEnum, int>(delta.tag, delta.GetAmount()));
		}

		return increases;
	}
	/// <summary>
	/// The army's keys, amounts, levels and nations go to the summon army marker as given.
	/// </summary>
	public void SetArmyInfo(FuzzingCoefficients coefficients, List<TagEnum> keys, List<FuzzedInt> amounts, List<FuzzedInt> levels, List<TagEnum> nations) { if (m_summonArmyMarker != null) m_summonArmyMarker.SetArmyInfo(coefficients, keys, amounts, levels, nations); }
	public void OnDefenderDeath(EntityController defender) { if (m_defenderFactory != null) m_defenderFactory.OnDefenderDeath(defender); }

	/// <summary>
	/// The smoke and flames of a building falling down, as large as its footprint.
	/// </summary>
	public void FireDestroyParticles(Vector3 screenPosition, int size) { ParticleEffectsMgr.instance.Play(TagEnum.fire, screenPosition, size, -1, this, 0); }

	/// <summary>
	/// An interrupting animation stops at once and the troop goes on with its current action.
	/// </summary>
	public void CancelInterruptingAnimation_EndWithCurrentAction()
	{
		// The flag is cleared and animations stop; the timer of DoInteruptingAnimation still runs
		// and still restores the old state if no other state was set meanwhile.
		isInAnimationInterrupt = false;
		if (display != null) display.StopAnimations();
	}

	public void OnBoatIsAtDock()
	{
		// Both port and crown dock are told if present.
		if (m_port != null) m_port.OnBoatIsAtDock();
		if (m_crownDock != null) m_crownDock.OnBoatIsAtDock();
	}

	public void SetEmissaryGuardWaypointDestination(Vector3 destination) { if (m_emissaryGuard != null) m_emissaryGuard.SetWaypointDestination(destination); }
	public void SetHideGuitarPick(bool hide) { if (m_harvest != null) m_harvest.SetHideGuitarPick(hide); }

	// road connections, asked of the town hall
	/// <summary>
	/// The buildings that touch a road reaching the town hall, the town hall among them.
	/// </summary>
	private HashSet<EntityController> GetRoadConnectedEntities()
	{
		// Flood search: starting from this entity's tiles, it spreads through adjacent road tiles
		// and collects every entity on the tiles it reaches.
		World world = Main.GetInstance().m_world;
		HashSet<EntityController> connected = new HashSet<EntityController>();
		HashSet<long> visited = new HashSet<long>();
		Queue<KeyValuePair<int, int>> open = new Queue<KeyValuePair<int, int>>();
		connected.Add(this);
		foreach (Vector2 tile in GetBlockedCoordinates())
		{
			open.Enqueue(new KeyValuePair<int, int>((int)tile.x, (int)tile.y));
			// Tile keys pack x into the high 32 bits and y into the low; the uint cast keeps a
			// negative y from spreading its sign into x.
			visited.Add(((long)tile.x << 32) | (uint)tile.y);
		}

		while (open.Count > 0)
		{
			KeyValuePair<int, int> tile = open.Dequeue();
			for (int dx = -1; dx <= 1; dx++)
			{
				for (int dy = -1; dy <= 1; dy++)
				{
					int x = tile.Key + dx;
					int y = tile.Value + dy;
					// Only the four side neighbours count; diagonals, tiles off the map and tiles
					// already seen are skipped.
					if ((dx != 0 && dy != 0) || !world.IsValid(x, y) || !visited.Add(((long)x << 32) | (uint)y)) continue;

					// Entities beside a reached tile are connected even when not roads, so a
					// building touching a road counts.
					foreach (EntityController entity in world.GetEntities(x, y))
					{
						connected.Add(entity);
					}

					// The search goes on only through road tiles, so a gap in the road stops it.
					if (world.GetEntityWithTag(x, y, TagEnum.road) != null) open.Enqueue(new KeyValuePair<int, int>(x, y));
				}
			}
		}

		return connected;
	}

	/// <summary>
	/// Towers and wonders gain their road bonus when a road links them to the town hall, and lose
	/// it when the link breaks.
	/// </summary>
	public void CheckTownHallConnections(bool showMessages = true)
	{
		// The search is made once and every entity of this owner in the simulation is compared
		// with it.
		HashSet<EntityController> connected = GetRoadConnectedEntities();
		foreach (EntityController entity in Main.GetInstance().GetObjectsInSimulation())
		{
			if (entity.pm != pm) continue;

			bool isConnected = connected.Contains(entity);
			// The area damage buff changes only when the link state differs, so repeated checks do
			// not add it twice.
			if (entity.m_doDamageAoE != null && isConnected != entity.m_doDamageAoE.IsConnectedToTownHall())
			{
				if (isConnected) entity.m_doDamageAoE.OnRoadConnectionBuffAdd(showMessages);
				else entity.m_doDamageAoE.OnRoadConnectionBuffRemove(showMessages);
			}

			if (entity.m_wonder != null && isConnected != entity.m_wonder.IsConnectedToTownHall())
			{
				// Wonders follow the same rule: the bonus is added on a new link and removed on a
				// lost one.
				if (isConnected) entity.m_wonder.AddWonderRoadBonus();
				else entity.m_wonder.RemoveWonderRoadBonus();
			}
		}
	}

	public void CheckAndApplyWonderRoadBonus(EntityController wonder)
	{
		// The wonder gets the bonus only if it lacks it and the search reaches it; this never
		// removes the bonus.
		if (wonder.m_wonder != null && !wonder.m_wonder.IsConnectedToTownHall() && GetRoadConnectedEntities().Contains(wonder)) wonder.m_wonder.AddWonderRoadBonus();
	}

	public void StartExpedition(int idx) { if (m_port != null) m_port.StartExpedition(idx); }
	public void ActivateUnavailableExpeditionSlot(int idx) { if (m_port != null) m_port.ActivateUnavailableExpeditionSlot(idx); }
	/// <summary>
	/// Buying through an expedition goes to the port's DoBuyThrough for that index.
	/// </summary>
	public void DoBuyThroughExpedition(int idx) { DoBuyThrough(idx); }
	public void DoForceCycleExpedition(int idx) { if (m_port != null) m_port.ForceCycle(idx); }
	public bool IsWonder() { return m_wonder != null; }
	public void RemovePlayerBoost() { if (m_boost != null) m_boost.RemovePlayerBoost(); }
	/// <summary>
	/// The wonder's bonus cooldown is reset; entities without a wonder are unchanged.
	/// </summary>
	public void ResetBonusCooldown() { if (m_wonder != null) m_wonder.ResetBonusCooldown(); }

	/// <summary>
	/// The scale of the entity's picture in the speed-up window; 1 without a UI scale helper.
	/// </summary>
	public float GetUIScaleInfo() { return m_tkUIScaleHelper != null ? m_tkUIScaleHelper.GetInfoScale() : 1f; }
}
