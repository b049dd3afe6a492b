using UnityEngine;

/// <summary>
/// The HUD over the war map: the war's stage, the stars each side has, the retrain and coalition
/// buttons, the panel about the selected friendly marker (swap window) and the panel of troops
/// donated to the player's own territory.
/// </summary>
public class WorldWarHudController : MonoBehaviour
{
	public UILabel stateLabel;
	public UILabel goodStarsLabel;
	public UILabel badStarsLabel;
	public GameObject retrainButton;
	public GameObject coalitionsButton;
	public GameObject homeButton;

	public GameObject swapWin;
	public UILabel swapNameLabel;
	public UILabel swapTroopsLabel;

	public GameObject myDonatedTroopsWin;
	public UILabel myDonatedTroopsLabel;

	public void Init()
	{
		UIEventListener.Get(retrainButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("world_war_hud_retrain");
			WinMgr.GetInstance().ShowRetrainArmyWin(true);
		};
		UIEventListener.Get(coalitionsButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("world_war_hud_coalitions");
			OpenCoalitionsWin();
		};
		UIEventListener.Get(homeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("world_war_hud_home");
			WinMgr.GetInstance().HideWorldWar();
		};
		swapWin.SetActive(false);
		myDonatedTroopsWin.SetActive(false);
		UpdateUI();
	}

	public void UpdateUI()
	{
		WorldWarMgr worldWarMgr = Main.GetInstance().worldWarMgr;
		WorldWarState state = worldWarMgr.GetState();
		stateLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_state_" + state.ToString().ToLower());
		goodStarsLabel.text = NumericFormatter.ToDelimitedString(CountStars(worldWarMgr.GetGoodGuys()));
		badStarsLabel.text = NumericFormatter.ToDelimitedString(CountStars(worldWarMgr.GetBadGuys()));
		coalitionsButton.SetActive(!worldWarMgr.IsObserver());
		UpdateRetrainButton();
	}

	/// <summary>
	/// Stars won by a side.
	/// </summary>
	public static int CountStars(System.Collections.Generic.IEnumerable<WorldWarDotData> dots)
	{
		int stars = 0;
		foreach (WorldWarDotData dot in dots)
		{
			stars += dot.stars;
		}
		return stars;
	}

	/// <summary>
	/// Retraining is offered only while there is an army to retrain.
	/// </summary>
	public void UpdateRetrainButton()
	{
		retrainButton.SetActive(Main.GetInstance().pm.EligibleForRetrain());
	}

	/// <summary>
	/// Opens the embassy's coalition window.
	/// </summary>
	public void OpenCoalitionsWin()
	{
		EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		if (embassy != null)
		{
			embassy.OpenCoalitionsWin(true);
		}
	}

	public void UpdateSwapWin(WorldWarDotController dotController)
	{
		WorldWarDotData dot = dotController.GetDot();
		swapWin.SetActive(true);
		swapNameLabel.text = Util.UnicodeUnEscape(dot.clanMember.id.name);
		swapTroopsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_donated_troops"), NumericFormatter.ToDelimitedString(dot.currentDonatedTroops.Count));
	}

	public void HideSwapWin()
	{
		swapWin.SetActive(false);
	}

	public void UpdateMyDonateTroops(WorldWarDotData myDot)
	{
		myDonatedTroopsWin.SetActive(true);
		myDonatedTroopsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_donated_troops"), NumericFormatter.ToDelimitedString(myDot.currentDonatedTroops.Count));
	}

	public void HideMyDonatedTroopsWin()
	{
		myDonatedTroopsWin.SetActive(false);
	}
}
