using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops goodies on the home map. The config for the player's age gives the respawn time, the most
/// goodies on the map at once, and per goody a weight and its own most; every respawn time one goody
/// is picked by weight among those under their limits and put on a free spot.
/// </summary>
public class GoodySpawnerHelper
{
	private EntityController ec;

	private double m_lastSpawnTime = -1;

	public GoodySpawnerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public GoodySpawnerHelperConfig Config()
	{
		return ec.c.goodySpawnerHelperConfig;
	}

	public void Reset()
	{
		m_lastSpawnTime = -1;
	}

	private GoodySpawnAgeConfig GetAgeConfig()
	{
		int index = Mathf.Clamp(ec.pm.GetAge() - 1, 0, Config().goodiesByAge.Length - 1);
		return Config().goodiesByAge[index];
	}

	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		GoodySpawnAgeConfig ageConfig = GetAgeConfig();
		if (ageConfig == null)
		{
			return;
		}
		if (m_lastSpawnTime < 0)
		{
			m_lastSpawnTime = Main.getTime();
		}
		if (Main.getTime() - m_lastSpawnTime < ageConfig.respawnTime)
		{
			return;
		}
		m_lastSpawnTime = Main.getTime();
		int total = 0;
		List<GoodySpawnConfig> open = new List<GoodySpawnConfig>();
		int totalWeight = 0;
		foreach (GoodySpawnConfig goody in ageConfig.goodyConfigs)
		{
			int count = Main.GetInstance().tagQuery.Get(goody.key).Count;
			total += count;
			if (count < goody.max && goody.weight > 0)
			{
				open.Add(goody);
				totalWeight += goody.weight;
			}
		}
		if (total >= ageConfig.totalMax || totalWeight == 0)
		{
			return;
		}
		int roll = Random.Range(0, totalWeight);
		foreach (GoodySpawnConfig goody in open)
		{
			roll -= goody.weight;
			if (roll < 0)
			{
				Spawn(goody.key);
				return;
			}
		}
	}

	private void Spawn(TagEnum key)
	{
		Vector3 position;
		if (!Util.FindSpotAround(ec, out position, new List<TagEnum> { TagEnum.building, TagEnum.wall, TagEnum.trap, TagEnum.debris }, new List<TagEnum>()))
		{
			return;
		}
		EntityController goody = GameObjectFactory.CreateEntityByConfig(key, ec.pm);
		goody.UpdatePositionAndWorldGrid(position);
		goody.isobody.MarkPositionSafeForPersistence();
		Main.GetInstance().AddToSimulation(goody);
		Main.GetInstance().UpdateEntity(goody);
	}
}
