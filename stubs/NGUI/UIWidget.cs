// Stand-in for the NGUI plug-in: UIWidget, a rectangle with size, pivot, depth and colour (nothing is drawn).
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate bool HitCheck(Vector3 worldPos);

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	// When set, a point is only a hit if this returns true.
	[System.NonSerialized] public HitCheck hitCheck;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			// The corners stay where they are: the position moves with the pivot.
			Vector3[] before = worldCorners;
			mPivot = value;
			Vector3[] after = worldCorners;
			transform.position += before[0] - after[0];
		}
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	// The depth used to order hits: the panel's depth first, then the widget's own.
	public int raycastDepth
	{
		get
		{
			UIPanel p = panel;
			return p != null ? p.depth * 1000 + mDepth : mDepth;
		}
	}

	public UIPanel panel
	{
		get { return gameObject.GetComponentInParent<UIPanel>(); }
	}

	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
	}

	// The four corners in local space: bottom-left, top-left, top-right, bottom-right.
	public virtual Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; i++) c[i] = t.TransformPoint(c[i]);
			return c;
		}
	}

	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, 2);
		h = Mathf.Max(h, 2);
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		OnDimensionsChangedInternal();
	}

	protected virtual void OnDimensionsChangedInternal() { }

	// Called when the screen's safe area changes; the stand-in has no screen, so only subclasses call it.
	protected virtual void OnSafeArea() { }

	// Reloads what the widget takes from outside (atlas, texture, font); the stand-in keeps references only.
	public virtual void RefreshDependencies() { }

	// Snaps the widget onto whole pixels.
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;
	}
}
