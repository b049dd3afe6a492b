using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One war participant at its territory on the war map: who holds it, the stars taken from it,
/// the troops and stronghold spells its alliance donated to it, and its active coalitions.
/// </summary>
public class WorldWarDotData
{
	public ClanMember clanMember = new ClanMember();

	// the territory's name on the map; the server knows the territory by it too
	public string position = string.Empty;

	public int stars;

	public int rubiesAvailable;

	// donation capacity of the territory, in troop space and in spells
	public int totalDonatedTroops;

	public int totalDonatedTroopSpells;

	public List<TroopModel> currentDonatedTroops = new List<TroopModel>();

	public List<SpellBucket> currentDonatedTroopSpells = new List<SpellBucket>();

	private bool m_isGoodGuy;

	private Dictionary<TagEnum, int> m_coalitions = new Dictionary<TagEnum, int>();

	public WorldWarDotData(bool isGoodGuy)
	{
		m_isGoodGuy = isGoodGuy;
	}

	public bool IsGoodGuy()
	{
		return m_isGoodGuy;
	}

	public bool IsPlayer()
	{
		return Main.GetInstance().pm != null && clanMember.id.id == Main.GetInstance().pm.GetPlayerID().id;
	}

	public Dictionary<TagEnum, int> GetActiveCoalitionLevels()
	{
		return m_coalitions;
	}

	public int GetActiveCoalitionLevel(TagEnum coalition)
	{
		int level;
		return m_coalitions.TryGetValue(coalition, out level) ? level : 0;
	}

	public List<TagEnum> GetActiveCoalitions()
	{
		return new List<TagEnum>(m_coalitions.Keys);
	}

	public List<TagEnum> GetOffensiveCoalitions()
	{
		return new List<TagEnum>(GetOffensiveCoalitionsAndLevels().Keys);
	}

	public List<TagEnum> GetDefensiveCoalitions()
	{
		return new List<TagEnum>(GetDefensiveCoalitionsAndLevels().Keys);
	}

	public Dictionary<TagEnum, int> GetOffensiveCoalitionsAndLevels()
	{
		Dictionary<TagEnum, int> result = new Dictionary<TagEnum, int>();
		foreach (KeyValuePair<TagEnum, int> pair in m_coalitions)
		{
			if (Util.IsOffensiveCoalition(pair.Key))
			{
				result[pair.Key] = pair.Value;
			}
		}
		return result;
	}

	public Dictionary<TagEnum, int> GetDefensiveCoalitionsAndLevels()
	{
		Dictionary<TagEnum, int> result = new Dictionary<TagEnum, int>();
		foreach (KeyValuePair<TagEnum, int> pair in m_coalitions)
		{
			if (Util.IsDefensiveCoalition(pair.Key))
			{
				result[pair.Key] = pair.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// How many troops of the type are already donated here; those hold their space as it was
	/// when they were sent.
	/// </summary>
	public int GetTroopSpaceDeduction(TagEnum troopType)
	{
		int count = 0;
		foreach (TroopModel troop in currentDonatedTroops)
		{
			if (troop.troopType == troopType)
			{
				count += troop.numTroops;
			}
		}
		return count;
	}

	/// <summary>
	/// Reads a dot of the server's war data: position, memberId, name, age, nation, stars,
	/// rubiesAvailable, totalDonatedTroops, totalDonatedTroopSpells, donatedTroops (troop save
	/// objects), donatedTroopSpells (spell buckets) and coalitions (name to level).
	/// </summary>
	public void LoadObject(Dictionary<string, object> data)
	{
		position = ReadString(data, "position");
		clanMember.id.id = ReadInt(data, "memberId", -1);
		clanMember.id.name = ReadString(data, "name");
		clanMember.age = ReadInt(data, "age", -1);
		clanMember.nation = Tag.GetTagFromString(ReadString(data, "nation"));
		stars = ReadInt(data, "stars", 0);
		rubiesAvailable = ReadInt(data, "rubiesAvailable", 0);
		totalDonatedTroops = ReadInt(data, "totalDonatedTroops", 0);
		totalDonatedTroopSpells = ReadInt(data, "totalDonatedTroopSpells", 0);
		currentDonatedTroops.Clear();
		foreach (Dictionary<string, object> troopData in WorldWarMgr.ReadObjects(data, "donatedTroops"))
		{
			TroopModel troop = new TroopModel();
			troop.LoadObject(troopData);
			currentDonatedTroops.Add(troop);
		}
		currentDonatedTroopSpells.Clear();
		foreach (Dictionary<string, object> spellData in WorldWarMgr.ReadObjects(data, "donatedTroopSpells"))
		{
			TagEnum spellType = Tag.GetTagFromString(ReadString(spellData, "spellType"));
			if (spellType != TagEnum.NULL)
			{
				currentDonatedTroopSpells.Add(new SpellBucket(spellType, ReadInt(spellData, "count", 0)));
			}
		}
		m_coalitions.Clear();
		object value;
		Dictionary<string, object> coalitions = data.TryGetValue("coalitions", out value) ? value as Dictionary<string, object> : null;
		if (coalitions != null)
		{
			foreach (KeyValuePair<string, object> pair in coalitions)
			{
				TagEnum coalition = Tag.GetTagFromString(pair.Key);
				if (coalition != TagEnum.NULL)
				{
					m_coalitions[coalition] = Convert.ToInt32(pair.Value);
				}
			}
		}
	}

	private static int ReadInt(Dictionary<string, object> data, string key, int def)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : def;
	}

	private static string ReadString(Dictionary<string, object> data, string key)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : string.Empty;
	}
}
