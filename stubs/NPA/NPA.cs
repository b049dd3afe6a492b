// Stand-in for the publisher's platform SDK (NPA): nobody is signed in unless a test sets it; web pages and plates close at once.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace NPA
{
	public enum NPLoginType
	{
		NOT_LOGGED_IN = 0,
		FACEBOOK = 1,
		TOY_NP = 2
	}

	public enum NPErrorCode
	{
		SUCCESS = 0,
		USER_CANCEL_LOGIN = 10001,
		ERROR_JP_AGE_CONFIRM_CANCELED_BY_USER = 10102,
		ERROR_JP_AGE_CONFIRM_CANCELED_BY_SYSTEM = 10103
	}

	/// <summary>
	/// Customer-service fields handed to the support plate.
	/// </summary>
	public class NPCSInfo : Dictionary<string, string>
	{
	}

	public class Promotion
	{
		public class NXPToyCloseResult
		{
			public string requestTag;
			public JSONNode resultJson;

			public NXPToyCloseResult(string requestTag, string resultJson)
			{
				this.requestTag = requestTag;
				this.resultJson = JSON.Parse(resultJson);
			}
		}
	}

	public class Toy
	{
		private static Toy s_instance;

		public static Toy Instance
		{
			get { return s_instance ?? (s_instance = new Toy()); }
		}

		/// <summary>
		/// Test hook: the sign-in the SDK reports. Not signed in unless a test sets it.
		/// </summary>
		public NPLoginType TestLoginType = NPLoginType.NOT_LOGGED_IN;

		/// <summary>
		/// Events given to FBLogEvent, newest last.
		/// </summary>
		public readonly List<string> LoggedEvents = new List<string>();

		public int AppActivations { get; private set; }

		public NPLoginType GetLoginType()
		{
			return TestLoginType;
		}

		public void FBActivateApp()
		{
			AppActivations++;
		}

		public void FBLogEvent(string eventName)
		{
			LoggedEvents.Add(eventName);
		}

		/// <summary>
		/// There is no web view: the page counts as closed by the player at once.
		/// </summary>
		public void ShowWeb(Service.NXPWebInfo webInfo, Action<Promotion.NXPToyCloseResult> onClose)
		{
			if (onClose != null)
				onClose(new Promotion.NXPToyCloseResult(webInfo != null ? webInfo.Url : null, "{\"errorCode\":0,\"errorText\":\"\"}"));
		}

		/// <summary>
		/// There is no plate UI: the plate counts as closed by the player at once.
		/// </summary>
		public void ShowPlate(int plateType, NPCSInfo csInfo, Action<Promotion.NXPToyCloseResult> onClose)
		{
			if (onClose != null)
				onClose(new Promotion.NXPToyCloseResult(plateType.ToString(), "{\"errorCode\":0,\"errorText\":\"\"}"));
		}
	}
}

namespace NPA.Service
{
	public class NXPWebInfo
	{
		public string Url;
		public string Title;

		public NXPWebInfo(string url)
		{
			Url = url;
		}
	}
}
