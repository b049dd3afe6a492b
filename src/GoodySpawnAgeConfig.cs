using System.Collections.Generic;

/// <summary>
/// A goody spawner's settings for one age: respawn time in seconds, the cap on all goodies, and the
/// goodies it picks from.
/// </summary>
public class GoodySpawnAgeConfig
{
	public int respawnTime;

	public int totalMax;

	public List<GoodySpawnConfig> goodyConfigs;
}
