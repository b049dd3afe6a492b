// Stand-in for the HOTween tweening plug-in (Holoville.HOTween): tweens that move a member of an object to a value over the engine's frames.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}
}

namespace Holoville.HOTween
{
	public interface IHOTweenComponent
	{
	}

	/// <summary>
	/// What tweeners and sequences share: their clock, pause and kill state and the end callback.
	/// </summary>
	public abstract class ABSTweenComponent : IHOTweenComponent
	{
		internal float m_elapsed;
		internal bool m_paused;
		internal bool m_killed;
		internal bool m_complete;
		internal bool m_autoKill = true;
		internal Sequence m_parent;
		internal TweenDelegate.TweenCallback m_onComplete;

		public abstract float duration { get; }

		/// <summary>
		/// Moves to the given time (clamped to the duration) and sets the members it drives.
		/// </summary>
		internal abstract void Goto(float time);

		internal abstract bool Kills(object target);

		public void Play()
		{
			m_paused = false;
		}

		public void Kill()
		{
			m_killed = true;
			if (m_parent != null)
				m_parent.Remove(this);
			HOTween.Remove(this);
		}
	}

	public class Tweener : ABSTweenComponent
	{
		private class Prop
		{
			public MemberInfo member;
			public Type type;
			public object from;
			public object to;
			public MethodInfo lerp;
		}

		private readonly object m_target;
		private readonly float m_duration;
		private readonly List<Prop> m_props = new List<Prop>();
		private bool m_started;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			m_target = target;
			m_duration = Math.Max(0f, duration);
			foreach (KeyValuePair<string, object> p in parms.m_props)
				m_props.Add(FindProp(target, p.Key, p.Value));
		}

		public object target { get { return m_target; } }

		public override float duration { get { return m_duration; } }

