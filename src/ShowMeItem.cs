using System.Collections.Generic;

/// <summary>
/// A building a config event promotes: key names the entity, levels restricts which target levels
/// count (empty means every level). The copies kept as valid targets also hold the target level
/// (curLevel) and its price in gems (costAmount).
/// </summary>
public class ShowMeItem
{
	public string key = string.Empty;
	public TagEnum tag = TagEnum.Zero;
	public List<int> levels = new List<int>();
	public bool useAlternateResource;
	public int curLevel;
	public int costAmount;

	public string GetDisplayName()
	{
		EntityConfig config = EntityConfig.Get(tag);
		return config == null ? key : config.GetDisplayName();
	}

	public static ShowMeItem GetByXml(BXmlNode node)
	{
		ShowMeItem item = new ShowMeItem();
		item.key = Util.BXmlString(node, "key", string.Empty);
		item.tag = string.IsNullOrEmpty(item.key) ? TagEnum.Zero : Tag.GetTagFromString(item.key);
		item.useAlternateResource = Util.BXmlBool(node, "useAlternateResource", false);
		// Levels are written as a comma list, e.g. "2,3,4".
		foreach (string level in Util.BXmlString(node, "levels", string.Empty).Split(','))
		{
			if (level.Trim().Length > 0)
			{
				item.levels.Add(int.Parse(level.Trim()));
			}
		}
		return item;
	}

	public static List<ShowMeItem> GetManyByXml(BXmlNodeIterator nodes)
	{
		List<ShowMeItem> list = new List<ShowMeItem>();
		foreach (BXmlNode node in nodes)
		{
			list.Add(GetByXml(node));
		}
		return list;
	}
}
