/// <summary>
/// A peace treaty: how long it protects (in hours), lengthened by the treaty techs in percent.
/// </summary>
public class PeaceTreatyConfig
{
	public TagEnum tag;

	public double lengthHours;

	public static PeaceTreatyConfig Get(TagEnum tag)
	{
		PeaceTreatyConfig peaceTreatyConfig;
		Main.gameConfig.peaceTreaties.TryGetValue(tag, out peaceTreatyConfig);
		return peaceTreatyConfig;
	}

	/// <summary>
	/// The length in seconds; with bonus, raised by the player's peace treaty bonus.
	/// </summary>
	public double GetTreatyLength(PlayerModel pm, bool withBonus)
	{
		double seconds = lengthHours * Consts.SECONDS_PER_HOUR;
		if (withBonus && pm != null)
		{
			seconds = seconds * (100.0 + Util.GetPeaceTreatyBonus(pm)) / 100.0;
		}
		return seconds;
	}

	public static PeaceTreatyConfig GetByXml(BXmlNode node)
	{
		PeaceTreatyConfig peaceTreatyConfig = new PeaceTreatyConfig();
		peaceTreatyConfig.tag = Util.BXmlTagEnumNoEdit(node, "name");
		peaceTreatyConfig.lengthHours = Util.BXmlDouble(node, "lengthHours", 0.0);
		return peaceTreatyConfig;
	}
}
