/*
 * Places a lasting spell at a spot and, while it is in the simulation, pulses on the targets in
 * range until its duration runs out. Callers set it up with InitMarker or InitDecoyMarker, and
 * then the simulation calls OnAddedToSimulation. That call registers the marker as an area source
 * with the range and targets already set. FixedUpdate counts time, runs Pulse, and finally deletes
 * the entity; OnRemovedFromSimulation then unregisters the source.
 */
using UnityEngine;

/// <summary>
/// The spot a lasting spell was cast on. For its duration it pulses once a second on what its
/// targets are within its range: a dot marker takes amount health from each, a heal marker gives
/// amount back, and a decoy marker draws them to itself. When the time is up the marker goes.
/// </summary>
public class SpellMarkerHelper
{
	private const float PULSE_RATE = 1f;

	private EntityController ec;

	private TagEnum m_type = TagEnum.NULL;

	private int m_amount;

	private double m_duration;

	private float m_range;

	private SpellEffectConfig m_effect;

	private AoeManager.PossibleTargets m_possibleTargets;

	private TagEnum m_particleEffect = TagEnum.NULL;

	private bool m_isDecoy;

	private float m_elapsed;

	private float m_sinceLastPulse;

	private bool m_registered;

	public SpellMarkerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_type = TagEnum.NULL;
		m_amount = 0;
		m_duration = 0;
		m_range = 0f;
		m_effect = null;
		m_particleEffect = TagEnum.NULL;
		m_isDecoy = false;
		m_elapsed = 0f;
		// Starting the pulse counter at PULSE_RATE makes the first FixedUpdate pulse at once, not
		// a second after placement.
		m_sinceLastPulse = PULSE_RATE;
		m_registered = false;
	}

	public void InitMarker(TagEnum type, int amount, double duration, float range, SpellEffectConfig se, Vector3 location, AoeManager.PossibleTargets possibleTargets)
	{
		m_type = type;
		m_amount = amount;
		m_duration = duration;
		m_range = range;
		m_effect = se;
		m_possibleTargets = possibleTargets;
		m_isDecoy = false;
		m_elapsed = 0f;
		m_sinceLastPulse = PULSE_RATE;
		ec.isobody.position = location;
	}

	public void InitDecoyMarker(TagEnum type, int amount, double duration, float range, SpellEffectConfig se, Vector3 location, AoeManager.PossibleTargets possibleTargets, TagEnum particleEffect)
	{
		// InitMarker clears m_isDecoy, so the decoy flag and effect must be set after it, not
		// before.
		InitMarker(type, amount, duration, range, se, location, possibleTargets);
		m_isDecoy = true;
		m_particleEffect = particleEffect;
	}

	public float GetRange()
	{
		return m_range;
	}

	public void OnAddedToSimulation()
	{
		// Uses m_range and m_possibleTargets, so InitMarker must run before the marker joins the
		// simulation.
		Main.GetInstance().aoeManager.RegisterAoeSource(ec, m_possibleTargets, 0f, m_range);
		m_registered = true;
		if (m_isDecoy && m_particleEffect != TagEnum.NULL)
		{
			ParticleEffectsMgr.instance.Play(m_particleEffect, ec);
		}
	}

	public void FixedUpdate()
	{
		// Also stops a marker that was never set up, or has already expired, from counting time or
		// pulsing.
		if (m_type == TagEnum.NULL && !m_isDecoy)
		{
			return;
		}
		m_elapsed += Time.fixedDeltaTime;
		m_sinceLastPulse += Time.fixedDeltaTime;
		if (m_sinceLastPulse >= PULSE_RATE)
		{
			// The counter goes back to zero rather than subtracting the rate, so any overshoot is
			// dropped and pulses follow the fixed ticks.
			m_sinceLastPulse = 0f;
			Pulse();
		}
		// The expiry check comes after the pulse, so the tick that ends the marker can still
		// pulse. Clearing the type and decoy flag sends any later tick out at the guard.
		if (m_elapsed >= m_duration)
		{
			m_type = TagEnum.NULL;
			m_isDecoy = false;
			Main.GetInstance().DeleteGameObject(ec);
			Main.GetInstance().RemoveFromSimulation(ec);
		}
	}

	private void Pulse()
	{
		foreach (EntityController receiver in Main.GetInstance().aoeManager.GetReceiversInRange(ec, true))
		{
			if (receiver.IsDead())
			{
				continue;
			}
			// The decoy check comes first, so a decoy marker never changes health, whatever its
			// type. A type other than heal or dot has no effect.
			if (m_isDecoy)
			{
				receiver.RallyToTarget(ec, delegate() { });
			}
			else if (m_type == TagEnum.heal)
			{
				receiver.UpdateHealth(m_amount);
			}
			else if (m_type == TagEnum.dot)
			{
				receiver.UpdateHealth(-m_amount);
			}
		}
	}

	public void OnRemovedFromSimulation()
	{
		// The flag keeps the area source from being unregistered twice or when it was never
		// registered.
		if (m_registered)
		{
			Main.GetInstance().aoeManager.UnregisterAoeSource(ec);
			m_registered = false;
		}
	}
}
