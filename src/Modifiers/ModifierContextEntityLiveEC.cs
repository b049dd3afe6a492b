/*
 * Wraps a spawned EntityController so modifier conditions can query it live. Every check first
 * guards against a null controller and returns false, so a context built with a null entity
 * behaves as an entity with no tags or traits; HasLiveEntity reports whether one is present. Most
 * checks delegate straight to the controller. RangeCheck also finds the other entity on the map
 * through the main instance's tag query.
 */
using UnityEngine;

namespace Modifiers
{
    public class ModifierContextEntityLiveEC : IModifierContextEntity
    {
        private EntityController mRefEntityController;

        public ModifierContextEntityLiveEC() { }

        /// <summary>
        /// Factory method used to generate a ModifierContextEntityLive given an EntityController
        /// </summary>
        public static ModifierContextEntityLiveEC Factory(EntityController entity)
        {
            // Null is accepted here; the per-method null guards handle it.
            return new ModifierContextEntityLiveEC(){ mRefEntityController  = entity };
        }

        public bool HasLiveEntity()
        {
            return mRefEntityController != null;
        }

        /// <summary>
        /// Returns true if the EntiyController assigned has the given tag
        /// </summary>
        public bool HasTag(TagEnum tag)
        {
            if (mRefEntityController == null) {
                return false;
            }
            // The entity's own ID counts as one of its tags, matching the config-based context.
            return mRefEntityController.entityId == tag || mRefEntityController.HasTag(tag);
        }

        public bool IsIgnoringLibraryTechs()
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.IgnoresLibraryTechs();
        }

        public bool IsAirUnit()
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.IsAirUnit();
        }

        public bool IsDecoy()
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.IsDecoy();
        }

        public bool IsSupplyWagon()
        {
            if (mRefEntityController == null) {
                return false;
            }
            return Util.IsSupplyWagon(mRefEntityController);
        }

        public bool RangeCheck(int range, TagEnum tagOther)
        {
            if(mRefEntityController == null) {
                return false;
            }

            using (new ScopeProfiler("Modifier_ContextEntityLive_RangeCheck", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // GetOne yields a single entity for the tag; if none is on the map the check is
                // false.
                EntityController otherEntityController = Main.GetInstance().tagQuery.GetOne(tagOther);
                if (otherEntityController == null) {
                    return false;
                }

                // The distance rule itself lives in Util.AttackerRangeCheck, with this entity
                // passed first and the condition's integer range converted to float.
                return Util.AttackerRangeCheck(mRefEntityController, otherEntityController, (float)range);
            }
        }

        public bool IsConnectedToTownHall()
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.IsConnectedToTownHall();
        }

        public bool IsNation(TagEnum nation)
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.GetNation() == nation;
        }

        public bool HasResourceKey(TagEnum resource)
        {
            if (mRefEntityController == null) {
                return false;
            }
            return mRefEntityController.GetHarvestResourceType() == resource;
        }
    }
}
