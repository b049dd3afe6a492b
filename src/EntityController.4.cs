using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides a common interface for all controller components of an entity.
/// </summary>
public partial class EntityController : MonoBehaviour
{
	//vault
	public bool CanDepositOil() { if (m_vault != null) return m_vault.CanDepositOil(); return false; }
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
		if (m_troop != null)
			m_troop.SetInvulnerable(onoff, duration);
	}

	//troop
	public void StartProtection(double duration, float protection)
	{
		if (m_troop != null)
			m_troop.StartProtection(duration, protection);
	}
	
	public bool CanSalute()
	{
		if (m_troop != null)
			return m_troop.CanSalute();

		return false;
	}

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

	public void SetBerserk(bool onoff, double duration, float damageBonus, float attackSpeedBonus)
	{
		if (m_troop != null)
			m_troop.SetBerserk(onoff, duration, damageBonus, attackSpeedBonus);
	}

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
		// The onoff flag is not forwarded; the troop receives only duration and bonus.
		if (m_troop != null)
			m_troop.SetAuraDamageBuffed(duration, damageBonus);
	}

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
		// Checked in order troop, cannon, AoE damage, defender factory; the first present
		// component decides.
		if (m_troop != null) return m_troop.IsSuppressed();
		if (m_cannon != null) return m_cannon.IsSuppressed();
		if (m_doDamageAoE != null) return m_doDamageAoE.IsSuppressed();
		if (m_defenderFactory != null) return m_defenderFactory.IsSuppressed();

		return false;
	}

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
		if (m_troop != null)
			m_troop.DoConvert(convertReduction);
	}
	
	public void SwitchToDefense()
	{
		// No null check: only call this on troop entities.
		m_troop.SwitchToDefense();
	}

	public bool IsQuickMarch()
	{
		if (m_troop != null)
			return m_troop.IsQuickMarch();

		return false;
	}

	public void StartQuickMarch(double duration, float speedBonus, bool showEffect = true)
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
		// Only the first component found answers, in this fixed order; an entity with several
		// lockdown-capable components reports the state of the earliest one only.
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
		// The ignore_lockdown tag overrides every component check below, so tagged entities are
		// never lockdown targets even if they carry a cannon or general.
		if (HasTag(TagEnum.ignore_lockdown)) return false;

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
		// Unlike IsLockdown, every lockdown-capable component present receives the call, and the
		// particle effects play only if at least one of them did.
		bool bApplied = false;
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
			if (onoff)
			{
				if (bIsBlitzkrieg)
				{
					// Blitzkrieg and plain lockdown share one debuff slot visually: starting one
					// effect stops the other so both never show together.
					StopParticle(TagEnum.lockdown_debuff);
					PlayParticle(TagEnum.onslaught_debuff);
				}
				else
				{
					StopParticle(TagEnum.onslaught_debuff);
					PlayParticle(TagEnum.lockdown_debuff);
				}
			}

			// Only the particle matching the bIsBlitzkrieg flag of this call is stopped when the
			// timer ends; a later call with the other flag schedules its own stop.
			Util.WaitSeconds(this, (float)duration, delegate()
			{
				// The callback is scheduled even when onoff is false, so turning lockdown off
				// still stops the matching particle after the given duration; a zero duration
				// clears it on the next wait tick.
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
		// Applies to every present component among cannon, defender factory and AoE damage; troops
		// use StartSuppression instead.
		if (m_cannon != null) m_cannon.SetSuppressed(duration, amount);
		if (m_defenderFactory != null) m_defenderFactory.SetSuppressed(duration, amount);
		if (m_doDamageAoE != null) m_doDamageAoE.SetSuppressed(duration, amount);
	}

	//donated troop
	public void ClearDonatedTroops()
	{
		if (m_townHall != null) m_townHall.ClearDonatedTroops();
	}

	public bool HasDonatedTroops()
	{
		// A town hall answers before a donated-troops marker if both exist.
		if (m_townHall != null) return m_townHall.HasDonatedTroops();
		if (m_donatedTroopsMarker != null) return m_donatedTroopsMarker.HasDonatedTroops();

		return false;
	}

	public void SetTroopMaster(EntityController master)
	{
		if (m_troop != null)
			m_troop.SetMaster(master);
	}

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

	public List<TroopModel> GetDonatedTroops()
	{
		if (m_townHall != null) return m_townHall.GetDonatedTroops();
		// Reads from pm rather than from m_donatedDefenders.
		if (m_donatedDefenders != null) return pm.GetDonatedTroops2();

		// Callers must handle null here, unlike GetActiveGenerals which returns an empty list.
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

	public bool IsBeingAttackedByTheirTarget()
	{
		// True only when this troop's target is targeting it back; buildings without a troop
		// component always give false.
		if (m_troop != null && GetCurrentTarget() != null)
			return GetCurrentTarget().GetCurrentTarget() == this;

		return false;
	}

	public bool CanBeTaunted()
	{
		if (m_cannon != null) return m_cannon.CanBeTaunted();
		if (m_troop != null) return m_troop.CanBeTaunted();

		return false;
	}
	
	public void Taunt(EntityController taunter)
	{
		// Both a cannon and a troop component are taunted if present.
		if (m_cannon != null) m_cannon.Taunt(taunter);
		if (m_troop != null) m_troop.Taunt(taunter);
	}

	public PlayerID GetOwnerPlayerId()
	{
		return this.pm.id;
	}

	public void AddDonatedTroop(TroopModel model)
	{
		if (m_townHall != null) m_townHall.AddDonatedTroop(model);
	}

	public bool CanBeAttacked(EntityController attacker = null)
	{
		if (!m_tag.HasTag(TagEnum.attackable)) return false;	// building still under construction or shared menu background
		// The attacker and this entity must differ in the attackable tag (exclusive or). Since
		// this entity is already known to be attackable here, any attacker that is itself tagged
		// attackable is refused.
		if (attacker != null && !(Tag.HasTag(attacker, TagEnum.attackable) ^ m_tag.HasTag(TagEnum.attackable))) return false;

		if (m_building != null) return m_building.CanBeAttacked();
		if (m_troop != null) return m_troop.CanBeAttacked();

		// Entities with neither a building nor a troop component fall back to the attack_lootable
		// tag.
		return HasTag(TagEnum.attack_lootable);	//use tag to determine
	}

	public bool CanBeNuked()
	{
		// Walls count as nukeable even when CanBeAttacked says no.
		if (CanBeAttacked() || m_tag.HasTag(TagEnum.wall)) return true;	//it goes without saying that a wall segment can obviously be attacked but we want it in its own category since we want to exclude it from the song and dance when it comes to troop targeting/aoe/etc
		return false;
	}

	public bool IsAoeSource()
	{
		if (m_defenderFactory != null || m_cannon != null) return true;

		return false;
	}

	//gets min range (primarily for cannon and the textures that get shown to a user)
	public float GetMinRange()
	{
		if (m_cannon != null) return m_cannon.GetMinRange();

		return 0f;
	}		

	//gets the attack radius (if it has any)
	public float GetRange()
	{
		// First match wins in this order; an entity with several ranged roles reports only the
		// earliest range, and troops report their attackRadius.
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
		if (m_general != null) m_general.SetActiveGeneral(general);
		if (m_generalDefender != null) m_generalDefender.SetActiveGeneral(general);
		if (m_mongolGeneral != null) m_mongolGeneral.SetActiveGeneral(general);
	}

	public void DeactivateGeneral()
	{
		if (m_general != null) m_general.DeactivateGenerals();
		if (m_generalDefender != null) m_generalDefender.DeactivateGenerals();
		if (m_mongolGeneral != null) m_mongolGeneral.DeactivateGeneral();
	}

	public bool IsGeneralOnCooldown(TagEnum general)
	{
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
		if (m_general != null) return m_general.GetActiveGenerals();
		if (m_generalDefender != null) return m_generalDefender.GetActiveGenerals();

		// A new empty list is returned each time so callers may modify it.
		return new List<TagEnum>();
	}

	public int GetGeneralsInCastle()
	{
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
		if (m_general != null) m_general.StartGeneralCooldown(general, percent);
	}

	public void FinishGeneralCooldown(TagEnum general)
	{
		if (m_general != null) m_general.FinishGeneralCooldown(general);
	}

	public void DeactivateAndRecooldownGeneral(TagEnum general, int percent)
	{
		if (m_general != null) m_general.DeactivateAndRecooldownGeneral(general, percent);
		if (m_generalDefender != null) m_generalDefender.DeactivateAndRecooldownGeneral(general, percent);
	}

	public bool ShouldGeneralDefend()
	{
		if (m_general != null) return m_general.ShouldGeneralDefend();
		// A mongol general always defends; there is no setting for it.
		if (m_mongolGeneral != null) return true;

		return false;
	}

	public void SetGeneralDefend(bool shouldDefend)
	{
		if (m_general != null) m_general.SetGeneralDefend(shouldDefend);
	}

	public int GetBoostAmount(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		// The effect parameter is not passed on; boost components are asked by key alone.
		if (m_boost != null) return m_boost.GetBoostAmount(key);
		if (m_wonder != null) return m_wonder.GetBoostAmount(key);

		return 0;
	}

	public int GetLotusTempleBoostAmount(TagEnum resourceKey)
	{
		if (m_wonder != null) return m_wonder.GetLotusTempleBoostAmount(resourceKey);

		return 0;
	}

	//power plant
	public int GetPowerPlantBaseEffect(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		// No null check: callers must only use this on entities with a power plant component.
		return m_powerPlant.GetBaseAmount(key, effect);
	}

	public int GetPowerPlantBoostedEffect(TagEnum key, TagEnum effect = TagEnum.NULL)
	{
		return m_powerPlant.GetBoostedAmount(key, effect);
	}

	public bool IsBoosted()
	{
		if (m_powerPlant != null) return m_powerPlant.IsBoosted();
		if (m_vault != null) return m_vault.IsBoosted();
		return false;
	}

	public bool IsABoost()
	{
		if (m_boost != null) return true;

		return false;
	}

	public double GetBoostTimeRemaining()
	{
		if (m_boost != null) return m_boost.GetBoostTimeRemaining();

		// A float literal is widened to the double return type.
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
		if (m_eventDonateBuilding != null) return m_eventDonateBuilding.GetAmount();

		return 0;
	}

	public int GetHarvestCapUnBoosted()
	{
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
		if (m_eventBuilding != null) m_eventBuilding.SetDuration(durationMinutes, isGlobalExpiration);
		// Both an event building and a boost receive the duration when both are present.
		if (m_boost != null) m_boost.SetDuration(durationMinutes, isGlobalExpiration);
	}

	public void AddDuration(double duration)
	{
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
		// Both values are rounded first, so fractional damage under half a point does not count;
		// for example health 99.6 against max 100 rounds to 100 and is not damaged.
		int currentHealth = Mathf.RoundToInt(GetHealth());
		int maxHealth = Mathf.RoundToInt(GetMaxHealth());

		if (currentHealth < maxHealth)
			return true;

		return false;
	}

	public bool IsDead()
	{
		try
		{
			//ok problematic way to grapple is a state command will have an entity 'layercake' or some other event that changes the state
			//then in th middle of doing initialization a server event comes in and destroys the entity so i'll check for null
			//there (even though it shouldn't happen
			 if (gameObject == null || !gameObject.activeSelf) return true;

			if (m_building != null) return m_building.IsDead();
			if (m_troop != null) return m_troop.IsDead();
			if (m_fauna != null) return m_fauna.IsDead();
			if (m_goodyHut != null) return m_goodyHut.IsDead();
			if (m_caravanLoot != null) return m_caravanLoot.IsDead();
		}
		catch (Exception e) 
		{
			// Only the first exception is logged per controller to avoid flooding the log; every
			// later failure still reports dead.
			if (!m_errorSent) 
			{
				DBG.Log("Exception in EC.IsDead() found. e=" + e, DBG.LogSeverity.ERROR);
				m_errorSent = true;
			}

			// Any failure is reported as dead so callers stop acting on an entity in an unknown
			// state.
			return true;	//unknown but it must be set to dead
		}

		// Entities with none of the listed components are never dead while active.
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

		if (m_troop != null)
			m_troop.KillTroop();

		return false;
	}

	public bool IsTrapSpent()
	{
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
		if (m_trap != null) return m_trap.GetSlow();
		if (m_wonder != null) return m_wonder.GetSlow();
		if (m_bastion != null) return m_bastion.GetSlow();

		return 0;
	}

	public int GetWallLevel()
	{
		if (m_bastion != null) return m_bastion.GetWallLevel();

		// Entities without a bastion report level 1 rather than 0.
		return 1;
	}

	//returns the amount of damage reduction that would be dished out to a target that hits this trap
	public int GetDamageReduction()
	{
		if (m_trap != null) return m_trap.GetDamageReduction();

		return 0;
	}


	public bool HasTroopDamageReduction()
	{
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
		// TagEnum.NULL is passed to StopParticle before the components are notified.
		StopParticle(TagEnum.NULL);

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
		// No null check: only valid on entities with a trap component.
		m_trap.CleanupDecoy();
	}

	public bool ShouldSlow()
	{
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
		if (m_fauna != null) return m_fauna.IsFleeing();
		
		return false;
	}

	public void SwitchTarget(EntityController newTarget)
	{
		if (m_troop != null) m_troop.SetTarget(newTarget);
	}

	public EntityController GetCurrentTarget()
	{
		if (m_troop != null) return m_troop.GetCurrentTarget();
		
		return null;
	}

	public int GetInitialBattleResourcesAvailable(TagEnum type)
	{
		// Harvest takes priority over resource container and caravan loot.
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
		if (m_harvest != null)
			return m_harvest.GetFillPercent();
		return 0;
	}
}
