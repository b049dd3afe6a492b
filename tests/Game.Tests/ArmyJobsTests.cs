using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// Army jobs at home, driven as the game's windows drive them, from a game started through Main.
/// </summary>
public class ArmyJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	static void PassTime(Main main, double seconds)
	{
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + seconds);
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void ATroopTrainedThroughTheTrainWindowIsPaidForAndJoinsTheArmyInTheCamp()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		Assert.NotNull(camp);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);

		WinMgr.GetInstance().ShowTrainTroops(barracks);
		EngineHost.RunFrames(5);
		TrainTroopsWinController win = WinMgr.GetInstance().trainTroopsWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		TrainTroopSlotController slot = win.FindTroopSlotController("soldier");
		Click(slot.buyButton);

		Assert.Equal(food - 25, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Equal(1, barracks.GetEnqueuedTroopPopulation());
		Assert.True(win.queueWin.activeSelf);
		PassTime(main, 21);
		Assert.Equal(0, barracks.GetEnqueuedTroopPopulation());
		Assert.Equal(1, camp.GetTroopCount(TagEnum.soldier));
		Assert.True(main.troopMgr.HasTroops());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
