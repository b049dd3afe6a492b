/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class DescriptionHelper
{
	private EntityController ec;

	public DescriptionHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
