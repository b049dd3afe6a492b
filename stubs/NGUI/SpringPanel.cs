// Stand-in for the NGUI plug-in: SpringPanel, which eases a panel (and the scroll view on it) towards a target position over the engine's frames.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	// The panel's local position to reach.
	public Vector3 target = Vector3.zero;
	// Higher is faster.
	public float strength = 10f;

	[System.NonSerialized] public OnFinished onFinished;

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 next = NGUIMath.SpringLerp(before, target, strength, Time.deltaTime);
		bool done = (next - target).sqrMagnitude < 0.01f;
		if (done) next = target;
		// The clip region keeps its place on screen while the panel moves.
		Vector3 offset = next - before;
		t.localPosition = next;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= offset.x;
			co.y -= offset.y;
			panel.clipOffset = co;
		}
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null) sv.UpdateScrollbars();
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	// The spring on go (added if missing), started towards pos.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
