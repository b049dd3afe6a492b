using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the child entities listed in GroupHelperConfig. A child's isobody position is its offset
/// from the parent, and the children are shown or hidden by the groupId they were listed under.
/// </summary>
public class GroupHelper
{
	private EntityController ec;

	private List<EntityController> m_children = new List<EntityController>();

	private Dictionary<string, List<EntityController>> m_groups = new Dictionary<string, List<EntityController>>();

	public GroupHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public GroupHelperConfig Config()
	{
		return ec.c.groupHelperConfig;
	}

	public void OnAddedToSimulation()
	{
		// The children are made once and kept while the parent is pooled with them.
		if (m_children.Count == 0)
		{
			foreach (GroupChildConfig childConfig in Config().allChildren)
			{
				EntityController child = GameObjectFactory.CreateEntityByConfig(childConfig.entityId, ec.pm);
				child.GetGroupChild().isChild = true;
				child.GetGroupChild().parent = ec;
				child.isobody.position = childConfig.position;
				child.transform.parent = ec.transform;
				m_children.Add(child);
				if (!m_groups.ContainsKey(childConfig.groupId))
				{
					m_groups[childConfig.groupId] = new List<EntityController>();
				}
				m_groups[childConfig.groupId].Add(child);
			}
		}
		UpdateGroupPositions();
	}

	public List<EntityController> GetGroupObjects()
	{
		return m_children;
	}

	public List<Vector3> GetGroupPositions()
	{
		List<Vector3> positions = new List<Vector3>(m_children.Count);
		foreach (EntityController child in m_children)
		{
			positions.Add(ec.isobody.position + child.isobody.position);
		}
		return positions;
	}

	public void ShowGroupObjects(string groupId)
	{
		SetGroupActive(groupId, true);
	}

	public void HideGroupObjects(string groupId)
	{
		SetGroupActive(groupId, false);
	}

	private void SetGroupActive(string groupId, bool active)
	{
		List<EntityController> group;
		if (m_groups.TryGetValue(groupId, out group))
		{
			foreach (EntityController child in group)
			{
				child.gameObject.SetActive(active);
			}
		}
	}

	public void UpdateGroupPositions()
	{
		foreach (EntityController child in m_children)
		{
			child.transform.position = IsoTransform.iso2Screen(ec.isobody.position + child.isobody.position);
		}
	}

	/// <summary>
	/// Hands the children back to the entity pool; the next OnAddedToSimulation makes new ones.
	/// </summary>
	public void ReleaseGroupChildren()
	{
		List<EntityController> children = new List<EntityController>(m_children);
		m_children.Clear();
		m_groups.Clear();
		foreach (EntityController child in children)
		{
			child.transform.parent = null;
			GameObjectFactory.DismissObject(child);
		}
	}

	public void OnRemovedFromSimulation()
	{
		foreach (EntityController child in m_children)
		{
			child.gameObject.SetActive(false);
		}
	}
}
