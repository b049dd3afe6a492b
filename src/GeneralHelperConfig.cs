/// <summary>
/// Reads a general's aggro range, initial delay and target type from a config node. The two numbers
/// sit in FuzzedInt fields accessed only through properties that pass this class's own static
/// generalDefenderCoefficients, a different field from the same-named one in
/// GeneralDefenderHelperConfig. targetType defaults to TagEnum.ground_unit.
/// </summary>
public class GeneralHelperConfig
{
    private FuzzedInt fuzzedAggroRange;

    private FuzzedInt fuzzedInitialDelay;

    private const int FAKE_RANDOM = 123456789;

    private const uint XOR1 = 1969218245U;

    private const uint XOR2 = 2119371338U;

    public static FuzzingCoefficients generalDefenderCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 1969218245U,
        xor2 = 2119371338U
    };

    public TagEnum targetType;

    public int aggroRange
    {
        get
        {
            return this.fuzzedAggroRange.Get(ref GeneralHelperConfig.generalDefenderCoefficients);
        }
        set
        {
            this.fuzzedAggroRange = FuzzedInt.Create(ref GeneralHelperConfig.generalDefenderCoefficients, value);
        }
    }

    /// <summary>
    /// The setter casts to int, so any fraction is dropped; 0.5 becomes 0.
    /// </summary>
    public float initialDelay
    {
        get
        {
            return this.fuzzedInitialDelay.Get(ref GeneralHelperConfig.generalDefenderCoefficients);
        }
        set
        {
            this.fuzzedInitialDelay = FuzzedInt.Create(ref GeneralHelperConfig.generalDefenderCoefficients, (int)value);
        }
    }

    /// <summary>
    /// Zeroes both fuzzed fields first, then parses; initialDelay and aggroRange each default to 0.
    /// </summary>
    public GeneralHelperConfig(BXmlNode config)
    {
        this.fuzzedAggroRange = FuzzedInt.Create(ref GeneralHelperConfig.generalDefenderCoefficients, 0);
        this.fuzzedInitialDelay = FuzzedInt.Create(ref GeneralHelperConfig.generalDefenderCoefficients, 0);
        this.initialDelay = config.BXmlFloat("initialDelay", 0f);
        this.aggroRange = config.BXmlInt("aggroRange", 0);
        this.targetType = config.BXmlTagEnum("targetType", TagEnum.ground_unit);
    }
}
