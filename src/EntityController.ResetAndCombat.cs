/*
 * Extends the entity controller with a reset path, harvest and research dispatch, targeting and
 * firing, and position and layout calls. Nearly every method checks which optional component
 * fields are non-null and forwards the call to each one that exists, so a single entity can react
 * through several components at once. Reset returns the entity to a blank state: it clears
 * controller fields, stops coroutines and resets each attached component. Harvesting splits into
 * two query methods (ShouldHarvestOnTap, CanHarvest) and one action method (DoHarvest), and each
 * gives the tutorial component the first say. Position and layout calls go straight to the isobody
 * without a null check, so an isobody must be present for them.
 */
using System;
using UnityEngine;

public partial class EntityController : MonoBehaviour
{
    /// <summary>
    /// Returns the HarvestResourceType for the Harvestable entity.
    /// 
    /// Returns TagEnum.NULL if this entity does not have a HarvestResource component.
    /// </summary>
    public TagEnum GetHarvestResourceType()
    {
        // Components are checked in a fixed priority: a harvest component wins over a toll
        // collector, which wins over a wonder, and only the first one present answers.
        if (m_harvest != null)
        {
            return m_harvest.GetHarvestResourceType();
        }

        if(m_tollCollector != null)
        {
            return m_tollCollector.GetHarvestResourceType();
        }

        if(m_wonder != null)
        {
            return m_wonder.GetHarvestResourceType();
        }

        // Reached only when none of the three components is attached.
        return TagEnum.NULL;
    }

    /// <summary>
    /// Gets the maximum for a tagtype in the entity's config.
    /// </summary>
    /// <remarks>Does not check that the type actually exists.</remarks>
    /// <param name="type">
    /// The type of the resource to get the max for, as an Enum.
    /// </param>
    /// <returns>
    /// An int of the max amount of the resource, as configured for the entity.
    /// </returns>
    public int GetMaxResource(TagEnum type)
    {
        // GetPercentFull divides by the value returned here, so this max is also its denominator.
        return m_maxStats.Get(type);
    }

    public int GetPercentFull(TagEnum type)
    {
        // Multiplies before dividing so that integer division keeps the percentage: current 30 of
        // max 120 gives 3000 / 120 = 25, while dividing first would give 30 / 120 = 0. The result
        // is truncated (1 of 3 gives 33), and a type whose max is zero makes the integer division
        // throw, so callers need a nonzero max.
        return 100 * m_stats.Get(type) / GetMaxResource(type);
    }

    /// <summary>
    /// Passes the marker setup through to the spell marker component; on an entity without one the
    /// call does nothing.
    /// </summary>
    public void InitMarker(TagEnum type, int amount, double duration, float range, SpellEffectConfig se, Vector3 location, AoeManager.PossibleTargets possibleTargets)
    {
        if (m_spellMarker != null)
        {
            m_spellMarker.InitMarker(type, amount, duration, range, se, location, possibleTargets);
        }
    }

    /// <summary>
    /// Same as InitMarker, but also passes the particle effect for a decoy marker; there is no
    /// effect without a spell marker.
    /// </summary>
    public void InitDecoyMarker(TagEnum type, int amount, double duration, float range, SpellEffectConfig se, Vector3 location, AoeManager.PossibleTargets possibleTargets, TagEnum particleEffect)
    {
        if (m_spellMarker != null)
        {
            m_spellMarker.InitDecoyMarker(type, amount, duration, range, se, location, possibleTargets, particleEffect);
        }
    }

    /// <summary>
    /// Full reset, display included.
    /// </summary>
    public void Reset()
    {
        Reset(true);
    }

