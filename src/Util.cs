using UnityEngine;
using System.Collections.Generic;
using System;

public static partial class Util
{
  public enum ButtonColor
  {
    Green,
    Blue,
    Red,
    Aqua
  }

  public static bool IsSupplyWagon(EntityController ec)
  {
    return ec.HasTag(TagEnum.supplywagon) ||
      ec.HasTag(TagEnum.uses_extended_supply_ai);
  }

  public static bool IsSupplyWagon(TagEnum entityID)
  {
    EntityConfig ec = EntityConfig.Get(entityID);

    return entityID == TagEnum.supplywagon ||
      ec.tagConfig.tags.Contains(463);
  }

  public static int GetLevelFromTechID(string techID)
  {
    try
    {
      // Expects four underscore-separated parts with the level last. Any other shape, a parse
      // failure or a null ID returns 1.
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

  public static TagEnum GetEmissaryForAge(int ageLevel)
  {
    // Ages with no emissary, such as 4, give none. GetAgeForEmissary is the inverse and gives -1
    // for anything else.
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

  public static void RequestAllianceTroops()
  {
    IList<EntityController> allianceGates =
      Main.GetInstance().tagQuery.Get(TagEnum.alliance_gate);

    // Only the first gate is checked. Below level 1 it must be repaired before troops can be
    // requested.
    if (allianceGates.Count > 0 && allianceGates[0].GetLevel() < 1)
    {
      GlobalMessage.Add(
        Main.GetInstance().miscMessagesMgr.GetWithLoc(
          "alliance_donate_repair_gate_error"));
      return;
    }

    // -1 means the player has no alliance. A free request is tried before one paid with crowns.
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

  public static List<EntityController> GetUnitsInCone(
    EntityController source,
    EntityController center,
    int arcAngle)
  {
    int sideAngle = arcAngle / 2;

    List<EntityController> enemyList = new List<EntityController>();
    foreach (EntityController enemy in
      Main.GetInstance().aoeManager.GetReceiversInRange(source, true)._foreach())
    {
      // An arc of 360 takes every receiver in range with no angle test. Otherwise the angle in
      // radians is turned into degrees and must be strictly under half the arc. The integer
      // halving turns 45 into 22.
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

      // Any other resource, crowns included, gets the crowns help text.
      return Main.GetInstance().miscMessagesMgr.GetWithLoc(
        "hud_crowns_help");
    }
    else if (IsCollectible(key))
    {
      CollectibleConfig collectibleConfig = CollectibleConfig.Get(key);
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

    // Also reached by museum currencies not listed above.
    return string.Empty;
  }

  public static string GetUniversityLeaderForCapstoneTech(
    TagEnum leaderTech)
  {
    Dictionary<int, MasterySkillConfig> skills =
      Main.gameConfig.masterySkills;

    foreach (KeyValuePair<int, MasterySkillConfig> e in skills._foreach())
    {
      MasterySkillConfig skill = e.Value;
      // Returns the first matching capstone in dictionary order, and an empty string when none
      // matches.
      if (skill.isCapstone && skill.target == leaderTech)
        return Main.gameConfig.masters[skill.masterId].GetDisplayedName();
    }

    return string.Empty;
  }

  public static void EnableButton(UIButton button, bool enabled)
  {
    if (enabled)
      GreenOutButton(button);
    else
      GrayOutButton(button);
  }

  public static void EnableButton(
    UIButton button,
    bool enabled,
    Util.ButtonColor color)
  {
    if (enabled)
    {
      // A colour outside the four cases leaves the sprites as they were.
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

  public static void GrayOutButton(UIButton button)
  {
    button.normalSprite = "ButtonDEAD";
    button.hoverSprite = "ButtonDEAD";
    button.pressedSprite = "ButtonDEAD";
  }

  public static void GreenOutButton(UIButton button)
  {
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

  public static void EnableOtherButton(UIButton button, bool enabled)
  {
    if (enabled)
      BlueOutOtherButton(button);
    else
      GrayOutOtherButton(button);
  }

  public static void GrayOutOtherButton(UIButton button)
  {
    // Unlike GrayOutButton, this also changes the sprite on the tween target.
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
    // disabledSprite is set too, so a disabled button still shows blue.
    button.disabledSprite = "ButtonDkBlue";
  }

  public static int GetTotalAttackBlessingsAvailable()
  {
    int count = 0;
    EntityController temple =
      Main.GetInstance().tagQuery.GetOne(TagEnum.temple);

    if (temple != null)
    {
      // Each recipe counts once if its first output is an attack blessing and it can be bought
      // now. Without a temple the count is 0.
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
    // Adds blessings already owned as entities to those that could be bought.
    return Util.GetTotalAttackBlessingsAvailable() +
      Main.GetInstance().tagQuery.Get(TagEnum.attack_blessing).Count;
  }

  public static bool CanPurchase(EntityController ec, RecipeConfig recipe)
  {
    // Stays NULL when the first output is not a boost.
    TagEnum useBoost = TagEnum.NULL;
    if (recipe.outputs[0].type == TagEnum.BOOST)
      useBoost = recipe.outputs[0].tag;

    int level = Util.GetMaxLevelBuilding(ec.entityId);

    // Owning the recipe's boost allows the purchase whatever the other checks say. A prereq of 0
    // means none is needed.
    bool canPurchase = (level >= recipe.minLevel &&
      ec.BoostCountCheck(recipe.name) &&
      ec.CoalitionCapCheck(recipe.name) &&
      ec.CoalitionCountCheck(recipe.name) &&
      (recipe.prereq == 0 ||
      Main.GetInstance().pm.GetTotalMaxStat(recipe.prereq) > 0)) ||
      ec.pm.HasBoost(useBoost);

    return canPurchase;
  }

  public static List<LootItem> GetSortedLootItemsByRollNum(
    List<LootItem> loot)
  {
    // This is the same list, not a copy, so the caller's list is sorted in place.
    List<LootItem> sortedLoot = loot;

    sortedLoot.Sort(
      (LootItem loot1, LootItem loot2) =>
      {
        // Sorts ascending by rollNum, then by chance. List.Sort is not stable, so items equal on
        // both may change order.
        int compare = loot1.rollNum.CompareTo(loot2.rollNum);

        if (compare == 0)
          compare = loot1.chance.CompareTo(loot2.chance);

        return compare;
      });

    return sortedLoot;
  }

  /// <summary>
  /// Decides whether anything lost in the last battle could be retrained. Queued troops and
  /// survivors are counted against capacity first, so only losses that still fit make the result
  /// true. Event troops are ignored throughout.
  /// </summary>
  public static bool HasRetrainable(
    Dictionary<TagEnum, FuzzedInt> troops,
    Dictionary<TagEnum, int> spentTroops,
    ClientModel clientModel)
  {
    Dictionary<TagEnum, int> survivors =
      clientModel.battleConsumptionHistory.GetSurvivors();

    // sum total troops in queues
    int totalTroops = 0;
    int totalAirTroops = 0;

    foreach (KeyValuePair<TagEnum, FuzzedInt> e in troops._foreach())
    {
      if (!Util.IsEventTroop(e.Key))
      {
        int queueCost =
          TroopConfig.GetQueueCost(
            e.Key,
            clientModel.GetNation(),
            clientModel.GetTroopLevel(e.Key));

        if (!TroopConfig.IsAir(e.Key))
          totalTroops += queueCost * e.Value.Get(ref TroopMgr.troopCountCoefficients);
        else
        {
                    // Air troops in the queue are counted by the helper's minimum tray count, not
                    // by the queued number. With no helper they add nothing.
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
      // A spent general counts when its health is below 100 percent or the defensive bonus is off.
      // Any spent mercenary counts. Neither is trimmed to capacity.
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
        if (spent.Value > 0)
        {
          return true;
        }
      }
      else
      {
        // subtract off survivor number
        int survivorCount = 0;
        if (survivors.ContainsKey(spent.Key))
          survivorCount = survivors[spent.Key];

        // Survivors are not retrained, so 6 spent with 2 survivors leaves 4.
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

            // Totals carry over between troop types, so capacity used by one type is gone for the
            // next. Example: capacity 100, total 90, cost 5 and 4 lost give 110; two are trimmed,
            // leaving 2, so the result is true.
            totalTroops += queueCost * modifiedCount;
            while (totalTroops >
              Main.GetInstance().troopMgr.GetTroopCapacityNoWarning(
                TagEnum.TROOPS))
            {
              // If the queue and survivors already exceed capacity, the count falls to zero or
              // below and this type cannot make the result true.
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
            while (totalAirTroops >
              Main.GetInstance().troopMgr.GetTroopCapacityNoWarning(
                TagEnum.AIR_TROOPS))
            {
              modifiedCount -= 1;
              totalAirTroops -= queueCost;
            }
          }

          if (modifiedCount > 0)
            return true;
        }
      }
    }

    return false;
  }

  public static bool RetrainBuildingAvailable()
  {
    // True when any one of these buildings exists and is not upgrading.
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
      // Forts are skipped here because CastleAvailable covers them.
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
    TroopLevelConfig tlevel =
      TroopConfig.GetLevelConfig(type, Main.GetInstance().pm.GetTroopLevel(type));
    int amount = tlevel.buildCostAmount;
    if (TroopConfig.IsSiege(type))
    {
      // The siege discount is a percentage and the cast truncates, so 199 at 15 percent gives 169.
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
    return tlevel.buildCostType;
  }

  /// <summary>
  /// A troopLevel of -1 means the player's current level for this troop.
  /// </summary>
  public static double GetBuildTime(TagEnum type, int troopLevel = -1)
  {
    PlayerModel pm = Main.GetInstance().pm;

    if (troopLevel == -1)
      troopLevel = pm.GetTroopLevel(type);

    double buildTime = TroopConfig.GetBuildTime(type, troopLevel);
    int blessingAmt = Util.GetTrainingTimeBlessingAmount(type, pm);
    // Each source below takes percentage points off what remains of 100 percent. They add; they do
    // not multiply.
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

    // The floor keeps the time at no less than MIN_TRAINING_TIME_BONUS_PERCENT of the base.
    remainingPercent = Mathf.Max(
      GlobalVars.MIN_TRAINING_TIME_BONUS_PERCENT,
      remainingPercent);

    // Example: a base of 600 s, a 20 percent blessing and a 10 percent reduction leave 70 percent,
    // which is 420 s.
    return (double)(buildTime * remainingPercent) / 100;
  }

  /// <summary>
  /// Sums boost amounts over every boost entity. Air troops take all three air boosts. Ground
  /// troops take the unit boost only when they are trained in barracks or oil barracks.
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
    EntityController castle = null;
    // Only the first castle that is not an event building is used.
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

    // With fewer than two generals counting this one, it is the first, which has no cost type, so
    // NULL is returned.
    if ((count + activeGenerals) > 1)
    {
      int upgradeLevel = TroopConfig.GetUpgradeLevel(type);
      return TroopConfig.GetBuildCostType(type, upgradeLevel);
    }

    return TagEnum.NULL;
  }

  public static double GetGeneralBuildTime(TagEnum type)
  {
    // Same castle choice as GetGeneralCostType.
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
  /// A general is free while the total in training plus active is under 2. The second costs the
  /// base amount. The third and later cost the base times thirdGeneralCostMultiplier.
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

      // Convert.ToInt32 rounds to nearest, with halves to even, where the other costs here
      // truncate. Example: 250 with a 10 percent oil discount gives 225.
      costAmount = Convert.ToInt32(costAmount * ((100f - gDiscount) / 100f));

      if (activeGenerals > 0)
      {
        if (totalCount >= 3)
          return (int)(costAmount * GlobalVars.thirdGeneralCostMultiplier);
        else if (totalCount >= 2)
          return costAmount;
      }
      else if (totalCount >= 2)
      {
        // With no active generals the tier follows indexCount alone.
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
    int toolLevel = Main.GetInstance().pm.GetSpellLevel(type);
    int spellAmount =
      SpellConfig.Get(type).GetSpellLevel(toolLevel).buildCostAmount;

    float discount =
      (100f - Main.GetInstance().pm.GetTotalStat(
        TagEnum.TECH_TACTICS_TRAIN_COST)) / 100f;

    // Truncates after the tactics discount, so 99 at 10 percent gives 89.
    return (int)(spellAmount * discount);
  }

  public static TagEnum GetSpellCostType(TagEnum type)
  {
    int toolLevel = Main.GetInstance().pm.GetSpellLevel(type);
    return SpellConfig.Get(type).GetSpellLevel(toolLevel).buildCostKey;
  }

  public static double GetSpellBuildTime(TagEnum type)
  {
    return SpellMgr.instance.GetBuildTime(type);
  }

  public static void CheckLogGeneralRetrainCrownCost(
    int amountOnButtonAll, int amountOnButtonGenerals, int amountCharged)
  {
    // A negative delta means the player was charged less than the button showed, and only that
    // case is logged. Each button is checked on its own, so one call can log twice.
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
    int cost = BuyoutCalculator.ConvertTimeToGems(
      Util.GetGeneralBuildTime(type), true);
    if (cost > 0)
    {
      // A nonzero gem cost stays at least 1 after dividing, so 3 with a divisor of 4 gives 1. Zero
      // stays zero.
      cost = Math.Max(1, cost / GlobalVars.GeneralCooldownCostDivisor());
    }
    return cost;
  }
}
