using System;
using System.Collections.Generic;

public static class Analytics
{
	/// <summary>
	/// In-progress events keyed by a code combining the event type and an optional owner key.
	/// </summary>
	static Dictionary<ulong, AnalyticsEvent> Events = new Dictionary<ulong, AnalyticsEvent>();
	public static IAnalyticsPlatform Platform { get { return Omniata.Instance; } }

	/// <summary>
	/// Retrieves an event of the specified type
	/// </summary>
	/// <param name="key">An object to differentiate events of the same type, i.e. clicking on a button</param>
	public static T GetEvent<T>(object key = null) where T : AnalyticsEvent, new()
	{
		ulong eventCode = GetEventCode(typeof(T), key);

		// Creates and registers the event on first request; later requests with the same type and
		// key return the same instance until it is ended.
		if (!Events.ContainsKey(eventCode))
		{
			T e = new T();
			Events.Add(eventCode, e);
		}
		return Events[eventCode] as T;
	}

	/// <summary>
	/// Determines whether an event of the specified type is currently in progress
	/// </summary>
	/// <param name="key">An object to differentiate events of the same type, i.e. clicking on a button</param>
	public static bool IsInProgress<T>(object key = null) where T : AnalyticsEvent
	{
		ulong eventCode = GetEventCode(typeof(T), key);
		return Events.ContainsKey(eventCode);
	}

	/// <summary>
	/// Marks an event as finished, so it may be collected and reset
	/// </summary>
	public static void EndEvent(AnalyticsEvent e)
	{
		// Search event list for event
		ulong key = 0;
		// Looks up by reference because the caller holds only the event, not its key.
		foreach (ulong k in Events.Keys)
		{
			if (Events[k] == e)
			{
				key = k;
				break;
			}
		}
		// A key of 0 is treated as "not found", so an event whose type and key hash together to 0
		// would never be removed.
		if (key != 0)
		{
			Events.Remove(key);
		}
	}

	public static void EndAllEvents()
	{
		Events.Clear();
	}

	/// <summary>
	/// Upper 32 bits hold the key's hash and lower 32 bits the type's hash; distinct keys with
	/// equal hashes share one event.
	/// </summary>
	private static ulong GetEventCode(Type eventType, object ownerKey)
	{
		uint typeCode = (uint)eventType.GetHashCode();
		uint keyCode = (uint)(ownerKey == null ? 0 : ownerKey.GetHashCode());
		return ((ulong)keyCode << 32) | typeCode;
	}
}
