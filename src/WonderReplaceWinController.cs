using UnityEngine;

/// <summary>
/// Window for replacing the wonder built on the wonder site.
/// </summary>
public class WonderReplaceWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_replace_title");
	}
}
