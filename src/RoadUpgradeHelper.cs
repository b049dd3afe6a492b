/// <summary>
/// Roads upgrade as one network: one road carries the upgrade job and every road answers for it.
/// </summary>
public class RoadUpgradeHelper
{
	private EntityController ec;

	public RoadUpgradeHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}

	/// <summary>
	/// The road that runs the network upgrade, or null when none is upgrading.
	/// </summary>
	public EntityController GetUpgradingRoad()
	{
		foreach (EntityController road in Main.GetInstance().tagQuery.Get(TagEnum.road))
		{
			if (road.IsUpgrading())
			{
				return road;
			}
		}
		return null;
	}

	public bool IsRoadNetworkUpgrading()
	{
		return GetUpgradingRoad() != null;
	}
}
