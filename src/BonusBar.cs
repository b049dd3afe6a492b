/*
 * Tracks a timed combo meter. Amounts added within a reset window are summed and split across a
 * list of per-combo thresholds, and listeners learn how many combos completed and how far the bar
 * moved. Once the window since startTime passes, the getters report an empty bar and the next
 * Update starts a fresh window. Configure must run before any getter or Update, since they index
 * the threshold list.
 */
using System;
using System.Collections.Generic;

public class BonusBarData
{
	public TagEnum type;

	public double startTime;

	public int numComboCompletes;

	public int totalAmount;

	public int currentComboProgress;
}

public class BonusBar
{
	public Action OnComboComplete;

	public Action<float> OnComboProgress;

	private double m_resetTime;

	private List<int> m_comboAmounts;

	private BonusBarData m_data;

	public BonusBar()
	{
		m_data = new BonusBarData();
	}

	public float GetCurrentProgress()
	{
		if (HasTimeExpired())
		{
			return 0f;
		}
		return m_data.currentComboProgress;
	}

	public float GetMaxProgress()
	{
		if (HasTimeExpired())
		{
			return m_comboAmounts[0];
		}
		return m_comboAmounts[m_data.numComboCompletes];
	}

	public int GetComboCompletes()
	{
		if (HasTimeExpired())
		{
			return 0;
		}
		return m_data.numComboCompletes;
	}

	public float GetPercentComplete()
	{
		if (HasTimeExpired())
		{
			return 0f;
		}
		return (float)m_data.currentComboProgress / (float)m_comboAmounts[m_data.numComboCompletes];
	}

	public void Configure(TagEnum type, double resetTime, List<int> comboAmounts)
	{
		m_data.type = type;
		m_resetTime = resetTime;
		m_comboAmounts = comboAmounts;
	}

	public double GetTimeLeftUntilExpire()
	{
		double elapsed = Main.getTime() - m_data.startTime;
		return m_resetTime - elapsed;
	}

	public bool HasTimeExpired()
	{
		return GetTimeLeftUntilExpire() <= 0.0;
	}

	public void Update(int amount)
	{
		if (HasTimeExpired())
		{
			m_data.totalAmount = 0;
			m_data.currentComboProgress = 0;
			m_data.numComboCompletes = 0;
			m_data.startTime = Main.getTime();
		}
		m_data.totalAmount += amount;
		int completes = 0;
		int remaining = m_data.totalAmount;
		int numComboCompletes = m_data.numComboCompletes;
		float percentComplete = GetPercentComplete();
		// Each threshold the remaining total covers counts as a complete and is subtracted;
		// thresholds [10,20,30] with total 35 give 2 completes and 5 left toward 30.
		for (int i = 0; i < m_comboAmounts.Count; i++)
		{
			if (remaining >= m_comboAmounts[i])
			{
				completes++;
				remaining -= m_comboAmounts[i];
			}
		}
		// Covering every threshold pins the bar full on the last one: total 70 on [10,20,30]
		// stores completes 2 and progress 30.
		if (completes > m_comboAmounts.Count - 1)
		{
			m_data.numComboCompletes = m_comboAmounts.Count - 1;
			m_data.currentComboProgress = m_comboAmounts[m_data.numComboCompletes];
		}
		else
		{
			m_data.numComboCompletes = completes;
			m_data.currentComboProgress = remaining;
		}
		int newCompletes = m_data.numComboCompletes - numComboCompletes;
		float progressDelta = 0f;
		for (int j = 0; j < newCompletes; j++)
		{
			if (OnComboComplete != null)
			{
				OnComboComplete();
			}
			if (j == 0)
			{
				progressDelta = 1f - percentComplete;
			}
			else
			{
				progressDelta += 1f;
			}
		}
		// The delta is measured in bar lengths: going from 5/10 to two completes plus 5/30 gives
		// 0.5 + 1 + 0.167.
		if (newCompletes > 0)
		{
			progressDelta += GetPercentComplete();
		}
		else
		{
			progressDelta += GetPercentComplete() - percentComplete;
		}
		OnComboProgress(progressDelta);
	}

	public TagEnum GetTagType()
	{
		return m_data.type;
	}

	public object GetSaveData()
	{
		return m_data;
	}

	public void LoadData(object data)
	{
		m_data = Util.JsonCoerceType<BonusBarData>(data);
	}
}
