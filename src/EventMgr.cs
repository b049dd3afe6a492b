/*
 * Keeps named lists of callbacks and runs them in order on Dispatch. Each listener object maps to
 * one callback, so a second AddListener with the same object replaces that mapping.
 */
using System;
using System.Collections.Generic;

public class EventMgr
{
	private Dictionary<string, List<Action>> m_events;

	private Dictionary<object, Action> m_callbacksByObj;

	public EventMgr()
	{
		m_events = new Dictionary<string, List<Action>>();
		m_callbacksByObj = new Dictionary<object, Action>();
	}

	public void Dispatch(string eventName)
	{
		if (m_events.ContainsKey(eventName))
		{
			foreach (Action item in m_events[eventName])
			{
				item();
			}
		}
	}

	public void AddListener(string eventName, object obj, Action callback)
	{
		if (!m_events.ContainsKey(eventName))
		{
			m_events[eventName] = new List<Action>();
		}
		m_callbacksByObj[obj] = callback;
		m_events[eventName].Add(callback);
	}

	/// <summary>
	/// Throws KeyNotFoundException if obj has no callback. Otherwise it removes that callback from
	/// the named event's list.
	/// </summary>
	public void RemoveListener(string eventName, object obj)
	{
		Action item = m_callbacksByObj[obj];
		m_callbacksByObj.Remove(obj);
		m_events[eventName].Remove(item);
	}
}
