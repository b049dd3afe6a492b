/*
 * Holds, for each war chest id, a table from player age to loot table name. Only GetByXml fills
 * this map, and both lookup methods assume it exists.
 */
using System.Collections.Generic;

public class WorldWarChestLootConfig
{
	public const string WAR_CHEST_ID_CADET = "cadet";
	public const string WAR_CHEST_ID_COMBATANT = "combatant";
	public const string WAR_CHEST_ID_CONQUEROR = "conqueror";
	
	// Distribute rewards by age
	private Dictionary<string, Dictionary<int, string>> m_warChests;
	
	public WorldWarChestLootConfig()
	{
		
	}

	/// <summary>
	/// Returns one loot table per chest, in dictionary enumeration order. If any chest lacks an
	/// entry for playerAge, the whole call throws KeyNotFoundException.
	/// </summary>
	public List<string> GetAllWarChestLootTableByAge(int playerAge)
	{
		List<string> ret =  new List<string>();
		
		foreach(KeyValuePair<string, Dictionary<int, string>> entry in m_warChests)
		{
			ret.Add(GetWarChestLootTable(entry.Key, playerAge));
		}
		return ret;
	}
	
	public string GetWarChestLootTable(string warChestId, int playerAge)
	{
		return m_warChests[warChestId][playerAge];
	}

	public static WorldWarChestLootConfig GetByXml(BXmlNode node)
	{
		WorldWarChestLootConfig prefs = new WorldWarChestLootConfig();
		prefs.m_warChests = new Dictionary<string, Dictionary<int, string>>();
	
		foreach(BXmlNode warChestNode in node.FindChildren("warChest"))
		{
			string id = Util.BXmlString(warChestNode, "id", "noId");
			Dictionary<int, string> levelConfig = new Dictionary<int, string>();
	
			foreach(BXmlNode configNode in warChestNode.FindChildren("config"))
			{
				int level = Util.BXmlInt(configNode, "level", 0);
				string lootTable = Util.BXmlString(configNode, "reward", "noLootTable");
	
				// Add throws on a repeated level within one chest, and a config without a level is
				// keyed under the 0 passed as default.
				levelConfig.Add(level, lootTable);
			}
	
			// Two warChest nodes with the same id also throw here, including two that both fall
			// back to "noId".
			prefs.m_warChests.Add(id, levelConfig);
		}
		return prefs;
	}
}
