/*
 * Shows the results of alliance challenge battles in an infinite scrolling grid. Init parents and
 * hides the template slot, sets the labels and close handler, and sets up the scroller with an
 * empty list. SetHistoryData later fills a private copy, sorts it and resizes the scroller. Each
 * visible cell is bound by index from m_historyData, as a friendly battle with the current
 * world-war flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceBattleResultsWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel titleLabel;
	public UIGrid challengeGrid;
	public GameObject challengeSlot;
	public UILabel noBattlesLabel;
	public UILabel helperLabel;

	private InfiniteScrollingGridHelper battleHistoryInfScroller;
	private List<AttackHistoryData> m_historyData;
	private Alliance m_alliance;
	private bool isWorldWar = false;

	public void Init()
	{	
		Util.Parent(challengeSlot, gameObject);
		NGUITools.SetActive(challengeSlot, false);

		battleHistoryInfScroller = new InfiniteScrollingGridHelper();
		
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_results");
		noBattlesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_no_battles");
		helperLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_info_help");
		
		noBattlesLabel.gameObject.SetActive(false);
		m_historyData = new List<AttackHistoryData>();
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
            DBG.AddEventHistory("alliance_battle_results_win_close");
            WinMgr.GetInstance().HideAllianceBattleResultsWin();
		};
		
		InitBattleResults();
	}
	
	public void InitBattleResults()
	{
		// Runs whenever the scroller shows a cell. The world-war flag is read here, so SetWorldWar
		// affects only cells bound after it.
		battleHistoryInfScroller.OnCellActivated = delegate (int index, GameObject cellObj)
		{
			if (m_historyData != null)
			{
				AttackHistorySlotController ahsc = cellObj.GetComponent<AttackHistorySlotController>();
				ahsc.attack = true;
				ahsc.isFriendlyBattle = true;
				ahsc.isWorldWar = isWorldWar;
				ahsc.init(m_historyData[index], index);
				ahsc.ActivateClaim(m_historyData[index]);
			}
		};
		
		battleHistoryInfScroller.Init(challengeGrid.gameObject, challengeSlot, 7, m_historyData.Count, "challengeHistory");
	}

	public void SetWorldWar(bool isWorldWar)
	{
		this.isWorldWar = isWorldWar;
	}

	public void SetHistoryData(List<AttackHistoryData> historyData)
	{
		// Copies into the window's own list, so sorting does not reorder the caller's list. Init
		// must have run first.
		m_historyData.Clear();
		m_historyData.AddRange(historyData);
		m_historyData.TrimExcess();

		// Sort by star count then damage
		m_historyData.Sort( delegate(AttackHistoryData a, AttackHistoryData b)
		{
			// Both keys sort descending: (3 stars, 50), (2, 100), (3, 80) become (3, 80), (3, 50),
			// (2, 100).
			int comp = b.starsWon.CompareTo(a.starsWon);
			if (comp == 0)
			{
				return b.damage.CompareTo(a.damage);
			}
			return comp;
		});

		battleHistoryInfScroller.SetNumTotalCells(m_historyData.Count);
		battleHistoryInfScroller.Update(true);
		
		noBattlesLabel.gameObject.SetActive(m_historyData.Count < 1);
	}
}
