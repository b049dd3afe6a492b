// Stand-in for the engine's player: loads the game assembly, puts its start class Main on a game object, runs frames.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PlayerHost
{
	public static class Program
	{
		// Frames (two seconds) that a paused app runs on before it quits.
		const int PausedFrames = 60;

		public static int Main(string[] args)
		{
			string gamePath = null;
			int frames = -1;
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				if (a == "--game" && i + 1 < args.Length) gamePath = args[++i];
				else if (a == "--frames" && i + 1 < args.Length)
				{
					if (!int.TryParse(args[++i], out frames) || frames < 0)
					{
						Console.Error.WriteLine("Player: --frames needs a number >= 0");
						return 2;
					}
				}
				else if (a == "--help" || a == "-h")
				{
					Console.WriteLine("usage: Player [GAME.dll | --game GAME.dll] [--frames N]");
					return 0;
				}
				else if (!a.StartsWith("--") && gamePath == null) gamePath = a;
				else
				{
					Console.Error.WriteLine("Player: unknown argument " + a);
					return 2;
				}
			}
			if (gamePath == null) gamePath = Path.Combine(AppContext.BaseDirectory, "Game.dll");
			if (!File.Exists(gamePath))
			{
				Console.Error.WriteLine("Player: game assembly not found: " + gamePath);
				return 1;
			}

			Assembly game;
			try
			{
				game = Assembly.LoadFrom(Path.GetFullPath(gamePath));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Player: can't load " + gamePath + ": " + e.Message);
				return 1;
			}

			Type mainType = game.GetType("Main", false);
			if (mainType == null)
			{
				Type[] types;
				try { types = game.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == "Main") { mainType = t; break; }
			}
			if (mainType == null || !typeof(Component).IsAssignableFrom(mainType))
			{
				Console.Error.WriteLine("Player: no component class named Main in " + gamePath);
				return 1;
			}

			GameObject start = new GameObject("Main");
			start.AddComponent(mainType);

			int run = 0;
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while (!EngineHost.QuitRequested && (frames < 0 || run < frames))
			{
				EngineHost.RunFrame();
				run++;
				// Each frame takes its time step of real time, as on the engine's player, so replies from the network come in between frames.
				long ahead = (long)(run * EngineHost.FrameStep * 1000) - clock.ElapsedMilliseconds;
				if (ahead > 0)
					System.Threading.Thread.Sleep((int)ahead);
			}
			// The run ends as a phone's player ends it: the app is paused first and given a moment, as the phone
			// gives it, for what it sends; then one last frame tells the game it quits and keeps the player prefs.
			if (!EngineHost.QuitRequested)
			{
				EngineHost.SetApplicationPaused(true);
				for (int i = 0; i < PausedFrames; i++)
				{
					EngineHost.RunFrame();
					System.Threading.Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				}
				Application.Quit();
				EngineHost.RunFrame();
			}
			return 0;
		}
	}
}
