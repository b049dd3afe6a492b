using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// The campaign as the player plays it: its window, a level attacked with the trained army, the win kept on the
/// campaign map.
/// </summary>
public class CampaignJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	// The window's reward labels sit in their own panel, as in the real prefab.
	static void GiveRewardsPanel(CampaignWinController win)
	{
		GameObject panel = NGUITools.AddChild(win.gameObject);
		win.rewardsLabel.transform.parent = panel.transform;
		win.rewardsSubLabel.transform.parent = panel.transform;
	}

	// A tap on a level's dot (the UI's click on it) picks its level.
	static void Pick(CampaignWinController win, CampaignDotController dot)
	{
		dot.SendMessage("OnClick");
		Assert.Same(dot, win.selectedDotController);
	}

	[Fact]
	public void ACampaignLevelWonWithTheTrainedArmyKeepsItsStarsAndOpensTheNextLevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// The army, trained at the barracks.
		int army = ProgressJobsTests.TrainArmy(main);

		// The campaign window opens on its map; the first level is picked.
		CampaignWinController win = WinMgr.GetInstance().combatSelectWin;
		GiveRewardsPanel(win);
		WinMgr.GetInstance().SetActiveAnimated(win.gameObject, true);
		EngineHost.RunFrames(2);
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		CampaignDotController[] dots = win.dotsWin.GetComponentsInChildren<CampaignDotController>();
		Assert.Equal(3, dots.Length);
		CampaignDotController first = Array.Find(dots, d => d.GetDot().id == 2);
		CampaignDotController next = Array.Find(dots, d => d.GetDot().id == 3);
		Pick(win, next);
		Assert.False(win.attackButton.activeSelf);
		Pick(win, first);
		Assert.True(win.attackWin.activeSelf);
		Assert.True(win.attackButton.activeSelf);

		win.attackButton.GetComponent<InputHandler>().ProcessClicks();
		EngineHost.RunFrames(5);
		Assert.True(main.IsInSinglePlayerAttack(), string.Join("\n", problems));
		Assert.False(win.gameObject.activeSelf);
		DeployTroopsWinController tray = WinMgr.GetInstance().GetDeployTroopsWinController();
		DeployTroopsSlotController soldiers = Array.Find(tray.slotGrid.GetComponentsInChildren<DeployTroopsSlotController>(), s => s.GetTagType() == TagEnum.soldier);
		Assert.Equal(army, soldiers.GetCount());
		UIEventListener.Get(soldiers.gameObject).onClick(soldiers.gameObject);
		Vector3 spot = new Vector3(-24f, -20f, 0f);
		for (int i = 0; i < army; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = spot;
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		int stars = main.battleMgr.GetVictoryCount();
		Assert.True(stars >= 1, "damage " + main.battleMgr.GetDamagePercent());

		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		// The won level keeps its stars and the next level can be attacked.
		Assert.Equal(stars, first.GetDot().GetStarCount());
		WinMgr.GetInstance().SetActiveAnimated(win.gameObject, true);
		EngineHost.RunFrames(2);
		next = Array.Find(win.dotsWin.GetComponentsInChildren<CampaignDotController>(), d => d.GetDot().id == 3);
		Pick(win, next);
		Assert.True(win.attackButton.activeSelf);

		// The stars won are kept after the game starts again.
		ResearchJobsTests.Restart(main, problems);
		Assert.Equal(stars, main.campaignMgr.GetResourceForCampaign(main.campaignMgr.GetCurrentCampaign() + "_2", TagEnum.STARS));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
