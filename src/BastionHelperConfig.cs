/*
 * Holds two helper configs: one ignores its node, and the other reads a float percentReduction and
 * a list of troop tags.
 */
using System.Collections.Generic;

public class BastionConfig
{
	public BastionConfig(BXmlNode config)
	{
	}
}

/// <summary>
/// This class is for the Troop Damage Reduction Helper.
/// </summary>

public class TroopDamageReductionConfig
{
	private float percentReduction;
	private List<TagEnum> troops;

	public TroopDamageReductionConfig(BXmlNode config)
	{
		percentReduction = Util.BXmlFloat(config, "percentReduction", 0);

		troops = new List<TagEnum>();
		foreach (BXmlNode node in config.FindChildren("troop"))
		{
			// A troop child without a tag attribute adds TagEnum.NULL to the list.
			troops.Add(Util.BXmlTagEnum(node, "tag", TagEnum.NULL));
		}
	}

	public float GetPercentReduction()
	{
		return percentReduction;
	}

	public List<TagEnum> GetTroops()
	{
		return troops;
	}
}
