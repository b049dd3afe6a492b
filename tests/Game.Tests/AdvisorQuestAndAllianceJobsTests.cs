using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Windows reached from home, driven as a player does from a game started through Main: the HUD's advisor panel,
/// the show-me window's advisor tab, the quest window, the alliance gate's troop request, the alliance message.
/// </summary>
public class AdvisorQuestAndAllianceJobsTests
{
	// The messages of the alliance's chat room, as a member's game reads them from the server.
	static List<string> RoomMessages(string session, int clanId, string type)
	{
		List<string> texts = new List<string>();
		foreach (System.Text.Json.Nodes.JsonNode message in (System.Text.Json.Nodes.JsonArray)SocialJobsTests.OtherPlayerCall(session, "chat/rooms/" + clanId + "/messages", "{}")["data"]["messages"])
		{
			if ((string)message["type"] == type) texts.Add((string)message["message"]);
		}
		return texts;
	}

	// The upgrade the advisor's buy button opens for a kind of building, confirmed and paid.
	static void BuyFromTheAdvisor(Main main, AdvisorWinController advisor, TagEnum building)
	{
		EntityController one = main.tagQuery.GetOne(building);
		main.pm.SimAdd(one.GetUpgradeType(false), one.GetUpgradeAmount(false));
		Click(advisor.m_grid.transform.Find(building.ToString()).GetComponent<AdvisorSlotController>().buyButton);
		Assert.False(advisor.gameObject.activeSelf);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		// Its next level under way (a wall's is at once).
		Assert.Contains(main.tagQuery.Get(building), b => b.IsUpgrading() || b.GetLevel() == 2);
	}

	[Fact]
	public void TheHudsAdvisorPanelUpgradesTheFarmAndAWallFromItsBuyButtons()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();

		// The HUD made its panel set up and hidden: a pop-up, it is no open window at home until it is shown.
		AdvisorWinController advisor = winMgr.AdvisorWin;
		Assert.False(advisor.gameObject.activeInHierarchy, string.Join("\n", problems));
		Assert.False(winMgr.IsAnyWindowOpen);
		// Shown on the HUD (no code shows it: the HUD prefab's button does), one slot for each kind of
		// recommendation.
		NGUITools.SetActive(winMgr.hudWin.buildingRecWin, true);
		EngineHost.RunFrames(2);
		Assert.True(winMgr.IsAnyWindowOpen);
		AdvisorSlotController economy = advisor.m_grid.transform.Find("food_mine").GetComponent<AdvisorSlotController>();
		Assert.Equal(EntityConfig.Get(TagEnum.food_mine).GetDisplayName((EntityController)null), economy.buildingLabel.text);
		BuyFromTheAdvisor(main, advisor, TagEnum.food_mine);

		// Shown again, it recommends the next ones.
		NGUITools.SetActive(winMgr.hudWin.buildingRecWin, true);
		EngineHost.RunFrames(2);
		Assert.NotNull(advisor.m_grid.transform.Find("house"));
		BuyFromTheAdvisor(main, advisor, TagEnum.wall);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheShowMeWindowsAdvisorTabShowsANewPlayersRecommendationsWithoutTheLibrarysOne()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();

		// As the university's speed-up action opens it; then its advisor tab.
		winMgr.ShowShowMeWin(false, false, true);
		ShowMeWinController showMe = winMgr.showMeWin;
		Click(showMe.advisorTab);

		Assert.True(showMe.advisorTabActive.activeSelf);
		List<string> shown = new List<string>();
		foreach (ShowMeSlotController cell in showMe.scrollView.GetComponentsInChildren<ShowMeSlotController>())
		{
			shown.Add(cell.titleLabel.text);
		}
		// Economy, army and defences; the techs' cell is hidden, as a new player has no library.
		Assert.Equal(3, shown.Count);
		Assert.Contains(EntityConfig.Get(TagEnum.barracks).GetDisplayName((EntityController)null), shown);
		Assert.False(showMe.noSlotsLabel.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AMetQuestIsClaimedFromTheQuestWindowThatTheQuestButtonOpens()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		LAYPWinController layp = winMgr.laypWin;
		Assert.True(RunUntil(() => layp.IsInitialized, 10));
		GameObject questButton = SocialJobsTests.Field<GameObject>(layp, "questButton");
		Quest quest = QuestMgr.instance.GetCurrentQuests()[0];
		// What the game counts as the troops are trained.
		QuestMgr.AddLifetimeStat(quest.GetLifetimeStatId(), quest.GetAppropriateGoalAmount());
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);

