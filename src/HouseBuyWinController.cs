using UnityEngine;

/// <summary>
/// Window for buying a house for more citizens.
/// </summary>
public class HouseBuyWinController : PopupWinController
{
	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("house_buy_title");
	}
}
