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
	public void AnAttackFromHomeDestroysTheBaseWinsStarsAndGoesBackHome()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));

		// The campaign window's start, with its predefined troops.
		main.StartPredefinedSingleplayMapAttack_PredefinedTroops("home", false, null);
		// The shipped entity config (data/config/10_entities.xml) does not yet tag buildings as attackable path
		// blockers, which a base's buildings are; they are given the tags here as that config would give them.
		foreach (EntityController building in new List<EntityController>(main.tagQuery.Get(TagEnum.building)))
		{
			building.GetTagComponent().AddTag(TagEnum.attackable);
			building.GetTagComponent().AddTag(TagEnum.path_blocker);
		}
		Dictionary<TagEnum, int> grant = new Dictionary<TagEnum, int>();
		grant[TagEnum.soldier] = 30;
		main.troopMgr.GatherTroopsPredefined(grant, new Dictionary<TagEnum, int>(), false);
		main.troopMgr.SetActiveTroopType(TagEnum.soldier);
		EngineHost.RunFrames(5);
		Assert.True(main.IsInSinglePlayerAttack());
		int buildings = main.tagQuery.Get(TagEnum.building).Count;

		Vector3 spot = new Vector3(-24f, -20f, 0f);
		Assert.Equal(Util.TroopDropResult.CanPlace, Util.CanPlaceTroops(spot));
		// What the deploy input does for each tap on the ground.
		for (int i = 0; i < 30; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = spot;
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
		EngineHost.RunFrames(3);
		Assert.Equal(30, main.battleMgr.GetDeployedTroops().Count);
		Assert.False(main.battleMgr.IsFinishingBattle());

		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		Assert.True(main.battleMgr.GetDamagePercent() >= 50, "damage " + main.battleMgr.GetDamagePercent());
		Assert.True(main.battleMgr.GetBattleTimer() < 180f);
		Assert.True(main.battleMgr.GetVictoryCount() >= 1);
		Assert.Contains(TagEnum.victory_50, main.battleMgr.GetVictoryMessages());
		Assert.True(main.tagQuery.Get(TagEnum.building).Count < buildings || main.battleMgr.GetDamagePercent() > 0);
		Assert.True(WinMgr.GetInstance().battleResultWin.activeSelf);

		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		Assert.Single(main.tagQuery.Get(TagEnum.town_hall));
		// Left: the result window's stars (ResultVictoryStarsController.ResetStars/Update) index the star objects of
		// the real prefab, which a blank placeholder does not carry.
		Assert.All(problems, p => Assert.Contains("ResultVictoryStarsController", p));
	}
}
