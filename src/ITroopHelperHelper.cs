using System;
using UnityEngine;

/// <summary>
/// What a troop does in the mode it is in: TroopHelper_HomeHelper at home, TroopHelper_AwayHelper
/// in battle. TroopHelper forwards its movement and path costs to the current one.
/// </summary>
public interface ITroopHelperHelper
{
	void FixedUpdate();

	int GetFloodSearchGridCost(GridCostParameters gridParams);

	UnitNodeCostData GetUnitNodeCostData();

	void PathTo(Vector3 location, Action onComplete = null);
}
