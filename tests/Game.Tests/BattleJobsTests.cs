using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// A battle as the player fights it: started from home, troops dropped as the deploy input drops them, frames run
/// until the battle ends, then back home.
/// </summary>
public class BattleJobsTests
{
	static bool RunUntil(Func<bool> done, int seconds)
	{
		DateTime until = DateTime.UtcNow.AddSeconds(seconds);
		while (!done() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
		return done();
	}

	[Fact]
	public void AnAttackFromHomeRunsToItsEndAndGoesBackHome()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));

		// The campaign window's start, with its predefined troops.
		main.StartPredefinedSingleplayMapAttack_PredefinedTroops("home", false, null);
		Dictionary<TagEnum, int> grant = new Dictionary<TagEnum, int>();
		grant[TagEnum.soldier] = 10;
		main.troopMgr.GatherTroopsPredefined(grant, new Dictionary<TagEnum, int>(), false);
		main.troopMgr.SetActiveTroopType(TagEnum.soldier);
		EngineHost.RunFrames(5);
		Assert.True(main.IsInSinglePlayerAttack());

		Vector3 spot = new Vector3(-30f, -30f, 0f);
		Assert.Equal(Util.TroopDropResult.CanPlace, Util.CanPlaceTroops(spot));
		// What the deploy input does for each tap on the ground.
		for (int i = 0; i < 10; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = spot;
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
		EngineHost.RunFrames(3);
		Assert.Equal(10, main.battleMgr.GetDeployedTroops().Count);
		Assert.All(main.battleMgr.GetDeployedTroops(), t => Assert.False(t.IsDead()));
		Assert.False(main.battleMgr.IsFinishingBattle());

		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 120));
		Assert.True(WinMgr.GetInstance().battleResultWin.activeSelf);

		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		Assert.Single(main.tagQuery.Get(TagEnum.town_hall));
	}
}
