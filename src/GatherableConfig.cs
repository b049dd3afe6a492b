/// <summary>
/// What a gatherable (a tree, a mine) gives in one age: amount of resource for numCitizens citizens
/// working gatherTime seconds.
/// </summary>
public class GatherableConfig
{
	public TagEnum resource;

	public int amount;

	public double gatherTime;

	public int numCitizens;

	public static GatherableConfig GetByXml(BXmlNode node)
	{
		GatherableConfig gatherableConfig = new GatherableConfig();
		gatherableConfig.resource = Util.BXmlTagEnum(node, "resource", TagEnum.GOLD);
		gatherableConfig.amount = Util.BXmlInt(node, "amount", 0);
		gatherableConfig.gatherTime = Util.BXmlDouble(node, "gatherTime", 0.0);
		gatherableConfig.numCitizens = Util.BXmlInt(node, "numCitizens", 1);
		return gatherableConfig;
	}
}
