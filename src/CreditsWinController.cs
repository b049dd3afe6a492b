using UnityEngine;

/// <summary>
/// The game's credits.
/// </summary>
public class CreditsWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("credits_title");
	}
}
