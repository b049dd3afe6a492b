/*
 * A league is found in Main.gameConfig.leagues by a linear search on id, and a division is found
 * by its number the same way. Either lookup returns null when nothing matches. GetByXml builds a
 * league from a node's division children, reading missing numbers and minRating as 0.
 */
using System.Collections.Generic;

/// <summary>
/// A league (by id) and its divisions, each entered from minRating trophies up.
/// </summary>
public class LeagueConfig
{
	public class Division
	{
		public int number;

		public int minRating;

		public int maxRating;
	}

	public int id;

	public List<Division> divisions;

	/// <summary>
	/// If several leagues share an id, the first in list order wins.
	/// </summary>
	public static LeagueConfig Get(int id)
	{
		foreach (LeagueConfig league in Main.gameConfig.leagues)
		{
			if (league.id == id)
			{
				return league;
			}
		}
		return null;
	}

	public Division GetDivision(int number)
	{
		foreach (Division division in divisions)
		{
			if (division.number == number)
			{
				return division;
			}
		}
		return null;
	}

	public static LeagueConfig GetByXml(BXmlNode node)
	{
		LeagueConfig leagueConfig = new LeagueConfig();
		leagueConfig.id = Util.BXmlInt(node, "id", 0);
		leagueConfig.divisions = new List<Division>();
		foreach (BXmlNode child in node.FindChildren("division"))
		{
			Division division = new Division();
			division.number = Util.BXmlInt(child, "number", 0);
			division.minRating = Util.BXmlInt(child, "minRating", 0);
			// A missing maxRating leaves the division without an upper bound.
			division.maxRating = Util.BXmlInt(child, "maxRating", int.MaxValue);
			leagueConfig.divisions.Add(division);
		}
		return leagueConfig;
	}
}
