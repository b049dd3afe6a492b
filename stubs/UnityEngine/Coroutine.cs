// Stand-in for the engine's coroutines and yield instructions (WaitForSeconds, WaitForEndOfFrame, ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_until;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
			// The deadline is fixed here when the instruction is built, and setting waitTime later
			// does not move it, while Unity takes the deadline from waitTime when the instruction
			// is first checked.
			m_until = Time.realtimeSinceStartup + time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }

		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }

		public override bool keepWaiting { get { return m_predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// This is always true here, and progress is always 1, whatever allowSceneActivation is set
		/// to, unlike Unity, where an operation held back by allowSceneActivation = false stays not
		/// done at progress 0.9.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; }

		public event Action<AsyncOperation> completed
		{
			add { if (value != null) value(this); }
			remove { }
		}
	}

	// A running coroutine: a stack of enumerators (nested ones pushed on top) and what the top one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal string m_methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal bool m_done;
		int m_yieldFrame;
		EngineHost.Phase m_yieldPhase;
		double m_resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_root = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			if (m_done) return;
			m_done = true;
			m_stack.Clear();
			if (m_owner != null) m_owner.m_coroutines.Remove(this);
		}

		// Whether the thing yielded last lets the routine go on in this phase of this frame.
		internal bool Ready(EngineHost.Phase phase)
		{
			if (m_done) return false;
			int frame = Time.frameCount;
			bool later = frame > m_yieldFrame || (frame == m_yieldFrame && phase > m_yieldPhase);
			object w = m_wait;
			if (w is WaitForEndOfFrame) return phase == EngineHost.Phase.EndOfFrame && later;
			if (w is WaitForFixedUpdate) return phase == EngineHost.Phase.Fixed && later;
			if (phase != EngineHost.Phase.Coroutines || frame <= m_yieldFrame) return false;
			if (w is WaitForSeconds) return Time.s_time + 1e-6 >= m_resumeTime;
			Coroutine other = w as Coroutine;
			if (other != null) return other.m_done;
			CustomYieldInstruction custom = w as CustomYieldInstruction;
			if (custom != null) return !custom.keepWaiting;
			return true;
		}

		// Runs the routine up to its next yield.
		internal void Step(EngineHost.Phase phase)
		{
			while (!m_done)
			{
				if (m_owner != null && (m_owner.m_destroyed || m_owner.gameObject == null || !m_owner.gameObject.activeInHierarchy))
				{
					Stop();
					return;
				}
				if (m_stack.Count == 0)
				{
					Stop();
					return;
				}
				IEnumerator top = m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Stop();
					Debug.LogException(e, m_owner);
					return;
				}
				if (m_done) return;
				if (!moved)
				{
					m_stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null && !(y is CustomYieldInstruction))
				{
					m_stack.Push(nested);
					continue;
				}
				m_wait = y;
				// between frames (a host's call) counts as the end of the frame before
				m_yieldFrame = phase == EngineHost.Phase.Outside ? Time.frameCount - 1 : Time.frameCount;
				m_yieldPhase = phase;
				WaitForSeconds wfs = y as WaitForSeconds;
				if (wfs != null) m_resumeTime = Time.s_time + wfs.m_Seconds;
				return;
			}
		}
	}
}