    /// <summary>
    /// Clears controller-level combat and bookkeeping fields and stops coroutines, then resets
    /// every attached component, skipping each null one. Pass false for resetDisplay to leave the
    /// display component untouched while everything else is cleared.
    /// </summary>
    public void Reset(bool resetDisplay)
    {
        // Combat bookkeeping is cleared first: the current troop target, the attacker list and the
        // pending troop damage.
        myCurrentTroopTarget = null;
        troopsAttackingMe = null;
        troopDamageBeingDoneToMe = 0;
        m_isSafeToDismiss = true;
        initialOwnerId = 0;
        battleId = 0;
        wallAttackerCount = 0;
        m_fireBubbleText = false;
        InvalidateCaches();
        // Stops every coroutine started on this MonoBehaviour, so timed work begun before the
        // reset cannot resume afterward.
        StopAllCoroutines();
        m_killedAudioFlag = false;
        m_isNationOverriden = false;
        m_buildingRegenerating = false;
        m_creatingFactory = null;

        if (m_overlay != null)
        {
            m_overlay.Reset();
        }

        if (m_particleEffectsTracking != null)
        {
            m_particleEffectsTracking.Clear();
        }

        // The display action goes back to TagEnum.NULL and attack mode is switched off before the
        // arrow, tag and display components are reset.
        currentDisplayAction = TagEnum.NULL;
        attackMode = false;
        if (m_arrows != null)
        {
            m_arrows.Reset();
        }
        if (m_tag != null)
        {
            m_tag.Reset();
        }

        // This is the only step guarded by resetDisplay; the parameterless Reset passes true.
        if (resetDisplay && display != null)
        {
            display.Reset();
        }

        if (isobody != null)
        {
            isobody.Reset();
        }

        InSimulation = false;
        // -1 is the cleared value for the unique id.
        m_uniqueId = -1;
        // The m_stats check also guards the max-stats and selected-info resets, so those two are
        // reset only when stats exist.
        if (m_stats != null)
        {
            m_stats.Reset();
            m_maxStats.Reset();
            m_selectedInfo.Reset();
        }
        StopParticle();

        m_bubbleTextMessage = string.Empty;

        // From here on, each component reset is independent and runs in the order listed, and a
        // null component is simply skipped.
        if (m_resourceContainer != null)
        {
            m_resourceContainer.Reset();
        }

        if (m_trade != null)
        {
            m_trade.Reset();
        }

        if (m_rotatingShooter != null)
        {
            m_rotatingShooter.Reset();
        }

        if (m_building != null)
        {
            m_building.Reset();
        }

        if (m_harvest != null)
        {
            m_harvest.Reset();
        }

        if (m_serverHarvest != null)
        {
            m_serverHarvest.Reset();
        }
        
        if (m_emissary != null)
        {
            m_emissary.Reset();
        }

        if (m_emissaryGuard != null)
        {
            m_emissaryGuard.Reset();
        }

        if (m_huntableSpawner != null)
        {
            m_huntableSpawner.Reset();
        }

        if (m_nationSelecter != null)
        {
            m_nationSelecter.Reset();
        }

        if (m_fauna != null)
        {
            m_fauna.Reset();
        }

        if (m_caravan != null)
        {
            m_caravan.Reset();
        }

        if (m_upgrade != null)
        {
            m_upgrade.Reset();
        }

        if (m_roadUpgrade != null)
        {
            m_roadUpgrade.Reset();
        }
        
        if (m_townHall != null)
        {
            m_townHall.Reset();  
        }

        if (m_donatedTroopsMarker != null)
        {
            m_donatedTroopsMarker.Reset();
        }

        if (m_mercenaryArmyMarker != null)
        {
            m_mercenaryArmyMarker.Reset();
        }

        if (m_terraCottaArmyMarker != null)
        {
            m_terraCottaArmyMarker.Reset();
        }

        if (m_summonArmyMarker != null)
        {
            m_summonArmyMarker.Reset();
        }

        if (m_troopCamp != null)
        {
            m_troopCamp.Reset();
        }

        if (m_troopContainer != null)
        {
            m_troopContainer.Reset();
        }

        if (m_troopFactory != null)
        {
            m_troopFactory.Reset();
        }

        if (m_spellFactory != null)
        {
            m_spellFactory.Reset();
        }

        if (m_troopSpellContainer != null)
        {
            m_troopSpellContainer.Reset();
        }

        if (m_expansion != null)
        {
            m_expansion.Reset();
        }

        if (m_goldMine != null)
        {
            m_goldMine.Reset();
        }

        if (m_gatherable != null)
        {
            m_gatherable.Reset();
        }
        
        if (m_goodyHut != null)
        {
            m_goodyHut.Reset();
        }

        if (m_goodyCamp != null)
        {
            m_goodyCamp.Reset();
        }

        if (m_citizen != null)
        {
            m_citizen.Reset();
        }

        if (m_debris != null)
        {
            m_debris.Reset();
        }

        if (m_cannon != null)
        {
            m_cannon.Reset();
        }
        if (m_doDamageAoE != null)
        {
            m_doDamageAoE.Reset();
        }

        if (m_troop != null)
        {
            m_troop.Reset(); 
        }

        if (m_citizenHome != null)
        {
            m_citizenHome.Reset();
        }  

        if (m_huntable != null)
        {
            m_huntable.Reset();
        }

        if (m_defenderFactory != null)
        {
            m_defenderFactory.Reset();
        }

        if (m_spellResearch != null)
        {
            m_spellResearch.Reset();
        }

        if (m_boost != null)
        {
            m_boost.Reset();
        }

        if (m_debrisSpawner != null)
        {
            m_debrisSpawner.Reset();
        }

        if (m_goodySpawner != null)
        {
            m_goodySpawner.Reset();
        }

        if (m_reinforcements != null)
        {
            m_reinforcements.Reset();
        }

        if (m_caravanLoot != null)
        {
            m_caravanLoot.Reset();
        }

        if (m_library != null)
        {
            m_library.Reset();
        }

        if (m_armory != null)
        {
            m_armory.Reset();
        }

        if(m_university != null)
        {
            m_university.Reset();
        }

        if(m_museum != null)
        {
            m_museum.Reset();
        }

        if (m_trap != null)
        {
            m_trap.Reset();
        }

        if (m_wonder != null)
        {
            m_wonder.Reset();
        }

        if (m_ftue != null)
        {
            m_ftue.Reset();
        }

        if (m_roadLoot != null)
        {
            m_roadLoot.Reset();
        }

        if (m_vault != null)
        {
            m_vault.Reset();
        }

        if (m_terraCottaCamp != null)
        {
            m_terraCottaCamp.Reset();
        }

        if (m_general != null)
        {
            m_general.Reset();
        }

        if (m_generalDefender != null)
        {
            m_generalDefender.Reset();
        }

        if ( m_spellMarker != null )
        {
            m_spellMarker.Reset();
        }

        if (m_donatedDefenders != null)
        {
            m_donatedDefenders.Reset();
        }

        if (m_ftue != null)
        {
            m_ftue.Reset();
        }

        if (m_heal != null)
        {
            m_heal.Reset();
        }

        if(m_tradeGoodContainer != null)
        {
            m_tradeGoodContainer.Reset();
        }

        if (m_leagueBoat != null)
        {
            m_leagueBoat.Reset();
        }

        if (m_port != null)
        {
            m_port.Reset();
        }

        if (m_expeditionBoat != null)
        {
            m_expeditionBoat.Reset();
        }

        if (m_turtleShip != null)
        {
            m_turtleShip.Reset();
        }

        if ( m_crownPassBoat != null)
        {
            m_crownPassBoat.Reset();
        }

        if (m_mongolGeneral != null)
        {
            m_mongolGeneral.Reset();
        }

        if (m_treaty != null)
        {
            m_treaty.Reset();
        }

        if (m_healthBar != null)
        {
            m_healthBar.Reset();
        }

        if (m_activation != null)
        {
            m_activation.Reset();
        }
        
        if (m_ninjaCamp != null)
        {
            m_ninjaCamp.Reset();
        }

        if (m_eventBuilding != null)
        {
            m_eventBuilding.Reset();
        }

        if (m_eventGeneralBuilding != null)
        {
            m_eventGeneralBuilding.Reset();
        }

        if (m_eventPresentWorkshop != null)
        {
            m_eventPresentWorkshop.Reset();
        }

        if (m_eventPresentWorkshopV2 != null)
        {
            m_eventPresentWorkshopV2.Reset();
        }

        if (m_eventSpellFactory != null)
        {
            m_eventSpellFactory.Reset();
        }

        if (m_eventFillableBuilding != null)
        {
            m_eventFillableBuilding.Reset();
        }

        if (m_embassy != null)
        {
            m_embassy.Reset();
        }

        if (m_decoyTroopHelper != null)
        {
            m_decoyTroopHelper.Reset();
        }

        if (m_partisan != null)
        {
            m_partisan.Reset();
        }

        if (m_tollCollector != null)
        {
            m_tollCollector.Reset();
        }

        if (m_gateControlHelper != null)
        {
            m_gateControlHelper.Reset();
        }

        if (m_travelingMerchant != null)
        {
            m_travelingMerchant.Reset();
        }

        if (m_threat != null)
        {
            m_threat.Reset();
        }

        if (m_supplyDropSpawner != null)
        {
            m_supplyDropSpawner.Reset();
        }

        if (m_supplyDrop != null)
        {
            m_supplyDrop.Reset();
        }

        if (m_decoyTrap != null)
        {
            m_decoyTrap.Reset();
        }

        if (m_eventHarvest != null)
        {
            m_eventHarvest.Reset();
        }
        
        if (m_crownDock != null)
        {
            m_crownDock.Reset();
        }
    }

