/// <summary>
/// Has only an empty constructor and holds no state or behavior.
/// </summary>
public class ClanMgr
{
	public ClanMgr()
	{
	}
}
