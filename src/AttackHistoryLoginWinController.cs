/*
 * Builds the login window that lists attacks made on the local player by cloning one slot template
 * into a grid container. ShowOnLoad takes a list it is given, shows only unseen entries, pays each
 * positive defense reward in gems, and opens the window only if at least one row was added.
 * UpdateUI instead fetches the full history from the server and lists every entry whose attackee
 * is the local player. Both paths first call ClearSlots, which empties the container and resets
 * attackCount, the total that GetDefenseNotifPanelTotal reports.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class AttackHistoryLoginWinController: MonoBehaviour
{
	public GameObject attackHistoryLoginSlotContainer;
	public GameObject attackHistoryLoginSlot;

	public GameObject closeButton;

	public UILabel titleLabel;

	public int attackCount = 0;
	
	private List<AttackHistoryLoginSlotController> m_slotControllers = new List<AttackHistoryLoginSlotController>();

	public int GetDefenseNotifPanelTotal()
	{
		return attackCount;
	}
	
	public void Init()
	{  
		// The template stays parented to the window but hidden, so it is only a source for clones
		// and never appears in the grid.
		Util.Parent(attackHistoryLoginSlot.gameObject,gameObject);
		NGUITools.SetActive(attackHistoryLoginSlot,false);
		
		WinMgr.BlockInput(gameObject);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_login_title");
		
		// Closing only deactivates the window; the slots stay until the next ClearSlots.
		UIEventListener.Get(closeButton).onClick  =  delegate(GameObject go){
			DBG.AddEventHistory("attack_history_login_close");
			gameObject.SetActive(false);
		};

	}
	
	public void UpdateUI()
	{
		UpdateUI(false); // update the Window
	}
	
	public void UpdateUI(bool fullHistory)
	{
		
		// The list arrives later through the callback, so the slots are rebuilt only when the
		// server answers.
		Main.GetInstance().GetServer().LoadFullAttackHistory(Main.GetInstance().player.id, delegate(List<AttackHistoryData> attackHistoryDatas) {
			_UpdateByAHDS(attackHistoryDatas);
		} );
	}

	private void _UpdateByAHDS(List<AttackHistoryData> attackHistoryDatas)
	{
		ClearSlots();
		
		List<AttackHistoryData> filteredHistoryDatas = new List<AttackHistoryData>();
		foreach(AttackHistoryData tmpAHD in attackHistoryDatas)
		{
			// Entries where the local player was the attacker are dropped.
			if (tmpAHD.attackee.id == Main.GetInstance().pm.id.id)
			{
				filteredHistoryDatas.Add(tmpAHD);
			}
		}
		
		filteredHistoryDatas.Sort(delegate (AttackHistoryData a, AttackHistoryData b)
		{ // sort new->old
			return a.attackTime.CompareTo(b.attackTime);
		});
		
		// Ascending sort then Reverse gives a newest-first list.
		filteredHistoryDatas.Reverse();
		
		foreach(AttackHistoryData tmpAHD in filteredHistoryDatas)
		{
			GameObject g = NGUITools.AddChild(this.attackHistoryLoginSlotContainer,attackHistoryLoginSlot);
			g.name = "Slot "+tmpAHD.uniqueId;
			g.GetComponent<AttackHistoryLoginSlotController>().init(tmpAHD);
			m_slotControllers.Add(g.GetComponent<AttackHistoryLoginSlotController>());
			NGUITools.SetActive(g,true);
		}
		
		// Asks the grid to lay out the newly added children.
		attackHistoryLoginSlotContainer.GetComponent<UIGrid>().repositionNow = true;
	}
	
	public void ClearSlots()
	{
		// Destroys every child of the container, down to index 0.
		for(int i = attackHistoryLoginSlotContainer.transform.childCount - 1; i >= 0; i --) 
		{
			NGUITools.Destroy(attackHistoryLoginSlotContainer.transform.GetChild(i).gameObject);
		}
		// This path never increments attackCount again, so after UpdateUI the reported total stays
		// zero.
		attackCount = 0;
		m_slotControllers.Clear();
	}
	
	public void ShowOnLoad(List<AttackHistoryData> attackHistoryDatas)
	{
		ClearSlots();
		
		// List.Sort reorders the caller's list in place.
		attackHistoryDatas.Sort(delegate (AttackHistoryData a, AttackHistoryData b)
		{ // sort new->old
			return b.attackTime.CompareTo(a.attackTime);
		});
		attackHistoryDatas.Reverse();

		// Stays true when every entry is already seen, which keeps the window hidden.
		bool first = true;
		foreach(AttackHistoryData tmpAHD in attackHistoryDatas)
		{
			if (!tmpAHD.seen)
			{ // add only unseen
				GameObject g = NGUITools.AddChild(this.attackHistoryLoginSlotContainer,attackHistoryLoginSlot);
				g.name = "Slot "+tmpAHD.uniqueId;
				g.GetComponent<AttackHistoryLoginSlotController>().init(tmpAHD);
				m_slotControllers.Add(g.GetComponent<AttackHistoryLoginSlotController>());
				NGUITools.SetActive(g,true);
				first = false;
				
				// Distribute the diamond reward for the defended attack
				PlayerModel pm = Main.GetInstance().pm;
				
				int changeAmount = tmpAHD.defenseReward;
				TagEnum changeStat = TagEnum.GEMS;
				
				// Gems are paid only for a positive reward, but the defense count is updated for
				// every unseen entry.
				if(changeAmount > 0)
				{
					int curValue = pm.GetTotalStat(changeStat);
					int maxValue = pm.GetTotalMaxStat(changeStat);
					Analytics.Platform.EarnEvent("defend", "battle", tmpAHD.attacker.id.ToString(), changeStat, changeAmount, 0, 0, 0, 0, "pvp", tmpAHD.troopsDestroyed, 0, 0, curValue, maxValue);
					pm.SimAdd(changeStat,changeAmount);
				}
				pm.UpdateDefenseCount();
				// One per unseen entry shown.
				attackCount++;
				
				DBG.Log(Util.CreateReplayLog(tmpAHD), DBG.LogSeverity.WARN);
			}
		}
		
		attackHistoryLoginSlotContainer.GetComponent<UIGrid>().repositionNow = true;
		
		if(!first) {
			gameObject.SetActive(true);
		}
	}
}
