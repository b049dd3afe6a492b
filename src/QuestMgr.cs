using System;
using System.Collections.Generic;

/// <summary>
/// The player's quests: up to MAX_CURRENT_QUESTS are offered at once, taken in config order from
/// those the player's age allows and that are not yet claimed or dismissed, with at most one timed
/// quest among them. Event quests (event_main, event_quest1..5) are kept apart. What became of a
/// quest is kept in the lifetime quest stat named like the quest, so it is saved with the player.
/// AddLifetimeStat is where game actions count toward quests and achievements.
/// </summary>
public class QuestMgr
{
	public const int MAX_CURRENT_QUESTS = 3;

	private const int QUEST_CLAIMED = 1;

	private const int QUEST_DISMISSED = 2;

	private const double EVENT_PROGRESS_NOTICE = Main.SECONDS_IN_A_DAY;

	private const double EVENT_END_NOTICE = Consts.SECONDS_PER_HOUR;

	public static QuestMgr instance;

	private List<Quest> m_quests = new List<Quest>();

	private Dictionary<TagEnum, Quest> m_eventQuests = new Dictionary<TagEnum, Quest>(TagEnumComparer.Instance);

	private List<Quest> m_currentQuests = new List<Quest>();

	private bool m_started;

	public QuestMgr()
	{
	}

	public void Init(List<QuestConfig> configs)
	{
		m_quests.Clear();
		m_eventQuests.Clear();
		m_currentQuests.Clear();
		foreach (QuestConfig config in configs)
		{
			if (IsEventQuestName(config.name))
			{
				m_eventQuests[config.name] = new Quest(config);
			}
			else
			{
				m_quests.Add(new Quest(config));
			}
		}
	}

	/// <summary>
	/// Quests are offered from here on (the first-time rail starts them; after it they always are);
	/// the HUD's quest button shows them.
	/// </summary>
	public void Start()
	{
		m_started = true;
		RefreshCurrentQuests();
		WinMgr.GetInstance().laypWin.UpdateUI();
	}

	public static void AddLifetimeStat(TagEnum stat, int amount = 1)
	{
		if (Main.GetInstance() == null || Main.GetInstance().pm == null)
		{
			return;
		}
		Main.GetInstance().pm.UpdateLifetimeQuestStat(stat, amount);
		OnStatChanged(stat);
	}

	public static void SetLifetimeStat(TagEnum stat, int amount)
	{
		if (Main.GetInstance() == null || Main.GetInstance().pm == null)
		{
			return;
		}
		Main.GetInstance().pm.SetLifetimeQuestStat(stat, amount);
		OnStatChanged(stat);
	}

	private static void OnStatChanged(TagEnum stat)
	{
		if (AchievementMgr.instance != null)
		{
			AchievementMgr.instance.UpdateAchievementsByCounter(stat);
		}
	}

	public bool AreQuestsActive()
	{
		return (m_started || !Main.GetInstance().pm.IsInFTUE()) && GetCurrentQuests().Count > 0;
	}

	public List<Quest> GetCurrentQuests()
	{
		RefreshCurrentQuests();
		return m_currentQuests;
	}

