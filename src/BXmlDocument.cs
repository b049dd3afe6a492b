/*
 * Holds an XML tree in two shared tables, one for strings and one for node and attribute arrays,
 * and converts that tree to and from System.Xml documents and a versioned binary stream. The
 * constructor runs Reset, so both tables exist before any other call. A binary save writes the
 * version, then the string table (optionally reordered by usage), then the node arrays rewritten
 * through the resulting ID remap. A load reads in the same order and returns false on a version
 * mismatch or on any exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

public class BXmlDocument
{
	const int cVERSION = 1;
	/// <summary>
	/// The root is node 1 because Reset creates the null node at index 0 first and the root right
	/// after it.
	/// </summary>
	const int cROOT_ID = 1;
	BXmlStringTable stringTable;
	BXmlNodeTable   nodeTable;

	public BXmlDocument()
	{
		Reset("Root");
	}

	public BXmlNode Root    { get { return nodeTable.GetNode(cROOT_ID); } }
	public int      StringCount    { get { return stringTable.StringCount; } }
	public int      NodeCount      { get { return nodeTable.NodeCount; } }
	public int      AttributeCount { get { return nodeTable.AttributeCount; } }

	// delayed creation is to avoid this thing being created several times when used as a static
	public void Reset(string rootName)
	{
		// The tables are created only on the first call; later calls clear and reuse the same
		// instances, so nodeTable keeps pointing at the same stringTable.
		if (stringTable == null)
		{
			stringTable = new BXmlStringTable();
			nodeTable = new BXmlNodeTable(stringTable);
		}
		else
		{
			stringTable.Reset();
			nodeTable.Reset();
		}

		// Index 0 of every table is a sentinel (the empty string, a nameless node, an empty
		// attribute), so an ID of 0 means "none" in every link and lookup.
		stringTable.AddString(string.Empty);
		nodeTable.CreateNode(string.Empty, false);
		nodeTable.CreateNode(rootName, false);
		nodeTable.CreateAttribute(string.Empty, string.Empty);
	}

	public void EnsureCapacity(int nodeCount, int attributeCount)
	{
		nodeTable.EnsureCapacity(nodeCount, attributeCount);
	}

	public void Save(XmlDocument output)
	{
		BXmlHelper.SaveXmlNodeRecursive(Root, output, output);
		nodeTable.VerifySizes();
	}

	public void Load(XmlDocument source)
	{
		// The root takes the source element's name; LoadXmlNodeRecursive then fills in that
		// element's attributes and children under Root.
		Reset(source.DocumentElement.Name);

		int nodeCount = 0, attributeCount = 0;
		BXmlHelper.XmlStats(source.DocumentElement, ref nodeCount, ref attributeCount, ref nodeCount);
		// Capacity is set once to the counted totals plus 10, so loading does not regrow the
		// lists.
		nodeTable.EnsureCapacity(nodeCount+10, attributeCount+10);

		BXmlHelper.LoadXmlNodeRecursive(Root, source.DocumentElement);
		nodeTable.VerifySizes();
	}

	public BXmlStats Save(Stream output, bool compressStringIDs)
	{
		BXmlStats stats = new BXmlStats();
		using (BXmlScopedStat total = new BXmlScopedStat(stats, "Total", output))
		{
			BXmlBinaryWriter writer = new BXmlBinaryWriter(output);
			// The version comes first; Load(Stream) rejects any other value.
			writer.Write(cVERSION);

			int[] stringRemap;
			using (BXmlScopedStat strings = new BXmlScopedStat(stats, "WriteStrings", output))
			{
				// Strings must be written before nodes because the node write needs stringRemap,
				// which is null when compression is off.
				stringRemap = stringTable.Write(writer, nodeTable, compressStringIDs);
			}

			using (BXmlScopedStat nodes = new BXmlScopedStat(stats, "WriteNodes", output))
			{
				nodeTable.Write(writer, stringRemap);
			}
		}

		return stats;
	}

	public bool Load(Stream input)
	{
		bool success = false;
		try
		{
			BXmlBinaryReader reader = new BXmlBinaryReader(input);
			int versionRead = reader.ReadInt32();
			if (versionRead == cVERSION)
			{
				// Reads mirror Save's order: strings, then nodes.
				stringTable.Read(reader);
				nodeTable.Read(reader);
				success = true;
			}
		}
		catch (Exception)
		{
			success = false;
		}

		return success;
	}
}
