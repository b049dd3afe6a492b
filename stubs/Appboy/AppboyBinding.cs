// Stand-in for the Appboy (Braze) SDK binding: keeps the current user and the logged events, sends nothing.
using System.Collections.Generic;

namespace Appboy
{
	public static class AppboyBinding
	{
		public static string CurrentUserId { get; private set; }

		public static readonly List<string> LoggedEvents = new List<string>();

		public static void ChangeUser(string userId)
		{
			CurrentUserId = userId;
		}

		public static void LogCustomEvent(string eventName)
		{
			LoggedEvents.Add(eventName);
		}
	}
}
