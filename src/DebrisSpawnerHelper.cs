/// <summary>
/// Marks the spawner that debris on the map comes from; it keeps no state of its own, so Reset has
/// nothing to clear.
/// </summary>
public class DebrisSpawnerHelper
{
	private EntityController ec;

	public DebrisSpawnerHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}
}
