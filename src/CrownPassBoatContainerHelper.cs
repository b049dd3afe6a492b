/// <summary>
/// Drives the container's first group object, the boat: it adds the boat to simulation with the
/// container and ticks it each FixedUpdate.
/// </summary>
public class CrownPassBoatContainerHelper
{
	private EntityController ec;
	private EntityController crownBoat;

	public CrownPassBoatContainerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnAddedToSimulation()
	{
		crownBoat = ec.GetGroupObjects()[0];
		crownBoat.OnAddedToSimulation();
	}

	public void FixedUpdate()
	{
		crownBoat.SimTick();
	}
}
