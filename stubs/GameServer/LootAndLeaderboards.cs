// Stand-in for the game's server, its live parts: the config's loot tables and the museum's currency box rolled from one, the leaderboards, analytics events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServerStub
{
	public partial class GameServer
	{
		// ---------------------------------------------------------------- loot tables

		private XElement LootTable(string name)
		{
			return ConfigElements("lootTable").FirstOrDefault(t => (string)t.Attribute("name") == name);
		}

		// One item as the client's LootItem reads it.
		private static JsonObject LootItem(XElement item, int rollNum)
		{
			return new JsonObject
			{
				["tag"] = (string)item.Attribute("tag"),
				["quantity"] = (int?)item.Attribute("quantity") ?? 1,
				["percentChance"] = (double?)item.Attribute("percentChance") ?? 100,
				["level"] = (int?)item.Attribute("level") ?? 0,
				["showcase"] = (bool?)item.Attribute("showcase") ?? false,
				["rollNum"] = rollNum,
			};
		}

		/// <summary>
		/// loot/table: a table of the config (lootTables), its guaranteed and possible items and how many rolls it gets;
		/// loot/supplydrop claims a supply drop.
		/// </summary>
		private Reply LootCall(Call call, string action)
		{
			if (action == "supplydrop")
			{
				return ClaimSupplyDrop(call);
			}
			if (action != "table")
			{
				Remember(call, call.Path);
				return Reply.Ok();
			}
			XElement table = LootTable((string)call.Body["lootTable"]);
			if (table == null)
			{
				return Reply.Fail(404, "no such loot table");
			}
			return Reply.Ok(new JsonObject
			{
				["guaranteed"] = new JsonArray(table.Elements("guaranteed").Select(i => (JsonNode)LootItem(i, 0)).ToArray()),
				["possible"] = new JsonArray(table.Elements("possible").Select(i => (JsonNode)LootItem(i, 0)).ToArray()),
				["numRolls"] = (int?)table.Attribute("numRolls") ?? 0,
			});
		}

		/// <summary>
		/// What a table gives: each guaranteed item, then one possible item a roll, picked by its chance.
		/// </summary>
		private JsonArray RollLoot(XElement table)
		{
			JsonArray items = new JsonArray(table.Elements("guaranteed").Select(i => (JsonNode)LootItem(i, 0)).ToArray());
			List<XElement> possible = table.Elements("possible").ToList();
			double total = possible.Sum(i => (double?)i.Attribute("percentChance") ?? 0);
			for (int roll = 1; roll <= ((int?)table.Attribute("numRolls") ?? 0) && total > 0; roll++)
			{
				double pick = m_random.NextDouble() * total;
				XElement chosen = possible.First(i => (pick -= (double?)i.Attribute("percentChance") ?? 0) < 0 || i == possible.Last());
				items.Add(LootItem(chosen, roll));
			}
			return items;
		}

		/// <summary>
		/// museum/claimchest: the currency box (artifactCrafting's currencyBoxConfig names its table) is rolled; the
		/// client has paid for it.
		/// </summary>
		private Reply ClaimCurrencyChest(Call call)
		{
			string name = ConfigElements("currencyBoxConfig").Select(c => (string)c.Attribute("lootTable")).LastOrDefault();
			XElement table = LootTable(name);
			return table == null ? Reply.Fail(404, "no currency box") : Reply.Ok(new JsonObject { ["items"] = RollLoot(table) });
		}

		// ---------------------------------------------------------------- leaderboards

		private const int LEADERBOARD_ROWS = 100;

		/// <summary>
		/// A player's row: the one his game sent last (its own leaderboard data), under the name and in the alliance he
		/// has now; with none sent, his trophies.
		/// </summary>
		private JsonObject LeaderboardRow(int userId, JsonObject player)
		{
			JsonObject row = player["leaderboard"] is JsonObject sent ? (JsonObject)sent.DeepClone() : new JsonObject { ["trophies"] = Rating(player) };
			row["id"] = userId;
			row["name"] = (string)player["name"];
			JsonObject alliance = AllianceOf(userId);
			row["allianceId"] = alliance != null ? (int)alliance["id"] : -1;
			row["allianceName"] = alliance?["name64"] != null ? Encoding.UTF8.GetString(Convert.FromBase64String((string)alliance["name64"])) : string.Empty;
			row["allianceCrest"] = alliance != null ? (int)alliance["crest"] : 0;
			return row;
		}

		private static int Trophies(JsonNode row)
		{
			// A row the game sent holds its number as read from JSON; one built here for a player who sent none, an int.
			JsonValue trophies = row["trophies"] as JsonValue;
			return trophies == null ? 0 : trophies.TryGetValue(out int whole) ? whole : (int)trophies.GetValue<double>();
		}

		/// <summary>
		/// action/leaderboard: the players it holds (board "players") or their alliances ("alliances", rated by their
		/// members' trophies), best first. The asking player's row goes with the call.
		/// </summary>
		private Reply Leaderboard(Call call)
		{
			if (call.Body["row"] is JsonObject sent)
			{
				PlayerRecord(call.UserId)["leaderboard"] = sent.DeepClone();
			}
			Dictionary<int, JsonObject> players = ((JsonObject)m_state["players"]).ToDictionary(p => int.Parse(p.Key), p => LeaderboardRow(int.Parse(p.Key), (JsonObject)p.Value));
			IEnumerable<JsonNode> rows;
			if ((string)call.Body["board"] == "alliances")
			{
				rows = ((JsonObject)m_state["alliances"]).Select(pair =>
				{
					JsonObject alliance = (JsonObject)pair.Value.DeepClone();
					alliance["rating"] = ((JsonArray)alliance["memberData"]).Sum(m => players.TryGetValue(int.Parse((string)m["userId"]), out JsonObject row) ? Trophies(row) : 0);
					return (JsonNode)alliance;
				}).OrderByDescending(a => (int)a["rating"]);
			}
			else
			{
				rows = players.Values.OrderByDescending(Trophies).ThenBy(r => (int)r["id"]);
			}
			return Reply.Ok(new JsonObject { ["rows"] = new JsonArray(rows.Take(LEADERBOARD_ROWS).ToArray()) });
		}

		// ---------------------------------------------------------------- analytics

		private const int ANALYTICS_KEPT = 500;

		/// <summary>
		/// analytics?...: an event the game sends as its query; the last ones are kept.
		/// </summary>
		private Reply Analytics(Call call)
		{
			JsonArray events = m_state["analytics"] as JsonArray;
			if (events == null)
			{
				m_state["analytics"] = events = new JsonArray();
			}
			JsonObject sent = new JsonObject();
			foreach (KeyValuePair<string, string> pair in call.Query)
			{
				sent[pair.Key] = pair.Value;
			}
			events.Add(sent);
			while (events.Count > ANALYTICS_KEPT)
			{
				events.RemoveAt(0);
			}
			return Reply.Ok();
		}
	}
}
