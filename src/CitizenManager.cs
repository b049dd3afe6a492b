using System.Collections.Generic;

/// <summary>
/// Keeps the player's citizens (workers) and the jobs they are on. The player has as many citizens
/// as the BUILDERS stat their houses give; each job (clearing, a goody hut, research, an
/// expedition, ...) holds some of them until it stops, and the rest are free.
/// </summary>
public class CitizenManager
{
	// Citizens held per job site, in the order the jobs started.
	private Dictionary<EntityController, int> m_jobs = new Dictionary<EntityController, int>();
	private List<EntityController> m_jobOrder = new List<EntityController>();

	public int GetTotalCitizens()
	{
		PlayerModel pm = Main.GetInstance().pm;
		return pm != null ? pm.GetTotalStat(TagEnum.BUILDERS) : 0;
	}

	/// <summary>
	/// Every citizen lives in a house, so this is the total.
	/// </summary>
	public int GetNumHousedCitizens()
	{
		return GetTotalCitizens();
	}

	public int GetNumCitizensAvailable()
	{
		int busy = 0;
		foreach (int count in m_jobs.Values)
		{
			busy += count;
		}
		return System.Math.Max(0, GetTotalCitizens() - busy);
	}

	/// <summary>
	/// A change of nation needs every citizen free.
	/// </summary>
	public int GetNumCitizensForRevolution()
	{
		return GetTotalCitizens();
	}

	/// <summary>
	/// Puts the citizens the entity's job needs (at least one) to work on it.
	/// </summary>
	public void StartCitizenJob(EntityController ec)
	{
		SetJob(ec, System.Math.Max(1, ec.NumCitizensConsumed()));
	}

	/// <summary>
	/// Takes up a job again after a load; a job already held is kept as it is.
	/// </summary>
	public void ContinueCitizenJob(EntityController ec)
	{
		if (!m_jobs.ContainsKey(ec))
		{
			StartCitizenJob(ec);
		}
	}

	public void StopCitizenJob(EntityController ec)
	{
		if (ec != null && m_jobs.Remove(ec))
		{
			m_jobOrder.Remove(ec);
		}
	}

	/// <summary>
	/// Adds a number of citizens to a site that runs several jobs at once (a port, a university).
	/// </summary>
	public void StartCitizenMultiJob(EntityController ec, int citizens)
	{
		int current;
		m_jobs.TryGetValue(ec, out current);
		SetJob(ec, current + citizens);
	}

	/// <summary>
	/// Takes up a site's jobs again after a load, with the citizens its running jobs hold.
	/// </summary>
	public void ContinueCitizenMultiJob(EntityController ec)
	{
		if (!m_jobs.ContainsKey(ec))
		{
			int citizens = ec.NumCitizensConsumed();
			if (citizens > 0)
			{
				SetJob(ec, citizens);
			}
		}
	}

	public void StopCitizenMultiJob(EntityController ec, int citizens)
	{
		int current;
		if (!m_jobs.TryGetValue(ec, out current))
		{
			return;
		}
		if (current - citizens > 0)
		{
			m_jobs[ec] = current - citizens;
		}
		else
		{
			StopCitizenJob(ec);
		}
	}

	/// <summary>
	/// The citizen entities walking to or working at a job: as many of the map's citizens, in a
	/// fixed order, as the job holds.
	/// </summary>
	public List<EntityController> GetCitizensOnJob(EntityController ec)
	{
		List<EntityController> workers = new List<EntityController>();
		int count;
		if (ec == null || !m_jobs.TryGetValue(ec, out count))
		{
			return workers;
		}
		// Citizens are handed out to the jobs in the order the jobs started.
		int skip = 0;
		foreach (EntityController job in m_jobOrder)
		{
			if (job == ec)
			{
				break;
			}
			skip += m_jobs[job];
		}
		foreach (EntityController citizen in Main.GetInstance().tagQuery.Get(TagEnum.citizen))
		{
			if (skip > 0)
			{
				skip--;
				continue;
			}
			if (workers.Count >= count)
			{
				break;
			}
			workers.Add(citizen);
		}
		return workers;
	}

	/// <summary>
	/// Picks the jobs to finish at once to free the given number of citizens, cheapest per citizen
	/// first, and returns what finishing them costs in gems.
	/// </summary>
	public int GetCostToFreeUpWorkers(int citizensNeeded, out List<EntityController> jobsToFinish)
	{
		jobsToFinish = new List<EntityController>();
		List<EntityController> jobs = new List<EntityController>(m_jobOrder);
		jobs.Sort(delegate(EntityController a, EntityController b)
		{
			int costA = a.GetBuyThroughCost() * m_jobs[b];
			int costB = b.GetBuyThroughCost() * m_jobs[a];
			return costA != costB ? costA.CompareTo(costB) : a.uniqueId.CompareTo(b.uniqueId);
		});
		int cost = 0;
		int freed = 0;
		foreach (EntityController job in jobs)
		{
			if (freed >= citizensNeeded)
			{
				break;
			}
			jobsToFinish.Add(job);
			freed += m_jobs[job];
			cost += job.GetBuyThroughCost();
		}
		return cost;
	}

	private void SetJob(EntityController ec, int citizens)
	{
		if (ec == null)
		{
			return;
		}
		if (!m_jobs.ContainsKey(ec))
		{
			m_jobOrder.Add(ec);
		}
		m_jobs[ec] = citizens;
	}
}
