/// <summary>
/// An event building that makes a spell (named without its level suffix) or an air troop, amount
/// at a time, every regenTime seconds.
/// </summary>
public class EventSpellFactoryHelperConfig
{
	public string spell;

	public string airTroop;

	public int amount;

	public double regenTime;

	public EventSpellFactoryHelperConfig(BXmlNode config)
	{
		spell = Util.BXmlString(config, "spell", string.Empty);
		airTroop = Util.BXmlString(config, "airTroop", string.Empty);
		amount = Util.BXmlInt(config, "amount", 0);
		regenTime = Util.BXmlDouble(config, "regenTime", 0.0);
	}
}
