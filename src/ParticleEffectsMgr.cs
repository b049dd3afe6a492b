using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the particle effects named by tags: each effect is a game object with a ParticleInfo,
/// kept until its time is up (or, for looped buff effects, until it is stopped). Finished effects
/// handed back go to a pool per effect and are reused. The manager makes itself on first use.
/// </summary>
public class ParticleEffectsMgr : MonoBehaviour
{
	// Seconds an effect plays when its caller gives no duration.
	private const float DEFAULT_DURATION = 1.5f;

	private static ParticleEffectsMgr s_instance;

	private List<ParticleInfo> m_playing = new List<ParticleInfo>();
	private Dictionary<TagEnum, Queue<GameObject>> m_pool = new Dictionary<TagEnum, Queue<GameObject>>();

	public static ParticleEffectsMgr instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new GameObject("ParticleEffectsMgr").AddComponent<ParticleEffectsMgr>();
			}
			return s_instance;
		}
	}

	private void Awake()
	{
		s_instance = this;
	}

	/// <summary>
	/// Plays an effect on an entity, at its position.
	/// </summary>
	public GameObject Play(TagEnum effect, EntityController ec)
	{
		Vector3 position = (ec != null && ec.isobody != null) ? IsoTransform.iso2Screen(ec.isobody.position) : Vector3.zero;
		return Play(effect, position, 1, -1, ec, 0);
	}

	/// <summary>
	/// Plays an effect at a screen position. The radius scales it; a duration of 0 or less keeps
	/// the default length; the target is the entity it belongs to (it ends with it).
	/// </summary>
	public GameObject Play(TagEnum effect, Vector3 position, float radius = 1f, int duration = -1, EntityController target = null, int layer = 0)
	{
		if (effect == TagEnum.NULL)
		{
			return null;
		}
		GameObject go = GetFromPool(effect);
		go.transform.position = position + new Vector3(0f, 0f, -layer);
		go.transform.localScale = Vector3.one * Mathf.Max(1f, radius);
		ParticleInfo info = go.GetComponent<ParticleInfo>();
		info.assignedEntity = target;
		info.effect = effect;
		info.duration = duration > 0 ? duration : DEFAULT_DURATION;
		m_playing.Add(info);
		return go;
	}

	public void Play(out GameObject particle, TagEnum effect, Vector3 position)
	{
		particle = Play(effect, position, 1, -1, null, 0);
	}

	/// <summary>
	/// Starts a looped effect on an entity; it plays until StopLoopedParticle. A second call for
	/// the same effect and entity keeps the one already playing.
	/// </summary>
	public GameObject PlayBuffParticle(TagEnum effect, EntityController target, bool onTop = false)
	{
		ParticleInfo playing = FindLooped(effect, target);
		if (playing != null)
		{
			return playing.gameObject;
		}
		GameObject go = Play(effect, target);
		if (go != null)
		{
			go.GetComponent<ParticleInfo>().duration = float.MaxValue;
			if (onTop)
			{
				go.transform.position += new Vector3(0f, 0f, -1f);
			}
		}
		return go;
	}

	public void StopLoopedParticle(TagEnum effect, EntityController target)
	{
		ParticleInfo playing = FindLooped(effect, target);
		if (playing != null)
		{
			AddBackToPool(playing.gameObject);
		}
	}

	/// <summary>
	/// Stops an effect playing on an entity, looped or not.
	/// </summary>
	public void Stop(TagEnum effect, EntityController target)
	{
		for (int i = m_playing.Count - 1; i >= 0; i--)
		{
			ParticleInfo info = m_playing[i];
			if (info != null && info.effect == effect && info.assignedEntity == target)
			{
				AddBackToPool(info.gameObject);
			}
		}
	}

	/// <summary>
	/// Shows resources flying off an entity: one burst per started hundred of the amount, at most
	/// ten.
	/// </summary>
	public void PlayResourceStolen(TagEnum resource, int amount, EntityController ec)
	{
		int bursts = Mathf.Clamp((amount + 99) / 100, 1, 10);
		Vector3 position = (ec != null && ec.isobody != null) ? IsoTransform.iso2Screen(ec.isobody.position) : Vector3.zero;
		Play(resource, position, bursts, -1, ec, 0);
	}

	/// <summary>
	/// Stops an effect and keeps its object for the next effect of the same kind.
	/// </summary>
	public void AddBackToPool(GameObject particle)
	{
		if (particle == null)
		{
			return;
		}
		ParticleInfo info = particle.GetComponent<ParticleInfo>();
		if (info == null)
		{
			Destroy(particle);
			return;
		}
		m_playing.Remove(info);
		if (info.onFinish != null)
		{
			System.Action onFinish = info.onFinish;
			info.onFinish = null;
			onFinish();
		}
		info.assignedEntity = null;
		particle.SetActive(false);
		Queue<GameObject> queue;
		if (!m_pool.TryGetValue(info.effect, out queue))
		{
			queue = new Queue<GameObject>();
			m_pool[info.effect] = queue;
		}
		if (!queue.Contains(particle))
		{
			queue.Enqueue(particle);
		}
	}

	/// <summary>
	/// Forgets an effect object that is being destroyed.
	/// </summary>
	public void RemoveParticle(GameObject particle)
	{
		ParticleInfo info = particle.GetComponent<ParticleInfo>();
		if (info != null)
		{
			m_playing.Remove(info);
		}
	}

	private void Update()
	{
		for (int i = m_playing.Count - 1; i >= 0; i--)
		{
			ParticleInfo info = m_playing[i];
			if (info == null)
			{
				m_playing.RemoveAt(i);
				continue;
			}
			// An effect that belongs to an entity ends with it.
			bool targetGone = info.assignedEntity != null && (info.assignedEntity.IsDead() || !info.assignedEntity.gameObject.activeSelf);
			if (info.duration != float.MaxValue)
			{
				info.duration -= Time.deltaTime;
			}
			if (info.duration <= 0f || targetGone)
			{
				AddBackToPool(info.gameObject);
			}
		}
	}

	private GameObject GetFromPool(TagEnum effect)
	{
		Queue<GameObject> queue;
		while (m_pool.TryGetValue(effect, out queue) && queue.Count > 0)
		{
			GameObject pooled = queue.Dequeue();
			if (pooled != null)
			{
				pooled.SetActive(true);
				return pooled;
			}
		}
		GameObject go = new GameObject(effect.ToString());
		go.AddComponent<ParticleInfo>();
		return go;
	}

	private ParticleInfo FindLooped(TagEnum effect, EntityController target)
	{
		foreach (ParticleInfo info in m_playing)
		{
			if (info != null && info.effect == effect && info.assignedEntity == target && info.duration == float.MaxValue)
			{
				return info;
			}
		}
		return null;
	}
}
