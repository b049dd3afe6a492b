using UnityEngine;

/// <summary>
/// Window listing the crown packs for sale.
/// </summary>
public class CrownPurchaseWinController : PopupWinController
{
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("purchase_crowns_title");
	}
}
