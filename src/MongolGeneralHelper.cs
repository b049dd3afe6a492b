/// <summary>
/// The event building that holds one Mongol general for defense: the general set active here
/// answers attackers within the config's aggro range.
/// </summary>
public class MongolGeneralHelper
{
	private EntityController ec;

	private TagEnum m_activeGeneral = TagEnum.NULL;

	private bool m_lockdown;

	private double m_lockdownEnd;

	public MongolGeneralHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public MongolGeneralHelperConfig Config()
	{
		return ec.c.mongolGeneralHelperConfig;
	}

	public void Reset()
	{
		m_lockdown = false;
	}

	public int GetRange()
	{
		return Config().aggroRange;
	}

	public void SetActiveGeneral(TagEnum general)
	{
		m_activeGeneral = general;
		Main.GetInstance().UpdateEntity(ec);
	}

	public void DeactivateGeneral()
	{
		m_activeGeneral = TagEnum.NULL;
		Main.GetInstance().UpdateEntity(ec);
	}

	public TagEnum GetActiveMongolGeneral()
	{
		return m_activeGeneral;
	}

	public bool IsLockdown()
	{
		if (m_lockdown && Main.getTime() >= m_lockdownEnd)
		{
			m_lockdown = false;
		}
		return m_lockdown;
	}

	public void SetLockdown(bool onoff, double duration)
	{
		m_lockdown = onoff;
		m_lockdownEnd = Main.getTime() + duration;
	}
}
