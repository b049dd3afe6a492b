/*
 * Reads boost settings from an XML node tree into per-level lists of effects and optional
 * per-level limits. BoostEffectConfig parses one "effect" node. BoostHelperConfig walks its
 * "config" children in document order, so the first child becomes level 1, and builds one effect
 * list per level plus sparse arrays for defense uses, attack uses and duration. Integer values sit
 * in FuzzedInt or FuzzedLong fields, each created and read with its class's static
 * FuzzingCoefficients. Lookups take a 1-based level and return null or -1 once the level is past
 * the parsed data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One parsed boost effect: a tag type, an amount with min and max bounds, a modifier category and
/// display fields.
/// </summary>
public class BoostEffectConfig
{
    public TagEnum type;

    public bool isPercent;

    public string effectSpriteID;

    public string effectTitle;

    public string effectDesc;

    public Modifiers.EModCategory category;

    /// <summary>
    /// The amount, min and max values are reachable only through the properties below, which pass
    /// boostCoefficients to both Create and Get.
    /// </summary>
    private FuzzedInt fuzzedAmount;

    private FuzzedInt fuzzedMin;

    private FuzzedInt fuzzedMax;

    private const int FAKE_RANDOM = 123456789;

    private const uint DELTA_XOR1 = 3086856380U;

    private const uint DELTA_XOR2 = 874087686U;

    /// <summary>
    /// Shared by every BoostEffectConfig and passed by ref to each Create and Get call, so a read
    /// uses whatever this field holds at read time, not at write time.
    /// </summary>
    public static FuzzingCoefficients boostCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 3086856380U,
        xor2 = 874087686U
    };

    public bool shouldShow;

    public int amount
    {
        get
        {
            return this.fuzzedAmount.Get(ref BoostEffectConfig.boostCoefficients);
        }
        set
        {
            this.fuzzedAmount = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, value);
        }
    }

    public int min
    {
        get
        {
            return this.fuzzedMin.Get(ref BoostEffectConfig.boostCoefficients);
        }
        set
        {
            this.fuzzedMin = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, value);
        }
    }

    public int max
    {
        get
        {
            return this.fuzzedMax.Get(ref BoostEffectConfig.boostCoefficients);
        }
        set
        {
            this.fuzzedMax = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, value);
        }
    }

    /// <summary>
    /// Starts the three fuzzed fields at zero, so the properties read 0 until GetByXml or a caller
    /// sets them.
    /// </summary>
    public BoostEffectConfig()
    {
        this.fuzzedAmount = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, 0);
        this.fuzzedMin = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, 0);
        this.fuzzedMax = FuzzedInt.Create(ref BoostEffectConfig.boostCoefficients, 0);
    }

    /// <summary>
    /// Defaults when an attribute is absent: amount, min and max 0, category "none", isPercent and
    /// shouldShow true, empty description, and fallback sprite and title IDs; type has no default.
    /// The constructor runs before the initializer assignments.
    /// </summary>
    public static BoostEffectConfig GetByXml(BXmlNode node)
    {
        BoostEffectConfig result = new BoostEffectConfig
        {
            type = node.BXmlTagEnumNoEdit("type"),
            amount = node.BXmlInt("amount", 0),
            category = ModifierDataConfig.StringToModCategory(node.BXmlString("category", "none")),
            min = node.BXmlInt("min", 0),
            max = node.BXmlInt("max", 0),
            isPercent = node.BXmlBool("isPercent", true),
            effectSpriteID = node.BXmlString("effectSpriteID", "icon_action_boost_amount"),
            effectTitle = node.BXmlString("effectTitle", "action_sub_boost_amount"),
            effectDesc = node.BXmlString("effectDesc", string.Empty),
            shouldShow = node.BXmlBool("shouldShow", true)
        };
        return result;
    }

    /// <summary>
    /// Parses each node in iterator order; an empty iterator yields an empty list.
    /// </summary>
    public static List<BoostEffectConfig> GetManyByXml(BXmlNodeIterator nodes)
    {
        List<BoostEffectConfig> list = new List<BoostEffectConfig>();
        foreach (BXmlNode node in nodes)
        {
            list.Add(BoostEffectConfig.GetByXml(node));
        }
        return list;
    }

    /// <summary>
    /// Scales amount by the player's TECH_COALITION_POWER_BONUS stat as a percentage; a stat of 0
    /// or below returns amount unchanged. Example: amount 50 with stat 20 gives 50 * 120 / 100 =
    /// 60; amount 7 with stat 15 gives 8.05, truncated by the int cast to 8.
    /// </summary>
    public int GetCoalitionBoostedAmount(PlayerModel pm)
    {
        int num = this.amount;
        int totalStat = pm.GetTotalStat(TagEnum.TECH_COALITION_POWER_BONUS);
        if (totalStat > 0)
        {
            num = (int)((float)num * ((float)(100 + totalStat) / 100f));
        }
        return num;
    }
}

/// <summary>
/// Per-level boost configuration built once from a config node; every per-level array is indexed by
/// level - 1.
/// </summary>
public class BoostHelperConfig
{
    private FuzzedInt fuzzedRateInSecs;

    private FuzzedLong fuzzedDuration;

    /// <summary>
    /// effects[i] holds level i+1's effects. Each of the three FuzzedInt arrays is allocated only
    /// when some level sets the matching attribute, and otherwise stays null.
    /// </summary>
    private List<BoostEffectConfig>[] effects;

    private FuzzedInt[] maxDefenseUsesByLevel;

    private FuzzedInt[] maxAttackUsesByLevel;

    private FuzzedInt[] durationByLevel;

    private const int FAKE_RANDOM = 123456789;

    private const uint DELTA_XOR1 = 3397018390U;

    private const uint DELTA_XOR2 = 3329359679U;

    public static FuzzingCoefficients boostCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 3397018390U,
        xor2 = 3329359679U
    };

    /// <summary>
    /// Set to 99 by the constructor; never read from XML.
    /// </summary>
    public float range;

    public List<TagEnum> boostTags;

    public int rateInSecs
    {
        get
        {
            return this.fuzzedRateInSecs.Get(ref BoostHelperConfig.boostCoefficients);
        }
        set
        {
            this.fuzzedRateInSecs = FuzzedInt.Create(ref BoostHelperConfig.boostCoefficients, value);
        }
    }

    public double defaultDuration
    {
        get
        {
            return this.fuzzedDuration.Get(ref BoostHelperConfig.boostCoefficients);
        }
        set
        {
            this.fuzzedDuration = FuzzedLong.Create(ref BoostHelperConfig.boostCoefficients, (long)value);
        }
    }

    /// <summary>
    /// rateInSecs defaults to 0. defaultDuration is read as a double and cast to long, dropping any
    /// fraction, with a default of 10080. boostTags takes the value of each "tag" child of
    /// "boostTags", in document order.
    /// </summary>
    public BoostHelperConfig(BXmlNode config)
    {
        this.fuzzedRateInSecs = FuzzedInt.Create(ref BoostHelperConfig.boostCoefficients, 0);
        this.range = 99f;
        this.rateInSecs = config.BXmlInt("rateInSecs", 0);
        this.effects = this.GetLevelInfoByXml(config.FindChildren("config"));
        this.fuzzedDuration = FuzzedLong.Create(ref BoostHelperConfig.boostCoefficients, (long)config.BXmlDouble("defaultDuration", 10080.0));
        this.boostTags = new List<TagEnum>();
        foreach (BXmlNode node in config.FindChild("boostTags").FindChildren("tag"))
        {
            TagEnum item = node.BXmlTagEnumNoEdit("value");
            this.boostTags.Add(item);
        }
    }

    /// <summary>
    /// Uses -1 as the marker for a missing attribute, so an explicit -1 in the XML counts as
    /// absent. A lazily allocated array gets the full level count, so a level that omits the
    /// attribute leaves its slot unset; GetMaxDefenseUses and its siblings return -1 only when the
    /// whole array is null or the level is past its end.
    /// </summary>
    public List<BoostEffectConfig>[] GetLevelInfoByXml(BXmlNodeIterator levels)
    {
        List<BoostEffectConfig>[] array = new List<BoostEffectConfig>[levels.Count()];
        int num = 0;
        foreach (BXmlNode bxmlnode in levels)
        {
            int num2 = bxmlnode.BXmlInt("maxDefenseUses", -1);
            int num3 = bxmlnode.BXmlInt("maxAttackUses", -1);
            int num4 = bxmlnode.BXmlInt("duration", -1);
            if (num2 != -1)
            {
                if (this.maxDefenseUsesByLevel == null)
                {
                    this.maxDefenseUsesByLevel = new FuzzedInt[levels.Count()];
                }
                this.maxDefenseUsesByLevel[num] = FuzzedInt.Create(ref BoostHelperConfig.boostCoefficients, num2);
            }
            if (num3 != -1)
            {
                if (this.maxAttackUsesByLevel == null)
                {
                    this.maxAttackUsesByLevel = new FuzzedInt[levels.Count()];
                }
                this.maxAttackUsesByLevel[num] = FuzzedInt.Create(ref BoostHelperConfig.boostCoefficients, num3);
            }
            if (num4 != -1)
            {
                if (this.durationByLevel == null)
                {
                    this.durationByLevel = new FuzzedInt[levels.Count()];
                }
                this.durationByLevel[num] = FuzzedInt.Create(ref BoostHelperConfig.boostCoefficients, num4);
            }
            // Every level gets a list, which stays empty when the level has no "effect" children.
            array[num] = new List<BoostEffectConfig>();
            foreach (BXmlNode node in bxmlnode.FindChildren("effect"))
            {
                BoostEffectConfig boostEffectConfig = BoostEffectConfig.GetByXml(node);
                array[num].Add(boostEffectConfig);
            }
            num++;
        }
        return array;
    }

    /// <summary>
    /// Returns the first effect at that level whose type equals tag, or null. Only the upper bound
    /// is checked, so level must be at least 1.
    /// </summary>
    public BoostEffectConfig GetEffect(TagEnum tag, int level = 1)
    {
        if (this.effects == null || this.effects.Length == 0 || level > this.effects.Length)
        {
            return null;
        }
        foreach (BoostEffectConfig boostEffectConfig in this.effects[level - 1])
        {
            if (boostEffectConfig.type == tag)
            {
                return boostEffectConfig;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the stored list itself, so a caller's changes show up in later GetEffect calls.
    /// Returns null when level exceeds the parsed count.
    /// </summary>
    public List<BoostEffectConfig> GetEffects(int level = 1)
    {
        if (this.effects == null || this.effects.Length < level)
        {
            return null;
        }
        return this.effects[level - 1];
    }

    /// <summary>
    /// Number of "config" children parsed; every level from 1 to this value has a list.
    /// </summary>
    public int GetMaxLevel()
    {
        if (this.effects == null)
        {
            return 0;
        }
        return this.effects.Length;
    }

    public bool HasEffect(TagEnum tag, int level = 1)
    {
        return this.GetEffect(tag, level) != null;
    }

    /// <summary>
    /// Returns -1 when no level set maxDefenseUses or level is past the array. Since the array
    /// spans all levels, the length check matches GetMaxLevel.
    /// </summary>
    public int GetMaxDefenseUses(int level = 1)
    {
        if (this.maxDefenseUsesByLevel == null || this.maxDefenseUsesByLevel.Length < level)
        {
            return -1;
        }
        return this.maxDefenseUsesByLevel[level - 1].Get(ref BoostHelperConfig.boostCoefficients);
    }

    public int GetMaxAttackUses(int level = 1)
    {
        if (this.maxAttackUsesByLevel == null || this.maxAttackUsesByLevel.Length < level)
        {
            return -1;
        }
        return this.maxAttackUsesByLevel[level - 1].Get(ref BoostHelperConfig.boostCoefficients);
    }

    /// <summary>
    /// Per-level durations are stored as whole ints and widened here; defaultDuration is separate
    /// and not used as a fallback.
    /// </summary>
    public double GetDuration(int level = 1)
    {
        if (this.durationByLevel == null || this.durationByLevel.Length < level)
        {
            return -1.0;
        }
        return this.durationByLevel[level - 1].Get(ref BoostHelperConfig.boostCoefficients);
    }
}
