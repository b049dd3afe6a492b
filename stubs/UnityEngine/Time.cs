// Stand-in for the engine's Time: simulated game time advanced by EngineHost frame by frame.
using System.Diagnostics;

namespace UnityEngine
{
	public class Time
	{
		internal static double s_time;
		internal static double s_unscaledTime;
		internal static double s_fixedTime;
		internal static bool s_inFixedStep;
		static int s_frameCount;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;
		static float s_lastStep = EngineHost.DefaultFrameStep;
		static Stopwatch s_clock = Stopwatch.StartNew();

		public static float time { get { return s_inFixedStep ? (float)s_fixedTime : (float)s_time; } }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)s_time; } }
		public static float fixedTime { get { return (float)s_fixedTime; } }
		public static float fixedUnscaledTime { get { return (float)s_fixedTime; } }
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : EngineHost.FrameStep * s_timeScale; } }
		public static float unscaledDeltaTime { get { return EngineHost.FrameStep; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static int renderedFrameCount { get { return s_frameCount; } }
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
		public static bool inFixedTimeStep { get { return s_inFixedStep; } }
		public static int captureFramerate { get; set; }
		/// <summary>
		/// Not read by deltaTime here, unlike Unity, which never lets a frame's deltaTime exceed
		/// this value.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value; }
		}

		internal static void Advance(float step)
		{
			s_lastStep = step;
			s_time += step * s_timeScale;
			s_unscaledTime += step;
			s_frameCount++;
		}

		internal static void ResetTime()
		{
			s_time = 0;
			s_unscaledTime = 0;
			s_fixedTime = 0;
			s_inFixedStep = false;
			s_frameCount = 0;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_lastStep = EngineHost.FrameStep;
			s_clock = Stopwatch.StartNew();
		}
	}
}
