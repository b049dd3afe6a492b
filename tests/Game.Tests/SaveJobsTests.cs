/*
 * Checks that work begun in a game started through StartTests.StartAtHome survives a soft reset or
 * an application pause. The work covered is an upgrade, a troop in training, an expedition under
 * way, crafted and displayed artifacts, a harvested farm's timer, and a scheduled reminder. Two
 * tests use SaveAndStartAgain, which saves, gives the save time to reach the server, soft-resets
 * and waits for the peaceful home. The farm test does those steps by hand so it can switch the
 * culture between the save and the reset. StoredObject skips the client and reads an entity
 * straight from the server over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// What the game keeps when it starts again and when the player leaves it, from a game started through Main.
/// </summary>
public class SaveJobsTests
{
	// The game saves, the save reaches the server, and the game starts again by its own soft reset.
	static void SaveAndStartAgain(Main main, List<string> problems)
	{
		main.SavePlayerState();
		// RunUntil with a condition that is never met runs for its full limit of 1, and that pause
		// lets the save reach the server before the reset.
		RunUntil(() => false, 1);
		main.SoftReset();
		// If the home is not reached within the limit of 60, the problems gathered so far become
		// the failure message.
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		// What the game saves as it comes back reaches the server too.
		RunUntil(() => false, 3);
	}

	[Fact]
	public void AnUpgradeATroopInTrainingAndAnExpeditionUnderWayGoOnAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		EntityController port = ResearchJobsTests.BuildOnHome(main, TagEnum.port, 2);
		winMgr.ShowExpeditionWin(port);
		// The explore button is clicked only once slot 0 has expeditions listed and has no request
		// out.
		Assert.True(RunUntil(() => main.pm.sm.GetCurrentExpeditions().Count > 0 && !main.pm.sm.GetExpeditionRequestInFlight(0), 10));
		Click(winMgr.expeditionWin.expeditions[0].exploreButton);
		Click(winMgr.okCancelWin.doButton);
		Assert.True(RunUntil(() => !main.pm.sm.GetExpeditionRequestInFlight(0), 10));
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		int houseId = house.uniqueId;
		winMgr.ShowUpgradeWin(house);
		Click(winMgr.okPurchaseWin.doButton);
		EntityController barracks = main.tagQuery.GetOne(TagEnum.barracks);
		main.pm.SimAdd(TagEnum.FOOD, 500);
		winMgr.ShowTrainTroops(barracks);
		EngineHost.RunFrames(5);
		Click(winMgr.trainTroopsWin.FindTroopSlotController("soldier").buyButton);
		Assert.True(house.IsUpgrading() && port.IsOnExpedition() && barracks.GetEnqueuedTroopPopulation() == 1);
		// The times left are taken just before the reset. Afterwards each must lie between 1 and
		// this value, so the job neither restarted at full length nor finished; for example, 3600
		// left here allows 1 to 3600 after the reset.
		double upgradeLeft = house.GetJobTimeLeft();
		double expeditionLeft = main.pm.sm.GetExpeditionRemainingTime(0);

		SaveAndStartAgain(main, problems);

		// The house is matched again by the uniqueId recorded before the reset, instead of reusing
		// the old reference.
		house = new List<EntityController>(main.tagQuery.Get(TagEnum.house)).Find(h => h.uniqueId == houseId);
		Assert.True(house.IsUpgrading());
		Assert.InRange(house.GetJobTimeLeft(), 1, upgradeLeft);
		Assert.Equal(1, main.tagQuery.GetOne(TagEnum.barracks).GetEnqueuedTroopPopulation());
		Assert.Equal(ExpeditionInfo.ACTIVE, main.pm.sm.GetExpeditionInfo(0).state);
		Assert.InRange(main.pm.sm.GetExpeditionRemainingTime(0), 1, expeditionLeft);
		Assert.True(main.tagQuery.GetOne(TagEnum.port).IsOnExpedition());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void CraftedArtifactsAreInTheInventoryAndOnDisplayAgainAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact shown = ArtifactJobsTests.Craft(main);
		EntityController museum = ArtifactJobsTests.GiveMuseum(main);
		ArtifactModifier buff = shown.modifiers[0];
		// The stat is read before the artifact goes on display, so after the reset it must exceed
		// this value by exactly the buff's amount.
		int before = main.pm.GetTotalStat(buff.tag);
		// The first one is put on display from its window, as the museum's inventory offers.
		winMgr.ShowMuseumWin(museum, MuseumWing.PEACE);
		winMgr.ShowArtifactInventoryWin();
		Click(ArtifactJobsTests.FirstSlot().gameObject);
		Click(winMgr.artifactWin.contextButton);
		// Waits up to 20 for the first artifact to be reported active before the second is
		// crafted, and the second stays in the inventory.
		Assert.True(RunUntil(() => main.pm.sm.IsArtifactActive(shown), 20));
		Artifact kept = ArtifactJobsTests.Craft(main);

		SaveAndStartAgain(main, problems);

		Artifact inventory = Assert.Single(main.pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL));
		Assert.Equal(kept.id, inventory.id);
		Assert.Equal(kept.displayName, inventory.displayName);
		Assert.Equal(5, inventory.modifiers.Count);
		Artifact active = Assert.Single(main.pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL));
		Assert.Equal(shown.id, active.id);
		Assert.Equal(before + buff.GetAmount(), main.pm.GetTotalStat(buff.tag));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// The player's base as the server keeps it, asked as the player (a session of his own).
	static JsonObject StoredObject(int userId, int uniqueId)
	{
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			// Each call posts the JSON body as a form field named data, blocks on Result for the
			// reply, and parses the reply as a JSON object.
			Func<string, string, JsonObject> post = (path, body) => (JsonObject)JsonNode.Parse(http.PostAsync(server + path, new System.Net.Http.StringContent("data=" + body)).Result.Content.ReadAsStringAsync().Result);
			string session = (string)post("player/login", "{\"userId\":" + userId + "}")["session_id"];
			foreach (JsonNode entity in (JsonArray)post("objects/get?session_id=" + session, "{}")["data"]["objects"])
			{
				if ((int)entity["uniqueId"] == uniqueId)
				{
					// Returns the data of the first component of the matching entity; when no
					// entity has that uniqueId the method returns null.
					return (JsonObject)entity["components"][0]["data"];
				}
			}
			return null;
		}
	}

	[Fact]
	public void LeavingTheGameSavesItAndSchedulesAReminderOfTheUpgradeUnderWayThatComingBackTakesOff()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// The player asks for reminders of upgrades in the settings' notification window.
		NotificationSettingsSlotController upgrades = SupplyBoxAndLeaderboardJobsTests.NotificationCategories().Find(c => c.categoryTitle.text == "Upgrades and Research");
		Click(upgrades.notifButton);
		Assert.True(upgrades.checkMark.activeSelf);
		Click(WinMgr.GetInstance().notificationSettingsWin.closeButton);
		WinMgr.GetInstance().settingsWin.closeButton.GetComponent<InputHandler>().ProcessClicks();
		EntityController townHall = main.tagQuery.GetOne(TagEnum.town_hall);
		townHall.LevelUp();
		main.pm.SimAdd(TagEnum.GOLD, townHall.GetUpgradeAmount(false));
		WinMgr.GetInstance().ShowUpgradeWin(townHall);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		// The job must take more than an hour, and the reminder's lower bound below relies on
		// that.
		Assert.True(townHall.GetJobTimeLeft() > 3600);
		// Earlier notifications are cleared so that only those scheduled by the pause are looked
		// at.
		CALLALIONotifications.Scheduled.Clear();

		// The phone's player pauses the game as the player leaves it; the saves go out before their own delay.
		EngineHost.SetApplicationPaused(true);
		RunUntil(() => false, 1);

		CALLALIONotifications.Notification reminder = new List<CALLALIONotifications.Notification>(CALLALIONotifications.Scheduled.Values).Find(n => n.subtitle == "Your Town Center has finished upgrading.");
		Assert.NotNull(reminder);
		// The cast truncates the time left, so 1 is added to keep a delay that was rounded up
		// within range: with 3700.6 left, the upper bound is 3701.
		Assert.InRange(reminder.secondsFromNow, 3600, (int)townHall.GetJobTimeLeft() + 1);
		Assert.True((bool)StoredObject(main.pm.id.id, townHall.uniqueId)["upgrade"]["upgrading"]);

		EngineHost.SetApplicationPaused(false);
		Assert.Empty(CALLALIONotifications.Scheduled);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// The player harvests a farm; the save reaches the server, and the player sets the phone to a language that writes a
	// decimal comma before the game starts again.
	[Fact]
	public void AFarmHarvestedGoesOnFillingAfterTheGameStartsAgainUnderALocaleWithADecimalComma()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);
		int farmId = farm.uniqueId;
		PassTime(main, 4 * 3600);
		main.GameInput.OnHomeObjectTap(farm);
		EngineHost.RunFrames(5);
		Assert.False(farm.CanHarvest());
		// The save is done by hand rather than through SaveAndStartAgain, so the culture can
		// change between the save and the reset.
		main.SavePlayerState();
		RunUntil(() => false, 1);
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma, so the reset must read the save back under that
		// culture.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			main.SoftReset();
			Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
			farm = new List<EntityController>(main.tagQuery.Get(TagEnum.food_mine)).Find(f => f.uniqueId == farmId);
			PassTime(main, 4 * 3600);
			Assert.True(farm.CanHarvest());
		}
		finally
		{
			// Restoring the culture in finally means a failed assertion does not leave later code
			// in the process running under de-DE.
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
