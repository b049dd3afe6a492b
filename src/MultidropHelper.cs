/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class MultidropHelper
{
	private EntityController ec;

	public MultidropHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
