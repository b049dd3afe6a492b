// Stand-in for the game's server: the troop spells of the player's stronghold (the "stronghold" part of his server data model), those he holds and those on his troop tray.
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServerStub
{
	public partial class GameServer
	{
		/// <summary>
		/// The stronghold's tray requests: "add" takes one of the requested spell ("tag!level") from those held
		/// ("spells", tag to count) onto the tray ("active"), "remove" puts one from the tray back.
		/// </summary>
		private static void MoveTroopSpell(JsonObject part, JsonObject request)
		{
			string action = (string)request["action"];
			if (action != "add" && action != "remove")
			{
				return;
			}
			string spell = ((string)request["requestedName"]).Split('!')[0];
			string from = action == "add" ? "spells" : "active";
			if (part[from]?[spell] != null)
			{
				AddTroopSpell(part, from, spell, -1);
				AddTroopSpell(part, action == "add" ? "active" : "spells", spell, 1);
			}
		}

		/// <summary>
		/// A config spell that the player gets from the server (a merchant's trade) joins the spells his stronghold holds.
		/// </summary>
		private void GiveTroopSpell(int userId, string spell, int amount)
		{
			if (!ConfigElements("spells").Elements("spell").Any(s => (string)s.Attribute("name") == spell))
			{
				return;
			}
			JsonObject blobs = (JsonObject)PlayerRecord(userId)["blobs"];
			if (!(blobs["ServerDataModel"] is JsonObject))
			{
				blobs["ServerDataModel"] = new JsonObject();
			}
			JsonObject model = (JsonObject)blobs["ServerDataModel"];
			if (!(model["stronghold"] is JsonObject))
			{
				model["stronghold"] = new JsonObject();
			}
			AddTroopSpell((JsonObject)model["stronghold"], "spells", spell, amount);
		}

		/// <summary>
		/// Adds to a spell's count in the part's list; a spell none are left of leaves the list.
		/// </summary>
		private static void AddTroopSpell(JsonObject part, string list, string spell, int amount)
		{
			if (!(part[list] is JsonObject))
			{
				part[list] = new JsonObject();
			}
			JsonObject counts = (JsonObject)part[list];
			int count = (counts[spell] != null ? (int)counts[spell] : 0) + amount;
			if (count > 0)
			{
				counts[spell] = count;
			}
			else
			{
				counts.Remove(spell);
			}
		}
	}
}
