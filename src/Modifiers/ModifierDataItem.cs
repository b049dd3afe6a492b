/*
 * Describes one modifier: its category, the source that identifies it, its conditions and any meta
 * targets. It also holds a linked amount, math type and numeric ID resolved from game
 * configuration. Factory fills the identifying data and placeholder link values.
 * ConnectItemValuesLive then copies the real values from the config of the item's system, such as
 * alliance perks, blessings, coalitions, library techs, nations, university skills or wonders.
 * HasSource lets lookups match items by source, optionally ignoring age level. Name, BuffTag,
 * AgeLevel and System are read through from Source.
 */
using System.Collections.Generic;

namespace Modifiers
{
    /// <summary>
    /// Centralized Modifier definition class
    /// </summary>
    public class ModifierDataItem
    {
        public ModifierDataItem() { }

        public static ModifierDataItem Factory(
            EModCategory category, TagEnum metaTargetBuffTag,
            ModifierSource source, EModifierSystem allMetaSystem,
            List<ModifierCondition> conditions,
            List<ModifierSource> metaTargetSources )
        {
            ModifierDataItem modifier = new ModifierDataItem();

            modifier.Category = category;

            modifier.Source = source;

            modifier.AllMetaSystem = allMetaSystem;

            // Needed if HasDynamicAmount

            modifier.LinkedAmount = -1;
            // These placeholder link values (-1 amount and ID, percent_add math) stay in place for
            // any field ConnectItemValuesLive does not set, including when no config entry
            // matches.
            modifier.LinkedMathType = EModMathType.percent_add;
            modifier.LinkedNumericID = -1;
            // Only the town hall toll and road health buff tags are flagged as having a dynamic
            // amount.
            modifier.HasDynamicAmount = FindHasDynamicAmount(source);

            // Set the conditions
            if (conditions != null)
            {
                // The lists are copied into new arrays, so later changes to the caller's lists
                // don't reach this item; the condition objects themselves are shared references.
                modifier.Conditions = new ModifierCondition[conditions.Count];
                conditions.CopyTo(modifier.Conditions);
            }
            else
                modifier.Conditions = new ModifierCondition[0];

            // Set the metaTargets
            if (metaTargetSources != null)
            {
                // A null list becomes an empty array, which ModifierData reads as not being a meta
                // modifier.
                modifier.MetaTargets = new ModifierSource[metaTargetSources.Count];
                metaTargetSources.CopyTo(modifier.MetaTargets);
            }
            else
                modifier.MetaTargets = new ModifierSource[0];

            return modifier;
        }

        private static bool FindHasDynamicAmount(ModifierSource source)
        {
            switch (source.BuffTag) {
                case TagEnum.TOWN_HALL_TOLL_BONUS:
                case TagEnum.ROAD_HEALTH_BONUS:
                    return true;
                default:
                    return false;
            }
        }

        public EModCategory Category
        {
            get;
            protected set;
        }
        public int AgeLevel
        {
            get {
                return Source.AgeLevel;
            }
        }
        public string Name
        {
            get {
                return Source.Name;
            }
        }
        public TagEnum BuffTag
        {
            get {
                return Source.BuffTag;
            }
        }

        public EModMathType LinkedMathType
        {
            get;
            protected set;
        }
        public bool HasDynamicAmount
        {
            get;
            protected set;
        }
        public int LinkedAmount
        {
            get;
            protected set;
        }
        /// <summary>
        /// Unlike the linked values, DynamicAmount has a public setter, so other code can update it
        /// while the item is live.
        /// </summary>
        public float DynamicAmount
        {
            get;
            set;
        }
        public int LinkedNumericID
        {
            get;
            protected set;
        }
        public EModifierSystem System
        {
            get {
                return Source.System;
            }
        }
        public ModifierSource Source
        {
            get;
            protected set;
        }
        public ModifierCondition[] Conditions
        {
            get;
            protected set;
        }
        public EModifierSystem AllMetaSystem
        {
            get;
            protected set;
        }
        public ModifierSource[] MetaTargets
        {
            get;
            protected set;
        }

