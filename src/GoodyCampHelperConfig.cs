using System.Collections.Generic;

/// <summary>
/// A camp that citizens negotiate with for negotiateTime seconds to get its rewards.
/// </summary>
public class GoodyCampHelperConfig
{
	public float negotiateTime;

	public int numCitizens;

	public List<DeltaConfig> rewards;

	public GoodyCampHelperConfig(BXmlNode config)
	{
		negotiateTime = Util.BXmlFloat(config, "negotiateTime", 0f);
		numCitizens = Util.BXmlInt(config, "numCitizens", 0);
		rewards = DeltaConfig.GetManyByXml(config.FindChild("rewards").FindChildren("delta"));
	}
}
