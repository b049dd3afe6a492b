/*
 * Runs progress jobs end to end from a game started at home, mixing window clicks with direct
 * calls to the game's managers. PassTime moves the game clock forward past a job's time so that it
 * finishes. Most waits for the server or for frames use RunUntil or EngineHost.RunFrames.
 * ResearchJobsTests supplies building, ageing up, starting a tech and restarting. TrainArmy and
 * the BuyAndPlace and TapAction helpers serve the tests here. TrainArmy is also reachable from
 * other tests. Each test requires the problems list to be empty at its end.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Progress jobs from a game started through Main: the library tree's techs one after another, the ages up to
/// the first attack, the museum's fragments, a wonder, a trade in the temple, the player's name in the tutorial.
/// </summary>
public class ProgressJobsTests
{
	/// <summary>
	/// Three frames are run after each click here, one more than in the placeholder tests.
	/// </summary>
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(3);
	}

	[Fact]
	public void TwoTechsAreResearchedOneAfterAnotherInTheLibraryTree()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController library = ResearchJobsTests.BuildOnHome(main, TagEnum.library, 2);
		List<string> learned = new List<string>();
		// Each round tops up gold and food and starts the first tech in the tree that can be
		// started. It waits out that tech's time plus 5, claims it and closes the claim window.
		// The second round must therefore find a different leaf, which the set of two distinct ids
		// checks.
		for (int i = 0; i < 2; i++)
		{
			main.pm.SimAdd(TagEnum.GOLD, 2000);
			main.pm.SimAdd(TagEnum.FOOD, 2000);
			ResearchJobsTests.StartATechInTheLibraryTree(library);
			string tech = library.GetTechBeingResearched(true).id;
			Assert.True(library.IsLibraryResearching(true));
			PassTime(main, TechConfig.Get(tech).GetTime() + 5);
			library.DoHarvest();
			EngineHost.RunFrames(3);
			Click(WinMgr.GetInstance().researchClaimWin.inputCollider);
			Click(WinMgr.GetInstance().researchClaimWin.closeButton);
			Assert.True(library.HasResearchedTech(tech));
			learned.Add(tech);
		}
		Assert.Equal(2, new HashSet<string>(learned).Count);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// The army, trained at the barracks: the camp filled with soldiers.
	internal static int TrainArmy(Main main)
	{
		// The camp's capacity sets the army's size. For a capacity of 10, the soldier's buy button
		// is clicked 10 times and the clock is moved 20 × 10 + 1 = 201 forward, after which the
		// camp must hold exactly 10 soldiers.
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		EntityController camp = main.tagQuery.GetOne(TagEnum.troop_camp);
		main.pm.SimAdd(TagEnum.FOOD, 1000);
		WinMgr.GetInstance().ShowTrainTroops(barracks);
		EngineHost.RunFrames(5);
		GameObject buy = WinMgr.GetInstance().trainTroopsWin.FindTroopSlotController("soldier").buyButton;
		int army = camp.GetTroopCapacity();
		for (int i = 0; i < army; i++)
		{
			Click(buy);
		}
		PassTime(main, 20 * army + 1);
		Assert.Equal(army, camp.GetTroopCount(TagEnum.soldier));
		// The train window is hidden before returning, so the caller starts with it closed.
		WinMgr.GetInstance().trainTroopsWin.gameObject.SetActive(false);
		return army;
	}

	[Fact]
	public void APlayerAtTheThirdAgeAttacksFromTheHudsBattleButtonAndComesHomeWithTheResult()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// The first player's id is kept and his state saved; he is the defender the attacker must
		// be matched against later.
		int defenderId = main.player.id.id;
		main.SavePlayerState();
		EngineHost.RunFrames(10);

		// A second player starts on this device, rises to the third age and trains his army.
		PlayerPrefs.SetInt("player_id", 0);
		// With player_id cleared, the soft reset starts a new player rather than reloading the
		// first.
		main.SoftReset();
		EngineHost.RunFrame();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		StartTests.FinishTheTutorial(main);
		ResearchJobsTests.AgeUp(main);
		ResearchJobsTests.AgeUp(main);
		Assert.Equal(3, main.pm.GetAge());
		int army = TrainArmy(main);

		// Gold equal to the next match's cost lets the battle button pay for the search.
		main.pm.SimAdd(TagEnum.GOLD, main.pm.GetNextMatchCost());
		Click(WinMgr.GetInstance().hudWin.battleButton);
		Assert.True(RunUntil(() => main.IsInRealMultiplayerPlayerAttack(), 10), string.Join("\n", problems));
		Assert.Equal(defenderId, main.battleMgr.GetDefenderModel().id.id);
		EngineHost.RunFrames(3);
		// The battle's preparation: its start timer runs and the next match can be asked for.
		BattleWinController battleWin = WinMgr.GetInstance().battleWin;
		Assert.True(battleWin.battleStartTimerWin.activeSelf);
		Assert.True(battleWin.nextMatchButton.activeSelf);

		// The troop tray shows the army; a tap on its slot picks the troop that the taps on the ground drop.
		DeployTroopsWinController tray = WinMgr.GetInstance().GetDeployTroopsWinController();
		Assert.True(tray.gameObject.activeInHierarchy);
		DeployTroopsSlotController soldiers = Array.Find(tray.slotGrid.GetComponentsInChildren<DeployTroopsSlotController>(), s => s.GetTagType() == TagEnum.soldier);
		Assert.Equal(army, soldiers.GetCount());
		// The slot click selects soldiers. The drops are then queued directly instead of through
		// taps. Each request takes an active troop from troopMgr at one fixed point. The drop is
		// reported to pm, and the attack is marked as started.
		UIEventListener.Get(soldiers.gameObject).onClick(soldiers.gameObject);
		for (int i = 0; i < army; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = new Vector3(-24f, -20f, 0f);
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		// The gold looted is read once the battle is finishing, for the result window's label.
		int looted = main.pm.GetResourceLooted(TagEnum.GOLD);

		// The result window shows the stars won and counts the loot up.
		Assert.True(RunUntil(() => WinMgr.GetInstance().battleResultWin.activeSelf, 20), string.Join("\n", problems));
		BattleResultWinController result = WinMgr.GetInstance().battleResultWin.GetComponent<BattleResultWinController>();
		ResultVictoryStarsController stars = result.resultVictoryStars;
		Assert.Equal(main.battleMgr.GetVictoryCount(), Array.FindAll(stars.m_victoryObjects, o => o.activeSelf).Length);
		// The expected text is the gold icon's markup followed by the loot with delimiters; the
		// label counts up, so RunUntil waits until it reaches that text.
		string shown = UIMarkup.GetResourceTextIcon(TagEnum.GOLDLARGE) + NumericFormatter.ToDelimitedString(looted);
		Assert.True(RunUntil(() => result.goldLabel.text == shown, 10), result.goldLabel.text);

		// Its home button takes him home.
		Click(result.homeButton.gameObject);
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30), string.Join("\n", problems));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheTutorialAsksANewPlayerHisNameAndKeepsIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// The tutorial rails must be running before its talking heads' continue button is pressed.
		Assert.True(RunUntil(() => RailsMgr.Instance.IsEnabled(), 10));
		Click(WinMgr.GetInstance().talkingHeadsWin.continueButton);

		PickNameWinController pick = StartTests.PickName("Rosalind");
		Assert.Equal("Choose your name", pick.title.text);
		Assert.False(pick.gameObject.activeSelf);
		// Leaving the first-time flow is what puts the chosen name on the HUD.
		Assert.True(RunUntil(() => !main.pm.IsInFTUE(), 5), string.Join("\n", problems));
		EngineHost.RunFrames(2);
		Assert.Equal("Rosalind", WinMgr.GetInstance().hudWin.nameLabel.text);

		// The name must survive a save, a soft reset and a reload from the server.
		ResearchJobsTests.Restart(main, problems);
		Assert.Equal("Rosalind", main.player.id.name);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// A tap on the building selects it; its action of that id on the action bar is tapped.
	static void TapAction(Main main, EntityController building, string id)
	{
		// A home-object tap selects the building and fills the action bar. The icon is found by
		// its id, so an id the bar does not hold leaves icon null.
		main.GameInput.OnHomeObjectTap(building);
		EngineHost.RunFrames(5);
		ActionWinController actions = ActionWinController.GetInstance();
		ActionIconController icon = Array.Find(actions.grid.GetComponentsInChildren<ActionIconController>(), a => a.GetId() == id);
		Click(icon.gameObject);
	}

	// The market's slot of the building, then the placement's confirm button.
	static EntityController BuyAndPlace(Main main, TagEnum building)
	{
		// Repeats BuildOnHome's market and placement steps without raising the town hall or
		// waiting for construction, and returns the placed building.
		WinMgr.GetInstance().ShowMarket();
		EngineHost.RunFrames(3);
		Click(WinMgr.GetInstance().marketWin.marketSlotContainer.transform.Find(building.ToString()).gameObject);
		Click(UnityEngine.Object.FindObjectOfType<PlacementConfirmationController>().ConfirmationButton.gameObject);
		return main.tagQuery.GetOne(building);
	}

	[Fact]
	public void TheMuseumBoughtInTheMarketGivesItsFragmentsToATapOnItsCollectAction()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		main.pm.SimAdd(TagEnum.GOLD, 2000);
		EntityController museum = BuyAndPlace(main, TagEnum.museum);
		EngineHost.RunFrames(5);
		Assert.Equal(1, museum.GetLevel());

		// Fragments build up on the server's clock, one a second at level 1.
		System.Threading.Thread.Sleep(2100);
		EngineHost.RunFrames(2);
		int fragments = museum.GetFragmentAvailable();
		Assert.True(fragments >= 2, "fragments " + fragments);
		int held = main.pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT);
		TapAction(main, museum, "action_collect");
		Assert.True(RunUntil(() => main.pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT) > held, 10), string.Join("\n", problems));
		// The player gains at least what the museum showed, and the museum is left with fewer than
		// that.
		Assert.True(main.pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT) >= held + fragments);
		Assert.True(museum.GetFragmentAvailable() < fragments);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AWonderIsBuiltStageByStageByItsWorkersAndFinishedWithATap()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		ResearchJobsTests.AgeUp(main);
		ResearchJobsTests.AgeUp(main);
		EntityController wonder = BuyAndPlace(main, TagEnum.wonder_pyramid);
		Assert.False(wonder.IsConstructed());
		WonderHelper work = wonder.GetWonderHelper();
		// Each stage tops gold up by the contribution and taps the work action. It confirms the
		// popup and checks that exactly the contribution was spent and that the wonder is
		// upgrading. Waiting out the work time plus 5 ends the stage. Unselecting lets the next
		// stage's tap select the wonder afresh.
		for (int stage = 0; stage < work.NumStages(); stage++)
		{
			main.pm.SimAdd(TagEnum.GOLD, work.GetContributionAmount());
			int gold = main.pm.GetTotalStat(TagEnum.GOLD);
			TapAction(main, wonder, "action_work");
			Click(WinMgr.GetInstance().okCancelWin.doButton);
			Assert.True(wonder.IsUpgrading());
			Assert.Equal(gold - work.GetContributionAmount(), main.pm.GetTotalStat(TagEnum.GOLD));
			PassTime(main, work.GetWorkTime() + 5);
			Assert.False(wonder.IsUpgrading());
			main.GameInput.DoUnselect();
		}

		// Its last stage done, a tap on it shows the wonder complete; its button finishes it.
		int foodBonus = main.pm.GetTotalStat(TagEnum.HARVEST_FOOD_BONUS);
		main.GameInput.OnHomeObjectTap(wonder);
		EngineHost.RunFrames(3);
		Assert.True(WinMgr.GetInstance().okCloseWin.gameObject.activeSelf);
		Click(WinMgr.GetInstance().okCloseWin.doButton);
		Assert.True(wonder.IsConstructed());
		Assert.Equal(foodBonus + 10, main.pm.GetTotalStat(TagEnum.HARVEST_FOOD_BONUS));
		Assert.True(main.pm.GetTotalStat(TagEnum.active_wonder_pyramid) > 0);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ABlessingIsTradedForTradeGoodsInTheTempleFromBattlePrep()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		main.pm.SimAdd(TagEnum.GOLD, 2000);
		EntityController temple = BuyAndPlace(main, TagEnum.temple);
		// The temple's construction is waited out before its level is checked.
		PassTime(main, temple.GetJobTimeLeft() + 5);
		Assert.Equal(1, temple.GetLevel());
		// Two of each trade good are added so that the blessing's trade can be paid.
		main.pm.SimAdd(TagEnum.collectible_type1, 2);
		main.pm.SimAdd(TagEnum.collectible_type2, 2);

		// Battle prep's blessing slot opens the temple's trade window, which lists its blessing.
		WinMgr.GetInstance().ShowBattlePrepWin(delegate { });
		EngineHost.RunFrames(3);
		// The battle-prep slot whose add button is showing is taken as the blessing slot.
		BattlePrepSlotController blessings = Array.Find(WinMgr.GetInstance().battlePrep.troopGrid.GetComponentsInChildren<BattlePrepSlotController>(), s => s.addButton.activeSelf);
		Click(blessings.addButton);
		CollectionsWinController trade = WinMgr.GetInstance().collectionsWin;
		Assert.True(trade.gameObject.activeSelf);
		CollectionRowController row = trade.grid.GetComponentInChildren<CollectionRowController>();
		Assert.Equal("Blessing of War", row.titleLabel.text);

		// The trade button is pressed through its InputHandler, not a UIEventListener.
		row.tradeInButton.GetComponent<InputHandler>().ProcessClicks();
		EngineHost.RunFrames(3);
		Assert.Equal(0, main.pm.GetTotalStat(TagEnum.collectible_type1));
		Assert.False(trade.gameObject.activeSelf);
		Assert.False(main.pm.HasBoost(TagEnum.boost_attack_damage));
		// The boost is not active right after the trade; it is checked again once the clock has
		// moved 605 forward.
		PassTime(main, 600 + 5);
		Assert.True(main.pm.HasBoost(TagEnum.boost_attack_damage));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
