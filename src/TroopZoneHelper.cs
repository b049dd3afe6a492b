/// <summary>
/// An object that keeps attackers from dropping troops around it: its config gives the size of the
/// zone, whether it adds to the no-troops zone and whether the object itself is shown.
/// </summary>
public class TroopZoneHelper
{
	private EntityController ec;

	public TroopZoneHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public TroopZoneHelperConfig Config()
	{
		return ec.c.troopZoneHelperConfig;
	}

	public void OnAddedToSimulation()
	{
		if (!Config().isVisibleObject)
		{
			ec.display.Hide();
		}
	}
}
