/*
 * Holds one battle record and converts it to and from the loosely typed dictionary form of JSON.
 * LoadObject2 reads each field through small helpers, most of which turn a missing, null or
 * mistyped value into zero, false, an empty string or an empty collection. Tags travel as their
 * string names, and tag-to-amount maps travel as JSON objects. GetSaveObject writes every field
 * under the key LoadObject2 reads it from, so the output of one can be fed to the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Core.Enums;

/// <summary>
/// One battle in a player's attack history, as the server keeps it: who attacked whom, when, how
/// it went, what was stolen and used, and the replay. LoadObject2 reads the server's JSON object;
/// GetSaveObject writes the same keys back.
/// </summary>
public class AttackHistoryData
{
	public int uniqueId;
	public PlayerID attacker = new PlayerID();
	public PlayerID attackee = new PlayerID();
	public int attackerLevel;
	public string attackerAllianceName = string.Empty;
	public int attackerAllianceCrest;
	public string attackeeAllianceName = string.Empty;
	public int attackeeAllianceCrest;
	/// <summary>
	/// Read from the "time" key; attackTime falls back to it.
	/// </summary>
	public double timestamp;
	public double attackTime;
	public double attackLength;
	public int damage;
	public int starsWon;
	public List<TagEnum> starTypesEarned = new List<TagEnum>();
	public int ratingDelta;
	public int attackerRatingDelta;
	public int defenderRatingDelta;
	public int defenseReward;
	public int goldStolen;
	public int foodStolen;
	public int oilStolen;
	public int fragmentsAwarded;
	/// <summary>
	/// Trade good tag to amount stolen, written as a JSON object keyed by tag name.
	/// </summary>
	public Dictionary<TagEnum, int> tradeGoodsStolen = new Dictionary<TagEnum, int>();
	/// <summary>
	/// A single tag and amount stored as a one-entry object; an amount of zero or less is written
	/// as an empty object and reads back as the default pair.
	/// </summary>
	public KeyValuePair<TagEnum, int> awardedNatTradeGood;
	public KeyValuePair<TagEnum, int> bonusNatTradeGood;
	public int boost_storage_refund;
	public int troopsDestroyed;
	public List<TroopModel> troopsUsed = new List<TroopModel>();
	public List<TagEnum> tacticsUsed = new List<TagEnum>();
	public Dictionary<TagEnum, int> tacticsUsedLevels = new Dictionary<TagEnum, int>();
	public List<TagEnum> blessingsUsed = new List<TagEnum>();
	public bool isRevengeAttack;
	public bool revenged;
	public bool redeemed;
	public bool seen;
	public int replayId;
	public string replayUrl = string.Empty;
	public double replayVer;
	public string gameDataVersion = string.Empty;

	public void LoadObject2(Dictionary<string, object> json)
	{
		uniqueId = GetInt(json, "uniqueId");
		attacker.id = GetInt(json, "attackerId");
		attacker.name = GetString(json, "attackerName");
		attackee.id = GetInt(json, "defenderId");
		attackee.name = GetString(json, "defenderName");
		attackerLevel = GetInt(json, "attackerLevel");
		attackerAllianceName = GetString(json, "attackerAllianceName");
		attackerAllianceCrest = GetInt(json, "attackerAllianceCrest");
		attackeeAllianceName = GetString(json, "defenderAllianceName");
		attackeeAllianceCrest = GetInt(json, "defenderAllianceCrest");
		timestamp = GetDouble(json, "time");
		attackTime = GetDouble(json, "attackTime");
		// A missing, null or unparseable attackTime reads as 0, so the record uses the general
		// timestamp instead, and GetSaveObject then writes that copy back under attackTime.
		if (attackTime == 0.0)
		{
			attackTime = timestamp;
		}
		attackLength = GetDouble(json, "attackLength");
		damage = GetInt(json, "damage");
		starsWon = GetInt(json, "starsWon");
		starTypesEarned = GetTagList(json, "starTypesEarned");
		ratingDelta = GetInt(json, "ratingDelta");
		attackerRatingDelta = GetInt(json, "attackerRatingDelta");
		defenderRatingDelta = GetInt(json, "defenderRatingDelta");
		defenseReward = GetInt(json, "defenseReward");
		goldStolen = GetInt(json, "goldStolen");
		foodStolen = GetInt(json, "foodStolen");
		oilStolen = GetInt(json, "oilStolen");
		fragmentsAwarded = GetInt(json, "fragmentsAwarded");
		tradeGoodsStolen = GetTagCounts(json, "tradeGoodsStolen");
		awardedNatTradeGood = GetTagPair(json, "awardedNatTradeGood");
		bonusNatTradeGood = GetTagPair(json, "bonusNatTradeGood");
		boost_storage_refund = GetInt(json, "boost_storage_refund");
		troopsDestroyed = GetInt(json, "troopsDestroyed");
		troopsUsed = new List<TroopModel>();
		// Entries that are not JSON objects are skipped, and each troop field goes through the
		// same lenient readers as the record itself.
		foreach (object entry in GetList(json, "troopsUsed"))
		{
			Dictionary<string, object> troop = entry as Dictionary<string, object>;
			if (troop != null)
			{
				troopsUsed.Add(new TroopModel(Tag.GetTagFromString(GetString(troop, "troopType")), GetInt(troop, "level"), Tag.GetTagFromString(GetString(troop, "nation")), GetInt(troop, "numTroops")));
			}
		}
		tacticsUsed = GetTagList(json, "tacticsUsed");
		tacticsUsedLevels = GetTagCounts(json, "tacticsUsedLevels");
		blessingsUsed = GetTagList(json, "blessingsUsed");
		isRevengeAttack = GetBool(json, "isRevengeAttack");
		revenged = GetBool(json, "revenged");
		redeemed = GetBool(json, "redeemed");
		seen = GetBool(json, "seen");
		replayId = GetInt(json, "replayId");
		replayUrl = GetString(json, "replayUrl");
		replayVer = GetDouble(json, "replayVer");
		gameDataVersion = GetString(json, "gameDataVersion");
	}

	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		// Values are stored as native numbers, strings and booleans; LoadObject2 converts
		// everything through strings, so it reads these as well as string forms of them.
		json["uniqueId"] = uniqueId;
		json["attackerId"] = attacker.id;
		json["attackerName"] = attacker.name;
		json["defenderId"] = attackee.id;
		json["defenderName"] = attackee.name;
		json["attackerLevel"] = attackerLevel;
		json["attackerAllianceName"] = attackerAllianceName;
		json["attackerAllianceCrest"] = attackerAllianceCrest;
		json["defenderAllianceName"] = attackeeAllianceName;
		json["defenderAllianceCrest"] = attackeeAllianceCrest;
		json["time"] = timestamp;
		json["attackTime"] = attackTime;
		json["attackLength"] = attackLength;
		json["damage"] = damage;
		json["starsWon"] = starsWon;
		json["starTypesEarned"] = TagNames(starTypesEarned);
		json["ratingDelta"] = ratingDelta;
		json["attackerRatingDelta"] = attackerRatingDelta;
		json["defenderRatingDelta"] = defenderRatingDelta;
		json["defenseReward"] = defenseReward;
		json["goldStolen"] = goldStolen;
		json["foodStolen"] = foodStolen;
		json["oilStolen"] = oilStolen;
		json["fragmentsAwarded"] = fragmentsAwarded;
		json["tradeGoodsStolen"] = TagCounts(tradeGoodsStolen);
		json["awardedNatTradeGood"] = TagPair(awardedNatTradeGood);
		json["bonusNatTradeGood"] = TagPair(bonusNatTradeGood);
		json["boost_storage_refund"] = boost_storage_refund;
		json["troopsDestroyed"] = troopsDestroyed;
		List<object> troops = new List<object>();
		foreach (TroopModel troop in troopsUsed)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["troopType"] = Tag.GetStringFromTag(troop.troopType);
			entry["level"] = troop.level;
			entry["nation"] = Tag.GetStringFromTag(troop.nation);
			entry["numTroops"] = troop.numTroops;
			troops.Add(entry);
		}
		json["troopsUsed"] = troops;
		json["tacticsUsed"] = TagNames(tacticsUsed);
		json["tacticsUsedLevels"] = TagCounts(tacticsUsedLevels);
		json["blessingsUsed"] = TagNames(blessingsUsed);
		json["isRevengeAttack"] = isRevengeAttack;
		json["revenged"] = revenged;
		json["redeemed"] = redeemed;
		json["seen"] = seen;
		json["replayId"] = replayId;
		json["replayUrl"] = replayUrl;
		json["replayVer"] = replayVer;
		json["gameDataVersion"] = gameDataVersion;
		return json;
	}

	private static List<string> TagNames(List<TagEnum> tags)
	{
		List<string> names = new List<string>();
		foreach (TagEnum tag in tags)
		{
			names.Add(Tag.GetStringFromTag(tag));
		}
		return names;
	}

	private static Dictionary<string, object> TagCounts(Dictionary<TagEnum, int> counts)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		foreach (KeyValuePair<TagEnum, int> pair in counts)
		{
			dict[Tag.GetStringFromTag(pair.Key)] = pair.Value;
		}
		return dict;
	}

	private static Dictionary<string, object> TagPair(KeyValuePair<TagEnum, int> pair)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// Leaving out zero or negative amounts means a default pair is saved as {} rather than
		// under the default tag's name.
		if (pair.Value > 0)
		{
			dict[Tag.GetStringFromTag(pair.Key)] = pair.Value;
		}
		return dict;
	}

	private static IList GetList(Dictionary<string, object> json, string key)
	{
		object value;
		if (json.TryGetValue(key, out value) && value is IList)
		{
			return (IList)value;
		}
		// An empty array stands in for a missing or non-list value, so callers can iterate without
		// checks.
		return new object[0];
	}

	private static List<TagEnum> GetTagList(Dictionary<string, object> json, string key)
	{
		List<TagEnum> tags = new List<TagEnum>();
		foreach (object entry in GetList(json, key))
		{
			tags.Add(Tag.GetTagFromString(Convert.ToString(entry, CultureInfo.InvariantCulture)));
		}
		return tags;
	}

	private static Dictionary<TagEnum, int> GetTagCounts(Dictionary<string, object> json, string key)
	{
		Dictionary<TagEnum, int> counts = new Dictionary<TagEnum, int>();
		object value;
		if (json.TryGetValue(key, out value) && value is Dictionary<string, object>)
		{
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				// Convert.ToInt32 rounds fractional numbers to the nearest even integer (2.5 gives
				// 2) and throws on text that is not a number; two keys naming the same tag keep
				// the later value.
				counts[Tag.GetTagFromString(pair.Key)] = Convert.ToInt32(pair.Value, CultureInfo.InvariantCulture);
			}
		}
		return counts;
	}

	private static KeyValuePair<TagEnum, int> GetTagPair(Dictionary<string, object> json, string key)
	{
		// Returns the first entry enumerated, so any further entries are dropped; an empty or
		// missing object gives the default pair with amount 0.
		foreach (KeyValuePair<TagEnum, int> pair in GetTagCounts(json, key))
		{
			return pair;
		}
		return new KeyValuePair<TagEnum, int>();
	}

	private static string GetString(Dictionary<string, object> json, string key)
	{
		object value;
		// Null counts as missing, and other values are formatted with the invariant culture, so
		// the number 1.5 becomes "1.5" whatever the device locale.
		if (json.TryGetValue(key, out value) && value != null)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		return string.Empty;
	}

	private static double GetDouble(Dictionary<string, object> json, string key)
	{
		double result;
		// TryParse leaves result at 0 on failure, so missing or unparseable values read as 0;
		// NumberStyles.Float also accepts exponents such as "1e3".
		double.TryParse(GetString(json, key), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		return result;
	}

	private static int GetInt(Dictionary<string, object> json, string key)
	{
		// The cast truncates toward zero: "3.9" gives 3 and "-2.5" gives -2.
		return (int)GetDouble(json, key);
	}

	private static bool GetBool(Dictionary<string, object> json, string key)
	{
		// A stored bool formats as "True", which is lowered here to "true"; "1" also counts, and
		// anything else, including a missing key, is false.
		string value = GetString(json, key).ToLowerInvariant();
		return value == "true" || value == "1";
	}
}
