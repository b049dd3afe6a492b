using UnityEngine;

/// <summary>
/// Joins a wall to the walls beside it: the connector toward a wall at +x is the "group1" object
/// and the connector toward a wall at +y is "group2", so each joint is drawn by one wall only.
/// </summary>
public class WallHelper
{
	private EntityController ec;

	private bool m_dirty;

	private WallType m_wallType;

	public WallHelper(EntityController ec)
	{
		this.ec = ec;
		m_wallType = WallType.NW;
	}

	public WallType GetWallType()
	{
		return m_wallType;
	}

	public void FixedUpdate()
	{
		// Many UpdateDisplay calls between steps lead to one refresh.
		if (m_dirty)
		{
			m_dirty = false;
			ForcedUpdateDisplay();
		}
	}

	public void UpdateDisplay()
	{
		m_dirty = true;
	}

	public void OnAddedToSimulation()
	{
		UpdateAllAdjacentTiles();
		UpdateDisplay();
	}

	public void OnKilled()
	{
		// The neighbours drop their connectors to this wall, and paths may now go through it.
		UpdateAllAdjacentTiles();
		Main.GetInstance().RemoveFromSimulation(ec);
		FloodSearchManager.DirtyAllLandmarks();
	}

	public void UpdateAllAdjacentTiles()
	{
		Vector3 position = ec.isobody.position;
		UpdateWallAt(1, 0, position);
		UpdateWallAt(0, 1, position);
		UpdateWallAt(-1, 0, position);
		UpdateWallAt(0, -1, position);
	}

	private void UpdateWallAt(int posX, int posY, Vector3 origin)
	{
		Vector3 pos = origin;
		pos.x += posX * ec.isobody.box.x;
		pos.y += posY * ec.isobody.box.y;
		using (var builds = Util.GetBuildsByTagByLocation(TagEnum.wall, pos))
		{
			for (int i = 0; i < builds.List.Count; ++i)
			{
				if (builds.List[i] != ec)
				{
					builds.List[i].UpdateDisplay(false);
				}
			}
		}
	}

	public void ForcedUpdateDisplay()
	{
		if (ec.IsDead() || !ec.isobody.IsPositionValid())
		{
			return;
		}

		EntityController alongX = Util.GetAdjacentWall(ec, 1, 0, false);
		EntityController alongY = Util.GetAdjacentWall(ec, 0, 1, false);

		if (alongX != null && alongX != ec)
		{
			ec.ShowGroupObjects("group1");
			m_wallType = WallType.NE;
		}
		else
		{
			ec.HideGroupObjects("group1");
		}

		if (alongY != null && alongY != ec)
		{
			ec.ShowGroupObjects("group2");
			m_wallType = WallType.NW;
		}
		else
		{
			ec.HideGroupObjects("group2");
		}
		ec.UpdateGroupPositions();
	}
}
