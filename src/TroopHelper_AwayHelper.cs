/*
 * Gives a troop the AI that fits its tags and forwards every ITroopHelperHelper call to it. The
 * constructor picks one AI class from the troop's tags. SwitchToDefense, DoConvert and Reset can
 * later replace it, and because each forwarding method reads m_AI at call time, callers reach the
 * newest AI. The troop's tags are the shared state: the defender tag decides whether Reset keeps,
 * builds or drops a defensive AI.
 */
using System;
using UnityEngine;

public class TroopHelper_AwayHelper : ITroopHelperHelper {

    /// <summary>
    /// Current AI strategy; every forwarding method uses it, so it must be set before any of them
    /// is called.
    /// </summary>
    private TroopAI m_AI;
    private TroopHelper m_troop;
    /// <summary>
    /// Kept so that replacement AIs can be built with the same helper the constructor got.
    /// </summary>
    private TroopAttackHelper m_attackHelper;
    public TroopHelper_AwayHelper(TroopHelper troop, TroopAttackHelper attackHelper)
    {
        m_troop = troop;
        m_attackHelper = attackHelper;
        // The first matching tag wins, so a troop tagged both defender and heli always starts with
        // a defensive AI. A troop with no listed tag falls through to SoldierTroopAI.
        if (troop.ec.HasTag(TagEnum.defender))
        {
            InitDefensiveAI();
        }
        else if (troop.ec.HasTag(TagEnum.uses_extended_soldier_ai))
        {
			m_AI = new SoldierTroopExtendedAI (troop, attackHelper);

        }
        else if (troop.ec.HasTag(TagEnum.uses_extended_supply_ai))
        {
            m_AI = new SupplyWagonTroopExtendedAI(troop, attackHelper);
        }
        else if (troop.ec.HasTag(TagEnum.supplywagon))
        {
            m_AI = new SupplyWagonTroopAI(troop, attackHelper);

        }
        else if (troop.ec.HasTag(TagEnum.batteringram))
        {
            // Battering rams share the plain soldier AI with the default branch.
            m_AI = new SoldierTroopAI(troop, attackHelper);

        }
        else if (troop.ec.HasTag(TagEnum.heli))
        {
            m_AI = new HeliTroopAI(troop, attackHelper);

        }
        else if (troop.ec.HasTag(TagEnum.air_unit))
        {
            m_AI = new AirTroopAI(troop, attackHelper);

        }
        else if (troop.ec.HasTag(TagEnum.uses_commando_AI))
        {
            m_AI = new CommandoTroopAI(troop, attackHelper);

        }
        else
        {
            m_AI = new SoldierTroopAI(troop, attackHelper);

        }
    }

