using System.Collections.Generic;
using Core.Enums;

/// <summary>
/// The set of tags an entity carries, stored as ushort like TagConfig.
/// </summary>
public class TagComponent
{
	public List<ushort> tags = new List<ushort>();

	public bool HasTag(TagEnum tag)
	{
		return tags.Contains((ushort)tag);
	}
}
