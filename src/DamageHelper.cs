/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class DamageHelper
{
	private EntityController ec;

	public DamageHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
