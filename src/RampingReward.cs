/// <summary>
/// One reward of a goody hut: the reward for its exploration number, or a weighted choice.
/// </summary>
public class RampingReward
{
	public TagEnum type;

	public int amount;

	public int weight;

	// seconds the exploration that gives it takes
	public float time;

	// a fixed amount is given as it is, not scaled
	public bool fixedAmount;

	public RampingReward(BXmlNode config)
	{
		type = Util.BXmlTagEnumNoEdit(config, "type");
		amount = Util.BXmlInt(config, "amount", 0);
		weight = Util.BXmlInt(config, "weight", 0);
		time = Util.BXmlFloat(config, "time", 0f);
		fixedAmount = Util.BXmlBool(config, "fixedAmount", false);
	}
}
