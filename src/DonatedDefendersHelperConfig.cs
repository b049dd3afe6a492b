/*
 * Reads a donated defender's aggro range, initial delay and target type from a config node. The
 * two numbers sit in FuzzedInt fields accessed through donatedDefenderCoefficients, and targetType
 * defaults to TagEnum.ground_unit.
 */
using UnityEngine;

public class DonatedDefendersHelperConfig
{
	private FuzzedInt fuzzedAggroRange;

	private FuzzedInt fuzzedInitialDelay;

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 416402871U;

	private const uint XOR2 = 1534756472U;

	public static FuzzingCoefficients donatedDefenderCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 416402871U,
		xor2 = 1534756472U
	};

	public TagEnum targetType;

	public int aggroRange
	{
		get
		{
			return this.fuzzedAggroRange.Get(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients);
		}
		set
		{
			this.fuzzedAggroRange = FuzzedInt.Create(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients, value);
		}
	}

	/// <summary>
	/// A float property over an int store: the setter truncates toward zero, so 1.75 is written and
	/// read back as 1.
	/// </summary>
	public float initialDelay
	{
		get
		{
			return this.fuzzedInitialDelay.Get(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients);
		}
		set
		{
			this.fuzzedInitialDelay = FuzzedInt.Create(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients, (int)value);
		}
	}

	/// <summary>
	/// Zeroes both fuzzed fields first, then parses; initialDelay and aggroRange each default to 0.
	/// </summary>
	public DonatedDefendersHelperConfig(BXmlNode config)
	{
		this.fuzzedAggroRange = FuzzedInt.Create(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients, 0);
		this.fuzzedInitialDelay = FuzzedInt.Create(ref DonatedDefendersHelperConfig.donatedDefenderCoefficients, 0);
		this.initialDelay = config.BXmlFloat("initialDelay", 0f);
		this.aggroRange = config.BXmlInt("aggroRange", 0);
		this.targetType = config.BXmlTagEnum("targetType", TagEnum.ground_unit);
	}
}
