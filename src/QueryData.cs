/*
 * Wraps a string-keyed dictionary of values with typed add and get helpers, plus a copy of the
 * values for JSON output.
 */
using System;
using System.Collections.Generic;

public class QueryData
{
	public Dictionary<string, object> m_data;

	public QueryData()
	{
		this.m_data = new Dictionary<string, object>();
	}

	public int NumKeys()
	{
		return this.m_data.Count;
	}

	public bool HasKey(string key)
	{
		return this.m_data.ContainsKey(key);
	}

	public bool HasKeyOfType(string key, Type typeToCheck)
	{
		return this.HasKey(key) && this.m_data[key] != null && this.m_data[key].GetType() == typeToCheck;
	}

	public void Add<T>(string key, T val)
	{
		TypeCode typeCode = Type.GetTypeCode(typeof(T));
		// Checks the static type T, not the value, so Add<object> warns even for an int. The value
		// is still stored after the warning.
		if (typeCode != TypeCode.Boolean && typeCode != TypeCode.DateTime && typeCode != TypeCode.Single && typeCode != TypeCode.UInt32 && typeCode != TypeCode.Int32 && typeCode != TypeCode.String)
		{
			DBG.Log("Invalid type in database object", DBG.LogSeverity.WARN, DBG.Category.Server);
		}
		if (!this.HasKey(key))
		{
			this.m_data.Add(key, val);
		}
		else
		{
			this.m_data[key] = val;
		}
	}

	public T Get<T>(string key)
	{
		// Throws if the key is missing. Unboxing needs the exact stored type, so a stored int
		// cannot be read as Get<long>.
		return (T)((object)this.m_data[key]);
	}

	public object ToJSON()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> current in this.m_data)
		{
			dictionary[current.Key] = current.Value;
		}
		return dictionary;
	}
}
