using System;

/// <summary>
/// Rewarded videos and the offer wall. No ad network is reachable here, so no video is ever
/// available: the Show calls start nothing and report false, and no reward is given.
/// </summary>
public static class AdMgr
{
	private static bool s_inVideoAd;

	public static bool InVideoAd
	{
		get { return s_inVideoAd; }
	}

	public static bool IsVideoAvailable
	{
		get { return false; }
	}

	public static bool CheckForOfferWall()
	{
		return false;
	}

	public static bool ShowDailyVideo()
	{
		return ShowVideo(null, null);
	}

	public static bool ShowArtifactVideo(Action onRewarded, Action onFinished)
	{
		return ShowVideo(onRewarded, onFinished);
	}

	public static bool ShowSpeedupVideo(Action onRewarded, Action onFinished)
	{
		return ShowVideo(onRewarded, onFinished);
	}

	public static bool ShowMerchantVideo(Action onRewarded, Action onFinished)
	{
		return ShowVideo(onRewarded, onFinished);
	}

	/// <summary>
	/// A video starts only when one is available; the rewarded callback runs only when one was
	/// watched to its end.
	/// </summary>
	private static bool ShowVideo(Action onRewarded, Action onFinished)
	{
		if (!IsVideoAvailable || s_inVideoAd)
		{
			return false;
		}
		s_inVideoAd = true;
		return true;
	}
}
