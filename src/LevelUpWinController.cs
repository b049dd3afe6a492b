using UnityEngine;

/// <summary>
/// Shown when the player reaches a new level.
/// </summary>
public class LevelUpWinController : PopupWinController
{
	public UILabel levelLabel;

	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("level_up_title");
		levelLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetLevel());
	}
}
