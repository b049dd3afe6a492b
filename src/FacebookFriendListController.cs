using UnityEngine;

/// <summary>
/// List of the player's friends to visit.
/// </summary>
public class FacebookFriendListController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("friend_list_title");
	}
}
