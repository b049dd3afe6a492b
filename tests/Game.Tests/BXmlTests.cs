/*
 * Checks a binary XML document type. An XmlDocument is loaded into a BXmlDocument, saved to a
 * stream, read back, and its nodes, attributes and sibling links are checked against the source.
 * Loading from a stream returns false when the stream starts with another version number. Typed
 * reads fall back to the given default.
 */
using System.IO;
using System.Xml;
using Core.Enums;
using Xunit;

public class BXmlTests
{
	const string Xml = "<Config><Entity id=\"TownHall\" hp=\"1500\"><Level n=\"1\" /><Level n=\"2\" /></Entity><Entity id=\"Wall\" /></Config>";

	[Fact]
	public void ADocumentSavedInBinaryLoadsBackTheSame()
	{
		XmlDocument xml = new XmlDocument();
		xml.LoadXml(Xml);
		BXmlDocument document = new BXmlDocument();
		document.Load(xml);

		MemoryStream binary = new MemoryStream();
		document.Save(binary, true);
		// Save leaves the stream at its end, so the position is reset before reading.
		binary.Position = 0;
		BXmlDocument loaded = new BXmlDocument();
		Assert.True(loaded.Load(binary));

		BXmlNode root = loaded.Root;
		Assert.Equal("Config", root.Name);
		BXmlNode townHall = root.FindChild("Entity");
		Assert.Equal("TownHall", townHall.FindAttribute("id").Value);
		Assert.Equal("1500", townHall.FindAttribute("hp").Value);
		int levels = 0;
		foreach (BXmlNode level in townHall.FindChildren("Level"))
		{
			levels++;
			Assert.Equal(levels.ToString(), level.FindAttribute("n").Value);
		}
		Assert.Equal(2, levels);
		Assert.Equal("Wall", townHall.NextSibling.FindAttribute("id").Value);
		// A missing child comes back as a node whose IsNull is true rather than as null.
		Assert.True(townHall.FindChild("Missing").IsNull);

		XmlDocument back = new XmlDocument();
		loaded.Save(back);
		// Converting back must reproduce the original text exactly, self-closing elements
		// included.
		Assert.Equal(Xml, back.OuterXml);
	}

	[Fact]
	public void ABinaryOfAnotherVersionIsRefused()
	{
		MemoryStream binary = new MemoryStream();
		new BinaryWriter(binary).Write(2);
		binary.Position = 0;
		Assert.False(new BXmlDocument().Load(binary));
	}

	[Fact]
	public void TypedReadsGiveTheDefaultForAMissingOrUnreadableValue()
	{
		XmlDocument xml = new XmlDocument();
		xml.LoadXml("<Entity hp=\"1500\" speed=\"fast\" built=\"yes\" type=\"town_hall\" cap=\"MAX_wall\" other=\"no_such_tag\" />");
		BXmlDocument document = new BXmlDocument();
		document.Load(xml);
		BXmlNode entity = document.Root;

		Assert.Equal(1500, entity.BXmlInt("hp", 0));
		// The value fast is not a float, so the default 2.5 comes back.
		Assert.Equal(2.5f, entity.BXmlFloat("speed", 2.5f));
		Assert.Equal(7, entity.BXmlInt("missing", 7));
		Assert.True(entity.BXmlBool("built", false));
		Assert.Equal(TagEnum.town_hall, entity.BXmlTagEnum("type", TagEnum.NULL));
		// A value with the MAX_ prefix still reads as the wall tag.
		Assert.Equal(TagEnum.wall, entity.BXmlTagEnum("cap", TagEnum.NULL));
		// A name matching no tag reads as NULL.
		Assert.Equal(TagEnum.NULL, entity.BXmlTagEnumNoEdit("other"));
	}
}
