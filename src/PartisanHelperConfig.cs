using System.Collections.Generic;

/// <summary>
/// The defenders a building lets out when destroyed: the listed partisans, and numRandomDefenders
/// more picked from them.
/// </summary>
public class PartisanHelperConfig
{
	public List<PartisanConfig> partisans;

	private List<BXmlNode> partisanNodes;

	public int numRandomDefenders;

	public TagEnum defenderSource;

	public float startingDamagePercent;

	public bool useGeneralDefenderTitle;

	public bool useUnspawnedDefenders;

	public PartisanHelperConfig(BXmlNode config)
	{
		partisans = new List<PartisanConfig>();
		partisanNodes = new List<BXmlNode>();
		foreach (BXmlNode child in config.FindChildren("partisan"))
		{
			partisans.Add(new PartisanConfig(child));
			partisanNodes.Add(child);
		}
		numRandomDefenders = Util.BXmlInt(config, "numRandomDefenders", 0);
		defenderSource = Util.BXmlTagEnum(config, "defenderSource", TagEnum.NULL);
		startingDamagePercent = Util.BXmlFloat(config, "startingDamagePercent", 0f);
		useGeneralDefenderTitle = Util.BXmlBool(config, "useGeneralDefenderTitle", false);
		useUnspawnedDefenders = Util.BXmlBool(config, "useUnspawnedDefenders", false);
	}

	/// <summary>
	/// A fresh copy of one of the partisans, picked at random (battle-deterministic), so the caller
	/// may change it.
	/// </summary>
	public PartisanConfig GetRandomDefender()
	{
		return new PartisanConfig(partisanNodes[Util.RandomRangeForBattle(0, partisanNodes.Count)]);
	}
}
