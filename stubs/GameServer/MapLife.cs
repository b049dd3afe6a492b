// Stand-in for the game server's part in the home map's life: the supply drop event and its drops, the player's league, finished world wars.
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
		private const string SUPPLY_DROP_EVENT = "supply_drop_1";

		private const string SUPPLY_DROP_LOOT = "supply_drop_loot";

		private const double SUPPLY_DROP_EVERY_SEC = 60 * 60;

		/// <summary>
		/// The supply drop event this server runs, as the client reads it at log-in: a drop every hour, at most three
		/// on a base, from the server's start for a year (times in milliseconds since 1970).
		/// </summary>
		private JsonObject SupplyDropEvent()
		{
			if (m_state["supplyDropEventStart"] == null)
			{
				m_state["supplyDropEventStart"] = Now();
			}
			double start = (double)m_state["supplyDropEventStart"];
			return new JsonObject
			{
				["dataHash"] = SUPPLY_DROP_EVENT,
				["start"] = (long)(start * 1000),
				["end"] = (long)((start + 365 * 24 * 60 * 60) * 1000),
				["spawnFrequency"] = SUPPLY_DROP_EVERY_SEC,
				["max"] = 3,
				["title"] = "Supply Drop",
				["lootTableId"] = SUPPLY_DROP_LOOT,
				["hudIcon"] = "supplydrop",
			};
		}

		/// <summary>
		/// What the log-in gives beside the model: the player's league, the config's division that holds the rating
		/// of his status (a new player, who has won none yet, is in no league), and the supply drop event.
		/// </summary>
		private void MapLifeLogin(JsonObject player, Reply reply)
		{
			JsonNode status = player["blobs"]["PlayerStatusModel"] as JsonObject;
			int rating = status?["rating"] != null ? (int)double.Parse(status["rating"].ToString(), System.Globalization.CultureInfo.InvariantCulture) : 0;
			foreach (XElement league in ConfigElements("leagues").SelectMany(l => l.Elements("league")))
			{
				foreach (XElement division in league.Elements("division"))
				{
					if (rating > 0 && (int?)division.Attribute("minRating") <= rating && rating <= ((int?)division.Attribute("maxRating") ?? int.MaxValue))
					{
						reply.Data["m_league"] = new JsonObject { ["id"] = (int)league.Attribute("id"), ["division"] = (int)division.Attribute("number"), ["season"] = 1 };
					}
				}
			}
			reply.Extra["supplyDropEvent"] = SupplyDropEvent();
		}

		/// <summary>
		/// The drops the player has not been given yet: a player who never had one gets one now, then one more each
		/// time the event's spawn time has passed since the last. Each drop is kept until it is claimed.
		/// </summary>
		private Reply SupplyDrops(Call call)
		{
			JsonObject player = PlayerRecord(call.UserId);
			if ((string)call.Body["eventHash"] != SUPPLY_DROP_EVENT)
			{
				return Reply.Ok(new JsonObject { ["last_drop"] = null, ["drops"] = new JsonArray() });
			}
			JsonObject drops = player["supplyDrops"] as JsonObject;
			if (drops == null)
			{
				drops = new JsonObject { ["claimable"] = new JsonObject() };
				player["supplyDrops"] = drops;
			}
			JsonArray given = new JsonArray();
			if (drops["last"] == null || Now() - (double)drops["last"] >= SUPPLY_DROP_EVERY_SEC)
			{
				drops["last"] = Now();
				string id = NextId("nextSupplyDropId", 1).ToString();
				JsonObject drop = new JsonObject { ["id"] = id, ["items"] = RollLoot(LootTable(SUPPLY_DROP_LOOT)) };
				drops["claimable"][id] = drop.DeepClone();
				given.Add(drop);
			}
			return Reply.Ok(new JsonObject { ["last_drop"] = (long)((double)drops["last"] * 1000), ["drops"] = given });
		}

		/// <summary>
		/// loot/supplydrop: a supply drop is claimed once (an unknown or claimed one is refused).
		/// </summary>
		private Reply ClaimSupplyDrop(Call call)
		{
			JsonObject claimable = PlayerRecord(call.UserId)["supplyDrops"]?["claimable"] as JsonObject;
			string id = (string)call.Body["supplyDropId"];
			return claimable == null || id == null || !claimable.Remove(id) ? Reply.Fail(404, "no such supply drop") : Reply.Ok();
		}

		/// <summary>
		/// A war whose battle day is over is finished: it goes into the history of each side, newest first, and the
		/// alliance is out of war.
		/// </summary>
		private void EndFinishedWars()
		{
			List<JsonObject> alliances = ((JsonObject)m_state["alliances"]).Select(p => (JsonObject)p.Value).ToList();
			List<JsonObject> finished = alliances.Where(a => a["war"]?["battleDayEnd"] != null && Now() >= (double)a["war"]["battleDayEnd"]).ToList();
			foreach (JsonObject alliance in finished)
			{
				JsonObject war = (JsonObject)alliance["war"];
				JsonObject enemy = finished.FirstOrDefault(a => a != alliance && (int)a["war"]["warId"] == (int)war["warId"]);
				JsonArray history = alliance["warHistory"] as JsonArray ?? new JsonArray();
				history.Insert(0, new JsonObject
				{
					["battleTime"] = (double)war["battleDayEnd"],
					["goodAllianceTitle"] = AllianceName(alliance),
					["goodAllianceCrest"] = (int?)alliance["crest"] ?? 0,
					["goodAllianceStars"] = ((JsonArray)war["goodGuys"]).Sum(d => (int)d["stars"]),
					["goodAllianceMemberCount"] = ((JsonArray)war["goodGuys"]).Count,
					["goodAllianceLevel"] = (int?)alliance["level"] ?? 1,
					["badAllianceTitle"] = enemy != null ? AllianceName(enemy) : string.Empty,
					["badAllianceCrest"] = (int?)enemy?["crest"] ?? 0,
					["badAllianceStars"] = ((JsonArray)war["badGuys"]).Sum(d => (int)d["stars"]),
					["badAllianceMemberCount"] = ((JsonArray)war["badGuys"]).Count,
					["badAllianceLevel"] = (int?)enemy?["level"] ?? 1,
				});
				alliance["warHistory"] = history;
			}
			foreach (JsonObject alliance in finished)
			{
				alliance["war"] = new JsonObject { ["warId"] = -1, ["state"] = "NONE" };
			}
		}

		private static string AllianceName(JsonNode alliance)
		{
			return alliance["name64"] != null ? Encoding.UTF8.GetString(Convert.FromBase64String((string)alliance["name64"])) : string.Empty;
		}

		private Reply WorldWarHistory(Call call)
		{
			EndFinishedWars();
			JsonNode alliance = m_state["alliances"][((int)call.Body["allianceId"]).ToString()];
			return Reply.Ok(new JsonObject { ["history"] = alliance?["warHistory"]?.DeepClone() ?? new JsonArray() });
		}
	}
}
