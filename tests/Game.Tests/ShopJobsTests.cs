/*
 * Drives store, promotion and settings windows through WinMgr the way their buttons do, in a game
 * started through StartTests.StartAtHome. Each test checks the player's totals and which windows
 * end up open. Purchases and settings are also checked for being kept, either after a soft reset
 * or in the device's PlayerPrefs.json. Slot picks a store entry by its object name, and every test
 * fails if its problems list gathered anything.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Store, sales and settings jobs, driven as the game's windows drive them, from a game started through Main.
/// </summary>
public class ShopJobsTests
{
	static GameObject Slot(GameObject container, string name)
	{
		// Transform.Find returns null for a missing name, so a wrong entry name fails here with a
		// null reference.
		return container.transform.Find(name).gameObject;
	}

	[Fact]
	public void AGoldPackBoughtWithGemsInTheResourcesWindowGivesTheGoldForTheGemsAndIsKept()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// The test adds 50 gems; the asserts below expect the gold pack to cost 10 of them and to
		// give 250 gold.
		main.pm.SimAdd(TagEnum.GEMS, 50);
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		bool closed = false;

		// What a job short of gold opens.
		WinMgr.GetInstance().ShowPurchaseResources(200, TagEnum.GOLD, delegate { closed = true; });
		ResourcePurchaseWinController win = WinMgr.GetInstance().resourcePurchaseWin;
		Assert.True(win.gameObject.activeInHierarchy);
		// When asked for gold, the window shows the gold pack and hides the food one.
		Assert.True(Slot(win.marketSlotContainer, "purchased_gold").activeSelf);
		Assert.False(Slot(win.marketSlotContainer, "purchased_food").activeSelf);

		Click(Slot(win.marketSlotContainer, "purchased_gold"));
		Assert.Equal(gold + 250, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(gems - 10, main.pm.GetTotalStat(TagEnum.GEMS));

		Click(win.closeButton);
		Assert.False(win.gameObject.activeSelf);
		// Closing the window calls the callback that was handed to ShowPurchaseResources.
		Assert.True(closed);

		// The purchase was saved: once the saves are through, the next start has it.
		for (int i = 0; i < 30; i++)
		{
			// Thirty frames spaced 20 ms apart give the saves about 0.6 s of real time to go out
			// before the reset.
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(20);
		}
		main.SoftReset();
		EngineHost.RunFrame();
		// Waits up to 60 seconds of real time, running one frame every 5 ms, for the reset game to
		// reach its peaceful home.
		DateTime until = DateTime.UtcNow.AddSeconds(60);
		while (!main.IsAtPeacefulHome() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));
		Assert.Equal(gold + 250, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(gems - 10, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void APackTooDearForTheGemsOffersTheCrownStoreInstead()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// Subtracting the current total leaves the player with 0 gems.
		main.pm.SimSubtract(TagEnum.GEMS, main.pm.GetTotalStat(TagEnum.GEMS));
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);
		WinMgr winMgr = WinMgr.GetInstance();
		winMgr.ShowPurchaseResources(200, TagEnum.GOLD, null);

		Click(Slot(winMgr.resourcePurchaseWin.marketSlotContainer, "purchased_gold"));
		// The refused purchase leaves the gold unchanged and raises a popup instead.
		Assert.Equal(gold, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(winMgr.IsOkCancelPopupActive());

		Click(winMgr.okCancelWin.doButton);
		// Accepting that popup opens the crown store.
		Assert.True(winMgr.purchaseCrownWin.gameObject.activeInHierarchy);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("purchase_crowns_title"), winMgr.purchaseCrownWin.titleLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheHudSettingsButtonOpensSettingsWhoseMusicAndSoundTogglesAreKept()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Assert.True(main.player.IsMusicEnabled());
		Assert.True(main.player.IsSoundEnabled());

		Click(winMgr.hudWin.settingsButton);
		SettingsWinController settings = winMgr.settingsWin;
		Assert.True(settings.gameObject.activeInHierarchy);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("settings"), settings.title.text);

		Click(settings.musicButton);
		Click(settings.soundEffectsButton);
		Assert.False(main.player.IsMusicEnabled());
		Assert.False(main.player.IsSoundEnabled());
		// Kept on the device for the next start.
		string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
		// The pattern allows any whitespace after the colon, and both toggles must be stored as 0.
		Assert.Matches("\"music_enabled\":\\s*0", saved);
		Assert.Matches("\"sound_enabled\":\\s*0", saved);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheCreditsButtonInSettingsShowsTheCredits()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		winMgr.ShowSettingsWin();
		Transform grid = winMgr.settingsWin.buttonGrid.transform;
		// Exactly two buttons are expected in the grid.
		Assert.Equal(2, grid.childCount);

		// The second button the settings make, after customer service.
		grid.GetChild(1).gameObject.SendMessage("OnClick");
		EngineHost.RunFrames(5);

		// The credits window replaces the settings window rather than opening over it.
		Assert.False(winMgr.settingsWin.gameObject.activeSelf);
		Assert.True(winMgr.creditsWin.activeInHierarchy);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("credits_title"), winMgr.creditsWin.GetComponent<CreditsWinController>().titleLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AYesNoPopupRunsTheYesActionAndCloses()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		bool yes = false;
		bool no = false;

		winMgr.ShowYesNoPopup("Title", "Body", delegate { yes = true; }, delegate { no = true; });
		Assert.True(winMgr.IsPopupUp());
		Assert.Equal("Body", winMgr.okCancelWin.bodyLabel.text);
		Click(winMgr.okCancelWin.doButton);

		Assert.True(yes);
		// Only the yes action runs, and the popup closes.
		Assert.False(no);
		Assert.False(winMgr.IsPopupUp());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheSpecialDealsViewButtonOpensThePromotionsOnTheDeal()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		SpecialDealWinController deal = winMgr.specialDealWin;
		winMgr.SetActiveAnimated(deal.gameObject, true);

		Click(deal.viewButton);

		Assert.False(deal.gameObject.activeSelf);
		PromoWinController promo = winMgr.promoWin;
		Assert.True(promo.gameObject.activeInHierarchy);
		// The promotion window opens on its special-deal panel, with the sale panel hidden.
		Assert.True(promo.specialDealPanel.activeSelf);
		Assert.False(promo.salePanel.activeSelf);
		Assert.Equal(Main.GetInstance().miscMessagesMgr.GetWithLoc("special_deal_title"), promo.titleLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ASalePromotionOpensOnItsSaleAndCountsAsSeenOnceViewedLongEnough()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Assert.True(main.pm.CanSeePromo());

		// As the show-me window opens a promotion by its hash.
		winMgr.ShowPromoWin(false, -1, false, null, false, null, false, false, null, "crown_sale", true);
		EngineHost.RunFrames(5);
		// Five frames in, the sale does not yet count as seen.
		Assert.True(main.pm.CanSeePromo());
		// The frames needed for the view length are its seconds divided by the frame time,
		// truncated by the cast; the 5 extra frames carry the run past the limit.
		EngineHost.RunFrames((int)(GlobalVars.MultipopViewLengthSec / Time.deltaTime) + 5);

		PromoWinController promo = winMgr.promoWin;
		Assert.True(promo.gameObject.activeInHierarchy);
		Assert.True(promo.salePanel.activeSelf);
		Assert.Equal("crown_sale", promo.GetCurrentPackageId());
		// Once the sale has been viewed long enough, CanSeePromo turns false.
		Assert.False(main.pm.CanSeePromo());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ALanguagePickedInSettingsIsLoadedAndKept()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		winMgr.ShowSettingsWin();
		SettingsWinController settings = winMgr.settingsWin;

		Click(settings.languageButton);
		Assert.True(settings.scrollPanel.activeSelf);
		Transform entries = settings.scrollGrid.transform;
		Assert.Equal(LocMgr.instance.Languages.Count, entries.childCount);
		// Entries are named by their index in LocMgr's language list, so the French entry is found
		// through the index of fr.
		GameObject french = entries.Find(LocMgr.instance.Languages.IndexOf("fr").ToString()).gameObject;
		Assert.Equal("Français", french.transform.Find("TitleLabel").GetComponent<UILabel>().text);

		Click(french);
		Assert.False(settings.scrollPanel.activeSelf);
		// Waits up to 10 seconds of real time for the language loading window to close.
		DateTime until = DateTime.UtcNow.AddSeconds(10);
		while (settings.languageLoadingWin.activeSelf && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
		Assert.False(settings.languageLoadingWin.activeSelf);
		Assert.Equal("fr", LocMgr.instance.Language);
		// The pick is stored in PlayerPrefs under language as well as being set on LocMgr.
		Assert.Equal("fr", PlayerPrefs.GetString("language"));
		Assert.Equal("Paramètres", main.miscMessagesMgr.GetWithLoc("settings"));

		// The language is kept when the game starts again.
		ResearchJobsTests.Restart(main, problems);
		Assert.Equal("fr", LocMgr.instance.Language);
		// Main is fetched again after the restart instead of using the earlier reference.
		Assert.Equal("Paramètres", Main.GetInstance().miscMessagesMgr.GetWithLoc("settings"));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheCustomerServiceButtonInSettingsLeavesSettingsForTheSupportPage()
	{
		List<string> problems = new List<string>();
		StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		winMgr.ShowSettingsWin();
		// The first button of the settings grid is identified as customer service through its
		// localized label.
		GameObject button = winMgr.settingsWin.buttonGrid.transform.GetChild(0).gameObject;
		Assert.Equal(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_customer_service"), button.transform.Find("Animation/TitleLabel").GetComponent<UILabel>().text);

		button.SendMessage("OnClick");
		EngineHost.RunFrames(5);

		// Only the closing of the settings window is checked.
		Assert.False(winMgr.settingsWin.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
