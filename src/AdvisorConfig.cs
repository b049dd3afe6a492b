using System.Collections.Generic;

/// <summary>
/// The advisor's view of an item: its category, and the priority of upgrading it to each level.
/// </summary>
public class AdvisorConfig
{
	public TagEnum m_tag;

	public EAdvisorCategory m_category;

	public Dictionary<int, EAdvisorPriority> m_levelPriorities;

	public static AdvisorConfig GetByXml(BXmlNode node)
	{
		AdvisorConfig advisorConfig = new AdvisorConfig();
		advisorConfig.m_tag = Util.BXmlTagEnumNoEdit(node, "name");
		advisorConfig.m_category = Util.BXmlEnum(node, "category", EAdvisorCategory.None);
		advisorConfig.m_levelPriorities = new Dictionary<int, EAdvisorPriority>();
		foreach (BXmlNode child in node.FindChildren("level"))
		{
			advisorConfig.m_levelPriorities[Util.BXmlInt(child, "level", 0)] = Util.BXmlEnum(child, "priority", EAdvisorPriority.Normal);
		}
		return advisorConfig;
	}
}
