/// <summary>
/// A decoy troop let out by a trap. When it is killed the trap that made it is told, so it drops
/// its hold on the decoy.
/// </summary>
public class DecoyTroopHelper
{
	private EntityController ec;

	private EntityController m_sourceTrap;

	public DecoyTroopHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void SetSourceTrap(EntityController trap)
	{
		m_sourceTrap = trap;
	}

	public void Reset()
	{
		m_sourceTrap = null;
	}

	public void OnKilled()
	{
		if (m_sourceTrap != null)
		{
			EntityController trap = m_sourceTrap;
			m_sourceTrap = null;
			trap.NotifyDecoyKilled();
		}
	}
}
