/*
 * Answers map-wide questions for modifier conditions by querying the wrapped main instance: entity
 * presence, peace or war state, coalition use and town hall connection. The reference is not
 * null-checked, so calls throw if Factory was given null.
 */
namespace Modifiers
{
    public class ModifierContextMapLive : IModifierContextMap
    {
        private Main mRefMap;

        public ModifierContextMapLive() { }

        public static ModifierContextMapLive Factory(Main main)
        {
            return new ModifierContextMapLive() { mRefMap = main };
        }

        public bool ExistsOnMap(TagEnum entityID)
        {
            return mRefMap.tagQuery.GetOne(entityID) != null;
        }


        public bool IsPeacefulAtHome()
        {
            return mRefMap.IsAtPeacefulHome();
        }


        public bool IsInWar()
        {
            const bool attacker = true;

            // A missing battle manager counts as not at war; otherwise the result is true only
            // when IsWorldWar returns true.
            return mRefMap.battleMgr != null && mRefMap.battleMgr.IsWorldWar() == attacker;
        }

        public bool ShouldApplyCoalitions()
        {
            return mRefMap.ShouldApplyCoalitions();
        }

        public bool IsConnectedToTownHall(TagEnum entityID)
        {
            EntityController entityController = mRefMap.tagQuery.GetOne(entityID);
            if (entityController != null) {
                return entityController.IsConnectedToTownHall();
            }
            return false;
        }
    }
}
