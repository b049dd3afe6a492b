using UnityEngine;

/// <summary>
/// Window for writing a message to every member of the player's alliance.
/// </summary>
public class AllianceMessageWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_message_title");
	}
}
