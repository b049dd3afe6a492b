/*
 * Builds a supply drop event from a server dictionary: the active window, respawn rate, a cap on
 * drops, the loot table and the art used to show the drop. Every key is optional, so a missing key
 * leaves that field at its default. maxSupplyDrops is kept in a FuzzedInt rather than a plain int,
 * using coefficients shared by all instances.
 */
using System;
using System.Collections.Generic;

//
//
// supply drops seem to be comprised of these specific components:
//
// - defining the time range when the drops are allowed to spawn
// - defining the probabilities for the contents of the drop
//

public class SupplyDropEventConfig
{
	const int FAKE_RANDOM = 123456789;
	const uint XOR1 = 361476696;
	const uint XOR2 = 3801050048;
	
	/// <summary>
	/// Static and passed by ref to every FuzzedInt read and write of maxSupplyDrops, so all configs
	/// share one set of coefficients.
	/// </summary>
	public static FuzzingCoefficients supplyDropSpawnCoefficients = new FuzzingCoefficients()
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2,
	};	


	public DateTime startDate;
	public DateTime endDate;
	public string dataHash;
	
	public string lootTableId;
	public double respawnRateSeconds;
	public string title;
	
	// obfuscated a maxSupplyDrops
	FuzzedInt fuzzedMaxSupplyDrops;
    /// <summary>
    /// Setting creates a new FuzzedInt from the value; getting reads it back through Get with the
    /// same coefficients.
    /// </summary>
    public int maxSupplyDrops
    {
        get { return fuzzedMaxSupplyDrops.Get(ref supplyDropSpawnCoefficients); }
        set { fuzzedMaxSupplyDrops = FuzzedInt.Create(ref supplyDropSpawnCoefficients, value); }
    }


	// once we have the drop, it's time display it and let the player do something




	
	public string artTag;
	public string sprite;
	public string guitarPick;
	
	public string boxBaseSprite;
	public string boxTopOpen;
	public string boxTopClosed;

	public string actionIcon;
	


	public static SupplyDropEventConfig GetByServer(Dictionary<string, object> data)
	{
		var config = new SupplyDropEventConfig();

		object value;

		if (data.TryGetValue("dataHash", out value))
		{
			config.dataHash = Convert.ToString(value);
		}
		if (data.TryGetValue("start", out value))
		{
			// Timestamps are milliseconds after Main.epochStart, so 60000 gives one minute past
			// it; Convert.ToInt64 accepts any numeric value or numeric string.
			config.startDate = Main.epochStart.AddMilliseconds( Convert.ToInt64(value) );
		}
		if (data.TryGetValue("end", out value))
		{
			config.endDate = Main.epochStart.AddMilliseconds( Convert.ToInt64(value) );
		}

		if (data.TryGetValue("spawnFrequency", out value))
		{
			// The server's spawnFrequency is stored as seconds between respawns.
			config.respawnRateSeconds = Convert.ToDouble( value );
		}

		if (data.TryGetValue("title", out value))
		{
			config.title = Convert.ToString(value);
		}
		if (data.TryGetValue("max", out value))
		{
			// Assigning through the property stores the cap in the FuzzedInt field.
			config.maxSupplyDrops = Convert.ToInt32(value);
		}

		if (data.TryGetValue("lootTableId", out value))
		{
			config.lootTableId = Convert.ToString(value);
		}
		if (data.TryGetValue("artTag", out value))
		{
			config.artTag = Convert.ToString(value);
		}
		if (data.TryGetValue("sprite", out value))
		{
			config.sprite = Convert.ToString(value);
		}
		if (data.TryGetValue("guitarPick", out value))
		{
			config.guitarPick = Convert.ToString(value);
		}
		
		if (data.TryGetValue("boxBaseSprite", out value))
		{
			config.boxBaseSprite = Convert.ToString(value);
		}
		if (data.TryGetValue("boxTopOpen", out value))
		{
			config.boxTopOpen = Convert.ToString(value);
		}
		if (data.TryGetValue("boxTopClosed", out value))
		{
			config.boxTopClosed = Convert.ToString(value);
		}

		// The server key hudIcon fills actionIcon.
		if (data.TryGetValue("hudIcon", out value))
		{
			config.actionIcon = Convert.ToString(value);
		}

		return config;
	}
}
