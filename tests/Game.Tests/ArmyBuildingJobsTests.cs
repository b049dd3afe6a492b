/*
 * Drives the army buildings' windows from the home screen as a player's taps would, then checks
 * the resources, queues, troop counts and labels that follow. TapAction selects a building through
 * GameInput, runs frames so the action bar has its icons, and clicks the icon whose id matches.
 * LeaveShortOf sets up the unaffordable first attempt in three of the paid tests, and
 * OpenByTheTrainNavigation reaches a building's window from the barracks' train navigation.
 * Buildings a new home lacks are placed at level 2 with ResearchJobsTests.BuildOnHome before their
 * windows are opened. Time passes through PassTime, and server replies are awaited through
 * RunUntil, whose result is asserted so a reply that never comes fails the test.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// The army buildings' jobs (barracks, battle prep, stronghold, war academy, castle, mercenary camp), driven as a
/// player drives them, from a game started through Main.
/// </summary>
public class ArmyBuildingJobsTests
{
	// A tap selects the building; its action with the id is tapped on the action bar.
	static void TapAction(Main main, EntityController building, string id)
	{
		// Goes through the same entry point a tap on the home map uses; the five frames run before
		// the action bar's grid is searched.
		main.GameInput.OnHomeObjectTap(building);
		EngineHost.RunFrames(5);
		Transform grid = ActionWinController.GetInstance().grid.transform;
		// Icons are matched by ActionIconController.GetId, not by position, so a change in the
		// bar's order does not break the lookup; the first match is clicked and the method returns
		// at once.
		for (int i = 0; i < grid.childCount; i++)
		{
			if (grid.GetChild(i).GetComponent<ActionIconController>().GetId() == id)
			{
				Click(grid.GetChild(i).gameObject);
				return;
			}
		}
		// Reached only when no icon on the bar had the id; the message names both the id and the
		// building's entity id.
		Assert.Fail("no action " + id + " on " + building.entityId);
	}

	// The player keeps less of the resource than the price: the job offers the shortfall for crowns instead.
	static void LeaveShortOf(Main main, TagEnum resource, int price)
	{
		// Subtracts total - price + 1, which leaves price - 1. For example, with 1500 gold and a
		// price of 200, it subtracts 1301 and leaves 199, one short. The player must hold at least
		// price - 1, or the amount passed is negative.
		main.pm.SimSubtract(resource, main.pm.GetTotalStat(resource) - price + 1);
	}

	// The barracks' train window, then the thumbnail of the train navigation's next building (bought after it).
	static void OpenByTheTrainNavigation(Main main)
	{
		TapAction(main, main.tagQuery.GetOne(TagEnum.barracks), "action_train");
		// The thumbnail is found by its name "1" under the navigation grid, so the caller must
		// have built a second military building first; if it is missing, Find gives null and
		// reading gameObject throws.
		Click(WinMgr.GetInstance().trainNavWin.navgrid.transform.Find("1").gameObject);
		EngineHost.RunFrames(30);
	}

	[Fact]
	public void TheBarracksTrainActionOpensItsTrainWindowWhereTwoKindsOfTroopsAreTrained()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);

		TapAction(main, barracks, "action_train");
		TrainTroopsWinController win = WinMgr.GetInstance().trainTroopsWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		Assert.Same(barracks, win.GetTroopFactory());
		Click(win.FindTroopSlotController("soldier").buyButton);
		Click(win.FindTroopSlotController("archer").buyButton);
		// The soldier costs 25 food and the archer 30, both taken when the buy is clicked, long
		// before training ends; this is checked against the total read after the 500 was added.
		Assert.Equal(food - 25 - 30, main.pm.GetTotalStat(TagEnum.FOOD));
		// In this run, 50 is enough time for both queued troops to reach the camp.
		PassTime(main, 50);
		Assert.Equal(1, camp.GetTroopCount(TagEnum.soldier));
		Assert.Equal(1, camp.GetTroopCount(TagEnum.archer));

		// A double tap on the barracks opens it too.
		Click(WinMgr.GetInstance().trainNavWin.closeButton);
		// Closing the navigation also closes the train window under it.
		Assert.False(win.gameObject.activeSelf);
		// Clears the selection left by TapAction, so the pair of taps below starts with no
		// building selected.
		main.GameInput.DoUnselect();
		main.GameInput.OnHomeObjectTap(barracks);
		main.GameInput.OnHomeObjectTap(barracks);
		EngineHost.RunFrames(5);
		Assert.True(win.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void BattlePrepsAddSlotOpensTraining()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// What a friendly challenge's attack button opens.
		WinMgr.GetInstance().ShowBattlePrepWin(delegate { });
		EngineHost.RunFrames(3);
		BattlePrepWinController prep = WinMgr.GetInstance().battlePrep;
		Assert.True(prep.gameObject.activeSelf);
		Transform slot = prep.troopGrid.transform.Find("ftueSlotController");
		// The add slot must be the last child of the troop grid, after every other child.
		Assert.Equal(prep.troopGrid.transform.childCount - 1, slot.GetSiblingIndex());

		Click(slot.Find("ftueAddButton").gameObject);

		TrainTroopsWinController win = WinMgr.GetInstance().trainTroopsWin;
		Assert.True(win.gameObject.activeSelf);
		// The add button opens the barracks' train window, not one for another building.
		Assert.Same(main.tagQuery.GetOne(TagEnum.barracks), win.GetTroopFactory());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AStrongholdBoughtInTheMarketHoldsTheTacticTradedAtTheMerchantAndPutsItOnTheTroopTray()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);

		// The merchant's troop tactic: the server keeps it for the stronghold, bought next in the market, which has it
		// when the game starts again.
		EntityController merchant = main.tagQuery.GetOne(TagEnum.traveling_merchant);
		// Two taps on the merchant open its sale window, as two taps on the barracks open
		// training.
		main.GameInput.OnHomeObjectTap(merchant);
		main.GameInput.OnHomeObjectTap(merchant);
		EngineHost.RunFrames(5);
		TravelingMerchantSaleItem tactic = Main.gameConfig.travelingMerchantConfig.saleItems.Find(i => i.tag == TagEnum.summon_stronghold_spearmen);
		// The item's place in the config's sale list is used to pick its slot, so the sale grid's
		// slots must be in the same order as the list.
		int index = Main.gameConfig.travelingMerchantConfig.saleItems.IndexOf(tactic);
		// Adds gold so the trade can go through; confirming in the ok/cancel pop-up sends it.
		main.pm.SimAdd(TagEnum.GOLD, 400);
		Click(WinMgr.GetInstance().TravelingMerchantWin.saleGrid.GetComponentsInChildren<TravelingMerchantSlotController>()[index].tradeButton);
		Click(WinMgr.GetInstance().okCancelWin.doButton);
		// numPurchased is read from the config's sale item, so it changes only once the purchase
		// has been applied to it.
		Assert.True(RunUntil(() => tactic.numPurchased == 1, 10), string.Join("\n", problems));
		Click(WinMgr.GetInstance().TravelingMerchantWin.closeButton);
		ResearchJobsTests.BuildOnHome(main, TagEnum.stronghold, 2);
		// The stronghold is placed before the restart and looked up again afterwards, from the
		// restarted game's tagQuery.
		ResearchJobsTests.Restart(main, problems);
		EntityController stronghold = main.tagQuery.GetOne(TagEnum.stronghold);
		Assert.True(RunUntil(() => stronghold.GetAvailableCountByTroopSpell(TagEnum.summon_stronghold_spearmen) == 1, 10), string.Join("\n", problems));

		TapAction(main, stronghold, "troop_tactics");
		TrainArmySpellsWinController win = WinMgr.GetInstance().trainTroopSpellsWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		// Extra frames run before the title and capacity labels are read.
		EngineHost.RunFrames(5);
		Assert.Equal("Stronghold", win.titleLabel.text);
		// The label reads "0/2" while the tray holds none of this tactic, and "1/2" after the add.
		Assert.EndsWith(": 0/2", win.capacityLabel.text);
		TrainSpellsSlotController slot = win.troopGrid.GetComponentInChildren<TrainSpellsSlotController>();
		Assert.Equal(TagEnum.summon_stronghold_spearmen, slot.GetSpellType());

		// Its add button puts it on the troop tray: it leaves the stronghold for the spells the army takes to battle.
		Click(slot.buyButton);
		// The tactic moves rather than being copied: the player's spell count goes from 0 to 1
		// while the stronghold's available count drops from 1 to 0, so no tactic is left to list.
		Assert.True(RunUntil(() => main.pm.GetSpellCount(TagEnum.summon_stronghold_spearmen) == 1, 10), string.Join("\n", problems));
		Assert.EndsWith(": 1/2", win.capacityLabel.text);
		Assert.Equal(0, stronghold.GetAvailableCountByTroopSpell(TagEnum.summon_stronghold_spearmen));
		Assert.True(win.noTroopsLabel.gameObject.activeSelf);
		// The server took it from the stronghold's spells too.
		Assert.True(RunUntil(() => main.player.GetInventoryCountByTroopSpellType(TagEnum.summon_stronghold_spearmen) == 0, 10));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AWarAcademyBoughtInTheMarketTrainsASummonSpellItIsPaidFor()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController academy = ResearchJobsTests.BuildOnHome(main, TagEnum.war_academy, 2);
		OpenByTheTrainNavigation(main);
		TrainSpellsWinController win = WinMgr.GetInstance().trainSpellsWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		// Array.Find gives null when no slot has this spell type, and the buy click below would
		// then throw.
		TrainSpellsSlotController slot = Array.Find(win.spellGrid.GetComponentsInChildren<TrainSpellsSlotController>(), s => s.GetSpellType() == TagEnum.summon_spearmen);

		LeaveShortOf(main, TagEnum.GOLD, 200);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		// The first attempt, one gold short, takes nothing and queues nothing; it opens the
		// purchase pop-up instead.
		Click(slot.buyButton);
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(0, academy.GetEnqueuedSpellCount());
		Assert.True(WinMgr.GetInstance().okPurchaseWin.gameObject.activeSelf);

		main.pm.SimAdd(TagEnum.GOLD, 1000);
		gold = main.pm.GetTotalStat(TagEnum.GOLD);
		Click(slot.buyButton);
		// With enough gold, exactly the 200 price is taken, and one spell enters the academy's
		// queue until time passes.
		Assert.Equal(gold - 200, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(1, academy.GetEnqueuedSpellCount());
		PassTime(main, 61);
		Assert.Equal(0, academy.GetEnqueuedSpellCount());
		Assert.Equal(1, main.pm.GetSpellCount(TagEnum.summon_spearmen));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ACastleBoughtInTheMarketTrainsAGeneralItIsPaidForWhoJoinsTheCastleAndTheArmy()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController castle = ResearchJobsTests.BuildOnHome(main, TagEnum.fort, 2);
		TapAction(main, castle, "action_train");
		TrainGeneralWinController win = WinMgr.GetInstance().trainGeneralWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		// The train button is found by its path under the general's row, which is named after the
		// general's tag.
		GameObject train = win.generalGrid.transform.Find("general_alexander/trainButton").gameObject;

		LeaveShortOf(main, TagEnum.GOLD, 500);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		Click(train);
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		// The refused attempt leaves the castle with no troop buckets; the paid one adds exactly
		// one, which is emptied when the training ends.
		Assert.Empty(castle.GetTroopBuckets());
		Assert.True(WinMgr.GetInstance().okPurchaseWin.gameObject.activeSelf);

		main.pm.SimAdd(TagEnum.GOLD, 1000);
		gold = main.pm.GetTotalStat(TagEnum.GOLD);
		Click(train);
		Assert.Equal(gold - 500, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Single(castle.GetTroopBuckets());
		PassTime(main, 121);
		Assert.Empty(castle.GetTroopBuckets());
		Assert.Equal(new[] { TagEnum.general_alexander }, castle.GetActiveGenerals());
		Assert.Equal(1, castle.GetTroopCount(TagEnum.general_alexander));
		Assert.Contains(TagEnum.general_alexander, main.troopMgr.GetActiveGenerals());
		// Once the general is active, his row's cost label shows the localized active text in
		// place of a price.
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("train_generals_active_label"), win.generalGrid.transform.Find("general_alexander/costLabel").GetComponent<UILabel>().text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AMercenaryCampBoughtInTheMarketHiresMercenariesTheyArePaidForAndJoinTheArmy()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController mercCamp = ResearchJobsTests.BuildOnHome(main, TagEnum.mercenary_camp, 2);
		OpenByTheTrainNavigation(main);
		MercWinController win = WinMgr.GetInstance().mercWin;
		Assert.True(win.gameObject.activeSelf, string.Join("\n", problems));
		// The hire button is taken from the first row in the grid, and it is driven through its
		// InputHandler.
		InputHandler hire = win.grid.GetComponentInChildren<CollectionRowController>().tradeInButton.GetComponent<InputHandler>();

		LeaveShortOf(main, TagEnum.GOLD, 300);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		// ProcessClicks stands in for the tap on the hire button, and three frames run before the
		// results are read.
		hire.ProcessClicks();
		EngineHost.RunFrames(3);
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(0, mercCamp.GetQueuedMercenaryCount());
		// As with the other paid jobs, the refused hire charges nothing, queues nothing and leaves
		// a confirmation pop-up open.
		Assert.True(WinMgr.GetInstance().IsOkCancelPopupActive());

		main.pm.SimAdd(TagEnum.GOLD, 1000);
		gold = main.pm.GetTotalStat(TagEnum.GOLD);
		hire.ProcessClicks();
		EngineHost.RunFrames(3);
		// Only the hire's price of 300 is taken; the later asserts show the mercenaries both in
		// the camp and in troopMgr's active mercenaries.
		Assert.Equal(gold - 300, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(200, mercCamp.GetQueuedMercenaryCount());
		PassTime(main, 61);
		Assert.Equal(2, mercCamp.GetTroopCount(TagEnum.merc_bronze_soldier));
		Assert.Equal(2, main.troopMgr.GetActiveMercenaries()[TagEnum.merc_bronze_soldier]);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
