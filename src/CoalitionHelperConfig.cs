/*
 * Parses coalition research levels from "config" children into parallel arrays indexed by level -
 * 1: XP, research cost, effects and coalition troops. Unlike BoostHelperConfig, each child's own
 * "level" attribute picks its slot. A level of 0, the default when the attribute is absent, or one
 * above the child count does not fit the arrays, so levels need to run 1 to count.
 * coalitionTroopTypes gathers each distinct troop type across all levels in first-seen order.
 * Getters take a 1-based level and fall back to empty lists, 0, 1.0 or TagEnum.NULL past the end.
 */
using System;
using System.Collections.Generic;

public class CoalitionHelperConfig
{
    public TagEnum offensiveSpellKey;

    public List<TagEnum> coalitionTroopTypes = new List<TagEnum>();

    public RecipeLevelCostConfig[] levelCosts;

    private int[] xp;

    private List<BoostEffectConfig>[] effects;

    private List<CoalitionTroopConfig>[] troops;

    /// <summary>
    /// All four arrays are sized from the same child count before filling, so they stay the same
    /// length.
    /// </summary>
    public CoalitionHelperConfig(BXmlNode config)
    {
        this.offensiveSpellKey = config.BXmlTagEnum("offensiveSpellKey", TagEnum.NULL);
        int count = config.FindChildren("config").Count();
        this.troops = new List<CoalitionTroopConfig>[count];
        this.effects = new List<BoostEffectConfig>[count];
        this.levelCosts = new RecipeLevelCostConfig[count];
        this.xp = new int[count];
        foreach (BXmlNode bxmlnode in config.FindChildren("config"))
        {
            int num = bxmlnode.BXmlInt("level", 0);
            this.xp[num - 1] = bxmlnode.BXmlInt("xp", 0);
            this.levelCosts[num - 1] = new RecipeLevelCostConfig();
            this.levelCosts[num - 1].id = num;
            this.levelCosts[num - 1].resourceKey = bxmlnode.BXmlTagEnumNoEdit("resourceKey");
            this.levelCosts[num - 1].amount = bxmlnode.BXmlInt("amount", 0);
            this.levelCosts[num - 1].time = bxmlnode.BXmlDouble("researchTime", 0.0);
            this.levelCosts[num - 1].timeScale = bxmlnode.BXmlDouble("researchTimeScale", 1.0);
            // Defaults to the amount parsed just above, so amount must be set first. Without an
            // originalAmount attribute the two match, and GetResearchPercentDiscount returns 0.
            this.levelCosts[num - 1].originalAmount = bxmlnode.BXmlInt("originalAmount", this.levelCosts[num - 1].amount);
            this.effects[num - 1] = BoostEffectConfig.GetManyByXml(bxmlnode.FindChildren("effect"));
            this.troops[num - 1] = CoalitionTroopConfig.GetManyByXml(bxmlnode.FindChildren("coalitionTroop"));
            // The Contains check keeps one entry per type even when several levels list the same
            // troop.
            foreach (CoalitionTroopConfig coalitionTroopConfig in Extensions._foreach<CoalitionTroopConfig>(this.troops[num - 1]))
            {
                if (!this.coalitionTroopTypes.Contains(coalitionTroopConfig.type))
                {
                    this.coalitionTroopTypes.Add(coalitionTroopConfig.type);
                }
            }
        }
    }

    /// <summary>
    /// Returns the stored list within range; past it, a fresh empty list on each call. Only the
    /// upper bound is checked.
    /// </summary>
    public List<BoostEffectConfig> GetEffects(int level)
    {
        if (level <= this.effects.Length)
        {
            return this.effects[level - 1];
        }
        return new List<BoostEffectConfig>();
    }

    public List<CoalitionTroopConfig> GetCoalitionTroops(int level)
    {
        if (level <= this.troops.Length)
        {
            return this.troops[level - 1];
        }
        return new List<CoalitionTroopConfig>();
    }

    /// <summary>
    /// Same lookup and fallback as GetCoalitionTroops.
    /// </summary>
    public List<CoalitionTroopConfig> GetTroops(int level)
    {
        if (level <= this.troops.Length)
        {
            return this.troops[level - 1];
        }
        return new List<CoalitionTroopConfig>();
    }

    public int GetXP(int level)
    {
        if (level <= this.xp.Length)
        {
            return this.xp[level - 1];
        }
        return 0;
    }

    /// <summary>
    /// Cuts the base time by the player's TECH_ARMORY_RESEARCH_TIME_BONUS percentage, read through
    /// Main's instance, and clamps it at 0. Example: 3600 with bonus 25 gives 3600 * 75 / 100 =
    /// 2700; a bonus of 120 would give a negative value, so the result is 0.
    /// </summary>
    public double GetResearchTime(int level)
    {
        if (level <= this.levelCosts.Length)
        {
            double time = this.levelCosts[level - 1].time;
            double totalStat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_ARMORY_RESEARCH_TIME_BONUS);
            return Math.Max(0.0, time * ((100.0 - totalStat) / 100.0));
        }
        return 0.0;
    }

    public double GetResearchTimeScale(int level)
    {
        if (level <= this.levelCosts.Length)
        {
            return this.levelCosts[level - 1].timeScale;
        }
        return 1.0;
    }

    public TagEnum GetResearchResourceKey(int level)
    {
        if (level <= this.levelCosts.Length)
        {
            return this.levelCosts[level - 1].resourceKey;
        }
        return TagEnum.NULL;
    }

    public int GetResearchResourceAmount(int level)
    {
        if (level <= this.levelCosts.Length)
        {
            return this.levelCosts[level - 1].amount;
        }
        return 0;
    }

    public int GetOriginalResearchResourceAmount(int level)
    {
        if (level <= this.levelCosts.Length)
        {
            return this.levelCosts[level - 1].originalAmount;
        }
        return 0;
    }

    /// <summary>
    /// Returns a nonzero value only when amount is below originalAmount, which also keeps the
    /// division off zero when both are 0. Example: 750 of 1000 gives 100 - 75 = 25; 1 of 3 gives
    /// 33.33, truncated to 33, so 67.
    /// </summary>
    public int GetResearchPercentDiscount(int level)
    {
        int researchResourceAmount = this.GetResearchResourceAmount(level);
        int originalResearchResourceAmount = this.GetOriginalResearchResourceAmount(level);
        if (researchResourceAmount < originalResearchResourceAmount)
        {
            return 100 - (int)((float)researchResourceAmount / (float)originalResearchResourceAmount * 100f);
        }
        return 0;
    }

    /// <summary>
    /// Equals the number of "config" children, since effects has one slot per child.
    /// </summary>
    public int GetMaxLevel()
    {
        return this.effects.Length;
    }

    /// <summary>
    /// Reads only the first troop at that level; an empty list makes the indexer throw.
    /// </summary>
    public TagEnum GetCoalitionTroopType(int level)
    {
        return this.GetCoalitionTroops(level)[0].type;
    }

    public int GetCoalitionTroopAmount(int level)
    {
        return this.GetCoalitionTroops(level)[0].amount;
    }
}
