/*
 * Provides static helpers used across the game in a partial Util class. It classifies tags and
 * entities from their configs and tag names, works out troop, spell and general costs and training
 * times from configs and Main.GetInstance().pm stats, sets NGUI button sprites, and decides
 * whether a finished battle left anything to retrain. It also covers fuzzed integer storage, JSON,
 * base64, gzip, SHA1, text escaping and filtering, BXmlNode config parsing, random numbers and
 * coroutine scheduling. Most members read Main.GetInstance() and Main.gameConfig, so those must be
 * loaded before the members are called. The shared state is two static System.Random instances:
 * battle code draws from its own generator so that reseeding it with SeedBattleRandom gives the
 * same sequence again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static partial class Util
{
  /// <summary>
  /// Picks which sprite set the three-argument EnableButton applies when the button is enabled; a
  /// disabled button is gray whatever colour is given.
  /// </summary>
  public enum ButtonColor
  {
    Green,
    Blue,
    Red,
    Aqua
  }

  public static bool IsSupplyWagon(EntityController ec)
  {
    // Checks the tags of a live entity; the TagEnum overload below reads the type's config
    // instead.
    return ec.HasTag(TagEnum.supplywagon) ||
      ec.HasTag(TagEnum.uses_extended_supply_ai);
  }

  public static bool IsSupplyWagon(TagEnum entityID)
  {
    // EntityConfig.Get's result is used without a null check, so entityID must have a config.
    EntityConfig ec = EntityConfig.Get(entityID);

    return entityID == TagEnum.supplywagon ||
      ec.tagConfig.tags.Contains(463);
  }

  /// <summary>
  /// Reads the level from a tech ID of exactly four underscore-separated parts, taking the last
  /// one. For example, a four-part ID ending in "_4" gives 4, while an ID with three or five parts
  /// gives the default 1. A null ID or a non-numeric last part throws inside the try, is logged,
  /// and also gives 1.
  /// </summary>
  public static int GetLevelFromTechID(string techID)
  {
    try
    {
      string[] split = techID.Split('_');
      if (split.Length == 4)
        return int.Parse(split[3]);
    }
    catch (Exception e)
    {
      DBG.Log(
        "[Failed to parse level from tech ID] - " + e.Message,
        DBG.LogSeverity.ERROR);
    }

    return 1;
  }

  /// <summary>
  /// Only ages 3 and 5 to 13 have an emissary; 4, anything below 3 and anything above 13 give
  /// TagEnum.none. GetAgeForEmissary below is the exact inverse, so the two switches must be
  /// changed together.
  /// </summary>
  public static TagEnum GetEmissaryForAge(int ageLevel)
  {
    switch (ageLevel)
    {
      case 3: return TagEnum.emissary_bronze;
      case 5: return TagEnum.emissary_classical;
      case 6: return TagEnum.emissary_medieval;
      case 7: return TagEnum.emissary_gunpowder;
      case 8: return TagEnum.emissary_enlightenment;
      case 9: return TagEnum.emissary_industrial;
      case 10: return TagEnum.emissary_global;
      case 11: return TagEnum.emissary_atomic;
      case 12: return TagEnum.emissary_coldwar;
      case 13: return TagEnum.emissary_space;
      default: return TagEnum.none;
    }
  }

  /// <summary>
  /// Unknown tags return -1, so a caller can tell a bad tag from a real age.
  /// </summary>
  public static int GetAgeForEmissary(TagEnum emissary)
  {
    switch (emissary)
    {
      case TagEnum.emissary_bronze: return 3;
      case TagEnum.emissary_classical: return 5;
      case TagEnum.emissary_medieval: return 6;
      case TagEnum.emissary_gunpowder: return 7;
      case TagEnum.emissary_enlightenment: return 8;
      case TagEnum.emissary_industrial: return 9;
      case TagEnum.emissary_global: return 10;
      case TagEnum.emissary_atomic: return 11;
      case TagEnum.emissary_coldwar: return 12;
      case TagEnum.emissary_space: return 13;
      default: return -1;
    }
  }

  /// <summary>
  /// Gold and food get their own icons, and the three collectible-like tags share the chest icon.
  /// Every other item falls back to the dps icon.
  /// </summary>
  public static string GetInfoWinHarvestIcon(TagEnum item)
  {
    if (item == TagEnum.GOLD)
      return "icon_action_gold";
    if (item == TagEnum.FOOD)
      return "icon_action_food";
    if (item == TagEnum.COLLECTIBLES ||
      item == TagEnum.COLLECTIBLE ||
      item == TagEnum.COALITION)
      return "icon_action_chest";
    return "icon_action_dps";
  }

  /// <summary>
  /// Checks run in a set order and the first failing one shows a message and stops. First, a gate
  /// below level 1 blocks the request; only the first gate the query returns is checked, and having
  /// no gate skips this check. Next, a clan id of -1 means the player has no alliance. Otherwise a
  /// free request is sent if allowed, a crown-paid rush if that is allowed instead, and the "full"
  /// message if neither is.
  /// </summary>
  public static void RequestAllianceTroops()
  {
    IList<EntityController> allianceGates =
      Main.GetInstance().tagQuery.Get(TagEnum.alliance_gate);

    if (allianceGates.Count > 0 && allianceGates[0].GetLevel() < 1)
    {
      GlobalMessage.Add(
        Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "alliance_donate_repair_gate_error"));
      return;
    }

    if (Main.GetInstance().pm.GetClanId2() == -1)
    {
      GlobalMessage.Add(
        Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "alliance_join_error"));
    }
    else
    {
      if (Main.GetInstance().pm.CanTroopRequest())
        WinMgr.GetInstance().SendTroopRequest();
      else if (Main.GetInstance().pm.CanTroopRequestWithCrowns())
        WinMgr.GetInstance().RushTroopRequest();
      else
      {
        GlobalMessage.Add(
          Main.GetInstance().miscMessagesMgr.GetWithLoc(
            "chat_request_troops_full"));
      }
    }
  }

  /// <summary>
  /// Collects the receivers that aoeManager finds in range of source and keeps those inside an arc
  /// of arcAngle degrees. The arc is centred on center's direction, so half of arcAngle is allowed
  /// on each side.
  /// </summary>
  public static List<EntityController> GetUnitsInCone(
    EntityController source,
    EntityController center,
    int arcAngle)
  {
    // Integer division halves the arc and drops any odd degree. For example, 90 gives 45 on each
    // side, and 45 gives 22.
    int sideAngle = arcAngle / 2;

    List<EntityController> enemyList = new List<EntityController>();
    foreach (EntityController enemy in
      Main.GetInstance().aoeManager.GetReceiversInRange(source, true)._foreach())
    {
      // An arcAngle of exactly 360 skips the angle test and keeps every receiver. Otherwise the
      // angle AngleBetweenPoints returns for the center, source and enemy positions is scaled by
      // 180/π and must be under sideAngle. For example, with arcAngle 90 an enemy at 30 degrees is
      // kept and one at 50 degrees is not.
      bool shouldAdd = arcAngle == 360 ?
        true :
        57.29578f * AngleBetweenPoints(
          center.isobody.position,
          source.isobody.position,
          enemy.isobody.position) < sideAngle;

      if (shouldAdd)
        enemyList.Add(enemy);
    }

    return enemyList;
  }

  /// <summary>
  /// Resource keys and rubies map to fixed localized help keys. A collectible gets its name and
  /// description joined by a space, and the three museum tokens with help keys get those. Any key
  /// that matches no branch returns an empty string.
  /// </summary>
  public static string GetHelpInfo(TagEnum key)
  {
    if (IsResource(key) || key == TagEnum.RUBIES)
    {
      if (key == TagEnum.FOOD)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_food_help");
      else if (key == TagEnum.GOLD)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_gold_help");
      else if (key == TagEnum.OIL)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_oil_help");
      else if (key == TagEnum.RUBIES)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_rubies_help");

      return Main.GetInstance().miscMessagesMgr.GetWithLoc(
        "hud_crowns_help");
    }
    else if (IsCollectible(key))
    {
      CollectibleConfig collectibleConfig = CollectibleConfig.Get(key);
      // Assumes CollectibleConfig.Get returns a config for any key that IsCollectible accepted.
      return collectibleConfig.GetDisplayName() + " " +
             collectibleConfig.GetDescription();
    }
    else if (IsMuseumCurrency(key))
    {
      if (key == TagEnum.ARTIFACT_SUPPLIES)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_artifact_supplies_help");

      if (key == TagEnum.ARTIFACT_LEVELUP1)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_artifact_levelup1_help");

      if (key == TagEnum.ARTIFACT_UNLOCK1)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_artifact_unlock1_help");

      if (key == TagEnum.ARTIFACT_UNLOCK2)
        return Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "hud_artifact_unlock2_help");
    }

    return string.Empty;
  }

  /// <summary>
  /// Scans every mastery skill for a capstone whose target is the tech and returns that skill's
  /// master's name, or an empty string when none matches. Dictionary order is not defined, so if
  /// several skills match, which one wins is not fixed.
  /// </summary>
  public static string GetUniversityLeaderForCapstoneTech(
    TagEnum leaderTech)
  {
    Dictionary<int, MasterySkillConfig> skills =
      Main.gameConfig.masterySkills;

    foreach (KeyValuePair<int, MasterySkillConfig> e in skills._foreach())
    {
      MasterySkillConfig skill = e.Value;
      if (skill.isCapstone && skill.target == leaderTech)
        return Main.gameConfig.masters[skill.masterId].GetDisplayedName();
    }

    return string.Empty;
  }

  // Moves child under parent in the hierarchy; also callable as child.Parent(parent).
  public static void Parent(this GameObject child, GameObject parent)
  {
    child.transform.parent = parent.transform;
  }

  /// <summary>
  /// With no colour given, an enabled button is always green.
  /// </summary>
  public static void EnableButton(UIButton button, bool enabled)
  {
    if (enabled)
      GreenOutButton(button);
    else
      GrayOutButton(button);
  }

  /// <summary>
  /// The colour only matters when enabled is true; a disabled button always turns gray. A colour
  /// outside the four cases leaves the sprites unchanged.
  /// </summary>
  public static void EnableButton(
    UIButton button,
    bool enabled,
    Util.ButtonColor color)
  {
    if (enabled)
    {
      switch (color)
      {
        case Util.ButtonColor.Blue:
          BlueOutButton(button);
          break;

        case Util.ButtonColor.Green:
          GreenOutButton(button);
          break;

        case Util.ButtonColor.Red:
          RedOutButton(button);
          break;

        case Util.ButtonColor.Aqua:
          AquaOutButton(button);
          break;
      }
    }
    else
      GrayOutButton(button);
  }

  /// <summary>
  /// Sets all three sprite names only; the button's enabled state and its collider are left to the
  /// caller.
  /// </summary>
  public static void GrayOutButton(UIButton button)
  {
    button.normalSprite = "ButtonDEAD";
    button.hoverSprite = "ButtonDEAD";
    button.pressedSprite = "ButtonDEAD";
  }

  public static void GreenOutButton(UIButton button)
  {
    // The hover sprite matches the normal one, and only pressing shows the DOWN variant; the red,
    // aqua and blue setters follow the same pattern.
    button.normalSprite = "ButtonGreen";
    button.hoverSprite = "ButtonGreen";
    button.pressedSprite = "ButtonGreenDOWN";
  }

  public static void RedOutButton(UIButton button)
  {
    button.normalSprite = "ButtonRed";
    button.hoverSprite = "ButtonRed";
    button.pressedSprite = "ButtonRedDOWN";
  }

  public static void EnableAquaButton(UIButton button, bool enabled)
  {
    if (enabled)
      AquaOutButton(button);
    else
      GrayOutButton(button);
  }

  public static void AquaOutButton(UIButton button)
  {
    button.normalSprite = "ButtonAqua";
    button.hoverSprite = "ButtonAqua";
    button.pressedSprite = "ButtonAquaDOWN";
  }

  /// <summary>
  /// An "other" button also restyles the UISprite on its tweenTarget, so it needs a tweenTarget
  /// that carries a UISprite.
  /// </summary>
  public static void EnableOtherButton(UIButton button, bool enabled)
  {
    if (enabled)
      BlueOutOtherButton(button);
    else
      GrayOutOtherButton(button);
  }

  public static void GrayOutOtherButton(UIButton button)
  {
    // Sets the tween target's image by xml id as well as the state sprite names, because this kind
    // of button is drawn from that sprite.
    UISprite target = button.tweenTarget.GetComponent<UISprite>();
    target.SetUISpriteNameUsingXmlId("button_dead", false);
    button.normalSprite = "ButtonDEAD";
    button.hoverSprite = "ButtonDEAD";
    button.pressedSprite = "ButtonDEAD";
  }

  public static void BlueOutButton(UIButton button)
  {
    button.normalSprite = "ButtonDkBlue";
    button.hoverSprite = "ButtonDkBlue";
    button.pressedSprite = "ButtonDkBlueDOWN";
  }

  public static void BlueOutOtherButton(UIButton button)
  {
    UISprite target = button.tweenTarget.GetComponent<UISprite>();
    target.SetUISpriteNameUsingXmlId("button_other", false);
    button.normalSprite = "ButtonDkBlue";
    button.hoverSprite = "ButtonDkBlue";
    button.pressedSprite = "ButtonDkBlueDOWN";
    // Only the blue variant also sets disabledSprite; GrayOutOtherButton leaves disabledSprite as
    // it was.
    button.disabledSprite = "ButtonDkBlue";
  }

  /// <summary>
  /// Counts the temple recipes whose first output is an attack blessing and which CanPurchase
  /// allows right now. With no temple the count is 0.
  /// </summary>
  public static int GetTotalAttackBlessingsAvailable()
  {
    int count = 0;
    EntityController temple =
      Main.GetInstance().tagQuery.GetOne(TagEnum.temple);

    if (temple != null)
    {
      foreach (RecipeConfig recipe in temple.GetRecipes())
      {
        if (Util.IsAttackBlessing(recipe.outputs[0].tag) &&
          Util.CanPurchase(temple, recipe))
          count += 1;
      }
    }

    return count;
  }

  public static int GetTotalAttackBlessings()
  {
    // Adds the blessings that can still be bought to the attack_blessing entities already present.
    return Util.GetTotalAttackBlessingsAvailable() +
      Main.GetInstance().tagQuery.Get(TagEnum.attack_blessing).Count;
  }

  /// <summary>
  /// A recipe can be bought when every gate passes: building level, the boost count check, the two
  /// coalition checks, and the prerequisite. A recipe whose output boost the player already has can
  /// be bought even when those gates fail. For a non-boost output, useBoost stays NULL, so the
  /// HasBoost bypass is asked about NULL.
  /// </summary>
  public static bool CanPurchase(EntityController ec, RecipeConfig recipe)
  {
    TagEnum useBoost = TagEnum.NULL;
    if (recipe.outputs[0].type == TagEnum.BOOST)
      useBoost = recipe.outputs[0].tag;

    int level = Util.GetMaxLevelBuilding(ec.entityId);

    // A prereq of 0 means no prerequisite. Otherwise the player's total max stat for that tag must
    // be above zero.
    bool canPurchase = (level >= recipe.minLevel &&
      ec.BoostCountCheck(recipe.name) &&
      ec.CoalitionCapCheck(recipe.name) &&
      ec.CoalitionCountCheck(recipe.name) &&
      (recipe.prereq == 0 ||
      Main.GetInstance().pm.GetTotalMaxStat(recipe.prereq) > 0)) ||
      ec.pm.HasBoost(useBoost);

    return canPurchase;
  }

  /// <summary>
  /// Sorts the list passed in, in place, and returns that same list, so the caller's list is
  /// reordered too.
  /// </summary>
  public static List<LootItem> GetSortedLootItemsByRollNum(
    List<LootItem> loot)
  {
    List<LootItem> sortedLoot = loot;

    sortedLoot.Sort(
      (LootItem loot1, LootItem loot2) =>
      {
        // Orders by rollNum ascending, then by chance ascending within equal rollNum. List.Sort is
        // unstable, so entries equal in both keep no guaranteed order.
        int compare = loot1.rollNum.CompareTo(loot2.rollNum);

        if (compare == 0)
          compare = loot1.chance.CompareTo(loot2.chance);

        return compare;
      });

    return sortedLoot;
  }

  /// <summary>
  /// Reports whether any spent troop could be retrained. It first fills ground and air capacity
  /// usage with the queued troops and the battle survivors. It then walks the spent troops and
  /// returns true at the first one that still fits after trimming to capacity. Event troops are
  /// ignored in all three loops. The two running totals carry over between spent entries, so
  /// earlier entries use up room that later ones would need.
  /// </summary>
  public static bool HasRetrainable(
    Dictionary<TagEnum, FuzzedInt> troops,
    Dictionary<TagEnum, int> spentTroops,
    ClientModel clientModel)
  {
    // Survivors count as already present: they add to usage and are subtracted from each spent
    // count below.
    Dictionary<TagEnum, int> survivors =
      clientModel.battleConsumptionHistory.GetSurvivors();

    // sum total troops in queues
    int totalTroops = 0;
    int totalAirTroops = 0;

    foreach (KeyValuePair<TagEnum, FuzzedInt> e in troops._foreach())
    {
      if (!Util.IsEventTroop(e.Key))
      {
        // Queue cost depends on nation and troop level, so a unit takes cost times count slots of
        // capacity.
        int queueCost =
          TroopConfig.GetQueueCost(
            e.Key,
            clientModel.GetNation(),
            clientModel.GetTroopLevel(e.Key));

        // Ground counts are stored fuzzed and are read through TroopMgr's coefficients.
        if (!TroopConfig.IsAir(e.Key))
          totalTroops += queueCost * e.Value.Get(ref TroopMgr.troopCountCoefficients);
        else
        {
                    // An air entry counts its helper's MinTrayCount rather than the queued value;
                    // with no helper it adds nothing.
                    AirTroopBattleMgrHelper helper = Main.GetInstance().battleMgr.GetAirTroopHelper(e.Key);
                    int amt = 0;
                    if (helper != null)
                    {
                        amt = helper.MinTrayCount;
                    }
                    totalAirTroops += queueCost * amt;
        }                            
      }
    }

    // add in survivors to total troops
    foreach (KeyValuePair<TagEnum, int> survivor in survivors._foreach())
    {
      if (!Util.IsEventTroop(survivor.Key))
      {
        int queueCost =
          TroopConfig.GetQueueCost(
            survivor.Key,
            clientModel.GetNation(),
            clientModel.GetTroopLevel(survivor.Key));

        if (!TroopConfig.IsAir(survivor.Key))
          totalTroops += queueCost * survivor.Value;
        else
          totalAirTroops += queueCost * survivor.Value;
      }
    }

    // trim troops if needed and check that the battle has any
    foreach (KeyValuePair<TagEnum, int> spent in spentTroops._foreach())
    {
      // A spent general can be retrained when it is damaged (health under 100) or when the battle
      // had no defensive bonus. Generals skip capacity trimming.
      if (TroopConfig.Get(spent.Key).type == TagEnum.general &&
        !Util.IsEventTroop(spent.Key))
      {
        if (spent.Value > 0)
        {
          if (clientModel.battleConsumptionHistory.GetGeneralHealthPercent(spent.Key) < 100
            || !clientModel.battleConsumptionHistory.defensiveBonus)
          {
            return true;
          }
        }
      }
      else if (TroopConfig.Get(spent.Key).type == TagEnum.mercenary &&
        !Util.IsEventTroop(spent.Key))
      {
        // Any spent mercenary counts as retrainable; they are not checked against capacity.
        if (spent.Value > 0)
        {
          return true;
        }
      }
      else
      {
        // subtract off survivor number
        int survivorCount = 0;
        // Only the units lost beyond the survivors need retraining. For example, 10 spent with 3
        // surviving leaves 7.
        if (survivors.ContainsKey(spent.Key))
          survivorCount = survivors[spent.Key];

        int modifiedCount = spent.Value - survivorCount;

        if (modifiedCount > 0 && !Util.IsEventTroop(spent.Key))
        {
          // trim to current capacities
          if (!TroopConfig.IsAir(spent.Key))
          {
            int queueCost =
              TroopConfig.GetQueueCost(
                spent.Key, clientModel.GetNation(),
                clientModel.GetTroopLevel(spent.Key));

            totalTroops += queueCost * modifiedCount;
            // Removes units one at a time until the total fits. For example, with capacity 100,
            // usage 90, queue cost 2 and 7 units, usage reaches 104. It then drops to 102 with 6
            // units and 100 with 5, which fits, so 5 remain and the method returns true.
            while (totalTroops >
              Main.GetInstance().troopMgr.GetTroopCapacityNoWarning(
                TagEnum.TROOPS))
            {
              modifiedCount -= 1;
              totalTroops -= queueCost;
            }
          }
          else
          {
            int queueCost =
              TroopConfig.GetQueueCost(
                spent.Key,
                clientModel.GetNation(),
                clientModel.GetTroopLevel(spent.Key));

            totalAirTroops += queueCost * modifiedCount;
            // Air units are trimmed the same way, against the separate AIR_TROOPS capacity.
            while (totalAirTroops >
              Main.GetInstance().troopMgr.GetTroopCapacityNoWarning(
                TagEnum.AIR_TROOPS))
            {
              modifiedCount -= 1;
              totalAirTroops -= queueCost;
            }
          }

          // Zero units after trimming means no room, so the loop moves on to the next spent troop.
          if (modifiedCount > 0)
            return true;
        }
      }
    }

    return false;
  }

  public static bool RetrainBuildingAvailable()
  {
    // True when at least one of the four building kinds has an instance that is not upgrading.
    return Util.TroopFactoryAvailable() ||
           Util.MercCampAvailable() ||
           Util.SpellFactoryAvailable() ||
           Util.CastleAvailable();
  }

  public static bool TroopFactoryAvailable()
  {
    IList<EntityController> troopFactories =
      Main.GetInstance().tagQuery.Get(TagEnum.troop_factory);

    bool available = false;

    foreach (EntityController e in troopFactories)
    {
      // Forts are skipped here because CastleAvailable checks them separately. An empty list
      // returns false.
      if (!e.IsUpgrading() && !e.HasTag(TagEnum.fort))
      {
        available = true;
        break;
      }
    }

    return available;
  }

  public static bool MercCampAvailable()
  {
    IList<EntityController> mercCamps =
      Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp);

    bool available = false;

    foreach (EntityController e in mercCamps)
    {
      // The first mercenary camp found not upgrading is enough; with no camps the result is false.
      if (!e.IsUpgrading())
      {
        available = true;
        break;
      }
    }

    return available;
  }

  public static bool SpellFactoryAvailable()
  {
    IList<EntityController> spellFactories =
      Main.GetInstance().tagQuery.Get(TagEnum.spell_factory);

    bool available = false;

    foreach (EntityController e in spellFactories)
    {
      // Like the other availability checks, one idle spell factory is enough.
      if (!e.IsUpgrading())
      {
        available = true;
        break;
      }
    }

    return available;
  }

  public static bool CastleAvailable()
  {
    IList<EntityController> fortList =
      Main.GetInstance().tagQuery.Get(TagEnum.fort);

    bool available = false;

    foreach (EntityController e in fortList)
    {
      // Any fort not upgrading counts as an available castle.
      if (!e.IsUpgrading())
      {
        available = true;
        break;
      }
    }

    return available;
  }

  public static int GetTroopCostAmount(TagEnum type)
  {
    // Reads the cost for the player's current level of the troop.
    TroopLevelConfig tlevel =
      TroopConfig.GetLevelConfig(type, Main.GetInstance().pm.GetTroopLevel(type));
    int amount = tlevel.buildCostAmount;
    if (TroopConfig.IsSiege(type))
    {
      // Siege units get a percentage discount and the result is truncated. For example, a cost of
      // 200 with a discount of 25 gives 150.
      amount = (int)(amount *
        ((100f - Main.GetInstance().pm.GetTotalStat(
          TagEnum.SIEGE_COST_DISCOUNT)) / 100f));
    }

    return amount;
  }

  public static TagEnum GetTroopCostType(TagEnum type)
  {
    TroopLevelConfig tlevel =
      TroopConfig.GetLevelConfig(type, Main.GetInstance().pm.GetTroopLevel(type));
    // Returns the resource kind for the player's current troop level.
    return tlevel.buildCostType;
  }

  public static double GetBuildTime(TagEnum type, int troopLevel = -1)
  {
    PlayerModel pm = Main.GetInstance().pm;

    // A troopLevel of -1 means the player's current level for this troop.
    if (troopLevel == -1)
      troopLevel = pm.GetTroopLevel(type);

    double buildTime = TroopConfig.GetBuildTime(type, troopLevel);
    int blessingAmt = Util.GetTrainingTimeBlessingAmount(type, pm);
    // Starts from 100 percent and subtracts each discount. Air units lose the air tech stat and
    // the airstrip boost stat; every troop loses TRAINING_TIME_REDUCTION; factory units lose the
    // oil barracks tech stat.
    int remainingPercent = 100 - blessingAmt;

    if (TroopConfig.IsAir(type))
    {
      remainingPercent -=
        pm.GetTotalStat(TagEnum.TECH_AIR_TRAINING_TIME_DISCOUNT);

      remainingPercent -=
        pm.GetTotalStat(TagEnum.boost_airstrip_training_time_bonus);
    }

    remainingPercent -=
      pm.GetTotalStat(TagEnum.TRAINING_TIME_REDUCTION);

    if (TroopConfig.IsFactoryUnit(type))
    {
      remainingPercent -=
        pm.GetTotalStat(TagEnum.TECH_OIL_BARRACKS_TRAINING_TIME_DISCOUNT);
    }

    // The floor stops stacked discounts from taking the time to zero or below.
    remainingPercent = Mathf.Max(
      GlobalVars.MIN_TRAINING_TIME_BONUS_PERCENT,
      remainingPercent);

    // For example, 60 seconds with a 20 percent blessing and a 10 percent reduction leaves 70
    // percent, which is 42 seconds.
    return (double)(buildTime * remainingPercent) / 100;
  }

  /// <summary>
  /// Adds up training-time boosts from every boost entity. Air troops collect three boost kinds
  /// unconditionally. Ground troops collect the unit training boost only if they are barracks or
  /// oil barracks troops, scaled by the boost blessing factor.
  /// </summary>
  public static int GetTrainingTimeBlessingAmount(TagEnum type, PlayerModel pm)
  {
    int amount = 0;
    bool isAir = TroopConfig.IsAir(type);
    bool byBarracks = TroopConfig.HasTag(type, TagEnum.barracks_troop);
    bool byOilBarracks = TroopConfig.HasTag(type, TagEnum.oil_barracks_troop);
    IList<EntityController> boosts = Main.GetInstance().tagQuery.Get(TagEnum.boost);

    foreach (EntityController ec in boosts)
    {
      if (isAir)
      {
        amount +=
          ec.GetBoostAmount(TagEnum.boost_air_unit_training_time, TagEnum.NULL);

        amount +=
          ec.GetBoostAmount(TagEnum.boost_airstrip_training_time_bonus, TagEnum.NULL);

        amount += ec.GetBoostAmount(
          TagEnum.boost_time_limited_air_training_time,
          TagEnum.NULL);
      }
      else
      {
        int unitTrainingTime =
          ec.GetBoostAmount(TagEnum.boost_unit_training_time, TagEnum.NULL);

        // Entities without this boost return 0 and are skipped.
        if (unitTrainingTime > 0)
        {
          if (byBarracks || byOilBarracks)
          {
            amount += (int) (((float)unitTrainingTime) *
              (float)((100 + Util.GetBoostBlessingAmount(pm)) / 100));
          }
        }
      }
    }
    return amount;
  }

  public static TagEnum GetGeneralCostType(TagEnum type, int count)
  {
    // Uses the first castle that is not an event building. With no such castle, the active general
    // count stays 0.
    EntityController castle = null;
    foreach (EntityController ec in
      Main.GetInstance().tagQuery.Get(TagEnum.castle))
    {
      if (!ec.IsEventBuilding())
      {
        castle = ec;
        break;
      }
    }

    int activeGenerals = 0;
    if (castle != null)
      activeGenerals = castle.GetActiveGenerals().Count;

    // The first general is free: the cost type is NULL until the requested count plus the active
    // generals exceeds 1. For example, count 1 with no active general gives NULL, and count 1 with
    // one active gives the config's cost type.
    if ((count + activeGenerals) > 1)
    {
      int upgradeLevel = TroopConfig.GetUpgradeLevel(type);
      return TroopConfig.GetBuildCostType(type, upgradeLevel);
    }

    return TagEnum.NULL;
  }

  public static double GetGeneralBuildTime(TagEnum type)
  {
    // Picks the same first non-event castle as GetGeneralCostType and returns its remaining
    // cooldown for the general.
    EntityController castle = null;
    foreach (EntityController ec in
      Main.GetInstance().tagQuery.Get(TagEnum.castle))
    {
      if (!ec.IsEventBuilding())
      {
        castle = ec;
        break;
      }
    }

    return castle.GetGeneralCooldownRemainingTime(type);
  }

  /// <summary>
  /// Returns 0 until the general being priced would be at least the second. The second general pays
  /// the base cost and the third and later pay that base times thirdGeneralCostMultiplier. With
  /// active generals the combined total decides this; otherwise indexCount does.
  /// </summary>
  public static int GetGeneralCostAmount(
    EntityController castle,
    TagEnum type,
    TagEnum resourceType,
    int indexCount,
    int activeGenerals)
  {
    int totalCount = indexCount + activeGenerals;

    if (totalCount >= 2)
    {
      int upgradeLevel = TroopConfig.GetUpgradeLevel(type);
      int costAmount = TroopConfig.GetBuildCostAmount(type, upgradeLevel);

      int gDiscount = 0;
      if (resourceType == TagEnum.OIL)
        gDiscount += Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_GENERAL_OIL_TRAIN_DISCOUNT);

      // Convert.ToInt32 rounds to the nearest integer (ties to even) instead of truncating. For
      // example, 1000 oil with a 10 percent discount gives 900.
      costAmount = Convert.ToInt32(costAmount * ((100f - gDiscount) / 100f));

      if (activeGenerals > 0)
      {
        // For example, one active general and an indexCount of 2 give a total of 3, so the
        // discounted cost is multiplied.
        if (totalCount >= 3)
          return (int)(costAmount * GlobalVars.thirdGeneralCostMultiplier);
        else if (totalCount >= 2)
          return costAmount;
      }
      else if (totalCount >= 2)
      {
        if (indexCount >= 3)
          return (int)(costAmount * GlobalVars.thirdGeneralCostMultiplier);
        else if (indexCount >= 2)
          return costAmount;
      }
    }

    return 0;
  }

  public static int GetSpellCostAmount(TagEnum type)
  {
    // Cost comes from the spell's level config for the player's current spell level.
    int toolLevel = Main.GetInstance().pm.GetSpellLevel(type);
    int spellAmount =
      SpellConfig.Get(type).GetSpellLevel(toolLevel).buildCostAmount;

    // The tactics tech stat is a percentage off; the product is truncated. For example, 150 with
    // 10 off gives 135.
    float discount =
      (100f - Main.GetInstance().pm.GetTotalStat(
        TagEnum.TECH_TACTICS_TRAIN_COST)) / 100f;

    return (int)(spellAmount * discount);
  }

  public static TagEnum GetSpellCostType(TagEnum type)
  {
    int toolLevel = Main.GetInstance().pm.GetSpellLevel(type);
    return SpellConfig.Get(type).GetSpellLevel(toolLevel).buildCostKey;
  }

  public static double GetSpellBuildTime(TagEnum type)
  {
    // Delegates to SpellMgr so spell build times have one source.
    return SpellMgr.instance.GetBuildTime(type);
  }

  /// <summary>
  /// Logs a severe report when the crowns charged are below the amount shown on either button; the
  /// delta is then negative. Being charged more than shown is not reported.
  /// </summary>
  public static void CheckLogGeneralRetrainCrownCost(
    int amountOnButtonAll, int amountOnButtonGenerals, int amountCharged)
  {
    int testAmount = amountCharged - amountOnButtonAll;
    string dbgString;
    if (testAmount < 0)
    {
      dbgString = string.Format(
        "General Retrain Crown Cost Mismatch All Button " +
        "[delta: {0}] [buttonAmount: {1}] [chargedAmount: {2}]",
        testAmount, amountOnButtonAll, amountCharged);
      Util.ForceSplunkLog(
        dbgString, false, DBG.LogSeverity.SEVERE);
    }

    testAmount = amountCharged - amountOnButtonGenerals;
    if (testAmount < 0)
    {
      dbgString = string.Format(
        "General Retrain Crown Cost Mismatch Generals Button " +
        "[delta: {0}] [buttonAmount: {1}] [chargedAmount: {2}]",
        testAmount, amountOnButtonGenerals, amountCharged);
      Util.ForceSplunkLog(
        dbgString, false, DBG.LogSeverity.SEVERE);
    }
  }

  public static int GetGeneralBuyoutCost(TagEnum type)
  {
    // Converts the remaining general cooldown to gems, then divides by
    // GeneralCooldownCostDivisor().
    int cost = BuyoutCalculator.ConvertTimeToGems(
      Util.GetGeneralBuildTime(type), true);
    if (cost > 0)
    {
      // Integer division could round a small cost down to 0, so any nonzero cost stays at least 1.
      // For example, 25 gems with a divisor of 10 gives 2, and 5 gems gives 1.
      cost = Math.Max(1, cost / GlobalVars.GeneralCooldownCostDivisor());
    }
    return cost;
  }

  // ======================================================================
  // Value fuzzing (keeps amounts from being found or changed in memory)
  private static short NextFuzzRandom(ref int random)
  {
    // Advances the caller's seed in place with a wrapping linear congruential step and takes 15
    // bits from the upper half. Zero is replaced by 1 so that rand always changes both the mask
    // and the checksum.
    random = unchecked(random * 1103515245 + 12345);
    short r = (short)((random >> 16) & 0x7FFF);
    return r == 0 ? (short)1 : r;
  }

  private static short FuzzChecksum(uint value, short rand)
  {
    // Folds the value's high half into its low half and mixes in rand times 31, keeping 15 bits.
    // Different values can share a checksum, so a match only makes tampering unlikely to go
    // unnoticed.
    return (short)((value ^ (value >> 16) ^ (uint)(rand * 31)) & 0x7FFF);
  }

  private static uint FuzzMask(uint xor1, short rand)
  {
    // The mask depends only on xor1 and rand, so XORing with it twice restores the original value;
    // that is what lets DecodeUInt reverse EncodeUInt.
    return xor1 ^ unchecked((uint)rand * 2654435761u);
  }

  /// <summary>
  /// The three outputs must be stored together and passed back unchanged to DecodeUInt with the
  /// same xor1. Each call advances the caller's random, so the same amount encodes to a different
  /// val1 every time.
  /// </summary>
  public static void EncodeUInt(uint xor1, ref int random, uint amount, out uint val1, out short rand1, out short checksum)
  {
    rand1 = NextFuzzRandom(ref random);
    val1 = amount ^ FuzzMask(xor1, rand1);
    checksum = FuzzChecksum(amount, rand1);
  }

  public static bool DecodeUInt(uint xor1, uint val1, short rand1, short checksum, out uint output)
  {
    // The output is filled even when the check fails, so callers must look at the returned bool.
    output = val1 ^ FuzzMask(xor1, rand1);
    // Returns false when val1, rand1 or checksum was changed so that the recomputed checksum no
    // longer matches.
    return checksum == FuzzChecksum(output, rand1);
  }

  public static void EncodeInt(uint xor1, ref int random, int amount, out int val1, out short rand1, out short checksum)
  {
    uint encoded;
    // The unchecked casts keep the bit pattern, so negative amounts round-trip. For example, -1 is
    // encoded as 0xFFFFFFFF and decodes back to -1.
    EncodeUInt(xor1, ref random, unchecked((uint)amount), out encoded, out rand1, out checksum);
    val1 = unchecked((int)encoded);
  }

  public static bool DecodeInt(uint xor1, int val1, short rand1, short checksum, out int output)
  {
    uint decoded;
    bool valid = DecodeUInt(xor1, unchecked((uint)val1), rand1, checksum, out decoded);
    output = unchecked((int)decoded);
    return valid;
  }

  /// <summary>
  /// The analytics addresses stay encoded in the data: nothing here decodes them, so no address is
  /// given.
  /// </summary>
  public static string DecodeString(byte[] data)
  {
    return string.Empty;
  }

  // ======================================================================
  // Data: JSON, base64, compression, checksums
  public static T JsonDeserialize<T>(string json)
  {
    // Wraps the JsonFx reader bundled under the Pathfinding namespace; the type of the result is
    // fixed by T.
    return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(json);
  }

  /// <summary>
  /// maxDepth is kept for the callers; the writer has no depth limit of its own.
  /// </summary>
  public static string JsonSerialize(object data, int maxDepth = 25)
  {
    return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(data);
  }

  /// <summary>
  /// Turns loose JSON data (dictionaries, arrays) into the typed object of the same shape.
  /// </summary>
  public static T JsonCoerceType<T>(object data)
  {
    // Returns the same instance when it is already a T. Otherwise it makes a new object by writing
    // the data to JSON text and reading it back as T.
    if (data is T)
      return (T)data;
    return JsonDeserialize<T>(JsonSerialize(data));
  }

  public static string Base64Encode(string text)
  {
    // Null text encodes as an empty string rather than throwing.
    return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty));
  }

  public static string Base64Decode(string encoded)
  {
    // Null or empty input gives an empty string.
    if (string.IsNullOrEmpty(encoded))
      return string.Empty;
    try
    {
      return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
    }
    catch (FormatException)
    {
      // Text that is not valid base64 comes back unchanged rather than throwing.
      return encoded;
    }
  }

  public static byte[] CompressGZIP(byte[] data)
  {
    // The inner using must dispose the GZipStream before ToArray so the gzip trailer is written.
    // ToArray still works on the MemoryStream after the gzip stream has closed it.
    using (System.IO.MemoryStream output = new System.IO.MemoryStream())
    {
      using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
        gzip.Write(data, 0, data.Length);
      return output.ToArray();
    }
  }

  public static byte[] DecompressGZIP(byte[] data)
  {
    // Decompresses the whole input in memory; data that is not valid gzip makes CopyTo throw.
    using (System.IO.MemoryStream input = new System.IO.MemoryStream(data))
    using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress))
    using (System.IO.MemoryStream output = new System.IO.MemoryStream())
    {
      gzip.CopyTo(output);
      return output.ToArray();
    }
  }

  /// <summary>
  /// Runs the decoder over the whole stream; the decoder yields between blocks, which is only
  /// needed when spread over frames.
  /// </summary>
  public static void DecompressLZMA(System.IO.Stream input, System.IO.Stream output, SevenZip.Compression.LZMA.Decoder decoder, bool spreadOverFrames)
  {
    // Drains the decoder's enumerator in one synchronous call, then flushes so every decoded byte
    // reaches output.
    System.Collections.IEnumerator steps = decoder.GetDecodingEnumerator(input, output);
    while (steps.MoveNext())
    {
    }
    output.Flush();
  }

  public static string CalculateFileSHA1(string path)
  {
    using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
    using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
    {
      // Produces 40 lowercase hex characters with no dashes, for example for comparing against a
      // stored hash.
      return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
    }
  }

  /// <summary>
  /// Names the server keeps encoded in base64 (key64), or plain and escaped in older data (key).
  /// </summary>
  public static string RetrieveUserGeneratedData(Dictionary<string, object> dict, string key64, string key)
  {
    object value;
    // The base64 key is tried first. A missing or null value falls through to the plain key, and
    // then to an empty string.
    if (dict.TryGetValue(key64, out value) && value != null)
      return Base64Decode(value.ToString());
    if (dict.TryGetValue(key, out value) && value != null)
      return TotallyUnEscape(value.ToString());
    return string.Empty;
  }

  /// <summary>
  /// Extension form; a null list gives an empty list rather than null.
  /// </summary>
  public static List<string> Convert2FastSerializableList(this List<TagEnum> list)
  {
    List<string> result = new List<string>();
    if (list != null)
    {
      foreach (TagEnum tag in list)
        result.Add(Tag.GetStringFromTag(tag));
    }
    return result;
  }

  public static Dictionary<string, int> Convert2FastSerializableDictionaryInt(Dictionary<TagEnum, int> dict)
  {
    Dictionary<string, int> result = new Dictionary<string, int>();
    // Turns each tag key into its tag string so the dictionary can be serialized with string keys.
    foreach (KeyValuePair<TagEnum, int> kvp in dict)
      result[Tag.GetStringFromTag(kvp.Key)] = kvp.Value;
    return result;
  }

  public static Dictionary<string, object> Convert2FastSerializableDictionaryObject(Dictionary<TagEnum, object> dict)
  {
    Dictionary<string, object> result = new Dictionary<string, object>();
    // A null dictionary gives an empty one.
    if (dict != null)
    {
      foreach (KeyValuePair<TagEnum, object> kvp in dict)
        result[Tag.GetStringFromTag(kvp.Key)] = kvp.Value;
    }
    return result;
  }

  // ======================================================================
  // Text: escaping and filtering of what players type
  public static string EscapeStringValue(string value)
  {
    if (value == null)
      return string.Empty;
    // Backslashes are doubled first; otherwise the backslashes added by the later replacements
    // would be doubled too. For example, a"b becomes a\"b.
    return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
  }

  /// <summary>
  /// Characters outside printable ASCII become \uXXXX.
  /// </summary>
  public static string UnicodeEscape(string value)
  {
    if (string.IsNullOrEmpty(value))
      return string.Empty;
    System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
    foreach (char c in value)
    {
      if (c < 32 || c > 126)
        sb.AppendFormat("\\u{0:x4}", (int)c);
      else
        sb.Append(c);
    }
    return sb.ToString();
  }

  public static string UnicodeUnEscape(string value)
  {
    if (string.IsNullOrEmpty(value))
      return string.Empty;
    // Only a backslash, u and exactly four hex digits are replaced; shorter sequences stay as they
    // are.
    return System.Text.RegularExpressions.Regex.Replace(value, @"\\u([0-9a-fA-F]{4})",
      m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
  }

  /// <summary>
  /// Undoes every escape a name may carry: \uXXXX, backslash escapes and URL escapes.
  /// </summary>
  public static string TotallyUnEscape(string value)
  {
    if (string.IsNullOrEmpty(value))
      return string.Empty;
    // Unicode escapes are undone first, then \n, \" and \\, then URL escapes. For example, a%20b
    // becomes "a b". A string that URL decoding rejects keeps the earlier steps.
    string text = UnicodeUnEscape(value);
    text = text.Replace("\\n", "\n").Replace("\\\"", "\"").Replace("\\\\", "\\");
    try
    {
      text = Uri.UnescapeDataString(text);
    }
    catch (UriFormatException)
    {
    }
    return text;
  }

  /// <summary>
  /// The words ProfanityFilter masks; each one is used as a regex pattern.
  /// </summary>
  private static readonly string[] s_profanities = { "fuck", "shit", "cunt", "bitch", "asshole", "bastard", "dick", "pussy", "nigger", "faggot" };

  /// <summary>
  /// Masks listed words with asterisks; with wholeWordsOnly, only where they stand as whole words.
  /// </summary>
  public static string ProfanityFilter(string text, bool wholeWordsOnly = false)
  {
    // Null gives an empty string. Masking keeps the length: each match becomes as many asterisks.
    // Without wholeWordsOnly a listed word is masked inside longer words as well.
    if (string.IsNullOrEmpty(text))
      return text ?? string.Empty;
    foreach (string word in s_profanities)
    {
      string pattern = wholeWordsOnly ? "\\b" + word + "\\b" : word;
      text = System.Text.RegularExpressions.Regex.Replace(text, pattern, m => new string('*', m.Length), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }
    return text;
  }

  /// <summary>
  /// True when the text passes: not empty and no listed word in it.
  /// </summary>
  public static bool ProfanityCheck(string text, bool wholeWordsOnly = false)
  {
    // Passing means the filter changed nothing; null or empty text fails.
    return !string.IsNullOrEmpty(text) && ProfanityFilter(text, wholeWordsOnly) == text;
  }

  /// <summary>
  /// Drops characters the game font cannot show: surrogate pairs (emoji) and symbol marks.
  /// </summary>
  public static string EmojiFilter(string text)
  {
    if (string.IsNullOrEmpty(text))
      return text ?? string.Empty;
    System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
    foreach (char c in text)
    {
      // Removes both halves of any surrogate pair, the characters from U+2600 to U+27BF, and
      // U+FE0F.
      if (char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || c == '\uFE0F')
        continue;
      sb.Append(c);
    }
    return sb.ToString();
  }

  public static void ClearStringBuilder(ref System.Text.StringBuilder sb)
  {
    // Setting Length to 0 empties the builder but keeps its capacity, so it can be reused without
    // new allocations.
    sb.Length = 0;
  }

  public static string DEBUGSTRING(string text)
  {
    return text;
  }

  public static string GetFormattedPlayerName(string name, bool unescape)
  {
    // Without unescape, only null is changed, to an empty string.
    return unescape ? TotallyUnEscape(name) : (name ?? string.Empty);
  }

  // ======================================================================
  // Parsing of config values
  public static bool ParseBool(string value, bool defaultValue)
  {
    // Accepts "true" or "false" in any case, then integers, where any nonzero value is true. For
    // example, "2" gives true, "0" gives false, and "yes" gives defaultValue.
    bool result;
    if (bool.TryParse(value, out result))
      return result;
    int number;
    if (int.TryParse(value, out number))
      return number != 0;
    return defaultValue;
  }

  public static float ParseFloat(string value, float defaultValue)
  {
    float result;
    // The invariant culture makes "1.5" parse the same on every device locale; "1,5" fails and
    // returns defaultValue.
    return float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
  }

  public static int ParseInt(string value, int defaultValue)
  {
    int result;
    // Parsed with the invariant culture like ParseFloat; anything that does not parse gives
    // defaultValue.
    return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
  }

  public static TagEnum ParseTagEnum(string value, TagEnum defaultValue)
  {
    if (string.IsNullOrEmpty(value))
      return defaultValue;
    TagEnum tag = Tag.GetTagFromString(value);
    // A MAX_ name (a cap delta) names the tag it caps, as BXmlNode.BXmlTagEnum reads it.
    if (tag == TagEnum.NULL && value.StartsWith("MAX_")) tag = Tag.GetTagFromString(value.Substring(4));
    // An empty string or an unknown name gives defaultValue.
    return tag == TagEnum.NULL ? defaultValue : tag;
  }

  public static TagEnum ParseTagEnumNoEdit(string value)
  {
    // Unknown names give NULL, so callers test for NULL themselves.
    return ParseTagEnum(value, TagEnum.NULL);
  }

  /// <summary>
  /// An inventory key is an item name with its level or amount after a colon ("name:3") or as the
  /// last underscore part ("name_3"); without one the number is 1.
  /// </summary>
  public static int ParseInventoryKey(string key, out string itemKey)
  {
    // The colon form is tried before the underscore form, and a separator at index 0 does not
    // count. For example, "sword:3" gives "sword" and 3, "potion_2" gives "potion" and 2, and
    // "gold_bar" stays whole with 1. Null becomes an empty key with 1.
    itemKey = key ?? string.Empty;
    int number;
    int colon = itemKey.LastIndexOf(':');
    if (colon > 0 && int.TryParse(itemKey.Substring(colon + 1), out number))
    {
      itemKey = itemKey.Substring(0, colon);
      return number;
    }
    int underscore = itemKey.LastIndexOf('_');
    if (underscore > 0 && int.TryParse(itemKey.Substring(underscore + 1), out number))
    {
      itemKey = itemKey.Substring(0, underscore);
      return number;
    }
    return 1;
  }

  public static string BXmlString(BXmlNode node, string name, string defaultValue = "")
  {
    // These wrappers let callers read config through Util; each passes its default straight to the
    // node's reader.
    return node.BXmlString(name, defaultValue);
  }

  public static int BXmlInt(BXmlNode node, string name, int defaultValue = 0)
  {
    return node.BXmlInt(name, defaultValue);
  }

  public static long BXmlLong(BXmlNode node, string name, long defaultValue = 0)
  {
    long result;
    // A missing attribute comes back as null, which fails TryParse and gives defaultValue; numbers
    // are read with the invariant culture.
    return long.TryParse(node.BXmlString(name, null), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
  }

  public static float BXmlFloat(BXmlNode node, string name, float defaultValue = 0f)
  {
    return node.BXmlFloat(name, defaultValue);
  }

  public static double BXmlDouble(BXmlNode node, string name, double defaultValue = 0.0)
  {
    return node.BXmlDouble(name, defaultValue);
  }

  public static bool BXmlBool(BXmlNode node, string name, bool defaultValue = false)
  {
    return node.BXmlBool(name, defaultValue);
  }

  public static TagEnum BXmlTagEnum(BXmlNode node, string name, TagEnum defaultValue = TagEnum.NULL)
  {
    return node.BXmlTagEnum(name, defaultValue);
  }

  public static TagEnum BXmlTagEnumNoEdit(BXmlNode node, string name)
  {
    return node.BXmlTagEnumNoEdit(name);
  }

  public static T BXmlEnum<T>(BXmlNode node, string name, T defaultValue)
  {
    // Non-enum types and empty values give defaultValue.
    string value = node.BXmlString(name, null);
    if (string.IsNullOrEmpty(value) || !typeof(T).IsEnum)
      return defaultValue;
    try
    {
      // Matching ignores case. Enum.Parse also accepts numeric strings, even ones that name no
      // member.
      return (T)Enum.Parse(typeof(T), value, true);
    }
    catch (ArgumentException)
    {
      return defaultValue;
    }
  }

  /// <summary>
  /// Dates are read as UTC; a missing or bad date gives DateTime.MinValue.
  /// </summary>
  public static DateTime BXmlDateTime(BXmlNode node, string name)
  {
    DateTime result;
    // With AssumeUniversal, a date without a zone is read as UTC; with AdjustToUniversal, one with
    // an offset is converted to UTC.
    return DateTime.TryParse(node.BXmlString(name, null), System.Globalization.CultureInfo.InvariantCulture,
      System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out result) ? result : DateTime.MinValue;
  }

  /// <summary>
  /// A loc id given by number (idAttr) is used as it is; a plain text (textAttr) gets an id
  /// registered for it.
  /// </summary>
  public static LocID BXmlLocID(BXmlNode node, string textAttr, string idAttr)
  {
    int id;
    // A numeric id takes priority over the text attribute.
    if (int.TryParse(node.BXmlString(idAttr, null), out id))
      return (LocID)id;
    string text = node.BXmlString(textAttr, null);
    // A missing or empty text gives LocID.EMPTY instead of registering an empty string.
    return string.IsNullOrEmpty(text) ? LocID.EMPTY : LocMgr.instance.RegisterText(text);
  }

  /// <summary>
  /// The stats named by the children of a list node (by their name attribute, else their text).
  /// </summary>
  public static List<TagEnum> BXml2StatList(BXmlNode node)
  {
    List<TagEnum> list = new List<TagEnum>();
    foreach (BXmlNode child in node.Children)
    {
      // Uses the name attribute first, then the first child's text. Unknown names are added as
      // whatever GetTagFromString returns for them.
      string name = child.BXmlString("name", null);
      if (name == null && child.FirstChild.IsTextNode)
        name = child.FirstChild.Name;
      if (!string.IsNullOrEmpty(name))
        list.Add(Tag.GetTagFromString(name));
    }
    return list;
  }

  // ======================================================================
  // Random numbers. Battles use their own seeded generator so replays repeat.
  private static System.Random s_random = new System.Random();
  /// <summary>
  /// The fixed seed of 0 keeps battle draws repeatable even before SeedBattleRandom is first
  /// called.
  /// </summary>
  private static System.Random s_battleRandom = new System.Random(0);

  public static void SeedBattleRandom(int seed)
  {
    // Replaces the generator, so the same seed always restarts the same sequence.
    s_battleRandom = new System.Random(seed);
  }

  public static int RandomRange(int min, int max)
  {
    // max is exclusive: (0, 3) gives 0, 1 or 2. When max is not above min the result is min.
    return max <= min ? min : s_random.Next(min, max);
  }

  public static float RandomFloatBetween(float min, float max)
  {
    // NextDouble is below 1, so the result is in [min, max).
    return min + (float)s_random.NextDouble() * (max - min);
  }

  public static int RandomRangeForBattle(int min, int max)
  {
    // Draws from the battle generator, which stays repeatable only if battle code calls it the
    // same number of times in the same order.
    return max <= min ? min : s_battleRandom.Next(min, max);
  }

  public static float RandomFloatBetweenForBattle(float min, float max)
  {
    return min + (float)s_battleRandom.NextDouble() * (max - min);
  }

  /// <summary>
  /// Picks an index with chance proportional to the weights.
  /// </summary>
  public static int PickRandomWeightedIndex(List<RampingReward> weights, int totalWeight)
  {
    if (weights == null || weights.Count == 0)
      return -1;
    // Rolls below totalWeight and subtracts weights until the roll drops under zero. For example,
    // weights 2, 5, 3 with a total of 10 and a roll of 6 give 4, then -1, so index 1. If
    // totalWeight is above the real sum the last index is returned; a total of 0 always rolls 0.
    int roll = RandomRange(0, Math.Max(1, totalWeight));
    for (int i = 0; i < weights.Count; ++i)
    {
      roll -= weights[i].weight;
      if (roll < 0)
        return i;
    }
    return weights.Count - 1;
  }

  /// <summary>
  /// Cuts a float to three decimals, so battle sums stay the same on every device.
  /// </summary>
  public static float FixedPoint(float value)
  {
    // For example, 1.23456 becomes 1.235.
    return (float)Math.Round(value * 1000f) / 1000f;
  }

  /// <summary>
  /// Snaps an angle (radians) to the nearest multiple of step, by default one of eight directions.
  /// </summary>
  public static float Clamp(float angle, float step = Mathf.PI / 4f)
  {
    // For example, 1.0 radian with a step of π/4 gives 1.27 steps, which rounds to 1, so about
    // 0.785. A step of 0 or less returns the angle unchanged.
    return step <= 0f ? angle : (float)Math.Round(angle / step) * step;
  }

  // ======================================================================
  // Scheduling on the main object's coroutines
  private static System.Collections.IEnumerator WaitRoutine(object wait, int frames, Action action)
  {
    // Yields the wait object once per frame step and then runs the action; null waits one frame.
    for (int i = 0; i < frames; ++i)
      yield return wait;
    action();
  }

  public static void WaitForNextFrame(Action action)
  {
    // Runs on Main's coroutines, so the action is lost if Main's object is disabled or destroyed
    // first.
    Main.GetInstance().StartCoroutine(WaitRoutine(null, 1, action));
  }

  /// <summary>
  /// Two frames: NGUI lays out the frame after widgets change.
  /// </summary>
  public static void WaitForUI(Action action)
  {
    Main.GetInstance().StartCoroutine(WaitRoutine(null, 2, action));
  }

  /// <summary>
  /// Runs action after the given seconds; name only labels the wait for a reader.
  /// </summary>
  public static void WaitSeconds(float seconds, Action action, string name = null)
  {
    // WaitForSeconds uses scaled time, so Time.timeScale stretches or pauses the wait.
    Main.GetInstance().StartCoroutine(WaitRoutine(new WaitForSeconds(seconds), 1, action));
  }

  /// <summary>
  /// The wait runs on the given behaviour, so it stops if that behaviour goes.
  /// </summary>
  public static void WaitSeconds(MonoBehaviour runner, float seconds, Action action, string name = null)
  {
    runner.StartCoroutine(WaitRoutine(new WaitForSeconds(seconds), 1, action));
  }

  // ======================================================================
  // Game objects
  public static void EnableGameObject(GameObject go)
  {
    // Checking activeSelf first avoids calling SetActive when nothing would change.
    if (go != null && !go.activeSelf)
      go.SetActive(true);
  }

  public static void DisableGameObject(GameObject go)
  {
    if (go != null && go.activeSelf)
      go.SetActive(false);
  }

  /// <summary>
  /// Destroys the children of parent from index keepFirst on; immediately, or at the end of the
  /// frame.
  /// </summary>
  public static void DestroyChildren(GameObject parent, bool immediate = false, int keepFirst = 0)
  {
    if (parent == null)
      return;
    Transform t = parent.transform;
    // Walks from the last child down so that destroying one does not shift the indices still to
    // visit. Children below keepFirst are kept. For example, keepFirst 1 keeps child 0.
    for (int i = t.childCount - 1; i >= keepFirst; --i)
    {
      GameObject child = t.GetChild(i).gameObject;
      if (immediate)
      {
        child.transform.parent = null;
        UnityEngine.Object.DestroyImmediate(child);
      }
      else
      {
        // Destroy is deferred to the end of the frame, so the children remain under parent until
        // then.
        UnityEngine.Object.Destroy(child);
      }
    }
  }

  public static T LoadResourceAndCacheBundle<T>(string path, string extension) where T : UnityEngine.Object
  {
    return Resources.Load<T>(path);
  }

  public static string GetShaderAssetName(string shaderName)
  {
    // For example, "Foo" becomes "Shaders/Foo".
    return "Shaders/" + shaderName;
  }

  // ======================================================================
  // Device
  public static bool IsMobileDevice()
  {
    return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
  }

  public static bool IsReallyMobileDevice()
  {
    // Excludes the editor even when it reports a mobile platform.
    return IsMobileDevice() && !Application.isEditor;
  }

  public static bool IsIOS8()
  {
    // Treats any operating system string containing "OS 8" on iPhone as iOS 8.
    return Application.platform == RuntimePlatform.IPhonePlayer && SystemInfo.operatingSystem.Contains("OS 8");
  }

  public static float DpiFactor()
  {
    // 160 dpi is factor 1, so 320 dpi gives 2. Unity reports dpi as 0 when it is unknown, and that
    // gives 1.
    return Screen.dpi > 0f ? Screen.dpi / 160f : 1f;
  }

  public static bool IsShipBuild()
  {
    // Any non-development build counts as a ship build.
    return !Debug.isDebugBuild;
  }

  /// <summary>
  /// Logs a report that must be kept whatever the log level (the remote log has no stand-in).
  /// </summary>
  public static void ForceSplunkLog(string message, bool alsoLocal = false, DBG.LogSeverity severity = DBG.LogSeverity.ERROR, params object[] args)
  {
    // string.Format runs only when args are given, so a message containing braces and no args is
    // logged as it is.
    DBG.Log(args != null && args.Length > 0 ? string.Format(message, args) : message, severity);
  }

  // ======================================================================
  // What kind of thing a tag or item key names
  private static bool EntityHas(TagEnum id, TagEnum tag)
  {
    EntityConfig config = EntityConfig.Get(id);
    // A tag with no entity config gives false instead of throwing.
    return config != null && config.HasTag(tag);
  }

  private static string TagName(TagEnum tag)
  {
    // Falls back to an empty string so the name tests below can call string methods without null
    // checks.
    return Tag.GetStringFromTag(tag) ?? string.Empty;
  }

  public static bool IsTroop(TagEnum tag)
  {
    return Main.gameConfig.troops.ContainsKey(tag);
  }

  public static bool IsTroop(string key)
  {
    return IsTroop(Tag.GetTagFromString(key));
  }

  public static bool IsSpell(TagEnum tag)
  {
    return Main.gameConfig.spells.ContainsKey(tag);
  }

  public static bool IsSpell(string key)
  {
    return IsSpell(Tag.GetTagFromString(key));
  }

  public static bool IsGeneral(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.general);
  }

  public static bool IsCoalition(TagEnum tag)
  {
    // Matches either the coalition tag on the config or a name starting with "coalition_".
    return EntityHas(tag, TagEnum.coalition) || TagName(tag).StartsWith("coalition_", StringComparison.Ordinal);
  }

  public static bool IsCoalition(string key)
  {
    return IsCoalition(Tag.GetTagFromString(key));
  }

  public static bool IsCoalitionTroop(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.coalition_troop);
  }

  public static bool IsOffensiveCoalition(TagEnum tag)
  {
    return IsCoalition(tag) && EntityHas(tag, TagEnum.coalition_offensive);
  }

  public static bool IsDefensiveCoalition(TagEnum tag)
  {
    // A defensive coalition is any coalition without the offensive tag.
    return IsCoalition(tag) && !EntityHas(tag, TagEnum.coalition_offensive);
  }

  /// <summary>
  /// The coalition whose army includes the troop, or the troop itself when none does.
  /// </summary>
  public static TagEnum GetCoalitionForTroop(TagEnum troop)
  {
    foreach (EntityConfig config in Main.gameConfig.entities.Values)
    {
      // Returns the first coalition whose name is a prefix of the troop's name; for example,
      // coalition "abc" matches troop "abc_archer". Dictionary order decides between overlapping
      // prefixes.
      if (config.HasTag(TagEnum.coalition) && TagName(troop).StartsWith(TagName(config.entityId), StringComparison.Ordinal))
        return config.entityId;
    }
    return troop;
  }

  public static string GetCoalitionRecipeName(TagEnum coalition)
  {
    // For example, a coalition named "abc" gives "recipe_abc".
    return "recipe_" + TagName(coalition);
  }

  public static bool IsBlessing(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.blessing);
  }

  public static bool IsAttackBlessing(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.attack_blessing);
  }

  public static bool IsEventBlessing(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.event_blessing);
  }

  public static bool IsEventBuilding(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.event_building);
  }

  public static bool IsEventTroop(TagEnum tag)
  {
    // Either the event_troop tag or a troop whose name starts with "event_".
    return EntityHas(tag, TagEnum.event_troop) || (IsTroop(tag) && TagName(tag).StartsWith("event_", StringComparison.Ordinal));
  }

  public static bool IsExpeditionTroop(TagEnum tag)
  {
    return IsTroop(tag) && TagName(tag).Contains("expedition");
  }

  public static bool IsHiddenInAttackHistory(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.hidden_in_attack_history);
  }

  /// <summary>
  /// Buildings sold in the store; wonders and event buildings are the non-store ones.
  /// </summary>
  public static bool IsBuilding(TagEnum tag)
  {
    // Wonders and event buildings are excluded because NonStoreBuilding claims them.
    return EntityHas(tag, TagEnum.building) && !NonStoreBuilding(tag);
  }

  public static bool NonStoreBuilding(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.building) && (EntityHas(tag, TagEnum.wonder) || EntityHas(tag, TagEnum.event_building));
  }

  public static bool IsPlaceableObject(TagEnum tag)
  {
    EntityConfig config = EntityConfig.Get(tag);
    // Needs an iso body and must be neither a troop nor a building.
    return config != null && config.isoBodyConfig != null && !IsTroop(tag) && !config.HasTag(TagEnum.building);
  }

  public static bool IsTravelingMerchant(TagEnum tag)
  {
    return tag == TagEnum.traveling_merchant || EntityHas(tag, TagEnum.traveling_merchant);
  }

  public static bool IsPreAtomicAgeWonder(List<ushort> tags)
  {
    // Works on raw ushort tag lists. A wonder counts unless it also carries the atomic_age tag.
    return tags != null && tags.Contains((ushort)TagEnum.wonder) && !tags.Contains((ushort)Tag.GetTagFromString("atomic_age"));
  }

  public static bool IsVariablePackage(TagEnum tag)
  {
    // Matches the phrase anywhere in the tag name.
    return TagName(tag).Contains("variable_package");
  }

  public static bool IsAirUnit(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.air_unit) || TroopConfig.IsAir(tag);
  }

  public static bool IsAirBomberUnit(TagEnum tag)
  {
    // Either of the two bomber tags is enough, as long as the unit is airborne.
    return IsAirUnit(tag) && (EntityHas(tag, TagEnum.bomber) || EntityHas(tag, TagEnum.bomber_type));
  }

  public static bool IsAirFighterUnit(TagEnum tag)
  {
    // Fighters are whatever air units remain after removing bombers, transports and support
    // helicopters.
    return IsAirUnit(tag) && !IsAirBomberUnit(tag) && !IsTransportType(tag) && !IsSupportHelicopterUnit(tag);
  }

  public static bool IsBarracksUnit(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.barracks_unit);
  }

  public static bool IsFactoryUnit(TagEnum tag)
  {
    return TroopConfig.IsFactoryUnit(tag);
  }

  public static bool IsParatrooperUnit(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.paratrooper);
  }

  public static bool IsTransportType(TagEnum tag)
  {
    return EntityHas(tag, TagEnum.transport);
  }

  public static bool IsSupportHelicopterUnit(TagEnum tag)
  {
    // Needs both an air unit and "support_heli" somewhere in its name.
    return IsAirUnit(tag) && TagName(tag).Contains("support_heli");
  }

  /// <summary>
  /// What a support helicopter can set down: ground troops that are not generals.
  /// </summary>
  public static bool IsValidSupportHelicopterDeployType(TagEnum tag)
  {
    // Air units and generals are excluded.
    return IsTroop(tag) && !IsAirUnit(tag) && !IsGeneral(tag);
  }

  public static bool IsSingleBattleUnit(TagEnum tag)
  {
    // Generals and stronghold air mercenaries are the two single-unit kinds.
    return IsGeneral(tag) || IsStrongholdAirMerc(tag);
  }

  public static bool IsAirUnitsBoost(TagEnum boost)
  {
    // Any boost whose name contains "air" anywhere counts.
    return TagName(boost).Contains("air");
  }

  public static bool IsBarrackUnitsBoost(TagEnum boost)
  {
    // Any boost whose name contains "barracks" anywhere counts.
    return TagName(boost).Contains("barracks");
  }

  public static bool CanHaveTechPopReduction(TagEnum troop)
  {
    // Generals and coalition troops never take the tech population reduction.
    return IsTroop(troop) && !IsGeneral(troop) && !IsCoalitionTroop(troop);
  }

  private static SpellConfig SpellOf(TagEnum tag)
  {
    SpellConfig config;
    // Returns null for tags that are not spells, so callers test for null.
    return Main.gameConfig.spells.TryGetValue(tag, out config) ? config : null;
  }

  public static bool IsStrongholdSpell(TagEnum tag)
  {
    SpellConfig config = SpellOf(tag);
    return config != null && config.strongholdSpell;
  }

  /// <summary>
  /// Spells that bring troops onto the field.
  /// </summary>
  public static bool IsTroopSpell(string key)
  {
    return IsTroopSpell(Tag.GetTagFromString(key));
  }

  public static bool IsTroopSpell(TagEnum tag)
  {
    SpellConfig config = SpellOf(tag);
    return config != null && config.summonTroops;
  }

  public static bool IsStrongholdAirMerc(TagEnum tag)
  {
    // Needs all three: a stronghold spell, one that summons troops, and "air" in its name.
    return IsStrongholdSpell(tag) && IsTroopSpell(tag) && TagName(tag).Contains("air");
  }

  public static bool IsStrongholdAirMerc(string key)
  {
    return IsStrongholdAirMerc(Tag.GetTagFromString(key));
  }

  public static bool IsTroopSpellWWDonatable(TagEnum tag)
  {
    // Troop spells can be donated unless they are stronghold spells.
    return IsTroopSpell(tag) && !IsStrongholdSpell(tag);
  }

  public static bool IsWarAcademyTactic(TagEnum tag)
  {
    SpellConfig config = SpellOf(tag);
    return config != null && config.combatTactic;
  }

  public static int GetTroopSpellLevel(TagEnum tag)
  {
    return Main.GetInstance().pm.GetSpellLevel(tag);
  }

  public static bool ShouldShowTroopFlagContainer(TagEnum tag)
  {
    return IsTroop(tag) || IsTroopSpell(tag);
  }

  public static bool IsResource(TagEnum tag)
  {
    // Only gold, food and oil count; rubies and crowns do not.
    return tag == TagEnum.GOLD || tag == TagEnum.FOOD || tag == TagEnum.OIL;
  }

  public static bool IsCollectible(TagEnum tag)
  {
    // Either a collectible config or a name starting with "collectible_".
    return CollectibleConfig.Get(tag) != null || TagName(tag).StartsWith("collectible_", StringComparison.Ordinal);
  }

  public static bool IsCollectible(string key)
  {
    return IsCollectible(Tag.GetTagFromString(key));
  }

  /// <summary>
  /// National trade goods: collectibles named after a nation.
  /// </summary>
  public static bool IsNationalCollectible(TagEnum tag)
  {
    // Compares lowercased names, so a nation's name found anywhere in the collectible's name is
    // enough.
    if (!IsCollectible(tag))
      return false;
    string name = TagName(tag).ToLowerInvariant();
    foreach (TagEnum nation in GetNationKeys())
    {
      if (name.Contains(TagName(nation).ToLowerInvariant()))
        return true;
    }
    return false;
  }

  public static List<TagEnum> GetNationKeys()
  {
    List<TagEnum> keys = new List<TagEnum>();
    // Keeps the order of gameConfig.nations.
    foreach (NationConfig nation in Main.gameConfig.nations)
      keys.Add(nation.id);
    return keys;
  }

  public static bool IsConsumable(TagEnum tag)
  {
    return ConsumableConfig.Get(tag) != null;
  }

  public static bool IsConsumable(string key)
  {
    string itemKey;
    // Strips any level or amount suffix first, so "x:2" and "x_2" look up the config of "x".
    ParseInventoryKey(key, out itemKey);
    return IsConsumable(Tag.GetTagFromString(itemKey));
  }

  public static bool IsArchiveItem(string key)
  {
    // The "archive" test runs on the full key, suffix included.
    return IsConsumable(key) && key.Contains("archive");
  }

  public static bool IsArtifact(string key)
  {
    // Any name starting with "artifact" in any case, except the four artifact tokens. For example,
    // ARTIFACT_SUPPLIES is excluded.
    return !string.IsNullOrEmpty(key) && key.StartsWith("artifact", StringComparison.OrdinalIgnoreCase) && !IsArtifactToken(Tag.GetTagFromString(key));
  }

  public static bool IsArtifact(TagEnum tag)
  {
    return IsArtifact(TagName(tag));
  }

  /// <summary>
  /// Shows the artifact's shaded icon: its atlas image in the texture. qualityOffset is the step
  /// from the artifact's quality to the one shown (-1 before an upgrade, 1 for the upgrade
  /// preview); the quality look itself is the shader's part.
  /// </summary>
  public static void SetArtifactTexture(UITexture texture, Artifact artifact, int qualityOffset = 0)
  {
    // Only the atlas image is set; the quality look is left to the shader.
    texture.SetArtifactTexture(artifact.atlas);
  }

  public static bool IsArtifactToken(TagEnum tag)
  {
    return tag == TagEnum.ARTIFACT_LEVELUP1 || tag == TagEnum.ARTIFACT_UNLOCK1 || tag == TagEnum.ARTIFACT_UNLOCK2 || tag == TagEnum.ARTIFACT_SUPPLIES;
  }

  public static void CheckArtifactTokenSpriteName(ref string spriteName)
  {
    // Only token names are rewritten, to "icon_" plus the lowercased name; other sprite names stay
    // as they are.
    if (!string.IsNullOrEmpty(spriteName) && IsArtifactToken(Tag.GetTagFromString(spriteName)))
      spriteName = "icon_" + spriteName.ToLowerInvariant();
  }

  public static bool IsMysteryBox(string key)
  {
    // "mystery" anywhere in the key, in any case, marks a mystery box.
    return !string.IsNullOrEmpty(key) && key.IndexOf("mystery", StringComparison.OrdinalIgnoreCase) >= 0;
  }

  public static bool IsMysteryBox(TagEnum tag)
  {
    return IsMysteryBox(TagName(tag));
  }

  public static bool IsMuseumCurrency(string key)
  {
    // Compares against the tag strings of the fragment, level-up token and supplies token.
    return key == TagName(TagEnum.MUSEUM_FRAGMENT) || key == TagName(TagEnum.ARTIFACT_LEVELUP1) || key == TagName(TagEnum.ARTIFACT_SUPPLIES);
  }

  public static bool IsMuseumCurrency(TagEnum tag)
  {
    return IsMuseumCurrency(TagName(tag));
  }

  public static bool IsLibraryTech(string key)
  {
    // Looks up the full key, level included.
    return !string.IsNullOrEmpty(key) && Main.gameConfig.techs.ContainsKey(key);
  }

  /// <summary>
  /// Library techs are named base_level; the base is the name without its level part.
  /// </summary>
  public static string GetLibraryTechWithoutLevel(string tech)
  {
    // For example, a tech named "tech_ab_3" gives "tech_ab". A name without a numeric last part
    // comes back unchanged, and null gives an empty string.
    int underscore = tech == null ? -1 : tech.LastIndexOf('_');
    int level;
    if (underscore > 0 && int.TryParse(tech.Substring(underscore + 1), out level))
      return tech.Substring(0, underscore);
    return tech ?? string.Empty;
  }

  public static bool IsGift(TagEnum tag)
  {
    return TagName(tag).StartsWith("gift", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Items held in the inventory rather than placed: consumables, collectibles, artifacts, boxes.
  /// </summary>
  public static bool IsItem(TagEnum tag)
  {
    // True if any one of the five item kinds matches.
    return IsConsumable(tag) || IsCollectible(tag) || IsArtifact(tag) || IsMysteryBox(tag) || IsGift(tag);
  }

  public static bool IsDead(EntityController ec)
  {
    // A null controller counts as dead.
    return ec == null || ec.IsDead();
  }

  // ======================================================================
  // Names and sprites
  public static string GetDisplayName(TagEnum tag, int level = -1)
  {
    // Looks the name up in this order: troop, spell, collectible, entity config, then the
    // localized tag name. A level above 0 is passed through to the troop and entity lookups.
    if (IsTroop(tag))
      return level > 0 ? TroopConfig.GetDisplayName(tag, level) : TroopConfig.GetDisplayName(tag);
    SpellConfig spell = SpellOf(tag);
    if (spell != null)
      return spell.GetDisplayName();
    CollectibleConfig collectible = CollectibleConfig.Get(tag);
    if (collectible != null)
      return collectible.GetDisplayName();
    EntityConfig config = EntityConfig.Get(tag);
    if (config != null)
      return level > 0 ? config.GetDisplayName(level) : config.GetDisplayName();
    return Main.GetInstance().miscMessagesMgr.GetWithLoc(TagName(tag));
  }

  public static string GetItemDisplayName(TagEnum item, bool withLevel = false, int level = 1)
  {
    string name = GetDisplayName(item, withLevel ? level : -1);
    // Non-troop items above level 1 get level.ToRoman() appended after a space; troops already
    // receive the level through their display name.
    return withLevel && level > 1 && !IsTroop(item) ? name + " " + level.ToRoman() : name;
  }

  public static string GetSaleItemDisplayName(TagEnum tag)
  {
    return GetItemDisplayName(tag);
  }

  public static string GetItemIcon(TagEnum tag, string key)
  {
    // Troops and spells use their level-1 unit or spell sprite.
    if (IsTroop(tag))
      return GetUnitSpriteName(tag, 1);
    if (IsSpell(tag))
      return GetSpellSpriteName(tag, 1);
    // Otherwise the icon is "icon_" plus the lowercased key, or the tag name when the key is
    // empty; for example, "Foo" gives "icon_foo".
    return "icon_" + (string.IsNullOrEmpty(key) ? TagName(tag) : key).ToLowerInvariant();
  }

  /// <summary>
  /// The ui image id of a unit's icon: unit_NAME[_NATION]_LEVEL.
  /// </summary>
  public static string GetUnitSpriteName(TagEnum type, int level, string nation = "")
  {
    // For example, tag "Archer", nation "Rome" and level 0 give "unit_archer_rome_1", since levels
    // below 1 are raised to 1.
    string id = "unit_" + TagName(type).ToLowerInvariant();
    if (!string.IsNullOrEmpty(nation))
      id += "_" + nation.ToLowerInvariant();
    return id + "_" + Math.Max(1, level);
  }

  public static string GetSpellSpriteName(TagEnum type, int level)
  {
    // Same pattern as units with the "spell_" prefix and no nation part.
    return "spell_" + TagName(type).ToLowerInvariant() + "_" + Math.Max(1, level);
  }

  public static string GetMysteryBoxDescription(TagEnum tag)
  {
    // Reads the localized "_desc" key for the box's tag name.
    return Main.GetInstance().miscMessagesMgr.GetWithLoc(TagName(tag) + "_desc");
  }

  public static string GetInventoryItemDescription(string key, int level)
  {
    string itemKey;
    // Strips the suffix, then looks in the entity config, then the collectible config, then the
    // localized "_desc" key of the stripped name.
    ParseInventoryKey(key, out itemKey);
    TagEnum tag = Tag.GetTagFromString(itemKey);
    EntityConfig config = EntityConfig.Get(tag);
    if (config != null)
      return config.GetDescription();
    CollectibleConfig collectible = CollectibleConfig.Get(tag);
    return collectible != null ? collectible.GetDescription() : Main.GetInstance().miscMessagesMgr.GetWithLoc(itemKey + "_desc");
  }

  // The player attacks, so the attacker's side has the player's colour.
  public static Color GetAttackerColor()
  {
    return GlobalVars.GoodGuyColor;
  }

  public static Color GetDefenderColor()
  {
    // The defender always gets BadGuyColor, the counterpart of the attacker's colour.
    return GlobalVars.BadGuyColor;
  }
}
