/*
 * Each test starts a game at home with StartTests.StartAtHome and a problems list that gathers
 * errors. It then presses the same buttons a player would, and checks stats, the inventory and
 * which windows are open. Craft pays for one artifact and crafts it through the inventory and
 * craft windows. GiveMuseum places a museum at level 1, and FirstSlot finds the first inventory
 * slot that can be clicked. Craft has to run before FirstSlot can find anything, and effects that
 * take frames are awaited with RunUntil. Each test ends by asserting that the problems list is
 * empty.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Artifact jobs as the museum's windows drive them, from a game started through Main: crafting, the inventory,
/// an artifact's window, breaking, levelling and upgrading, placing one on display.
/// </summary>
public class ArtifactJobsTests
{
	static List<Artifact> Inventory(Main main)
	{
		// ALL is passed for category, region and wing, so the list is unfiltered. Tests count it
		// before and after a job to see an artifact arrive or leave.
		return main.pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL);
	}

	// The inventory's craft button, then the craft window's single craft, paid in supplies.
	internal static Artifact Craft(Main main)
	{
		WinMgr winMgr = WinMgr.GetInstance();
		// The count is taken first so the wait below sees the new artifact even when the inventory
		// already holds some. The swap tests call Craft twice.
		int before = Inventory(main).Count;
		// The first craftable category's cost is added in supplies, so the craft can be paid for
		// whatever the game held before.
		main.pm.sm.SimAdd(TagEnum.ARTIFACT_SUPPLIES, Main.gameConfig.artifactCraftingConfig.craftableCategories[0].cost);
		winMgr.ShowArtifactInventoryWin();
		Click(winMgr.artifactInventoryWin.craftButton);
		// The random-craft slot is found by its object name, btn_craft_random, in the craft
		// window's grid. Renaming that object makes Find return null here.
		GameObject single = winMgr.craftArtifactWin.grid.transform.Find("btn_craft_random").GetComponent<CraftArtifactWinSlotController>().craftButton;
		Click(single);
		// Crafting finishes over frames, so the wait fails the assert instead of returning before
		// the artifact lands.
		Assert.True(RunUntil(() => Inventory(main).Count > before, 20));
		Click(winMgr.craftArtifactWin.backButton);
		// The last entry is taken as the new artifact, which relies on crafted artifacts being
		// appended at the end of the list.
		return Inventory(main)[Inventory(main).Count - 1];
	}

	// A museum given as a tutorial rail's create step gives a building: at a free spot, into the simulation.
	internal static EntityController GiveMuseum(Main main)
	{
		// The entity is built from its config tag only; the steps below place it, show it and add
		// it to the game.
		EntityController museum = GameObjectFactory.CreateEntityByConfig(TagEnum.museum, main.pm);
		Vector3 spot;
		// Looks for a spot where the museum can be placed, starting from the origin, with 20
		// passed as the limit.
		Util.FindCanPlaceSpot(museum, out spot, Vector3.zero, 20);
		museum.ForcePosition(spot);
		museum.display.FadeIn();
		// The position is marked for persistence; the restart test later finds this museum again
		// by its unique id.
		museum.isobody.MarkPositionSafeForPersistence();
		// It is both added to the simulation and inserted as an entity, and the five frames that
		// follow let that settle before LevelUp.
		main.AddToSimulation(museum);
		main.InsertEntity(museum);
		EngineHost.RunFrames(5);
		// Its construction done, it stands at level 1.
		museum.LevelUp();
		EngineHost.RunFrames(5);
		// Level exactly 1 is what the intro-marker test relies on after a restart.
		Assert.Equal(1, museum.GetLevel());
		return museum;
	}

	// The inventory's first shown artifact place (a column holds two).
	internal static ArtifactInventorySlotController FirstSlot()
	{
		// Cells are walked in child order. Each cell is a duo of a top and a bottom slot, and only
		// the top slot is considered.
		foreach (Transform cell in WinMgr.GetInstance().artifactInventoryWin.artifactGrid.transform)
		{
			ArtifactInventoryDuoController duo = cell.GetComponent<ArtifactInventoryDuoController>();
			// A cell counts only when it is active and its top slot has a click handler, which
			// skips cells with nothing to click.
			if (cell.gameObject.activeSelf && duo != null && UIEventListener.Get(duo.topSlot.gameObject).onClick != null)
			{
				return duo.topSlot;
			}
		}
		// When no cell qualifies this returns null, and callers that click the result then throw.
		return null;
	}

	[Fact]
	public void AnArtifactCraftedFromTheInventoryIsPaidForAndJoinsIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		// The cost is read from config, so the test still holds if the first category's price
		// changes.
		int cost = Main.gameConfig.artifactCraftingConfig.craftableCategories[0].cost;
		main.pm.sm.SimAdd(TagEnum.ARTIFACT_SUPPLIES, cost);
		// The balance is read after the grant, so the check below measures only what the craft
		// took.
		int supplies = main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES);

		winMgr.ShowArtifactInventoryWin();
		Click(winMgr.artifactInventoryWin.craftButton);
		// The craft button has to open the craft window, because the random-craft button is looked
		// up inside it.
		Assert.True(winMgr.IsCraftArtifactWinActive());
		Click(winMgr.craftArtifactWin.grid.transform.Find("btn_craft_random").GetComponent<CraftArtifactWinSlotController>().craftButton);

		// A new game starts with no artifacts, so a count of exactly 1 means the one craft landed.
		Assert.True(RunUntil(() => Inventory(main).Count == 1, 20), string.Join("\n", problems));
		// For example, with 40 supplies and a cost of 25, the balance must read 15.
		Assert.Equal(supplies - cost, main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES));
		Artifact artifact = Inventory(main)[0];
		// A crafted artifact must carry exactly five modifiers.
		Assert.Equal(5, artifact.modifiers.Count);
		Assert.False(string.IsNullOrEmpty(artifact.displayName));
		Assert.True(winMgr.craftArtifactAnimWin.gameObject.activeSelf);
		// The craft animation shows each of its modifiers.
		Assert.All(winMgr.craftArtifactAnimWin.modifiers, label => Assert.False(string.IsNullOrEmpty(label.text)));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactTappedInTheInventoryOpensItsWindowAndItsCloseButtonHidesIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		// Only the museum's presence is needed here; the returned controller is discarded.
		GiveMuseum(main);
		winMgr.ShowArtifactInventoryWin();

		Click(FirstSlot().gameObject);
		Assert.True(winMgr.IsArtifactWinActive());
		// With a single artifact in the inventory, the first slot must be that artifact, so the
		// title equals its display name.
		Assert.Equal(artifact.displayName, winMgr.artifactWin.titleLabel.text);

		Click(winMgr.artifactWin.closeButton);
		Assert.False(winMgr.IsArtifactWinActive());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactBrokenInTheInventoryLeavesItAndPaysFragmentsAndBlueprints()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		// Balances are taken before breaking, so the payouts can be checked as differences.
		int fragments = main.pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT);
		int blueprints = main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		winMgr.ShowArtifactInventoryWin();
		ArtifactInventoryWinController inventory = winMgr.artifactInventoryWin;

		// Breaking is a selection mode. The break button enters it, slot clicks mark artifacts,
		// and the done button followed by the dialog's do button carries it out.
		Click(inventory.breakButton);
		Assert.True(inventory.IsBreakMode());
		Click(FirstSlot().gameObject);
		Assert.True(inventory.IsArtifactSlatedForBreaking(artifact));
		Click(inventory.breakDoneButton);
		Click(winMgr.okCancelWin.doButton);

		Assert.True(RunUntil(() => Inventory(main).Count == 0, 20), string.Join("\n", problems));
		// Break mode has to end once the break completes.
		Assert.False(inventory.IsBreakMode());
		// A renown of zero would let the fragment check pass with no payout, so it is ruled out
		// first.
		Assert.True(artifact.renown > 0);
		// For example, 10 fragments before and a renown of 3 must read 13 after the break.
		Assert.Equal(fragments + artifact.renown, main.pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT));
		// Blueprints grow by the artifact's worth passed through
		// GetModifiedArtifactBlueprintWorth, not by the raw worth.
		Assert.Equal(blueprints + Util.GetModifiedArtifactBlueprintWorth(artifact.worth), main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactsFirstBreakFromItsWindowShowsItsTutorialAndTheNextBreaksIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// The main tutorial is finished first, so the rail checked below is the break tutorial's.
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		int fragments = main.pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT);
		winMgr.ShowArtifactInventoryWin();
		Click(FirstSlot().gameObject);

		// The first press only starts the Artifact_BreakSingle rail and shows its talking head;
		// nothing is broken yet.
		Click(winMgr.artifactWin.breakDownButton);
		Assert.Equal("Artifact_BreakSingle", RailsMgr.Instance.RailId);
		Assert.True(winMgr.talkingHeadsWin.gameObject.activeSelf);
		Click(winMgr.talkingHeadsWin.continueButton);
		// The second press, after the message is continued, opens the confirm dialog that carries
		// out the break.
		Click(winMgr.artifactWin.breakDownButton);
		Click(winMgr.okCancelWin.doButton);

		Assert.True(RunUntil(() => Inventory(main).Count == 0, 20), string.Join("\n", problems));
		Assert.Equal(fragments + artifact.renown, main.pm.GetTotalStat(TagEnum.MYSTERIOUS_FRAGMENT));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactPlacedInTheMuseumFromItsWindowLeavesTheInventoryAndItsBuffApplies()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		EntityController museum = GiveMuseum(main);
		// The first modifier is the sample buff, and its stat total is read before placing so the
		// rise can be checked.
		ArtifactModifier buff = artifact.modifiers[0];
		int before = main.pm.GetTotalStat(buff.tag);
		// With the museum window open on the PEACE wing, the artifact window's context button
		// places the artifact on display.
		winMgr.ShowMuseumWin(museum, MuseumWing.PEACE);
		winMgr.ShowArtifactInventoryWin();
		Click(FirstSlot().gameObject);

		Click(winMgr.artifactWin.contextButton);

		Assert.True(RunUntil(() => Inventory(main).Count == 0, 20), string.Join("\n", problems));
		Assert.True(main.pm.sm.IsArtifactActive(artifact));
		// For example, a stat of 100 and a modifier amount of 5 must read 105 once the artifact is
		// active.
		Assert.Equal(before + buff.GetAmount(), main.pm.GetTotalStat(buff.tag));
		Assert.False(winMgr.IsArtifactWinActive());
		// As the only exhibit, this artifact's renown is what the museum window's label shows.
		Assert.Equal(artifact.renown.ToString(), winMgr.museumWin.renownLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactsQualityUpgradeIsPaidInSuppliesAndFinishedWithCrownsRaisesItsQuality()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		GiveMuseum(main);
		ArtifactQuality quality = artifact.quality;
		// The upgrade's shard cost is granted in supplies on top of whatever the game already
		// holds.
		main.pm.sm.SimAdd(TagEnum.ARTIFACT_SUPPLIES, artifact.GetUpgradeShardCost());
		int supplies = main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES);
		winMgr.ShowArtifactInventoryWin();
		Click(FirstSlot().gameObject);

		Click(winMgr.artifactWin.upgradeButton);
		Assert.True(winMgr.upgradeArtifactWin.gameObject.activeSelf);
		// The first upgrade window starts the upgrade tutorial; its message is tapped away.
		Click(winMgr.talkingHeadsWin.continueButton);
		Click(winMgr.upgradeArtifactWin.upgradeButton);
		Assert.True(RunUntil(() => artifact.IsUpgrading(), 20), string.Join("\n", problems));
		// The supplies are paid when the upgrade starts, before it is finished.
		Assert.Equal(supplies - artifact.GetUpgradeShardCost(), main.pm.GetTotalStat(TagEnum.ARTIFACT_SUPPLIES));
		Assert.False(winMgr.upgradeArtifactWin.gameObject.activeSelf);

		// Grants the gems BuyoutCalculator asks for the remaining upgrade time, so finishing early
		// can be paid for.
		main.pm.SimAdd(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(artifact.GetRemainingUpgradeTimeSeconds()));
		Click(winMgr.artifactWin.finishUpgradeButton);
		Click(winMgr.okCancelWin.doButton);
		Assert.True(RunUntil(() => winMgr.IsUpgradeArtifactAnimActive(), 20), string.Join("\n", problems));
		// Quality has to rise by exactly one enum step.
		Assert.Equal(quality + 1, artifact.quality);
		Assert.False(artifact.IsUpgrading());
		// Tapping the animation's input collider dismisses it, and the Museum_ArtifactUpgrade rail
		// follows.
		Click(winMgr.upgradeArtifactAnimWin.inputCollider);
		Assert.Equal("Museum_ArtifactUpgrade", RailsMgr.Instance.RailId);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactSwappedForOneOnDisplayTakesItsPlaceAndTheOtherGoesBackToTheInventory()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact shown = Craft(main);
		EntityController museum = GiveMuseum(main);
		winMgr.ShowMuseumWin(museum, MuseumWing.PEACE);
		// ShowArtifactWin opens the window for a given artifact directly, without going through an
		// inventory slot.
		winMgr.ShowArtifactWin(shown);
		Click(winMgr.artifactWin.contextButton);
		Assert.True(RunUntil(() => main.pm.sm.IsArtifactActive(shown), 20), string.Join("\n", problems));
		Artifact other = Craft(main);
		// That both crafts share a category is asserted here rather than assumed.
		Assert.Equal(shown.category, other.category);

		// The only exhibit of the category is taken, so placing the other opens the swap window.
		winMgr.ShowArtifactWin(other);
		Click(winMgr.artifactWin.contextButton);
		Assert.True(winMgr.artifactSwapWin.gameObject.activeSelf);
		// Exhibit0, found by name, is the swap grid's first exhibit slot, and it holds the shown
		// artifact.
		MuseumExhibitSlotController exhibit = winMgr.artifactSwapWin.artifactGrid.transform.Find("Exhibit0").GetComponent<MuseumExhibitSlotController>();
		// The info button only opens the buffs panel and must not swap, so the panel is checked
		// before the exhibit itself is clicked.
		Click(exhibit.infoButton);
		Assert.True(winMgr.artifactSwapWin.buffsWin.gameObject.activeSelf);
		// The name label wraps the display name in the title colour markup and closes it with
		// UIMarkup.endMarkup.
		Assert.Equal(shown.GetTitleColor() + shown.displayName + UIMarkup.endMarkup, winMgr.artifactSwapWin.buffsWin.nameLabel.text);
		// Clicking the exhibit itself performs the swap.
		Click(exhibit.gameObject);

		Assert.True(RunUntil(() => main.pm.sm.IsArtifactActive(other), 20), string.Join("\n", problems));
		Assert.False(main.pm.sm.IsArtifactActive(shown));
		// The displaced artifact returns to the inventory.
		Assert.Contains(shown, Inventory(main));
		Assert.False(winMgr.artifactSwapWin.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactChosenInTheSelectWindowReplacesTheOneOnDisplay()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact shown = Craft(main);
		EntityController museum = GiveMuseum(main);
		winMgr.ShowMuseumWin(museum, MuseumWing.PEACE);
		winMgr.ShowArtifactWin(shown);
		Click(winMgr.artifactWin.contextButton);
		Assert.True(RunUntil(() => main.pm.sm.IsArtifactActive(shown), 20), string.Join("\n", problems));
		Artifact other = Craft(main);
		Artifact chosen = null;

		// What the museum's exhibit does to change the artifact on display.
		winMgr.ShowArtifactSelectWin(shown, shown.category, MuseumWing.PEACE, delegate(Artifact artifact) { chosen = artifact; });
		EngineHost.RunFrames(5);
		ArtifactSelectWinController select = winMgr.artifactSelectWin;
		foreach (Transform cell in select.artifactGrid.transform)
		{
			// Clicks active, clickable cells one at a time until GetSelected returns other; after
			// that the condition skips the remaining cells.
			if (cell.gameObject.activeSelf && select.GetSelected() != other && UIEventListener.Get(cell.gameObject).onClick != null)
			{
				Click(cell.gameObject);
			}
		}
		Assert.Equal(other, select.GetSelected());
		Click(select.selectButton);

		// Waiting on chosen proves the callback fired with the other artifact.
		Assert.True(RunUntil(() => chosen == other, 20), string.Join("\n", problems));
		Assert.True(main.pm.sm.IsArtifactActive(other));
		Assert.Contains(shown, Inventory(main));
		Assert.False(winMgr.IsArtifactSelectWinActive());
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheInventorysSortMenuSortsByTheChosenOrderAndCloses()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		winMgr.ShowArtifactInventoryWin();
		ArtifactInventoryWinController inventory = winMgr.artifactInventoryWin;
		// The expected label is built from localised messages, so the check does not depend on the
		// language.
		MiscMessageMgr messages = main.miscMessagesMgr;

		Click(inventory.sortButton);
		Assert.True(inventory.sortMenu.gameObject.activeSelf);
		// Its second button sorts by quality, high to low.
		Click(inventory.sortMenu.grid.transform.GetChild(1).gameObject);

		// Picking a sort order must close the menu.
		Assert.False(inventory.sortMenu.gameObject.activeSelf);
		// The artifact_sort format is filled with the localised name looked up under
		// artifact_sort_ plus SORT_QUALITY_HIGH_TO_LOW.
		Assert.Equal(string.Format(messages.GetWithLoc("artifact_sort"), messages.GetWithLoc("artifact_sort_" + ArtifactInventoryWinController.SORT_QUALITY_HIGH_TO_LOW)), inventory.sortLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnArtifactsModifierLevelledUpFromItsWindowIsPaidForAndRisesALevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		WinMgr winMgr = WinMgr.GetInstance();
		Artifact artifact = Craft(main);
		GiveMuseum(main);
		int level = artifact.modifiers[0].level;
		// The artifact decides which resource pays for levelling, and the amount is the first
		// modifier's level cost in that resource.
		TagEnum costType = artifact.GetLevelCostType();
		int cost = artifact.modifiers[0].GetLevelCost(costType);
		// The next level's blueprint cost comes from the levelling config for the current level,
		// and exactly that much is granted.
		int blueprintCost = Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(level);
		main.pm.sm.SimAdd(TagEnum.ARTIFACT_LEVELUP1, blueprintCost);
		winMgr.ShowArtifactInventoryWin();
		Click(FirstSlot().gameObject);

		// The window lists the modifiers last to first: the first modifier's place is the last. The first level-up
		// window opened gives its cost in resources.
		Transform places = winMgr.artifactWin.modSlotContainer.transform;
		// With N modifier places the first modifier is child N-1; with five modifiers it is index
		// 4.
		Click(places.GetChild(places.childCount - 1).GetComponent<ArtifactModifierSlotController>().levelButton);
		Assert.True(winMgr.IsArtifactModLevelUpWinActive());
		int resource = main.pm.GetTotalStat(costType);
		int blueprints = main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		// Only blueprints were granted, so the resource has to be on hand already.
		Assert.True(resource >= cost);
		Click(winMgr.artifactModLevelUpWin.levelUpButton);

		Assert.True(RunUntil(() => artifact.modifiers[0].level == level + 1, 20), string.Join("\n", problems));
		// Both the resource and the blueprints must be paid, each by exactly its cost.
		Assert.Equal(resource - cost, main.pm.GetTotalStat(costType));
		Assert.Equal(blueprints - blueprintCost, main.pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1));
		Assert.False(winMgr.IsArtifactModLevelUpWinActive());
		Assert.True(winMgr.artifactModLevelUpAnimWin.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheArchiveTappedWhileItHoldsItemsOpensItsInventoryWithTheirCounts()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		// The archive is placed the way GiveMuseum places a museum, but without fading in, marking
		// for persistence or levelling up.
		EntityController archive = GameObjectFactory.CreateEntityByConfig(TagEnum.archive, main.pm);
		Vector3 spot;
		Util.FindCanPlaceSpot(archive, out spot, Vector3.zero, 20);
		archive.ForcePosition(spot);
		main.AddToSimulation(archive);
		main.InsertEntity(archive);
		EngineHost.RunFrames(5);
		// What the player's data from the server gives: two speed-ups of level 1 in the archive.
		main.player.SetArchiveInventory(new Dictionary<Consumable, int> { { new Consumable(TagEnum.archive_speedup_generic, 1), 2 } });

		// Holding items makes a tap count as a harvest; DoHarvest is then called directly.
		Assert.True(archive.ShouldHarvestOnTap());
		archive.DoHarvest();
		EngineHost.RunFrames(5);

		// The window is found by type anywhere in the scene.
		ArchiveInventoryWinController win = UnityEngine.Object.FindObjectOfType<ArchiveInventoryWinController>();
		Assert.True(win.gameObject.activeSelf);
		ConsumableSlotController slot = win.slotGrid.GetComponentInChildren<ConsumableSlotController>();
		Assert.NotNull(slot);
		// The amount label is x followed by the count, so two speed-ups show x2.
		Assert.Equal("x2", slot.amountLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ABuiltMuseumsIntroMarkerShowsAfterARestartAndItsTapRunsTheIntroOnceThenTheMuseumOffersItsActions()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		// Only the unique id is kept, and the museum is looked up again by it after each restart.
		int id = GiveMuseum(main).uniqueId;

		// The level-1 museum readies its intro's marker when the game starts again.
		ResearchJobsTests.Restart(main, problems);
		EntityController museum = main.pm.GetObjectByUniqueId(id);
		Assert.True(RunUntil(() => museum.IsFTUEReady(), 5), string.Join("\n", problems));
		EngineHost.RunFrames(2);
		// The marker is found by its path under the museum's overlay_top_anchor.
		GameObject marker = museum.transform.Find("overlay_top_anchor/GuitarPick_FTUE").gameObject;
		Assert.True(marker.activeInHierarchy);
		Click(marker);
		Assert.Equal("Museum_ArtifactInventory", RailsMgr.Instance.RailId);
		Click(WinMgr.GetInstance().talkingHeadsWin.continueButton);
		Assert.True(RunUntil(() => !RailsMgr.Instance.IsEnabled(), 5), string.Join("\n", problems));
		// Running the intro sets STAT_FTUE_MUSEUM to 1 and hides the marker.
		Assert.Equal(1, main.pm.GetTotalStat(TagEnum.STAT_FTUE_MUSEUM));
		Assert.False(marker.activeSelf);

		ResearchJobsTests.Restart(main, problems);
		museum = main.pm.GetObjectByUniqueId(id);
		EngineHost.RunFrames(5);
		// After the second restart the intro is no longer ready, so a tap opens the museum's
		// action menu instead.
		Assert.False(museum.IsFTUEReady());
		main.GameInput.OnHomeObjectTap(museum);
		EngineHost.RunFrames(5);
		List<string> actions = new List<string>();
		foreach (Transform icon in ActionWinController.GetInstance().grid.transform)
		{
			actions.Add(icon.GetComponent<ActionIconController>().GetId());
		}
		Assert.Contains("action_museum", actions);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
