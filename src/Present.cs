using System.Collections.Generic;

/// <summary>
/// Pairs a cost, which is a tag with a FuzzedInt amount, with a reward name;
/// EventPresentWorkshopV2HelperConfig creates cost amounts with the static presentCoefficients.
/// </summary>
public class Present
{
	public Present(KeyValuePair<TagEnum, FuzzedInt> cost, string reward)
	{
		this.cost = cost;
		this.reward = reward;
	}

	public static FuzzingCoefficients presentCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 4144437798u,
		xor2 = 363826991u
	};

	private const int FAKE_RANDOM = 123456789;

	private const uint DELTA_XOR1 = 4144437798u;

	private const uint DELTA_XOR2 = 363826991u;

	public KeyValuePair<TagEnum, FuzzedInt> cost;

	public string reward;
}
