/// <summary>
/// A special deal (numbered from 1); killStat is the stat that records it as bought.
/// </summary>
public class SpecialDealConfig
{
	public int id;

	public TagEnum killStat;

	public static SpecialDealConfig Get(int id)
	{
		foreach (SpecialDealConfig specialDeal in Main.gameConfig.specialDeals)
		{
			if (specialDeal.id == id)
			{
				return specialDeal;
			}
		}
		return null;
	}

	public static SpecialDealConfig GetByXml(BXmlNode node)
	{
		SpecialDealConfig specialDealConfig = new SpecialDealConfig();
		specialDealConfig.id = Util.BXmlInt(node, "id", 0);
		specialDealConfig.killStat = Util.BXmlTagEnumNoEdit(node, "killStat");
		return specialDealConfig;
	}
}
