// Stand-in for the engine's base Object: names, null semantics of destroyed objects, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextId;
		int m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
		string m_name = "";
		internal bool m_destroyed;
		internal bool m_destroyQueued;
		internal bool m_dontDestroyOnLoad;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_instanceId; }

		public override int GetHashCode() { return m_instanceId; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override string ToString()
		{
			return (m_destroyed ? "null" : name) + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// ---------- Instantiate ----------

		public static Object Instantiate(Object original)
		{
			return CloneObject(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return CloneObject(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return CloneObject(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return CloneObject(original, null, false, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return CloneObject(original, parent, false, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)CloneObject(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)CloneObject(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)CloneObject(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, false, position, rotation);
		}

		static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.gameObject;
			if (srcGo == null)
			{
				// Anything that is neither a GameObject nor a Component is copied field by field
				// here, so its arrays, lists and other reference fields stay shared with the
				// original; Unity copies such an object through serialization, which gives the
				// clone its own serialized arrays and lists.
				Object copy = (Object)original.MemberwiseCloneObject();
				copy.m_name = original.m_name + "(Clone)";
				copy.m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
				copy.m_destroyQueued = false;
				copy.m_dontDestroyOnLoad = false;
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneHierarchy(srcGo, map, comps);
			clone.name = srcGo.name + "(Clone)";
			// A copy of a blank part (a list's slot template) is a whole blank prefab of its own.
			if (clone.m_placeholderDepth > 0) clone.m_placeholderDepth = 0;
			foreach (KeyValuePair<Component, Component> pair in comps)
				CopyFields(pair.Key, pair.Value, map);
			foreach (KeyValuePair<Component, Component> pair in comps)
				pair.Value.AfterClone();
			Transform t = clone.transform;
			Transform st = srcGo.transform;
			if (position.HasValue)
			{
				t.m_localPosition = position.Value;
				t.m_localRotation = rotation.Value;
			}
			else if (parent == null || worldStays)
			{
				// the clone starts where the original is in the world
				t.m_localPosition = st.position;
				t.m_localRotation = st.rotation;
			}
			if (parent != null)
				t.SetParentInternal(parent, worldStays || position.HasValue);
			clone.m_isAsset = false;
			clone.RefreshHierarchy();
			if (srcComp != null)
			{
				Object c;
				return map.TryGetValue(srcComp, out c) ? c : null;
			}
			return clone;
		}

		internal virtual object MemberwiseCloneObject() { return MemberwiseClone(); }

		static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> comps)
		{
			GameObject go = new GameObject(src.name, true);
			go.m_activeSelf = src.m_activeSelf;
			go.m_activeUnset = src.m_activeUnset;
			go.m_placeholderDepth = src.m_placeholderDepth;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			Transform st = src.transform, dt = go.transform;
			map[st] = dt;
			dt.m_localPosition = st.m_localPosition;
			dt.m_localRotation = st.m_localRotation;
			dt.m_localScale = st.m_localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component nc = go.CreateComponentNoMessages(c.GetType());
				Behaviour sb = c as Behaviour;
				if (sb != null) ((Behaviour)nc).m_enabled = sb.m_enabled;
				map[c] = nc;
				comps.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in st.m_children.ToArray())
			{
				GameObject cc = CloneHierarchy(child.gameObject, map, comps);
				cc.transform.m_parent = dt;
				dt.m_children.Add(cc.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] GetCopyableFields(Type type)
		{
			FieldInfo[] result;
			lock (s_fieldCache)
			{
				if (s_fieldCache.TryGetValue(type, out result)) return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Like the engine, a clone keeps its own non-serialized and delegate fields (no handlers carried over).
					if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			lock (s_fieldCache) s_fieldCache[type] = result;
			return result;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in GetCopyableFields(src.GetType()))
			{
				object v = f.GetValue(src);
				f.SetValue(dst, Remap(v, map));
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null)
			{
				Object r;
				return map.TryGetValue(o, out r) ? r : v;
			}
			Array arr = v as Array;
			if (arr != null && arr.Rank == 1)
			{
				Array copy = (Array)arr.Clone();
				if (typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList copy = (IList)Activator.CreateInstance(vt);
				bool objs = typeof(Object).IsAssignableFrom(vt.GetGenericArguments()[0]);
				foreach (object e in src)
					copy.Add(objs ? Remap(e, map) : e);
				return copy;
			}
			return v;
		}

		// ---------- Destroy ----------

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineHost.QueueDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored in this stub, so an asset is destroyed like any
			// other object; Unity refuses to destroy an asset unless that argument is true.
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			// This stub only sets flags, on the object and on a component's own GameObject, with
			// no check that the GameObject is a root; Unity warns and does nothing for an object
			// that is not a root or on a root, and moves a root to its own scene.
			target.m_dontDestroyOnLoad = true;
			Component c = target as Component;
			if (c != null) c.gameObject.m_dontDestroyOnLoad = true;
		}

		// ---------- Find ----------

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Type elem = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			Object[] result = (Object[])Array.CreateInstance(elem, found.Count);
			for (int i = 0; i < found.Count; i++) result[i] = found[i];
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}
	}
}
