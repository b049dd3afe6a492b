using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// A battle as the player fights it: started from home, troops dropped as the deploy input drops them, frames run
/// until the battle ends, then back home.
/// </summary>
public class BattleJobsTests
{
	[Fact]
	public void AnAttackFromHomeDestroysTheBaseWinsStarsAndGoesBackHome()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));

		// The campaign window's start, with predefined troops.
		Dictionary<TagEnum, int> grant = new Dictionary<TagEnum, int>();
		grant[TagEnum.soldier] = 30;
		main.troopMgr.GatherTroopsPredefined(grant, new Dictionary<TagEnum, int>(), false);
		main.StartPredefinedSingleplayMapAttack_PredefinedTroops("home", false, null);
		EngineHost.RunFrames(5);
		Assert.True(main.IsInSinglePlayerAttack());
		// The battle window's troop tray shows the army; a tap on a slot picks the troop the taps on the ground drop.
		DeployTroopsWinController tray = WinMgr.GetInstance().GetDeployTroopsWinController();
		Assert.True(tray.gameObject.activeInHierarchy);
		DeployTroopsSlotController soldiers = Array.Find(tray.slotGrid.GetComponentsInChildren<DeployTroopsSlotController>(), s => s.GetTagType() == TagEnum.soldier);
		Assert.Equal(30, soldiers.GetCount());
		Click(soldiers.gameObject);
		Assert.Equal(TagEnum.soldier, main.troopMgr.GetActiveTroopType());
		int buildings = main.tagQuery.Get(TagEnum.building).Count;

		Vector3 spot = new Vector3(-24f, -20f, 0f);
		Assert.Equal(Util.TroopDropResult.CanPlace, Util.CanPlaceTroops(spot));
		// What the deploy input does for each tap on the ground.
		for (int i = 0; i < 30; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = spot;
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
		EngineHost.RunFrames(3);
		Assert.Equal(30, main.battleMgr.GetDeployedTroops().Count);
		Assert.False(main.battleMgr.IsFinishingBattle());

		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		Assert.True(main.battleMgr.GetDamagePercent() >= 50, "damage " + main.battleMgr.GetDamagePercent());
		Assert.True(main.battleMgr.GetBattleTimer() < 180f);
		Assert.True(main.battleMgr.GetVictoryCount() >= 1);
		Assert.Contains(TagEnum.victory_50, main.battleMgr.GetVictoryMessages());
		Assert.True(main.tagQuery.Get(TagEnum.building).Count < buildings || main.battleMgr.GetDamagePercent() > 0);
		Assert.True(WinMgr.GetInstance().battleResultWin.activeSelf);
		// The result window shows one star per victory.
		ResultVictoryStarsController stars = WinMgr.GetInstance().battleResultWin.GetComponent<BattleResultWinController>().resultVictoryStars;
		Assert.Equal(main.battleMgr.GetVictoryCount(), Array.FindAll(stars.m_victoryObjects, o => o.activeSelf).Length);
		// The battle window's damage readout shows what was destroyed.
		EngineHost.RunFrame();
		DamagePercentWinController readout = WinMgr.GetInstance().battleWin.damagePercentWin.GetComponent<DamagePercentWinController>();
		Assert.True(readout.gameObject.activeInHierarchy);
		Assert.Equal(main.battleMgr.GetDamagePercent() + "%", readout.damageLabel.text);

		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		Assert.Single(main.tagQuery.Get(TagEnum.town_hall));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AWonAttacksResultWindowShowsItsGoldAndFoodBonusesWithoutANoneRow()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		main.StartPredefinedSingleplayMapAttack_PredefinedTroops("home", false, null);
		EngineHost.RunFrames(5);
		DropSoldiers(main, 30, new Vector3(-24f, -20f, 0f));
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		Assert.True(main.battleMgr.GetVictoryCount() >= 1);

		UILabel[] titles = WinMgr.GetInstance().battleResultWin.GetComponent<BattleResultWinController>().bonusTitle;
		List<string> shown = new List<string>();
		foreach (UILabel title in titles)
		{
			if (title.gameObject.activeSelf) shown.Add(title.text);
		}
		Assert.Contains(main.miscMessagesMgr.GetWithLoc("battle_results_gold"), shown);
		Assert.Contains(main.miscMessagesMgr.GetWithLoc("battle_results_food"), shown);
		Assert.DoesNotContain(main.miscMessagesMgr.GetWithLoc("battle_results_none"), shown);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
	}

	// As the game opens the battle log: the window shows, its history tab is picked and the log is loaded.
	static AttackHistorySlotController OpenAttackHistory(Main main)
	{
		AttackHistoryWinController win = WinMgr.GetInstance().attackHistoryWin;
		WinMgr.GetInstance().SetActiveAnimated(win.gameObject, true);
		Click(win.historyTabButton);
		win.UpdateUI(true, true);
		Assert.True(win.gameObject.activeSelf);
		Assert.True(win.historyPanel.activeSelf);
		RunUntil(() => win.historyGrid.GetComponentsInChildren<AttackHistorySlotController>().Length > 0, 10);
		AttackHistorySlotController[] slots = win.historyGrid.GetComponentsInChildren<AttackHistorySlotController>();
		return slots.Length > 0 ? slots[0] : null;
	}

	internal static void DropSoldiers(Main main, int count, Vector3 spot)
	{
		Dictionary<TagEnum, int> grant = new Dictionary<TagEnum, int>();
		grant[TagEnum.soldier] = count;
		main.troopMgr.GatherTroopsPredefined(grant, new Dictionary<TagEnum, int>(), false);
		main.troopMgr.SetActiveTroopType(TagEnum.soldier);
		for (int i = 0; i < count; i++)
		{
			TroopRequest request = new TroopRequest();
			request.model = main.troopMgr.RequestActiveTroop();
			request.position = spot;
			main.QueueTroopRequest(request);
			main.pm.OnTroopDeployed(request.model.troopType);
			main.battleMgr.SetPlayerStartAttack();
		}
	}

	[Fact]
	public void ASearchForOpponentsWithNobodyElseOnTheServerAnswersWithNone()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);

		// What the matchmaker does; the server knows no other player, so its list of matches is empty.
		List<PlayerStatusModel> found = null;
		PlayerStatusQuery.FindPeopleToAttack(new List<int>(), GlobalVars.matchmakingLowerStep, GlobalVars.matchmakingUpperStep, delegate(List<PlayerStatusModel> list) { found = list; });
		Assert.True(RunUntil(() => found != null, 10), string.Join("\n", problems));
		Assert.Empty(found);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnAttackOnAnotherPlayerFoundThroughTheServerIsLoggedWithAReplayThatPlaysBackToTheSameResult()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		int defenderId = main.player.id.id;
		// Each player has picked his nation, as the nation window does.
		main.pm.SetNation(TagEnum.GERMANY, true);
		main.SavePlayerState();
		EngineHost.RunFrames(10);

		// A second player starts on this device.
		PlayerPrefs.SetInt("player_id", 0);
		main.SoftReset();
		EngineHost.RunFrame();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		int attackerId = main.player.id.id;
		Assert.NotEqual(defenderId, attackerId);
		main.pm.SetNation(TagEnum.FRANCE, true);

		// What the matchmaker does: ask the server for opponents, then attack the one it picks.
		List<PlayerStatusModel> found = null;
		PlayerStatusQuery.FindPeopleToAttack(new List<int>(), GlobalVars.matchmakingLowerStep, GlobalVars.matchmakingUpperStep, delegate(List<PlayerStatusModel> list) { found = list; });
		Assert.True(RunUntil(() => found != null, 10));
		PlayerStatusModel opponent = found.Find(p => p.playerId.id == defenderId);
		Assert.NotNull(opponent);
		main.StartPlayerAttack(opponent.playerId, opponent.rating_delta, opponent, false, opponent.loss_rating_delta);
		Assert.True(RunUntil(() => main.IsInRealMultiplayerPlayerAttack(), 10), string.Join("\n", problems));
		EngineHost.RunFrames(3);
		// The defender's base comes with his model (his nation, which the replay's result window names).
		Assert.Equal(TagEnum.GERMANY, main.battleMgr.GetDefenderModel().GetNation());
		Assert.True(WinMgr.GetInstance().GetDeployTroopsWinController().gameObject.activeInHierarchy);
		DropSoldiers(main, 30, new Vector3(-24f, -20f, 0f));
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		int damage = main.battleMgr.GetDamagePercent();
		string stars = string.Join(",", main.battleMgr.GetVictoryMessages());
		Assert.True(damage >= 50, "damage " + damage);

		// The server keeps the attack in both players' history, with its replay.
		List<AttackHistoryData> history = null;
		Assert.True(RunUntil(() =>
		{
			if (history == null || history.Count == 0)
			{
				history = null;
				main.GetServer().LoadFullAttackHistory(main.player.id, delegate(List<AttackHistoryData> list) { history = list; });
				EngineHost.RunFrames(10);
			}
			return history != null && history.Count > 0;
		}, 20), string.Join("\n", problems));
		AttackHistoryData ahd = history[0];
		Assert.Equal(defenderId, ahd.attackee.id);
		Assert.Equal(damage, ahd.damage);
		Assert.False(string.IsNullOrEmpty(ahd.replayUrl));

		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));

		// The attack history window lists the attack; its slot's replay button fetches the replay and plays it.
		AttackHistorySlotController slot = OpenAttackHistory(main);
		Assert.NotNull(slot);
		Click(slot.replayButton);
		Assert.True(RunUntil(() => main.IsInReplay(), 10), string.Join("\n", problems));
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		// Played back to its recorded end, the battle comes to the result it had.
		Assert.Equal(damage, main.battleMgr.GetDamagePercent());
		Assert.Equal(stars, string.Join(",", main.battleMgr.GetVictoryMessages()));
		Assert.True(WinMgr.GetInstance().replayResultWin.gameObject.activeSelf);

		// The defender, back on the device, finds the attack in his own log.
		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		PlayerPrefs.SetInt("player_id", defenderId);
		main.SoftReset();
		EngineHost.RunFrame();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		Assert.Equal(defenderId, main.player.id.id);
		Assert.NotNull(OpenAttackHistory(main));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ASoldierRalliedFromAWallOntoADestroyedBuildingLeavesTheWallsOtherAttacker()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		main.StartPredefinedSingleplayMapAttack_PredefinedTroops("home", false, null);
		EngineHost.RunFrames(5);
		DropSoldiers(main, 2, new Vector3(-24f, -20f, 0f));
		EngineHost.RunFrames(3);
		List<EntityController> soldiers = main.battleMgr.GetDeployedTroops();
		EntityController wall = main.tagQuery.GetOne(TagEnum.wall);
		// What a target tactic does: both soldiers turn on the wall.
		soldiers[0].ForceAttackTarget(wall);
		soldiers[1].ForceAttackTarget(wall);
		Assert.True(RunUntil(() => wall.wallAttackerCount == 2, 10));
		EntityController gate = main.tagQuery.GetOne(TagEnum.alliance_gate);
		gate.ApplyAttackDamage(100000f, main.battleMgr.GetAttackerModel());
		EngineHost.RunFrame();
		Assert.True(gate.IsDead());

		// What a decoy's pulse does, on a rally target that is already destroyed.
		soldiers[0].RallyToTarget(gate, delegate { });
		Assert.Equal(1, wall.wallAttackerCount);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
