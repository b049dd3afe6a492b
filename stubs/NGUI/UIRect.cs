// Stand-in for the NGUI plug-in: UIRect, the base of widgets and panels (alpha, anchoring, the update hooks).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	// The transform this rect follows when SetAnchor was called (null: not anchored).
	public Transform anchorTarget;

	public abstract float alpha { get; set; }

	// The alpha multiplied by the alpha of every rect above it.
	public virtual float finalAlpha
	{
		get
		{
			UIRect parent = parentRect;
			return parent != null ? alpha * parent.finalAlpha : alpha;
		}
	}

	UIRect parentRect
	{
		get
		{
			Transform t = transform.parent;
			return t != null ? t.GetComponentInParent<UIRect>() : null;
		}
	}

	public void SetAnchor(Transform t)
	{
		anchorTarget = t;
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	// Keeps this rect on its anchor target (x and y).
	void UpdateAnchors()
	{
		if (anchorTarget == null) return;
		Vector3 pos = transform.position;
		pos.x = anchorTarget.position.x;
		pos.y = anchorTarget.position.y;
		transform.position = pos;
	}

	protected virtual void OnStart() { }

	protected virtual void OnUpdate() { }

	protected void Start()
	{
		OnStart();
	}

	protected void Update()
	{
		if (anchorTarget != null) UpdateAnchors();
		OnUpdate();
	}
}
