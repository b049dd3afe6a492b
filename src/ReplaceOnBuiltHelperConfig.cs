/*
 * Reads the single replaceType tag from the given XML node when constructed.
 */
using UnityEngine;

public class ReplaceOnBuiltHelperConfig
{
	public ReplaceOnBuiltHelperConfig(BXmlNode config)
	{
		this.replaceType = Util.BXmlTagEnumNoEdit(config, "replaceType");
	}

	public TagEnum replaceType;
}
