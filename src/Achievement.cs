/*
 * Turns one achievement config into a list of tiers and pushes a stat tag into those tiers on each
 * Update. A non-streak achievement gives every tier the same lifetime stat. A streak achievement
 * updates only the current tier, and it copies the temporary streak counter into the permanent one
 * once the temporary counter reaches that tier's total. The current tier also decides which stat
 * is reported, because its alternate stat overrides the config's stat. Save data maps each tier
 * number, as a string, to that tier's own data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Achievement
{
  public const string COUNT_TYPE_TOTAL = "total";
  public const string COUNT_TYPE_TOTAL_POSITIVE = "total_positive";
  public const string COUNT_TYPE_TOTAL_NEGATIVE = "total_negative";
  public const string COUNT_TYPE_SINGLE_POSITIVE = "single_positive";
  public const string COUNT_TYPE_SINGLE_NEGATIVE = "single_negative";
  public const string COUNT_TYPE_SET_VALUE = "set_value";

  public List<AchievementTier> tiers;

  private AchievementConfig m_config;

  public Achievement(AchievementConfig config)
  {
    m_config = config;

    tiers = new List<AchievementTier>();
    foreach (AchievementTierConfig tierConfig in config.tiers)
    {
      tiers.Add(new AchievementTier(tierConfig, this));
    }
  }

  public void Update()
  {
    foreach (AchievementTier tier in tiers)
    {
      if (!GetConfig().isStreak)
      {
        // Every tier gets the stat that the current tier reports, so a tier's alternate stat also
        // applies to the other tiers during this pass.
        tier.Update(GetLifetimeStat());
      }
      else
      {
        // Streak progress moves only the current tier. Other tiers keep whatever state they had.
        if (tier == GetCurrentTier())
        {
          int tempStat = Main.GetInstance().pm.GetLifetimeQuestStat(GetConfig().streakTempCounter);
          int perStat = Main.GetInstance().pm.GetLifetimeQuestStat(GetConfig().streakPermanentCounter);

          // Worked case: tier total 5, permanent 3, temp 5. The permanent counter becomes 5, the
          // tier reads the permanent counter, and temp goes back to 0. With temp 4, the tier reads
          // temp instead.
          if (perStat < tier.GetTotalAmount())
          {
            if (tempStat >= tier.GetTotalAmount())
            {
              // The permanent counter must be written before tier.Update reads it. Otherwise the
              // tier would see the old value.
              Main.GetInstance().pm.SetLifetimeQuestStat(GetConfig().streakPermanentCounter, tier.GetTotalAmount());
              tier.Update(GetConfig().streakPermanentCounter);
              Main.GetInstance().pm.SetLifetimeQuestStat(GetConfig().streakTempCounter, 0);
            }
            else
            {
              tier.Update(GetConfig().streakTempCounter);
            }
          }
          else
          {
            tier.Update(GetConfig().streakPermanentCounter);
          }
        }
      }
    }

    // The UI refreshes once per call, after all tiers are updated.
    WinMgr.GetInstance().laypWin.UpdateUI();
  }

  public void ResetTempCounter()
  {
    QuestMgr.SetLifetimeStat(GetConfig().streakTempCounter, 0);
  }

  public string GetTitle()
  {
    return m_config.name.ToString();
  }

  public string GetDisplayTitle()
  {
    return LocMgr.instance.Get(m_config.displayNameID);
  }

  /// <summary>
  /// If the current tier's config names an alternate stat other than NONE, that stat wins.
  /// Otherwise the achievement-level stat is returned.
  /// </summary>
  public TagEnum GetLifetimeStat()
  {
    var tierConfig = GetCurrentTier().GetConfig();
    if (tierConfig.alternateStat != TagEnum.NONE)
    {
        return tierConfig.alternateStat;
    }
    return GetConfig().lifetimeStat;
  }

  public AchievementConfig GetConfig()
  {
    return m_config;
  }

  public int GetNumTiersCompleted()
  {
    int numCompleted = 0;
    foreach (AchievementTier tier in tiers)
    {
      if (tier.IsComplete())
      {
        numCompleted++;
      }
    }
    return numCompleted;
  }

  /// <summary>
  /// The index counts complete tiers that cannot claim a reward, and it stops at the first complete
  /// tier that can. Incomplete tiers are skipped without adding to the count. Example: claimed,
  /// claimed, claimable gives 2; claimed, incomplete, incomplete gives 1.
  /// </summary>
  public AchievementTier GetCurrentTier()
  {
    int currTierIndex = 0;
    foreach (AchievementTier tier in tiers)
    {
      if (tier.IsComplete())
      {
          if ( tier.CanClaimReward() )
          {
            break;
          }
          currTierIndex++;
      }
    }

    // When all tiers are complete and claimed, the index would run one past the end, so it is
    // pinned to the last tier.
    if (currTierIndex >= tiers.Count)
      currTierIndex = tiers.Count-1;

    return tiers[currTierIndex];
  }

  public bool GetIsStreak()
  {
    return GetConfig().isStreak;
  }

  public TagEnum GetTempCounter()
  {
    return GetConfig().streakTempCounter;
  }

  public TagEnum GetPermanentCounter()
  {
    return GetConfig().streakPermanentCounter;
  }

  public void Reset()
  {
    // Reset also zeroes the streak temp counter stat, even for non-streak achievements.
    ResetTempCounter();
    foreach (AchievementTier tier in tiers)
    {
      tier.Reset();
    }
  }


  public object GetSaveData()
  {
    var data = new Dictionary<string, object>();
    foreach (AchievementTier tier in tiers)
    {
      data[tier.GetNumber().ToString()] = tier.GetSaveData();
    }
    return data;
  }

  /// <summary>
  /// Tiers whose number is not a key in the data keep their current state.
  /// </summary>
  public void LoadData(object obj)
  {
    var data = obj as Dictionary<string, object>;
    if (data == null)
    {
      return;
    }

    foreach (AchievementTier tier in tiers)
    {
      object tierData;
      if (data.TryGetValue(tier.GetNumber().ToString(), out tierData))
      {
        tier.LoadData(tierData);
      }
    }
  }
}
