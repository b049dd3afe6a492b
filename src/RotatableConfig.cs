/*
 * Accepts a config node but reads nothing from it.
 */
using UnityEngine;

public class RotatableConfig
{
	public RotatableConfig(BXmlNode config)
	{
	}
}
