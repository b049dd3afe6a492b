using System;

/// <summary>
/// The player's league standing and the league boat: while placed in a league a boat comes to the
/// league dock every GlobalVars.LeagueBoatSpawnTime seconds after the last one.
/// </summary>
public class LeagueMgr
{
	private static LeagueMgr s_instance;

	// the league and division last shown to the player
	private int m_seenLeague = -1;

	private int m_seenDivision = -1;

	public static LeagueMgr instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new LeagueMgr();
			}
			return s_instance;
		}
	}

	private static LeagueObj GetLeague()
	{
		return Main.GetInstance().pm.GetLeague();
	}

	public bool IsInLeague()
	{
		return GetLeague().id > -1 && GetLeague().division > -1;
	}

	/// <summary>
	/// The season being played: the one the server last placed the player in.
	/// </summary>
	public int GetCurrentSeason()
	{
		return GetLeague().season;
	}

	public double GetLeagueBoatSpawnTimeInSeconds()
	{
		return GlobalVars.LeagueBoatSpawnTime;
	}

	/// <summary>
	/// Seconds since the last league boat came; the spawn time less this is what is left until
	/// the next.
	/// </summary>
	public double RemainingBoatSpawnTime()
	{
		return Math.Max(0.0, Main.getTime() - Main.GetInstance().pm.GetLeagueBoatLastSpawnTime());
	}

	/// <summary>
	/// The player has seen the league they are in now.
	/// </summary>
	public void ClearLeagueChange()
	{
		m_seenLeague = GetLeague().id;
		m_seenDivision = GetLeague().division;
	}

	/// <summary>
	/// A notice for when the next league boat comes; null outside a league.
	/// </summary>
	public LocalNotif GetLeagueBoatLocalNotification()
	{
		if (!IsInLeague())
		{
			return null;
		}
		double secondsLeft = GetLeagueBoatSpawnTimeInSeconds() - RemainingBoatSpawnTime();
		if (secondsLeft <= 0.0)
		{
			return null;
		}
		MiscMessageMgr messages = Main.GetInstance().miscMessagesMgr;
		return LocalNotificationFactory.Instance.CreateNotification(messages.GetWithLoc("notification_league_boat_title"), messages.GetWithLoc("notification_league_boat"), secondsLeft);
	}
}