    /// <summary>
    /// Resets only the library component and leaves the rest of the entity unchanged; nothing
    /// happens if there is no library.
    /// </summary>
    public void ResetLibraryResearch()
    {
        if(m_library != null)
        {
            m_library.Reset();
        }
    }

    #region Troop
    /// <summary>
    /// The troop methods in this region forward to the troop component and do nothing on entities
    /// without one.
    /// </summary>
    public void ClearTarget() 
    { 
        if (m_troop != null)
        {
            m_troop.ClearTarget();
        }
    }

    public void SetTroopHome(EntityController home)
    {
        if (m_troop != null)
        {
            m_troop.SetTroopHome(home);
        }
    }

    /// <summary>
    /// onComplete is handed to the troop together with the location; without a troop the callback
    /// is never invoked.
    /// </summary>
    public void PathTo(Vector3 location, Action onComplete = null)
    {
        if (m_troop != null)
        {
            m_troop.PathTo(location, onComplete);
        }
    }

    public void ClearTroopPathHome()
    {
        if (m_troop != null)
        {
            m_troop.ClearTroopPathHome();
        }
    }

    #endregion

    #region isobody
    /// <summary>
    /// Moves the body and updates its world grid in a single body call.
    /// </summary>
    public void UpdatePositionAndWorldGrid(Vector3 position)
    {
        isobody.UpdatePositionAndWorldGrid(position);
    }

    public  void ForcePosition(Vector3 position)
    {
        // Updates the world grid for the new position first, then forces the body to that position
        // through its separate forcing call.
        isobody.UpdateWorldGrid(position);
        isobody.ForcePosition2(position);
    }

    /// <summary>
    /// forces a direction. This may be overwritten by m_troop (etc.) depending on state. be careful when calling!
    /// </summary>
    public void ForceDirection(Vector3 direction)
    {
        // Sets both the current and last direction on the body and the display's interpolated
        // direction, so no older direction is left to interpolate from; then the display's
        // direction name is synced to match.
        this.isobody.direction = direction;
        this.isobody.lastDirection = direction;
        this.display.interpolatedDirection = direction;
        display.ForceLastDirectionNameToCurrent();
    }
  

    /// <summary>
    /// The layout queries and commands in this region return or apply the isobody's result
    /// unchanged.
    /// </summary>
    public bool UpdateActiveLayout()
    {
        return isobody.UpdateActiveLayout();
    }

    public bool IsValidMultiLayout()
    {
        return isobody.IsValidMultiLayout();
    }

    public void SyncLayouts()
    {
        isobody.SyncLayouts();
    }

    public void CopyLayout(int fromIndex, int toIndex, bool fromIsWorldWar, bool toIsWorldWar)
    {

        // Entities counted as non-critical, other than debris, are not copied into a world war
        // layout; the target layout is invalidated instead. Debris is part of IsNonCritical, so
        // the explicit debris check is what still lets debris be copied. Example: a mine copying
        // into a war layout is invalidated, while the same mine copying into a normal layout is
        // copied.
        if (IsNonCritical() && !HasTag(TagEnum.debris) && toIsWorldWar)
        {
            this.InvalidateLayout(toIndex, true); // this will remove the building
        }
        else
        {
            isobody.CopyLayout(fromIndex, toIndex, fromIsWorldWar, toIsWorldWar);

            // Rotatable entities also copy their orientation for the same indices, after the body
            // layout is copied.
            if (IsRotatable())
            {
                m_rotatableHelper.CopyOrientation(fromIndex, toIndex, fromIsWorldWar, toIsWorldWar);
            }
        }
    }

