/*
 * Builds two helper configs from BXmlNode: one ignores its node, and the other gathers every
 * coordinate child into a list of points.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArchiveHelperConfig
{
	public ArchiveHelperConfig(BXmlNode config)
	{
	}
}

// Config class for GridCodeExclusionHelper
public class GridCodeExclusionConfig
{
	List<Vector2> coordinates;

	public GridCodeExclusionConfig(BXmlNode config)
	{
		coordinates = new List<Vector2>();
		foreach (BXmlNode node in config.FindChildren("coordinate"))
		{
			// A coordinate child without an x or y attribute gets 0 for that axis.
			coordinates.Add(new Vector2(Util.BXmlInt(node, "x", 0), Util.BXmlInt(node, "y", 0)));
		}
	}

	public List<Vector2> GetCoordinates()
	{
		return coordinates;
	}
}
