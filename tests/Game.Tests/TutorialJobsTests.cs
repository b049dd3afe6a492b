using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// The tutorial (rails) of a new player, from a game started through Main, taken as the player takes it.
/// </summary>
public class TutorialJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
	}

	[Fact]
	public void ANewPlayerTapsThroughTheFirstRailAndLeavesTheTutorialWithTheQuestButtonShown()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Assert.True(main.pm.IsInFTUE());
		LAYPWinController layp = WinMgr.GetInstance().laypWin;
		Assert.True(RunUntil(() => layp.IsInitialized, 10), string.Join("\n", problems));
		GameObject questButton = (GameObject)typeof(LAYPWinController).GetField("questButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layp);

		// The first rail's message, with its continue button.
		RailsMgr rails = RailsMgr.Instance;
		Assert.True(RunUntil(() => rails.IsEnabled(), 5));
		Assert.Equal("ftue1", rails.RailId);
		TalkingHeadsController head = WinMgr.GetInstance().talkingHeadsWin;
		Assert.True(head.gameObject.activeSelf);
		Assert.Equal("Welcome to your town! Tap to carry on.", head.textLabel.text);
		Assert.True(head.continueButton.activeSelf);
		EngineHost.RunFrames(2);
		Assert.False(questButton.activeSelf);

		Click(head.continueButton);
		StartTests.PickName("Player One");
		Assert.True(RunUntil(() => !rails.IsEnabled(), 5), string.Join("\n", problems));

		Assert.Null(rails.RailId);
		Assert.False(head.gameObject.activeSelf);
		Assert.False(main.pm.IsInFTUE());
		Assert.Equal(1, main.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED));
		Assert.True(questButton.activeSelf);
		// What the end of the first-time flow puts in the town.
		EngineHost.RunFrames(30);
		Assert.Single(main.tagQuery.Get(TagEnum.museum));
		Assert.Single(main.tagQuery.Get(TagEnum.crown_dock));
		Assert.Empty(problems);
	}
}
