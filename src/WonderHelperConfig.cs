using System.Collections.Generic;

/// <summary>
/// A wonder: built in stages from contributions, then giving its bonuses (grouped by kind, e.g.
/// wonder_player_stat, wonder_spell) and boosting the tags it names.
/// </summary>
public class WonderHelperConfig
{
	public TagEnum contributionType;

	public int contributionAmount;

	public int originalContributionAmount;

	public int numCitizens;

	public int overrideNumCitizens;

	public int stages;

	public int totalXp;

	public double workTime;

	public double timeScale;

	public List<TagEnum> boostTags;

	public Dictionary<TagEnum, List<WonderBonus>> wonderBonuses;

	public WonderHelperConfig(BXmlNode config)
	{
		contributionType = Util.BXmlTagEnum(config, "contributionType", TagEnum.GOLD);
		contributionAmount = Util.BXmlInt(config, "contributionAmount", 0);
		originalContributionAmount = Util.BXmlInt(config, "originalContributionAmount", contributionAmount);
		numCitizens = Util.BXmlInt(config, "numCitizens", 0);
		overrideNumCitizens = Util.BXmlInt(config, "overrideNumCitizens", numCitizens);
		stages = Util.BXmlInt(config, "stages", 1);
		totalXp = Util.BXmlInt(config, "totalXp", 0);
		workTime = Util.BXmlDouble(config, "workTime", 0.0);
		timeScale = Util.BXmlDouble(config, "timeScale", 1.0);
		boostTags = new List<TagEnum>();
		foreach (BXmlNode child in config.FindChildren("boost"))
		{
			boostTags.Add(Util.BXmlTagEnumNoEdit(child, "tag"));
		}
		wonderBonuses = new Dictionary<TagEnum, List<WonderBonus>>();
		foreach (BXmlNode child in config.FindChildren("bonus"))
		{
			TagEnum type = Util.BXmlTagEnumNoEdit(child, "type");
			if (!wonderBonuses.ContainsKey(type))
			{
				wonderBonuses[type] = new List<WonderBonus>();
			}
			wonderBonuses[type].Add(new WonderBonus(child));
		}
	}

	/// <summary>
	/// The bonuses of one kind; empty when the wonder has none of it.
	/// </summary>
	public List<WonderBonus> GetWonderBonus(TagEnum type)
	{
		List<WonderBonus> bonuses;
		return wonderBonuses.TryGetValue(type, out bonuses) ? bonuses : new List<WonderBonus>();
	}
}
