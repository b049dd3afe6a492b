using System;

/// <summary>
/// One local notification: its title (alertAction), text, the time it fires and the badge number
/// it sets on the app icon.
/// </summary>
public class LocalNotif
{
	public string alertAction;
	public string alertBody;
	public DateTime fireDate;
	public int applicationIconBadgeNumber;
}
