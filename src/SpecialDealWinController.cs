using UnityEngine;

/// <summary>
/// The special deal offered to the player: its deal and the time left on it. The view button
/// opens the deal in the promotions window.
/// </summary>
public class SpecialDealWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel timeLabel;
	public GameObject closeButton;
	public GameObject viewButton;
	public UILabel viewButtonLabel;

	private SpecialDealConfig m_deal;

	/// <summary>
	/// A null deal shows the one picked for the player.
	/// </summary>
	public void Init(SpecialDealConfig deal)
	{
		m_deal = deal;
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("special_deal_title");
		viewButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("special_deal_view");
		UIEventListener.Get(viewButton).onClick = delegate(GameObject go)
		{
			SpecialDealConfig shown = GetDeal();
			if (shown == null)
			{
				return;
			}
			DBG.AddEventHistory("special_deal_view_click");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
			WinMgr.GetInstance().ShowPromoWin(true, shown.id, false, null, false, null, false, false, null, null, true);
		};
	}

	/// <summary>
	/// The player's deal index picks the deal; an index outside the list falls back to the first.
	/// </summary>
	private SpecialDealConfig GetDeal()
	{
		if (m_deal != null)
		{
			return m_deal;
		}
		int count = Main.gameConfig.specialDeals.Count;
		if (count == 0)
		{
			return null;
		}
		int index = Main.GetInstance().pm.GetSpecialDealIndex();
		return Main.gameConfig.specialDeals[index > 0 && index < count ? index : 0];
	}

	void Update()
	{
		double left = Main.GetInstance().pm.GetSpecialDealExpireTime() - Main.getUnwarpedTime();
		timeLabel.text = left > 0d ? UIMarkup.GetTimeString(left) : Main.GetInstance().miscMessagesMgr.GetWithLoc("expired");
	}
}
