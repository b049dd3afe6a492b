/*
 * Each test starts a game at home through StartTests.StartAtHome, which collects any reported
 * problems into a list that the test requires to be empty at the end. Jobs are driven the way the
 * game drives them: window buttons are fired through their UIEventListener, taps go through
 * GameInput, EngineHost steps frames, and PassTime moves the game clock past job timers. Tests
 * that check persistence restart the game through ResearchJobsTests.Restart and then look the
 * entities up again by tag.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Jobs at home, driven as the game's windows and taps drive them, from a game started through Main.
/// </summary>
public class HomeJobsTests
{
	/// <summary>
	/// Fires the button's onClick delegate directly with the button as sender and runs no frames,
	/// so a caller steps frames itself when a window needs a frame to update.
	/// </summary>
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
	}

	// The game's clock moves on as its own time warp moves it (jobs run on the device clock).
	[Fact]
	public void AHouseUpgradedThroughItsUpgradeWindowIsPaidForAndRisesALevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		// Adding exactly the upgrade price makes the purchase affordable whatever the starting
		// balance, and reading the balance afterwards lets the deduction be checked exactly.
		int cost = house.GetUpgradeAmount(false);
		main.pm.SimAdd(TagEnum.GOLD, cost);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		WinMgr.GetInstance().ShowUpgradeWin(house);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		// One frame after the confirm button is enough for the upgrade job to have started.
		EngineHost.RunFrame();

		Assert.True(house.IsUpgrading());
		Assert.Equal(gold - cost, main.pm.GetTotalStat(TagEnum.GOLD));
		// The job's remaining time plus a 5 second margin carries the clock past the end of the
		// upgrade.
		PassTime(main, house.GetJobTimeLeft() + 5);
		Assert.False(house.IsUpgrading());
		Assert.Equal(2, house.GetLevel());
		Assert.Empty(problems);
	}

	[Fact]
	public void ATapOnABuildingSelectsItAndShowsItsNameAndItsActions()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);

		main.GameInput.OnHomeObjectTap(farm);
		// Five frames give the selection time to open the info panel and build the action bar.
		EngineHost.RunFrames(5);

		Assert.Same(farm, main.GameInput.SelectedObject);
		SelectedInfoWinController info = farm.GetOverlayComponent().selectedInfoWin.GetComponent<SelectedInfoWinController>();
		Assert.True(info.gameObject.activeSelf);
		Assert.Contains(farm.GetDisplayName(), info.titleLabel.text);
		ActionWinController actions = ActionWinController.GetInstance();
		Assert.True(actions.gameObject.activeSelf);
		// The action bar's title is the display name followed by the localized level word and the
		// level, 1 for a fresh home's farm.
		Assert.Equal(farm.GetDisplayName() + " (" + main.miscMessagesMgr.GetWithLoc("action_sub_level") + " 1)", actions.titleLabel.text);
		List<ActionIconData> expected = farm.GetActionIconDataList();
		Assert.NotEmpty(expected);
		// The grid's last child is named after the first entry of the action list, so the first
		// action ends up last among the grid's children.
		Assert.Equal(expected[0].title, actions.grid.transform.GetChild(actions.grid.transform.childCount - 1).name);
		Assert.True(WinMgr.GetInstance().hudWin.gameObject.activeSelf);

		// The farm's collect action, from its icon on the action bar.
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		// The farm needs time to fill before its collect action has anything to give.
		PassTime(main, 4 * 3600);
		Transform icon = actions.grid.transform.GetChild(actions.grid.transform.childCount - 1);
		Assert.Equal("action_collect", icon.GetComponent<ActionIconController>().GetId());
		Click(icon.gameObject);
		// The collect handler pays out at once: food rises by the farm's 500 with no frame run
		// after the click.
		Assert.Equal(food + 500, main.pm.GetTotalStat(TagEnum.FOOD));

		main.GameInput.DoUnselect();
		EngineHost.RunFrames(2);
		Assert.Null(main.GameInput.SelectedObject);
		// Unselecting empties the action bar's grid.
		Assert.Equal(0, actions.grid.transform.childCount);
		Assert.Empty(problems);
	}

	// A slow phone runs several fixed steps in one rendered frame while the action bar waits to build its icons.
	[Fact]
	public void ATapOnABuildingOnASlowPhoneShowsEachOfItsActionsOnce()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);
		EngineHost.FrameStep = 0.1f;

		main.GameInput.OnHomeObjectTap(farm);
		EngineHost.RunFrames(5);

		// Each action must have exactly one icon, so the extra fixed steps in each rendered frame
		// must not add duplicates.
		Assert.Equal(farm.GetActionIconDataList().Count, ActionWinController.GetInstance().grid.transform.childCount);
		Assert.Empty(problems);
	}

	[Fact]
	public void ATapOnAFullFarmHarvestsItIntoThePlayersFoodAndEmptiesIt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);
		int food = main.pm.GetTotalStat(TagEnum.FOOD);
		PassTime(main, 4 * 3600);
		// Both checks must hold before the tap so that it harvests rather than selects.
		Assert.True(farm.ShouldHarvestOnTap() && farm.CanHarvest());

		main.GameInput.OnHomeObjectTap(farm);
		EngineHost.RunFrames(5);

		// Four hours fill the level 1 farm's store of 500.
		Assert.Equal(food + 500, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.False(farm.CanHarvest());
		Assert.False(farm.ShouldHarvestOnTap());
		// A harvesting tap leaves nothing selected.
		Assert.Null(main.GameInput.SelectedObject);
		Assert.Empty(problems);
	}

	[Fact]
	public void AnUpgradeIsFinishedWithCrownsFromTheSpeedUpWindow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		main.pm.SimAdd(TagEnum.GOLD, house.GetUpgradeAmount(false));
		WinMgr.GetInstance().ShowUpgradeWin(house);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
		EngineHost.RunFrame();
		Assert.True(house.IsUpgrading());
		// GetBuyThroughCost prices the rest of the upgrade in gems; it must be positive while the
		// job runs, and exactly that many gems are added.
		int cost = house.GetBuyThroughCost();
		Assert.True(cost > 0);
		main.pm.SimAdd(TagEnum.GEMS, cost);
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);

		SpeedableTarget target = new SpeedableTarget();
		target.ec = house;
		// Init is called after ec is set, so it can read the house's job.
		target.Init();
		WinMgr.GetInstance().ShowSpeedUpUseWin(target);
		SpeedUpUseController speedUp = WinMgr.GetInstance().speedUpWin;
		Assert.True(speedUp.gameObject.activeSelf);
		Click(speedUp.finishButton);
		EngineHost.RunFrames(5);

		// Finishing with gems closes the speed-up window and completes the upgrade at once, with
		// no time passed.
		Assert.False(speedUp.gameObject.activeSelf);
		Assert.False(house.IsUpgrading());
		Assert.Equal(2, house.GetLevel());
		Assert.Equal(gems - cost, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Empty(problems);
	}

	[Fact]
	public void TheInfoWindowOfABuildingNamesItAndItsLevelAndClosesAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);

		WinMgr.GetInstance().ShowInfoWin(house);
		EngineHost.RunFrames(3);
		InfoWinController info = WinMgr.GetInstance().infoWin;

		Assert.True(info.gameObject.activeSelf);
		// The info window's title uses the same name and level format as the action bar.
		Assert.Contains(house.GetDisplayName() + " (" + main.miscMessagesMgr.GetWithLoc("action_sub_level") + " 1)", info.titleLabel.text);
		Click(info.closeButton);
		EngineHost.RunFrames(3);
		Assert.False(info.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	[Fact]
	public void TheCameraPansWithADragAndZoomsWithinItsLimits()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		CameraHelper camera = main.GameInput.GetCameraHelper();
		Vector3 position = Camera.main.transform.position;

		// A pan moves the camera by the drag vector in x and y and leaves z alone.
		camera.Pan(new Vector2(2f, -1f));
		camera.OnMouseScrolled(100f);

		Assert.Equal(position + new Vector3(2f, -1f, 0f), Camera.main.transform.position);
		// A scroll of 100 overshoots the limit, so the size is clamped to MIN_ZOOM; scrolling by
		// -1 then raises it by exactly 1.
		Assert.Equal(CameraHelper.MIN_ZOOM, Camera.main.orthographicSize);
		camera.OnMouseScrolled(-1f);
		Assert.Equal(CameraHelper.MIN_ZOOM + 1f, Camera.main.orthographicSize);
		Assert.Empty(problems);
	}

	[Fact]
	public void AFarmBoughtInTheMarketIsPlacedPaidForAndBuilt()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityConfig config = EntityConfig.Get(TagEnum.food_mine);
		// Funding exactly the market price makes the later balance check exact.
		main.pm.SimAdd(config.GetCostType(), config.GetMarketCostAmount());
		int funds = main.pm.GetTotalStat(config.GetCostType());
		// A copy of the farms before the purchase lets the new farm be picked out afterwards as
		// the one that is not in it.
		List<EntityController> farms = new List<EntityController>(main.tagQuery.Get(TagEnum.food_mine));
		WinMgr.GetInstance().ShowMarket();
		MarketWinController market = WinMgr.GetInstance().marketWin;

		// Market slots are found by their tag name under the slot container.
		Click(market.marketSlotContainer.transform.Find("food_mine").gameObject);
		EngineHost.RunFrames(3);

		Assert.False(market.gameObject.activeSelf);
		EntityController farm = new List<EntityController>(main.tagQuery.Get(TagEnum.food_mine)).Find(f => !farms.Contains(f));
		Assert.NotNull(farm);
		Assert.True(Util.BuildingPlacementAllowed(farm));
		// The purchase is only settled through the placement confirmation button, after the new
		// farm has been checked to stand on an allowed spot.
		Click(UnityEngine.Object.FindObjectOfType<PlacementConfirmationController>().ConfirmationButton.gameObject);
		EngineHost.RunFrames(3);

		Assert.Equal(funds - config.GetMarketCostAmount(), main.pm.GetTotalStat(config.GetCostType()));
		Assert.True(farm.IsUpgrading());
		// A bought building starts at level 0 with a build job running and reaches level 1 when
		// that job finishes.
		Assert.Equal(0, farm.GetLevel());
		PassTime(main, farm.GetJobTimeLeft() + 5);
		Assert.Equal(1, farm.GetLevel());
		Assert.Equal(farms.Count + 1, main.tagQuery.Get(TagEnum.food_mine).Count);
		Assert.Empty(problems);
	}

	[Fact]
	public void AHarvestIntoNearlyFullStorageTakesWhatFitsAndTheFarmKeepsTheRest()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController farm = main.tagQuery.GetOne(TagEnum.food_mine);
		int max = main.pm.GetTotalMaxStat(TagEnum.FOOD);
		// Sets food to exactly 200 below the storage maximum, whatever the starting amount.
		main.pm.SimAdd(TagEnum.FOOD, max - 200 - main.pm.GetTotalStat(TagEnum.FOOD));
		PassTime(main, 4 * 3600);

		main.GameInput.OnHomeObjectTap(farm);
		// Only 200 of the farm's 500 fit, so storage reaches max and the full storage stops the
		// farm from being harvested while it keeps the other 300.
		Assert.Equal(max, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.False(farm.CanHarvest());

		main.pm.SimSubtract(TagEnum.FOOD, 1000);
		Assert.True(farm.CanHarvest());
		main.GameInput.OnHomeObjectTap(farm);
		// After 1000 is taken away, storage stands at max - 1000, and the harvest adds the 300
		// left in the farm, giving max - 700.
		Assert.Equal(max - 1000 + 300, main.pm.GetTotalStat(TagEnum.FOOD));
		Assert.Empty(problems);
	}

	[Fact]
	public void TheMoreInfoButtonOfATroopsInfoWindowOpensItsDetails()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(TagEnum.soldier));
		EngineHost.RunFrames(3);
		InfoWinController info = WinMgr.GetInstance().infoWin;
		Assert.True(info.gameObject.activeSelf);
		// A troop's info window shows the more-info button.
		Assert.True(info.moreInfoWin.activeSelf);

		Click(info.moreInfoWin);

		Assert.True(info.detailsWin.gameObject.activeSelf);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("more_info_title"), info.detailsWin.titleLabel.text);
		Click(info.detailsWin.closeButton);
		Assert.False(info.detailsWin.gameObject.activeSelf);
		Assert.Empty(problems);
	}

	[Fact]
	public void ABuildingDraggedToAFreeSpotStaysThereAfterTheGameStartsAgain()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		Vector3 from = house.isobody.position;
		main.GameInput.OnHomeObjectTap(house);
		EngineHost.RunFrames(2);

		Assert.Same(house, main.GameInput.SelectedObject);
		// The finger drags the house along a row until it stands on free ground.
		Vector3 to = from;
		// The drag moves the house one unit along x per step, up to 39 steps, running 10 frames
		// each, and stops at the first spot where placement is allowed; if none turns up, the
		// assertions after the loop fail.
		for (int step = 1; step < 40; step++)
		{
			to = from + new Vector3(step, 0f, 0f);
			main.GameInput.DoMove(to);
			EngineHost.RunFrames(10);
			if (Util.BuildingPlacementAllowed(house)) break;
		}
		Assert.Equal(to, house.isobody.position);
		Assert.True(Util.BuildingPlacementAllowed(house));
		main.GameInput.DoUnselect();
		// Thirty frames after unselecting let the drop settle before the final position is read.
		EngineHost.RunFrames(30);
		Vector3 placed = house.isobody.position;
		Assert.NotEqual(from, placed);
		Assert.Null(main.GameInput.SelectedObject);

		ResearchJobsTests.Restart(main, problems);
		// After the restart the houses are new objects, so they are compared by position.
		List<Vector3> houses = new List<EntityController>(main.tagQuery.Get(TagEnum.house)).ConvertAll(h => h.isobody.position);
		Assert.Contains(placed, houses);
		Assert.DoesNotContain(from, houses);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheMarketRefusesABuildingPastItsLimitOrItsPrice()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityConfig house = EntityConfig.Get(TagEnum.house);
		main.pm.SimAdd(house.GetCostType(), house.GetMarketCostAmount());
		// Precondition: the home already has as many houses as its maximum house stat allows.
		Assert.Equal(main.pm.GetTotalMaxStat(TagEnum.house), main.tagQuery.Get(TagEnum.house).Count);
		int funds = main.pm.GetTotalStat(house.GetCostType());
		WinMgr.GetInstance().ShowMarket();
		MarketWinController market = WinMgr.GetInstance().marketWin;

		// Every house the town hall allows stands already.
		Click(market.marketSlotContainer.transform.Find("house").gameObject);
		EngineHost.RunFrames(3);
		Assert.True(market.gameObject.activeSelf);
		Assert.Equal(main.pm.GetTotalMaxStat(TagEnum.house), main.tagQuery.Get(TagEnum.house).Count);
		Assert.Equal(funds, main.pm.GetTotalStat(house.GetCostType()));
		// A refused building leaves the market open, costs nothing and shows the localized
		// object-limit message.
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("global_object_limit"), WinMgr.GetInstance().globalMessageWin.GetComponentInChildren<UILabel>().text);

		// A second farm is allowed but the player is short of its price: the shortfall is offered for crowns instead.
		EntityConfig farm = EntityConfig.Get(TagEnum.food_mine);
		// Subtracting balance - price + 1 leaves exactly one below the price; for example a
		// balance of 800 and a price of 250 means subtracting 551, which leaves 249.
		main.pm.SimSubtract(farm.GetCostType(), main.pm.GetTotalStat(farm.GetCostType()) - farm.GetMarketCostAmount() + 1);
		int short1 = main.pm.GetTotalStat(farm.GetCostType());
		int farms = main.tagQuery.Get(TagEnum.food_mine).Count;
		Click(market.marketSlotContainer.transform.Find("food_mine").gameObject);
		EngineHost.RunFrames(3);
		Assert.True(market.gameObject.activeSelf);
		Assert.Equal(farms, main.tagQuery.Get(TagEnum.food_mine).Count);
		Assert.Equal(short1, main.pm.GetTotalStat(farm.GetCostType()));
		// The shortfall opens the purchase window instead of building the farm.
		Assert.True(WinMgr.GetInstance().okPurchaseWin.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ADoubleTapOnAWallSelectsItsWholeRowUntilUnselected()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		List<EntityController> walls = new List<EntityController>(main.tagQuery.Get(TagEnum.wall));
		// The test's wall is picked by its x of -14.
		EntityController wall = walls.Find(w => w.isobody.position.x == -14f);
		EngineHost.RunFrames(5);

		main.GameInput.OnHomeObjectTap(wall);
		// Two taps with no frames between them count as a double tap.
		main.GameInput.OnHomeObjectTap(wall);
		EngineHost.RunFrames(2);

		// The home's five walls stand in one row along x.
		Assert.Same(wall, main.GameInput.SelectedObject);
		Assert.True(wall.IsSelectionExpanded());
		Assert.True(walls.TrueForAll(w => wall.IsInExpandedSelection(w)));
		// Every wall of the row is in the expanded selection, and every wall except the tapped one
		// is marked as a child of it.
		Assert.True(walls.FindAll(w => w != wall).TrueForAll(w => w.IsChildInExpandSelection()));

		main.GameInput.DoUnselect();
		Assert.False(wall.IsSelectionExpanded());
		// Unselecting clears the expansion and every wall's child mark.
		Assert.False(walls.Exists(w => w.IsChildInExpandSelection()));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
