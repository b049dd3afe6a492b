/*
 * Collects the type tag of each "spell" child node into spellTypes in document order; duplicate
 * types are kept.
 */
using System.Collections.Generic;

public class SpellFactoryHelperConfig
{
	public List<TagEnum> spellTypes;

	public SpellFactoryHelperConfig(BXmlNode config)
	{
		this.spellTypes = new List<TagEnum>();
		foreach (BXmlNode bxmlnode in config.FindChildren("spell"))
		{
			this.spellTypes.Add(bxmlnode.BXmlTagEnumNoEdit("type"));
		}
	}
}
