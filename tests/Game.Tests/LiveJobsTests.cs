/*
 * Tests that drive the game's live features from a started home game, through its windows and
 * managers, and check what each window shows and what the game server keeps. Each test starts its
 * own home game with a fresh problems list and ends by asserting that list is empty. UI controls
 * are found through public fields, or through reflection where a button or window is held in a
 * non-public field, and are clicked as a player would. Helpers sign in other players and post to
 * the game server directly, so alliances can be filled and a world war reached; the war map's
 * prefab is given its territories before that map opens.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Live features as the game opens and drives them from home: leaderboards and league bonuses, quests, the
/// buttons above the portrait, daily videos, events, expeditions, deep links and the alliance's world war.
/// </summary>
public class LiveJobsTests
{
	/// <summary>
	/// Collects only the direct children whose own active flag is set, in sibling order; activeSelf
	/// ignores the parents' state, so an active child under an inactive parent still counts.
	/// </summary>
	static List<GameObject> ActiveChildren(GameObject parent)
	{
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in parent.transform)
		{
			if (child.gameObject.activeSelf)
			{
				children.Add(child.gameObject);
			}
		}
		return children;
	}

	[Fact]
	public void TheLeaderboardListsPlayersWhoNeverOpenedItAndTheLeagueTabThePlayersOwnRow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// Another player, signed in, who never opened his leaderboard.
		SocialJobsTests.OtherPlayerSession();

		// What a tap on the league dock does.
		WinMgr.GetInstance().ShowLeaderboard();
		LeaderboardWinController leaderboard = WinMgr.GetInstance().leaderboardWin;
		Assert.True(leaderboard.gameObject.activeSelf);
		// GetComponentsInChildren(false) skips inactive rows, so this waits until exactly two rows
		// are showing: this player's and the other signed-in player's.
		Assert.True(RunUntil(() => leaderboard.leaderboardGrid.GetComponentsInChildren<LeaderboardSlotController>(false).Length == 2, 10));
		// Array.Find returns null when no row has this player's id, and the next line then fails
		// with a NullReferenceException instead of an assertion.
		LeaderboardSlotController row = Array.Find(leaderboard.leaderboardGrid.GetComponentsInChildren<LeaderboardSlotController>(false), r => r.playerID.id == main.pm.id.id);
		// The expected level is worked out from the player's total XP by GetLevel, then compared
		// as text.
		Assert.Equal(main.pm.GetLevel(main.pm.GetTotalStat(TagEnum.XP)).ToString(), row.playerLevelLabel.text);

		Click(leaderboard.leagueTabButton);
		Assert.Equal(LeaderboardWinController.leaderboardTypes.LEAGUE, leaderboard.GetCurrentTab());
		Assert.False(leaderboard.leaderboardGrid.activeSelf);
		row = Assert.Single(leaderboard.myLeagueLeaderboardGrid.GetComponentsInChildren<LeaderboardSlotController>(false));
		Assert.Equal(main.pm.id.id, row.playerID.id);
		Assert.Empty(problems);
	}

	[Fact]
	public void OutsideALeagueTheLeagueBonusWindowOffersABattleAtTheNextMatchCost()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);

		WinMgr.GetInstance().ShowLeagueBonusWin();
		EngineHost.RunFrames(5);
		LeagueBonusWinController bonus = WinMgr.GetInstance().leagueBonusWin;
		Assert.True(bonus.gameObject.activeSelf);
		Assert.True(bonus.outLeaguePanel.activeSelf);
		Assert.False(bonus.inLeaguePanel.activeSelf);
		// Contains rather than Equal, so the test passes as long as the delimited cost appears
		// somewhere in the label's text.
		Assert.Contains(NumericFormatter.ToDelimitedString(main.pm.GetNextMatchCost()), bonus.noLeagueBattleButtonCostLabel.text);

		Click(bonus.closeButton);
		Assert.False(bonus.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	[Fact]
	public void TheRewardPickedInTheChooseRewardWindowIsHandedBackAndTheWindowCloses()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		List<KeyValuePair<string, object>> rewards = new List<KeyValuePair<string, object>>();
		rewards.Add(new KeyValuePair<string, object>("GOLD", 500));
		rewards.Add(new KeyValuePair<string, object>("FOOD", 700));
		int picked = -1;

		// What the league boat's harvest does.
		WinMgr.GetInstance().ShowLeagueBonusWin(delegate(int index) { picked = index; }, rewards);
		EngineHost.RunFrames(5);
		ChooseRewardWinController choose = WinMgr.GetInstance().ChooseRewardWin;
		Assert.True(choose.gameObject.activeSelf);
		List<GameObject> slots = ActiveChildren(choose.bonusSlotContainer.gameObject);
		// Two rewards were passed in, so two active slots are expected.
		Assert.Equal(2, slots.Count);

		// The second slot stands for the FOOD 700 entry, so the callback must report index 1.
		Click(slots[1]);
		Assert.Equal(1, picked);
		Assert.False(choose.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	[Fact]
	public void TheQuestButtonAboveThePortraitOpensAndClosesTheGoalsWindow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		LAYPWinController layp = winMgr.laypWin;
		// The quest button field is read only after the portrait window reports it is initialized.
		Assert.True(RunUntil(() => layp.IsInitialized, 10));
		// GetField returns null if no non-public instance field has this name, and GetValue then
		// throws, failing the test.
		GameObject questButton = (GameObject)typeof(LAYPWinController).GetField("questButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layp);

		Click(questButton);
		Assert.True(winMgr.IsAchieveGoalsWinActive());
		Click(questButton);
		Assert.False(winMgr.IsAchieveGoalsWinActive());
		Assert.Empty(problems);
	}

	[Fact]
	public void TheDailyVideoButtonOpensTheDailyVideosAndASecondTapClosesThem()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		LAYPWinController layp = winMgr.laypWin;
		Assert.True(RunUntil(() => layp.IsInitialized, 10));
		GameObject videoButton = (GameObject)typeof(LAYPWinController).GetField("dailyRewardVidButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layp);

		Click(videoButton);
		// The window is read from WinMgr's non-public field only after the first click; the
		// NotNull check guards the reflection.
		DailyVideoWinController videos = (DailyVideoWinController)typeof(WinMgr).GetField("m_dailyVideoWin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(winMgr);
		Assert.NotNull(videos);
		Assert.True(videos.gameObject.activeSelf);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("video_ad_title"), videos.titleLabel.text);

		Click(videoButton);
		Assert.False(videos.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	// What the alliance window's create button does, up to the server's answer.
	static void LeadANewAlliance(Main main)
	{
		Clan2 alliance = new Clan2();
		alliance.clanName = "Wardens";
		alliance.privacy = "OPEN";
		int id = -1;
		// Save answers through its callback; -1 stays the marker for no answer, and RunUntil polls
		// until an id arrives.
		alliance.Save(delegate(int newId) { id = newId; });
		Assert.True(RunUntil(() => id != -1, 10));
		// The player model takes the alliance id, name and crest, the alliance itself and the
		// leader rank before the world war manager is told about the alliance.
		main.pm.SetClanId2(id);
		main.pm.SetAllianceNameAndCrest(alliance.clanName, alliance.crest);
		main.pm.Alliance = alliance;
		main.pm.SetAllianceRank(AllianceRank.LEADER);
		main.worldWarMgr.CreateAlliance();
	}

	[Fact]
	public void ALeaderTakesAMemberOutOfTheWarAndTooFewMembersCannotStartIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		LeadANewAlliance(main);
		WinMgr winMgr = WinMgr.GetInstance();
		WorldWarChooseParticipantsWinController choose = winMgr.worldWarChooseParticipants;
		string total = main.miscMessagesMgr.GetWithLoc("worldwar_choose_participants_total");

		winMgr.SetActiveAnimated(choose.gameObject, true);
		choose.Show();
		// m_allianceMembers stays null until the member list arrives from the server.
		Assert.True(RunUntil(() => choose.m_allianceMembers != null, 10));
		// A few frames let the grid build its rows from the fetched list.
		EngineHost.RunFrames(3);
		WorldWarChooseParticipantsSlotController row = Assert.Single(choose.grid.GetComponentsInChildren<WorldWarChooseParticipantsSlotController>(false));
		// The localized total is a format string filled with the count of chosen members: here 1,
		// the leader alone.
		Assert.Equal(string.Format(total, 1), choose.totalLabel.text);
		// One member is short of the smallest war.
		Assert.Equal("ButtonDEAD", choose.startWarBackground.spriteName);
		// With too few members the start button changes nothing, and the war state stays NONE.
		Click(choose.startWarButton);
		Assert.Equal(WorldWarState.NONE, main.worldWarMgr.GetState());

		// Tapping the row's activate button takes that member out, so the total falls from 1 to 0.
		Click(row.activateButton);
		Assert.Equal(string.Format(total, 0), choose.totalLabel.text);
		// The server keeps the choice: the list fetched again counts nobody.
		choose.m_allianceMembers = null;
		winMgr.SetActiveAnimated(choose.gameObject, true);
		choose.Show();
		Assert.True(RunUntil(() => choose.m_allianceMembers != null, 10));
		Assert.Equal(string.Format(total, 0), choose.totalLabel.text);
		Assert.Empty(problems);
	}

	// Other players' games talk to the game server as this one does.
	static JsonNode Post(string path, string session, string json)
	{
		// The server's base URL comes from the GAME_SERVER_URL environment variable; the path and
		// an optional session query are appended.
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		using (HttpClient http = new HttpClient())
		{
			string query = session == null ? string.Empty : "?session_id=" + session;
			// The body is the JSON behind a "data=" prefix; .Result blocks the test until the
			// reply has been read and parsed.
			JsonNode reply = JsonNode.Parse(http.PostAsync(server + path + query, new StringContent("data=" + json, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
			// The status checked is the status_code field inside the JSON reply.
			Assert.Equal(200, (int)reply["status_code"]);
			return reply;
		}
	}

	// Other players sign in and join the alliance; their ids.
	static List<int> OthersJoin(int allianceId, int count)
	{
		List<int> ids = new List<int>();
		for (int i = 0; i < count; i++)
		{
			// Each pass signs in a new player with an empty body and uses its session to join; a
			// count of 0 returns an empty list.
			JsonNode login = Post("player/login", null, "{}");
			Post("alliance/join", (string)login["session_id"], "{\"allianceId\":" + allianceId + "}");
			ids.Add((int)login["userId"]);
		}
		return ids;
	}

	// Another player leads an alliance of count members into the search for an opponent.
	static void AnotherAllianceSearches(int count)
	{
		JsonNode login = Post("player/login", null, "{}");
		string session = (string)login["session_id"];
		int allianceId = (int)Post("alliance/create", session, "{\"alliance\":{\"clanName64\":\"Rx\"}}")["data"]["alliance"]["id"];
		// The leader counts toward count, so count - 1 others join; for 10 that is 9 joined plus
		// the leader, 10 participants.
		List<int> members = OthersJoin(allianceId, count - 1);
		members.Add((int)login["userId"]);
		// The participant ids go in as a comma-joined JSON array.
		Post("action/worldWarBeginSearch", session, "{\"allianceId\":" + allianceId + ",\"participants\":[" + string.Join(",", members) + "]}");
	}

	[Fact]
	public void TenChosenMembersStartTheAlliancesSearchForAnOpponent()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		LeadANewAlliance(main);
		// Nine others plus the leader make the ten members expected below.
		OthersJoin(main.pm.GetClanId2(), 9);
		WinMgr winMgr = WinMgr.GetInstance();
		WorldWarChooseParticipantsWinController choose = winMgr.worldWarChooseParticipants;
		winMgr.SetActiveAnimated(choose.gameObject, true);

		winMgr.SetActiveAnimated(choose.gameObject, true);
		choose.Show();
		Assert.True(RunUntil(() => choose.m_allianceMembers != null, 10));
		Assert.Equal(10, choose.m_allianceMembers.Count);
		// With ten members the start background turns from ButtonDEAD to ButtonGreen.
		Assert.Equal("ButtonGreen", choose.startWarBackground.spriteName);
		Click(choose.startWarButton);

		Assert.Equal(WorldWarState.SEARCHING, main.worldWarMgr.GetState());
		Assert.False(choose.gameObject.activeSelf);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("world_war_state_searching"), winMgr.worldWarHud.stateLabel.text);
		// The server keeps the search and its members.
		bool loaded = false;
		// ServerLoadData reloads the war from the server; a callback with false leaves loaded
		// unset, and the wait fails.
		main.worldWarMgr.ServerLoadData(delegate(bool ok) { loaded = ok; });
		Assert.True(RunUntil(() => loaded, 10));
		Assert.Equal(WorldWarState.SEARCHING, main.worldWarMgr.GetState());
		Assert.Equal(10, main.worldWarMgr.GetWarParticipants().Count);
		Assert.Empty(problems);
	}

	// The player's alliance of ten and another of ten search for an opponent and meet; the war is loaded as the
	// game loads it.
	static void GoToWar(Main main)
	{
		LeadANewAlliance(main);
		// The chosen set holds the nine who joined; adding the player's own id brings it to ten.
		HashSet<int> chosen = new HashSet<int>(OthersJoin(main.pm.GetClanId2(), 9));
		chosen.Add(main.pm.GetPlayerID().id);
		// The other alliance is already searching when this one begins its search.
		AnotherAllianceSearches(10);
		// What the start button of the participants window does.
		main.worldWarMgr.BeginSearchForOpponent(chosen);
		// Frames run so the search request can go out before the war is reloaded from the server.
		EngineHost.RunFrames(5);
		bool loaded = false;
		main.worldWarMgr.ServerLoadData(delegate(bool ok) { loaded = ok; });
		Assert.True(RunUntil(() => loaded, 10));
	}

	[Fact]
	public void TheSearchMeetsAnAllianceOfTheSameSizeAndThePlanningDayShowsBothSides()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		GoToWar(main);

		WorldWarMgr war = main.worldWarMgr;
		Assert.Equal(WorldWarState.PLANNING_DAY, war.GetState());
		Assert.Equal(10, war.GetGoodGuys().Count);
		Assert.Equal(10, war.GetBadGuys().Count);
		// The player's own marker must be among the good side's.
		Assert.NotNull(war.GetGoodGuyDot(main.pm.GetPlayerID().id));
		Assert.True(war.IsAwayAtWar());
		Assert.False(war.IsPlanDayOver());
		WinMgr.GetInstance().ShowWorldWarHud();
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("world_war_state_planning_day"), WinMgr.GetInstance().worldWarHud.stateLabel.text);
		Assert.Empty(problems);
	}

	// The war map's prefab: each territory carries its marker's raise and lower tweens and its renderer, and the
	// marker's info its sprite container with tweens; a blank placeholder has none of them.
	static void GiveTheWarMapItsTerritories(int count)
	{
		// The new territories are named Territory_1 through Territory_count and are parented under
		// the prefab object that Resources.Load returns.
		GameObject map = Resources.Load<GameObject>("UI/WorldWar_Map_100");
		for (int i = 1; i <= count; i++)
		{
			GameObject territory = new GameObject("Territory_" + i);
			territory.transform.parent = map.transform;
			territory.AddComponent<TweenPosition>();
			territory.AddComponent<TweenPosition>();
			territory.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		}
		// The marker info is reached through the world war window prefab's dotInfo field.
		GameObject dotInfo = Resources.Load<GameObject>("UI/WorldWarWin").GetComponent<WorldWarWinController>().dotInfo;
		GameObject sprites = new GameObject("spriteContainer");
		sprites.transform.parent = dotInfo.transform;
		sprites.AddComponent<TweenScale>();
		sprites.AddComponent<TweenScale>();
		sprites.AddComponent<TweenPosition>();
		sprites.AddComponent<TweenPosition>();
		foreach (string part in new[] { "sprite", "DonationSprite", "StrongholdDonationSprite" })
		{
			Part(sprites, part).AddComponent<UISprite>();
		}
		Part(sprites, "starSlotsContainer");
		Part(sprites, "starsContainer");
		GameObject level = Part(sprites, "LevelLabel");
		level.AddComponent<UILabel>();
		Part(level, "LevelSprite").AddComponent<UISprite>();
	}

	/// <summary>
	/// Makes an empty object with this name as a child of parent and returns it, for callers to add
	/// components.
	/// </summary>
	static GameObject Part(GameObject parent, string name)
	{
		GameObject part = new GameObject(name);
		part.transform.parent = parent.transform;
		return part;
	}

	[Fact]
	public void TheWarMapShowsEveryMemberAtWarAndATapSelectsAnEnemy()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		GoToWar(main);
		// Twenty territories, one for each member of the two ten-member sides.
		GiveTheWarMapItsTerritories(20);
		WinMgr winMgr = WinMgr.GetInstance();

		WorldWarWinController map = winMgr.worldWarWin;
		winMgr.SetActiveAnimated(map.gameObject, true);
		EngineHost.RunFrames(5);
		Assert.True(winMgr.IsWorldWarActive());
		// On failure the message lists the problems collected so far.
		Assert.True(map.GetDotController(main.pm.GetPlayerID().id) != null, string.Join("\n", problems));
		WorldWarDotData enemy = main.worldWarMgr.GetBadGuys()[0];
		WorldWarDotController enemyMarker = map.GetDotController(enemy);
		Assert.NotNull(enemyMarker);

		// The marker's info object sits in a non-public field and is what a tap lands on.
		GameObject enemyInfo = (GameObject)typeof(WorldWarDotController).GetField("m_dotInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(enemyMarker);
		Click(enemyInfo);
		// Same checks reference identity: the selected marker must be this exact controller.
		Assert.Same(enemyMarker, map.GetSelectedDotController());
		Assert.Empty(problems);
	}

	// Expeditions run on the device clock, which the game's time warp does not move: the one sent is finished now
	// for crowns, as the slot's finish button offers, and its reward is claimed in the window that opens.
	[Fact]
	public void AnExpeditionSentFromThePortAndFinishedForCrownsPaysItsRewardInTheClaimWindow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		EntityController port = ResearchJobsTests.BuildOnHome(main, TagEnum.port, 2);
		WinMgr winMgr = WinMgr.GetInstance();

		ExpeditionWinController expeditions = winMgr.expeditionWin;

		// What the port's explore action does.
		winMgr.ShowExpeditionWin(port);
		// Waits until the port has listed expeditions and slot 0 has no request in flight before
		// its buttons are used.
		Assert.True(RunUntil(() => main.pm.sm.GetCurrentExpeditions().Count > 0 && !main.pm.sm.GetExpeditionRequestInFlight(0), 10), string.Join("\n", problems));
		ExpeditionSlotController slot = expeditions.expeditions[0];
		Click(slot.exploreButton);
		// The explore and finish taps each open a confirmation, and its do button carries the
		// action out.
		Click(winMgr.okCancelWin.doButton);
		Assert.Equal(ExpeditionInfo.ACTIVE, main.pm.sm.GetExpeditionInfo(0).state);
		// The send must come back from the server before the finish is tried.
		Assert.True(RunUntil(() => !main.pm.sm.GetExpeditionRequestInFlight(0), 10));

		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		// Exactly slot 0's buy-through cost in crowns is added, so the player can afford to
		// finish.
		main.pm.SimAdd(TagEnum.GEMS, port.GetBuyThroughCost(0));
		int crowns = main.pm.GetTotalStat(TagEnum.GEMS);
		Click(slot.finishButton);
		Click(winMgr.okCancelWin.doButton);

		ExpeditionInfo finished = main.pm.sm.GetExpeditionInfo(0);
		ExpeditionClaimWinController claim = winMgr.expeditionRewardWin;
		Assert.True(claim.gameObject.activeSelf);
		Assert.Equal("Coastal trip", claim.expeditionTitleLabel.text);
		// The finished expedition is expected to pay 500 gold.
		Assert.Equal(gold + 500, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(main.pm.GetTotalStat(TagEnum.GEMS) < crowns);
		// The server has the finish: the slot is dealt a new expedition.
		Assert.True(RunUntil(() => main.pm.sm.GetExpeditionInfo(0) != finished, 10));
		Assert.Equal(ExpeditionInfo.FILLED, main.pm.sm.GetExpeditionInfo(0).state);
		Click(claim.closeButton);
		Click(claim.closeButton);
		Assert.False(claim.gameObject.activeSelf);
		Assert.Empty(problems);
	}
}
