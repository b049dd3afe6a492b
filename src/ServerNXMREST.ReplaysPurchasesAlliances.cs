/*
 * Client-side server calls for university skills, rewards, purchases, replays, receipt checks,
 * player wipes and alliances. Fire-and-forget state changes are wrapped as BlobEntry "update"
 * records and queued with AddBatchedBlobAction under BatchType.CHANGE; they reach the server when
 * FlushAllBatches runs, which most request methods here call first so queued changes go out ahead
 * of the request. Requests go through m_dataTransfer with a ServerCallbacks whose
 * dataReturnedCallback parses the status and payload and then calls the caller's completion. None
 * of these requests sets a failedCallback, so a caller hears back only when the server returns
 * data. Failures reach callers as null, -1 or false, and receipt responses must also pass a
 * timestamp and MD5 check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public partial class ServerNXMREST {
    /// <summary>
    /// Queues a university "start" update for one entity and flushes at once, so it does not wait
    /// in the batch the way the other blob updates here do.
    /// </summary>
    public void FinishUniversitySkillInstant(PlayerID playerID, Dictionary<int, double> skills, List<string> techResearched, int uniqueId, bool instant, Action OnComplete) {
        Dictionary<int, long> skillsDict = new Dictionary<int, long>();
        // Skill values go over the wire as fixed-point longs scaled by 1000. Convert.ToInt64
        // rounds to the nearest whole number, with ties to even, so 1.5 becomes 1500 and 0.0004
        // becomes 0. A value too large for a long makes it throw OverflowException.
        foreach (KeyValuePair<int, double> item in skills) {
            skillsDict.Add(item.Key, Convert.ToInt64(item.Value * 1000));
        }

        Dictionary<string, object> universityData = new Dictionary<string, object>();
        universityData.Add("skills", skillsDict);
        // The instant flag and entity id are sent as strings, for example "True" and "42", not as
        // a bool and an int.
        universityData["isInstantPurchase"] = instant.ToString();
        universityData["entityId"] = uniqueId.ToString();
        universityData.Add("action", "start");
        universityData.Add("techResearched", techResearched);

        Dictionary<string, object> blob = new Dictionary<string, object>();
        blob.Add("university", universityData);
        blob.Add("subType", "university");

        var __entry = new BlobEntry(
            playerID.id,
            0,
            Player.PlayerBlobType.ServerDataModel,
            "update",
            blob
        );
        // OnComplete is optional here; the wrapper only calls it when it is not null.
        AddBatchedBlobAction(__entry, () => { if (OnComplete != null) { OnComplete(); } return; }, BatchType.CHANGE, playerID.id);
        FlushAllBatches();
    }
    /// <summary>
    /// OnComplete runs only when the status is OK and there is a data payload. On any other result
    /// the caller gets no callback at all.
    /// </summary>
    public void GetPlayerRewards(PlayerID playerID, Action<Dictionary<string, object>> OnComplete) {
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> data2;
                int status = GetStatusAndGetData(data, out data2);
                if (status == OK && data2 != null && OnComplete != null) {
                    OnComplete(data2);
                }
            }
        };
        m_dataTransfer.GetPlayerRewards(playerID.id, callbacks);
    }

    /// <summary>
    /// Keeps track of the amount of resources converted from Crowns server side
    /// Only needed for statistics
    /// </summary>
    public void ConvertedCrownsToResources(PlayerID playerID, string resourceType, int resourceAmount) {
    	Dictionary<string, object> convertedCrownsToResourcesData = new Dictionary<string, object>();
    	convertedCrownsToResourcesData[resourceType] = resourceAmount;
        var __entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ConvertedCrowns, "update", convertedCrownsToResourcesData);
        AddBatchedBlobAction(__entry, delegate { }, BatchType.CHANGE, playerID.id);
    }
    /// <summary>
    /// Same single-key payload as ConvertedCrownsToResources but under the WalletCrowns blob type.
    /// The optional callback runs once the batched action completes.
    /// </summary>
    public void ConvertedCrownsToWallet(PlayerID playerID, string resourceType, int resourceAmount, Action callback = null) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data[resourceType] = resourceAmount;
        var __entry = new BlobEntry(
            playerID.id,
            0,
            Player.PlayerBlobType.WalletCrowns,
            "update",
            data
        );
        AddBatchedBlobAction(__entry, delegate { if (callback != null) { callback(); } }, BatchType.CHANGE, playerID.id);
    }

    /// <summary>
    /// Only the slot index is sent. OnComplete goes to the batch as is, so the batch code handles a
    /// null callback.
    /// </summary>
    public void ConfirmMerchantPurchase(PlayerID playerID, int slot, Action OnComplete) {
        Dictionary<string, object> blobData = new Dictionary<string, object>();
        blobData["slot"] = slot;
        var __entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.MerchantPurchase, "update", blobData);
        AddBatchedBlobAction(__entry, OnComplete, BatchType.CHANGE, playerID.id);
    }

    public void ConfirmResourceSalePurchase(PlayerID playerID, string packageID, string saleID, ResourceSaleType saleType, Action OnComplete) {
        Dictionary<string, object> blobData = new Dictionary<string, object>();
        blobData["packageID"] = packageID;
        blobData["saleID"] = saleID;
        // The enum is turned into its wire value through ResourceSaleTypeMap before it is sent.
        blobData["saleType"] = ResourceSaleTypeMap[saleType];

        var __entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ResourceSalePurchase, "update", blobData);
        AddBatchedBlobAction(__entry, OnComplete, BatchType.CHANGE, playerID.id);
    }

    public void ClaimWarLoot(PlayerID playerID) {
        // The payload is an empty dictionary, so the WarLootClaim blob type alone carries the
        // request.
        Dictionary<string, object> data = new Dictionary<string, object>();
        var __entry = new BlobEntry(
            playerID.id,
            0,
            Player.PlayerBlobType.WarLootClaim,
            "update",
            data
        );
        AddBatchedBlobAction(__entry, delegate { }, BatchType.CHANGE, playerID.id);
    }

    // overload
    public void GetReplay(AttackHistoryData ahd, Action<Replay> OnComplete) {
        // Builds a Replay shell locally from the history entry and calls back at once, without
        // contacting the server. The replay body is fetched later with GetReplayDataBlob, using
        // m_replayUrl.
        Replay r = new Replay();
        r.m_replayUrl = ahd.replayUrl;
        r.data.defenderModel.id = ahd.attackee;
        r.data.attackerModel.id = ahd.attacker;
        OnComplete(r);
    }

    // overload
    public void GetReplay(string replayUrl, PlayerID attacker, PlayerID attackee, Action<Replay> OnComplete) {
        // Same local shell as the other overload, built from separate URL and player IDs, and
        // again completed synchronously.
        Replay r = new Replay();
        r.m_replayUrl = replayUrl;

        //get defender and add to replay
        r.data.defenderModel.id = attackee;

        //get attacker and add to replay
        r.data.attackerModel.id = attacker;

        OnComplete(r);
    }

    public void GetReplayDataBlob(Replay replay, Action<ReplayData> OnComplete) {
        // Flushes first so any queued blob changes are sent before the download request.
        FlushAllBatches();
        ServerCallbacks callbacks;
        callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                CreateReplayDataCallback(replay, data, OnComplete);
            }
        };
        // The file at the replay URL is loaded into memory. CreateReplayDataCallback then fills
        // replay.data in place.
        m_dataTransfer.DownloadFileToMemory(replay.m_replayUrl, callbacks);
    }

    /// <summary>
    /// Accepts the replay body either as plain JSON or as base64 text of gzip-compressed JSON,
    /// which is the form LogReplayData produces.
    /// </summary>
    private void CreateReplayDataCallback(Replay replay, ServerTransportData data, Action<ReplayData> OnComplete) {
        ReplayData replayData = replay.data;

        // Gzip streams begin with the bytes 1F 8B, and their base64 text therefore begins with
        // "H4". Plain JSON starts with a brace, so this prefix tells the two forms apart.
        if (data.StringData.StartsWith("H4")) {
            byte[] cleanData = Convert.FromBase64String(data.StringData);
            cleanData = Util.DecompressGZIP(cleanData);
            string jsonString = Encoding.UTF8.GetString(cleanData);
            replayData.DeserializeJsonString(jsonString);
        }
        else {
            replayData.DeserializeJsonString(data.StringData);
        }

        // The callback gets the same ReplayData object that hangs off the Replay passed in, not a
        // copy made by this method.
        OnComplete(replayData);
    }

    public void SaveReplay(Replay replay, Action<string> OnComplete) {
        ServerCallbacks callbacks;
        callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                // The callback always runs. It gets null both when the status check fails and when
                // a successful response has no replayUrl key.
                if (CheckStatusAndGetData(data, out returnData)) {
                    if (returnData.ContainsKey("replayUrl")) {
                        OnComplete((string)returnData["replayUrl"]);
                    }
                    else {
                        OnComplete(null);
                    }
                }
                else {
                    OnComplete(null);
                }
            }
        };
        m_dataTransfer.SaveReplay(replay, callbacks);
    }

    public void SaveReplayDataBlob(Replay replay, Action OnComplete) {
        OnComplete();
    }

    public void PurgeReplays(PlayerID id, Action OnComplete) {}

    //mobileReplayLogger
    public void LogReplayData(string fileName, string replayData) {
        // ServerCallbacks is filled field by field without new, which C# allows only for a struct.
        // The response is ignored.
        ServerCallbacks callbacks;
        callbacks.failedCallback = null;
        callbacks.serverNotificationCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data) {
            return;
        };

        Dictionary<string, object> vics = new Dictionary<string, object>();
        vics.Add("name", fileName);
        // Replay text is UTF-8 encoded, gzip-compressed and then base64-encoded, so it travels as
        // a string field next to the file name.
        byte[] cleanData = Util.CompressGZIP(Encoding.UTF8.GetBytes(replayData));
        string b64data = Convert.ToBase64String(cleanData);
        vics.Add("data", b64data);

        m_dataTransfer.LogReplayData(vics, callbacks);
    }

    /// <summary>
    /// The receipt string is both sent to the server and kept for the callback, which uses it as
    /// the payload of the hash check.
    /// </summary>
    public void VerifyReceipt(string receiptData, Action<bool> OnComplete) {
        ServerCallbacks callbacks;
        callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                VerifyReceiptCallback(data, receiptData, OnComplete);
            }
        };
        m_dataTransfer.VerifyReceipt(receiptData, callbacks);
    }

    /// <summary>
    /// Reports true only when the status is OK and the response's security hash matches the
    /// original receipt. A pending purchase shows a message to the player and reports false.
    /// </summary>
    private void VerifyReceiptCallback(ServerTransportData data, string origReceipt, Action<bool> onComplete) {
        // status_code is read from the raw response before CheckStatusAndGetData runs, because a
        // pending verification has to be told apart from an ordinary failure.
        ServerTransportData.ReturnCode status = (ServerTransportData.ReturnCode)DeserializeStringData(data.StringData)["status_code"];
        if (status == ServerTransportData.ReturnCode.PURCHASE_VERIFICATION_PENDING) {
            GlobalMessage.Add("Your transaction is still pending");
            onComplete(false);
            return;
        }

        Dictionary<string, object> returnData = new Dictionary<string, object>();
        if (CheckStatusAndGetData(data, out returnData) && CheckReturnSecurityHash(returnData, origReceipt)) {
            DBG.Log("Receipt verification successful");
            onComplete(true);

            // The caller hears of the success first. Then, if the resource purchase window is
            // active and open, its UI is refreshed so it reflects the purchase.
            if (GlobalVars.ResourcePurchaseActive && WinMgr.GetInstance().IsResourcePurchaseWinActive()) {
                WinMgr.GetInstance().resourcePurchaseWin.UpdateUI();
            }
        }
        else {
            DBG.Log("Receipt verification failed");
            onComplete(false);
        }
    }

    public void SendPurchaseIntentToken(string token, Action<bool> OnComplete) {
        ServerCallbacks callbacks;
        callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                // OnComplete gets whatever CheckStatus says, and it may be null.
                bool status = CheckStatus(data);
                if (OnComplete != null) {
                    OnComplete(status);
                }
            }
        };
        m_dataTransfer.SendPurchaseIntentToken(token, callbacks);
    }

    // data returned from server contains a md5 hash that attempts to ensure no foul play
    private bool CheckReturnHash(object obj) {
        if (obj == null || !(obj is Dictionary<string, object>)) {
            DBG.Log("Rejecting return data due to no object present", DBG.LogSeverity.WARN, DBG.Category.Server);
            return false;
        }

        Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
        if (!dictionary.ContainsKey("data")) {
            DBG.Log("Rejecting return data due to no data found", DBG.LogSeverity.WARN, DBG.Category.Server);
            return false;
        }

        var dataStr = dictionary["data"] as string;
        if (dataStr == null) {
            var datadict = dictionary["data"] as Dictionary<string, object>;
            if (datadict != null) {
                // If "data" is neither a string nor a dictionary, dataStr stays null, and
                // string.Format in CheckReturnSecurityHash writes null as empty text.
                dataStr = Util.JsonSerialize(datadict, 25);
            }
        }

        return CheckReturnSecurityHash(dictionary, dataStr);
    }

    // data returned from server contains a md5 hash that attempts to ensure no foul play
    private bool CheckReturnSecurityHash(Dictionary<string, object> data, string origReceipt) {
        if (!data.ContainsKey("ts")
            || !data.ContainsKey("a")) {
            DBG.Log("Rejecting return data due to no security keys present", DBG.LogSeverity.WARN, DBG.Category.Server);
            return false;
        }

        string hash = (string)data["ts"];
        long serverStartTimeMo = (long)data["a"];
        // XOR with the fixed constant gives back the server timestamp in milliseconds. XOR undoes
        // itself, so the same constant applies in both directions.
        long timeMo = serverStartTimeMo ^ 2468097531;

        // unwarped
        DateTime epoch = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        // Integer division drops the milliseconds before the DateTime is built. For example, a
        // timeMo of 5999 becomes 5 seconds after the epoch.
        DateTime curr = epoch.AddSeconds(timeMo / 1000);

        // The age is local unwarped time minus the server time, in minutes. With a timeout of 10,
        // a stamp 11 minutes old is rejected. A stamp ahead of the local clock gives a negative
        // age, so it passes.
        if (epoch.AddMilliseconds(Main.GetUnwarpedTimeMilliseconds()).Subtract(curr).TotalMinutes > GlobalVars.ServerReturnValidationTimeoutMinutes) {
            DBG.Log("Rejecting return data due to ts failure", DBG.LogSeverity.WARN, DBG.Category.Server);
            return false;
        }

        // The hashed text is the decoded millisecond timestamp, a colon, and the payload. For
        // example, timeMo 5999 and receipt "abc" give "5999:abc".
        string hashMe = string.Format("{0}:{1}", timeMo.ToString(), origReceipt);
        byte[] plainBytes = Encoding.UTF8.GetBytes(hashMe);
        // Uses the shared MD5 instance held by Main, not a new one per call.
        byte[] enc = Main.GetInstance().m_md5.ComputeHash(plainBytes);
        StringBuilder enc2 = new StringBuilder();
        foreach (byte by in enc) {
            // Each byte is written as uppercase hex with no zero padding, so 0x0A gives "A" and
            // 0xFF gives "FF". The comparison below is exact and case-sensitive, so "ts" has to be
            // built the same way.
            enc2.Append(string.Format("{0:X}", by));
        }

        string md5 = enc2.ToString();
        if (!md5.Equals(hash)) {
            DBG.Log("Rejecting return data due to key mismatch", DBG.LogSeverity.WARN, DBG.Category.Server);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the "data" sub-dictionary of the parsed response. It returns null when the response
    /// does not parse, has no "data" key, or holds something in it that is not a dictionary.
    /// </summary>
    private Dictionary<string, object> GetJsonData(ServerTransportData data) {
        Dictionary<string, object> obj = DeserializeStringData(data.StringData);
        if (obj != null && obj.ContainsKey("data")) {
            Dictionary<string, object> returnData = obj["data"] as Dictionary<string, object>;
            return returnData;
        }

        return null;
    }

    /// <summary>
    /// Each arrival of essential server data lowers this counter of outstanding essential requests
    /// by one.
    /// </summary>
    private void OnEssentialDataReceived() {
        m_numWaitingForEssentialServerData--;
    }

    //
    //  Research and game object API
    //

    public void DeleteAndInsertEverything(PlayerID id, PlayerModel pm, IEnumerable<EntityController> gos) {
        // All four operations are started one after another, and their completion callbacks are
        // ignored. The method therefore does not wait for the deletes to finish before it starts
        // the inserts.
        DeleteAllPlayerObjects(id, delegate {});
        DeletePlayerBlobs(id, delegate { });
        InsertPlayerBlobs(id, delegate { });
        InsertGameObjectsOfPlayer(id, gos);
    }

    //deletes everything associated with a player, including the actual player object
    public void WipePlayer(PlayerID playerId, PlayerModel pm, Action OnComplete) {
        //std yield stuff
        int callbackCount = 0;

        // Three completions are counted: leaving the alliance, or the synchronous skip below when
        // the player has none, then object deletion and blob deletion. OnComplete fires on the
        // third, when the counter already reads 2. With no alliance, the counter starts at 1 and
        // the second deletion callback triggers it.
        if (pm.GetClanId2() >= 0) {
            // A clan id of zero or above means the player belongs to an alliance. LeaveAlliance's
            // success value is ignored, so a failed leave still counts toward completion.
            LeaveAlliance(pm.GetClanId2(), playerId, success => {
                if (callbackCount >= 2) {
                    OnComplete();
                }
                callbackCount++;
            });
        }
        else {
            if (callbackCount >= 2) {
                OnComplete();
            }
            callbackCount++;
        }

        DeleteAllPlayerObjects(playerId, () => {
            if (callbackCount >= 2) {
                OnComplete();
            }
            callbackCount++;
        });

        DeletePlayerBlobs(playerId, () => {
            if (callbackCount >= 2) {
                OnComplete();
            }
            callbackCount++;
        });
    }

    /// <summary>
    /// OnComplete runs after every returned response. The coalition config is updated only when the
    /// status is OK and both end_time_ms and costs are present.
    /// </summary>
    public void GetRecipeInputs(Action OnComplete) {
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData;
                object costs, end_time_ms;

                if (CheckStatusAndGetData(data, out returnData) &&
                    returnData != null &&
                    returnData.TryGetValue("end_time_ms", out end_time_ms) &&
                    returnData.TryGetValue("costs", out costs)) {
                    // Only these two keys are forwarded, so any other fields in the response do
                    // not reach coalitionConfig.
                    var __coalitionData = new Dictionary<string, object>() {
                        { "end_time_ms", end_time_ms },
                        { "costs", costs }
                    };
                    Main.gameConfig.coalitionConfig.GetFromServer(__coalitionData);
                }
                OnComplete();
            }
        };

        m_dataTransfer.GetRecipeInputs(callbacks);
    }

    #region Debugging
    /// <summary>
    /// onSuccess runs whenever the server returns data, whatever the status.
    /// </summary>
    public void DEBUG_SetChargeUpProgress(int userId, int points, Action onSuccess) {
        var callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = (ServerTransportData data) => {
                onSuccess();
            }
        };

        m_dataTransfer.DEBUG_SetChargeUpProgress(userId, points, callbacks);
    }

    /// <summary>
    /// The response is ignored, and nothing is reported back to the caller.
    /// </summary>
    public void DEBUG_AddAllianceXP(long allianceId, int xpAmount) {
        ServerCallbacks callBacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {}
        };

        m_dataTransfer.DEBUG_AddAllianceXP(allianceId, xpAmount, callBacks);
    }
    #endregion

    //
    //  Alliances
    //

    //get list of alliance based on player parameters
    public void GetAlliancesList(GetAlliancesListTELRILIOParameters parameters, Action<List<Clan2>> OnComplete) {
        // Returns null on a failed status. On success, returns a list, which is empty when
        // "alliances" is not an array of dictionaries. The "alliances" key must be present, since
        // the dictionary indexer throws on a missing key.
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData)) {
                    List<Clan2> all = new List<Clan2>();

                    Dictionary<string, object>[] alliancesData = returnData["alliances"] as Dictionary<string, object>[];
                    if (alliancesData != null) {
                        foreach (Dictionary<string, object> d in alliancesData) {
                            Clan2 c = new Clan2();
                            c.LoadData(d);
                            all.Add(c);
                        }
                    }

                    OnComplete(all);
                }
                else {
                    OnComplete(null);
                }
            }
        };
        m_dataTransfer.AllianceSearch(parameters, callbacks);
    }

    public void GetOpenAlliancesList(GetAlliancesListTELRILIOParameters parameters, Action<List<Clan2>> OnComplete) {
        // Same parsing as GetAlliancesList, but it sends the request to the open-alliance search
        // instead.
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData)) {
                    List<Clan2> all = new List<Clan2>();

                    Dictionary<string, object>[] alliancesData = returnData["alliances"] as Dictionary<string, object>[];
                    if (alliancesData != null) {
                        foreach (Dictionary<string, object> d in alliancesData) {
                            Clan2 c = new Clan2();
                            c.LoadData(d);
                            all.Add(c);
                        }
                    }
                    OnComplete(all);
                }
                else {
                    OnComplete(null);
                }
            }
        };
        m_dataTransfer.OpenAllianceSearch(parameters, callbacks);
    }

    //saves a fresh alliance to server
    public void SaveNewAlliance(Clan2 alliance, Action<int> OnComplete) {
        // On success, the server-assigned id is written back into the passed Clan2 and also
        // returned. On failure, OnComplete gets -1 and the object is left unchanged.
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> responseData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out responseData)) {
                    Dictionary<string,object> allianceData = responseData["alliance"] as Dictionary<string, object>;
                    // The id must arrive as a boxed int; a boxed long or a string would make the
                    // unboxing cast throw.
                    alliance.clanId = (int)allianceData["id"];
                    OnComplete(alliance.clanId);
                }
                else {
                    OnComplete(-1);
                }
            }
        };

        m_dataTransfer.CreateAlliance(alliance, callbacks);
    }

    /// <summary>
    /// On success, the passed Clan2 is reloaded from the server's copy, so any fields the server
    /// changed replace the local values. On failure, it reports -1.
    /// </summary>
    public void UpdateAlliance(Clan2 alliance, Action<int> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData)) {
                    Dictionary<string, object> allianceData = returnData["alliance"] as Dictionary<string, object>;
                    alliance.LoadData(allianceData);

                    OnComplete(alliance.clanId);
                }
                else {
                    OnComplete(-1);
                }
            }
        };

        m_dataTransfer.UpdateAlliance(alliance, callbacks);
    }

    /// <summary>
    /// Builds a new Clan2 from the response through LoadData. It reports null on a failed status.
    /// </summary>
    public void GetAlliance(int allianceId, Action<Clan2> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData)) {
                    Dictionary<string,object> allianceData = returnData["alliance"] as Dictionary<string, object>;
                    Clan2 alliance = new Clan2();
                    alliance.LoadData(allianceData);
                    OnComplete(alliance);
                }
                else {
                    OnComplete(null);
                }
            }
        };

        m_dataTransfer.GetAlliance(allianceId, callbacks);
    }

    /// <summary>
    /// Looks up the alliance of a player. It reports null both on failure and when the player has
    /// no alliance, meaning the response has no "alliance" key.
    /// </summary>
    public void GetAlliance(PlayerID id, Action<Clan2> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData) && returnData.ContainsKey("alliance")) {
                    Dictionary<string,object> allianceData = returnData["alliance"] as Dictionary<string, object>;

                    Clan2 alliance = new Clan2();

                    // The fields are filled one by one rather than through LoadData. Each cast
                    // needs the exact boxed type: int for the ids, crest and ratingRequirement,
                    // string for the text, and bool for clean.
                    alliance.clanId = (int)allianceData["id"];
                    alliance.ownerId = (int)allianceData["ownerId"];
                    alliance.clanName = (string)allianceData["name"];
                    alliance.crest = (int)allianceData["crest"];
                    alliance.motto = (string)allianceData["motto"];
                    alliance.privacy = (string)allianceData["privacy"];
                    alliance.ratingRequirement = (int)allianceData["ratingRequirement"];
                    alliance.language = (string)allianceData["language"];
                    alliance.clean = (bool)allianceData["clean"];

                    OnComplete(alliance);
                }
                else {
                    OnComplete(null);
                }
            }
        };

        m_dataTransfer.GetAlliance(id, callbacks);
    }

    /// <summary>
    /// Combines the alliance header with one ClanMember per entry in memberData into an Alliance.
    /// It reports null on a failed status.
    /// </summary>
    public void GetAllianceMembers(int allianceId, Action<Alliance> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                Dictionary<string, object> returnData = new Dictionary<string, object>();
                if (CheckStatusAndGetData(data, out returnData)) {
                    Dictionary<string,object> allianceData = returnData["alliance"] as Dictionary<string, object>;
                    var members = new List<ClanMember>();

                    Clan2 alliance = new Clan2();
                    alliance.LoadData(allianceData);
                    // Set after LoadData so the id that was asked for wins over whatever the
                    // payload carries.
                    alliance.clanId = allianceId;

                    IEnumerable memberJson = allianceData["memberData"] as IEnumerable;
                    foreach (var obj in memberJson) {

                        Dictionary<string, object> memberData = obj as Dictionary<string, object>;
                        ClanMember member = new ClanMember();
                        member.id = new PlayerID();
                        member.id.name = (string)memberData["name"];
                        // userId arrives as a string and is parsed, while the other numeric member
                        // fields are unboxed as ints.
                        member.id.id = int.Parse(memberData["userId"] as string);
                        member.age = (int)memberData["level"];
                        member.xp = (int)memberData["xp"];
                        member.rating = (int)memberData["rating"];
                        member.assistGiven = (int)memberData["assistGiven"];
                        member.assistReceived = (int)memberData["assistReceived"];
                        // The rank is upper-cased, so "officer" and "Officer" both become
                        // "OFFICER".
                        member.rank = ((string)memberData["rank"]).ToUpper();
                        // Each member gets its own minimal Clan2 holding only the alliance id and
                        // owner id, not the fully loaded alliance object.
                        member.clan = new Clan2();
                        member.clan.clanId = allianceId;
                        member.clan.ownerId = (int)allianceData["ownerId"];

                        // The keys from here on are optional. Convert is used for most of them, so
                        // any numeric or convertible boxed type is accepted.
                        if (memberData.ContainsKey("lifetimeAssistGiven")) {
                            member.lifetimeAssistGiven = (int)memberData["lifetimeAssistGiven"];
                        }

                        if (memberData.ContainsKey("lifetimeAssistReceived")) {
                            member.lifetimeAssistReceived = (int)memberData["lifetimeAssistReceived"];
                        }

                        if (memberData.ContainsKey("warPreference")) {
                            member.worldWarPreference = Convert.ToBoolean(memberData["warPreference"]);
                        }

                        if (memberData.ContainsKey("warStatus")) {
                            member.worldWarStatus = Convert.ToBoolean(memberData["warStatus"]);
                        }

                        if (memberData.ContainsKey("warEndTime")) {
                            // warEndTime is divided by 1000 and compared with Main.getTime(). For
                            // example, 90000 becomes 90; if getTime returns 60, then 60 < 90, so
                            // the war preference is forced to false even when warPreference said
                            // true.
                            long wore_ts = Convert.ToInt64(memberData["warEndTime"]) / 1000L;
                            if (Main.getTime() < wore_ts) {
                                member.worldWarPreference = false;
                            }
                        }

                        if (memberData.ContainsKey("league")) {
                            member.league = Convert.ToInt32(memberData["league"]);
                        }

                        if (memberData.ContainsKey("division")) {
                            member.division = Convert.ToInt32(memberData["division"]);
                        }

                        if (memberData.ContainsKey("season")) {
                            member.season = Convert.ToInt32(memberData["season"]);
                        }

                        if (memberData.ContainsKey("nation")) {
                            member.nation = Tag.GetTagFromString((string)memberData["nation"]);
                        }

                        if (memberData.ContainsKey("lastSyncTime")) {
                            member.lastSyncTime = Convert.ToDouble(memberData["lastSyncTime"]);
                        }

                        members.Add(member);
                    }

                    OnComplete(new Alliance(alliance, members));
                }
                else {
                    OnComplete(null);
                }
            }
        };

        m_dataTransfer.GetAlliance(allianceId, callbacks);
    }

    /// <summary>
    /// OK reports true. Each known error code shows the localized message named in its case and
    /// reports false. Any other code is logged as an error and also reports false.
    /// </summary>
    public void AddAllianceMember(int allianceId, string message, Action<bool> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate (ServerTransportData data) {
                int status = GetStatus(data);

                bool logError = false;

                switch (status) {
                case OK:
                    OnComplete(true);
                    return;

                // Code 1009 here shows alliance_join_closed, whereas InviteToAlliance maps the
                // same code to alliance_invite_closed.
                case 1003:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_member_cap"));
                    break;
                case 1002:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_already_in_alliance"));
                    break;
                case 1008:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_too_many_requests"));
                    break;
                case 1009:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_closed"));
                    break;
                case 500:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
                    break;
                case 1010:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_need_more_glory"));
                    break;
                case 1011:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_not_exist"));
                    break;
                default:
                    logError = true;
                    break;
                }

                // Only codes without a mapped message are logged, so the player-facing cases do
                // not fill the error log.
                if (logError) {
                    DBG.Log(status + " Error status_code returned from server\" data=\" in checkstatus call " + data.URL, DBG.LogSeverity.ERROR, DBG.Category.Server);
                }

                OnComplete(false);
            }
        };

        m_dataTransfer.JoinAlliance(allianceId, message, callbacks);
    }

    /// <summary>
    /// Uses the same status-to-message pattern as AddAllianceMember, but with the invite code set:
    /// 1007 maps to insufficient permissions and 1013 to a full mailbox.
    /// </summary>
    public void InviteToAlliance(int allianceId, int toUserId, Action<bool> OnComplete) {
        FlushAllBatches();

        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate(ServerTransportData data) {
                int status = GetStatus(data);

                bool logError = false;

                switch(status) {
                case OK:
                    OnComplete(true);
                    return;

                case 1011:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_not_exist"));
                    break;
                case 1003:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_member_cap"));
                    break;
                case 1002:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_already_in_alliance"));
                    break;
                case 1007:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_insufficient_permissions"));
                    break;
                case 500:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
                    break;
                case 1013:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_mailbox_full"));
                    break;
                case 1008:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_too_many_requests"));
                    break;
                case 1009:
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_invite_closed"));
                    break;
                default:
                    logError = true;
                    break;
                }

                if (logError) {
                    DBG.Log(status + " Error status_code returned from server\" data=\" in checkstatus call " + data.URL, DBG.LogSeverity.ERROR, DBG.Category.Server);
                }

                OnComplete(false);
            }
        };
        m_dataTransfer.InviteToAlliance(allianceId, toUserId, callbacks);
    }

    /// <summary>
    /// The invite is identified by the alliance id together with its time value. The result is
    /// CheckStatus's verdict on the response.
    /// </summary>
    public void DeleteAllianceInvite(int allianceId, double time, Action<bool> OnComplete) {
        FlushAllBatches();
        ServerCallbacks callbacks = new ServerCallbacks {
            failedCallback = null,
            serverNotificationCallback = null,
            dataReturnedCallback = delegate(ServerTransportData data) {
                OnComplete(CheckStatus(data));
            }
        };
        m_dataTransfer.DeleteAllianceInvite(allianceId, time, callbacks);
    }
}
