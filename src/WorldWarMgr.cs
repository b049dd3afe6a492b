using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The alliance's war, as the server keeps it: its stage and times, the map, both sides' dots
/// (good guys are the player's alliance) and the player's attacks. ServerLoadData fetches it;
/// the stage read from the data is kept until the next load, so a day whose time has run out
/// shows as over (IsPlanDayOver / IsWarDayOver) until the server moves the war on.
/// </summary>
public class WorldWarMgr
{
	private WorldWarState m_state = WorldWarState.NONE;

	private WorldWarMap m_map = WorldWarMap.TEN;

	private int m_warId = -1;

	// epoch seconds
	private double m_planDayStartTime;

	private double m_battleDayStartTime;

	private double m_battleDayEndTime;

	private double m_gracePeriod;

	private int m_attackCount;

	private List<WorldWarDotData> m_goodGuys = new List<WorldWarDotData>();

	private List<WorldWarDotData> m_badGuys = new List<WorldWarDotData>();

	private List<int> m_participants = new List<int>();

	private bool m_loading;

	/// <summary>
	/// True once war data came from the server; cleared while the alliance changes.
	/// </summary>
	public bool WorldWarDataReadyToBeUsed;

	public WorldWarMgr()
	{
	}

	public static int GetFullWarLootValue(int available, int multiplier, int divisor)
	{
		if (divisor == 0)
		{
			return available;
		}
		return (int)((long)available * multiplier / divisor);
	}

	public WorldWarConfig GetConfig()
	{
		return Main.gameConfig.worldWarConfig;
	}

	public WorldWarState GetState()
	{
		return m_state;
	}

	public WorldWarMap GetMap()
	{
		return m_map;
	}

	public int GetWarID()
	{
		return m_warId;
	}

	public int GetAttackCount()
	{
		return m_attackCount;
	}

	public List<int> GetWarParticipants()
	{
		return m_participants;
	}

	public List<WorldWarDotData> GetGoodGuys()
	{
		return m_goodGuys;
	}

	public List<WorldWarDotData> GetBadGuys()
	{
		return m_badGuys;
	}

	public WorldWarDotData GetDot(int playerId)
	{
		WorldWarDotData dot = GetGoodGuyDot(playerId);
		return dot ?? FindByPlayer(m_badGuys, playerId);
	}

	public WorldWarDotData GetDot(string territoryName)
	{
		foreach (WorldWarDotData dot in m_goodGuys)
		{
			if (dot.position == territoryName)
			{
				return dot;
			}
		}
		foreach (WorldWarDotData dot in m_badGuys)
		{
			if (dot.position == territoryName)
			{
				return dot;
			}
		}
		return null;
	}

	public WorldWarDotData GetGoodGuyDot(int playerId)
	{
		return FindByPlayer(m_goodGuys, playerId);
	}

	/// <summary>
	/// The id the server knows the territory by: the position of the dot standing on it.
	/// </summary>
	public string GetTerritoryID(string territoryName)
	{
		WorldWarDotData dot = GetDot(territoryName);
		return dot != null ? dot.position : territoryName;
	}

	public int GetIndexOfGoodAllianceMember(int playerId)
	{
		return IndexOfPlayer(m_goodGuys, playerId);
	}

	public int GetIndexOfBadAllianceMember(int playerId)
	{
		return IndexOfPlayer(m_badGuys, playerId);
	}

	public PlayerID GetNextGoodMember(int playerId)
	{
		return Step(m_goodGuys, playerId, 1);
	}

	public PlayerID GetPreviousGoodMember(int playerId)
	{
		return Step(m_goodGuys, playerId, -1);
	}

	public PlayerID GetNextBadMember(int playerId)
	{
		return Step(m_badGuys, playerId, 1);
	}

	public PlayerID GetPreviousBadMember(int playerId)
	{
		return Step(m_badGuys, playerId, -1);
	}

	/// <summary>
	/// Seconds from now until the planning day starts (negative once it has).
	/// </summary>
	public double GetPlanDayStartTime()
	{
		return m_planDayStartTime - Main.getTime();
	}

	/// <summary>
	/// A player who takes no part in the alliance's war only watches it.
	/// </summary>
	public bool IsObserver()
	{
		return Main.GetInstance().pm == null || GetGoodGuyDot(Main.GetInstance().pm.GetPlayerID().id) == null;
	}

	public bool IsPlanDayOver()
	{
		return m_state == WorldWarState.PLANNING_DAY && Main.getTime() >= m_battleDayStartTime;
	}

	public bool IsWarDayOver()
	{
		return m_state == WorldWarState.BATTLE_DAY && Main.getTime() >= m_battleDayEndTime;
	}

	/// <summary>
	/// The first moments of the battle day, while the planning day's state settles.
	/// </summary>
	public bool InGracePeriod()
	{
		double now = Main.getTime();
		return m_state == WorldWarState.BATTLE_DAY && now >= m_battleDayStartTime && now < m_battleDayStartTime + m_gracePeriod;
	}

	/// <summary>
	/// The war is between two stages: its data is loading, or a day ran out and the server has
	/// not moved it on yet.
	/// </summary>
	public bool InTransition()
	{
		return m_loading || IsPlanDayOver() || IsWarDayOver();
	}

	/// <summary>
	/// The player fights in a running war, with the army kept for it.
	/// </summary>
	public bool IsAwayAtWar()
	{
		return (m_state == WorldWarState.PLANNING_DAY || m_state == WorldWarState.BATTLE_DAY) && !IsObserver();
	}

	/// <summary>
	/// The alliance changed: the war data is fetched again.
	/// </summary>
	public void SetDirty()
	{
		WorldWarDataReadyToBeUsed = false;
		ServerLoadData(null);
	}

