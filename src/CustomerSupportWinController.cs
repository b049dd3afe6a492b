using UnityEngine;

/// <summary>
/// Customer support window: shows the player id to quote when asking for help.
/// </summary>
public class CustomerSupportWinController : PopupWinController
{
	public UILabel playerIdLabel;

	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("customer_support_title");
		playerIdLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid;
	}
}
