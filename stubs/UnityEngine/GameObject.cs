// Stand-in for the engine's GameObject: name, active state, tag, layer, components, Find, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		// >= 0 on a blank placeholder (a missing prefab, or a blank child made for one of its references): its depth.
		internal int m_placeholderDepth = -1;
		// On a blank part of a placeholder whose active state nothing has set yet (Placeholder.cs).
		internal bool m_activeUnset;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		internal GameObject(string name, bool unused)
		{
			this.name = name;
			tag = "Untagged";
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_all.Add(this);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is stored, and CompareTag just compares strings, whereas Unity reports an
		/// error when a tag is set or compared that is not defined in its tag list.
		/// </summary>
		public string tag { get; set; }

		/// <summary>
		/// Any int is kept here; Unity reports an error for a layer outside 0 to 31 and does not
		/// store it.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public bool activeSelf
		{
			get
			{
				if (m_activeUnset) Placeholder.HideUnset(this);
				return m_activeSelf;
			}
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf || m_isAsset || m_destroyed) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		// Active through its parents, an asset counted as active in its own hierarchy (for component lookups).
		internal bool ActiveForLookup
		{
			get
			{
				if (!m_activeSelf) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.ActiveForLookup;
			}
		}

		[Obsolete("use activeSelf / SetActive")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		/// <summary>
		/// This stub always gives the active scene, while Unity gives the scene this object belongs
		/// to.
		/// </summary>
		public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetActiveScene(); } }

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			m_activeUnset = false;
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			RefreshHierarchy();
		}

		// Brings every behaviour below this object to the state its active/enabled flags ask for
		// (Awake, OnEnable, OnDisable as the engine would fire them).
		internal void RefreshHierarchy()
		{
			if (m_destroyed) return;
			foreach (Component c in m_components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null) b.RefreshState();
			}
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.RefreshHierarchy();
		}

		// ---------- components ----------

		internal Component CreateComponentNoMessages(Type type)
		{
			if (type == typeof(Transform)) return m_transform;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			c.m_gameObject = this;
			c.name = name;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) EngineHost.Register(mb);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null) throw new ArgumentNullException("componentType");
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
				throw new ArgumentException("AddComponent: " + componentType + " is not a component type");
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type rt in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && !rt.IsAbstract && FindComponent(rt) == null)
						AddComponent(rt);
			Component c = CreateComponentNoMessages(componentType);
			if (m_placeholderDepth >= 0) Placeholder.Fill(c);
			Behaviour b = c as Behaviour;
			if (b != null) b.RefreshState();
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type t = FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: can't find class named '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		internal static Type FindType(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className, false);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == className && typeof(Component).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		public Component GetComponent(Type type)
		{
			// When no live component matches, the result comes from Placeholder.Supply rather than
			// straight null as in Unity, and GetComponent<T>, GetComponentInChildren and
			// GetComponentInParent do the same.
			return FindComponent(type) ?? Placeholder.Supply(this, type);
		}

		Component FindComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) return (T)(object)c;
			return (T)(object)Placeholder.Supply(this, typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (c.m_destroyed) continue;
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type || t.FullName == type) return c;
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) results.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return FindInChildren(type, includeInactive) ?? Placeholder.Supply(this, type);
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveForLookup) return null;
			Component own = FindComponent(type);
			if (own != null) return own;
			foreach (Transform child in m_transform.m_children)
			{
				if (!includeInactive && !child.gameObject.m_activeSelf) continue;
				Component c = child.gameObject.FindInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			if (includeInactive || ActiveForLookup)
				CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !m_activeSelf) return;
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform child in m_transform.m_children)
				child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> list = new List<Component>();
			if (includeInactive || ActiveForLookup)
				CollectInChildren(typeof(T), includeInactive, list);
			foreach (Component c in list) results.Add((T)(object)c);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.gameObject.ActiveForLookup) continue;
				Component c = t.gameObject.FindComponent(type);
				if (c != null) return c;
			}
			return Placeholder.Supply(this, type);
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!includeInactive && !t.gameObject.ActiveForLookup) continue;
				foreach (Component c in t.gameObject.m_components)
					if (!c.m_destroyed && c is T) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		// ---------- messages ----------

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed) continue;
				if (Messages.Send(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		/// <summary>
		/// The options argument is ignored, so no error is logged when nothing receives the
		/// message; Unity logs one under RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// The options argument is ignored, so a message nobody receives logs nothing; Unity logs
		/// an error under RequireReceiver.
		/// </summary>
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
				t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		// ---------- find ----------

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				bool rootOnly = name.StartsWith("/");
				string path = rootOnly ? name.Substring(1) : name;
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? null : path.Substring(slash + 1);
				foreach (GameObject go in s_all.ToArray())
				{
					if (go.m_destroyed || go.name != first || !go.activeInHierarchy) continue;
					if (rootOnly && go.m_transform.m_parent != null) continue;
					if (rest == null) return go;
					Transform t = go.m_transform.Find(rest);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in s_all.ToArray())
				if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		/// <summary>
		/// In this stub a tag that is not defined just matches nothing and gives null, unlike
		/// Unity, which throws for a tag missing from its tag list.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in s_all.ToArray())
				if (!go.m_destroyed && go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in s_all.ToArray())
				if (!go.m_destroyed && go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}

		// ---------- destruction ----------

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.DestroyNow();
			foreach (Component c in m_components.ToArray())
				if (!(c is Transform)) c.DestroyComponent(true);
			if (m_transform.m_parent != null)
				m_transform.m_parent.m_children.Remove(m_transform);
			m_transform.m_parent = null;
			m_transform.m_destroyed = true;
			m_destroyed = true;
			s_all.Remove(this);
		}
	}
}
