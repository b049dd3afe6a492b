// Stand-in for the NGUI plug-in: UIEventListener, per-object input callbacks (onClick etc.) run when the input messages arrive.
using UnityEngine;

/// <summary>
/// Each input message the object receives goes to the matching delegate, with this object first; an
/// unset delegate makes that message do nothing. Get reuses the object's listener or adds one.
/// </summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	// Any value the caller wants to keep with the object.
	[System.NonSerialized] public object parameter;

	[System.NonSerialized] public VoidDelegate onSubmit;
	[System.NonSerialized] public VoidDelegate onClick;
	[System.NonSerialized] public VoidDelegate onDoubleClick;
	[System.NonSerialized] public BoolDelegate onHover;
	[System.NonSerialized] public BoolDelegate onPress;
	[System.NonSerialized] public BoolDelegate onSelect;
	[System.NonSerialized] public FloatDelegate onScroll;
	[System.NonSerialized] public VectorDelegate onDrag;
	[System.NonSerialized] public ObjectDelegate onDrop;

	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	// The object's listener, added if it has none.
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
