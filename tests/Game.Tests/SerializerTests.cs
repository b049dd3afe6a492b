/*
 * Round-trips values through Base64BitSerializer, and checks that it refuses values too wide for
 * their bit width and input that is not Base64.
 */
using System;
using System.Text;
using Xunit;

public class SerializerTests
{
	[Fact]
	public void Base64BitSerializerReadsBackWhatItWrote()
	{
		StringBuilder output = new StringBuilder();
		using (Base64BitSerializer writer = new Base64BitSerializer(output))
		{
			writer.SyncSignedInt(4, -8);
			writer.SyncUnsignedInt(32, 0xDEADBEEFu);
			writer.SyncBit(true);
			writer.SyncUnsignedInt(13, 4097);
			writer.SyncFixed(8, 4, 2.3f);
		}

		Base64BitSerializer reader = new Base64BitSerializer(output.ToString());
		Assert.Equal(-8, reader.SyncSignedInt(4, 0));
		Assert.Equal(0xDEADBEEFu, reader.SyncUnsignedInt(32, 0u));
		Assert.True(reader.SyncBit(false));
		Assert.Equal(4097, reader.SyncUnsignedInt(13, 0));
		// The value comes back as the nearest sixteenth: 2.3 × 16 = 36.8, which is rounded to 37,
		// and 37/16 = 2.3125.
		Assert.Equal(2.3125f, reader.SyncFixed(8, 4, 0f));
	}

	[Fact]
	public void ValuesOutsideTheirWidthAndBadInputAreRefused()
	{
		Base64BitSerializer writer = new Base64BitSerializer(new StringBuilder());
		// Four signed bits hold -8 to 7, so 8 is refused. Three unsigned bits hold 0 to 7, and any
		// width above 32 is refused.
		Assert.Throws<ArgumentException>(() => writer.SyncSignedInt(4, 8));
		Assert.Throws<ArgumentException>(() => writer.SyncUnsignedInt(3, 8));
		Assert.Throws<ArgumentException>(() => writer.SyncSignedInt(33, 0));

		Base64BitSerializer reader = new Base64BitSerializer("!!");
		// xUnit's Assert.Throws matches the exact type, so the reader must throw Exception itself
		// and not a subtype.
		Assert.Throws<Exception>(() => reader.SyncUnsignedInt(8, 0));
	}
}
