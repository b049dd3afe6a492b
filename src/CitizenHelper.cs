/// <summary>
/// A walking citizen; it keeps no state between uses, so Reset has nothing to clear.
/// </summary>
public class CitizenHelper
{
	private EntityController ec;

	public CitizenHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}
}
