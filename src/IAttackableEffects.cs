/*
 * Lets an attackable object show an effect for a given damage amount.
 */
using UnityEngine;

public interface IAttackableEffects
{
    void DoDamageEffect(float damageAmount);
}
