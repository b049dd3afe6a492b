using UnityEngine;

/// <summary>
/// The war report: the stars each side has won and the battles fought in the war.
/// </summary>
public class WorldWarReportController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel goodStarsLabel;
	public UILabel badStarsLabel;
	public GameObject closeButton;
	public GameObject battlesButton;
	/// <summary>
	/// The battles of the war, shown in a battle log.
	/// </summary>
	public AttackHistoryWinController battlesWin;

	public void Init()
	{
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_report_title");
		battlesWin.Init();
		battlesWin.gameObject.SetActive(false);
		UIEventListener.Get(battlesButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("world_war_report_battles");
			battlesWin.gameObject.SetActive(true);
			battlesWin.UpdateUI(true, true);
		};
	}

	void OnEnable()
	{
		WorldWarMgr worldWarMgr = Main.GetInstance().worldWarMgr;
		goodStarsLabel.text = NumericFormatter.ToDelimitedString(WorldWarHudController.CountStars(worldWarMgr.GetGoodGuys()));
		badStarsLabel.text = NumericFormatter.ToDelimitedString(WorldWarHudController.CountStars(worldWarMgr.GetBadGuys()));
	}
}
