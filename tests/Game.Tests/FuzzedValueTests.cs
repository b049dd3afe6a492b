/*
 * Checks that FuzzedInt gives back the values stored in it, including sums and floats, and that
 * overwriting its private field sets Main's static fuzzedMemoryModified flag.
 */
using System.Reflection;
using Xunit;

public class FuzzedValueTests
{
	[Fact]
	public void AFuzzedIntGivesBackItsValueAndTellsWhenItWasTamperedWith()
	{
		FuzzingCoefficients fc = new FuzzingCoefficients { random = 12345, xor1 = 0xA5C3F00Du };
		FuzzedInt gold = FuzzedInt.Create(ref fc, 1500);
		Assert.Equal(1500, gold.Get(ref fc));
		Assert.Equal(1750, FuzzedInt.CreateAndAdd(ref fc, gold, 250).Get(ref fc));
		// 1.2345f comes back as 1.234f, so a stored float keeps only three decimals.
		Assert.Equal(1.234f, FuzzedInt.CreateFloat(ref fc, 1.2345f).GetFloat(ref fc));
		Assert.Equal(0, new FuzzedInt().Get(ref fc));

		// The flag is static and shared with other tests, so it is cleared before the check and
		// again afterwards.
		Main.fuzzedMemoryModified = false;
		typeof(FuzzedInt).GetField("val1", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gold, 999999);
		gold.Get(ref fc);
		Assert.True(Main.fuzzedMemoryModified);
		Main.fuzzedMemoryModified = false;
	}
}
