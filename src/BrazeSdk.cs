/*
 * Routes Braze analytics calls through one lazily created manager that picks an IBrazeSDK
 * implementation by runtime platform. On Android, initialization runs the Java-side InitBraze step
 * and then sets the user through AppboyBinding. On other platforms, both calls do nothing.
 */
using UnityEngine;
using Appboy;

public class BrazeSDKAndroid : IBrazeSDK
{
	public BrazeSDKAndroid()
	{

	}

	public void InitSDK(string userId)
	{
		// InitBraze is called as a static method on the activity object's class, with the activity
		// as its argument, and it runs before the user is changed.
		currentActivity.CallStatic("InitBraze", currentActivity);
		AppboyBinding.ChangeUser(userId);
	}

	public void LogCustomEvent(string eventName)
	{
		AppboyBinding.LogCustomEvent(eventName);
	}

	/// <summary>
	/// Set once, when the class is first used, from UnityPlayer's static currentActivity.
	/// </summary>
	static AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
}

public class DefaultBrazeSDK : IBrazeSDK
{
	public DefaultBrazeSDK()
	{
		
	}

	public void InitSDK(string userId)
	{
	}

	public void LogCustomEvent(string eventName)
	{
	}
}

public class BrazeMgr  
{
	private static BrazeMgr m_instance;  
	public IBrazeSDK sdk { get; private set; }

	private BrazeMgr()  
	{  
		// Uses the Android implementation on an Android player, and the do-nothing
		// implementation elsewhere so calls stay safe.
		sdk = Application.platform == RuntimePlatform.Android ? (IBrazeSDK)new BrazeSDKAndroid() : new DefaultBrazeSDK();
	}

	/// <summary>
	/// Creates the manager on the first call and returns it afterwards, so the platform is chosen
	/// only once.
	/// </summary>
	public static BrazeMgr GetInstance()  
	{  
		if (m_instance == null)  
		{  
			m_instance = new BrazeMgr();  
		}  

		return m_instance;  
	}  
}
