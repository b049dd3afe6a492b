/*
 * Shows a waiting window while battle results are sent. Show records the start time. Each
 * FixedUpdate closes the window and moves to the results once the server queue is empty; otherwise
 * it counts down from GlobalVars.sendingResultsTimeout and switches to the connection-error view
 * once under 1 is left. The home button hides the window, logs a battle funnel analytics event and
 * returns home.
 */
using UnityEngine;

public class SendingBattleResultsController : MonoBehaviour
{
	public GameObject sendingResultsContainer;
	public UILabel sendingResultstitleLabel;
	public UILabel timerLabel;
	public UILabel hintLabel;

	public GameObject connectionErrorContainer;
	public UILabel connectionErrorTitle;
	public UILabel connectionErrorBody;
	
	public GameObject homeButton;
	public UILabel homeLabel;

	private double startTime;
	/// <summary>
	/// Makes sure the switch to the error view happens once per Show.
	/// </summary>
	private bool timeout;

	public void Init()
	{
		sendingResultstitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sending_results_title");
		hintLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sending_results_hint");

		connectionErrorTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title");
		connectionErrorBody.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sending_results_connection_error_body");

		homeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_home_button");

		// The window is hidden before ReturnHome runs.
		UIEventListener.Get(homeButton.gameObject).onClick = 
			delegate(GameObject go)
			{
				WinMgr.GetInstance().HideSendingBattleResultsWin();
				ReturnHome();
			};
	}

	public void Show()
	{
		startTime = Main.getTime();
		timeout = false;
		
		UpdateUI();

		WinMgr.GetInstance().HideSavingAnimation();
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().GetServer().GetQueueSize() < 1)
		{
			WinMgr.GetInstance().HideSendingBattleResultsWin();
			Main.GetInstance().battleMgr.GoToResults();
			return;
		}
	
		// Worked example: a timeout of 30 and a start at 100 give 10 left when the time reaches
		// 120.
		double timeLeft = startTime + GlobalVars.sendingResultsTimeout - Main.getTime();
		UpdateTime(timeLeft);
		// The timer label keeps updating every step even after the error view is shown.
		if(timeLeft < 1 && !timeout)
		{
			timeout = true;
			UpdateUI();
		}
	}

	public void UpdateTime(double timeRemaining)
	{
		timerLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("sending_results_timeout"), UIMarkup.GetTimeString(timeRemaining, false));
	}
	
	public void UpdateUI()
	{
		sendingResultsContainer.SetActive(!timeout);
		connectionErrorContainer.SetActive(timeout);
	}

	private void ReturnHome()
	{
		BattleMgr bm = Main.GetInstance().battleMgr;
		
		// Victory means at least one victory was counted. The battle is treated as PvP when a
		// being-attacked status model exists, and that choice selects the PvP or PvE funnel event.
		bool victory = (bm.GetVictoryCount() > 0);
		bool pvp = (bm.GetPlayerBeingAttackedStatusModel() != null);

		Main.GetInstance().StartTrackingLoadTime("return_home", pvp, false);
		if(pvp)
		{
			Analytics.Platform.BattleFunnelPvpEvent(
				(victory) ? "return_home_victory" : "return_home_defeat",
				bm.GetDefenderModel().id.id,
				bm.IsWorldWar());
		}
		else
		{
			Analytics.Platform.BattleFunnelPveEvent(
				(victory) ? "return_home_victory" : "return_home_defeat",
				string.Empty);
		}

		DBG.Log("Battle Results Timeout", DBG.LogSeverity.SEVERE);
		Main.GetInstance().GoHomeFromBattle();
		
		gameObject.SetActive(false);
	}
}
