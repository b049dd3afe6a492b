/// <summary>
/// A building that spawns defenders when enemies come within its aggro range.
/// </summary>
public class DefenderFactoryHelperConfig
{
	public TagEnum defenderType;

	public TagEnum targetType;

	public int aggroRange;

	public float initialDelay;

	public float spawnInterval;

	public bool continous;

	public DefenderFactoryHelperConfig(BXmlNode config)
	{
		defenderType = Util.BXmlTagEnumNoEdit(config, "defenderType");
		targetType = Util.BXmlTagEnum(config, "targetType", TagEnum.ground_unit);
		aggroRange = Util.BXmlInt(config, "aggroRange", 0);
		initialDelay = Util.BXmlFloat(config, "initialDelay", 0f);
		spawnInterval = Util.BXmlFloat(config, "spawnInterval", 0f);
		continous = Util.BXmlBool(config, "continous", false);
	}
}
