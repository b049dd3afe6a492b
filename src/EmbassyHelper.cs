/*
 * Keeps an embassy's coalitions and their levels, stored as fuzzed values under one shared set of
 * coefficients, and shows one flag entity per coalition on the embassy. Flags are limited by the
 * embassy's coalition capacity and by the placements configured for its level. When the embassy is
 * added to the simulation, it loads the list from one of three sources depending on the game mode.
 * SyncCoalitions replaces the whole list, while AddCoalition and RemoveCoalition change one entry
 * and also report the change to the server. RefreshFlags rebuilds flags from the list, and
 * m_coalitionsCreated indexes the next free placement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EmbassyHelper
{
    /// <summary>
    /// Shared by every embassy and passed by reference to each FuzzedStat create and read, so
    /// values are written and read with the same coefficients.
    /// </summary>
    public static FuzzingCoefficients coalitionCoefficients = new FuzzingCoefficients() { random = FAKE_RANDOM, xor1 = XOR1, xor2 = XOR2 };
    private const int FAKE_RANDOM = 123456789;
    private const uint XOR1 = 906253418u;
    private const uint XOR2 = 821322009u;

    private EntityController ec;
    private List<FuzzedStat> m_localCoalitions;
    private List<EntityController> m_coalitionFlags;
    /// <summary>
    /// The number of flags created since the last clear, which is also the index of the next
    /// placement to use.
    /// </summary>
    private int m_coalitionsCreated;

    public EmbassyHelper(EntityController ec)
    {
        this.ec = ec;

        m_localCoalitions = new List<FuzzedStat>();
        m_coalitionFlags = new List<EntityController>();
    }

    public EmbassyHelperConfig Config()
    {
        return this.ec.c.embassyHelperConfig;
    }

    public void Reset()
    {
        ClearCoalitions();
    }

    public void OnAddedToSimulation()
    {
        this.ec.SetEntityColor(Util.GetDefenderColor());

        // At peaceful home the player's sm syncs the list. In a live world war that is not a
        // replay or friendly battle, it comes from the owner's world-war dot, or is empty when
        // there is no dot. Otherwise it comes from the owner's cm.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            this.ec.pm.sm.SyncEmbassy(this);
        }
        else if (Main.GetInstance().battleMgr.IsWorldWar() && !Main.GetInstance().IsInReplay() && !Main.GetInstance().IsInFriendlyBattle())
        {
            Dictionary<TagEnum, int> information = new Dictionary<TagEnum, int>();
            WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot(this.ec.pm.id.id);
            if (dot != null)
            {
                information = dot.GetDefensiveCoalitionsAndLevels();
            }
            SyncCoalitions(information);
        }
        else
        {
            Dictionary<TagEnum, int> information = this.ec.pm.cm.GetDefensiveCoalitionTypeAndLevels();
            SyncCoalitions(information);
        }
    }

    public void OnLevelUp()
    {
        UpdateDisplay();
        RefreshFlags();
    }

    public void RefreshFlags()
    {
        ClearCoalitionFlags();

        List<TagEnum> localFlags = GetCoalitions();

        foreach (TagEnum coalition in localFlags)
        {
            CreateCoalitionFlag(coalition);
        }
    }

    public void CreateCoalitionFlag(TagEnum flagType)
    {
        int maxCoalitions = GetMaxActiveCoalitions();
        // A flag is created only while fewer than the capacity exist and a placement remains for
        // the current level. Otherwise the coalition stays in the list with no flag.
        if (m_coalitionsCreated >= maxCoalitions)
            return;
        
        List<EntityPlacementConfig> spawnPoints = GetListForLevel();
        if (m_coalitionsCreated >= spawnPoints.Count)
            return;

        // Example: with two flags already made, this flag uses the third placement.
        EntityPlacementConfig info = spawnPoints[m_coalitionsCreated];

        EntityController flag = GameObjectFactory.CreateEntityByConfig(flagType, this.ec.pm);        
        // The flag is parented to the embassy display and reset to the origin, then moved to the
        // placement offset below.
        Util.Parent(flag.gameObject, this.ec.display.display);

        flag.transform.localPosition = Vector3.zero;
        flag.gameObject.SetActive(true);
        
        flag.GarrisonDefenderInit();
        // The flag's level comes from the player model, not from the stored fuzzed level.
        flag.SetLevel(this.ec.pm.GetCoalitionLevel(flagType));
        
        m_coalitionFlags.Add(flag);

        flag.transform.localPosition = Vector3.zero;
        flag.ForcePosition(new Vector3(info.xOffset, info.yOffset, info.zOffset));
        flag.display.UpdateShadowPosition();

        ++m_coalitionsCreated;
    }

    public bool HasCoalition(TagEnum coalition)
    {
        return HasFuzzedCoalition(coalition);
    }

    private bool HasFuzzedCoalition(TagEnum coalition)
    {
        return GetIndexOfCoalition(coalition) != -1;
    }

    public void UpdateCoalition(TagEnum coalition, int oldLevel, int newLevel)
    {
        var coalitions = GetCoalitions();
        // Only coalitions already in the list are updated. Their entry is replaced with a fuzzed
        // copy at newLevel, and every matching flag is set to that level.
        if (coalitions.Contains(coalition))
        {
            CreateOrSetCoalitionIfNull(coalition, newLevel);
            foreach (EntityController ec in m_coalitionFlags)
            {
                if (ec.entityId == coalition)
                {
                    ec.SetLevel(newLevel);
                } 
            }
        }
    }


    public void UpdateCoalitionsCapUI()
    {
        WinMgr.GetInstance().UpdateTradeWin();
    }

    public void UpdateDisplay()
    {
        Display disp = this.ec.display;
        // Example: level 3 selects the display state level_3. The display is left alone if it has
        // no such state.
        string currentState = "level_" + this.ec.GetLevel();

        if (disp.HasState(currentState)) 
        {
            disp.changeState(currentState, false, true);
        }
    }

    private void ClearCoalitionFlags()
    {        
        // Loops over a copy because entries are removed from m_coalitionFlags inside the loop.
        List<EntityController> tempCoalitionFlags = new List<EntityController>(this.m_coalitionFlags);
        foreach (var ec in tempCoalitionFlags)
        {
            this.m_coalitionFlags.Remove(ec);
            ec.transform.parent = null;
            Main.GetInstance().RemoveFromSimulation(ec);
        }

        // Resetting the counter makes the next flags start again from the first placement.
        m_coalitionsCreated = 0;
    }

    public void ClearCoalitions()
    {
        m_localCoalitions.Clear();
        ClearCoalitionFlags();
    }

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        // The capacity row appears only when capacity is above zero. Effect rows follow for each
        // coalition whatever the capacity.
        if (this.ec.GetMaxStats().Get(TagEnum.COALITIONS) > 0)
        {
            InfoBarData coalData = new InfoBarData();
            coalData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_capacity");
            coalData.title = this.ec.GetMaxStats().Get(TagEnum.COALITIONS).ToString();
            coalData.spriteId = "max_coalitions";
            coalData.max = 1;
            coalData.current = 0;
            infoBarDataList.Add(coalData);
        }

        List<TagEnum> coalitions = this.GetCoalitions();
        foreach (TagEnum coalition in coalitions)
        {
            CoalitionHelperConfig entityCoalitionConfig = EntityConfig.Get(coalition).coalitionHelperConfig;
            int level = this.ec.pm.GetCoalitionLevel(coalition);
            List<BoostEffectConfig> coalitionEffects = entityCoalitionConfig.GetEffects(level);
            foreach (var effect in coalitionEffects)
            {
                if (effect.shouldShow)
                {
                    InfoBarData coalEffectData = new InfoBarData();
                    coalEffectData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectTitle);
                    string percent = effect.isPercent ? "%" : string.Empty;
                    // Example: an amount of 5 from a percent effect shows as +5%.
                    coalEffectData.title = "+" + effect.GetCoalitionBoostedAmount(this.ec.pm).ToString() + percent;
                    coalEffectData.spriteId = effect.effectSpriteID;
                    coalEffectData.max = 1;
                    coalEffectData.current = 0;
                    infoBarDataList.Add(coalEffectData);
                }
            }
        }
    }

    public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
    {
        int currentMaxFlags = this.ec.GetMaxStats().Get(TagEnum.COALITIONS);
        
        int nextLevelFlags = this.ec.GetNextLevelAmount(TagEnum.COALITIONS);
        int maxLevelFlags = this.ec.GetMaxLevelAmount(TagEnum.COALITIONS);

        InfoBarData coalData = new InfoBarData();
        coalData.current = currentMaxFlags;
        coalData.max = maxLevelFlags;
        coalData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_capacity");
        coalData.title = currentMaxFlags.ToString();
        // changedAmount is set only when the next level's amount is positive.
        if (nextLevelFlags > 0)
        {
            coalData.changedAmount = nextLevelFlags.ToString();
        }
        coalData.spriteId = "max_coalitions";
        infoBarDataList.Add(coalData);
    }

    public void SyncCoalitions(Dictionary<TagEnum, int> coalitions)
    {
        // While CoalitionData.deviceOwnerRequestInFlight is true, nothing happens and the current
        // list and flags stay in place.
        if (!CoalitionData.deviceOwnerRequestInFlight)
        {
            // Replaces rather than merges: the list and all flags are cleared, then each entry is
            // added without a server update.
            ClearCoalitions();
            foreach (KeyValuePair<TagEnum, int> coalition in coalitions)
            {
                AddCoalitionSync(coalition.Key, coalition.Value);
            }
            
            UpdateDisplay();
            UpdateWorldWarUI();
            UpdateInventoryUI();
            UpdateBattlePrepUI();
        }
    }
    
    private void UpdateWorldWarUI()
    {
        if (WinMgr.GetInstance().IsWorldWarHudLoaded() && Main.GetInstance().worldWarMgr.GetState() != WorldWarState.RESULTS)
        {
            WinMgr.GetInstance().worldWarHud.UpdateUI();
        }
    }

    private void UpdateInventoryUI()
    {
        if (WinMgr.GetInstance().IsAttackHistoryWinLoaded())
        {
            WinMgr.GetInstance().attackHistoryWin.UpdateUI(false, false);
        }
    }

    private void UpdateBattlePrepUI()
    {
        if (WinMgr.GetInstance().IsBattlePrepWinLoaded())
        {
            WinMgr.GetInstance().battlePrep.isDirty = true;
        }
    }    

    public void AddCoalition(TagEnum coalition, int level = -1)
    {
        // Appends without checking for an existing entry with the same tag, so a tag can appear
        // twice and lookups by tag find the first one. level defaults to -1.
        m_localCoalitions.Add(FuzzedStat.Create(ref coalitionCoefficients, coalition, level));
        
        CreateCoalitionFlag(coalition);
        
        UpdateCoalitionsCapUI();
        UpdateWorldWarUI();
        UpdateBattlePrepUI();

        Main.GetInstance().GetServer().AddCoalitionDataUpdate(Main.GetInstance().pm.GetPlayerID(), coalition, level, this.ec.GetLevel());
    }

    public void AddCoalitionSync(TagEnum coalition, int level)
    {
        // Same as AddCoalition but without the world-war refresh and the server update.
        // SyncCoalitions does the world-war refresh once, after all entries.
        m_localCoalitions.Add(FuzzedStat.Create(ref coalitionCoefficients, coalition, level));
        CreateCoalitionFlag(coalition);
        UpdateCoalitionsCapUI();
        UpdateBattlePrepUI();
    }

    public void RemoveCoalition(TagEnum coalition)
    {
        if (HasCoalition(coalition))
        {
            // The level is read before removal so the server update carries it.
            int level = this.ec.pm.GetCoalitionLevel(coalition);
            int index = GetIndexOfCoalition(coalition);

            // Removes only the first entry with this tag. RefreshFlags then rebuilds every flag,
            // so the remaining flags fill the placements from the start.
            m_localCoalitions.RemoveAt(index);
            RefreshFlags();
            UpdateCoalitionsCapUI();
            UpdateWorldWarUI();
            UpdateBattlePrepUI();

            Main.GetInstance().GetServer().RemoveCoalitionDataUpdate(Main.GetInstance().pm.GetPlayerID(), coalition, level, this.ec.GetLevel(), this);
        }
    }

    private int GetIndexOfCoalition(TagEnum coalition)
    {
        // A linear search by tag that returns -1 when the tag is absent.
        for (int i = 0; i < m_localCoalitions.Count; ++i)
        {
            if (m_localCoalitions[i].Tag == coalition)
            {
                return i;
            }
        }
        return -1;
    }

    private void CreateOrSetCoalitionIfNull(TagEnum coalition, int level)
    {
        var index = GetIndexOfCoalition(coalition);
        if (index == -1)
        {
            m_localCoalitions.Add(FuzzedStat.Create(ref coalitionCoefficients, coalition, level));
        }
        else
        {
            m_localCoalitions[index] = FuzzedStat.Create(ref coalitionCoefficients, coalition, level);
        }
    }
    
    public int GetNumActiveCoalitions()
    {
        return GetCoalitions().Count;
    }

    public List<TagEnum> GetActiveCoalitions()
    {
        return GetCoalitions();
    }

    public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels()
    {
        var coalitions = new Dictionary<TagEnum, int>();
        foreach (var coalition in m_localCoalitions)
        {
            // Each entry is looked up by tag, so a repeated tag gets the first entry's level for
            // its key, read back with the shared coefficients.
            var index = GetIndexOfCoalition(coalition.Tag);
            if (index != -1)
            {
                coalitions[coalition.Tag] = m_localCoalitions[index].FuzzedInt.Get(ref coalitionCoefficients);
            }
        }
        return coalitions;
    }

    public List<EntityController> GetFlags()
    {
        // Returns the live list, so callers see later changes.
        return m_coalitionFlags;
    }

    private List<EntityPlacementConfig> GetListForLevel()
    {
        int currentLevel = this.ec.GetLevel();
        // Walks down from the current level to 1 and returns the placements of the highest
        // configured level. It returns null when none is configured or the level is below 1.
        // Example: level 5 with entries for levels 1 and 4 uses the level 4 list.
        for (int i = currentLevel; i > 0; --i)
        {
            if (Config().placements.ContainsKey(i))
            {
                return Config().placements[i];
            }
        }
        return null;
    }

    private List<TagEnum> GetCoalitions()
    {
        List<TagEnum> coals = new List<TagEnum>();
        foreach (var coal in m_localCoalitions)
        {
            coals.Add(coal.Tag);
        }
        return coals;
    }

    public int GetMaxActiveCoalitions()
    {        
        // Capacity is the embassy's max COALITIONS stat at its current level.
        return this.ec.GetMaxStats().Get(TagEnum.COALITIONS);
    }
}
