using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the path of a defending soldier to the attacking troop it picked. The search goes through
/// the flood search manager, so it runs at the next fixed step like the attackers' searches;
/// the defenders' own walls and buildings cost a lot to cross, gates little.
/// </summary>
public class DefensiveSoldierTargetSelector
{
	private const string profilerName = "DefensiveSoldierTargetSelector";

	private World m_world;
	private TroopHelper m_troop;
	private EntityController m_ec;
	private EntityController m_target;
	private int m_endX;
	private int m_endY;
	private Action<TargetSelectorSearchResult> m_onComplete;

	public DefensiveSoldierTargetSelector(World world, TroopHelper troop)
	{
		m_world = world;
		m_troop = troop;
		m_ec = troop.ec;
	}

	public void Search(EntityController target, Action<TargetSelectorSearchResult> OnComplete)
	{
		m_target = target;
		m_onComplete = OnComplete;
		Vector3 start = Util.GetWorldCoordinatesOfPosition(m_ec.isobody.position);
		Vector3 end = Util.GetWorldCoordinatesOfPosition(target.isobody.position);
		m_endX = (int)end.x;
		m_endY = (int)end.y;
		FloodSearchManager.Search(m_ec, target, (int)start.x, (int)start.y, m_endX, m_endY, OnNode, FloodSearchManager.FloodSearchCategory.BaseDefender, profilerName);
	}

	public void Reset()
	{
		FloodSearchManager.ClearEntityRequests(m_ec);
		m_onComplete = null;
		m_target = null;
	}

	public int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		int codes = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
		int cost = 100;
		if (World.CheckCodeBit(codes, World.GridCode.Gate))
		{
			// A defender walks through its own gates.
			cost = 150;
		}
		else if (World.CheckCodeBit(codes, World.GridCode.Wall) || World.CheckCodeBit(codes, World.GridCode.Building) || World.CheckCodeBit(codes, World.GridCode.Blocked))
		{
			cost = 50000;
		}
		else if (World.CheckCodeBit(codes, World.GridCode.Expansion))
		{
			cost = 300;
		}
		if (gridParams.isDiagonal)
		{
			cost = (int)(cost * 1.4142f);
		}
		return cost;
	}

	private void OnNode(FloodSearcher searcher, FloodNode node)
	{
		if (node != null && (node.worldX != m_endX || node.worldY != m_endY))
		{
			return;
		}
		List<Vector3> path = new List<Vector3>();
		List<EntityController> gates = new List<EntityController>();
		EntityController target = null;
		if (node != null && m_target != null && !m_target.IsDead())
		{
			HomeUnitTargetSelector.GetPath(m_world, searcher, node, path, gates);
			// The last step goes to where the target stands, not the centre of its cell.
			path.Add(m_target.isobody.position);
			target = m_target;
		}
		searcher.StopSearch();
		FloodSearcher.PutOneBack(searcher);
		Action<TargetSelectorSearchResult> onComplete = m_onComplete;
		m_onComplete = null;
		using (TargetSelectorSearchResult result = TargetSelectorSearchResult.GetOne(target, path, gates))
		{
			if (onComplete != null)
			{
				onComplete(result);
			}
		}
	}
}
