/*
 * Reads an activation helper's resource key, spell, fill-display flag and minimum level from a
 * config node, keeping the level only in fuzzed form behind the minLevel property.
 */
using UnityEngine;

public class ActivationHelperConfig
{
    private const int FAKE_RANDOM = 123456789;
    private const uint DELTA_XOR1 = 2508367607u;
    private const uint DELTA_XOR2 = 2824114791u;
    
    public TagEnum resourceKey;
    private FuzzedInt fuzzedMinLevel;
    public TagEnum spell;
    public bool hasFillDisplay;

    public static FuzzingCoefficients activationCoefficients = new FuzzingCoefficients
    {
        random = 123456789,
        xor1 = 2508367607u,
        xor2 = 2824114791u
    };

    public ActivationHelperConfig(BXmlNode config)
    {
        resourceKey = Util.BXmlTagEnumNoEdit(config, "resourceKey");
        // A missing minLevel attribute gives 0, which is then wrapped using the static
        // coefficients shared by every instance.
        this.fuzzedMinLevel = FuzzedInt.Create(ref ActivationHelperConfig.activationCoefficients, Util.BXmlInt(config, "minLevel", 0));
        spell = Util.BXmlTagEnumNoEdit(config, "spell");
        this.hasFillDisplay = Util.BXmlBool(config, "hasFillDisplay", true);
    }

    /// <summary>
    /// Both accessors use the same static coefficients as the constructor; a set replaces the
    /// stored FuzzedInt with a new one.
    /// </summary>
    public int minLevel
    {
        get => fuzzedMinLevel.Get(ref activationCoefficients);
        set => fuzzedMinLevel = FuzzedInt.Create(ref activationCoefficients, value);
    }
}
