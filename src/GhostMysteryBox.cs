/*
 * Holds the loot items, sprite and per-language names of a mystery box rebuilt from an inventory
 * string. GetFromInventory decodes that string and reads its nested payload into a new box. On
 * unrecognized or failing input it returns a box that has only the constructor's default sprite
 * and empty collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GhostMysteryBox
{
	public List<LootItem> awardedItems;
	public string sprite;
	public Dictionary<string, string> displayNames;

	public GhostMysteryBox()
	{
		this.sprite = "event_mystery_present";
		awardedItems = new List<LootItem>();
		this.displayNames = new Dictionary<string, string>();
	}

	public string displayName
	{
		get
		{
			string currentLocale = LocMgr.instance.GetCurrentLanguage();
			if (displayNames.ContainsKey(currentLocale))
			{
				return displayNames[currentLocale];
			}
			else
			{
				// Falls back to the en-us name when the current language has none; a box lacking
				// both throws, as the empty box from a failed parse does.
				return displayNames["en-us"];
			}
		}
	}

	public static GhostMysteryBox GetFromInventory(System.Object obj)
	{
		string decompressed = null;
		string orig = (string)obj;
		try
		{
			// Strings starting with H4 are treated as Base64 GZIP data and those starting with an
			// opening brace and quote as plain JSON; anything else leaves decompressed null.
			if (orig.StartsWith("H4"))
			{
				byte[] array = Convert.FromBase64String(orig);
				array = Util.DecompressGZIP(array);
				if (array.Length > 0)
				{
					decompressed = Encoding.UTF8.GetString(array);
				}
			}
			else if (orig.StartsWith("{\""))
			{
				decompressed = orig;
			}

			if (decompressed != null)
			{
				GhostMysteryBox ghostBox = new GhostMysteryBox();

				Dictionary<string, object> stuff = Util.JsonDeserialize<Dictionary<string, object>>(decompressed);
				// The outer object carries the payload as a JSON string, which is parsed a second
				// time.
				Dictionary<string, object> payload = Util.JsonDeserialize<Dictionary<string, object>>(stuff["payload"].ToString());

				ghostBox.sprite = (string)payload["mysteryBoxSprite"];
				Dictionary<string, object>  names = payload["mysteryBoxDisplayNames"] as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in names)
				{
					ghostBox.displayNames.Add(pair.Key, (string)pair.Value);
				}
				
				Dictionary<string, object>[] loot = payload["items"] as Dictionary<string, object>[];
				foreach (Dictionary<string, object> item in loot)
				{
					LootItem lootItem = LootItem.GetFromServer(item);
					ghostBox.awardedItems.Add(lootItem);
				}
				return ghostBox;
			}
			else
			{
				return new GhostMysteryBox();
			}
		}
		catch (Exception e)
		{
			Util.ForceSplunkLog(string.Concat(new string[]
			{
				"[Deserialize] Caught exception " ,
				e.Message,
				" trying to deserialize: ",
				decompressed,
				" (Original data: ",
				orig,
				")"
			}), false, DBG.LogSeverity.SEVERE);
		}
		return new GhostMysteryBox();
	}
}
