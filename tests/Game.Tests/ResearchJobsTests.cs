using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Research and progression jobs, driven as the game's windows drive them, from a game started through Main.
/// </summary>
public class ResearchJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(3);
	}

	// The university's requests wait for the server's answer before another may go out.
	static void WaitForServer()
	{
		DateTime until = DateTime.UtcNow.AddSeconds(10);
		do
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(5);
		}
		while (MasteryData.requestInFlight && DateTime.UtcNow < until);
	}

	// The town hall rises to the level that allows the building, which is then bought in the market,
	// confirmed where the game puts it and built.
	internal static EntityController BuildOnHome(Main main, TagEnum building, int townHallLevel)
	{
		EntityController townHall = main.tagQuery.GetOne(TagEnum.town_hall);
		while (townHall.GetLevel() < townHallLevel)
		{
			townHall.LevelUp();
		}
		main.pm.SimAdd(TagEnum.GOLD, 10000);
		WinMgr.GetInstance().ShowMarket();
		EngineHost.RunFrames(3);
		Click(WinMgr.GetInstance().marketWin.marketSlotContainer.transform.Find(building.ToString()).gameObject);
		UIEventListener confirm = UnityEngine.Object.FindObjectOfType<PlacementConfirmationController>().ConfirmationButton;
		Click(confirm.gameObject);
		EntityController placed = main.tagQuery.GetOne(building);
		Assert.True(placed.IsUpgrading());
		PassTime(main, placed.GetJobTimeLeft() + 5);
		Assert.Equal(1, placed.GetLevel());
		return placed;
	}

	// The library's tree window opens on the library; the research button of its first tech that can be started
	// and the purchase popup's button start the research.
	internal static void StartATechInTheLibraryTree(EntityController library)
	{
		WinMgr.GetInstance().ShowLibraryWin(library);
		EngineHost.RunFrames(5);
		LibraryLeafController leaf = Array.Find(WinMgr.GetInstance().libraryWin.GetComponentsInChildren<LibraryLeafController>(), l => l.gameObject.activeInHierarchy && l.buttonState == LibraryLeafController.ACTIVE);
		Click(leaf.researchButton);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
	}

	[Fact]
	public void ATechResearchedInTheLibraryTreeIsPaidForAndLearnedWhenItsTimeIsUp()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController library = BuildOnHome(main, TagEnum.library, 2);
		Assert.False(library.IsUpgrading());
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		StartATechInTheLibraryTree(library);

		Assert.True(library.IsLibraryResearching(true));
		Assert.Equal(gold - 500, main.pm.GetTotalStat(TagEnum.GOLD));
		PassTime(main, 600 + 5);
		library.DoHarvest();
		EngineHost.RunFrames(3);
		Assert.True(library.HasResearchedTech("tech_agriculture"));
		Assert.False(library.IsResearching());

		// The claim window shows the tech learned; a tap skips its animation and its close button hides it.
		ResearchClaimWinController claim = WinMgr.GetInstance().researchClaimWin;
		Assert.True(claim.gameObject.activeSelf);
		Assert.StartsWith("Agriculture", claim.techLabel.text);
		Click(claim.inputCollider);
		Click(claim.closeButton);
		Assert.False(claim.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	// University research runs on the device clock, which the game's time warp does not move: the skill is
	// finished now for crowns, as its finish-now popup offers.
	[Fact]
	public void ASkillResearchedAtTheUniversityAndFinishedForCrownsRisesALevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController university = BuildOnHome(main, TagEnum.university, 3);
		MasterySkillConfig skill = Main.gameConfig.masterySkills[1];
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		WinMgr.GetInstance().ShowMasteryWin(university);
		EngineHost.RunFrames(5);
		GameObject tree = WinMgr.GetInstance().masteryWin.treeGrid.transform.GetChild(0).gameObject;
		Click(tree.GetComponent<MasteryTreeController>().nodeGrid.transform.GetChild(0).gameObject);
		Click(WinMgr.GetInstance().upgradeWin.upgradeButton);
		WaitForServer();

		Assert.True(university.IsResearchingUniversityMaster(skill.masterId));
		Assert.Equal(gold - 1000, main.pm.GetTotalStat(TagEnum.GOLD));
		int crowns = main.pm.GetTotalStat(TagEnum.GEMS);
		main.pm.SimAdd(TagEnum.GEMS, university.GetBuyThroughCost(skill));
		Click(WinMgr.GetInstance().upgradeWin.upgradeButton);
		Click(WinMgr.GetInstance().okCloseWin.doButton);
		WaitForServer();

		Assert.Equal(1, university.GetResearchedMasterySkillLevel(skill));
		Assert.False(university.IsResearchingUniversityMaster(skill.masterId));
		Assert.Equal(crowns, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Empty(problems);
	}

	// The town hall's upgrade is bought and waited for; a tap on the done town hall and the research window's
	// button advance the player's age.
	internal static EntityController AgeUp(Main main)
	{
		EntityController townHall = main.tagQuery.GetOne(TagEnum.town_hall);
		int level = townHall.GetLevel();
		int age = main.pm.GetAge();
		main.pm.SimAdd(TagEnum.GOLD, townHall.GetUpgradeAmount(false));
		WinMgr.GetInstance().ShowUpgradeWin(townHall);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		PassTime(main, townHall.GetJobTimeLeft() + 5);
		Assert.Equal(level, townHall.GetLevel());
		Assert.True(townHall.ShouldHarvestOnTap() && townHall.CanHarvest());

		// What a tap on the town hall does (GameInputArbitrator.OnHomeObjectTap).
		townHall.DoHarvest();
		EngineHost.RunFrames(3);
		ResearchCompleteWinController complete = WinMgr.GetInstance().researchCompleteWin;
		Assert.True(complete.gameObject.activeSelf);
		complete.okButton.GetComponent<InputHandler>().ProcessClicks();
		EngineHost.RunFrames(3);
		Assert.Equal(age + 1, main.pm.GetAge());
		return townHall;
	}

	[Fact]
	public void ATownHallWhoseUpgradeIsDoneAdvancesThePlayerToTheNextAgeWhenItsResearchIsClaimed()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController townHall = AgeUp(main);

		Assert.Equal(2, townHall.GetLevel());
		Assert.Equal(2, main.pm.GetAge());
		Assert.False(WinMgr.GetInstance().researchCompleteWin.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	// Past the free-cancel time a cancelled research gives back half its cost.
	[Fact]
	public void AResearchCancelledFromTheLibraryTreeAfterItsFreeMinuteGivesBackHalfItsCost()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController library = BuildOnHome(main, TagEnum.library, 2);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		StartATechInTheLibraryTree(library);
		Assert.Equal(gold - 500, main.pm.GetTotalStat(TagEnum.GOLD));
		PassTime(main, GlobalVars.FREE_CANCEL_BUFFER + 60);

		Click(WinMgr.GetInstance().libraryWin.SlotOneRemoveButton);
		Click(WinMgr.GetInstance().okCancelWin.doButton);

		Assert.False(library.IsResearching());
		Assert.Equal(gold - 250, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.False(library.HasResearchedTech("tech_agriculture"));
		Assert.Empty(problems);
	}

	// The game is saved and started again from the server's copy, as after a restart.
	internal static void Restart(Main main, List<string> problems)
	{
		main.SavePlayerState();
		// The save reaches the server before the player starts the game again.
		for (int i = 0; i < 20; i++)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(20);
		}
		main.SoftReset();
		EngineHost.RunFrame();
		DateTime until = DateTime.UtcNow.AddSeconds(60);
		while (!main.IsAtPeacefulHome() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));
	}

	[Fact]
	public void TheAgeReachedIsKeptAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		AgeUp(main);
		Assert.Equal(2, main.pm.GetAge());

		Restart(main, problems);
		Assert.Equal(2, main.pm.GetAge());
		Assert.Equal(2, main.tagQuery.GetOne(TagEnum.town_hall).GetLevel());
		Assert.Empty(problems);
	}

	// An achievement's tier done before a restart is still done, with the progress counted so far, and
	// still waits to be claimed.
	[Fact]
	public void AnAchievementsProgressIsKeptAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Achievement achievement = AchievementMgr.instance.achievements[0];
		int amount = achievement.tiers[0].GetTotalAmount();

		// Where the game counts what a player does toward quests and achievements.
		QuestMgr.AddLifetimeStat(achievement.GetLifetimeStat(), amount);
		Assert.True(achievement.tiers[0].CanClaimReward());

		Restart(main, problems);

		achievement = AchievementMgr.instance.achievements[0];
		Assert.True(achievement.tiers[0].IsComplete());
		Assert.Equal(amount, achievement.tiers[0].GetCurrentAmount());
		Assert.Equal(amount, achievement.tiers[1].GetCurrentAmount());
		Assert.True(AchievementMgr.instance.AchievementReadyToBeClaimed());
		Assert.Empty(problems);
	}

	// A quest's progress is kept across a restart; once claimed it stays claimed and is not offered again.
	[Fact]
	public void AQuestsProgressAndItsClaimAreKeptAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Quest quest = QuestMgr.instance.GetCurrentQuests()[0];
		int goal = quest.GetAppropriateGoalAmount();
		QuestMgr.AddLifetimeStat(quest.GetLifetimeStatId(), goal - 1);

		Restart(main, problems);

		quest = QuestMgr.instance.GetCurrentQuests()[0];
		Assert.Equal(goal - 1, quest.GetCurrentAmount());
		Assert.False(quest.CanClaimReward());
		QuestMgr.AddLifetimeStat(quest.GetLifetimeStatId(), 1);
		QuestMgr.instance.ClaimReward(quest.config.name);
		Assert.True(QuestMgr.instance.IsClaimed(quest));

		Restart(main, problems);

		Assert.True(QuestMgr.instance.IsClaimed(quest));
		Assert.Null(QuestMgr.instance.GetCurrentQuests().Find(q => q.config.name == quest.config.name));
		Assert.Empty(problems);
	}
}
