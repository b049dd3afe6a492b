/// <summary>
/// Created for an entity whose config carries this helper's section; the code reads nothing else from it.
/// </summary>
public class TestHelper
{
	private EntityController ec;

	public TestHelper(EntityController ec)
	{
		this.ec = ec;
	}
}
