/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class WorldWarPlanHelper
{
	private EntityController ec;

	public WorldWarPlanHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
