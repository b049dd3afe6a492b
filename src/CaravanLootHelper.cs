/// <summary>
/// Loot carried by a caravan on the map: lootable amounts by resource, set when the battle starts,
/// which attackers take until the caravan is emptied or destroyed.
/// </summary>
public class CaravanLootHelper : RoadLootHelper
{
	public CaravanLootHelper(EntityController ec) : base(ec)
	{
	}

	public bool IsDead()
	{
		return ec.IsDead();
	}
}
