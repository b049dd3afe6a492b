/*
 * Reads a top-level FTUE string and a map from level number to FTUE string built from "levelFtue"
 * children.
 */
using System.Collections.Generic;

public class FtueHelperConfig
{
	public string FTUE;

	public Dictionary<int, string> levelFtues;

	public FtueHelperConfig(BXmlNode config)
	{
		this.FTUE = config.BXmlString("FTUE", string.Empty);
		this.levelFtues = FtueHelperConfig.GetManyByXml(config.FindChildren("levelFtue"));
	}

	/// <summary>
	/// Keeps an entry only when its level is above 1 and its FTUE is non-empty, so level 1 and a
	/// missing level (0) are skipped. A repeated level keeps its last value.
	/// </summary>
	public static Dictionary<int, string> GetManyByXml(BXmlNodeIterator nodes)
	{
		Dictionary<int, string> dictionary = new Dictionary<int, string>();
		foreach (BXmlNode bxmlnode in nodes)
		{
			int num = bxmlnode.BXmlInt("level", 0);
			string text = bxmlnode.BXmlString("FTUE", string.Empty);
			if (num > 1 && !string.IsNullOrEmpty(text))
			{
				dictionary[num] = text;
			}
		}
		return dictionary;
	}
}
