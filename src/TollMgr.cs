/// <summary>
/// Road tolls: the coefficients that keep the time tolls were last collected scrambled in memory.
/// </summary>
public class TollMgr
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 0x5B3C91E7;

	private const uint XOR2 = 0x2E84A6D3;

	public static FuzzingCoefficients roadTimeCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};
}
