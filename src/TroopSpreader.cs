using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spreads troops that attack the same target around it, so they do not stack on one spot. Each
/// request on a target takes the next slot around it, turned from the side the troop comes from;
/// the slots depend only on the order of the requests, so a replay spreads troops the same way.
/// </summary>
public static class TroopSpreader
{
	// Turn between slots, in degrees (the golden angle, which keeps slots apart).
	private const float SLOT_ANGLE = 137.5f;

	private static Dictionary<EntityController, int> s_requests = new Dictionary<EntityController, int>();

	/// <summary>
	/// Forgets the slots handed out; a battle starts with none.
	/// </summary>
	public static void Reset()
	{
		s_requests.Clear();
	}

	/// <summary>
	/// A spot on the ground from which the troop can reach the target: just outside the target's
	/// footprint, within the troop's attack radius.
	/// </summary>
	public static Vector3 RequestPosition(EntityController ec, EntityController target, Vector3 from, float attackRadius)
	{
		Vector3 center = target.isobody.position;
		float edge = Mathf.Max(target.isobody.box.x, target.isobody.box.y) * 0.5f;
		Vector3 spot = center + Offset(target, center, from, edge + attackRadius * 0.8f);
		spot.z = from.z;
		return spot;
	}

	/// <summary>
	/// A spot in the air within the troop's attack radius over the target.
	/// </summary>
	public static Vector3 RequestPositionAirHover(EntityController ec, EntityController target, Vector3 from, float attackRadius)
	{
		Vector3 center = Util.V2D(target.isobody.position);
		return center + Offset(target, center, from, attackRadius * 0.7f);
	}

	private static Vector3 Offset(EntityController target, Vector3 center, Vector3 from, float distance)
	{
		int slot;
		s_requests.TryGetValue(target, out slot);
		s_requests[target] = slot + 1;

		Vector3 toFrom = from - center;
		toFrom.z = 0f;
		float angle = toFrom.sqrMagnitude > 0f ? Mathf.Atan2(toFrom.y, toFrom.x) : 0f;
		// The first troop keeps its own side; later ones turn further round the target.
		angle += slot * SLOT_ANGLE * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * distance;
	}
}
