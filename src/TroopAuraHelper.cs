/*
 * Runs a periodic area effect for one troop entity during battle. OnAddedToSimulation caches
 * radius, delay, duration, amounts, effect type and particle type from TroopConfig for the
 * entity's id, nation and level, and shows or hides the aura glow. FixedUpdate accumulates time
 * and, once the delay is reached, queries tagged candidates for the troop's side, keeps those in
 * range, applies the configured effect and restarts the timer. Until OnAddedToSimulation runs, the
 * effect type stays none and FixedUpdate does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class TroopAuraHelper
{
    /// <summary>
    /// Lower bound on the pulse interval; a configured delay of 0.2 is raised to 0.5 seconds, so
    /// the aura never pulses every physics step.
    /// </summary>
    private static float MIN_DELAY = 0.5f;

    EntityController m_ec = null;

    TroopHelper m_troop = null;

    float m_radius = 0.0f;
    float m_delay = 0.0f;
    float m_elapsedTime = 0.0f;
    float m_duration = 0.0f;
    float m_healAmountFlat = 0.0f;
    float m_buffAmountPercentage = 0.0f;
    TagEnum m_effectType = TagEnum.troop_aura_type_none;
    string m_auraParticleType = null;

    public TroopAuraHelper(EntityController ec, TroopHelper troop)
    {
        m_ec = ec;
        m_troop = troop;
        Reset();
    }

    public float GetRadius()
    {
        return m_radius;
    }

    public float GetBuffAmountPercentage()
    {
        return m_buffAmountPercentage;
    }

    public TagEnum GetAuraType()
    {
        return m_effectType;
    }

    public void OnAddedToSimulation()
    {
        m_radius = TroopConfig.GetAuraRadius(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());

        m_delay = TroopConfig.GetAuraDelay(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());
        m_delay = Mathf.Max(MIN_DELAY, m_delay);

        m_duration = TroopConfig.GetAuraDuration(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());
        m_healAmountFlat = TroopConfig.GetAuraHealAmountFlat(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());
        m_buffAmountPercentage = TroopConfig.GetAuraBuffAmountPercentage(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());
        m_effectType = TroopConfig.GetAuraEffectType(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());
        m_auraParticleType = TroopConfig.GetAuraParticleType(m_ec.entityId, m_ec.GetNation(), m_ec.GetLevel());

        // The glow state is decided only here, so it reflects whether the battle was raging when
        // the entity was added.
        if (ShouldUseAura())
            m_ec.display.ShowOrManuallySetupAuraGlow(m_auraParticleType);
        else
            m_ec.display.HideAuraGlow();
    }

    public void Reset()
    {
        m_elapsedTime = 0.0f;
    }

    public void FixedUpdate()
    {
        if (ShouldUseAura())
        {
            // The step that fires adds no time, so each pulse takes the delay plus one extra fixed
            // step.
            if (m_elapsedTime >= m_delay)
            {
                List<EntityController> targets = FindTargets(m_radius);

                // A null list means the owner is neither attacker nor defender; the timer still
                // resets, so the check repeats next interval.
                if (targets != null)
                    DoEffect(targets);

                Reset();
            }
            else
            {
                m_elapsedTime += Time.fixedDeltaTime;
            }
        }
    }

    private bool ShouldUseAura()
    {
        // Requires an active battle manager, a raging battle, a real effect type and a particle
        // type; any missing condition disables both pulses and the initial glow.
        return (Main.GetInstance().battleMgr != null && Main.GetInstance().battleMgr.IsBattleRaging() &&
                m_effectType != TagEnum.troop_aura_type_none && m_auraParticleType != null);
    }

    List<EntityController> FindTargets(float range)
    {
        System.Collections.ObjectModel.ReadOnlyCollection<EntityController> targets_possible = null;
        // The owner's player model id picks the side, and with it which tag set lists the
        // candidates.
        if (Main.GetInstance().battleMgr.GetAttackerModel().id.id == m_ec.pm.id.id)
        {
            targets_possible = Main.GetInstance().tagQuery.Get(m_troop.troopAuraTargetsOnOffense);
        }
        else if (Main.GetInstance().battleMgr.GetDefenderModel().id.id == m_ec.pm.id.id)
        {
            targets_possible = Main.GetInstance().tagQuery.Get(m_troop.troopAuraTargetsOnDefense);
        }
        else
        {
            DBG.Log("Troop Aura Helper cannot find attacker/defender status!", DBG.LogSeverity.ERROR);
            return null;
        }

        return RangeCheck(range, targets_possible);
    }

    List<EntityController> RangeCheck(float range, System.Collections.ObjectModel.ReadOnlyCollection<EntityController> targets_possible)
    {
        // Capacity is sized to the candidate count, the largest the result can be.
        List<EntityController> targets_final = new List<EntityController>(targets_possible.Count);

        foreach (EntityController ec in targets_possible)
        {
            // Skips the aura's own entity, dead entities and anything outside the radius from this
            // entity's position.
            if (ec != m_ec && !ec.IsDead() && Util.RangeCheck(range, m_ec.isobody.position, ec.isobody.position))
                targets_final.Add(ec);
        }

        return targets_final;
    }

    void DoEffect(List<EntityController> targets)
    {
        // Types without a case, including none, do nothing.
        switch (m_effectType)
        {
            case TagEnum.troop_aura_type_healing:
                EffectHealing(targets);
                break;
            case TagEnum.troop_aura_type_buff_damage:
                EffectBuffDamage(targets);
                break;
            case TagEnum.troop_aura_type_lockdown_blitzkrieg:
                EffectLockdownBlitzkrieg(targets);
                break;
            case TagEnum.troop_aura_type_suppression:
                EffectSuppress(targets);
                break;
        }
    }

    void EffectHealing(List<EntityController> targets)
    {
        foreach (EntityController target in targets)
            Util.DoHeal(target, m_healAmountFlat, false);
    }

    void EffectBuffDamage(List<EntityController> targets)
    {
        foreach (EntityController target in targets)
        {
            // Air units and decoys are skipped; already buffed targets are buffed again each
            // pulse, restarting duration and amount.
            if (target.IsAirUnit() || target.IsDecoy())
                continue;
            target.SetAuraDamageBuffed(true, m_duration, m_buffAmountPercentage);
        }
    }

    void EffectLockdownBlitzkrieg(List<EntityController> targets)
    {
        foreach (EntityController target in targets)
        {
            // Targets already locked down are skipped, so a pulse does not restart an existing
            // lockdown.
            if (target.IsAirUnit() || target.IsDecoy() || target.IsLockdown())
                continue;
            target.SetLockdown(true, true, m_duration);
        }
    }

    void EffectSuppress(List<EntityController> targets)
    {
        foreach (EntityController target in targets)
        {
            if (target.IsAirUnit() || target.IsDecoy() || target.IsSuppressed())
                continue;
            // Suppression takes its duration, damage and speed from the troop rather than the aura
            // config; damage is truncated to int here but passed as a float to StartSuppression.
            target.SetSuppressed(m_troop.suppressionDuration, (int)m_troop.suppressionDamage);
            target.StartSuppression(m_troop.suppressionDuration, m_troop.suppressionDamage, m_troop.suppressionSpeed);
        }
    }
}
