using System;

/// <summary>
/// Calls one action once several other jobs have all finished: each job adds one to the total
/// before it starts and one to the completed count when it ends. The action runs when Start has
/// been called and every job has ended, whichever comes last.
/// </summary>
public class MultiCompleteDetector
{
	private int m_totalCount;

	private int m_completeCount;

	private Action m_onAllComplete;

	private bool m_fired;

	public void IncrementTotalCount()
	{
		m_totalCount++;
	}

	public void IncrementCompleteCount()
	{
		m_completeCount++;
		TryFire();
	}

	public void Start(Action onAllComplete)
	{
		m_onAllComplete = onAllComplete;
		TryFire();
	}

	private void TryFire()
	{
		if (m_fired || m_onAllComplete == null || m_completeCount < m_totalCount)
		{
			return;
		}
		m_fired = true;
		m_onAllComplete();
	}
}
