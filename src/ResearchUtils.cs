using UnityEngine;
using System;

/// <summary>
/// This class has static methods to determine if research is available for any unit or spell, 
/// and opens the corresponding window for that unit or spell.
/// </summary>
public static class ResearchUtils
{
    /// <summary>
    /// Check if the Unit type is of troop/spell/coalition
    /// Based on that get upgrade of the Unit
    /// Check if research is already going on for that unit
    /// Check if the Unit is not maxed, also keep in mind - if the Unit is already being upgraded - so keep in mind the next level
    /// Check with the townhall - if the unit can be upgradable or not - based in the unit type
    /// </summary>
    /// <param name="unitType"></param>
    /// <returns></returns>
    public static bool IsResearchAvailableForUnit(TagEnum unitType, bool checkForOpenSlots = true, bool checkUnlocked = true)
    {
        PlayerModel pm = Main.GetInstance().pm;

        TagConfig tags = null;
        bool isSpell = Util.IsSpell(unitType);
        bool isWarAcademyTactic = Util.IsWarAcademyTactic(unitType);

        // Spells never look up an EntityConfig, so the tags stay null. Every later tags access
        // must be guarded by the isSpell branch coming first.
        if (!isSpell)
        {
            tags = EntityConfig.Get(unitType).tagConfig;

            // A coalition troop is checked and researched as its parent coalition, so all later
            // checks and the level lookup use the coalition type.
            if (tags.HasTag(TagEnum.coalition_troop))
            {
                unitType = Util.GetCoalitionForTroop(unitType);
                tags = EntityConfig.Get(unitType).tagConfig;
            }
        }

        EntityController upgradeBuilding = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);

        // No need to check if research is available
        // Reason being - if the unit being research is already researching - return here
        if ((upgradeBuilding == null) || (upgradeBuilding.IsItemBeingResearched(unitType)))
        {
            return false;
        }

        // Check if upgrade building has open spot for research
        if (checkForOpenSlots && !upgradeBuilding.HasOpenResearchSlot())
        {
            return false;
        }

        // For the unit that needs to be upgraded - get the town hall level that this unit needs
        int townhallRequirement = 0;

        if (isSpell)
        {
            // A spell that is not a war academy tactic is never researchable here.
            if (isWarAcademyTactic == false || SpellMgr.instance.IsMaxLevel(unitType))
            {
                return false;
            }

            townhallRequirement = Util.GetTempleRequirement(unitType);
        }

        else if (tags.HasTag(TagEnum.coalition))
        {
            if (IsCoalitionMaxLevel(unitType))
            {
                return false;
            }

            townhallRequirement = Util.GetEmbassyRequirement(unitType);
        }

        else if (tags.HasTag(TagEnum.troop))
        {
            if (!IsResearchableTroopType(tags))
            {
                return false;
            }

            bool isUnlocked = pm.IsTroopUnlocked(unitType);

            // When checkUnlocked is false, a locked troop can pass, but a locked general still
            // fails below.
            if (checkUnlocked && !isUnlocked)
            {
                return false;
            }

            if (Util.IsGeneral(unitType))
            {
                if (!isUnlocked || pm.sm.GetAssignedGenerals().Contains(unitType))
                {
                    return false;
                }
            }

            // A locked troop skips the max-level check, so it can report research available at any
            // level.
            if (isUnlocked && TroopConfig.UnitAtMaxLevel(unitType))
            {
                return false;
            }

            townhallRequirement = Util.GetBlacksmithRequirement(unitType);
        }

        else
        {
            // Only spells, coalitions and troops are supported; any other tag throws instead of
            // returning false.
            throw new ArgumentOutOfRangeException("unitType",
                                                  string.Format("Unsupported parameter: {0}",
                                                                Tag.GetStringFromTag(unitType))
                                                 );
        }

        int townhallLevel = GetLevelForUnitUpgradeBuilding(unitType);
        // Check the upgrade building level vs the requirement - it has to be done after all of the earlier check
        if (townhallLevel >= townhallRequirement)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Open the research window for the unit(s) by opening its corresponding UI window
    /// </summary>
    /// <param name="unitType"></param>
    public static void OpenResearchWinForUnit(TagEnum unitType)
    {
        PlayerModel pm = Main.GetInstance().pm;
        MiscMessageMgr messages = Main.GetInstance().miscMessagesMgr;

        EntityConfig entityConfig = null;
        bool isWarAcademyTactic = Util.IsWarAcademyTactic(unitType);

        if (!isWarAcademyTactic)
        {
            entityConfig = EntityConfig.Get(unitType);

            // War academy tactics skip the entity config, so entityConfig stays null for them, and
            // the else branch below relies on that.
            if (entityConfig.tagConfig.HasTag(TagEnum.coalition_troop))
            {
                unitType = Util.GetCoalitionForTroop(unitType);
                entityConfig = EntityConfig.Get(unitType);
            }
        }

        var upgradeBuilding = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);

        if (upgradeBuilding == null)
            return;

        bool displayOnly = upgradeBuilding.IsItemBeingResearched(unitType);

