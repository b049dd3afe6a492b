/*
 * Describes a mystery box: its key, per-language titles and descriptions, box sprites, loot table
 * id, count, size flag and end times. Boxes come from string parsers and from factories that build
 * one from event, workshop, currency or wonder configs; the factories store a single title under
 * the language current at creation time, which the displayName fallback relies on.
 * GetFromInventory reads a wrapper whose payload is a nested JSON string and falls back to
 * CreateDefault, while GetFromPayload reads the payload directly and returns null instead.
 * GetSaveObject and LoadObject convert a box to and from a plain dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;

public class MysteryBox
{
	public string key;
	Dictionary<string, string> displayNames;
	Dictionary<string, string> descriptions;
	public string sprite;
	public string spriteBase;
	public string spriteTopClosed;
	public string spriteTopOpen;
	public string lootTable;
	public int amount;
	public bool isLarge;
	/// <summary>
	/// GetFromInventory sorts it ascending; the supply drop, workshop, currency and wonder
	/// factories leave it null.
	/// </summary>
	public List<int> endTimes;

	public MysteryBox()
	{

	}

    /// <summary>
    /// Uses the current language, else "en-us", else the only name a factory keyed by the language
    /// current when it built the box.
    /// </summary>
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
                // Values.First() needs at least one name, so displayNames must never be left
                // empty.
                return displayNames.ContainsKey("en-us") ? displayNames["en-us"] : displayNames.Values.First();
            }

        }
    }

    public string description
    {
        get
        {
            // A box made without descriptions (a supply drop's) has none.
            if (descriptions == null)
            {
                return string.Empty;
            }
            string currentLocale = LocMgr.instance.GetCurrentLanguage();
            if (descriptions.ContainsKey(currentLocale))
            {
                return descriptions[currentLocale];
            }
            else
            {
                return descriptions.ContainsKey("en-us") ? descriptions["en-us"] : descriptions.Values.First();
            }
        }
    }


    /// <summary>
    /// Builds the placeholder box with an error title, a count of 0 and empty end times, which
    /// GetFromInventory returns when it cannot read its input.
    /// </summary>
    public static MysteryBox CreateDefault()
    {
        MysteryBox data = new MysteryBox();
        data.key = "mystery_box_default";
        data.displayNames = new Dictionary<string, string>();
        data.displayNames.Add("en-us", "Error");
        data.descriptions = new Dictionary<string, string>();
        data.descriptions.Add("en-us", "Something went wrong");
        data.sprite = "wonder_taj_mahal";
        data.spriteBase = "testbox_base";
        data.spriteTopClosed = "testbox_top_closed";
        data.spriteTopOpen = "testbox_top_open";
        data.lootTable = String.Empty;
        data.amount = 0;
        data.isLarge = false;
        data.endTimes = new List<int>();
        return data;
    }

	public bool IsLarge()
	{
		return this.isLarge;
	}

	public static MysteryBox GetFromInventory(System.Object obj)
	{
		string decompressed = null;
		string orig = (string)obj;
		try
		{
			// Input starting with H4 is treated as Base64 GZIP text, input starting with an
			// opening brace and quote as plain JSON, and anything else goes straight to the
			// default box.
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
				MysteryBox MB = new MysteryBox();

				Dictionary<string, object> stuff = Util.JsonDeserialize<Dictionary<string, object>>(decompressed);
				// The wrapper keeps the box fields inside a payload string that is parsed again,
				// while quantity and endTimes sit on the wrapper itself.
				Dictionary<string, object> payload = Util.JsonDeserialize<Dictionary<string, object>>(stuff["payload"].ToString());

				// These payload keys are required; a missing one throws into the catch below and
				// yields the default box.
				MB.key = (string)payload["id"];

				MB.displayNames = new Dictionary<string, string>();
				Dictionary<string, object> titles = payload["boxTitle"] as Dictionary<string, object>;
				foreach ( KeyValuePair<string, object> pair in titles )
				{
					MB.displayNames.Add(pair.Key, (string)pair.Value);
				}

				MB.descriptions = new Dictionary<string, string>();
				Dictionary<string, object> descs = payload["boxDesc"] as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in descs)
				{
					MB.descriptions.Add(pair.Key, (string)pair.Value);
				}

				MB.sprite = (string)payload["spriteTagEnum"];
				MB.lootTable = (string)payload["lootTableId"];
				MB.spriteBase = (string)payload["spriteBase"];
				MB.spriteTopClosed = (string)payload["spriteTopClosed"];
				MB.spriteTopOpen = (string)payload["spriteTopOpen"];

				// largeEffect is optional and leaves isLarge false when absent.
				if (payload.ContainsKey("largeEffect"))
				{
					MB.isLarge = Convert.ToBoolean(payload["largeEffect"]);
				}


				// quantity is required on the wrapper and sets the box count.
				MB.amount = Convert.ToInt32(stuff["quantity"]);
				MB.endTimes = new List<int>();
				if (stuff.ContainsKey("endTimes"))
				{
					// End times are copied only when the value is an int array, and any other
					// shape leaves the list empty; they are sorted ascending, so 300 then 100
					// becomes 100 then 300.
					int[] times = stuff["endTimes"] as int[];

					if (times != null)
					{
						for (int i = 0; i < times.Length; ++i)
						{
							MB.endTimes.Add(times[i]);
						}
						MB.endTimes.Sort();
					}
				}

				return MB;
			}
			else
			{
                return CreateDefault();
			}
		}
		catch (Exception e)
		{
			// The log records the exception message with both the decoded text and the raw input;
			// decompressed is still null if decoding itself failed.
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
        return CreateDefault();
	}

    /// <summary>
    /// Reads a bare payload with no wrapper through the same decoding as GetFromInventory; amount
    /// stays 0, endTimes starts empty, and unreadable or failing input returns null rather than a
    /// default box.
    /// </summary>
    public static MysteryBox GetFromPayload(System.Object obj)
    {
        string decompressed = null;
        string orig = (string)obj;
        try
        {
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
                MysteryBox MB = new MysteryBox();

                Dictionary<string, object> payload = Util.JsonDeserialize<Dictionary<string, object>>(decompressed);

                MB.key = (string)payload["id"];

                MB.displayNames = new Dictionary<string, string>();
                Dictionary<string, object> titles = payload["boxTitle"] as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> pair in titles)
                {
                    MB.displayNames.Add(pair.Key, (string)pair.Value);
                }

                MB.descriptions = new Dictionary<string, string>();
                Dictionary<string, object> descs = payload["boxDesc"] as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> pair in descs)
                {
                    MB.descriptions.Add(pair.Key, (string)pair.Value);
                }

                MB.sprite = (string)payload["spriteTagEnum"];
                MB.spriteBase = (string)payload["spriteBase"];
                MB.spriteTopClosed = (string)payload["spriteTopClosed"];
                MB.spriteTopOpen = (string)payload["spriteTopOpen"];
                MB.lootTable = (string)payload["lootTableId"];


                if (payload.ContainsKey("largeEffect"))
                {
                    MB.isLarge = Convert.ToBoolean(payload["largeEffect"]);
                }

                MB.endTimes = new List<int>();

                return MB;
            }
            else
            {
                return null;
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
        return null;
    }

	/// <summary>
	/// The box count equals the number of loot items in the drop. Missing sprite parts fall back to
	/// the test box sprites. descriptions stays null, so the box has no description.
	/// </summary>
	public static MysteryBox GetFromSupplyDropEvent(SupplyDropEventConfig eventConfig, SupplyDropLoot supplyDropLoot, string lootTableId)
	{
		MysteryBox mysteryBox = new MysteryBox();

		mysteryBox.displayNames = new Dictionary<string, string>();
		mysteryBox.displayNames.Add(LocMgr.instance.GetCurrentLanguage(), eventConfig.title);

		// sprite is copied without a fallback, unlike the three box parts below.
		mysteryBox.sprite = eventConfig.sprite;

		if (!string.IsNullOrEmpty(eventConfig.boxBaseSprite))
		{
			mysteryBox.spriteBase = eventConfig.boxBaseSprite;
		}
		else
		{
			DBG.Log("spriteTopClosed was not specified for the mystery box");
			mysteryBox.spriteBase = "testbox_base";
		}

		if (!string.IsNullOrEmpty(eventConfig.boxTopClosed))
		{
			mysteryBox.spriteTopClosed = eventConfig.boxTopClosed;
		}
		else
		{
			DBG.Log("spriteTopClosed was not specified for the mystery box");
			mysteryBox.spriteTopClosed = "testbox_top_closed";
		}

		if (!string.IsNullOrEmpty(eventConfig.boxTopOpen))
		{
			mysteryBox.spriteTopOpen = eventConfig.boxTopOpen;
		}
		else
		{
			DBG.Log("spriteTopClosed was not specified for the mystery box");
			mysteryBox.spriteTopOpen = "testbox_top_open";
		}


		mysteryBox.lootTable = lootTableId;
		mysteryBox.amount = supplyDropLoot.loot.Count;
		mysteryBox.isLarge = false;

		return mysteryBox;
	}

	/// <summary>
	/// Resolves the title through miscMessagesMgr once at creation and stores it under the current
	/// language with an empty description; sprite is not set, the count is 1 and endTimes stays
	/// null.
	/// </summary>
	public static MysteryBox GetFromPresentWorkshop(string lootTable, EventPresentWorkshopV2HelperConfig presentConfig)
	{
		MysteryBox mysteryBox = new MysteryBox();

		mysteryBox.displayNames = new Dictionary<string, string>();
		mysteryBox.displayNames.Add(LocMgr.instance.GetCurrentLanguage(), Main.GetInstance().miscMessagesMgr.GetWithLoc(presentConfig.boxTitleId));

		mysteryBox.descriptions = new Dictionary<string, string>();
		mysteryBox.descriptions.Add(LocMgr.instance.GetCurrentLanguage(), string.Empty);

		mysteryBox.spriteBase = presentConfig.boxBaseSprite;
		mysteryBox.spriteTopClosed = presentConfig.boxTopClosed;
		mysteryBox.spriteTopOpen = presentConfig.boxTopOpen;
		mysteryBox.lootTable = lootTable;
		mysteryBox.amount = 1;
		mysteryBox.isLarge = false;

		return mysteryBox;
	}

	/// <summary>
	/// Same shape as GetFromPresentWorkshop, taking title, sprites and loot table from the currency
	/// box fields of the crafting config.
	/// </summary>
	public static MysteryBox GetFromCurrencyChest(ArtifactCraftingConfig currencyConfig)
	{
		MysteryBox mysteryBox = new MysteryBox();

		mysteryBox.displayNames = new Dictionary<string, string>();
		mysteryBox.displayNames.Add(LocMgr.instance.GetCurrentLanguage(), Main.GetInstance().miscMessagesMgr.GetWithLoc(currencyConfig.currencyBoxTitleId));

		mysteryBox.descriptions = new Dictionary<string, string>();
		mysteryBox.descriptions.Add(LocMgr.instance.GetCurrentLanguage(), string.Empty);

		mysteryBox.spriteBase = currencyConfig.currencyBoxBaseSprite;
		mysteryBox.spriteTopClosed = currencyConfig.currencyBoxTopClosed;
		mysteryBox.spriteTopOpen = currencyConfig.currencyBoxTopOpen;
		mysteryBox.lootTable = currencyConfig.currencyBoxLootTable;
		mysteryBox.amount = 1;
		mysteryBox.isLarge = false;

		return mysteryBox;
	}

	/// <summary>
	/// Same shape as GetFromPresentWorkshop, but the wonder chest's title is used as given, without
	/// a localization lookup.
	/// </summary>
	public static MysteryBox GetFromWonderChest(WonderChest wonderChest)
	{
		MysteryBox mysteryBox = new MysteryBox();

		mysteryBox.displayNames = new Dictionary<string, string>();
		mysteryBox.displayNames.Add(LocMgr.instance.GetCurrentLanguage(), wonderChest.boxTitle);

		mysteryBox.descriptions = new Dictionary<string, string>();
		mysteryBox.descriptions.Add(LocMgr.instance.GetCurrentLanguage(), string.Empty);

		mysteryBox.spriteBase = wonderChest.boxBaseSprite;
		mysteryBox.spriteTopClosed = wonderChest.boxTopClosed;
		mysteryBox.spriteTopOpen = wonderChest.boxTopOpen;
		mysteryBox.lootTable = wonderChest.lootTable;
		mysteryBox.amount = 1;
		mysteryBox.isLarge = false;

		return mysteryBox;
	}

	/// <summary>
	/// Like GetFromSupplyDropEvent but with every value passed in and no sprite fallbacks;
	/// descriptions stays null, endTimes starts empty, and the count is the number of loot items in
	/// the drop.
	/// </summary>
	public static MysteryBox GetSimple(string title, string sprite, string boxBaseSprite, string boxTopClosed, string boxTopOpen, string lootTableId, SupplyDropLoot supplyDropLoot)
	{
		MysteryBox mysteryBox = new MysteryBox();

		mysteryBox.displayNames = new Dictionary<string, string>();
		mysteryBox.displayNames.Add(LocMgr.instance.GetCurrentLanguage(), title);

		mysteryBox.sprite = sprite;
		mysteryBox.spriteBase = boxBaseSprite;
		mysteryBox.spriteTopClosed = boxTopClosed;
		mysteryBox.spriteTopOpen = boxTopOpen;
		mysteryBox.lootTable = lootTableId;
		mysteryBox.amount = supplyDropLoot.loot.Count;
		mysteryBox.isLarge = false;
		mysteryBox.endTimes = new List<int>();

		return mysteryBox;
	}

	public object GetSaveObject()
	{
		// Keys for the text and loot fields use the inventory payload names such as id, boxTitle
		// and lootTableId; the dictionaries and list are stored by reference, so changes to the
		// box after this call show in the returned object.
		Dictionary<string, object> obj = new Dictionary<string, object>()
		{
			["id"] = key,
			["boxTitle"] = displayNames,
			["boxDesc"] = descriptions,
			["spriteTagEnum"] = sprite,
			["spriteBase"] = spriteBase,
			["spriteTopClosed"] = spriteTopClosed,
			["spriteTopOpen"] = spriteTopOpen,
			["lootTableId"] = lootTable,
			["amount"] = amount,
			["isLarge"] = isLarge,
			["endTimes"] = endTimes
		};
		return obj;
	}

	public void LoadObject(System.Object obj)
	{
		Dictionary<string, object> dict = (obj as Dictionary<string, object>);
		// Every key read here must be present, from key through endTimes; a missing one throws.
		key = (string)dict["key"];

		displayNames = new Dictionary<string, string>();
		// Title and description values must be strings, since each is cast directly.
		Dictionary<string, object> names = dict["displayNames"] as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> pair in names)
		{
			displayNames.Add(pair.Key, (string)pair.Value);
		}

		descriptions = new Dictionary<string, string>();
		Dictionary<string, object> descs = dict["descriptions"] as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> pair in descs)
		{
			descriptions.Add(pair.Key, (string)pair.Value);
		}

		sprite = (string)dict["sprite"];
		spriteBase = (string)dict["spriteBase"];
		spriteTopClosed = (string)dict["spriteTopClosed"];
		spriteTopOpen = (string)dict["spriteTopOpen"];
		lootTable = (string)dict["lootTable"];
		// isLarge and amount go through Convert, so both numeric and string forms parse.
		isLarge = Convert.ToBoolean(dict["isLarge"]);
		amount = Convert.ToInt32(dict["amount"]);
		endTimes = new List<int>();
		// endTimes must hold a List<int>; its values are copied into a new list, so the box does
		// not share the source list.
		List<int> originalList = dict["endTimes"] as List<int>;
		foreach (int time in originalList)
		{
			endTimes.Add(time);
		}

	}
}
