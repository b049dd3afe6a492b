/*
 * Keeps, for one road entity, a running and an initial lootable amount per resource type for the
 * current battle. InitLootable sets both to the same value and accepts any type. StealResource
 * lowers only the running amount and does nothing for a type never set. Both getters return 0 for
 * a missing type, and Reset clears both maps.
 */
using System.Collections.Generic;

/// <summary>
/// Loot lying on a road in battle: lootable amounts by resource, set when the battle starts.
/// </summary>
public class RoadLootHelper
{
	protected EntityController ec;

	private Dictionary<TagEnum, int> m_lootable = new Dictionary<TagEnum, int>();

	private Dictionary<TagEnum, int> m_initialLootable = new Dictionary<TagEnum, int>();

	public RoadLootHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_lootable.Clear();
		m_initialLootable.Clear();
	}

	public void InitLootable(TagEnum type, int amount)
	{
		m_lootable[type] = amount;
		m_initialLootable[type] = amount;
	}

	public int GetAvailableBattleResources(TagEnum type)
	{
		int amount;
		return m_lootable.TryGetValue(type, out amount) ? amount : 0;
	}

	public int GetInitialBattleResourcesAvailable(TagEnum type)
	{
		int amount;
		return m_initialLootable.TryGetValue(type, out amount) ? amount : 0;
	}

	public void StealResource(TagEnum type, int amount)
	{
		if (m_lootable.ContainsKey(type))
		{
			m_lootable[type] -= amount;
		}
	}
}
