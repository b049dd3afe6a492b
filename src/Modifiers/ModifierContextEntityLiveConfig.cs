/*
 * Answers entity questions for modifier conditions from static entity configuration rather than a
 * spawned entity. Tag and resource checks look up the EntityConfig for the stored ID. Checks that
 * need a live object (range, town hall connection, nation, live entity) return false. HasTag
 * drives the convenience checks such as air unit, decoy and supply wagon.
 */
namespace Modifiers
{
    public class ModifierContextEntityLiveConfig : IModifierContextEntity
    {
        private TagEnum mEntityID;

        public ModifierContextEntityLiveConfig() { }

        /// <summary>
        /// The player model argument is not stored; only the entity ID is kept.
        /// </summary>
        public static ModifierContextEntityLiveConfig Factory(TagEnum entityId, PlayerModel playerModel)
        {
            return new ModifierContextEntityLiveConfig() { mEntityID = entityId };
        }

        private EntityConfig GetConfig()
        {
            // TagEnum.none yields no config, so config-based checks fall back to false, though
            // HasTag still compares the ID directly.
            return mEntityID == TagEnum.none ? null :  EntityConfig.Get(mEntityID);
        }

        private bool IsDefender(int id) => HasTag(TagEnum.defender);

        public bool HasLiveEntity()
        {
            return false;
        }

        public bool HasTag(TagEnum tag)
        {
            using(new ScopeProfiler("Modifier_ContextEntityLiveConfig_HasTag", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                EntityConfig entityConfig = GetConfig();

                // An entity counts as having its own ID as a tag, so HasTag(x) is true when the
                // stored ID is x even if the config's tag list lacks it. Tags in the list are
                // compared as ushort values.
                return mEntityID == tag || entityConfig != null && entityConfig.tagConfig.tags.Contains((ushort)tag);
            }
        }

        //Ignore library techs tag
        public bool IsIgnoringLibraryTechs()
        {
            return HasTag(TagEnum.ignore_library_techs);
        }

        public bool IsAirUnit()
        {
            return HasTag(TagEnum.air_unit);
        }

        public bool IsDecoy()
        {
            return HasTag(TagEnum.decoy_troop);
        }

        public bool IsSupplyWagon()
        {
            // Either tag qualifies, so one call may run two profiled lookups.
            return HasTag(TagEnum.supplywagon) || HasTag(TagEnum.uses_extended_supply_ai);
        }

        public bool RangeCheck(int range, TagEnum tagOther)
        {
            return false;
        }

        public bool IsConnectedToTownHall()
        {
            return false;
        }

        public bool IsNation(TagEnum nation)
        {
            return false;
        }

        public bool HasResourceKey(TagEnum resource)
        {
            EntityConfig entityConfig = GetConfig();

            return entityConfig != null && entityConfig.harvestHelperConfig.resourceKey == resource;
        }
    }
}
