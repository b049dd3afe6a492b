using UnityEngine;

/// <summary>
/// Screen shown after a world war has ended.
/// </summary>
public class WorldWarPostScreenController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_post_title");
	}
}
