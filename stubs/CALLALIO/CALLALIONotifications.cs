// Stand-in for the cloud SDK's local notifications: notifications are kept in a table, none is shown.
using System.Collections.Generic;

public static class CALLALIONotifications
{
	public class Notification
	{
		public int id;
		public int secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string bigMessage;
		public int number;
	}

	private static int s_nextId = 1;

	/// <summary>
	/// Scheduled notifications by id; cancelNotification removes them.
	/// </summary>
	public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

	public static int scheduleNotification(int secondsFromNow, string title, string subtitle, string tickerText, string bigMessage, int number)
	{
		Notification n = new Notification();
		n.id = s_nextId++;
		n.secondsFromNow = secondsFromNow;
		n.title = title;
		n.subtitle = subtitle;
		n.tickerText = tickerText;
		n.bigMessage = bigMessage;
		n.number = number;
		Scheduled[n.id] = n;
		return n.id;
	}

	public static void cancelNotification(int notificationId)
	{
		Scheduled.Remove(notificationId);
	}
}
