using System.Collections.Generic;

/// <summary>
/// The archive keeps the player's consumable items (up to its consumable_limit of each). Tapping it
/// opens the inventory while it holds anything, and an item of a given level can only be used once
/// the archive has reached that level.
/// </summary>
public class ArchiveHelper
{
	private EntityController ec;

	public ArchiveHelper(EntityController ec)
	{
		this.ec = ec;
	}

	/// <summary>
	/// Items of level N need an archive of level N; items without a level need level 1.
	/// </summary>
	public static int GetLevelRequiredForConsumable(TagEnum id, int level)
	{
		return level < 1 ? 1 : level;
	}

	public bool CanUseConsumable(TagEnum id, int level)
	{
		return ec.GetLevel() >= GetLevelRequiredForConsumable(id, level);
	}

	private bool HasItems()
	{
		foreach (KeyValuePair<Consumable, int> item in Main.GetInstance().player.GetArchiveInventory())
		{
			if (item.Value > 0)
			{
				return true;
			}
		}
		return false;
	}

	public bool CanHarvest()
	{
		return HasItems();
	}

	public bool ShouldHarvestOnTap()
	{
		return HasItems();
	}

	public void DoHarvest()
	{
		WinMgr.GetInstance().ShowArchiveInventoryWin(ec);
	}

	public void OnRemovedFromSimulation()
	{
	}
}
