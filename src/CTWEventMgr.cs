using System;
using System.Collections.Generic;

/// <summary>
/// The timed campaign events (CTW): which event runs now by the event level configs' start times
/// and durations, whether the player is old enough for it, and a notice for the next one. The
/// last event the player saw is saved with the campaign.
/// </summary>
public class CTWEventMgr
{
	private TagEnum m_currentEventID;

	public CTWEventMgr()
	{
		Reset();
	}

	public void Reset()
	{
		m_currentEventID = TagEnum.NULL;
	}

	private static DateTime Now()
	{
		return Main.epochStart.AddSeconds(Main.getTime());
	}

	/// <summary>
	/// The event running now, or the last one seen when none is.
	/// </summary>
	public TagEnum GetCurrentCTWEventID()
	{
		DateTime now = Now();
		foreach (CTWEventLevelConfig level in Main.gameConfig.ctwEventLevels)
		{
			if (level.startTime <= now && now < level.startTime.AddMinutes(level.durationInMinutes))
			{
				m_currentEventID = level.ctwEventId;
				break;
			}
		}
		return m_currentEventID;
	}

	public bool DoesPlayerMeetAgeRequirement(PlayerModel pm)
	{
		CTWEventLevelConfig level = CTWEventLevelConfig.GetCTWEventLevelConfig(GetCurrentCTWEventID());
		return level != null && pm != null && pm.GetAge() >= level.age;
	}

	/// <summary>
	/// A notice for the start of the next event; null when none is coming.
	/// </summary>
	public LocalNotif GetCTWNotification()
	{
		DateTime now = Now();
		CTWEventLevelConfig next = null;
		foreach (CTWEventLevelConfig level in Main.gameConfig.ctwEventLevels)
		{
			if (level.startTime > now && (next == null || level.startTime < next.startTime))
			{
				next = level;
			}
		}
		if (next == null)
		{
			return null;
		}
		CTWEventConfig ctwEvent = CTWEventConfig.GetCTWEventConfig(next.ctwEventId);
		string title = ctwEvent != null ? LocMgr.instance.Get(ctwEvent.displayNameId) : Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_ctw_title");
		return LocalNotificationFactory.Instance.CreateNotification(title, Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_ctw_start"), next.startTime);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["currentEventID"] = Tag.GetStringFromTag(m_currentEventID);
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		object value;
		if (data != null && data.TryGetValue("currentEventID", out value) && value != null)
		{
			m_currentEventID = Tag.GetTagFromString(Convert.ToString(value));
		}
	}
}
