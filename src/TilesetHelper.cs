/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class TilesetHelper
{
	private EntityController ec;

	public TilesetHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
