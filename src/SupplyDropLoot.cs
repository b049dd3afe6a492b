/*
 * Holds the items of one supply drop plus its event hash, id, age, end date and emissary flag,
 * built either from a saved dictionary or from emissary server data. Both loaders fill only the
 * fields whose keys are present and then add every listed item through AddLootItem.
 */
using System;
using System.Collections.Generic;

public class SupplyDropLoot
{
	public string eventHash;
	public List<LootItem> loot;
	public double endDate;
	public string id;
	public bool isEmissary;
	public int age;

	public SupplyDropLoot()
	{
		// The list exists from construction, so AddLootItem works on any instance.
		loot = new List<LootItem>();
	}

	public void AddLootItem(LootItem lootItem)
	{
		loot.Add(lootItem);
	}

	public void SetExpirationDate(double date)
	{
		endDate = date;
	}

	public static SupplyDropLoot LoadObject(Dictionary<string, object> obj)
	{
		SupplyDropLoot supplyDropLoot = new SupplyDropLoot();

		if (obj.ContainsKey("eventHash"))
		{
			supplyDropLoot.eventHash = Convert.ToString(obj["eventHash"]);
		}

		if (obj.ContainsKey("endDate"))
		{
			supplyDropLoot.endDate = Convert.ToDouble(obj["endDate"]);
		}

		if (obj.ContainsKey("id"))
		{
			supplyDropLoot.id = Convert.ToString(obj["id"]);
		}
		if (obj.ContainsKey("isEmissary"))
		{
			supplyDropLoot.isEmissary = Convert.ToBoolean(obj["isEmissary"]);
		}

		if (obj.ContainsKey("age"))
		{
			supplyDropLoot.age = Convert.ToInt32(obj["age"]);
		}

		// The loot key must be present and hold an array of dictionaries; items come from
		// LootItem.GetFromBlob here but from LootItem.GetFromServer in the emissary loader.
		Dictionary<string, object>[] loot = obj["loot"] as Dictionary<string, object>[];

		foreach (Dictionary<string, object> item in loot)
		{
			LootItem lootItem = LootItem.GetFromBlob(item);
			supplyDropLoot.AddLootItem(lootItem);
		}

		return supplyDropLoot;
	}

	public static SupplyDropLoot LoadFromEmissaryServer(Dictionary<string, object> data)
	{
		SupplyDropLoot supplyDropLoot = new SupplyDropLoot();
		// Emissary data sets no event hash or end date, so those stay null and 0.
		supplyDropLoot.isEmissary = true;

		if (data.ContainsKey("id"))
		{
			supplyDropLoot.id = Convert.ToString(data["id"]);
		}

		if (data.ContainsKey("age"))
		{
			supplyDropLoot.age = Convert.ToInt32(data["age"]);
		}


		Dictionary<string, object>[] loot = data["items"] as Dictionary<string, object>[];

		foreach (Dictionary<string, object> item in loot)
		{
			LootItem lootItem = LootItem.GetFromServer(item);
			supplyDropLoot.AddLootItem(lootItem);
		}

		return supplyDropLoot;
	}
}
