using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts huntable animals on the map: the spawner's max huntable stat, raised by the player's
/// boost_more_animals, is how many it keeps, and each new animal goes to a free spot near it.
/// </summary>
public class HuntableSpawnerHelper
{
	private EntityController ec;

	public HuntableSpawnerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}

	public int MaxAnimals()
	{
		return ec.m_maxStats.Get(TagEnum.huntable) + ec.pm.GetTotalStat(TagEnum.boost_more_animals);
	}

	public EntityController SpawnAnimal(TagEnum animal)
	{
		Vector3 position;
		if (!Util.FindSpotAround(ec, out position, new List<TagEnum> { TagEnum.building, TagEnum.wall, TagEnum.trap, TagEnum.huntable, TagEnum.debris }, new List<TagEnum>()))
		{
			return null;
		}
		EntityController spawned = GameObjectFactory.CreateEntityByConfig(animal, ec.pm);
		spawned.UpdatePositionAndWorldGrid(position);
		Main.GetInstance().AddToSimulation(spawned);
		Main.GetInstance().UpdateEntity(spawned);
		return spawned;
	}
}
