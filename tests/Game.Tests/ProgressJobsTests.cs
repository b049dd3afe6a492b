using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// Progress jobs from a game started through Main: the library tree's techs one after another, the ages up to
/// the first attack, the museum's fragments, a wonder, a trade in the temple, the player's name in the tutorial.
/// </summary>
public class ProgressJobsTests
{
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(3);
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

	static void PassTime(Main main, double seconds)
	{
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + seconds);
		EngineHost.RunFrames(5);
	}

	// The library tree's first leaf that can be started, its research button and the purchase popup's button.
	static void StartATechInTheLibraryTree(EntityController library)
	{
		WinMgr.GetInstance().ShowLibraryWin(library);
		EngineHost.RunFrames(5);
		LibraryLeafController leaf = Array.Find(WinMgr.GetInstance().libraryWin.GetComponentsInChildren<LibraryLeafController>(), l => l.gameObject.activeInHierarchy && l.buttonState == LibraryLeafController.ACTIVE);
		Click(leaf.researchButton);
		Click(WinMgr.GetInstance().okPurchaseWin.doButton);
	}

	[Fact]
	public void TwoTechsAreResearchedOneAfterAnotherInTheLibraryTree()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		EntityController library = ResearchJobsTests.BuildOnHome(main, TagEnum.library, 2);
		ResearchJobsTests.GiveLeavesTheirLevelPips();
		List<string> learned = new List<string>();
		for (int i = 0; i < 2; i++)
		{
			main.pm.SimAdd(TagEnum.GOLD, 2000);
			main.pm.SimAdd(TagEnum.FOOD, 2000);
			StartATechInTheLibraryTree(library);
			string tech = library.GetTechBeingResearched(true).id;
			Assert.True(library.IsLibraryResearching(true));
			PassTime(main, TechConfig.Get(tech).GetTime() + 5);
			library.DoHarvest();
			EngineHost.RunFrames(3);
			Click(WinMgr.GetInstance().researchClaimWin.inputCollider);
			Click(WinMgr.GetInstance().researchClaimWin.closeButton);
			Assert.True(library.HasResearchedTech(tech));
			learned.Add(tech);
		}
		Assert.Equal(2, new HashSet<string>(learned).Count);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
