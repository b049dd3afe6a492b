/*
 * Holds one coalition troop entry, a type tag with an amount and level, parsed from an XML node.
 * The two numbers sit in FuzzedInt fields that are created and read with
 * coalitionTroopCoefficients. GetManyByXml maps each node of an iterator through GetByXml in
 * order, and CoalitionHelperConfig uses it to build each level's troop list.
 */
using System.Collections.Generic;

public class CoalitionTroopConfig
{
    private FuzzedInt fuzzedAmount;

    private FuzzedInt fuzzedLevel;

    private const int FAKE_RANDOM = 123456789;

    private const uint DELTA_XOR1 = 1109120479U;

    private const uint DELTA_XOR2 = 2634692954U;

    public static FuzzingCoefficients coalitionTroopCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 1109120479U,
        xor2 = 2634692954U
    };

    public TagEnum type;

    public int amount
    {
        get
        {
            return this.fuzzedAmount.Get(ref CoalitionTroopConfig.coalitionTroopCoefficients);
        }
        set
        {
            this.fuzzedAmount = FuzzedInt.Create(ref CoalitionTroopConfig.coalitionTroopCoefficients, value);
        }
    }

    public int level
    {
        get
        {
            return this.fuzzedLevel.Get(ref CoalitionTroopConfig.coalitionTroopCoefficients);
        }
        set
        {
            this.fuzzedLevel = FuzzedInt.Create(ref CoalitionTroopConfig.coalitionTroopCoefficients, value);
        }
    }
    /// <summary>
    /// Returns the raw FuzzedInt; reading the number back needs coalitionTroopCoefficients, as the
    /// amount getter uses.
    /// </summary>
    public FuzzedInt GetFuzzedAmount()
    {
        return fuzzedAmount;
    }

    public FuzzedInt GetFuzzedLevel()
    {
        return fuzzedLevel;
    }

    public CoalitionTroopConfig()
    {
        this.fuzzedAmount = FuzzedInt.Create(ref CoalitionTroopConfig.coalitionTroopCoefficients, 0);
        this.fuzzedLevel = FuzzedInt.Create(ref CoalitionTroopConfig.coalitionTroopCoefficients, 0);
    }

    /// <summary>
    /// Defaults are TagEnum.NULL for type and 0 for amount and level.
    /// </summary>
    public static CoalitionTroopConfig GetByXml(BXmlNode node)
    {
        CoalitionTroopConfig result = new CoalitionTroopConfig
        {
            type = node.BXmlTagEnum("type", TagEnum.NULL),
            amount = node.BXmlInt("amount", 0),
            level = node.BXmlInt("level", 0)
        };
        return result;
    }

    public static List<CoalitionTroopConfig> GetManyByXml(BXmlNodeIterator nodes)
    {
        List<CoalitionTroopConfig> list = new List<CoalitionTroopConfig>();
        foreach (BXmlNode node in nodes)
        {
            list.Add(CoalitionTroopConfig.GetByXml(node));
        }
        return list;
    }
}
