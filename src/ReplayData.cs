using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Everything needed to play a battle again: both players as they were, the defender's base, the
/// battle random's seed, the start time and every player command with the fixed step it ran on.
/// Running the same commands at the same steps from the same seed gives the same battle.
/// </summary>
public class ReplayData
{
	/// <summary>
	/// One recorded command. A command given during a fixed step (before the battle manager's
	/// step) runs at that step; one given between steps (from input) runs after that step.
	/// </summary>
	public class Entry
	{
		public int frame;
		public bool betweenSteps;
		public IReplayCommand command;
	}

	public PlayerModel attackerModel = new PlayerModel();
	public PlayerModel defenderModel = new PlayerModel();

	public double version = GlobalVars.ReplayDataVersion;
	public int seed;
	public double battleStartTime;
	// Seconds the fight lasted (from its start to its end).
	public float battleLength;
	public Main.GamePlayState battleState = Main.GamePlayState.Attack_Multi_Player;
	public bool isWorldWar;

	public object attackerData;
	public object defenderData;
	public List<object> defenderEntities = new List<object>();
	public List<Entry> commands = new List<Entry>();

	private List<int> m_randInts = new List<int>();
	private List<float> m_randFloats = new List<float>();

	public IList<int> GetRandInts()
	{
		return m_randInts;
	}

	public IList<float> GetRandFloats()
	{
		return m_randFloats;
	}

	/// <summary>
	/// Keeps a value drawn from the battle random, so a replay can show it drew the same.
	/// </summary>
	public void AddRandCheck(int value, float floatValue)
	{
		m_randInts.Add(value);
		m_randFloats.Add(floatValue);
	}

	public void AddCommand(int frame, bool betweenSteps, IReplayCommand command)
	{
		Entry entry = new Entry();
		entry.frame = frame;
		entry.betweenSteps = betweenSteps;
		entry.command = command;
		commands.Add(entry);
	}

	/// <summary>
	/// A new command object of a recorded type, or null for a type this build does not know.
	/// </summary>
	public static IReplayCommand CreateCommand(string type)
	{
		switch (type)
		{
		case TroopRequestReplayCommand.TYPE:
			return new TroopRequestReplayCommand();
		case SpellCastReplayCommand.TYPE:
			return new SpellCastReplayCommand();
		case DropDonatedTroopsReplayCommand.TYPE:
			return new DropDonatedTroopsReplayCommand();
		case DropMercenariesReplayCommand.TYPE:
			return new DropMercenariesReplayCommand();
		case SelectObjectReplayCommand.TYPE:
			return new SelectObjectReplayCommand();
		case SelectedObjectMoveReplayCommand.TYPE:
			return new SelectedObjectMoveReplayCommand();
		case EndBattleCommand.TYPE:
			return new EndBattleCommand();
		}
		return null;
	}

	public string SerializeJsonString()
	{
		Dictionary<string, object> root = new Dictionary<string, object>();
		root["version"] = version;
		root["seed"] = seed;
		root["battleStartTime"] = battleStartTime;
		root["battleLength"] = battleLength;
		root["battleState"] = battleState.ToString();
		root["isWorldWar"] = isWorldWar;
		root["attackerId"] = attackerModel.id.id;
		root["defenderId"] = defenderModel.id.id;
		root["attacker"] = attackerData;
		root["defender"] = defenderData;
		root["entities"] = defenderEntities;
		List<object> list = new List<object>();
		foreach (Entry entry in commands)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["frame"] = entry.frame;
			item["between"] = entry.betweenSteps;
			item["type"] = entry.command.GetCommandType();
			item["command"] = entry.command.GetSaveObject();
			list.Add(item);
		}
		root["commands"] = list;
		root["ints"] = new List<int>(m_randInts);
		root["floats"] = new List<float>(m_randFloats);
		return Util.JsonSerialize(root);
	}

	public void DeserializeJsonString(string json)
	{
		Dictionary<string, object> root = Util.JsonDeserialize<Dictionary<string, object>>(json);
		if (root == null)
		{
			return;
		}
		object value;
		if (root.TryGetValue("version", out value)) version = Convert.ToDouble(value);
		if (root.TryGetValue("seed", out value)) seed = Convert.ToInt32(value);
		if (root.TryGetValue("battleStartTime", out value)) battleStartTime = Convert.ToDouble(value);
		if (root.TryGetValue("battleLength", out value)) battleLength = Convert.ToSingle(value);
		if (root.TryGetValue("battleState", out value)) battleState = (Main.GamePlayState)Enum.Parse(typeof(Main.GamePlayState), Convert.ToString(value));
		if (root.TryGetValue("isWorldWar", out value)) isWorldWar = Convert.ToBoolean(value);
		if (root.TryGetValue("attackerId", out value)) attackerModel.id.id = Convert.ToInt32(value);
		if (root.TryGetValue("defenderId", out value)) defenderModel.id.id = Convert.ToInt32(value);
		root.TryGetValue("attacker", out attackerData);
		root.TryGetValue("defender", out defenderData);
		defenderEntities = new List<object>();
		if (root.TryGetValue("entities", out value) && value is IEnumerable)
		{
			foreach (object entity in (IEnumerable)value)
			{
				defenderEntities.Add(entity);
			}
		}
		commands = new List<Entry>();
		if (root.TryGetValue("commands", out value) && value is IEnumerable)
		{
			foreach (object obj in (IEnumerable)value)
			{
				Dictionary<string, object> item = obj as Dictionary<string, object>;
				if (item == null)
				{
					continue;
				}
				IReplayCommand command = CreateCommand(Convert.ToString(item["type"]));
				if (command == null)
				{
					DBG.Log("Unknown replay command " + item["type"], DBG.LogSeverity.WARN);
					continue;
				}
				command.LoadObject(NormalizeNumbers(item["command"]));
				AddCommand(Convert.ToInt32(item["frame"]), item.ContainsKey("between") && Convert.ToBoolean(item["between"]), command);
			}
		}
		m_randInts = new List<int>();
		m_randFloats = new List<float>();
		if (root.TryGetValue("ints", out value) && value is IEnumerable)
		{
			foreach (object i in (IEnumerable)value) m_randInts.Add(Convert.ToInt32(i));
		}
		if (root.TryGetValue("floats", out value) && value is IEnumerable)
		{
			foreach (object f in (IEnumerable)value) m_randFloats.Add(Convert.ToSingle(f));
		}
	}

	/// <summary>
	/// The commands unbox their whole numbers as int; the JSON reader may give them as long.
	/// </summary>
	private static object NormalizeNumbers(object data)
	{
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		if (dict == null)
		{
			if (data is long && (long)data >= int.MinValue && (long)data <= int.MaxValue)
			{
				return (int)(long)data;
			}
			return data;
		}
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> kvp in dict)
		{
			result[kvp.Key] = NormalizeNumbers(kvp.Value);
		}
		return result;
	}
}
