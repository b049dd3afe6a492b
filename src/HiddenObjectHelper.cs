/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class HiddenObjectHelper
{
	private EntityController ec;

	public HiddenObjectHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
