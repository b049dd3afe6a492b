using UnityEngine;

/// <summary>
/// A column of the artifact inventory: two artifact places, top and bottom; a missing artifact
/// leaves its place empty.
/// </summary>
public class ArtifactInventoryDuoController : MonoBehaviour
{
	public ArtifactInventorySlotController topSlot;
	public ArtifactInventorySlotController bottomSlot;

	/// <summary>
	/// isFtue marks the top artifact for the inventory tutorial.
	/// </summary>
	public void Init(Artifact artifact1, Artifact artifact2, bool isFtue)
	{
		topSlot.Init(artifact1, isFtue, null);
		bottomSlot.Init(artifact2, false, null);
		bottomSlot.gameObject.SetActive(artifact2 != null || artifact1 != null);
	}
}