        if (isWarAcademyTactic)
        {
            if (SpellMgr.instance.IsMaxLevel(unitType))
            {
                GlobalMessage.Add(string.Format(messages.GetWithLoc("trainspell_max_level"), SpellMgr.instance.GetDisplayName(unitType)));
                return;
            }

            WinMgr.GetInstance().ShowSpellUpgradeWin(unitType, upgradeBuilding, displayOnly);
        }
        else
        {
            if (entityConfig.tagConfig.HasTag(TagEnum.coalition))
            {
                if (IsCoalitionMaxLevel(unitType))
                {
                    GlobalMessage.Add(string.Format(messages.GetWithLoc("trainspell_max_level"), entityConfig.GetDisplayName(null)));
                    return;
                }

                // This is necessary to populate coalition alternatives
                EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
                embassy.GetAndUpdateCoalitionInputs( delegate() { 
                    WinMgr.GetInstance().ShowCoalitionUpgradeWin(unitType, upgradeBuilding, displayOnly); });
            }
            else if (IsResearchableTroopType(entityConfig.tagConfig))
            {
                if (pm.IsTroopUnlocked(unitType) && TroopConfig.UnitAtMaxLevel(unitType))
                {
                    GlobalMessage.Add(messages.GetWithLoc("research_no_more_upgrades"));
                    return;
                }

                if (pm.sm.GetAssignedGenerals().Contains(unitType))
                {
                    GlobalMessage.Add(messages.GetWithLoc("research_general_on_expeditions"));
                    return;
                }

                // Special handling because unit is locked
                if (unitType == TagEnum.general_hannibal && !pm.IsTroopUnlocked(TagEnum.general_hannibal))
                {
                    GlobalMessage.Add(messages.GetWithLoc("unlock_hannibal"));
                    return;
                }

                WinMgr.GetInstance().ShowTroopUpgradeWin(unitType, upgradeBuilding, displayOnly);
            }
        }
    }

    public static bool IsCoalitionMaxLevel(TagEnum coalitionType)
    {
        PlayerModel pm = Main.GetInstance().pm;

        int coalitionLevel = pm.GetCoalitionLevel(coalitionType);
        EntityConfig entityConfig = EntityConfig.Get(coalitionType);
        CoalitionHelperConfig config = entityConfig.coalitionHelperConfig;
        int maxLevel = config.GetMaxLevel();

        // Treats a level above the configured max as maxed too.
        return (coalitionLevel >= maxLevel);
    }

    /// <summary>
    /// Get the level of the building which is associated with this spell through its tag string - spell factory - any other building
    /// </summary>
    /// <param name="unitType"></param>
    /// <returns></returns>
    private static int GetLevelForUnitUpgradeBuilding(TagEnum unitType)
    {
        EntityController building = null;
        TagConfig tags = null;
        // This spell test must match the one in IsResearchAvailableForUnit, since a non-spell
        // there relies on the same tags being readable here.
        bool isSpell = Util.IsSpell(unitType);

        // Let's get the tags from EntityConfig for the tags
        if (!isSpell)
        {
            tags = EntityConfig.Get(unitType).tagConfig;
        }

        if (isSpell)
        {
            building = Main.GetInstance().tagQuery.GetOne(TagEnum.spell_factory);
        }
        else if (tags.HasTag(TagEnum.general))
        {
            building = Main.GetInstance().tagQuery.GetOne(TagEnum.castle);
        }
        else if (tags.HasTag(TagEnum.coalition) || tags.HasTag(TagEnum.coalition_troop))
        {
            building = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        }
        else if (tags.HasTag(TagEnum.oil_barracks_troop))
        {
            building = GetHighestLevelNonEventBuilding(TagEnum.oil_barracks);
        }
        else if (tags.HasTag(TagEnum.air_barracks_troop))
        {
            building = GetHighestLevelNonEventBuilding(TagEnum.air_barracks);
        }
        else if (IsResearchableTroopType(tags))
        {
            building = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
        }

        // A missing building counts as level 0, which only satisfies a requirement of 0.
        if (building == null)
        {
            return 0;
        }

        return building.GetLevel();
    }

    public static EntityController GetHighestLevelNonEventBuilding(TagEnum buildingType)
    {
        EntityController building = null;
        // Starting from int.MinValue means any non-event building wins the first comparison. If
        // all buildings are event buildings, or none exist, the result is null.
        int maxBuildingLevel = int.MinValue;

        foreach (EntityController curBuilding in Main.GetInstance().tagQuery.Get(buildingType))
        {
        if (curBuilding.IsEventBuilding())
        {
            continue;
        }

            int buildingLevel = curBuilding.GetLevel();
            // Uses a strict greater-than, so on a tie in level the first building found is kept.
            if (buildingLevel > maxBuildingLevel)
            {
                building = curBuilding;
                maxBuildingLevel = buildingLevel;
            }
        }

        return building;
    }

    private static bool IsResearchableTroopType(TagConfig tags)
    {
        // Event troops and mercenaries carry the troop tag but are excluded from research.
        if (!tags.HasTag(TagEnum.troop) || tags.HasTag(TagEnum.event_troop) || tags.HasTag(TagEnum.mercenary))
        {
            return false;
        }

        return true;
    }
}
