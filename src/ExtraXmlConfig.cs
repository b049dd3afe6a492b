/*
 * Reads informational lines from XML config nodes, each holding a level, an icon id, title and
 * body message ids, a group and a before/after sorting. Title and body text are looked up on
 * demand through the misc-messages manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExtraXmlLine
{
	public enum EGroupType
	{
		dps,
		duration,
		health,
		deployed_units,
		range,
		cost,
		space,
		training_time,
		aura,
		air_unit,
		attack_period,
		bottom
	}

	public enum ESortingType
	{
		before,
		after
	}

	public int level;

	public EGroupType groupType;

	public ESortingType sortingType;

	public string titleMiscMessageId;

	public string bodyMiscMessageId;

	public string iconId;

	public string GetTitle()
	{
		// The lookup runs on every call and is not cached, so the text follows whatever the
		// manager returns at that moment.
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(titleMiscMessageId);
	}

	public string GetBody()
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(bodyMiscMessageId);
	}
}
public class ExtraXmlConfig
{
	public List<ExtraXmlLine> lines = new List<ExtraXmlLine>();

	public ExtraXmlConfig(BXmlNodeIterator configs)
	{
		lines = new List<ExtraXmlLine>(configs.Count());
		foreach (BXmlNode config in configs)
		{
			ExtraXmlLine extraXmlLine = new ExtraXmlLine();
			// Missing attributes fall back: level 0, empty ids, group dps and sorting before.
			extraXmlLine.level = Util.BXmlInt(config, "level", 0);
			extraXmlLine.iconId = Util.BXmlString(config, "icon", string.Empty);
			extraXmlLine.titleMiscMessageId = Util.BXmlString(config, "titleMiscMessageId", string.Empty);
			extraXmlLine.bodyMiscMessageId = Util.BXmlString(config, "bodyMiscMessageId", string.Empty);
			extraXmlLine.groupType = Util.BXmlEnum(config, "group", ExtraXmlLine.EGroupType.dps);
			extraXmlLine.sortingType = Util.BXmlEnum(config, "sorting", ExtraXmlLine.ESortingType.before);
			lines.Add(extraXmlLine);
		}
	}
}
