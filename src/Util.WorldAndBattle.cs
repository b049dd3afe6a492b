/*
 * Static helpers on the Util class, covering five areas. The instant retrain rebuilds the army,
 * generals, spells and mercenaries at once and charges resources and gems for them. Grid and
 * geometry helpers convert game positions to world cells, measure ranges and line of sight, and
 * search for free placement spots. Lookups read the player's buildings and the config upgrade
 * tables, and camera, fade and marker helpers run small coroutines on the main instance. Battle
 * helpers apply spell area effects, pick targets and trim waypoint paths. Almost every helper
 * reaches shared state through Main.GetInstance() (tag query, world, player model, managers), so
 * it assumes that instance and its world are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public static partial class Util
{
    /// <summary>
    /// Runs up to five steps in a fixed order: troops, generals, spells, the resource charge,
    /// mercenaries, and finally the gem charge. Each of the first four steps only runs when its
    /// building is available. Each of the troop, general and spell phases adds its costs to a
    /// per-phase bucket and to a running total. At the end of the phase, the part of the bucket
    /// above the player's current stock is converted to gems. When charge is true, the totals are
    /// then taken from stock (never below zero) and the accumulated gems are subtracted. The
    /// retrain lists are invalidated and saved whether or not anything was charged.
    /// </summary>
    public static void InstantRetrainAll(PlayerModel pm, bool charge = true)
    {
        // Only the spell phase adds to this. It is converted to gems once, after the spell loop.
        double total_spell_time = 0;

        //Resources to convert to Gems before retraining.
        FuzzedInt gem_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        // Per-phase buckets. At the end of each phase they are compared with the whole current
        // stock to find how much must be bought with gems. They are reset after the troop and
        // general phases, so each phase's shortfall is judged on its own costs only.
        FuzzedInt food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);

        //Track consumed resources for analytics.
        FuzzedInt total_food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        // Running totals across all phases, never reset. The charge block subtracts these from
        // stock and reports them to analytics, so they include the part already priced in gems.
        FuzzedInt total_gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt total_oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);

        // Troop phase: spawns every queued troop straight into the camps, sums its resource cost,
        // and sums its build time per kind of training building.
        if (TroopFactoryAvailable()) // Make troops instantly
        {
            // Maps troop type to count. Counts are read with ClientModel.amountCoefficients, while
            // the cost values use RetrainArmyWinController.retrainCoefficients.
            Dictionary<TagEnum, FuzzedInt> retrain = pm.GetRetrainArmy();

            // Build time is kept per building kind so it can later be shared out among the
            // buildings of that kind.
            double barracksBuildTime = 0;
            double factoryBuildTime = 0;
            double airportBuildTime = 0;

            foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
            {
                TagEnum costType = GetTroopCostType(pair.Key);
                int troopAmount = pair.Value.Get(ref ClientModel.amountCoefficients);
                // Unit cost times count, for example 12 troops at 25 each give 300 added to the
                // bucket of their cost type.
                int cost = GetTroopCostAmount(pair.Key) * troopAmount;

                // A cost type other than FOOD, GOLD or OIL is not added to any bucket, so it is
                // neither converted nor charged.
                if (costType == TagEnum.FOOD)
                {
                    total_food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_food_cost, cost);
                    food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, food_cost, cost);
                }
                else if (costType == TagEnum.GOLD)
                {
                    gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, gold_cost, cost);
                    total_gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_gold_cost, cost);
                }
                else if (costType == TagEnum.OIL)
                {
                    oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, oil_cost, cost);
                    total_oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_oil_cost, cost);
                }

                // The air test comes first, so a troop that is both air and factory counts toward
                // airport time.
                if (TroopConfig.IsAir(pair.Key))
                {
                    airportBuildTime += GetBuildTime(pair.Key) * troopAmount;
                }
                else if (TroopConfig.IsFactoryUnit(pair.Key))
                {
                    factoryBuildTime += GetBuildTime(pair.Key) * troopAmount;
                }
                else
                {
                    barracksBuildTime += GetBuildTime(pair.Key) * troopAmount;
                }

                // One entity per unit. Each is created at the matching instant factory and placed
                // in a camp, and the factory is updated after every spawn.
                for (int i = 0; i < troopAmount; i++)
                {
                    EntityController factory = GetInstantFactory(pair.Key);
                    AddTroopToSimulation(factory, pair.Key, TroopCampHelper.MethodToFormation.MOVE, true);
                    Main.GetInstance().UpdateEntity(factory);
                }

                // The per-type "train_<type>" lifetime stat is only counted once
                // STAT_FTUE_INITIAL_FINISHED is above zero.
                if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0)
                {
                    QuestMgr.AddLifetimeStat(Tag.GetTagFromString("train_" + Tag.GetStringFromTag(pair.Key)), troopAmount);
                }

                if (IsBarracksUnit(pair.Key) || TroopConfig.IsFactoryUnit(pair.Key))
                {
                    // train_troops gets the queue cost once per troop type, while
                    // event_train_troops gets the queue cost times the count.
                    QuestMgr.AddLifetimeStat(TagEnum.train_troops, TroopConfig.GetQueueCost(pair.Key, pm.GetTroopLevel(pair.Key)));
                    QuestMgr.AddLifetimeStat(TagEnum.event_train_troops, TroopConfig.GetQueueCost(pair.Key, pm.GetTroopLevel(pair.Key)) * troopAmount);
                }

                // The unique-troop event stat counts only types that HasNation reports for the
                // player's nation at the type's upgrade level.
                if (TroopConfig.HasNation(pair.Key, pm.GetNation(), TroopConfig.GetUpgradeLevel(pair.Key)))
                {
                    QuestMgr.AddLifetimeStat(TagEnum.event_train_unique_troops, TroopConfig.GetQueueCost(pair.Key, pm.GetTroopLevel(pair.Key)) * troopAmount);
                }

                if (TroopConfig.IsAir(pair.Key))
                {
                    QuestMgr.AddLifetimeStat(TagEnum.planes_trained, troopAmount);
                }
            } // Troop Retrain

            // Process Gem cost after we calculated the time.
            if (food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.FOOD))
            {
                // Gem conversion for the shortfall only. For example, a 500 food bucket against
                // 300 food held converts 200 food to gems. When the bucket is at or below stock,
                // nothing is added here.
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.FOOD), TagEnum.FOOD)
                    );
            }
            // Same shortfall rule for gold.
            if (gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.GOLD))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.GOLD), TagEnum.GOLD)
                    );
            }
            // Same shortfall rule for oil.
            if (oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.OIL))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.OIL), TagEnum.OIL)
                    );
            }

            //Clear out our "used" resources
            food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            // The buckets are reset so the general phase's shortfall is computed from its own
            // costs alone.
            gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);


            // The barracks time is split evenly over the barracks, and each share is converted to
            // gems separately. For example, 600 s with 2 barracks gives two conversions of 300 s.
            // With no barracks, the loop does not run and that time adds no gems.
            int num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(barracksBuildTime / num_barracks, false)
                    );
            }

            // The factory troop time is shared over the oil_barracks buildings in the same way.
            num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.oil_barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(factoryBuildTime / num_barracks, false)
                    );
            }

            // The air troop time is shared over the air_barracks buildings.
            num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.air_barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(airportBuildTime / num_barracks, false)
                    );
            }


            // total_spell_time is set back to zero here, so only the spell phase's sum is priced.
            total_spell_time = 0;
        }

        // General phase: uses the first castle that is not an event building.
        if (CastleAvailable()) //Make generals instantly
        {

            EntityController castle = null;

            // Event castles are skipped. If only event castles exist, castle stays null and no
            // generals are made.
            foreach (EntityController castle_candidate in Main.GetInstance().tagQuery.Get(TagEnum.castle))
            {
                if (!castle_candidate.IsEventBuilding())
                {
                    castle = castle_candidate;
                    break;
                }
            }    

            int num_generals_already_active = 0;

            if (castle != null)
            {
                num_generals_already_active = castle.GetActiveGenerals().Count;
            }

            // With no usable castle, the list is empty and the loop below does nothing. castle is
            // only dereferenced inside that loop.
            List<TagEnum> retrain = castle != null ? pm.GetRetrainGenerals() : new List<TagEnum>();

            //base off of our current active generals

            int retrainNum = 0;
            foreach (TagEnum tag in retrain)
            {
                // retrainNum starts at 1 for the first general and rises by one per general.
                // Together with the number already active, it lets each successive general be
                // priced differently.
                retrainNum++;
                TagEnum costType = GetGeneralCostType(tag, retrainNum);
                // The general cost helpers receive the castle, the general's position in this
                // batch and the count already active.
                int cost = GetGeneralCostAmount(castle, tag, costType, retrainNum, num_generals_already_active);

                if (costType == TagEnum.FOOD)
                {
                    total_food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_food_cost, cost);
                    food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, food_cost, cost);
                }
                else if (costType == TagEnum.GOLD)
                {
                    gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, gold_cost, cost);
                    total_gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_gold_cost, cost);
                }
                else if (costType == TagEnum.OIL)
                {
                    oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, oil_cost, cost);
                    total_oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_oil_cost, cost);
                }

                // Every general also adds its own buyout gem price, on top of any shortfall
                // conversion below.
                gem_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, gem_cost, GetGeneralBuyoutCost(tag));
                AddTroopToSimulation(castle, tag, TroopCampHelper.MethodToFormation.MOVE, true);

                // The cooldown is finished before the castle is updated, so the saved castle has
                // the general ready.
                castle.FinishGeneralCooldown(tag);
                Main.GetInstance().UpdateEntity(castle);

                if (IsGeneral(tag))
                {
                    // Called once per currently active general, each time a general is added. The
                    // garrison built here is cleared and refilled after the loop.
                    for (int i = 0; i < castle.GetActiveGenerals().Count; i++)
                    {
                        // hack so we actually get them
                        castle.CreateGarrisonedDefender();
                    }

                    QuestMgr.AddLifetimeStat(TagEnum.train_general, 1);
                }
                if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0)
                {
                    QuestMgr.AddLifetimeStat(Tag.GetTagFromString("train_" + Tag.GetStringFromTag(tag)), 1);
                }
            }

            // We need to delete them first so the FillGarrison will be able to properly add them all back
            if (castle != null)
            {
                // The garrison is emptied and then filled once from the final set of generals.
                castle.RemoveAllGarrisonedDefenders();
                castle.FillGarrisonWithDefenders();
            }

            // Process Gem cost after we calculated the time.
            if (food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.FOOD))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.FOOD), TagEnum.FOOD)
                    );
            }
            if (gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.GOLD))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.GOLD), TagEnum.GOLD)
                    );
            }
            if (oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.OIL))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.OIL), TagEnum.OIL)
                    );
            }

            //Clear out our "used" resources
            food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            // The buckets are reset so the spell phase starts from zero.
            gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        }

        // Spell phase: refills the missile silo or adds the spells to inventory, and prices the
        // total spell build time in gems.
        if (SpellFactoryAvailable()) // Make spells instantly
        {
            Dictionary<TagEnum, FuzzedInt> retrain = pm.GetRetrainSpells();

            foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
            {
                int cost = 0;
                TagEnum costType;

                // The offensive missile is not added to inventory. Its cost is the silo's fill
                // cost, always in oil, and FreeFill refills the silo. No build time is added for
                // it.
                if (pair.Key == TagEnum.offensive_missile)
                {
                    // Get the refill cost
                    EntityController silo = Main.GetInstance().tagQuery.GetOne(TagEnum.tower_silo);
                    // One tower_silo is looked up by GetOne and used for the fill cost and the
                    // refill.
                    cost = silo.GetFillCost();
                    costType = TagEnum.OIL;
                    silo.FreeFill();
                }
                else
                {
                    costType = GetSpellCostType(pair.Key);
                    cost = GetSpellCostAmount(pair.Key) * pair.Value.Get(ref ClientModel.amountCoefficients);
                    // Build time times count, converted to gems once after the loop.
                    total_spell_time += GetSpellBuildTime(pair.Key) * pair.Value.Get(ref ClientModel.amountCoefficients);

                    // One inventory entry is added per unit counted.
                    for (int i = 0; i < pair.Value.Get(ref ClientModel.amountCoefficients); i++)
                    {
                        pm.AddToSpellInventory(pair.Key);
                    }
                }

                if (costType == TagEnum.FOOD)
                {
                    total_food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_food_cost, cost);
                    food_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, food_cost, cost);
                }
                else if (costType == TagEnum.GOLD)
                {
                    gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, gold_cost, cost);
                    total_gold_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_gold_cost, cost);
                }
                else if (costType == TagEnum.OIL)
                {
                    oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, oil_cost, cost);
                    total_oil_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, total_oil_cost, cost);
                }
            }

            // The spell time is converted in one piece, not split across factories, and is added
            // even when it is zero.
            gem_cost = FuzzedInt.CreateAndAdd(
                ref RetrainArmyWinController.retrainCoefficients,
                gem_cost,
                BuyoutCalculator.ConvertTimeToGems(total_spell_time, false)
                );

            // Process Gem cost after we calculated the time.
            if (food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.FOOD))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.FOOD), TagEnum.FOOD)
                    );
            }
            if (gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.GOLD))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.GOLD), TagEnum.GOLD)
                    );
            }
            if (oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0 && oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > pm.GetTotalStat(TagEnum.OIL))
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertResourcesToGems(oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) - pm.GetTotalStat(TagEnum.OIL), TagEnum.OIL)
                    );
            }
        }

        // Resource charge. For each resource, the full total is subtracted when stock covers it.
        // Otherwise the whole stock is removed, since the excess was already priced in gems. For
        // example, 500 food due with 300 held subtracts 300.
        if (charge)
        {
            //Charge for our resources
            if (total_food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0)
            {
                // Stock before subtraction, passed to the analytics event.
                int actionHolder = pm.GetTotalStat(TagEnum.FOOD);
                if (total_food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) <= pm.GetTotalStat(TagEnum.FOOD))
                {
                    pm.SimSubtract(TagEnum.FOOD, total_food_cost.Get(ref RetrainArmyWinController.retrainCoefficients));
                }
                else
                {
                    if (pm.GetTotalStat(TagEnum.FOOD) > 0)
                    {
                        pm.SimSubtract(TagEnum.FOOD, pm.GetTotalStat(TagEnum.FOOD));
                    }
                }
                // The spend event reports the full total, even when less than that was taken from
                // stock.
                Analytics.Platform.SpendEvent("instant", "army_retrain", "all_button", TagEnum.FOOD, total_food_cost.Get(ref RetrainArmyWinController.retrainCoefficients), string.Empty, 0, 0, actionHolder, 0, null);
            }
            if (total_gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0)
            {
                int actionHolder = pm.GetTotalStat(TagEnum.GOLD);

                if (total_gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients) <= pm.GetTotalStat(TagEnum.GOLD))
                {
                    pm.SimSubtract(TagEnum.GOLD, total_gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients));
                }
                else
                {
                    if (pm.GetTotalStat(TagEnum.GOLD) > 0)
                    {
                        pm.SimSubtract(TagEnum.GOLD, pm.GetTotalStat(TagEnum.GOLD));
                    }
                }
                Analytics.Platform.SpendEvent("instant", "army_retrain", "all_button", TagEnum.GOLD, total_gold_cost.Get(ref RetrainArmyWinController.retrainCoefficients), string.Empty, 0, 0, actionHolder, 0, null);
            }
            if (total_oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0)
            {
                int actionHolder = pm.GetTotalStat(TagEnum.OIL);

                if (total_oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients) <= pm.GetTotalStat(TagEnum.OIL))
                {
                    pm.SimSubtract(TagEnum.OIL, total_oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients));
                }
                else
                {
                    if (pm.GetTotalStat(TagEnum.OIL) > 0)
                    {
                        pm.SimSubtract(TagEnum.OIL, pm.GetTotalStat(TagEnum.OIL));
                    }
                }
                Analytics.Platform.SpendEvent("instant", "army_retrain", "all_button", TagEnum.OIL, total_oil_cost.Get(ref RetrainArmyWinController.retrainCoefficients), string.Empty, 0, 0, actionHolder, 0, null);
            }
        }

        // Mercenary phase: runs after the resource charge. Its material shortfall is added to
        // gem_cost and is paid in the final gem step.
        if (MercCampAvailable())//Make Mercenaries instantly
        {
            // A zero entry for every trade good plus GEMS. The += below uses the indexer, so every
            // recipe input tag must be one of these keys.
            Dictionary<TagEnum, int> combinedMaterialCost = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
            foreach (TagEnum tag in GlobalVars.tradeGoodTypes)
            {
                combinedMaterialCost.Add(tag, 0);
            }
            combinedMaterialCost.Add(TagEnum.GEMS, 0);


            // Maps mercenary type to count, read with ClientModel.amountCoefficients.
            Dictionary<TagEnum, FuzzedInt> retrain = pm.GetRetrainMercenaries();

            // Find a non-event Mercenary Camp
            EntityController mercCamp = null;
            foreach (EntityController mc in Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp))
            {
                if (!mc.IsEventBuilding())
                {
                    mercCamp = mc;
                    break;
                }
            }   

            // Without a camp that is not an event building, no mercenaries are made and no
            // material cost is added.
            if (mercCamp != null)
            {
                List<string> armyBlockRecipesToBeMade = new List<string>();

                foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
                {
                    // The recipe comes from the chosen camp for this mercenary type. Its inputs
                    // for one run are added once per block.
                    RecipeConfig recipeConfig = mercCamp.GetMercenaryRecipe(pair.Key);

                    int maxRecipeCost = TroopConfig.GetMercenaryCost(pair.Key);
                    // A type whose single unit costs at least a block makes one recipe run per
                    // unit. Smaller types are pooled. For example, if MercArmyBlockSize were 10, 7
                    // units costing 3 each give 21 / 10 = 2 blocks, and the remainder of 1 adds a
                    // third.
                    if (maxRecipeCost >= GlobalVars.MercArmyBlockSize)
                    {
                        for (int i = 0; i < pair.Value.Get(ref ClientModel.amountCoefficients); ++i)
                        {
                            armyBlockRecipesToBeMade.Add(recipeConfig.name);
                            foreach (DeltaConfig deltaConfig in recipeConfig.GetInputs(1))
                            {
                                combinedMaterialCost[deltaConfig.tag] += deltaConfig.amount.Get(ref DeltaConfig.deltaCoefficients);
                            }
                        }
                    }
                    else //Small armies need to sometimes combined to make the required amount only created 1 block. So Make as many blocks as needed for the required mercenaries.
                    {
                        int blocksNeeded = (pair.Value.Get(ref ClientModel.amountCoefficients) * TroopConfig.GetMercenaryCost(pair.Key)) / GlobalVars.MercArmyBlockSize;
                        if ((pair.Value.Get(ref ClientModel.amountCoefficients) * TroopConfig.GetMercenaryCost(pair.Key)) % GlobalVars.MercArmyBlockSize > 0)
                        {
                            blocksNeeded++;
                        }
                        for (int i = 0; i < blocksNeeded; ++i)
                        {
                            armyBlockRecipesToBeMade.Add(recipeConfig.name);
                            foreach (DeltaConfig deltaConfig in recipeConfig.GetInputs(1))
                            {
                                combinedMaterialCost[deltaConfig.tag] += deltaConfig.amount.Get(ref DeltaConfig.deltaCoefficients);
                            }
                        }
                    }
                }

                // The materials to put into the player's stock before the recipes start.
                List<KeyValuePair<TagEnum, int>> materialsNeeded = new List<KeyValuePair<TagEnum, int>>();

                if (charge)
                {

                    foreach (KeyValuePair<TagEnum, int> mat_pair in combinedMaterialCost)
                    {
                        // Only the part above stock is paid. For example, needing 8 of a good
                        // while holding 5 adds 3 times that good's crown value in gems and records
                        // 3 to add. A GEMS shortfall is added to the gem cost one to one.
                        if (mat_pair.Value > 0 && mat_pair.Value > pm.GetTotalStat(mat_pair.Key))
                        {
                            if (mat_pair.Key != TagEnum.GEMS)
                            {
                                //Special Conversion for Crowns
                                gem_cost = FuzzedInt.CreateAndAdd(
                                    ref RetrainArmyWinController.retrainCoefficients,
                                    gem_cost,
                                    Collectible.GetCrownValue(mat_pair.Key) * (mat_pair.Value - pm.GetTotalStat(mat_pair.Key))
                                    );
                                materialsNeeded.Add(new KeyValuePair<TagEnum, int>(mat_pair.Key, mat_pair.Value - pm.GetTotalStat(mat_pair.Key)));
                            }
                            else
                            {
                                gem_cost = FuzzedInt.CreateAndAdd(
                                    ref RetrainArmyWinController.retrainCoefficients,
                                    gem_cost,
                                    mat_pair.Value - pm.GetTotalStat(mat_pair.Key));
                            }
                        }
                    }
                }
                else
                {
                    //Add the required materials without charging for it
                    foreach (KeyValuePair<TagEnum, int> mat_pair in combinedMaterialCost)
                    {
                        // Uncharged: every positive non-gem material need is added in full, not
                        // just the shortfall, and nothing is priced.
                        if (mat_pair.Value > 0 && mat_pair.Key != TagEnum.GEMS)
                        {
                            materialsNeeded.Add(mat_pair);
                        }
                    }
                }


                // Make sure we have all the materials we need
                foreach (KeyValuePair<TagEnum, int> mat_pair in materialsNeeded)
                {
                    // The materials are added to stock before any recipe delivery starts. When
                    // charging, the earn event reports the stock and cap after the add.
                    pm.SimAdd(mat_pair.Key, mat_pair.Value);
                    if (charge)
                    {
                        int afterStage = pm.GetTotalStat(mat_pair.Key);
                        int afterCap = pm.GetTotalMaxStat(mat_pair.Key);
                        Analytics.Platform.EarnEvent("buy", "rare", "retrain_mercenaries", mat_pair.Key,
                            mat_pair.Value, mat_pair.Value, 0, 0, 0,
                            Tag.GetStringFromTag(mercCamp.entityId), mercCamp.GetLevel(), 0, 1, afterStage, afterCap);
                    }
                }

                // One delivery per block, in the order the blocks were listed, with repeated names
                // started repeatedly.
                foreach (string produceRec in armyBlockRecipesToBeMade)
                {
                    mercCamp.StartRecipeDelivery(produceRec);
                }
            }
        }

        // All gems gathered by every phase are subtracted in one step. The stock beforehand is
        // reported to analytics.
        if (charge)
        {
            int gemHolder = pm.GetTotalStat(TagEnum.GEMS);
            pm.SimSubtract(TagEnum.GEMS, gem_cost.Get(ref RetrainArmyWinController.retrainCoefficients));
            Analytics.Platform.SpendEvent("instant", "army_retrain", "all_button", TagEnum.GEMS, gem_cost.Get(ref RetrainArmyWinController.retrainCoefficients), string.Empty, 0, 0, gemHolder, 0, null);
        }

        // All four retrain lists are invalidated, and the state is saved before the retrain window
        // closes.
        pm.InvalidateRetrainArmy();
        pm.InvalidateRetrainGenerals();
        pm.InvalidateRetrainMercenaries();
        pm.InvalidateRetrainSpells();

        Main.GetInstance().SavePlayerState();
        WinMgr.GetInstance().HideRetrainArmyWin();
        Main.GetInstance().inputHandler.DoUnselect();

        WinMgr.GetInstance().UpdateWorldWarHudRetrainButton();
        // The world war donate window, if open, regathers troops so it shows the newly made army.
        if (WinMgr.GetInstance().IsWorldWarDonateTroopsWinActive())
        {
            Main.GetInstance().troopMgr.GatherTroops();
            WinMgr.GetInstance().worldWarDonateTroopsWin.UpdateSlots();
        }
    }


    /// <summary>
    /// Only raises InstantRetrainPending on Main. It does not perform the retrain.
    /// </summary>
    public static void OnRetrainRewarded()
    {
        Main.GetInstance().InstantRetrainPending = true;
    }

    /// <summary>
    /// Returns true when the held count plus amount would exceed the archive's consumable limit. It
    /// outputs the first inventory entry with the same id and level, or null. For example, 8 held
    /// plus 3 against a limit of 10 gives true. An item not yet in the inventory always gives
    /// false, whatever the amount.
    /// </summary>
    public static bool ArchiveOverCapacityCheck(TagEnum consumableTag, int level, int amount, out Consumable consumable)
    {
        consumable = null;

        int total_limit = 0;

        EntityController archive = Main.GetInstance().tagQuery.GetOneByEntityId(TagEnum.archive);


        // With no archive entity, the limit is read from the archive config at level 0.
        if (archive == null) //If no unique entityController exists, get the archive's UH config instead.
        {
            total_limit = UpgradeHelperConfig.GetTotalAmountNonPersistentItemAtLevel(EntityConfig.Get(TagEnum.archive).upgradeHelperConfig, TagEnum.consumable_limit, 0);
        }
        else
        {
            total_limit = archive.m_stats.Get(TagEnum.consumable_limit);
        }



        foreach (KeyValuePair<Consumable, int> archive_pair in Main.GetInstance().player.GetArchiveInventory())
        {
            if (archive_pair.Key.id == consumableTag && archive_pair.Key.level == level)
            {
                consumable = archive_pair.Key;
                if(archive_pair.Value + amount > total_limit)
                {
                    return true;
                }
                break;
            }
        }

        return false;
    }


    /// <summary>
    /// -1 means no battle entity. Otherwise the deployed troops are searched in order and the first
    /// with a matching battleId is returned.
    /// </summary>
    public static EntityController FindBattleEntity(int battleId)
    {
        if (battleId == -1)
        {
            return null;
        }
        foreach (EntityController troop in Main.GetInstance().battleMgr.GetDeployedTroops())
        {
            if (troop.battleId == battleId)
            {
                return troop;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the citizen reduction tech stat for forts or for spell factories and war academies,
    /// and 0 for every other building.
    /// </summary>
    public static int GetCitizenDiscount(TagEnum entityId)
    {
        int reduction = 0;
        if (entityId == TagEnum.fort)
        {
            reduction = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_REDUCE_CITIZEN_FORT);
        }
        if ((entityId == TagEnum.spell_factory) || (entityId == TagEnum.war_academy))
        {
            reduction = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_REDUCE_CITIZEN_WAR_ACADEMY);
        }
        return reduction;
    }

    /// <summary>
    /// Non-legendary artifacts are never duplicates. When original_artifact is the same legendary,
    /// swapping it for itself is allowed. Otherwise the result is true if any active artifact in
    /// any wing, category or region is the same legendary.
    /// </summary>
    public static bool IsLegendaryDuplicate(Artifact new_artifact, Artifact original_artifact = null)
    {
        if (new_artifact.category == ArtifactCategory.LEGENDARY)
        {
            if (original_artifact != null && original_artifact.category == ArtifactCategory.LEGENDARY && Artifact.AreArtifactsTheSame(original_artifact, new_artifact))
            {
                return false;
            }

            List<Artifact> activeArts = Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL);

            foreach (Artifact art in activeArts)
            {
                if (art.category == ArtifactCategory.LEGENDARY && Artifact.AreArtifactsTheSame(art, new_artifact))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Appends one info bar per extra XML line of the troop's entity whose level equals troopLevel
    /// and whose group type matches. Lines grouped at the bottom are added regardless of sorting
    /// type. Other groups also need the sorting type to match. The line's title goes to subtitle
    /// and its body to title.
    /// </summary>
    public static void InsertExtraXML(List<InfoBarData> infoBarDataList, TroopConfig node, int troopLevel, ExtraXmlLine.EGroupType targetGroupType, ExtraXmlLine.ESortingType targetSortType = ExtraXmlLine.ESortingType.after)
    {
        EntityConfig entity = EntityConfig.Get(node.entityId);
        if (entity != null)
        {
            if (entity.extraXMLConfig != null)
            {
                foreach (ExtraXmlLine line in entity.extraXMLConfig.lines)
                {
                    if (line.level == troopLevel)
                    {
                        // only add if matched grouptype
                        bool bItemToAdd = false;// init
                        if (line.groupType == targetGroupType)
                        {
                            if (line.groupType == ExtraXmlLine.EGroupType.bottom) //no grouping inserted at bottom
                            {
                                bItemToAdd = true;
                            }
                            else if (line.sortingType == targetSortType)
                            {
                                bItemToAdd = true;
                            }
                        }
                        if (bItemToAdd)
                        {
                            InfoBarData infoData = new InfoBarData()
                            {
                                spriteId = line.iconId,
                                subtitle = line.GetTitle(),
                                title = line.GetBody()
                            };
                            infoBarDataList.Add(infoData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the manual's cost for the entity's next level, wrapped in a one-entry dictionary.
    /// When the manual does not cover the entity, or the cost is not positive, it logs an error and
    /// returns null.
    /// </summary>
    public static Dictionary<Consumable, int> GetSingleUpgradeManualCost(EntityController entity, Consumable manual)
    {
        if (manual.GetConfig().IsEntityIncluded(entity))
        {
            int cost = manual.GetConfig().GetCostForLevel(entity.GetLevel() + 1);
            if (cost > 0)
            {
                return new Dictionary<Consumable, int>()
                {
                    { manual, cost },
                };
            }
        }
        DBG.Log("Unabled to get " + Tag.GetStringFromTag(manual.id) + " cost of entity " + Tag.GetStringFromTag(entity.entityId), DBG.LogSeverity.ERROR);
        return null;
    }

    /// <summary>
    /// Compares the inner id.id with the battle's attacker model. Returns false for a null model or
    /// when there is no battle manager.
    /// </summary>
    public static bool IsPlayerModelTheAttacker(PlayerModel pm)
    {
        if (pm != null && Main.GetInstance().battleMgr != null)
        {
            return pm.id.id == Main.GetInstance().battleMgr.GetAttackerModel().id.id;
        }
        return false;
    }

    /// <summary>
    /// Same comparison as above, against the defender model.
    /// </summary>
    public static bool IsPlayerModelTheDefender(PlayerModel pm)
    {
        if (pm != null && Main.GetInstance().battleMgr != null)
        {
            return pm.id.id == Main.GetInstance().battleMgr.GetDefenderModel().id.id;
        }

        return false;
    }

    /// <summary>
    /// Picks one of three localized texts: free when both costs are zero or less, one resource when
    /// only one is positive, or two. For example, A costing 0 and B costing 50 formats "50" with
    /// B's icon.
    /// </summary>
    public static string GetInstantBuyoutConfirmText(TagEnum resourceA, int resourceACost, TagEnum resourceB, int resourceBCost)
    {
        if ((resourceACost <= 0) && (resourceBCost <= 0))
        {
            return Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free");
        }

        string message;

        //One resource is zero
        if ((resourceACost <= 0) || (resourceBCost <= 0))
        {
            int cost = resourceACost > 0 ? resourceACost : resourceBCost;
            TagEnum resourceType = resourceACost > 0 ? resourceA : resourceB;

            message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body");
            return string.Format(message, NumericFormatter.ToDelimitedString(cost), UIMarkup.GetResourceTextIcon(resourceType));
        }

        message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_two");
        return string.Format(message, NumericFormatter.ToDelimitedString(resourceACost), UIMarkup.GetResourceTextIcon(resourceA), NumericFormatter.ToDelimitedString(resourceBCost), UIMarkup.GetResourceTextIcon(resourceB));
    }

    /// <summary>
    /// Builds a list message: the leading positive entries go into the list and the final entry
    /// becomes the second format argument. For example, GOLD 100, FOOD 50, GEMS 5 in that order
    /// gives the list "100&lt;gold&gt; 50&lt;food&gt;" and the last part "5&lt;gems&gt;".
    /// </summary>
    public static string GetInstantBuyoutConfirmText(Dictionary<TagEnum, int> costs, bool includeCostsWithZero = false)
    {
        string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_list");

        //Building a list of items in the message.

        StringBuilder costStringBuilder = new StringBuilder();
        int count = 0;
        string gems = null;

        // Entries are read in the order Extensions._foreach yields them, which decides which entry
        // comes last.
        foreach (KeyValuePair<TagEnum, int> pair in Extensions._foreach(costs))
        {
            // The text is only replaced for a positive value, or a zero when includeCostsWithZero
            // is set. Otherwise it keeps the previous entry's text.
            if (pair.Value > 0 || (pair.Value == 0 && includeCostsWithZero))
            {
                gems = string.Format("{0}{1}", NumericFormatter.ToDelimitedString(pair.Value), UIMarkup.GetResourceTextIcon(pair.Key));
            }

            // The loop stops on the final entry before appending it, so that entry's text is only
            // used as the second argument.
            if (count >= (costs.Count - 1))
            {
                break;
            }

            if (pair.Value > 0)
            {
                costStringBuilder.Append(gems);
                // A space follows every listed entry except the one at index Count - 2, which is
                // the last to be appended.
                if(count != (costs.Count - 2))
                    costStringBuilder.Append(" ");
            }

            count++;
        }

        return string.Format(message, costStringBuilder.ToString(), gems);
    }

    /// <summary>
    /// Formats one or two costs, each coloured white when the player holds enough and in the error
    /// colour when not. BUILDERS are checked against free citizens, not a stat. Resource A is shown
    /// only when its cost is positive or showZero is set.
    /// </summary>
    public static string GetCostButtonText(TagEnum resourceA, int resourceACost, TagEnum resourceB = TagEnum.NULL, int resourceBCost = -1, bool showZero = false)
    {
        StringBuilder message = new StringBuilder();

        int num_free_builders = Main.GetInstance().citizenManager.GetNumCitizensAvailable();

        int totalResourceA = Main.GetInstance().pm.GetTotalStat(resourceA);
        if (resourceA == TagEnum.BUILDERS)
        {
            totalResourceA = num_free_builders;
        }
        bool resourceA_enough = totalResourceA >= resourceACost;
        if (resourceACost > 0 || showZero)
        {
            message.Append(NumericFormatter.ToDelimitedString(resourceACost).Colorized(resourceA_enough ? UIMarkup.white : UIMarkup.errorColor));
            message.Append(UIMarkup.GetResourceTextIcon(resourceA));
        }

        // The second cost is added only when a real resource and a positive cost are given.
        if (resourceB == TagEnum.NULL || resourceBCost <= 0)
        {
            return message.ToString();
        }

        message.Append(" ");

        int totalResourceB = Main.GetInstance().pm.GetTotalStat(resourceB);
        if (resourceB == TagEnum.BUILDERS)
        {
            totalResourceB = num_free_builders;
        }
        bool resourceB_enough = totalResourceB >= resourceBCost;

        message.Append(NumericFormatter.ToDelimitedString(resourceBCost).Colorized(resourceB_enough ? UIMarkup.white : UIMarkup.errorColor));
        message.Append(UIMarkup.GetResourceTextIcon(resourceB));

        return message.ToString();
    }

    /// <summary>
    /// The sale item tagged GEMS is the crowns item. Returns the first one found, or null.
    /// </summary>
    public static SaleItem GetCrownsSaleItem(List<SaleItem> items)
    {
        foreach (SaleItem item in items)
        {
            if (item.tag == TagEnum.GEMS)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the config with the lowest priority number among passes the player has no daily login
    /// bonus for. On ties, the first one iterated is kept, and the result is null when none
    /// qualifies.
    /// </summary>
    public static TreasurePassEventConfig GetHighestPriorityTreasurePassConfig()
    {
        TreasurePassEventConfig config = null;
        int priorityScore = int.MaxValue;

        foreach (var tpConfigPair in Main.gameConfig.treasurePassEventConfigs)
        {
            if (tpConfigPair.Value.priority < priorityScore &&
                !Main.GetInstance().pm.sm.HasDailyLoginBonus(tpConfigPair.Key)) //If we hit here, they must not own it.
            {
                priorityScore = tpConfigPair.Value.priority;
                config = tpConfigPair.Value;
            }
        }
        return config;
    }

    // ======================================================================
    // World cells and geometry
    private static World TheWorld()
    {
        // All grid helpers below go through the world held by the main instance.
        return Main.GetInstance().GetWorld();
    }

    /// <summary>
    /// Converts a game position to integer world cell coordinates, with z set to 0.
    /// </summary>
    public static Vector3 GetWorldCoordinatesOfPosition(Vector3 position)
    {
        World world = TheWorld();
        return new Vector3(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), 0f);
    }

    public static Vector3 GetWorldCoordinatesOfEntity(EntityController ec)
    {
        return GetWorldCoordinatesOfPosition(ec.isobody.position);
    }

    public static Vector3 GetGameCoordinatesOfPosition(Vector3 worldCell)
    {
        return TheWorld().WorldPosToGamePos(worldCell);
    }

    /// <summary>
    /// Converts the cell coordinates back to a game position through the world.
    /// </summary>
    public static Vector3 WorldToGame(int worldX, int worldY)
    {
        return GetGameCoordinatesOfPosition(new Vector3(worldX, worldY, 0f));
    }

    /// <summary>
    /// A partly blocked cell is stood in on its open side: half a cell away from the blocked side.
    /// </summary>
    public static void GetPositionOffset(int worldX, int worldY, out float offsetX, out float offsetY)
    {
        offsetX = 0f;
        offsetY = 0f;
        World world = TheWorld();
        if (!world.IsValid(worldX, worldY))
            return;
        // Each partial code moves the point half a cell away from its blocked side. Opposite codes
        // on one axis cancel: PosX and NegX together give 0.
        if (world.HasCode(worldX, worldY, World.GridCode.PartialPosX)) offsetX -= 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialNegX)) offsetX += 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialPosY)) offsetY -= 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialNegY)) offsetY += 0.5f;
    }

    /// <summary>
    /// Drops the height so distances are measured on the ground plane.
    /// </summary>
    public static Vector3 V2D(Vector3 v)
    {
        return new Vector3(v.x, v.y, 0f);
    }

    /// <summary>
    /// Snaps each component to the nearest multiple of step.
    /// </summary>
    public static Vector3 ClampV3(Vector3 v, float step = 0.5f)
    {
        // A step of zero or less returns v unchanged, avoiding a division by zero. For example,
        // 1.3 with step 0.5 gives Round(2.6) * 0.5 = 1.5.
        if (step <= 0f)
            return v;
        return new Vector3(Mathf.Round(v.x / step) * step, Mathf.Round(v.y / step) * step, Mathf.Round(v.z / step) * step);
    }

    /// <summary>
    /// Puts an entity on the grid: odd sizes centre on a cell, even sizes on a cell corner; and
    /// inside the map.
    /// </summary>
    public static Vector3 EntityClamp(EntityController ec, Vector3 position)
    {
        Vector3 box = ec.isobody.box;
        float half = TheWorld().GetHalfGameMapSize();
        // For example, a 3-wide box at x 4.7 goes to Floor(4.7) + 0.5 = 4.5, and a 2-wide box goes
        // to Round(4.7) = 5.
        float x = ((int)box.x % 2 == 1) ? Mathf.Floor(position.x) + 0.5f : Mathf.Round(position.x);
        float y = ((int)box.y % 2 == 1) ? Mathf.Floor(position.y) + 0.5f : Mathf.Round(position.y);
        // Keeps the whole footprint inside the map. With a half size of 20 and a 3-wide box, x
        // stays within -18.5 to 18.5.
        x = Mathf.Clamp(x, -half + box.x * 0.5f, half - box.x * 0.5f);
        y = Mathf.Clamp(y, -half + box.y * 0.5f, half - box.y * 0.5f);
        return new Vector3(x, y, position.z);
    }

    /// <summary>
    /// The angle in radians at center between the directions to a and to b (in the ground plane).
    /// </summary>
    public static float AngleBetweenPoints(Vector3 center, Vector3 a, Vector3 b)
    {
        Vector2 da = new Vector2(a.x - center.x, a.y - center.y);
        Vector2 db = new Vector2(b.x - center.x, b.y - center.y);
        // When either point lies almost on the centre, the direction is undefined and 0 is
        // returned.
        if (da.sqrMagnitude < 1e-8f || db.sqrMagnitude < 1e-8f)
            return 0f;
        // The clamp keeps rounding error from pushing the dot product past ±1, which would make
        // Acos return NaN. The result lies between 0 and π.
        float cos = Mathf.Clamp(Vector2.Dot(da.normalized, db.normalized), -1f, 1f);
        return Mathf.Acos(cos);
    }

    public static float GetDistanceFromObjectBoundry(EntityController target, Vector3 point)
    {
        Bounds bounds = target.isobody.GetBounds();
        // The distance is 0 on an axis where the point lies within the bounds, otherwise the gap
        // to the nearer edge. For example, bounds from 0 to 2 and x = 5 give dx = 3. Height is
        // ignored.
        float dx = Mathf.Max(0f, Mathf.Max(bounds.min.x - point.x, point.x - bounds.max.x));
        float dy = Mathf.Max(0f, Mathf.Max(bounds.min.y - point.y, point.y - bounds.max.y));
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Distance from a point to a square object of the given half size around its center.
    /// </summary>
    public static float GetDistanceFromObjectBoundry(float extent, Vector3 center, Vector3 point)
    {
        // Same gap rule for a square of half size extent around center.
        float dx = Mathf.Max(0f, Mathf.Abs(point.x - center.x) - extent);
        float dy = Mathf.Max(0f, Mathf.Abs(point.y - center.y) - extent);
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    public static float GetDistanceFromObjectBoundry(EntityController target, EntityController from)
    {
        return GetDistanceFromObjectBoundry(target, from.isobody.position);
    }

    /// <summary>
    /// False for a null target, otherwise the boundary distance in the ground plane.
    /// </summary>
    public static bool RangeCheck(float range, Vector3 position, EntityController target)
    {
        return target != null && GetDistanceFromObjectBoundry(target, position) <= range;
    }

    /// <summary>
    /// Whether two game positions are within range of each other on the ground plane.
    /// </summary>
    public static bool RangeCheck(float range, Vector3 position, Vector3 target)
    {
        float dx = target.x - position.x;
        float dy = target.y - position.y;
        // Squared values are compared, so no square root is taken.
        return dx * dx + dy * dy <= range * range;
    }

    public static bool AttackerRangeCheck(EntityController target, EntityController attacker, float range)
    {
        if (target == null || attacker == null)
            return false;
        // The ground boundary distance is combined with the height difference, so a raised target
        // needs more range.
        float distance = GetDistanceFromObjectBoundry(target, attacker.isobody.position);
        float dz = target.isobody.position.z - attacker.isobody.position.z;
        return Mathf.Sqrt(distance * distance + dz * dz) <= range;
    }

    public static bool AttackerRangeCheck2D(EntityController target, EntityController attacker, float range)
    {
        // Ground-only version of the check above.
        return target != null && attacker != null && GetDistanceFromObjectBoundry(target, attacker.isobody.position) <= range;
    }

    public static bool AttackerRangeCheckCenter(EntityController target, EntityController attacker, float range)
    {
        // Measures centre to centre and ignores the target's size.
        return target != null && attacker != null && Vector2.Distance(V2D(target.isobody.position), V2D(attacker.isobody.position)) <= range;
    }

    /// <summary>
    /// No wall cell lies on the straight line between the two points.
    /// </summary>
    public static bool HasLineOfSight(Vector3 from, Vector3 to)
    {
        World world = TheWorld();
        float distance = Vector2.Distance(V2D(from), V2D(to));
        // Samples two points per unit of distance. A distance of 3 gives 6 steps and checks the
        // points at 1/6 to 5/6 of the way. The end points are never checked, and under half a unit
        // no point is checked at all, so the result is true.
        int steps = Mathf.Max(1, Mathf.CeilToInt(distance * 2f));
        for (int i = 1; i < steps; ++i)
        {
            Vector3 p = Vector3.Lerp(from, to, (float)i / steps);
            int x = world.GamePosToWorldPosX(p);
            int y = world.GamePosToWorldPosY(p);
            // Sample cells outside the grid are skipped and never block.
            if (world.IsValid(x, y) && world.IsWall(x, y))
                return false;
        }
        return true;
    }

    public static bool HasLineOfSight(Vector3 from, EntityController target)
    {
        return HasLineOfSight(from, target.isobody.position);
    }

    /// <summary>
    /// Cells outside the grid count as not open.
    /// </summary>
    public static bool IsCompletelyOpenGridSquare(Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        return world.IsValid(x, y) && world.IsCompletelyOpenGridSquare(x, y);
    }

    public static bool CheckIfAreaIsBlocked(Vector3 center, int size = 1)
    {
        World world = TheWorld();
        int sx, ex, sy, ey;
        // The size is used as a square footprint around center.
        world.GetEntityExtents(center, new Vector3(size, size, 0f), out sx, out ex, out sy, out ey);
        for (int x = sx; x <= ex; ++x)
        {
            for (int y = sy; y <= ey; ++y)
            {
                // Any cell outside the grid, or not completely open, blocks the area.
                if (!world.IsValid(x, y) || !world.IsCompletelyOpenGridSquare(x, y))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stricter than the blocked check: unplayable cells and cells holding any entity of an avoided
    /// tag also fail.
    /// </summary>
    private static bool IsAreaFree(Vector3 center, Vector3 box, List<TagEnum> avoidTags)
    {
        World world = TheWorld();
        int sx, ex, sy, ey;
        world.GetEntityExtents(center, box, out sx, out ex, out sy, out ey);
        for (int x = sx; x <= ex; ++x)
        {
            for (int y = sy; y <= ey; ++y)
            {
                if (!world.IsValid(x, y) || !world.IsCompletelyOpenGridSquare(x, y) || world.HasCode(x, y, World.GridCode.Unplayable))
                    return false;
                if (avoidTags != null)
                {
                    foreach (TagEnum tag in avoidTags)
                    {
                        EntityController found;
                        if (world.TryGetOneOfType(out found, x, y, tag))
                            return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Walks rings of growing size around start and gives the first place where the entity fits.
    /// </summary>
    public static bool FindCanPlaceSpot(EntityController ec, out Vector3 spot, Vector3 start, int radius = 20)
    {
        Vector3 box = ec.isobody.box;
        // Ring r holds the offsets where |dx| or |dy| equals r. Ring 0 tests start itself. Within
        // a ring the order is dx ascending, then dy. On failure spot is start and the result is
        // false.
        for (int r = 0; r <= radius; ++r)
        {
            for (int dx = -r; dx <= r; ++dx)
            {
                for (int dy = -r; dy <= r; ++dy)
                {
                    if (Math.Abs(dx) != r && Math.Abs(dy) != r)
                        continue;
                    // Each offset is clamped to the grid and map, so several offsets near the edge
                    // can test the same spot.
                    Vector3 candidate = EntityClamp(ec, start + new Vector3(dx, dy, 0f));
                    if (IsAreaFree(candidate, box, null))
                    {
                        spot = candidate;
                        return true;
                    }
                }
            }
        }
        spot = start;
        return false;
    }

    /// <summary>
    /// Special items go next to the building that makes them when there is room, else nowhere.
    /// </summary>
    public static bool FindCanPlaceSpotSpecial(EntityController ec, out Vector3 spot)
    {
        // Searches within 6 rings of the first town hall, or of the origin when there is none.
        EntityController home = Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
        return FindCanPlaceSpot(ec, out spot, home != null ? home.isobody.position : Vector3.zero, 6);
    }

    /// <summary>
    /// A free cell near the entity with no entity of the avoided kinds on it.
    /// </summary>
    public static bool FindSpotAround(EntityController ec, out Vector3 position, List<TagEnum> avoidTags, List<TagEnum> requiredTags, int radius = 10)
    {
        // Searches the square around the entity and picks a random free cell with RandomRange.
        return FindSpotNear(ec.isobody.position, out position, avoidTags, radius, false);
    }

    public static bool FindNSpotsAroundForBattle(EntityController center, out Vector3 position, List<TagEnum> avoidTags, List<TagEnum> requiredTags, int radius)
    {
        // Same search, but the pick comes from RandomRangeForBattle, the random source the other
        // battle helpers here use.
        return FindSpotNear(center.isobody.position, out position, avoidTags, radius, true);
    }

    private static bool FindSpotNear(Vector3 center, out Vector3 position, List<TagEnum> avoidTags, int radius, bool forBattle)
    {
        List<Vector3> spots = new List<Vector3>();
        for (int dx = -radius; dx <= radius; ++dx)
        {
            for (int dy = -radius; dy <= radius; ++dy)
            {
                // Candidates are cell centres in a square of side 2 * radius + 1, for example 441
                // cells for radius 10. All free cells are gathered before one is picked.
                Vector3 candidate = new Vector3(Mathf.Floor(center.x + dx) + 0.5f, Mathf.Floor(center.y + dy) + 0.5f, 0f);
                if (IsAreaFree(candidate, Vector3.one, avoidTags))
                    spots.Add(candidate);
            }
        }
        // With no free cell, position is the centre and the result is false.
        if (spots.Count == 0)
        {
            position = center;
            return false;
        }
        position = spots[forBattle ? RandomRangeForBattle(0, spots.Count) : RandomRange(0, spots.Count)];
        return true;
    }

    public static Vector3 FindClosestNonDiagonalGridSquare(EntityController ec, Vector3 worldPosition)
    {
        Vector3 own = GetWorldCoordinatesOfEntity(ec);
        float dx = worldPosition.x - own.x;
        float dy = worldPosition.y - own.y;
        // Keeps the axis with the larger difference so the result stays in line with the entity.
        // For example, own (10,10) and target (13,11) give (13,10). A tie keeps the x axis.
        if (Mathf.Abs(dx) >= Mathf.Abs(dy))
            return new Vector3(worldPosition.x, own.y, worldPosition.z);
        return new Vector3(own.x, worldPosition.y, worldPosition.z);
    }

    public static ReleasableList<EntityController> GetBuildsByTagByLocation(TagEnum tag, Vector3 position)
    {
        World world = TheWorld();
        // Looks up builds in the single cell under the position.
        return world.GetBuildsOfType(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), tag);
    }

    public static EntityController GetFirstBuildingByTagByLocation(TagEnum tag, Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        // An invalid cell gives null without asking the world.
        return world.IsValid(x, y) ? world.GetFirstBuildingOfType(x, y, tag) : null;
    }

    public static ReleasableList<EntityController> GetUnitsByTagByLocation(TagEnum tag, Vector3 position, float radius)
    {
        World world = TheWorld();
        // The radius is rounded up to whole cells, for example 2.1 becomes 3.
        return world.GetUnitsInAreaOfType(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), Mathf.CeilToInt(radius), tag);
    }

    public static ReleasableList<EntityController> GetEntitiesInIsoAreaOfType(Vector3 position, float radius, TagEnum tag)
    {
        World world = TheWorld();
        return world.GetAllInAreaOfType(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), Mathf.CeilToInt(radius), tag);
    }

    public static Vector2 GetAdjacentPoint(int dx, int dy, EntityController ec)
    {
        Vector3 cell = GetWorldCoordinatesOfEntity(ec);
        return new Vector2(cell.x + dx, cell.y + dy);
    }

    /// <summary>
    /// The wall next to the entity in direction (dx, dy); with includeGates a gate counts too.
    /// </summary>
    public static EntityController GetAdjacentWall(EntityController ec, int dx, int dy, bool includeGates)
    {
        // Offsets the entity's world cell by (dx, dy).
        Vector2 cell = GetAdjacentPoint(dx, dy, ec);
        World world = TheWorld();
        if (!world.IsValid((int)cell.x, (int)cell.y))
            return null;
        EntityController wall = world.GetWallAt((int)cell.x, (int)cell.y);
        // A gate is searched only when no wall is found and includeGates is set. It is looked up
        // by the "gate" tag.
        if (wall == null && includeGates)
            wall = world.GetEntityWithTag((int)cell.x, (int)cell.y, Tag.GetTagFromString("gate"));
        return wall;
    }

    public static EntityController GetWallOrGateOnly(EntityController ec, int dx, int dy)
    {
        return GetAdjacentWall(ec, dx, dy, true);
    }

    public static Vector3 GetRandomInBounds(Bounds bounds)
    {
        return new Vector3(RandomFloatBetween(bounds.min.x, bounds.max.x), RandomFloatBetween(bounds.min.y, bounds.max.y), 0f);
    }

    /// <summary>
    /// A point on the edge of the bounds, drawn from the battle's own random numbers.
    /// </summary>
    public static Vector3 GetRandomOnBoundsEdgeForBattle(Bounds bounds, bool outside = true)
    {
        // Outside mode pushes each side half a cell out. One draw chooses the side and a second
        // chooses the point along it.
        float pad = outside ? 0.5f : 0f;
        float minX = bounds.min.x - pad, maxX = bounds.max.x + pad, minY = bounds.min.y - pad, maxY = bounds.max.y + pad;
        switch (RandomRangeForBattle(0, 4))
        {
            case 0: return new Vector3(RandomFloatBetweenForBattle(minX, maxX), minY, 0f);
            case 1: return new Vector3(RandomFloatBetweenForBattle(minX, maxX), maxY, 0f);
            case 2: return new Vector3(minX, RandomFloatBetweenForBattle(minY, maxY), 0f);
            default: return new Vector3(maxX, RandomFloatBetweenForBattle(minY, maxY), 0f);
        }
    }

    public static Vector3 RandomSpotCloseToForBattle(Vector3 position)
    {
        // Jitters x and y by up to half a unit each, using the battle random source.
        return new Vector3(position.x + RandomFloatBetweenForBattle(-0.5f, 0.5f), position.y + RandomFloatBetweenForBattle(-0.5f, 0.5f), position.z);
    }

    public static Vector3 GetRandomPointInExpansionArea()
    {
        float half = TheWorld().GetHalfGameMapSize();
        // Tries up to 50 random cell centres inside the map. When none is open it returns the
        // origin, which may itself not be open.
        for (int i = 0; i < 50; ++i)
        {
            Vector3 p = new Vector3(Mathf.Floor(RandomFloatBetween(-half, half)) + 0.5f, Mathf.Floor(RandomFloatBetween(-half, half)) + 0.5f, 0f);
            if (IsCompletelyOpenGridSquare(p))
                return p;
        }
        return Vector3.zero;
    }

    public static Vector3 GetRandomPointOnPlayableEdge()
    {
        // Uses an edge one unit inside the map half size, on the boundary itself (not outside it).
        float half = TheWorld().GetHalfGameMapSize() - 1f;
        return GetRandomOnBoundsEdgeForBattle(new Bounds(Vector3.zero, new Vector3(half * 2f, half * 2f, 0f)), false);
    }

    /// <summary>
    /// A random open cell for a wandering animal.
    /// </summary>
    public static bool TryToGetDestination(out Vector3 destination)
    {
        destination = GetRandomPointInExpansionArea();
        // The point is checked again, since the fallback origin may not be open.
        return IsCompletelyOpenGridSquare(destination);
    }

    public static bool TryToGetDestinationArea(out Vector3 destination, int size)
    {
        // Up to 50 points are tried, each of which may take up to 50 draws of its own.
        for (int i = 0; i < 50; ++i)
        {
            destination = GetRandomPointInExpansionArea();
            if (!CheckIfAreaIsBlocked(destination, size))
                return true;
        }
        destination = Vector3.zero;
        return false;
    }

    // ======================================================================
    // The player's buildings
    private static EntityController BuiltOne(TagEnum tag)
    {
        // A level above 0 counts as constructed. Returns the first such entity in tag query order.
        foreach (EntityController ec in Main.GetInstance().tagQuery.Get(tag))
        {
            if (ec.GetLevel() > 0)
                return ec;
        }
        return null;
    }

    public static bool HasActiveArchive()
    {
        return BuiltOne(TagEnum.archive) != null;
    }

    public static bool HasActiveEmbassy()
    {
        return BuiltOne(TagEnum.embassy) != null;
    }

    public static bool HasActiveMuseum()
    {
        return BuiltOne(TagEnum.museum) != null;
    }

    public static bool HasActiveVilla()
    {
        return BuiltOne(Tag.GetTagFromString("villa")) != null;
    }

    public static bool HasRepairedAllianceGate()
    {
        return BuiltOne(TagEnum.alliance_gate) != null;
    }

    public static EntityController GetCurrentWorldTownHall()
    {
        return Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
    }

    /// <summary>
    /// Returns true when any entity with that id has a level above 0.
    /// </summary>
    public static bool PlayerHasConstructedBuilding(TagEnum entityId)
    {
        foreach (EntityController ec in Main.GetInstance().tagQuery.GetByEntityId(entityId))
        {
            if (ec.GetLevel() > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The highest level among entities with that id, or 0 when there are none.
    /// </summary>
    public static int GetMaxLevelBuilding(TagEnum entityId)
    {
        int level = 0;
        foreach (EntityController ec in Main.GetInstance().tagQuery.GetByEntityId(entityId))
            level = Math.Max(level, ec.GetLevel());
        return level;
    }

    /// <summary>
    /// Builds a new list on every call by scanning the whole simulation.
    /// </summary>
    public static List<EntityController> GetUpgradingEntities()
    {
        List<EntityController> upgrading = new List<EntityController>();
        foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
        {
            if (ec.IsUpgrading())
                upgrading.Add(ec);
        }
        return upgrading;
    }

    /// <summary>
    /// The highest level among entities with the tag, or 0 when there are none.
    /// </summary>
    private static int HighestLevelWithTag(TagEnum tag)
    {
        int level = 0;
        foreach (EntityController ec in Main.GetInstance().tagQuery.Get(tag))
            level = Math.Max(level, ec.GetLevel());
        return level;
    }

    public static int GetHighestForestDefenderLevel()
    {
        return HighestLevelWithTag(Tag.GetTagFromString("forest_defender"));
    }

    public static int GetHighestGarrisonDefenderLevel()
    {
        return HighestLevelWithTag(Tag.GetTagFromString("garrison"));
    }

    public static int GetHighestHeavyTankDefenderLevel()
    {
        return HighestLevelWithTag(Tag.GetTagFromString("heavy_tank"));
    }

    /// <summary>
    /// Reads the highest mercenary_camp level.
    /// </summary>
    public static int GetHighestMercIndustrialHeavyTankDefenderLevel()
    {
        return HighestLevelWithTag(TagEnum.mercenary_camp);
    }

    public static int GetHighestUniqueUnitDefenderLevel()
    {
        return HighestLevelWithTag(Tag.GetTagFromString("unique_defender"));
    }

    public static bool HasTankDefenders(PlayerModel pm)
    {
        // True once any heavy_tank entity has a level above 0.
        return GetHighestHeavyTankDefenderLevel() > 0;
    }

    // ======================================================================
    // Resources and rewards
    /// <summary>
    /// Spreads a new total of gold, food or oil over the player's storages, each filled up to its
    /// capacity in turn; what does not fit is dropped. Returns the part that did not fit.
    /// </summary>
    public static int RedistributeResources(TagEnum resource, int newTotal)
    {
        // GOLD and FOOD map to their stores, and any other resource to oil_store. Stores are
        // filled in tag query order. For example, 2500 over three stores holding 1000 each gives
        // 1000, 1000 and 500, with 0 returned. 3500 over the same stores returns 500.
        TagEnum storeTag = resource == TagEnum.GOLD ? TagEnum.gold_store : resource == TagEnum.FOOD ? TagEnum.food_store : TagEnum.oil_store;
        // A negative total is treated as 0, which empties every store.
        int left = Math.Max(0, newTotal);
        foreach (EntityController store in Main.GetInstance().tagQuery.Get(storeTag))
        {
            int held = store.GetResourceAvailable(resource);
            int amount = Math.Min(left, store.GetMaxResource(resource));
            store.SetResource(resource, amount);
            // A store whose amount changed is saved with the next save.
            if (amount != held)
            {
                Main.GetInstance().UpdateEntity(store);
            }
            left -= amount;
        }
        return left;
    }

    public static void ShowCantHoldResourceMessage(TagEnum resource)
    {
        // Shows the "resource_cant_hold" text with the resource's icon in the error colour as a
        // global message.
        GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_cant_hold"), UIMarkup.GetResourceTextIcon(resource)) + UIMarkup.endMarkup);
    }

    public static void ResourceCapacityErrorMessage(TagEnum resource)
    {
        ShowCantHoldResourceMessage(resource);
    }

    /// <summary>
    /// Gives the picked mystery reward when the player can take it; a resource with full storage is
    /// refused (with a message when showMessage).
    /// </summary>
    public static bool CheckMysterySelection(EntityController ec, TagEnum type, int amount, List<RampingReward> rewards, int index, bool showMessage)
    {
        // The check uses the entity's own player model, not the main one.
        PlayerModel pm = ec.pm;
        if (IsResource(type) && !pm.CanHoldMoreResource(type))
        {
            if (showMessage)
                ShowCantHoldResourceMessage(type);
            return false;
        }
        // A troop that is not yet unlocked is refused silently.
        if (IsTroop(type) && !pm.IsTroopUnlocked(type))
            return false;
        // The reward is added and the player model saved only after both checks pass.
        pm.SimAdd(type, amount);
        Main.GetInstance().SavePlayerModel();
        return true;
    }

    private static void FireResourceParticles(EntityController ec, TagEnum resource, int amount)
    {
        // Nothing is played for an amount of zero or less.
        if (amount > 0)
            ParticleEffectsMgr.instance.PlayResourceStolen(resource, amount, ec);
    }

    public static void fireGoldParticles(EntityController ec, int amount)
    {
        FireResourceParticles(ec, TagEnum.GOLD, amount);
    }

    public static void fireFruitParticles(EntityController ec, int amount)
    {
        FireResourceParticles(ec, TagEnum.FOOD, amount);
    }

    public static void fireOilParticles(EntityController ec, int amount)
    {
        FireResourceParticles(ec, TagEnum.OIL, amount);
    }

    public static void fireFragmentParticles(EntityController ec, int amount)
    {
        FireResourceParticles(ec, TagEnum.MUSEUM_FRAGMENT, amount);
    }

    public static void PlayParticleResourceAudio(TagEnum effect)
    {
        AudioMgr.Play(effect);
    }

    /// <summary>
    /// Oil is shown once the player has reached the age where oil is first produced.
    /// </summary>
    public static bool ShouldShowOil()
    {
        // True once the oil cap is positive or an oil storage has a level above 0.
        return Main.GetInstance().pm.GetTotalMaxStat(TagEnum.OIL) > 0 || PlayerHasConstructedBuilding(TagEnum.oil_storage);
    }

    // ======================================================================
    // Costs, bonuses and requirements from the config
    private static UpgradeConfig UpgradeAt(EntityConfig config, int level)
    {
        // Returns null for a missing config or upgrade helper, and for a level outside the list.
        // The level is used directly as the index.
        if (config == null || config.upgradeHelperConfig == null)
            return null;
        List<UpgradeConfig> levels = config.upgradeHelperConfig.upgradeConfigs;
        return level >= 0 && level < levels.Count ? levels[level] : null;
    }

    /// <summary>
    /// The cost of building the given level; discounted by the upgrade cost boosts when
    /// applyDiscounts, and of the second resource of the level when useAlternate.
    /// </summary>
    public static int GetUpgradeResourceAmount(int level, EntityConfig config, PlayerModel pm, bool applyDiscounts, bool useAlternate)
    {
        UpgradeConfig upgrade = UpgradeAt(config, level);
        if (upgrade == null || upgrade.persistentCostDeltas == null || upgrade.persistentCostDeltas.Count == 0)
            return 0;
        // The second cost entry is used only when asked and when it exists, otherwise the first.
        int index = useAlternate && upgrade.persistentCostDeltas.Count > 1 ? 1 : 0;
        // Abs makes the cost positive whatever sign the delta holds.
        int amount = Math.Abs(upgrade.persistentCostDeltas[index].GetAmount());
        if (applyDiscounts && pm != null)
        {
            // The discount percent is capped at MAX_COST_DISCOUNT and applied with integer
            // division. For example, 999 at 15% loses 999 * 15 / 100 = 149, giving 850.
            int discount = Math.Min(GlobalVars.MAX_COST_DISCOUNT, pm.GetTotalStat(TagEnum.boost_upgrade_cost_reduction_no_level_1) + GetKoreanResourceRefund(pm));
            amount -= amount * discount / 100;
        }
        return amount;
    }

    /// <summary>
    /// The lowest level of the building whose upgrade gives the type (or its level stat).
    /// </summary>
    private static int BuildingLevelUnlocking(TagEnum building, TagEnum type)
    {
        EntityConfig config = EntityConfig.Get(building);
        if (config == null || config.upgradeHelperConfig == null)
            return 0;
        // Builds the "LEVEL_" tag from the upper-cased type name.
        TagEnum levelTag = Tag.GetTagFromString("LEVEL_" + TagName(type).ToUpper());
        // Levels are read in config order, so the first level with a positive delta for the type
        // or its level tag is returned, and 0 when none has one.
        foreach (UpgradeConfig upgrade in config.upgradeHelperConfig.upgradeConfigs)
        {
            foreach (List<DeltaConfig> deltas in new List<DeltaConfig>[] { upgrade.nonPersistentPlayerDeltas, upgrade.nonPersistentMaxPlayerDeltas, upgrade.persistentPlayerDeltas })
            {
                if (deltas == null)
                    continue;
                foreach (DeltaConfig delta in deltas)
                {
                    if ((delta.tag == type || delta.tag == levelTag) && delta.GetAmount() > 0)
                        return upgrade.level;
                }
            }
        }
        return 0;
    }

    public static int GetBlacksmithRequirement(TagEnum type)
    {
        return BuildingLevelUnlocking(Tag.GetTagFromString("blacksmith"), type);
    }

    public static int GetTempleRequirement(TagEnum type)
    {
        return BuildingLevelUnlocking(TagEnum.temple, type);
    }

    public static int GetEmbassyRequirement(TagEnum type, PlayerModel pm = null)
    {
        return BuildingLevelUnlocking(TagEnum.embassy, type);
    }

    public static int GetTroopFactoryRequirement(string type, EntityController factory)
    {
        return GetTroopFactoryRequirement(Tag.GetTagFromString(type), factory);
    }

    public static int GetTroopFactoryRequirement(TagEnum type, EntityController factory)
    {
        // Without a factory, the requirement comes from the upgrade helper lookup for the type
        // alone.
        return factory != null ? BuildingLevelUnlocking(factory.entityId, type) : UpgradeHelperConfig.GetUpgradeLevelRequirement(type);
    }

    /// <summary>
    /// Expedition slot idx opens at the port level whose upgrade raises the slot count past idx.
    /// </summary>
    public static int GetPortRequirement(int idx)
    {
        EntityConfig config = EntityConfig.Get(TagEnum.port);
        // With no port config, slot idx is assumed to open at level idx + 1. The same holds when
        // no level reaches it.
        if (config == null || config.upgradeHelperConfig == null)
            return idx + 1;
        foreach (UpgradeConfig upgrade in config.upgradeHelperConfig.upgradeConfigs)
        {
            // For example, if levels 1, 2 and 3 give 1, 1 and 2 slots, slot idx 1 opens at level
            // 3.
            if (UpgradeHelperConfig.GetTotalAmountNonPersistentItemAtLevel(config.upgradeHelperConfig, Tag.GetTagFromString("EXPEDITION_SLOTS"), upgrade.level) > idx)
                return upgrade.level;
        }
        return idx + 1;
    }

    /// <summary>
    /// The town hall level (age) at which the player may own one more of the entity than count.
    /// </summary>
    public static int GetAgeRequirement(TagEnum entityId, int count, bool forUpgrade = false)
    {
        EntityConfig townHall = EntityConfig.Get(TagEnum.town_hall);
        if (townHall == null || townHall.upgradeHelperConfig == null)
            return 1;
        // The allowance counts both the entity id and its "MAX_" tag at each town hall level.
        TagEnum maxTag = Tag.GetTagFromString("MAX_" + TagName(entityId));
        foreach (UpgradeConfig upgrade in townHall.upgradeHelperConfig.upgradeConfigs)
        {
            int allowed = UpgradeHelperConfig.GetTotalAmountNonPersistentItemAtLevel(townHall.upgradeHelperConfig, entityId, upgrade.level)
                + UpgradeHelperConfig.GetTotalAmountNonPersistentItemAtLevel(townHall.upgradeHelperConfig, maxTag, upgrade.level);
            // Returns the first level allowing more than count, and never less than 1. For
            // example, allowances of 1, 2 and 3 with count 2 give level 3. NUM_AGES is returned
            // when no level allows it.
            if (allowed > count)
                return Math.Max(1, upgrade.level);
        }
        return GlobalVars.NUM_AGES;
    }

    public static int GetNumCitizensConsumed(TagEnum entityId, int level)
    {
        UpgradeConfig upgrade = UpgradeAt(EntityConfig.Get(entityId), level);
        if (upgrade == null)
            return 0;
        // A positive override wins over the base citizen count.
        return upgrade.overrideNumCitizens > 0 ? upgrade.overrideNumCitizens : upgrade.numCitizens;
    }

    public static int GetOriginalNumCitizens(TagEnum entityId, int level)
    {
        UpgradeConfig upgrade = UpgradeAt(EntityConfig.Get(entityId), level);
        // Returns the base count, ignoring any override.
        return upgrade == null ? 0 : upgrade.numCitizens;
    }

    public static bool IsBuildingInInventory(TagEnum entityId)
    {
        // Checks the stash by the tag's name string.
        return Main.GetInstance().pm.StashContains(TagName(entityId));
    }

    /// <summary>
    /// The levels of the item waiting in the stash, each with the number held.
    /// </summary>
    public static void GetInventoryBuildingLevels(TagEnum tag, List<int> levels, out Dictionary<int, int> availableCosts)
    {
        // Always returns a new dictionary, which stays empty for a null level list.
        availableCosts = new Dictionary<int, int>();
        if (levels == null)
            return;
        foreach (int level in levels)
        {
            // Each distinct level is recorded once, as 1 when the stash holds the item at all and
            // 0 otherwise.
            if (!availableCosts.ContainsKey(level))
                availableCosts[level] = Main.GetInstance().pm.StashContains(TagName(tag)) ? 1 : 0;
        }
    }

    public static string GetItemDescription(TagEnum item)
    {
        // Uses the inventory description with a count of 1.
        return GetInventoryItemDescription(TagName(item), 1);
    }

    public static int GetBoostBlessingAmount(PlayerModel pm)
    {
        return pm.GetTotalStat(TagEnum.boost_attack_bonus);
    }

    public static int GetBoostBlessingDuration(PlayerModel pm)
    {
        return pm.GetTotalStat(TagEnum.boost_expedition_time_bonus);
    }

    public static int GetBuildingRebateAmount(PlayerModel pm)
    {
        return pm.GetTotalStat(TagEnum.boost_storage_refund);
    }

    public static int GetExpansionCostDiscountBonus(PlayerModel pm)
    {
        return pm.GetTotalStat(Tag.GetTagFromString("EXPANSION_COST_DISCOUNT"));
    }

    public static double GetPeaceTreatyBonus(PlayerModel pm)
    {
        // A cap of zero or less means no cap.
        return Math.Min(GlobalVars.peaceTreatyCancelBonusMax > 0 ? GlobalVars.peaceTreatyCancelBonusMax : int.MaxValue, pm.GetTotalStat(Tag.GetTagFromString("PEACE_TREATY_BONUS")));
    }

    /// <summary>
    /// Korean players get part of their resources back on library research (nation bonus).
    /// </summary>
    public static int GetKoreanResourceRefund(PlayerModel pm)
    {
        return pm.GetNation() == Tag.GetTagFromString("KOREA") ? pm.GetTotalStat(TagEnum.artifactMod_ResourceRefund_LibraryAll) : 0;
    }

    /// <summary>
    /// The janissary blessing raises the given boost for mercenaries and coalition troops.
    /// </summary>
    public static float GetJanissaryBoostsMultiplier(TagEnum entityId, TagEnum boost)
    {
        // Only coalition troops and entities tagged mercenary_camp get the multiplier. Every other
        // entity gets 1.
        if (!IsCoalitionTroop(entityId) && !EntityHas(entityId, TagEnum.mercenary_camp))
            return 1f;
        return GlobalVars.jannisaryBoostMultiplier;
    }

    private static float ArtifactStat(PlayerModel pm, TagEnum entityId, string kind)
    {
        if (pm == null)
            return 0f;
        // Reads the stat named "artifactMod_<kind>_<name>" for the entity. A null model gives 0.
        return pm.GetTotalStat(Tag.GetTagFromString("artifactMod_" + kind + "_" + TagName(entityId)));
    }

    public static float GetArtifactDamageBonus(PlayerModel pm, TagEnum entityId, EntityController ec)
    {
        return ArtifactStat(pm, entityId, "IncreaseDamage");
    }

    public static float GetArtifactDamageReduction(PlayerModel pm, TagEnum entityId, EntityController ec)
    {
        return ArtifactStat(pm, entityId, "ReduceDamage");
    }

    public static float GetArtifactHealthBonus(PlayerModel pm, TagEnum entityId, EntityController ec)
    {
        return ArtifactStat(pm, entityId, "IncreaseHealth");
    }

    public static float GetArtifactHealthReduction(PlayerModel pm, TagEnum entityId, EntityController ec)
    {
        return ArtifactStat(pm, entityId, "ReduceHealth");
    }

    public static int GetModifiedArtifactBlueprintWorth(int worth)
    {
        int bonus = Main.GetInstance().pm.GetTotalStat(Tag.GetTagFromString("artifactMod_IncreaseBlueprintWorth"));
        // An integer percent bonus. For example, worth 255 with 10 gives 255 + 25 = 280.
        return worth + worth * bonus / 100;
    }

    public static int GetMuseumCapOffset()
    {
        return Main.GetInstance().pm.GetTotalStat(Tag.GetTagFromString("MUSEUM_CAP_OFFSET"));
    }

    public static int GetModifiedArtifactStorageCap()
    {
        // The museum cap offset is added to the state's artifact inventory cap.
        return Main.GetInstance().pm.sm.GetArtifactInventoryCap() + GetMuseumCapOffset();
    }

    public static int GetMaxArtifactInventoryCap()
    {
        // Returns 0 when no crafting config is loaded.
        return Main.gameConfig.artifactCraftingConfig != null ? Main.gameConfig.artifactCraftingConfig.maxInventoryCap : 0;
    }

    /// <summary>
    /// Makes the embassy's coalition levels those the server holds.
    /// </summary>
    public static void SyncEmbassy(PlayerModel pm, Dictionary<TagEnum, int> coalitions)
    {
        Dictionary<TagEnum, int> defensive = pm.GetDefensiveCoalitionTypeAndLevels();
        // Clears the dictionary returned by the player model in place, so a null input leaves no
        // defensive coalitions.
        defensive.Clear();
        if (coalitions == null)
            return;
        foreach (KeyValuePair<TagEnum, int> kvp in coalitions)
        {
            // Only defensive coalitions from the input are copied.
            if (IsDefensiveCoalition(kvp.Key))
                defensive[kvp.Key] = kvp.Value;
        }
    }

    public static string GetCorrectIsoBodyString(PlayerModel pm)
    {
        return "IsoBody";
    }

    public static string GetDamageBonusTargetTextId(TroopLevelConfig config)
    {
        return "damage_bonus_vs_" + TagName(config.preferredTarget).ToLowerInvariant();
    }

    public static List<KeyValuePair<TagEnum, RecipeConfig>> GetRecipesContaining(TagEnum item)
    {
        List<KeyValuePair<TagEnum, RecipeConfig>> result = new List<KeyValuePair<TagEnum, RecipeConfig>>();
        foreach (EntityConfig config in Main.gameConfig.entities.Values)
        {
            if (config.tradeHelperConfig == null)
                continue;
            foreach (RecipeConfig recipe in config.tradeHelperConfig.recipes)
            {
                // The break after the first matching input adds each recipe at most once.
                foreach (DeltaConfig input in recipe.GetInputs())
                {
                    if (input.tag == item)
                    {
                        result.Add(new KeyValuePair<TagEnum, RecipeConfig>(config.entityId, recipe));
                        break;
                    }
                }
            }
        }
        return result;
    }

    public static Dictionary<ArtifactQuality, ArtifactUpgradingConfig> GetArtifactUpgradesContaining(TagEnum item)
    {
        Dictionary<ArtifactQuality, ArtifactUpgradingConfig> result = new Dictionary<ArtifactQuality, ArtifactUpgradingConfig>();
        foreach (KeyValuePair<ArtifactQuality, ArtifactUpgradingConfig> kvp in Main.gameConfig.artifactUpgradingConfig)
        {
            // An upgrade is included when either of its two rare types is the item.
            if (kvp.Value.rareType == item || kvp.Value.rareType2 == item)
                result[kvp.Key] = kvp.Value;
        }
        return result;
    }

    /// <summary>
    /// Moves the featured item (by key) out of the list and gives it back; null when absent.
    /// </summary>
    public static SaleItem GetFeaturedItem(ref List<SaleItem> items, string key)
    {
        // Only the first item with the key is removed from the caller's list.
        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i].key == key)
            {
                SaleItem featured = items[i];
                items.RemoveAt(i);
                return featured;
            }
        }
        return null;
    }

    /// <summary>
    /// Active treasure passes, the highest priority (the lowest number) first, then the soonest to end.
    /// </summary>
    public static List<TreasurePassEventConfig> GetPrioritizedListOfTreasurePassConfig()
    {
        List<TreasurePassEventConfig> list = new List<TreasurePassEventConfig>();
        // The current time is the epoch start plus the unwarped seconds. The start date is
        // inclusive and the end date exclusive.
        DateTime now = Main.epochStart.AddSeconds(Main.getUnwarpedTime());
        foreach (TreasurePassEventConfig config in Main.gameConfig.treasurePassEventConfigs.Values)
        {
            if (config.startDate <= now && now < config.endDate)
                list.Add(config);
        }
        // The lower priority number sorts first. Equal priorities sort by the earlier end date.
        list.Sort((a, b) => a.priority != b.priority ? a.priority.CompareTo(b.priority) : a.endDate.CompareTo(b.endDate));
        return list;
    }

    public static List<InfoBarData> FillWonderInfo(PlayerModel pm, TagEnum wonder, bool simple = true)
    {
        List<InfoBarData> list = new List<InfoBarData>();
        EntityConfig config = EntityConfig.Get(wonder);
        if (config == null || config.wonderHelperConfig == null)
            return list;
        foreach (List<WonderBonus> bonuses in config.wonderHelperConfig.wonderBonuses.Values)
        {
            foreach (WonderBonus bonus in bonuses)
            {
                // Current and max are both set to the amount, so the bar shows full.
                int amount = bonus.GetAmountWithTechModifier(pm);
                InfoBarData data = new InfoBarData();
                data.current = amount;
                data.max = amount;
                data.title = amount.ToString();
                data.subtitle = GetDisplayName(bonus.key);
                data.spriteId = UIMarkup.GetResourceXmlId(bonus.key);
                list.Add(data);
            }
        }
        return list;
    }

    public static InfoBarData GetMasterySkillBonusInfoBar(MasterySkillConfig config, EntityController university)
    {
        InfoBarData data = new InfoBarData();
        // Shows the skill name with the researched level out of the maximum level.
        int level = Main.GetInstance().pm.sm.GetMasterySkillLevel(config.id);
        data.current = level;
        data.max = config.maxLevel;
        data.title = config.GetDisplayName();
        data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("mastery_skill_bonus");
        return data;
    }

    public static InfoBarData GetMasterySkillResearchedLevelInfoBar(MasterySkillConfig config, EntityController university)
    {
        InfoBarData data = new InfoBarData();
        // Same bar, titled "level/max", for example "3/10".
        int level = Main.GetInstance().pm.sm.GetMasterySkillLevel(config.id);
        data.current = level;
        data.max = config.maxLevel;
        data.title = level + "/" + config.maxLevel;
        data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("mastery_skill_level");
        return data;
    }

    // ======================================================================
    // Camera
    public static Vector3 GetCameraIsoPosition()
    {
        Vector3 camera = Camera.main.transform.position;
        // Converts the main camera's x and y, with z set to 0, from screen space to iso space.
        return IsoTransform.screen2Iso(new Vector3(camera.x, camera.y, 0f));
    }

    public static void CenterCameraOnPosition(Camera camera, Vector3 position, Action onCentered)
    {
        // Moves at once, keeping the camera's z, and calls the callback synchronously.
        camera.transform.position = new Vector3(position.x, position.y, camera.transform.position.z);
        if (onCentered != null)
            onCentered();
    }

    public static void CenterCameraOnIsoPosition(Vector3 isoPosition, Action onCentered)
    {
        CenterCameraOnPosition(Camera.main, IsoTransform.iso2Screen(isoPosition), onCentered);
    }

    public static void LookAt(EntityController ec)
    {
        if (ec != null)
            CenterCameraOnIsoPosition(ec.isobody.position, null);
    }

    public static void LookAtAndZoom(EntityController ec, float zoom)
    {
        // Sets the zoom before centring on the entity.
        CameraHelper.OrthographicSize = zoom;
        LookAt(ec);
    }

    public static void LockCamera()
    {
        Main.GetInstance().GameInput.LockCamera();
    }

    public static void UnlockCamera()
    {
        Main.GetInstance().GameInput.UnlockCamera();
    }

    public static void UnlockCameraPan()
    {
        Main.GetInstance().GameInput.UnlockCameraPan();
    }

    public static void LockCameraPan()
    {
        Main.GetInstance().GameInput.LockCameraPan();
    }

    private static System.Collections.IEnumerator FollowRoutine(EntityController ec, float seconds, Action onDone)
    {
        // Re-centres every frame until the time is up or the entity is null. onDone runs in either
        // case.
        for (float t = 0f; t < seconds && ec != null; t += Time.deltaTime)
        {
            CenterCameraOnIsoPosition(ec.isobody.position, null);
            yield return null;
        }
        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// Keeps the camera on the entity for the given seconds, then calls onDone.
    /// </summary>
    public static void CameraFollowEntity(EntityController ec, float seconds, Action onDone)
    {
        Main.GetInstance().StartCoroutine(FollowRoutine(ec, seconds, onDone));
    }

    /// <summary>
    /// Frees what is no longer used: unreferenced assets, then managed memory.
    /// </summary>
    public static void OnLowMemoryNotification()
    {
        // Unloads unreferenced assets first, then forces a managed collection.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private static System.Collections.IEnumerator ShakeRoutine(float strength, int frames)
    {
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        for (int i = 0; i < frames; ++i)
        {
            // The offset shrinks linearly. With 4 frames the scales are 1, 0.75, 0.5 and 0.25.
            float fade = 1f - (float)i / frames;
            camera.position = start + new Vector3(RandomFloatBetween(-strength, strength), RandomFloatBetween(-strength, strength), 0f) * fade;
            yield return null;
        }
        // Restores the starting position, overwriting any camera move made during the shake.
        camera.position = start;
    }

    public static void CameraShake(int strength, int frames)
    {
        // Runs on the main instance, with the int strength used as a float.
        Main.GetInstance().StartCoroutine(ShakeRoutine(strength, frames));
    }

    // ======================================================================
    // Fades, arrows and popups
    public static void FadeIn(UIWidget widget, float duration)
    {
        FadeInSpecific(widget, 1f, duration);
    }

    public static void FadeInSpecific(UIWidget widget, float alpha, float duration)
    {
        // The widget is activated first so the tween's fade is visible.
        widget.gameObject.SetActive(true);
        TweenAlpha.Begin(widget.gameObject, duration, alpha);
    }

    public static void FadeOut(UIWidget widget, float duration, Action onDone = null)
    {
        // The widget stays active after reaching zero alpha. onDone is registered as a one-shot on
        // the tween's finish.
        TweenAlpha tween = TweenAlpha.Begin(widget.gameObject, duration, 0f);
        if (onDone != null)
            EventDelegate.Add(tween.onFinished, () => onDone(), true);
    }

    private static System.Collections.IEnumerator FadeSprite(tk2dBaseSprite sprite, float to, float duration, Action onDone)
    {
        Color color = sprite.color;
        float from = color.a;
        // Lerps from the sprite's current alpha. A duration of zero or less skips the loop and
        // jumps straight to the target.
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            color.a = Mathf.Lerp(from, to, t / duration);
            sprite.color = color;
            yield return null;
        }
        color.a = to;
        sprite.color = color;
        if (onDone != null)
            onDone();
    }

    public static void FadeIn(tk2dBaseSprite sprite, float duration)
    {
        Main.GetInstance().StartCoroutine(FadeSprite(sprite, 1f, duration, null));
    }

    public static void FadeOut(tk2dBaseSprite sprite, float duration, Action onDone = null)
    {
        Main.GetInstance().StartCoroutine(FadeSprite(sprite, 0f, duration, onDone));
    }

    public static void FadeOutArrow(GameObject arrow)
    {
        if (arrow == null)
            return;
        // Fades out over 0.25 s, then disables the arrow.
        TweenAlpha tween = TweenAlpha.Begin(arrow, 0.25f, 0f);
        EventDelegate.Add(tween.onFinished, () => DisableGameObject(arrow), true);
    }

    /// <summary>
    /// Bobs the tutorial arrow up and down until it is hidden.
    /// </summary>
    public static void FtueArrowBounce(GameObject arrow)
    {
        if (arrow == null)
            return;
        EnableGameObject(arrow);
        Vector3 start = arrow.transform.localPosition;
        // Tweens 20 units up over 0.5 s. PingPong makes it go back and forth until stopped.
        TweenPosition tween = TweenPosition.Begin(arrow, 0.5f, start + new Vector3(0f, 20f, 0f));
        tween.from = start;
        tween.style = UITweener.Style.PingPong;
    }

    public static GameObject BounceArrowOnObject(EntityController ec)
    {
        GameObject arrow = new GameObject("ftue_arrow");
        arrow.transform.parent = ec.gameObject.transform;
        // Places the arrow one unit above the top of the entity's box.
        arrow.transform.localPosition = new Vector3(0f, ec.isobody.box.z + 1f, 0f);
        FtueArrowBounce(arrow);
        return arrow;
    }

    public static void ChangeBrightness(GameObject spriteObject, float brightness)
    {
        foreach (tk2dBaseSprite sprite in spriteObject.GetComponentsInChildren<tk2dBaseSprite>(true))
        {
            Color color = sprite.color;
            // Sets red, green and blue to the same clamped value and keeps each sprite's alpha.
            // Inactive children are included.
            sprite.color = new Color(Mathf.Clamp01(brightness), Mathf.Clamp01(brightness), Mathf.Clamp01(brightness), color.a);
        }
    }

    public static void GenericPopup(string title, string body)
    {
        // Shows a confirm popup with only a localized OK button and no callback.
        WinMgr.GetInstance().ShowConfirmPopup(title, body, null, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_ok"));
    }

    // ======================================================================
    // Entity markers and effects
    public static GuitarPickController AttachGuitarpickToGameObject(EntityController ec, GuitarPick.Icon icon)
    {
        return GameObjectFactory.GetGuitarPick(ec, icon).GetComponent<GuitarPickController>();
    }

    public static GameObject AttachRangeRadiusToGameObject(EntityController ec)
    {
        // Creates a child at the entity's origin that holds an empty sprite and starts hidden.
        GameObject radius = new GameObject("range_radius");
        radius.transform.parent = ec.gameObject.transform;
        radius.transform.localPosition = Vector3.zero;
        radius.AddComponent<tk2dSprite>();
        radius.SetActive(false);
        return radius;
    }

    public static void ShowBuffEffect(EntityController ec, TagEnum effect)
    {
        ParticleEffectsMgr.instance.Play(effect, ec);
    }

    public static void HideBuffEffect(EntityController ec, TagEnum effect)
    {
        ParticleEffectsMgr.instance.Stop(effect, ec);
    }

    public static void ShowHealAnimation(EntityController ec, int count = 1)
    {
        // Plays the heal effect count times on the entity.
        for (int i = 0; i < count; ++i)
            ParticleEffectsMgr.instance.Play(TagEnum.heal, ec);
    }

    public static void ShowAnimation(EntityController ec, string particle)
    {
        ParticleEffectsMgr.instance.Play(Tag.GetTagFromString(particle), ec);
    }

    /// <summary>
    /// A game object showing the named sprite of the collection.
    /// </summary>
    public static GameObject CreateSprite(string collection, string spriteName)
    {
        GameObject go = new GameObject(spriteName);
        tk2dSprite sprite = go.AddComponent<tk2dSprite>();
        // Sets the sprite by looking up the given name.
        sprite.SetSprite(sprite.GetSpriteIdByName(spriteName));
        return go;
    }

    /// <summary>
    /// A game object with an animated sprite of the collection; the clip starts when the
    /// collection's animation data is set on it.
    /// </summary>
    public static GameObject CreateAnimatedSprite(string collection, string animation)
    {
        GameObject go = new GameObject(animation);
        go.AddComponent<tk2dAnimatedSprite>();
        return go;
    }

    // ======================================================================
    // Battle: where troops and spells may go
    public static TroopDropResult CanPlaceTroops(Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        // The grid, unplayable and open tests run before the no-troop zone test, so an invalid
        // cell inside a zone reports InvalidLocation.
        if (!world.IsValid(x, y) || world.HasCode(x, y, World.GridCode.Unplayable) || !world.IsOpenOrPartialBlockedGridSquare(x, y))
            return TroopDropResult.InvalidLocation;
        if (world.IsNoTroopZone(x, y))
            return TroopDropResult.NoTroopZone;
        return TroopDropResult.CanPlace;
    }

    public static TroopDropResult CanDropAt(Vector3 position)
    {
        return CanPlaceTroops(position);
    }

    public static TroopDropResult CanSupplyHelicopterDeployTroopAt(Vector3 position)
    {
        return CanPlaceTroops(position);
    }

    /// <summary>
    /// Spells may be cast on any cell of the playable map.
    /// </summary>
    public static TroopDropResult CanCastSpell(Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        // Any valid, playable cell accepts a spell, even a blocked one.
        return world.IsValid(x, y) && !world.HasCode(x, y, World.GridCode.Unplayable) ? TroopDropResult.CanPlace : TroopDropResult.InvalidLocation;
    }

    public static bool CanPlaceTroopsNearby(Vector3 position, ref Vector3 placeLocation, int radius)
    {
        // Starts at ring 1, so position itself is never tested. Each r rescans the whole square,
        // taking the first match in dx-then-dy order. placeLocation is unchanged when nothing is
        // found.
        for (int r = 1; r <= radius; ++r)
        {
            for (int dx = -r; dx <= r; ++dx)
            {
                for (int dy = -r; dy <= r; ++dy)
                {
                    Vector3 candidate = position + new Vector3(dx, dy, 0f);
                    if (CanPlaceTroops(candidate) == TroopDropResult.CanPlace)
                    {
                        placeLocation = candidate;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public static bool BuildingPlacementAllowed(EntityController ec)
    {
        bool border, hasBuilding, hasWall;
        // Returns false for a null entity and discards the reasons.
        return ec != null && BuildingPlacementAllowed(ec, out border, out hasBuilding, out hasWall, null);
    }

    /// <summary>
    /// Whether ec may stand where it is, with the reasons it may not: border when its footprint
    /// leaves the playable map, hasBuilding / hasWall when a building or a wall is under it. ec
    /// itself and the entities in ignore (may be null) are not counted.
    /// </summary>
    public static bool BuildingPlacementAllowed(EntityController ec, out bool border, out bool hasBuilding, out bool hasWall, List<EntityController> ignore)
    {
        border = false;
        hasBuilding = false;
        hasWall = false;
        World world = TheWorld();
        int startx, endx, starty, endy;
        world.GetEntityExtents(ec, out startx, out endx, out starty, out endy);
        // The scan stops at the first cell outside the grid or unplayable. The method then returns
        // with hasBuilding and hasWall still false.
        for (int x = startx; x <= endx && !border; ++x)
        {
            for (int y = starty; y <= endy && !border; ++y)
                border = !world.IsValid(x, y) || world.HasCode(x, y, World.GridCode.Unplayable);
        }
        if (border)
            return false;
        // Entities under the footprint are listed with the TagEnum.NULL type. The using block
        // disposes the list.
        using (ReleasableList<EntityController> under = world.GetBuildsInEntityOfType(ec, TagEnum.NULL))
        {
            foreach (EntityController other in under.List)
            {
                if (other == ec || (ignore != null && ignore.Contains(other)))
                    continue;
                // A wall tag wins, so an entity tagged both wall and building sets only hasWall.
                if (other.HasTag(TagEnum.wall))
                    hasWall = true;
                else if (other.HasTag(TagEnum.building))
                    hasBuilding = true;
            }
        }
        return !hasBuilding && !hasWall;
    }

    /// <summary>
    /// The fewest troops a supply helicopter must carry to be worth sending.
    /// </summary>
    public static int GetMinValidSupplyHelicopterDeployTroopValueOnTray()
    {
        // Returns the constant 1.
        return 1;
    }

    // ======================================================================
    // Battle: spell effects on the units in an area
    private static ReleasableList<EntityController> InArea(Vector3 position, float radius, TagEnum targetType)
    {
        World world = TheWorld();
        // Looks up the cell area around the position, with the radius rounded up to whole cells.
        return world.GetAllInAreaOfType(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), Mathf.CeilToInt(radius), targetType);
    }

    private static List<EntityController> AliveInRange(Vector3 position, float radius, TagEnum targetType)
    {
        List<EntityController> result = new List<EntityController>();
        // A NULL target type searches troops. The cell area is then narrowed by ground distance
        // from centres, with half a unit of slack, to living entities, each listed once.
        using (ReleasableList<EntityController> area = InArea(position, radius, targetType == TagEnum.NULL ? TagEnum.troop : targetType))
        {
            foreach (EntityController ec in area.List)
            {
                if (!ec.IsDead() && Vector2.Distance(V2D(ec.isobody.position), V2D(position)) <= radius + 0.5f && !result.Contains(ec))
                    result.Add(ec);
            }
        }
        return result;
    }

    private static bool IsDefenderSide(EntityController ec)
    {
        // Buildings, defenders and walls count as the defending side.
        return ec.HasTag(TagEnum.building) || ec.HasTag(TagEnum.defender) || ec.HasTag(TagEnum.wall);
    }

    /// <summary>
    /// The attacker's spell hurts the defending side: buildings, walls and defenders.
    /// </summary>
    public static void DoAoeDamage(SpellEffectConfig effect, TagEnum spellName, float amount, float radius, Vector3 position, PlayerModel caster)
    {
        // The first pass uses the effect's target type, or buildings when it is NULL, and keeps
        // only the defending side. The second pass hits defenders whatever the target type.
        foreach (EntityController ec in AliveInRange(position, radius, TagEnum.NULL == effect.targetType ? TagEnum.building : effect.targetType))
        {
            if (IsDefenderSide(ec))
                ec.ApplyAttackDamage(amount, caster);
        }
        foreach (EntityController ec in AliveInRange(position, radius, TagEnum.defender))
            ec.ApplyAttackDamage(amount, caster);
    }

    /// <summary>
    /// The defender's spell hurts the attacking troops.
    /// </summary>
    public static void DoAoeDamageDefender(SpellEffectConfig effect, TagEnum spellName, float amount, float radius, Vector3 position, PlayerModel caster)
    {
        // Only troops not on the defending side take damage.
        foreach (EntityController ec in AliveInRange(position, radius, TagEnum.troop))
        {
            if (!IsDefenderSide(ec))
                ec.ApplyAttackDamage(amount, caster);
        }
    }

    /// <summary>
    /// Full damage at the centre, falling off to none at the edge of the radius.
    /// </summary>
    public static void DoAoeDamageWithFalloff(SpellEffectConfig effect, TagEnum spellName, Vector3 position, EntityController target, PlayerModel caster)
    {
        // At least half a unit, which also keeps the division below away from zero.
        float radius = Mathf.Max(0.5f, effect.radius);
        foreach (EntityController ec in AliveInRange(position, radius, TagEnum.building))
        {
            float distance = GetDistanceFromObjectBoundry(ec, position);
            // For example, amount 100, radius 4 and distance 1 give 75. At distance 4 or more the
            // damage is 0 and nothing is applied. The direct target always takes the full amount.
            float damage = effect.amount * Mathf.Clamp01(1f - distance / radius);
            if (ec == target)
                damage = effect.amount;
            if (damage > 0f)
                ec.ApplyAttackDamage(damage, caster);
        }
    }

    public static void DoHeal(EntityController ec, float amount, bool showAnimation)
    {
        if (ec == null || ec.IsDead())
            return;
        // Heals only up to missing health. For example, max 100, health 90 and amount 25 pass 10.
        // Dead or null entities are skipped.
        ec.UpdateHealth(Mathf.Min(amount, ec.GetMaxHealth() - ec.GetHealth()));
        if (showAnimation)
            ShowHealAnimation(ec);
    }

    public static void DoAoeHeal(TagEnum spellName, float amount, float radius, Vector3 position)
    {
        foreach (EntityController ec in AliveInRange(position, radius, TagEnum.troop))
        {
            // Heals only attacking-side troops, with the animation.
            if (!IsDefenderSide(ec))
                DoHeal(ec, amount, true);
        }
    }

    public static void DoAuraHeal(float amount, EntityController target)
    {
        DoHeal(target, amount, true);
    }

    /// <summary>
    /// Each of these area effects returns whether any living target was in range.
    /// </summary>
    public static bool DoAoeConvert(float radius, Vector3 position, TagEnum targetType, float amount, float attackSpeedBonus, float damageBonus)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.DoConvert(amount);
        return targets.Count > 0;
    }

    public static bool DoAoeEmpower(float radius, Vector3 position, TagEnum targetType, double duration, float attackSpeedBonus, float damageBonus)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.SetAuraDamageBuffed(true, duration, damageBonus);
        return targets.Count > 0;
    }

    public static bool DoAoeInvulnerable(float radius, Vector3 position, TagEnum targetType, double duration)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.SetInvulnerable(true, duration);
        return targets.Count > 0;
    }

    public static bool DoAoeLockdown(float radius, Vector3 position, TagEnum targetType, double duration)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.SetLockdown(true, false, duration);
        return targets.Count > 0;
    }

    /// <summary>
    /// Defender factories in the area stop making defenders for the duration.
    /// </summary>
    public static bool DoAoeHaltDefenderProduction(float radius, Vector3 position, TagEnum targetType, double duration)
    {
        // Carried out as a lockdown on the targets for the duration.
        return DoAoeLockdown(radius, position, targetType, duration);
    }

    public static bool DoAoeProtection(float radius, Vector3 position, TagEnum targetType, double duration, float protection)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.StartProtection(duration, protection);
        return targets.Count > 0;
    }

    public static bool DoAoeQuickMarch(float radius, Vector3 position, TagEnum targetType, double duration, float speedBonus)
    {
        List<EntityController> targets = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in targets)
            ec.StartQuickMarch(duration, speedBonus);
        return targets.Count > 0;
    }

    /// <summary>
    /// Hidden units in the area are highlighted so they can be seen and targeted.
    /// </summary>
    public static void DoAoeReveal(float radius, Vector3 position, TagEnum targetType, TagEnum highlightType)
    {
        foreach (EntityController ec in AliveInRange(position, radius, targetType))
        {
            // Already highlighted units are skipped, so their highlight is not replaced.
            if (!ec.HasHighlight())
                ec.GiveHighlight(TagName(highlightType));
        }
    }

    /// <summary>
    /// The player's troops in the area head for the location.
    /// </summary>
    public static bool DoSetTroopsTarget(Vector3 position, float radius, TagEnum targetType)
    {
        List<EntityController> troops = AliveInRange(position, radius, targetType);
        // Troops get a location to move to, not a target.
        foreach (EntityController ec in troops)
            ec.SetTargetLocation(position);
        return troops.Count > 0;
    }

    public static bool DoSetTroopsTarget(EntityController target, float radius, TagEnum targetType)
    {
        if (target == null)
            return false;
        List<EntityController> troops = AliveInRange(target.isobody.position, radius, targetType);
        // The troops around the target are forced to attack it.
        foreach (EntityController ec in troops)
            ec.ForceAttackTarget(target);
        return troops.Count > 0;
    }

    public static bool DoVolleyTarget(EntityController target, float radius, TagEnum targetType)
    {
        return DoSetTroopsTarget(target, radius, targetType);
    }

    /// <summary>
    /// The troops in the area turn on the building nearest the location.
    /// </summary>
    public static bool DoSetTroopsPeference(Vector3 position, TagEnum targetType, float radius)
    {
        EntityController building = null;
        float best = float.MaxValue;
        // Scans every building on the map, not only those in radius. Dead ones get MaxValue and
        // are never chosen, and with none alive the method returns false.
        foreach (EntityController ec in Main.GetInstance().tagQuery.Get(TagEnum.building))
        {
            float d = ec.IsDead() ? float.MaxValue : GetDistanceFromObjectBoundry(ec, position);
            if (d < best)
            {
                best = d;
                building = ec;
            }
        }
        if (building == null)
            return false;
        List<EntityController> troops = AliveInRange(position, radius, targetType);
        foreach (EntityController ec in troops)
            ec.SetAttackTarget(building);
        return troops.Count > 0;
    }

    public static void ApplyTrapBlessing()
    {
        foreach (EntityController trap in Main.GetInstance().tagQuery.Get(TagEnum.trap))
            trap.FreeRearmTrap();
    }

    // ======================================================================
    // Battle: targets and paths
    private static EntityController Nearest(EntityController from, IEnumerable<EntityController> candidates, float range)
    {
        EntityController best = null;
        float bestDistance = float.MaxValue;
        foreach (EntityController ec in candidates)
        {
            // Skips null, itself and dead candidates. A range of zero or less means unlimited, and
            // ties keep the first found.
            if (ec == null || ec == from || ec.IsDead())
                continue;
            float d = GetDistanceFromObjectBoundry(ec, from.isobody.position);
            if ((range <= 0f || d <= range) && d < bestDistance)
            {
                bestDistance = d;
                best = ec;
            }
        }
        return best;
    }

    /// <summary>
    /// The nearest building that is not a wall.
    /// </summary>
    public static EntityController PickTarget(EntityController troop)
    {
        // The nearest non-wall building at any distance.
        List<EntityController> buildings = new List<EntityController>();
        foreach (EntityController ec in Main.GetInstance().tagQuery.Get(TagEnum.building))
        {
            if (!ec.HasTag(TagEnum.wall))
                buildings.Add(ec);
        }
        return Nearest(troop, buildings, 0f);
    }

    /// <summary>
    /// The nearest target of the preferred kind (or of any listed kind) within range, else none.
    /// </summary>
    public static EntityController PickPreferredTarget(EntityController troop, List<EntityController> toIgnore, TagEnum preferred, List<TagEnum> tags, float range)
    {
        List<EntityController> candidates = new List<EntityController>();
        // none and NULL mean no preferred tag. Duplicated candidates only cost repeated checks.
        if (preferred != TagEnum.none && preferred != TagEnum.NULL)
            candidates.AddRange(Main.GetInstance().tagQuery.Get(preferred));
        if (tags != null)
        {
            foreach (TagEnum tag in tags)
                candidates.AddRange(Main.GetInstance().tagQuery.Get(tag));
        }
        if (toIgnore != null)
            candidates.RemoveAll(toIgnore.Contains);
        return Nearest(troop, candidates, range);
    }

    /// <summary>
    /// Where a defensive weapon aims: the attacking troop nearest to it.
    /// </summary>
    public static Vector3 PickPreferredTargetArea(EntityController ec)
    {
        List<EntityController> troops = new List<EntityController>();
        foreach (EntityController troop in Main.GetInstance().tagQuery.Get(TagEnum.troop))
        {
            if (!IsDefenderSide(troop))
                troops.Add(troop);
        }
        EntityController nearest = Nearest(ec, troops, 0f);
        // Falls back to the entity's own position when no attacking troop is alive.
        return nearest != null ? nearest.isobody.position : ec.isobody.position;
    }

    /// <summary>
    /// The point just outside the target on the side the attacker comes from.
    /// </summary>
    public static Vector3 GetTargetLocation(EntityController target, Vector3 direction)
    {
        // Half the larger footprint side plus half a unit. For example, a 3 by 2 box with
        // direction (1,0) gives a point 2 units back along x.
        float reach = Mathf.Max(target.isobody.box.x, target.isobody.box.y) * 0.5f + 0.5f;
        return target.isobody.position - direction * reach;
    }

    public static bool IsBuildingSpyTargetable(EntityController ec)
    {
        return ec != null && !ec.IsDead() && ec.HasTag(TagEnum.can_be_spy_tampered) && !ec.HasDisarmHighlight();
    }

    public static bool IsTrapSpyTargetable(EntityController ec)
    {
        return ec != null && !ec.IsDead() && ec.HasTag(TagEnum.trap) && !ec.HasDisarmHighlight();
    }

    /// <summary>
    /// Drops points that lie on the straight line between their neighbours.
    /// </summary>
    public static List<Vector3> SmoothWaypoints(IList<Vector3> path, bool doLogging = false)
    {
        // Paths of fewer than 3 points are returned as a copy, or as null for null.
        if (path == null || path.Count < 3)
            return path == null ? null : new List<Vector3>(path);
        List<Vector3> result = new List<Vector3>();
        result.Add(path[0]);
        for (int i = 1; i < path.Count - 1; ++i)
        {
            // The turn is measured from the last kept point. A dot below 0.999 means a turn of
            // more than about 2.6 degrees, which keeps the point. For example,
            // (0,0),(1,0),(2,0),(2,1) drops (1,0).
            Vector3 a = (path[i] - result[result.Count - 1]).normalized;
            Vector3 b = (path[i + 1] - path[i]).normalized;
            if (Vector3.Dot(a, b) < 0.999f)
                result.Add(path[i]);
        }
        result.Add(path[path.Count - 1]);
        if (doLogging)
            DBG.Log("Smoothed path from " + path.Count + " to " + result.Count + " points");
        return result;
    }

    /// <summary>
    /// Moves the inner points a little at random, so animals do not walk in straight lines.
    /// </summary>
    public static List<Vector3> AddNoiseToPath(List<Vector3> path, bool doLogging = false)
    {
        if (path == null)
            return null;
        List<Vector3> result = new List<Vector3>(path);
        // Returns a copy with the ends unchanged and each inner point shifted by up to a quarter
        // unit on x and y.
        for (int i = 1; i < result.Count - 1; ++i)
            result[i] += new Vector3(RandomFloatBetween(-0.25f, 0.25f), RandomFloatBetween(-0.25f, 0.25f), 0f);
        if (doLogging)
            DBG.Log("Added noise to a path of " + result.Count + " points");
        return result;
    }

    /// <summary>
    /// Cuts the end of the path that lies within the troop's reach of its target.
    /// </summary>
    public static void PostProcessWaypoints(EntityController ec, EntityController target, ref List<Vector3> path)
    {
        if (path == null || target == null)
            return;
        float reach = ec.GetAttackRadius();
        // Drops the last point while the one before it is already within attack radius of the
        // target. At least one point always remains.
        while (path.Count > 1 && GetDistanceFromObjectBoundry(target, path[path.Count - 2]) <= reach)
            path.RemoveAt(path.Count - 1);
    }

    /// <summary>
    /// Sends a troop off the nearest map edge and out of the simulation; false when it cannot move.
    /// </summary>
    public static bool WalkOffMap(EntityController troop)
    {
        if (troop == null || troop.IsDead())
            return false;
        float half = TheWorld().GetHalfGameMapSize();
        Vector3 p = troop.isobody.position;
        // Heads along the larger axis to two units past the edge, with ties going along y. Only
        // the target location is set here.
        Vector3 exit = Mathf.Abs(p.x) > Mathf.Abs(p.y) ? new Vector3(Mathf.Sign(p.x) * (half + 2f), p.y, 0f) : new Vector3(p.x, Mathf.Sign(p.y) * (half + 2f), 0f);
        troop.SetTargetLocation(exit);
        return true;
    }

    /// <summary>
    /// The building that trains the troop type: air barracks for air units, the factory for
    /// factory units, else the barracks (also when the one wanted is missing).
    /// </summary>
    private static EntityController GetInstantFactory(TagEnum troopType)
    {
        // Air units are tested first, then factory units.
        TagEnum building = IsAirUnit(troopType) ? TagEnum.air_barracks : IsFactoryUnit(troopType) ? TagEnum.troop_factory : TagEnum.barracks;
        EntityController factory = Main.GetInstance().tagQuery.GetOne(building);
        return factory != null ? factory : Main.GetInstance().tagQuery.GetOne(TagEnum.barracks);
    }

    /// <summary>
    /// Makes a trained troop at the factory (or at spawnFrom) and sends it to a camp with room.
    /// </summary>
    public static EntityController AddTroopToSimulation(EntityController factory, TagEnum troopType, TroopCampHelper.MethodToFormation method, bool addToCamp, EntityController spawnFrom = null)
    {
        PlayerModel pm = Main.GetInstance().pm;
        // Returns null when no entity can be made for the type. The level comes from the main
        // player model.
        EntityController troop = GameObjectFactory.CreateEntityByConfig(troopType, pm);
        if (troop == null)
            return null;
        troop.SetLevel(pm.GetTroopLevel(troopType));
        EntityController origin = spawnFrom != null ? spawnFrom : factory;
        if (origin != null)
            troop.ForcePosition(origin.isobody.position);
        // The troop joins the simulation before it is put into a camp.
        Main.GetInstance().AddToSimulation(troop);
        if (addToCamp)
        {
            // The first air troop camp for air units, otherwise the first troop camp. A missing
            // camp just skips the camp step.
            EntityController camp = Main.GetInstance().tagQuery.GetOne(IsAirUnit(troopType) ? TagEnum.air_troop_camp : TagEnum.troop_camp);
            if (camp != null)
            {
                camp.AddTroopToCamp(troop);
                camp.AddTroop(troopType);
            }
        }
        return troop;
    }

    /// <summary>
    /// Marks the cells of the wall piece at the position as wall again in the world grid.
    /// </summary>
    public static void UpdateWallAt(Vector3 position, bool inMapEditor, TagEnum wallTag)
    {
        // Does nothing when no wall with that tag is in the cell.
        EntityController wall = GetFirstBuildingByTagByLocation(wallTag, position);
        if (wall != null)
            TheWorld().SetCodesInArea(wall, World.GridCode.Wall, true);
    }

    // ======================================================================
    // Battle results and replays
    private static void AddResultSlot(GameObject grid, GameObject slotTemplate, TagEnum type, int level, TagEnum nation, int count)
    {
        // Sets type, level, nation and count before Init.
        GameObject slot = NGUITools.AddChild(grid, slotTemplate);
        slot.SetActive(true);
        DisplayTroopsSlotController controller = slot.GetComponent<DisplayTroopsSlotController>();
        if (controller != null)
        {
            controller.SetType(type);
            controller.SetLevel(level);
            controller.SetNation(nation);
            controller.SetCount(count);
            controller.Init();
        }
    }

    public static void DisplayTroopsOnResultWin(Dictionary<TagEnum, int> troops, Dictionary<TagEnum, int> mercenaries, List<TroopModel> donated, GameObject grid, GameObject slotTemplate, PlayerModel pm, ref int total)
    {
        // Troops and then mercenaries are listed at the player's level and nation. Zero counts and
        // types hidden in attack history are skipped, and each count shown is added to total.
        foreach (Dictionary<TagEnum, int> group in new Dictionary<TagEnum, int>[] { troops, mercenaries })
        {
            if (group == null)
                continue;
            foreach (KeyValuePair<TagEnum, int> kvp in group)
            {
                if (kvp.Value <= 0 || IsHiddenInAttackHistory(kvp.Key))
                    continue;
                AddResultSlot(grid, slotTemplate, kvp.Key, pm.GetTroopLevel(kvp.Key), pm.GetNation(), kvp.Value);
                total += kvp.Value;
            }
        }
        if (donated != null)
        {
            foreach (TroopModel troop in donated)
            {
                // Donated troops keep their own level and nation.
                AddResultSlot(grid, slotTemplate, troop.troopType, troop.level, troop.nation, troop.numTroops);
                total += troop.numTroops;
            }
        }
    }

    public static void DisplaySpellsOnResultWin(Dictionary<TagEnum, int> spells, GameObject grid, GameObject slotTemplate, PlayerModel pm, ref int total)
    {
        // A null dictionary adds nothing and leaves total unchanged.
        if (spells == null)
            return;
        foreach (KeyValuePair<TagEnum, int> kvp in spells)
        {
            if (kvp.Value <= 0)
                continue;
            AddResultSlot(grid, slotTemplate, kvp.Key, pm.GetSpellLevel(kvp.Key), pm.GetNation(), kvp.Value);
            total += kvp.Value;
        }
    }

    public static void DisplaySpellsOnResultWin(Dictionary<TagEnum, int> spells, GameObject grid, GameObject slotTemplate, PlayerModel pm)
    {
        // For callers that need no total.
        int total = 0;
        DisplaySpellsOnResultWin(spells, grid, slotTemplate, pm, ref total);
    }

    public static string CreateReplayLog(AttackHistoryData ahd)
    {
        // One line with the replay id, the names, time, stars, damage and the three stolen
        // amounts.
        return string.Format("Replay {0}: {1} attacked {2} at {3}, {4} stars, {5}% damage, gold {6} food {7} oil {8}",
            ahd.uniqueId, ahd.attacker.name, ahd.attackee.name, ahd.attackTime, ahd.starsWon, ahd.damage, ahd.goldStolen, ahd.foodStolen, ahd.oilStolen);
    }

    /// <summary>
    /// Compares the replay's outcome with what the attack history recorded; the differences are
    /// written to text (null when they agree).
    /// </summary>
    public static bool ValidateReplayResultsByAttackHistory(AttackHistoryData ahd, ref string text)
    {
        // Without history there is nothing to compare, so the result is true and text is left as
        // it was.
        if (ahd == null)
            return true;
        BattleMgr battle = Main.GetInstance().battleMgr;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Stars and damage percent are compared for exact equality.
        if (battle.GetVictoryCount() != ahd.starsWon)
            sb.AppendFormat("stars: replay {0}, history {1}\n", battle.GetVictoryCount(), ahd.starsWon);
        if (battle.GetDamagePercent() != ahd.damage)
            sb.AppendFormat("damage: replay {0}, history {1}\n", battle.GetDamagePercent(), ahd.damage);
        text = sb.Length > 0 ? sb.ToString() : null;
        return sb.Length == 0;
    }

    // ======================================================================
    // Icons built from the ui image of an entity
    /// <summary>
    /// Shows the ui image on a copy of the template sprite under parent (kept in sprites, which is
    /// cleared first), scaled.
    /// </summary>
    public static void SetUISprite(TagEnum tag, int level, tkUISprite template, GameObject parent, List<tkUISprite> sprites, UIImageConfig config, float scale)
    {
        // Previous sprites are destroyed and the list cleared before the template check, so a null
        // template leaves nothing shown.
        foreach (tkUISprite old in sprites)
        {
            if (old != null)
                UnityEngine.Object.Destroy(old.gameObject);
        }
        sprites.Clear();
        if (template == null || parent == null)
            return;
        GameObject go = NGUITools.AddChild(parent, template.gameObject);
        go.SetActive(true);
        tkUISprite sprite = go.GetComponent<tkUISprite>();
        // The config's sprite name wins, otherwise the item icon for the tag is used.
        sprite.spriteName = config != null ? config.spriteName : GetItemIcon(tag, TagName(tag));
        go.transform.localScale = new Vector3(scale, scale, 1f);
        sprites.Add(sprite);
    }

    public static void SetUISprite(EntityController ec, tkUISprite template, GameObject parent, List<tkUISprite> sprites, UIImageConfig config, int stage = 0, float scale = 1f, bool playAnimation = true)
    {
        // Uses the entity's id and current level with the given scale.
        SetUISprite(ec.entityId, ec.GetLevel(), template, parent, sprites, config, scale);
    }
}
