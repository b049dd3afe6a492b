/// <summary>
/// A building that grants a peace treaty, usable again after cooldown days.
/// </summary>
public class TreatyHelperConfig
{
	public TagEnum treaty;

	public double cooldown;

	public TreatyHelperConfig(BXmlNode config)
	{
		treaty = Util.BXmlTagEnumNoEdit(config, "treaty");
		cooldown = Util.BXmlDouble(config, "cooldown", 0.0);
	}
}
