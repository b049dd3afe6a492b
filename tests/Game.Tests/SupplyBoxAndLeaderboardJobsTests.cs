using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Live data that the game config and the server fill, as a player reaches it from home: the museum's supply box,
/// the leaderboards, analytics, the notification settings.
/// </summary>
public class SupplyBoxAndLeaderboardJobsTests
{
	static List<T> Shown<T>(GameObject parent) where T : Component
	{
		// Only active components are gathered (includeInactive is false), and the parent's own
		// component counts too if it has one.
		return parent.GetComponentsInChildren<T>(false).ToList();
	}

	// The leaderboard's rows, first to last.
	static List<LeaderboardSlotController> Rows(LeaderboardWinController leaderboard)
	{
		// Slots with a count of zero are dropped and the rest sorted by count ascending, so the
		// leaderboard test can expect the other player's 900-trophy row first and the player's own
		// row second.
		return Shown<LeaderboardSlotController>(leaderboard.leaderboardGrid).Where(r => r.count > 0).OrderBy(r => r.count).ToList();
	}

	// Another player's game talks to the game server as this one does.
	static JsonNode Post(string path, string session, string json)
	{
		using (HttpClient http = new HttpClient())
		{
			// Login passes no session, so no query string is added; later calls carry the
			// session_id that login returned.
			string query = session == null ? string.Empty : "?session_id=" + session;
			// The body is the literal text "data=" followed by the JSON, and the reply body is
			// parsed as JSON; the base URL is GAME_SERVER_URL as StartAtHome set it.
			return JsonNode.Parse(http.PostAsync(Environment.GetEnvironmentVariable("GAME_SERVER_URL") + path + query, new StringContent("data=" + json, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
		}
	}

	[Fact]
	public void AnUpgradeShortOfSuppliesOffersTheSupplyBoxWhichShortOfCrownsIsRefusedElsePaidRolledShownAndGiven()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = ArtifactJobsTests.Craft(main);
		ArtifactJobsTests.GiveMuseum(main);
		// The box price in crowns is read from the config, so the test follows whatever value it
		// holds.
		int cost = Main.gameConfig.artifactCraftingConfig.currencyBoxCost;
		// Crowns (GEMS) and supplies are brought to zero by subtracting their totals, so the
		// upgrade falls short and the first claim cannot be paid.
		main.pm.SimSubtract(TagEnum.GEMS, main.pm.GetTotalStat(TagEnum.GEMS));
		main.pm.sm.SimSub(TagEnum.ARTIFACT_SUPPLIES, main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES));
		// Read after the zeroing, as the baseline for the +100 check.
		int supplies = main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES);
		int blueprints = main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		winMgr.ShowArtifactInventoryWin();
		Click(ArtifactJobsTests.FirstSlot().gameObject);
		Click(winMgr.artifactWin.upgradeButton);
		// Guards the premise: with the upgrade cost covered, the box would not be offered.
		Assert.True(supplies < artifact.GetUpgradeShardCost());

		// Short of supplies, the upgrade offers the box, which lists what its loot table holds.
		Click(winMgr.upgradeArtifactWin.upgradeButton);
		// Confirming the shortfall prompt opens the mystery box window.
		Click(winMgr.okCancelWin.doButton);
		MysteryBoxWinController box = winMgr.MysteryBoxWin;
		Assert.True(box.gameObject.activeSelf);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("museum_currency_box_title"), box.titleLabel.text);
		// The three loot slots appear over later frames, hence the wait of up to 10 seconds.
		Assert.True(RunUntil(() => Shown<MysteryBoxWinSlotController>(box.itemGrid.gameObject).Count == 3, 10), string.Join("\n", problems));

