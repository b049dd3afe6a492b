/// <summary>
/// The building whose completion lets the player choose a nation: once it is built and while no
/// nation is chosen, it is "selecting", and finishing it at once opens the nation choice.
/// </summary>
public class NationSelecterHelper
{
	private EntityController ec;

	public NationSelecterHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
	}

	public bool IsSelectingNation()
	{
		return ec.GetLevel() > 0 && !ec.pm.HasSelectedNation();
	}

	public void OnInstantUpgrade()
	{
		if (IsSelectingNation() && Main.GetInstance().IsAtPeacefulHome())
		{
			WinMgr.GetInstance().SetActiveAnimated(WinMgr.GetInstance().nationSelectWin.gameObject, true);
		}
	}
}
