/// <summary>
/// Debris on the map; it keeps no state of its own, so Reset has nothing to clear.
/// </summary>
public class DebrisHelper
{
	private EntityController ec;

	public DebrisHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}
}
