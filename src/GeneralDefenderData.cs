/// <summary>
/// Plain data pairing a tag type, level and amount with their upgraded counterparts.
/// </summary>
public class GeneralDefenderData
{
	public TagEnum type;
	public int level;
	public int amount;

	public TagEnum upgradedType;
	public int upgradedLevel;
	public int upgradedAmount;
}
