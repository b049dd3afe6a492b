using System.Collections.Generic;

/// <summary>
/// A player's free-form string attributes (alliance, nation, rails progress, ...), saved as they
/// are.
/// </summary>
public class SimpleAttribs
{
	public Dictionary<string, string> attribs = new Dictionary<string, string>();

	public Dictionary<string, object> GetSaveData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (KeyValuePair<string, string> kvp in attribs)
		{
			data[kvp.Key] = kvp.Value;
		}
		return data;
	}
}