        /// <summary>
        /// String representation of the class
        /// </summary>
        public override string ToString()
        {
            string toString = string.Format("[ModifierDataItem: Category={0}, Source={1}, LinkedMathType={2}, LinkedAmount={3}, LinkedNumericID={4}, DynamicAmount={5}]",
                                            Category, Source.ToString(), LinkedMathType, LinkedAmount, LinkedNumericID, DynamicAmount);
            return toString;
        }

        /// <summary>
        /// With ignoreAgeLevel the match uses CompareIgnoreAgeLevel, so one search can hit every
        /// age level of the same source.
        /// </summary>
        public bool HasSource(ModifierSource other, bool ignoreAgeLevel)
        {
            using (new ScopeProfiler("ModofierDataItem_HasSource", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                if (ignoreAgeLevel) {
                    return Source.CompareIgnoreAgeLevel(other);
                } else {
                    return Source.Compare(other);
                }
            }
        }

        /// <summary>
        /// Connect Item to the TagConfig value it's buff tag is pointing to
        /// </summary>
        public static void ConnectItemValuesLive(ModifierDataItem item)
        {
            using(new ScopeProfiler("ModofierDataItem_ConnectItemValuesOnline", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                // Each case searches its system's config for the entry matching this item, and
                // most return at the first hit; when nothing matches, the link values from Factory
                // remain.
                switch (item.System)
                {
                    case EModifierSystem.allianceperk:
                        // Alliance perks match on effect key alone, taking the first perk with
                        // that key; its level becomes the numeric ID.
                        foreach (AlliancePerkConfig perk in Main.gameConfig.alliancePerksConfig.perks._foreach())
                        {
                            if (perk.effectKey == item.BuffTag)
                            {
                                item.LinkedNumericID = perk.level;
                                item.LinkedAmount = perk.effectAmount;
                                return;
                            }
                        }
                        break;
                    case EModifierSystem.blessings:
                        TagEnum entityID_BS = Tag.GetTagFromString(item.Name);
                        EntityConfig blessingEC = Main.gameConfig.entities[entityID_BS];
                        BoostHelperConfig bsHelperConfig = blessingEC.boostHelperConfig;
                        // Blessings take the amount of the first effect for the item's age level
                        // without checking its tag; the math type is left unchanged.
                        foreach (BoostEffectConfig e in bsHelperConfig.GetEffects(item.AgeLevel)._foreach()) {
                            item.LinkedAmount = e.amount;
                            return;
                        }
                        break;
                    case EModifierSystem.coalition:
                        TagEnum entityID_CO = Tag.GetTagFromString(item.Name);
                        EntityConfig coalitionEC = Main.gameConfig.entities[entityID_CO];

                        CoalitionHelperConfig coHelperConfig = coalitionEC.coalitionHelperConfig;
                        foreach (BoostEffectConfig e in coHelperConfig.GetEffects(item.AgeLevel)._foreach())
                        {
                            // Coalitions match the effect type against the buff tag, within the
                            // effects for the item's age level.
                            if (e.type == item.BuffTag)
                            {
                                item.LinkedAmount = e.amount;
                                return;
                            }
                        }
                        break;
                    case EModifierSystem.library:
                        // Library techs are looked up by item name and take both amount and math
                        // type from the first non-persistent delta on the buff tag.
                        TechConfig entityLibrary = Main.gameConfig.techs[item.Name];
                        foreach (DeltaConfig delta in entityLibrary.nonPersistentDeltas._foreach())
                        {
                            if (delta.tag == item.BuffTag)
                            {
                                item.LinkedAmount = delta.GetAmount();
                                item.LinkedMathType = delta.mathType;
                                return;
                            }
                        }
                        break;
                    case EModifierSystem.nation:
                        foreach (NationConfig nation in Main.gameConfig.nations._foreach())
                        {
                            // The nation ID is parsed from the item name on each loop pass; the
                            // first nation delta on the buff tag wins.
                            if (nation.id == Tag.GetTagFromString(item.Name)) {
                                foreach (DeltaConfig delta in nation.nonPersistentPlayerDeltas._foreach()) {
                                    if (delta.tag == item.BuffTag) {
                                        item.LinkedAmount = delta.GetAmount();
                                        item.LinkedMathType = delta.mathType;
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                    case EModifierSystem.university:
                        foreach (KeyValuePair<int, MasterySkillConfig> skill in Main.gameConfig.masterySkills._foreach())
                        {
                            // University items with an explicit skill ID match by dictionary key;
                            // with the default ID they match any skill whose target is the buff
                            // tag. For example, SkillID 7 matches only key 7, while SkillID -1
                            // matches the first skill targeting the buff tag. The level bonus for
                            // the item's age level is truncated to int.
                            if (item.Source.SkillID != ModifierDefaults.DEFAULT_SKILLID && item.Source.SkillID == skill.Key) {
                                item.LinkedMathType = skill.Value.mathType;
                                item.LinkedNumericID = skill.Value.id;
                                item.LinkedAmount = (int)skill.Value.GetLevelBonus(item.AgeLevel);
                                return;
                            }
                            // target_tiles and target_resources
                            if (item.Source.SkillID == ModifierDefaults.DEFAULT_SKILLID && skill.Value.target == item.BuffTag) {
                                item.LinkedMathType = skill.Value.mathType;
                                item.LinkedNumericID = skill.Value.id;
                                item.LinkedAmount = (int)skill.Value.GetLevelBonus(item.AgeLevel);
                                return;
                            }
                        }
                        break;
                    case EModifierSystem.wonder:
                        TagEnum entityID = Tag.GetTagFromString(item.Name);
                        EntityConfig entity = Main.gameConfig.entities[entityID];
                        WonderHelperConfig wonderHelperConfig = entity.wonderHelperConfig;
                        foreach (KeyValuePair<TagEnum, List<WonderBonus>> data in wonderHelperConfig.wonderBonuses._foreach()) {
                            foreach (WonderBonus wonderBonus in data.Value._foreach()) {
                                // Wonders do not return on a match: every bonus is scanned, so the
                                // last bonus whose key equals the buff tag sets the amount and
                                // math type.
                                if (wonderBonus.key == item.BuffTag) {
                                    item.LinkedAmount = wonderBonus.GetAmount();
                                    item.LinkedMathType = wonderBonus.mathType;
                                }
                                // A RANGE bonus writes its amount into every rangecheck
                                // condition's LiveRange. Since Factory copies condition
                                // references, other holders of those conditions see the change
                                // too.
                                if (wonderBonus.key == TagEnum.RANGE) {
                                    // only one of the subconditions can have a rangecheck
                                    // but i can't do an if(item.condition.condition == EModConditionalType.rangecheck) because we have to hold onto
                                    // this value permanently until the wonder has been destroyed, this value does not refresh by itself
                                    for (int condI = 0; condI < item.Conditions.Length; condI++) {
                                        if (item.Conditions[condI].ConditionalType == EModConditionalType.rangecheck) {
                                            item.Conditions[condI].LiveRange = wonderBonus.GetAmount();
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case EModifierSystem.misc:
                        // The named janissary entry takes its multiplier from a global, with
                        // percent_multiply math. Road health bonus items switch to flat math,
                        // while LinkedAmount stays as Factory set it.
                        if (item.Name == "jannisaryBoostMultiplier") {
                            item.LinkedAmount = (int)GlobalVars.jannisaryBoostMultiplier;
                            item.LinkedMathType = EModMathType.percent_multiply;
                        } else if (item.BuffTag == TagEnum.ROAD_HEALTH_BONUS) {
                            item.LinkedMathType = EModMathType.flat;
                        }
                        break;
                }
            }
        }
    }
}
