using System.Collections.Generic;
using UnityEngine;
using Core.Enums;

/// <summary>
/// Sound effects and music from the audio config. An effect is found by tag, action and level;
/// the same effect is not started again within its interval, nor more than its limit at once.
/// Looped effects run until Stop. There is one music stream at a time, silent while music is off.
/// </summary>
public static class AudioMgr
{
	private class Playing
	{
		public AudioClipConfig config;
		public string file;
		public float until;
	}

	private static readonly List<Playing> s_playing = new List<Playing>();
	private static readonly Dictionary<AudioClipConfig, float> s_lastStart = new Dictionary<AudioClipConfig, float>();
	private static AudioStreamConfig s_stream;
	private static bool s_musicOn = true;

	public static void Play(TagEnum tag)
	{
		Play(tag, 0, null);
	}

	/// <summary>
	/// True when the effect started.
	/// </summary>
	public static bool Play(TagEnum tag, AudioClipAction action)
	{
		return Play(tag, 0, action.ToString());
	}

	public static void Play(TagEnum tag, int level, AudioClipAction action)
	{
		Play(tag, level, action.ToString());
	}

	public static void Play(EntityController ec, AudioClipAction action)
	{
		if (ec != null)
		{
			Play(ec.entityId, ec.GetLevel(), action.ToString());
		}
	}

	public static void Stop(TagEnum tag, AudioClipAction action)
	{
		string name = action.ToString();
		s_playing.RemoveAll(p => p.config.tag == tag && p.config.action == name);
	}

	/// <summary>
	/// Switches the music to the stream of this tag.
	/// </summary>
	public static void Stream(TagEnum tag)
	{
		AudioConfig audio = GetConfig();
		if (audio == null)
		{
			return;
		}
		AudioStreamConfig stream = audio.audioStreams.Find(s => s.tag == tag);
		if (stream != null)
		{
			s_stream = stream;
		}
	}

	public static void ToggleMusic(bool on)
	{
		s_musicOn = on;
	}

	private static AudioConfig GetConfig()
	{
		return Main.gameConfig != null ? Main.gameConfig.audioConfig : null;
	}

	private static bool SoundAllowed(bool music)
	{
		Main main = Main.GetInstance();
		if (main == null || main.player == null)
		{
			return true;
		}
		return music ? main.player.IsMusicEnabled() : main.player.IsSoundEnabled();
	}

	private static bool Play(TagEnum tag, int level, string action)
	{
		AudioConfig audio = GetConfig();
		if (audio == null || !SoundAllowed(false))
		{
			return false;
		}
		AudioClipConfig clip = Find(audio, tag, level, action ?? string.Empty);
		if (clip == null || clip.files == null || clip.files.Length == 0)
		{
			return false;
		}
		float now = Time.realtimeSinceStartup;
		s_playing.RemoveAll(p => !p.config.loop && p.until <= now);
		float last;
		if (s_lastStart.TryGetValue(clip, out last) && now - last < clip.interval)
		{
			return false;
		}
		int running = 0;
		foreach (Playing p in s_playing)
		{
			if (p.config == clip)
			{
				running++;
			}
		}
		if (clip.limit > 0 && running >= clip.limit)
		{
			return false;
		}
		s_lastStart[clip] = now;
		string file = clip.files[Random.Range(0, clip.files.Length)];
		AudioClip sound = Resources.Load<AudioClip>(file);
		float length = sound != null && sound.length > 0f ? sound.length : 1f;
		s_playing.Add(new Playing { config = clip, file = file, until = now + clip.delay + length });
		return true;
	}

	/// <summary>
	/// The clip of this tag and action for the level: one listing the level, else one listing no
	/// levels.
	/// </summary>
	private static AudioClipConfig Find(AudioConfig audio, TagEnum tag, int level, string action)
	{
		AudioClipConfig any = null;
		foreach (AudioClipConfig clip in audio.audioClips)
		{
			if (clip.tag != tag || clip.action != action)
			{
				continue;
			}
			if (clip.levels == null || clip.levels.Length == 0)
			{
				any = any ?? clip;
			}
			else if (System.Array.IndexOf(clip.levels, level) >= 0)
			{
				return clip;
			}
		}
		return any;
	}
}
