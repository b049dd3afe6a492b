using System.Text;

/// <summary>
/// A quest the player works on. Progress is the lifetime quest stat the quest counts; the goal is
/// the one for the player's age when the config gives one. A timed quest runs from the time the
/// player model keeps (GetTimedQuestTimestamp) for availableTime seconds.
/// </summary>
public class Quest
{
	public QuestConfig config;

	// when the goal was first seen reached (0 = not yet)
	private double m_completedTime;

	public Quest(QuestConfig config)
	{
		this.config = config;
	}

	public TagEnum GetCategory()
	{
		return config.category;
	}

	public bool IsTimedQuest()
	{
		return config.category == TagEnum.timed_quest;
	}

	public TagEnum GetQuestDifficulty()
	{
		return config.difficulty;
	}

	public TagEnum GetLifetimeStatId()
	{
		return config.lifetimeStat;
	}

	public int GetCurrentAmount()
	{
		if (config.name == TagEnum.event_main)
		{
			return QuestMgr.instance.GetNumEventQuestsComplete();
		}
		return Main.GetInstance().pm.GetLifetimeQuestStat(config.lifetimeStat);
	}

	public int GetTotalAmount()
	{
		return config.amount;
	}

	/// <summary>
	/// The goal for the player's age, or the quest's amount where the config gives none.
	/// </summary>
	public int GetAppropriateGoalAmount()
	{
		int age = Main.GetInstance().pm.GetAge();
		if (config.ageAmounts != null && age >= 0 && age < config.ageAmounts.Length && config.ageAmounts[age] > 0)
		{
			return config.ageAmounts[age];
		}
		return config.amount;
	}

	public bool IsComplete()
	{
		bool complete = GetCurrentAmount() >= GetAppropriateGoalAmount();
		if (complete && m_completedTime <= 0.0)
		{
			m_completedTime = Main.getTime();
		}
		return complete;
	}

	/// <summary>
	/// Seconds left of a timed quest; other quests never run out.
	/// </summary>
	public double GetTimeRemaining()
	{
		if (!IsTimedQuest())
		{
			return double.MaxValue;
		}
		return Main.GetInstance().pm.GetTimedQuestTimestamp() + config.availableTime - Main.getTime();
	}

	public bool WasCompletedInTime()
	{
		if (!IsComplete())
		{
			return false;
		}
		return !IsTimedQuest() || m_completedTime <= Main.GetInstance().pm.GetTimedQuestTimestamp() + config.availableTime;
	}

	public bool CanClaimReward()
	{
		return IsComplete() && WasCompletedInTime() && !QuestMgr.instance.IsClaimed(this);
	}

	public StringBuilder GetDescription(StringBuilder sb)
	{
		return sb.AppendFormat(LocMgr.instance.Get(config.descriptionID), GetAppropriateGoalAmount());
	}

	public string GetDescription()
	{
		return GetDescription(new StringBuilder()).ToString();
	}

	public StringBuilder GetSummary(StringBuilder sb)
	{
		return sb.AppendFormat(LocMgr.instance.Get(config.summaryID), GetAppropriateGoalAmount());
	}

	public StringBuilder GetFailed(StringBuilder sb)
	{
		return sb.AppendFormat(LocMgr.instance.Get(config.failedID), GetAppropriateGoalAmount());
	}
}