    public bool IsNonCritical()
    {
        // True if any one of the six tags is present.
        return HasTag(TagEnum.exclude_war_base) || HasTag(TagEnum.shipment) || HasTag(TagEnum.fruit_tree) || HasTag(TagEnum.mine) || HasTag(TagEnum.blessing) || HasTag(TagEnum.debris);
    }

    public bool UsesWonderBonus()
    {
        // Opt-out tag: the bonus applies unless the entity carries the ignore tag;
        // UsesBlessingBonus works the same way.
        return !HasTag(TagEnum.ignore_wonder_bonus);
    }

    public bool UsesBlessingBonus()
    {
        return !HasTag(TagEnum.ignore_blessing_bonus);
    }

    public void ResetPosition()
    {
        isobody.ResetPosition();
    }

    public void SetInvalidLayouts()
    {
        isobody.SetInvalidLayouts();
    }

    /// <summary>
    /// isToWorldWar defaults to false; CopyLayout passes true when it drops a war target.
    /// </summary>
    public void InvalidateLayout(int layout, bool isToWorldWar = false )
    {
        isobody.InvalidateLayout(layout, isToWorldWar);
    }

    public Boolean IsPositionValid()
    {
        return isobody.IsPositionValid();
    }

    public Boolean IsLayoutValid(int layout)
    {
        return isobody.IsLayoutValid(layout);
    }

    public Boolean IsWarLayoutValid(int layout)
    {
        return isobody.IsWarLayoutValid(layout);
    }
    #endregion

    #region Garrisoned
    /// <summary>
    /// Broadcasts the target to every attached combat component, so an entity with both a cannon
    /// and a garrisoned defender gives both the same target.
    /// </summary>
    public void SetTarget(EntityController target)
    {
        if (m_troop != null)
        {
            m_troop.SetTarget(target);
        }

        if(m_cannon != null)
        {
            m_cannon.SetTarget(target);
        }

        if (m_rotatingShooter != null)
        {
            m_rotatingShooter.SetTarget(target);
        }

        if (m_garrisonedDefender != null)
        {
            m_garrisonedDefender.SetTarget(target);
        }
    }

    /// <summary>
    /// OnTargetFoundDead is only passed on to the troop; without a troop it is never called.
    /// </summary>
    public void RallyToTarget(EntityController target, Action OnTargetFoundDead)
    {
        if (m_troop != null)
        {
            m_troop.RallyToTarget(target, OnTargetFoundDead);
        }
    }

    /// <summary>
    /// Troop queries fall back to false, or to TagEnum.NULL for the summoning entity, when the
    /// entity has no troop.
    /// </summary>
    public bool HasRallyTarget()
    {
        if (m_troop != null)
        {
            return m_troop.HasRallyTarget();
        }

        return false;
    }

    public void SetTargetLocation(Vector3 target)
    {
        if ( m_troop != null )
        {
            m_troop.SetTargetLocation(target);
        }
    }

    public bool IsRallying()
    {
        if( m_troop != null )
        {
            return m_troop.IsRallying();
        }
        return false;
    }

    public bool IsAttacking(TagEnum tag)
    {
        if (m_troop != null)
        {
            return m_troop.IsAttacking(tag);
        }

        return false;
    }

    public TagEnum GetSummoningEntity()
    {
        if (m_troop != null)
        {
            return m_troop.GetSummoningEntity();
        }
        return TagEnum.NULL;
    }

    public void SetSummoningEntity(TagEnum entity)
    {
        if (m_troop != null)
        {
            m_troop.SetSummoningEntity(entity);
        }
    }

    public bool HasSummoningEntity()
    {
        if (m_troop != null)
        {
            return m_troop.HasSummoningEntity();
        }

        return false;
    }

    public void SetAttackTarget(EntityController target)
    {
        if ( m_troop != null )
        {
            m_troop.SetAttackTarget( target );
        }
    }

    public void ForceAttackTarget(EntityController target)
    {
        if (m_troop!=null)
        {
            m_troop.ForceAttackTarget(target);
        }
    }

    public void RallyToLocation( Vector3 target )
    {
        if ( m_troop != null )
        {
            m_troop.RallyToLocation( target );
        }
    }

    public void ShootAtTarget( EntityController target )
    {
        if (m_troop != null)
        {
            m_troop.ShootAtTarget( target );
        }
    }

    public void Knockback( Vector3 sourceLocation )
    {
        if ( m_troop != null )
        {
            m_troop.Knockback( sourceLocation );
        }
    }

    public bool IsHealer()
    {
        if (m_troop != null )
        {
            // Reads the troop's isHealer field directly.
            return m_troop.isHealer;
        }
        return false;
    }

    public void AttackType( TagEnum pref )
    {
        if (m_troop != null )
        {
            m_troop.AttackType( pref );
        }
    }

