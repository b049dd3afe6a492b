using UnityEngine;

/// <summary>
/// One-line messages to the player (e.g. "not enough gold"), shown in the global message label
/// of the HUD and written to the log.
/// </summary>
public static class GlobalMessage
{
	public static void Add(string message)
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
			label.text = message;
		}
		win.SetActive(true);
	}
}
