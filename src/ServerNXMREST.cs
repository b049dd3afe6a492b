/*
 * Wraps server traffic for chat, PVP matchmaking, attack history, player status blobs and
 * university research, and turns raw replies into statuses and dictionaries. Requests leave in one
 * of two ways: as blob actions queued with AddBatchedBlobAction and sent by FlushAllBatches or
 * FlushSingleBatch, or as direct m_dataTransfer calls that take a ServerCallbacks struct. Chat
 * calls go through the static CTChat client instead. Replies arrive as ServerTransportData and
 * pass through DeserializeStringData, then GetServerStatus, then CheckStatus or GetStatus. These
 * reduce a reply to a bool or an int status and may show a SoftReset popup that sets
 * GlobalVars.inPersistenceError.
 */
#define MONITOR_UNITY_ZONE
using UnityEngine;
using System.Collections.Generic;
using Cyletix.Chat;
using System;


public partial class ServerNXMREST
{
	#region CTChat
	
	/// <summary>
	/// The queued CHANGE batch for this player is flushed before the status blob is written, so
	/// those queued changes go out ahead of it. The reply is ignored through an empty delegate.
	/// </summary>
	public void UpdatePlayerStatusQuery(PlayerStatusModel psm, bool battleStarted = false, bool battleEnded = false) 
	{
		FlushSingleBatch(BatchType.CHANGE, psm.playerId.id);
		UpdatePlayerBlob(psm.playerId, Player.PlayerBlobType.PlayerStatusModel, psm.ToSerializable(battleStarted, battleEnded), delegate {});
	}

	public void GetPlayerStatusData(PlayerID playerID, System.Action<PlayerStatusModel> OnComplete)
	{
		// This callback gets an already parsed dictionary, so it uses the dictionary overload of
		// CheckStatus. Its "data" entry holds JSON text that is deserialized a second time. On any
		// non-OK status OnComplete gets null. playerId comes from the argument, not from the
		// reply.
		System.Action<Dictionary <string,object>> CheckStatusCallback = delegate (Dictionary <string,object> data) {
			if(CheckStatus(data)) {
				Dictionary<string, object> dict = Util.JsonDeserialize<object>( data["data"] as string )as Dictionary<string, object>;
				PlayerStatusModel psm = new PlayerStatusModel();

				psm.playerId = playerID;
				psm.FromSerializable(dict);

				OnComplete(psm);
			} else {
				OnComplete(null);
			}
		};


		// A GET blob entry for the target player at slot 0, tagged with the local player's id as
		// "requester". It is queued in the GET batch keyed by the target id instead of being sent
		// directly.
		BlobEntry getLeaderboardModelBlobEntry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.PlayerStatusModel);
		getLeaderboardModelBlobEntry.Add("requester", Main.GetInstance().pm.id.id);

