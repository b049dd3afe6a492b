/*
 * Polls clan chat on a heartbeat and applies each returned batch to the game and to the chat
 * window, and also tracks battle loot, boosts and stat changes for the player. UpdateChatLoop
 * checks that the player is idle at home, then either polls with UpdateChat or, after a long
 * silence, starts a new chat init. The success and failure handlers clear the pending flags and
 * flip the connection status. Fetched batches pass through two queues, one for gameplay effects
 * and one for the chat window, so nothing is lost while the player is away or the window is
 * closed. A generation counter lets EndChatUpdates or StopChatUpdates end a running loop.
 */
using Cyletix.Chat;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ClientModel
{
    /// <summary>
    /// Each UpdateChatLoop copies this value when it starts and exits once it changes. Incrementing
    /// it ends every loop already running, and a loop started afterwards runs under the new value.
    /// </summary>
    private int m_chatLoopGeneration;

    IEnumerator UpdateChatLoop()
    {
        // Captured once, so this coroutine instance stops at its next wake-up after EndChatUpdates
        // or StopChatUpdates increments the counter.
        int generation = m_chatLoopGeneration;
        while (generation == m_chatLoopGeneration)
        {
            // All of these must hold before any chat work is done: player initialised, not
            // resetting or waking, in a clan (id not -1), at home, world populated, chat library
            // ready, and no init request outstanding. If any fails, the loop just waits another
            // heartbeat.
            if (Main.GetInstance().initPlayerComplete
                && !GlobalVars.isResetting
                && !GlobalVars.isWakingUp
                && GetClanId2() != -1
                && Main.GetInstance().IsAtPeacefulHome()
                && GlobalVars.isWorldFinishedPopulating
                && CTChat.IsInit()
                && !m_pendingInit)
            {
                double now = Main.getTime();
                bool retryConnect = false;
                // The silence limit is (CHAT_MESSAGE_RETRY - 1) * 5 + REQUEST_RETRY_TIME +
                // CHAT_HEARTBEAT seconds since the last success. With values of 3, 10 and 5, that
                // is 2*5 + 10 + 5 = 25 seconds.
                if ((now - m_lastChatMessageTime) >
                    ((GlobalVars.CHAT_MESSAGE_RETRY - 1) * 5) + GlobalVars.REQUEST_RETRY_TIME + GlobalVars.CHAT_HEARTBEAT)
                {
                    // Marks chat as disconnected, so open windows are told, before a reconnect is
                    // considered below.
                    UpdateChatStatus(false);
                    retryConnect = true;
                }

                // While a getMessages request is outstanding, the loop neither polls nor
                // reconnects. The flag is cleared only by HandleSuccessfulChatMessage or
                // HandleFailedChatMessage with "getMessages".
                if (!m_pendingGetMessages)
                {
                    if (m_chatConnected)
                    {
                        // Connected: poll for new messages.
                        UpdateChat();
                    }
                    else if (retryConnect && Main.GetInstance().GetServer().GetQueueSize(ServerTransportQueueType.CHAT) == 0)
                    {
                        // Resetting the timestamp here makes a failed init wait a full silence
                        // window again before the next attempt, instead of retrying on every
                        // heartbeat.
                        m_lastChatMessageTime = Main.getTime();
                        // Blocks the whole loop body through the condition at the top until an
                        // "initUser" success or failure clears it.
                        m_pendingInit = true;
                        Main.GetInstance().GetServer().InitChat(pm, (list) =>
                        {
                            HandleSuccessfulInit(list);
                        });
                        // Cleared so HasGottenMessages reads false until the first batch after the
                        // new init arrives.
                        HasGottenMessages = false;
                    }
                }
            }
            // Reached on every pass, including when the conditions above fail, so the loop keeps
            // rechecking at the heartbeat rate until its generation changes.
            yield return new WaitForSeconds(GlobalVars.CHAT_HEARTBEAT);
        };
    }

    /// <summary>
    /// Clears the pending flag that matches the failed request, so the loop may issue it again. An
    /// empty or unknown type clears nothing but still marks chat disconnected.
    /// </summary>
    public void HandleFailedChatMessage(string failedType)
    {
        if (failedType != string.Empty)
        {
            switch (failedType)
            {
                case "initUser":
                    m_pendingInit = false;
                    break;
                case "getMessages":
                    m_pendingGetMessages = false;
                    break;
                default:
                    break;
            }
        }
        UpdateChatStatus(false);
    }

    /// <summary>
    /// Clears the matching pending flag, marks chat connected, and refreshes the silence timestamp
    /// that UpdateChatLoop measures against.
    /// </summary>
    public void HandleSuccessfulChatMessage(string successType)
    {
        if (successType != string.Empty)
        {
            switch (successType)
            {
                case "initUser":
                    m_pendingInit = false;
                    break;
                case "getMessages":
                    m_pendingGetMessages = false;
                    break;
                default:
                    break;
            }
        }
        UpdateChatStatus(true);
        m_lastChatMessageTime = Main.getTime();
    }

    /// <summary>
    /// Acts only on a real change, so repeated reports of the same state don't notify the windows
    /// again. Only windows that are currently open or active get HandleChatStatusChange.
    /// </summary>
    private void UpdateChatStatus(bool connected)
    {
        if (m_chatConnected != connected)
        {
            m_chatConnected = connected;
            if (WinMgr.GetInstance().IsChatOpen())
            {
                WinMgr.GetInstance().chatWin.HandleChatStatusChange();
            }
            if (WinMgr.GetInstance().IsAttackHistoryOpen())
            {
                WinMgr.GetInstance().attackHistoryWin.HandleChatStatusChange();
            }
            // The world war battles window is notified only when in world war, the report screen
            // is active and the battles window object is active.
            if (WinMgr.GetInstance().IsInWorldWar() && WinMgr.GetInstance().IsWorldWarReportScreenActive() && WinMgr.GetInstance().worldWarReport.battlesWin.gameObject.activeSelf)
            {
                WinMgr.GetInstance().worldWarReport.battlesWin.HandleChatStatusChange();
            }
        }
    }

    public bool IsChatConnected()
    {
        return m_chatConnected;
    }

    /// <summary>
    /// Unlike StopChatUpdates, this also closes the server chat and clears the chat window's
    /// contents. The window is reset only if it was ever opened.
    /// </summary>
    public void EndChatUpdates()
    {
        DBG.Log("Ending current chat updates if exists", DBG.LogSeverity.INFO, DBG.Category.Player);
        m_chatLoopGeneration++;
        Main.GetInstance().GetServer().CloseChat();
        if (WinMgr.GetInstance().HasChatWinBeenOpened())
        {
            WinMgr.GetInstance().chatWin.Reset();
        }
    }

    /// <summary>
    /// Builds a leaderboard entry from the player's current stats and returns it in saved form.
    /// Trophies are the PSM rating truncated to int, and the alliance name is left empty.
    /// </summary>
    public Dictionary<string, object> GenerateLeaderboardData()
    {
        LeaderboardWinController.LeaderboardData data = new LeaderboardWinController.LeaderboardData();
        data.id = new PlayerID();
        data.id.name = this.id.name;
        data.id.id = this.id.id;
        data.nation = GetNation();
        data.purchased_crowns = GetTotalStat(TagEnum.GEMS_purchased);
        data.xp = GetTotalStat(TagEnum.XP);
        data.age = GetAge();
        data.trophies = (int)Main.GetInstance().psm.rating;
        data.allianceName = string.Empty;
        data.playerDataVersion = Main.GetInstance().buildVersion.VersionMinor;
        return data.GetSaveObject();
    }

    /// <summary>
    /// Sends one getMessages request for the player's clan. Batches that arrive while the player is
    /// away or in a replay are queued. Otherwise held batches are applied first, then the new one,
    /// and the chat window gets them now or later depending on whether it is open.
    /// </summary>
    public void UpdateChat()
    {
        if (GlobalVars.isResetting || GlobalVars.isWakingUp || !Main.GetInstance().IsAtPeacefulHome()
            || Main.GetInstance().GetCurrentPlayState() == Main.GamePlayState.Replay || !CTChat.IsInit())
        {
            return;
        }
        // On the first poll, the seen-time mark is set OldestChatMessageCheck days back. With 2
        // days and SECONDS_IN_A_DAY of 86400, it goes 172800 seconds before now.
        if (this.lastMessageSeenTime == 0.0f)
        {
            this.lastMessageSeenTime = Main.getTime() - (GlobalVars.OldestChatMessageCheck * (double)Main.SECONDS_IN_A_DAY);
        }

        // Set before the request, so UpdateChatLoop won't issue another one. It is cleared by the
        // success or failure handler with "getMessages".
        m_pendingGetMessages = true;
        Main.GetInstance().GetServer().GetMessages(GetClanId2().ToString(), (allmessages) => {
            // A batch that arrives during a reset or wake-up, or after the chat library is torn
            // down, is dropped, not queued.
            if (GlobalVars.isResetting || GlobalVars.isWakingUp || !CTChat.IsInit())
            {
                return;
            }

            // Away from home or in a replay, the batch is held in m_messagesToProcess.
            // ProcessAllMessagesQueue later applies it and forwards it to the chat window queue.
            if (!Main.GetInstance().IsAtPeacefulHome() || Main.GetInstance().GetCurrentPlayState() == Main.GamePlayState.Replay)
            {
                m_messagesToProcess.Enqueue(allmessages);
                return;
            }

            HasGottenMessages = true;

            // Held batches run first, so older fulfillments and the seen time are applied before
            // this newer batch.
            ProcessAllMessagesQueue();
            ProcessAllMessages(allmessages);

            if (WinMgr.GetInstance().IsChatOpen())
            {
                // With the window open, older window batches are drained before this one, so
                // messages appear in arrival order.
                ProcessAllMessagesQueueForChatWin();
                ProcessAllMessagesForChatWin(allmessages);
            }
            else
            {
                // The window is closed, so the batch waits for ProcessAllMessagesQueueForChatWin.
                m_messagesToProcessForChatWin.Enqueue(allmessages);
            }
        });
    }

    /// <summary>
    /// Applies the gameplay effects of every held batch, then passes the batches that have content
    /// on to the chat window queue, since they skipped that queue when they were held. The queue is
    /// cleared at the end.
    /// </summary>
    public void ProcessAllMessagesQueue()
    {
        foreach (AllNewMessages queuedMessages in m_messagesToProcess._foreach())
        {
            ProcessAllMessages(queuedMessages);
            if (queuedMessages.HasContent())
            {
                m_messagesToProcessForChatWin.Enqueue(queuedMessages);
            }
        }
        m_messagesToProcess.Clear();
    }

    /// <summary>
    /// Feeds every waiting batch to the chat window in order and then empties the queue.
    /// </summary>
    public void ProcessAllMessagesQueueForChatWin()
    {
        foreach (AllNewMessages queuedMessages in m_messagesToProcessForChatWin._foreach())
        {
            ProcessAllMessagesForChatWin(queuedMessages);
        }
        m_messagesToProcessForChatWin.Clear();
    }

    /// <summary>
    /// The gameplay queue goes first because draining it adds batches to the window queue, which is
    /// then drained in the same call.
    /// </summary>
    public void ProcessAllMessagesQueues()
    {
        ProcessAllMessagesQueue();
        ProcessAllMessagesQueueForChatWin();
    }

    /// <summary>
    /// Moves the seen-time mark to the time of the last message in the batch. It then parses the
    /// player's fulfillment JSON entries, credits donated troops and applies alliance speedups,
    /// posting a global message for each.
    /// </summary>
    private void ProcessAllMessages(AllNewMessages allmessages)
    {
        if (allmessages.messages.Count > 0)
        {
            this.lastMessageSeenTime = allmessages.messages[allmessages.messages.Count - 1].GetMessage().time;
        }

        // Perform Fulfillment updates
        PlayerModel.FulfillmentLists fulfillmentLists = new PlayerModel.FulfillmentLists();
        fulfillmentLists.troopFulfillments = new List<TroopRequestFulfillmentModel>();
        fulfillmentLists.speedFulfillments = new List<EntitySpeedUpFulfillmentModel>();
        foreach (string dataStr in allmessages.myFulfillments)
        {
            Dictionary<string, object> data = Util.JsonDeserialize<Dictionary<string, object>>(dataStr);
            // An "entity" key marks a speedup on one of the player's objects. Any other entry is
            // read as a troop donation.
            if (data.ContainsKey("entity"))
            {
                // Speedup
                EntitySpeedUpFulfillmentModel speedup = new EntitySpeedUpFulfillmentModel();
                speedup.fulfillerName = (string)data["name"];
                // The entity id arrives as a string. Int32.Parse throws if it is not numeric,
                // which aborts the rest of this batch.
                speedup.entity = Int32.Parse((string)data["entity"]);
                fulfillmentLists.speedFulfillments.Add(speedup);
            }
            else
            {
                // Troop
                TroopRequestFulfillmentModel trooprequest = new TroopRequestFulfillmentModel();
                // The donor name is Base64-decoded when "name64" is present. Otherwise the plain
                // "name" field is used.
                if (data.ContainsKey("name64")) // new version with 64 bit encode
                {
                    trooprequest.donaterName = Util.Base64Decode((string)data["name64"]);
                }
                else // old version is unencoded for backwards compatibility
                {
                    trooprequest.donaterName = (string)data["name"];
                }
                TagEnum troopNation = Tag.GetTagFromString((string)data[ATTRIB_NATION]);
                int troopLevel = Int32.Parse((string)data["level"]);
                int troopCount = Int32.Parse((string)data["numTroops"]);
                TagEnum troopType = Tag.GetTagFromString((string)data["troopType"]);

                // numDiff stays 0 unless the entry has one and the troop type allows a tech
                // population reduction.
                int numDiff = 0;
                if (data.ContainsKey("numDiff") && Util.CanHaveTechPopReduction(troopType))
                {
                    numDiff = Int32.Parse((string)data["numDiff"]);
                }

                trooprequest.troopModel = new TroopModel(troopType, troopLevel, troopNation, troopCount, numDiff);
                fulfillmentLists.troopFulfillments.Add(trooprequest);
            }
        }        
        foreach (TroopRequestFulfillmentModel fulfillment in fulfillmentLists.troopFulfillments._foreach())
        {
            // Entries whose troop type string mapped to invalid are skipped, and no message is
            // shown for them.
            if (fulfillment.troopModel.troopType != TagEnum.invalid)
            {
                AddDonatedTroop2(fulfillment.troopModel);
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("trooprequest_donate"), Util.TotallyUnEscape(fulfillment.donaterName), TroopConfig.GetDisplayName(fulfillment.troopModel.troopType, fulfillment.troopModel.nation, fulfillment.troopModel.level)));
            }
        }
        foreach (EntitySpeedUpFulfillmentModel fulfillment in fulfillmentLists.speedFulfillments._foreach())
        {
            // The speedup is skipped silently if no object with that unique id exists.
            EntityController entity = pm.GetObjectByUniqueId(fulfillment.entity);
            if (entity != null)
            {
                entity.ApplyAllianceHelpSpeedup();
                entity.AddTend();
                Main.GetInstance().UpdateEntity(entity);
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speedup_helped"), Util.TotallyUnEscape(fulfillment.fulfillerName), entity.GetDisplayName()));
            }
        }
    }

    /// <summary>
    /// Pushes one batch into the chat window and into the model's own chatMessages. Before adding,
    /// it culls duplicates. After adding, it applies fulfillment amount updates and deletions and
    /// drops challenges from users who left. Any null part stops the whole batch with a warning.
    /// </summary>
    public void ProcessAllMessagesForChatWin(AllNewMessages allmessages)
    {
        ChatWinController chatWinController = WinMgr.GetInstance().chatWin;
        List<int> usersLeft = new List<int>();

        if (chatWinController == null)
        {
            DBG.Log("ProcessAllMessagesForChatWin chatWinController was null", DBG.LogSeverity.WARN);
            return;
        }
        if (allmessages == null)
        {
            DBG.Log("ProcessAllMessagesForChatWin allmessages was null", DBG.LogSeverity.WARN);
            return;
        }
        if (allmessages.messages == null)
        {
            DBG.Log("ProcessAllMessagesForChatWin allmessages.messages was null", DBG.LogSeverity.WARN);
            return;
        }
        if (allmessages.fulfillmentUpdates == null)
        {
            DBG.Log("ProcessAllMessagesForChatWin allmessages.fulfillmentUpdates was null", DBG.LogSeverity.WARN);
            return;
        }
        if (allmessages.fulfillmentDeletions == null)
        {
            DBG.Log("ProcessAllMessagesForChatWin allmessages.fulfillmentDeletions was null", DBG.LogSeverity.WARN);
            return;
        }

        // Process server messages themselves
        if (!GlobalVars.shareReplaysEnabled)
        {
            // remove replay messages
            for (int i = allmessages.messages.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so each removal cannot shift messages that have not been
                // checked yet.
                IMessage message = allmessages.messages[i];
                if (message.GetMessage().type == CoreMessage.Type.REPLAY)
                {
                    allmessages.messages.Remove(message);
                }
            }
        }
        // Duplicates are culled from both the window and the model before the new messages are
        // added, so each user keeps only their newest challenge or troop request.
        for (int i = 0; i < allmessages.messages.Count; i++)
        {
            IMessage message = allmessages.messages[i];
            if (message.GetMessage().type == CoreMessage.Type.CHALLENGE_BASE_ENTRY)
            {
                ChallengeMessage challengeMessage = (ChallengeMessage)message;
                // remove any previous challenge entries because we replace a player's entry if they post a new one
                chatWinController.TryCullDuplicateChallengeMessages(challengeMessage.userID);

                // The same cull runs on the model's copy so it matches the window.
                this.TryCullDuplicateChallengeMessages(((ChallengeMessage)message).userID);

                // If the player has no stored challenge message and this entry is theirs, its id
                // is stored and the player model saved.
                if (string.IsNullOrEmpty(GetChallengeMessage()) && challengeMessage.userID == this.id.id)
                {
                    SetChallengeMessage(message.GetMessage().id);
                    Main.GetInstance().SavePlayerModel();
                }
            }
            else if (message.GetMessage().type == CoreMessage.Type.LEFT_MESSAGE)
            {
                // Left users are collected now and their challenges are removed after adding. A
                // challenge posted and a leave in the same batch therefore ends with the challenge
                // gone.
                usersLeft.Add(message.GetMessage().messangerId);
            }
            else if (message.GetMessage().type == CoreMessage.Type.TROOP_REQUEST)
            {
                TroopRequestMessage troopMessage = (TroopRequestMessage)message;

                // remove any previous troop requests of this user
                chatWinController.TryCullDuplicateTroopRequestMessages(troopMessage.userID);
                this.TryCullDuplicateTroopRequestMessages(troopMessage.userID);
            }
        }
        chatWinController.AddMessages(allmessages.messages);
        chatMessages.AddRange(allmessages.messages);
        // Keyed by messageKey. Only the first update for a key in a batch is kept, and later ones
        // for that key are ignored.
        Dictionary<string, ChatWinController.FulfillmentUpdate> updateDictionary = new Dictionary<string, ChatWinController.FulfillmentUpdate>();
        foreach (object rawFulfillmentUpdate in allmessages.fulfillmentUpdates)
        {
            Dictionary<string, object> updateData = (Dictionary<string, object>)rawFulfillmentUpdate;
            string messageKey = ((string)updateData["messageKey"]);
            // The amount is parsed through ToString, so both numeric and string JSON values work.
            // userFulfilled defaults to 0 when the key is absent.
            int amount = Int32.Parse(updateData["amount"].ToString());
            object user;
            updateData.TryGetValue("userFulfilled", out user);
            int userFulfilled = user == null ? 0 : Int32.Parse(user.ToString());
            ChatWinController.FulfillmentUpdate update = new ChatWinController.FulfillmentUpdate(amount, userFulfilled);
            if (!updateDictionary.ContainsKey(messageKey))
            {
                updateDictionary.Add(messageKey, update);
            }
        }
        chatWinController.UpdateFulfillmentMessages(updateDictionary);
        List<string> deletionList = new List<string>();
        foreach (object rawDeletion in allmessages.fulfillmentDeletions)
        {
            deletionList.Add((string)rawDeletion);
        }
        // Deleted ids are removed from both the window and the model's message list.
        if (deletionList.Count > 0)
        {
            chatWinController.DeleteFufillmentMessages(deletionList);
            this.RemoveMessageIds(deletionList);
        }

        // check if any users have left the server and if so remove any challenge messages from that user
        if (usersLeft.Count > 0)
        {
            chatWinController.TryRemoveChallenges(usersLeft);
            this.TryRemoveChallenges(usersLeft);
        }
    }

    public double GetLastMessageSeenTime()
    {
        return this.m_lastMessageSeenTime;
    }

    public void SetLastMessageSeenTime(double time)
    {
        this.m_lastMessageSeenTime = time;
    }

    /// <summary>
    /// Returns 0 when no time was saved for the tab. Commas become periods before the invariant
    /// parse because SetLastInventorySubTabSeenTime writes with the current culture, so "12345,5"
    /// parses as 12345.5.
    /// </summary>
    public double GetLastInventorySubTabSeenTime(AttackHistoryWinController.INVENTORY_SUB_TABS subTab)
    {
        if (this.attribs.attribs.ContainsKey(subTab.ToString()))
        {
            return double.Parse(this.attribs.attribs[subTab.ToString()].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }

        return 0.0;
    }

    public void SetLastInventorySubTabSeenTime(AttackHistoryWinController.INVENTORY_SUB_TABS subTab, double time)
    {
        // Stored as a string attribute using the current culture's format, which the getter allows
        // for.
        this.attribs.attribs[subTab.ToString()] = time.ToString();
    }

    public bool ValidTollCollectTime()
    {
        // False after ClientModelReset until SetTollCollectTime or ResetTollCollectTime runs.
        return m_tollCollectTime != null;
    }

    public double GetTollCollectTime()
    {
        // Requires ValidTollCollectTime to be true. The value is decoded with the shared
        // TollMgr.roadTimeCoefficients.
        return m_tollCollectTime.Get(ref TollMgr.roadTimeCoefficients);
    }

    public void ResetTollCollectTime()
    {
        this.SetTollCollectTime(Main.getTime());
    }

    public void SetTollCollectTime(double time)
    {
        // The time is cast to long, so fractions are dropped: 100.9 is stored as 100.
        m_tollCollectTime = FuzzedLong.Create(ref TollMgr.roadTimeCoefficients, (long)time);
    }

    public double GetLeagueBoatLastSpawnTime()
    {
        return m_leagueBoatLastSpawnTime;
    }

    public void SetLeagueBoatLastSpawnTime(double newTime)
    {
        m_leagueBoatLastSpawnTime = newTime;
    }

    public void SetLeagueId(int id)
    {
        m_league.id = id;
    }

    public void SetLeagueDivision(int id)
    {
        m_league.division = id;
    }

    public void SetLeagueSeason(int id)
    {
        m_league.season = id;
    }

    public LeagueObj GetLeague()
    {
        return m_league;
    }

    public string GetLeagueString()
    {
        // Joins id and division with an underscore: id 3, division 2 gives "3_2".
        string league = m_league.id.ToString() + "_" + m_league.division.ToString();
        return league;
    }

    public double GetLastMailSeenTime()
    {
        return m_lastMailSeenTime;
    }

    public void SetLastMailSeenTime(double time)
    {
        m_lastMailSeenTime = time;
    }

    public void StopChatUpdates()
    {
        // Ends running loops only. Server chat stays open and the chat window keeps its contents,
        // unlike EndChatUpdates.
        m_chatLoopGeneration++;
    }

    /// <summary>
    /// Must run before a battle starts. It zeroes the loot counters and snapshots home storage
    /// totals, capacities and donated troops.
    /// </summary>
    public void GatherHomeResourcesForBattle()
    {
        // Reset battle variables
        m_goldLooted = 0;
        m_foodLooted = 0;
        m_oilLooted = 0;
        m_tradeGoodsLooted.Clear();
        m_goldInStoragesAtHome = GetTotalStat(TagEnum.GOLD);
        m_foodInStoragesAtHome = GetTotalStat(TagEnum.FOOD);
        m_oilInStoragesAtHome = GetTotalStat(TagEnum.OIL);
        m_maxGoldStorageAtHome = GetTotalMaxStat(TagEnum.GOLD);
        m_maxFoodStorageAtHome = GetTotalMaxStat(TagEnum.FOOD);
        m_maxOilStorageAtHome = GetTotalMaxStat(TagEnum.OIL);
        // Save donated troops
        m_donatedTroopsAtHome = new List<TroopModel>();
        m_donatedTroopsAtHome.AddRange(GetDonatedTroops2());
    }

    public string GetClanSpriteID()
    {
        // Returns "alliance_crest_" plus the crest value, or an empty string when the player has
        // no alliance.
        if (Alliance != null)
        {
            string id = "alliance_crest_" + Alliance.crest;
            return id;
        }

        return string.Empty;
    }

    /// <summary>
    /// Adds the raw loot to the matching counter. When battle saving is on, it also records the
    /// loot in battleConsumptionHistory, counting storage loot separately. Outside replays it
    /// reports the loot to the server. Any stat other than gold, food or oil is counted as a trade
    /// good.
    /// </summary>
    public void OnResourceLooted(TagEnum statName, int amount, bool isStorage = false)
    {
        using (new ScopeProfiler("ClientModel.OnResourceLooted"))
        {
            if (statName == TagEnum.GOLD)
            {
                m_goldLooted += amount;
                if (Main.GetInstance().ShouldSaveInBattle())
                {
                    battleConsumptionHistory.goldLooted += amount;
                    if (isStorage)
                    {
                        battleConsumptionHistory.storedGoldLooted += amount;
                    }
                }

                if (!Main.GetInstance().IsInReplay())
                {
                    Main.GetInstance().GetServer().AHDResourceStolen(Main.GetInstance().player.id, Main.GetInstance().battleMgr.GetUniqueId(), statName, amount);
                }
            }
            else if (statName == TagEnum.FOOD)
            {
                m_foodLooted += amount;
                if (Main.GetInstance().ShouldSaveInBattle())
                {
                    battleConsumptionHistory.foodLooted += amount;
                    if (isStorage)
                    {
                        battleConsumptionHistory.storedFoodLooted += amount;
                    }
                }

                if (!Main.GetInstance().IsInReplay())
                {
                    Main.GetInstance().GetServer().AHDResourceStolen(Main.GetInstance().player.id, Main.GetInstance().battleMgr.GetUniqueId(), statName, amount);
                }
            }
            else if (statName == TagEnum.OIL)
            {
                m_oilLooted += amount;
                if (Main.GetInstance().ShouldSaveInBattle())
                {
                    battleConsumptionHistory.oilLooted += amount;
                    if (isStorage)
                    {
                        battleConsumptionHistory.storedOilLooted += amount;
                    }
                }

                if (!Main.GetInstance().IsInReplay())
                {
                    Main.GetInstance().GetServer().AHDResourceStolen(Main.GetInstance().player.id, Main.GetInstance().battleMgr.GetUniqueId(), statName, amount);
                }
            }
            else
            {
                if (m_tradeGoodsLooted.ContainsKey(statName))
                {
                    // Running total per trade good, created on the first loot of that good.
                    m_tradeGoodsLooted[statName] += amount;
                }
                else
                {
                    m_tradeGoodsLooted[statName] = amount;
                }
                if (Main.GetInstance().ShouldSaveInBattle())
                {
                    battleConsumptionHistory.UpdateTradeGoodsLooted(statName, amount);
                }

                if (!Main.GetInstance().IsInReplay())
                {
                    // Trade goods send the running total, while the resources above send only the
                    // increment. Looting 5 then 3 reports 5 and then 8.
                    Main.GetInstance().GetServer().AHDTradeGoodStolen(Main.GetInstance().player.id, Main.GetInstance().battleMgr.GetUniqueId(), statName, m_tradeGoodsLooted[statName]);
                }
            }

            // Special case to save happens after any campaign battle that looted resources for campaign specific assets
            if (Main.GetInstance().IsInSinglePlayerAttack())
            {
                // Campaign data is saved after every loot event in a single-player attack.
                Main.GetInstance().battleMgr.SaveCampaignData();
            }

            if (Main.GetInstance().ShouldSaveInBattle())
            {
                // The player model is saved after each loot event, not only at battle end.
                Main.GetInstance().SavePlayerModel();
            }
        }
    }

    public void OnFindNextMatch(int amount)
    {
        if (!Main.GetInstance().IsInReplay())
        {
            // Replays don't count toward the cost, but the model is saved either way.
            battleConsumptionHistory.findNextMatchCost += amount;
        }
        Main.GetInstance().SavePlayerModel();
    }

    /// <summary>
    /// Returns the bonus-scaled loot for gold, food or oil, and 0 for any other stat, including
    /// trade goods.
    /// </summary>
    public int GetResourceLooted(TagEnum statName)
    {
        int resourceLooted = 0;
        if (statName == TagEnum.GOLD)
        {
            resourceLooted = GetGoldLooted();
        }
        else if (statName == TagEnum.FOOD)
        {
            resourceLooted = GetFoodLooted();
        }
        else if (statName == TagEnum.OIL)
        {
            resourceLooted = GetOilLooted();
        }

        return resourceLooted;
    }

    private int GetGoldLooted()
    {
        // The percent starts from XP_DELTA_PER_LEVEL plus the stealing bonus. The world war perk
        // is added only in world war, then artifact bonuses. With a base of 100 and 20 in bonuses,
        // 1000 raw gold gives 1200. The float result is truncated.
        int percent = XP_DELTA_PER_LEVEL + GetTotalStat(TagEnum.STEALING_BONUS);
        if (Main.GetInstance().battleMgr.IsWorldWar())
        {
            percent += GetTotalStat(TagEnum.alliance_perk_war_food_gold_oil);
        }
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_AllLoot);
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_Gold);
        return (int)((float)m_goldLooted * percent / 100.0f);
    }

    private int GetFoodLooted()
    {
        int percent = XP_DELTA_PER_LEVEL + GetTotalStat(TagEnum.STEALING_BONUS);
        if (Main.GetInstance().battleMgr.IsWorldWar())
        {
            percent += GetTotalStat(TagEnum.alliance_perk_war_food_gold_oil);
        }
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_AllLoot);
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_Food);
        return (int)((float)m_foodLooted * percent / 100.0f);
    }

    private int GetOilLooted()
    {
        int percent = XP_DELTA_PER_LEVEL + GetTotalStat(TagEnum.STEALING_BONUS);
        if (Main.GetInstance().battleMgr.IsWorldWar())
        {
            percent += GetTotalStat(TagEnum.alliance_perk_war_food_gold_oil);
        }
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_AllLoot);
        percent += GetTotalStat(TagEnum.artifactMod_IncreaseLoot_Oil);
        return (int)((float)m_oilLooted * percent / 100.0f);
    }

    public void ResetUniqueIdCounter()
    {
        // After this, GetNewUniqueId hands out ids from 0 again.
        m_stats.Set(TagEnum.unique_id_counter, 0);
    }

    public int GetNewUniqueId()
    {
        // Returns the current counter and then increments it. At 0 it returns 0 and leaves the
        // counter at 1.
        int id = GetTotalStat(TagEnum.unique_id_counter);
        SimAdd(TagEnum.unique_id_counter, 1);
        return id;
    }

    public void ResetNonPersistentStats()
    {
        m_stats.ResetNonPersistentStats();
    }

    /// <summary>
    /// Returns the model to new-player defaults: empty inventories, age 1, no alliance (-1),
    /// default nation. It also clears both message queues and the pending chat flags, so a
    /// restarted chat loop isn't blocked by a leftover m_pendingInit.
    /// </summary>
    public void ClientModelReset()
    {
        m_spellDataLoaded = false;
        m_spellLevels.Clear();
        m_spellInventory.Clear();
        m_spellsUsed.Clear();
        ResetUniqueIdCounter();
        m_tollCollectTime = null;
        m_serverDeals.Clear();
        ClearNationBonuses(true, true);
        m_stats.Reset();
        m_stats.Set(TagEnum.time_warp_time, 0);
        m_lifetimeQuestStats.Reset();
        m_lifetimeQuestStatResetPoints.Clear();
        m_ftueStats.Reset();
        attribs.attribs[ATTRIB_ALLIANCE_ID] = "-1";
        attribs.attribs["AGE"] = "1";
        attribs.attribs["STARTED_AGE"] = "1";
        attribs.attribs[ATTRIB_NATION] = TagEnum.DEFAULT.ToString();
        attribs.attribs[ATTRIB_CURRENT_STORE_TAB] = "treasure";
        m_stash.Clear();
        m_marbleBags.Clear();
        m_playerLevel = 0;
        m_troopLevels.Clear();
        m_alliancePerksApplied.Clear();
        UnlockTroop(TagEnum.soldier);
        m_boostInventory.Clear();
        m_loadComplete = false;
        m_allianceRank = AllianceRank.ALLY;
        m_warPreference = false;
        m_unseenDefenseHistories = 0;
        m_unseenAttackHistories = 0;
        m_unseenBattleNotifs = 0;
        m_leagueBoatLastSpawnTime = 0.0;
        m_league.Reset();
        m_currentBaseLayout = 0;
        m_currentWorldWarLayout = 0;
        allianceBookmarks.Clear();
        allianceBookmarks.TrimExcess();
        saleIds.Clear();
        saleIds.TrimExcess();
        m_treasurePassIdsSeen.Clear();
        starBonusResetTime = 0.0;
        starProgress = 0;
        m_dailyVideosCompleted = 0;
        m_dailyVideosWatchedResetTime = 0;
        m_retrainVideosWatched = 0;
        m_retrainVideoResetTime = 0.0;
        m_speedupVideosWatched = 0;
        m_speedupVideoResetTime = 0.0;
        m_artifactVideosWatched = 0;
        m_artifactVideoResetTime = 0.0;
        m_lastDailyVideosWatchedResetTime = 0;
        m_dailyVideosWatched = 0;
        m_timedQuestTimestamp = 0.0;
        m_adDailyEventResetTime = 0.0;
        m_hasSentAdDailyEvent = false;
        travelingMerchantNumLogins = 0;
        travelingMerchantLoginResetTime = Main.getUnwarpedTime() + GlobalVars.TravelingMerchantLoginReset;
        m_lastTravelingMerchantHashSeen = string.Empty;
        m_commandPostStatsHelper = null;
        ResetRetrain();
        m_messagesToProcess.Clear();
        m_messagesToProcessForChatWin.Clear();
        m_offensiveCoalitionData.Clear();
        m_defensiveCoalitionData.Clear();
        m_replayShareTime = 0.0;
        m_challengeRequestTime = 0.0;
        m_currentAllianceLevel = 0;
        m_challengesAttacked.Clear();
        // Clears edit times for every base layout and every world war layout. m_mapEditTimes needs
        // at least numLayouts + numWorldWarLayouts entries.
        for (int i = 0; i < (GlobalVars.numLayouts + GlobalVars.numWorldWarLayouts); ++i)
        {
            m_mapEditTimes[i] = 0.0;
        }
        m_notification_preference = false;
        m_notification_settings.Clear();
        challengeMessage = string.Empty;
        m_researchedTechs.Clear();
        m_skillData.Clear();
        ClearCloudChunk();
        m_pendingGetMessages = false;
        m_pendingInit = false;
        HasGottenMessages = false;
    }

    public Dictionary<TagEnum, FuzzedInt> GetBoostInventory()
    {
        return m_boostInventory;
    }

    public bool HasBoost(TagEnum type)
    {
        // False when the type is missing or its decoded count is 0 or less.
        return m_boostInventory.ContainsKey(type) && m_boostInventory[type].Get(ref BoostHelper.boostInventoryCoefficients) > 0;
    }

    public void GiveBoost(TagEnum type)
    {
        if (m_boostInventory.ContainsKey(type))
        {
            // Adds one to the existing count and stores the result as a new entry encoded with the
            // boost coefficients.
            m_boostInventory[type] = FuzzedInt.CreateAndAdd(ref BoostHelper.boostInventoryCoefficients, m_boostInventory[type], 1);
        }
        else
        {
            m_boostInventory[type] = FuzzedInt.Create(ref BoostHelper.boostInventoryCoefficients, 1);
        }
    }

    /// <summary>
    /// The type must already be in the inventory, since the indexer throws otherwise. Once the
    /// count drops below 1, the entry is removed, so HasBoost and GetBoostInventory don't show
    /// empty boosts.
    /// </summary>
    public void RemoveBoost(TagEnum type)
    {
        m_boostInventory[type] = FuzzedInt.CreateAndRemove(ref BoostHelper.boostInventoryCoefficients, m_boostInventory[type], 1);

        if (m_boostInventory[type].Get(ref BoostHelper.boostInventoryCoefficients) < 1)
        {
            m_boostInventory.Remove(type);
        }
    }

    public void AddNonPersistent(TagEnum statName, int amount)
    {
        // Non-persistent changes go to the separate non-persistent part of m_stats. An XP change
        // also refreshes the player level.
        m_stats.AddNonPersistent(statName, amount);

        if (statName == TagEnum.XP)
        {
            UpdatePlayerLevel();
        }
    }

    public void SubtractNonPersistent(TagEnum statName, int amount)
    {
        m_stats.RemoveNonPersistent(statName, amount);
    }

    public void UpdateDefenseCount()
    {
        m_defenseCount++;
    }

    public void ResetDefenseCount()
    {
        m_defenseCount = 0;
    }

    /// <summary>
    /// Subtracts by stat kind. FTUE stats are decremented through m_ftueStats. Gold, food and oil
    /// are redistributed across storages to the new total, and any paid portion is reduced by up to
    /// the amount. Gems use paid, JP-paid and gifted buckets. Everything else is removed directly.
    /// The method returns 0 in every branch.
    /// </summary>
    public int SimSubtract(TagEnum statName, int amount)
    {
        int change = 0;

        int orig = GetTotalStat(statName);
        if (GlobalVars.FtueStats.Contains(statName))
        {
            m_ftueStats.SubtractFtueStat(statName);
        }
        else if (statName == TagEnum.GOLD || statName == TagEnum.FOOD || statName == TagEnum.OIL)
        {
            int oldTotal = GetTotalStat(statName);
            ResourceStoragesUpdatedDelegate resourceChange = Util.RedistributeResources;
            // The new total is applied by redistributing across storages, not by editing a single
            // stat.
            resourceChange(statName, oldTotal - amount);

            if (statName == TagEnum.GOLD)
            {
                // The before, spent and after totals are stored XORed with fixed constants, and
                // the gold set is flagged active. The food and oil branches do the same with their
                // own fields.
                birdActive = true;
                currentBirdChunk = orig ^ 610613076;
                birdChunk = (int)(amount ^ 3738893908);
                newBirdChunk = GetTotalStat(statName) ^ 510147291;
                // Paid gold drops by at most the amount spent: with PAID_GOLD 30 and 50 spent, it
                // falls to 0.
                int paidAmount = Math.Min(m_stats.Get(TagEnum.PAID_GOLD), amount);
                if (paidAmount > 0)
                {
                    m_stats.Remove(TagEnum.PAID_GOLD, paidAmount);
                }
            }
            else if (statName == TagEnum.FOOD)
            {
                skyActive = true;
                currentSkyChunk = orig ^ 610613076;
                skyChunk = (int)(amount ^ 3738893908);
                newSkyChunk = GetTotalStat(statName) ^ 510147291;
                int paidAmount = Math.Min(m_stats.Get(TagEnum.PAID_FOOD), amount);
                if (paidAmount > 0)
                {
                    m_stats.Remove(TagEnum.PAID_FOOD, paidAmount);
                }
            }
            else if (statName == TagEnum.OIL)
            {
                sunActive = true;
                currentSunChunk = orig ^ 610613076;
                sunChunk = (int)(amount ^ 3738893908);
                newSunChunk = GetTotalStat(statName) ^ 510147291;
                int paidAmount = Math.Min(m_stats.Get(TagEnum.PAID_OIL), amount);
                if (paidAmount > 0)
                {
                    m_stats.Remove(TagEnum.PAID_OIL, paidAmount);
                }
            }
        }
        else if (statName == TagEnum.GEMS)
        {
            // Paid gems are taken first, and gifted gems cover only the rest. Spending 100 with 60
            // paid and 70 gifted removes 60 paid and 40 gifted. JP-paid gems are reduced on their
            // own, by up to the full amount.
            int paidAmount = Math.Min(m_stats.Get(TagEnum.PAID_GEMS), amount);
            int paidJPAmount = Math.Min(m_stats.Get(TagEnum.PAID_JP_GEMS), amount);
            int giftedAmount = Math.Min(m_stats.Get(TagEnum.GIFTED_GEMS), amount - paidAmount);
            m_stats.Remove(TagEnum.PAID_GEMS, paidAmount);
            m_stats.Remove(TagEnum.PAID_JP_GEMS, paidJPAmount);
            m_stats.Remove(TagEnum.GIFTED_GEMS, giftedAmount);
            m_stats.Remove(statName, amount);

            cloudActive = true;
            currentCloudChunk = orig ^ 610613076;
            cloudChunk = (int)(amount ^ 3738893908);
            newCloudChunk = GetTotalStat(statName) ^ 510147291;
        }
        else
        {
            m_stats.Remove(statName, amount);
        }

        // If the total did not change after a positive subtraction, the change did not take
        // effect. An analytics error is logged. When ResourcePersistenceError is on, a retry popup
        // leading to SoftReset is shown and inPersistenceError is set.
        if (GetTotalStat(statName) == orig && amount > 0)
        {
            if (GlobalVars.ResourcePersistenceError)
            {
                WinMgr.GetInstance().ShowConfirmPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"),
                Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" +
                Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid,
                    Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
                GlobalVars.inPersistenceError = true;
            }

            Analytics.GetEvent<ErrorEvent>().Error("resource_subtraction_error", "SimSubtract", Tag.GetStringFromTag(statName) + " subtraction mismatch");
        }

        // After spending gems, the crown-threshold conditional is updated and sales are rechecked
        // once the main HUD shows. This is skipped during a persistence error.
        if (statName == TagEnum.GEMS && !GlobalVars.inPersistenceError)
        {
            UpdateConditional(ConditionalID.MinCrownThreshold, GetTotalStat(statName));
            WinMgr.GetInstance().OnShowMainHud(HandleOnMainHud);
        }

        // Raises "dirty" on the player's event manager after every subtraction.
        pm.eventMgr.Dispatch("dirty");

        return change;
    }

    private void HandleOnMainHud()
    {
        CheckConditionalSaleStatus(false);
    }

    public void DebugSetResource(TagEnum stat, int amount)
    {
        // Gold, food and oil are set as an absolute total spread across storages. Other stats are
        // set directly.
        if (stat == TagEnum.GOLD || stat == TagEnum.FOOD || stat == TagEnum.OIL)
        {
            ResourceStoragesUpdatedDelegate resourceChange = Util.RedistributeResources;
            resourceChange(stat, amount);
        }
        else
        {
            m_stats.Set(stat, amount);
        }
    }

    /// <summary>
    /// Mirrors SimSubtract without the paid buckets or mismatch check. Only gold, food and oil
    /// return a nonzero change, the value from RedistributeResources. Every other stat returns 0.
    /// XP gains refresh the player level.
    /// </summary>
    public int SimAdd(TagEnum statName, int amount)
    {
        int change = 0;

        if (GlobalVars.FtueStats.Contains(statName))
        {
            m_ftueStats.AddFtueStat(statName);
        }
        else if (statName == TagEnum.GOLD || statName == TagEnum.FOOD || statName == TagEnum.OIL)
        {
            int oldTotal = GetTotalStat(statName);
            ResourceStoragesUpdatedDelegate resourceChange = Util.RedistributeResources;
            change = resourceChange(statName, oldTotal + amount);
        }
        else
        {
            m_stats.Add(statName, amount);
        }

        if (statName == TagEnum.XP)
        {
            UpdatePlayerLevel();
        }

        pm.eventMgr.Dispatch("dirty");

        return change;
    }
}
