using System;
using System.Collections.Generic;

/// <summary>
/// One past war of the alliance, as the server's war history gives it. A glory delta of
/// int.MaxValue means none is known; an XP or level of -1 means none is shown.
/// </summary>
public class WorldWarHistoryData
{
	public double timeSinceBattle;

	public string goodAllianceTitle = string.Empty;

	public int goodAllianceCrest;

	public int goodAllianceStars;

	public int goodAllianceMemberCount;

	public int goodAllianceLevel = -1;

	public int goodAllianceXP = -1;

	public int goodGloryDelta = int.MaxValue;

	public string badAllianceTitle = string.Empty;

	public int badAllianceCrest;

	public int badAllianceStars;

	public int badAllianceMemberCount;

	public int badAllianceLevel = -1;

	public int badGloryDelta = int.MaxValue;

	public void LoadObject(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		// the server gives the battle's time; how long ago it was is counted from now
		double battleTime = ReadDouble(data, "battleTime", Main.getTime());
		timeSinceBattle = Math.Max(0.0, Main.getTime() - battleTime);
		goodAllianceTitle = ReadString(data, "goodAllianceTitle");
		goodAllianceCrest = ReadInt(data, "goodAllianceCrest", 0);
		goodAllianceStars = ReadInt(data, "goodAllianceStars", 0);
		goodAllianceMemberCount = ReadInt(data, "goodAllianceMemberCount", 0);
		goodAllianceLevel = ReadInt(data, "goodAllianceLevel", -1);
		goodAllianceXP = ReadInt(data, "goodAllianceXP", -1);
		goodGloryDelta = ReadInt(data, "goodGloryDelta", int.MaxValue);
		badAllianceTitle = ReadString(data, "badAllianceTitle");
		badAllianceCrest = ReadInt(data, "badAllianceCrest", 0);
		badAllianceStars = ReadInt(data, "badAllianceStars", 0);
		badAllianceMemberCount = ReadInt(data, "badAllianceMemberCount", 0);
		badAllianceLevel = ReadInt(data, "badAllianceLevel", -1);
		badGloryDelta = ReadInt(data, "badGloryDelta", int.MaxValue);
	}

	private static int ReadInt(Dictionary<string, object> data, string key, int def)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : def;
	}

	private static double ReadDouble(Dictionary<string, object> data, string key, double def)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToDouble(value) : def;
	}

	private static string ReadString(Dictionary<string, object> data, string key)
	{
		object value;
		return data.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : string.Empty;
	}
}
