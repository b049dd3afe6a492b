// Stand-in for the NGUI plug-in: SpringPosition, which eases its object towards a target position over the engine's frames.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	// The position to reach (world or local, per worldSpace).
	public Vector3 target = Vector3.zero;
	// Higher is faster.
	public float strength = 10f;
	public bool worldSpace = false;
	public bool ignoreTimeScale = false;
	// Keeps the scroll bars of the scroll view above up to date while moving.
	public bool updateScrollView = false;

	[System.NonSerialized] public OnFinished onFinished;

	[System.NonSerialized] UIScrollView mScrollView;

	void Start()
	{
		if (updateScrollView) mScrollView = gameObject.FindInParents<UIScrollView>();
	}

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		Transform t = transform;
		Vector3 before = worldSpace ? t.position : t.localPosition;
		Vector3 next = NGUIMath.SpringLerp(before, target, strength, delta);
		bool done = (next - target).sqrMagnitude < 0.01f;
		if (done) next = target;
		if (worldSpace) t.position = next;
		else t.localPosition = next;
		if (updateScrollView && mScrollView != null) mScrollView.UpdateScrollbars();
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	// The spring on go (added if missing), started towards pos.
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		if (!sp.enabled) sp.enabled = true;
		return sp;
	}
}
