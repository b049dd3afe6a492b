using System.Collections.Generic;

/// <summary>
/// The loot an alliance has taken in a world war, kept on the war map: amounts by resource, with
/// rubies among them.
/// </summary>
public class WorldWarLootHelper
{
	private EntityController ec;

	private Dictionary<TagEnum, int> m_loot = new Dictionary<TagEnum, int>();

	public WorldWarLootHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void AddLoot(TagEnum key, int amount)
	{
		int current;
		m_loot.TryGetValue(key, out current);
		m_loot[key] = current + amount;
	}

	public int GetLoot(TagEnum key)
	{
		int amount;
		return m_loot.TryGetValue(key, out amount) ? amount : 0;
	}

	public bool HasResources()
	{
		foreach (int amount in m_loot.Values)
		{
			if (amount > 0)
			{
				return true;
			}
		}
		return false;
	}

	public bool HasRubies()
	{
		return GetLoot(TagEnum.RUBIES) > 0;
	}

	public bool CanHarvest()
	{
		return HasResources();
	}

	public void OnRemovedFromSimulation()
	{
		m_loot.Clear();
	}
}
