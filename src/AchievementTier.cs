using System;
using System.Collections.Generic;

/// <summary>
/// One tier of an achievement: how far the counted stat has come toward the tier's amount, and
/// whether its reward was claimed.
/// </summary>
public class AchievementTier
{
	private AchievementTierConfig m_config;

	private Achievement m_achievement;

	private int m_currentAmount;

	private bool m_complete;

	private bool m_claimed;

	public AchievementTier(AchievementTierConfig config, Achievement achievement)
	{
		m_config = config;
		m_achievement = achievement;
	}

	public AchievementTierConfig GetConfig()
	{
		return m_config;
	}

	public int GetNumber()
	{
		return m_config.number;
	}

	public int GetTotalAmount()
	{
		return m_config.amount;
	}

	public int GetCurrentAmount()
	{
		return m_currentAmount;
	}

	/// <summary>
	/// Reads the stat the tier counts; once reached, the tier stays complete.
	/// </summary>
	public void Update(TagEnum stat)
	{
		m_currentAmount = Main.GetInstance().pm.GetLifetimeQuestStat(stat);
		if (m_currentAmount >= GetTotalAmount())
		{
			m_complete = true;
		}
	}

	public bool IsComplete()
	{
		return m_complete;
	}

	public bool CanClaimReward()
	{
		return m_complete && !m_claimed;
	}

	public void Reset()
	{
		m_currentAmount = 0;
		m_complete = false;
		m_claimed = false;
	}

	public object GetSaveData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["complete"] = m_complete;
		data["claimed"] = m_claimed;
		return data;
	}

	public void LoadData(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		object value;
		m_complete = data.TryGetValue("complete", out value) && Convert.ToBoolean(value);
		m_claimed = data.TryGetValue("claimed", out value) && Convert.ToBoolean(value);
	}
}
