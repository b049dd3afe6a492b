using UnityEngine;

/// <summary>
/// One-line messages to the player (e.g. "not enough gold"), shown in the global message label
/// of the HUD and written to the log.
/// </summary>
public static class GlobalMessage
{
	public static void Add(string message)
	{
		Add(message, false);
	}

	/// <summary>
	/// With append, the message goes on a new line under the one shown, so a run of messages
	/// (e.g. each modifier of an artifact) stays readable together.
	/// </summary>
	public static void Add(string message, bool append)
	{
		DBG.Log("GlobalMessage: " + message, DBG.LogSeverity.INFO, DBG.Category.Player);
		WinMgr winMgr = WinMgr.GetInstance();
		if (winMgr == null)
		{
			return;
		}
		GameObject win = winMgr.globalMessageWin;
		UILabel label = win.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = append && win.activeSelf && !string.IsNullOrEmpty(label.text) ? label.text + "\n" + message : message;
		}
		win.SetActive(true);
	}
}
