/*
 * Exposes a SpellButtonConfig from whatever implements this caster role.
 */
using UnityEngine;

public interface ISpellCaster {

    SpellButtonConfig GetSpellButtonConfig();
}
