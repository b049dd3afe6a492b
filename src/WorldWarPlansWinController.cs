using UnityEngine;

/// <summary>
/// World war plans: the alliance's plan for the current war.
/// </summary>
public class WorldWarPlansWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_plans_title");
	}
}
