using System;
using System.Collections.Generic;
using System.Threading;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs a player does from home: a window opened from the HUD, the home kept by the server across a restart,
/// a crown pack bought through the store.
/// </summary>
public class WindowJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void TheHudMarketButtonOpensTheMarketAndItsCloseButtonHidesIt()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();

		Click(winMgr.hudWin.marketButton);
		MarketWinController market = winMgr.marketWin;
		Assert.True(market.gameObject.activeInHierarchy);
		Assert.Equal(Main.GetInstance().miscMessagesMgr.GetWithLoc("market_title"), market.titleLabel.text);
		Assert.False(string.IsNullOrEmpty(market.titleLabel.text));

		Click(market.closeButton);
		Assert.False(market.gameObject.activeSelf);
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
		main.SavePlayerState();
		main.SoftReset();
		EngineHost.RunFrame();
		DateTime until = DateTime.UtcNow.AddSeconds(60);
		while (!main.IsAtPeacefulHome() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
			Thread.Sleep(5);
		}

		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));
		Assert.Equal(level + 1, main.tagQuery.Get(TagEnum.town_hall)[0].GetLevel());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ACrownPackBoughtThroughTheStoreStaysUnpaid()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr.GetInstance().ShowMarket();
		int crowns = main.pm.GetTotalStat(TagEnum.GEMS);
		bool paid = false;
		bool failed = false;

		WinMgr.GetInstance().marketWin.itemPurchaser.BeginCashPurchase(0, delegate(string transactionId) { paid = true; }, delegate(bool cancelled) { failed = true; });
		EngineHost.RunFrames(30);

		Assert.True(failed);
		Assert.False(paid);
		Assert.Equal(crowns, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
