// Stand-in for the engine's player loop: the hook by which a host (the player, the tests) runs frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float DefaultFrameStep = 1f / 30f;

		internal enum Phase
		{
			Start,
			Fixed,
			Update,
			Coroutines,
			Invokes,
			LateUpdate,
			EndOfFrame,
			Outside
		}

		sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public float repeat;
			public bool cancelled;
		}

		struct DestroyEntry
		{
			public Object obj;
			public double due;
		}

		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> s_destroyQueue = new List<DestroyEntry>();
		internal static Phase s_phase = Phase.Outside;
		static double s_fixedTime;
		static bool s_quitSent;

		// Seconds of game time that one frame takes (scaled by Time.timeScale). Reset() sets it back to 1/30 s.
		public static float FrameStep { get; set; } = DefaultFrameStep;

		// Set by Application.Quit.
		public static bool QuitRequested { get; set; }

		internal static void Register(MonoBehaviour mb) { s_behaviours.Add(mb); }
		internal static void Unregister(MonoBehaviour mb) { s_behaviours.Remove(mb); }
		internal static void AddCoroutine(Coroutine co) { s_coroutines.Add(co); }

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			s_invokes.Add(new InvokeEntry { target = target, method = method, due = Time.s_time + Math.Max(0f, delay), repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			foreach (InvokeEntry e in s_invokes)
				if (e.target == (object)target && (method == null || e.method == method)) e.cancelled = true;
			s_invokes.RemoveAll(e => e.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			foreach (InvokeEntry e in s_invokes)
				if (!e.cancelled && e.target == (object)target && (method == null || e.method == method)) return true;
			return false;
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay <= 0f)
			{
				if (obj.m_destroyQueued) return;
				obj.m_destroyQueued = true;
			}
			s_destroyQueue.Add(new DestroyEntry { obj = obj, due = Time.s_time + Math.Max(0f, delay) });
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_started && mb.m_enabled && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy;
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Runs(mb) && Messages.Has(mb, message)) Messages.Call(mb, message);
		}

		static void StepCoroutines(Phase phase)
		{
			s_phase = phase;
			foreach (Coroutine co in s_coroutines.ToArray())
				if (co.Ready(phase)) co.Step(phase);
			s_coroutines.RemoveAll(co => co.m_done);
		}

		// One frame: Start for new behaviours, FixedUpdate (as many fixed steps as the game time asks), Update,
		// coroutines, Invokes, LateUpdate, end-of-frame coroutines, the destroy queue (and, in the frame that asked to
		// quit, OnApplicationQuit and a PlayerPrefs save); then time advances by FrameStep.
		public static void RunFrame()
		{
			s_phase = Phase.Start;
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_started || mb.m_destroyed || !mb.isActiveAndEnabled) continue;
				mb.m_started = true;
				Messages.Call(mb, "Start");
			}

			int guard = 0;
			while (s_fixedTime <= Time.s_time + 1e-9 && guard++ < 1000)
			{
				Time.s_fixedTime = s_fixedTime;
				Time.s_inFixedStep = true;
				s_phase = Phase.Fixed;
				CallAll("FixedUpdate");
				StepCoroutines(Phase.Fixed);
				Time.s_inFixedStep = false;
				s_fixedTime += Math.Max(1e-4, Time.fixedDeltaTime);
			}

			s_phase = Phase.Update;
			CallAll("Update");
			StepCoroutines(Phase.Coroutines);

			s_phase = Phase.Invokes;
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.cancelled || e.due > Time.s_time + 1e-9) continue;
				if (e.target.m_destroyed)
				{
					e.cancelled = true;
					continue;
				}
				if (e.repeat >= 0f) e.due += Math.Max(e.repeat, 1e-4);
				else e.cancelled = true;
				if (e.target.m_gameObject != null && e.target.m_gameObject.activeInHierarchy)
					Messages.Call(e.target, e.method);
			}
			s_invokes.RemoveAll(e => e.cancelled);

			s_phase = Phase.LateUpdate;
			CallAll("LateUpdate");
			StepCoroutines(Phase.EndOfFrame);

			List<DestroyEntry> due = new List<DestroyEntry>();
			foreach (DestroyEntry d in s_destroyQueue)
				if (d.due <= Time.s_time + 1e-9) due.Add(d);
			s_destroyQueue.RemoveAll(d => d.due <= Time.s_time + 1e-9);
			foreach (DestroyEntry d in due)
			{
				try
				{
					if (!d.obj.m_destroyed) d.obj.DestroyNow();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			if (QuitRequested && !s_quitSent)
			{
				// as the engine does when the application quits: tell every behaviour, keep the player prefs
				s_quitSent = true;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (!mb.m_destroyed && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy && Messages.Has(mb, "OnApplicationQuit"))
						Messages.Call(mb, "OnApplicationQuit");
				try
				{
					PlayerPrefs.Save();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			s_phase = Phase.Outside;
			Time.Advance(FrameStep);
		}

		// As the engine does when the application is paused (the player leaves it) or resumed: tells every behaviour
		// of an active object through OnApplicationPause(paused).
		public static void SetApplicationPaused(bool paused)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (!mb.m_destroyed && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy)
					Messages.Send(mb, "OnApplicationPause", paused);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		// Destroys every object, drops coroutines/invokes, and sets time, frame count, FrameStep and QuitRequested back.
		public static void Reset()
		{
			s_phase = Phase.Outside;
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				if (go.m_destroyed || go.transform.m_parent != null) continue;
				try
				{
					go.DestroyNow();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			GameObject.s_all.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			s_fixedTime = 0;
			FrameStep = DefaultFrameStep;
			QuitRequested = false;
			s_quitSent = false;
			Time.ResetTime();
			PlayerPrefs.Reload();
			Resources.ClearCache();
			SceneManagement.SceneManager.ResetState();
		}
	}
}
