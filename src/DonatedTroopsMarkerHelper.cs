/*
 * Sends a marker's donated troops into the battle as deploy requests, one every 0.375 seconds from
 * the marker's position. On the first non-replay tick it copies the player's donated troops into a
 * queue, and each later cooldown expiry sends the head of that queue and removes it. Nothing runs
 * during replays.
 */
using System.Collections.Generic;
using UnityEngine;

public class DonatedTroopsMarkerHelper
{
	private const float DEPLOY_RATE = 0.375f;

	private EntityController m_ec;

	private bool m_hasDeployedTroops;

	private float m_deployCooldown;

	private List<TroopModel> m_allDonatedTroops;

	public DonatedTroopsMarkerHelper(EntityController ec)
	{
		m_ec = ec;
		m_allDonatedTroops = new List<TroopModel>();
	}

	public void OnAddedToSimulation()
	{
		m_ec.SetEntityColor(Util.GetAttackerColor());
	}

	public bool HasDonatedTroops()
	{
		// True only after the first tick's copy has been made and while troops are still waiting
		// to be sent.
		return m_allDonatedTroops.Count > 0 && m_hasDeployedTroops == true;
	}

	public void Reset()
	{
		m_hasDeployedTroops = false;
		m_allDonatedTroops.Clear();
	}

	public void OnFixedUpdate()
	{
		if (Main.GetInstance().IsInReplay())
		{
			return;
		}
		if (!m_hasDeployedTroops)
		{
			m_hasDeployedTroops = true;
			foreach (TroopModel donatedTroop in m_ec.pm.GetDonatedTroops2())
			{
				m_allDonatedTroops.Add(donatedTroop);
			}
		}
		// The cooldown starts at zero, so the first troop is requested on the first tick.
		m_deployCooldown -= Time.fixedDeltaTime;
		if (m_deployCooldown <= 0f)
		{
			m_deployCooldown = 0.375f;
			if (m_allDonatedTroops.Count > 0)
			{
				Main.GetInstance().QueueTroopRequest(new TroopRequest(m_allDonatedTroops[0], m_ec.isobody.position, isDonated: true));
				m_allDonatedTroops.RemoveAt(0);
			}
		}
	}
}
