/*
 * Keeps the game's connection to its server and sends player data through it. Init builds the
 * transport and a data-transfer layer that asks GetSessionIdParam for the session, then pings the
 * server to set the connected or failed flag. Blob reads and changes are queued in m_batches by
 * batch type and player id: a read is sent as soon as it is queued, while changes wait for a
 * flush, which Close, LogoutPlayer, UpdatePlayerBlobs and GetPlayerGameObjectsFromPersistence run
 * before their own request. LoginPlayer stores the session id that later requests carry, and
 * entities are saved and loaded as lists of component objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Enums;

/// <summary>
/// The connection to the game server: set-up, the batches of blob reads and changes, log-in, and
/// the player's model, blobs and entities.
/// </summary>
public partial class ServerNXMREST
{
	/// <summary>
	/// GET batches read blobs, CHANGE batches write them; NONE stands for every batch.
	/// </summary>
	public enum BatchType
	{
		NONE,
		GET,
		CHANGE,
	}

	private const int OK = 200;

	private static readonly Dictionary<ResourceSaleType, string> ResourceSaleTypeMap = new Dictionary<ResourceSaleType, string>
	{
		{ ResourceSaleType.Sale, "sale" },
		{ ResourceSaleType.ChargeUp, "chargeup" },
	};

	/// <summary>
	/// One queued blob request; its callback is later handed the result that sits at the same
	/// position in the batch reply.
	/// </summary>
	private class BatchedBlobAction
	{
		public BlobEntry entry;
		public Action<Dictionary<string, object>> callback;
	}

	private ServerInitValues m_initValues;
	private IServerTransport m_transport;
	private ServerDataTransfer m_dataTransfer;
	private bool m_connected;
	private bool m_connectionFailed;
	private string m_sessionId = string.Empty;
	private int m_numWaitingForEssentialServerData;
	/// <summary>
	/// Batch type, then player id, then that player's actions in the order they were queued; the
	/// order matters because replies are matched to actions by index.
	/// </summary>
	private Dictionary<BatchType, Dictionary<int, List<BatchedBlobAction>>> m_batches = new Dictionary<BatchType, Dictionary<int, List<BatchedBlobAction>>>();

	/// <summary>
	/// Both flags stay false until the ping answers, so callers can poll IsConnected and
	/// ConnectionFailed to tell waiting from success or failure. Timeouts go to an empty handler
	/// and do nothing here.
	/// </summary>
	public void Init(ServerInitValues initValues)
	{
		m_initValues = initValues;
		m_transport = new ServerTransportBestHTTP();
		m_transport.InitTransport(initValues, delegate (TimeoutRequestModel timeout) {});
		// The session id is passed as a method rather than a value, so requests built after
		// LoginPlayer pick up the id it stores.
		m_dataTransfer = new ServerDataTransfer(m_transport, GetSessionIdParam);
		m_connected = false;
		m_connectionFailed = false;
		// Any actions still queued from before are dropped without being sent or called back.
		ResetBatches();
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			// A reply that fails CheckStatus counts as a failed connection, just like a transport
			// failure.
			m_connected = CheckStatus(data);
			m_connectionFailed = !m_connected;
		};
		callbacks.failedCallback = delegate
		{
			m_connectionFailed = true;
		};
		m_dataTransfer.Ping(callbacks);
	}

	public void Close()
	{
		// Does nothing if Init never ran.
		if (m_transport == null)
		{
			return;
		}
		// Pending changes are handed to the transport before it is closed.
		FlushAllBatches();
		CloseChat();
		m_transport.CloseTransport();
		m_connected = false;
	}

	public void Update()
	{
		if (m_transport != null)
		{
			m_transport.Update();
		}
	}

	public bool IsConnected()
	{
		return m_connected;
	}

	public bool ConnectionFailed()
	{
		return m_connectionFailed;
	}

	public string GetServerName()
	{
		return m_initValues.baseURL;
	}

	public int GetQueueSize()
	{
		return m_transport.GetQueueSize();
	}

	public int GetQueueSize(ServerTransportQueueType type)
	{
		return m_transport.GetQueueSize(type);
	}

	private string GetSessionIdParam()
	{
		// The id is URL-escaped so characters such as '&' or '=' cannot break the query string.
		return "session_id=" + WWW.EscapeURL(m_sessionId);
	}

	/// <summary>
	/// 503: the server is down for maintenance; 401/300/301: the session is gone and the game must
	/// log in again.
	/// </summary>
	private void HandleUniversalErrors(int status)
	{
		// Statuses other than 503, 300, 301 and 401 are ignored here.
		switch (status)
		{
		case 503:
			Main.GetInstance().ShowServerMaintenanceScreen(null);
			break;
		case 300:
		case 301:
		case 401:
			// The flag is set before the popup appears; choosing to try again runs SoftReset.
			GlobalVars.inPersistenceError = true;
			WinMgr.GetInstance().ShowConfirmPopup(
				Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"),
				Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body"),
				(Action)Main.GetInstance().SoftReset, Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"), null);
			break;
		}
	}

	#region Batches

	private void AddBatchedBlobAction(BlobEntry entry, Action OnComplete, BatchType batchType, int playerId)
	{
		// Adapts a parameterless completion to the typed overload by discarding the result.
		AddBatchedBlobAction<Dictionary<string, object>>(entry, delegate (Dictionary<string, object> data)
		{
			if (OnComplete != null)
			{
				OnComplete();
			}
		}, batchType, playerId);
	}

	/// <summary>
	/// Queues entry in the batch of its kind for playerId. A GET callback gets the entry's whole
	/// result ("status_code" and "data", the blob as JSON text); a CHANGE callback gets the
	/// result's "data" object.
	/// </summary>
	private void AddBatchedBlobAction<T>(BlobEntry entry, Action<T> OnComplete, BatchType batchType, int playerId) where T : Dictionary<string, object>
	{
		Dictionary<int, List<BatchedBlobAction>> batches;
		// The inner maps are made on first use, so this works even if ResetBatches has not run.
		if (!m_batches.TryGetValue(batchType, out batches))
		{
			batches = new Dictionary<int, List<BatchedBlobAction>>();
			m_batches[batchType] = batches;
		}
		List<BatchedBlobAction> batch;
		if (!batches.TryGetValue(playerId, out batch))
		{
			batch = new List<BatchedBlobAction>();
			batches[playerId] = batch;
		}
		BatchedBlobAction action = new BatchedBlobAction();
		action.entry = entry;
		action.callback = delegate (Dictionary<string, object> data)
		{
			if (OnComplete != null)
			{
				OnComplete((T)data);
			}
		};
		batch.Add(action);
		// Reads are wanted at once; changes wait for the next flush.
		if (batchType == BatchType.GET)
		{
			FlushSingleBatch(BatchType.GET, playerId);
		}
	}

	public void FlushAllBatches(BatchType batchType = BatchType.NONE)
	{
		// When no filter is given, CHANGE batches are handed over before GET batches.
		foreach (BatchType type in new BatchType[] { BatchType.CHANGE, BatchType.GET })
		{
			if (batchType != BatchType.NONE && batchType != type)
			{
				continue;
			}
			Dictionary<int, List<BatchedBlobAction>> batches;
			if (!m_batches.TryGetValue(type, out batches))
			{
				continue;
			}
			// The keys are copied because FlushSingleBatch removes entries; enumerating the live
			// key collection while it changes would throw.
			foreach (int playerId in new List<int>(batches.Keys))
			{
				FlushSingleBatch(type, playerId);
			}
		}
	}

	public void FlushSingleBatch(BatchType batchType, int playerId)
	{
		Dictionary<int, List<BatchedBlobAction>> batches;
		List<BatchedBlobAction> batch;
		// A missing or empty batch sends no request.
		if (!m_batches.TryGetValue(batchType, out batches) || !batches.TryGetValue(playerId, out batch) || batch.Count == 0)
		{
			return;
		}
		// The batch leaves the map before the request goes out, so actions queued while it is in
		// flight start a new batch; the closure below keeps this list.
		batches.Remove(playerId);
		List<object> entries = new List<object>();
		foreach (BatchedBlobAction action in batch)
		{
			entries.Add(action.entry.GetSaveObject());
		}
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> root;
			// If the reply fails the status check, no callback in this batch runs.
			if (!CheckStatusAndGetChangeData(data, out root) || root == null)
			{
				return;
			}
			object resultsObj;
			root.TryGetValue("results", out resultsObj);
			System.Collections.IList results = resultsObj as System.Collections.IList;
			// Results are matched by position. For example, with three entries and two results,
			// the third action gets a result holding only status_code 404; if it is a CHANGE
			// action, it receives an empty dictionary because that result has no data.
			for (int i = 0; i < batch.Count; i++)
			{
				Dictionary<string, object> result = (results != null && i < results.Count) ? results[i] as Dictionary<string, object> : null;
				if (result == null)
				{
					result = new Dictionary<string, object>();
					result["status_code"] = 404;
				}
				if (batchType == BatchType.GET)
				{
					batch[i].callback(result);
				}
				else
				{
					object entryData;
					result.TryGetValue("data", out entryData);
					Dictionary<string, object> dict = entryData as Dictionary<string, object>;
					batch[i].callback((dict != null) ? dict : new Dictionary<string, object>());
				}
			}
		};
		// The batch kind is sent by its enum name, "GET" or "CHANGE".
		m_dataTransfer.SendBlobBatch(playerId, batchType.ToString(), entries, callbacks);
	}

	/// <summary>
	/// Drops the waiting batches of every player but the local one.
	/// </summary>
	private void CleanNonPlayerBatches()
	{
		// Removed actions are dropped without their callbacks ever running.
		int myId = Main.GetInstance().pm.id.id;
		foreach (Dictionary<int, List<BatchedBlobAction>> batches in m_batches.Values)
		{
			// The keys are copied so entries can be removed during the loop.
			foreach (int playerId in new List<int>(batches.Keys))
			{
				if (playerId != myId)
				{
					batches.Remove(playerId);
				}
			}
		}
	}

	public void ResetBatches()
	{
		m_batches.Clear();
		// Afterwards both kinds have an empty map, as the rest of the class expects.
		m_batches[BatchType.GET] = new Dictionary<int, List<BatchedBlobAction>>();
		m_batches[BatchType.CHANGE] = new Dictionary<int, List<BatchedBlobAction>>();
	}

	#endregion

	#region Log-in and the player's data

	/// <summary>
	/// Logs playerId in (0 makes a new player). The reply holds the session and the player's saved
	/// model, and goes to callback as it came.
	/// </summary>
	public void LoginPlayer(int playerId, DataTransferCallback callback)
	{
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			// The session and user id are stored only when the reply parses and the server status
			// equals OK. Otherwise data.Success is set false, but the callback still gets the
			// data; a transport failure gives it null.
			Dictionary<string, object> root = DeserializeStringData(data.StringData);
			if (root == null || GetServerStatus(root, data.URL) != OK)
			{
				data.Success = false;
			}
			else
			{
				object value;
				if (root.TryGetValue("session_id", out value) && value != null)
				{
					m_sessionId = value.ToString();
				}
				if (root.TryGetValue("userId", out value) && value != null)
				{
					// Convert.ToInt32 accepts whatever numeric type the JSON parser produced, such
					// as a long 42, which becomes 42.
					m_dataTransfer.SetUserId(Convert.ToInt32(value));
				}
			}
			callback(data);
		};
		callbacks.failedCallback = delegate
		{
			callback(null);
		};
		m_dataTransfer.LoginPlayer(playerId, callbacks);
	}

	public void LogoutPlayer(DataTransferCallback callback)
	{
		// Pending changes are queued before the logout request is made.
		FlushAllBatches();
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			// The session is cleared only when a reply arrives; no failure handler is set here.
			m_sessionId = string.Empty;
			callback(data);
		};
		m_dataTransfer.LogoutPlayer(callbacks);
	}

	public void SyncPlayer(int playerId, DataTransferCallback callback, Dictionary<string, string> networks = null)
	{
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			callback(data);
		};
		m_dataTransfer.SyncPlayer(playerId, networks, callbacks);
	}

	/// <summary>
	/// Saves the local player's model.
	/// </summary>
	public void UpdatePlayerBlobs(PlayerID playerID, Action OnComplete)
	{
		// Pending blob changes are flushed first. The model saved is always the local one from
		// Main, stored under playerID.id.
		FlushAllBatches();
		m_dataTransfer.SavePlayerModel(playerID.id, Main.GetInstance().pm.GetSaveData(), Callbacks(OnComplete));
	}

	/// <summary>
	/// Inserting differs from updating in name only: both run the full model save.
	/// </summary>
	public void InsertPlayerBlobs(PlayerID playerID, Action OnComplete)
	{
		UpdatePlayerBlobs(playerID, OnComplete);
	}

	public void UpdatePlayerCampaignBlob(PlayerID playerID, Action OnComplete)
	{
		UpdatePlayerBlobs(playerID, OnComplete);
	}

	public void DeletePlayerBlobs(PlayerID playerID, Action OnComplete)
	{
		m_dataTransfer.DeletePlayerBlobs(playerID.id, Callbacks(OnComplete));
	}

	public void UpdatePlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, object jsonSerializableObject, Action OnComplete)
	{
		// Queued as a CHANGE and sent on the next flush; OnComplete runs only if that batch's
		// reply passes the status check.
		AddBatchedBlobAction(new BlobEntry(playerID.id, 0, blobType, "update", jsonSerializableObject), OnComplete, BatchType.CHANGE, playerID.id);
	}

	public void InsertPlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, object jsonSerializableObject, Action OnComplete)
	{
		AddBatchedBlobAction(new BlobEntry(playerID.id, 0, blobType, "insert", jsonSerializableObject), OnComplete, BatchType.CHANGE, playerID.id);
	}

	public void DeletePlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, Action OnComplete)
	{
		AddBatchedBlobAction(new BlobEntry(playerID.id, 0, blobType, "delete"), OnComplete, BatchType.CHANGE, playerID.id);
	}

	/// <summary>
	/// blobData gets the blob as an object, or null when the player has none.
	/// </summary>
	public void GetPlayerBlob(PlayerID playerID, Player.PlayerBlobType blobType, Action<Dictionary<string, object>> blobData)
	{
		// The result's "data" is JSON text, which is parsed here. If it does not parse to an
		// object, blobData gets null just as on a failed status.
		AddBatchedBlobAction(new BlobEntry(playerID.id, 0, blobType), delegate (Dictionary<string, object> result)
		{
			if (CheckStatus(result))
			{
				blobData(Util.JsonDeserialize<object>(result["data"] as string) as Dictionary<string, object>);
			}
			else
			{
				blobData(null);
			}
		}, BatchType.GET, playerID.id);
	}

	public void GetAllPlayerBlobTypes(Player.PlayerBlobType blobType, Action<List<Dictionary<string, object>>> blobDatas)
	{
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			Dictionary<string, object> root;
			// On a failed call, or a reply without "blobs", the callback gets an empty list; items
			// that are not objects are skipped.
			if (CheckStatusAndGetData(data, out root) && root.ContainsKey("blobs"))
			{
				foreach (object blob in (System.Collections.IList)root["blobs"])
				{
					Dictionary<string, object> dict = blob as Dictionary<string, object>;
					if (dict != null)
					{
						list.Add(dict);
					}
				}
			}
			blobDatas(list);
		};
		m_dataTransfer.GetAllPlayerBlobTypes(blobType.ToString(), callbacks);
	}

	/// <summary>
	/// OnComplete runs for any returned data without checking its status; no failure handler is
	/// set.
	/// </summary>
	private ServerCallbacks Callbacks(Action OnComplete)
	{
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if (OnComplete != null)
			{
				OnComplete();
			}
		};
		return callbacks;
	}

	#endregion

	#region Entities

	/// <summary>
	/// Makes the player's entities from their saved objects; OnComplete gets an empty list when
	/// the player has none or the call fails.
	/// </summary>
	public void GetPlayerGameObjectsFromPersistence(PlayerID playerId, PlayerModel pm, Action<List<EntityController>> OnComplete)
	{
		// Pending changes are flushed before objects are read.
		FlushAllBatches();
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			List<EntityController> entities = new List<EntityController>();
			Dictionary<string, object> root;
			if (CheckStatusAndGetChangeData(data, out root) && root != null && root.ContainsKey("objects"))
			{
				// Another player's model (nation, name, level) comes with his objects; the own model is
				// loaded at login and kept here.
				if (root.ContainsKey("model") && pm != Main.GetInstance().pm)
				{
					pm.LoadData(root["model"]);
				}
				foreach (object obj in (System.Collections.IList)root["objects"])
				{
					Dictionary<string, object> json = obj as Dictionary<string, object>;
					// Objects without an entityId are skipped.
					if (json == null || !json.ContainsKey("entityId"))
					{
						continue;
					}
					// An entity that fails to build is logged and skipped, so the others still
					// load.
					try
					{
						entities.Add(GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string)json["entityId"]), pm, json));
					}
					catch (Exception e)
					{
						DBG.Log("Failed to load entity " + json["entityId"] + ": " + e.Message, DBG.LogSeverity.ERROR, DBG.Category.Server);
					}
				}
			}
			OnComplete(entities);
		};
		callbacks.failedCallback = delegate
		{
			OnComplete(new List<EntityController>());
		};
		m_dataTransfer.GetGameObjects(playerId.id, callbacks);
	}

	/// <summary>
	/// An entity as it is kept: its unique id, its type and its components, in the shape that
	/// EntityController.LoadPersistenceData reads back.
	/// </summary>
	private static Dictionary<string, object> GetPersistenceData(EntityController ec)
	{
		// Two components are written in a fixed order: the controller's own data first, then its
		// iso body under the type name Util picks for the owner.
		Dictionary<string, object> entity = new Dictionary<string, object>();
		entity["componentType"] = "EntityController";
		entity["data"] = ec.GetSaveObject();
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["componentType"] = Util.GetCorrectIsoBodyString(ec.pm);
		body["data"] = ec.isobody.GetSaveObject();
		Dictionary<string, object> json = new Dictionary<string, object>();
		json["uniqueId"] = ec.uniqueId;
		json["entityId"] = Tag.GetStringFromTag(ec.entityId);
		json["components"] = new List<object> { entity, body };
		return json;
	}

	private void SaveGameObjects(PlayerID playerId, string action, IEnumerable<EntityController> ecs, Action OnComplete)
	{
		List<object> objects = new List<object>();
		foreach (EntityController ec in ecs)
		{
			objects.Add(GetPersistenceData(ec));
		}
		// With nothing to save, no request is sent and OnComplete runs at once.
		if (objects.Count == 0)
		{
			if (OnComplete != null)
			{
				OnComplete();
			}
			return;
		}
		m_dataTransfer.SaveGameObjects(playerId.id, action, objects, Callbacks(OnComplete));
	}

	public void InsertGameObject(EntityController ec)
	{
		// No completion is passed, so the caller is not told when the save ends.
		SaveGameObjects(ec.pm.id, "insert", new EntityController[] { ec }, null);
	}

	public void InsertGameObjectsOfPlayer(PlayerID playerID, IEnumerable<EntityController> ecs)
	{
		SaveGameObjects(playerID, "insert", ecs, null);
	}

	public void UpdateGameObject(EntityController ec)
	{
		SaveGameObjects(ec.pm.id, "update", new EntityController[] { ec }, null);
	}

	public void UpdateGameObjectsOfPlayer(PlayerID playerID, IEnumerable<EntityController> ecs)
	{
		SaveGameObjects(playerID, "update", ecs, null);
	}

	public void DeleteGameObject(EntityController ec, Action OnComplete)
	{
		// Unlike insert and update, deletion reports completion through OnComplete.
		SaveGameObjects(ec.pm.id, "delete", new EntityController[] { ec }, OnComplete);
	}

	public void DeleteAllPlayerObjects(PlayerID id, Action OnComplete)
	{
		m_dataTransfer.DeleteAllPlayerObjects(id.id, Callbacks(OnComplete));
	}

	#endregion
}