		AddBatchedBlobAction(getLeaderboardModelBlobEntry, CheckStatusCallback, BatchType.GET, playerID.id);
	}

	public void InsertPlayerStatusModel(PlayerStatusModel psm) 
	{
		// Inserts rather than updates, serializing with ToSerializable's default arguments. The
		// reply is ignored.
		InsertPlayerBlob(psm.playerId, Player.PlayerBlobType.PlayerStatusModel, psm.ToSerializable(), delegate {});
	}

	// PVP
	public void TryToStartAttack(PlayerID playerToAttack, System.Action<bool>OnComplete)
	{
		// ServerCallbacks is a struct here: a local declared without new must have every field
		// assigned before it is passed. OnComplete(true) needs a parsed OK status. A failed or
		// empty transport reply also gives false.
		ServerCallbacks callback;
		callback.failedCallback = null;
		callback.serverNotificationCallback = null;
		callback.dataReturnedCallback = delegate (ServerTransportData data) {
			if (CheckStatus(data)) {
				OnComplete(true);
			} else {
				OnComplete(false);
			}
		};

		PlayerID myID = Main.GetInstance().player.id;
		m_dataTransfer.TryToStartAttack(myID, playerToAttack,callback);
	}

	public void UnlockPeopleForAttack(List<int> players, System.Action OnComplete)
	{
		// The profiler scope times the flush and the dispatch of the request.
		using (new ScopeProfiler("ServerNXMREST.UnlockPeopleForAttack", ProfileCategory.General))
		{
			FlushAllBatches(BatchType.NONE);

			ServerCallbacks callback;
			callback.failedCallback = null;
			callback.serverNotificationCallback = null;
			// OnComplete runs for any returned reply whatever its status. failedCallback is null.
			callback.dataReturnedCallback = delegate (ServerTransportData data) 
			{
				OnComplete();
			};

			PlayerID myID = Main.GetInstance().player.id;
			m_dataTransfer.UnlockPeopleForAttack(myID, players, callback);
		}
	}

	public void FindPeopleToAttack(List<int> excludedPlayers, int lowerStep, int upperStep, System.Action<List<PlayerStatusModel>> OnComplete)
	{
		// All queued batches are flushed and non-player batches cleared before the matchmaking
		// request. The reply handler flushes once more.
		FlushAllBatches(BatchType.NONE);
		CleanNonPlayerBatches();
		ServerCallbacks callback;
		callback.failedCallback = null;
		callback.serverNotificationCallback = null;
		callback.dataReturnedCallback = delegate (ServerTransportData data) {
			FindPeopleToAttackCallback(data, OnComplete);
		};

		PlayerID myID = Main.GetInstance().player.id;
		m_dataTransfer.FindPeopleToAttack(myID, excludedPlayers, lowerStep, upperStep, callback);
	}

	/// <summary>
	/// The reply holds "matches" (an array of dictionaries), "ELO" (a flat int array with five
	/// entries per match) and an optional "LossELO" (one entry per match). Match i reads ELO[5i] to
	/// ELO[5i+4], so match 1 reads ELO[5..9].
	/// </summary>
	void FindPeopleToAttackCallback(ServerTransportData data, System.Action<List<PlayerStatusModel>> OnComplete)
	{
		FlushAllBatches(BatchType.NONE);
		Dictionary< string, object> jsonOuter;

		bool status = CheckStatusAndGetData(data, out jsonOuter);

		if (!status) 
		{
			OnComplete(null);
			return;
		}
		
		// These are as-casts, so a value stored under another type, such as a list, becomes null
		// here.
		Dictionary< string, object>[] matches = jsonOuter["matches"] as Dictionary< string, object>[];
		int[] elos = jsonOuter["ELO"] as int[];
		int[] txlos;

		if (jsonOuter.ContainsKey("LossELO"))
		{
			txlos = jsonOuter["LossELO"] as int[];
		}
		else {
			// A reply without "matches" that also lacks "LossELO" gets an empty loss array here.
			txlos = new int[matches != null ? matches.Length : 0];
			// Without "LossELO", each match's loss value is the third of its five ELO entries. For
			// i = 1 that is elos[7].
			for (int i = 0; i < txlos.Length; ++i) {
				txlos[i] = elos[(i * 5) + 2];
			}
		}
	
		List<PlayerStatusModel> psmList = new List<PlayerStatusModel> ();


		if (matches != null) 
		{
			for (int i = 0, l = matches.Length; i < l; ++i) 
			{
				Dictionary< string, object> data2 = matches [i] as Dictionary< string, object >;
				
				// txlo only feeds the log line below.
				int txlo = elos[i];
				PlayerStatusModel matchPsm = new PlayerStatusModel ();

				// The five consecutive values go into rating_delta slots 0 to 4. For match 2 they
				// are elos[10] to elos[14].
				matchPsm.rating_delta[0] = elos[(i * 5) + 0];
				matchPsm.rating_delta[1] = elos[(i * 5) + 1];
				matchPsm.rating_delta[2] = elos[(i * 5) + 2];
				matchPsm.rating_delta[3] = elos[(i * 5) + 3];
				matchPsm.rating_delta[4] = elos[(i * 5) + 4];
				
				if (data2.ContainsKey ("name")) {
					matchPsm.playerId.name = data2 ["name"] as string;
				} else {
					matchPsm.playerId.name = string.Empty;
				}

				// The (int) unboxing casts require "rating" and "userId" to be stored as boxed
				// ints.
				matchPsm.rating = (int)data2 ["rating"];
				matchPsm.playerId.id = (int)data2 ["userId"];
				DBG.Log("Found match player " + matchPsm.playerId.name + " (" + matchPsm.playerId.id + ") with max ELO transfer of " + txlo);

				matchPsm.loss_rating_delta = txlos[i];

				// Entries with id -1 are dropped and the whole reply is logged. On an OK status
				// the list may be empty but is never null.
				if (matchPsm.playerId.id != -1) {
					psmList.Add (matchPsm);
				}
				else{
					DBG.Log("NEGATIVE ONE PLAYER ID IN FIND MATCH", DBG.LogSeverity.SEVERE);
					DBG.Log("retdata: " + jsonOuter.ToString(), DBG.LogSeverity.SEVERE);
				}
			}
		}


		OnComplete(psmList);
	}

	/// <summary>
	/// The chat client is initialised only once, with baseURL + "chat" and this instance. Chat auth
	/// in the data transfer is cleared on every call, including repeat calls after initialisation.
	/// </summary>
	public void InitChat (PlayerModel pm, System.Action<List<IMessage>> OnComplete) 
	{
		if (!CTChat.IsInit()) 
		{
			CTChat.Init ("Nemesis", m_initValues.baseURL + "chat", this);
		}
		m_dataTransfer.ClearChatAuth();

		// Language is fixed to "ENGLISH" and the clan id comes from GetClanId2. OnComplete
		// receives the message list passed to the set-user callback.
		CTChat.SetUser(pm.id.id,  pm.id.name, (pm.id.id + Main.getTime()).ToString(), pm.GetClanId2().ToString(), "ENGLISH", delegate (List<IMessage> messages) {
			DBG.Log("OnChatSetUser", DBG.LogSeverity.INFO, DBG.Category.Server);

			OnComplete(messages);

		});

	}

	public void CloseChat() 
	{
		CTChat.OnApplicationQuit();
	}

	public void SendChatRequest(string baseUrl, GenericRequestState state, string user, string pw, System.Action<ChatServerData> handleResponse, int maxRetries, string requestType = "")
	{

		ServerCallbacks callback;
		callback.serverNotificationCallback = null;
		// On success the chat manager records the requestType before the reply is wrapped. On
		// failure only the chat manager is told, and handleResponse is not called.
		callback.dataReturnedCallback = delegate(ServerTransportData data) {
			ChatMessageCallback(data, state, handleResponse, requestType);
		};
		callback.failedCallback = delegate() {
			ChatMessageFailed(requestType);
		};

		string url = baseUrl + state.getRestPath();
		string method = state.getMethod();

		// Only GET and SEARCH put state data into the query string. For example, GET with data
		// "room=5" gives baseUrl + restPath + "?room=5&" + the session parameter. Other methods
		// get only "?" + the session parameter. The data is still handed to SendChatRequest below.
		if ((method == "GET" || method == "SEARCH") && state.getData() != null)
		{
			url += "?" + state.getData() + "&" + GetSessionIdParam();
		}
		else 
		{
			url += "?" + GetSessionIdParam();
		}

		m_dataTransfer.SendChatRequest(state.getMethod(), url, state.getData(), user, pw, state.getRestPath(), callback, maxRetries);
	}
	/// <summary>
	/// Copies the raw string and the transport success flag without parsing a status. The original
	/// state is returned so the handler can match the reply to its request.
	/// </summary>
	void ChatMessageCallback(ServerTransportData data, GenericRequestState state, System.Action<ChatServerData> callback, string requestType)
	{
		Main.GetInstance().pm.cm.HandleSuccessfulChatMessage(requestType);

		ChatServerData d = new ChatServerData();
		d.data = data.StringData;
		d.success = data.Success;
		d.state = state;
		callback(d);
	}
	void ChatMessageFailed(string failedType)
	{
		Main.GetInstance().pm.cm.HandleFailedChatMessage(failedType);
	}

	public void SaveMessage(IMessage message, System.Action<bool> OnComplete)
	{
	 	// If chat is not initialised, nothing is sent and OnComplete is not called. The message's
	 	// language is overwritten before sending.
	 	if (CTChat.IsInit())
		{
			message.GetMessage().language = "ENGLISH";
			CTChat.SendMessage(message, delegate (bool success) {
				OnComplete(success);
			});
		}
	}

	public void UpdateMessage(IMessage message, System.Action OnComplete) 
	{
		DBG.Log("Trying to bump speed up request in TELRILIO, will have bad consequences.", DBG.LogSeverity.WARN, DBG.Category.Server);
	}

	public void GetMessage(string roomName, int id, System.Action<IMessage> OnComplete)
	{
		DBG.Log("Trying to bump speed up request in TELRILIO, will have bad consequences.", DBG.LogSeverity.WARN, DBG.Category.Server);
	}
	
	public void BumpMessage(string channelId, string messageType, double oldTime, double newTime, string newMessage, System.Action<bool> OnComplete)
	{
		// Both times are sent as text produced by double.ToString().
		CTChat.BumpMessage(channelId, messageType, oldTime.ToString(), newTime.ToString(), newMessage, delegate (bool success) {
			OnComplete(success);
		});
	}

	public void GetMessages(string roomName, System.Action<AllNewMessages> OnComplete) 
	{
		CTChat.GetMessages(roomName, delegate (AllNewMessages allMessages) {
			OnComplete(allMessages);
		});
	}

	public void DeleteMessage(IMessage message, System.Action OnComplete)
	{
		// Troop requests are not deleted through chat, but OnComplete still runs. Other types call
		// OnComplete after the chat delete whatever its success.
		if (message.GetMessage().type != CoreMessage.Type.TROOP_REQUEST)
		{
			CTChat.DeleteMessage(message.GetMessage().roomId.ToString(), message.GetMessage().type.ToString(), message.GetMessage().time.ToString(), delegate (bool success) {
				OnComplete();
			});
		}
		else
		{
			OnComplete();
		}
	}

	public void DeleteTroopRequestFulfillments(TroopRequestMessage message, System.Action OnComplete)
	{
	}

	public void TroopRequestFulfillmentSave2(TroopRequestFulfillmentModel model, PlayerModel pm, System.Action<Dictionary<string, object>> OnComplete)
	{
		ServerCallbacks callback;
		callback.failedCallback = null;
		callback.serverNotificationCallback = null;
		callback.dataReturnedCallback = delegate (ServerTransportData data) {
			Dictionary<string, object> root;
			int returnStatus = GetStatusAndGetData(data, out root);
			if (returnStatus == OK) {
				OnComplete(root);
			} else {
				// there is no good error to return, because the error could come from 2 places
				OnComplete(null);
			}
		};

		// The donor name is base64-encoded, so quotes or backslashes in it cannot break the
		// hand-built JSON. This request goes through m_dataTransfer, not the chat client.
		string BASE64_Name = Util.Base64Encode(model.donaterName);
		string str = "{\"name64\":\"" + BASE64_Name +  "\",\"nation\":\"" + model.troopModel.nation + "\",\"level\":\"" + model.troopModel.level + "\",\"troopType\":\"" + model.troopModel.troopType.ToString () + "\",\"numTroops\":\"" + model.troopModel.numTroops.ToString () + "\",\"numDiff\":\"" + model.troopModel.numOffset.ToString () + "\"}";
		m_dataTransfer.SendTroopRequestFulfillment(model.requesterId, model.requesterTime.ToString(), pm.GetClanId2(), CoreMessage.Type.TROOP_REQUEST.ToString(), model.troopModel.numTroops, str, callback);
	}
		
	public void TroopRequestFulfillmentSave(TroopRequestFulfillmentModel model, PlayerModel pm, System.Action<Dictionary<string, object>> OnComplete)
	{
		// This variant inserts the donor name as escaped JSON text rather than base64-encoded.
		string str = "{\"name\":\"" + EscapeJsonText(model.donaterName) + "\",\"nation\":\"" + model.troopModel.nation + "\",\"level\":\"" + model.troopModel.level + "\",\"troopType\":\"" + model.troopModel.troopType.ToString () + "\",\"numTroops\":\"" + model.troopModel.numTroops.ToString () + "\"}";
		// Every argument is passed as a string, and numTroops appears both in the JSON and as the
		// count argument.
		CTChat.AddFulfillment(model.requesterId.ToString(), model.requesterTime.ToString(), pm.GetClanId2().ToString(), CoreMessage.Type.TROOP_REQUEST.ToString(), model.troopModel.numTroops.ToString(), str, delegate (Dictionary<string, object> requestStatus) {

			OnComplete(requestStatus);

		});
	}

	public void TroopRequestFullfilmentUpdate(TroopRequestFulfillmentModel model, System.Action OnComplete)
	{
	}

	public void TroopRequestGetFullfillments(int troopRequestId, double time, System.Action<List<TroopRequestFulfillmentModel>> OnComplete)
	{
		OnComplete(null);
	}

	public void EntitySpeedUpFulfillmentSave(EntitySpeedUpFulfillmentModel model, PlayerModel pm, System.Action<Dictionary<string, object>> OnComplete)
	{
		// A speed-up fulfillment is tagged SPEED_UP_REQUEST with a fixed count of "1".
		string json = "{\"name\":\"" + EscapeJsonText(model.fulfillerName) + "\",\"entity\":\"" + model.entity +"\"}";
		CTChat.AddFulfillment(model.requesterId.ToString(), model.requesterTime.ToString(), pm.GetClanId2().ToString(), CoreMessage.Type.SPEED_UP_REQUEST.ToString(), "1", json, delegate (Dictionary<string, object> requestStatus) {
			OnComplete(requestStatus);
		});
	}

	/// <summary>
	/// Backslashes are doubled before quotes are escaped, so a\"b becomes a\\\"b and not a doubly
	/// escaped quote. A null result concatenated into JSON becomes empty text, so a null name gives
	/// "name":"".
	/// </summary>
	string EscapeJsonText(string text)
	{
		if (text == null)
			return text;
		return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
	}

	public void GetSpeedUpFulfillments(SpeedUpRequestMessage message, double fromTime, System.Action<List<EntitySpeedUpFulfillmentModel>> OnComplete)
	{
		OnComplete(null);
	}

	public void EntitySpeedUpFulfillmentUpdate(EntitySpeedUpFulfillmentModel model, System.Action OnComplete)
	{
		
	}

	public void DeleteSpeedUpRequestFulfillments(SpeedUpRequestMessage message, System.Action OnComplete)
	{
	}

	#endregion

	public Dictionary< string, object> DeserializeStringData(string stringData)
	{
		using (new SetLibGCDivisorScope(GlobalVars.LIB_GC_DIVISOR_SAVE_MEMORY, GlobalVars.LIB_GC_DIVISOR_DEFAULT)) {
			string jsonDataString = null;

			// Input forms: null or empty gives null; a prefix of "H4" means base64 text that is
			// gzip-decompressed and read as UTF-8; a prefix of {" means raw JSON; anything else
			// raises the connection popup and gives null.
			if (!string.IsNullOrEmpty(stringData)) {
				try {
					if (stringData.StartsWith ("H4")) {
						Byte[] decompressedData = System.Convert.FromBase64String (stringData);
						decompressedData = Util.DecompressGZIP (decompressedData);

						// Empty decompressed output returns null without any log.
						if (decompressedData.Length > 0) {
							jsonDataString = System.Text.Encoding.UTF8.GetString (decompressedData);
						} else {
							return null;
						}
					} else if (stringData.StartsWith ("{\"")) {
						jsonDataString = stringData;
					} else {
						BadDeserializeResponse (stringData);
						return null;
					}

					return Util.JsonDeserialize<Dictionary<string, object>> (jsonDataString);
				} catch (Exception e) {
					// Base64, gzip or JSON exceptions are caught here. Both the decoded text (null
					// if decoding failed) and the input are logged, then null is returned.
					Util.ForceSplunkLog ("[Deserialize] Caught exception " + e.Message + " trying to deserialize: " + jsonDataString + " (Original data: " + stringData + ")", false, DBG.LogSeverity.SEVERE);
				}
			}

			return null;
		}
	}

	/// <summary>
	/// The popup's confirm action is SoftReset. The shared persistence-error flag is set, and an
	/// analytics error plus a forced remote log are sent.
	/// </summary>
	void BadDeserializeResponse(string stringData)
	{
		string str = "Attempted to deserialize non-JSON text: " + stringData;

		WinMgr.GetInstance().ShowConfirmPopup(
			Main.GetInstance().miscMessagesMgr.GetWithLoc("error_router_connection_title"),
			Main.GetInstance().miscMessagesMgr.GetWithLoc("error_router_connection_body")
			+ "\n" + Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid,
				Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"), null);

		GlobalVars.inPersistenceError = true;
		Analytics.GetEvent<ErrorEvent>().Error("network_connection_error", (str), "Non-JSON returned");
		Util.ForceSplunkLog("Improperly formatted server response. " + str, false, DBG.LogSeverity.SEVERE);
	}

	/// <summary>
	/// Reached from GetServerStatus when a reply failed to parse. The dataURL is only written to
	/// the logs, not to the popup.
	/// </summary>
	void BadJsonResponse(string dataURL)
	{
		string str = "Bad JSON returned from server\" data=\" in checkstatus call " + dataURL;
		DBG.Log (str, DBG.LogSeverity.ERROR, DBG.Category.Server);
		WinMgr.GetInstance().ShowConfirmPopup(
			Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"),
			Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body")
			+ "\n" +Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid, 
				Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"), null);

		GlobalVars.inPersistenceError = true;
		Analytics.GetEvent<ErrorEvent>().Error("network_connection_error", (str), "Bad JSON returned");
		Util.ForceSplunkLog ("Server Maintenance: Last server call: " + str, false, DBG.LogSeverity.SEVERE);
	}

	/// <summary>
	/// Returns -2 for a null dictionary (after the popup), -3 for a missing "status_code", and
	/// otherwise the int or parsed string. int.TryParse writes 0 on failure, so "abc" gives 0 while
	/// "200" gives 200.
	/// </summary>
	int GetServerStatus(Dictionary<string, object> jsonOuter, string dataURL)
	{
		if (jsonOuter == null)
		{
			BadJsonResponse(dataURL);
			return -2;
		}

		object obj;
		jsonOuter.TryGetValue( "status_code", out obj );
		
		if (obj == null) 
		{
			DBG.Log("Bad status_code returned from server\" data=\" in checkstatus call "+ dataURL,DBG.LogSeverity.ERROR, DBG.Category.Server);
			return -3;
		}

		int status = -1;
		if (obj is int)
		{
			status = (int)obj;
		}
		else
		{
			int.TryParse((string)obj, out status);
		}
		return status;
	}

	/// <summary>
	/// "data" may be a nested dictionary or JSON text. Text is parsed by DeserializeStringData, so
	/// it may itself be base64 gzip. Any other type gives null.
	/// </summary>
	Dictionary<string, object> GetServerData(Dictionary<string, object> jsonOuter)
	{
		Dictionary<string, object> data = null;

		object obj;
		jsonOuter.TryGetValue("data", out obj);

		if (obj != null) 
		{
			data = obj as Dictionary<string, object>;

			// temp code for testing new json parser
			if (data == null && obj is string)
			{
				DBG.Log("TEMP: processing return as json string", DBG.LogSeverity.INFO, DBG.Category.Server);
				data = DeserializeStringData(obj as string);
			}
		}
		return data;
	}

	/// <summary>
	/// Unlike CheckStatus, this does not check Success or an empty string first. An empty
	/// StringData deserializes to null, which gives -2 and the bad-JSON popup.
	/// HandleUniversalErrors runs on every status.
	/// </summary>
	int GetStatus(ServerTransportData data)
	{
		Dictionary<string, object> jsonOuter = DeserializeStringData(data.StringData);
		int status = GetServerStatus(jsonOuter, data.URL);
		HandleUniversalErrors(status);
		return status;
	}

	int GetStatusAndGetData(ServerTransportData data, out Dictionary<string, object> json)
	{
		Dictionary<string, object> jsonOuter = DeserializeStringData(data.StringData);
		int status = GetServerStatus(jsonOuter, data.URL);
		// The data is extracted before HandleUniversalErrors runs.
		json = GetServerData(jsonOuter);
		HandleUniversalErrors(status);
		return status;
	}

	bool CheckStatus(ServerTransportData data)
	{
		// Transport failures and empty replies return false with only a warning: no parsing and no
		// popup.
		if (data == null || !data.Success || data.StringData == null || data.StringData.Length == 0)
		{
			DBG.Log ("No data returned from server, returning false for status", DBG.LogSeverity.WARN, DBG.Category.Server);
			return false;
		}

		Dictionary<string, object> jsonOuter = DeserializeStringData(data.StringData);
		return CheckStatus(jsonOuter);
	}

	bool CheckStatusAndGetData(ServerTransportData data, out Dictionary<string, object> json)
	{
		json = null;

		if (data == null || !data.Success || data.StringData == null || data.StringData.Length == 0)
		{
			DBG.Log ("No data returned from server, returning false for status", DBG.LogSeverity.WARN, DBG.Category.Server);
			return false;
		}

		Dictionary<string, object> jsonOuter = DeserializeStringData(data.StringData);
		bool checkStatus = CheckStatus(jsonOuter);
		if (checkStatus)
		{
			json = GetServerData(jsonOuter);
			// An OK status with no usable "data" still returns false, with json null.
			if (json == null)
			{
				return false;
			}
		}
		return checkStatus;
	}

	// Special version that does not treat null data as an error
	bool CheckStatusAndGetChangeData(ServerTransportData data, out Dictionary<string, object> json)
	{
		// Callers must handle a true result with json null, which happens when the status is OK
		// but "data" is absent.
		json = null;

		if (data == null || !data.Success || data.StringData == null || data.StringData.Length == 0)
		{
			DBG.Log ("No data returned from server, returning false for status", DBG.LogSeverity.WARN, DBG.Category.Server);
			return false;
		}

		Dictionary<string, object> jsonOuter = DeserializeStringData(data.StringData);
		bool checkStatus = CheckStatus(jsonOuter);
		if (checkStatus)
		{
			json = GetServerData(jsonOuter);
		}
		return checkStatus;
	}

	/// <summary>
	/// The URL is passed as the literal "null", so the bad-JSON popup cannot show which call
	/// failed. A null jsonOuter gets status -2, which goes to the default branch, where the error
	/// lookup is skipped.
	/// </summary>
	bool CheckStatus(Dictionary<string, object> jsonOuter)
	{
		// OK returns true. Code 50 posts a global message. Code 406 shows the two-devices popup
		// with SoftReset and sets the error flag. Code 503 defers to HandleUniversalErrors. Codes
		// 507 and 1000 fail silently. Code 508 marks the store unavailable.
		int status = GetServerStatus(jsonOuter, "null");
		switch ( status )
		{
		case OK:
			return true;
		case 50:
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_worldwar_version_mismatch"));
			return false;
		case 406:
			WinMgr.GetInstance().ShowConfirmPopup(
				Main.GetInstance().miscMessagesMgr.GetWithLoc("error_two_devices_title"),
				Main.GetInstance().miscMessagesMgr.GetWithLoc("error_two_devices_body") + "\n" + Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + Main.GetInstance().pid, 
					Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"), null);
			GlobalVars.inPersistenceError = true;

			Util.ForceSplunkLog("Another device logged into this account", false, DBG.LogSeverity.SEVERE);

			return false;
		case 503:
			HandleUniversalErrors(status);
			return false;
		case 507:
			return false;
		case 508:
			IAPPurchaseMgr.storeUnavailable = true;
			return false;
		case 1000:
			return false;
		default:
			object objWrapper = null;
			if (jsonOuter != null)
				jsonOuter.TryGetValue("error", out objWrapper);

			string error = string.Empty;

			if (objWrapper != null) {
				error = objWrapper.ToString ();
			}

			// The server "error" text goes to the remote log only when the global server-error
			// flag is set. It is always written to the local log.
			if (GlobalVars.outputServerErrorsToSplunk)
			{
				if (error.Length == 0)
				{
					Util.ForceSplunkLog ("SERVER STATUS=" + status + ", no error reported.", GlobalVars.overrideServerErrorsToSplunk, DBG.LogSeverity.SEVERE);
				}
				else 
				{
					Util.ForceSplunkLog ("SERVER STATUS=" + status + ", error reported: " + error, GlobalVars.overrideServerErrorsToSplunk, DBG.LogSeverity.SEVERE);
				}	
			}
			DBG.Log (status + " Error status_code returned from server\" data=\" in checkstatus call: " + error, DBG.LogSeverity.ERROR, DBG.Category.Server);
			return false;
		}
	}



	public void LoadFullAttackHistory (PlayerID id, System.Action<List<AttackHistoryData>> OnComplete) 
	{
		ServerCallbacks responseCallbacks;
		// Built with new, so serverNotificationCallback keeps its default of null.
		responseCallbacks = new ServerCallbacks();

		List<AttackHistoryData> attacks = new List<AttackHistoryData>();

		// OnComplete always receives the attacks list, even on failure or with no "attacks" key.
		responseCallbacks.dataReturnedCallback = delegate (ServerTransportData data) {

			// The initial dictionary is replaced by the out parameter. On a failed status
			// OnComplete gets the empty list, and no failedCallback is set.
			Dictionary< string, object> root = new Dictionary<string, object>();
			
			if (CheckStatusAndGetData(data, out root))
			{

				if (root == null || !root.ContainsKey("attacks"))
				{
					OnComplete(attacks);
					return;
				}

				Dictionary< string, object>[] appAttacks = root["attacks"] as Dictionary<string, object>[];

				if (appAttacks == null) 
				{
					OnComplete(attacks);
					return;
				}

				foreach(Dictionary< string, object> json in root["attacks"] as Dictionary<string, object>[] ) {

					// An entry whose LoadObject2 throws is logged and skipped. With three entries
					// and a bad second one, the list holds two.
					try
					{
						AttackHistoryData ahd = new AttackHistoryData();
						ahd.LoadObject2(json);

						attacks.Add(ahd);
					}
					catch (Exception e)
					{
						DBG.Log("attack_history_data_error: " + e.Message, DBG.LogSeverity.ERROR);
					}
				}

				OnComplete(attacks);
			}
			else
			{
				OnComplete(attacks);
			}

		};

		responseCallbacks.failedCallback = null;

		m_dataTransfer.GetFullAttackHistory(id.id, responseCallbacks);

	}

	public void InsertAttackHistory(PlayerID id, AttackHistoryData data, Replay replay, System.Action<Dictionary< string, object>> OnComplete)
	{
		// Queued batches are flushed before the attack report is dispatched. Any failed status
		// gives OnComplete(null).
		FlushAllBatches(BatchType.NONE);
		ServerCallbacks callback;
		callback.failedCallback = null;
		callback.serverNotificationCallback = null;
		callback.dataReturnedCallback = delegate (ServerTransportData leagueData) {
			Dictionary<string, object> retData = new Dictionary<string, object> ();
			if(CheckStatusAndGetData(leagueData, out retData))
			{
				OnComplete(retData);
			}else{
				OnComplete(null);
			}
		};

		m_dataTransfer.ReportAttackResults(id, data, replay, callback);
	}
		
	//deprecated
	public void ClaimAttackHistoryReward(PlayerID playerID, AttackHistoryData ahd) 
	{
		// Queued in the CHANGE batch and not flushed here, so it is sent on the next flush.
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["attackerId"] = ahd.attacker.id;
		dict["defenderId"] = ahd.attackee.id;
		dict["time"] = ahd.timestamp;

		BlobEntry blobEntry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.AttackHistoryRedeeem, "update", dict);

		AddBatchedBlobAction(blobEntry, delegate {}, BatchType.CHANGE, playerID.id);
	}

	//deprecated
	public void RevengeAttackHistory(PlayerID playerID, int attackerId, int defenderId) 
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["attackerId"] = attackerId;
		dict["defenderId"] = defenderId;

		BlobEntry blobEntry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.AttackHistoryRevenge, "update", dict);

		AddBatchedBlobAction(blobEntry, delegate {}, BatchType.CHANGE, playerID.id);
	}
	public void RequestUniversitySkill(PlayerID playerID, int skillId, int uniqueId, bool instant, List<string> techResearched, System.Action OnComplete = null)
	{
		// The start time is in unwarped milliseconds and is keyed by skill id. For example, skill
		// 12 at 5000 ms gives "skills":{12:5000}.
		long ticks = System.Convert.ToInt64(Main.GetUnwarpedTimeMilliseconds());
		Dictionary<int, long> dict_request = new Dictionary<int, long>();
		dict_request.Add(skillId, ticks);

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("skills", dict_request);
		dict.Add("action", "start");
		// isInstantPurchase and entityId are sent as strings, not as bool and int.
		dict["isInstantPurchase"] = instant.ToString();
		dict["entityId"] = uniqueId.ToString();
		dict.Add("techResearched", techResearched);



		// The action is nested under "university", with subType "university" beside it, in an
		// update of the ServerDataModel blob.
		Dictionary<string, object> universityDict = new Dictionary<string, object>();
		universityDict.Add("university", dict);
		universityDict.Add("subType", "university");

		BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", universityDict);

		AddBatchedBlobAction(entry, delegate {
			if (OnComplete != null)
				OnComplete();
		}, BatchType.CHANGE, playerID.id);

		// The flush right after queueing sends the request now rather than with a later batch.
		FlushAllBatches(BatchType.NONE);
	}

	public void CancelUniversitySkillResearchBatch(PlayerID playerID, int skillId, System.Action OnComplete = null)
	{
		// Cancel sends a list of skill ids with no timestamp.
		List<int> skillIds = new List<int>();
		skillIds.Add(skillId);

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("skills", skillIds);
		dict.Add("action", "cancel");

		Dictionary<string, object> universityDict = new Dictionary<string, object>();
		universityDict.Add("university", dict);
		universityDict.Add("subType", "university");

		BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", universityDict);

		AddBatchedBlobAction(entry, delegate {
			if (OnComplete != null)
				OnComplete();
		}, BatchType.CHANGE, playerID.id);

		FlushAllBatches(BatchType.NONE);
	}

	public void FinishUniversitySkill(PlayerID playerID, int skillId, System.Action OnComplete = null)
	{
		// Finish carries a timestamp like start, but without the instant-purchase, entity or tech
		// fields.
		long ticks = System.Convert.ToInt64(Main.GetUnwarpedTimeMilliseconds());
		Dictionary<int, long> dict_request = new Dictionary<int, long>();
		dict_request.Add(skillId, ticks);

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("skills", dict_request);
		dict.Add("action", "finish");

		Dictionary<string, object> universityDict = new Dictionary<string, object>();
		universityDict.Add("university", dict);
		universityDict.Add("subType", "university");

		BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", universityDict);

		AddBatchedBlobAction(entry, delegate {
			if (OnComplete != null)
				OnComplete();
		}, BatchType.CHANGE, playerID.id);

		FlushAllBatches(BatchType.NONE);
	}

	public void GetUniversityData(PlayerID playerID, System.Action<Dictionary<string, object>> OnComplete)
	{
		ServerCallbacks callback;
		callback.failedCallback = null;
		callback.serverNotificationCallback = null;
		callback.dataReturnedCallback = delegate (ServerTransportData data) {
			Dictionary<string, object> retData;
			// OnComplete runs only for an OK status with non-null data. Failures call nothing.
			int status = GetStatusAndGetData(data, out retData);
			if (status == OK && retData != null) {
				if (OnComplete != null)
					OnComplete(retData);
			}
		};

		m_dataTransfer.GetUniversityData(playerID.id, callback);

		// The flush comes after the university request is dispatched.
		FlushAllBatches(BatchType.NONE);
	}

}
