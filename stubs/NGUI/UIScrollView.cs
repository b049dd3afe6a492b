// Stand-in for the NGUI plug-in: UIScrollView, which moves its content under its panel's clip region (drag, move, reset, scroll bars).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	// What allowScroll answers: whether the step may be taken, and the step to take.
	public struct ScrollStruct
	{
		public bool canScroll;
		public Vector3 delta;
	}

	public delegate ScrollStruct AllowScrollDelegate(Vector3 delta);

	public delegate void OnMoveDelegate(Vector3 delta);

	public Movement movement = Movement.Horizontal;
	// With Movement.Custom, how much of a drag goes to each axis.
	public Vector2 customMovement = new Vector2(1f, 0f);
	// After a drag the content is pulled back so that it covers the clip region.
	public bool restrictWithinPanel = true;
	// Content that fits inside the clip region cannot be dragged.
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	// The scroll bars are left to the caller.
	public bool disableScrollbarUpdate = false;
	// While set, changes of the scroll bars do not move the view.
	public bool mIgnoreCallbacks = false;

	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	// Asked before a drag step is taken.
	[System.NonSerialized] public AllowScrollDelegate allowScroll;
	// Told after each step.
	[System.NonSerialized] public OnMoveDelegate OnMove;

	[System.NonSerialized] UIPanel mPanel;
	[System.NonSerialized] bool mBarsHooked;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) Awake();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	// The box around the content's widgets, in the scroll view's space.
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	public bool shouldMoveHorizontally
	{
		get { return bounds.size.x > panel.finalClipRegion.z + 0.001f; }
	}

	public bool shouldMoveVertically
	{
		get { return bounds.size.y > panel.finalClipRegion.w + 0.001f; }
	}

	public void Awake()
	{
		if (mPanel == null)
		{
			mPanel = GetComponent<UIPanel>();
			if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
		}
	}

	void Start()
	{
		if (!mBarsHooked)
		{
			mBarsHooked = true;
			if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
			if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		}
		UpdateScrollbars();
	}

	// Moves the content by relative (in the scroll view's space); the clip region stays where it is on screen.
	public void MoveRelative(Vector3 relative)
	{
		Shift(relative);
		if (OnMove != null) OnMove(relative);
		UpdateScrollbars();
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Transform t = transform;
		MoveRelative(t.InverseTransformPoint(absolute) - t.InverseTransformPoint(Vector3.zero));
	}

	void Shift(Vector3 relative)
	{
		transform.localPosition += relative;
		Vector2 co = panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		panel.clipOffset = co;
	}

	// A drag of delta: only the axes the movement allows, through allowScroll, then kept within the panel.
	public void Drag(Vector2 delta)
	{
		if (!enabled) return;
		if (disableDragIfFits && !shouldMoveHorizontally && !shouldMoveVertically) return;
		Vector3 move = Vector3.zero;
		if (movement == Movement.Custom)
		{
			move.x = delta.x * customMovement.x;
			move.y = delta.y * customMovement.y;
		}
		else
		{
			if (canMoveHorizontally) move.x = delta.x;
			if (canMoveVertically) move.y = delta.y;
		}
		if (allowScroll != null)
		{
			ScrollStruct s = allowScroll(move);
			if (!s.canScroll) return;
			move = s.delta;
		}
		MoveRelative(move);
		if (restrictWithinPanel) RestrictWithinBounds();
	}

	// Pulls the content back so that it covers the clip region (content smaller than the region goes to
	// its top-left). True if it moved.
	public bool RestrictWithinBounds()
	{
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float minX = clip.x - clip.z * 0.5f, maxX = clip.x + clip.z * 0.5f;
		float minY = clip.y - clip.w * 0.5f, maxY = clip.y + clip.w * 0.5f;
		Vector3 offset = Vector3.zero;
		if (canMoveHorizontally)
		{
			if (b.size.x <= clip.z || b.min.x > minX) offset.x = minX - b.min.x;
			else if (b.max.x < maxX) offset.x = maxX - b.max.x;
		}
		if (canMoveVertically)
		{
			if (b.size.y <= clip.w || b.max.y < maxY) offset.y = maxY - b.max.y;
			else if (b.min.y > minY) offset.y = minY - b.min.y;
		}
		if (offset.sqrMagnitude < 0.0001f) return false;
		// Moving the view's transform by offset moves its clip region by -offset over the content.
		MoveRelative(offset);
		return true;
	}

	// Puts the clip region at a point of the content: x 0 left .. 1 right, y 0 top .. 1 bottom.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Bounds b = bounds;
		if (b.size.x == 0f && b.size.y == 0f) return;
		Vector4 clip = panel.finalClipRegion;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
		float oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
		Vector3 shift = Vector3.zero;
		if (canMoveHorizontally) shift.x = clip.x - ox;
		if (canMoveVertically) shift.y = clip.y - oy;
		Shift(shift);
		if (updateScrollbars) UpdateScrollbars();
	}

	// Back to the top-left of the content.
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, true);
	}

	// Sets the bars from the content and the clip region, without moving the view.
	public void UpdateScrollbars()
	{
		if (disableScrollbarUpdate || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		bool ignore = mIgnoreCallbacks;
		mIgnoreCallbacks = true;
		try
		{
			if (horizontalScrollBar != null)
			{
				float hidden = b.size.x - clip.z;
				SetBar(horizontalScrollBar, b.size.x, clip.z, hidden > 0f ? (clip.x - clip.z * 0.5f - b.min.x) / hidden : 0f);
			}
			if (verticalScrollBar != null)
			{
				float hidden = b.size.y - clip.w;
				SetBar(verticalScrollBar, b.size.y, clip.w, hidden > 0f ? (b.max.y - (clip.y + clip.w * 0.5f)) / hidden : 0f);
			}
		}
		finally
		{
			mIgnoreCallbacks = ignore;
		}
	}

	static void SetBar(UIProgressBar bar, float contentSize, float viewSize, float value)
	{
		UIScrollBar sb = bar as UIScrollBar;
		if (sb != null) sb.barSize = contentSize > 0f ? Mathf.Clamp01(viewSize / contentSize) : 1f;
		bar.value = value;
	}

	void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}
}
