using UnityEngine;

/// <summary>
/// The goals window: the goals the player is working toward.
/// </summary>
public class AchieveGoalsWinController : PopupWinController
{
	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achieve_goals_title");
	}
}
