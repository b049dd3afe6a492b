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
/// The home map's life, from a game started through Main: trees, debris and animals gathered, cleared and hunted by
/// tap, goody huts and supply drops opened from their action icons, the league dock, and the alliance's war status
/// and war history.
/// </summary>
public class MapLifeJobsTests
{
	// The game's clock moves on as its own time warp moves it.
	static void Tap(Main main, EntityController picked)
	{
		main.GameInput.OnHomeObjectTap(picked);
		EngineHost.RunFrames(3);
	}

	// The icon of the action bar with this id, clicked.
	static void ClickAction(string id)
	{
		Transform grid = ActionWinController.GetInstance().grid.transform;
		for (int i = grid.childCount - 1; i >= 0; i--)
		{
			ActionIconController icon = grid.GetChild(i).GetComponent<ActionIconController>();
			if (icon.GetId() == id && !icon.IsHiding)
			{
				Click(icon.gameObject);
				return;
			}
		}
		Assert.Fail("no action " + id);
	}

	[Fact]
	public void TreesAndDebrisTappedAreSelectedAndGatheredByCitizensForTheirGold()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		List<EntityController> trees = new List<EntityController>(main.tagQuery.Get(TagEnum.tree));
		EntityController debris = main.tagQuery.GetOne(TagEnum.debris);
		int citizens = main.citizenManager.GetNumCitizensAvailable();
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		Tap(main, trees[0]);
		Assert.Same(trees[0], main.GameInput.SelectedObject);
		Tap(main, trees[1]);
		Tap(main, debris);
		Assert.Same(debris, main.GameInput.SelectedObject);
		Assert.Equal(citizens - 3, main.citizenManager.GetNumCitizensAvailable());
		PassTime(main, 20);
		// The debris takes 20 seconds, a tree 30.
		Assert.Empty(main.tagQuery.Get(TagEnum.debris));
		Assert.Equal(2, main.tagQuery.Get(TagEnum.tree).Count);
		PassTime(main, 10);

		Assert.Empty(main.tagQuery.Get(TagEnum.tree));
		Assert.Equal(gold + 50 + 50 + 25, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(citizens, main.citizenManager.GetNumCitizensAvailable());
		Assert.Empty(problems);
	}

	// The wilds put a goody hut or an animal on the map every ten minutes, at most one of each.
	static void WaitForTheWilds(Main main, TagEnum goody)
	{
		for (int i = 0; i < 4 && main.tagQuery.Get(goody).Count == 0; i++)
		{
			PassTime(main, 601);
		}
	}

	[Fact]
	public void AnAnimalOfTheWildsWandersAndTappedIsHuntedForItsFood()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WaitForTheWilds(main, TagEnum.deer);
		EntityController deer = main.tagQuery.GetOne(TagEnum.deer);
		Assert.NotNull(deer);
		// It grazes a while, then finds its way to another open spot and walks there.
		Vector3 spawned = deer.isobody.position;
		Assert.True(RunUntil(() => deer.isobody.position != spawned, 30), string.Join("\n", problems));
		int food = main.pm.GetTotalStat(TagEnum.FOOD);

		Tap(main, deer);
		Assert.Same(deer, main.GameInput.SelectedObject);
		Assert.False(deer.CanHunt());
		PassTime(main, 31);

		Assert.Empty(main.tagQuery.Get(TagEnum.deer));
		Assert.Equal(food + 150, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Empty(problems);
	}

	[Fact]
	public void AGoodyHutOfTheWildsIsOpenedFromItsActionIconAndPays()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WaitForTheWilds(main, TagEnum.goody_hut);
		EntityController hut = main.tagQuery.GetOne(TagEnum.goody_hut);
		Assert.NotNull(hut);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		int citizens = main.citizenManager.GetNumCitizensAvailable();

		Tap(main, hut);
		ClickAction("action_open");
		Assert.Equal(citizens - 1, main.citizenManager.GetNumCitizensAvailable());
		PassTime(main, 61);

		Assert.Equal(gold + 300, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Empty(main.tagQuery.Get(TagEnum.goody_hut));
		Assert.Empty(problems);
	}