		// Short of crowns, the claim is refused and nothing is paid.
		Click(box.claimButton);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("not_enough_crowns_title"), winMgr.okCancelWin.titleLabel.text);
		Click(winMgr.okCancelWin.cancelButton);
		// A refused claim leaves supplies at the baseline and opens no reward window.
		Assert.Equal(supplies, main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES));
		Assert.False(winMgr.mysteryBoxRewardWin.gameObject.activeSelf);

		// Exactly the box price is given, so a paid claim must leave 0 crowns.
		main.pm.SimAdd(TagEnum.GEMS, cost);
		Click(winMgr.upgradeArtifactWin.upgradeButton);
		Click(winMgr.okCancelWin.doButton);
		Click(box.claimButton);
		Assert.True(RunUntil(() => winMgr.mysteryBoxRewardWin.gameObject.activeSelf, 10), string.Join("\n", problems));
		Assert.Equal(0, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Equal(supplies + 100, main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES));
		// Blueprints are rolled: the gain must be 50 or 150, and any other amount fails.
		Assert.Contains(main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1) - blueprints, new[] { 50, 150 });
		// Two reward slots, matching the two stats checked above.
		Assert.Equal(2, Shown<MysteryBoxWinSlotController>(winMgr.mysteryBoxRewardWin.itemGrid.gameObject).Count);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheHudsLeaderboardRanksThePlayersAndAlliancesTheServerHoldsAndTheOwnRowOpensNoInfo()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// Another player, in an alliance, whose game sent his row when he looked at the leaderboard.
		JsonNode other = Post("player/login", null, "{}");
		string session = (string)other["session_id"];
		// The alliance name travels as Base64 of its UTF-8 bytes in clanName64; the label must
		// show it as Rx.
		Post("alliance/create", session, "{\"alliance\":{\"clanName64\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Rx")) + "\",\"privacy\":\"PUBLIC\"}}");
		Post("action/leaderboard", session, "{\"board\":\"players\",\"row\":{\"trophies\":900,\"playerDataVersion\":0}}");
		WinMgr winMgr = WinMgr.GetInstance();
		LeaderboardWinController leaderboard = winMgr.leaderboardWin;

		// The HUD button is found by its object name, so renaming it in the HUD breaks this
		// lookup.
		Click(winMgr.hudWin.transform.Find("LeaderboardButton").gameObject);
		Assert.True(leaderboard.gameObject.activeSelf);
		// Two rows are awaited, the other player's and the player's own, since the board arrives
		// over later frames.
		Assert.True(RunUntil(() => Rows(leaderboard).Count == 2, 10), string.Join("\n", problems));
		List<LeaderboardSlotController> rows = Rows(leaderboard);
		Assert.Equal((int)other["userId"], rows[0].playerID.id);
		Assert.Equal("900", rows[0].playerMedalsLabel.text);
		Assert.Equal(main.pm.id.id, rows[1].playerID.id);
		// The own row's tap must open no info window, while the other player's tap does.
		Click(rows[1].slotButton);
		Assert.False(rows[1].infoWindow.activeSelf);
		Click(rows[0].slotButton);
		Assert.True(rows[0].infoWindow.activeSelf);

		Click(leaderboard.alliancesTabButton);
		// Exactly one alliance row is expected, carrying the other player's 900 trophies as its
		// medals.
		LeaderboardSlotController alliance = Assert.Single(Rows(leaderboard));
		Assert.Equal("Rx", alliance.allianceNameLabel.text);
		Assert.Equal("900", alliance.allianceMedalsLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactCraftedIsReportedToTheAnalyticsEndpointWithThePlayersSignedCall()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// StartAtHome puts data and server-state side by side in one temp folder, so the state
		// file is found from GAME_DATA_DIR's parent.
		string state = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("GAME_DATA_DIR")), "server-state", "state.json");
		// The file is read anew on each call; a missing analytics array counts as empty, and only
		// museum action events are kept.
		Func<List<JsonNode>> museumActions = () => ((JsonNode.Parse(File.ReadAllText(state))["analytics"] as JsonArray) ?? new JsonArray()).Where(e => (string)e["om_event_type"] == "om_museum_action").ToList();
		Assert.Empty(museumActions());

		Artifact artifact = ArtifactJobsTests.Craft(main);

		// Exactly one event is awaited, since the report reaches the server over later frames.
		Assert.True(RunUntil(() => museumActions().Count == 1, 10), string.Join("\n", problems));
		JsonNode sent = museumActions()[0];
		Assert.Equal("create", (string)sent["action"]);
		Assert.Equal(main.pm.id.id.ToString(), (string)sent["uid"]);
		Assert.Equal(Omniata.Instance.Key, (string)sent["api_key"]);
		// Only the signature's length, 32 characters, is checked, not its value.
		Assert.Equal(32, ((string)sent["sig"]).Length);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// The settings' notification window as a player opens it from the HUD: its categories.
	internal static List<NotificationSettingsSlotController> NotificationCategories()
	{
		// WinMgr is fetched inside the helper, so a call after a restart reads whatever instance
		// is current then.
		WinMgr winMgr = WinMgr.GetInstance();
		Click(winMgr.hudWin.settingsButton);
		Assert.True(winMgr.settingsWin.notificationsButton.activeSelf);
		Click(winMgr.settingsWin.notificationsButton);
		Assert.True(winMgr.notificationSettingsWin.gameObject.activeSelf);
		// Only active slots are returned; the caller checks their titles and order.
		return Shown<NotificationSettingsSlotController>(winMgr.notificationSettingsWin.notifTable.gameObject);
	}

	[Fact]
	public void ACategoryOfTheSettingsNotificationWindowTurnsOnWhereThePhoneAllowsTheGamesNotificationsAndStaysOnAfterARestart()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		List<NotificationSettingsSlotController> categories = NotificationCategories();
		Assert.Equal(new[] { "Troops", "Upgrades and Research", "Peace Treaty", "Events and Harvests" }, categories.Select(c => c.categoryTitle.text));
		// Category 0, Troops, starts off for a new player.
		Assert.False(categories[0].checkMark.activeSelf);

		// The phone's user turned the game's notifications off: a tap turns none on.
		AndroidDevice.settings["notificationsEnabled"] = false;
		// The finally puts the device setting back to true even if the click throws, since
		// AndroidDevice.settings is static and later tests share it.
		try
		{
			Click(categories[0].notifButton);
		}
		finally
		{
			AndroidDevice.settings["notificationsEnabled"] = true;
		}
		Assert.False(main.pm.HasNotificationSetting(TagEnum.notif_troops));
		Assert.False(categories[0].checkMark.activeSelf);

		// Allowed again, the tap turns the category on with its notifications, and the game keeps them.
		Click(categories[0].notifButton);
		Assert.True(categories[0].checkMark.activeSelf);
		// The tap also sets notif_troop_factory, beyond the notif_troops tag itself.
		Assert.True(main.pm.HasNotificationSetting(TagEnum.notif_troop_factory));
		ResearchJobsTests.Restart(main, problems);
		Assert.True(main.pm.HasNotificationSetting(TagEnum.notif_troops) && main.pm.HasNotificationSetting(TagEnum.notif_troop_factory));
		Assert.True(NotificationCategories()[0].checkMark.activeSelf);
		// notif_upgrade, which no tap turned on, is still off after the restart.
		Assert.False(main.pm.HasNotificationSetting(TagEnum.notif_upgrade));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