    public void FireProjectile()
    {
        // Runs one firing step across the garrisoned defender, cannon and rotating shooter. The
        // defender fires first, and the position it returns becomes the cannon's target; with no
        // defender the cannon receives Vector3.zero.
        Vector3 garrisonedDefenderTarget = Vector3.zero;

        if (m_garrisonedDefender != null)
        {
            garrisonedDefenderTarget = m_garrisonedDefender.FireProjectile();
        }

        if (m_cannon != null)
        {
            // Silos with a threat component take a separate path and fire only when the threat
            // reports that it has reached its active threshold. A silo without a threat component
            // falls through to the ordinary cannon branch.
            if (HasTag(TagEnum.tower_silo) && m_threat != null)
            {
                if (m_threat.HasReachedActiveThreshold())
                {
                    Vector3 attackTarget = Util.PickPreferredTargetArea(this);

                    // The picked position's x and y are truncated to ints and must form a valid
                    // world cell; otherwise no sound plays, nothing is fired and no reload
                    // happens.
                    if (Main.GetInstance().m_world.IsValid((int)attackTarget.x,(int)attackTarget.y))
                    {
                        AudioMgr.Play(this, AudioClipAction.Attack);

                        // The silo fires at game coordinates converted from the picked position,
                        // then reloads through the threat component.
                        m_cannon.FireProjectileAtCoordinate(Util.GetGameCoordinatesOfPosition(attackTarget));

                        ReloadMissile();
                    }
                }
            }
            else
            {
                // Ordinary cannons fire at the defender-supplied position and always play the
                // attack sound.
                m_cannon.FireProjectile(garrisonedDefenderTarget);

                AudioMgr.Play(this, AudioClipAction.Attack);
            }
        }

        if (m_rotatingShooter != null)
        {
            m_rotatingShooter.FireProjectile();

            // Of the rotating shooters, only the flamethrower plays the attack sound here.
            if (HasTag(TagEnum.defensive_flamethrower))
            {
                AudioMgr.Play(this, AudioClipAction.Attack);
            }
        }
    }

    /// <summary>
    /// Forwards to the threat component; FireProjectile calls this after each silo shot.
    /// </summary>
    public void ReloadMissile()
    {
        if (m_threat != null)
        {
            m_threat.ReloadMissile();
        }
    }

    public void CreateGarrisonedDefender()
    {
        if (m_garrisonedDefender != null)
        {
            m_garrisonedDefender.CreateGarrisonedDefender();
        }
    }

    public void FillGarrisonWithDefenders()
    {
        if (m_garrisonedDefender != null)
        {
            m_garrisonedDefender.FillGarrisonWithDefenders();
        }
    }

    public void RefreshGarrisonedDefenderArt()
    {
        if(m_garrisonedDefender != null)
        {
            m_garrisonedDefender.RefreshGarrisonedDefenderArt();
        }
    }
    #endregion

    /// <summary>
    /// target is optional and is passed to the troop unchanged.
    /// </summary>
    public bool IsCommandoRangedUnit(EntityController target = null)
    {
        if ( m_troop != null )
        {
            return m_troop.IsCommandoRangedUnit(target);
        }
        return false;
    }

    public bool IsRangedUnit()
    {
        if ( m_troop != null )
        {
            return m_troop.IsRangedUnit();
        }
        return false;
    }

    public bool IsMilitaryBuilding()
    {
        // True when the entity has any one of the troop factory, troop camp or armory tags; the
        // tag component is used without a null check.
        Tag tag = GetTagComponent();

        if (tag.HasTag(TagEnum.troop_factory))
        {
            return true;
        }

        if (tag.HasTag(TagEnum.troop_camp))
        {
            return true;
        }

        if (tag.HasTag(TagEnum.armory))
        {
            return true;
        }

        return false;
    }

