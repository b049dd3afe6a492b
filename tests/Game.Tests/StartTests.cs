using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core.Enums;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as its users do: the game server's stand-in on this machine, then Main on the start object,
/// frames run until the player is at home.
/// </summary>
public class StartTests
{
	static string RepoRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "Game.csproj")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return dir;
	}

	static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	internal static Main StartAtHome(List<string> problems)
	{
		string root = RepoRoot();
		string work = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
		int port = FreePort();
		Thread server = new Thread(() => GameServerStub.Program.Main(new[] { "--port", port.ToString(), "--state", Path.Combine(work, "server-state"),
			"--files", Path.Combine(root, "data", "bundles"), "--config", Path.Combine(root, "data", "config") }));
		server.IsBackground = true;
		server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("GAME_CDN_URL", "http://127.0.0.1:" + port + "/cdn/");
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(work, "data"));
		Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", Path.Combine(root, "Resources"));
		Thread.Sleep(300);

		// A new process: the selection arrows' static pool of an earlier game goes with its objects.
		MovableArrows.FlushPool();
		EngineHost.Reset();
		// As in a new process, the game's pool of move arrows is empty (an earlier start's were destroyed with its engine).
		((System.Collections.IDictionary)typeof(MovableArrows).GetField("m_arrowPool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		Application.logMessageReceived += (text, stack, type) =>
		{
			if (type == LogType.Exception) problems.Add(text);
		};
		Main main = new GameObject("Main").AddComponent<Main>();
		DateTime until = DateTime.UtcNow.AddSeconds(60);
		while (!main.IsAtPeacefulHome() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
			Thread.Sleep(5);
		}
		return main;
	}

	// What a new player does first: taps through the tutorial's rail to its end (TutorialJobsTests follows it).
	internal static void FinishTheTutorial(Main main)
	{
		DateTime until = DateTime.UtcNow.AddSeconds(10);
		while (!RailsMgr.Instance.IsEnabled() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
		GameObject next = WinMgr.GetInstance().talkingHeadsWin.continueButton;
		UIEventListener.Get(next).onClick(next);
		PickName("Player One");
		while (main.pm.IsInFTUE() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
	}

	// The tutorial asks the new player's name: it is typed into the pick-name window and confirmed.
	internal static PickNameWinController PickName(string name)
	{
		DateTime until = DateTime.UtcNow.AddSeconds(5);
		PickNameWinController pick = null;
		while ((pick == null || !pick.gameObject.activeSelf) && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
			pick = UnityEngine.Object.FindObjectOfType<PickNameWinController>();
		}
		pick.nameInput.value = name;
		pick.okButton.GetComponent<InputHandler>().ProcessClicks();
		return pick;
	}

	// A tap on a button (its click delegate), then the frames that the window's answer takes.
	internal static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(5);
	}

	// Frames run until done() holds or the seconds are up (the server stand-in answers on its own thread).
	internal static bool RunUntil(Func<bool> done, int seconds)
	{
		DateTime until = DateTime.UtcNow.AddSeconds(seconds);
		while (!done() && DateTime.UtcNow < until)
		{
			EngineHost.RunFrame();
		}
		return done();
	}

	// Game time goes on (the player model's time warp), as the jobs' timers read it.
	internal static void PassTime(Main main, double seconds)
	{
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + seconds);
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void TheGameStartsFromMainToThePlayersHome()
	{
		List<string> problems = new List<string>();
		Main main = StartAtHome(problems);

		Assert.True(main.IsAtPeacefulHome(), string.Join("\n", problems));
		Assert.Single(main.tagQuery.Get(TagEnum.town_hall));
		Assert.True(WinMgr.GetInstance().IsHudWinActive());
		int frame = Time.frameCount;
		EngineHost.RunFrames(60);
		Assert.Equal(frame + 60, Time.frameCount);
		Assert.True(main.IsAtPeacefulHome());
		Assert.Empty(problems);
	}
}
