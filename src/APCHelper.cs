using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A carrier troop: it brings numUnitsDeployedPerUse troops of its deployed unit type, lets them
/// out when it first has something to attack (or where it dies, if that comes first), and then
/// points them at whatever it attacks. The released troops report back through OnMinionSpawn and
/// OnMinionDeath, since they have it as their master.
/// </summary>
public class APCHelper
{
	private TroopHelper m_troop;

	private EntityController m_ec;

	private bool m_deployed;

	private List<EntityController> m_minions = new List<EntityController>();

	public APCHelper(TroopHelper troop, EntityController ec)
	{
		m_troop = troop;
		m_ec = ec;
	}

	public void OnAddedToSimulation()
	{
		m_deployed = false;
		m_minions.Clear();
	}

	/// <summary>
	/// Clears the AI-side state; the carried or released troops stay as they are.
	/// </summary>
	public void Reset()
	{
		m_minions.RemoveAll(minion => minion == null || minion.IsDead());
	}

	public void FixedUpdate()
	{
		if (!m_deployed && m_ec.GetCurrentTarget() != null)
		{
			Deploy();
		}
	}

	public void OnDeath()
	{
		if (!m_deployed)
		{
			Deploy();
		}
	}

	private void Deploy()
	{
		m_deployed = true;
		// Replays play the released troops back from their own recorded requests.
		if (Main.GetInstance().IsInReplay())
		{
			return;
		}
		TagEnum unit = m_troop.GetDeployedUnitName();
		if (unit == TagEnum.NULL)
		{
			return;
		}
		int count = m_troop.numUnitsDeployedPerUse;
		for (int i = 0; i < count; i++)
		{
			TroopModel model = new TroopModel(unit, m_troop.deployedUnitLevel, m_ec.GetNation(), 1);
			Main.GetInstance().QueueTroopRequest(new TroopRequest(model, m_ec.isobody.position, false, m_ec.entityId, m_ec));
		}
	}

	public void OnMinionSpawn(EntityController minion)
	{
		if (!m_minions.Contains(minion))
		{
			m_minions.Add(minion);
		}
		if (m_ec.GetCurrentTarget() != null)
		{
			minion.ForceAttackTarget(m_ec.GetCurrentTarget());
		}
	}

	public void OnMinionDeath(EntityController minion)
	{
		m_minions.Remove(minion);
	}

	public void DirectMinionsToAttack(EntityController target)
	{
		if (target == null || target.IsDead())
		{
			return;
		}
		foreach (EntityController minion in m_minions)
		{
			if (!minion.IsDead())
			{
				minion.ForceAttackTarget(target);
			}
		}
	}
}
