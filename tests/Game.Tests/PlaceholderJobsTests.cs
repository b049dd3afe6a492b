/*
 * Drives a game started by StartTests.StartAtHome through its windows, the way a player's taps
 * would, and checks what the placeholder prefabs and the art and text data produce. A button is
 * pressed either by calling its UIEventListener onClick or by sending it an "OnClick" message.
 * Engine frames are then run so that the windows can react before anything is asserted. Views are
 * reached through SocialJobsTests.Field, and waits use RunUntil. Each test ends by requiring the
 * problems list that StartAtHome reports into to be empty, and prints its entries if it is not.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Jobs that rest on the blank placeholders standing in for the prefabs as the code expects them and on the art and
/// text data, from a game started through Main: the settings closed by their close button, the alliance window's
/// bookmarks tab, an alliance crest chosen, and the windows' texts.
/// </summary>
public class PlaceholderJobsTests
{
	/// <summary>
	/// Calls the button's onClick delegate directly, as a tap would, then runs two frames so that
	/// work the handler leaves to later frames is done before the test looks.
	/// </summary>
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	[Fact]
	public void TheSettingsCloseByTheirCloseButton()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Click(winMgr.hudWin.settingsButton);
		Assert.True(winMgr.settingsWin.gameObject.activeSelf);

		// The close button gets an "OnClick" message rather than the listener call, so its own
		// components handle it; five frames let the window hide.
		winMgr.settingsWin.closeButton.SendMessage("OnClick");
		EngineHost.RunFrames(5);
		Assert.False(winMgr.settingsWin.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ACrestChosenInTheCreateViewIsTheNewAlliancesCrest()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		// Gold equal to the alliance's creation cost is added, so the create button can pay for
		// it.
		main.pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
		Click(winMgr.hudWin.allianceButton);
		Click(SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "createAllianceTab"));
		AllianceCreateController create = SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "createAllianceView").GetComponent<AllianceCreateController>();

		Click(create.chooseCrestButton);
		Transform crests = create.selectCrestController.crestSlotContainer.transform;
		// The picker holds one slot for each crest, so GlobalVars.allianceCrestID is the crest
		// count here; more than two slots guarantees that "AllianceSlot2" exists. Choosing slot 2
		// must show sprite "alliance_crest_2" and must store crest 2 on the new alliance.
		Assert.Equal(GlobalVars.allianceCrestID, crests.childCount);
		Assert.True(GlobalVars.allianceCrestID > 2);
		crests.Find("AllianceSlot2").gameObject.SendMessage("OnClick");
		Click(create.confirmCrestButton);
		Assert.False(create.chooseCrestPanel.gameObject.activeSelf);
		Assert.Equal("alliance_crest_2", create.crestSprite.spriteName);

		create.nameLabel.text = "Iron Wolves";
		Click(create.createButton);
		// GetClanId2 stays at -1 until the player belongs to an alliance, so this waits for the
		// server to confirm the creation.
		Assert.True(RunUntil(() => main.pm.GetClanId2() != -1, 20), string.Join("\n", problems));
		Assert.Equal(2, main.pm.GetAllianceCrest());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnAllianceBookmarkedFromItsMembersShowsInTheBookmarksTab()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// Another player's session founds "Bronze Lions" so that the alliance window has an
		// alliance to suggest; the tutorial is finished first.
		SocialJobsTests.OtherPlayersAlliance(SocialJobsTests.OtherPlayerSession(), "Bronze Lions");
		WinMgr winMgr = WinMgr.GetInstance();
		Click(winMgr.hudWin.allianceButton);
		AllianceViewController view = SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		// Waits until the suggestions have loaded and the window has stopped refreshing before the
		// first slot is taken.
		Assert.True(RunUntil(() => view.suggestedAlliancesSlotContainer.transform.childCount > 0 && !winMgr.AllianceWin.IsRefreshing(), 20), string.Join("\n", problems));
		Click(view.suggestedAlliancesSlotContainer.transform.GetChild(0).gameObject);
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Bronze Lions", 20), string.Join("\n", problems));
		// The bookmark is set on the alliance shown in the view, which must be "Bronze Lions" by
		// now.
		Click(view.bookmarkButton);

		Click(SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "bookmarksTab"));
		GameObject bookmarks = SocialJobsTests.Field<GameObject>(winMgr.AllianceWin, "bookmarksView");
		Assert.True(bookmarks.activeInHierarchy);
		// The bookmarks tab shows its own view and hides the alliance view.
		Assert.False(view.gameObject.activeSelf);
		Transform slots = bookmarks.GetComponent<AllianceBookmarksController>().alliancesSlotContainer.transform;
		Assert.True(RunUntil(() => slots.GetComponentsInChildren<AllianceSlotController>().Length == 1, 20), string.Join("\n", problems));
		// The slot's GameObject carries the alliance's name.
		Assert.Equal("Bronze Lions", slots.GetComponentInChildren<AllianceSlotController>().name);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	// A label still showing the key it was looked up by (lower case words joined by underscores).
	static void AssertNoRawKeys(GameObject window)
	{
		foreach (UILabel label in window.GetComponentsInChildren<UILabel>(true))
		{
			// For example, "settings_title" and "btn_ok_2" match and fail the test, while
			// "Settings" and a single word such as "close" do not match. Inactive labels are
			// checked too, and a null text counts as empty.
			Assert.DoesNotMatch("^[a-z0-9]+(_[a-z0-9]+)+$", label.text ?? string.Empty);
		}
	}

	[Fact]
	public void TheTrainSettingsAllianceAdvisorAndShowMeWindowsShowTextsNotKeys()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		// The train window is opened on the home's barracks directly, not through a tap.
		winMgr.ShowTrainTroops(main.tagQuery.GetOne(TagEnum.barracks));
		EngineHost.RunFrames(5);
		AssertNoRawKeys(winMgr.trainTroopsWin.gameObject);
		Click(winMgr.hudWin.settingsButton);
		AssertNoRawKeys(winMgr.settingsWin.gameObject);
		Click(winMgr.hudWin.allianceButton);
		AssertNoRawKeys(winMgr.AllianceWin.gameObject);
		// The HUD's advisor panel, shown as its button shows it, and the show-me window.
		NGUITools.SetActive(winMgr.hudWin.buildingRecWin, true);
		EngineHost.RunFrames(2);
		AssertNoRawKeys(winMgr.AdvisorWin.gameObject);
		winMgr.ShowShowMeWin(false, false, true);
		EngineHost.RunFrames(5);
		AssertNoRawKeys(winMgr.showMeWin.gameObject);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
