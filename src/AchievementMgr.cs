/*
 * Builds every achievement from configs and indexes them by the stat tags they follow, so that a
 * change to one counter updates only the achievements that watch it. A non-streak achievement is
 * indexed under the stat its current tier reports at init. A streak achievement is indexed under
 * both its temporary and permanent counters. Saving keys each achievement's data by its title.
 * Loading restores the achievements it finds, updates them, and resets the rest. The static
 * instance is only stored and returned here.
 */
using System.Collections.Generic;

public class AchievementMgr
{
    public List<Achievement> achievements;

    static private AchievementMgr m_instance;

    private Dictionary<TagEnum, List<Achievement>> m_achievementsByCounter;


    public AchievementMgr()
    {
        achievements = new List<Achievement>();
        // The index uses TagEnumComparer for key equality. The scan in UpdateAchievementsByCounter
        // uses the same comparer, so both paths match tags the same way.
        m_achievementsByCounter = new Dictionary<TagEnum,List<Achievement>>(TagEnumComparer.Instance);
    }

    public static AchievementMgr instance
    {
        get
        {
            return m_instance;
        }

        set
        {
            m_instance = value;
        }
    }

    public void UpdateAchievementsByCounter(TagEnum counter)
    {
        // Achievements without an index entry for this counter can still be reached by the scan
        // below.
        if (m_achievementsByCounter.ContainsKey(counter))
        {
            foreach (var ach in m_achievementsByCounter[counter])
            {
                ach.Update();
            }
        }
        // A later tier may track a stat other than the one indexed at init.
        foreach (var ach in achievements)
        {
            // Only non-streak achievements whose current stat now equals the counter are taken.
            // Any already in the indexed list are skipped, so no achievement updates twice in one
            // call.
            if (!ach.GetIsStreak() && TagEnumComparer.Instance.Equals(ach.GetLifetimeStat(), counter)
                && !(m_achievementsByCounter.ContainsKey(counter) && m_achievementsByCounter[counter].Contains(ach)))
            {
                ach.Update();
            }
        }
    }

    public void Init(List<AchievementConfig> achConfigs)
    {
        // Both collections are cleared, so calling Init again rebuilds the set instead of adding
        // to it.
        achievements.Clear();
        m_achievementsByCounter.Clear();
        foreach (AchievementConfig config in achConfigs)
        {
            var ach = new Achievement(config);
            achievements.Add(ach);
            if (!ach.GetIsStreak())
            {
                // The index key is read from each new achievement's current tier at construction
                // time. Any later change of stat is handled by the scan in
                // UpdateAchievementsByCounter.
                if (!m_achievementsByCounter.ContainsKey(ach.GetLifetimeStat()))
                {
                    m_achievementsByCounter[ach.GetLifetimeStat()] = new List<Achievement>();
                }
                m_achievementsByCounter[ach.GetLifetimeStat()].Add(ach);
            }
            else
            {
                if (!m_achievementsByCounter.ContainsKey(ach.GetTempCounter()))
                {
                    m_achievementsByCounter[ach.GetTempCounter()] = new List<Achievement>();
                }
                m_achievementsByCounter[ach.GetTempCounter()].Add(ach);

                // A streak achievement sits in two lists, so a change to either counter re-runs
                // its streak logic.
                if (!m_achievementsByCounter.ContainsKey(ach.GetPermanentCounter()))
                {
                    m_achievementsByCounter[ach.GetPermanentCounter()] = new List<Achievement>();
                }
                m_achievementsByCounter[ach.GetPermanentCounter()].Add(ach);
            }
        }
    }

    public int GetNumCompleted()
    {
        int totalCompleted = 0;
        foreach (Achievement ach in achievements)
        {
            totalCompleted += ach.GetNumTiersCompleted();
        }
        return totalCompleted;
    }

    public int GetTotalAvailable()
    {
        // Each achievement counts as three tiers. For example, 10 achievements give 30.
        return achievements.Count * 3;
    }

    /// <summary>
    /// Returns true at the first tier, in any achievement, that can claim a reward.
    /// </summary>
    public bool AchievementReadyToBeClaimed()
    {
        foreach (Achievement ach in achievements)
        {
            foreach (AchievementTier tier in ach.tiers )
            {
                if (tier.CanClaimReward())
                    return true;
            }
        }
        return false;
    }

    public Dictionary<string, object> GetSaveObject()
    {
        var data = new Dictionary<string, object>();
        foreach (Achievement ach in achievements)
        {
            // If two achievements share a title, the later one's data overwrites the earlier
            // one's.
            data[ach.GetTitle()] = ach.GetSaveData();
        }

        return data;
    }

    public void LoadObject(object obj)
    {
        // A null or non-dictionary input leaves every achievement as it is.
        var data = obj as Dictionary<string, object>;
        if (data == null)
        {
            return;
        }

        foreach (Achievement ach in achievements)
        {
            if (data.ContainsKey(ach.GetTitle()))
            {
                ach.LoadData(data[ach.GetTitle()]);
                // Update runs right after loading so the tiers catch up with the current stats and
                // the UI refreshes.
                ach.Update();
            }
            else
            {
                // An achievement missing from the save is reset, which also clears its streak temp
                // counter.
                ach.Reset();
            }
        }
    }
}
