/*
 * Sends alliance chat calls through a game server object and turns the JSON replies into typed
 * messages. Init stores the app name, base URL and server, and SetUser stores the user, room and
 * language that later calls carry. Each public call builds a body dictionary or a query string and
 * hands it to Send, which passes a GenericRequestState to SendChatRequest. ReadReply reduces each
 * reply to its "data" dictionary or to null. ReadMessages raises s_lastMessageTime, so the next
 * GetMessages asks only for messages after the newest one seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyletix.Chat
{
	/// <summary>
	/// One chat call: its method, its path under the chat URL and its data (a query string for GET,
	/// the body otherwise).
	/// </summary>
	public class GenericRequestState
	{
		private string m_method;
		private string m_restPath;
		/// <summary>
		/// For GET this is the query string as GetMessages builds it, for example
		/// "since=12.5&amp;userId=42"; for other methods it is the serialized JSON body.
		/// </summary>
		private string m_data;

		public GenericRequestState(string method, string restPath, string data)
		{
			m_method = method;
			m_restPath = restPath;
			m_data = data;
		}

		public string getMethod()
		{
			return m_method;
		}

		public string getRestPath()
		{
			return m_restPath;
		}

		public string getData()
		{
			return m_data;
		}
	}

	/// <summary>
	/// The raw reply of one chat call, with the call it answers.
	/// </summary>
	public class ChatServerData
	{
		public string data;
		/// <summary>
		/// When false, ReadReply treats the reply as failed, whatever data holds.
		/// </summary>
		public bool success;
		public GenericRequestState state;
	}

	/// <summary>
	/// The alliance chat client. Every call goes through the game server's SendChatRequest to the
	/// chat URL given at Init; replies are JSON objects with "status_code" and "data".
	/// </summary>
	public static class CTChat
	{
		private static string s_appName;
		private static string s_baseUrl;
		private static ServerNXMREST s_server;
		private static string s_userId;
		private static string s_password;
		private static string s_userName;
		private static string s_roomId;
		private static string s_language;
		/// <summary>
		/// The newest "time" seen in any message list; GetMessages sends it as "since". SetUser and
		/// OnApplicationQuit reset it to 0.
		/// </summary>
		private static double s_lastMessageTime;

		public static bool IsInit()
		{
			// Only the server is checked. OnApplicationQuit clears it, so this stays false until
			// Init runs again.
			return s_server != null;
		}

		public static void Init(string appName, string baseUrl, ServerNXMREST server)
		{
			s_appName = appName;
			s_baseUrl = baseUrl;
			s_server = server;
		}

		public static void OnApplicationQuit()
		{
			// The app name, URL, user name, room and language are kept; only the server, the
			// credentials and the since-time are cleared.
			s_server = null;
			s_userId = null;
			s_password = null;
			s_lastMessageTime = 0.0;
		}

		public static void SetUser(int userId, string userName, string password, string roomId, string language, Action<List<IMessage>> OnComplete)
		{
			s_userId = userId.ToString();
			s_userName = userName;
			s_password = password;
			s_roomId = roomId;
			s_language = language;
			// The reset makes the initUser reply's messages set the since-time afresh. On failure,
			// ReadMessages gets null and OnComplete receives an empty list.
			s_lastMessageTime = 0.0;
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["app"] = s_appName;
			body["userId"] = userId;
			body["name"] = userName;
			body["roomId"] = roomId;
			body["language"] = language;
			Send("POST", "/users", body, "initUser", delegate (Dictionary<string, object> data)
			{
				OnComplete(ReadMessages(data));
			});
		}

		public static void GetMessages(string roomName, Action<AllNewMessages> OnComplete)
		{
			// Invariant culture keeps '.' as the decimal point, so 12.5 is sent as "12.5" on any
			// device locale.
			string query = "since=" + s_lastMessageTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&userId=" + s_userId;
			Send("GET", "/rooms/" + roomName + "/messages", query, "getMessages", delegate (Dictionary<string, object> data)
			{
				if (data == null)
				{
					// A failed call still calls back, with all four parts null.
					OnComplete(new AllNewMessages(null, null, null, null));
					return;
				}
				OnComplete(new AllNewMessages(ReadMessages(data), ReadArray(data, "myFulfillments"), ReadArray(data, "fulfillmentUpdates"), ReadArray(data, "fulfillmentDeletions")));
			});
		}

		public static void SendMessage(IMessage message, Action<bool> OnComplete)
		{
			CoreMessage core = message.GetMessage();
			Dictionary<string, object> body = new Dictionary<string, object>();
			// The enum name, for example "TROOP_REQUEST"; ReadMessage parses it back with
			// Enum.Parse.
			body["type"] = core.type.ToString();
			body["messangerId"] = s_userId;
			body["messangerName"] = s_userName;
			body["language"] = core.language;
			body["message"] = message.GetMessageString();
			// Each message kind adds its own fields, under the same keys that ReadMessage reads
			// back.
			TroopRequestMessage troopRequest = message as TroopRequestMessage;
			if (troopRequest != null)
			{
				body["userID"] = troopRequest.userID;
			}
			ChallengeMessage challenge = message as ChallengeMessage;
			if (challenge != null)
			{
				body["userID"] = challenge.userID;
				body["allianceId"] = challenge.allianceId;
				body["baseLayout"] = challenge.baseLayout;
				body["isWorldWar"] = challenge.isWorldWar;
				body["version"] = challenge.version;
			}
			SpeedUpRequestMessage speedUp = message as SpeedUpRequestMessage;
			if (speedUp != null)
			{
				body["entity"] = speedUp.entity;
			}
			Send("POST", "/rooms/" + core.roomId + "/messages", body, "sendMessage", delegate (Dictionary<string, object> data)
			{
				if (data != null)
				{
					// The id and time the server returns replace the local ones; a missing key
					// keeps the old value.
					core.id = ReadString(data, "id", core.id);
					core.time = ReadDouble(data, "time", core.time);
				}
				// A success reply with no data object still counts, because ReadReply gives an
				// empty dictionary rather than null.
				OnComplete(data != null);
			});
		}

		public static void BumpMessage(string channelId, string messageType, string oldTime, string newTime, string newMessage, Action<bool> OnComplete)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["type"] = messageType;
			body["messangerId"] = s_userId;
			body["oldTime"] = oldTime;
			body["newTime"] = newTime;
			body["message"] = newMessage;
			Send("POST", "/rooms/" + channelId + "/bump", body, "bumpMessage", delegate (Dictionary<string, object> data)
			{
				OnComplete(data != null);
			});
		}

		public static void DeleteMessage(string roomId, string messageType, string time, Action<bool> OnComplete)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["type"] = messageType;
			body["messangerId"] = s_userId;
			body["time"] = time;
			Send("POST", "/rooms/" + roomId + "/delete", body, "deleteMessage", delegate (Dictionary<string, object> data)
			{
				OnComplete(data != null);
			});
		}

		public static void AddFulfillment(string requesterId, string requesterTime, string roomId, string messageType, string amount, string fulfillment, Action<Dictionary<string, object>> OnComplete)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["requesterId"] = requesterId;
			body["requesterTime"] = requesterTime;
			body["type"] = messageType;
			body["amount"] = amount;
			body["fulfillment"] = fulfillment;
			body["userFulfilled"] = s_userId;
			// The caller gets the raw data dictionary, or null on failure, without any parsing.
			Send("POST", "/rooms/" + roomId + "/fulfillments", body, "addFulfillment", OnComplete);
		}

		/// <summary>
		/// Sends one call; OnComplete gets the reply's "data" object, or null when the call failed or
		/// the server refused it.
		/// </summary>
		private static void Send(string method, string path, object body, string requestType, Action<Dictionary<string, object>> OnComplete)
		{
			if (s_server == null)
			{
				// With no server, the callback runs at once with null, before Send returns.
				OnComplete(null);
				return;
			}
			// A string body is the GET query and is sent as it is; anything else is serialized to
			// JSON.
			string data = (body is string) ? (string)body : Util.JsonSerialize(body);
			GenericRequestState state = new GenericRequestState(method, path, data);
			s_server.SendChatRequest(s_baseUrl, state, s_userId, s_password, delegate (ChatServerData reply)
			{
				OnComplete(ReadReply(reply));
			}, GlobalVars.CHAT_MESSAGE_RETRY, requestType);
		}

		private static Dictionary<string, object> ReadReply(ChatServerData reply)
		{
			// A missing reply, a failure flag or an empty data string all count as failure.
			if (reply == null || !reply.success || string.IsNullOrEmpty(reply.data))
			{
				return null;
			}
			Dictionary<string, object> root = Util.JsonDeserialize<object>(reply.data) as Dictionary<string, object>;
			// Convert.ToInt32 accepts both 200 and "200". A root that is not a JSON object counts
			// as failure.
			if (root == null || Convert.ToInt32(root["status_code"]) != 200)
			{
				return null;
			}
			object data;
			root.TryGetValue("data", out data);
			Dictionary<string, object> dict = data as Dictionary<string, object>;
			// A success without a data object gives an empty dictionary, so callers can still tell
			// success from failure by null.
			return (dict != null) ? dict : new Dictionary<string, object>();
		}

		private static object[] ReadArray(Dictionary<string, object> data, string key)
		{
			object value;
			// The value must be a list; it is copied out, so a JSON [a, b] becomes an object[2].
			if (data == null || !data.TryGetValue(key, out value) || !(value is IList))
			{
				return null;
			}
			IList list = (IList)value;
			object[] result = new object[list.Count];
			list.CopyTo(result, 0);
			return result;
		}

		private static List<IMessage> ReadMessages(Dictionary<string, object> data)
		{
			List<IMessage> messages = new List<IMessage>();
			object[] entries = ReadArray(data, "messages");
			if (entries == null)
			{
				// A reply with no "messages" list gives an empty list, not null.
				return messages;
			}
			foreach (object entry in entries)
			{
				Dictionary<string, object> json = entry as Dictionary<string, object>;
				if (json == null)
				{
					// Entries that are not JSON objects are skipped.
					continue;
				}
				IMessage message = ReadMessage(json);
				if (message != null)
				{
					messages.Add(message);
					// Keeps the highest time in the batch; times 10, 30 and 20 leave 30.
					if (message.GetMessage().time > s_lastMessageTime)
					{
						s_lastMessageTime = message.GetMessage().time;
					}
				}
			}
			return messages;
		}

		/// <summary>
		/// Builds the message of the kind that "type" names; kinds without a message class here are
		/// skipped.
		/// </summary>
		private static IMessage ReadMessage(Dictionary<string, object> json)
		{
			CoreMessage core = new CoreMessage();
			core.id = ReadString(json, "id", string.Empty);
			// Numbers pass through ReadDouble and are then cast, so 7.0 or "7" both give 7.
			core.roomId = (int)ReadDouble(json, "roomId", 0);
			core.messangerId = (int)ReadDouble(json, "messangerId", 0);
			core.time = ReadDouble(json, "time", 0);
			// A message without a language takes the one set in SetUser.
			core.language = ReadString(json, "language", s_language);
			try
			{
				// A missing or unknown type name makes Enum.Parse throw ArgumentException, and the
				// message is dropped.
				core.type = (CoreMessage.Type)Enum.Parse(typeof(CoreMessage.Type), ReadString(json, "type", string.Empty));
			}
			catch (ArgumentException)
			{
				return null;
			}
			string name = ReadString(json, "messangerName", string.Empty);
			string text = ReadString(json, "message", string.Empty);
			switch (core.type)
			{
			case CoreMessage.Type.TROOP_REQUEST:
				TroopRequestMessage troopRequest = new TroopRequestMessage();
				troopRequest.message = core;
				troopRequest.messangerName = name;
				troopRequest.messageString = text;
				// Without "userID", the sender's id is used.
				troopRequest.userID = (int)ReadDouble(json, "userID", core.messangerId);
				return troopRequest;
			case CoreMessage.Type.SPEED_UP_REQUEST:
				SpeedUpRequestMessage speedUp = new SpeedUpRequestMessage();
				speedUp.message = core;
				speedUp.messangerName = name;
				speedUp.messageString = text;
				speedUp.entity = ReadString(json, "entity", string.Empty);
				return speedUp;
			case CoreMessage.Type.CHALLENGE_BASE_ENTRY:
				ChallengeMessage challenge = new ChallengeMessage();
				challenge.message = core;
				challenge.messangerName = name;
				challenge.messageString = text;
				challenge.userID = (int)ReadDouble(json, "userID", core.messangerId);
				// Without "allianceId", the room id is used.
				challenge.allianceId = (int)ReadDouble(json, "allianceId", core.roomId);
				challenge.baseLayout = (int)ReadDouble(json, "baseLayout", 0);
				// Compared without case, so a JSON true, read as "True", gives true.
				challenge.isWorldWar = ReadString(json, "isWorldWar", "False").ToLower() == "true";
				challenge.version = ReadString(json, "version", string.Empty);
				return challenge;
			case CoreMessage.Type.ALLIANCE_MESSAGE:
				AllianceMessage allianceMessage = new AllianceMessage();
				allianceMessage.message = core;
				allianceMessage.messangerName = name;
				allianceMessage.messageString = text;
				return allianceMessage;
			}
			// Kinds with no case above give null, and ReadMessages leaves them out.
			return null;
		}

		private static string ReadString(Dictionary<string, object> json, string key, string fallback)
		{
			object value;
			if (json.TryGetValue(key, out value) && value != null)
			{
				// Invariant culture, so 1.5 reads as "1.5" on any locale. A null value falls back
				// like a missing key.
				return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			return fallback;
		}

		private static double ReadDouble(Dictionary<string, object> json, string key, double fallback)
		{
			object value;
			if (json.TryGetValue(key, out value) && value != null)
			{
				double result;
				// Text that is not a number, such as "abc", falls back, as does a missing key.
				if (double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
			}
			return fallback;
		}
	}
}
