/*
 * Interns strings: a list maps an ID to its text and a dictionary maps text back to its ID, so
 * each distinct string is stored once and IDs are list positions. Write can reorder strings by how
 * often the node table references them, and returns the old-to-new map the node table uses to
 * rewrite its IDs. Read restores both structures from the stream.
 */
using System;
using System.Collections.Generic;

public class BXmlStringTable
{
	List<string> stringTable = new List<string>();
	Dictionary<string,int> stringIndexTable = new Dictionary<string, int>();

	public BXmlStringTable()
	{}

	public int StringCount { get { return stringTable.Count; } }

	public void Reset()
	{
		stringTable.Clear();
		stringIndexTable.Clear();
	}

	// Return the id for this string, creating a new one if it doesn't already exist in our table.
	public int AddString(string value)
	{
		int stringID;
		// A repeated string returns its existing ID; a new one gets the next index. A null value
		// throws, as Dictionary keys cannot be null.
		if (!stringIndexTable.TryGetValue(value, out stringID))
		{
			stringID = stringTable.Count;
			stringTable.Add(value);
			stringIndexTable.Add(value, stringID);
		}

		return stringID;
	}

	public string GetString(int index)
	{
		return stringTable[index];
	}

	public int GetStringID(string value)
	{
		int index;
		// On a miss TryGetValue leaves index at 0, so an unknown string returns the same ID as the
		// empty string.
		stringIndexTable.TryGetValue(value, out index);
		return index;
	}

	public int[] Write(BXmlBinaryWriter writer, BXmlNodeTable nodeTable, bool compressStringIDs)
	{
		if (!compressStringIDs)
		{
			writer.Write7BitEncoded(stringTable.Count);
			for (int i = 0; i < stringTable.Count; ++i)
			{
				writer.Write(stringTable[i]);
			}

			// A null remap tells the node write to keep IDs as they are.
			return null;
		}
		else
		{
			int   [] indexMap = new int   [stringTable.Count];
			int   [] indexMapKeys = new int   [stringTable.Count];
			int   [] usageItems = new int   [stringTable.Count];

			for (int i = 0; i < indexMapKeys.Length; ++i)
			{
				indexMapKeys[i] = i;
			}

			// ID 0 is seeded above the total reference count so it sorts first and keeps meaning
			// the empty string. For example, 3 nodes and 2 attributes seed 3 + 4 + 1 = 8 before
			// counting.
			usageItems[0] = nodeTable.NodeCount + nodeTable.AttributeCount * 2 + 1;
			nodeTable.CountStringIDs(usageItems);

			// sort by usage
			Array.Sort(usageItems, indexMapKeys);
			Array.Reverse(usageItems);
			Array.Reverse(indexMapKeys);

			// Build a mapping from old to new string IDs
			for (int i = 0; i < indexMap.Length; ++i)
			{
				// For example, sorted keys [0, 2, 1] give indexMap[0]=0, indexMap[2]=1 and
				// indexMap[1]=2, so the most-used old ID 2 becomes 1.
				indexMap[indexMapKeys[i]] = i;
			}

			// Write out our table using the sorted indices:
			writer.Write7BitEncoded(stringTable.Count);
			for (int i = 0; i < stringTable.Count; ++i)
			{
				writer.Write(stringTable[indexMapKeys[i]]);
			}
			
			return indexMap;
		}
	}

	public void Read(BXmlBinaryReader reader)
	{
		int stringCount = reader.Read7BitEncoded();

		stringTable = new List<string>(stringCount);
		for (int i = 0; i < stringCount; ++i)
		{
			stringTable.Add(reader.ReadString());
		}

		stringIndexTable = new Dictionary<string,int>(stringCount);
		for (int i = 0; i < stringTable.Count; ++i)
		{
			// Dictionary.Add throws on a repeated string; under Load(Stream) that becomes a false
			// result.
			stringIndexTable.Add(stringTable[i], i);
		}
	}
}
