/*
 * Reads "entity" children into child configs with an entity id, a 2D position and a group id. It
 * then indexes them by group id while keeping the full flat list.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupChildConfig
{
	public TagEnum entityId;

	/// <summary>
	/// Only x and y are set from XML; z stays 0.
	/// </summary>
	public Vector3 position;

	/// <summary>
	/// Entities without a groupId share the empty-string group.
	/// </summary>
	public string groupId = string.Empty;

	public static GroupChildConfig GetByXml(BXmlNode node)
	{
		GroupChildConfig groupChildConfig = new GroupChildConfig();
		// Unrecognised attributes are skipped. A repeated attribute overwrites the earlier value.
		foreach (BXmlAttribute attribute in node.Attributes)
		{
			string value = attribute.Value;
			switch (attribute.Name)
			{
			case "id":
				groupChildConfig.entityId = Util.ParseTagEnumNoEdit(value);
				break;
			case "positionX":
				groupChildConfig.position.x = Util.ParseFloat(value, 0f);
				break;
			case "positionY":
				groupChildConfig.position.y = Util.ParseFloat(value, 0f);
				break;
			case "groupId":
				groupChildConfig.groupId = value;
				break;
			}
		}
		return groupChildConfig;
	}

	public static List<GroupChildConfig> GetManyByXml(BXmlNodeIterator nodes)
	{
		List<GroupChildConfig> list = new List<GroupChildConfig>(nodes.Count());
		foreach (BXmlNode item in nodes)
		{
			GroupChildConfig byXml = GetByXml(item);
			list.Add(byXml);
		}
		return list;
	}
}
public class GroupHelperConfig
{
	public bool globalSelection;

	public List<GroupChildConfig> allChildren;

	public Dictionary<string, List<GroupChildConfig>> groups;

	public GroupHelperConfig(BXmlNode config)
	{
		globalSelection = Util.BXmlBool(config, "globalSelection", false);
		allChildren = GroupChildConfig.GetManyByXml(config.FindChildren("entity"));
		groups = new Dictionary<string, List<GroupChildConfig>>();
		// Each group's list keeps the children in the order of allChildren. The same objects
		// appear in both allChildren and groups.
		foreach (GroupChildConfig allChild in allChildren)
		{
			if (!groups.ContainsKey(allChild.groupId))
			{
				groups[allChild.groupId] = new List<GroupChildConfig>();
			}
			groups[allChild.groupId].Add(allChild);
		}
	}
}
