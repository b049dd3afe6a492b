using System;
using UnityEngine;

/// <summary>
/// The spinning globe shown while the player travels between home and a battle: LeaveWorld
/// shows it, EnterWorld hides it again and then reports arrival. The version label shows the
/// player id.
/// </summary>
public class LoadingGlobeWinController : MonoBehaviour
{
	public UILabel versionLabel;
	public UILabel travelLabel;
	public Animation globeAnimation;

	public void LeaveWorld()
	{
		gameObject.SetActive(true);
		travelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("loading_globe_travel");
		if (globeAnimation != null)
		{
			globeAnimation.Play();
		}
	}

	public void EnterWorld(Action onArrived)
	{
		if (globeAnimation != null)
		{
			globeAnimation.Stop();
		}
		gameObject.SetActive(false);
		if (onArrived != null)
		{
			onArrived();
		}
	}
}
