/// <summary>
/// One cell of a master's skill tree: a skill (skillID) or a connector drawn between skills.
/// </summary>
public class MasteryNodeConfig
{
	public enum CellCategory
	{
		EMPTY,
		SKILL,
		LINE
	}

	public CellCategory cellCategory;

	public int skillID;

	public int row;

	public int column;

	public static MasteryNodeConfig GetByXml(BXmlNode node)
	{
		MasteryNodeConfig masteryNodeConfig = new MasteryNodeConfig();
		masteryNodeConfig.cellCategory = Util.BXmlEnum(node, "category", CellCategory.SKILL);
		masteryNodeConfig.skillID = Util.BXmlInt(node, "skillID", 0);
		masteryNodeConfig.row = Util.BXmlInt(node, "row", 0);
		masteryNodeConfig.column = Util.BXmlInt(node, "column", 0);
		return masteryNodeConfig;
	}
}
