/// <summary>
/// A house. The citizens it gives the player come with its level's player deltas; a config
/// override, when set, names how many citizens the house holds instead. Leaving the map sends the
/// house's walking citizens away with it.
/// </summary>
public class CitizenHomeHelper
{
	private EntityController ec;

	public CitizenHomeHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public CitizenHomeHelperConfig Config()
	{
		return ec.c.citizenHomeHelperConfig;
	}

	public int GetNumCitizens()
	{
		int overrideAmount = Config().citizenOverrideAmount;
		return overrideAmount > 0 ? overrideAmount : ec.m_stats.Get(TagEnum.BUILDERS);
	}

	public void OnRemovedFromSimulation()
	{
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
	}

	public void Reset()
	{
	}
}
