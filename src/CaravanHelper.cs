/// <summary>
/// A trade caravan parked at a harvesting building. In battle the loot it carries stands in for the
/// building's own: one lootable amount of the building's resource, set when the battle starts.
/// </summary>
public class CaravanHelper
{
	private EntityController ec;

	private int m_lootable;

	public CaravanHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_lootable = 0;
	}

	public void InitLootable(int amount)
	{
		m_lootable = amount;
	}

	public int GetAvailableBattleResources(TagEnum type)
	{
		return type == ec.GetHarvestResourceType() ? m_lootable : 0;
	}

	public void StealResource(TagEnum type, int amount)
	{
		if (type == ec.GetHarvestResourceType())
		{
			m_lootable -= amount;
		}
	}
}
