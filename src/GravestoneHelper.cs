/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class GravestoneHelper
{
	private EntityController ec;

	public GravestoneHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
