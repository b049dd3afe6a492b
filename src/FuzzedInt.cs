/// <summary>
/// Holds an int as an encoded value, a random short and a checksum produced by Util.EncodeInt with
/// the coefficients' xor1. fc.random is passed by ref, so each Set advances it. Instances never
/// change after creation; adding or removing builds a new instance from the decoded value. Get sets
/// Main.fuzzedMemoryModified when decoding fails, unless all fields are zero (never set), in which
/// case it logs and returns 0.
/// </summary>
public class FuzzedInt
{
	public bool IsNull { get { return val1 == 0 && rand1 == 0 && checksum == 0; } }
	
	private int val1;
	private short rand1, checksum;
	
	public static FuzzedInt Create(ref FuzzingCoefficients fc, int initialAmount = 0)
	{
		FuzzedInt fuzzedInt = new FuzzedInt();
		fuzzedInt.Set(ref fc, initialAmount);
		
		return fuzzedInt;
	}
	
	public static FuzzedInt CreateFloat(ref FuzzingCoefficients fc, float initialAmount)
	{
		// For example, 1.2345f becomes 1234 and reads back as 1.234. The cast truncates toward
		// zero.
		return Create(ref fc, (int)(initialAmount*1000));
	}
	
	public static FuzzedInt CreateAndAdd(ref FuzzingCoefficients fc, FuzzedInt original, int delta)
	{
		FuzzedInt fuzzedInt = new FuzzedInt();
		// The original must be decoded with the same coefficients it was encoded with.
		fuzzedInt.Set(ref fc, original.Get(ref fc) + delta);
		
		return fuzzedInt;
	}
	
	public static FuzzedInt CreateAndRemove(ref FuzzingCoefficients fc, FuzzedInt original, int delta)
	{
		FuzzedInt fuzzedInt = new FuzzedInt();
		fuzzedInt.Set(ref fc, original.Get(ref fc) - delta);
		
		return fuzzedInt;
	}
	
	private void Set(ref FuzzingCoefficients fc, int amount)
	{
		Util.EncodeInt(fc.xor1, ref fc.random, amount, out val1, out rand1, out checksum);
	}
	
	public int Get(ref FuzzingCoefficients fc)
	{
		int output = 0;
		// On a failed decode of a set value, the output is still returned after raising the flag.
		if (!Util.DecodeInt(fc.xor1, val1, rand1, checksum, out output))
		{
		    if (IsNull == false)
            {
				Main.fuzzedMemoryModified = true;
            }
            else
            {
                DBG.Log("Tried access uninitialized value.", DBG.LogSeverity.SEVERE);
                return 0;
            }
		}

		return output;
	}
	
	public float GetFloat(ref FuzzingCoefficients fc)
	{
		return Get(ref fc) / 1000f;
	}
}
