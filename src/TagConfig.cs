/*
 * Collects tag values from the "value" attribute of each node as ushorts and answers membership
 * checks against them.
 */
using System.Collections.Generic;
using UnityEngine;

public class TagConfig
{
	public List<ushort> tags;

	public TagConfig(BXmlNodeIterator configs)
	{
		tags = new List<ushort>(configs.Count());
		foreach (BXmlNode config in configs)
		{
			ushort item = (ushort)Util.BXmlTagEnumNoEdit(config, "value");
			tags.Add(item);
		}
	}

	public bool HasTag(TagEnum tag)
	{
		// The tag is cast the same way as the stored values and found by a linear search, so
		// duplicates are harmless.
		return tags.Contains((ushort)tag);
	}
}
