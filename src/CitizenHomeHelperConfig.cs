/*
 * Reads one integer, citizenOverrideAmount, from an XML node and stores it only inside a FuzzedInt
 * built with coefficients that every instance shares through a static field.
 */
using UnityEngine;

public class CitizenHomeHelperConfig
{
	public CitizenHomeHelperConfig(BXmlNode node)
	{
		this.fuzzedCitizenOverrideAmount = FuzzedInt.Create(ref CitizenHomeHelperConfig.homeHelperCoefficients, 0);
		// The parsed value goes through the property setter, so it is stored with FuzzedInt.Create
		// rather than in a plain int field.
		this.citizenOverrideAmount = Util.BXmlInt(node, "citizenOverrideAmount", 0);
	}

	/// <summary>
	/// Get receives the same static coefficients that the setter gave to Create, so both sides work
	/// from one shared set.
	/// </summary>
	public int citizenOverrideAmount
	{
		get
		{
			return this.fuzzedCitizenOverrideAmount.Get(ref CitizenHomeHelperConfig.homeHelperCoefficients);
		}
		set
		{
			this.fuzzedCitizenOverrideAmount = FuzzedInt.Create(ref CitizenHomeHelperConfig.homeHelperCoefficients, value);
		}
	}

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 1669247659u;

	private const uint XOR2 = 2899484054u;

	private FuzzedInt fuzzedCitizenOverrideAmount;

	public static FuzzingCoefficients homeHelperCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 1669247659u,
		xor2 = 2899484054u
	};
}
