// Stand-in for the game's server: the traveling merchant's visits and trades, and the crown passes on sale, dealt from the shipped config.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServerStub
{
	public partial class GameServer
	{
		/// <summary>
		/// An element's attributes as JSON: numbers as numbers, true/false as booleans, the rest as text.
		/// </summary>
		private static JsonObject Attributes(XElement element)
		{
			JsonObject json = new JsonObject();
			foreach (XAttribute attribute in element.Attributes())
			{
				int number;
				bool flag;
				if (int.TryParse(attribute.Value, out number))
				{
					json[attribute.Name.LocalName] = number;
				}
				else if (bool.TryParse(attribute.Value, out flag))
				{
					json[attribute.Name.LocalName] = flag;
				}
				else
				{
					json[attribute.Name.LocalName] = attribute.Value;
				}
			}
			return json;
		}

		/// <summary>
		/// The merchant comes for the config's hours at a time (travelingMerchant hours), each visit with the config's
		/// stock (the items of every travelingMerchant section, by slot); what the player bought of it is kept with the
		/// player for the visit. Null when the config has none.
		/// </summary>
		private JsonObject TravelingMerchant(int userId)
		{
			XElement stock = ConfigElements("travelingMerchant").FirstOrDefault(s => s.Attribute("hours") != null);
			if (stock == null)
			{
				return null;
			}
			long visitMs = (long)((double)stock.Attribute("hours") * 3600 * 1000);
			long visit = (long)(Now() * 1000) / visitMs;
			JsonObject bought = MerchantPurchases(userId, "visit_" + visit);
			JsonArray items = new JsonArray();
			foreach (XElement element in ConfigElements("travelingMerchant").SelectMany(s => s.Elements("item")).OrderBy(i => (int)i.Attribute("slotId")))
			{
				JsonObject item = Attributes(element);
				JsonNode count = bought[item["slotId"].ToString()];
				item["numPurchased"] = count != null ? (int)count : 0;
				items.Add(item);
			}
			return new JsonObject { ["hash"] = "visit_" + visit, ["endDate"] = (visit + 1) * visitMs, ["saleItems"] = items };
		}

		/// <summary>
		/// What the player bought of the visit (slot to count); a new visit starts with nothing bought.
		/// </summary>
		private JsonObject MerchantPurchases(int userId, string hash)
		{
			JsonObject player = PlayerRecord(userId);
			if ((string)player["merchant"]?["hash"] != hash)
			{
				player["merchant"] = new JsonObject { ["hash"] = hash, ["bought"] = new JsonObject() };
			}
			return (JsonObject)player["merchant"]["bought"];
		}

		/// <summary>
		/// A trade of the visit's slot: refused for a slot the merchant doesn't have or has sold out to the player. A spell
		/// traded goes into the player's stronghold.
		/// </summary>
		private Reply MerchantPurchase(Call call)
		{
			JsonObject merchant = TravelingMerchant(call.UserId);
			string slot = call.Body["slot"]?.ToString();
			JsonNode item = ((JsonArray)merchant?["saleItems"])?.FirstOrDefault(i => i["slotId"].ToString() == slot);
			if (item == null)
			{
				return Reply.Fail(404, "no such slot");
			}
			int available = item["numAvailable"] != null ? (int)item["numAvailable"] : 0;
			if (available > 0 && (int)item["numPurchased"] >= available)
			{
				return Reply.Fail(400, "sold out");
			}
			MerchantPurchases(call.UserId, (string)merchant["hash"])[slot] = (int)item["numPurchased"] + 1;
			GiveTroopSpell(call.UserId, (string)item["tag"], (int?)item["quantity"] ?? 1);
			return Reply.Ok();
		}

		/// <summary>
		/// The config's crown passes, each on sale for its numDays from the start of its current run, with the items
		/// it gives at once and on each day.
		/// </summary>
		private Reply TreasurePassInfo()
		{
			JsonArray passes = new JsonArray();
			foreach (XElement element in ConfigElements("treasurePasses").SelectMany(p => p.Elements("pass")))
			{
				JsonObject pass = Attributes(element);
				long runMs = (int)pass["numDays"] * 24L * 3600 * 1000;
				long start = (long)(Now() * 1000) / runMs * runMs;
				pass["startDate"] = start;
				pass["endDate"] = start + runMs;
				pass["initialItems"] = new JsonArray(element.Elements("initialItem").Select(i => (JsonNode)Attributes(i)).ToArray());
				pass["itemsPerDay"] = new JsonArray(element.Elements("dayItem").Select(i => (JsonNode)Attributes(i)).ToArray());
				passes.Add(pass);
			}
			return Reply.Ok(new JsonObject { ["treasurePasses"] = passes });
		}
	}
}
