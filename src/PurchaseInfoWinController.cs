using UnityEngine;

/// <summary>
/// Information about in-game purchases.
/// </summary>
public class PurchaseInfoWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("purchase_info_title");
	}
}
