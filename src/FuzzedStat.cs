/// <summary>
/// This is a core structure used in the ftue stats for fuzzing the stat content.
/// Most of the values can be viewed and anyone could edit them, so each value is
/// fuzzed to be very difficult for memory editors.
/// </summary>
public struct FuzzedStat
{
	public readonly TagEnum Tag;	
	public readonly FuzzedInt FuzzedInt;
	
	private FuzzedStat(ref FuzzingCoefficients fc, TagEnum tag, int initialAmount)
	{                     
		this.Tag = tag;
		// Each FuzzedStat holds its own encoded value, created with the caller's coefficients; the
		// same coefficients must be passed to decode it.
		this.FuzzedInt = FuzzedInt.Create(ref fc, initialAmount);
	}
	
	public static FuzzedStat Create(ref FuzzingCoefficients fc, TagEnum tag, int initialAmount)
	{
		FuzzedStat fs = new FuzzedStat(ref fc, tag, initialAmount);
		return fs;
	}
}
