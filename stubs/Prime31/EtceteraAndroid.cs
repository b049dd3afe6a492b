// Stand-in for the Prime31 Etcetera Android plug-in: no device, so composers and alerts are only recorded.
using System;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		/// <summary>
		/// The alert on screen: title, message and its buttons; null when none is shown.
		/// </summary>
		public static string[] CurrentAlert { get; private set; }

		public static string[] LastEmail { get; private set; }

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
		{
			LastEmail = new string[] { toAddress, subject, text, isHTML.ToString() };
		}

		public static void showAlert(string title, string message, string positiveButton)
		{
			CurrentAlert = new string[] { title, message, positiveButton };
		}

		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			CurrentAlert = new string[] { title, message, positiveButton, negativeButton };
		}

		/// <summary>
		/// No device keeps notifications, so none is ever reported.
		/// </summary>
		public static void checkForNotifications()
		{
		}

		internal static void CloseAlert()
		{
			CurrentAlert = null;
		}
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;
		public static event Action<string> notificationReceivedEvent;

		/// <summary>
		/// What the device reports when the player taps a button of the alert on screen.
		/// </summary>
		public static void alertButtonClicked(string positiveButton)
		{
			EtceteraAndroid.CloseAlert();
			if (alertButtonClickedEvent != null)
				alertButtonClickedEvent(positiveButton);
		}

		public static void alertCancelled(string empty)
		{
			EtceteraAndroid.CloseAlert();
			if (alertCancelledEvent != null)
				alertCancelledEvent();
		}

		public static void notificationReceived(string extraData)
		{
			if (notificationReceivedEvent != null)
				notificationReceivedEvent(extraData);
		}
	}
}
