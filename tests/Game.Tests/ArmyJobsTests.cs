/*
 * Exercises the home army's jobs through windows opened straight from WinMgr: training at the
 * barracks, refunds from the queue, removal from the army list, rebuilding a lost army, the troop
 * info window, the train navigation, the camp's capacity, and the army kept over a restart. Each
 * test starts a game with StartAtHome, clicks buttons through this class's own Click, and checks
 * food, queued population, camp troop counts and window state. In these asserts a soldier costs 25
 * food and an archer 30.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Army jobs at home, driven as the game's windows drive them, from a game started through Main.
/// </summary>
public class ArmyJobsTests
{
	/// <summary>
	/// As a member of this class, this Click is chosen over the one imported from StartTests. It
	/// invokes the button's onClick with the button as sender, then runs two frames before the
	/// caller asserts. A button with no onClick handler makes the invocation throw.
	/// </summary>
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	static TrainTroopsWinController OpenTrainWindow(EntityController barracks)
	{
		// Whichever barracks is passed, the window returned is the single train window WinMgr
		// holds.
		WinMgr.GetInstance().ShowTrainTroops(barracks);
		EngineHost.RunFrames(5);
		return WinMgr.GetInstance().trainTroopsWin;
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
		// Food is read after the 500 is added, so every price below is checked relative to this
		// total.
		int food = main.pm.GetTotalStat(TagEnum.FOOD);

		TrainTroopsWinController win = OpenTrainWindow(barracks);
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		TrainTroopSlotController slot = win.FindTroopSlotController("soldier");
		Click(slot.buyButton);

		Assert.Equal(food - 25, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Equal(1, barracks.GetEnqueuedTroopPopulation());
		Assert.True(win.queueWin.activeSelf);
		// In this run, 21 is enough time for a single soldier to finish and move from the queue
		// into the camp.
		PassTime(main, 21);
		Assert.Equal(0, barracks.GetEnqueuedTroopPopulation());
		Assert.Equal(1, camp.GetTroopCount(TagEnum.soldier));
		Assert.True(main.troopMgr.HasTroops());
		// The trained soldier stands on the map, in the camp.
		EntityController soldier = Assert.Single(camp.GetTroops());
		Assert.Equal(TagEnum.soldier, soldier.entityId);
		Assert.Contains(soldier, main.GetObjectsInSimulation());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ATroopTakenOffTheQueueThroughItsQueueSlotIsRefunded()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		TrainTroopsWinController win = OpenTrainWindow(barracks);
		Click(win.FindTroopSlotController("archer").buyButton);
		Click(win.FindTroopSlotController("archer").buyButton);
		// Two archers at 30 each take 60 food.
		Assert.Equal(food - 60, main.pm.GetTotalStat(TagEnum.FOOD));

		// The first queue entry sits in the last child of the queue grid.
		TroopQueueSlotController queued = win.queueGrid.transform.GetChild(9).GetComponent<TroopQueueSlotController>();
		Assert.Equal(TagEnum.archer, queued.troopName);
		// The same slot is clicked twice. Each removal refunds one archer's 30 food, and after the
		// first removal the slot holds the second archer, so the second click empties the queue
		// and hides its panel.
		Click(queued.removeButton);

		Assert.Equal(food - 30, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Equal(1, barracks.GetEnqueuedTroopPopulation());
		Click(queued.removeButton);
		Assert.Equal(food, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.False(win.queueWin.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ATroopRemovedFromTheArmyListLeavesTheCamp()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		TrainTroopsWinController win = OpenTrainWindow(barracks);
		Click(win.FindTroopSlotController("soldier").buyButton);
		Click(win.FindTroopSlotController("soldier").buyButton);
		// In this run, 45 is enough time for both soldiers.
		PassTime(main, 45);
		Assert.Equal(2, camp.GetTroopCount(TagEnum.soldier));

		DisplayTroopsWinController army = win.displayTroopsWin.GetComponent<DisplayTroopsWinController>();
		DisplayTroopsSlotController slot = army.grid.transform.GetChild(0).GetComponent<DisplayTroopsSlotController>();
		Assert.Equal(TagEnum.soldier, slot.GetTagType());
		Assert.Equal(2, slot.GetCount());
		// The slot's panel button opens the info and remove bubble, and the remove button appears
		// only there.
		Click(slot.panelButton);
		Assert.True(slot.infoRemoveBubble.activeSelf);
		Click(slot.removeButton);

		Assert.Equal(1, camp.GetTroopCount(TagEnum.soldier));
		// Reads the grid's first child again after the removal, and expects a count of one.
		Assert.Equal(1, army.grid.transform.GetChild(0).GetComponent<DisplayTroopsSlotController>().GetCount());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheRetrainWindowRebuildsTheLostArmyInTheCampAndChargesForIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		// What the end of a battle leaves: the troops spent in it.
		main.pm.AddToRetrainArmy(new TroopModel(TagEnum.soldier, 1, main.pm.GetNation(), 3));

		WinMgr.GetInstance().ShowRetrainArmyWin(true);
		EngineHost.RunFrames(2);
		Click(WinMgr.GetInstance().RetrainArmyWin.retrainButton);
		EngineHost.RunFrames(5);

		Assert.Equal(food - 75, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Equal(3, camp.GetTroops().Count);
		Assert.Equal(3, camp.GetTroopCount(TagEnum.soldier));
		Assert.True(main.troopMgr.HasTroops());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheTroopUpgradeWindowShowsTheTroop()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);

		// Opens the troop's info window; the title is compared with the archer's display text,
		// "Archer".
		WinMgr.GetInstance().ShowTroopUpgradeWin(TagEnum.archer, null, true);
		EngineHost.RunFrames(2);

		InfoWinController info = WinMgr.GetInstance().infoWin;
		Assert.True(info.gameObject.activeSelf);
		Assert.Equal("Archer", info.titleLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheTrainNavigationOpensWithTheBarracksAndItsCloseButtonClosesTheTrainWindow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		TrainNavWinController nav = WinMgr.GetInstance().trainNavWin;
		// The navigation is looked up before the train window opens; opening training for the
		// barracks also shows the navigation.
		TrainTroopsWinController win = OpenTrainWindow(barracks);

		Assert.True(nav.gameObject.activeSelf);
		// One thumbnail per military building, the shown one selected.
		Assert.Equal(1, nav.navgrid.transform.childCount);
		Assert.True(nav.navgrid.transform.GetChild(0).Find("selectedsprite").gameObject.activeSelf);

		Click(nav.closeButton);
		// The navigation's close button closes the train window as well.
		Assert.False(nav.gameObject.activeSelf);
		Assert.False(win.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TrainingStopsAtTheCampsCapacityAndTheRefusedTroopIsNotPaidFor()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		main.pm.SimAdd(TagEnum.FOOD, 1000);
		TrainTroopsWinController win = OpenTrainWindow(barracks);
		GameObject buy = win.FindTroopSlotController("soldier").buyButton;
		// Buys are raised straight through onClick, with no frames between them, once for each
		// place of the camp's capacity.
		for (int i = 0; i < camp.GetTroopCapacity(); i++)
		{
			UIEventListener.Get(buy).onClick(buy);
		}
		// Food is read after the queue is full, so the refused buy below must leave it unchanged.
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		// A queued population of 20 means each soldier took one place and the camp holds 20.
		Assert.Equal(20, barracks.GetEnqueuedTroopPopulation());

		// One buy past the capacity is refused: the queue stays at 20, no food is taken, and the
		// window shows the hit-limit title.
		Click(buy);

		Assert.Equal(20, barracks.GetEnqueuedTroopPopulation());
		Assert.Equal(food, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("traintroop_hit_limit_title"), win.messageTitle.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheTrainedArmyIsKeptWhenTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		TrainTroopsWinController win = OpenTrainWindow(barracks);
		Click(win.FindTroopSlotController("archer").buyButton);
		PassTime(main, 30);
		Assert.Equal(1, main.tagQuery.GetOne(TagEnum.troop_camp).GetTroopCount(TagEnum.archer));

		ResearchJobsTests.Restart(main, problems);
		// The archer count is checked at once after Restart, but the archer's entity is looked for
		// only after five more frames.
		Assert.Equal(1, main.tagQuery.GetOne(TagEnum.troop_camp).GetTroopCount(TagEnum.archer));
		Assert.True(main.troopMgr.HasTroops());
		EngineHost.RunFrames(5);
		EntityController archer = Assert.Single(main.tagQuery.GetOne(TagEnum.troop_camp).GetTroops());
		Assert.Equal(TagEnum.archer, archer.entityId);
		Assert.Contains(archer, main.GetObjectsInSimulation());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
