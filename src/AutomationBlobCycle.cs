using UnityEngine;
using System.Collections.Generic;
using System;

/// Automation PoC
/// 
/// This pretends to be a player that turns up and selects random entities
/// on the map, examining some of the UI widgets.
public class AutomationBlobCycle : MonoBehaviour
{
	private int m_lastFrame = 0;
	private int m_inputFrameSkips = 0;
	private int m_generalCounter = 0;
	private int m_stepCounter = 0;
	private int m_startDelayFrames = 50;
	List<EntityController> m_entitiesToSelect;
	List<GameObject> m_guitarPicksToPop;
	List<GameObject> m_achievementCollect;
	
	void Start()
	{
		DBG.Log("[AUTOMATION] Entering Start");
		List<EntityController> allControllers = new List<EntityController>();

		m_entitiesToSelect = new List<EntityController>();
		DBG.Log("[AUTOMATION] Init'd fields");
		allControllers.AddRange((EntityController[])UnityEngine.Object.FindObjectsOfType(typeof(EntityController)));
		DBG.Log("[AUTOMATION] Looping found controller");
		foreach(EntityController ec in allControllers)
		{
			if (ec != null)
			{
				Tag t = ec.GetTagComponent();
				// Only active entities tagged selectable are kept. The list is fixed at Start, so
				// entities spawned later are never visited.
				if (t != null && t.HasTag(TagEnum.selectable) && ec.gameObject.activeInHierarchy)
				{
					m_entitiesToSelect.Add(ec);
				}
			}
		}
		allControllers.Clear();
		
		DBG.Log("[AUTOMATION] Found " + m_entitiesToSelect.Count + " entities");
		
		m_guitarPicksToPop = new List<GameObject>();
		foreach(GameObject go in (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			if (go != null && go.activeInHierarchy && go.name.Contains("GuitarPick"))
			{
				m_guitarPicksToPop.Add(go);
			}
		}
		

		//if any of these are negative, might as well find out now!
		Main mgr = Main.GetInstance();
		if(mgr.pm.GetTotalStat(TagEnum.FOOD) < 0)
		{
			DBG.Log("Food has negative value!", DBG.LogSeverity.SEVERE);
		}
		if(mgr.pm.GetTotalStat(TagEnum.GOLD) < 0)
		{
			DBG.Log("Gold has negative value!", DBG.LogSeverity.SEVERE);
		}
		if(mgr.pm.GetTotalStat(TagEnum.GEMS) < 0)
		{
			DBG.Log("Crowns has negative value!", DBG.LogSeverity.SEVERE);
		}
		
		m_inputFrameSkips = 10;
		m_generalCounter = 0;
		m_stepCounter = 0;
		m_lastFrame = Time.frameCount + m_startDelayFrames;
	}
	
	void Update()
	{
		// skip this many frames between doing 'input'...
		// this allows the previous action to have time to work
		if (Time.frameCount > m_inputFrameSkips + m_lastFrame)
		{
			// remember this frame
			m_lastFrame = Time.frameCount;
			
			bool stepCompleted = false;

			// before anything else is going to happen we need to check if something has crashed down the screen.
			// we need to take care of that immediately.
			if (!CheckForBlockingWindows())
            {
				return;
            }

			// we are going to call a different method, depending
			// on what the counter is
			switch (m_stepCounter)
			{	
				case 0:
					stepCompleted = this.DoGuitarPicks();
					break;
				case 1:
					stepCompleted = this.DoQuestWin();
					break;
				case 2:
					stepCompleted = this.DoAchievementsWin();
					break;
				case 3:
					stepCompleted = this.DoChatButton();
					break;
				case 4:
					stepCompleted = this.DoCombatLogButton();
					break;
				case 5:
					stepCompleted = this.DoInventoryButton();
					break;
				case 6:
					stepCompleted = this.DoLeaderboardWin();
					break;
				case 7:
					stepCompleted = this.DoEntitySelection();
					break;
				// After the last step, the client quits.
				default:
					Application.Quit();
					break;
			}
			
			// when we are done, we can give the user a chance
			// to recover from the side effects.
			// we'll move to the next step, if this returns true.
			m_stepCounter += (stepCompleted) ? 1 : 0;
		}
	}
	
	private bool CheckForBlockingWindows()
	{
		GameObject okCancelObj = GameObject.Find("OkCancelWin");
		
		if (okCancelObj == null)
		{
			// ResearchCompleteWin is looked for only when OkCancelWin does not exist at all. An
			// inactive OkCancelWin blocks this fallback.
			okCancelObj = GameObject.Find("ResearchCompleteWin");
		}
		
		if (okCancelObj != null && okCancelObj.activeInHierarchy)
		{
			GameObject okBtnObj = GameObject.Find("OKButton");
			if (okBtnObj != null && okBtnObj.activeInHierarchy)
			{
				InputHandler ih = (InputHandler)okBtnObj.GetComponent("InputHandler"); 
				if (ih != null)
				{
					ih.ProcessClicks();
				}
			}
		}
		
		return true;
	}
	
	/// Pop a guitar pick from the stage
	/// 
	/// Returns true when complete.
	private bool DoGuitarPicks()
    {
		this.m_inputFrameSkips = 20;
		
		if (m_guitarPicksToPop.Count > 0)
		{
			GameObject pick = m_guitarPicksToPop[0];
			UIEventListener l = UIEventListener.Get(pick);
			if (l != null)
			{
				l.onClick(pick);
			}
			else
			{
				DBG.Log("[AUTOMATION] GuitarPick listener is null!");
			}

			// The pick is removed whether or not it had a listener, so one pick is popped per call
			// until the list is empty.
			m_guitarPicksToPop.RemoveAt(0);
			
			return false;
		}
		
		return true;
	}	

	/// Show and Hide the combat log
	/// 
	/// Returns true when complete.
	private bool DoCombatLogButton()
    {
		this.m_inputFrameSkips = 60;
		
		// Try to find the summary button
		GameObject o1 = GameObject.Find("CombatLogButton");
		bool isShown = WinMgr.GetInstance().attackHistoryWin.gameObject.activeInHierarchy;
		
		// We must have gone past this in the demo.
		// I suppose this is a level + goal requirement.
		// Better to proceed w/ the demo and let them see that coming up. 
		if (o1 == null)
		{
			return true;
		}
		
		// Show
		if (!isShown)
		{
			UIEventListener l = UIEventListener.Get(o1);
			l.onClick(o1);
			
			return false;
		}

		// m_generalCounter walks through the tabs one per call. A tab that is missing ends the
		// step without closing the window, and the counter is reset for the next step to use.
		switch (m_generalCounter)
		{
			case 0:
				m_generalCounter++;
				GameObject o2 = GameObject.Find("InboxTab");
				if (o2 != null)
				{
					UIEventListener l = UIEventListener.Get(o2);
					l.onClick(o2);
					return false;
				}				
				break;
			case 1:
				m_generalCounter++;
				GameObject o3 = GameObject.Find("DefenseTab");
				if (o3 != null)
				{
					UIEventListener l = UIEventListener.Get(o3);
					l.onClick(o3);
					return false;
				}				
				break;				
			case 2:
				m_generalCounter++;
				GameObject o4 = GameObject.Find("AttackTab");
				if (o4 != null)
				{
					UIEventListener l = UIEventListener.Get(o4);
					l.onClick(o4);
					return false;
				}				
				break;
			default:
				UIEventListener lb = UIEventListener.Get(o1);
				lb.onClick(o1);
				m_generalCounter = 0;
				return true;
		}
		
		m_generalCounter = 0;
		return true;
	}

	// Leaderboard
	/// 
	/// Returns true when complete.
	private bool DoLeaderboardWin()
	{
		this.m_inputFrameSkips = 30;
	
		GameObject o1 = GameObject.Find("LeaderboardButton");
		bool isShown = WinMgr.GetInstance().leaderboardWin.gameObject.activeInHierarchy;
		
		// today i discovered that this open button does not exist in all levels, like in the demo winsconsin
		if (o1 == null)
		{
			return true;
		}		
		
		// Show
		if (!isShown)
		{
			UIEventListener l = UIEventListener.Get(o1);
			l.onClick(o1);
			
			return false;
		}
		
		switch (m_generalCounter)
		{
			case 0:
				m_generalCounter++;
				GameObject o2 = GameObject.Find("AllianceTab");
				if (o2 != null)
				{
					UIEventListener l = UIEventListener.Get(o2);
					l.onClick(o2);
					return false;
				}				
				break;
			case 1:
				m_generalCounter++;
				GameObject o3 = GameObject.Find("PlayerTab");
				if (o3 != null)
				{
					UIEventListener l = UIEventListener.Get(o3);
					l.onClick(o3);
					return false;
				}				
				break;				
			case 2:
				m_generalCounter++;
				GameObject o4 = GameObject.Find("FriendsTab");
				if (o4 != null)
				{
					UIEventListener l = UIEventListener.Get(o4);
					l.onClick(o4);
					return false;
				}				
				break;
			default:
				UIEventListener lb = UIEventListener.Get(o1);
				lb.onClick(o1);
				m_generalCounter = 0;
				return true;
		}
		
		m_generalCounter = 0;
		return true;
	}
	
	private bool DoInventoryButton()
	{
		this.m_inputFrameSkips = 30;
	
		GameObject inventoryButton = GameObject.Find("InventoryButton");
		GameObject invWin = GameObject.Find("InventoryWin");
		
		if (inventoryButton == null)
		{
			return true;
		}
		
		// If InventoryWin cannot be found or is not active, the button is clicked to open it.
		if (invWin == null || !invWin.activeInHierarchy)
		{
			UIEventListener l = UIEventListener.Get(inventoryButton);
			l.onClick(inventoryButton);
			return false;
		}
		
		UIEventListener lb = UIEventListener.Get(inventoryButton);
		lb.onClick(inventoryButton);
		return true;
	}
	
	private bool DoChatButton()
	{
		this.m_inputFrameSkips = 30;
	
		if (!WinMgr.GetInstance().chatWin.panelShown)
		{
			WinMgr.GetInstance().ShowChatWin(true);
			return false;
		}
		else
        {
			WinMgr.GetInstance().HideChatWin();
			return true;
		}
	}
	
	private bool DoAchievementsWin()
	{
		this.m_inputFrameSkips = 30;
	
		GameObject button = GameObject.Find("AchievementsButton");
		bool isShown = WinMgr.GetInstance().achievementWin.gameObject.activeInHierarchy;
		
		if (button == null)
		{
			return true;
		}
		
		// Show
		if (!isShown)
		{
			UIEventListener l = UIEventListener.Get(button);
			l.onClick(button);
			
			return false;
		}
		
		//collect all collection achievements
		if(isShown && m_achievementCollect == null)
		{
			m_achievementCollect = new List<GameObject>();
			foreach(GameObject go in (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
			{
				if (go.name.Contains("TradeInButton"))
				{
					m_achievementCollect.Add(go);
				}
			}
		}
		
		//claim and remove button
		if(m_achievementCollect.Count > 0)
		{
			GameObject button2 = m_achievementCollect[0];
			// An inactive button is not clicked, but it is removed like an active one.
			if(button2.activeInHierarchy)
			{
				UIEventListener l = UIEventListener.Get(button2);
				l.onClick(button2);
			}
			m_achievementCollect.RemoveAt(0);

			return false;
		}
		else
		{
			UIEventListener l = UIEventListener.Get(button);
			l.onClick(button);
			
			return true;
		}
	}
	
	private bool DoQuestWin()
	{
		this.m_inputFrameSkips = 30;
	
		GameObject o1 = GameObject.Find("QuestButton");
		bool isShown = WinMgr.GetInstance().questWin.gameObject.activeInHierarchy;
		
		if (o1 == null)
		{
			return true;
		}
		
		// Show
		if (!isShown)
		{
			UIEventListener l = UIEventListener.Get(o1);
			l.onClick(o1);
			
			return false;
		}
		
		//we have quests now to claim automatically
		GameObject o2 = GameObject.Find("ClaimButton01");
		if(o2 == null || !o2.activeInHierarchy)
		{
			o2 = GameObject.Find("ClaimButton02");
			if(o2 == null || !o2.activeInHierarchy)
			{
				o2 = GameObject.Find("ClaimButton03");
				if(o2 == null || !o2.activeInHierarchy)
				{
					o2 = null;
				}
			}
		}
		
		if (o2 != null)
		{
			UIEventListener l = UIEventListener.Get(o2);
			l.onClick(o2);
			return false;
		}
		
		UIEventListener lb = UIEventListener.Get(o1);
		lb.onClick(o1);
		return true;
	}
	
	/// Select each one.
	private bool DoEntitySelection()
	{
		this.m_inputFrameSkips = 5;
		GameInputArbitrator ia = Main.GetInstance().inputHandler;
		
		// unselect
		try
		{
			// From the second call onward, the previous selection is cleared before the next
			// entity is selected. Unselect errors are ignored.
			if (this.m_generalCounter > 0)
			{
				ia.DoUnselect(false);
			}
		}
		catch(Exception)
		{
		}
		
		// select
		try
		{
			if (this.m_generalCounter < m_entitiesToSelect.Count)
			{
				EntityController ec = m_entitiesToSelect[m_generalCounter];
				DBG.Log("Selecting entity: " + ec.name);
				ia.DoSelect(ec, false);
			}
		}
		catch (Exception e)
		{
			DBG.Log("[AUTOMATION] Exception in selection: " + e.Message + e.StackTrace, DBG.LogSeverity.SEVERE);
		}
		
		// next one
		if (this.m_generalCounter < m_entitiesToSelect.Count)
		{
			DBG.Log("[AUTOMATION] General counter is: " + this.m_generalCounter);
			this.m_generalCounter += 1;
			return false;
		}
		
		// done
		return true;
	}
}
