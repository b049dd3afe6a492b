/// <summary>
/// A timed bonus camp: for duration seconds it offers amount troops.
/// </summary>
public class NinjaCampHelperConfig
{
	public int amount;

	public double duration;

	public string description;

	public NinjaCampHelperConfig(BXmlNode config)
	{
		amount = Util.BXmlInt(config, "amount", 0);
		duration = Util.BXmlDouble(config, "duration", 0.0);
		description = Util.BXmlString(config, "description", string.Empty);
	}
}
