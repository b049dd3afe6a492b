/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class AgeDisplayHelper
{
	private EntityController ec;

	public AgeDisplayHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
