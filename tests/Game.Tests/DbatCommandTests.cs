/*
 * Round-trips a DbatCommand through a stream: written values must decode in the same order and
 * types, and a damaged packet must be refused.
 */
using System.IO;
using ElreVel.Dbat.Core;
using Xunit;

public class DbatCommandTests
{
	[Fact]
	public void APacketDecodesToTheCommandThatWasEncoded()
	{
		DbatCommand sent = new DbatCommand(DbatCommand.CommandId.GtoS_LogEvent);
		sent.WriteInt32(42);
		sent.WriteString("town hall");
		sent.WriteFloat64(1.5);

		MemoryStream wire = new MemoryStream();
		sent.EncodeTo(wire, new byte[8]);
		// The stream has to be rewound before decoding, or DecodeFrom would start reading at the
		// end of the written packet.
		wire.Position = 0;

		DbatCommand received = new DbatCommand();
		Assert.True(DbatCommand.DecodeFrom(received, wire));
		Assert.Equal(DbatCommand.CommandId.GtoS_LogEvent, received.Id);
		Assert.Equal(42, received.ReadInt32());
		Assert.Equal("town hall", received.ReadString());
		Assert.Equal(1.5, received.ReadFloat64());
		// Nothing may be left over once the three values have been read, so the encoding adds no
		// stray payload bytes.
		Assert.False(received.HasDataToRead);
	}

	[Fact]
	public void APacketWithABrokenFooterIsRejected()
	{
		DbatCommand sent = new DbatCommand(DbatCommand.CommandId.GtoS_HeartBeat);
		sent.WriteInt32(7);
		MemoryStream wire = new MemoryStream();
		sent.EncodeTo(wire, new byte[8]);
		byte[] bytes = wire.ToArray();
		// Flipping every bit of the final byte damages the footer, and DecodeFrom reports that by
		// returning false instead of throwing.
		bytes[bytes.Length - 1] ^= 0xFF;

		DbatCommand received = new DbatCommand();
		Assert.False(DbatCommand.DecodeFrom(received, new MemoryStream(bytes)));
	}
}
