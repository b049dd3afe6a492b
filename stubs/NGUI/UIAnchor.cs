// Stand-in for the NGUI plug-in: UIAnchor, which keeps its object at a side of a container widget, with offsets.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	// The object whose widget the anchor follows (none: the anchor does nothing).
	public GameObject container;
	public Side side = Side.Center;
	// Stop after placing once.
	public bool runOnlyOnce = false;
	// Offset as a share of the container's size.
	public Vector2 relativeOffset = Vector2.zero;
	// Offset in pixels.
	public Vector2 pixelOffset = Vector2.zero;

	void Update()
	{
		if (container == null) return;
		UIWidget w = container.GetComponent<UIWidget>();
		if (w == null) return;
		Vector3[] c = w.worldCorners;
		// corners: bottom-left, top-left, top-right, bottom-right
		float fx = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? 0f : (side == Side.TopRight || side == Side.Right || side == Side.BottomRight ? 1f : 0.5f);
		float fy = side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? 0f : (side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? 1f : 0.5f);
		Vector3 pos = Vector3.Lerp(c[0], c[3], fx);
		pos += (c[1] - c[0]) * fy;
		// Offsets are in the container's own units.
		Vector3 local = container.transform.InverseTransformPoint(pos);
		local.x += relativeOffset.x * w.width + pixelOffset.x;
		local.y += relativeOffset.y * w.height + pixelOffset.y;
		pos = container.transform.TransformPoint(local);
		Transform t = transform;
		pos.z = t.position.z;
		t.position = pos;
		if (runOnlyOnce) enabled = false;
	}
}
