/*
 * Answers player-related questions for modifier conditions, such as owned tags, researched techs,
 * mastery skills, alliance level, coalitions and nation. The optional tech ID and mastery skill ID
 * given to Factory describe the item being evaluated and feed IsTechType and
 * IsMasteryResourceType. Several checks pick their data source by situation. At the peaceful home,
 * or when this player is the battle's defender, they read the stored player model or the library
 * entity. Otherwise they read from the main instance's pm.cm data.
 */
using UnityEngine;

namespace Modifiers
{
    public class ModifierContextPlayerLive : IModifierContextPlayer
    {
        private PlayerModel mRefPlayerModel;

        public ModifierContextPlayerLive() { }

        public string TechID
        {
            get;
            protected set;
        }

        public int MasterySkillID
        {
            get;
            protected set;
        }

        /// <summary>
        /// The shorter overloads fill a missing tech ID with an empty string and a missing mastery
        /// skill ID with the default, then route to the full factory.
        /// </summary>
        public static ModifierContextPlayerLive Factory(PlayerModel pm)
        {
            return Factory(pm, string.Empty, ModifierDefaults.DEFAULT_MASTERY_SKILLID );
        }

        public static ModifierContextPlayerLive Factory(PlayerModel pm, string techID)
        {
            return Factory(pm, techID, ModifierDefaults.DEFAULT_MASTERY_SKILLID);
        }

        public static ModifierContextPlayerLive Factory(PlayerModel pm, int masterySkillID)
        {
            return Factory(pm, string.Empty, masterySkillID);
        }

        /// <summary>
        /// TechID defaults to an empty string; IsTechType returns false for an empty string.
        /// </summary>
        public static ModifierContextPlayerLive Factory(PlayerModel pm, string techID, int masterySkillID)
        {
            if (pm == null)
            {
                // Rejecting null here lets the instance methods use the player model without
                // checks.
                throw new System.ArgumentNullException("PlayerModel assigned must not be null.");
            }

            return new ModifierContextPlayerLive(){ mRefPlayerModel  = pm, TechID = techID, MasterySkillID = masterySkillID };
        }

        /// <summary>
        /// Compares the given id with the current battle's defender id; with no defender model the
        /// result is false.
        /// </summary>
        private bool IsDefender(int id) => Main.GetInstance().battleMgr.GetDefenderModel() != null && id == Main.GetInstance().battleMgr.GetDefenderModel().id.id;

