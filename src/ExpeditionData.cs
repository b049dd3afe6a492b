/*
 * Holds the client's copy of the expedition slots and of the generals assigned to them, and
 * mirrors each player action to the server. The action methods (start, finish, claim, cycle, and
 * assigning or removing generals) first change the local ExpeditionInfo, usually setting its state
 * to LOADING or ACTIVE, raising requestInFlight and calling SetDirty, and then send the matching
 * server request, often with a list of active bonus tag names. LoadData later merges the server's
 * slot list back in, letting dirty local slots keep their newer state. Slot states are plain
 * strings (ACTIVE, COMPLETE, LOADING, FILLED), and all times are seconds of unwarped time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExpeditionData
{
    private ServerModel m_sm;
    /// <summary>
    /// Indexed by server slot id; LoadData replaces or appends entries so that each list index
    /// matches a slot id.
    /// </summary>
    private List<ExpeditionInfo> m_currentExpeditions;
    /// <summary>
    /// Generals currently placed in a slot; every action that frees a slot removes its general from
    /// this list, and LoadData adds back each general the server reports, without duplicates.
    /// </summary>
    private List<TagEnum> m_assignedGenerals;
    /// <summary>
    /// Cleared by CycleExpedition and set again only from the server's
    /// additionalExpeditionAvailable flag.
    /// </summary>
    private bool m_shouldShowRefresh;
    /// <summary>
    /// Server timestamp, converted from milliseconds to seconds in LoadData and returned by
    /// GetUnavailableExpeditionTime.
    /// </summary>
    private double m_seenExpeditionRefreshTime;
    public const int REFRESH_COOLDOWN_TIME = 15;

    public ExpeditionData(ServerModel sm)
    {
        this.m_sm = sm;
        this.m_currentExpeditions = new List<ExpeditionInfo>();
        this.m_assignedGenerals = new List<TagEnum>();
        this.m_shouldShowRefresh = true;
    }

    /// <summary>
    /// The embassy counts once its level is 1 or higher and the temple only once it is constructed;
    /// these two flags, the oil flag and the bonus tag names are sent with the update request.
    /// </summary>
    public void UpdateExpeditions(int portLevel, bool instantUpgrade, bool shouldGetUpdatedData)
    {
        bool hasEmbassy = false;
        bool showOil = Util.ShouldShowOil();
        bool hasTemple = false;
        EntityController building = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if ((building != null) && (building.GetLevel() > 0))
        {
            hasEmbassy = true;
        }
        building = Main.GetInstance().tagQuery.GetOne(TagEnum.temple);
        if ((building != null) && building.IsConstructed())
        {
            hasTemple = true;
        }
        // Finished ACTIVE slots are flipped to COMPLETE locally, and any slot whose auto-refresh
        // timer has run out forces a full data fetch even when the caller passed false.
        for (int i = 0; i < this.m_currentExpeditions.Count; i++)
        {
            if ((this.m_currentExpeditions[i].state == "ACTIVE") && (this.GetExpeditionRemainingTime(i) <= 0.0))
            {
                this.m_currentExpeditions[i].state = "COMPLETE";
            }
            double timeUntilRefresh = this.GetExpeditionTimeUntilAutoRefresh(i);
            if (timeUntilRefresh <= 0.0)
            {
                shouldGetUpdatedData = true;
            }
        }
        // Only the two time bonuses and the trade-good bonus are reported here; the citizen bonus
        // is sent only by StartExpedition.
        List<string> bonuses = new List<string>();
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.boost_expedition_time_bonus) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.boost_expedition_time_bonus));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS));
        }
        Main.GetInstance().GetServer().SendExpeditionDataUpdate(this.m_sm.pm.GetPlayerID(), hasEmbassy, showOil, hasTemple, portLevel, bonuses, instantUpgrade, shouldGetUpdatedData);
    }

    /// <summary>
    /// idx must name an existing slot, because the info is used without a null check.
    /// </summary>
    public void StartExpedition(int idx, int portLevel)
    {
        ExpeditionInfo e = this.GetExpeditionInfo(idx);
        e.requestInFlight = true;
        Analytics.GetEvent<ExpeditionEvent>().Begin(e);
        e.startTime = Main.getUnwarpedTime();
        int workingBonus = this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS);
        workingBonus += this.m_sm.pm.GetTotalStat(TagEnum.boost_expedition_time_bonus);
        // The time bonus is applied by moving the start time back by that percentage of the
        // duration. E.g. timeSec 3600 with a combined bonus of 25 moves it back by 900 s, so the
        // slot shows 2700 s remaining at once. The product is computed in integer arithmetic, so
        // fractions of a second are dropped.
        if (workingBonus > 0)
        {
            e.startTime -= (ExpeditionConfig.Get(e.id).timeSec * workingBonus) / 100;
        }
        e.refreshStartTime = -1.0;
        e.state = "ACTIVE";
        e.SetDirty();
        List<string> bonuses = new List<string>();
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.boost_expedition_time_bonus) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.boost_expedition_time_bonus));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS));
        }
        // The citizen bonus is the only bonus that also changes local data, marking the slot as
        // discounted.
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_CITIZEN_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_CITIZEN_BONUS));
            e.hasCitizenDiscount = true;
        }
        // The last argument, false, marks a normal start; FinishExpedition uses the same server
        // call with true.
        Main.GetInstance().GetServer().StartExpedition(this.m_sm.pm.GetPlayerID(), idx, portLevel, bonuses, false);
    }

    /// <summary>
    /// Instant finish: the slot goes to LOADING and its general is freed locally before any server
    /// reply.
    /// </summary>
    public void FinishExpedition(int idx, int portLevel)
    {
        ExpeditionInfo e = this.GetExpeditionInfo(idx);
        e.requestInFlight = true;
        Analytics.GetEvent<ExpeditionEvent>().InstantFinish(e);
        e.state = "LOADING";
        e.SetDirty();
        if (e.general != TagEnum.NULL)
        {
            this.m_assignedGenerals.Remove(e.general);
        }
        List<string> bonuses = new List<string>();
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.boost_expedition_time_bonus) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.boost_expedition_time_bonus));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS));
        }
        Main.GetInstance().GetServer().StartExpedition(this.m_sm.pm.GetPlayerID(), idx, portLevel, bonuses, true);
    }

    /// <summary>
    /// Resources get a percentage bonus, truncated toward zero: the general bonus for general
    /// rewards, the resource bonus otherwise. E.g. 1000 with a bonus of 15 becomes 1150.
    /// Collectibles get the trade-good bonus added as a flat amount, so 3 with a bonus of 2 becomes
    /// 5. Any other kind is returned unchanged.
    /// </summary>
    public int GetRewardAmountWithBonus(PlayerModel pm, TagEnum key, int rewardAmount, bool generalFlag)
    {
        int bonus = 0;
        if (Util.IsResource(key))
        {
            if (generalFlag)
            {
                bonus = pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_GENERAL_BONUS);
                return (int) (rewardAmount * (((float) (100 + bonus)) / 100f));
            }
            bonus = pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_RESOURCE_REWARD_BONUS);
            return (int) (rewardAmount * (((float) (100 + bonus)) / 100f));
        }
        if (Util.IsCollectible(key))
        {
            bonus = pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS);
            return (rewardAmount + bonus);
        }
        return rewardAmount;
    }

    /// <summary>
    /// Applies the rewards locally and saves before the server claim is sent; with instantFinish
    /// the server call is skipped.
    /// </summary>
    public void ClaimExpedition(int idx, int portLevel, bool instantFinish)
    {
        PlayerModel pm = this.m_sm.pm;
        ExpeditionInfo exp = this.GetExpeditionInfo(idx);
        exp.requestInFlight = true;
        exp.state = "LOADING";
        // Only the assigned list is updated here; exp.general stays set, which is what lets the
        // general-reward loop below run.
        if (exp.general != TagEnum.NULL)
        {
            this.m_assignedGenerals.Remove(exp.general);
        }
        int amount = 0;
        foreach (KeyValuePair<TagEnum, ExpeditionReward> reward in exp.rewards)
        {
            // Amounts are stored fuzzed and read back through the shared reward coefficients.
            amount = reward.Value.Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
            amount = this.GetRewardAmountWithBonus(pm, reward.Key, amount, false);
            // Citizen rewards other than resources and gems are not added here. Consumables are
            // only checked against archive capacity, and each matching config entry that would
            // overflow posts a capacity message.
            if (!Util.IsResource(reward.Key) && (reward.Key != TagEnum.GEMS))
            {
                if (Util.IsConsumable(reward.Key))
                {
                    ExpeditionRewardConfig[] rewards = ExpeditionConfig.Get(exp.id).rewards;
                    foreach (ExpeditionRewardConfig config in rewards)
                    {
                        Consumable consumable;
                        if ((config.item == reward.Key) && Util.ArchiveOverCapacityCheck(reward.Key, config.blessingLevel, amount, out consumable))
                        {
                            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_capacity_reached"), consumable.GetDisplayName()));
                        }
                    }
                }
                continue;
            }
            // Resources and gems are added to the player and reported, then counted toward
            // lifetime quest stats: gold and food each feed their own stat plus the combined one,
            // while oil feeds only the combined stat, multiplied by the oil collect multiplier.
            pm.SimAdd(reward.Key, amount);
            int total = pm.GetTotalStat(reward.Key);
            int totalMax = pm.GetTotalMaxStat(reward.Key);
            Analytics.GetEvent<EarnEvent>().ExpeditionReward(exp.id, "citizen", reward.Key, amount, total, totalMax);
            if (reward.Key == TagEnum.GOLD)
            {
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, amount);
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount);
            }
            else if (reward.Key == TagEnum.FOOD)
            {
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, amount);
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount);
            }
            else if (reward.Key == TagEnum.OIL)
            {
                QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
            }
        }
        // General rewards apply only when a general was on the expedition, use the general bonus,
        // and only resources and gems among them are added; other kinds are ignored.
        if (exp.general != TagEnum.NULL)
        {
            foreach (KeyValuePair<TagEnum, ExpeditionReward> generalReward in exp.generalRewards)
            {
                amount = generalReward.Value.Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
                amount = this.GetRewardAmountWithBonus(pm, generalReward.Key, amount, true);
                if (Util.IsResource(generalReward.Key) || (generalReward.Key == TagEnum.GEMS))
                {
                    pm.SimAdd(generalReward.Key, amount);
                    int generalTotal = pm.GetTotalStat(generalReward.Key);
                    int generalTotalMax = pm.GetTotalMaxStat(generalReward.Key);
                    Analytics.GetEvent<EarnEvent>().ExpeditionReward(exp.id, "general", generalReward.Key, amount, generalTotal, generalTotalMax);
                    if (generalReward.Key == TagEnum.GOLD)
                    {
                        QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, amount);
                        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount);
                    }
                    if (generalReward.Key == TagEnum.FOOD)
                    {
                        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, amount);
                        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount);
                    }
                    if (generalReward.Key == TagEnum.OIL)
                    {
                        QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, amount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
                    }
                }
            }
        }
        Analytics.GetEvent<ExpeditionEvent>().ReceiveReward(exp);
        // Saved after both reward loops, so the added amounts are included in the saved state.
        Main.GetInstance().SavePlayerState();
        if (!instantFinish)
        {
            Main.GetInstance().GetServer().ClaimExpedition(pm.GetPlayerID(), idx, portLevel);
        }
    }

    /// <summary>
    /// Swaps the slot for a new expedition. The refresh option stays hidden until the server
    /// reports another expedition available through LoadData.
    /// </summary>
    public void CycleExpedition(int idx, int portLevel)
    {
        this.m_shouldShowRefresh = false;
        ExpeditionInfo e = this.GetExpeditionInfo(idx);
        e.requestInFlight = true;
        e.state = "LOADING";
        Analytics.GetEvent<ExpeditionEvent>().Change(e);
        bool hasEmbassy = false;
        bool showOil = Util.ShouldShowOil();
        bool hasTemple = false;
        EntityController building = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if ((building != null) && (building.GetLevel() > 0))
        {
            hasEmbassy = true;
        }
        building = Main.GetInstance().tagQuery.GetOne(TagEnum.temple);
        if ((building != null) && building.IsConstructed())
        {
            hasTemple = true;
        }
        // A general on the discarded expedition is freed locally.
        if (e.general != TagEnum.NULL)
        {
            this.m_assignedGenerals.Remove(e.general);
        }
        List<string> bonuses = new List<string>();
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TIME_BONUS));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.boost_expedition_time_bonus) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.boost_expedition_time_bonus));
        }
        if (this.m_sm.pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS) > 0)
        {
            bonuses.Add(Tag.GetStringFromTag(TagEnum.TECH_SHIPPING_EXPEDITION_TRADE_GOOD_REWARD_BONUS));
        }
        Main.GetInstance().GetServer().CycleExpeditionRequest(this.m_sm.pm.GetPlayerID(), idx, hasEmbassy, showOil, hasTemple, bonuses, portLevel);
    }

    /// <summary>
    /// idx must be valid; the slot shows LOADING until LoadData brings new data for it.
    /// </summary>
    public void ActivateUnavailableExpedition(int idx)
    {
        ExpeditionInfo e = this.GetExpeditionInfo(idx);
        e.requestInFlight = true;
        e.state = "LOADING";
        Main.GetInstance().GetServer().ActivatePreviousExpedition(this.m_sm.pm.GetPlayerID(), idx);
    }

    /// <summary>
    /// Returns -1 for an index with no slot.
    /// </summary>
    public double GetExpeditionStartTime(int idx)
    {
        double startTime = -1.0;
        ExpeditionInfo info = this.GetExpeditionInfo(idx);
        if (info != null)
        {
            startTime = info.startTime;
        }
        return startTime;
    }

    public double GetExpeditionRemainingTime(int idx)
    {
        ExpeditionInfo exp = this.GetExpeditionInfo(idx);
        return this.GetExpeditionRemainingTime(exp);
    }

    /// <summary>
    /// Zero when exp is null, when its config is missing or its id is -1 (both of which are
    /// logged), and once the duration has passed. E.g. timeSec 600 started 200 s ago leaves 400;
    /// started 700 s ago, the -100 is clamped to 0.
    /// </summary>
    public double GetExpeditionRemainingTime(ExpeditionInfo exp)
    {
        double remaining = 0.0;
        if (exp != null)
        {
            ExpeditionConfig config = ExpeditionConfig.Get(exp.id);
            if ((config == null) || (exp.id == -1))
            {
                Util.ForceSplunkLog(string.Format("[EXPED] found null expedition config [id: {0}] [state: {1}]", exp.id, exp.state), false, DBG.LogSeverity.SEVERE, new object[0]);
            }
            else
            {
                double elapsed = Main.getUnwarpedTime() - exp.startTime;
                long timeSec = ExpeditionConfig.Get(exp.id).timeSec;
                remaining = timeSec - elapsed;
            }
        }
        if (remaining < 0.0)
        {
            return 0.0;
        }
        return remaining;
    }

    /// <summary>
    /// Not clamped: the result goes negative once the refresh interval has elapsed, which
    /// UpdateExpeditions treats as due. An invalid index returns the full interval.
    /// </summary>
    public double GetExpeditionTimeUntilAutoRefresh(int idx)
    {
        double remaining = GlobalVars.expeditionRefreshTime;
        ExpeditionInfo info = this.GetExpeditionInfo(idx);
        if (info != null)
        {
            double elapsed = Main.getUnwarpedTime() - info.refreshStartTime;
            remaining = GlobalVars.expeditionRefreshTime - elapsed;
        }
        return remaining;
    }

    public double GetUnavailableExpeditionTime()
    {
        return this.m_seenExpeditionRefreshTime;
    }

    public bool ShouldShowRefresh()
    {
        return this.m_shouldShowRefresh;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect this object.
    /// </summary>
    public List<ExpeditionInfo> GetCurrentExpeditions()
    {
        return this.m_currentExpeditions;
    }

    public ExpeditionInfo GetExpeditionInfo(int idx)
    {
        if ((idx >= 0) && (idx < this.m_currentExpeditions.Count))
        {
            return this.m_currentExpeditions[idx];
        }
        return null;
    }

    /// <summary>
    /// An index with no slot reports true, so callers see it as busy.
    /// </summary>
    public bool GetRequestInFlight(int idx)
    {
        if ((idx >= 0) && (idx < this.m_currentExpeditions.Count))
        {
            return this.m_currentExpeditions[idx].requestInFlight;
        }
        return true;
    }

    /// <summary>
    /// Unlike GetRequestInFlight, an invalid index gives false here.
    /// </summary>
    public bool GetSpeedUpInFlight(int idx)
    {
        return ((idx >= 0) && (idx < this.m_currentExpeditions.Count)) && this.m_currentExpeditions[idx].speedUpInFlight;
    }

    /// <summary>
    /// The general is taken off the retraining list and the player model is saved before the
    /// assignment. The server also receives the troop level and the max of the stat named LEVEL_
    /// plus the general's upper-cased tag string, minus one. idx must be valid.
    /// </summary>
    public void AddGeneralToExpedition(int idx, TagEnum general, bool sendServerMessage = true)
    {
        this.m_sm.pm.TryToRemoveFromRetrainGenerals(general, false);
        Main.GetInstance().SavePlayerModel();
        ExpeditionInfo expedition = this.GetExpeditionInfo(idx);
        expedition.requestInFlight = true;
        this.m_assignedGenerals.Add(general);
        expedition.general = general;
        expedition.SetDirty();
        string troopStr = Tag.GetStringFromTag(general);
        if (sendServerMessage)
        {
            Main.GetInstance().GetServer().AssignGeneralToExpedition(this.m_sm.pm.GetPlayerID(), idx, troopStr, this.m_sm.pm.GetTroopLevel(general), this.m_sm.pm.GetTotalMaxStat(Tag.GetTagFromString("LEVEL_" + troopStr.ToUpper())) - 1);
        }
        Analytics.GetEvent<ExpeditionEvent>().AddGeneral(expedition, general);
    }

    /// <summary>
    /// With no general in the slot nothing changes and only a warning is logged.
    /// </summary>
    public void RemoveGeneralFromExpedition(int idx, bool sendServerMessage = true)
    {
        ExpeditionInfo expedition = this.GetExpeditionInfo(idx);
        if (expedition.general != TagEnum.NULL)
        {
            Analytics.GetEvent<ExpeditionEvent>().RemoveGeneral(expedition, expedition.general);
            expedition.requestInFlight = true;
            this.m_assignedGenerals.Remove(expedition.general);
            expedition.general = TagEnum.NULL;
            expedition.SetDirty();
            if (sendServerMessage)
            {
                Main.GetInstance().GetServer().RemoveGeneralFromExpedition(this.m_sm.pm.GetPlayerID(), idx);
            }
        }
        else
        {
            DBG.Log("Tried to remove a NULL general from expedition slot " + idx, DBG.LogSeverity.WARN);
        }
    }

    /// <summary>
    /// Both local steps skip their own server messages, so the server receives a single swap
    /// request.
    /// </summary>
    public void SwapGeneralExpeditionSlot(int fromIndex, int toIndex, TagEnum general)
    {
        this.RemoveGeneralFromExpedition(fromIndex, false);
        this.AddGeneralToExpedition(toIndex, general, false);
        Main.GetInstance().GetServer().SwapGeneralExpeditionSlot(this.m_sm.pm.GetPlayerID(), fromIndex, toIndex);
    }

    /// <summary>
    /// Slots whose expedition ends below the dock's current level are put into LOADING, e.g.
    /// endPortLevel 3 with a level 4 dock. Nothing happens with a null dock or list, and slots
    /// without a config are left alone.
    /// </summary>
    public void RemoveInvalidExpeditions(EntityController dock)
    {
        if (this.m_currentExpeditions != null)
        {
            if (dock != null)
            {
                for (int i = 0; i < this.m_currentExpeditions.Count; i++)
                {
                    ExpeditionConfig config = ExpeditionConfig.Get(this.m_currentExpeditions[i].id);
                    if ((config != null) && (config.endPortLevel < dock.GetLevel()))
                    {
                        this.m_currentExpeditions[i].state = "LOADING";
                    }
                }
            }
        }
    }

    public void ResetGeneralAssignments(bool onLevelUp, EntityController dock)
    {
        // On level-up, only FILLED slots that the new dock level has outgrown lose their general,
        // locally and without a server message or dirty flag; dock must be non-null whenever such
        // a slot has a general.
        if (onLevelUp)
        {
            for (int i = 0; i < this.m_currentExpeditions.Count; i++)
            {
                ExpeditionConfig config = ExpeditionConfig.Get(this.m_currentExpeditions[i].id);
                if (((this.m_currentExpeditions[i].state == "FILLED") && (this.m_currentExpeditions[i].general != TagEnum.NULL)) && (config.endPortLevel < dock.GetLevel()))
                {
                    this.m_assignedGenerals.Remove(this.m_currentExpeditions[i].general);
                    this.m_currentExpeditions[i].general = TagEnum.NULL;
                }
            }
        }
        else
        {
            // Otherwise every FILLED slot with a general is cleared and marked dirty and in
            // flight, followed by one server request that clears them all.
            for (int j = 0; j < this.m_currentExpeditions.Count; j++)
            {
                if ((this.m_currentExpeditions[j].state == "FILLED") && (this.m_currentExpeditions[j].general != TagEnum.NULL))
                {
                    this.m_currentExpeditions[j].requestInFlight = true;
                    this.m_assignedGenerals.Remove(this.m_currentExpeditions[j].general);
                    this.m_currentExpeditions[j].general = TagEnum.NULL;
                    this.m_currentExpeditions[j].SetDirty();
                }
            }
            Main.GetInstance().GetServer().ClearGeneralsFromExpedition(this.m_sm.pm.GetPlayerID());
        }
    }

    public List<TagEnum> GetAssignedGenerals()
    {
        return this.m_assignedGenerals;
    }

    /// <summary>
    /// Returns the first matching slot index, or -1. Passing TagEnum.NULL finds the first slot
    /// without a general.
    /// </summary>
    public int GetExpeditionWithGeneral(TagEnum general)
    {
        for (int i = 0; i < this.m_currentExpeditions.Count; i++)
        {
            if (this.m_currentExpeditions[i].general == general)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Merges the server's slot list into m_currentExpeditions. A slot entry without an expedition
    /// dictionary is skipped entirely, so it neither replaces nor appends anything.
    /// </summary>
    public void LoadData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("expeditionSlots") && (data["expeditionSlots"] is Dictionary<string, object>[]))
        {
            Dictionary<string, object>[] slots = data["expeditionSlots"] as Dictionary<string, object>[];
            for (int n = 0; n < slots.Length; n++)
            {
                Dictionary<string, object> slot = slots[n];
                int slotId = int.Parse(slot["slotId"].ToString());
                ExpeditionInfo info = new ExpeditionInfo();
                if (slot.ContainsKey("slotState"))
                {
                    info.state = slot["slotState"].ToString();
                }
                if (slot.ContainsKey("expedition"))
                {
                    Dictionary<string, object> expedition = slot["expedition"] as Dictionary<string, object>;
                    if (expedition != null)
                    {
                        if (expedition.ContainsKey("expeditionId"))
                        {
                            info.id = int.Parse(expedition["expeditionId"].ToString());
                        }
                        if (expedition.ContainsKey("slotInsertionTimeMS"))
                        {
                            // Server times arrive in milliseconds and are stored in seconds to
                            // match getUnwarpedTime.
                            info.refreshStartTime = double.Parse(expedition["slotInsertionTimeMS"].ToString()) / 1000.0;
                        }
                        if (expedition.ContainsKey("startTimeMS"))
                        {
                            info.startTime = double.Parse(expedition["startTimeMS"].ToString()) / 1000.0;
                        }
                        if (expedition.ContainsKey("selectedMissionRewards") && (expedition["selectedMissionRewards"] != null))
                        {
                            Dictionary<string, object> missionRewards = expedition["selectedMissionRewards"] as Dictionary<string, object>;
                            foreach (KeyValuePair<string, object> reward in missionRewards)
                            {
                                string rewardKey = reward.Key;
                                int level = -1;
                                // Boost and archive keys carrying _level_ or ! are split into a
                                // plain tag name and a level; all other rewards keep level -1.
                                if (((rewardKey.Contains("boost") || rewardKey.Contains("archive")) && (rewardKey.Contains("_level_") || rewardKey.Contains("!"))) && (rewardKey.Contains("_level_") || rewardKey.Contains("!")))
                                {
                                    level = Util.ParseInventoryKey(rewardKey, out rewardKey);
                                }
                                TagEnum keyTag = Tag.GetTagFromString(rewardKey);
                                info.rewards.Add(keyTag, new ExpeditionReward { 
                                    Key = keyTag,
                                    Amount = FuzzedInt.Create(ref ExpeditionRewardConfig.erCoefficients, int.Parse(reward.Value.ToString())),
                                    Level = level
                                });
                            }
                        }
                        if (expedition.ContainsKey("selectedGeneralRewards") && (expedition["selectedGeneralRewards"] != null))
                        {
                            Dictionary<string, object> generalRewards = expedition["selectedGeneralRewards"] as Dictionary<string, object>;
                            foreach (KeyValuePair<string, object> generalReward in generalRewards)
                            {
                                string generalKey = generalReward.Key;
                                int generalLevel = -1;
                                if (((generalKey.Contains("boost") || generalKey.Contains("archive")) && (generalKey.Contains("_level_") || generalKey.Contains("!"))) && (generalKey.Contains("_level_") || generalKey.Contains("!")))
                                {
                                    generalLevel = Util.ParseInventoryKey(generalKey, out generalKey);
                                }
                                TagEnum generalTag = Tag.GetTagFromString(generalKey);
                                info.generalRewards.Add(generalTag, new ExpeditionReward { 
                                    Key = generalTag,
                                    Amount = FuzzedInt.Create(ref ExpeditionRewardConfig.erCoefficients, int.Parse(generalReward.Value.ToString())),
                                    Level = generalLevel
                                });
                            }
                        }
                        if (expedition.ContainsKey("assignedGeneralName") && (expedition["assignedGeneralName"] != null))
                        {
                            info.general = Tag.GetTagFromString(expedition["assignedGeneralName"].ToString());
                        }
                        if (expedition.ContainsKey("hasCitizenDiscount"))
                        {
                            info.hasCitizenDiscount = bool.Parse(expedition["hasCitizenDiscount"].ToString());
                        }
                        // A slot the client has changed since the last load (dirty) keeps its
                        // local view: an ACTIVE slot keeps its local start time, FILLED and
                        // COMPLETE keep the local general, and LOADING drops the general and stays
                        // LOADING if the server says ACTIVE or the slot was sped up to completion.
                        if (slotId < this.m_currentExpeditions.Count)
                        {
                            if (this.m_currentExpeditions[slotId].IsDirty())
                            {
                                if (this.m_currentExpeditions[slotId].requestInFlight)
                                {
                                    info.requestInFlight = true;
                                    info.SetDirty();
                                }
                                if (this.m_currentExpeditions[slotId].state == "ACTIVE")
                                {
                                    info.startTime = this.m_currentExpeditions[slotId].startTime;
                                    info.state = "ACTIVE";
                                }
                                else if (this.m_currentExpeditions[slotId].state == "FILLED")
                                {
                                    info.general = this.m_currentExpeditions[slotId].general;
                                    info.state = "FILLED";
                                }
                                else if (this.m_currentExpeditions[slotId].state == "LOADING")
                                {
                                    info.general = TagEnum.NULL;
                                    if ((info.state == "ACTIVE") || this.m_currentExpeditions[slotId].spedUpToCompletion)
                                    {
                                        info.state = "LOADING";
                                    }
                                }
                                else if (this.m_currentExpeditions[slotId].state == "COMPLETE")
                                {
                                    info.general = this.m_currentExpeditions[slotId].general;
                                    info.state = "COMPLETE";
                                }
                            }
                            else if (this.m_currentExpeditions[slotId].requestInFlight && (this.m_currentExpeditions[slotId].state == "LOADING") && (info.state == "COMPLETE"))
                            {
                                // A claim still in flight keeps the slot LOADING over a stale
                                // COMPLETE, so the expedition cannot be claimed twice.
                                info.requestInFlight = true;
                                info.state = "LOADING";
                            }
                            // The existing entry is replaced by the new info, so only what was
                            // copied above carries over from the local object.
                            this.m_currentExpeditions[slotId] = info;
                        }
                        else
                        {
                            // An id past the end is appended at the next free index rather than at
                            // slotId, so slots are expected in ascending order from 0.
                            this.m_currentExpeditions.Add(info);
                        }
                        // Each general the server reports is recorded once in the assigned list.
                        if ((info.general != TagEnum.NULL) && !this.m_assignedGenerals.Contains(info.general))
                        {
                            this.m_assignedGenerals.Add(info.general);
                        }
                    }
                }
            }
        }
        if (data.ContainsKey("additionalExpeditionAvailable") && (data["additionalExpeditionAvailable"] != null))
        {
            // The cast expects a boxed bool in the dictionary.
            this.m_shouldShowRefresh = (bool) data["additionalExpeditionAvailable"];
        }
        if (data.ContainsKey("nextAvailablePreviousExpeditionTimestampMS"))
        {
            this.m_seenExpeditionRefreshTime = double.Parse(data["nextAvailablePreviousExpeditionTimestampMS"].ToString()) / 1000.0;
        }
        // An open expedition window redraws its slots from the merged data.
        if (WinMgr.GetInstance().IsExpeditionWinActive())
        {
            WinMgr.GetInstance().expeditionWin.RefreshSlots();
        }
    }
}
