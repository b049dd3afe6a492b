/*
 * Receives notice of an entity upgrade state change, tagged by type.
 */
using UnityEngine;

public interface IUpgradeWinSource 
{
	void OnEntityUpgradeStateChanged(TagEnum upgradedType);
}
