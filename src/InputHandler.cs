using System;
using UnityEngine;

/// <summary>
/// Click handler for a UI object: the UI's click message on this object runs OnClickAction and
/// then every OnClickEventCallback subscriber.
/// </summary>
public class InputHandler : MonoBehaviour
{
	public delegate void OnClickEvent();

	public event OnClickEvent OnClickEventCallback;

	/// <summary>
	/// A single replaceable action, unlike the callbacks, which add up.
	/// </summary>
	public Action OnClickAction;

	/// <summary>
	/// Sent by the UI when this object is clicked.
	/// </summary>
	void OnClick()
	{
		ProcessClicks();
	}

	/// <summary>
	/// Runs the click as if the object had been clicked; automation calls this directly.
	/// </summary>
	public void ProcessClicks()
	{
		if (!enabled)
		{
			return;
		}
		if (OnClickAction != null)
		{
			OnClickAction();
		}
		if (OnClickEventCallback != null)
		{
			OnClickEventCallback();
		}
	}
}
