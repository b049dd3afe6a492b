// Stand-in for the NGUI plug-in: NGUITools, helpers to add, activate, find and destroy UI objects (sounds are not played).
using UnityEngine;

public static class NGUITools
{
	// A new empty object under parent, on parent's layer.
	public static GameObject AddChild(this GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(parent, go);
		return go;
	}

	// A copy of prefab under parent, placed at the parent's origin, on parent's layer.
	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		Attach(parent, go);
		return go;
	}

	// Moves an existing object under parent, placed at the parent's origin, on parent's layer.
	public static void AddExistingChild(GameObject parent, GameObject child)
	{
		if (child == null) return;
		Attach(parent, child);
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	// Activating an object whose children are all inactive activates the children too (and so on down);
	// deactivating touches the object only.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		if (!state)
		{
			go.SetActive(false);
			return;
		}
		Activate(go.transform);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		int count = t.childCount;
		for (int i = 0; i < count; i++)
			if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < count; i++)
			Activate(t.GetChild(i));
	}

	// Destroys the object at the end of the frame; a game object leaves its parent at once.
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, true);
		Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj == null) return;
		Object.DestroyImmediate(obj);
	}

	// Marks an asset as changed in the editor; nothing to do in the player.
	public static void SetDirty(Object obj)
	{
	}

	// Sounds are not played.
	public static void PlaySound(AudioClip clip, float volume, float pitch)
	{
	}

	public static void PlaySoundRespectingPlayerSettings(AudioClip clip, float volume, float pitch)
	{
	}

	// The first component of type T on the object or above it.
	public static T FindInParents<T>(this GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	// The depth a hit on this object is sorted by: its widget's, else the lowest of its enabled child widgets, else 0.
	public static int CalculateRaycastDepth(this GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.raycastDepth;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		bool any = false;
		int depth = 0;
		foreach (UIWidget cw in widgets)
		{
			if (!cw.enabled) continue;
			depth = any ? Mathf.Min(depth, cw.raycastDepth) : cw.raycastDepth;
			any = true;
		}
		return depth;
	}
}
