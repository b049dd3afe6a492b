/*
 * Groups encyclopedia entries by topic. The constructor walks each topic child, reads its id as a
 * Topic and builds an Entry for each entry child. Each Entry keeps only localization IDs, and its
 * text is fetched through LocMgr when Title or Text is read.
 */
using System.Collections.Generic;

/// <summary>
/// Layout of encyclopedia xml's top level node children.
/// </summary>
public class EncyclopediaConfig
{
	public const string
		ENTRY_ID_WAR_CHEST = "encyclopedia_entry_worldwar_war_chests";

	public enum Topic
	{
		UNKNOWN,

		WORLD_WAR,
		MUSEUM,
	}

	public Dictionary<Topic, List<Entry>> Entries
	{
		get;
		private set;
	}

	public class Entry
	{
		private string m_id;
		private LocID m_titleId;
		private LocID m_textId;

		public Entry(BXmlNode entryNode)
		{
			// In Util.BXmlString the third argument serves as the default, so an entry without an
			// id attribute gets the literal string valueID as its id.
			m_id = Util.BXmlString(entryNode, "id", "valueID");
			m_titleId = Util.BXmlLocID(entryNode.FindChild("title"), "value", "valueID");
			m_textId = Util.BXmlLocID(entryNode.FindChild("text"), "value", "valueID");
		}

		public string Title
		{
			get { return LocMgr.instance.Get(m_titleId); }
		}

		public string Text
		{
			get { return LocMgr.instance.Get(m_textId); }
		}

		public string EntryId
		{
			get { return m_id; }
		}
	}

	public EncyclopediaConfig(BXmlNode config)
	{
		Entries = new Dictionary<Topic, List<Entry>>();

		BXmlNodeIterator topicIterator = config.FindChildren("topic");
		foreach (BXmlNode topicNode in topicIterator)
		{
			Topic topicId = Util.BXmlEnum<Topic>(topicNode, "id", Topic.UNKNOWN);
			BXmlNodeIterator entriesIterator = topicNode.FindChildren("entry");
			List<Entry> entries = new List<Entry>();
			foreach (BXmlNode entryNode in entriesIterator)
			{
				entries.Add(new Entry(entryNode));
			}
			// Two topics that resolve to the same Topic make Add throw.
			Entries.Add(topicId, entries);
		}
	}
}
