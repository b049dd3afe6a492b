/*
 * Builds a loot table from a server dictionary holding guaranteed items, possible items and a roll
 * count, and can order the possible items by chance.
 */
using System;
using System.Collections.Generic;

public class LootTable
{
	public List<LootItem> guaranteedItems;
	public List<LootItem> possibleItems;
	public int numRolls;
	
	public LootTable()
	{

	}

	// lowest probability holders at the top of the list
	public void SortPossible()
	{
		// Sorts ascending by chance; List.Sort is not stable, so items with equal chance may
		// change their relative order.
		possibleItems.Sort(delegate(LootItem a, LootItem b) 
			{
				return a.chance.CompareTo(b.chance);
			}
		);
	}


	public static LootTable GetFromServer(System.Object obj)
	{
		LootTable lootTable = new LootTable();
		lootTable.guaranteedItems = new List<LootItem>();
		lootTable.possibleItems = new List<LootItem>();

		Dictionary<string, object> dict = (obj as Dictionary<string, object>);

		// The guaranteed and possible keys must both be present; a null or non-array value leaves
		// that list empty.
		Dictionary<string, object>[] guaranteed = dict["guaranteed"] as Dictionary<string, object>[];

		if (guaranteed != null)
		{
			foreach (Dictionary<string, object> item in guaranteed)
			{
				LootItem lootItem = LootItem.GetFromServer(item);
				lootTable.guaranteedItems.Add(lootItem);
			}
		}

		Dictionary<string, object>[] possible = dict["possible"] as Dictionary<string, object>[];

		if (possible != null)
		{
			foreach (Dictionary<string, object> item in possible)
			{
				LootItem lootItem = LootItem.GetFromServer(item);
				lootTable.possibleItems.Add(lootItem);
			}
		}

		if (dict.ContainsKey("numRolls"))
		{
			// numRolls stays 0 when the key is absent.
			lootTable.numRolls = Convert.ToInt32(dict["numRolls"]);
		}

		return lootTable;
	}
}
