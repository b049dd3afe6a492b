/*
 * Reads the game's XML configuration into typed objects. GameConfig.Load walks the *.xml files of
 * a folder in ordinal name order and passes each element child of a file's root to LoadSection.
 * LoadSection picks a reader's GetByXml or GetManyByXml by the element name and stores the result
 * on the GameConfig. List sections append across files, dictionary sections replace entries by
 * key, and single-object sections keep the last one read. Static lookups such as
 * ExpansionsConfig.GetRampingCost, RailConfig.GetRailConfig and the campaign finders search
 * Main.gameConfig, the instance Load is filling. Expansion numbers, age limits and ramping costs
 * are held as FuzzedInt and read back only with the matching static FuzzingCoefficients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Expansion settings from the "expansions" section: citizen counts, a time scale, a limit per age,
/// ramping costs by expansion number and clear rewards by tier. Every scalar property stores a
/// FuzzedInt built with ageLimitCoefficients and decodes it with the same coefficients on read.
/// </summary>
public class ExpansionsConfig
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3156449340u;

	private const uint XOR2 = 94464367u;

	/// <summary>
	/// This one static instance is passed by ref to every FuzzedInt.Create and Get in
	/// ExpansionsConfig, including the ageLimits entries built in GetByXml. Code outside the class
	/// that reads the public ageLimits array needs it too.
	/// </summary>
	public static FuzzingCoefficients ageLimitCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3156449340u,
		xor2 = 94464367u
	};

	private FuzzedInt fuzzedNumCitizens;

	private FuzzedInt fuzzedOverrideNumCitizens;

	private FuzzedInt fuzzedTimeScaleInteger;

	private FuzzedInt fuzzedTimeScaleFractional;

	/// <summary>
	/// Indexed by age minus one and sized GlobalVars.NUM_AGES. An age that has no &lt;limit&gt;
	/// element keeps the array's default element.
	/// </summary>
	public FuzzedInt[] ageLimits;

	/// <summary>
	/// Set only by GetByXml and read through the static GetRampingCost family, which goes through
	/// Main.gameConfig.expansions rather than through this instance.
	/// </summary>
	private List<ExpansionCost> rampingCosts;

	/// <summary>
	/// Filled from the &lt;tier&gt; children of &lt;spawnGroups&gt; and searched by
	/// GetExpansionClear.
	/// </summary>
	private List<ExpansionClearConfig> expansionClears;

	/// <summary>
	/// The getter decodes fuzzedNumCitizens. The setter replaces the field with a newly created
	/// FuzzedInt, so each assignment stores a fresh encoded value.
	/// </summary>
	public int citizenCost
	{
		get
		{
			return fuzzedNumCitizens.Get(ref ageLimitCoefficients);
		}
		set
		{
			fuzzedNumCitizens = FuzzedInt.Create(ref ageLimitCoefficients, value);
		}
	}

	/// <summary>
	/// GetByXml defaults this to citizenCost when the overrideNumCitizens attribute is absent.
	/// </summary>
	public int overrideNumCitizens
	{
		get
		{
			return fuzzedOverrideNumCitizens.Get(ref ageLimitCoefficients);
		}
		set
		{
			fuzzedOverrideNumCitizens = FuzzedInt.Create(ref ageLimitCoefficients, value);
		}
	}

	/// <summary>
	/// Stored as a whole part plus thousandths, and anything finer is dropped. Setting 1.2345
	/// stores 1 and (int)(1234.5 % 1000) = 234, so the getter returns 1 + 234/1000 = 1.234. Setting
	/// 1.5 stores 1 and 500 and reads back exactly 1.5.
	/// </summary>
	public double timeScale
	{
		get
		{
			return fuzzedTimeScaleInteger.Get(ref ageLimitCoefficients) + (double)fuzzedTimeScaleFractional.Get(ref ageLimitCoefficients) / 1000.0;
		}
		set
		{
			fuzzedTimeScaleInteger = FuzzedInt.Create(ref ageLimitCoefficients, (int)value);
			// Multiplying by 1000 and taking the remainder keeps only the first three decimal
			// digits. The whole part is stored separately on the line above.
			fuzzedTimeScaleFractional = FuzzedInt.Create(ref ageLimitCoefficients, (int)(value * 1000.0 % 1000.0));
		}
	}

	/// <summary>
	/// Builds the config from one &lt;expansions&gt; element. citizenCost has to be assigned before
	/// overrideNumCitizens, because the default for overrideNumCitizens is read back from
	/// citizenCost. timeScale defaults to 1.0 when the attribute is absent.
	/// </summary>
	public static ExpansionsConfig GetByXml(BXmlNode node)
	{
		ExpansionsConfig expansionsConfig = new ExpansionsConfig();
		expansionsConfig.citizenCost = Util.BXmlInt(node, "citizenCost");
		expansionsConfig.overrideNumCitizens = Util.BXmlInt(node, "overrideNumCitizens", expansionsConfig.citizenCost);
		expansionsConfig.timeScale = Util.BXmlDouble(node, "timeScale", 1.0);
		// Every <limit> is placed at its 1-based age minus one. For example, age="1" fills index
		// 0. An age of 0, or one above GlobalVars.NUM_AGES, throws IndexOutOfRangeException.
		expansionsConfig.ageLimits = new FuzzedInt[GlobalVars.NUM_AGES];
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("ageLimits").FindChildren("limit");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			expansionsConfig.ageLimits[Util.BXmlInt(item, "age") - 1] = FuzzedInt.Create(ref ageLimitCoefficients, Util.BXmlInt(item, "amount"));
		}
		BXmlNode bXmlNode = node.FindChild("rampingCosts");
		expansionsConfig.rampingCosts = ExpansionCost.GetManyByXml(bXmlNode.FindChildren("cost"));
		BXmlNode bXmlNode2 = node.FindChild("spawnGroups");
		expansionsConfig.expansionClears = ExpansionClearConfig.GetManyByXml(bXmlNode2.FindChildren("tier"));
		return expansionsConfig;
	}

	/// <summary>
	/// Static, so it counts the ramping costs of the loaded Main.gameConfig and not those of any
	/// particular instance.
	/// </summary>
	public static int GetNumRampingCosts()
	{
		return Main.gameConfig.expansions.rampingCosts.Count;
	}

	/// <summary>
	/// Linear search that returns the first clear whose number equals tier, or null if none
	/// matches.
	/// </summary>
	public ExpansionClearConfig GetExpansionClear(int tier)
	{
		foreach (ExpansionClearConfig expansionClear in expansionClears)
		{
			if (expansionClear.number == tier)
			{
				return expansionClear;
			}
		}
		return null;
	}

	/// <summary>
	/// expansionNum is zero-based, while the stored numbers are compared to expansionNum + 1. So
	/// expansionNum 0 finds the cost whose number is 1. Each number is decoded with
	/// numberCoefficients. When no number matches, the call falls through to GetMaxRampingCost.
	/// </summary>
	public static ExpansionCost GetRampingCost(int expansionNum)
	{
		foreach (ExpansionCost rampingCost in Main.gameConfig.expansions.rampingCosts)
		{
			if (rampingCost.number.Get(ref ExpansionCost.numberCoefficients) == expansionNum + 1)
			{
				return rampingCost;
			}
		}
		return GetMaxRampingCost();
	}

	/// <summary>
	/// Asks for index Count - 1, which GetRampingCost compares against number Count. With five
	/// costs numbered 1 to 5, this is GetRampingCost(4), which returns the cost numbered 5.
	/// </summary>
	public static ExpansionCost GetMaxRampingCost()
	{
		return GetRampingCost(GetNumRampingCosts() - 1);
	}
}
/// <summary>
/// One tier of the expansion spawn groups: a number, the tags of the objects spawned, and the
/// resource rewards. The objects and rewards are both read from the &lt;group&gt; child.
/// </summary>
public class ExpansionClearConfig{public int number;public List<TagEnum> objectsSpawned;public List<DeltaConfig> rewards;

	/// <summary>
	/// Returns one entry for each node, in document order.
	/// </summary>
	public static List<ExpansionClearConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<ExpansionClearConfig> list = new List<ExpansionClearConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			ExpansionClearConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	public static ExpansionClearConfig GetByXml(BXmlNode node)
	{
		ExpansionClearConfig expansionClearConfig = new ExpansionClearConfig();
		// The tier number comes from the "name" attribute, and GetExpansionClear compares against
		// it.
		expansionClearConfig.number = Util.BXmlInt(node, "name");
		expansionClearConfig.objectsSpawned = new List<TagEnum>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("group").FindChildren("object");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			expansionClearConfig.objectsSpawned.Add(Util.BXmlTagEnumNoEdit(item, "name"));
		}
		expansionClearConfig.rewards = new List<DeltaConfig>();
		BXmlNodeIterator bXmlNodeIterator2 = node.FindChild("group").FindChildren("resource");
		foreach (BXmlNode item2 in bXmlNodeIterator2)
		{
			// Each <resource> becomes DeltaConfig.Get(name tag, amount).
			expansionClearConfig.rewards.Add(DeltaConfig.Get(Util.BXmlTagEnumNoEdit(item2, "name"), Util.BXmlInt(item2, "amount")));
		}
		return expansionClearConfig;
	}}
/// <summary>
/// One ramping cost, the price of expanding at a given number. number and amount are FuzzedInt
/// values made with the public coefficients below. Callers must read number with numberCoefficients
/// and amount with amountCoefficients, as GetRampingCost does for number.
/// </summary>
public class ExpansionCost
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 31503111u;

	private const uint XOR2 = 1156755641u;

	public static FuzzingCoefficients numberCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 31503111u,
		xor2 = 1156755641u
	};

	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 31503111u,
		xor2 = 1156755641u
	};

	/// <summary>
	/// The 1-based expansion number that GetRampingCost compares with expansionNum + 1.
	/// </summary>
	public FuzzedInt number;

	public TagEnum resource;

	public FuzzedInt amount;

	/// <summary>
	/// Kept as a plain int rather than a FuzzedInt.
	/// </summary>
	public int originalAmount;

	private FuzzedInt fuzzedTime;

	private FuzzedInt fuzzedTimeMantissa;

	/// <summary>
	/// Stored as a whole part plus hundredths in two FuzzedInt fields. Setting 2.75 stores 2 and
	/// (int)(0.75 * 100) = 75, and the getter returns 2 + 75/100 = 2.75. Digits past the hundredths
	/// are dropped.
	/// </summary>
	public float time
	{
		get
		{
			return fuzzedTime.Get(ref amountCoefficients) + (float)fuzzedTimeMantissa.Get(ref amountCoefficients) / 100f;
		}
		set
		{
			fuzzedTime = FuzzedInt.Create(ref amountCoefficients, (int)value);
			fuzzedTimeMantissa = FuzzedInt.Create(ref amountCoefficients, (int)((value - (float)(int)value) * 100f));
		}
	}

	/// <summary>
	/// Starts both parts at an encoded 0, so time reads 0 until something sets it.
	/// </summary>
	public ExpansionCost()
	{
		fuzzedTime = FuzzedInt.Create(ref amountCoefficients, 0);
		fuzzedTimeMantissa = FuzzedInt.Create(ref amountCoefficients, 0);
	}

	public static List<ExpansionCost> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<ExpansionCost> list = new List<ExpansionCost>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			ExpansionCost item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// The object initializer runs after the constructor, so the time setter replaces the
	/// constructor's zeros. When originalCostAmount is absent, originalAmount defaults to
	/// costAmount: a FuzzedInt of costAmount is created and immediately decoded. time defaults to
	/// 0.
	/// </summary>
	public static ExpansionCost GetByXml(BXmlNode node)
	{
		return new ExpansionCost
		{
			number = FuzzedInt.Create(ref numberCoefficients, Util.BXmlInt(node, "number")),
			resource = Util.BXmlTagEnumNoEdit(node, "costType"),
			amount = FuzzedInt.Create(ref amountCoefficients, Util.BXmlInt(node, "costAmount")),
			originalAmount = Util.BXmlInt(node, "originalCostAmount", FuzzedInt.Create(ref amountCoefficients, Util.BXmlInt(node, "costAmount")).Get(ref amountCoefficients)),
			time = Util.BXmlFloat(node, "time", 0f)
		};
	}
}
/// <summary>
/// A rail: an id plus the steps read from its &lt;railStep&gt; children, in document order.
/// </summary>
public class RailConfig{public string id;public List<RailStepConfig> railSteps;

	/// <summary>
	/// Returns the first rail in Main.gameConfig.rails whose id matches, or null. LoadSection
	/// appends rails across files, so for duplicate ids the one loaded earliest wins.
	/// </summary>
	public static RailConfig GetRailConfig(string raildId)
	{
		foreach (RailConfig rail in Main.gameConfig.rails)
		{
			if (rail.id == raildId)
			{
				return rail;
			}
		}
		return null;
	}

	public static List<RailConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<RailConfig> list = new List<RailConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			RailConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// id defaults to an empty string when the attribute is absent.
	/// </summary>
	public static RailConfig GetByXml(BXmlNode node)
	{
		return new RailConfig
		{
			id = Util.BXmlString(node, "id", string.Empty),
			railSteps = RailStepConfig.GetManyByXml(node.FindChildren("railStep"))
		};
	}
}
/// <summary>
/// One rail step: a list of tags, plus string attributes keyed by name.
/// </summary>
public class RailStepConfig{public List<TagEnum> tags;public Dictionary<string, string> attribs;

	/// <summary>
	/// Returns 0 when the key is missing, because GetAttribValue then gives null and TryParse
	/// fails. A value that is not an integer also gives 0. For example, "12" gives 12 and "abc"
	/// gives 0.
	/// </summary>
	public int GetAttribInt(string key)
	{
		int.TryParse(GetAttribValue(key), out var result);
		return result;
	}

	/// <summary>
	/// Returns null for a missing key, without throwing.
	/// </summary>
	public string GetAttribValue(string key)
	{
		string value;
		if (attribs.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}

	public static List<RailStepConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<RailStepConfig> list = new List<RailStepConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			RailStepConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Reads tags from &lt;tags&gt;&lt;tag value=.../&gt; and attributes from
	/// &lt;attribs&gt;&lt;attrib name=... value=.../&gt;. When two attribs share a name, the later
	/// one overwrites the earlier.
	/// </summary>
	public static RailStepConfig GetByXml(BXmlNode node)
	{
		RailStepConfig railStepConfig = new RailStepConfig();
		railStepConfig.tags = new List<TagEnum>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("tags").FindChildren("tag");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			TagEnum item2 = Util.BXmlTagEnumNoEdit(item, "value");
			railStepConfig.tags.Add(item2);
		}
		railStepConfig.attribs = new Dictionary<string, string>();
		BXmlNodeIterator bXmlNodeIterator2 = node.FindChild("attribs").FindChildren("attrib");
		foreach (BXmlNode item3 in bXmlNodeIterator2)
		{
			string text = Util.BXmlString(item3, "name", string.Empty);
			// TALKING_HEAD_TEXT is not stored under its own name. The LocID read from
			// value/valueID is stored as its integer under TALKING_HEAD_TEXT_ID, so readers should
			// ask for that key, for example through GetAttribInt.
			if (text == "TALKING_HEAD_TEXT")
			{
				LocID locID = Util.BXmlLocID(item3, "value", "valueID");
				railStepConfig.attribs["TALKING_HEAD_TEXT_ID"] = ((int)locID).ToString();
			}
			else
			{
				railStepConfig.attribs[text] = Util.BXmlString(item3, "value", string.Empty);
			}
		}
		return railStepConfig;
	}
}
/// <summary>
/// Ties a campaign id to a level number, a required campaign and dot, and an age. Entries are
/// looked up in Main.gameConfig.campaignLevels.
/// </summary>
public class CampaignLevelConfig
{
	public TagEnum campaignId;

	public int level;

	public TagEnum requiredCampaign;

	public int requiredDot;

	public int age;

	/// <summary>
	/// Returns the first entry with this campaign id, or null.
	/// </summary>
	public static CampaignLevelConfig GetCampaignLevelConfig(TagEnum campaignId)
	{
		foreach (CampaignLevelConfig campaignLevel in Main.gameConfig.campaignLevels)
		{
			if (campaignLevel.campaignId == campaignId)
			{
				return campaignLevel;
			}
		}
		return null;
	}

	/// <summary>
	/// Overload that searches by level. Returns the first match, or null.
	/// </summary>
	public static CampaignLevelConfig GetCampaignLevelConfig(int level)
	{
		foreach (CampaignLevelConfig campaignLevel in Main.gameConfig.campaignLevels)
		{
			if (campaignLevel.level == level)
			{
				return campaignLevel;
			}
		}
		return null;
	}

	public static List<CampaignLevelConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CampaignLevelConfig> list = new List<CampaignLevelConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CampaignLevelConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	public static CampaignLevelConfig GetByXml(BXmlNode node)
	{
		return new CampaignLevelConfig
		{
			campaignId = Util.BXmlTagEnumNoEdit(node, "id"),
			level = Util.BXmlInt(node, "level"),
			requiredCampaign = Util.BXmlTagEnumNoEdit(node, "reqCampaign"),
			requiredDot = Util.BXmlInt(node, "reqDot"),
			age = Util.BXmlInt(node, "age")
		};
	}
}
/// <summary>
/// Like CampaignLevelConfig for events, with start and reset times and a duration in minutes.
/// </summary>
public class CTWEventLevelConfig
{
	public TagEnum ctwEventId;

	public int level;

	public int age;

	public DateTime startTime;

	public DateTime resetTime;

	public double durationInMinutes;

	/// <summary>
	/// Returns the first event level in Main.gameConfig.ctwEventLevels with this id, or null.
	/// </summary>
	public static CTWEventLevelConfig GetCTWEventLevelConfig(TagEnum ctwEventId)
	{
		foreach (CTWEventLevelConfig ctwEventLevel in Main.gameConfig.ctwEventLevels)
		{
			if (ctwEventLevel.ctwEventId == ctwEventId)
			{
				return ctwEventLevel;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first event level whose level matches, or null.
	/// </summary>
	public static CTWEventLevelConfig GetCTWEventLevelConfig(int level)
	{
		foreach (CTWEventLevelConfig item in Extensions._foreach<CTWEventLevelConfig>(Main.gameConfig.ctwEventLevels))
		{
			if (item.level == level)
			{
				return item;
			}
		}
		return null;
	}

	public static List<CTWEventLevelConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CTWEventLevelConfig> list = new List<CTWEventLevelConfig>(xmlNodeList.Count());
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CTWEventLevelConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// durationInMinutes defaults to 0. Both times are read with Util.BXmlDateTime.
	/// </summary>
	public static CTWEventLevelConfig GetByXml(BXmlNode node)
	{
		return new CTWEventLevelConfig
		{
			ctwEventId = Util.BXmlTagEnumNoEdit(node, "id"),
			level = Util.BXmlInt(node, "level"),
			age = Util.BXmlInt(node, "age"),
			startTime = Util.BXmlDateTime(node, "startTime"),
			resetTime = Util.BXmlDateTime(node, "resetTime"),
			durationInMinutes = Util.BXmlDouble(node, "durationInMinutes", 0.0)
		};
	}
}
/// <summary>
/// One edge of a campaign map, given as two int endpoints.
/// </summary>
public class CampaignEdgeConfig
{
	public int origin;

	public int destination;

	/// <summary>
	/// Returns one edge for each &lt;edge&gt; node, in document order.
	/// </summary>
	public static List<CampaignEdgeConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CampaignEdgeConfig> list = new List<CampaignEdgeConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CampaignEdgeConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	public static CampaignEdgeConfig GetByXml(BXmlNode node)
	{
		return new CampaignEdgeConfig
		{
			origin = Util.BXmlInt(node, "origin"),
			destination = Util.BXmlInt(node, "destination")
		};
	}
}
/// <summary>
/// One dot of a campaign map: display strings, its map file, its position and its rewards. Its star
/// count comes from the campaign manager.
/// </summary>
public class CampaignDotConfig
{
	public int id;

	public string spriteName;

	public string mapFile;

	public bool canAttack;

	public LocID displayNameID;

	public LocID descriptionID;

	public Vector3 position;

	public List<DeltaConfig> rewards;

	public string completionMessage;

	public string postDescription;

	public bool hasReward;

	public TagEnum lifetimeStat;

	public bool hasKhan;

	public string ftue;

	/// <summary>
	/// Builds the key as the current campaign, "_" and this dot's id. Campaign C with dot 3 gives
	/// "C_3". It then reads that key's STARS resource.
	/// </summary>
	public int GetStarCount()
	{
		string campaignId = Main.GetInstance().campaignMgr.GetCurrentCampaign() + "_" + id;
		return Main.GetInstance().campaignMgr.GetResourceForCampaign(campaignId, TagEnum.STARS);
	}

	/// <summary>
	/// Uses the same key as GetStarCount and returns true when the star count is 5 or more.
	/// </summary>
	public bool HasMaxStars()
	{
		string campaignId = Main.GetInstance().campaignMgr.GetCurrentCampaign() + "_" + id;
		int resourceForCampaign = Main.GetInstance().campaignMgr.GetResourceForCampaign(campaignId, TagEnum.STARS);
		return resourceForCampaign >= 5;
	}

	public static List<CampaignDotConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CampaignDotConfig> list = new List<CampaignDotConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CampaignDotConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Reads the attributes one by one. The position comes from the x and y of the &lt;position&gt;
	/// child, with z fixed at 0. Rewards come from &lt;rewards&gt;&lt;resource&gt; through
	/// DeltaConfig.GetFromXmlNoMax.
	/// </summary>
	public static CampaignDotConfig GetByXml(BXmlNode node)
	{
		CampaignDotConfig campaignDotConfig = new CampaignDotConfig();
		campaignDotConfig.id = Util.BXmlInt(node, "id");
		campaignDotConfig.spriteName = Util.BXmlString(node, "spriteName", string.Empty);
		campaignDotConfig.mapFile = Util.BXmlString(node, "mapFile", string.Empty);
		campaignDotConfig.canAttack = Util.BXmlBool(node, "canAttack", false);
		campaignDotConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		campaignDotConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		BXmlNode bXmlNode = node.FindChild("position");
		campaignDotConfig.position = new Vector3(Util.BXmlFloat(bXmlNode, "x"), Util.BXmlFloat(bXmlNode, "y"), 0f);
		campaignDotConfig.completionMessage = Util.BXmlString(node, "completionMessage", string.Empty);
		campaignDotConfig.postDescription = Util.BXmlString(node, "postDescription", string.Empty);
		campaignDotConfig.ftue = Util.BXmlString(node, "ftue", string.Empty);
		campaignDotConfig.lifetimeStat = Util.BXmlTagEnumNoEdit(node, "lifetimeStat");
		campaignDotConfig.hasKhan = Util.BXmlBool(node, "hasKhan");
		campaignDotConfig.rewards = new List<DeltaConfig>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("rewards").FindChildren("resource");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			campaignDotConfig.rewards.Add(DeltaConfig.GetFromXmlNoMax(item));
		}
		// Derived rather than read, so it is true exactly when at least one reward element was
		// present.
		campaignDotConfig.hasReward = campaignDotConfig.rewards.Count > 0;
		return campaignDotConfig;
	}
}
/// <summary>
/// A campaign: its id, display name, completion rewards, dots and edges.
/// </summary>
public class CampaignConfig
{
	public TagEnum id;

	public LocID displayNameId;

	public List<DeltaConfig> rewards;

	public List<CampaignDotConfig> campaignDots;

	public List<CampaignEdgeConfig> campaignEdges;

	/// <summary>
	/// Returns the first campaign in Main.gameConfig.campaigns with this id, or null.
	/// </summary>
	public static CampaignConfig GetCampaignConfig(TagEnum campaignID)
	{
		foreach (CampaignConfig campaign in Main.gameConfig.campaigns)
		{
			if (campaign.id == campaignID)
			{
				return campaign;
			}
		}
		return null;
	}

	public static List<CampaignConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CampaignConfig> list = new List<CampaignConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CampaignConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Rewards come from &lt;campaignRewards&gt;. Dots and edges come from the &lt;dots&gt; and
	/// &lt;edges&gt; children, through the dot and edge readers.
	/// </summary>
	public static CampaignConfig GetByXml(BXmlNode node)
	{
		CampaignConfig campaignConfig = new CampaignConfig();
		campaignConfig.id = Util.BXmlTagEnumNoEdit(node, "id");
		campaignConfig.displayNameId = Util.BXmlLocID(node, "displayName", "displayNameID");
		campaignConfig.rewards = new List<DeltaConfig>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("campaignRewards").FindChildren("resource");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			campaignConfig.rewards.Add(DeltaConfig.GetFromXmlNoMax(item));
		}
		campaignConfig.campaignDots = CampaignDotConfig.GetManyByXml(node.FindChild("dots").FindChildren("dot"));
		campaignConfig.campaignEdges = CampaignEdgeConfig.GetManyByXml(node.FindChild("edges").FindChildren("edge"));
		return campaignConfig;
	}
}
/// <summary>
/// Same layout as CampaignConfig, and read the same way, including the &lt;campaignRewards&gt;
/// element name. The results are kept in Main.gameConfig.ctwEvents.
/// </summary>
public class CTWEventConfig
{
	public TagEnum id;

	public LocID displayNameId;

	public List<DeltaConfig> rewards;

	public List<CampaignDotConfig> campaignDots;

	public List<CampaignEdgeConfig> campaignEdges;

	/// <summary>
	/// Returns the first event with this id, or null.
	/// </summary>
	public static CTWEventConfig GetCTWEventConfig(TagEnum ctwEventID)
	{
		foreach (CTWEventConfig ctwEvent in Main.gameConfig.ctwEvents)
		{
			if (ctwEvent.id == ctwEventID)
			{
				return ctwEvent;
			}
		}
		return null;
	}

	public static List<CTWEventConfig> GetManyByXml(BXmlNodeIterator xmlNodeList)
	{
		List<CTWEventConfig> list = new List<CTWEventConfig>();
		foreach (BXmlNode xmlNode in xmlNodeList)
		{
			CTWEventConfig item = GetByXml(xmlNode);
			list.Add(item);
		}
		return list;
	}

	public static CTWEventConfig GetByXml(BXmlNode node)
	{
		CTWEventConfig cTWEventConfig = new CTWEventConfig();
		cTWEventConfig.id = Util.BXmlTagEnumNoEdit(node, "id");
		cTWEventConfig.displayNameId = Util.BXmlLocID(node, "displayName", "displayNameID");
		cTWEventConfig.rewards = new List<DeltaConfig>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("campaignRewards").FindChildren("resource");
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			cTWEventConfig.rewards.Add(DeltaConfig.GetFromXmlNoMax(item));
		}
		cTWEventConfig.campaignDots = CampaignDotConfig.GetManyByXml(node.FindChild("dots").FindChildren("dot"));
		cTWEventConfig.campaignEdges = CampaignEdgeConfig.GetManyByXml(node.FindChild("edges").FindChildren("edge"));
		return cTWEventConfig;
	}
}
/// <summary>
/// Reads clips from &lt;AudioClips&gt;&lt;AudioClip&gt; and streams from
/// &lt;AudioStreams&gt;&lt;AudioStream&gt;, each list in document order.
/// </summary>
public class AudioConfig{public List<AudioClipConfig> audioClips;public List<AudioStreamConfig> audioStreams;

	public static AudioConfig GetByXml(BXmlNode xml)
	{
		AudioConfig audioConfig = new AudioConfig();
		BXmlNodeIterator bXmlNodeIterator = xml.FindChild("AudioClips").FindChildren("AudioClip");
		audioConfig.audioClips = new List<AudioClipConfig>(bXmlNodeIterator.Count());
		foreach (BXmlNode item in bXmlNodeIterator)
		{
			AudioClipConfig item2 = AudioClipConfig.GetByXml(item);
			audioConfig.audioClips.Add(item2);
		}
		bXmlNodeIterator = xml.FindChild("AudioStreams").FindChildren("AudioStream");
		audioConfig.audioStreams = new List<AudioStreamConfig>(bXmlNodeIterator.Count());
		foreach (BXmlNode item3 in bXmlNodeIterator)
		{
			AudioStreamConfig item4 = AudioStreamConfig.GetByXml(item3);
			audioConfig.audioStreams.Add(item4);
		}
		return audioConfig;
	}}
/// <summary>
/// One streamed audio track: its file, volume, loop flag, and fade times and curves. The curves are
/// parsed from strings by Enum.Parse, ignoring case. Enum.Parse throws ArgumentException when the
/// name is empty or not in AudioCurve, so a stream whose fadeInCurve or fadeOutCurve attribute is
/// missing, and so defaults to an empty string, stops the load. volume defaults to 1, fades to 0
/// and loop to false.
/// </summary>
public class AudioStreamConfig{
	public TagEnum tag;

	public string file;

	public float fadeInTime;

	public float fadeOutTime;

	public AudioCurve fadeInCurve;

	public AudioCurve fadeOutCurve;

	public float volume;

	public bool loop;

	public static AudioStreamConfig GetByXml(BXmlNode xml)
	{
		return new AudioStreamConfig
		{
			tag = Util.BXmlTagEnumNoEdit(xml, "tag"),
			file = Util.BXmlString(xml, "file", string.Empty),
			volume = Util.BXmlFloat(xml, "volume", 1f),
			fadeInTime = Util.BXmlFloat(xml, "fadeIn", 0f),
			fadeOutTime = Util.BXmlFloat(xml, "fadeOut", 0f),
			fadeInCurve = (AudioCurve)Enum.Parse(typeof(AudioCurve), Util.BXmlString(xml, "fadeInCurve", string.Empty), true),
			fadeOutCurve = (AudioCurve)Enum.Parse(typeof(AudioCurve), Util.BXmlString(xml, "fadeOutCurve", string.Empty), true),
			loop = Util.BXmlBool(xml, "loop", false)
		};
	}}
/// <summary>
/// One sound effect entry. It reads the element's attributes directly, not through the BXml
/// helpers.
/// </summary>
public class AudioClipConfig
{
	public TagEnum tag;

	public string action = string.Empty;

	public int[] levels;

	public string[] files;

	public float volume = 1f;

	public float randomPitch;

	public float randomVolume;

	public float delay;

	public int limit;

	public float interval;

	public bool loop;

	/// <summary>
	/// Sets the defaults before reading the attributes: volume 1, limit 3, and interval taken from
	/// GlobalVars.AUDIO_STACKING_THRESHOLD_MS converted from ms to seconds, so 100 becomes 0.1.
	/// Attribute names not listed in the switch are ignored. An unparsable limit or interval keeps
	/// its default.
	/// </summary>
	public static AudioClipConfig GetByXml(BXmlNode xml)
	{
		AudioClipConfig audioClipConfig = new AudioClipConfig();
		string filesText = string.Empty;
		string levelsText = string.Empty;
		audioClipConfig.limit = 3;
		audioClipConfig.interval = (float)GlobalVars.AUDIO_STACKING_THRESHOLD_MS * 0.001f;
		foreach (BXmlAttribute attribute in xml.Attributes)
		{
			string value = attribute.Value;
			switch (attribute.Name)
			{
			case "tag":
				audioClipConfig.tag = Util.ParseTagEnumNoEdit(value);
				break;
			case "action":
				audioClipConfig.action = value;
				break;
			case "files":
				filesText = value;
				break;
			case "levels":
				levelsText = value;
				break;
			case "volume":
				audioClipConfig.volume = Util.ParseFloat(value, 1f);
				break;
			case "randomPitch":
				audioClipConfig.randomPitch = Util.ParseFloat(value, 0f);
				break;
			case "randomVolume":
				audioClipConfig.randomVolume = Util.ParseFloat(value, 0f);
				break;
			case "limit":
				audioClipConfig.limit = Util.ParseInt(value, audioClipConfig.limit);
				break;
			case "delay":
				audioClipConfig.delay = Util.ParseFloat(value, 0f);
				break;
			case "interval":
				audioClipConfig.interval = Util.ParseFloat(value, audioClipConfig.interval);
				break;
			case "loop":
				audioClipConfig.loop = Util.ParseBool(value, false);
				break;
			}
		}
		// Spaces are removed and empty entries are kept, so "a.ogg, b.ogg" gives two names. With
		// no files attribute the array still has one element.
		audioClipConfig.files = filesText.Replace(" ", string.Empty).Split(',');
		// Spaces and empty entries are removed, so "1, 2,,3" gives {1, 2, 3}. An entry that does
		// not parse stays 0. With no levels at all the array is a single 0.
		string[] array = levelsText.Replace(" ", string.Empty).Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length != 0)
		{
			audioClipConfig.levels = new int[array.Length];
			for (int i = 0; i < array.Length; i++)
			{
				int.TryParse(array[i], out audioClipConfig.levels[i]);
			}
		}
		else
		{
			audioClipConfig.levels = new int[1];
		}
		return audioClipConfig;
	}
}
/// <summary>
/// One level's cost for a recipe: a resource key, an amount, and a time with its scale.
/// RecipeConfig.GetByXml fills id, resourceKey, amount, time and timeScale, with timeScale
/// defaulting to 1.0.
/// </summary>
public class RecipeLevelCostConfig{public int id;public TagEnum resourceKey;public int amount;public double time;public double timeScale;public int originalAmount;}
/// <summary>
/// A recipe with a level range, a delivery time, a prerequisite tag, per-level costs, inputs per
/// level and a shared list of outputs. inputs[level - 1] holds that level's inputs. SetInputs can
/// replace the inputs after load.
/// </summary>
public class RecipeConfig{public string name;public LocID displayNameID;public int minLevel;public int maxLevel;public double deliveryTime;public TagEnum prereq;public List<RecipeLevelCostConfig> levelCosts;public List<DeltaConfig>[] inputs;public List<DeltaConfig> outputs;

	/// <summary>
	/// The inputs array is sized by the number of &lt;inputs&gt; elements. Each element goes at its
	/// "level" attribute minus one, and level defaults to 1. Levels 1 and 2 fill indexes 0 and 1. A
	/// level above the element count throws IndexOutOfRangeException. A level that no element names
	/// leaves its slot null.
	/// </summary>
	public static RecipeConfig GetByXml(BXmlNode node)
	{
		RecipeConfig recipeConfig = new RecipeConfig();
		recipeConfig.name = Util.BXmlString(node, "name", string.Empty);
		recipeConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		recipeConfig.minLevel = Util.BXmlInt(node, "minLevel");
		recipeConfig.maxLevel = Util.BXmlInt(node, "maxLevel");
		recipeConfig.deliveryTime = Util.BXmlDouble(node, "deliveryTime");
		recipeConfig.prereq = Util.BXmlTagEnumNoEdit(node, "prereq");
		recipeConfig.levelCosts = new List<RecipeLevelCostConfig>();
		BXmlNodeIterator bXmlNodeIterator = node.FindChild("levelCosts").FindChildren("level");
		foreach (BXmlNode child in bXmlNodeIterator)
		{
			RecipeLevelCostConfig recipeLevelCostConfig = new RecipeLevelCostConfig();
			recipeLevelCostConfig.id = Util.BXmlInt(child, "id");
			recipeLevelCostConfig.resourceKey = Util.BXmlTagEnumNoEdit(child, "resourceKey");
			recipeLevelCostConfig.amount = Util.BXmlInt(child, "amount");
			recipeLevelCostConfig.time = Util.BXmlDouble(child, "time");
			recipeLevelCostConfig.timeScale = Util.BXmlDouble(child, "timeScale", 1.0);
			recipeConfig.levelCosts.Add(recipeLevelCostConfig);
		}
		BXmlNodeIterator bXmlNodeIterator2 = node.FindChildren("inputs");
		recipeConfig.inputs = new List<DeltaConfig>[bXmlNodeIterator2.Count()];
		foreach (BXmlNode item in bXmlNodeIterator2)
		{
			int num = Util.BXmlInt(item, "level", 1);
			recipeConfig.inputs[num - 1] = DeltaConfig.GetManyByXml(item.FindChildren("input"));
		}
		recipeConfig.outputs = DeltaConfig.GetManyByXml(node.FindChild("outputs").FindChildren("output"));
		return recipeConfig;
	}

	public static List<RecipeConfig> GetManyByXml(BXmlNodeIterator nodes)
	{
		List<RecipeConfig> list = new List<RecipeConfig>();
		foreach (BXmlNode node in nodes)
		{
			RecipeConfig item = GetByXml(node);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// A level within the array returns inputs[level - 1]. A level past the end falls back to the
	/// first entry. An empty array returns a new empty list. With two levels, level 3 returns
	/// inputs[0].
	/// </summary>
	public List<DeltaConfig> GetInputs(int level = 1)
	{
		if (level <= inputs.Length)
		{
			return inputs[level - 1];
		}
		if (inputs.Length > 0)
		{
			return inputs[0];
		}
		return new List<DeltaConfig>();
	}

	/// <summary>
	/// Replaces all inputs. Each dictionary becomes one level, in array order. Each key is mapped
	/// to a tag by Tag.GetTagFromString, and each value is converted with Convert.ToInt32 and set
	/// as the amount.
	/// </summary>
	public void SetInputs(Dictionary<string, object>[] newInputs)
	{
		inputs = new List<DeltaConfig>[newInputs.GetLength(0)];
		for (int i = 0; i < newInputs.GetLength(0); i++)
		{
			List<DeltaConfig> list = new List<DeltaConfig>();
			foreach (KeyValuePair<string, object> item in newInputs[i])
			{
				DeltaConfig deltaConfig = new DeltaConfig();
				deltaConfig.tag = Tag.GetTagFromString(item.Key);
				deltaConfig.SetAmount(Convert.ToInt32(item.Value));
				list.Add(deltaConfig);
			}
			inputs[i] = list;
		}
	}
}
/// <summary>
/// Server-driven input costs with an expiry. GetFromServer acts only when both end_time_ms and
/// costs are present. It turns milliseconds into seconds (90000 becomes 90.0) and parses costs as a
/// JSON string. SetInputs clears and rebuilds coalitions, casting each value with "as", so a value
/// of another type is stored as null. ShouldRefresh is true once less than one second remains,
/// including when the time has already passed.
/// </summary>
public class CoalitionConfig{public double inputRefreshTime;public Dictionary<string, Dictionary<string, object>[]> coalitions;public CoalitionConfig(){inputRefreshTime = 0.0;coalitions = new Dictionary<string, Dictionary<string, object>[]>();}public void GetFromServer(Dictionary<string, object> coalition_data){object value;coalition_data.TryGetValue("end_time_ms",out value);object value2;coalition_data.TryGetValue("costs",out value2);if (value != null&&value2!=null) {double time=Convert.ToDouble(value)/1000.0;SetInputRefreshTime(time);Dictionary<string, object> newInputs=Util.JsonDeserialize<Dictionary<string, object>>((string)value2);SetInputs(newInputs);}}public bool ShouldRefresh(){return inputRefreshTime-Main.getTime()<1.0;}public double GetRemainingRecipeInputRefreshTime(){return inputRefreshTime-Main.getTime();}public void SetInputRefreshTime(double time){inputRefreshTime=time;}public void SetInputs(Dictionary<string, object> recipes){coalitions.Clear();foreach (KeyValuePair<string,object> recipe in recipes){Dictionary<string, object>[] value=recipe.Value as Dictionary<string, object>[];coalitions.Add(recipe.Key,value);}}}
/// <summary>
/// Reads every &lt;recipe&gt; child of the node through RecipeConfig.GetManyByXml.
/// </summary>
public class TradeHelperConfig{public List<RecipeConfig> recipes;public TradeHelperConfig(BXmlNode config){recipes=RecipeConfig.GetManyByXml(config.FindChildren("recipe"));}}
/// <summary>
/// The box comes from the x, y and z attributes, passed through Util.ClampV3 with 0.5f. The other
/// fields are plain float attributes.
/// </summary>
public class IsoBodyConfig{public Vector3 box;public float speed;public float fallSpeed;public float touchExtraPadding;public float touchExtraCornerRadius;public float touchUpOffset;public IsoBodyConfig(BXmlNode config){box=Util.ClampV3(new Vector3(Util.BXmlFloat(config,"x"),Util.BXmlFloat(config,"y"),Util.BXmlFloat(config,"z")),0.5f);speed=Util.BXmlFloat(config,"speed");fallSpeed=Util.BXmlFloat(config,"fallSpeed");touchExtraPadding=Util.BXmlFloat(config,"touchExtraPadding");touchExtraCornerRadius=Util.BXmlFloat(config,"touchExtraCornerRadius");touchUpOffset=Util.BXmlFloat(config,"touchUpOffset");}}
/// <summary>
/// Reads four attributes of the given node, with no defaults passed.
/// </summary>
public class TroopHelperConfig{public bool nationSpecific;public int nationLevel;public int attackAnimations;public TagEnum ai;public TroopHelperConfig(BXmlNode config){nationSpecific=Util.BXmlBool(config,"nationSpecific");nationLevel=Util.BXmlInt(config,"nationLevel");attackAnimations=Util.BXmlInt(config,"attackAnimations");ai=Util.BXmlTagEnumNoEdit(config,"ai");}}
public class TestHelperConfig{public TestHelperConfig(BXmlNode config){}}

/// <summary>
/// The whole game config, held in Main.gameConfig. Load reads every *.xml file of the config folder; each
/// child of a file's root element is one section, named as the field it fills.
/// </summary>
public class GameConfig
{
	/// <summary>
	/// Dictionaries keyed by TagEnum use TagEnumComparer.Instance. Entries are replaced by key when
	/// a later file defines the same id.
	/// </summary>
	public Dictionary<TagEnum, EntityConfig> entities = new Dictionary<TagEnum, EntityConfig>(TagEnumComparer.Instance);
	public Dictionary<TagEnum, TroopConfig> troops = new Dictionary<TagEnum, TroopConfig>(TagEnumComparer.Instance);
	public Dictionary<TagEnum, SpellConfig> spells = new Dictionary<TagEnum, SpellConfig>(TagEnumComparer.Instance);
	/// <summary>
	/// Troop type, then age, then level. LoadSection replaces a troop's whole age map whenever that
	/// troop appears again.
	/// </summary>
	public Dictionary<TagEnum, Dictionary<int, int>> troopAges = new Dictionary<TagEnum, Dictionary<int, int>>(TagEnumComparer.Instance);
	public Dictionary<string, TechConfig> techs = new Dictionary<string, TechConfig>();
	public Dictionary<int, MasterConfig> masters = new Dictionary<int, MasterConfig>();
	public Dictionary<int, MasterySkillConfig> masterySkills = new Dictionary<int, MasterySkillConfig>();
	public Dictionary<int, List<MasterySkillGrowthConfig>> masterySkillGrowths = new Dictionary<int, List<MasterySkillGrowthConfig>>();
	public List<NationConfig> nations = new List<NationConfig>();
	public List<AchievementConfig> achievements = new List<AchievementConfig>();
	public List<QuestConfig> quests = new List<QuestConfig>();
	public Dictionary<TagEnum, AdvisorConfig> advisorConfigs = new Dictionary<TagEnum, AdvisorConfig>(TagEnumComparer.Instance);
	/// <summary>
	/// Advisors marked explicit="true". They are kept in a list, so duplicates are not merged,
	/// unlike advisorConfigs.
	/// </summary>
	public List<AdvisorConfig> advisorConfigsExplicit = new List<AdvisorConfig>();
	public List<TagEnum> advisorOffMarketItems = new List<TagEnum>();
	public List<CollectibleConfig> collectibles = new List<CollectibleConfig>();
	public List<ExpeditionConfig> expeditions = new List<ExpeditionConfig>();
	public Dictionary<string, ImageConfig> images = new Dictionary<string, ImageConfig>();
	public Dictionary<string, UIImageConfig> uiImages = new Dictionary<string, UIImageConfig>();
	public Dictionary<string, UIAssetConfig> uiBundles = new Dictionary<string, UIAssetConfig>();
	public List<LeagueConfig> leagues = new List<LeagueConfig>();
	public List<LoadingTipConfig> loadingTips = new List<LoadingTipConfig>();
	public List<MarketItemConfig> marketItems = new List<MarketItemConfig>();
	public Dictionary<TagEnum, PeaceTreatyConfig> peaceTreaties = new Dictionary<TagEnum, PeaceTreatyConfig>(TagEnumComparer.Instance);
	public Dictionary<string, PromoConfig> saleConfigs = new Dictionary<string, PromoConfig>();
	public Dictionary<string, PromoConfig> conditionalSaleConfigs = new Dictionary<string, PromoConfig>();
	public List<SpecialDealConfig> specialDeals = new List<SpecialDealConfig>();
	/// <summary>
	/// Sections created empty here are never null, even if no file has them. The fields without an
	/// initializer are filled by LoadSection or by Load's fallbacks.
	/// </summary>
	public WorldWarConfig worldWarConfig = new WorldWarConfig();
	public WorldWarChestLootConfig worldWarChestLootConfig = new WorldWarChestLootConfig();
	/// <summary>
	/// Null until an &lt;expansions&gt; section is read. Load builds it from NullNode if no file
	/// had one.
	/// </summary>
	public ExpansionsConfig expansions;
	public List<RailConfig> rails = new List<RailConfig>();
	public List<CampaignConfig> campaigns = new List<CampaignConfig>();
	public List<CampaignLevelConfig> campaignLevels = new List<CampaignLevelConfig>();
	public List<CTWEventConfig> ctwEvents = new List<CTWEventConfig>();
	public List<CTWEventLevelConfig> ctwEventLevels = new List<CTWEventLevelConfig>();
	public AudioConfig audioConfig;
	public CoalitionConfig coalitionConfig = new CoalitionConfig();
	public List<ConsumableConfig> consumables = new List<ConsumableConfig>();
	public List<ConfigEventConfig> configEventConfigs = new List<ConfigEventConfig>();
	public List<AllianceGiftConfig> allianceGifts = new List<AllianceGiftConfig>();
	public AllianceLevelsConfig allianceLevelsConfig = new AllianceLevelsConfig();
	public AlliancePerksConfig alliancePerksConfig = new AlliancePerksConfig();
	public List<AnalyticsFilterConfig> analyticsFilterConfigs = new List<AnalyticsFilterConfig>();
	public ArtifactCraftingConfig artifactCraftingConfig;
	public List<ArtifactDailyCurrencyConfig> artifactDailyCurrencyConfigs = new List<ArtifactDailyCurrencyConfig>();
	public ArtifactDisplayConfig artifactDisplayConfig;
	public ArtifactLevelingConfig artifactLevelingConfig;
	public Dictionary<int, ArtifactModifierConfig> artifactModifierConfigs = new Dictionary<int, ArtifactModifierConfig>();
	public Dictionary<ArtifactQuality, ArtifactUpgradingConfig> artifactUpgradingConfig = new Dictionary<ArtifactQuality, ArtifactUpgradingConfig>();
	public MuseumExhibitionsConfig museumExhibitionsConfig;
	public LibraryTreeConfig libraryTreeConfig;
	public EncyclopediaConfig encyclopediaConfig;
	public NotificationConfig notifConfig;
	public Modifiers.ModifierManager modifiersManager;
	public Dictionary<string, TreasurePassEventConfig> treasurePassEventConfigs = new Dictionary<string, TreasurePassEventConfig>();
	// Set from the server's data while playing; null until then (callers check for null).
	public SupplyDropEventConfig supplyDropEventConfig;
	/// <summary>
	/// Assigned only by an eventConfig section. Load gives it no fallback, so it can stay null.
	/// </summary>
	public EventConfig eventConfig;
	public TravelingMerchantConfig travelingMerchantConfig;
	public CrownSaleInfoConfig crownSaleInfoConfig;
	public AgeUpDealConfig ageUpDealConfig;
	/// <summary>
	/// Null until a videoRewardConfigs section is read. Each entry is a Dictionary&lt;string,
	/// object&gt; of reward name to boxed int amount.
	/// </summary>
	public List<object> videoRewardConfigs;
	public Dictionary<string, FlavorTextConfig> flavorTexts = new Dictionary<string, FlavorTextConfig>();

	/// <summary>
	/// The data folder shipped with the game: data/config, looked for from the working directory and
	/// from the program's folder upward.
	/// </summary>
	public static string DefaultFolder
	{
		// Tries the working directory first, then AppContext.BaseDirectory, walking each one up to
		// its root. The first data/config folder that exists wins. A program under x/bin/Debug
		// with data in x/data/config checks x/bin/Debug, then x/bin, then x. If none is found, the
		// relative path is returned and resolves against the working directory when used.
		get
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string folder = Path.Combine(dir.FullName, "data", "config");
					if (Directory.Exists(folder))
					{
						return folder;
					}
				}
			}
			return Path.Combine("data", "config");
		}
	}

	/// <summary>
	/// Each call makes a new GameConfig and installs it in Main.gameConfig before reading, so a
	/// file that throws part way leaves a partly filled config installed. Only the folder's top
	/// level is searched. Ordinal sorting puts "B.xml" before "a.xml". Later files append to list
	/// sections, overwrite dictionary keys and replace single-object sections.
	/// </summary>
	public static GameConfig Load(string folder)
	{
		GameConfig config = new GameConfig();
		// Readers look up sections read before them (an entity's display finds its images), so
		// the config is current while it loads; files load in name order.
		Main.gameConfig = config;
		string[] files = Directory.GetFiles(folder, "*.xml");
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			config.LoadSections(LoadDocument(file).Root);
		}
		// Filled in the same way as the sections below when no file had an <expansions> section.
		if (config.expansions == null)
		{
			config.expansions = ExpansionsConfig.GetByXml(BXmlNode.NullNode);
		}
		// A section the data leaves out is read as empty, so its screens show nothing instead of failing.
		if (config.modifiersManager == null)
		{
			config.modifiersManager = ModifierDataConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.artifactCraftingConfig == null)
		{
			config.artifactCraftingConfig = ArtifactCraftingConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.artifactDisplayConfig == null)
		{
			config.artifactDisplayConfig = ArtifactDisplayConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.artifactLevelingConfig == null)
		{
			config.artifactLevelingConfig = ArtifactLevelingConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.museumExhibitionsConfig == null)
		{
			config.museumExhibitionsConfig = MuseumExhibitionsConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.libraryTreeConfig == null)
		{
			config.libraryTreeConfig = LibraryTreeConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.encyclopediaConfig == null)
		{
			config.encyclopediaConfig = new EncyclopediaConfig(BXmlNode.NullNode);
		}
		if (config.notifConfig == null)
		{
			config.notifConfig = NotificationConfig.GetByXml(BXmlNode.NullNode);
		}
		if (config.audioConfig == null)
		{
			config.audioConfig = AudioConfig.GetByXml(BXmlNode.NullNode);
		}
		return config;
	}

	/// <summary>
	/// XML text to BXml.
	/// </summary>
	public static BXmlDocument LoadDocument(string path)
	{
		// System.Xml parses the file first. A missing file or malformed XML throws out of Load,
		// and files after it are not read.
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.Load(path);
		BXmlDocument bXmlDocument = new BXmlDocument();
		bXmlDocument.Load(xmlDocument);
		return bXmlDocument;
	}

	/// <summary>
	/// Skips text nodes, such as the whitespace between elements, so only elements reach
	/// LoadSection. Called on an existing config, it merges another root under the same append and
	/// overwrite rules.
	/// </summary>
	public void LoadSections(BXmlNode root)
	{
		foreach (BXmlNode section in root.Children)
		{
			if (section.IsTextNode)
			{
				continue;
			}
			LoadSection(section);
		}
	}

	/// <summary>
	/// Chooses by exact, case-sensitive element name. Each reader receives either the section
	/// itself or its named children.
	/// </summary>
	private void LoadSection(BXmlNode section)
	{
		switch (section.Name)
		{
		case "entities":
			foreach (BXmlNode node in section.FindChildren("entity"))
			{
				EntityConfig entity = EntityConfig.GetByXml(node);
				// A later entity with the same entityId, from this file or a later one, replaces
				// the earlier one.
				entities[entity.entityId] = entity;
			}
			break;
		case "troops":
			foreach (BXmlNode node in section.FindChildren("troop"))
			{
				TroopConfig troop = TroopConfig.GetByXml(node);
				troops[troop.entityId] = troop;
			}
			break;
		case "spells":
			foreach (BXmlNode node in section.FindChildren("spell"))
			{
				SpellConfig spell = SpellConfig.GetByXml(node);
				// Keyed by the spell's name field, since the spells dictionary is keyed by
				// TagEnum.
				spells[spell.name] = spell;
			}
			break;
		case "troopAges":
			foreach (BXmlNode node in section.FindChildren("troop"))
			{
				Dictionary<int, int> upgrades = new Dictionary<int, int>();
				foreach (BXmlNode age in node.FindChildren("age"))
				{
					// An <age age="2" level="5"/> element stores upgrades[2] = 5. Both attributes
					// default to 0, and a repeated age keeps the last level.
					upgrades[age.BXmlInt("age", 0)] = age.BXmlInt("level", 0);
				}
				troopAges[node.BXmlTagEnumNoEdit("type")] = upgrades;
			}
			break;
		case "techs":
			foreach (BXmlNode node in section.FindChildren("tech"))
			{
				TechConfig tech = TechConfig.GetByXml(node);
				techs[tech.id] = tech;
			}
			break;
		case "masters":
			foreach (BXmlNode node in section.FindChildren("master"))
			{
				MasterConfig master = MasterConfig.GetByXml(node);
				masters[master.id] = master;
			}
			break;
		case "masterySkills":
			foreach (BXmlNode node in section.FindChildren("skill"))
			{
				MasterySkillConfig skill = MasterySkillConfig.GetByXml(node);
				masterySkills[skill.id] = skill;
			}
			break;
		case "masterySkillGrowths":
			// Replaced as a whole rather than merged, so only the last masterySkillGrowths section
			// read survives.
			masterySkillGrowths = MasterySkillGrowthConfig.GetManyManyByXml(section.FindChildren("growth"));
			break;
		case "nations":
			foreach (BXmlNode node in section.FindChildren("nation"))
			{
				// The list sections append without checking for duplicates, so a nation defined in
				// two files appears twice.
				nations.Add(NationConfig.GetByXml(node));
			}
			break;
		case "achievements":
			foreach (BXmlNode node in section.FindChildren("achievement"))
			{
				achievements.Add(AchievementConfig.GetByXml(node));
			}
			break;
		case "quests":
			foreach (BXmlNode node in section.FindChildren("quest"))
			{
				quests.Add(QuestConfig.GetByXml(node));
			}
			break;
		case "advisors":
			foreach (BXmlNode node in section.FindChildren("advisor"))
			{
				AdvisorConfig advisor = AdvisorConfig.GetByXml(node);
				// An explicit advisor item is offered on its own; the others only set priorities.
				if (node.BXmlBool("explicit", false))
				{
					advisorConfigsExplicit.Add(advisor);
				}
				else
				{
					// Non-explicit advisors are keyed by m_tag, and a later one with the same tag
					// wins.
					advisorConfigs[advisor.m_tag] = advisor;
				}
			}
			foreach (BXmlNode node in section.FindChildren("offMarket"))
			{
				// Off-market names are appended, even when the same name repeats.
				advisorOffMarketItems.Add(node.BXmlTagEnumNoEdit("name"));
			}
			break;
		case "collectibles":
			foreach (BXmlNode node in section.FindChildren("collectible"))
			{
				collectibles.Add(CollectibleConfig.GetByXml(node));
			}
			break;
		case "expeditions":
			foreach (BXmlNode node in section.FindChildren("expedition"))
			{
				expeditions.Add(ExpeditionConfig.GetByXml(node));
			}
			break;
		case "images":
			foreach (BXmlNode node in section.FindChildren("image"))
			{
				ImageConfig image = ImageConfig.GetByXml(node);
				images[image.id] = image;
			}
			break;
		case "uiImages":
			foreach (BXmlNode node in section.FindChildren("image"))
			{
				UIImageConfig image = UIImageConfig.GetByXml(node);
				uiImages[image.id] = image;
			}
			break;
		case "uiBundles":
			foreach (KeyValuePair<string, UIAssetConfig> pair in UIAssetConfig.GetManyByXml(section.FindChildren("asset")))
			{
				// Merges the pairs by key into uiBundles, so other bundles loaded earlier are
				// kept.
				uiBundles[pair.Key] = pair.Value;
			}
			break;
		case "leagues":
			foreach (BXmlNode node in section.FindChildren("league"))
			{
				leagues.Add(LeagueConfig.GetByXml(node));
			}
			break;
		case "loadingTips":
			foreach (BXmlNode node in section.FindChildren("tip"))
			{
				loadingTips.Add(LoadingTipConfig.GetByXml(node));
			}
			break;
		case "marketItems":
			foreach (BXmlNode node in section.FindChildren("item"))
			{
				marketItems.Add(MarketItemConfig.GetByXml(node));
			}
			break;
		case "peaceTreaties":
			foreach (BXmlNode node in section.FindChildren("treaty"))
			{
				PeaceTreatyConfig treaty = PeaceTreatyConfig.GetByXml(node);
				peaceTreaties[treaty.tag] = treaty;
			}
			break;
		case "saleConfigs":
			foreach (BXmlNode node in section.FindChildren("sale"))
			{
				PromoConfig promo = PromoConfig.GetByXml(node);
				saleConfigs[promo.id] = promo;
			}
			break;
		case "conditionalSaleConfigs":
			foreach (BXmlNode node in section.FindChildren("sale"))
			{
				PromoConfig promo = PromoConfig.GetByXml(node);
				conditionalSaleConfigs[promo.id] = promo;
			}
			break;
		case "specialDeals":
			foreach (BXmlNode node in section.FindChildren("deal"))
			{
				specialDeals.Add(SpecialDealConfig.GetByXml(node));
			}
			break;
		case "worldWarConfig":
			// A single-object section, so the last file that has it wins and earlier ones are
			// discarded.
			worldWarConfig = WorldWarConfig.GetByXml(section);
			break;
		case "worldWarChestLootConfig":
			worldWarChestLootConfig = WorldWarChestLootConfig.GetByXml(section);
			break;
		case "expansions":
			expansions = ExpansionsConfig.GetByXml(section);
			break;
		case "rails":
			// Appended, so GetRailConfig finds the copy loaded earliest when an id repeats.
			rails.AddRange(RailConfig.GetManyByXml(section.FindChildren("rail")));
			break;
		case "campaigns":
			campaigns.AddRange(CampaignConfig.GetManyByXml(section.FindChildren("campaign")));
			break;
		case "campaignLevels":
			campaignLevels.AddRange(CampaignLevelConfig.GetManyByXml(section.FindChildren("level")));
			break;
		case "ctwEvents":
			ctwEvents.AddRange(CTWEventConfig.GetManyByXml(section.FindChildren("event")));
			break;
		case "ctwEventLevels":
			ctwEventLevels.AddRange(CTWEventLevelConfig.GetManyByXml(section.FindChildren("level")));
			break;
		case "audio":
			// Replaces any earlier audio section. Load falls back to NullNode only if no file had
			// one.
			audioConfig = AudioConfig.GetByXml(section);
			break;
		case "consumables":
			consumables.AddRange(ConsumableConfig.GetManyByXml(section));
			break;
		case "configEvents":
			configEventConfigs.AddRange(ConfigEventConfig.GetManyByXml(section));
			break;
		case "allianceGifts":
			allianceGifts.AddRange(AllianceGiftConfig.GetManyByXml(section.FindChildren("gift")));
			break;
		case "allianceLevels":
			allianceLevelsConfig = AllianceLevelsConfig.GetByXml(section);
			break;
		case "alliancePerks":
			alliancePerksConfig = AlliancePerksConfig.GetByXml(section);
			break;
		case "analyticsFilters":
			analyticsFilterConfigs.AddRange(AnalyticsFilterConfig.GetManyByXml(section.FindChildren("filter")));
			break;
		case "artifactCrafting":
			artifactCraftingConfig = ArtifactCraftingConfig.GetByXml(section);
			break;
		case "artifactDailyCurrencies":
			artifactDailyCurrencyConfigs.AddRange(ArtifactDailyCurrencyConfig.GetManyByXml(section.FindChildren("day")));
			break;
		case "artifactDisplay":
			artifactDisplayConfig = ArtifactDisplayConfig.GetByXml(section);
			break;
		case "artifactLeveling":
			artifactLevelingConfig = ArtifactLevelingConfig.GetByXml(section);
			break;
		case "artifactModifiers":
			// Merged by key, the same way as uiBundles.
			foreach (KeyValuePair<int, ArtifactModifierConfig> pair in ArtifactModifierConfig.GetManyByXml(section.FindChildren("modifier")))
			{
				artifactModifierConfigs[pair.Key] = pair.Value;
			}
			break;
		case "artifactUpgrading":
			foreach (KeyValuePair<ArtifactQuality, ArtifactUpgradingConfig> pair in ArtifactUpgradingConfig.GetManyByXml(section.FindChildren("quality")))
			{
				artifactUpgradingConfig[pair.Key] = pair.Value;
			}
			break;
		case "museumExhibitions":
			museumExhibitionsConfig = MuseumExhibitionsConfig.GetByXml(section);
			break;
		case "libraryTree":
			libraryTreeConfig = LibraryTreeConfig.GetByXml(section);
			break;
		case "encyclopedia":
			encyclopediaConfig = new EncyclopediaConfig(section);
			break;
		case "notifications":
			notifConfig = NotificationConfig.GetByXml(section);
			break;
		case "globalVars":
			// Loads into static GlobalVars at the point its file comes in name order. Sections
			// read earlier, such as expansions (NUM_AGES) and audio (AUDIO_STACKING_THRESHOLD_MS),
			// see the values GlobalVars held before this section was loaded.
			GlobalVars.Load(section);
			break;
		case "lootTables":
			// The server's: it rolls them; the game asks for a table by name.
			break;
		case "modifiers":
			// Load builds the modifiers from NullNode when no file has this section.
			modifiersManager = ModifierDataConfig.GetByXml(section);
			break;
		case "flavorTexts":
			foreach (BXmlNode node in section.FindChildren("text"))
			{
				FlavorTextConfig text = FlavorTextConfig.GetByXml(node);
				flavorTexts[text.id] = text;
			}
			break;
		case "eventConfig":
			eventConfig = EventConfig.GetByXml(section);
			break;
		case "videoRewardConfigs":
			// A prize is its rewards, key to amount.
			videoRewardConfigs = videoRewardConfigs ?? new List<object>();
			foreach (BXmlNode node in section.FindChildren("videoReward"))
			{
				Dictionary<string, object> rewards = new Dictionary<string, object>();
				foreach (BXmlNode reward in node.FindChildren("reward"))
				{
					// A <reward name="n" amount="3"/> element gives rewards["n"] = 3. A repeated
					// name keeps the last amount.
					rewards[Util.BXmlString(reward, "name")] = Util.BXmlInt(reward, "amount");
				}
				videoRewardConfigs.Add(rewards);
			}
			break;
		case "travelingMerchant":
		case "treasurePasses":
			// The server's: the game has the merchant and the passes from its answers.
			break;
		// An unknown section is logged and skipped, and loading continues with the next section.
		default:
			Debug.LogWarning("GameConfig: unknown section " + section.Name);
			break;
		}
	}
}
