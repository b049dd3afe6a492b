using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs at home, driven as the game's windows and taps drive them, from a game started through Main.
/// </summary>
public class HomeJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
	}

	// The game's clock moves on as its own time warp moves it (jobs run on the device clock).
	static void PassTime(Main main, double seconds)
	{
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + seconds);
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void AHouseUpgradedThroughItsUpgradeWindowIsPaidForAndRisesALevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		int cost = house.GetUpgradeAmount(false);
		main.pm.SimAdd(TagEnum.GOLD, cost);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		WinMgr.GetInstance().ShowUpgradeWin(house);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		EngineHost.RunFrame();

		Assert.True(house.IsUpgrading());
		Assert.Equal(gold - cost, main.pm.GetTotalStat(TagEnum.GOLD));
		PassTime(main, house.GetJobTimeLeft() + 5);
		Assert.False(house.IsUpgrading());
		Assert.Equal(2, house.GetLevel());
		Assert.Empty(problems);
	}

	[Fact]
	public void AFarmsHarvestGoesIntoThePlayersFood()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		PassTime(main, 4 * 3600);
		Assert.True(farm.ShouldHarvestOnTap() && farm.CanHarvest());

		// What a tap on the farm does (GameInputArbitrator.OnHomeObjectTap); the tap itself then
		// selects the farm, which needs the action window that nothing makes yet.
		farm.DoHarvest();

		Assert.True(main.pm.GetTotalStat(TagEnum.FOOD) > food);
		Assert.Empty(problems);
	}
}
