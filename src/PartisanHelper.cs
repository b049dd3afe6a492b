/*
 * Spawns defender troops from a building entity once it is killed. OnKilled fills a pending list
 * of TroopModel entries, either from the building's config (fixed partisans or a number of random
 * draws) or from the entity's unspawned defenders. FixedUpdate then spawns one troop per tick from
 * the head entry while the entity is constructed, placing each at the next of eight offsets around
 * the building. Type, level, nation and count are resolved from config, owner stats and home or
 * battle state. A spawned general appends its own retinue entries to the same list, and
 * FillInfoBarDataList builds info bar rows describing the defenders and their last-stand health.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PartisanHelper { // currently used for defense and barbarian troops that need to be spawned when a building is killed

	EntityController ec;
	/// <summary>
	/// Pending spawns in order; the head entry's numTroops counts down by one on each FixedUpdate.
	/// </summary>
	List<TroopModel> m_defendersToSpawn;

    /// <summary>
    /// Eight offsets as fractions of the building's half-extents: four along the axes, then four
    /// diagonals, used in order and wrapping.
    /// </summary>
    List<Vector2> m_predefinedOffsets;
    int m_predefinedOffsetIndex;

	public PartisanHelper(EntityController ec) {
		this.ec = ec;
		m_defendersToSpawn = new List<TroopModel>();

        m_predefinedOffsetIndex = 0;

        m_predefinedOffsets = new List<Vector2>();
        const float desiredNormalizedDistance = 0.5f;
        m_predefinedOffsets.Add(new Vector2(+desiredNormalizedDistance, +0));
        m_predefinedOffsets.Add(new Vector2(-desiredNormalizedDistance, +0));
        m_predefinedOffsets.Add(new Vector2(+0, +desiredNormalizedDistance));
        m_predefinedOffsets.Add(new Vector2(+0, -desiredNormalizedDistance));
        m_predefinedOffsets.Add(new Vector2(+desiredNormalizedDistance, +desiredNormalizedDistance));
        m_predefinedOffsets.Add(new Vector2(+desiredNormalizedDistance, -desiredNormalizedDistance));
        m_predefinedOffsets.Add(new Vector2(-desiredNormalizedDistance, -desiredNormalizedDistance));
        m_predefinedOffsets.Add(new Vector2(-desiredNormalizedDistance, +desiredNormalizedDistance));
    }

    public PartisanHelperConfig Config() {
        return ec.c.partisanHelperConfig;
    }

	/// <summary>
	/// Clears pending spawns and restarts the offset cycle, so the next defender uses the first
	/// offset (+x).
	/// </summary>
	public void Reset() {
		m_defendersToSpawn.Clear ();

        m_predefinedOffsetIndex = 0;
	}

	/// <summary>
	/// Spawns at most one troop per call. An entry with numTroops 3 spawns on three ticks (3→2,
	/// 2→1, 1→0) and is then removed; an entry with 0 or fewer troops is removed without spawning
	/// anything.
	/// </summary>
	public void FixedUpdate() {
		if (ec.IsConstructed() && m_defendersToSpawn.Count > 0) {
			if (m_defendersToSpawn[0].numTroops > 0) {
				SpawnDefender(m_defendersToSpawn[0].troopType, m_defendersToSpawn[0].level, m_defendersToSpawn[0].nation);
			}
			if (--m_defendersToSpawn[0].numTroops < 1) {
				m_defendersToSpawn.RemoveAt (0);
			}
		}
	}

	/// <summary>
	/// Nothing is queued when the required tech is missing.
	/// </summary>
	public void OnKilled() {
        if (!CheckRequiredLibraryTech()) {
            return;
        }

        if (!Config().useUnspawnedDefenders) {
            // Each random draw has its amount set to 1 on the PartisanConfig that
            // GetRandomDefender returned, so every draw contributes one defender, or one coalition
            // batch.
            if (Config().numRandomDefenders > 0) {
                for(int n = 0; n < Config().numRandomDefenders; n++) {
                    PartisanConfig partisan = Config().GetRandomDefender();
                    partisan.amount = 1;
                    AddDefenderToSpawn(partisan);
                }
            }
            else {
                foreach (PartisanConfig partisan in Config().partisans) {
                    AddDefenderToSpawn(partisan);
                }
            }
        }
        else {
            m_defendersToSpawn.AddRange(ec.GetUnspawnedDefenders());
        }
    }

    /// <summary>
    /// An entry whose type resolves to NULL, such as a coalition draw with no embassy, is dropped.
    /// Nation falls back to the owner's nation.
    /// </summary>
    private void AddDefenderToSpawn(PartisanConfig partisan) { 
        TagEnum troopType = GetDefenderType(partisan);
        if (troopType == TagEnum.NULL) {
            return;
        }

        int level = GetDefenderLevel(partisan);

        TagEnum nation = (partisan.nation != TagEnum.NULL ? partisan.nation : ec.pm.GetNation());
        int numDefenders = 0;

        // If the tech check fails the count stays 0, and FixedUpdate later removes the entry
        // without spawning.
        if (CheckRequiredLibraryTech()) {
            numDefenders = GetNumDefenders(partisan, troopType, level);
        }

        TroopModel model = new TroopModel(troopType, level, nation, numDefenders);

        m_defendersToSpawn.Add(model);
    }

    /// <summary>
    /// Level resolution order: an explicit level above 0, then the owner's coalition level, then
    /// the highest level for specific defender types (from home data at a peaceful home, otherwise
    /// from the battle manager), and finally the owner's troop level.
    /// </summary>
    private int GetDefenderLevel(PartisanConfig partisan) {
        if (partisan.level > 0) {
            return partisan.level;
        }

        TagEnum troopType = GetDefenderType(partisan);

        if (partisan.type == TagEnum.COALITION) {
            return ec.pm.cm.GetCoalitionLevel(troopType);
        }

        switch (troopType) {
            case TagEnum.defender_soldier:
                if (Main.GetInstance().IsAtPeacefulHome()) {
                    return Util.GetHighestGarrisonDefenderLevel();
                }
                else {
                    return Main.GetInstance().battleMgr.GetHighestGarrisonDefenderLevel();
                }
            case TagEnum.defender_cavalry:
                if (Main.GetInstance().IsAtPeacefulHome()) {
                    return Util.GetHighestForestDefenderLevel();
                }
                else {
                    return Main.GetInstance().battleMgr.GetForestDefendersLevel();
                }
            case TagEnum.defender_heavytank:
                if (Main.GetInstance().IsAtPeacefulHome()) {
                    return Util.GetHighestHeavyTankDefenderLevel();
                }
                else {
                    return Main.GetInstance().battleMgr.GetHighestHeavyTankDefenderLevel();
                }
            case TagEnum.defender_merc_industrial_heavytank:
                if (Main.GetInstance().IsAtPeacefulHome()) {
                    return Util.GetHighestMercIndustrialHeavyTankDefenderLevel();
                }
                else {
                    return Main.GetInstance().battleMgr.GetHighestMercIndustrialHeavyTankDefenderLevel();
                }
            case TagEnum.defender_unique_soldier:
            case TagEnum.defender_unique_archer:
            case TagEnum.defender_unique_cavalry:
                if (Main.GetInstance().IsAtPeacefulHome()) {
                    return Util.GetHighestUniqueUnitDefenderLevel();
                }
                else {
                    return Main.GetInstance().battleMgr.GetUniqueUnitDefenderLevel();
                }
        }
        return ec.pm.GetTroopLevel(troopType);
    }

    /// <summary>
    /// Coalition types are first mapped to a concrete troop type for the given level. Position,
    /// level and nation are set before the defender joins the simulation, and starting damage only
    /// after.
    /// </summary>
    private void SpawnDefender(TagEnum troopType, int level, TagEnum nation) {
		if(Util.IsCoalition(troopType)) {
			CoalitionHelperConfig config = EntityConfig.Get(troopType).coalitionHelperConfig;
			troopType = config.GetCoalitionTroopType(level);
		}

		EntityController defender = GameObjectFactory.CreateEntityByConfig(troopType, this.ec.pm);

		Bounds b = ec.isobody.GetBounds();
		// Shrinks the bounds by 0.25 in total size, which is 0.125 off each extent. Extents of 2
		// become 1.875, so a 0.5 offset places the defender 0.9375 from the center.
		b.Expand(-0.25f);
		Vector2 normalizedOffset = Vector2.zero;
        if (m_predefinedOffsetIndex < m_predefinedOffsets.Count) {
            normalizedOffset = m_predefinedOffsets[m_predefinedOffsetIndex];
        }
        // Wraps to 0 after the eighth spawn, so the ninth defender reuses the +x offset.
        ++m_predefinedOffsetIndex;

        if (m_predefinedOffsetIndex >= m_predefinedOffsets.Count) {
            m_predefinedOffsetIndex = 0;
        }
        
        Vector3 pos = new Vector3 (b.extents.x * normalizedOffset.x, b.extents.y * normalizedOffset.y, 0) + ec.isobody.position;
		defender.ForcePosition (pos);
		defender.SetLevel (level);
        defender.OverrideNation(nation);

		// Defenders that lack the defender tag are switched to defense explicitly.
		if (!defender.HasTag (TagEnum.defender)) {
			defender.SwitchToDefense ();
		}
		defender.SetAttackMode (true);
        defender.SetCreatingFactory(ec);

		Main.GetInstance().AddToSimulation (defender);
        defender.SetStartingDamagePercent(GetLastStandDamagePercent());

        // A general's retinue is appended to the end of the pending list, so it spawns after any
        // entries already waiting.
        if (defender.IsGeneral()) {
            PopulateGeneralDefenders(defender.entityId);
            // for replay purposes, since it doesn't use the Defend log data,
            // and those logs only show defender numbers from the start
            Main.GetInstance().battleMgr.RecordGeneralDefenseActivation(defender);
        }

        Main.GetInstance().battleMgr.RecordDefenderCreation();

        // The logged text joins entityId and battleId with no separator, followed by the x and y
        // position.
        if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData()) {
            Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", defender.entityId.ToString() + defender.battleId.ToString() + " " + defender.isobody.position.x.ToString() + " " + defender.isobody.position.y.ToString());
        }
	}

	/// <summary>
	/// Lists each partisan that has a positive count, or every partisan when random defenders are
	/// configured.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList) {
		string troopListString = string.Empty;
        foreach (PartisanConfig partisan in Config().partisans) {
            int numDefenders = 0;

            if (CheckRequiredLibraryTech()) {
                // No troop type is passed here, so a coalition entry shows its plain amount
                // without the per-level multiplier.
                numDefenders = GetNumDefenders(partisan);
            }

            if (numDefenders <= 0 && Config().numRandomDefenders <= 0) {
				continue;
			}

			if (!string.IsNullOrEmpty (troopListString)) {
				troopListString += "\n";
			}
			if (partisan.type == TagEnum.COALITION) {
				troopListString += Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_max_defensive_troops");
			} else {
				TagEnum troopType = GetDefenderType(partisan);
				int level = GetDefenderLevel(partisan);
				TagEnum nation = (partisan.nation != TagEnum.NULL ? partisan.nation : this.ec.pm.GetNation());
				troopListString += TroopConfig.GetDisplayName(troopType, nation, level);
			}
			// The count suffix is shown only for fixed counts. For example, amount 5 with
			// numRandomDefenders 0 gives "name x 5".
			if (numDefenders > 0 && Config().numRandomDefenders == 0) {
				troopListString += " x " + NumericFormatter.ToDelimitedString(numDefenders);
			}
		}
		if (!string.IsNullOrEmpty (troopListString)) {
			InfoBarData troopInfoBarData = new InfoBarData ();
            string subtitle = "action_sub_resistance_defenders"; // default, "The Resistance Will Deploy"
            
            // The UN wonder key takes priority over the food mine key, and both replace the
            // default.
            if (ec.HasTag(TagEnum.wonder_united_nations)) {
                subtitle = "peacekeeping_force";
            }
            else if (ec.HasTag(TagEnum.food_mine)) {
                subtitle = "action_sub_partisan_defenders"; // "Partisans Will Deploy"
            }
            troopInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(subtitle);
			troopInfoBarData.title = troopListString;
			troopInfoBarData.spriteId = "icon_action_defender_type";
			infoBarDataList.Add (troopInfoBarData);
		}

        // With startingDamagePercent 30 the row shows 70 percent. The formatted percent goes into
        // title and the heading into subtitle.
        if (Config().useUnspawnedDefenders) {
            if (GetLastStandDamagePercent() >= 0) {
                InfoBarData lastStandInfoBarData = new InfoBarData();

                float lastStandPercent = (100.0f - GetLastStandDamagePercent());
                string subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_percent"), lastStandPercent);

                string title = string.Empty; // "Defender's Last Stand"
                string defenders = string.Empty;

                if (Config().useGeneralDefenderTitle) {
                    defenders = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_event_deploy_general");
                }
                else {
                    defenders = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_defender");
                }

                title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_last_stand_title"), defenders);


                lastStandInfoBarData.subtitle = title;
                lastStandInfoBarData.title = subtitle;
                lastStandInfoBarData.spriteId = "statHealth";
                infoBarDataList.Add(lastStandInfoBarData);

            }
        }
    }

    /// <summary>
    /// Unique-unit entries become the owner nation's unique defender, COALITION entries a random
    /// top-level defensive coalition, and other types pass through unchanged.
    /// </summary>
    private TagEnum GetDefenderType(PartisanConfig partisan) {
        if (partisan.type == TagEnum.defender_unique_unit) {
            TagEnum uniqueDefenderType = NationConfig.GetUniqueDefender(ec.pm.GetNation());
            return uniqueDefenderType;
        }
        else if (partisan.type == TagEnum.COALITION) {
            return GetRandomHighestLevelDefensiveCoalition();
        }
        return partisan.type;
    }

    /// <summary>
    /// Returns NULL when there is no embassy, when its level is 0, or when no defensive coalition's
    /// embassy requirement is met. Otherwise it collects the qualifying coalitions tied at the
    /// highest level: with levels 3, 5 and 5 it picks between the two at level 5. Because
    /// highestLevel starts at -1, the first qualifying coalition always sets it.
    /// </summary>
    private TagEnum GetRandomHighestLevelDefensiveCoalition() { // this uses coalition troop type as the key
        ArmoryHelperConfig armoryConfig = EntityConfig.Get(TagEnum.armory).armoryHelperConfig;
        var embassyController = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if (embassyController == null) {
            return TagEnum.NULL;
        }
        int embassyLevel = embassyController.GetLevel();
        if (embassyLevel == 0) {
            return TagEnum.NULL;
        }
        int highestLevel = -1;

        List<TagEnum> highestLevelCoalitions = new List<TagEnum>();
        foreach (TagEnum coalitionType in armoryConfig.coalitionTypes) {
            int coalitionLevel = ec.pm.cm.GetCoalitionLevel(coalitionType);
            if (Util.IsDefensiveCoalition(coalitionType) && Util.GetEmbassyRequirement(coalitionType, ec.pm) <= embassyLevel) {
                if (coalitionLevel > highestLevel) {
                    highestLevelCoalitions.Clear();
                    highestLevelCoalitions.Add(coalitionType);
                    highestLevel = coalitionLevel;
                } else if (coalitionLevel == highestLevel) {
                    highestLevelCoalitions.Add(coalitionType);
                }
            }
        }
        if (highestLevelCoalitions.Count == 0) {
            return TagEnum.NULL;
        }
        return highestLevelCoalitions[Util.RandomRangeForBattle(0, highestLevelCoalitions.Count)];
    }


    /// <summary>
    /// A positive amount wins, and coalitions with a resolved type multiply it by the per-level
    /// troop amount (amount 2 with 10 per level gives 20). Otherwise uniqueDefenderAmounts, keyed
    /// by the resolved type, is evaluated with the shared coefficients. Without either, a food mine
    /// uses the owner's total PARTISAN_DEFENDERS stat, and anything else gets 0.
    /// </summary>
    private int GetNumDefenders(PartisanConfig partisan, TagEnum troopType = TagEnum.NULL, int level = 1) {
        if (partisan.amount > 0 || partisan.uniqueDefenderAmounts.Count > 0) {
            if (partisan.amount > 0) {
                if (partisan.type == TagEnum.COALITION && troopType != TagEnum.NULL) {
                    CoalitionHelperConfig coalitionHelperConfig = EntityConfig.Get(troopType).coalitionHelperConfig;
                    return partisan.amount * coalitionHelperConfig.GetCoalitionTroopAmount(level);
                }
                else {
                    return partisan.amount;
                }
            }
            return partisan.uniqueDefenderAmounts[GetDefenderType(partisan)].Get(ref PartisanConfig.partisanCoefficients);
        }
        else if (ec.HasTag(TagEnum.food_mine)) { // otherwise nearby partisan village spawns use total around
            return ec.pm.GetTotalStat(TagEnum.PARTISAN_DEFENDERS);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// A NULL defenderSource means no tech is required. Otherwise the owner's total stat for that
    /// source must be above 0.
    /// </summary>
    private bool CheckRequiredLibraryTech() {
        if (Config().defenderSource != TagEnum.NULL) {
            // for defenders that require a specific tech for spawn
            int techLevel = ec.pm.GetTotalStat(Config().defenderSource);
            return techLevel > 0;
        }
        return true;
    }

    /// <summary>
    /// Runs only with the general defender bonus stat. The retinue upgrade swaps in the upgraded
    /// type, amount and level for each entry that defines an upgraded type.
    /// </summary>
    private void PopulateGeneralDefenders(TagEnum general) {
        if (ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_DEFENDER_BONUS) > 0) {
            bool hasRetinueUpgrade = ec.pm.GetTotalStat(TagEnum.TECH_MACHINEGUN_RETINUE) > 0;

            TagEnum defenderType = TagEnum.NULL;
            int troopAmount = 0;
            int troopLevel = 1;

            int generalLevel = ec.pm.GetTroopLevel(general);

            foreach (GeneralDefenderData defenderData in TroopConfig.GetGeneralDefenders(general, ec.GetNation(), generalLevel)) {
                if (hasRetinueUpgrade && defenderData.upgradedType != TagEnum.NULL) {
                    troopAmount = defenderData.upgradedAmount;
                    defenderType = defenderData.upgradedType;
                    troopLevel = defenderData.upgradedLevel;
                }
                else {
                    troopAmount = defenderData.amount;
                    defenderType = defenderData.type;
                    troopLevel = defenderData.level;
                }
                m_defendersToSpawn.Add(new TroopModel(defenderType, troopLevel, ec.GetNation(), troopAmount));
            }
        }
    }

    /// <summary>
    /// Used as each spawned defender's starting damage, and shown in the info bar as 100 minus this
    /// value.
    /// </summary>
    private float GetLastStandDamagePercent() {
        return Config().startingDamagePercent;
    }
}