		Click(questButton);
		QuestWinController quests = winMgr.questWin;
		Assert.True(quests.gameObject.activeInHierarchy, string.Join("\n", problems));
		Assert.Equal(quest.config.GetDisplayName(), quests.titleLabels[0].text);
		Assert.True(quests.claimButtons[0].activeSelf);
		Click(quests.claimButtons[0]);

		Assert.Equal(gems + 10, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.True(QuestMgr.instance.IsClaimed(quest));
		Assert.False(quests.claimButtons[0].activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheAllianceGatesDonateIconSendsAFreeTroopRequest()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		int clanId = SocialJobsTests.FoundAlliance(main, problems, "Gatekeepers");
		Assert.True(RunUntil(() => main.pm.cm.IsChatConnected(), 20), string.Join("\n", problems));
		WinMgr winMgr = WinMgr.GetInstance();
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);

		main.GameInput.OnHomeObjectTap(main.tagQuery.GetOne(TagEnum.alliance_gate));
		EngineHost.RunFrames(5);
		Transform grid = ActionWinController.GetInstance().grid.transform;
		Transform donate = grid.GetChild(grid.childCount - 1);
		Assert.Equal("action_donate", donate.GetComponent<ActionIconController>().GetId());
		Click(donate.gameObject);
		Assert.True(winMgr.inputWin.gameObject.activeSelf);
		winMgr.inputWin.input.value = "Spearmen wanted";
		Click(winMgr.inputWin.doButton);

		Assert.False(main.pm.CanTroopRequest());
		Assert.Equal(gems, main.pm.GetTotalStat(TagEnum.GEMS));
		string member = SocialJobsTests.OtherPlayerSession();
		SocialJobsTests.OtherPlayerCall(member, "alliance/join", "{\"allianceId\":" + clanId + "}");
		Assert.True(RunUntil(() => RoomMessages(member, clanId, "TROOP_REQUEST").Contains("Spearmen wanted"), 10), string.Join("\n", problems));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnAllianceMessageSentFromTheAllianceViewIsReadByAnotherMemberAndShowsInTheChat()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		int clanId = SocialJobsTests.FoundAlliance(main, problems, "Heralds");
		Assert.True(RunUntil(() => main.pm.cm.IsChatConnected(), 20), string.Join("\n", problems));
		WinMgr winMgr = WinMgr.GetInstance();
		// The alliance gate repaired through its upgrade window, as the view's buttons need.
		EntityController gate = main.tagQuery.GetOne(TagEnum.alliance_gate);
		main.pm.SimAdd(TagEnum.GOLD, gate.GetUpgradeAmount(false));
		winMgr.ShowUpgradeWin(gate);
		Click(winMgr.okPurchaseWin.doButton);
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + gate.GetJobTimeLeft() + 5);
		EngineHost.RunFrames(5);
		string member = SocialJobsTests.OtherPlayerSession();

		// The leader's send-mail button in his alliance's view.
		Click(winMgr.hudWin.allianceButton);
		AllianceViewController view = SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Heralds" && view.sendMailButton.activeSelf, 20), string.Join("\n", problems));
		Click(view.sendMailButton);
		AllianceMessageWinController message = winMgr.allianceMessageWin;
		Assert.True(message.gameObject.activeSelf);
		message.input.value = "Muster at dawn";
		Click(message.doButton);
		Assert.False(message.gameObject.activeSelf);

		Assert.True(RunUntil(() => RoomMessages(member, clanId, "ALLIANCE_MESSAGE").Contains("Muster at dawn"), 10), string.Join("\n", problems));
		winMgr.CloseUIs();
		winMgr.ShowChatWin();
		Assert.True(RunUntil(delegate
		{
			foreach (ChatSlotController slot in winMgr.chatWin.slotGrid.GetComponentsInChildren<ChatSlotController>())
			{
				if (slot.messageLabel.text == "Muster at dawn") return true;
			}
			return false;
		}, 30), string.Join("\n", problems));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
