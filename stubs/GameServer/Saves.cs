// Stand-in for the game's server: the player's server data model as it comes back at log-in (servermodel), and the museum's artifacts as they were kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	public partial class GameServer
	{
		// The inventory's size before any increase, as the client starts it.
		private const int MUSEUM_INVENTORY_CAP = 20;

		/// <summary>
		/// What the client's ServerModel.LoadData reads at log-in: the university's research, the expedition slots
		/// and the museum, so the jobs under way and the crafted artifacts are there again after a restart.
		/// </summary>
		private JsonObject ServerModel(int userId)
		{
			return new JsonObject
			{
				["university"] = BlobPart(userId, "university"),
				["expeditionSlots"] = Expeditions(userId)["slots"].DeepClone(),
				["museum"] = Museum(userId),
				["travelingMerchant"] = TravelingMerchant(userId),
			};
		}

		/// <summary>
		/// The museum as MuseumData.LoadData reads it: the inventory's size, the last harvest, and the kept artifacts
		/// (each the JSON text of its ints) in the inventory or on display.
		/// </summary>
		private JsonObject Museum(int userId)
		{
			JsonObject player = PlayerRecord(userId);
			JsonObject artifacts = player["artifacts"] as JsonObject ?? new JsonObject();
			HashSet<string> shown = new HashSet<string>(ShownArtifacts(player).Select(id => id.ToString()));
			JsonArray inventory = new JsonArray();
			JsonArray active = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> artifact in artifacts)
			{
				(shown.Contains(artifact.Key) ? active : inventory).Add(artifact.Value.ToJsonString());
			}
			return new JsonObject
			{
				["invCap"] = player["museumInventoryCap"] != null ? (int)player["museumInventoryCap"] : MUSEUM_INVENTORY_CAP,
				["lastHarvest"] = player["museumLastHarvest"] != null ? (double)player["museumLastHarvest"] : 0,
				["artInv"] = inventory,
				["artAct"] = active,
			};
		}

		private static JsonArray ShownArtifacts(JsonObject player)
		{
			if (player["museumShown"] == null)
			{
				player["museumShown"] = new JsonArray();
			}
			return (JsonArray)player["museumShown"];
		}

		/// <summary>
		/// Keeps what the museum's windows change: an artifact put on display (in place of another), taken off it,
		/// or broken down, the inventory made larger by the config's step up to its most, and the last harvest (the
		/// museum's level-up and harvest both start its fragments from now).
		/// </summary>
		private Reply MuseumCall(Call call, string action)
		{
			JsonObject player = PlayerRecord(call.UserId);
			JsonArray shown = ShownArtifacts(player);
			switch (action)
			{
			case "assign":
				Unshow(shown, (int)call.Body["oldArtifactId"]);
				shown.Add((int)call.Body["artifactId"]);
				break;
			case "unassign":
				Unshow(shown, (int)call.Body["artifactId"]);
				break;
			case "breakdown":
				foreach (JsonNode id in (call.Body["artifactIds"] as JsonArray) ?? new JsonArray())
				{
					(player["artifacts"] as JsonObject)?.Remove(id.ToString());
					Unshow(shown, (int)id);
				}
				break;
			case "artifactIncreaseCap":
				System.Xml.Linq.XElement craft = ConfigElements("craftConfig").First();
				int cap = player["museumInventoryCap"] != null ? (int)player["museumInventoryCap"] : MUSEUM_INVENTORY_CAP;
				player["museumInventoryCap"] = Math.Min((int)craft.Attribute("maxInventoryCap"), cap + (int)craft.Attribute("inventoryUpgradeAmount"));
				break;
			case "museumUpgrade":
			case "museumHarvest":
				player["museumLastHarvest"] = Now();
				break;
			}
			return Reply.Ok();
		}

		private static void Unshow(JsonArray shown, int artifactId)
		{
			foreach (JsonNode id in shown.Where(id => (int)id == artifactId).ToList())
			{
				shown.Remove(id);
			}
		}
	}
}
