/// <summary>
/// Stands in for the traveling merchant while no merchant is present: once GlobalVars holds a
/// merchant hash other than "0", FixedUpdate removes this entity from the simulation. Until then it
/// is visible only at the peaceful home, and selecting or double-tapping it opens an OK popup whose
/// text depends on the player's age.
/// </summary>
public class TravelingMerchantDebrisHelper
{
	private EntityController ec;

	public TravelingMerchantDebrisHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void UpdateDisplay()
	{
		ec.display.changeState("default");
	}

	public void FixedUpdate()
	{
		if (GlobalVars.TravelingMerchantHash != null && GlobalVars.TravelingMerchantHash != "0")
			Main.GetInstance().RemoveFromSimulation(ec);
	}

	public void OnAddedToSimulation()
	{
		ec.ChangeDisplayState(TagEnum.idle);

		if (Main.GetInstance().IsAtPeacefulHome())
			ec.display.Show();
		else
			ec.display.Hide();
	}

	public void Select()
	{
		ShowDebrisPopup();
	}

	public void DoDoubleTapAction()
	{
		ShowDebrisPopup();
	}

	private void ShowDebrisPopup()
	{
		// Players at age 5 or above get the merchant-away message, and below 5 the age-requirement
		// one; both popups close every window on OK.
		if (ec.pm.GetAge() >= 5)
		{
			WinMgr.GetInstance().ShowOkClosePopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_away_title"),
												  Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_away_body"),
												  WinMgr.GetInstance().okCloseWin.CloseAll,
												  Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_progress_confirm"));
		}
		else
		{
			WinMgr.GetInstance().ShowOkClosePopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_age_req_title"),
												  Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_age_req_body"),
												  WinMgr.GetInstance().okCloseWin.CloseAll,
												  Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_progress_confirm"));
		}
	}
}
