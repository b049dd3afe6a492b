// Stand-in for the engine's legacy Animation: clips and play state only; a clip plays for its length and moves nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only two of Unity's play modes exist here.
	/// </summary>
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }

		// Nothing is animated here: sampling a pose changes no object.
		public void SampleAnimation(GameObject go, float time) { }
	}

	public sealed class AnimationState
	{
		internal double m_startTime;
		internal bool m_playing;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool enabled { get { return m_playing; } set { m_playing = value; } }
		public float length { get { return clip == null ? 0f : clip.length; } }

		public float time
		{
			get { return m_playing ? (float)((Time.s_time - m_startTime) * speed) : 0f; }
			set { m_startTime = Time.s_time - (speed == 0f ? 0f : value / speed); }
		}

		public float normalizedTime
		{
			get { return length == 0f ? 1f : time / length; }
			set { time = value * length; }
		}

		WrapMode EffectiveWrap(WrapMode owner)
		{
			if (wrapMode != WrapMode.Default) return wrapMode;
			if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
			return owner;
		}

		internal bool IsPlaying(WrapMode owner)
		{
			if (!m_playing) return false;
			WrapMode w = EffectiveWrap(owner);
			if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
			if (speed == 0f) return true;
			if ((Time.s_time - m_startTime) * System.Math.Abs(speed) < length) return true;
			m_playing = false;
			return false;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		AnimationClip m_clip;

		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in m_states)
					if (s.IsPlaying(wrapMode)) return true;
				return false;
			}
		}

		public AnimationClip clip
		{
			get
			{
				// A blank placeholder's animation has the default clip of its real prefab, blank.
				if (m_clip == null && gameObject != null && gameObject.m_placeholderDepth >= 0) m_clip = Named("clip").clip;
				return m_clip;
			}
			set
			{
				m_clip = value;
				if (value != null && GetState(value.name) == null) AddClip(value, value.name);
			}
		}

		public AnimationState this[string name] { get { return Named(name); } }

		AnimationState GetState(string name)
		{
			foreach (AnimationState s in m_states)
				if (s.name == name) return s;
			return null;
		}

		// A blank placeholder's animation has the clips its real prefab would have, blank (Placeholder.cs).
		AnimationState Named(string name)
		{
			AnimationState s = GetState(name);
			if (s == null && name != null && gameObject != null && gameObject.m_placeholderDepth >= 0)
			{
				AddClip(new AnimationClip { name = name }, name);
				s = GetState(name);
			}
			return s;
		}

		internal override void AfterClone()
		{
			AnimationState[] old = m_states.ToArray();
			m_states.Clear();
			foreach (AnimationState s in old)
				m_states.Add(new AnimationState(s.clip, s.name) { speed = s.speed, layer = s.layer, wrapMode = s.wrapMode });
		}

		internal override void OnEnabled()
		{
			if (playAutomatically && m_clip != null) Play();
		}

		internal override void OnDisabled(bool objectInactive)
		{
			Stop();
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			AnimationState old = GetState(newName);
			if (old != null) m_states.Remove(old);
			m_states.Add(new AnimationState(clip, newName));
		}

		public void RemoveClip(string clipName)
		{
			AnimationState s = GetState(clipName);
			if (s != null) m_states.Remove(s);
		}

		public void RemoveClip(AnimationClip clip)
		{
			m_states.RemoveAll(s => s.clip == clip);
		}

		public int GetClipCount() { return m_states.Count; }

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Named(name);
			return s == null ? null : s.clip;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (m_clip == null) return false;
			return Play(m_clip.name, mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = Named(animation);
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			if (!isActiveAndEnabled) return false;
			foreach (AnimationState o in m_states)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.m_playing = false;
			s.m_playing = true;
			s.m_startTime = Time.s_time;
			return true;
		}

		/// <summary>
		/// fadeLength is ignored and the state starts at full weight at once, unlike Unity, which
		/// blends the weights over fadeLength seconds (0.3 by default).
		/// </summary>
		public void CrossFade(string animation) { Play(animation, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { Play(animation, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

		/// <summary>
		/// Nothing is queued here: the named state plays only when no state is playing, and
		/// otherwise the existing state is returned untouched. Unity instead adds a copy of the
		/// state that starts once the others finish and returns that copy.
		/// </summary>
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = GetState(animation);
			if (s != null && !isPlaying) Play(animation);
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in m_states) s.m_playing = false;
		}

		public void Stop(string name)
		{
			AnimationState s = GetState(name);
			if (s != null) s.m_playing = false;
		}

		public void Rewind()
		{
			foreach (AnimationState s in m_states) s.m_startTime = Time.s_time;
		}

		public void Rewind(string name)
		{
			AnimationState s = GetState(name);
			if (s != null) s.m_startTime = Time.s_time;
		}

		/// <summary>
		/// Empty here, unlike Unity, which applies the current pose of every enabled state to the
		/// object.
		/// </summary>
		public void Sample() { }

		public bool IsPlaying(string name)
		{
			AnimationState s = GetState(name);
			return s != null && s.IsPlaying(wrapMode);
		}

		public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }
	}
}
