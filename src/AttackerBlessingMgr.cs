/*
 * Runs the attack-healing blessing during a battle. Init finds the first configured blessing with
 * a healing effect, takes its pulse rate, and reads the player's healing stat as the heal amount.
 * Heals happen only between UpdatePulsesFlags raising the flag and UpdatePulsesTimes restarting
 * the pulse, so that call order produces one heal per pulse.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackerBlessingMgr
{
	private bool m_initalized = false;
	private bool m_medicBlessingFlag = false;

	private int m_medicBlessingBonus = 0;

	private Pulse m_medicBlessingPulse;

	public AttackerBlessingMgr()
	{
	}

	public void Init(PlayerModel pm)
	{
		foreach (TagEnum te in GlobalVars.blessings)
		{
			EntityConfig config = EntityConfig.Get(te);
			BoostHelperConfig boostHelperConfig = config.boostHelperConfig;
			if(boostHelperConfig != null)
			{
				if (boostHelperConfig.HasEffect(TagEnum.boost_attack_healing, 1))
				{
					// Only the first blessing with the effect is used. If none has it, the pulse
					// stays default and the zero bonus keeps the flag false.
					m_medicBlessingPulse = new Pulse(config.boostHelperConfig.rateInSecs);
					// Grab medic blessing parameters for use
					m_medicBlessingBonus = pm.GetTotalStat(TagEnum.boost_attack_healing);
					break;
				}
			}
		}
		m_initalized = true;
	}


	public void Reset()
	{
		m_medicBlessingFlag = false;
		m_medicBlessingBonus = 0;
		// Also zeros the pulse delay, so Init has to run again before the next battle.
		m_medicBlessingPulse.Reset();

		m_initalized = false;
	}

	public bool Initalized()
	{
		return m_initalized;
	}
	

	/// <summary>
	/// The flag rises only with a positive bonus once the delay has passed since the last start; a
	/// delay of 5 and a last start at 10 fire at timer 15.
	/// </summary>
	public void UpdatePulsesFlags(float battleTimer)
	{
		// Healing blessing flag and bonus reset
		m_medicBlessingFlag = ((m_medicBlessingBonus > 0) && m_medicBlessingPulse.CanTrigger(battleTimer));
	}

	

	public void ApplyBlessing(List<EntityController> troops)
	{
		if(m_medicBlessingFlag)
		{
			for (int k = 0; k < troops.Count; k++)
			{
				EntityController ec = troops[k];
				if(ec == null)
					continue;
				Util.DoHeal(ec, m_medicBlessingBonus, true);
			}
		}
	}

	/// <summary>
	/// Heals each list through the list overload; the flag check here only skips the loop.
	/// </summary>
	public void ApplyBlessing(Dictionary<TagEnum, List<EntityController>> troopList)
	{
		if(m_medicBlessingFlag)
		{
			foreach(KeyValuePair<TagEnum, List<EntityController>> pair in troopList)
			{
				ApplyBlessing(pair.Value);
			}
		}
	}

	public void UpdatePulsesTimes(float battleTimer)
	{
		if(m_medicBlessingFlag)
		{
			// Update the time of last starts if we are currently on a pulse
			m_medicBlessingPulse.SetTimeOfLastStart(battleTimer);
		}
	}
	
	/// <summary>
	/// Pulse is a struct held in a field, so its mutating calls change that field directly, while a
	/// copied-out value would change only the copy.
	/// </summary>
	public struct Pulse
	{
		// A structure which handles when a blessing should be pulsing
		private float m_timeLastStart;
		private float m_delay;

		public Pulse(float delay)
		{
			m_timeLastStart = 0;
			m_delay = delay;
		}
		
		public float GetDelay()
		{
			return m_delay;
		}

		public bool CanTrigger(float curTime)
		{
			return (curTime - m_timeLastStart) >= m_delay;
		}

		public float GetRemainingCooldownTime(float curTime)
		{
			// Negative once the pulse can trigger again.
			return m_timeLastStart + m_delay - curTime;
		}
		
		public void SetTimeOfLastStart(float time)
		{
			m_timeLastStart = time;
		}

		public void Reset()
		{
			m_timeLastStart = 0;
			m_delay = 0;
		}
	}
}
