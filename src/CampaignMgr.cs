/*
 * Tracks a player's progress through a sequence of campaigns, each made of dots (maps) joined by
 * edges. LoadCampaign copies the current campaign's dots, edges and rewards from CampaignConfig,
 * and most queries then read those lists. Per-map results live under a "<campaign>_<dot>" key:
 * StartAttack sets activeDot and counts plays, and SaveResources and EndAttack store the best star
 * result under that key. IsConquered reads those stars, and EndAttack sets the advance flag once
 * the last dot falls. GetSaveObject and LoadObject round-trip this state, and LoadObject ends by
 * reloading the campaign lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampaignMgr
{
    /// <summary>
    /// Set by StartAttack and cleared by EndAttack and Reset; SaveResources and EndAttack do
    /// nothing while it is null, because they need it to build the map key.
    /// </summary>
    public CampaignDotConfig activeDot;

    //Dictionary<mapID, Dictionary<Resource, Amount>

    private Dictionary<string, Dictionary<TagEnum, int>> m_campaignMapResourcesEarned;

    //Dictionary<CampaignDotConfigID, PlayCount>
    private Dictionary<string, int> m_campaignMapPlayCount;

    /// <summary>
    /// Written only by GiveCampaignRewards(TagEnum); missing keys read as not claimed.
    /// </summary>
    private Dictionary<TagEnum, bool> m_hasClaimedRewards;

    /// <summary>
    /// A level number matched against CampaignLevelConfig.level, not a list position;
    /// AdvanceToNextCampaign caps it at the number of configured levels.
    /// </summary>
    private int m_currentCampaignIndex = 1;

    /// <summary>
    /// Set by EndAttack on a first conquest that completes every dot, and cleared by
    /// AdvanceToNextCampaign.
    /// </summary>
    private bool canAdvanceCampaign;

    /// <summary>
    /// These three lists stay null until LoadCampaign runs, and CanBeReached, IsConquered,
    /// IsCampaignFinished and BeatUpToCampaign all read them.
    /// </summary>
    public List<CampaignDotConfig> dots;
    public List<CampaignEdgeConfig> edges;
    public List<DeltaConfig> rewards;

    CTWEventMgr m_ctwEventMgr;
    public CampaignMgr()
    {
        m_campaignMapResourcesEarned = new Dictionary<string, Dictionary<TagEnum, int>>();
        m_campaignMapPlayCount = new Dictionary<string, int>();
        m_hasClaimedRewards = new Dictionary<TagEnum, bool>(TagEnumComparer.Instance);
        m_ctwEventMgr = new CTWEventMgr();
    }

    public CTWEventMgr GetCTWEventMgr()
    {
        return m_ctwEventMgr;
    }

    public void Reset()
    {
        m_campaignMapResourcesEarned.Clear();        
        // Clears earned resources and the active attack but leaves the campaign index, play counts
        // and claimed-reward flags untouched.
        m_ctwEventMgr.Reset();
        activeDot = null;
    }

    public void LoadCampaign()
    {
        using (var profiler = new ScopeProfiler("CampaignMgr.LoadCampaign", ProfileCategory.General, true,
                                                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            TagEnum campaignId = GetCurrentCampaign();
            dots = CampaignConfig.GetCampaignConfig(campaignId).campaignDots;
            rewards = CampaignConfig.GetCampaignConfig(campaignId).rewards;
            edges = CampaignConfig.GetCampaignConfig(campaignId).campaignEdges;
            // Hands this manager to CampaignWinController after the lists are loaded, so it sees
            // the new campaign's data.
            CampaignWinController.SetReferences(this);
        }
    }

    public TagEnum GetCampaign(int campaignLevel)
    {
        CampaignLevelConfig campaignConfig = CampaignLevelConfig.GetCampaignLevelConfig(campaignLevel);
        return campaignConfig.campaignId;
    }

    public TagEnum GetCurrentCampaign()
    {
        // Throws or fails inside GetCampaign if no level config matches the current index, since
        // the config is used without a null check.
        return GetCampaign(m_currentCampaignIndex);
    }

    /// <summary>
    /// Returns the level of a campaign if it can be found.
    /// If it can't be found, returns 0.
    /// </summary>
    /// <param name="campaignId">Campaign ID.</param>
    public int GetCampaignLevel(TagEnum campaignId)
    {
        CampaignLevelConfig config = CampaignLevelConfig.GetCampaignLevelConfig(campaignId);
        if (config == null)
        {
            return 0;
        }

        return config.level;
    }

    public int GetCampaignAgeRequirement(TagEnum campaignId)
    {
        CampaignLevelConfig config = CampaignLevelConfig.GetCampaignLevelConfig(campaignId);
        if (config == null)
        {
            return 0;
        }

        return config.age;
    }

    /// <summary>
    /// Gets number of Required Dots for a map
    ///
    /// </summary>
    public CampaignLevelConfig GetCampaignDotRequirement(TagEnum campaignId)
    {
        CampaignLevelConfig config = CampaignLevelConfig.GetCampaignLevelConfig(campaignId);
        return config;
    }

    public int GetNextCampaignAgeRequirement()
    {
        CampaignLevelConfig nextCampaignConfig;
        if (TryGetNextCampaign(out nextCampaignConfig))
        {
            return nextCampaignConfig.age;
        }
        else
        {
            return 0;
        }
    }

    public bool TryGetNextCampaign(out CampaignLevelConfig config)
    {
        // Looks up the level numbered one above the current one; with levels 1 to 3 and index 3,
        // this returns false and config is null.
        return TryGetCampaignLevel(m_currentCampaignIndex + 1, out config);
    }

    public bool HasNextCampaign()
    {
        CampaignLevelConfig config;

        return TryGetCampaignLevel(m_currentCampaignIndex + 1, out config);
    }

    public int GetNumCampaigns()
    {
        // Counts configured levels; AdvanceToNextCampaign uses this count as the highest index it
        // will step to.
        return Main.gameConfig.campaignLevels.Count;
    }

    public bool HasPreviousCampaign()
    {
        CampaignLevelConfig config;

        return TryGetCampaignLevel(m_currentCampaignIndex - 1, out config);
    }

    public bool TryGetCampaignLevel(int campaignIndex, out CampaignLevelConfig config)
    {
        // Linear scan returning the first config whose level equals campaignIndex; no match leaves
        // config null and returns false.
        foreach (var level in Main.gameConfig.campaignLevels)
        {
            // assumes campaign levels will be sequential
            if (level.level == campaignIndex)
            {
                config = level;
                return true;
            }
        }

        config = null;
        return false;
    }

    public TagEnum GetNextCampaign()
    {
        return GetCampaign(m_currentCampaignIndex + 1);
    }

    public void AdvanceToNextCampaign()
    {
        // With three configured levels the index stops at 3; the advance flag below is still
        // cleared when no step is taken.
        if (m_currentCampaignIndex < Main.gameConfig.campaignLevels.Count)
        {
            m_currentCampaignIndex++;
        }
        canAdvanceCampaign = false;
    }

    public void RevertToPreviousCampaign()
    {
        // Moves back only when a level config exists for the previous index.
        if (HasPreviousCampaign())
        {
            m_currentCampaignIndex--;
        }
    }

    public void SetCampaign(int campaignNum)
    {
        if (campaignNum > m_currentCampaignIndex)
        {
            // Steps one level at a time so each step keeps the cap and existence checks of
            // AdvanceToNextCampaign and RevertToPreviousCampaign; a target outside the configured
            // range stops at the last valid level.
            for (int i = m_currentCampaignIndex; i < campaignNum; ++i)
            {
                AdvanceToNextCampaign();
            }
        }
        else if (campaignNum < m_currentCampaignIndex)
        {
            for (int i = m_currentCampaignIndex; i > campaignNum; --i)
            {
                RevertToPreviousCampaign();
            }
        }
        // Reloads the campaign lists even when campaignNum equals the current index.
        LoadCampaign();
    }

    public string GetCampaignName(TagEnum id) {
        CampaignConfig campaign = CampaignConfig.GetCampaignConfig(id);
        return LocMgr.instance.Get(campaign.displayNameId);
    }

    public int GetStarTallyForCampaign(TagEnum cID) {
        int overallTotal = 0;
        CampaignConfig cc = CampaignConfig.GetCampaignConfig(cID);
        int dotID;
        int currentStarTally;
        string mapID;
        // Sums stored STARS over attackable dots only; dots that cannot be attacked add nothing
        // even though IsConquered treats them as conquered.
        foreach (CampaignDotConfig dot in cc.campaignDots) {
            if (!dot.canAttack) {
                continue;
            }
            dotID = dot.id;
            mapID = GetMapID(cID, dotID);
            currentStarTally = GetResourceForCampaign(mapID, TagEnum.STARS);
            overallTotal += currentStarTally;
        }
        return overallTotal;
    }

    public int GetStarGoalForCampaign( TagEnum cID ) {
        int overallTotal = 0;
        CampaignConfig cc = CampaignConfig.GetCampaignConfig(cID);
        bool canAttack;
        foreach ( CampaignDotConfig dot in cc.campaignDots )
        {
            canAttack = dot.canAttack;
            if ( canAttack )
            {
                // Each attackable dot is worth five stars, matching what Conquer grants; four
                // attackable dots give a goal of 20.
                overallTotal += 5;
            }
        }
        return overallTotal;
    }

    public bool CanBeReached(CampaignDotConfig keyDot)
    {
        // Treats the numbers 1 to dots.Count as dot ids, so it assumes ids run in that range.
        for (int i = 0; i < dots.Count; i++)
        {
            int index = i + 1;
            if (IsConquered(index))
            {
                foreach (CampaignEdgeConfig edge in edges)
                {
                    // Edges are used as undirected: a conquered dot at either end of an edge
                    // counts. For example, with dot 2 conquered and an edge 2 to 5, dot 5 is
                    // reachable.
                    if (edge.origin == index || edge.destination == index)
                    {
                        if (edge.origin == keyDot.id || edge.destination == keyDot.id)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }



    private string GetCurrentMapID()
    {
        return GetMapID(GetCurrentCampaign(), activeDot.id);
    }

    public static string GetMapID(TagEnum campaignID, int dotID)
    {
        // Joins the campaign tag's name and the dot id with an underscore; dot 7 of a campaign
        // gives "<campaign name>_7". The save data and every resource lookup use this key.
        string id = campaignID.ToString() + "_" + dotID;
        return id;
    }

    public bool IsConquered(int dotID)
    {
        return IsConquered(dotID, GetCurrentCampaign());
    }

    public bool IsConquered(int dotID, TagEnum campaignID)
    {
        // Dot id 0 is never conquered.
        if (dotID == 0)
        {
            return false;
        }

        // The canAttack lookup searches the loaded dots list even when campaignID names a
        // different campaign.
        CampaignDotConfig configDot = dots.Find(delegate(CampaignDotConfig wc)
        {
            return wc.id.Equals(dotID);
        });

        // A dot that cannot be attacked counts as conquered without any stored stars.
        if (configDot != null && configDot.canAttack == false)
        {
            return true;
        }

        string mapID = CampaignMgr.GetMapID(campaignID, dotID);
        int starsEarned = 0;
        if (m_campaignMapResourcesEarned.ContainsKey(mapID))
        {
            // Reads STARS directly, so a stored entry for this map must contain a STARS key or the
            // lookup throws.
            starsEarned = m_campaignMapResourcesEarned[mapID][TagEnum.STARS];
        }
        if (starsEarned >= 1)
        {
            return true;
        }
        return false;
    }

    public void Conquer(CampaignDotConfig dot)
    {
        int STARS_TO_ADD = 5;
        string mapID = CampaignMgr.GetMapID(GetCurrentCampaign(), dot.id);
        // Replaces whatever was stored for the map with a fresh set holding only five stars, the
        // most a dot is counted for in GetStarGoalForCampaign.
        Dictionary<TagEnum, int> rewards = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
        rewards.Add(TagEnum.STARS, STARS_TO_ADD);
        SetResourcesForCampaign(mapID, rewards);
    }

    public void StartAttack(CampaignDotConfig dot)
    {
        AudioMgr.Stream(TagEnum.search_for_battle_music);
        activeDot = dot;
        string mapID = GetMapID(GetCurrentCampaign(), dot.id);

        // Play count goes up when an attack starts, not when it ends, so abandoned attacks are
        // counted too.
        if (m_campaignMapPlayCount.ContainsKey(mapID))
        {
            m_campaignMapPlayCount[mapID]++;
        }
        else
        {
            m_campaignMapPlayCount.Add(mapID, 1);
        }
    }

    public void SaveResources(Dictionary<TagEnum, int> resources = null)
    {
        if (activeDot == null)
        {
            return;
        }
        if (resources != null)
        {
            string mapID = GetCurrentMapID();
            // Keeps the best star count: with 4 stars stored and 2 passed in, the passed
            // dictionary is changed to 4 before it replaces the stored one. The passed dictionary
            // is mutated and stored as is, and it must contain STARS when an entry already exists.
            if (HasSavedCampaignResources(mapID))
            {
                int previousTotalResources = GetResourceForCampaign(mapID, TagEnum.STARS);
                if (previousTotalResources > resources[TagEnum.STARS])
                {
                    resources[TagEnum.STARS] = previousTotalResources;
                }
            }
            SetResourcesForCampaign(mapID, resources);
        }
    }

    public void EndAttack(bool victory, Dictionary<TagEnum, int> resources = null)
    {
        if (activeDot == null)
        {
            return;
        }

        // Computed before the save below, because storing one or more stars would make IsConquered
        // return true and hide that this is the first win.
        bool firstConquest = victory && !IsConquered(activeDot.id);

        if (resources != null)
        {
            string mapID = GetCurrentMapID();
            if (HasSavedCampaignResources(mapID))
            {
                int previousTotalResources = GetResourceForCampaign(mapID, TagEnum.STARS);
                if (previousTotalResources > resources[TagEnum.STARS])
                {
                    resources[TagEnum.STARS] = previousTotalResources;
                }
            }
            // Uses the same best-star merge as SaveResources while activeDot is still set, since
            // GetCurrentMapID reads it.
            SetResourcesForCampaign(mapID, resources);//check and set highest resource earned
        }

        activeDot = null;

        // The flag is raised only on the win that conquers the last remaining dot; later wins on
        // finished campaigns leave it alone.
        if (firstConquest && IsCampaignFinished())
        {
            canAdvanceCampaign = true;
        }

    }

    public int GetPlayCount(string mapID)
    {
        if (m_campaignMapPlayCount.ContainsKey(mapID))
        {
            return m_campaignMapPlayCount[mapID];
        }
        return 0;
    }

    public bool HasSavedCampaignResources(string map)
    {
        return m_campaignMapResourcesEarned.ContainsKey(map);
    }

    public int GetResourceForCampaign(string map, TagEnum resource)
    {
        if (m_campaignMapResourcesEarned.ContainsKey(map))
        {
            if (m_campaignMapResourcesEarned[map].ContainsKey(resource))
            {
                return m_campaignMapResourcesEarned[map][resource];
            }
        }
        return 0;
    }

    void SetResourcesForCampaign(string map, Dictionary<TagEnum, int> resources)
    {
        // Stores the caller's dictionary itself, so later changes made by the caller affect the
        // saved progress.
        m_campaignMapResourcesEarned[map] = resources;
    }

    public bool IsCampaignFinished()
    {
        // Every dot must pass IsConquered; an empty dots list counts as finished.
        foreach (CampaignDotConfig dot in dots)
        {
            if (!IsConquered(dot.id))
            {
                return false;
            }
        }
        return true;
    }

    public bool ShouldAdvanceCampaign()
    {
        return canAdvanceCampaign;
    }

    public void ResetCampaigns()
    {
        // Returns to level 1 and clears earned resources but keeps play counts and claimed-reward
        // flags, then reloads lists for level 1.
        m_currentCampaignIndex = 1;
        m_campaignMapResourcesEarned.Clear();
        LoadCampaign();
    }

    public List<DeltaConfig> GetCampaignRewards()
    {
        return rewards;
    }

    /// <summary>
    /// Returns the crowns that a user will get for completing a certain level.
    /// </summary>
    /// <returns>The number of crowns to rewards.</returns>
    /// <param name="cID">The tag enum for the campaign level.</param>
    public int GetCampaignCrownRewards(TagEnum cID)
    {
        List<DeltaConfig> curCampaignRewards = CampaignConfig.GetCampaignConfig(cID).rewards;
        foreach (DeltaConfig reward in curCampaignRewards)
        {
            // Returns the amount of the first GEMS entry in that campaign's rewards, or 0 if none.
            if (reward.tag == TagEnum.GEMS)
            {
                return reward.GetAmount();
            }
        }

        return 0;
    }

    public void GiveCampaignRewards(TagEnum cID)
    {
        List<DeltaConfig> curCampaignRewards = CampaignConfig.GetCampaignConfig(cID).rewards;
        foreach (DeltaConfig reward in curCampaignRewards)
        {
            // Grants each reward of the named campaign, marks it claimed, then saves player state
            // so the claim is persisted with the grant.
            Main.GetInstance().pm.SimAdd(reward.tag, reward.GetAmount());
        }
        m_hasClaimedRewards[cID] = true;
        Main.GetInstance().SavePlayerState();
    }

    public bool HasClaimedReward(TagEnum cID)
    {
        if (m_hasClaimedRewards.ContainsKey(cID))
        {
            return m_hasClaimedRewards[cID];
        }
        return false;
    }

    public void GiveCampaignRewards()
    {
        // Uses the loaded campaign's rewards and reports analytics for GEMS, but neither marks the
        // campaign claimed nor saves player state.
        foreach (DeltaConfig reward in rewards)
        {
            Main.GetInstance().pm.SimAdd(reward.tag, reward.GetAmount());
            if (reward.tag == TagEnum.GEMS)
            {
                int totalGems = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
                Analytics.Platform.EarnEvent("finish", "campaign", string.Empty, TagEnum.GEMS, reward.GetAmount(), reward.GetAmount(),
                                             0, 0, 0, GetCurrentCampaign().ToString(), 0, 0, 1, totalGems, 0);
            }
        }
    }

    public Dictionary<string, object> GetSaveObject()
    {
        // Key names must match those read in LoadObject; the resource map is saved under
        // "campaignStats". The values are the live dictionaries, not copies.
        Dictionary<string, object> obj = new Dictionary<string, object>
        {
            { "m_currentCampaignIndex", m_currentCampaignIndex },
            { "campaignStats", m_campaignMapResourcesEarned},
            { "m_campaignMapPlayCount", m_campaignMapPlayCount },
            { "canAdvanceCampaign", canAdvanceCampaign },
            { "m_hasClaimedRewards", m_hasClaimedRewards },
            { "m_ctwEventMgr", m_ctwEventMgr.GetSaveObject() }

        };
        return obj;
    }

    public void LoadObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;

        // Save data without a campaign index leaves all current state and the loaded lists
        // unchanged.
        if (!dic.ContainsKey("m_currentCampaignIndex"))
        {
            return;
        }

        // A direct cast, so the stored value must already be a boxed int; play counts below go
        // through Convert.ToInt32 instead.
        m_currentCampaignIndex = (int)dic["m_currentCampaignIndex"];

        m_campaignMapResourcesEarned = new Dictionary<string, Dictionary<TagEnum, int>>();
        if (dic.ContainsKey("campaignStats"))
        {
            Dictionary<string, object> campaignResourcesEarned = dic["campaignStats"] as Dictionary<string, object>;
            foreach (string mapId in campaignResourcesEarned.Keys)
            {
                Dictionary<string, object> resourcesEarned = campaignResourcesEarned[mapId] as Dictionary<string, object>;
                // Rebuilt with TagEnumComparer, converting each saved resource name back into a
                // TagEnum with Tag.GetTagFromString.
                m_campaignMapResourcesEarned[mapId] = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
                foreach (string resource in resourcesEarned.Keys)
                {
                    TagEnum tag = Tag.GetTagFromString(resource);
                    m_campaignMapResourcesEarned[mapId][tag] = (int)resourcesEarned[resource];
                }
            }
        }

        m_campaignMapPlayCount = new Dictionary<string, int>();
        if (dic.ContainsKey("m_campaignMapPlayCount"))
        {
            Dictionary<string, object> campaignMapPlayCount = dic["m_campaignMapPlayCount"] as Dictionary<string, object>;
            foreach (string campaignMapId in campaignMapPlayCount.Keys)
            {
                int playCount = System.Convert.ToInt32(campaignMapPlayCount[campaignMapId]);
                m_campaignMapPlayCount[campaignMapId] = playCount;
            }
        }

        // Rebuilt with the same comparer the constructor uses, so keys loaded from strings compare
        // like those added at runtime.
        m_hasClaimedRewards = new Dictionary<TagEnum, bool>(TagEnumComparer.Instance);
        if (dic.ContainsKey("m_hasClaimedRewards"))
        {
            Dictionary<string, object> hasClaimedRewardsDict = dic["m_hasClaimedRewards"] as Dictionary<string, object>;
            foreach (var key in hasClaimedRewardsDict.Keys)
            {
                TagEnum level = Tag.GetTagFromString(key);
                bool hasClaimedReward = System.Convert.ToBoolean((hasClaimedRewardsDict[key]));
                m_hasClaimedRewards[level] = hasClaimedReward;
            }
        }

        if (dic.ContainsKey("canAdvanceCampaign"))
        {
            canAdvanceCampaign = (bool)dic["canAdvanceCampaign"];
        }

        if (dic.ContainsKey("m_ctwEventMgr"))
        {
            m_ctwEventMgr.LoadObject(dic["m_ctwEventMgr"]);
        }


        //A dirty hack to set the lifetime stat conquered_assyria if they never did (set stats from earlier versions)

        //campaign 1, dot 3
        string map = GetMapID(GetCampaign(1), 3);
        // For dot 3 of level 1, one or more stored stars grant the conquered_assyria lifetime stat
        // when the player's count of it is below 1, so the stat is added at most once.
        int starsEarned = 0;
        if (m_campaignMapResourcesEarned.ContainsKey(map))
        {
            starsEarned = m_campaignMapResourcesEarned[map][TagEnum.STARS];
        }
        if (starsEarned >= 1 && Main.GetInstance().pm.GetLifetimeQuestStat(TagEnum.conquered_assyria) < 1)
        {
            QuestMgr.AddLifetimeStat(TagEnum.conquered_assyria, 1);
        }

        //campaign 1, dot 12
        map = GetMapID(GetCampaign(1), 12);
        // Same check for dot 12 of level 1 and the conquered_ur lifetime stat.
        starsEarned = 0;
        if (m_campaignMapResourcesEarned.ContainsKey(map))
        {
            starsEarned = m_campaignMapResourcesEarned[map][TagEnum.STARS];
        }
        if (starsEarned >= 1 && Main.GetInstance().pm.GetLifetimeQuestStat(TagEnum.conquered_ur) < 1)
        {
            QuestMgr.AddLifetimeStat(TagEnum.conquered_ur, 1);
        }


        // Reloads dots, edges and rewards for the restored index, since queries such as
        // IsConquered read those lists.
        LoadCampaign();
    }

    public void BeatUpToCampaign(int campaignNumber)
    {
        // Beats every campaign before the target: campaignNumber 3 beats two campaigns and leaves
        // the index two levels on. This requires the lists to be loaded first and counts from the
        // current index, not from level 1.
        int campaignsToBeat = campaignNumber - 1;
        for (int campaignCounter = 0; campaignCounter < campaignsToBeat; campaignCounter++)
        {
            foreach (CampaignDotConfig dot in this.dots)
            {
                this.Conquer(dot);
            }
            this.AdvanceToNextCampaign();
            // Reloading after each advance makes the next pass conquer the dots of the new
            // campaign rather than the previous one.
            this.LoadCampaign();
        }
    }
}