	[Fact]
	public void ASupplyDropOfTheServersEventIsOpenedFromItsActionIconAndItsLootPaid()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Assert.True(RunUntil(() => main.tagQuery.Get(TagEnum.supplydrop).Count > 0, 10), string.Join("\n", problems));
		EntityController drop = main.tagQuery.GetOne(TagEnum.supplydrop);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);

		Tap(main, drop);
		Assert.Equal("Supply Drop", ActionWinController.GetInstance().titleLabel.text);
		ClickAction("action_open_present");
		MysteryBoxWinController box = WinMgr.GetInstance().MysteryBoxWin;
		Assert.True(box.gameObject.activeSelf);
		Click(box.claimButton);
		Assert.True(RunUntil(() => main.tagQuery.Get(TagEnum.supplydrop).Count == 0, 10), string.Join("\n", problems));

		// Gold always, then food or gems.
		Assert.Equal(gold + 200, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(main.pm.GetTotalStat(TagEnum.FOOD) == food + 300 || main.pm.GetTotalStat(TagEnum.GEMS) == gems + 5);
		Assert.Empty(problems);
	}

	[Fact]
	public void TheLeagueDocksActionShowsTheLeaderboardOfTheLeagueTheServerPutThePlayerIn()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// A new player, who has won no rating yet, is in no league: the dock offers the league bonus window.
		Assert.False(LeagueMgr.instance.IsInLeague());
		Tap(main, main.tagQuery.GetOne(TagEnum.leagueDock));
		ClickAction("league");
		Assert.True(WinMgr.GetInstance().leagueBonusWin.gameObject.activeSelf);

		// A player with rating, as the server keeps it in his status after his battles, starts his game: the server
		// places him in the league's division that holds his rating.
		JsonNode rated = Post("player/login", null, "{}");
		Post("blobs/batch", (string)rated["session_id"], "{\"entries\":[{\"type\":\"PlayerStatusModel\",\"action\":\"update\",\"data\":{\"attacker_id\":-1,\"last_time_played\":0,\"shield_end_time\":0,\"rating\":450}}]}");
		PlayerPrefs.SetInt("player_id", (int)rated["userId"]);
		main.SoftReset();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		StartTests.FinishTheTutorial(main);
		Assert.Equal(0, main.pm.GetLeague().id);
		Assert.Equal(1, main.pm.GetLeague().division);
		Tap(main, main.tagQuery.GetOne(TagEnum.leagueDock));
		ClickAction("league");

		Assert.True(WinMgr.GetInstance().leaderboardWin.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	// Other players' games talk to the game server as this one does.
	static JsonNode Post(string path, string session, string json)
	{
		using (HttpClient http = new HttpClient())
		{
			string query = session == null ? string.Empty : "?session_id=" + session;
			return JsonNode.Parse(http.PostAsync(Environment.GetEnvironmentVariable("GAME_SERVER_URL") + path + query, new StringContent("data=" + json, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
		}
	}

	// Other players sign in and join the alliance; their ids.
	static List<int> OthersJoin(int allianceId, int count)
	{
		List<int> ids = new List<int>();
		for (int i = 0; i < count; i++)
		{
			JsonNode login = Post("player/login", null, "{}");
			Post("alliance/join", (string)login["session_id"], "{\"allianceId\":" + allianceId + "}");
			ids.Add((int)login["userId"]);
		}
		return ids;
	}

	[Fact]
	public void TheWarStatusIsSetInTheAllianceViewAndAFinishedWarShowsInItsHistory()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		EntityController gate = main.tagQuery.GetOne(TagEnum.alliance_gate);
		main.pm.SimAdd(TagEnum.GOLD, gate.GetUpgradeAmount(false) + GlobalVars.CreateAllianceCost);
		winMgr.ShowUpgradeWin(gate);
		Click(winMgr.okPurchaseWin.doButton);
		PassTime(main, gate.GetJobTimeLeft() + 5);
		Click(winMgr.hudWin.allianceButton);
		AllianceWinController allianceWin = winMgr.AllianceWin;
		Click((GameObject)typeof(AllianceWinController).GetField("createAllianceTab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(allianceWin));
		AllianceCreateController create = allianceWin.GetComponentInChildren<AllianceCreateController>(true);
		create.nameLabel.text = "Iron Wolves";
		Click(create.createButton);
		AllianceViewController view = allianceWin.GetComponentInChildren<AllianceViewController>(true);
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Iron Wolves" && !allianceWin.IsRefreshing(), 20), string.Join("\n", problems));

		// The command post stands built, so the war status can be set.
		Assert.True(view.warStatusButton.activeSelf);
		Click(view.warStatusButton);
		Click(winMgr.okCancelWin.doButton);
		Assert.True(RunUntil(() => main.pm.GetWorldWarPreference(), 10), string.Join("\n", problems));
		Assert.Equal("ButtonGreen", view.warStatusButton.GetComponent<UIButton>().normalSprite);

		// A war of ten against ten, its days a second long on this server.
		Environment.SetEnvironmentVariable("GAME_SERVER_WAR_DAY", "1");
		try
		{
			HashSet<int> chosen = new HashSet<int>(OthersJoin(main.pm.GetClanId2(), 9));
			chosen.Add(main.pm.GetPlayerID().id);
			JsonNode leader = Post("player/login", null, "{}");
			string session = (string)leader["session_id"];
			int enemy = (int)Post("alliance/create", session, "{\"alliance\":{\"clanName64\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Red Foxes")) + "\"}}")["data"]["alliance"]["id"];
			List<int> enemies = OthersJoin(enemy, 9);
			enemies.Add((int)leader["userId"]);
			Post("action/worldWarBeginSearch", session, "{\"allianceId\":" + enemy + ",\"participants\":[" + string.Join(",", enemies) + "]}");
			main.worldWarMgr.BeginSearchForOpponent(chosen);
			Assert.True(RunUntil(() => (string)Post("action/worldWarData", session, "{\"allianceId\":" + enemy + "}")["data"]["state"] == "PLANNING_DAY", 10));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_WAR_DAY", null);
		}
		System.Threading.Thread.Sleep(2100);

		Click(view.warHistoryButton);
		AllianceWarHistorySlotController war = null;
		Assert.True(RunUntil(() => (war = Array.Find(view.warHistoryContainer.GetComponentsInChildren<AllianceWarHistorySlotController>(), row => row.goodAllianceTitle.text.Length > 0)) != null, 10), string.Join("\n", problems));
		Assert.Equal("Iron Wolves", war.goodAllianceTitle.text);
		Assert.Equal("Red Foxes", war.badAllianceTitle.text);
		Assert.Empty(problems);
	}
}
