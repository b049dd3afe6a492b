using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks targets for air units. They fly straight over walls and buildings, so the path is just
/// the target's position and no flood search is needed: the answer comes at once. Candidates are
/// taken in the tag query's order and the nearest wins, the first on a tie.
/// </summary>
public class AirTroopTargetSelector
{
	// How far round a drop spot a transport looks for a target when it may land there.
	private const float SURROUND_RADIUS = 6f;

	private TroopHelper m_troop;
	private EntityController m_ec;

	public AirTroopTargetSelector(TroopHelper troop)
	{
		m_troop = troop;
		m_ec = troop.ec;
	}

	/// <summary>
	/// An attacking air unit's target from a position: its preferred kind when there is one in
	/// reach, else the nearest building that can be attacked. With useSurround only targets
	/// around the position count.
	/// </summary>
	public void Search(bool useSurround, Vector3 fromPosition, Action<EntityController, List<Vector3>> OnComplete)
	{
		float range = useSurround ? SURROUND_RADIUS : 0f;
		EntityController target = null;
		if (m_troop.preferredTarget != TagEnum.defender && m_troop.preferredTarget != TagEnum.none && m_troop.preferredTarget != TagEnum.NULL)
		{
			target = Nearest(fromPosition, Main.GetInstance().tagQuery.Get(m_troop.preferredTarget), range, false);
		}
		if (target == null)
		{
			target = Nearest(fromPosition, Main.GetInstance().tagQuery.Get(TagEnum.attackable), range, true);
		}
		Done(target, OnComplete);
	}

	/// <summary>
	/// A defending air unit's target: the nearest attacking troop.
	/// </summary>
	public void DefensiveSearch(Vector3 fromPosition, Action<EntityController, List<Vector3>> OnComplete)
	{
		Done(Nearest(fromPosition, Main.GetInstance().tagQuery.Get(TagEnum.player_troop), 0f, false), OnComplete);
	}

	public void Reset()
	{
	}

	/// <summary>
	/// Flying costs the same over every cell.
	/// </summary>
	public int GetFloodSearchGridCost(GridCostParameters gridParams)
	{
		return gridParams.isDiagonal ? 141 : 100;
	}

	private void Done(EntityController target, Action<EntityController, List<Vector3>> OnComplete)
	{
		List<Vector3> path = new List<Vector3>();
		if (target != null)
		{
			path.Add(target.isobody.position);
		}
		if (OnComplete != null)
		{
			OnComplete(target, path);
		}
	}

	private EntityController Nearest(Vector3 from, IEnumerable<EntityController> candidates, float range, bool buildingsOnly)
	{
		EntityController best = null;
		float bestDistance = float.MaxValue;
		foreach (EntityController candidate in candidates)
		{
			if (candidate == null || candidate == m_ec || candidate.IsDead())
			{
				continue;
			}
			if (buildingsOnly && (!candidate.HasTag(TagEnum.building) || candidate.IsWall()))
			{
				continue;
			}
			float distance = Util.GetDistanceFromObjectBoundry(candidate, from);
			if ((range <= 0f || distance <= range) && distance < bestDistance)
			{
				bestDistance = distance;
				best = candidate;
			}
		}
		return best;
	}
}
