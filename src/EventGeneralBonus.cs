/// <summary>
/// One bonus that an event general grants: what, and how much.
/// </summary>
public class EventGeneralBonus
{
	public TagEnum key;

	public int amount;

	public EventGeneralBonus(BXmlNode config)
	{
		key = Util.BXmlTagEnumNoEdit(config, "key");
		amount = Util.BXmlInt(config, "amount", 0);
	}
}
