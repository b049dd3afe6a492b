using UnityEngine;

/// <summary>
/// A road tile. Roads join their neighbours, so a road that leaves the map tells the roads on the
/// four sides to redraw.
/// </summary>
public class RoadHelper
{
	private EntityController ec;

	public RoadHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnRemovedFromSimulation()
	{
		UpdateAllAdjacentTiles();
	}

	public void UpdateAllAdjacentTiles()
	{
		Vector3 position = ec.isobody.position;
		UpdateRoadAt(1, 0, position);
		UpdateRoadAt(0, 1, position);
		UpdateRoadAt(-1, 0, position);
		UpdateRoadAt(0, -1, position);
	}

	private void UpdateRoadAt(int posX, int posY, Vector3 origin)
	{
		Vector3 pos = origin;
		pos.x += posX * ec.isobody.box.x;
		pos.y += posY * ec.isobody.box.y;
		using (var builds = Util.GetBuildsByTagByLocation(TagEnum.road, pos))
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
}
