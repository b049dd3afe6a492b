using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public static partial class Util
{
    /// <summary>
    /// Instantly rebuilds the whole retrain list: troops, generals, spells and mercenaries. Any
    /// food, gold or oil the player lacks is priced in gems, along with build time and general
    /// buyouts, and the gems are taken in one charge at the end. With charge false the units are
    /// still made and the retrain lists are still cleared, but nothing is subtracted and no spend
    /// events are logged.
    /// </summary>
    public static void InstantRetrainAll(PlayerModel pm, bool charge = true)
    {
        // Only spells add to this. It is reset to zero after troops, so troop build time never
        // feeds the spell time conversion.
        double total_spell_time = 0;

        //Resources to convert to Gems before retraining.
        FuzzedInt gem_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        // These hold the shortfall tally for one section at a time. They are zeroed after troops
        // and generals so each section's gem conversion only counts its own costs against the
        // player's current stock.
        FuzzedInt food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);

        //Track consumed resources for analytics.
        FuzzedInt total_food_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt total_gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        FuzzedInt total_oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);

        if (TroopFactoryAvailable()) // Make troops instantly
        {
            Dictionary<TagEnum, FuzzedInt> retrain = pm.GetRetrainArmy();

            double barracksBuildTime = 0;
            double factoryBuildTime = 0;
            double airportBuildTime = 0;

            foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
            {
                TagEnum costType = GetTroopCostType(pair.Key);
                // The count is read once and reused for cost, build time, the spawn loop and
                // stats, so all of them agree.
                int troopAmount = pair.Value.Get(ref ClientModel.amountCoefficients);
                int cost = GetTroopCostAmount(pair.Key) * troopAmount;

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

                // Air units are checked first, so a unit that is both air and factory only adds to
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

                // Each unit asks for a factory and updates that entity separately. This lets
                // successive units come from different buildings.
                for (int i = 0; i < troopAmount; i++)
                {
                    EntityController factory = GetInstantFactory(pair.Key);
                    AddTroopToSimulation(factory, pair.Key, TroopCampHelper.MethodToFormation.MOVE, true);
                    Main.GetInstance().UpdateEntity(factory);
                }

                // Per-type training stats only count once the initial tutorial has finished.
                if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0)
                {
                    QuestMgr.AddLifetimeStat(Tag.GetTagFromString("train_" + Tag.GetStringFromTag(pair.Key)), troopAmount);
                }

                if (IsBarracksUnit(pair.Key) || TroopConfig.IsFactoryUnit(pair.Key))
                {
                    // Unlike the event stat below, this adds the queue cost for one unit, not
                    // multiplied by the troop amount.
                    QuestMgr.AddLifetimeStat(TagEnum.train_troops, TroopConfig.GetQueueCost(pair.Key, pm.GetTroopLevel(pair.Key)));
                    QuestMgr.AddLifetimeStat(TagEnum.event_train_troops, TroopConfig.GetQueueCost(pair.Key, pm.GetTroopLevel(pair.Key)) * troopAmount);
                }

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
            gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);


            // Build time is split evenly across buildings of each type, and each share is priced
            // separately. For example, 600 seconds over 3 barracks prices three 200-second chunks,
            // which can differ from pricing 600 seconds once if the time-to-gems curve is not
            // linear. With zero buildings the loop never runs, so that time adds no gems.
            int num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(barracksBuildTime / num_barracks, false)
                    );
            }

            num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.oil_barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(factoryBuildTime / num_barracks, false)
                    );
            }

            num_barracks = Main.GetInstance().tagQuery.Get(TagEnum.air_barracks).Count;
            for (int i = 0; i < num_barracks; ++i)
            {
                gem_cost = FuzzedInt.CreateAndAdd(
                    ref RetrainArmyWinController.retrainCoefficients,
                    gem_cost,
                    BuyoutCalculator.ConvertTimeToGems(airportBuildTime / num_barracks, false)
                    );
            }


            total_spell_time = 0;
        }

        if (CastleAvailable()) //Make generals instantly
        {

            EntityController castle = null;

            // Event castles are skipped. If only event castles exist, castle stays null and the
            // loop below dereferences it.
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

            List<TagEnum> retrain = pm.GetRetrainGenerals();

            //base off of our current active generals

            int retrainNum = 0;
            foreach (TagEnum tag in retrain)
            {
                retrainNum++;
                TagEnum costType = GetGeneralCostType(tag, retrainNum);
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

                // Every entry adds its buyout gems on top of any resource cost.
                gem_cost = FuzzedInt.CreateAndAdd(ref RetrainArmyWinController.retrainCoefficients, gem_cost, GetGeneralBuyoutCost(tag));
                AddTroopToSimulation(castle, tag, TroopCampHelper.MethodToFormation.MOVE, true);

                castle.FinishGeneralCooldown(tag);
                Main.GetInstance().UpdateEntity(castle);

                if (IsGeneral(tag))
                {
                    // Calls CreateGarrisonedDefender once per currently active general, after each
                    // retrain.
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
            castle.RemoveAllGarrisonedDefenders();
            castle.FillGarrisonWithDefenders();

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
            gold_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
            oil_cost = FuzzedInt.Create(ref RetrainArmyWinController.retrainCoefficients, 0);
        }

        if (SpellFactoryAvailable()) // Make spells instantly
        {
            Dictionary<TagEnum, FuzzedInt> retrain = pm.GetRetrainSpells();

            foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
            {
                int cost = 0;
                TagEnum costType;

                // The missile is refilled at the silo instead of going to spell inventory. Its
                // fill cost is charged as oil and adds no build time. GetOne is assumed to return
                // a silo.
                if (pair.Key == TagEnum.offensive_missile)
                {
                    // Get the refill cost
                    EntityController silo = Main.GetInstance().tagQuery.GetOne(TagEnum.tower_silo);
                    cost = silo.GetFillCost();
                    costType = TagEnum.OIL;
                    silo.FreeFill();
                }
                else
                {
                    costType = GetSpellCostType(pair.Key);
                    cost = GetSpellCostAmount(pair.Key) * pair.Value.Get(ref ClientModel.amountCoefficients);
                    // Spell build time is converted to gems once, as a single total, after the
                    // loop.
                    total_spell_time += GetSpellBuildTime(pair.Key) * pair.Value.Get(ref ClientModel.amountCoefficients);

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

        if (charge)
        {
            //Charge for our resources
            if (total_food_cost.Get(ref RetrainArmyWinController.retrainCoefficients) > 0)
            {
                // Holds the amount before subtracting, for the analytics event.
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

        // Mercenaries run after resources are charged. Their gem shortfall is checked against
        // stock that has already been reduced by the earlier sections.
        if (MercCampAvailable())//Make Mercenaries instantly
        {
            // Every trade good and gems are seeded with zero, so the += below never hits a missing
            // key. Any recipe input outside these tags would throw.
            Dictionary<TagEnum, int> combinedMaterialCost = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
            foreach (TagEnum tag in GlobalVars.tradeGoodTypes)
            {
                combinedMaterialCost.Add(tag, 0);
            }
            combinedMaterialCost.Add(TagEnum.GEMS, 0);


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

            if (mercCamp != null)
            {
                List<string> armyBlockRecipesToBeMade = new List<string>();

                foreach (KeyValuePair<TagEnum, FuzzedInt> pair in retrain)
                {
                    RecipeConfig recipeConfig = mercCamp.GetMercenaryRecipe(pair.Key);

                    int maxRecipeCost = TroopConfig.GetMercenaryCost(pair.Key);
                    // A mercenary costing at least a full block gets one recipe per unit.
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
                        // Smaller mercenaries are packed into blocks, rounding up. For example, 5
                        // units at cost 3 with a block size of 10 gives 15 / 10 = 1, plus 1 for
                        // the remainder 5, so 2 blocks.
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

                List<KeyValuePair<TagEnum, int>> materialsNeeded = new List<KeyValuePair<TagEnum, int>>();

                if (charge)
                {

                    foreach (KeyValuePair<TagEnum, int> mat_pair in combinedMaterialCost)
                    {
                        // Missing materials are bought with gems at each good's crown value, then
                        // granted below so the recipes can consume them. Missing gems inside a
                        // recipe are added straight to the gem cost.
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
                        // Without charging, the full material amount is granted, not only the
                        // shortfall, because nothing is checked against stock.
                        if (mat_pair.Value > 0 && mat_pair.Key != TagEnum.GEMS)
                        {
                            materialsNeeded.Add(mat_pair);
                        }
                    }
                }


                // Make sure we have all the materials we need
                foreach (KeyValuePair<TagEnum, int> mat_pair in materialsNeeded)
                {
                    // Materials are added before recipes start, so the deliveries find their
                    // inputs.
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

                foreach (string produceRec in armyBlockRecipesToBeMade)
                {
                    mercCamp.StartRecipeDelivery(produceRec);
                }
            }
        }

        // All gem costs are charged at once. The subtraction is not checked against the player's
        // gem balance here.
        if (charge)
        {
            int gemHolder = pm.GetTotalStat(TagEnum.GEMS);
            pm.SimSubtract(TagEnum.GEMS, gem_cost.Get(ref RetrainArmyWinController.retrainCoefficients));
            Analytics.Platform.SpendEvent("instant", "army_retrain", "all_button", TagEnum.GEMS, gem_cost.Get(ref RetrainArmyWinController.retrainCoefficients), string.Empty, 0, 0, gemHolder, 0, null);
        }

        // Clearing the lists afterwards keeps a second call from rebuilding the same army.
        pm.InvalidateRetrainArmy();
        pm.InvalidateRetrainGenerals();
        pm.InvalidateRetrainMercenaries();
        pm.InvalidateRetrainSpells();

        // The state is saved only after every change and charge, so the stored state includes the
        // whole retrain.
        Main.GetInstance().SavePlayerState();
        WinMgr.GetInstance().HideRetrainArmyWin();
        Main.GetInstance().inputHandler.DoUnselect();

        WinMgr.GetInstance().UpdateWorldWarHudRetrainButton();
        if (WinMgr.GetInstance().IsWorldWarDonateTroopsWinActive())
        {
            // An open donate window is refreshed because the available troops just changed.
            Main.GetInstance().troopMgr.GatherTroops();
            WinMgr.GetInstance().worldWarDonateTroopsWin.UpdateSlots();
        }
    }


    /// <summary>
    /// This only sets a flag. The retrain itself happens elsewhere when the pending flag is read.
    /// </summary>
    public static void OnRetrainRewarded()
    {
        Main.GetInstance().InstantRetrainPending = true;
    }

    /// <summary>
    /// Returns true when adding amount of the matching consumable and level would go above the
    /// archive limit. The consumable is set to the match only when an inventory entry matches. A
    /// consumable not yet held always returns false, whatever the amount.
    /// </summary>
    public static bool ArchiveOverCapacityCheck(TagEnum consumableTag, int level, int amount, out Consumable consumable)
    {
        consumable = null;

        int total_limit = 0;

        EntityController archive = Main.GetInstance().tagQuery.GetOneByEntityId(TagEnum.archive);


        // With no archive entity, the limit is taken from the archive config at level 0.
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
    /// -1 means no battle entity. The method returns null when no deployed troop matches.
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
    /// If neither building matches, the discount is zero.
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
    /// A legendary counts as a duplicate if an equal legendary is already active. Swapping a
    /// legendary for an identical one is allowed, so that case returns false first. Non-legendary
    /// artifacts are never duplicates.
    /// </summary>
    public static bool IsLegendaryDuplicate(Artifact new_artifact, Artifact original_artifact)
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
                            // Bottom-group lines are added regardless of sort type.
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
                            // The title gets the line's body and the subtitle gets its title.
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
    /// Returns null and logs an error when the manual doesn't apply to the entity or the next level
    /// costs nothing.
    /// </summary>
    public static Dictionary<Consumable, int> GetSingleUpgradeManualCost(EntityController entity, Consumable manual)
    {
        if (manual.GetConfig().IsEntityIncluded(entity))
        {
            // Cost is for the next level, one above the current one.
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
    /// Compares only by id. This assumes an attacker model exists whenever battleMgr is set.
    /// </summary>
    public static bool IsPlayerModelTheAttacker(PlayerModel pm)
    {
        if (pm != null && Main.GetInstance().battleMgr != null)
        {
            return pm.id.id == Main.GetInstance().battleMgr.GetAttackerModel().id.id;
        }
        return false;
    }

    public static bool IsPlayerModelTheDefender(PlayerModel pm)
    {
        if (pm != null && Main.GetInstance().battleMgr != null)
        {
            return pm.id.id == Main.GetInstance().battleMgr.GetDefenderModel().id.id;
        }

        return false;
    }

    public static string GetInstantBuyoutConfirmText(TagEnum resourceA, int resourceACost, TagEnum resourceB, int resourceBCost)
    {
        // Zero or negative costs count as absent, and when both are absent the free text is shown.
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
    /// The last counted entry goes into the gems slot of the message. Entries before it are joined
    /// with spaces into the list slot. Ordering relies on the dictionary's enumeration order.
    /// </summary>
    public static string GetInstantBuyoutConfirmText(Dictionary<TagEnum, int> costs, bool includeCostsWithZero = false)
    {
        string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_list");

        //Building a list of items in the message.

        StringBuilder costStringBuilder = new StringBuilder();
        int count = 0;
        string gems = null;

        foreach (KeyValuePair<TagEnum, int> pair in Extensions._foreach(costs))
        {
            // gems keeps its previous value when an entry is skipped. The final slot can therefore
            // repeat an earlier cost.
            if (pair.Value > 0 || (pair.Value == 0 && includeCostsWithZero))
            {
                gems = string.Format("{0}{1}", NumericFormatter.ToDelimitedString(pair.Value), UIMarkup.GetResourceTextIcon(pair.Key));
            }

            // The loop stops at the last entry, so that entry is never appended to the list part.
            if (count >= (costs.Count - 1))
            {
                break;
            }

            if (pair.Value > 0)
            {
                costStringBuilder.Append(gems);
                if(count != (costs.Count - 2))
                    costStringBuilder.Append(" ");
            }

            count++;
        }

        return string.Format(message, costStringBuilder.ToString(), gems);
    }

    /// <summary>
    /// Costs the player can't afford are shown in the error color. Builders are checked against
    /// free citizens instead of a stat. Resource B is shown only when it is set and its cost is
    /// positive.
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
    /// The crowns sale item is the one tagged as gems. Returns null when there is none.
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
    /// A lower number means a higher priority. Passes the player already owns are skipped. On equal
    /// priorities the first one found wins, and null is returned when none qualifies.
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
        return Main.GetInstance().GetWorld();
    }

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
        if (world.HasCode(worldX, worldY, World.GridCode.PartialPosX)) offsetX -= 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialNegX)) offsetX += 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialPosY)) offsetY -= 0.5f;
        if (world.HasCode(worldX, worldY, World.GridCode.PartialNegY)) offsetY += 0.5f;
    }

    public static Vector3 V2D(Vector3 v)
    {
        return new Vector3(v.x, v.y, 0f);
    }

    /// <summary>
    /// Snaps each component to the nearest multiple of step.
    /// </summary>
    public static Vector3 ClampV3(Vector3 v, float step = 0.5f)
    {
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
        float x = ((int)box.x % 2 == 1) ? Mathf.Floor(position.x) + 0.5f : Mathf.Round(position.x);
        float y = ((int)box.y % 2 == 1) ? Mathf.Floor(position.y) + 0.5f : Mathf.Round(position.y);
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
        if (da.sqrMagnitude < 1e-8f || db.sqrMagnitude < 1e-8f)
            return 0f;
        float cos = Mathf.Clamp(Vector2.Dot(da.normalized, db.normalized), -1f, 1f);
        return Mathf.Acos(cos);
    }

    public static float GetDistanceFromObjectBoundry(EntityController target, Vector3 point)
    {
        Bounds bounds = target.isobody.GetBounds();
        float dx = Mathf.Max(0f, Mathf.Max(bounds.min.x - point.x, point.x - bounds.max.x));
        float dy = Mathf.Max(0f, Mathf.Max(bounds.min.y - point.y, point.y - bounds.max.y));
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    public static float GetDistanceFromObjectBoundry(EntityController target, EntityController from)
    {
        return GetDistanceFromObjectBoundry(target, from.isobody.position);
    }

    public static bool RangeCheck(float range, Vector3 position, EntityController target)
    {
        return target != null && GetDistanceFromObjectBoundry(target, position) <= range;
    }

    public static bool AttackerRangeCheck(EntityController target, EntityController attacker, float range)
    {
        if (target == null || attacker == null)
            return false;
        float distance = GetDistanceFromObjectBoundry(target, attacker.isobody.position);
        float dz = target.isobody.position.z - attacker.isobody.position.z;
        return Mathf.Sqrt(distance * distance + dz * dz) <= range;
    }

    public static bool AttackerRangeCheck2D(EntityController target, EntityController attacker, float range)
    {
        return target != null && attacker != null && GetDistanceFromObjectBoundry(target, attacker.isobody.position) <= range;
    }

    public static bool AttackerRangeCheckCenter(EntityController target, EntityController attacker, float range)
    {
        return target != null && attacker != null && Vector2.Distance(V2D(target.isobody.position), V2D(attacker.isobody.position)) <= range;
    }

    /// <summary>
    /// No wall cell lies on the straight line between the two points.
    /// </summary>
    public static bool HasLineOfSight(Vector3 from, Vector3 to)
    {
        World world = TheWorld();
        float distance = Vector2.Distance(V2D(from), V2D(to));
        int steps = Mathf.Max(1, Mathf.CeilToInt(distance * 2f));
        for (int i = 1; i < steps; ++i)
        {
            Vector3 p = Vector3.Lerp(from, to, (float)i / steps);
            int x = world.GamePosToWorldPosX(p);
            int y = world.GamePosToWorldPosY(p);
            if (world.IsValid(x, y) && world.IsWall(x, y))
                return false;
        }
        return true;
    }

    public static bool HasLineOfSight(Vector3 from, EntityController target)
    {
        return HasLineOfSight(from, target.isobody.position);
    }

    public static bool IsCompletelyOpenGridSquare(Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        return world.IsValid(x, y) && world.IsCompletelyOpenGridSquare(x, y);
    }

    public static bool CheckIfAreaIsBlocked(Vector3 center, int size)
    {
        World world = TheWorld();
        int sx, ex, sy, ey;
        world.GetEntityExtents(center, new Vector3(size, size, 0f), out sx, out ex, out sy, out ey);
        for (int x = sx; x <= ex; ++x)
        {
            for (int y = sy; y <= ey; ++y)
            {
                if (!world.IsValid(x, y) || !world.IsCompletelyOpenGridSquare(x, y))
                    return true;
            }
        }
        return false;
    }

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
        for (int r = 0; r <= radius; ++r)
        {
            for (int dx = -r; dx <= r; ++dx)
            {
                for (int dy = -r; dy <= r; ++dy)
                {
                    if (Math.Abs(dx) != r && Math.Abs(dy) != r)
                        continue;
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
        EntityController home = Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
        return FindCanPlaceSpot(ec, out spot, home != null ? home.isobody.position : Vector3.zero, 6);
    }

    /// <summary>
    /// A free cell near the entity with no entity of the avoided kinds on it.
    /// </summary>
    public static bool FindSpotAround(EntityController ec, out Vector3 position, List<TagEnum> avoidTags, List<TagEnum> requiredTags, int radius = 10)
    {
        return FindSpotNear(ec.isobody.position, out position, avoidTags, radius, false);
    }

    public static bool FindNSpotsAroundForBattle(Vector3 center, out Vector3 position, List<TagEnum> avoidTags, List<TagEnum> requiredTags, int radius)
    {
        return FindSpotNear(center, out position, avoidTags, radius, true);
    }

    private static bool FindSpotNear(Vector3 center, out Vector3 position, List<TagEnum> avoidTags, int radius, bool forBattle)
    {
        List<Vector3> spots = new List<Vector3>();
        for (int dx = -radius; dx <= radius; ++dx)
        {
            for (int dy = -radius; dy <= radius; ++dy)
            {
                Vector3 candidate = new Vector3(Mathf.Floor(center.x + dx) + 0.5f, Mathf.Floor(center.y + dy) + 0.5f, 0f);
                if (IsAreaFree(candidate, Vector3.one, avoidTags))
                    spots.Add(candidate);
            }
        }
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
        if (Mathf.Abs(dx) >= Mathf.Abs(dy))
            return new Vector3(worldPosition.x, own.y, worldPosition.z);
        return new Vector3(own.x, worldPosition.y, worldPosition.z);
    }

    public static ReleasableList<EntityController> GetBuildsByTagByLocation(TagEnum tag, Vector3 position)
    {
        World world = TheWorld();
        return world.GetBuildsOfType(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), tag);
    }

    public static EntityController GetFirstBuildingByTagByLocation(TagEnum tag, Vector3 position)
    {
        World world = TheWorld();
        int x = world.GamePosToWorldPosX(position);
        int y = world.GamePosToWorldPosY(position);
        return world.IsValid(x, y) ? world.GetFirstBuildingOfType(x, y, tag) : null;
    }

    public static ReleasableList<EntityController> GetUnitsByTagByLocation(TagEnum tag, Vector3 position, float radius)
    {
        World world = TheWorld();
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
        Vector2 cell = GetAdjacentPoint(dx, dy, ec);
        World world = TheWorld();
        if (!world.IsValid((int)cell.x, (int)cell.y))
            return null;
        EntityController wall = world.GetWallAt((int)cell.x, (int)cell.y);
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
        return new Vector3(position.x + RandomFloatBetweenForBattle(-0.5f, 0.5f), position.y + RandomFloatBetweenForBattle(-0.5f, 0.5f), position.z);
    }

    public static Vector3 GetRandomPointInExpansionArea()
    {
        float half = TheWorld().GetHalfGameMapSize();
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
        float half = TheWorld().GetHalfGameMapSize() - 1f;
        return GetRandomOnBoundsEdgeForBattle(new Bounds(Vector3.zero, new Vector3(half * 2f, half * 2f, 0f)), false);
    }

    /// <summary>
    /// A random open cell for a wandering animal.
    /// </summary>
    public static bool TryToGetDestination(out Vector3 destination)
    {
        destination = GetRandomPointInExpansionArea();
        return IsCompletelyOpenGridSquare(destination);
    }

    public static bool TryToGetDestinationArea(out Vector3 destination, int size)
    {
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

    public static bool PlayerHasConstructedBuilding(TagEnum entityId)
    {
        foreach (EntityController ec in Main.GetInstance().tagQuery.GetByEntityId(entityId))
        {
            if (ec.GetLevel() > 0)
                return true;
        }
        return false;
    }

    public static int GetMaxLevelBuilding(TagEnum entityId)
    {
        int level = 0;
        foreach (EntityController ec in Main.GetInstance().tagQuery.GetByEntityId(entityId))
            level = Math.Max(level, ec.GetLevel());
        return level;
    }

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
        return GetHighestHeavyTankDefenderLevel() > 0;
    }
}
