/*
 * Builds a per-age table of goody spawn settings from "config" children. Each child holds a
 * respawn time, a total maximum and weighted "goody" entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoodySpawnerHelperConfig
{
	public GoodySpawnAgeConfig[] goodiesByAge;

	public GoodySpawnerHelperConfig(BXmlNode config)
	{
		// Ages with no "config" child leave a null slot.
		goodiesByAge = new GoodySpawnAgeConfig[GlobalVars.NUM_AGES];
		foreach (BXmlNode item in config.FindChildren("config"))
		{
			int num = Util.BXmlInt(item, "age", 0);
			// Age is 1-based, so age 1 fills slot 0. A missing age reads as 0, gives index -1 and
			// throws, and a repeated age replaces the earlier entry.
			goodiesByAge[num - 1] = new GoodySpawnAgeConfig();
			goodiesByAge[num - 1].respawnTime = Util.BXmlInt(item, "respawnTime", 0);
			goodiesByAge[num - 1].totalMax = Util.BXmlInt(item, "totalMax", 0);
			goodiesByAge[num - 1].goodyConfigs = new List<GoodySpawnConfig>();
			foreach (BXmlNode item2 in item.FindChildren("goody"))
			{
				GoodySpawnConfig goodySpawnConfig = new GoodySpawnConfig();
				goodySpawnConfig.key = Util.BXmlTagEnum(item2, "key", TagEnum.NULL);
				goodySpawnConfig.weight = Util.BXmlInt(item2, "weight", 0);
				goodySpawnConfig.max = Util.BXmlInt(item2, "max", 0);
				goodiesByAge[num - 1].goodyConfigs.Add(goodySpawnConfig);
			}
		}
	}
}
