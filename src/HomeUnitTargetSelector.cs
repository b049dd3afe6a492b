using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the walking path of a unit at home (a troop going to its camp): one flood search from
/// where it stands to the spot, priced by the unit's own grid costs, handed back with the gates
/// on the way.
/// </summary>
public class HomeUnitTargetSelector
{
	private EntityController m_ec;
	private World m_world;
	private FloodSearcher m_searcher;
	private int m_startX;
	private int m_startY;
	private int m_endX;
	private int m_endY;
	private Action<TargetSelectorSearchResult> m_onComplete;

	public HomeUnitTargetSelector(EntityController ec)
	{
		m_ec = ec;
		m_world = Main.GetInstance().GetWorld();
	}

	public void Search(Vector3 fromPosition, Vector3 toPosition, Action<TargetSelectorSearchResult> OnComplete)
	{
		m_onComplete = OnComplete;
		Vector3 start = Util.GetWorldCoordinatesOfPosition(fromPosition);
		Vector3 end = Util.GetWorldCoordinatesOfPosition(toPosition);
		m_startX = (int)start.x;
		m_startY = (int)start.y;
		m_endX = (int)end.x;
		m_endY = (int)end.y;
		FloodSearcher searcher = FloodSearcher.GetOne(m_ec);
		searcher.Search(m_startX, m_startY, m_endX, m_endY, OnNode);
	}

	private void OnNode(FloodSearcher searcher, FloodNode node)
	{
		m_searcher = searcher;
		if (node != null && (node.worldX != m_endX || node.worldY != m_endY))
		{
			return;
		}
		List<Vector3> path = new List<Vector3>();
		List<EntityController> gates = new List<EntityController>();
		if (node != null)
		{
			GetPath(m_world, searcher, node, path, gates);
		}
		m_searcher.StopSearch();
		FloodSearcher.PutOneBack(m_searcher);
		m_searcher = null;
		using (TargetSelectorSearchResult result = TargetSelectorSearchResult.GetOne(null, path, gates))
		{
			if (m_onComplete != null)
			{
				m_onComplete(result);
			}
		}
	}

	/// <summary>
	/// The path from the search's start to a node, as iso positions, and the gates it goes
	/// through, in order.
	/// </summary>
	public static void GetPath(World world, FloodSearcher searcher, FloodNode end, List<Vector3> path, List<EntityController> gates)
	{
		List<FloodNode> nodes = new List<FloodNode>();
		for (FloodNode node = end; node != null; node = node.GetParent(searcher))
		{
			nodes.Add(node);
		}
		nodes.Reverse();
		foreach (FloodNode node in nodes)
		{
			path.Add(Util.WorldToGame(node.worldX, node.worldY));
			if (world.HasCode(node.worldX, node.worldY, World.GridCode.Gate))
			{
				EntityController gate = world.GetWallAt(node.worldX, node.worldY);
				if (gate != null && gate.IsGate() && !gates.Contains(gate))
				{
					gates.Add(gate);
				}
			}
		}
	}
}
