/// <summary>
/// Reads an initial delay as a double, an aggro range and a target type from a config node into
/// plain fields, with defaults 0, 0 and TagEnum.ground_unit.
/// </summary>
public class MongolGeneralHelperConfig
{
	public double initialDelay;

	public int aggroRange;

	public TagEnum targetType;

	public MongolGeneralHelperConfig(BXmlNode config)
	{
		this.initialDelay = config.BXmlDouble("initialDelay", 0.0);
		this.aggroRange = config.BXmlInt("aggroRange", 0);
		this.targetType = config.BXmlTagEnum("targetType", TagEnum.ground_unit);
	}
}