	/// <summary>
	/// A new alliance has no war yet.
	/// </summary>
	public void CreateAlliance()
	{
		Clear();
		WorldWarDataReadyToBeUsed = true;
	}

	public void LeaveAlliance()
	{
		Clear();
	}

	/// <summary>
	/// Starts the alliance's search for an opponent with the chosen members.
	/// </summary>
	public void BeginSearchForOpponent(HashSet<int> participants)
	{
		m_participants = new List<int>(participants);
		m_state = WorldWarState.SEARCHING;
		Action<bool> onComplete = delegate(bool success)
		{
			if (!success)
			{
				ServerLoadData(null);
			}
		};
		Main.GetInstance().GetServer().WorldWarBeginSearch(Main.GetInstance().pm.GetClanId2(), m_participants, onComplete);
	}

	/// <summary>
	/// Fetches the alliance's war from the server; onComplete gets whether it came.
	/// </summary>
	public void ServerLoadData(Action<bool> onComplete)
	{
		if (Main.GetInstance().pm == null || !Main.GetInstance().pm.IsInAlliance())
		{
			Clear();
			WorldWarDataReadyToBeUsed = true;
			if (onComplete != null)
			{
				onComplete(true);
			}
			return;
		}
		m_loading = true;
		Action<Dictionary<string, object>> onData = delegate(Dictionary<string, object> data)
		{
			m_loading = false;
			if (data != null)
			{
				LoadObject(data);
				WorldWarDataReadyToBeUsed = true;
			}
			if (onComplete != null)
			{
				onComplete(data != null);
			}
		};
		Main.GetInstance().GetServer().GetWorldWarData(Main.GetInstance().pm.GetClanId2(), onData);
	}

	/// <summary>
	/// Reads the server's war data: warId, state (a WorldWarState name), map (a WorldWarMap
	/// name), planDayStart, battleDayStart, battleDayEnd (epoch seconds), gracePeriod (seconds),
	/// attackCount (the player's attacks this battle day), participants (member ids), goodGuys
	/// and badGuys (dots, see WorldWarDotData.LoadObject).
	/// </summary>
	public void LoadObject(Dictionary<string, object> data)
	{
		Clear();
		object value;
		m_warId = data.TryGetValue("warId", out value) && value != null ? Convert.ToInt32(value) : -1;
		if (data.TryGetValue("state", out value) && value != null)
		{
			m_state = ParseEnum(Convert.ToString(value), WorldWarState.NONE);
		}
		if (data.TryGetValue("map", out value) && value != null)
		{
			m_map = ParseEnum(Convert.ToString(value), WorldWarMap.TEN);
		}
		m_planDayStartTime = ReadDouble(data, "planDayStart");
		m_battleDayStartTime = ReadDouble(data, "battleDayStart");
		m_battleDayEndTime = ReadDouble(data, "battleDayEnd");
		m_gracePeriod = ReadDouble(data, "gracePeriod");
		m_attackCount = (int)ReadDouble(data, "attackCount");
		if (data.TryGetValue("participants", out value) && value is IEnumerable)
		{
			foreach (object id in (IEnumerable)value)
			{
				m_participants.Add(Convert.ToInt32(id));
			}
		}
		foreach (Dictionary<string, object> dotData in ReadObjects(data, "goodGuys"))
		{
			WorldWarDotData dot = new WorldWarDotData(true);
			dot.LoadObject(dotData);
			m_goodGuys.Add(dot);
		}
		foreach (Dictionary<string, object> dotData in ReadObjects(data, "badGuys"))
		{
			WorldWarDotData dot = new WorldWarDotData(false);
			dot.LoadObject(dotData);
			m_badGuys.Add(dot);
		}
	}

	/// <summary>
	/// The objects of a list in JSON data.
	/// </summary>
	public static List<Dictionary<string, object>> ReadObjects(Dictionary<string, object> data, string key)
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		object value;
		if (data != null && data.TryGetValue(key, out value) && value is IEnumerable)
		{
			foreach (object item in (IEnumerable)value)
			{
				Dictionary<string, object> obj = item as Dictionary<string, object>;
				if (obj != null)
				{
					list.Add(obj);
				}
			}
		}
		return list;
	}

	private void Clear()
	{
		m_state = WorldWarState.NONE;
		m_map = WorldWarMap.TEN;
		m_warId = -1;
		m_planDayStartTime = 0.0;
		m_battleDayStartTime = 0.0;
		m_battleDayEndTime = 0.0;
		m_gracePeriod = 0.0;
		m_attackCount = 0;
		m_goodGuys.Clear();
		m_badGuys.Clear();
		m_participants.Clear();
	}

	private static double ReadDouble(Dictionary<string, object> data, string key)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToDouble(value) : 0.0;
	}

	private static T ParseEnum<T>(string name, T def) where T : struct
	{
		T result;
		return Enum.TryParse<T>(name, true, out result) ? result : def;
	}

	private static WorldWarDotData FindByPlayer(List<WorldWarDotData> dots, int playerId)
	{
		int index = IndexOfPlayer(dots, playerId);
		return index > -1 ? dots[index] : null;
	}

	private static int IndexOfPlayer(List<WorldWarDotData> dots, int playerId)
	{
		for (int i = 0; i < dots.Count; i++)
		{
			if (dots[i].clanMember.id.id == playerId)
			{
				return i;
			}
		}
		return -1;
	}

	private static PlayerID Step(List<WorldWarDotData> dots, int playerId, int step)
	{
		if (dots.Count == 0)
		{
			return null;
		}
		int index = IndexOfPlayer(dots, playerId);
		int next = index < 0 ? 0 : ((index + step) % dots.Count + dots.Count) % dots.Count;
		return dots[next].clanMember.id;
	}
}
