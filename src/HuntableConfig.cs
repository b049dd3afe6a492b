/// <summary>
/// What a huntable animal gives in one age: rewardAmount of reward for numCitizens citizens hunting
/// harvestTime seconds.
/// </summary>
public class HuntableConfig
{
	public TagEnum reward;

	public int rewardAmount;

	public double harvestTime;

	public int numCitizens;

	public static HuntableConfig GetByXml(BXmlNode node)
	{
		HuntableConfig huntableConfig = new HuntableConfig();
		huntableConfig.reward = Util.BXmlTagEnum(node, "reward", TagEnum.FOOD);
		huntableConfig.rewardAmount = Util.BXmlInt(node, "rewardAmount", 0);
		huntableConfig.harvestTime = Util.BXmlDouble(node, "harvestTime", 0.0);
		huntableConfig.numCitizens = Util.BXmlInt(node, "numCitizens", 1);
		return huntableConfig;
	}
}
