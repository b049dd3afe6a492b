// Stand-in for the engine's MonoBehaviour: messages called by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// The parameterless (or one-parameter, for SendMessage) method of that name, public or private, anywhere in the class chain.
		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			lock (s_cache)
			{
				if (!s_cache.TryGetValue(type, out byName))
				{
					byName = new Dictionary<string, MethodInfo>();
					s_cache[type] = byName;
				}
				MethodInfo found;
				if (byName.TryGetValue(name, out found)) return found;
				found = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int n = m.GetParameters().Length;
						if (n == 0) { found = m; break; }
						if (n == 1 && found == null) found = m;
					}
					if (found != null && found.GetParameters().Length == 0) break;
				}
				byName[name] = found;
				return found;
			}
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			return m != null && m.GetParameters().Length == 0;
		}

		// Calls an engine message; an exception is logged and the frame goes on, as in the engine.
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null || m.GetParameters().Length != 0) return;
			object result = null;
			try
			{
				result = m.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.m_destroyed) mb.StartCoroutine(routine);
		}

		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { value };
			object result;
			try
			{
				result = m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.m_destroyed) mb.StartCoroutine(routine);
			return true;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		/// <summary>
		/// Starts false in this stub, unlike Unity, where useGUILayout starts true.
		/// </summary>
		public bool useGUILayout { get; set; }

		public static void print(object message)
		{
			Debug.Log(message);
		}

		internal override void OnAwake() { Messages.Call(this, "Awake"); }
		internal override void OnEnabled() { Messages.Call(this, "OnEnable"); }

		internal override void OnDisabled(bool objectInactive)
		{
			Messages.Call(this, "OnDisable");
			if (objectInactive) StopAllCoroutines();
		}

		internal override void OnDestroyed()
		{
			StopAllCoroutines();
			CancelInvoke();
			Messages.Call(this, "OnDestroy");
		}

		internal override void DestroyComponent(bool wholeObject)
		{
			base.DestroyComponent(wholeObject);
			StopAllCoroutines();
			CancelInvoke();
			EngineHost.Unregister(this);
		}

		// ---------- coroutines ----------

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine, null);
			m_coroutines.Add(co);
			EngineHost.AddCoroutine(co);
			co.Step(EngineHost.s_phase);
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine;
			try
			{
				routine = m.Invoke(this, args) as IEnumerator;
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			if (routine == null) return null;
			Coroutine co = StartCoroutine(routine);
			if (co != null) co.m_methodName = methodName;
			return co;
		}

		[Obsolete]
		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			foreach (Coroutine co in m_coroutines.ToArray())
				if (co.m_root == routine) co.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			if (routine.m_owner == this) routine.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in m_coroutines.ToArray())
				if (co.m_methodName == methodName) co.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in m_coroutines.ToArray())
				co.Stop();
		}

		// ---------- Invoke ----------

		public void Invoke(string methodName, float time)
		{
			EngineHost.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineHost.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineHost.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return EngineHost.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineHost.IsInvoking(this, methodName);
		}
	}
}
