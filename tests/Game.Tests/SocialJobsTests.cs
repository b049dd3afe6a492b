using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's social jobs, driven as the game's windows drive them, from a game started through Main: the
/// alliance (create, join, leave and its windows), chat, troop donations, the nation and the account screens.
/// </summary>
public class SocialJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	static bool RunUntil(Func<bool> done, int seconds)
	{
		DateTime until = DateTime.UtcNow.AddSeconds(seconds);
		while (!done() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
		return done();
	}

	static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
	}

	[Fact]
	public void AnAllianceCreatedFromTheAllianceWindowMakesThePlayerItsLeader()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		main.pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		Click(winMgr.hudWin.allianceButton);
		AllianceWinController allianceWin = winMgr.AllianceWin;
		Assert.True(allianceWin.gameObject.activeInHierarchy, string.Join("\n", problems));
		Click(Field<GameObject>(allianceWin, "createAllianceTab"));
		AllianceCreateController create = Field<GameObject>(allianceWin, "createAllianceView").GetComponent<AllianceCreateController>();
		Assert.True(create.gameObject.activeInHierarchy);
		create.nameLabel.text = "Iron Wolves";
		Click(create.createButton);

		Assert.True(RunUntil(() => main.pm.GetClanId2() != -1, 20), string.Join("\n", problems));
		Assert.Equal(AllianceRank.LEADER, main.pm.GetAllianceRank());
		Assert.Equal(gold - GlobalVars.CreateAllianceCost, main.pm.GetTotalStat(TagEnum.GOLD));
		// The window shows the new alliance from the server, with the player in it and free to leave.
		AllianceViewController view = Field<GameObject>(allianceWin, "allianceView").GetComponent<AllianceViewController>();
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Iron Wolves", 20), string.Join("\n", problems));
		Assert.True(view.gameObject.activeInHierarchy);
		Assert.Equal("1", view.alliesLabel.text);
		AllianceSlotController member = view.myAllianceSlotContainer.transform.Find("1").GetComponent<AllianceSlotController>();
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("alliance_rank_leader"), member.memberRankLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
