using System;
using System.Collections.Generic;

/// <summary>
/// A bag of integer stats keyed by tag, kept scrambled. Persistent amounts are saved; the
/// non-persistent ones are bonuses rebuilt after loading (from buildings, nations, boosts) and
/// never saved. Get gives the sum of both.
/// </summary>
public class StatsHelper
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 2947183311u;

	private const uint XOR2 = 1460317753u;

	public static FuzzingCoefficients statsCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};

	private Dictionary<TagEnum, FuzzedInt> m_stats = new Dictionary<TagEnum, FuzzedInt>();

	private Dictionary<TagEnum, FuzzedInt> m_nonPersistentStats = new Dictionary<TagEnum, FuzzedInt>();

	public StatsHelper()
	{
	}

	private static int Read(Dictionary<TagEnum, FuzzedInt> stats, TagEnum key)
	{
		FuzzedInt value;
		return stats.TryGetValue(key, out value) ? value.Get(ref statsCoefficients) : 0;
	}

	public int Get(TagEnum key)
	{
		return Read(m_stats, key) + Read(m_nonPersistentStats, key);
	}

	public void Set(TagEnum key, int amount)
	{
		m_stats[key] = FuzzedInt.Create(ref statsCoefficients, amount);
	}

	/// <summary>
	/// Sets the saved amount, as Set does.
	/// </summary>
	public void Update(TagEnum key, int amount)
	{
		Set(key, amount);
	}

	public void Add(TagEnum key, int amount)
	{
		Set(key, Read(m_stats, key) + amount);
	}

	public void Remove(TagEnum key, int amount)
	{
		Set(key, Read(m_stats, key) - amount);
	}

	public void AddNonPersistent(TagEnum key, int amount)
	{
		m_nonPersistentStats[key] = FuzzedInt.Create(ref statsCoefficients, Read(m_nonPersistentStats, key) + amount);
	}

	public void RemoveNonPersistent(TagEnum key, int amount)
	{
		AddNonPersistent(key, -amount);
	}

	public void ResetNonPersistentStats()
	{
		m_nonPersistentStats.Clear();
	}

	public void Reset()
	{
		m_stats.Clear();
		m_nonPersistentStats.Clear();
	}

	/// <summary>
	/// The saved amounts by tag name, numbers as text.
	/// </summary>
	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (KeyValuePair<TagEnum, FuzzedInt> pair in m_stats)
		{
			data[Tag.GetStringFromTag(pair.Key)] = pair.Value.Get(ref statsCoefficients).ToString();
		}
		return data;
	}

	/// <summary>
	/// Every stat with its bonuses included, as a replay needs them.
	/// </summary>
	public object GetFullSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		HashSet<TagEnum> keys = new HashSet<TagEnum>(m_stats.Keys);
		keys.UnionWith(m_nonPersistentStats.Keys);
		foreach (TagEnum key in keys)
		{
			data[Tag.GetStringFromTag(key)] = Get(key).ToString();
		}
		return data;
	}

	/// <summary>
	/// Replaces the saved amounts with those of a GetSaveObject dictionary; the bonuses stay.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		m_stats.Clear();
		foreach (KeyValuePair<string, object> pair in data)
		{
			Set(Tag.GetTagFromString(pair.Key), Convert.ToInt32(pair.Value, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
