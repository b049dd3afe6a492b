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

	/// <summary>
	/// Each time the window opens, its ok button takes the typed text and sends it to the alliance's
	/// chat room, where the members read it.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		SetInputAction(delegate(string text)
		{
			DBG.AddEventHistory("alliance_message_send");
			Main.GetInstance().pm.cm.SendOutAllianceMessage(text);
		});
	}
}