    public bool IsDefensiveBuilding()
    {
        // True only for the defensive tag.
        Tag tag = GetTagComponent();

        if(tag.HasTag(TagEnum.defensive))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Passes the same flag to every pick-capable component that is attached, so several can
    /// receive it at once.
    /// </summary>
    public void SetHideDisabledPick(bool active)
    {
        if (m_harvest != null)
        {
            m_harvest.SetHideDisabledPick(active);
        }

        if (m_serverHarvest != null)
        {
            m_serverHarvest.SetHideDisabledPick(active);
        }

        if ( m_tollCollector != null )
        {
            m_tollCollector.SetHideDisabledPick(active);
        }

        if (m_vault != null)
        {
            m_vault.SetHideDisabledPick(active);
        }

        if(m_museum != null)
        {
            m_museum.SetHideDisabledPick(active);
        }
    }

    public bool ShouldHarvestOnTap()
    {
        // The tutorial component can only force true; if it says no, the checks continue. After
        // it, the first component present answers alone, in the order written. Example: an
        // emissary returning false gives false even if a harvest component would say true.
        if (m_ftue != null && m_ftue.ShouldHarvestOnTap())
        {
            return true;
        }

        if(m_emissary != null)
        {
            return m_emissary.ShouldHarvestOnTap();
        }

        if (m_harvest != null)
        {
            return m_harvest.ShouldHarvestOnTap();
        }
        
        if(m_tollCollector != null)
        {
            return m_tollCollector.ShouldHarvestOnTap();
        }

        if(m_wonder != null)
        {
            return m_wonder.ShouldHarvestOnTap();
        }

        // The town hall is recognised by its tag and answered by the upgrade component.
        if ( GetTagComponent().HasTag(TagEnum.town_hall))
        {
            return m_upgrade.ShouldHarvestOnTap();
        }

        if(m_library != null)
        {
            return m_library.ShouldHarvestOnTap();
        }

        if(m_expansion != null)
        {
            return m_expansion.ShouldHarvestOnTap();
        }

        if (m_armory != null)
        {
            return m_armory.ShouldHarvestOnTap();
        }

        if(m_leagueBoat != null)
        {
            return m_leagueBoat.ShouldHarvestOnTap();
        }

        if(m_port != null)
        {
            return m_port.ShouldHarvestOnTap();
        }

        if (m_trap != null)
        {
            return m_trap.ShouldHarvestOnTap();
        }

        if (m_ninjaCamp != null)
        {
            return m_ninjaCamp.ShouldHarvestOnTap();
        }

        if (m_eventGeneralBuilding != null)
        {
            return m_eventGeneralBuilding.ShouldHarvestOnTap();

        }

        if (m_eventPresentWorkshop != null)
        {
            return m_eventPresentWorkshop.ShouldHarvestOnTap();
        }

        if (m_eventPresentWorkshopV2 != null)
        {
            return m_eventPresentWorkshopV2.ShouldHarvestOnTap();
        }

        if (m_eventSpellFactory != null)
        {
            return m_eventSpellFactory.ShouldHarvestOnTap();
        }

        if (m_crownDock != null)
        {
            return m_crownDock.ShouldHarvestOnTap();
        }

        if (m_university != null)
        {
            return m_university.ShouldHarvestOnTap();
        }

        if (m_eventHarvest != null)
        {
            return m_eventHarvest.ShouldHarvestOnTap();
        }

        if (m_archiveHelper != null)
        {
            return m_archiveHelper.ShouldHarvestOnTap();
        }

        if (m_travelingMerchant != null)
        {
            return m_travelingMerchant.ShouldHarvestOnTap();
        }

        // Reached only when none of the earlier components exists; the museum and server harvest
        // answers are OR-ed, so either one returning true gives true.
        bool result = false;

        if(m_museum != null)
        {
            result |= m_museum.ShouldHarvestOnTap();
        }

        if (m_serverHarvest != null)
        {
            result |= m_serverHarvest.ShouldHarvestOnTap();
        }

        return result;
    }

    public void InitRangeRadiusGraphic()
    {
        // Builds up to three range graphics. The main one is attached when any damage-capable
        // component is present, or when a troop's config enables it.
        bool isDoDamageAoE = false;

        if(m_doDamageAoE != null)
        {
            isDoDamageAoE = true;
        }

        if(m_defenderFactory != null)
        {
            isDoDamageAoE = true;
        }

        if (m_cannon != null)
        {
            isDoDamageAoE = true;
        }

        if (m_trap != null)
        {
            isDoDamageAoE = true;
        }

        if (m_wonder != null)
        {
            isDoDamageAoE = true;
        }

        if (m_spellMarker != null)
        {
            isDoDamageAoE = true;
        }

        if ( m_powerPlant != null )
        {
            isDoDamageAoE = true;
        }

        if (m_eventGeneralBuilding != null)
        {
            isDoDamageAoE = true;
        }

        if( m_troop != null )
        {
            // Troops depend on their config, looked up by entityId, rather than on component
            // presence.
            if (TroopConfig.Get(this.entityId).hasRangeRadiusGraphic)
            {
                isDoDamageAoE = true;
            }
        }

       

        if (isDoDamageAoE)
        {
            // Each graphic is attached to this entity, stored in a field so OnRemoveFromSimulation
            // can dismiss it, and created inactive. The colours are white for the main range, red
            // for the minimum range and yellow for the damage range.
            m_rangeRadiusGraphic = Util.AttachRangeRadiusToGameObject(this);
            m_rangeRadiusGraphic.SetActive(false);
            m_rangeRadiusGraphic.GetComponent<tk2dSprite>().color = Color.white;
        }

        if (HasTag(TagEnum.has_min_range))
        {
            m_minRangeRadiusGraphic = Util.AttachRangeRadiusToGameObject(this);
            m_minRangeRadiusGraphic.SetActive(false);
            m_minRangeRadiusGraphic.GetComponent<tk2dSprite>().color = Color.red;
        }

        // Claymore traps and town halls get the extra damage-range graphic.
        if (HasTag(TagEnum.trap_claymore) || HasTag(TagEnum.town_hall))
        {
            m_damageRangeRadiusGraphic = Util.AttachRangeRadiusToGameObject(this);
            m_damageRangeRadiusGraphic.SetActive(false);
            m_damageRangeRadiusGraphic.GetComponent<tk2dSprite>().color = Color.yellow;
        }
    }

    public void OnRemoveFromSimulation()
    {
        // Returns each range graphic made by InitRangeRadiusGraphic to the sprite factory;
        // graphics that were never created are skipped.
        if (m_minRangeRadiusGraphic != null)
        {
            GameObjectFactory.DismissSprite(m_minRangeRadiusGraphic);
        }

        if (m_rangeRadiusGraphic != null)
        {
            GameObjectFactory.DismissSprite(m_rangeRadiusGraphic);
        }

        if (m_damageRangeRadiusGraphic != null)
        {
            GameObjectFactory.DismissSprite(m_damageRangeRadiusGraphic);
        }
    }

	public void OnInstantUpgrade()
	{
        // Only the nation selecter reacts to an instant upgrade.
        if (m_nationSelecter != null)
		{
		    m_nationSelecter.OnInstantUpgrade();
		}
	}

    public bool IsSelectingNation()
    {
        if (m_nationSelecter != null)
        {
            return m_nationSelecter.IsSelectingNation();
        }

        return false;
    }

	public  bool CanHarvest()
    {
        // Each branch assigns result in sequence, so when several components exist the last one
        // checked decides. The one exception is the museum in the not-upgrading branch, whose
        // answer is OR-ed in. Example: an entity with both a harvest and a trap component returns
        // the trap's answer whatever the harvest says.
        var result = false;
        
        if (m_ftue != null && m_ftue.CanHarvest())
        {
            // Shortcut for FTUE harvest
            return true;
        }

        // Entities with an upgrade component take one of two branches, depending on whether an
        // upgrade is running; entities without one use the final branch.
        if (m_upgrade != null )
        {
            if (!m_upgrade.IsUpgrading())
            {
                if (m_harvest != null)
                {
                    result = m_harvest.CanHarvest();
                }

                if (m_serverHarvest != null)
                {
                    result = m_serverHarvest.CanHarvest();
                }

                if (m_library != null)
                {
                    result = m_library.CanHarvest();
                }

                if (m_armory != null)
                {
                    result = m_armory.CanHarvest();
                }

                // The town hall is detected by tag and answered by the upgrade component, which
                // overwrites any earlier answer.
                if (GetTagComponent().HasTag(TagEnum.town_hall))
                {
                    result = m_upgrade.CanHarvest();
                }

                if (m_trap != null)
                {
                    result = m_trap.CanHarvest();
                }

                if (m_worldWarLoot != null)
                {
                    result = m_worldWarLoot.CanHarvest();
                }

                if (m_ninjaCamp != null)
                {
                    result = m_ninjaCamp.CanHarvest();
                }

                if (m_eventGeneralBuilding != null)
                {
                    result = m_eventGeneralBuilding.CanHarvest();
                }

                if (m_eventPresentWorkshop != null)
                {
                    result = m_eventPresentWorkshop.CanHarvest();
                }

                if (m_eventPresentWorkshopV2 != null)
                {
                    result = m_eventPresentWorkshopV2.CanHarvest();
                }

                if (m_eventSpellFactory != null)
                {
                    result = m_eventSpellFactory.CanHarvest();
                }

                if (m_university != null)
                {
                    result = m_university.CanHarvest();
                }

                if(m_port != null)
                {
                    result = m_port.CanHarvest();
                }

                if (m_eventHarvest != null)
                {
                    result = m_eventHarvest.CanHarvest();
                }

                if (m_archiveHelper != null)
                {
                    result = m_archiveHelper.CanHarvest();
                }

                if (m_museum != null)
                {
                    result |= m_museum.CanHarvest();
                }
            }
            else
            {
                // While an upgrade runs, only the research-style components and the museum are
                // asked, and here the museum overwrites the result instead of OR-ing it in.
                if (m_library != null)
                {
                    result = m_library.CanHarvest();
                }

                if (m_armory != null)
                {
                    result = m_armory.CanHarvest();
                }

                if (m_university != null)
                {
                    result = m_university.CanHarvest();
                }

                if (m_port != null)
                {
                    result = m_port.CanHarvest();
                }

                if ( m_museum != null)
                {
                    result = m_museum.CanHarvest();
                }
            }
        }
        else
        {
            // Without an upgrade component only these components are asked, and the crown dock is
            // queried with both of its flags set to true.
            if (m_tollCollector != null)
            {
                result = m_tollCollector.CanHarvest();
            }

            if (m_wonder != null)
            {
                result = m_wonder.CanHarvest();
            }

            if (m_expansion != null)
            {
                result = m_expansion.CanHarvest();
            }

            if (m_emissary != null)
            {
                result = m_emissary.CanHarvest();
            }

            if (m_leagueBoat != null)
            {
                result = m_leagueBoat.CanHarvest();
            }

            if (m_eventHarvest != null)
            {
                result = m_eventHarvest.CanHarvest();
            }

            if (m_crownDock != null)
            {
                result = m_crownDock.CanHarvest(true, true);
            }

            if (m_travelingMerchant != null)
            {
                result = m_travelingMerchant.CanHarvest();
            }
        }
        return result;
    }

    public bool HasWorldWarLoot()
    {
        // Reports whether the world war loot component holds resources; false when there is none.
        if (m_worldWarLoot != null)
        {
            return m_worldWarLoot.HasResources();
        }

        return false;
    }

    public bool HasRubies()
    {
        if (m_worldWarLoot != null)
        {
            return m_worldWarLoot.HasRubies();
        }

        return false;
    }


    public bool IsFTUEReady()
    {
        if (m_ftue != null)
        {
            return m_ftue.IsFTUEReady();
        }

        return false;
    }

    public void ReadyFTUE()
    {
        if (m_ftue != null)
        {
            m_ftue.ReadyFTUE();
        }
    }

    public void DisableFTUE()
    {
        // Disables the tutorial on both the tutorial component and the crown dock, each only if
        // present.
        if (m_ftue != null)
        {
            m_ftue.DisableFTUE();
        }

        if (m_crownDock != null)
        {
            m_crownDock.DisableFTUE();
        }
    }

    public void DoHarvest()
    {
        // The profiler scope wraps the whole harvest, including the early tutorial return, and is
        // disposed when the using block exits.
        using (ScopeProfiler sp = new ScopeProfiler("EntityController.DoHarvest", ProfileCategory.General))
        {
            // For FTUE, we want to short circut any other ways of harvesting
            if (m_ftue != null && m_ftue.CanHarvest())
            {
                // The tutorial path unselects, starts the tutorial and returns, so no other
                // component harvests on this tap.
                Main.GetInstance().inputHandler.DoUnselect(false);
                m_ftue.Go();
                return;
            }

            if (m_emissary != null)
            {
                m_emissary.DoHarvest();
            }

            if (m_harvest != null)
            {
                m_harvest.DoHarvest();
            }

            // Museum and server harvest form one chain: the museum tutorial comes first, then
            // showing upgrades when any upgraded artifact exists. The server harvest runs only if
            // neither museum case applies, so a museum with no upgraded artifacts and no pending
            // tutorial falls through to it.
            if (m_museum != null
                && m_museum.MeetsUpgradeFtueRequirements())
            {
                Main.GetInstance().inputHandler.DoUnselect(false);
                m_museum.ReadyMuseumFTUE();
            }
            else if (m_museum != null
                     && pm.sm.GetUpgradedArtifacts().Count > 0)
            {
                m_museum.ShowUpgrades();
            }
            else if (m_serverHarvest != null)
            {
                m_serverHarvest.DoHarvest();
            }

            if (m_tollCollector != null)
            {
                m_tollCollector.DoHarvest();
            }

            if (m_wonder != null)
            {
                // A constructed wonder is harvested; an unbuilt one shows the completion window,
                // but only when building placement is allowed for it.
                if (m_wonder.IsConstructed())
                {
                    m_wonder.DoHarvest();
                }
                else if (Util.BuildingPlacementAllowed(this))
                {
                    WinMgr.GetInstance().ShowWonderComplete(this);
                }
            }

            if (m_upgrade != null)
            {
                // For the town hall, a harvest shows the age research completion window.
                if (GetTagComponent().HasTag(TagEnum.town_hall))
                {
                    WinMgr.GetInstance().ShowResearchCompleteAge(this);
                }
            }

            // From here on, each attached component runs its own collect, finish or show action
            // independently.
            if (m_library != null)
            {
                m_library.FinishResearch();
            }

            if (m_expansion != null)
            {
                m_expansion.FinishClear();
            }

            if (m_armory != null)
            {
                m_armory.ShowResearchComplete();
            }

            if (m_leagueBoat != null)
            {
                m_leagueBoat.DoHarvest();
            }

            if (m_ninjaCamp != null)
            {
                m_ninjaCamp.CollectHireTroop();
            }

            if (m_eventGeneralBuilding != null)
            {
                m_eventGeneralBuilding.CollectGeneralPowerSpell();
            }

            if (m_eventPresentWorkshop != null)
            {
                m_eventPresentWorkshop.CollectPresent();
            }

            if (m_eventPresentWorkshopV2 != null)
            {
                m_eventPresentWorkshopV2.CollectPresent();
            }

            if (m_eventSpellFactory != null)
            {
                m_eventSpellFactory.CollectSpellOrTroop();
            }

            if (m_crownDock != null)
            {
                m_crownDock.CollectTreasures();
            }

            if (m_university != null)
            {
                m_university.ShowFinishResearch();
            }

            if(m_port != null)
            {
                m_port.DoHarvest();
            }

            if (m_eventHarvest != null)
            {
                m_eventHarvest.DoHarvest();
            }

            if (m_archiveHelper != null)
            {
                m_archiveHelper.DoHarvest();
            }

            if (m_travelingMerchant != null)
            {
                m_travelingMerchant.ShowWindow();
            }
        }
    }

    public void CompleteResearch(bool isTech)
    {
        // isTech chooses which research finishes: false ages up the upgrade component, true
        // finishes library and armory research. A wonder finishes construction in either case, and
        // the player model is saved at the end whichever components exist.
        if (m_upgrade != null && !isTech)
        {
            m_upgrade.AgeUp();
        }

        if (m_library != null && isTech)
        {
            m_library.FinishResearch();
        }

        if (m_wonder != null)
        {
            m_wonder.FinishConstruction();
        }

        if (m_armory != null && isTech)
        {
            m_armory.FinishResearch();
        }

        Main.GetInstance().SavePlayerModel();
    }

    public void FinishMasteryResearch(MasterySkillConfig config, bool spedUp)
    {
        if (m_university != null)
        {
            // Citizens are freed before the skill research is finished.
            m_university.FreeUpCitizens(config);
            m_university.FinishResearchSkill(config, spedUp: spedUp);
        }
    }

    public void InstantWonderReplace()
    {
        if (m_wonder != null)
        {
            m_wonder.InstantWonderReplace();
        }
    }

    public void CancelResearch(bool firstSlot = true)
    {
        // firstSlot goes to the library and the armory; the university cancel takes no slot.
        if (m_library != null)
        {
            m_library.CancelResearch(firstSlot);
        }

        if (m_armory != null)
        {
            m_armory.CancelResearch(firstSlot);
        }

        if (m_university != null)
        {
            m_university.CancelResearch();
        }
    }

    public void CancelResearchByMaster(int masterId)
    {
        if (m_university != null)
        {
            m_university.CancelResearchByMaster(masterId);
        }
    }

    public void Deposit(TagEnum resourceKey, int resourceAmount)
    {
        // The vault methods forward to the vault component; without one they do nothing or return
        // TagEnum.NULL or false.
        if(m_vault != null)
        {
            m_vault.Deposit(resourceKey, resourceAmount);
        }
    }
    
    public void Withdraw()
    {
        if(m_vault != null)
        {
            m_vault.Withdraw();
        }
    }

    public TagEnum GetStoredKey()
    {
        if(m_vault != null)
        {
            return m_vault.GetStoredKey();
        }

        return TagEnum.NULL;
    }

    public bool CanDepositFoodGold()
    {
        if(m_vault != null)
        {
            return m_vault.CanDepositFoodGold();
        }

        return false;
    }
}