	public bool CanClaimReward()
	{
		foreach (Quest quest in GetCurrentQuests())
		{
			if (quest.CanClaimReward())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A timed quest ran out before it was done.
	/// </summary>
	public bool HasExpiredQuest()
	{
		foreach (Quest quest in GetCurrentQuests())
		{
			if (quest.IsTimedQuest() && quest.GetTimeRemaining() <= 0.0 && !quest.WasCompletedInTime())
			{
				return true;
			}
		}
		return false;
	}

	public void ClaimReward(TagEnum name)
	{
		Quest quest = FindCurrent(name);
		if (quest == null || !quest.CanClaimReward())
		{
			return;
		}
		PlayerModel pm = Main.GetInstance().pm;
		foreach (DeltaConfig reward in quest.config.rewards)
		{
			pm.SimAdd(reward.tag, reward.GetAmount());
		}
		Finish(quest, QUEST_CLAIMED);
	}

	/// <summary>
	/// Drops a quest that can no longer be done (a timed quest past its time).
	/// </summary>
	public void DismissQuest(TagEnum name)
	{
		Quest quest = FindCurrent(name);
		if (quest != null)
		{
			Finish(quest, QUEST_DISMISSED);
		}
	}

	public bool IsClaimed(Quest quest)
	{
		return GetQuestState(quest) == QUEST_CLAIMED;
	}

	public Quest GetEventQuest(TagEnum name)
	{
		Quest quest;
		return m_eventQuests.TryGetValue(name, out quest) ? quest : null;
	}

	public int GetNumEventQuestsComplete()
	{
		int count = 0;
		foreach (Quest quest in m_eventQuests.Values)
		{
			if (quest.config.name != TagEnum.event_main && quest.IsComplete())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Whether the reward of event tier index (0 = event_quest1) was claimed.
	/// </summary>
	public bool HasClaimedEvent(int index)
	{
		Quest quest = GetEventQuest(Tag.GetTagFromString("event_quest" + (index + 1)));
		return quest != null && IsClaimed(quest);
	}

	public int NumOfUnclaimedEventRewards()
	{
		int count = 0;
		foreach (Quest quest in m_eventQuests.Values)
		{
			if (quest.config.name != TagEnum.event_main && quest.IsComplete() && !IsClaimed(quest))
			{
				count++;
			}
		}
		return count;
	}

	public LocalNotif GetEventStartNotification()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		return config == null ? null : EventNotification("notification_event_start", config.startDate);
	}

	public LocalNotif GetEventProgressNotification()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		return config == null ? null : EventNotification("notification_event_progress", config.endDate.AddSeconds(-EVENT_PROGRESS_NOTICE));
	}

	public LocalNotif GetEventEndNotification()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		return config == null ? null : EventNotification("notification_event_end", config.endDate.AddSeconds(-EVENT_END_NOTICE));
	}

	public LocalNotif GetEventRewardClaimNotification()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		if (config == null || NumOfUnclaimedEventRewards() == 0)
		{
			return null;
		}
		return EventNotification("notification_event_reward_claim", config.endDate);
	}

	public LocalNotif GetEventPreRewardEndNotification()
	{
		EventConfig config = Main.gameConfig.eventConfig;
		if (config == null || NumOfUnclaimedEventRewards() == 0)
		{
			return null;
		}
		return EventNotification("notification_event_pre_reward_end", config.rewardDate.AddSeconds(-EVENT_PROGRESS_NOTICE));
	}

	private static LocalNotif EventNotification(string bodyKey, DateTime fireDate)
	{
		MiscMessageMgr messages = Main.GetInstance().miscMessagesMgr;
		return LocalNotificationFactory.Instance.CreateNotification(messages.GetWithLoc("notification_event_title"), messages.GetWithLoc(bodyKey), fireDate);
	}

	private static bool IsEventQuestName(TagEnum name)
	{
		return name == TagEnum.event_main || Tag.GetStringFromTag(name).StartsWith("event_quest", StringComparison.Ordinal);
	}

	private Quest FindCurrent(TagEnum name)
	{
		foreach (Quest quest in m_currentQuests)
		{
			if (quest.config.name == name)
			{
				return quest;
			}
		}
		return null;
	}

	private int GetQuestState(Quest quest)
	{
		if (quest.config.name == TagEnum.NULL)
		{
			return 0;
		}
		return Main.GetInstance().pm.GetLifetimeQuestStat(quest.config.name);
	}

	private void Finish(Quest quest, int state)
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (quest.config.name != TagEnum.NULL)
		{
			pm.SetLifetimeQuestStat(quest.config.name, state);
		}
		if (quest.IsTimedQuest())
		{
			pm.SetTimedQuestTimestamp(0.0);
		}
		m_currentQuests.Remove(quest);
		RefreshCurrentQuests();
		Main.GetInstance().SavePlayerModel();
	}

	private void RefreshCurrentQuests()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (pm == null)
		{
			return;
		}
		bool hasTimed = false;
		foreach (Quest quest in m_currentQuests)
		{
			hasTimed |= quest.IsTimedQuest();
		}
		foreach (Quest quest in m_quests)
		{
			if (m_currentQuests.Count >= MAX_CURRENT_QUESTS)
			{
				break;
			}
			if (m_currentQuests.Contains(quest) || GetQuestState(quest) != 0 || quest.config.minAge > pm.GetAge() || (quest.IsTimedQuest() && hasTimed))
			{
				continue;
			}
			if (quest.IsTimedQuest())
			{
				hasTimed = true;
				if (pm.GetTimedQuestTimestamp() <= 0.0)
				{
					pm.SetTimedQuestTimestamp(Main.getTime());
				}
			}
			m_currentQuests.Add(quest);
		}
	}
}
