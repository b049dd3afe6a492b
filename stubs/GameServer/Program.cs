// Stand-in for the game's server: answers the client's calls on 127.0.0.1 with the data it was sent, and serves the bundle folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace GameServerStub
{
	/// <summary>
	/// Settings: port (--port N, env GAME_SERVER_PORT, default 8080), the folder where the state is
	/// kept (--state DIR, env GAME_SERVER_STATE, default "server-state") and the folder whose files are
	/// served under /cdn/ and /s3/ (--files DIR, env GAME_SERVER_FILES, default "data/bundles"), and
	/// the shipped game config it deals expeditions from (--config DIR, env GAME_SERVER_CONFIG,
	/// default "data/config"). It listens on 127.0.0.1 only.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = int.Parse(Setting(args, "--port", "GAME_SERVER_PORT", "8080"));
			string stateDir = Setting(args, "--state", "GAME_SERVER_STATE", "server-state");
			string filesDir = Setting(args, "--files", "GAME_SERVER_FILES", Path.Combine("data", "bundles"));
			string configDir = Setting(args, "--config", "GAME_SERVER_CONFIG", Path.Combine("data", "config"));
			GameServer server = new GameServer(stateDir, filesDir, configDir);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Game server on http://127.0.0.1:" + port + "/ (state: " + Path.GetFullPath(stateDir) + ", files: " + Path.GetFullPath(filesDir) + ")");
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				System.Threading.ThreadPool.QueueUserWorkItem(delegate { server.Handle(context); });
			}
			return 0;
		}

		private static string Setting(string[] args, string flag, string env, string fallback)
		{
			int i = Array.IndexOf(args, flag);
			if (i >= 0 && i + 1 < args.Length)
			{
				return args[i + 1];
			}
			string value = Environment.GetEnvironmentVariable(env);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}

	/// <summary>
	/// One call as it came: its path, query, user and JSON body.
	/// </summary>
	public class Call
	{
		public string Path;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public JsonObject Body = new JsonObject();
		public int UserId;
	}

	/// <summary>
	/// The reply of one call: a status code and the "data" part (an object, or JSON text where the
	/// client reads it as text), or a raw body for files.
	/// </summary>
	public class Reply
	{
		public int Status = 200;
		public JsonNode Data;
		public JsonObject Extra;
		public byte[] Raw;
		public int HttpStatus = 200;

		public static Reply Ok(JsonNode data = null)
		{
			return new Reply { Data = data ?? new JsonObject() };
		}

		public static Reply Fail(int status, string error)
		{
			Reply reply = new Reply { Status = status };
			reply.Extra = new JsonObject { ["error"] = error };
			return reply;
		}
	}

	public partial class GameServer
	{
		private readonly object m_lock = new object();
		private readonly string m_statePath;
		private readonly string m_filesDir;
		private readonly string m_configDir;
		private JsonObject m_state;
		private readonly List<ExpeditionConfig> m_expeditionConfigs;
		private readonly Random m_random = new Random();

		public GameServer(string stateDir, string filesDir, string configDir)
		{
			m_expeditionConfigs = ReadExpeditionConfigs(configDir);
			Directory.CreateDirectory(stateDir);
			m_statePath = Path.Combine(stateDir, "state.json");
			m_filesDir = filesDir;
			m_configDir = configDir;
			m_state = File.Exists(m_statePath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(m_statePath)) : new JsonObject();
			foreach (string key in new[] { "sessions", "players", "alliances", "rooms", "replays" })
			{
				if (m_state[key] == null)
				{
					m_state[key] = new JsonObject();
				}
			}
			if (m_state["attacks"] == null)
			{
				m_state["attacks"] = new JsonArray();
			}
		}

		private static double Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		}

		private int NextId(string counter, int first)
		{
			int id = m_state[counter] != null ? (int)m_state[counter] : first;
			m_state[counter] = id + 1;
			return id;
		}

		private void Save()
		{
			string temp = m_statePath + ".tmp";
			File.WriteAllText(temp, m_state.ToJsonString());
			File.Move(temp, m_statePath, true);
		}

		// ---------------------------------------------------------------- HTTP

		public void Handle(HttpListenerContext context)
		{
			Reply reply;
			try
			{
				Call call = ReadCall(context.Request);
				lock (m_lock)
				{
					reply = Route(call);
					if (reply.Raw == null)
					{
						Save();
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Error on " + context.Request.Url + ": " + e);
				reply = Reply.Fail(501, e.Message);
			}
			try
			{
				WriteReply(context.Response, reply);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Reply failed: " + e.Message);
			}
		}

		private static Call ReadCall(HttpListenerRequest request)
		{
			Call call = new Call();
			call.Path = request.Url.AbsolutePath.Trim('/');
			bool compressed = false;
			string query = request.Url.Query.TrimStart('?');
			foreach (string part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = part.IndexOf('=');
				string key = eq < 0 ? part : part.Substring(0, eq);
				string value = eq < 0 ? string.Empty : HttpUtility.UrlDecode(part.Substring(eq + 1));
				call.Query[key] = value;
				if (key == "xo")
				{
					compressed = true;
				}
			}
			byte[] body;
			using (MemoryStream memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				body = memory.ToArray();
			}
			string text = DecodeBody(body, request.Headers["Content-Type"] ?? string.Empty, compressed);
			if (!string.IsNullOrWhiteSpace(text))
			{
				call.Body = JsonNode.Parse(text) as JsonObject ?? new JsonObject();
			}
			return call;
		}

		/// <summary>
		/// The client posts "data=" + JSON; with ?xo that whole text is gzipped, base64'd and URL-escaped (after "data=");
		/// the lanratra content types carry the JSON raw, gzipped, or gzipped and base64'd.
		/// </summary>
		private static string DecodeBody(byte[] body, string contentType, bool compressed)
		{
			contentType = contentType.ToLowerInvariant();
			if (contentType.Contains("octet-stream-lanratra-json-gzip-base64"))
			{
				return Encoding.UTF8.GetString(Gunzip(Convert.FromBase64String(Encoding.UTF8.GetString(body))));
			}
			if (contentType.Contains("octet-stream-lanratra-json-gzip"))
			{
				return Encoding.UTF8.GetString(Gunzip(body));
			}
			string text = Encoding.UTF8.GetString(body);
			if (text.StartsWith("data="))
			{
				text = text.Substring("data=".Length);
			}
			if (compressed)
			{
				text = Encoding.UTF8.GetString(Gunzip(Convert.FromBase64String(HttpUtility.UrlDecode(text))));
				// The client compresses its whole form text, "data=" and the JSON.
				if (text.StartsWith("data="))
				{
					text = text.Substring("data=".Length);
				}
			}
			return text;
		}

		private static byte[] Gunzip(byte[] data)
		{
			using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				zip.CopyTo(output);
				return output.ToArray();
			}
		}

		private static void WriteReply(HttpListenerResponse response, Reply reply)
		{
			byte[] bytes;
			if (reply.Raw != null)
			{
				response.StatusCode = reply.HttpStatus;
				response.ContentType = "application/octet-stream";
				bytes = reply.Raw;
			}
			else
			{
				JsonObject root = reply.Extra ?? new JsonObject();
				root["status_code"] = reply.Status;
				if (reply.Data != null)
				{
					root["data"] = reply.Data;
				}
				response.StatusCode = 200;
				response.ContentType = "application/json; charset=utf-8";
				bytes = Encoding.UTF8.GetBytes(root.ToJsonString());
			}
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Close();
		}

		// ---------------------------------------------------------------- routing

		private Reply Route(Call call)
		{
			string[] parts = call.Path.Split('/');
			string area = parts[0];
			if (area == "cdn" || area == "s3")
			{
				return ServeFile(string.Join("/", parts.Skip(1)));
			}
			if (call.Path == "status")
			{
				return Reply.Ok(new JsonObject { ["time"] = Now() });
			}
			if (call.Path == "player/login")
			{
				return Login(call);
			}
			if (area == "analytics")
			{
				return Analytics(call);
			}
			string session;
			call.Query.TryGetValue("session_id", out session);
			JsonNode user = string.IsNullOrEmpty(session) ? null : m_state["sessions"][session];
			if (user == null)
			{
				return Reply.Fail(300, "invalid session");
			}
			call.UserId = (int)user;
			switch (area)
			{
			case "player": return PlayerCall(call, parts[1]);
			case "blobs": return BlobCall(call, parts[1]);
			case "objects": return ObjectCall(call, parts[1]);
			case "attack": return AttackCall(call, parts[1]);
			case "replay": return ReplayCall(call, parts[1]);
			case "alliance": return AllianceCall(call, parts[1]);
			case "chat": return ChatCall(call, parts.Skip(1).ToArray());
			case "store": return Reply.Fail(103, "purchase not verified");
			case "servermodel": return Reply.Ok(ServerModel(call.UserId));
			case "university": return Reply.Ok(BlobPart(call.UserId, "university"));
			case "coalition": return Reply.Ok(JsonValue.Create(BlobPart(call.UserId, "coalitions").ToJsonString()));
			case "stronghold": return Reply.Ok(BlobPart(call.UserId, "stronghold"));
			case "expedition": return Reply.Ok(new JsonObject { ["expeditionSlots"] = Expeditions(call.UserId)["slots"].DeepClone() });
			case "museum": return parts[1] == "claimchest" ? ClaimCurrencyChest(call) : Reply.Ok(BlobPart(call.UserId, "museum"));
			case "loot": return LootCall(call, parts[1]);
			case "inventory": return Reply.Ok(Inventory(call.UserId));
			case "action": return ActionCall(call, parts[1]);
			case "artifact": return ArtifactCall(call, parts[1]);
			default:
				// artifact, loot, recipe and debug calls: kept with the player and answered as done.
				Remember(call, call.Path);
				return Reply.Ok();
			}
		}

		private Reply ServeFile(string relative)
		{
			string full = Path.GetFullPath(Path.Combine(m_filesDir, relative));
			string root = Path.GetFullPath(m_filesDir);
			if (!full.StartsWith(root))
			{
				return new Reply { Raw = new byte[0], HttpStatus = 404 };
			}
			if (relative.StartsWith("replays/"))
			{
				JsonNode replay = m_state["replays"][relative.Substring("replays/".Length)];
				return replay == null ? new Reply { Raw = new byte[0], HttpStatus = 404 } : new Reply { Raw = Encoding.UTF8.GetBytes((string)replay) };
			}
			if (File.Exists(full))
			{
				return new Reply { Raw = File.ReadAllBytes(full) };
			}
			// A .gz asked for beside a plain file is made from it.
			if (full.EndsWith(".gz") && File.Exists(full.Substring(0, full.Length - 3)))
			{
				using (MemoryStream output = new MemoryStream())
				{
					using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal, true))
					{
						byte[] plain = File.ReadAllBytes(full.Substring(0, full.Length - 3));
						zip.Write(plain, 0, plain.Length);
					}
					return new Reply { Raw = output.ToArray() };
				}
			}
			return new Reply { Raw = new byte[0], HttpStatus = 404 };
		}

		// ---------------------------------------------------------------- players

		/// <summary>
		/// A new player's home: the entities of the shipped map (config maps/home.json), kept by their uniqueId.
		/// </summary>
		private JsonObject HomeObjects()
		{
			JsonObject objects = new JsonObject();
			string path = Path.Combine(m_configDir, "maps", "home.json");
			if (File.Exists(path))
			{
				foreach (JsonNode entity in (JsonArray)JsonNode.Parse(File.ReadAllText(path))["entities"])
				{
					objects[entity["uniqueId"].ToString()] = entity.DeepClone();
				}
			}
			return objects;
		}

		private JsonObject PlayerRecord(int userId)
		{
			return m_state["players"][userId.ToString()] as JsonObject;
		}

		/// <summary>
		/// Logs a player in; an unknown or zero id makes a new player. The reply carries the session,
		/// the id and name, and the player's saved model at the top level.
		/// </summary>
		private Reply Login(Call call)
		{
			int userId = call.Body["userId"] != null ? (int)call.Body["userId"] : 0;
			JsonObject player = userId > 0 ? PlayerRecord(userId) : null;
			if (player == null)
			{
				userId = NextId("nextUserId", 1000);
				player = new JsonObject
				{
					["name"] = "Player " + userId,
					["model"] = new JsonObject(),
					["blobs"] = new JsonObject(),
					["objects"] = HomeObjects(),
					["actions"] = new JsonObject(),
				};
				m_state["players"][userId.ToString()] = player;
			}
			string session = Guid.NewGuid().ToString("N");
			m_state["sessions"][session] = userId;
			Reply reply = Reply.Ok(player["model"].DeepClone());
			reply.Extra = (JsonObject)player["model"].DeepClone();
			reply.Extra["session_id"] = session;
			reply.Extra["userId"] = userId;
			reply.Extra["name"] = (string)player["name"];
			MapLifeLogin(player, reply);
			return reply;
		}

		private Reply PlayerCall(Call call, string action)
		{
			JsonObject player = PlayerRecord(call.UserId);
			switch (action)
			{
			case "save":
				JsonObject model = call.Body["model"] as JsonObject;
				if (model != null)
				{
					player["model"] = model.DeepClone();
					if (model["name"] != null && model["name"].GetValueKind() == JsonValueKind.String)
					{
						player["name"] = (string)model["name"];
					}
					// The client's model keeps the name base64'd under name64.
					if (model["name64"] != null && model["name64"].GetValueKind() == JsonValueKind.String)
					{
						player["name"] = Encoding.UTF8.GetString(Convert.FromBase64String((string)model["name64"]));
					}
				}
				return Reply.Ok();
			case "rewards":
				// Rewards come from the server's own events; none are given here.
				return Reply.Fail(404, "no rewards");
			default:
				return Reply.Ok();
			}
		}

		private JsonObject Blob(int userId, string type)
		{
			JsonObject player = PlayerRecord(userId);
			return player == null ? null : player["blobs"][type] as JsonObject;
		}

		/// <summary>
		/// A part of the server data model blob, kept by its "subType".
		/// </summary>
		private JsonObject BlobPart(int userId, string subType)
		{
			JsonObject blob = Blob(userId, "ServerDataModel");
			JsonObject part = blob == null ? null : blob[subType] as JsonObject;
			return part == null ? new JsonObject() : (JsonObject)part.DeepClone();
		}

		private Reply BlobCall(Call call, string action)
		{
			switch (action)
			{
			case "batch":
				JsonArray results = new JsonArray();
				foreach (JsonNode entry in (call.Body["entries"] as JsonArray) ?? new JsonArray())
				{
					results.Add(BlobEntry(call, (JsonObject)entry));
				}
				return Reply.Ok(new JsonObject { ["results"] = results });
			case "all":
				JsonArray blobs = new JsonArray();
				string type = (string)call.Body["type"];
				foreach (KeyValuePair<string, JsonNode> player in (JsonObject)m_state["players"])
				{
					JsonNode blob = player.Value["blobs"][type];
					if (blob != null)
					{
						JsonObject copy = (JsonObject)blob.DeepClone();
						copy["userId"] = int.Parse(player.Key);
						blobs.Add(copy);
					}
				}
				return Reply.Ok(new JsonObject { ["blobs"] = blobs });
			case "delete":
				PlayerRecord(call.UserId)["blobs"] = new JsonObject();
				return Reply.Ok();
			}
			return Reply.Fail(404, "unknown call");
		}

		/// <summary>
		/// A read gives the blob as JSON text; an update of the server data model keeps its part
		/// under "subType" (an "action" inside is recorded as the last one asked for); other writes
		/// replace the blob.
		/// </summary>
		private JsonObject BlobEntry(Call call, JsonObject entry)
		{
			int userId = entry["userId"] != null ? (int)entry["userId"] : call.UserId;
			string type = (string)entry["type"];
			string action = (string)entry["action"] ?? "get";
			JsonObject player = PlayerRecord(userId);
			if (player == null)
			{
				return new JsonObject { ["status_code"] = 404 };
			}
			JsonObject blobs = (JsonObject)player["blobs"];
			if (action == "get")
			{
				JsonNode blob = blobs[type];
				return blob == null ? new JsonObject { ["status_code"] = 404 } : new JsonObject { ["status_code"] = 200, ["data"] = blob.ToJsonString() };
			}
			if (userId != call.UserId)
			{
				return new JsonObject { ["status_code"] = 403 };
			}
			if (action == "delete")
			{
				blobs.Remove(type);
				return new JsonObject { ["status_code"] = 200, ["data"] = new JsonObject() };
			}
			JsonNode data = entry["data"]?.DeepClone();
			if (type == "ServerDataModel" && data is JsonObject dataObject && dataObject["subType"] != null)
			{
				JsonObject model = blobs[type] as JsonObject ?? new JsonObject();
				string subType = (string)dataObject["subType"];
				JsonObject part = model[subType] as JsonObject ?? new JsonObject();
				// The request is under the subType's name, or under the one other key ("expedition").
				JsonObject request = dataObject[subType] as JsonObject ?? dataObject.Where(pair => pair.Key != "subType").Select(pair => pair.Value as JsonObject).FirstOrDefault(o => o != null) ?? new JsonObject();
				if (subType == "university")
				{
					ApplyUniversity(part, request);
				}
				else if (subType == "stronghold")
				{
					MoveTroopSpell(part, request);
				}
				else if (subType == "expeditions")
				{
					StartExpeditions(userId, request);
				}
				else
				{
					foreach (KeyValuePair<string, JsonNode> pair in request)
					{
						part[pair.Key] = pair.Value?.DeepClone();
					}
				}
				model[subType] = part;
				blobs[type] = model;
			}
			else if (data != null)
			{
				blobs[type] = data;
			}
			return new JsonObject { ["status_code"] = 200, ["data"] = new JsonObject() };
		}

		/// <summary>
		/// University research as the client asks for it: "start" puts the skills (id to start
		/// milliseconds) into "research" (an instant purchase raises their level at once), "finish"
		/// raises the level of each skill and ends its research, "cancel" (a list of ids) ends it.
		/// </summary>
		private static void ApplyUniversity(JsonObject part, JsonObject request)
		{
			JsonObject levels = part["levels"] as JsonObject ?? new JsonObject();
			JsonObject research = part["research"] as JsonObject ?? new JsonObject();
			string action = (string)request["action"];
			bool instant = string.Equals(request["isInstantPurchase"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
			List<string> skills = new List<string>();
			if (request["skills"] is JsonObject skillTimes)
			{
				skills.AddRange(skillTimes.Select(pair => pair.Key));
			}
			else if (request["skills"] is JsonArray skillList)
			{
				skills.AddRange(skillList.Select(id => id.ToString()));
			}
			foreach (string skill in skills)
			{
				if ((action == "start" && instant) || (action == "finish" && research[skill] != null))
				{
					levels[skill] = (levels[skill] != null ? (int)levels[skill] : 0) + 1;
					research.Remove(skill);
				}
				else if (action == "start")
				{
					research[skill] = ((JsonObject)request["skills"])[skill].DeepClone();
				}
				else if (action == "cancel")
				{
					research.Remove(skill);
				}
			}
			part["levels"] = levels;
			part["research"] = research;
		}

		private JsonObject Inventory(int userId)
		{
			JsonObject inventory = new JsonObject();
			JsonObject player = PlayerRecord(userId);
			JsonNode consumables = player["blobs"]["Consumable"];
			inventory["archive"] = consumables?["archive"]?.DeepClone() ?? new JsonObject();
			inventory["spells"] = BlobPart(userId, "stronghold")["spells"]?.DeepClone() ?? new JsonObject();
			inventory["artifactTokensInFlight"] = 0;
			return inventory;
		}

		private Reply ObjectCall(Call call, string action)
		{
			JsonObject objects = (JsonObject)PlayerRecord(call.UserId)["objects"];
			switch (action)
			{
			case "get":
				// The player asked for (another player's base when attacking or visiting), with his model.
				JsonObject owner = call.Body["userId"] != null ? PlayerRecord((int)call.Body["userId"]) : PlayerRecord(call.UserId);
				return Reply.Ok(new JsonObject { ["objects"] = new JsonArray(((JsonObject)owner["objects"]).Select(pair => pair.Value.DeepClone()).ToArray()), ["model"] = owner["model"].DeepClone() });
			case "insert":
			case "update":
			case "delete":
				foreach (JsonNode obj in (call.Body["objects"] as JsonArray) ?? new JsonArray())
				{
					string key = obj?["uniqueId"]?.ToString();
					if (key == null)
					{
						continue;
					}
					if (action == "delete")
					{
						objects.Remove(key);
					}
					else
					{
						objects[key] = obj.DeepClone();
					}
				}
				return Reply.Ok();
			case "deleteall":
				PlayerRecord(call.UserId)["objects"] = new JsonObject();
				return Reply.Ok();
			}
			return Reply.Fail(404, "unknown call");
		}

		private void Remember(Call call, string name)
		{
			JsonObject actions = (JsonObject)PlayerRecord(call.UserId)["actions"];
			actions[name] = call.Body.DeepClone();
		}

		// ---------------------------------------------------------------- battle

		private static int Rating(JsonObject player)
		{
			JsonNode model = player["model"];
			foreach (string key in new[] { "rating", "trophies" })
			{
				if (model?[key] != null && model[key].GetValueKind() == JsonValueKind.Number)
				{
					return (int)(double)model[key];
				}
			}
			return 0;
		}

		private Reply AttackCall(Call call, string action)
		{
			JsonObject me = PlayerRecord(call.UserId);
			switch (action)
			{
			case "find":
			{
				HashSet<int> excluded = new HashSet<int>(((call.Body["excluded"] as JsonArray) ?? new JsonArray()).Select(n => (int)n));
				excluded.Add(call.UserId);
				int myRating = Rating(me);
				JsonArray matches = new JsonArray();
				JsonArray elo = new JsonArray();
				foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)m_state["players"])
				{
					int id = int.Parse(pair.Key);
					JsonObject player = (JsonObject)pair.Value;
					JsonNode status = player["blobs"]["PlayerStatusModel"];
					if (excluded.Contains(id) || status == null || ((JsonObject)player["objects"]).Count == 0)
					{
						continue;
					}
					if (status["shield_end_time"] != null && (double)status["shield_end_time"] > Now())
					{
						continue;
					}
					if (player["lockedBy"] != null && (int)player["lockedBy"] != call.UserId)
					{
						continue;
					}
					int rating = Rating(player);
					matches.Add(new JsonObject { ["userId"] = id, ["name"] = (string)player["name"], ["rating"] = rating });
					// The rating won for one to five stars: more against a stronger player.
					int full = Math.Max(1, Math.Min(59, 30 + (rating - myRating) / 20));
					for (int stars = 1; stars <= 5; stars++)
					{
						elo.Add(full * stars / 5);
					}
				}
				return Reply.Ok(new JsonObject { ["matches"] = matches, ["ELO"] = elo });
			}
			case "start":
			{
				JsonObject defender = PlayerRecord((int)call.Body["defenderId"]);
				if (defender == null || (defender["lockedBy"] != null && (int)defender["lockedBy"] != call.UserId))
				{
					return Reply.Fail(1000, "target not available");
				}
				defender["lockedBy"] = call.UserId;
				return Reply.Ok();
			}
			case "unlock":
				foreach (JsonNode id in (call.Body["players"] as JsonArray) ?? new JsonArray())
				{
					JsonObject player = PlayerRecord((int)id);
					if (player != null && player["lockedBy"] != null && (int)player["lockedBy"] == call.UserId)
					{
						player.Remove("lockedBy");
					}
				}
				return Reply.Ok();
			case "history":
			{
				JsonArray attacks = new JsonArray();
				foreach (JsonNode attack in (JsonArray)m_state["attacks"])
				{
					if ((int)attack["attackerId"] == call.UserId || (int)attack["defenderId"] == call.UserId)
					{
						attacks.Add(attack.DeepClone());
					}
				}
				return Reply.Ok(new JsonObject { ["attacks"] = attacks });
			}
			case "report":
			{
				JsonObject attack = (JsonObject)call.Body["attack"].DeepClone();
				attack["uniqueId"] = NextId("nextAttackId", 1);
				attack["attackerId"] = call.UserId;
				if (call.Body["replayUrl"] != null)
				{
					attack["replayUrl"] = call.Body["replayUrl"].DeepClone();
					// The attack's replay is the stored one its url names ("replays/<id>").
					string replayUrl = (string)call.Body["replayUrl"];
					int replayId;
					if (replayUrl.StartsWith("replays/") && int.TryParse(replayUrl.Substring("replays/".Length), out replayId))
					{
						attack["replayId"] = replayId;
					}
				}
				((JsonArray)m_state["attacks"]).Add(attack);
				JsonObject defender = PlayerRecord((int)attack["defenderId"]);
				if (defender != null)
				{
					defender.Remove("lockedBy");
					TakeLoot(defender, attack);
				}
				return Reply.Ok(new JsonObject { ["uniqueId"] = attack["uniqueId"].DeepClone(), ["replayId"] = attack["replayId"] != null ? attack["replayId"].DeepClone() : 0 });
			}
			}
			return Reply.Fail(404, "unknown call");
		}

		private Reply ReplayCall(Call call, string action)
		{
			if (action == "save")
			{
				string id = NextId("nextReplayId", 1).ToString();
				m_state["replays"][id] = (string)call.Body["replay"] ?? string.Empty;
				return Reply.Ok(new JsonObject { ["replayUrl"] = "replays/" + id });
			}
			Remember(call, "replay/" + action);
			return Reply.Ok();
		}

		// ---------------------------------------------------------------- alliances

		private JsonObject MemberData(int userId, string rank)
		{
			JsonObject player = PlayerRecord(userId);
			return new JsonObject
			{
				["userId"] = userId.ToString(),
				["name"] = player != null ? (string)player["name"] : string.Empty,
				["level"] = 1,
				["xp"] = 0,
				["rating"] = player != null ? Rating(player) : 0,
				["assistGiven"] = 0,
				["assistReceived"] = 0,
				["rank"] = rank,
			};
		}

		private JsonObject AllianceOf(int userId)
		{
			foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)m_state["alliances"])
			{
				if (((JsonArray)pair.Value["memberData"]).Any(m => (string)m["userId"] == userId.ToString()))
				{
					return (JsonObject)pair.Value;
				}
			}
			return null;
		}

		private static void CopyAllianceFields(JsonObject from, JsonObject to)
		{
			foreach (string key in new[] { "crest", "motto64", "desc64", "ratingRequirement", "privacy", "language", "clean", "raidMap", "raidMapProgression" })
			{
				if (from[key] != null)
				{
					to[key] = from[key].DeepClone();
				}
			}
			if (from["clanName64"] != null)
			{
				to["name64"] = from["clanName64"].DeepClone();
			}
		}

		private Reply AllianceCall(Call call, string action)
		{
			JsonObject alliances = (JsonObject)m_state["alliances"];
			switch (action)
			{
			case "search":
			{
				JsonArray list = new JsonArray();
				bool openOnly = call.Body["open"] != null;
				// The client names the open kind PUBLIC, in the alliances it makes and in its search.
				string open = (string)call.Body["privacy"] ?? "PUBLIC";
				foreach (KeyValuePair<string, JsonNode> pair in alliances)
				{
					if (openOnly && !string.Equals((string)pair.Value["privacy"], open, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					list.Add(pair.Value.DeepClone());
				}
				return Reply.Ok(new JsonObject { ["alliances"] = list });
			}
			case "create":
			{
				if (AllianceOf(call.UserId) != null)
				{
					return Reply.Fail(1000, "already in an alliance");
				}
				int id = NextId("nextAllianceId", 1);
				JsonObject alliance = new JsonObject
				{
					["id"] = id,
					["ownerId"] = call.UserId,
					["crest"] = 0,
					["privacy"] = "PUBLIC",
					["rating"] = 0,
					["level"] = 1,
					["memberData"] = new JsonArray(MemberData(call.UserId, "LEADER")),
				};
				CopyAllianceFields((JsonObject)call.Body["alliance"], alliance);
				alliance["memberCount"] = 1;
				alliances[id.ToString()] = alliance;
				return Reply.Ok(new JsonObject { ["alliance"] = alliance.DeepClone() });
			}
			case "update":
			{
				JsonObject sent = (JsonObject)call.Body["alliance"];
				JsonObject alliance = alliances[((int)sent["clanId"]).ToString()] as JsonObject;
				if (alliance == null || (int)alliance["ownerId"] != call.UserId)
				{
					return Reply.Fail(1000, "not the owner");
				}
				CopyAllianceFields(sent, alliance);
				return Reply.Ok(new JsonObject { ["alliance"] = alliance.DeepClone() });
			}
			case "get":
			{
				JsonObject alliance = call.Body["allianceId"] != null ? alliances[((int)call.Body["allianceId"]).ToString()] as JsonObject : AllianceOf((int)call.Body["memberId"]);
				// Each member shows under the name he has now.
				foreach (JsonNode member in (JsonArray)alliance?["memberData"] ?? new JsonArray())
				{
					JsonObject record = PlayerRecord(int.Parse((string)member["userId"]));
					if (record != null)
					{
						member["name"] = (string)record["name"];
					}
				}
				return alliance == null ? Reply.Fail(404, "no alliance") : Reply.Ok(new JsonObject { ["alliance"] = alliance.DeepClone() });
			}
			case "join":
			{
				JsonObject alliance = alliances[((int)call.Body["allianceId"]).ToString()] as JsonObject;
				if (alliance == null || AllianceOf(call.UserId) != null)
				{
					return Reply.Fail(1000, "cannot join");
				}
				((JsonArray)alliance["memberData"]).Add(MemberData(call.UserId, "ALLY"));
				alliance["memberCount"] = ((JsonArray)alliance["memberData"]).Count;
				return Reply.Ok(new JsonObject { ["alliance"] = alliance.DeepClone() });
			}
			default:
				Remember(call, "alliance/" + action);
				return Reply.Ok();
			}
		}

		/// <summary>
		/// Alliance actions sent as "action/NAME": leave, kick, promote, demote.
		/// </summary>
		private Reply AllianceMemberAction(Call call, string action)
		{
			JsonObject alliance = m_state["alliances"][((int)call.Body["allianceId"]).ToString()] as JsonObject;
			if (alliance == null)
			{
				return Reply.Fail(404, "no alliance");
			}
			JsonArray members = (JsonArray)alliance["memberData"];
			string memberId = ((int)call.Body["memberId"]).ToString();
			JsonNode member = members.FirstOrDefault(m => (string)m["userId"] == memberId);
			bool leader = (int)alliance["ownerId"] == call.UserId;
			if (member == null || (action != "allianceLeave" && !leader) || (action == "allianceLeave" && memberId != call.UserId.ToString()))
			{
				return Reply.Fail(1000, "not allowed");
			}
			switch (action)
			{
			case "allianceLeave":
			case "allianceKick":
				members.Remove(member);
				alliance["memberCount"] = members.Count;
				if (members.Count == 0)
				{
					((JsonObject)m_state["alliances"]).Remove(((int)alliance["id"]).ToString());
				}
				else if ((int)alliance["ownerId"] == int.Parse(memberId))
				{
					alliance["ownerId"] = int.Parse((string)members[0]["userId"]);
					members[0]["rank"] = "LEADER";
				}
				break;
			case "alliancePromote":
				member["rank"] = "OFFICER";
				break;
			case "allianceDemote":
				member["rank"] = "ALLY";
				break;
			}
			return Reply.Ok();
		}

		/// <summary>
		/// The alliance's war, kept on the alliance: read it (state NONE while it has none), or start
		/// the search for an opponent with the chosen members.
		/// </summary>
		private Reply WorldWarAction(Call call, string action)
		{
			JsonObject alliance = m_state["alliances"][((int)call.Body["allianceId"]).ToString()] as JsonObject;
			if (alliance == null)
			{
				return Reply.Fail(404, "no alliance");
			}
			if (action == "worldWarData")
			{
				EndFinishedWars();
				return Reply.Ok(alliance["war"]?.DeepClone() ?? new JsonObject { ["warId"] = -1, ["state"] = "NONE" });
			}
			alliance["war"] = new JsonObject
			{
				["warId"] = NextId("nextWarId", 1),
				["state"] = "SEARCHING",
				["participants"] = call.Body["participants"]?.DeepClone() ?? new JsonArray(),
			};
			// An alliance already searching with as many members is the opponent: both wars start
			// their planning day.
			int count = ((JsonArray)alliance["war"]["participants"]).Count;
			foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)m_state["alliances"])
			{
				JsonNode war = pair.Value["war"];
				if (pair.Value != alliance && war != null && (string)war["state"] == "SEARCHING" && ((JsonArray)war["participants"]).Count == count)
				{
					StartWar((JsonObject)pair.Value, alliance);
					break;
				}
			}
			return Reply.Ok();
		}

		// A war's day is a day, or the seconds GAME_SERVER_WAR_DAY sets.
		private static double WAR_DAY_SEC => double.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_WAR_DAY") ?? "86400", System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// Two alliances go to war: the planning day starts now, the battle day follows it. Each
		/// side's members stand on territories of their own, numbered on from the first side's.
		/// </summary>
		private void StartWar(JsonObject first, JsonObject second)
		{
			int warId = NextId("nextWarId", 1);
			double now = Now();
			JsonArray firstDots = WarDots(first, 0);
			JsonArray secondDots = WarDots(second, firstDots.Count);
			first["war"] = War(warId, now, first, firstDots, secondDots);
			second["war"] = War(warId, now, second, secondDots, firstDots);
		}

		private static JsonObject War(int warId, double now, JsonObject alliance, JsonArray own, JsonArray enemy)
		{
			int size = own.Count;
			return new JsonObject
			{
				["warId"] = warId,
				["state"] = "PLANNING_DAY",
				["map"] = size <= 10 ? "TEN" : (size <= 23 ? "TWENTYTHREE" : (size <= 50 ? "FIFTY" : "HUNDRED")),
				["planDayStart"] = now,
				["battleDayStart"] = now + WAR_DAY_SEC,
				["battleDayEnd"] = now + 2 * WAR_DAY_SEC,
				["attackCount"] = 0,
				["participants"] = alliance["war"]["participants"].DeepClone(),
				["goodGuys"] = own.DeepClone(),
				["badGuys"] = enemy.DeepClone(),
			};
		}

		/// <summary>
		/// One marker per member at war, on the territories numbered from first + 1.
		/// </summary>
		private JsonArray WarDots(JsonObject alliance, int first)
		{
			JsonArray dots = new JsonArray();
			foreach (JsonNode id in (JsonArray)alliance["war"]["participants"])
			{
				JsonObject player = PlayerRecord((int)id);
				dots.Add(new JsonObject
				{
					["position"] = "Territory_" + (first + dots.Count + 1),
					["memberId"] = (int)id,
					["name"] = player != null ? (string)player["name"] : string.Empty,
					["stars"] = 0,
				});
			}
			return dots;
		}

		/// <summary>
		/// A leader puts a member in or out of the alliance's next war; kept on the member's data.
		/// </summary>
		private Reply WorldWarStatus(Call call)
		{
			JsonObject alliance = m_state["alliances"][((int)call.Body["allianceId"]).ToString()] as JsonObject;
			if (alliance == null || (int)alliance["ownerId"] != call.UserId)
			{
				return Reply.Fail(1000, "not the leader");
			}
			string memberId = ((int)call.Body["memberId"]).ToString();
			JsonNode member = ((JsonArray)alliance["memberData"]).FirstOrDefault(m => (string)m["userId"] == memberId);
			if (member == null)
			{
				return Reply.Fail(404, "no such member");
			}
			member["warStatus"] = (bool)call.Body["status"];
			return Reply.Ok();
		}

		// ---------------------------------------------------------------- chat

		private JsonArray Room(string roomId)
		{
			JsonArray room = m_state["rooms"][roomId] as JsonArray;
			if (room == null)
			{
				room = new JsonArray();
				m_state["rooms"][roomId] = room;
			}
			return room;
		}

		private Reply ChatCall(Call call, string[] parts)
		{
			if (parts[0] == "users")
			{
				string roomId = (string)call.Body["roomId"] ?? "-1";
				return Reply.Ok(new JsonObject { ["messages"] = new JsonArray(Room(roomId).Select(m => m.DeepClone()).ToArray()) });
			}
			if (parts[0] == "fulfill")
			{
				return AddFulfillment(call, call.Body["roomId"].ToString());
			}
			if (parts[0] != "rooms" || parts.Length < 3)
			{
				return Reply.Fail(404, "unknown call");
			}
			string room = parts[1];
			JsonArray messages = Room(room);
			switch (parts[2])
			{
			case "messages":
				if (call.Body.Count == 0)
				{
					double since = 0;
					string sinceText;
					if (call.Query.TryGetValue("since", out sinceText))
					{
						double.TryParse(sinceText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out since);
					}
					JsonArray newer = new JsonArray(messages.Where(m => (double)m["time"] > since).Select(m => m.DeepClone()).ToArray());
					JsonArray updates = new JsonArray();
					JsonObject updateLog = m_state["fulfillmentUpdates"]?[room] as JsonObject;
					if (updateLog != null)
					{
						foreach (KeyValuePair<string, JsonNode> update in updateLog)
						{
							if ((double)update.Value["time"] > since)
							{
								updates.Add(update.Value.DeepClone());
							}
						}
					}
					return Reply.Ok(new JsonObject { ["messages"] = newer, ["fulfillmentUpdates"] = updates, ["myFulfillments"] = TakeFulfillments(call.UserId), ["fulfillmentDeletions"] = new JsonArray() });
				}
				else
				{
					JsonObject message = (JsonObject)call.Body.DeepClone();
					message["id"] = NextId("nextMessageId", 1).ToString();
					message["time"] = Now();
					message["roomId"] = int.Parse(room);
					message["messangerId"] = call.UserId;
					// A player keeps one message of each kind that replaces the older one.
					string type = (string)message["type"];
					foreach (JsonNode old in messages.Where(m => (int)m["messangerId"] == call.UserId && (string)m["type"] == type && type != "REPLAY").ToList())
					{
						messages.Remove(old);
					}
					messages.Add(message);
					return Reply.Ok(new JsonObject { ["id"] = (string)message["id"], ["time"] = (double)message["time"] });
				}
			case "bump":
			{
				JsonNode message = messages.FirstOrDefault(m => (int)m["messangerId"] == call.UserId && (string)m["type"] == (string)call.Body["type"]);
				if (message == null)
				{
					return Reply.Fail(404, "no message");
				}
				message["time"] = Now();
				message["message"] = call.Body["message"]?.DeepClone();
				return Reply.Ok();
			}
			case "delete":
				foreach (JsonNode old in messages.Where(m => (int)m["messangerId"] == call.UserId && (string)m["type"] == (string)call.Body["type"]).ToList())
				{
					messages.Remove(old);
				}
				return Reply.Ok();
			case "fulfillments":
				return AddFulfillment(call, room);
			}
			return Reply.Fail(404, "unknown call");
		}

		/// <summary>
		/// A donation to a request: the request's running total goes to the room's update log, which
		/// the members read with their next messages.
		/// </summary>
		private Reply AddFulfillment(Call call, string room)
		{
			if (m_state["fulfillmentUpdates"] == null)
			{
				m_state["fulfillmentUpdates"] = new JsonObject();
			}
			JsonObject log = m_state["fulfillmentUpdates"][room] as JsonObject;
			if (log == null)
			{
				log = new JsonObject();
				m_state["fulfillmentUpdates"][room] = log;
			}
			string key = call.Body["requesterId"] + "!" + call.Body["requesterTime"];
			// The update is keyed by the request's message id, which the members' chat shows it under.
			int requester = int.Parse(call.Body["requesterId"].ToString());
			JsonNode request = Room(room).FirstOrDefault(m => (int)m["messangerId"] == requester && (string)m["type"] == (string)call.Body["type"]);
			if (request != null)
			{
				key = (string)request["id"];
			}
			GiveFulfillment(requester, call.Body["fulfillment"]);
			int amount = int.Parse(call.Body["amount"].ToString());
			JsonNode previous = log[key];
			int total = (previous != null ? int.Parse(previous["amount"].ToString()) : 0) + amount;
			log[key] = new JsonObject
			{
				["messageKey"] = key,
				["amount"] = total.ToString(),
				["userFulfilled"] = call.UserId.ToString(),
				["fulfillment"] = call.Body["fulfillment"]?.DeepClone(),
				["time"] = Now(),
			};
			return Reply.Ok(new JsonObject { ["messageKey"] = key, ["amount"] = total });
		}

		/// <summary>
		/// A donation goes to the requester, who takes it with his next messages (his "myFulfillments").
		/// </summary>
		private void GiveFulfillment(int requester, JsonNode fulfillment)
		{
			if (m_state["myFulfillments"] == null)
			{
				m_state["myFulfillments"] = new JsonObject();
			}
			JsonArray inbox = m_state["myFulfillments"][requester.ToString()] as JsonArray;
			if (inbox == null)
			{
				inbox = new JsonArray();
				m_state["myFulfillments"][requester.ToString()] = inbox;
			}
			inbox.Add(fulfillment?.DeepClone());
		}

		private JsonArray TakeFulfillments(int userId)
		{
			JsonArray inbox = m_state["myFulfillments"]?[userId.ToString()] as JsonArray;
			if (inbox == null)
			{
				return new JsonArray();
			}
			((JsonObject)m_state["myFulfillments"]).Remove(userId.ToString());
			return inbox;
		}

		// ---------------------------------------------------------------- expeditions

		/// <summary>
		/// One expedition of the shipped config: the port levels it is offered at, its length and
		/// its rewards.
		/// </summary>
		public class ExpeditionConfig
		{
			public int Id;
			public int StartPortLevel;
			public int EndPortLevel;
			public double TimeSec;
			public Dictionary<string, int> Rewards = new Dictionary<string, int>();
		}

		private static List<ExpeditionConfig> ReadExpeditionConfigs(string configDir)
		{
			List<ExpeditionConfig> configs = new List<ExpeditionConfig>();
			if (!Directory.Exists(configDir))
			{
				return configs;
			}
			foreach (string file in Directory.GetFiles(configDir, "*.xml").OrderBy(f => f))
			{
				foreach (System.Xml.Linq.XElement element in System.Xml.Linq.XDocument.Load(file).Descendants("expedition"))
				{
					ExpeditionConfig config = new ExpeditionConfig
					{
						Id = (int?)element.Attribute("id") ?? 0,
						StartPortLevel = (int?)element.Attribute("startPortLevel") ?? 0,
						EndPortLevel = (int?)element.Attribute("endPortLevel") ?? int.MaxValue,
						TimeSec = (double?)element.Attribute("timeSec") ?? 0,
					};
					foreach (System.Xml.Linq.XElement reward in element.Elements("reward"))
					{
						config.Rewards[(string)reward.Attribute("item")] = (int?)reward.Attribute("amount") ?? 0;
					}
					configs.Add(config);
				}
			}
			return configs;
		}

		/// <summary>
		/// The player's expedition slots, with every empty slot filled by an expedition of the config
		/// that fits the port's level.
		/// </summary>
		private JsonObject Expeditions(int userId)
		{
			JsonObject player = PlayerRecord(userId);
			JsonObject expeditions = player["expeditions"] as JsonObject;
			if (expeditions == null)
			{
				expeditions = new JsonObject { ["portLevel"] = 1, ["slots"] = new JsonArray() };
				player["expeditions"] = expeditions;
			}
			JsonArray slots = (JsonArray)expeditions["slots"];
			while (slots.Count < MAX_EXPEDITION_SLOTS)
			{
				slots.Add(new JsonObject { ["slotId"] = slots.Count, ["slotState"] = "EMPTY" });
			}
			int portLevel = (int)expeditions["portLevel"];
			foreach (JsonNode slot in slots)
			{
				if ((string)slot["slotState"] == "EMPTY")
				{
					FillSlot((JsonObject)slot, portLevel);
				}
				else if ((string)slot["slotState"] == "ACTIVE")
				{
					// An expedition is back once its time has passed.
					ExpeditionConfig config = m_expeditionConfigs.FirstOrDefault(c => c.Id == (int)slot["expedition"]["expeditionId"]);
					double started = double.Parse(slot["expedition"]["startTimeMS"].ToJsonString(), System.Globalization.CultureInfo.InvariantCulture) / 1000.0;
					if (config == null || Now() >= started + config.TimeSec)
					{
						slot["slotState"] = "COMPLETE";
					}
				}
			}
			return expeditions;
		}

		private const int MAX_EXPEDITION_SLOTS = 3;

		private void FillSlot(JsonObject slot, int portLevel)
		{
			List<ExpeditionConfig> fitting = m_expeditionConfigs.Where(c => c.StartPortLevel <= portLevel && portLevel <= c.EndPortLevel).ToList();
			if (fitting.Count == 0)
			{
				slot["slotState"] = "EMPTY";
				slot.Remove("expedition");
				return;
			}
			ExpeditionConfig config = fitting[m_random.Next(fitting.Count)];
			JsonObject rewards = new JsonObject();
			foreach (KeyValuePair<string, int> reward in config.Rewards)
			{
				rewards[reward.Key] = reward.Value;
			}
			slot["slotState"] = "FILLED";
			slot["expedition"] = new JsonObject
			{
				["expeditionId"] = config.Id,
				["slotInsertionTimeMS"] = (long)(Now() * 1000),
				["selectedMissionRewards"] = rewards,
			};
		}

		/// <summary>
		/// "start" from the server data model: the named slots set out (an instant purchase comes
		/// back at once).
		/// </summary>
		private void StartExpeditions(int userId, JsonObject request)
		{
			JsonArray slots = (JsonArray)Expeditions(userId)["slots"];
			bool instant = string.Equals(request["isInstantPurchase"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, JsonNode> pair in (request["slots"] as JsonObject) ?? new JsonObject())
			{
				int index = int.Parse(pair.Key);
				if (index < 0 || index >= slots.Count || (string)slots[index]["slotState"] != "FILLED")
				{
					// An expedition under way finished for crowns is paid on the device: the slot is dealt again.
					if (instant && index >= 0 && index < slots.Count && (string)slots[index]["slotState"] == "ACTIVE")
					{
						FillSlot((JsonObject)slots[index], (int)Expeditions(userId)["portLevel"]);
					}
					continue;
				}
				slots[index]["slotState"] = instant ? "COMPLETE" : "ACTIVE";
				slots[index]["expedition"]["startTimeMS"] = pair.Value?["startTimeMS"]?.DeepClone() ?? (long)(Now() * 1000);
			}
		}

		private void ExpeditionAction(Call call, string action)
		{
			JsonObject expeditions = Expeditions(call.UserId);
			JsonArray slots = (JsonArray)expeditions["slots"];
			int index = call.Body["slot"] != null ? (int)call.Body["slot"] : -1;
			JsonObject slot = (index >= 0 && index < slots.Count) ? (JsonObject)slots[index] : null;
			switch (action)
			{
			case "expeditionUpdate":
				if (call.Body["portLevel"] != null)
				{
					expeditions["portLevel"] = (int)call.Body["portLevel"];
				}
				break;
			case "expeditionClaim":
			case "expeditionCycle":
			case "expeditionActivate":
				if (slot != null && (action != "expeditionClaim" || (string)slot["slotState"] == "COMPLETE"))
				{
					FillSlot(slot, (int)expeditions["portLevel"]);
				}
				break;
			case "expeditionAssignGeneral":
				if (slot?["expedition"] != null)
				{
					slot["expedition"]["assignedGeneralName"] = (string)call.Body["general"];
				}
				break;
			case "expeditionRemoveGeneral":
				(slot?["expedition"] as JsonObject)?.Remove("assignedGeneralName");
				break;
			case "expeditionClearGenerals":
				foreach (JsonNode each in slots)
				{
					(each["expedition"] as JsonObject)?.Remove("assignedGeneralName");
				}
				break;
			case "expeditionSwapGeneral":
			{
				JsonNode from = slots[(int)call.Body["from"]]["expedition"];
				JsonNode to = slots[(int)call.Body["to"]]["expedition"];
				if (from != null && to != null)
				{
					JsonNode general = from["assignedGeneralName"]?.DeepClone();
					((JsonObject)from).Remove("assignedGeneralName");
					if (to["assignedGeneralName"] != null)
					{
						from["assignedGeneralName"] = to["assignedGeneralName"].DeepClone();
					}
					((JsonObject)to).Remove("assignedGeneralName");
					if (general != null)
					{
						to["assignedGeneralName"] = general;
					}
				}
				break;
			}
			}
		}

		// ---------------------------------------------------------------- artifacts

		// The client's ArtifactCategory, ArtifactRegion and ArtifactQuality, in their order.
		private static readonly string[] ArtifactCategories = { "WEAPON", "ARMOR", "JEWELRY", "PAINTING", "LEGENDARY", "POTTERY", "STATUE", "TOOL", "BOOK", "INSTRUMENT", "EQUIPMENT" };
		private static readonly string[] ArtifactRegions = { "MEDITERRANEAN", "ASIA", "AMERICAS", "EUROPEAN", "AFRICAN" };
		private static readonly string[] ArtifactQualities = { "TATTERED", "STANDARD", "REMARKABLE", "EXCEPTIONAL", "IMMACULATE", "PRISTINE" };

		private IEnumerable<System.Xml.Linq.XElement> ConfigElements(string name)
		{
			if (!Directory.Exists(m_configDir))
			{
				return Enumerable.Empty<System.Xml.Linq.XElement>();
			}
			return Directory.GetFiles(m_configDir, "*.xml").OrderBy(f => f).SelectMany(f => System.Xml.Linq.XDocument.Load(f).Descendants(name));
		}

		/// <summary>
		/// Crafting makes standard artifacts of the config's artifacts with five of its modifiers at level 1, kept with
		/// the player; each goes back as the client's eight ints. An upgrade of quality ends after the config's time.
		/// </summary>
		private Reply ArtifactCall(Call call, string action)
		{
			JsonObject player = PlayerRecord(call.UserId);
			if (player["artifacts"] == null)
			{
				player["artifacts"] = new JsonObject();
			}
			JsonObject artifacts = (JsonObject)player["artifacts"];
			switch (action)
			{
			case "craft":
				List<System.Xml.Linq.XElement> shown = ConfigElements("artifactDisplay").SelectMany(d => d.Descendants("artifact")).ToList();
				List<int> modifiers = ConfigElements("artifactModifiers").SelectMany(m => m.Elements("modifier")).Select(m => (int)m.Attribute("modifierId")).ToList();
				if (shown.Count == 0 || modifiers.Count == 0)
				{
					return Reply.Fail(500, "no artifacts in config");
				}
				int quantity = call.Body["quantity"] != null ? (int)call.Body["quantity"] : 1;
				List<int> data = new List<int>();
				for (int i = 0; i < quantity; i++)
				{
					System.Xml.Linq.XElement art = shown[m_random.Next(shown.Count)];
					int category = Array.IndexOf(ArtifactCategories, (string)art.Ancestors("category").First().Attribute("enum"));
					System.Xml.Linq.XElement region = art.Ancestors("region").FirstOrDefault();
					int regionIndex = region == null ? 0 : Array.IndexOf(ArtifactRegions, (string)region.Attribute("enum"));
					int id = (player["nextArtifactId"] != null ? (int)player["nextArtifactId"] : 1) % 256;
					player["nextArtifactId"] = id + 1;
					int[] mods = Enumerable.Range(0, 5).Select(n => modifiers[m_random.Next(modifiers.Count)]).ToArray();
					int[] one = { id + (category << 8) + (regionIndex << 16) + (1 << 24), 1 + (1 << 6) + (1 << 12) + (1 << 18) + (1 << 24),
						(int)art.Attribute("locId") + (1 << 16), (int)Now(), 0, mods[0] + (mods[1] << 16), mods[2] + (mods[3] << 16), mods[4] };
					artifacts[id.ToString()] = new JsonArray(one.Select(v => (JsonNode)v).ToArray());
					data.AddRange(one);
				}
				return Reply.Ok(new JsonObject { ["artifact"] = new JsonArray(data.Select(v => (JsonNode)v).ToArray()).ToJsonString() });
			case "upgrade":
				JsonArray upgraded = artifacts[call.Body["artifactId"].ToString()] as JsonArray;
				if (upgraded == null)
				{
					return Reply.Fail(404, "no such artifact");
				}
				string quality = ArtifactQualities[(int)upgraded[0] >> 24 & 0xFF];
				System.Xml.Linq.XElement step = ConfigElements("artifactUpgrading").SelectMany(u => u.Elements("quality")).FirstOrDefault(q => (string)q.Attribute("currentState") == quality);
				if (step == null)
				{
					return Reply.Fail(400, "no upgrade from " + quality);
				}
				double endTime = Now() + (double)step.Attribute("timeSeconds");
				upgraded[4] = (int)endTime;
				return Reply.Ok(new JsonObject { ["endTime"] = endTime });
			case "finishUpgrade":
				JsonArray finished = artifacts[call.Body["artifactId"].ToString()] as JsonArray;
				if (finished == null)
				{
					return Reply.Fail(404, "no such artifact");
				}
				finished[0] = (int)finished[0] + (1 << 24);
				finished[4] = -1;
				return Reply.Ok();
			case "levelModifier":
				// A modifier's level is six bits of the second int, the first modifier lowest.
				JsonArray levelled = artifacts[call.Body["artifactId"].ToString()] as JsonArray;
				if (levelled == null)
				{
					return Reply.Fail(404, "no such artifact");
				}
				int shift = 6 * (int)call.Body["modIdx"];
				int levels = (int)levelled[1];
				int level = Math.Min(63, ((levels >> shift) & 0x3F) + 1);
				levelled[1] = (levels & ~(0x3F << shift)) | (level << shift);
				return Reply.Ok(new JsonObject { ["artifact"] = levelled.DeepClone() });
			case "assign": case "unassign": case "breakdown": return MuseumCall(call, action);
			default:
				Remember(call, call.Path);
				return Reply.Ok();
			}
		}

		// ---------------------------------------------------------------- feature actions

		private Reply ActionCall(Call call, string action)
		{
			switch (action)
			{
			case "allianceLeave":
			case "allianceKick":
			case "alliancePromote":
			case "allianceDemote":
				return AllianceMemberAction(call, action);
			case "betaKey":
				// No key is known here, so none passes.
				return Reply.Ok(new JsonObject { ["valid"] = false });
			case "networkLogin":
			case "deviceLink":
				// No social network or device link is known here.
				return Reply.Fail(404, "not linked");
			case "expeditionUpdate":
			case "expeditionCycle":
			case "expeditionActivate":
			case "expeditionClaim":
			case "expeditionAssignGeneral":
			case "expeditionRemoveGeneral":
			case "expeditionClearGenerals":
			case "expeditionSwapGeneral":
				ExpeditionAction(call, action);
				return Reply.Ok();
			case "networkFriends":
				// No social network is linked here, so nobody is a friend.
				return Reply.Ok(new JsonObject { ["friends"] = new JsonArray() });
			case "friendlyBattleResults":
				return Reply.Ok(new JsonObject { ["attacks"] = new JsonArray() });
			case "leagueBonusRewards":
				return Reply.Ok(new JsonObject { ["rewards"] = new JsonArray() });
			case "worldWarHistory":
				return WorldWarHistory(call);
			case "supplyDrops":
				return SupplyDrops(call);
			case "worldWarData":
			case "worldWarBeginSearch":
				return WorldWarAction(call, action);
			case "worldWarStatus":
				return WorldWarStatus(call);
			case "artifactLevelModifier":
				return ArtifactCall(call, "levelModifier");
			case "artifactFinishUpgrade":
				return ArtifactCall(call, "finishUpgrade");
			case "leaderboard":
				return Leaderboard(call);
			case "merchantPurchase": return MerchantPurchase(call);
			case "treasurePassInfo": return TreasurePassInfo();
			case "artifactIncreaseCap": case "museumUpgrade": case "museumHarvest": return MuseumCall(call, action);
			default:
				Remember(call, action);
				return Reply.Ok();
			}
		}

		// ---------------------------------------------------------------- loot

		/// <summary>
		/// What an attack stole (the report's goldStolen, foodStolen, oilStolen) leaves the defender's storages: each
		/// storage (an object whose stats hold the resource, not a generator) gives its share of the amount, in
		/// proportion to what it holds, as the client loots a share of each.
		/// </summary>
		private static void TakeLoot(JsonObject defender, JsonObject attack)
		{
			foreach (string resource in new[] { "GOLD", "FOOD", "OIL" })
			{
				JsonNode stolenNode = attack[resource.ToLower() + "Stolen"];
				int stolen = stolenNode != null ? (int)stolenNode : 0;
				List<JsonObject> stores = new List<JsonObject>();
				foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)defender["objects"])
				{
					JsonArray components = pair.Value?["components"] as JsonArray;
					JsonObject data = components?.FirstOrDefault(c => (string)c?["componentType"] == "EntityController")?["data"] as JsonObject;
					if (data != null && data["harvest"] == null && data["stats"]?[resource] != null && StoredAmount(data["stats"], resource) > 0)
					{
						stores.Add((JsonObject)data["stats"]);
					}
				}
				long held = stores.Sum(s => (long)StoredAmount(s, resource));
				int left = (int)Math.Min(stolen, held);
				for (int i = 0; i < stores.Count && left > 0; i++)
				{
					int amount = StoredAmount(stores[i], resource);
					int share = i == stores.Count - 1 ? left : (int)Math.Min(amount, (long)stolen * amount / held);
					share = Math.Min(share, Math.Min(amount, left));
					stores[i][resource] = (amount - share).ToString();
					left -= share;
				}
			}
		}

		private static int StoredAmount(JsonNode stats, string resource)
		{
			return int.Parse(stats[resource].ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
