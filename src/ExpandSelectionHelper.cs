using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets a wall-like entity select the whole straight run of same-type entities it belongs to, so
/// they are moved or upgraded together. The entity the run was expanded from keeps the list; every
/// other member is marked IsChild while it is selected.
/// </summary>
public class ExpandSelectionHelper
{
	private EntityController ec;

	private List<EntityController> m_selected = new List<EntityController>();

	private List<Vector3> m_originalPositions = new List<Vector3>();

	public bool IsChild { get; set; }

	public ExpandSelectionHelper(EntityController ec)
	{
		this.ec = ec;
		IsChild = false;
	}

	public List<EntityController> GetAllSelected()
	{
		return m_selected;
	}

	public bool IsInSelection(EntityController other)
	{
		return m_selected.Contains(other);
	}

	/// <summary>
	/// Selects this entity and the same-type entities joined to it in a straight line along x, or
	/// along y when the x run is only this entity.
	/// </summary>
	public void Expand()
	{
		ClearSelection();
		List<EntityController> run = CollectRun(1, 0);
		if (run.Count <= 1)
		{
			run = CollectRun(0, 1);
		}
		m_selected.AddRange(run);
		foreach (EntityController member in m_selected)
		{
			if (member != ec)
			{
				member.SetIsExpandSelectionChild(true);
			}
		}
	}

	private List<EntityController> CollectRun(int dx, int dy)
	{
		List<EntityController> run = new List<EntityController>();
		run.Add(ec);
		for (int sign = -1; sign <= 1; sign += 2)
		{
			Vector3 pos = ec.isobody.position;
			while (true)
			{
				pos.x += sign * dx * ec.isobody.box.x;
				pos.y += sign * dy * ec.isobody.box.y;
				EntityController next = null;
				using (var builds = Util.GetBuildsByTagByLocation(ec.entityId, pos))
				{
					if (builds.List.Count > 0)
					{
						next = builds.List[0];
					}
				}
				if (next == null || run.Contains(next))
				{
					break;
				}
				run.Add(next);
			}
		}
		return run;
	}

	public void ClearSelection()
	{
		foreach (EntityController member in m_selected)
		{
			if (member != ec)
			{
				member.SetIsExpandSelectionChild(false);
			}
		}
		m_selected.Clear();
		m_originalPositions.Clear();
	}

	/// <summary>
	/// The selected entities at the lowest level among them, the ones an upgrade of the run starts
	/// with.
	/// </summary>
	public List<EntityController> GetLowestEntitiesInSelection()
	{
		List<EntityController> lowest = new List<EntityController>();
		int lowestLevel = int.MaxValue;
		foreach (EntityController member in m_selected)
		{
			int level = member.GetLevel();
			if (level < lowestLevel)
			{
				lowestLevel = level;
				lowest.Clear();
			}
			if (level == lowestLevel)
			{
				lowest.Add(member);
			}
		}
		return lowest;
	}

	/// <summary>
	/// Moves every member by the offset the dragged member made from anchor to newPos.
	/// </summary>
	public void MoveSelection(Vector3 anchor, Vector3 newPos)
	{
		if (m_originalPositions.Count != m_selected.Count)
		{
			m_originalPositions.Clear();
			foreach (EntityController member in m_selected)
			{
				m_originalPositions.Add(member.isobody.position);
			}
		}
		Vector3 delta = newPos - anchor;
		foreach (EntityController member in m_selected)
		{
			member.isobody.position += delta;
		}
	}

	public void MoveSelectionBack()
	{
		for (int i = 0; i < m_originalPositions.Count && i < m_selected.Count; i++)
		{
			m_selected[i].isobody.position = m_originalPositions[i];
		}
		m_originalPositions.Clear();
	}

	public bool CanPlaceSelection()
	{
		foreach (EntityController member in m_selected)
		{
			if (!Util.BuildingPlacementAllowed(member))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Writes the moved run into the world grid: each member leaves its old tiles and takes its new
	/// ones.
	/// </summary>
	public void UpdateSelectedWorldLocations(Vector3 boxDimension)
	{
		for (int i = 0; i < m_selected.Count; i++)
		{
			EntityController member = m_selected[i];
			if (i < m_originalPositions.Count)
			{
				Main.GetInstance().m_world.RemoveObjectBuildingFromLocation(member, m_originalPositions[i]);
				Main.GetInstance().RequestDelayedNavGridUpdate(new Bounds(m_originalPositions[i], boxDimension));
			}
			Main.GetInstance().m_world.StartObjectBuilding(member);
			Main.GetInstance().m_world.CompleteObjectBuilding(member);
			Main.GetInstance().RequestDelayedNavGridUpdate(new Bounds(member.isobody.position, boxDimension));
		}
		m_originalPositions.Clear();
	}
}
