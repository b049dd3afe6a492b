using System;
using System.Collections.Generic;
using System.Threading;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Jobs a player does from home: a window opened from the HUD, the home kept by the server across a restart,
/// a crown pack tapped in the store.
/// </summary>
public class WindowJobsTests
{
	[Fact]
	public void EachHudButtonOpensItsWindowWhichThenCloses()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		HudWinController hud = winMgr.hudWin;
		// Each window is read through a delegate after its button is clicked, not when the
		// dictionary is built.
		Dictionary<GameObject, Func<GameObject>> windows = new Dictionary<GameObject, Func<GameObject>>
		{
			{ hud.marketButton, () => winMgr.marketWin.gameObject },
			{ hud.allianceButton, () => winMgr.AllianceWin.gameObject },
			{ hud.settingsButton, () => winMgr.settingsWin.gameObject },
		};

		foreach (KeyValuePair<GameObject, Func<GameObject>> pair in windows)
		{
			Click(pair.Key);
			GameObject window = pair.Value();
			// activeInHierarchy on opening, so a window under an inactive parent fails; activeSelf
			// on closing.
			Assert.True(window.activeInHierarchy, window.name);

			// As the player leaves the window (back, or a tap on the world).
			winMgr.CloseUIs();
			// Five frames for the close to take effect before the check.
			EngineHost.RunFrames(5);
			Assert.False(window.activeSelf, window.name);
		}
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheLoadingScreenShowsATipForThePlayersAge()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();

		// As a battle's search opens it.
		winMgr.SetLoadingWinActive(true);
		EngineHost.RunFrames(5);

		List<string> tips = new List<string>();
		foreach (LoadingTipConfig tip in Main.gameConfig.loadingTips)
		{
			tips.Add(tip.GetText());
		}
		// The shown tip must equal the text of one of the configured loading tips.
		Assert.Contains(winMgr.loadingWin.tipLabel.text, tips);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnUpgradedBuildingKeepsItsLevelAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController townHall = main.tagQuery.Get(TagEnum.town_hall)[0];
		int level = townHall.GetLevel();

		townHall.LevelUp();
		ResearchJobsTests.Restart(main, problems);
		// The town hall is looked up again after the restart instead of reusing townHall.
		Assert.Equal(level + 1, main.tagQuery.Get(TagEnum.town_hall)[0].GetLevel());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ACrownPackTappedInTheStoreStaysUnpaid()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		int crowns = main.pm.GetTotalStat(TagEnum.GEMS);
		int paidCrowns = main.pm.GetTotalStat(TagEnum.PAID_GEMS);

		winMgr.ShowMarketCategory("crowns");
		MarketWinController market = winMgr.marketWin;
		Assert.True(market.slotsContainer.activeSelf);
		// Slots are found by object name: in the crowns category the small test crown pack must be
		// shown and the gold slot hidden.
		GameObject pack = market.marketSlotContainer.transform.Find("purchased_crowns_smalltest").gameObject;
		Assert.True(pack.activeSelf);
		Assert.False(market.marketSlotContainer.transform.Find("purchased_gold").gameObject.activeSelf);

		// The billing stand-in answers unpaid: nothing is given, the player is told.
		Click(pack);
		// Thirty frames for the billing answer and the message window to arrive.
		EngineHost.RunFrames(30);

		Assert.Equal(crowns, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Equal(paidCrowns, main.pm.GetTotalStat(TagEnum.PAID_GEMS));
		// The title must be non-empty, or the equality below would pass with two empty strings.
		Assert.False(string.IsNullOrEmpty(main.miscMessagesMgr.GetWithLoc("popup_purchase_fail_title")));
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("popup_purchase_fail_title"), winMgr.globalMessageWin.GetComponentInChildren<UILabel>().text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
