/*
 * Heals nearby damaged defenders in pulses while a battle runs, and shows a range circle while the
 * entity is selected. FixedUpdate advances a battle timer and fires a pulse whenever the stats
 * give a positive pulse interval that has elapsed since the last tick. InitOnceOnCreateNew must
 * run first, because Select and OnAddedToSimulation scale the range graphic it creates.
 */
using Holoville.HOTween;
using UnityEngine;

public class HealHelper
{
	public HealHelper(EntityController ec)
	{
		this.ec = ec;
		m_stats = ec.m_stats;
	}

	public void Reset()
	{
		m_battleTimer = 0f;
		m_lastBattleTick = 0f;
	}

	public void Select()
	{
		if (GetRange() > 0f)
		{
			m_rangeRadiusGraphic.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
			// The circle grows from a small size to range / 3.5 over 0.25 seconds; for example, a
			// range of 7 gives a scale of 2.
			HOTween.To(m_rangeRadiusGraphic.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(GetRange() / 3.5f, GetRange() / 3.5f, 1f)));
			m_rangeRadiusGraphic.SetActive(true);
		}
	}

	public void Unselect()
	{
		if (GetRange() > 0f)
		{
			m_rangeRadiusGraphic.SetActive(false);
		}
	}

	private int GetBattlePulse()
	{
		return m_stats.Get(TagEnum.battle_pulse);
	}

	private int GetHealAmount()
	{
		return m_stats.Get(TagEnum.heal_amount);
	}

	public float GetRange()
	{
		return m_stats.Get(TagEnum.RANGE);
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		if (ec.IsDead())
		{
			return;
		}
		// The timer advances only after this check. With a pulse of 3, the first heal fires once 3
		// seconds of ticks have built up, and then again every 3 seconds.
		if (GetBattlePulse() > 0 && m_battleTimer - m_lastBattleTick >= (float)GetBattlePulse())
		{
			if (GetHealAmount() > 0)
			{
				Vector3 worldCoordinatesOfEntity = Util.GetWorldCoordinatesOfEntity(ec);
				World world = Main.GetInstance().GetWorld();
				using (ReleasableList<EntityController> allInAreaOfType = world.GetAllInAreaOfType((int)worldCoordinatesOfEntity.x, (int)worldCoordinatesOfEntity.y, (int)GetRange(), TagEnum.defender))
				{
					if (allInAreaOfType.List.Count > 0)
					{
						foreach (EntityController entityController in allInAreaOfType.List)
						{
							// Only defenders below full health are healed.
							float num = entityController.GetHealth() / entityController.GetMaxHealth();
							if (num < 1f - Mathf.Epsilon)
							{
								// Heals a percentage of maximum health, truncated to an integer: a
								// maximum of 250 at 10 gives 25.
								int num2 = (int)entityController.GetMaxHealth() * GetHealAmount() / 100;
								entityController.UpdateHealth((float)num2);
								Util.ShowHealAnimation(entityController);
							}
						}
					}
				}
			}
			// The tick resets even when the heal amount is zero, so the pulse timing keeps
			// running.
			m_lastBattleTick = m_battleTimer;
		}
		m_battleTimer += Time.fixedDeltaTime;
	}

	public void OnAddedToSimulation()
	{
		if (GetRange() > 0f)
		{
			m_rangeRadiusGraphic.transform.localScale = new Vector3(GetRange() / 3.5f, GetRange() / 3.5f, 1f);
		}
	}

	public void InitOnceOnCreateNew()
	{
		m_rangeRadiusGraphic = Util.AttachRangeRadiusToGameObject(ec);
		m_rangeRadiusGraphic.SetActive(false);
	}

	private EntityController ec;

	private StatsHelper2 m_stats;

	private float m_lastBattleTick;

	private float m_battleTimer;

	private GameObject m_rangeRadiusGraphic;
}
