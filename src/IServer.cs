/*
 * Contract for what the game asks of its backend: player login and sync, stored entities and
 * player blobs, replays and attack history, alliances, chat messages, request fulfillments,
 * analytics and log shipping. Most operations return nothing and pass their results to a callback,
 * so work that depends on a result has to run inside that callback rather than after the call. A
 * few members answer synchronously, such as connection state and the last error text and type, so
 * callers can poll them between requests.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Cyletix.Chat;

public interface IServer {
	/// <summary>
	/// Takes both the ID and the in-memory PlayerModel, and signals only completion, with no
	/// success flag.
	/// </summary>
	void WipePlayer(PlayerID id, PlayerModel pm, Action OnComplete);
	void DeleteAndInsertEverything(PlayerID id, PlayerModel pm,
		IEnumerable<EntityController> gos
	);
	void Init(ServerInitValues initValues);
	void Close();
	void Update();

	bool IsConnected();
	bool ConnectionFailed();
	bool IsInLoadingScreenState();

	string GetServerName();
	bool ShouldDeleteBlobsForNewPlayer();

    void CreatePlayer(string name, DataTransferCallback CreatePlayerDataCallback);
    void GetMOTD(DataTransferCallback callback);
    void FileSystemDownload(string filename, string destSubdir, DataTransferCallback callback);

    bool IsExperiencingNetworkIssues();

    void LoginPlayer(int playerId, DataTransferCallback callback);
	/// <summary>
	/// Unlike LoginPlayer, this takes no callback. overwrite is false when callers omit it.
	/// </summary>
	void NetworkLoginPlayer(int playerId, SocialNetwork network, string networkId, string networkUsername, bool overwrite = false);
    void NetworkGetFriends(int playerId, Action<List<SocialFriend>> callback);
    void LogoutPlayer(DataTransferCallback callback);

    void SyncPlayer(int playerId, DataTransferCallback callback, Dictionary<string, string> networks = null);
	void ApproveNotifications(int playerId);
	void SendNotification(int playerId);
	string GetErrorLog();
	string GetErrorType();

    void UpdatePlayerStatusQuery(PlayerStatusModel psm);
    void GetPlayerStatusData(PlayerID id, Action<PlayerStatusModel> OnComplete);

    void UnlockPeopleForAttack(List<int> players, Action OnComplete);
    void FindPeopleToAttack(List<int> excludedPlayers, Action<List<PlayerStatusModel>> OnComplete);

    /// <summary>
    /// Replays load in two steps: GetReplay turns an AttackHistoryData into a Replay, and
    /// GetReplayDataBlob needs that Replay to fetch the data blob.
    /// </summary>
    void GetReplay (AttackHistoryData ahd, Action<Replay> OnComplete);
    void GetReplayDataBlob(Replay replay, Action<ReplayData> OnComplete);
    /// <summary>
    /// The raid map arrives as System.Object, so the caller must cast it to the shape it expects.
    /// </summary>
    void LoadMasterRaidMapData(string raidMapName, Action<System.Object> OnComplete);
    void InsertPlayerStatusModel(PlayerStatusModel psm);

    /// <summary>
    /// Saving mirrors loading: the Replay record and its data blob are written by separate calls,
    /// each with its own completion.
    /// </summary>
    void SaveReplay(Replay replay, Action OnComplete);
    void SaveReplayDataBlob(Replay replay, Action OnComplete);
    void PurgeReplays(PlayerID id, Action OnComplete);

    void UpdateMasterRaidMapData(string raidMapName, System.Object raidMapData);
    void InsertMasterRaidMapData(string raidMapName, System.Object raidMapData);

    void DeleteTroopRequestFulfillments(TroopRequestMessage message, Action OnComplete);
    void DeleteSpeedUpRequestFulfillments(SpeedUpRequestMessage message, Action OnComplete);

    void DeleteMessage(IMessage message, Action OnComplete);
	void SaveMessage(IMessage message, Action OnComplete);
	void UpdateMessage(IMessage message, Action OnComplete);
	void GetMessage(string roomName, int id, Action<IMessage> OnComplete);

	void BumpMessage(string channelId, double oldTime, double newTime, Action OnComplete);
	void GetMessages(string roomName, double latestTime, Action<List<IMessage>> OnComplete);
	void GetAllMessages(string roomName, Action<List<IMessage>> OnComplete);

	void InitChat(PlayerModel pm, Action OnComplete);
	void CloseChat();
    void SendChatRequest(string baseurl, GenericRequestState state, string user, string pw, Action<ChatServerData> handleResponse);

    void GetFulfillmentUpdates(List<IMessage> fulfillmentMessages, Action<Dictionary<int, ChatWinController.FulfillmentUpdate>> OnComplete);
    void GetFulfillments(Action<PlayerModel.FulfillmentLists> OnComplete);

    /// <summary>
    /// Save reports a bool while Update reports only completion, so only the save hands a flag back
    /// to the caller.
    /// </summary>
    void TroopRequestFullfilmentSave(TroopRequestFulfillmentModel model, Action<bool> OnComplete);
    void TroopRequestFullfilmentUpdate(TroopRequestFulfillmentModel model, Action OnComplete);
    void TroopRequestGetFullfillments(int troopRequestId, double time, Action<List<TroopRequestFulfillmentModel>> OnComplete);

	void GetPlayerGameObjectsFromPersistence(PlayerID playerId, PlayerModel pm, Action<List<EntityController>> OnComplete);

    void GetAlliancesList(GetAlliancesListTELRILIOParameters parameters, Action<List<Clan2>> OnComplete);
    void GetAlliance(int allianceId, Action<Clan2> OnComplete);
    /// <summary>
    /// Overload of the int version that looks the alliance up by PlayerID instead of by alliance
    /// id.
    /// </summary>
    void GetAlliance(PlayerID id, Action<Clan2> OnComplete);
    /// <summary>
    /// The only result the caller receives from saving the new alliance is the int passed to
    /// OnComplete.
    /// </summary>
    void SaveNewAlliance(Clan2 alliance, Action<int> OnComplete);
    void GetAllianceMembers(int allianceId, Action<List<ClanMember>> OnComplete);
    void AddAllianceMember(ClanMember member, Action OnComplete);
    void UpdateAllianceMember(ClanMember member, Action OnComplete);
    void RemoveAllianceMember(int allianceId, PlayerID playerId, Action OnComplete);
    void DeleteAllPlayerObjects(PlayerID id, Action OnComplete);

    void LoadFullAttackHistory(PlayerID id, Action<List<AttackHistoryData>> OnComplete);
    void InsertAttackHistory(PlayerID id, AttackHistoryData data, Replay replay, Action OnComplete);
    void UpdateAttackHistory(PlayerID id, AttackHistoryData data, Action OnComplete);

    void GetAllPlayerBlobTypes(Player.PlayerBlobType blobType, Action<List<Dictionary<string, object>>> blobDatas);
    void GetPlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, Action<Dictionary<string, object>> blobData);
    /// <summary>
    /// Blob content is typed only as object, so it accepts any value the implementation can
    /// serialize as JSON.
    /// </summary>
    void UpdatePlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, object jsonSerializableObject, Action OnComplete);
    /// <summary>
    /// The plural form takes no blob data, so what it writes has to come from state the
    /// implementation already holds.
    /// </summary>
    void UpdatePlayerBlobs(PlayerID playerID, Action OnComplete);
    void InsertPlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, object jsonSerializableObject, Action OnComplete);
    void InsertPlayerBlobs(PlayerID playerID, Action OnComplete);
    void DeletePlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, Action OnComplete);

    void DeleteGameObject(EntityController ec, Action OnComplete);
	/// <summary>
	/// Single-object Insert and Update have no completion callback, unlike DeleteGameObject, so
	/// callers cannot wait for them to finish.
	/// </summary>
	void InsertGameObject(EntityController ec);
    void InsertGameObjectsOfPlayer(PlayerID playerID, IEnumerable<EntityController> ecs);
	void UpdateGameObject(EntityController ec);
    void UpdateGameObjectsOfPlayer(PlayerID playerID, IEnumerable<EntityController> ecs);
    void UpdatePlayerCampaignBlob(PlayerID playerID, Action OnComplete);

    void EntitySpeedUpFulfillmentSave(EntitySpeedUpFulfillmentModel model, Action<bool> OnComplete);
    void EntitySpeedUpFulfillmentUpdate(EntitySpeedUpFulfillmentModel model, Action OnComplete);
    void GetSpeedUpFulfillments(SpeedUpRequestMessage message, double fromTime, Action<List<EntitySpeedUpFulfillmentModel>> OnComplete);

    void SendAnalyticsRequest(string analyticsCallUrl, Action<string> onSuccess, Action<string> onFailure);

    /// <summary>
    /// The beta key is checked from a number plus a hash string, and the answer arrives as a bool.
    /// </summary>
    void CheckBetaKey(int number, string hash, Action<bool> OnComplete);

    void FlushBatch(ServerNXMREST.BatchType batchType);

    /// <summary>
    /// Log shipping reports failure with a string and success with nothing.
    /// </summary>
    void SplunkLog(string log, Action OnSuccess, Action<string> OnFailure);
}
