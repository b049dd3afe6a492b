using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Live data from the game config and the server: the traveling merchant at home, the event above the
/// portrait, the crown passes at the crown dock and the daily video prizes.
/// </summary>
public class LiveDataJobsTests
{
	static string GlobalMessageText()
	{
		return WinMgr.GetInstance().globalMessageWin.GetComponentInChildren<UILabel>().text;
	}

	[Fact]
	public void TheMerchantAtHomeTradesFoodForGoldOnceAndTheServerKeepsTheSlotSoldOut()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		EngineHost.RunFrames(10);
		EntityController merchant = main.tagQuery.GetOne(TagEnum.traveling_merchant);
		Assert.NotNull(merchant);
		Assert.Equal(-8f, merchant.isobody.position.x);
		Assert.Equal(-23f, merchant.isobody.position.y);
		Assert.False(merchant.display.IsHidden());
		Assert.True(Util.BuildingPlacementAllowed(merchant));
		// A new visit: the merchant carries its pick until the player has seen him.
		Assert.False(main.pm.HasSeenCurrentTravelingMerchant);
		Assert.True(merchant.ShouldHarvestOnTap());

		// A double tap: the first takes his pick (EntityController.DoHarvest shows the window).
		main.GameInput.OnHomeObjectTap(merchant);
		main.GameInput.OnHomeObjectTap(merchant);
		EngineHost.RunFrames(5);
		TravelingMerchantWinController window = WinMgr.GetInstance().TravelingMerchantWin;
		Assert.True(window.gameObject.activeSelf, string.Join("\n", problems));
		Assert.True(main.pm.HasSeenCurrentTravelingMerchant);
		Assert.False(merchant.ShouldHarvestOnTap());
		TravelingMerchantSlotController[] slots = window.saleGrid.GetComponentsInChildren<TravelingMerchantSlotController>(false);
		Assert.Equal(3, slots.Length);
		main.pm.SimAdd(TagEnum.GOLD, 300);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);

		Click(slots[0].tradeButton);
		Click(WinMgr.GetInstance().okCancelWin.doButton);
		Assert.True(RunUntil(() => Main.gameConfig.travelingMerchantConfig.GetSaleItem(1).numPurchased == 1, 10), string.Join("\n", problems));
		Assert.Equal(gold - 300, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(food + 500, main.pm.GetTotalStat(TagEnum.FOOD));

		// The slot sells one: a second trade is refused and costs nothing.
		main.pm.SimAdd(TagEnum.GOLD, 300);
		slots = window.saleGrid.GetComponentsInChildren<TravelingMerchantSlotController>(false);
		Click(slots[0].tradeButton);
		Assert.Equal(string.Format(main.miscMessagesMgr.GetWithLoc("traveling_merchant_too_many"), WinMgr.GetDisplayNameTextOnly("FOOD", 0)), GlobalMessageText());
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		Click(window.closeButton);
		Assert.False(window.gameObject.activeSelf);

		// The server keeps the trade: the slot is still sold out when the game starts again.
		ResearchJobsTests.Restart(main, problems);
		Assert.Equal(1, Main.gameConfig.travelingMerchantConfig.GetSaleItem(1).numPurchased);
		Assert.False(main.tagQuery.GetOne(TagEnum.traveling_merchant).display.IsHidden());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void GoldTradedFromTheMerchantCountsAsCollectedGoldAndNotAsFood()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		EngineHost.RunFrames(10);
		EntityController merchant = main.tagQuery.GetOne(TagEnum.traveling_merchant);
		main.GameInput.OnHomeObjectTap(merchant);
		main.GameInput.OnHomeObjectTap(merchant);
		EngineHost.RunFrames(5);
		TravelingMerchantSlotController[] slots = WinMgr.GetInstance().TravelingMerchantWin.saleGrid.GetComponentsInChildren<TravelingMerchantSlotController>(false);
		main.pm.SimAdd(TagEnum.GEMS, 20);
		int gold = main.pm.GetLifetimeQuestStat(TagEnum.event_collect_gold);
		int food = main.pm.GetLifetimeQuestStat(TagEnum.event_collect_food);

		// The second slot sells 1000 gold for 20 crowns; the event's food quest must not move.
		Click(slots[1].tradeButton);
		Click(WinMgr.GetInstance().okCancelWin.doButton);
		Assert.True(RunUntil(() => Main.gameConfig.travelingMerchantConfig.GetSaleItem(2).numPurchased == 1, 10), string.Join("\n", problems));
		Assert.Equal(gold + 1000, main.pm.GetLifetimeQuestStat(TagEnum.event_collect_gold));
		Assert.Equal(food, main.pm.GetLifetimeQuestStat(TagEnum.event_collect_food));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheCrownDocksActionOpensTheCrownPassWindowOnThePassesOnSale()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		EngineHost.RunFrames(10);
		EntityController dock = main.tagQuery.GetOne(TagEnum.crown_dock);

		// A new player's dock shows the crown pass's intro marker: its tap runs the intro, tapped away it is seen.
		GameObject marker = dock.transform.Find("overlay_top_anchor/GuitarPick_FTUE").gameObject;
		Assert.True(marker.activeInHierarchy);
		Click(marker);
		Assert.Equal("CrownPass_Intro", RailsMgr.Instance.RailId);
		Assert.True(WinMgr.GetInstance().talkingHeadsWin.gameObject.activeSelf);
		Click(WinMgr.GetInstance().talkingHeadsWin.continueButton);
		Assert.False(RailsMgr.Instance.IsEnabled());
		Assert.Equal(1, main.pm.GetTotalStat(TagEnum.STAT_FTUE_CROWN_PASS_INTRO));

		// The next tap gives the dock's actions.
		main.GameInput.OnHomeObjectTap(dock);
		EngineHost.RunFrames(5);
		ActionWinController actions = ActionWinController.GetInstance();
		GameObject passAction = null;
		foreach (Transform icon in actions.grid.transform)
		{
			if (icon.GetComponent<ActionIconController>().GetId() == "action_crown_pass")
			{
				passAction = icon.gameObject;
			}
		}
		Click(passAction);

		CrownPassWinController window = WinMgr.GetInstance().crownPassWin;
		Assert.True(window.gameObject.activeSelf, string.Join("\n", problems));
		List<CrownPassTabSlotController> tabs = new List<CrownPassTabSlotController>(window.tabGrid.GetComponentsInChildren<CrownPassTabSlotController>(false)).FindAll(t => t.IsTabSlot());
		Assert.Equal(2, tabs.Count);
		// The passes on sale, the first in priority shown.
		Assert.Equal("Food Pass", tabs[0].saleTitleLabel.text);
		Assert.Equal("Gold Pass", tabs[1].saleTitleLabel.text);
		Assert.Equal("Food Pass", window.titleLabel.text);

		Click(tabs[1].saleSlot);
		Assert.Equal("Gold Pass", window.titleLabel.text);
		Assert.Single(window.instantlyGetGrid.GetComponentsInChildren<RecommendationSlotController>(false));

		// The store stand-in takes no payment: the pass stays unbought and gives nothing.
		int crowns = main.pm.GetTotalStat(TagEnum.GEMS);
		Click(window.buyButton);
		EngineHost.RunFrames(30);
		Assert.Equal(crowns, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.False(main.pm.sm.HasDailyLoginBonus("crown_pass_gold"));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	static GameObject LaypButton(string name)
	{
		return (GameObject)typeof(LAYPWinController).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(WinMgr.GetInstance().laypWin);
	}

	[Fact]
	public void FromTheFifthAgeTheEventButtonOpensTheEventWhoseTiersMoveOnAsTheirQuestsAreDone()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		Assert.True(RunUntil(() => WinMgr.GetInstance().laypWin.IsInitialized, 10));
		EngineHost.RunFrames(5);
		GameObject eventsButton = LaypButton("eventsButton");
		Assert.False(eventsButton.activeSelf);

		// The player ages up to the fifth age through the town hall's upgrades and starts the game again.
		while (main.pm.GetAge() < 5)
		{
			ResearchJobsTests.AgeUp(main);
		}
		ResearchJobsTests.Restart(main, problems);
		Assert.True(RunUntil(() => WinMgr.GetInstance().laypWin.IsInitialized, 10));
		EngineHost.RunFrames(5);
		eventsButton = LaypButton("eventsButton");
		Assert.True(eventsButton.activeSelf, string.Join("\n", problems));

		// The first tap tells of events; tapped away, the next opens the event.
		Click(eventsButton);
		Assert.True(WinMgr.GetInstance().talkingHeadsWin.gameObject.activeSelf);
		Click(WinMgr.GetInstance().talkingHeadsWin.continueButton);
		Click(eventsButton);
		EventWinController window = WinMgr.GetInstance().eventWin;
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("Harvest Festival", window.titleLabel.text);
		Assert.Equal(5, window.tierButtons.Count);
		Assert.Equal("0/1,000", window.tierButtons[0].countLabel.text);
		Assert.Equal("event_button_2_dead", window.tierButtons[1].buttonSprite.spriteName);

		// What the food harvested counts toward the first tier; the player picks the second.
		QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, 1000);
		Click(window.tierButtons[1].gameObject);
		Assert.Equal("event_button_1_done", window.tierButtons[0].buttonSprite.spriteName);
		Assert.Equal("event_button_2_live", window.tierButtons[1].buttonSprite.spriteName);
		Assert.Equal("0/1,000", window.tierButtons[1].countLabel.text);
		Assert.Equal("Collect 1000 gold.", window.questDescLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void FromTheSecondAgeTheDailyVideoButtonListsThePrizesButNoVideoIsThereToWatch()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		Assert.True(RunUntil(() => WinMgr.GetInstance().laypWin.IsInitialized, 10));
		EngineHost.RunFrames(5);
		GameObject videoButton = LaypButton("dailyRewardVidButton");
		Assert.False(videoButton.activeSelf);

		// The videos are for the second age on: the player ages up and starts the game again.
		ResearchJobsTests.AgeUp(main);
		Assert.Equal(2, main.pm.GetAge());
		ResearchJobsTests.Restart(main, problems);
		Assert.True(RunUntil(() => WinMgr.GetInstance().laypWin.IsInitialized, 10));
		EngineHost.RunFrames(5);
		videoButton = LaypButton("dailyRewardVidButton");
		Assert.True(videoButton.activeSelf);

		// The first tap also tells of the daily videos, tapped away.
		Click(videoButton);
		Assert.True(WinMgr.GetInstance().talkingHeadsWin.gameObject.activeSelf);
		Click(WinMgr.GetInstance().talkingHeadsWin.continueButton);
		DailyVideoWinController videos = (DailyVideoWinController)typeof(WinMgr).GetField("m_dailyVideoWin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(WinMgr.GetInstance());
		Assert.True(videos.gameObject.activeSelf);
		VideoRewardSlotController[] prizes = videos.slotGrid.GetComponentsInChildren<VideoRewardSlotController>(false);
		Assert.Equal(2, prizes.Length);
		Assert.True(prizes[0].claimButton.activeSelf);
		Assert.True(prizes[1].lockedState.activeSelf);
		RewardSlotController[] rewards = prizes[0].slotsTable.GetComponentsInChildren<RewardSlotController>(false);
		Assert.Equal(2, rewards.Length);
		Assert.Equal("x250", rewards[0].amountLabel.text);

		// The ad stand-in has no video to show: nothing is won.
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		Click(prizes[0].claimButton);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("video_ad_error"), GlobalMessageText());
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(prizes[0].claimButton.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
