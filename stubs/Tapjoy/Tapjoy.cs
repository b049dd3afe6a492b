// Stand-in for the Tapjoy offers SDK: it never connects, so no placement ever has content and no ad is watched.
using System;
using System.Collections.Generic;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;

		/// <summary>
		/// There is no Tapjoy service here: the SDK never connects.
		/// </summary>
		public static bool IsConnected
		{
			get { return false; }
		}

		public static string UserID { get; private set; }

		public static int UserLevel { get; private set; }

		/// <summary>
		/// Events and purchases tracked, as text, newest last.
		/// </summary>
		public static readonly List<string> Tracked = new List<string>();

		public static void SetUserID(string userId)
		{
			UserID = userId;
		}

		public static void SetUserLevel(int userLevel)
		{
			UserLevel = userLevel;
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
		{
			Tracked.Add(category + "|" + name + "|" + parameter1 + "|" + parameter2 + "|" + value);
		}

		public static void TrackEvent(string category, string name)
		{
			TrackEvent(category, name, null, null, 0L);
		}

		public static void TrackPurchase(string productId, string currencyCode, double productPrice)
		{
			Tracked.Add("purchase|" + productId + "|" + currencyCode + "|" + productPrice);
		}
	}

	/// <summary>
	/// The placement's answer to a purchase or reward offer.
	/// </summary>
	public class TJActionRequest
	{
		public bool IsCompleted { get; private set; }

		public void Completed()
		{
			IsCompleted = true;
		}
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnRequestSuccess;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement> OnContentReady;
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;
		public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
		public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;

		private readonly string m_name;

		private TJPlacement(string name)
		{
			m_name = name;
		}

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement(placementName);
		}

		public string GetName()
		{
			return m_name;
		}

		public bool IsContentAvailable()
		{
			return false;
		}

		/// <summary>
		/// Fails at once: the SDK is not connected.
		/// </summary>
		public void RequestContent()
		{
			if (OnRequestFailure != null)
				OnRequestFailure(this, "Tapjoy is not connected");
		}

		/// <summary>
		/// There is never content to show.
		/// </summary>
		public void ShowContent()
		{
		}
	}
}

namespace TapjoyUnity.Internal
{
	public class TapjoySettings : UnityEngine.ScriptableObject
	{
		public class PlatformSettings
		{
			public string SdkKey;
			public string PushKey;
		}

		public PlatformSettings AndroidSettings = new PlatformSettings();
	}

	/// <summary>
	/// The SDK's behaviour on its own object; it holds the settings and starts no connection.
	/// </summary>
	public class TapjoyComponent : UnityEngine.MonoBehaviour
	{
		public TapjoySettings settings;
	}
}

namespace TapjoyUnity.Internal.UnityCompat
{
	/// <summary>
	/// A scene as the SDK sees it.
	/// </summary>
	public class SceneCompat
	{
		public readonly object scene;
		public readonly bool isValid;
		public readonly int buildIndex;
		public readonly string name;
		public readonly string path;

		public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
		{
			this.scene = scene;
			this.isValid = isValid;
			this.buildIndex = buildIndex;
			this.name = name;
			this.path = path;
		}
	}

	/// <summary>
	/// The engine functions and scene events handed to the SDK by TapjoyUnityInit.
	/// </summary>
	public static class UnityDependency
	{
		public static Func<int> sceneCount;
		public static Func<SceneCompat> GetActiveScene;
		public static Func<int, SceneCompat> GetSceneAt;
		public static Func<object, string> ToJson;

		public static SceneCompat ActiveScene { get; private set; }

		public static readonly List<SceneCompat> LoadedScenes = new List<SceneCompat>();

		public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene)
		{
			ActiveScene = newScene;
		}

		public static void OnSceneLoaded(SceneCompat scene, int mode)
		{
			LoadedScenes.Add(scene);
		}

		public static void OnSceneUnloaded(SceneCompat scene)
		{
			LoadedScenes.RemoveAll(s => s.name == scene.name && s.buildIndex == scene.buildIndex);
		}
	}
}
