using System.Collections.Generic;

/// <summary>
/// The coalitions that the armory researches, one "coalition" child each.
/// </summary>
public class ArmoryHelperConfig
{
	public List<TagEnum> coalitionTypes;

	public ArmoryHelperConfig(BXmlNode config)
	{
		coalitionTypes = new List<TagEnum>();
		foreach (BXmlNode child in config.FindChildren("coalition"))
		{
			coalitionTypes.Add(Util.BXmlTagEnumNoEdit(child, "type"));
		}
	}
}
