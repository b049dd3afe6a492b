using System.Collections.Generic;

/// <summary>
/// The league the player is placed in: league id, division and season; -1 while unplaced.
/// </summary>
public class LeagueObj
{
	public int id;

	public int division;

	public int season;

	public LeagueObj()
	{
		Reset();
	}

	public void Reset()
	{
		id = -1;
		division = -1;
		season = -1;
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["id"] = id;
		data["division"] = division;
		data["season"] = season;
		return data;
	}
}