        /// <summary>
        /// Returns true if the player has a research token or staff tile. This is because
        /// we don't support only owning only one of a player only tile in our calculations
        /// </summary>
        public bool HasTag(TagEnum tag)
        {
            using(new ScopeProfiler("Modifier_ContextPlayerLive_HasTag", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Any positive total stat counts as having the tag; zero or below counts as not.
                return mRefPlayerModel.GetTotalStat(tag) > 0;
            }
        }

        public bool HasResearchedTech(string techName)
        {
            using(new ScopeProfiler("Modifier_ContextPlayerLive_HasResearchedTech", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Live data reads from PlayerModel, ViewModel or EntityController
                if (Main.GetInstance().IsAtPeacefulHome() || IsDefender(mRefPlayerModel.id.id)) {
                    // At home or when defending, research state comes from the library building on
                    // the map; with no library, no tech counts as researched.
                    EntityController libaryEntityController = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
                    if (libaryEntityController == null) {
                        return false;
                    }
                    return libaryEntityController.HasResearchedTech(techName);
                } else {
                    // Otherwise the tech is looked up in the main instance's pm.cm researched
                    // list, not in this context's player model.
                    return Main.GetInstance().pm.cm.ResearchedTechs.Contains(techName);
                }
            }
        }

        public bool IsTechType(TagEnum type)
        {
            if (string.IsNullOrEmpty(TechID))
                return false;
            // The tech type is read from the first letter of the tech ID: 'e' is economy, 'd'
            // defensive, 'm' army. For example, a TechID starting with 'm' matches TagEnum.army
            // only, and any other type or letter gives false.
            char firstLetterOfTechName = TechID[0];
            if (type == TagEnum.economy && firstLetterOfTechName == 'e')
                return true;
            else if (type == TagEnum.defensive && firstLetterOfTechName == 'd')
                return true;
            else if (type == TagEnum.army && firstLetterOfTechName == 'm')
                return true;
            else
                return false;
        }

        public bool HasResearchedMasterySkill(int id)
        {
            using(new ScopeProfiler("Modifier_ContextPlayerLive_HasResearchedMasterySkill", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Live data reads from PlayerModel, ViewModel or EntityController
                if (Main.GetInstance().IsAtPeacefulHome() || IsDefender(mRefPlayerModel.id.id)) {
                    // Uses the same source choice as HasResearchedTech, but the home or defender
                    // case reads the player model's sm rather than the library.
                    return mRefPlayerModel.sm.HasResearchedMasterySkill(id);
                } else {
                    return Main.GetInstance().pm.cm.HasResearchedMasterySkill(id);
                }
            }
        }

        public int GetMasterySkillLevel(int id)
        {
            using (new ScopeProfiler("Modifier_ContextPlayerLive_GetMasterySkillLevel", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                if (Main.GetInstance().IsAtPeacefulHome() || IsDefender(mRefPlayerModel.id.id)) {
                    return mRefPlayerModel.sm.GetMasterySkillLevel(id);
                } else {
                    return Main.GetInstance().pm.cm.GetMasterySkillLevel(id);
                }
            }
        }

        public bool IsTheMasterySkillAtMaxLevel(int id, int ageLevel)
        {
            using (new ScopeProfiler("Modifier_ContextPlayerLive_IsTheMasterySkillAtMaxLevel", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Exact equality: true only when the given level equals the skill's max level from
                // the player model, whatever the battle situation.
                return ageLevel == mRefPlayerModel.sm.GetMasterySkillMaxLevel(id);
            }
        }

        public bool HasAllianceLevel(int level)
        {
            using (new ScopeProfiler("Modifier_ContextPlayerLive_HasAllianceLevel", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Any alliance level at or above the requested one passes.
                return mRefPlayerModel.GetAllianceLevel() >= level;
            }
        }

        public bool HasCoalition(TagEnum coalitionName, int level)
        {
            // In a world war, the answer comes from the modifiers manager's coalition cache, keyed
            // by player id.
            if (Main.GetInstance().battleMgr != null && Main.GetInstance().battleMgr.IsWorldWar()) {
                using (new ScopeProfiler("Modifier_ContextPlayerLive_HasCoalition", ProfileCategory.GamePlay, true,
                    ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    return Main.gameConfig.modifiersManager.Cache.HasCachedCoalitionAtLevel(mRefPlayerModel.id.id, coalitionName, level);
                }
            }
            // Otherwise the embassy on the map lists active coalitions with their levels. The
            // coalition must be present at exactly the given level, so a coalition at level 3
            // fails a check for level 2.
            EntityController embassyEntityController = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
            if (embassyEntityController != null)
            {
                int playersCurrentCoalitionsLevel = 0;
                if (embassyEntityController.GetActiveCoalitionsAndLevels().TryGetValue(coalitionName, out playersCurrentCoalitionsLevel)) {
                    return playersCurrentCoalitionsLevel == level;
                }
            }
            return false;
        }

        public bool IsCoalitionAtMaxLevel(TagEnum coalitionName, int ageLevel)
        {
            using (new ScopeProfiler("Modifier_ContextPlayerLive_IsCoalitionAtMaxLevel", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                // Compares the coalition config's max level with the given level; the player model
                // is not consulted.
                return EntityConfig.Get(coalitionName).coalitionHelperConfig.GetMaxLevel() == ageLevel;
            }
        }

        public bool HasNation(TagEnum nation)
        {
            return mRefPlayerModel.GetNation() == nation;
        }

        public int GetAmount(TagEnum tag)
        {
            // Used for barbarian encampment
            return mRefPlayerModel.GetTotalStat(tag);
        }

        public bool IsMasteryResourceType(TagEnum resourceType)
        {
            // A skill ID at or below the default of -1 means no mastery skill was given, so the
            // check is false; otherwise the skill's cost type must equal the resource type.
            if (MasterySkillID > ModifierDefaults.DEFAULT_MASTERY_SKILLID) {
                MasterySkillConfig skillConfig = MasterySkillConfig.Get(MasterySkillID);
                TagEnum skillResourceType = skillConfig.GetCostType();
                return skillResourceType == resourceType;
            } else {
                return false;
            }
        }
    }
}
