using UnityEngine;

/// <summary>
/// Window for donating troops to alliance members.
/// </summary>
public class DonateTroopsWinController : PopupWinController
{
	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("donate_troops_title");
	}
}
