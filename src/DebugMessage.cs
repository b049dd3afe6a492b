using UnityEngine;

/// <summary>
/// Debug-only messages: written to the log, and shown in the HUD's debug message label while HUD
/// logging is on.
/// </summary>
public static class DebugMessage
{
	public static void Add(string message)
	{
		DBG.Log("DebugMessage: " + message, DBG.LogSeverity.WARN, DBG.Category.System);
		WinMgr winMgr = WinMgr.GetInstance();
		if (!ProfileSettings.LogToHud || winMgr == null)
		{
			return;
		}
		UILabel label = winMgr.debugMessageWin.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = message;
		}
	}
}
