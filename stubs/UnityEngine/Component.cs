// Stand-in for the engine's Component and Behaviour: the link to the game object, lookups, enabled state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }

		public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }

		public override string name
		{
			get { return m_gameObject != null ? m_gameObject.name : base.name; }
			set
			{
				if (m_gameObject != null) m_gameObject.name = value;
				else base.name = value;
			}
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		/// <summary>
		/// Only the strings are compared here, so a tag that is not defined just gives false,
		/// unlike Unity, which reports an error for an undefined tag.
		/// </summary>
		public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
		public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
		public Component GetComponentInChildren(Type t) { return m_gameObject.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return m_gameObject.GetComponentInChildren(t, includeInactive); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return m_gameObject.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_gameObject.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInChildren(includeInactive, results); }
		public Component GetComponentInParent(Type t) { return m_gameObject.GetComponentInParent(t); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessageUpwards(methodName, value, options); }

		// After Instantiate copied the fields: an engine component gives itself state of its own where a copy would be shared.
		internal virtual void AfterClone() { }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			if (this is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
				return;
			}
			DestroyComponent(false);
		}

		// Fires OnDisable/OnDestroy (behaviours) and takes the component off its game object.
		internal virtual void DestroyComponent(bool wholeObject)
		{
			if (m_destroyed) return;
			m_destroyed = true;
			if (m_gameObject != null) m_gameObject.m_components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_onEnabled;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				RefreshState();
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }

		internal virtual void RefreshState()
		{
			if (m_destroyed || m_dying || m_gameObject == null) return;
			bool active = m_gameObject.activeInHierarchy;
			if (active && !m_awoken)
			{
				m_awoken = true;
				OnAwake();
				if (m_destroyed) return;
				active = m_gameObject.activeInHierarchy;
			}
			bool want = active && m_enabled;
			if (want && !m_onEnabled)
			{
				m_onEnabled = true;
				OnEnabled();
			}
			else if (!want && m_onEnabled)
			{
				m_onEnabled = false;
				OnDisabled(!active);
			}
		}

		internal virtual void OnAwake() { }
		internal virtual void OnEnabled() { }
		internal virtual void OnDisabled(bool objectInactive) { }
		internal virtual void OnDestroyed() { }

		internal bool m_dying;

		internal override void DestroyComponent(bool wholeObject)
		{
			if (m_destroyed || m_dying) return;
			m_dying = true;
			if (m_onEnabled)
			{
				m_onEnabled = false;
				OnDisabled(true);
			}
			if (m_awoken) OnDestroyed();
			m_destroyed = true;
			if (m_gameObject != null) m_gameObject.m_components.Remove(this);
		}
	}
}
