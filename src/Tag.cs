using System;
using System.Collections.Generic;
using Core.Enums;

/// <summary>
/// An entity's tags. They start as the entity config's tags (Reset) and can change at run time;
/// while the entity is in the simulation, every change is mirrored in Main's TagQuery.
/// </summary>
public class Tag : TagComponent
{
	private static readonly Dictionary<string, TagEnum> s_byName = BuildNameTable();
	private static readonly Dictionary<TagEnum, string> s_names = new Dictionary<TagEnum, string>(TagEnumComparer.Instance);

	private readonly EntityController m_entity;
	private bool m_inQuery;

	public Tag(EntityController entity)
	{
		m_entity = entity;
	}

	private static Dictionary<string, TagEnum> BuildNameTable()
	{
		Dictionary<string, TagEnum> table = new Dictionary<string, TagEnum>();
		foreach (TagEnum value in Enum.GetValues(typeof(TagEnum)))
		{
			table[value.ToString()] = value;
		}
		return table;
	}

	public EntityController GetEntity()
	{
		return m_entity;
	}

	/// <summary>
	/// Back to the config's tags.
	/// </summary>
	public void Reset()
	{
		LeaveQuery();
		tags.Clear();
		EntityConfig config = m_entity != null ? EntityConfig.Get(m_entity.entityId) : null;
		if (config != null && config.tagConfig != null)
		{
			tags.AddRange(config.tagConfig.tags);
		}
	}

	/// <summary>
	/// Lists the entity in the TagQuery; the simulation calls this when the entity joins it.
	/// </summary>
	public void OnAddedToSimulation()
	{
		if (!m_inQuery)
		{
			Main.GetInstance().tagQuery.AddTag(this);
			m_inQuery = true;
		}
	}

	public void OnRemovedFromSimulation()
	{
		LeaveQuery();
	}

	private void LeaveQuery()
	{
		if (m_inQuery)
		{
			Main.GetInstance().tagQuery.RemoveTag(this);
			m_inQuery = false;
		}
	}

	public void AddTag(TagEnum tag)
	{
		if (HasTag(tag))
		{
			return;
		}
		bool requery = m_inQuery;
		LeaveQuery();
		tags.Add((ushort)tag);
		if (requery)
		{
			OnAddedToSimulation();
		}
	}

	public void RemoveTag(TagEnum tag)
	{
		if (!HasTag(tag))
		{
			return;
		}
		bool requery = m_inQuery;
		LeaveQuery();
		tags.Remove((ushort)tag);
		if (requery)
		{
			OnAddedToSimulation();
		}
	}

	public bool HasTagByString(string tag)
	{
		TagEnum value;
		return s_byName.TryGetValue(tag ?? string.Empty, out value) && HasTag(value);
	}

	public static bool HasTag(EntityController ec, TagEnum tag)
	{
		return ec != null && ec.GetTagComponent() != null && ec.GetTagComponent().HasTag(tag);
	}

	public static string GetStringFromTag(TagEnum tag)
	{
		string name;
		lock (s_names)
		{
			if (!s_names.TryGetValue(tag, out name))
			{
				name = tag.ToString();
				s_names[tag] = name;
			}
		}
		return name;
	}

	/// <summary>
	/// The tag's name as read in the config data; TagEnum.NULL for a name the game does not know.
	/// </summary>
	public static TagEnum GetTagFromString(string name)
	{
		TagEnum value;
		if (name != null && s_byName.TryGetValue(name, out value))
		{
			return value;
		}
		return TagEnum.NULL;
	}

	/// <summary>
	/// The player-facing name of a tag, from the "tag_" localisation entries.
	/// </summary>
	public static string GetTagDescription(TagEnum tag)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc("tag_" + GetStringFromTag(tag));
	}
}
