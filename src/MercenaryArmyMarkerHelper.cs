using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Releases the attacker's mercenaries from the marker's position, one troop every DEPLOY_RATE
/// seconds, as the donated troops marker does for donated troops.
/// </summary>
public class MercenaryArmyMarkerHelper
{
	private const float DEPLOY_RATE = 0.375f;

	private EntityController m_ec;

	private bool m_hasDeployedTroops;

	private float m_deployCooldown;

	private List<TagEnum> m_waitingMercenaries;

	public MercenaryArmyMarkerHelper(EntityController ec)
	{
		m_ec = ec;
		m_waitingMercenaries = new List<TagEnum>();
	}

	public void OnAddedToSimulation()
	{
		m_ec.SetEntityColor(Util.GetAttackerColor());
	}

	public void Reset()
	{
		m_hasDeployedTroops = false;
		m_deployCooldown = 0f;
		m_waitingMercenaries.Clear();
	}

	public void OnFixedUpdate()
	{
		if (Main.GetInstance().IsInReplay())
		{
			return;
		}
		if (!m_hasDeployedTroops)
		{
			// One entry per troop, so a model with three troops is released three times.
			m_hasDeployedTroops = true;
			foreach (TroopModel mercenary in Main.GetInstance().troopMgr.GetMercenaries())
			{
				for (int i = 0; i < mercenary.numTroops; i++)
				{
					m_waitingMercenaries.Add(mercenary.troopType);
				}
			}
		}
		m_deployCooldown -= Time.fixedDeltaTime;
		if (m_deployCooldown <= 0f)
		{
			m_deployCooldown = DEPLOY_RATE;
			if (m_waitingMercenaries.Count > 0)
			{
				TroopModel model = Main.GetInstance().troopMgr.RequestMercenary(m_waitingMercenaries[0]);
				m_waitingMercenaries.RemoveAt(0);
				if (model != null)
				{
					Main.GetInstance().QueueTroopRequest(new TroopRequest(model, m_ec.isobody.position));
				}
			}
		}
	}
}