    public void SwitchToDefense()
    {
        // The tags change before InitDefensiveAI runs. The rally, charge and empower tags are
        // removed so the troop no longer counts as able to do those while defending.
        m_troop.ec.GetTagComponent().AddTag(TagEnum.defender);
        m_troop.ec.GetTagComponent().AddTag(TagEnum.attackable);

        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.retarget_to_attacking_defender))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.retarget_to_attacking_defender);
        }
        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.can_charge))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.can_charge);
        }
        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.can_empower))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.can_empower);
        }
        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.rally_speed_high))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.rally_speed_high);
        }
        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.rally_speed_low))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.rally_speed_low);
        }
        if (m_troop.ec.GetTagComponent().HasTag(TagEnum.can_rally))
        {
            m_troop.ec.GetTagComponent().RemoveTag(TagEnum.can_rally);
        }
        InitDefensiveAI();
    }

    public void InitDefensiveAI()
    {
        // Only the heli and extended-soldier tags are read, heli first, so a troop with both gets
        // DefensiveHelicopterTroopAI.
        if (m_troop.ec.HasTag(TagEnum.heli))
        {
            m_AI = new DefensiveHelicopterTroopAI(m_troop, m_attackHelper);
        }
        else if (m_troop.ec.HasTag(TagEnum.uses_extended_soldier_ai))
        {
            m_AI = new DefensiveSoldierTroopExtendedAI(m_troop, m_attackHelper);
        }
        else
        {
            m_AI = new DefensiveSoldierTroopAI(m_troop, m_attackHelper);
        }
    }

    /// <summary>
    /// Precondition: m_AI must be the defensive class that InitDefensiveAI would pick for the
    /// current tags. With any other class the "as" cast yields null and the GetConvertAI call
    /// throws a NullReferenceException.
    /// </summary>
    public void DoConvert()
    {
        if (m_troop.ec.HasTag(TagEnum.heli))
        {
            m_AI = (m_AI as DefensiveHelicopterTroopAI).GetConvertAI();
        }
        else if (m_troop.ec.HasTag(TagEnum.uses_extended_soldier_ai))
        {
            m_AI = (m_AI as DefensiveSoldierTroopExtendedAI).GetConvertAI();
        }
        else
        {
            m_AI = (m_AI as DefensiveSoldierTroopAI).GetConvertAI();
        }
    }

    public int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        // This and the following members only forward to whichever AI m_AI holds at the time of
        // the call.
        return m_AI.GetFloodSearchGridCost (gridParams);
    }

    public UnitNodeCostData GetUnitNodeCostData()
    {
        return m_AI.GetUnitNodeCostData();
    }

    public bool IsRallying()
    {
        return m_AI.IsRallying ();
    }

    public void OnAddedToSimulation()
    {
        m_AI.OnAddedToSimulation ();
    }

    public void ShowBlessingBuffEffects()
    {
        m_AI.ShowBlessingBuffEffects ();
    }

    public void OnKnockbackWakeup()
    {
        m_AI.OnKnockbackWakeup ();
    }

    public void Rally(Vector3 target)
    {
        m_AI.Rally (target);
    }

    public void Rally(EntityController target, Action OnTargetFoundDead)
    {
        m_AI.Rally (target, OnTargetFoundDead);
    }

    public bool HasRallyTarget()
    {
        return m_AI.HasRallyTarget ();
    }

    public bool IsAttacking(TagEnum tag)
    {
        return m_AI.IsAttacking (tag);
    }

    public void SetAttackTarget(EntityController target)
    {
        m_AI.SetAttackTarget (target);
    }

    public void ForceAttackTarget(EntityController target)
    {
        m_AI.ForceAttackTarget (target);
    }

    public void ShootAtTarget(EntityController target)
    {
        m_AI.ShootAtTarget (target);
    }

    public void AttackType(TagEnum pref)
    {
        m_AI.AttackType (pref);
    }

    public void PathTo(Vector3 location, Action OnComplete = null)
    {
        m_AI.PathTo (location, OnComplete);
    }

    public void ApproachTarget(EntityController go, Action OnComplete)
    {
        m_AI.ApproachTarget (go, OnComplete);
    }

    public void SetTargetLocation (Vector3 target)
    {
        m_AI.SetTargetLocation (target);
    }

    public void FixedUpdate()
    {
        m_AI.FixedUpdate ();
    }

    public void Reset()
    {
        // Builds a defensive AI when the troop is tagged defender but holds a non-defensive one,
        // such as after the tag is added elsewhere.
        if (m_troop.ec.HasTag(TagEnum.defender) && 
            !(m_AI is DefensiveSoldierTroopAI) &&
            !(m_AI is DefensiveSoldierTroopExtendedAI) &&
            !(m_AI is DefensiveHelicopterTroopAI))
        {
            // Here heli is checked before the extended soldier tag, the same order as
            // InitDefensiveAI, so a troop with both tags gets the helicopter defence on this
            // path.
            if (m_troop.ec.HasTag (TagEnum.heli)) {
				m_AI = new DefensiveHelicopterTroopAI (m_troop, m_attackHelper);
			} else if (m_troop.ec.HasTag (TagEnum.uses_extended_soldier_ai)) {
                m_AI = new DefensiveSoldierTroopExtendedAI(m_troop, m_attackHelper);
            }else {
				m_AI = new DefensiveSoldierTroopAI (m_troop, m_attackHelper);
			}
        }

        // Drops a defensive AI once the defender tag is gone. This branch only chooses extended
        // soldier, heli or plain soldier, checked in that order, and the new AI's Reset is not
        // called.
        if (!m_troop.ec.HasTag(TagEnum.defender) && 
            (m_AI is DefensiveSoldierTroopAI ||
            m_AI is DefensiveSoldierTroopExtendedAI ||
            m_AI is DefensiveHelicopterTroopAI))
        {
            if (m_troop.ec.HasTag(TagEnum.uses_extended_soldier_ai))
            {
                m_AI = new SoldierTroopExtendedAI(m_troop, m_attackHelper);
            }
            else if (m_troop.ec.HasTag(TagEnum.heli))
            {
                m_AI = new HeliTroopAI(m_troop, m_attackHelper);
            }
            else
            {
                m_AI = new SoldierTroopAI(m_troop, m_attackHelper);
            }
        }
        else
        {
            // This also runs right after the first block replaced m_AI, because the defender tag
            // is still set. Example: a defender holding SoldierTroopAI gets a new
            // DefensiveSoldierTroopAI, and that new AI is then reset here.
            m_AI.Reset();
        }
    }

    public EntityController GetCurrentTarget()
    {
        return m_AI.GetCurrentTarget ();
    }

    public void OnDeath()
    {
        m_AI.OnDeath ();
    }

    public void OnMinionDeath (EntityController ec)
    {
        m_AI.OnMinionDeath (ec);
    }

    public void OnMinionSpawn (EntityController ec)
    {
        m_AI.OnMinionSpawn (ec);
    }

    public void DirectMinionsToAttack (EntityController ec)
    {
        m_AI.DirectMinionsToAttack (ec);
    }
}
