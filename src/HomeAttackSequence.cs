using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The short scene a tutorial step plays at home: the base comes under fire for a few seconds
/// (fires on its buildings and the camera shaking), then it is over and the fires go out.
/// </summary>
public class HomeAttackSequence
{
	private const float DURATION = 5f;
	// At most this many buildings burn.
	private const int MAX_FIRES = 5;

	private float m_startTime = -1f;
	private bool m_finished = false;
	private List<EntityController> m_burning = new List<EntityController>();

	public void Start()
	{
		m_startTime = Time.time;
		m_finished = false;
		foreach (EntityController building in Main.GetInstance().tagQuery.Get(TagEnum.building))
		{
			if (m_burning.Count >= MAX_FIRES)
			{
				break;
			}
			if (building.IsWall())
			{
				continue;
			}
			ParticleEffectsMgr.instance.PlayBuffParticle(TagEnum.fire, building);
			m_burning.Add(building);
		}
		if (Camera.main != null)
		{
			CameraShake shake = Camera.main.gameObject.GetComponent<CameraShake>();
			if (shake == null)
			{
				shake = Camera.main.gameObject.AddComponent<CameraShake>();
			}
			shake.Shake();
		}
	}

	public bool IsFinished()
	{
		if (m_finished || m_startTime < 0f || Time.time - m_startTime < DURATION)
		{
			return m_finished;
		}
		foreach (EntityController building in m_burning)
		{
			ParticleEffectsMgr.instance.StopLoopedParticle(TagEnum.fire, building);
		}
		m_burning.Clear();
		m_finished = true;
		return true;
	}
}
