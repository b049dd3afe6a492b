using System.Collections.Generic;

public class ConsumableInventoryConfig
{
	public List<TabConfig> Tabs;

	public ConsumableInventoryConfig(BXmlNode config)
	{
		Tabs = new List<TabConfig>();
		foreach (BXmlNode node in config.FindChildren("tab"))
		{
			Tabs.Add(new TabConfig(node));
		}
	}

	public class TabConfig
	{
		private LocID titleID;
		public string Icon;
		public TagEnum Category;
		public List<GroupConfig> Groups;
		
		/// <summary>
		/// Looked up on each access, so the text follows the current localization.
		/// </summary>
		public string Title
		{
			get { return LocMgr.instance.Get(titleID); }
		}

		public TabConfig(BXmlNode config)
		{
			titleID = Util.BXmlLocID(config, "title", "titleID");
			Icon = Util.BXmlString(config, "icon", string.Empty);
			Category = Util.BXmlTagEnum(config, "category", TagEnum.NULL);
			Groups = new List<GroupConfig>();
			foreach (BXmlNode node in config.FindChildren("group"))
			{
				Groups.Add(new GroupConfig(node));
			}
		}
	}

	public class GroupConfig
	{
		public enum Sorting
		{
			ALL,	// show any entry
			OWN,	// show only consumables that are either faux (i.e. added) or actually owned (by any quantity; implies IN_STORAGE)
			OWN_NOT_ELIGIBLE,	// OWN, but only those not eligible to use for particular helper or its building (regardless of IN_STORAGE)
			ELIGIBLE,			// all that are eligible to use for particular helper or its building (regardless of own or IN_STORAGE)
			NOT_ELIGIBLE,		// only those not eligible to use for particular helper or its building (regardless of own or IN_STORAGE)
		}

		public Sorting SortingType;
		public List<TagEnum> Types;

		public GroupConfig(BXmlNode config)
		{
			// An absent or unknown sort attribute leaves ALL, which shows every entry.
			SortingType = Util.BXmlEnum<Sorting>(config, "sort", Sorting.ALL);
			Types = new List<TagEnum>();
			foreach (BXmlNode node in config.FindChildren("type"))
			{
				// Each type child holds its value in a nested type attribute.
				Types.Add(Util.BXmlTagEnum(node, "type", TagEnum.NULL));
			}
		}
	}
}
