/*
 * Turns each game action into a ServerTransportData request and hands it to the transport. Most
 * calls go through Post, which adds the user id and session query and serializes the body. Post
 * and Get both end in Send, which fills in a missing success callback, copies the failure callback
 * and enqueues the request. Ping, DownloadFileToMemory and SendChatRequest build their requests by
 * hand, with their own URL and session settings. m_userId starts at 0 and is read when each
 * request is built, so SetUserId must come before calls that rely on Post's default userId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Builds the game server's requests and hands them to the transport. Every call is a POST of
/// "data=" + a JSON object to a path under the server URL (GET for plain reads), carrying the
/// user id and session; the reply is a JSON object with "status_code" and "data". Game calls go
/// through the GAME_ACTIONS queue, chat through CHAT, log-in and sync through SYNC.
/// </summary>
public class ServerDataTransfer
{
	private IServerTransport m_transport;
	/// <summary>
	/// Called once per request for the session query; an empty or null result leaves the URL
	/// unchanged.
	/// </summary>
	private Func<string> m_sessionParam;
	private int m_userId;

	public ServerDataTransfer(IServerTransport transport, Func<string> sessionParam)
	{
		m_transport = transport;
		m_sessionParam = sessionParam;
	}

	public void SetUserId(int userId)
	{
		m_userId = userId;
	}

	/// <summary>
	/// Sends body to path; the user id is added to the body and the session to the URL.
	/// </summary>
	public void Post(string path, Dictionary<string, object> body, ServerCallbacks callbacks, ServerTransportQueueType queue = ServerTransportQueueType.GAME_ACTIONS)
	{
		// A null body becomes an empty one so the user id can still be added.
		if (body == null)
		{
			body = new Dictionary<string, object>();
		}
		// A userId already in the body is kept, so calls such as LoginPlayer send their own id
		// rather than m_userId.
		if (!body.ContainsKey("userId"))
		{
			body["userId"] = m_userId;
		}
		ServerTransportData data = new ServerTransportData(path);
		// Example: path "player/save" with session "s=abc" gives the URL "player/save?s=abc".
		data.URL = AddQuery(path, m_sessionParam());
		data.RequestType = RequestType.POST;
		// The body travels as a form field named data that holds the JSON text.
		data.StringData = "data=" + Util.JsonSerialize(body);
		data.QueueType = queue;
		Send(data, callbacks, false);
	}

	public void Get(string path, string query, ServerCallbacks callbacks, ServerTransportQueueType queue = ServerTransportQueueType.GAME_ACTIONS)
	{
		ServerTransportData data = new ServerTransportData(path);
		// The query order is fixed: userId, then the caller's query, then the session. For
		// example, path "a", m_userId 7, query "x=1" and session "s=abc" give
		// "a?userId=7&x=1&s=abc".
		string url = AddQuery(path, "userId=" + m_userId);
		if (!string.IsNullOrEmpty(query))
		{
			url = AddQuery(url, query);
		}
		data.URL = AddQuery(url, m_sessionParam());
		data.RequestType = RequestType.GET;
		data.QueueType = queue;
		Send(data, callbacks, false);
	}

	private void Send(ServerTransportData data, ServerCallbacks callbacks, bool direct)
	{
		// The transport always gets a callable success callback; the empty delegate ignores the
		// reply.
		if (callbacks.dataReturnedCallback == null)
		{
			callbacks.dataReturnedCallback = delegate {};
		}
		// The failure callback is copied onto the request's OnRetryFailed; without one that field
		// is left as the request had it.
		if (callbacks.failedCallback != null)
		{
			data.OnRetryFailed = callbacks.failedCallback;
		}
		// direct sends at once; otherwise the request waits in the queue named by its QueueType.
		// Every call in this class passes false.
		if (direct)
		{
			m_transport.SendRequest(data, callbacks);
		}
		else
		{
			m_transport.EnqueueRequest(data, callbacks);
		}
	}

	private static string AddQuery(string url, string query)
	{
		if (string.IsNullOrEmpty(query))
		{
			return url;
		}
		// Uses ? before the first parameter and & after that. For example, "a" plus "x=1" gives
		// "a?x=1", and "a?x=1" plus "y=2" gives "a?x=1&y=2".
		return url + (url.Contains("?") ? "&" : "?") + query;
	}

	private static Dictionary<string, object> Body(params object[] nameValuePairs)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		// Reads the arguments as name, value pairs, and each name must be a string or the cast
		// throws. An unpaired last argument is dropped and a repeated name keeps its last value,
		// e.g. Body("a", 1, "a", 2, "b") gives {a: 2}.
		for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
		{
			body[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
		}
		return body;
	}

	// --- connection, log-in and the player's data

	public void Ping(ServerCallbacks callbacks)
	{
		// Built without Post or AddQuery, so it carries no body, no user id and no session
		// parameters; it shares the SYNC queue with log-in and sync.
		ServerTransportData data = new ServerTransportData("status");
		data.URL = "status";
		data.RequestType = RequestType.GET;
		data.HasSessionParams = false;
		data.QueueType = ServerTransportQueueType.SYNC;
		Send(data, callbacks, false);
	}

	public void LoginPlayer(int playerId, ServerCallbacks callbacks)
	{
		// playerId goes into the body, so Post keeps it instead of m_userId.
		Post("player/login", Body("userId", playerId), callbacks, ServerTransportQueueType.SYNC);
	}

	public void LogoutPlayer(ServerCallbacks callbacks)
	{
		Post("player/logout", null, callbacks, ServerTransportQueueType.SYNC);
	}

	public void SyncPlayer(int playerId, Dictionary<string, string> networks, ServerCallbacks callbacks)
	{
		Post("player/sync", Body("userId", playerId, "networks", networks), callbacks, ServerTransportQueueType.SYNC);
	}

	public void SavePlayerModel(int playerId, object saveData, ServerCallbacks callbacks)
	{
		Post("player/save", Body("userId", playerId, "model", saveData), callbacks);
	}

	public void SendBlobBatch(int playerId, string batchType, List<object> entries, ServerCallbacks callbacks)
	{
		Post("blobs/batch", Body("userId", playerId, "batchType", batchType, "entries", entries), callbacks);
	}

	public void GetAllPlayerBlobTypes(string blobType, ServerCallbacks callbacks)
	{
		Post("blobs/all", Body("type", blobType), callbacks);
	}

	public void DeletePlayerBlobs(int playerId, ServerCallbacks callbacks)
	{
		Post("blobs/delete", Body("userId", playerId), callbacks);
	}

	public void GetGameObjects(int playerId, ServerCallbacks callbacks)
	{
		Post("objects/get", Body("userId", playerId), callbacks);
	}

	/// <summary>
	/// action is "insert", "update" or "delete"; objects are entity save objects keyed by their
	/// unique id.
	/// </summary>
	public void SaveGameObjects(int playerId, string action, List<object> objects, ServerCallbacks callbacks)
	{
		// The action becomes part of the path, so "update" posts to objects/update.
		Post("objects/" + action, Body("userId", playerId, "objects", objects), callbacks);
	}

	public void DeleteAllPlayerObjects(int playerId, ServerCallbacks callbacks)
	{
		Post("objects/deleteall", Body("userId", playerId), callbacks);
	}

	public void GetPlayerRewards(int userId, ServerCallbacks callbacks)
	{
		Post("player/rewards", Body("userId", userId), callbacks);
	}

	public void GetServerModelData(int userId, ServerCallbacks callbacks)
	{
		Post("servermodel/get", Body("userId", userId), callbacks);
	}

	public void GetUniversityData(int userId, ServerCallbacks callbacks)
	{
		Post("university/get", Body("userId", userId), callbacks);
	}

	public void GetCoalitionData(int userId, ServerCallbacks callbacks)
	{
		Post("coalition/get", Body("userId", userId), callbacks);
	}

	public void GetActiveTroopSpellsInStronghold(int userId, ServerCallbacks callbacks)
	{
		Post("stronghold/spells", Body("userId", userId), callbacks);
	}

	public void GetPlayerMailInventory(int userId, ServerCallbacks callbacks)
	{
		Post("inventory/get", Body("userId", userId), callbacks);
	}

	public void GetExpeditionData(int userId, ServerCallbacks callbacks)
	{
		Post("expedition/get", Body("userId", userId), callbacks);
	}

	/// <summary>
	/// A feature call that needs no shape of its own: the named action and its values.
	/// </summary>
	public void Action(string action, Dictionary<string, object> body, ServerCallbacks callbacks)
	{
		// body may be null; Post then sends only the user id.
		Post("action/" + action, body, callbacks);
	}

	// --- battle

	public void TryToStartAttack(PlayerID attacker, PlayerID defender, ServerCallbacks callbacks)
	{
		// The body's userId is the attacker's id, so Post does not put m_userId there.
		Post("attack/start", Body("userId", attacker.id, "defenderId", defender.id), callbacks);
	}

	public void UnlockPeopleForAttack(PlayerID attacker, List<int> players, ServerCallbacks callbacks)
	{
		Post("attack/unlock", Body("userId", attacker.id, "players", players), callbacks);
	}

	public void FindPeopleToAttack(PlayerID attacker, List<int> excludedPlayers, int lowerStep, int upperStep, ServerCallbacks callbacks)
	{
		Post("attack/find", Body("userId", attacker.id, "excluded", excludedPlayers, "lowerStep", lowerStep, "upperStep", upperStep), callbacks);
	}

	public void GetFullAttackHistory(int userId, ServerCallbacks callbacks)
	{
		Post("attack/history", Body("userId", userId), callbacks);
	}

	public void ReportAttackResults(PlayerID id, AttackHistoryData ahd, Replay replay, ServerCallbacks callbacks)
	{
		// replayUrl is sent as null when there is no replay.
		Post("attack/report", Body("userId", id.id, "attack", ahd.GetSaveObject(), "replayUrl", (replay != null) ? replay.m_replayUrl : null), callbacks);
	}

	public void SaveReplay(Replay replay, ServerCallbacks callbacks)
	{
		// The replay is serialized to a JSON string first and sent as one string value inside the
		// JSON body, next to both players' ids.
		Post("replay/save", Body("attackerId", replay.data.attackerModel.id.id, "defenderId", replay.data.defenderModel.id.id, "replay", replay.data.SerializeJsonString()), callbacks);
	}

	public void LogReplayData(Dictionary<string, object> replayLog, ServerCallbacks callbacks)
	{
		Post("replay/log", replayLog, callbacks);
	}

	/// <summary>
	/// Fetches a file as text: a full URL as it is, a relative one from the file store.
	/// </summary>
	public void DownloadFileToMemory(string url, ServerCallbacks callbacks)
	{
		// Skips Send and the queue: the request goes straight to SendRequest.
		ServerTransportData data = new ServerTransportData("download");
		data.RequestType = RequestType.GET;
		data.HasSessionParams = false;
		data.URL = url;
		data.AbsolutePath = url.StartsWith("http://") || url.StartsWith("https://");
		data.S3 = !data.AbsolutePath;
		data.callbacks = callbacks;
		if (callbacks.failedCallback != null)
		{
			data.OnRetryFailed = callbacks.failedCallback;
		}
		m_transport.SendRequest(data, callbacks, data.S3, data.AbsolutePath);
	}

	// --- store: receipts are checked by the server

	public void VerifyReceipt(string receiptData, ServerCallbacks callbacks)
	{
		Post("store/verify", Body("receipt", receiptData), callbacks);
	}

	public void SendPurchaseIntentToken(string token, ServerCallbacks callbacks)
	{
		Post("store/intent", Body("token", token), callbacks);
	}

	// --- alliances

	public void AllianceSearch(GetAlliancesListTELRILIOParameters parameters, ServerCallbacks callbacks)
	{
		// The body is whatever GetParameters returns; Post adds userId to it if absent.
		Post("alliance/search", parameters.GetParameters(), callbacks);
	}

	public void OpenAllianceSearch(GetAlliancesListTELRILIOParameters parameters, ServerCallbacks callbacks)
	{
		Dictionary<string, object> body = parameters.GetParameters();
		// Same request as AllianceSearch, with open set to true in the returned dictionary before
		// posting.
		body["open"] = true;
		Post("alliance/search", body, callbacks);
	}

	public void CreateAlliance(Clan2 alliance, ServerCallbacks callbacks)
	{
		Post("alliance/create", Body("alliance", alliance.GetSaveData()), callbacks);
	}

	public void UpdateAlliance(Clan2 alliance, ServerCallbacks callbacks)
	{
		Post("alliance/update", Body("alliance", alliance.GetSaveData()), callbacks);
	}

	public void GetAlliance(int allianceId, ServerCallbacks callbacks)
	{
		// Both overloads post to the same path and differ only in the body key: allianceId here,
		// memberId in the one below.
		Post("alliance/get", Body("allianceId", allianceId), callbacks);
	}

	public void GetAlliance(PlayerID member, ServerCallbacks callbacks)
	{
		Post("alliance/get", Body("memberId", member.id), callbacks);
	}

	public void JoinAlliance(int allianceId, string message, ServerCallbacks callbacks)
	{
		Post("alliance/join", Body("allianceId", allianceId, "message", message), callbacks);
	}

	public void InviteToAlliance(int allianceId, int toUserId, ServerCallbacks callbacks)
	{
		Post("alliance/invite", Body("allianceId", allianceId, "toUserId", toUserId), callbacks);
	}

	public void DeleteAllianceInvite(int allianceId, double time, ServerCallbacks callbacks)
	{
		Post("alliance/deleteinvite", Body("allianceId", allianceId, "time", time), callbacks);
	}

	public void DEBUG_AddAllianceXP(long allianceId, int xpAmount, ServerCallbacks callbacks)
	{
		Post("debug/alliancexp", Body("allianceId", allianceId, "xp", xpAmount), callbacks);
	}

	public void DEBUG_SetChargeUpProgress(int userId, int points, ServerCallbacks callbacks)
	{
		Post("debug/chargeup", Body("userId", userId, "points", points), callbacks);
	}

	// --- chat

	private HTTPAuthHelper m_chatAuth = new HTTPAuthHelper();

	public void ClearChatAuth()
	{
		// Clears the cached chat credentials held by m_chatAuth.
		m_chatAuth.ClearCache();
	}

	/// <summary>
	/// A chat call to its full URL, in the CHAT queue; data is the body for anything but GET.
	/// </summary>
	public void SendChatRequest(string method, string url, string data, string user, string pw, string restPath, ServerCallbacks callbacks, int maxRetries)
	{
		ServerTransportData request = new ServerTransportData("chat " + restPath);
		request.URL = url;
		request.AbsolutePath = true;
		request.HTTPVerb = method;
		// GET and SEARCH become GET requests and any other method a POST, while HTTPVerb keeps the
		// method as given. For example, "SEARCH" goes out as a GET with verb SEARCH, and "PUT" as
		// a POST with a body.
		request.RequestType = (method == "GET" || method == "SEARCH") ? RequestType.GET : RequestType.POST;
		if (request.RequestType == RequestType.POST)
		{
			// A POST with null data sends an empty JSON object.
			request.StringData = "data=" + (data ?? "{}");
		}
		request.Username = user;
		request.Password = pw;
		// restPath appears both in the request's name and in ExtraData.
		request.ExtraData = restPath;
		request.MaxRetries = maxRetries;
		// The URL is used exactly as given: AbsolutePath is set and no session query is added.
		request.HasSessionParams = false;
		request.QueueType = ServerTransportQueueType.CHAT;
		request.IsSecondaryCommunication = true;
		Send(request, callbacks, false);
	}

	public void SendTroopRequestFulfillment(int requesterId, string requesterTime, int roomId, string messageType, int amount, string fulfillment, ServerCallbacks callbacks)
	{
		// This one Post goes through the CHAT queue; its body has no userId, so Post adds
		// m_userId.
		Post("chat/fulfill", Body("requesterId", requesterId, "requesterTime", requesterTime, "roomId", roomId, "type", messageType, "amount", amount, "fulfillment", fulfillment), callbacks, ServerTransportQueueType.CHAT);
	}

	// --- museum, artifacts and rewards

	public void GetMuseumData(ServerCallbacks callbacks)
	{
		// With a null body, Post sends only m_userId; the same holds for the other null-body calls
		// below.
		Post("museum/get", null, callbacks);
	}

	public void ClaimMuseumCurrencyChest(ServerCallbacks callbacks)
	{
		Post("museum/claimchest", null, callbacks);
	}

	public void UnequipWing(MuseumWing wing, ServerCallbacks callbacks)
	{
		Post("museum/unequipwing", Body("wing", wing.ToString()), callbacks);
	}

	public void CraftArtifact(ArtifactCategory category, int level, ArtifactQuality quality, int quantity, MuseumWing museumWing, ServerCallbacks callbacks)
	{
		// The enum values are sent by name, through ToString.
		Post("artifact/craft", Body("category", category.ToString(), "level", level, "quality", quality.ToString(), "quantity", quantity, "wing", museumWing.ToString()), callbacks);
	}

	public void CraftArtifact(int quantity, ServerCallbacks callbacks)
	{
		Post("artifact/craft", Body("quantity", quantity), callbacks);
	}

	public void CraftVideoArtifact(ServerCallbacks callbacks)
	{
		Post("artifact/craftvideo", null, callbacks);
	}

	public void AssignArtifact(Artifact artifact, Artifact oldArtifact, ServerCallbacks callbacks)
	{
		// oldArtifactId is -1 when no old artifact is given.
		Post("artifact/assign", Body("artifactId", artifact.id, "oldArtifactId", (oldArtifact != null) ? oldArtifact.id : -1), callbacks);
	}

	public void UnassignArtifact(Artifact artifact, ServerCallbacks callbacks)
	{
		Post("artifact/unassign", Body("artifactId", artifact.id), callbacks);
	}

	public void BreakDownArtifact(List<Artifact> artifacts, ServerCallbacks callbacks)
	{
		// Only the ids are sent; an empty list posts an empty array.
		List<int> ids = new List<int>();
		foreach (Artifact artifact in artifacts)
		{
			ids.Add(artifact.id);
		}
		Post("artifact/breakdown", Body("artifactIds", ids), callbacks);
	}

	public void UpgradeArtifactQuality(Artifact artifact, ServerCallbacks callbacks)
	{
		Post("artifact/upgrade", Body("artifactId", artifact.id), callbacks);
	}

	public void GetRecipeInputs(ServerCallbacks callbacks)
	{
		Post("recipe/inputs", null, callbacks);
	}

	public void GetLootTable(string lootTable, ServerCallbacks callbacks)
	{
		Post("loot/table", Body("lootTable", lootTable), callbacks);
	}

	public void ClaimMysteryBox(string boxKey, ServerCallbacks callbacks)
	{
		Post("loot/mysterybox", Body("box", boxKey), callbacks);
	}

	public void ClaimSupplyDrop(string supplyDropId, string supplyDropEventHash, ServerCallbacks callbacks)
	{
		// The event hash travels beside the supply drop id under the key eventHash.
		Post("loot/supplydrop", Body("supplyDropId", supplyDropId, "eventHash", supplyDropEventHash), callbacks);
	}

	public void ClaimAgeUpRewards(string supplyDropId, ServerCallbacks callbacks)
	{
		Post("loot/ageup", Body("supplyDropId", supplyDropId), callbacks);
	}

	public void ClaimPresent(int workshopId, ServerCallbacks callbacks)
	{
		Post("loot/present", Body("workshopId", workshopId), callbacks);
	}
}
