/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class StashableHelper
{
	private EntityController ec;

	public StashableHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
