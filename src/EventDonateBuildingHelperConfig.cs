public class EventDonateBuildingHelperConfig
{
	public EventDonateBuildingHelperConfig(BXmlNode config)
	{
		// Wraps the amount with the class's own coefficients, and an absent attribute gives 0.
		this.fuzzedAmount = FuzzedInt.Create(ref EventDonateBuildingHelperConfig.edbCoefficients, Util.BXmlInt(config, "amount", 0));
	}

	public int amount
	{
		get
		{
			return this.fuzzedAmount.Get(ref EventDonateBuildingHelperConfig.edbCoefficients);
		}
	}

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3694434327u;

	private const uint XOR2 = 3781561680u;

	public static FuzzingCoefficients edbCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3694434327u,
		xor2 = 3781561680u
	};

	private FuzzedInt fuzzedAmount;
}
