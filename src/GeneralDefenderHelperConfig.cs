/// <summary>
/// Parses a general defender's aggro range, initial delay, target type and maximum general count
/// from a config node. The numbers sit in FuzzedInt and FuzzedLong fields read and written through
/// generalDefenderCoefficients. Each property converts on the way: initialDelay truncates a float
/// to int, and maxGenerals casts a double to long and reads it back as double. The constructor
/// zeroes all three fuzzed fields before the setters run, and targetType defaults to
/// TagEnum.ground_unit.
/// </summary>
public class GeneralDefenderHelperConfig
{
    private FuzzedInt fuzzedAggroRange;

    private FuzzedInt fuzzedInitialDelay;

    private FuzzedLong fuzzedMaxGenerals;

    private const int FAKE_RANDOM = 123456789;

    private const uint XOR1 = 3930514333U;

    private const uint XOR2 = 3341679975U;

    public static FuzzingCoefficients generalDefenderCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 3930514333U,
        xor2 = 3341679975U
    };

    public TagEnum targetType;

    public int aggroRange
    {
        get
        {
            return this.fuzzedAggroRange.Get(ref GeneralDefenderHelperConfig.generalDefenderCoefficients);
        }
        set
        {
            this.fuzzedAggroRange = FuzzedInt.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, value);
        }
    }

    /// <summary>
    /// Whole seconds only: setting 2.9 stores 2, and the getter returns 2.0.
    /// </summary>
    public float initialDelay
    {
        get
        {
            return this.fuzzedInitialDelay.Get(ref GeneralDefenderHelperConfig.generalDefenderCoefficients);
        }
        set
        {
            this.fuzzedInitialDelay = FuzzedInt.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, (int)value);
        }
    }

    /// <summary>
    /// The setter casts to long, so 3.7 becomes 3; the getter widens the long back to double.
    /// </summary>
    public double maxGenerals
    {
        get
        {
            return this.fuzzedMaxGenerals.Get(ref GeneralDefenderHelperConfig.generalDefenderCoefficients);
        }
        set
        {
            this.fuzzedMaxGenerals = FuzzedLong.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, (long)value);
        }
    }

    public GeneralDefenderHelperConfig(BXmlNode config)
    {
        this.fuzzedAggroRange = FuzzedInt.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, 0);
        this.fuzzedInitialDelay = FuzzedInt.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, 0);
        this.fuzzedMaxGenerals = FuzzedLong.Create(ref GeneralDefenderHelperConfig.generalDefenderCoefficients, 0L);
        this.initialDelay = config.BXmlFloat("initialDelay", 0f);
        this.aggroRange = config.BXmlInt("aggroRange", 0);
        this.targetType = config.BXmlTagEnum("targetType", TagEnum.ground_unit);
        // Defaults to 1 when the attribute is absent; the int is widened to double, then cast to
        // long by the setter.
        this.maxGenerals = config.BXmlInt("maxGenerals", 1);
    }
}
