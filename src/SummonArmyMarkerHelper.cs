using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks where a spell called an army in. SetArmyInfo gives the troops (type, count, level and
/// nation side by side); they then come out at the marker one every DEPLOY_RATE seconds, as the
/// donated troops marker lets out donated troops.
/// </summary>
public class SummonArmyMarkerHelper
{
	private const float DEPLOY_RATE = 0.375f;

	protected EntityController ec;

	private List<TroopModel> m_waitingTroops = new List<TroopModel>();

	private float m_deployCooldown;

	public SummonArmyMarkerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnAddedToSimulation()
	{
		ec.SetEntityColor(Util.GetAttackerColor());
	}

	public void Reset()
	{
		m_waitingTroops.Clear();
		m_deployCooldown = 0f;
	}

	/// <summary>
	/// The amounts and levels are read with the coefficients they were stored with.
	/// </summary>
	public void SetArmyInfo(FuzzingCoefficients coefficients, List<TagEnum> keys, List<FuzzedInt> amounts, List<FuzzedInt> levels, List<TagEnum> nations)
	{
		m_waitingTroops.Clear();
		for (int i = 0; i < keys.Count; i++)
		{
			int amount = amounts[i].Get(ref coefficients);
			int level = levels[i].Get(ref coefficients);
			for (int j = 0; j < amount; j++)
			{
				m_waitingTroops.Add(new TroopModel(keys[i], level, nations[i], 1));
			}
		}
	}

	public bool HasTroopsWaiting()
	{
		return m_waitingTroops.Count > 0;
	}

	public void OnFixedUpdate()
	{
		if (Main.GetInstance().IsInReplay())
		{
			return;
		}
		m_deployCooldown -= Time.fixedDeltaTime;
		if (m_deployCooldown <= 0f)
		{
			m_deployCooldown = DEPLOY_RATE;
			if (m_waitingTroops.Count > 0)
			{
				Main.GetInstance().QueueTroopRequest(new TroopRequest(m_waitingTroops[0], ec.isobody.position, false, ec.entityId));
				m_waitingTroops.RemoveAt(0);
			}
		}
	}
}
