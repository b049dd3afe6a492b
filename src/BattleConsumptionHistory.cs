/*
 * Records what one battle used and yielded: looted resources, troops and spells consumed,
 * survivors, dead and active air units, general health, bonuses and league rewards. It converts
 * all of this to and from a string-keyed dictionary for saving. Food, gold and oil loot and the
 * star rating sit behind int properties as FuzzedInt values, each encoded and decoded with the
 * shared amountCoefficients. The count dictionaries are keyed by TagEnum.ToString() and mapped
 * back with Tag.GetTagFromString. LoadObject adds saved entries with Add, so the collections
 * should be empty first, for example right after Reset, or a repeated key throws.
 */
using System.Collections.Generic;

public class BattleConsumptionHistory
{
	private const int FAKE_RANDOM = 123456789;
	private const uint AMOUNT_XOR1 = 1687544575u;
	private const uint AMOUNT_XOR2 = 3370123543u;

	private FuzzedInt fuzzedFoodLooted;

	private FuzzedInt fuzzedGoldLooted;

	private FuzzedInt fuzzedOilLooted;

	/// <summary>
	/// Static and shared by every instance, and passed by ref to every FuzzedInt Create and Get, so
	/// all fuzzed fields use the same coefficients.
	/// </summary>
	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 1687544575u,
		xor2 = 3370123543u
	};

	/// <summary>
	/// Keyed by the TagEnum name, with boxed int totals built up by UpdateTradeGoodsLooted.
	/// </summary>
	public Dictionary<string, object> tradeGoodsLooted;

	public bool returningFromBattle;

	public bool usedBarracksUnit;

	public bool usedAirUnit;

	/// <summary>
	/// The stored* amounts are plain ints, unlike the fuzzed looted amounts. They are saved as
	/// strings.
	/// </summary>
	public int storedGoldLooted;

	public int storedFoodLooted;

	public int storedOilLooted;

	public int findNextMatchCost;

	public Dictionary<string, object> troopsConsumed;

	public Dictionary<string, object> spellsConsumed;

	public bool mercsConsumed;

	public bool donatedTroopsConsumed;

	public bool defensiveBonus;

	public bool foodBonus;

	public bool goldBonus;

	public bool oilBonus;

	private FuzzedInt fuzzedStarRating;

	public bool isWorldWar;

	public int defenderAge;

	/// <summary>
	/// Reset sets this to 100, not 0.
	/// </summary>
	public int generalHealthPercent;

	public Dictionary<string, object> generalHealthPercents;

	public Dictionary<string, object> survivors;

	/// <summary>
	/// Keyed by TagEnum through TagEnumComparer. On save, GetSaveObject passes this through
	/// Util.Convert2FastSerializableDictionaryObject, and on load its string keys are turned back
	/// into tags.
	/// </summary>
	public Dictionary<TagEnum, object> dead_air_units;

	public Dictionary<TagEnum, object> active_air_units;

	public Dictionary<string, object> leagueBattleRewards;

	/// <summary>
	/// Each set builds a new FuzzedInt from the value, and each get decodes the stored one. The
	/// same pattern is used for gold, oil and star rating.
	/// </summary>
	public int foodLooted
	{
		get
		{
			return fuzzedFoodLooted.Get(ref amountCoefficients);
		}
		set
		{
			fuzzedFoodLooted = FuzzedInt.Create(ref amountCoefficients, value);
		}
	}

	public int goldLooted
	{
		get
		{
			return fuzzedGoldLooted.Get(ref amountCoefficients);
		}
		set
		{
			fuzzedGoldLooted = FuzzedInt.Create(ref amountCoefficients, value);
		}
	}

	public int oilLooted
	{
		get
		{
			return fuzzedOilLooted.Get(ref amountCoefficients);
		}
		set
		{
			fuzzedOilLooted = FuzzedInt.Create(ref amountCoefficients, value);
		}
	}

	public int starRating
	{
		get
		{
			return fuzzedStarRating.Get(ref amountCoefficients);
		}
		set
		{
			fuzzedStarRating = FuzzedInt.Create(ref amountCoefficients, value);
		}
	}

	public BattleConsumptionHistory()
	{
		fuzzedFoodLooted = FuzzedInt.Create(ref amountCoefficients, 0);
		fuzzedGoldLooted = FuzzedInt.Create(ref amountCoefficients, 0);
		fuzzedOilLooted = FuzzedInt.Create(ref amountCoefficients, 0);
	}

	/// <summary>
	/// Creates any missing collection, then clears every collection and resets every scalar field.
	/// Collections that already exist are reused rather than replaced.
	/// </summary>
	public void Reset()
	{
		if (troopsConsumed == null)
		{
			troopsConsumed = new Dictionary<string, object>();
		}
		if (spellsConsumed == null)
		{
			spellsConsumed = new Dictionary<string, object>();
		}
		if (survivors == null)
		{
			survivors = new Dictionary<string, object>();
		}
		if (dead_air_units == null)
		{
			dead_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
		}
		if (active_air_units == null)
		{
			active_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
		}
		if (tradeGoodsLooted == null)
		{
			tradeGoodsLooted = new Dictionary<string, object>();
		}
		if (leagueBattleRewards == null)
		{
			leagueBattleRewards = new Dictionary<string, object>();
		}
		if (generalHealthPercents == null)
		{
			generalHealthPercents = new Dictionary<string, object>();
		}
		spellsConsumed.Clear();
		troopsConsumed.Clear();
		survivors.Clear();
		dead_air_units.Clear();
		active_air_units.Clear();
		tradeGoodsLooted.Clear();
		leagueBattleRewards.Clear();
		generalHealthPercents.Clear();
		mercsConsumed = false;
		donatedTroopsConsumed = false;
		foodLooted = 0;
		goldLooted = 0;
		oilLooted = 0;
		storedFoodLooted = 0;
		storedGoldLooted = 0;
		storedOilLooted = 0;
		findNextMatchCost = 0;
		defenderAge = 0;
		generalHealthPercent = 100;
		defensiveBonus = false;
		foodBonus = false;
		goldBonus = false;
		oilBonus = false;
		starRating = 0;
		isWorldWar = false;
		returningFromBattle = false;
		usedBarracksUnit = false;
		usedAirUnit = false;
	}

	/// <summary>
	/// Adds the amount to a running total and starts absent keys at 0. Calls with 5 and then 3
	/// leave 8, and a negative amount lowers the total. The unboxing cast needs the stored value to
	/// be an int.
	/// </summary>
	public void UpdateTradeGoodsLooted(TagEnum key, int amount)
	{
		string keyName = key.ToString();
		if (tradeGoodsLooted == null)
		{
			tradeGoodsLooted = new Dictionary<string, object>();
		}
		if (!tradeGoodsLooted.ContainsKey(keyName))
		{
			tradeGoodsLooted[keyName] = 0;
		}
		tradeGoodsLooted[keyName] = (int)tradeGoodsLooted[keyName] + amount;
	}

	/// <summary>
	/// Returns a new tag-keyed copy. A null field gives an empty result.
	/// </summary>
	public Dictionary<TagEnum, int> GetTradeGoodsLooted()
	{
		Dictionary<TagEnum, int> looted = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		if (tradeGoodsLooted != null)
		{
			foreach (KeyValuePair<string, object> entry in tradeGoodsLooted)
			{
				TagEnum tagFromString = Tag.GetTagFromString(entry.Key);
				looted[tagFromString] = (int)entry.Value;
			}
		}
		return looted;
	}

	/// <summary>
	/// Adds exactly one to the troop's count per call. Two calls for the same troop leave 2.
	/// </summary>
	public void UpdateTroopConsumption(TagEnum troop)
	{
		string key = troop.ToString();
		if (troopsConsumed == null)
		{
			troopsConsumed = new Dictionary<string, object>();
		}
		if (!troopsConsumed.ContainsKey(key))
		{
			troopsConsumed[key] = 0;
		}
		troopsConsumed[key] = (int)troopsConsumed[key] + 1;
	}

	public void UpdateSpellConsumption(TagEnum spell)
	{
		string key = spell.ToString();
		if (spellsConsumed == null)
		{
			spellsConsumed = new Dictionary<string, object>();
		}
		if (!spellsConsumed.ContainsKey(key))
		{
			spellsConsumed[key] = 0;
		}
		spellsConsumed[key] = (int)spellsConsumed[key] + 1;
	}

	/// <summary>
	/// spellsConsumed must not be null, which Reset or UpdateSpellConsumption ensures.
	/// Convert.ToInt32 accepts any convertible value, such as the string "3".
	/// </summary>
	public Dictionary<TagEnum, int> GetSpellsConsumed()
	{
		Dictionary<TagEnum, int> spells = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		foreach (KeyValuePair<string, object> entry in spellsConsumed)
		{
			TagEnum tagFromString = Tag.GetTagFromString(entry.Key);
			spells.Add(tagFromString, System.Convert.ToInt32(entry.Value));
		}
		return spells;
	}

	/// <summary>
	/// Builds one TroopModel per stored troop type, with its count cast from the boxed value.
	/// </summary>
	public List<TroopModel> GetTroopsConsumed()
	{
		List<TroopModel> troops = new List<TroopModel>();
		foreach (KeyValuePair<string, object> entry in troopsConsumed)
		{
			TroopModel troopModel = new TroopModel();
			troopModel.troopType = Tag.GetTagFromString(entry.Key);
			troopModel.numTroops = (int)entry.Value;
			troops.Add(troopModel);
		}
		return troops;
	}

	/// <summary>
	/// Overwrites the count rather than adding to it. It needs troopsConsumed to exist already.
	/// </summary>
	public void SetTroopsConsumed(TroopModel model)
	{
		troopsConsumed[model.troopType.ToString()] = model.numTroops;
	}

	/// <summary>
	/// Overwrites any earlier percent for that general.
	/// </summary>
	public void UpdateGeneralHealthPercents(TagEnum general, int percent)
	{
		string key = general.ToString();
		if (generalHealthPercents == null)
		{
			generalHealthPercents = new Dictionary<string, object>();
		}
		generalHealthPercents[key] = percent;
	}

	/// <summary>
	/// Falls back to 100 when no percent is stored, which is the same default Reset gives
	/// generalHealthPercent.
	/// </summary>
	public int GetGeneralHealthPercent(TagEnum general)
	{
		string key = general.ToString();
		if (generalHealthPercents.ContainsKey(key))
		{
			return System.Convert.ToInt32(generalHealthPercents[key]);
		}
		return 100;
	}

	/// <summary>
	/// Replaces the whole contents with the given counts rather than merging them.
	/// </summary>
	public void UpdateDeadAirUnits(Dictionary<TagEnum, int> deadAirUnits)
	{
		if (dead_air_units == null)
		{
			dead_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
		}
		dead_air_units.Clear();
		foreach (KeyValuePair<TagEnum, int> deadAirUnit in deadAirUnits)
		{
			dead_air_units[deadAirUnit.Key] = deadAirUnit.Value;
		}
	}

	public void UpdateActiveAirUnits(Dictionary<TagEnum, int> deadAirUnits)
	{
		if (active_air_units == null)
		{
			active_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
		}
		active_air_units.Clear();
		foreach (KeyValuePair<TagEnum, int> activeAirUnit in deadAirUnits)
		{
			active_air_units[activeAirUnit.Key] = activeAirUnit.Value;
		}
	}

	/// <summary>
	/// Replaces the whole contents, turning each tag key into its name string.
	/// </summary>
	public void UpdateSurvivors(Dictionary<TagEnum, int> survivingTroops)
	{
		if (survivors == null)
		{
			survivors = new Dictionary<string, object>();
		}
		survivors.Clear();
		foreach (KeyValuePair<TagEnum, int> survivingTroop in survivingTroops)
		{
			survivors[survivingTroop.Key.ToString()] = survivingTroop.Value;
		}
	}

	/// <summary>
	/// Adds the delta to an existing count with no clamping, so 3 plus -5 stores -2. A missing
	/// troop is added only when the delta is positive, so a missing troop with -2 stays absent. The
	/// survivors dictionary must already exist.
	/// </summary>
	public void UpdateSurvivor(TagEnum troop, int delta)
	{
		if (survivors.ContainsKey(troop.ToString()))
		{
			survivors[troop.ToString()] = System.Convert.ToInt32(survivors[troop.ToString()]) + delta;
		}
		else if (delta > 0)
		{
			survivors[troop.ToString()] = delta;
		}
	}

	public Dictionary<TagEnum, int> GetSurvivors()
	{
		Dictionary<TagEnum, int> result = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		foreach (KeyValuePair<string, object> survivor in survivors)
		{
			result[Tag.GetTagFromString(survivor.Key)] = (int)survivor.Value;
		}
		return result;
	}

	/// <summary>
	/// Removing a type that is not present does nothing.
	/// </summary>
	public void ClearSurvivorsByType(TagEnum type)
	{
		survivors.Remove(type.ToString());
	}

	/// <summary>
	/// Keeps running totals per tag name, in the same way as UpdateTradeGoodsLooted.
	/// </summary>
	public void UpdateLeagueBattleRewards(TagEnum key, int amount)
	{
		string keyName = key.ToString();
		if (leagueBattleRewards == null)
		{
			leagueBattleRewards = new Dictionary<string, object>();
		}
		if (!leagueBattleRewards.ContainsKey(keyName))
		{
			leagueBattleRewards[keyName] = 0;
		}
		leagueBattleRewards[keyName] = (int)leagueBattleRewards[keyName] + amount;
	}

	public Dictionary<TagEnum, int> GetLeagueBattleRewards()
	{
		Dictionary<TagEnum, int> rewards = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		if (leagueBattleRewards != null)
		{
			foreach (KeyValuePair<string, object> leagueBattleReward in leagueBattleRewards)
			{
				TagEnum tagFromString = Tag.GetTagFromString(leagueBattleReward.Key);
				rewards[tagFromString] = (int)leagueBattleReward.Value;
			}
		}
		return rewards;
	}

	/// <summary>
	/// Scalars are stored as strings, so 120 becomes "120" and true becomes "True", which
	/// LoadObject's Convert.ToInt32 and Convert.ToBoolean read back. The string-keyed collections
	/// go in as the same dictionary objects held by this instance.
	/// </summary>
	public object GetSaveObject()
	{
		return new Dictionary<string, object>
		{
			{
				"foodLooted",
				foodLooted.ToString()
			},
			{
				"goldLooted",
				goldLooted.ToString()
			},
			{
				"oilLooted",
				oilLooted.ToString()
			},
			{
				"tradeGoodsLooted",
				tradeGoodsLooted
			},
			{
				"returningFromBattle",
				returningFromBattle.ToString()
			},
			{
				"usedBarracksUnit",
				usedBarracksUnit.ToString()
			},
			{
				"usedAirUnit",
				usedAirUnit.ToString()
			},
			{
				"storedGoldLooted",
				storedGoldLooted.ToString()
			},
			{
				"storedFoodLooted",
				storedFoodLooted.ToString()
			},
			{
				"storedOilLooted",
				storedOilLooted.ToString()
			},
			{
				"findNextMatchCost",
				findNextMatchCost.ToString()
			},
			{
				"troopsConsumed",
				troopsConsumed
			},
			{
				"spellsConsumed",
				spellsConsumed
			},
			{
				"mercsConsumed",
				mercsConsumed.ToString()
			},
			{
				"donatedTroopsConsumed",
				donatedTroopsConsumed.ToString()
			},
			{
				"defensiveBonus",
				defensiveBonus.ToString()
			},
			{
				"foodBonus",
				foodBonus.ToString()
			},
			{
				"goldBonus",
				goldBonus.ToString()
			},
			{
				"oilBonus",
				oilBonus.ToString()
			},
			{
				"starRating",
				starRating.ToString()
			},
			{
				"defenderAge",
				defenderAge.ToString()
			},
			{
				"generalHealthPercent",
				generalHealthPercent.ToString()
			},
			{
				"generalHealthPercents",
				generalHealthPercents
			},
			{
				"survivors",
				survivors
			},
			{
				"dead_air_units",
				Util.Convert2FastSerializableDictionaryObject(dead_air_units)
			},
			{
				"active_air_units",
				Util.Convert2FastSerializableDictionaryObject(active_air_units)
			},
			{
				"leagueBattleRewards",
				leagueBattleRewards
			}
		};
	}

	/// <summary>
	/// A missing key leaves that field unchanged. If obj is not a string-keyed dictionary,
	/// saved is null and the first ContainsKey throws.
	/// </summary>
	public void LoadObject(object obj)
	{
		// Each fuzzed property below is re-encoded through its setter.
		Dictionary<string, object> saved = obj as Dictionary<string, object>;
		if (saved.ContainsKey("foodLooted"))
		{
			foodLooted = System.Convert.ToInt32(saved["foodLooted"]);
		}
		if (saved.ContainsKey("goldLooted"))
		{
			goldLooted = System.Convert.ToInt32(saved["goldLooted"]);
		}
		if (saved.ContainsKey("oilLooted"))
		{
			oilLooted = System.Convert.ToInt32(saved["oilLooted"]);
		}
		if (saved.ContainsKey("tradeGoodsLooted"))
		{
			if (tradeGoodsLooted == null)
			{
				tradeGoodsLooted = new Dictionary<string, object>();
			}
			Dictionary<string, object> savedTradeGoods = saved["tradeGoodsLooted"] as Dictionary<string, object>;
			if (savedTradeGoods != null)
			{
				foreach (KeyValuePair<string, object> entry in savedTradeGoods)
				{
					// Saved entries are merged with Add, so a key already present in
					// tradeGoodsLooted throws. The same holds for every collection loaded below.
					tradeGoodsLooted.Add(entry.Key, entry.Value);
				}
			}
		}
		if (saved.ContainsKey("returningFromBattle"))
		{
			returningFromBattle = System.Convert.ToBoolean(saved["returningFromBattle"]);
		}
		if (saved.ContainsKey("usedBarracksUnit"))
		{
			usedBarracksUnit = System.Convert.ToBoolean(saved["usedBarracksUnit"]);
		}
		if (saved.ContainsKey("usedAirUnit"))
		{
			usedAirUnit = System.Convert.ToBoolean(saved["usedAirUnit"]);
		}
		if (saved.ContainsKey("storedGoldLooted"))
		{
			storedGoldLooted = System.Convert.ToInt32(saved["storedGoldLooted"]);
		}
		if (saved.ContainsKey("storedFoodLooted"))
		{
			storedFoodLooted = System.Convert.ToInt32(saved["storedFoodLooted"]);
		}
		if (saved.ContainsKey("storedOilLooted"))
		{
			storedOilLooted = System.Convert.ToInt32(saved["storedOilLooted"]);
		}
		if (saved.ContainsKey("findNextMatchCost"))
		{
			findNextMatchCost = System.Convert.ToInt32(saved["findNextMatchCost"]);
		}
		if (saved.ContainsKey("troopsConsumed"))
		{
			if (troopsConsumed == null)
			{
				troopsConsumed = new Dictionary<string, object>();
			}
			Dictionary<string, object> savedTroops = saved["troopsConsumed"] as Dictionary<string, object>;
			if (savedTroops != null)
			{
				foreach (KeyValuePair<string, object> entry in savedTroops)
				{
					troopsConsumed.Add(entry.Key, entry.Value);
				}
			}
		}
		if (saved.ContainsKey("spellsConsumed"))
		{
			if (spellsConsumed == null)
			{
				spellsConsumed = new Dictionary<string, object>();
			}
			Dictionary<string, object> savedSpells = saved["spellsConsumed"] as Dictionary<string, object>;
			if (savedSpells != null)
			{
				foreach (KeyValuePair<string, object> entry in savedSpells)
				{
					spellsConsumed.Add(entry.Key, entry.Value);
				}
			}
		}
		if (saved.ContainsKey("mercsConsumed"))
		{
			mercsConsumed = System.Convert.ToBoolean(saved["mercsConsumed"]);
		}
		if (saved.ContainsKey("donatedTroopsConsumed"))
		{
			donatedTroopsConsumed = System.Convert.ToBoolean(saved["donatedTroopsConsumed"]);
		}
		if (saved.ContainsKey("defensiveBonus"))
		{
			defensiveBonus = System.Convert.ToBoolean(saved["defensiveBonus"]);
		}
		if (saved.ContainsKey("foodBonus"))
		{
			foodBonus = System.Convert.ToBoolean(saved["foodBonus"]);
		}
		if (saved.ContainsKey("goldBonus"))
		{
			goldBonus = System.Convert.ToBoolean(saved["goldBonus"]);
		}
		if (saved.ContainsKey("oilBonus"))
		{
			oilBonus = System.Convert.ToBoolean(saved["oilBonus"]);
		}
		if (saved.ContainsKey("starRating"))
		{
			starRating = System.Convert.ToInt32(saved["starRating"]);
		}
		if (saved.ContainsKey("defenderAge"))
		{
			defenderAge = System.Convert.ToInt32(saved["defenderAge"]);
		}
		if (saved.ContainsKey("generalHealthPercent"))
		{
			generalHealthPercent = System.Convert.ToInt32(saved["generalHealthPercent"]);
		}
		if (saved.ContainsKey("generalHealthPercents"))
		{
			if (generalHealthPercents == null)
			{
				generalHealthPercents = new Dictionary<string, object>();
			}
			Dictionary<string, object> savedHealthPercents = saved["generalHealthPercents"] as Dictionary<string, object>;
			if (savedHealthPercents != null)
			{
				foreach (KeyValuePair<string, object> entry in savedHealthPercents)
				{
					generalHealthPercents.Add(entry.Key, entry.Value);
				}
			}
		}
		if (saved.ContainsKey("survivors"))
		{
			if (survivors == null)
			{
				survivors = new Dictionary<string, object>();
			}
			Dictionary<string, object> savedSurvivors = saved["survivors"] as Dictionary<string, object>;
			if (savedSurvivors != null)
			{
				foreach (KeyValuePair<string, object> entry in savedSurvivors)
				{
					survivors.Add(entry.Key, entry.Value);
				}
			}
		}
		if (saved.ContainsKey("dead_air_units"))
		{
			if (dead_air_units == null)
			{
				dead_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
			}
			Dictionary<string, object> savedDeadAirUnits = saved["dead_air_units"] as Dictionary<string, object>;
			if (savedDeadAirUnits != null)
			{
				foreach (KeyValuePair<string, object> entry in savedDeadAirUnits)
				{
					// Saved air-unit keys are name strings and are turned back into tags here.
					dead_air_units.Add(Tag.GetTagFromString(entry.Key), entry.Value);
				}
			}
		}
		if (saved.ContainsKey("active_air_units"))
		{
			if (active_air_units == null)
			{
				active_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
			}
			Dictionary<string, object> savedActiveAirUnits = saved["active_air_units"] as Dictionary<string, object>;
			if (savedActiveAirUnits != null)
			{
				foreach (KeyValuePair<string, object> entry in savedActiveAirUnits)
				{
					active_air_units.Add(Tag.GetTagFromString(entry.Key), entry.Value);
				}
			}
		}
		// Returning early when the key is absent has the same effect as the guarded blocks above.
		if (!saved.ContainsKey("leagueBattleRewards"))
		{
			return;
		}
		if (leagueBattleRewards == null)
		{
			leagueBattleRewards = new Dictionary<string, object>();
		}
		Dictionary<string, object> savedRewards = saved["leagueBattleRewards"] as Dictionary<string, object>;
		if (savedRewards == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> entry in savedRewards)
		{
			leagueBattleRewards.Add(entry.Key, entry.Value);
		}
	}
}
