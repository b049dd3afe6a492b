using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// Loot in an attack on another player: what his storages hold can be looted, a destroyed storage gives its loot to
/// the attacker, the result window shows it, the attacker has it at home and the defender has lost it.
/// </summary>
public class LootJobsTests
{
	[Fact]
	public void AnAttackerWhoDestroysTheDefendersGoldStorageTakesItsLootHome()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		int defenderId = main.player.id.id;
		// The defender's storages hold gold, saved with his base.
		main.pm.SimAdd(TagEnum.GOLD, main.pm.GetTotalMaxStat(TagEnum.GOLD) - main.pm.GetTotalStat(TagEnum.GOLD));
		int defenderGold = main.pm.GetTotalStat(TagEnum.GOLD);
		Assert.True(defenderGold > 0);
		main.SavePlayerState();
		EngineHost.RunFrames(10);

		// A second player starts on this device and attacks him.
		PlayerPrefs.SetInt("player_id", 0);
		main.SoftReset();
		EngineHost.RunFrame();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		Assert.NotEqual(defenderId, main.player.id.id);
		int goldBefore = main.pm.GetTotalStat(TagEnum.GOLD);
		List<PlayerStatusModel> found = null;
		PlayerStatusQuery.FindPeopleToAttack(new List<int>(), GlobalVars.matchmakingLowerStep, GlobalVars.matchmakingUpperStep, delegate(List<PlayerStatusModel> list) { found = list; });
		Assert.True(RunUntil(() => found != null, 10));
		PlayerStatusModel opponent = found.Find(p => p.playerId.id == defenderId);
		main.StartPlayerAttack(opponent.playerId, opponent.rating_delta, opponent, false, opponent.loss_rating_delta);
		Assert.True(RunUntil(() => main.IsInRealMultiplayerPlayerAttack(), 10), string.Join("\n", problems));
		EngineHost.RunFrames(3);
		// Away from home the attacker still has what his storages held.
		Assert.Equal(goldBefore, main.pm.GetTotalStat(TagEnum.GOLD));
		EntityController storage = main.tagQuery.Get(TagEnum.gold_storage)[0];
		int lootable = storage.GetAvailableBattleResources(TagEnum.GOLD);
		Assert.Equal(storage.GetGoldAvailable() * GlobalVars.LOOT_PERCENT_STORAGE / 100, lootable);
		Assert.True(lootable > 0);

		BattleJobsTests.DropSoldiers(main, 30, new Vector3(-24f, -20f, 0f));
		Assert.True(RunUntil(() => main.battleMgr.IsFinishingBattle(), 60));
		int looted = main.pm.GetResourceLooted(TagEnum.GOLD);
		// The storage fell: all its loot is the attacker's.
		Assert.True(storage.IsDead());
		Assert.Equal(0, storage.GetAvailableBattleResources(TagEnum.GOLD));
		Assert.True(looted >= lootable, "looted " + looted);
		Assert.Equal(goldBefore + looted, main.pm.GetTotalStat(TagEnum.GOLD));

		// The result window counts the loot up to what was taken.
		Assert.True(RunUntil(() => WinMgr.GetInstance().battleResultWin.activeSelf, 20), string.Join("\n", problems));
		BattleResultWinController result = WinMgr.GetInstance().battleResultWin.GetComponent<BattleResultWinController>();
		string shown = UIMarkup.GetResourceTextIcon(TagEnum.GOLDLARGE) + NumericFormatter.ToDelimitedString(looted);
		Assert.True(RunUntil(() => result.goldLabel.text == shown, 10), result.goldLabel.text);

		// Back home, the loot is in his storages.
		main.GoHomeFromBattle();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 30));
		Assert.Equal(Math.Min(goldBefore + looted, main.pm.GetTotalMaxStat(TagEnum.GOLD)), main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(main.pm.GetTotalStat(TagEnum.GOLD) > goldBefore);

		// The defender starts his game again: his storages lost what was looted.
		PlayerPrefs.SetInt("player_id", defenderId);
		main.SoftReset();
		EngineHost.RunFrame();
		Assert.True(RunUntil(() => main.IsAtPeacefulHome(), 60), string.Join("\n", problems));
		Assert.Equal(defenderId, main.player.id.id);
		Assert.Equal(defenderGold - looted, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
