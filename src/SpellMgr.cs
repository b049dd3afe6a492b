/*
 * Tracks per-spell cooldowns against the battle timer and turns a spell cast into world effects.
 * CastSpell checks cooldown and cast location, then finds or checks targets through GetValidTarget
 * and HasValidTargets and plays particles. It then either runs ApplyEffects at once or schedules a
 * delayed recast that applies them. CastUnitSpell follows the same target and delay path for unit
 * casts, without cooldown, location checks or stat bonuses. Offensive missiles run in order:
 * SelectMissileTargets fills the cast points, ShowOffensiveMissileReticle adds one reticle per
 * index, and CastMissileSpell fires one index. Init must run before any cooldown method, and the
 * remaining methods derive display text, build and upgrade cost, time and discount from the
 * player's spell level and stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpellMgr {

    /// <summary>
    /// Not assigned anywhere in this class.
    /// </summary>
    public static SpellMgr instance;
    /// <summary>
    /// Values are battle timer readings taken by StartCooldown; a spell absent from the map has not
    /// started a cooldown since the last Reset. The map is created in Init, so it is null until
    /// then.
    /// </summary>
    private Dictionary<TagEnum,float> m_cooldownTimers; // keeps track of the time for spells that have been cast, until the next time they can be cast.

    // Missile variables
    private List<Vector3> m_missileCastLocations;
    /// <summary>
    /// Kept parallel to m_missileCastLocations: both are created by SelectMissileTargets and stay
    /// null until its first call, and reticle i matches cast point i when
    /// ShowOffensiveMissileReticle is called with indices in order.
    /// </summary>
    private List<GameObject> m_missileReticles;
    
    /// <summary>
    /// Creates no state; Init must be called before any cooldown method is used.
    /// </summary>
    public SpellMgr() {
    }

    public TagEnum ActiveSpell {
        get;
        set;
    }

    /// <summary>
    /// Must run before Reset, OnCooldown, StartCooldown or AnyCooldownActive, which all use the
    /// dictionary. Calling it again discards every recorded cooldown.
    /// </summary>
    public void Init() {
        m_cooldownTimers = new Dictionary<TagEnum, float>(TagEnumComparer.Instance);
    }

    /// <summary>
    /// Forgets every cooldown, so OnCooldown returns false for all spells until StartCooldown
    /// records new ones.
    /// </summary>
    public void Reset() {
        m_cooldownTimers.Clear();
    }

    /// <summary>
    /// CooldownRemaining calls this without checking the key first, so a spell that was never cast
    /// is measured as if its cooldown began at time 0.
    /// </summary>
    private float GetCooldownStart(TagEnum spellName) {
        if (m_cooldownTimers.ContainsKey(spellName)) {
            return m_cooldownTimers[spellName];
        }
        return 0; // simulation starts at 0
    }

    //   Simulation only method.
    public bool OnCooldown(TagEnum spellName) {
        // Only spells with a recorded start can be on cooldown; a never-cast spell returns false
        // here even though CooldownRemaining would measure it from 0.
        if (m_cooldownTimers.ContainsKey(spellName)) {

            float bonus = 0;
            // The rally cooldown is shortened by the attacker's TECH_RALLY_COOLDOWN stat, read on
            // every call, so a stat change also affects a cooldown that is already running.
            if (spellName == TagEnum.perpetual_rally) {
                bonus += Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.TECH_RALLY_COOLDOWN);
            }
            
            float totalCooldown = SpellConfig.Get(spellName).cooldown - bonus;

            float storedStartTime = GetCooldownStart(spellName);

            // Example: config cooldown 30, rally bonus 5, started at 10, battle timer 20: 10 + 25
            // = 35 > 20, so the spell stays on cooldown until the timer reaches 35.
            return (storedStartTime + totalCooldown) > Main.GetInstance().battleMgr.GetBattleTimer();
           
        }
        return false;
    }

    /// <summary>
    /// Same arithmetic as OnCooldown, but it returns the difference instead of a comparison, so the
    /// value turns negative once the cooldown has passed. With the numbers above it returns 15 at
    /// timer 20 and -5 at timer 40.
    /// </summary>
    public double CooldownRemaining (TagEnum spellName){
        float bonus = 0;
        if (spellName == TagEnum.perpetual_rally) {
                bonus += Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.TECH_RALLY_COOLDOWN);
            }
            
            float totalCooldown = SpellConfig.Get(spellName).cooldown - bonus;

            float storedStartTime = GetCooldownStart(spellName);

            return (storedStartTime + totalCooldown) - Main.GetInstance().battleMgr.GetBattleTimer();
    }
    
    public void StartCooldown(TagEnum spellName) { // simulation only method.
        // Overwrites any earlier start, restarting the full cooldown from the current battle
        // timer.
        m_cooldownTimers[spellName] = Main.GetInstance().battleMgr.GetBattleTimer(); 
    }

    /// <summary>
    /// True as soon as any recorded spell is still cooling down; spells whose cooldown has ended
    /// stay in the map but fail OnCooldown.
    /// </summary>
    public bool AnyCooldownActive() {
        foreach (TagEnum key in m_cooldownTimers.Keys) {
            if (OnCooldown(key)) {
                return true;
            }
        }
        return false;
    }

    /**
     * Returns the player model for the current sitatuation if it's convenient.
     * This is only used as a convenience method to determine that there isn't a model passed in.
     */
    public PlayerModel GetPlayerModel() {
        // At home there is no battle, so the local player model is used; otherwise the battle's
        // attacker model is. The level, display and cost methods below read levels through this.
        if (Main.GetInstance().IsAtPeacefulHome()) {
            return Main.GetInstance().pm;
        }
        return Main.GetInstance().battleMgr.GetAttackerModel();
    }

    public int GetSpellLevel(TagEnum spellName) {
        // At home this is the local player's level, and in battle it is the attacker's.
        return GetPlayerModel().GetSpellLevel(spellName);
    }

    /**
     * Helper to make the target search code cleaner.
     */
    public bool SpellHasRadialRally(SpellConfig spell, int spellLevel) {
        // Only the effects of the given level are checked, so a spell can gain or lose this
        // behaviour between levels.
        SpellLevelConfig spellLevelConfig = spell.GetSpellLevel(spellLevel);
        foreach(SpellEffectConfig spellEffect in spellLevelConfig.effects){
            // CastSpell uses a true result to require HasValidTargets and then to search for a
            // target with a radius of 0.
            if (spellEffect.type == "target_radial") {
                return true;
            }
        }
        return false;
    }

    /**
     * A few spells don't support this behavior; however they've been in production so long it's a welcome misnomer.
     */
    public static bool ShouldDisplayTacticCastFailed(TagEnum spell) {
        // False for trade_decoy and for any spell that Util.IsTroopSpell reports as a troop spell,
        // true for the rest.
        return spell!=TagEnum.trade_decoy &&
               !Util.IsTroopSpell(spell);
    }

    /// <summary>
    /// Returns the entity nearest to targetLocation within the search radius that passes the side
    /// filter, or null if none qualifies. A forceRadius of -1 means use the spell's radius; any
    /// other value, including 0, replaces it.
    /// </summary>
    private EntityController GetValidTarget(EntityController caster, Vector3 targetLocation, SpellConfig spell, float forceRadius = -1.0f) {

        // Fixed to true, so a caster that takes the second filter branch can only pick entities
        // tagged player_troop.
        bool casterOnAttackingTeam = true;

        float radius = forceRadius != -1.0f ? forceRadius : spell.radius;

        Vector3 worldTargetLocation = Util.GetWorldCoordinatesOfPosition(targetLocation);

        EntityController nearestValidTarget = null;
        float nearestDistance = float.MaxValue;
        // A null caster, or one tagged player_troop, takes the first filter branch below, which
        // keeps attackable entities not tagged player_troop. Any other caster takes the second
        // branch.
        bool isCasterDefensive = caster != null && caster.HasTag(TagEnum.player_troop);
        if (caster == null) {
            isCasterDefensive = true;
        }

        // The area query takes integers, so the world position and radius are truncated; a radius
        // of 1.9 searches as 1.
        using (ReleasableList<EntityController> list = Main.GetInstance().GetWorld().GetAllInAreaOfType((int)worldTargetLocation.x, (
                    int)worldTargetLocation.y, (int)radius, TagEnum.NULL)) {// NULL means all entities in the area

            foreach (EntityController entity in list.List) {
                // Entities tagged no_target are excluded on both branches.
                bool isValid = !entity.GetTagComponent().HasTag(TagEnum.no_target);

                if (isCasterDefensive) {
                    isValid &= entity.CanBeAttacked(null) && entity.GetTagComponent().HasTag(TagEnum.attackable);
                    isValid &= !entity.GetTagComponent().HasTag(TagEnum.player_troop);
                } else {
                    isValid &= entity.GetTagComponent().HasTag(TagEnum.player_troop) == casterOnAttackingTeam;
                }

                var isWall = entity.GetTagComponent().HasTag(TagEnum.wall);

                // Walls are considered even when they fail the side filter, so a wall nearest the
                // point can come back as the target.
                if (isValid || isWall) {
                    // Distance is measured from targetLocation as given, not from the
                    // world-converted point used for the area query.
                    float distance = Vector3.Distance(entity.isobody.position, targetLocation);
                    if (spell.targetType != TagEnum.NULL) {// if target is not NULL, only target that TagEnum.
                        // The strict less-than keeps the first entity found when two are the same
                        // distance away.
                        if (entity.GetTagComponent().HasTag(spell.targetType) && distance < nearestDistance) {
                            nearestValidTarget = entity;
                            nearestDistance = distance;
                        }
                    } else if (distance < nearestDistance) {
                        nearestValidTarget = entity;
                        nearestDistance = distance;
                    }
                }
            }
        }
        return nearestValidTarget;
    }

    /**
     * Similar to the target check for spells, but more generalized. This is for future proofing UI Objects/Sprites.
     */
    public bool HasValidTargets (Vector3 targetLocation, SpellConfig spell, PlayerModel casterModel = null) {
        // Defaults to the battle attacker, so the spell level and the side used below are the
        // attacker's unless another model is passed.
        if (casterModel == null) {
            casterModel = Main.GetInstance().battleMgr.GetAttackerModel();
        }
        int spellLevel = casterModel.GetSpellLevel(spell.name);
        Vector3 worldTargetLocation = Util.GetWorldCoordinatesOfPosition(targetLocation);
        World world = Main.GetInstance().GetWorld();

        // A level missing from config is logged and treated as having no valid targets.
        if (spell.GetSpellLevel(spellLevel) == null) {
            DBG.Log("Spell level " + spellLevel + " not present in spell " + spell.name, DBG.LogSeverity.ERROR);
            return false;
        }

        // Determine Spell Effects
        foreach(SpellEffectConfig spellEffect in spell.GetSpellLevel(spellLevel).effects) {
            switch(spellEffect.type) {
                case "damage":
                    // An attacker's damage needs a living, attackable entity in the radius that is
                    // not tagged player_troop.
                    if(Util.IsPlayerModelTheAttacker(casterModel)) { // don't check for troops if attacker.
                        using(ReleasableList<EntityController> list = world.GetAllInAreaOfType(((int)worldTargetLocation.x), ((int)worldTargetLocation.y), spell.radius, TagEnum.NULL)) { // NULL refers to all entities
                            foreach(EntityController target in list.List) {
                                if (!target.GetTagComponent().HasTag(TagEnum.player_troop) && target.CanBeAttacked()) {
                                    if(!target.IsDead()) {
                                        return true;
                                    }
                                }
                            }
                        }
                    }else if(Util.IsPlayerModelTheDefender(casterModel)) { // check if defenders. player_troop is attacker
                        using(ReleasableList<EntityController> list = world.GetAllInAreaOfType(((int)worldTargetLocation.x), ((int)worldTargetLocation.y), spell.radius, TagEnum.player_troop)) {
                            foreach(EntityController target in list.List) {
                                if(!target.IsDead()) {
                                    return true;
                                }
                            }
                        }
                    }
                    break;
                case "heal":
                case "invulnerable":
                case "empower":
                case "speed_boost":
                case "protection":
                case "target_radial":
                    // Buff and rally effects need a player_troop entity in the radius that is
                    // neither an air unit nor a decoy; whether it is dead is not checked here.
                    using(ReleasableList<EntityController> list = world.GetAllInAreaOfType(((int)worldTargetLocation.x), ((int)worldTargetLocation.y), spell.radius, TagEnum.player_troop)) {
                        foreach(EntityController target in list.List) {
                            if(!target.IsAirUnit() && !target.IsDecoy()) {
                                return true;
                            }
                        }
                    }
                    break;
                case "convert":
                    // Convert needs a defender-tagged entity whose troop type is not general.
                    using (ReleasableList<EntityController> list = world.GetAllInAreaOfType((int) worldTargetLocation.x,
                            (int) worldTargetLocation.y, spell.radius, TagEnum.defender)) {
                        foreach (EntityController target in list.List._foreach()) {
                            if (TroopConfig.GetType(target.entityId) != TagEnum.general) {
                                return true;
                            }
                        }
                    }
                    
                    break;
                case "lockdown":
                    // Lockdown needs a living building that reports it can be locked down.
                    using (ReleasableList<EntityController> list = world.GetAllInAreaOfType(
                            ((int)worldTargetLocation.x), ((int)worldTargetLocation.y),
                            spell.radius, TagEnum.building)) {
                        foreach (EntityController target in list.List) {                              
                            if(!target.IsDead() && target.CanBeLockDowned()) {
                                return true;
                            }
                        }
                    }                        
                    break;

                case "halt_defender_production":
                    // Same test as lockdown, but the building must also carry
                    // disabled_by_blitzkrieg.
                    using (ReleasableList<EntityController> list = world.GetAllInAreaOfType(
                            ((int)worldTargetLocation.x), ((int)worldTargetLocation.y),
                            spell.radius, TagEnum.building)) {
                        foreach (EntityController target in list.List) {                              
                            if(!target.IsDead() && target.CanBeLockDowned() && target.HasTag(TagEnum.disabled_by_blitzkrieg)) {
                                return true;
                            }
                        }
                    }                        
                    break;
                
                case "volley": {
                        // Volley needs a living building tagged attackable.
                        using (ReleasableList<EntityController> list = world.GetAllInAreaOfType(
                            ((int)worldTargetLocation.x), ((int)worldTargetLocation.y),
                            spell.radius, TagEnum.building)) {
                        foreach (EntityController target in list.List) {
                            if(!target.IsDead() && target.HasTag(TagEnum.attackable)) {
                                return true;
                            }
                        }
                    }
                }
                    break;
                case "summon":
                // Summon returns straight from the troop placement check, so later effects in the
                // list are not checked. A no-troop-zone result also pulses the zone display.
                Util.TroopDropResult result = Util.CanPlaceTroops(targetLocation);
                if (result == Util.TroopDropResult.NoTroopZone) {
                    Main.GetInstance().noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Pulse();
                }
                return result == Util.TroopDropResult.CanPlace;
                
                case "decoy":
                case "target":
                case "charge":
                case "spell_marker":
                case "reveal":
                case "missile_launch":
                    // These effect types need nothing in the area and always report valid targets.
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Chooses up to NUM_MISSILES cast points on random buildings for the offensive missile, using
    /// the battle random functions, and resets the reticle list so it can be rebuilt to match.
    /// </summary>
    public void SelectMissileTargets() {

        using(new ScopeProfiler("SelectMissileTargets")){
            // The lists are allocated on first use and otherwise emptied and shrunk, so points
            // from an earlier selection never mix with the new ones.
            if (m_missileCastLocations == null) { 
                m_missileCastLocations = new List<Vector3>();
                m_missileReticles = new List<GameObject>();
            } else {
                m_missileCastLocations.Clear();
                m_missileCastLocations.TrimExcess();

                m_missileReticles.Clear();
                m_missileReticles.TrimExcess();
            }

            // A copy of the tagged building list, so rejected buildings can be removed here
            // without changing the tag query's own list.
            List <EntityController> validBuildings = new List<EntityController>(Main.GetInstance().tagQuery.Get(TagEnum.building));
            using (new ScopeProfiler("SelectMissileTargets.MissileLoop")) {
                // The missile count stat is read on every iteration, and selection stops early
                // once the candidates run out.
                for (int j = 0; j < Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.NUM_MISSILES) ; j++) {
                    
                    EntityController building = validBuildings[Util.RandomRangeForBattle(0, validBuildings.Count)];

                    bool foundCastLocation = false;
                    using (new ScopeProfiler("SelectMissileTargets.TargetLoop")) {
                        // Rejection loop: a rejected building is removed from the candidates for
                        // all remaining missiles and another one is drawn. The loop ends when a
                        // building is accepted or none remain.
                        while (!foundCastLocation) {
                            if (validBuildings.Count < 1) {
                                break;
                            }
                            // check for untargetable tagenums
                            bool hasUntargetableTag = true;
                            using (new ScopeProfiler("SelectMissileTargets.TargetExclusion")) {
                                // Any tag listed in GlobalVars.MissileUntargetables disqualifies
                                // the building.
                                foreach (TagEnum untargetableTagEnum in GlobalVars.MissileUntargetables) {
                                    if (building.HasTag(untargetableTagEnum)) {
                                        hasUntargetableTag = false;
                                        break;
                                    }
                                }
                            }
                            if(hasUntargetableTag) {
                                using (new ScopeProfiler("SelectMissileTargets.DistCheck")) {
                                    // check minimum distance from other targets
                                    foreach (Vector3 locationResult in m_missileCastLocations) {
                                        // Rejects a building closer than MissileTargetMinDist to
                                        // any point already chosen, which spreads the missiles
                                        // out; the first missile has no points to compare against.
                                        if (((building.isobody.position) - locationResult).magnitude < GlobalVars.MissileTargetMinDist) {
                                            hasUntargetableTag = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            
                            if (!hasUntargetableTag) {
                                validBuildings.Remove(building);
                                if (validBuildings.Count > 0) {
                                    building = validBuildings[Util.RandomRangeForBattle(0, validBuildings.Count)];
                                }
                            } else { // has valid location
                                foundCastLocation = true;
                            }
                        }
                        // An accepted building stays a candidate, but whenever the minimum
                        // distance is positive its own position now lies within it, so a later
                        // draw of it is rejected.
                        if (foundCastLocation) {
                            m_missileCastLocations.Add(building.isobody.position);
                        } else {
                            // No candidate is left, so selection stops with fewer cast points than
                            // missiles.
                            break;
                        }
                    }	
                }
            }
        }
        
    }

    /// <summary>
    /// The index must be within m_missileCastLocations. The reticle is appended rather than stored
    /// at the index, so calls in order 0, 1, 2 keep reticle i paired with point i. It plays at the
    /// spell radius for the whole battle duration.
    /// </summary>
    public void ShowOffensiveMissileReticle(int index) {
        SpellConfig spell = SpellConfig.Get(TagEnum.offensive_missile);
        GameObject reticle = ParticleEffectsMgr.instance.Play(spell.particleName,
                                                          IsoTransform.iso2Screen(m_missileCastLocations[index]), spell.radius,
                                                          duration: (int)Main.GetInstance().battleMgr.GetBattleDuration());
        m_missileReticles.Add(reticle);
    }

    public void CastMissileSpell(int index) {
        // Both lists are bounds-checked, so an index that has no reticle yet is skipped entirely,
        // cast included.
        if (index < m_missileReticles.Count && index < m_missileCastLocations.Count) {
            GameObject missileReticle = m_missileReticles[index];
            // Unity's bool conversion is false for a destroyed object, so only a live reticle is
            // returned to the pool.
            if((bool)missileReticle){
                ParticleEffectsMgr.instance.AddBackToPool(missileReticle);
            }
            // Goes through the normal CastSpell path with no caster and no given target, so the
            // cooldown, the location checks and the missile's own target rules all apply.
            CastSpell(TagEnum.offensive_missile, m_missileCastLocations[index], null, false);
        }
    }

    public List<Vector3> GetMissileCastLocations() {
        // Returns the field itself. It is null before the first SelectMissileTargets call, and the
        // next call clears it.
        return m_missileCastLocations;
    }
    /**
     * Cast the specified spell for the current context (whether that's defending, attacking, or at peace.)
     */
    public bool CastSpell(TagEnum spellName, Vector3 targetLocation, EntityController caster, bool ignoreCooldown = false) {
        // Passes no target and castInstantly false, so the full path of validation, particles and
        // delay runs.
        return CastSpell(spellName, targetLocation, null, caster, false, ignoreCooldown);
    }

    /**
     * Castspell is used for both quickly applyiing spell effects (artillery) or for slower realtime station.
     * castInstantly=true and it will immediately apply the effect
     * castInstantly=false and it will delay the effect for the applicable spell duration.
     * target=null and it will allow searching for targets based upon TagEnum
     */
    public bool CastSpell(TagEnum spellName, Vector3 targetLocation, EntityController target, EntityController caster, bool castInstantly, bool ignoreCooldown = false) {
        // The cooldown is not checked when ignoreCooldown is set or on the instant pass, which
        // lets the delayed recast below go through after the first call was accepted.
        if(OnCooldown(spellName) && !ignoreCooldown && !castInstantly) {
            return false;
        }
        bool castSuccess = true;
        // Only the decoy branch changes this. ApplyEffects uses it to move a decoy marker out of a
        // no-troop zone.
        Util.TroopDropResult decoyDropResult = Util.TroopDropResult.InvalidLocation;

        SpellConfig spell = SpellConfig.Get(spellName);

        if (spell.needsValidTroopLocation) {// troop spell drop validation
                // Decoys use CanDropAt and fail only on InvalidLocation, so a NoTroopZone result
                // still casts and is handled later by FindDecoyPlacement.
                if(spellName == TagEnum.trade_decoy) {
                    decoyDropResult = Util.CanDropAt(targetLocation);
                    if(decoyDropResult == Util.TroopDropResult.InvalidLocation) {
                        castSuccess = false;
                        Main.GetInstance().noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Pulse();
                    }
                } else {
                    // Other troop spells need exactly CanPlace; any other result fails and pulses
                    // the no-troop zone.
                    if(Util.CanPlaceTroops(targetLocation) != Util.TroopDropResult.CanPlace) {
                        castSuccess = false;
                        Main.GetInstance().noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Pulse();
                    }
                }
        } else {
            // Non-troop spells fail on any CanCastSpell result other than CanPlace, without
            // pulsing the zone.
            if(Util.CanCastSpell(targetLocation) != Util.TroopDropResult.CanPlace) {
                castSuccess = false;
            }
        }
        if(!castSuccess) {
            // Failure messages are not shown during replays. Troop spells get the drop message and
            // other spells the cast-location message.
            if (!Main.GetInstance().IsInReplay()) {
                if (Util.IsTroopSpell(spellName)) {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                } else {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("invalid_cast_location"));
                }
            }
            return false;
        }

        bool effectSuccess = false;
        int spellLevel = GetSpellLevel(spellName);

        // Target handling has three cases, tried in order. Radial rally spells need valid targets
        // and then search with radius 0. Small-radius spells without a given target take the
        // nearest valid entity. Larger-radius spells only need HasValidTargets, and only on a
        // non-instant pass.
        if (SpellHasRadialRally(spell, spellLevel)) {
            if (!HasValidTargets(targetLocation, spell)) {
                return false;
            }
            target = GetValidTarget(caster, targetLocation, spell, 0);
        } else if(spell.radius <= 1 && target == null) {// automatically set target if possible
            target = GetValidTarget(caster, targetLocation, spell);
            // A small-radius spell with no target found fails unless it may target a bare
            // location; the offensive missile goes through either way.
            if(target == null && !spell.canTargetLocation && spellName != TagEnum.offensive_missile){
                return false;
            }
        } else if(spell.radius > 1 && !castInstantly) {
            if(!HasValidTargets(targetLocation, spell)) {
                // Summon spells that fail the check also show the invalid drop message.
                if (spell.summonTroops) {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                }
                return false;
            }
        }

        // Particles play only on the first, non-instant pass, so the delayed recast does not play
        // them again.
        if(!castInstantly) {
            int maxDurationOverride = 0;
            // Heal's particle duration is the longest duration among its level's effects, for
            // example 8 from effects of 5 and 8; every other spell passes 0.
            if (spell.name == TagEnum.trade_heal) {
                foreach(SpellEffectConfig effect in spell.GetSpellLevel(spellLevel).effects) {
                    if(effect.duration > maxDurationOverride) {
                        maxDurationOverride = effect.duration;
                    }
                }
            }
            PlayEffect(spell, spellLevel, targetLocation, maxDurationOverride);
        }
        
        if (spell.effectDelay > 0 && !castInstantly) {
            // The recast runs with castInstantly true, so the cooldown check and particles are
            // skipped. The location checks run again at impact time, and so does the target search
            // if no target was found. The cooldown and stats are recorded by that recast, not by
            // this call.
            Main.GetInstance().battleMgr.WaitSecondsDeterministic((float)spell.effectDelay, () => {
                CastSpell(spellName, targetLocation, target, caster, true);
            });
            return true; // the effect will go through on the coroutine.
        }

        // Bonuses and damage tracking are on here, and ApplyEffects defaults the caster model to
        // the battle attacker.
        effectSuccess = ApplyEffects(spell, spellLevel, spellName, caster, target, targetLocation, decoyDropResult, true, true);

        if(effectSuccess) {
            Main.GetInstance().battleMgr.OnSpellDeployed(spellName, spellLevel);

            // Records the cast on the model from GetPlayerModel, which is the attacker during
            // battle.
            GetPlayerModel().OnSpellCast(spellName);
            bool isSummon = false;
            // No popi for wonder, for now...
            if (spell.name != TagEnum.wonder_summon_terracottaarmy) { 
                foreach(SpellEffectConfig effect in spell.GetSpellLevel(spellLevel).effects) {
                    if(effect.type == "summon") {
                        isSummon = true;
                    }
                }
            }

            // Both lifetime stats grow by the spell's popValue rather than by one, for example +3
            // for a popValue of 3. This happens only when battle saving is on and the spell is
            // neither a combat tactic nor a summon.
            if(!SpellConfig.Get(spellName).combatTactic && !isSummon && Main.GetInstance().ShouldSaveInBattle()) {
                int addPop = SpellConfig.Get(spellName).popValue;
                QuestMgr.AddLifetimeStat(TagEnum.spells_cast, addPop);
                QuestMgr.AddLifetimeStat(TagEnum.event_spells_cast, addPop);
            }

            if (SpellConfig.Get(spellName).cooldown > 0){
                // The cooldown starts only for spells with a positive cooldown, and only when it
                // is not already running and not ignored, so a cast that ignores the cooldown
                // leaves the timer untouched.
                if (!OnCooldown(spellName) && !ignoreCooldown) {
                StartCooldown(spellName);
                }
            }
            // Threat trackers are updated only for spells flagged contributesThreat.
            if(spell.contributesThreat){
                Main.GetInstance().battleMgr.UpdateThreatTrackers_Spell(spellName);
            }
        }
        return effectSuccess;
    }

    private void PlayEffect(SpellConfig spell, int spellLevel, Vector3 targetLocation, int durationOverride = 0) {
        SpellLevelConfig spellLevelConfig = spell.GetSpellLevel(spellLevel);
        // Spells with manualParticles play nothing here. Otherwise the first available of these
        // plays: the level's particle override, the ammo particle at ammoRadius, or the spell
        // particle at its radius. A spell with none of them plays nothing.
        if(!spell.manualParticles) {
            if(spellLevelConfig != null && spellLevelConfig.particleNameOverride != TagEnum.NULL) {
                ParticleEffectsMgr.instance.Play(spellLevelConfig.particleNameOverride,
                                                        IsoTransform.iso2Screen(targetLocation),
                                                        radius: spell.radius,
                                                        duration: durationOverride);
            } else if(spell.ammoParticleName != TagEnum.NULL) {
                ParticleEffectsMgr.instance.Play(spell.ammoParticleName,
                                                        IsoTransform.iso2Screen(targetLocation),
                                                        radius: spell.ammoRadius,
                                                        duration: durationOverride);
            } else if(spell.particleName != TagEnum.NULL) {
                ParticleEffectsMgr.instance.Play(spell.particleName,
                                                        IsoTransform.iso2Screen(targetLocation),
                                                        radius: spell.radius,
                                                        duration: durationOverride);
            }
        }
    }
    /// <summary>
    /// Applies every effect of the level in order and returns true if at least one succeeded.
    /// applyBonuses scales amount and duration by caster stats, trackDamage enables the tech damage
    /// check, and forceTroopsOnly spawns summon troop lists directly. casterModel defaults to the
    /// battle attacker.
    /// </summary>
    private bool ApplyEffects(SpellConfig spell, int spellLevel, TagEnum spellName, EntityController caster, EntityController target, Vector3 targetLocation, Util.TroopDropResult decoyDropResult, bool applyBonuses = true, bool trackDamage = true, bool forceTroopsOnly = false, PlayerModel casterModel = null) {
        if (casterModel == null) {
            casterModel = Main.GetInstance().battleMgr.GetAttackerModel();
        }

        bool effectSuccess  = false;

        // Determine Spell Effects
        foreach(SpellEffectConfig spellEffect in spell.GetSpellLevel(spellLevel).effects) {
            // Each effect's result can only turn the overall result on; a later failure does not
            // undo an earlier success.
            bool individualEffectSuccess = false;
            float amount = spellEffect.amount;
            float duration = spellEffect.amount;

            if(applyBonuses) {
                // effect amount modifiers.
                int tacticDamageBoost = casterModel.GetTotalStat(TagEnum.TECH_TACTIC_DAMAGE);
                // Coalition tactic damage is added when coalitions are active, except for the two
                // decoy spells.
                if (Main.GetInstance().ShouldApplyCoalitions() && spell.name != TagEnum.trade_decoy && spell.name != TagEnum.trade_decoy_assassin) {
                    tacticDamageBoost += casterModel.GetTotalStat(TagEnum.boost_coalition_tactics_damage);
                }
                if (spellName == TagEnum.trade_sabotage) {
                    tacticDamageBoost += casterModel.GetTotalStat(TagEnum.TECH_TACTIC_DEMOLITION_ATTACK_BONUS);
                }
                if (spellName == TagEnum.trade_heal) {
                    tacticDamageBoost += casterModel.GetTotalStat(TagEnum.TECH_TACTIC_HEAL_EFFECT_BONUS);
                }
                // Example: amount 200 with boosts of 20 and 5 gives 200 × 125 / 100 = 250. A
                // negative total shrinks the amount.
                amount *= ((100 + tacticDamageBoost) / 100f);

                int durationBoost = casterModel.GetTotalStat(TagEnum.TECH_TACTIC_DURATION);
                if (spellName == TagEnum.perpetual_rally) {
                    durationBoost += casterModel.GetTotalStat(TagEnum.TECH_RALLY_DURATION);
                }
                if (spellName == TagEnum.trade_lockdown) {
                    durationBoost += casterModel.GetTotalStat(TagEnum.TECH_TACTIC_SABOTAGE_DURATION_BONUS);
                }
                if (spellName == TagEnum.trade_protection) {
                    durationBoost += casterModel.GetTotalStat(TagEnum.TECH_TACTIC_PROTECTION_DURATION_BONUS);
                }
                if (spellName == TagEnum.trade_heal) {
                    durationBoost += casterModel.GetTotalStat(TagEnum.TECH_TACTIC_HEAL_DURATION_BONUS);
                }
                // Duration boosts combine the same way; a total of 50 turns 10 into 15.
                duration *= ((100 + durationBoost) / 100f);
            }

            // When this check is enabled and the magnitude of the tactic damage stat exceeds the
            // threshold, a connection error popup is shown. It includes the player id and offers a
            // soft reset, and the error flag is set and an analytics event sent. The effect is
            // still applied afterwards.
            if(trackDamage && GlobalVars.TechDamagePersistenceError && Math.Abs(casterModel.GetTotalStat(TagEnum.TECH_TACTIC_DAMAGE)) > GlobalVars.TechDamagePersistenceErrorThreshold) {
                WinMgr.GetInstance().ShowConfirmPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"), Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid, Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"), null);
                GlobalVars.inPersistenceError = true;
                Analytics.GetEvent<ErrorEvent>().Error("tech_tactic_damage_error", "CastSpell", "tech tactic damage was too high");
            }

            switch(spellEffect.type) {
                case "damage":
                    // Without a target, damage is area damage dispatched by the caster's side;
                    // with a target, that entity is hit directly.
                    if(target == null) {    // AoE damage if there's no target
                        if(Util.IsPlayerModelTheAttacker(casterModel)) { // it's the attacker
                            Util.DoAoeDamage(spellEffect, spell.name, amount, spell.radius, targetLocation, casterModel);
                        } else if(Util.IsPlayerModelTheDefender(casterModel)) { // it's the defender
                            Util.DoAoeDamageDefender(spellEffect, spell.name, amount, spell.radius, targetLocation, casterModel);
                        } else {
                            DBG.Log("Spell caster is neither attacker or defender. No aoe damage processed!", DBG.LogSeverity.ERROR);
                        }
                    } else { // determined that there's a target - this is for missile strikes
                        /** 
                            factor in damage multiplier amount into amounts here.
                        */
                        if(spellEffect.damageMultiplierTarget != TagEnum.NULL && target.HasTag(spellEffect.damageMultiplierTarget)) {
                            amount *= spellEffect.damageMultiplierAmount;
                        }
                        target.ApplyAttackDamage(amount, casterModel);
                    }
                    individualEffectSuccess = true;
                    break;
                case "heal":
                    Util.DoAoeHeal(spell.name, amount, spell.radius, targetLocation);
                    individualEffectSuccess = true;
                    break;
                case "heal_self":
                    // Acts on the target entity rather than on the location.
                    Util.DoAuraHeal(amount, target);
                    Util.ShowHealAnimation(target, 2);
                    individualEffectSuccess = true;
                    break;
                case "summon":
                    // Loops over the unscaled config amount, so stat bonuses do not change how
                    // many summons happen.
                    for(int i = 0; i < spellEffect.amount; i++) {
                        if(forceTroopsOnly) {
                            // With forceTroopsOnly, each listed troop key spawns its own count.
                            // The level is either the spell level or the level listed at the same
                            // index as the key. Each troop lands at a random point within one unit
                            // of the target in x and y.
                            int summonIndex = 0;
                            foreach(TagEnum toSpawn in spellEffect.summonedTroopKeys) {
                                int numberToSpawn = spellEffect.summonedTroopAmounts[summonIndex].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
                                for(int j = 0; j < numberToSpawn; j++) {
                                    int level = spellLevel;
                                    if(!spellEffect.troopLevelIsSpellLevel) {
                                        level = spellEffect.summonedTroopLevels[summonIndex].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
                                    }
                                    TroopModel troopModel = new TroopModel(toSpawn, level, spellEffect.summonedTroopNations[summonIndex]);
                                    Vector3 troopPosition = new Vector3(Util.RandomFloatBetweenForBattle(targetLocation.x - 1, targetLocation.x + 1), Util.RandomFloatBetweenForBattle(targetLocation.y - 1, targetLocation.y + 1), targetLocation.z);
                                    PlayTroop(new TroopRequest(troopModel, troopPosition, false, spellName, caster));
                                }
                                summonIndex++;
                            }
                        } else {
                            // Otherwise the effect does one of three things: places a marker
                            // carrying the config's army lists, places a marker carrying the
                            // active offensive coalition armies' troops, or spawns one troop of
                            // troopType.
                            if(spellEffect.targetType == TagEnum.spell_marker) {
                                EntityController marker = GameObjectFactory.CreateEntityByConfig(spellEffect.troopType, GetPlayerModel());
                                marker.SetArmyInfo(SpellEffectConfig.spellEffectConfigCoefficients, spellEffect.summonedTroopKeys, spellEffect.summonedTroopAmounts, spellEffect.summonedTroopLevels, spellEffect.summonedTroopNations); // warning: order changed in serverconfig for spelleffectconfigs to match troopconfigs
                                marker.UpdatePositionAndWorldGrid(targetLocation);
                                Main.GetInstance().AddToSimulation(marker);
                            } else if(spellEffect.targetType == TagEnum.coalition_army_spell_marker) {
                                List<TagEnum> summonedTroopKeys = new List<TagEnum>();
                                List<FuzzedInt> summonedTroopAmounts = new List<FuzzedInt>();
                                List<FuzzedInt> summonedTroopLevels = new List<FuzzedInt>();
                                List<TagEnum> summonedTroopNations = new List<TagEnum>();
                                // The troop lists of every active offensive coalition army are
                                // appended into one combined army for the marker.
                                List<TagEnum> offensiveCoalitionArmies = TroopMgr.GetBattleActiveOffensiveCoalitionArmies();
                                foreach(TagEnum coalitionToCheck in offensiveCoalitionArmies) { 
                                    TroopMgr.AppendOffensiveCoalitionTroopInfoInWarCombat(coalitionToCheck, ref summonedTroopKeys, ref summonedTroopAmounts, ref summonedTroopLevels, ref summonedTroopNations);
                                }
                                EntityController marker = GameObjectFactory.CreateEntityByConfig(spellEffect.troopType, GetPlayerModel());
                                marker.SetArmyInfo(CoalitionTroopConfig.coalitionTroopCoefficients, summonedTroopKeys, summonedTroopAmounts, summonedTroopLevels, summonedTroopNations); // warning: order changed in serverconfig for spelleffectconfigs to match troopconfigs
                                marker.UpdatePositionAndWorldGrid(targetLocation);
                                Main.GetInstance().AddToSimulation(marker);
                            } else {
                                // The level defaults to the troop type's upgrade level, or follows
                                // the spell level when troopLevelIsSpellLevel is set. The nation
                                // comes from GetPlayerModel.
                                int level = TroopConfig.GetUpgradeLevel(spellEffect.troopType); // default
                                if(spellEffect.troopLevelIsSpellLevel) {
                                    level = spellLevel;
                                }
                                
                                TroopModel model = new TroopModel(spellEffect.troopType, level, GetPlayerModel().GetNation());
                                // Self-cast summons are queued at the caster's position; other
                                // summons go through PlayTroop at a random point near the target.
                                if(spell.selfCast) {
                                    if(caster != null) {
                                        Vector3 selfCastTroopPosition = caster.isobody.position;
                                        Main.GetInstance().QueueTroopRequest(new TroopRequest(model, selfCastTroopPosition, false, spellName));
                                    } else {
                                        DBG.Log("Caster should not be null.", DBG.LogSeverity.ERROR);
                                        // This break leaves the summon loop rather than the
                                        // switch, so the effect is still marked successful below.
                                        break;
                                    }
                                } else {
                                    Vector3 troopPosition = new Vector3(Util.RandomFloatBetweenForBattle(targetLocation.x - 1, targetLocation.x + 1), Util.RandomFloatBetweenForBattle(targetLocation.y - 1, targetLocation.y + 1), targetLocation.z);
                                    PlayTroop(new TroopRequest(model, troopPosition, false, spellName));
                                }
                            }
                        }
                    }
                    individualEffectSuccess = true;
                    break;
                case "spell_marker":
                    // The marker belongs to the caster model and is placed at the original target
                    // before any decoy adjustment.
                    EntityController spellMarker = GameObjectFactory.CreateEntityByConfig(TagEnum.spell_marker, casterModel);

                    spellMarker.UpdatePositionAndWorldGrid(targetLocation);
                    bool decoyMarker = false;
                    if (spell.name == TagEnum.trade_decoy || spell.name == TagEnum.trade_decoy_assassin) {
                        decoyMarker = true;
                        // A decoy cast in a no-troop zone gets a new location from
                        // FindDecoyPlacement, and InitDecoyMarker then receives that moved
                        // location.
                        if (decoyDropResult == Util.TroopDropResult.NoTroopZone) {
                            // move the marker
                            targetLocation = FindDecoyPlacement(targetLocation, spellMarker);
                        }
                    }

                    // Uses the effect's own duration and only the general TECH_TACTIC_DURATION
                    // boost, not the per-spell duration boosts applied above.
                    float finalDuration = spellEffect.duration;
                    if (applyBonuses) {
                        finalDuration *= (100 + casterModel.GetTotalStat(TagEnum.TECH_TACTIC_DURATION)) / 100.0f;
                    }
                    AoeManager.PossibleTargets target2;
                    // dot markers act on defender ground units; every other marker type acts on
                    // player ground units.
                    if (spellEffect.markerType == TagEnum.dot) {
                        target2 = AoeManager.PossibleTargets.DefenderGround;
                    } else {
                        target2 = AoeManager.PossibleTargets.PlayerGround;
                    }
                    if(decoyMarker){
                        // The amount is truncated to an int for the marker, so 12.8 becomes 12.
                        spellMarker.InitDecoyMarker(spellEffect.markerType, (int)amount, finalDuration, spell.radius, spellEffect, targetLocation, target2, spell.particleName);
                    }else{
                        spellMarker.InitMarker(spellEffect.markerType, (int)amount, finalDuration, spell.radius, spellEffect, targetLocation, target2);
                    }
                    Main.GetInstance().AddToSimulation(spellMarker);

                    individualEffectSuccess = true;
                    break;
                case "invulnerable":
                    // Invulnerable uses the spell radius, while protection, empower, speed boost
                    // and the targeting effects below use the effect's own radius.
                    individualEffectSuccess = Util.DoAoeInvulnerable(spell.radius, targetLocation, spellEffect.targetType, duration);
                    break;
                case "protection":
                    individualEffectSuccess = Util.DoAoeProtection(spellEffect.radius, targetLocation, spellEffect.targetType, duration, spellEffect.damageBonus);
                    break;
                case "empower":
                    individualEffectSuccess = Util.DoAoeEmpower(spellEffect.radius, targetLocation, spellEffect.targetType, duration, spellEffect.attackSpeedBonus, spellEffect.damageBonus);
                    break;
                case "convert":
                    int bonus = 0;
                    bonus += GetPlayerModel().GetTotalStat(TagEnum.CONVERT_BONUS);
                    // Convert strength is the unscaled config amount plus the CONVERT_BONUS stat
                    // from GetPlayerModel, not from casterModel.
                    individualEffectSuccess = Util.DoAoeConvert(spell.radius, targetLocation, spellEffect.targetType, spellEffect.amount + bonus, spellEffect.attackSpeedBonus, spellEffect.damageBonus);
                    break;
                case "speed_boost":
                    float speedBonus = spellEffect.speedBonus;
                    if(spellName == TagEnum.trade_radial_rally) {
                        // Assault rally scales only the part of the speed bonus above 1; a bonus
                        // of 1.5 with factor 2 becomes 0.5 × 2 + 1 = 2.0.
                        float bonusFactor = SpellConfig.GetAssaultRallyBonusMultiplier(spellName);
                        speedBonus = (spellEffect.speedBonus - 1.0f) * bonusFactor + 1.0f;
                    }
                    individualEffectSuccess = Util.DoAoeQuickMarch(spellEffect.radius, targetLocation, spellEffect.targetType, duration, speedBonus);
                    break;
                case "lockdown":
                    // Lockdown and halt production use the spell's radius and target type rather
                    // than the effect's.
                    individualEffectSuccess = Util.DoAoeLockdown(spell.radius, targetLocation, spell.targetType, duration);
                    break;
                case "halt_defender_production":// Blitzkrieg
                    individualEffectSuccess = Util.DoAoeHaltDefenderProduction(spell.radius, targetLocation, spell.targetType, duration);
                    break;
                case "target":
                case "target_radial":
                    // With no target the troops are pointed at the location; otherwise they are
                    // pointed at the chosen entity.
                    if(target == null) { // fire at any ol' location
                        individualEffectSuccess = Util.DoSetTroopsTarget(targetLocation, spellEffect.radius, spellEffect.targetType);
                    } else { // fire at a target
                        individualEffectSuccess = Util.DoSetTroopsTarget(target, spellEffect.radius, spellEffect.targetType);
                    }
                    break;
                case "volley":
                    individualEffectSuccess = Util.DoVolleyTarget(target, spellEffect.radius, spellEffect.targetType);
                    break;
                case "combat_tactic":
                    individualEffectSuccess = Util.DoSetTroopsPeference(targetLocation, spellEffect.targetType, spellEffect.radius);
                    break;
                case "reveal":
                    Util.DoAoeReveal(spellEffect.radius, targetLocation, spellEffect.targetType, spell.highlightType);
                    individualEffectSuccess = true;
                    break;
                    // offensive_missile
                case "missile_launch":
                    // Util computes damage with falloff from the effect, location and target. The
                    // camera shake and the sound play on every launch.
                    Util.DoAoeDamageWithFalloff(spellEffect, spellName, targetLocation, target, casterModel);
                    Util.CameraShake(12, 24);
                    AudioMgr.Play(TagEnum.offensive_missile);
                    individualEffectSuccess = true;
                    break;
                default:
                    // Unknown effect types do nothing and do not count as a success.
                    break;
            }
            if (effectSuccess == false) {
                effectSuccess = individualEffectSuccess;
            }
        }

        // The camera shake runs once per cast, after all effects, and only if something succeeded.
        if(effectSuccess && spell.screenShake) {
            UnityEngine.Camera.main.gameObject.GetComponent<CameraShake>().Shake();
        }
        return effectSuccess;
    }

    private void PlayTroop(TroopRequest request) {
        // Troops whose master belongs to the defender spawn right away as defenders. Every other
        // request, including one with no master, is queued on Main.
        if (request.master != null && Main.GetInstance().battleMgr.GetDefenderModel().id == request.master.pm.id) {
            EntityController toSpawn = GameObjectFactory.CreateEntityByConfig(request.model.troopType, request.master.pm);
            // The position is forced before level, mode and master are set. The troop then
            // switches to defense and joins the simulation, and the defender creation is recorded.
            toSpawn.ForcePosition(request.position);
            toSpawn.SetLevel(request.model.level);
            toSpawn.SetAttackMode(true); // attacking spell, born enabled
            toSpawn.SetTroopMaster(request.master);
            toSpawn.SwitchToDefense(); // defenders
            Main.GetInstance().AddToSimulation(toSpawn);
            Main.GetInstance().battleMgr.RecordDefenderCreation();
            if (toSpawn.IsParatrooper()) {
                using (new ScopeProfiler("ParatrooperDeploy")) {
                    toSpawn.GetTroopHelper().GetParatrooperHelper().DeployFromTransport();
                }
            }
            // Logged for battle or replay logs as the entity id joined to the battle id, followed
            // by x and y.
            if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData()){
                Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", toSpawn.entityId.ToString() + toSpawn.battleId + " " + toSpawn.isobody.position.x + " " + toSpawn.isobody.position.y);
            }
        } else {
            Main.GetInstance().QueueTroopRequest(request);
        }
    }

    public bool CastUnitSpell(TagEnum spellName, int spellLevel, Vector3 targetLocation, EntityController caster) {
        // Passes no target and castInstantly false.
        return CastUnitSpell(spellName, spellLevel, targetLocation, null, caster, false);
    }

    
    /// <summary>
    /// Casts on behalf of a unit at a given level. There is no cooldown, location or
    /// failure-message handling, and effects apply without stat bonuses or damage tracking, using
    /// the caster's own player model.
    /// </summary>
    public bool CastUnitSpell(TagEnum spellName, int spellLevel, Vector3 targetLocation, EntityController target, EntityController caster, bool castInstantly, bool forceTroopsOnly = false) {
        Util.TroopDropResult decoyDropTargetResult = Util.TroopDropResult.InvalidLocation;

        SpellConfig spell = SpellConfig.Get(spellName);

        bool effectSuccess = false;
        // The turtle boat uses one shared turtle ship entity, created from Main.pm and placed at
        // GlobalVars.TurtleShipLoc only when none exists yet. The ship performs the attack, and
        // effectSuccess stays false on this path.
        if (spell.name == TagEnum.trade_turtle_boat) {
            EntityController turtleShip = Main.GetInstance().tagQuery.GetOne(TagEnum.turtleShip);
            if (turtleShip == null) {
                turtleShip = GameObjectFactory.CreateEntityByConfig(TagEnum.turtleShip, Main.GetInstance().pm);
                Main.GetInstance().AddToSimulation(turtleShip);
                turtleShip.ForcePosition(GlobalVars.TurtleShipLoc);
            }
            turtleShip.PerformSpellAttack(spell, spellLevel, targetLocation);
        } else {
            // determine the target
            if(spell.radius <= 1 && target == null) {// automatically set target if possible
                target = GetValidTarget(caster, targetLocation, spell);
                if(target == null && !spell.canTargetLocation) {
                    return false;
                }
            } else if(spell.radius > 1 && !castInstantly) {
                // Summon spells skip the area target check here, unlike in CastSpell.
                if(!HasValidTargets(targetLocation, spell) && !spell.summonTroops) {
                    return false;
                }
            }

            if(!castInstantly) {
                PlayEffect(spell, spellLevel, targetLocation);
            }

            // The delayed recast mirrors CastSpell: castInstantly true skips the area check and
            // the particles.
            if(spell.effectDelay > 0 && !castInstantly) {
                Main.GetInstance().battleMgr.WaitSecondsDeterministic((float)spell.effectDelay, () => {
                    CastUnitSpell(spellName, spellLevel, targetLocation, target, caster, true);
                });
                return true; // the effect will go through on the coroutine.
            }

            // caster.pm is read here, so this path needs a non-null caster.
            effectSuccess = ApplyEffects(spell, spellLevel, spellName, caster, target, targetLocation, decoyDropTargetResult, false, false, forceTroopsOnly, caster.pm);
        }

        return effectSuccess;
    }

    /**
     * Must be simulation only, do not add casts to this otherwise.
     */
    private Vector3 FindDecoyPlacement(Vector3 targetLocation, EntityController marker) {
        // A point inside a building moves to a random point on the edge of the building's bounds.
        // If the result lies in a wall, nearby free spots are searched, avoiding buildings, walls,
        // gatherables and mercenary camps. If that search fails, the previous point stays.
        Vector3 ret = targetLocation;
        // get the building.. see if it's a building, if it is then we move it to edge
        EntityController building = Util.GetFirstBuildingByTagByLocation(TagEnum.building, targetLocation);
        if(building != null) {
            ret = Util.GetRandomOnBoundsEdgeForBattle(building.GetBounds());
        }
        // Is it in a wall?
        bool inwall = false;
        EntityController wall = Util.GetFirstBuildingByTagByLocation(TagEnum.wall, ret);
        if(wall != null) {
            inwall = true;
        }
        // stupid inner walls
        if(inwall) {
            Vector3 output = new Vector3();
            if(Util.FindNSpotsAroundForBattle(marker, out output, new List<TagEnum>() { TagEnum.building, TagEnum.wall, TagEnum.gatherable, TagEnum.mercenary_camp }, new List<TagEnum>(), 5)) {
                ret = output;
            }
        }
        return ret;
    }

    /**
     * loads the displayname for the config cache if missing
     */
    public string GetDisplayName(TagEnum name) {
        // A NULL spell is logged and shown as an empty name instead of reaching the config lookup.
        if(name == TagEnum.NULL) {
            DBG.Log("NULL spell found in spell inventory", DBG.LogSeverity.SEVERE);
            return string.Empty;
        }
        return SpellConfig.Get(name).GetDisplayName();
    }

    public string GetDisplayLevel(TagEnum name) {
        // A localized level label, then a space, then the level from GetPlayerModel.
        return Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + GetPlayerModel().GetSpellLevel(name);
    }
    #region Build
    public TagEnum GetBuildCostKey(TagEnum spellName) {
        // A NULL spell is logged and falls back to FOOD as its cost resource.
        if(spellName == TagEnum.NULL) {
            DBG.Log("NULL spell found in spell inventory", DBG.LogSeverity.SEVERE);
            return TagEnum.FOOD;
        }
        return SpellConfig.Get(spellName).GetSpellLevel(GetPlayerModel().GetSpellLevel(spellName)).buildCostKey;
    }

    /*
     * Returns build cost and subtracts tech tactic mods.
     * */
    public int GetBuildCostAmount(TagEnum spellName) {
        if(spellName == TagEnum.NULL) {
            DBG.Log("NULL spell found in spell inventory", DBG.LogSeverity.SEVERE);
            return 0;
        }
        // The cost comes from the current level's config. The TECH_TACTICS_TRAIN_COST percent of
        // Main.pm is taken off and the result truncated: 1000 with 15 gives 850, and 999 with 15
        // gives 849.15, returned as 849.
        int cost = SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName)).buildCostAmount;
        float discountMultiplier = (100.0f - Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_TACTICS_TRAIN_COST)) / 100.0f;
        return (int)(cost * discountMultiplier);
    }

    public double GetBuildTime(TagEnum spellName) {
        // The current level's build time, reduced by the summed event_boost_tactics boost of up to
        // five event entities, one looked up for each tag below.
        double time = SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName)).buildTime;
        // 1068689 - Tactical Drill Yard Improvements
        EntityController theBoost = Main.GetInstance().tagQuery.GetOne(TagEnum.event_boost_tactics);
        int tacticalImprovementSpeed = 0;
        if(theBoost != null) {
            tacticalImprovementSpeed += theBoost.GetBoostAmount(TagEnum.event_boost_tactics);
        }
        EntityController powerPlantNeighbor = Main.GetInstance().tagQuery.GetOne(TagEnum.event_power_plant);
        if(powerPlantNeighbor != null) {
            tacticalImprovementSpeed += powerPlantNeighbor.GetBoostAmount(TagEnum.event_boost_tactics);
        }

        EntityController expirationPowerPlant = Main.GetInstance().tagQuery.GetOne(TagEnum.global_expiration_event_power_plant);
        if (expirationPowerPlant != null) {
            tacticalImprovementSpeed += expirationPowerPlant.GetBoostAmount(TagEnum.event_boost_tactics);
        }
        EntityController coldWarEventPowerPlant = Main.GetInstance().tagQuery.GetOne(TagEnum.event_cold_war_power_plant);
        if (coldWarEventPowerPlant != null) {
            tacticalImprovementSpeed += coldWarEventPowerPlant.GetBoostAmount(TagEnum.event_boost_tactics);
        }
        EntityController expirationColdWarEventPowerPlant = Main.GetInstance().tagQuery.GetOne(TagEnum.global_expiration_event_cold_war_power_plant);
        if (expirationColdWarEventPowerPlant != null) {
            tacticalImprovementSpeed += expirationColdWarEventPowerPlant.GetBoostAmount(TagEnum.event_boost_tactics);
        }
        // The summed percentage is clamped to 0..100 and applied only when positive: 600 seconds
        // with boosts of 20 and 10 gives 600 × 70 / 100 = 420, and a sum of 100 or more gives 0.
        if(tacticalImprovementSpeed > 0) {
            tacticalImprovementSpeed = Mathf.Clamp(tacticalImprovementSpeed, 0, 100);
            return time * ((100 - tacticalImprovementSpeed) / 100.0);
        }
        return time;
    }

    public bool HasBuildTimeBoost() {
        // Only event_boost_tactics entities count here; the power plant sources used in
        // GetBuildTime are not checked.
        return Main.GetInstance().tagQuery.Get(TagEnum.event_boost_tactics).Count > 0;
    }
    #endregion Build
    #region Upgrade
    public TagEnum GetUpgradeCostKey(TagEnum spellName) {
        // Upgrade values come from the next level's config. At max level there is no next level,
        // so the key is NULL.
        if(GetSpellLevel(spellName) < SpellConfig.Get(spellName).GetMaxLevel()) {
            return SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName) + 1).upgradeCostKey;
        }
        return TagEnum.NULL;
        
    }

    public bool IsMaxLevel(TagEnum spellName) {
        // A NULL spell is logged and treated as already at max level.
        if(spellName == TagEnum.NULL) {
            DBG.Log("NULL spell found in spell inventory", DBG.LogSeverity.SEVERE);
            return true;
        }
        return GetSpellLevel(spellName)>=SpellConfig.Get(spellName).GetMaxLevel();
    }

    public int GetUpgradeCostAmount(TagEnum spellName) {

        // The next level's cost, minus the TECH_TACTICS_UPGRADE_COST percent of Main.pm and
        // truncated; 0 at max level.
        if(GetSpellLevel(spellName) < SpellConfig.Get(spellName).GetMaxLevel()) {
            int cost = SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName) + 1).upgradeCostAmount;
            float discountMultiplier = (100.0f - Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_TACTICS_UPGRADE_COST)) / 100.0f;
            return (int)(cost * discountMultiplier);
        }
        return 0;
        
    }

    /*
     * Returns the price unaffected by discounts.
     */
    public int GetOriginalUpgradeCostAmount(TagEnum spellName) {

        // The next level's originalUpgradeCostAmount, without the tech discount; 0 at max level.
        return GetSpellLevel(spellName) < SpellConfig.Get(spellName).GetMaxLevel() ? SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName) + 1).originalUpgradeCostAmount : 0;
        
    }

    /*
     * Computes the discount percent, displayed as a savings badge over the troop image
     */
    public int GetUpgradePercentDiscount(TagEnum spellName) {
        // Compares the tech-discounted cost with the config's original cost: 75 against 100 gives
        // 100 - ceil(75) = 25, and 74.5 percent also rounds up to 75 and gives 25. When the
        // discounted cost is not lower, as when both are 0 at max level, the result is 0.
        int discountPercent = 0;
        int originalPrice = GetUpgradeCostAmount(spellName);
        int discountedPrice = GetOriginalUpgradeCostAmount(spellName);
        if(originalPrice < discountedPrice) {
            discountPercent = 100 - Mathf.CeilToInt(((float)originalPrice / (float)discountedPrice) * 100);
        }
        return discountPercent;
    }

    public double GetUpgradeTime(TagEnum spellName) {
        // The next level's time, reduced by Main.pm's research time and upgrade time stats added
        // as percentages: 3600 with 10 and 15 gives 3600 × 75 / 100 = 2700. 0 at max level.
        if(GetSpellLevel(spellName) < SpellConfig.Get(spellName).GetMaxLevel()) {
            double time = SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName) + 1).upgradeTime;
            double researchTimeBonus = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_ARMORY_RESEARCH_TIME_BONUS);
            researchTimeBonus += Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_TACTICS_UPGRADE_TIME);
            double reductionMultiplier = (100.0 - researchTimeBonus) / 100.0;
            return time * reductionMultiplier;
        } else {
            return 0.0;
        }
    }

    public double GetUpgradeTimeScale(TagEnum spellName) {
        // The next level's time scale, or 1.0 at max level.
        if(GetSpellLevel(spellName) < SpellConfig.Get(spellName).GetMaxLevel()) {
            return SpellConfig.Get(spellName).GetSpellLevel(GetSpellLevel(spellName) + 1).upgradeTimeScale;
        } else {
            return 1.0;
        }
    }
    #endregion Upgrade
    /// <summary>
    /// A plain holder that pairs a spell with a cast position given as separate X and Y values.
    /// </summary>
    public class CastSpellConfig {
        public TagEnum spellToCast;
        public float posX, posY;
    }
}