		private static Prop FindProp(object target, string name, object to)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Prop prop = new Prop();
			PropertyInfo pi = target.GetType().GetProperty(name, flags);
			if (pi != null && pi.CanRead && pi.CanWrite)
			{
				prop.member = pi;
				prop.type = pi.PropertyType;
			}
			else
			{
				FieldInfo fi = target.GetType().GetField(name, flags);
				if (fi == null)
					throw new ArgumentException("HOTween: " + target.GetType().Name + " has no member " + name + " to tween.");
				prop.member = fi;
				prop.type = fi.FieldType;
			}
			prop.to = prop.type.IsPrimitive ? Convert.ChangeType(to, prop.type) : to;
			if (!prop.type.IsPrimitive)
			{
				prop.lerp = prop.type.GetMethod("LerpUnclamped", BindingFlags.Static | BindingFlags.Public, null, new Type[] { prop.type, prop.type, typeof(float) }, null)
					?? prop.type.GetMethod("Lerp", BindingFlags.Static | BindingFlags.Public, null, new Type[] { prop.type, prop.type, typeof(float) }, null);
				if (prop.lerp == null)
					throw new ArgumentException("HOTween: can't tween a member of type " + prop.type.Name + ".");
			}
			return prop;
		}

		private object GetValue(Prop p)
		{
			PropertyInfo pi = p.member as PropertyInfo;
			return pi != null ? pi.GetValue(m_target) : ((FieldInfo)p.member).GetValue(m_target);
		}

		private void SetValue(Prop p, object value)
		{
			PropertyInfo pi = p.member as PropertyInfo;
			if (pi != null)
				pi.SetValue(m_target, value);
			else
				((FieldInfo)p.member).SetValue(m_target, value);
		}

		/// <summary>
		/// True when the target is an engine object that has been destroyed.
		/// </summary>
		internal bool TargetGone
		{
			get
			{
				UnityEngine.Object o = m_target as UnityEngine.Object;
				return (object)o != null && o == null;
			}
		}

		internal override bool Kills(object target)
		{
			return ReferenceEquals(m_target, target);
		}

		internal override void Goto(float time)
		{
			if (TargetGone)
			{
				Kill();
				return;
			}
			// The start values are read when the tween first runs, so a tween queued behind another
			// on the same member starts from where that one ended.
			if (!m_started)
			{
				m_started = true;
				foreach (Prop p in m_props)
					p.from = GetValue(p);
			}
			m_elapsed = Math.Min(Math.Max(0f, time), m_duration);
			float t = m_duration <= 0f ? 1f : m_elapsed / m_duration;
			// Default ease: out-quad, fast at the start and slowing to the end.
			float eased = -t * (t - 2f);
			foreach (Prop p in m_props)
				SetValue(p, Interpolate(p, t >= 1f ? 1f : eased));
			m_complete = m_elapsed >= m_duration;
		}

		private static object Interpolate(Prop p, float t)
		{
			if (p.lerp != null)
				return p.lerp.Invoke(null, new object[] { p.from, p.to, t });
			double a = Convert.ToDouble(p.from);
			double b = Convert.ToDouble(p.to);
			double v = a + (b - a) * t;
			if (p.type == typeof(int) || p.type == typeof(long) || p.type == typeof(short) || p.type == typeof(byte))
				v = Math.Round(v);
			return Convert.ChangeType(v, p.type);
		}
	}

	/// <summary>
	/// Tweens and intervals played one after another. A new sequence waits for Play().
	/// </summary>
	public class Sequence : ABSTweenComponent
	{
		private class Item
		{
			public float start;
			public float length;
			public ABSTweenComponent tween;
			public bool done;
		}

		private readonly List<Item> m_items = new List<Item>();
		private float m_duration;

		public Sequence() : this(new SequenceParms())
		{
		}

		public Sequence(SequenceParms parms)
		{
			m_onComplete = parms.m_onComplete;
			m_autoKill = parms.m_autoKill;
			m_paused = true;
			HOTween.Add(this);
		}

		public override float duration { get { return m_duration; } }

		/// <summary>
		/// Adds the tween at the end; it no longer runs by itself. Returns the new duration.
		/// </summary>
		public float Append(IHOTweenComponent twMember)
		{
			ABSTweenComponent tween = (ABSTweenComponent)twMember;
			HOTween.Remove(tween);
			tween.m_parent = this;
			tween.m_paused = false;
			m_items.Add(new Item { start = m_duration, length = tween.duration, tween = tween });
			m_duration += tween.duration;
			return m_duration;
		}

		public float AppendInterval(float duration)
		{
			m_duration += Math.Max(0f, duration);
			return m_duration;
		}

		internal void Remove(ABSTweenComponent tween)
		{
			m_items.RemoveAll(i => i.tween == tween);
		}

		internal override bool Kills(object target)
		{
			foreach (Item item in m_items.ToArray())
			{
				if (item.tween.Kills(target))
				{
					item.tween.m_killed = true;
					m_items.Remove(item);
				}
			}
			return false;
		}

		internal override void Goto(float time)
		{
			m_elapsed = Math.Min(Math.Max(0f, time), m_duration);
			// In order, so a tween finishes before the next one on the same member starts.
			foreach (Item item in m_items.ToArray())
			{
				if (item.done || item.tween.m_killed || m_elapsed < item.start)
					continue;
				item.tween.Goto(m_elapsed - item.start);
				if (m_elapsed - item.start >= item.length)
					item.done = true;
			}
			m_complete = m_elapsed >= m_duration;
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> m_props = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// Tween the member (property or field) of this name to endVal.
		/// </summary>
		public TweenParms Prop(string p_propName, object p_endVal)
		{
			m_props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}
	}

	public class SequenceParms
	{
		internal TweenDelegate.TweenCallback m_onComplete;
		internal bool m_autoKill = true;

		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			m_onComplete = p_function;
			return this;
		}

		public SequenceParms AutoKill(bool p_active)
		{
			m_autoKill = p_active;
			return this;
		}
	}

	public static class HOTween
	{
		private static readonly List<ABSTweenComponent> s_tweens = new List<ABSTweenComponent>();
		private static GameObject s_updater;

		/// <summary>
		/// Starts a tween of the target's members named in parms, over duration seconds of game time.
		/// </summary>
		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms);
			Add(tweener);
			return tweener;
		}

		/// <summary>
		/// Stops every tween of this target, also inside sequences. Returns how many stopped.
		/// </summary>
		public static int Kill(object p_target)
		{
			int count = 0;
			foreach (ABSTweenComponent tween in s_tweens.ToArray())
			{
				if (tween.Kills(p_target))
				{
					tween.m_killed = true;
					s_tweens.Remove(tween);
					count++;
				}
			}
			return count;
		}

		internal static void Add(ABSTweenComponent tween)
		{
			s_tweens.Add(tween);
			if (s_updater == null)
			{
				s_updater = new GameObject("HOTween");
				s_updater.hideFlags = HideFlags.HideAndDontSave;
				s_updater.AddComponent<HOTweenUpdater>();
				UnityEngine.Object.DontDestroyOnLoad(s_updater);
			}
		}

		internal static void Remove(ABSTweenComponent tween)
		{
			s_tweens.Remove(tween);
		}

		/// <summary>
		/// Advances every playing tween by deltaTime; finished ones call their OnComplete and, with
		/// auto-kill, are dropped.
		/// </summary>
		internal static void Update(float deltaTime)
		{
			foreach (ABSTweenComponent tween in s_tweens.ToArray())
			{
				if (tween.m_killed || tween.m_paused || tween.m_complete)
					continue;
				try
				{
					tween.Goto(tween.m_elapsed + deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					tween.Kill();
					continue;
				}
				if (tween.m_killed || !tween.m_complete)
					continue;
				if (tween.m_autoKill)
					s_tweens.Remove(tween);
				if (tween.m_onComplete != null)
					tween.m_onComplete();
			}
		}
	}

	public class HOTweenUpdater : MonoBehaviour
	{
		private void Update()
		{
			HOTween.Update(Time.deltaTime);
		}
	}
}
