// Stand-in for the NGUI plug-in: UIFollowTarget, which keeps its object over a target (x and y; no camera projection).
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		if (target == null) return;
		Vector3 pos = transform.position;
		Vector3 tp = target.position;
		pos.x = tp.x;
		pos.y = tp.y;
		transform.position = pos;
	}
}
