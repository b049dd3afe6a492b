using UnityEngine;

/// <summary>
/// Where one entity of a map editor layout stands.
/// </summary>
public class EntityPosition
{
	public int entityId;

	public Vector3 position;
}
