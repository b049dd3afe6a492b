using System.Collections.Generic;

/// <summary>
/// Records what one battle used and looted. Call Reset before reuse so every map exists and is
/// empty.
/// </summary>
public class BattleConsumptionHistory
{
	private const int FAKE_RANDOM = 123456789;
	private const uint AMOUNT_XOR1 = 1687544575u;
	private const uint AMOUNT_XOR2 = 3370123543u;

	private FuzzedInt fuzzedFoodLooted;

	private FuzzedInt fuzzedGoldLooted;

	private FuzzedInt fuzzedOilLooted;

	/// <summary>
	/// Every FuzzedInt in this class is created and read with this one set. Create and Get must
	/// always be given the same coefficients.
	/// </summary>
	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 1687544575u,
		xor2 = 3370123543u
	};

	public Dictionary<string, object> tradeGoodsLooted;

	public bool returningFromBattle;

	public bool usedBarracksUnit;

	public bool usedAirUnit;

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

	public int generalHealthPercent;

	public Dictionary<string, object> generalHealthPercents;

	public Dictionary<string, object> survivors;

	public Dictionary<TagEnum, object> dead_air_units;

	public Dictionary<TagEnum, object> active_air_units;

	public Dictionary<string, object> leagueBattleRewards;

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
		// The looted amounts start at zero so their getters return 0 before Reset is called.
		fuzzedFoodLooted = FuzzedInt.Create(ref amountCoefficients, 0);
		fuzzedGoldLooted = FuzzedInt.Create(ref amountCoefficients, 0);
		fuzzedOilLooted = FuzzedInt.Create(ref amountCoefficients, 0);
	}

	public void Reset()
	{
		// Maps are created only when missing and then cleared. Existing instances are reused, so
		// any holder of a reference sees them emptied.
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
		// 100 matches the fallback in GetGeneralHealthPercent for a general with no entry.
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

	public void UpdateTradeGoodsLooted(TagEnum key, int amount)
	{
		string key2 = key.ToString();
		if (tradeGoodsLooted == null)
		{
			tradeGoodsLooted = new Dictionary<string, object>();
		}
		if (!tradeGoodsLooted.ContainsKey(key2))
		{
			tradeGoodsLooted[key2] = 0;
		}
		// The (int) cast unboxes, so the stored object must be exactly an int. Any other numeric
		// type throws InvalidCastException.
		tradeGoodsLooted[key2] = (int)tradeGoodsLooted[key2] + amount;
	}

	public Dictionary<TagEnum, int> GetTradeGoodsLooted()
	{
		Dictionary<TagEnum, int> dictionary = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		if (tradeGoodsLooted != null)
		{
			foreach (KeyValuePair<string, object> item in tradeGoodsLooted)
			{
				TagEnum tagFromString = Tag.GetTagFromString(item.Key);
				dictionary[tagFromString] = (int)item.Value;
			}
		}
		return dictionary;
	}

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

	public Dictionary<TagEnum, int> GetSpellsConsumed()
	{
		Dictionary<TagEnum, int> dictionary = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		foreach (KeyValuePair<string, object> item in spellsConsumed)
		{
			TagEnum tagFromString = Tag.GetTagFromString(item.Key);
			// Convert.ToInt32 accepts any numeric type or a numeric string, unlike the unboxing
			// casts used elsewhere. Add throws if two keys parse to the same tag.
			dictionary.Add(tagFromString, System.Convert.ToInt32(item.Value));
		}
		return dictionary;
	}

	public List<TroopModel> GetTroopsConsumed()
	{
		List<TroopModel> list = new List<TroopModel>();
		foreach (KeyValuePair<string, object> item in troopsConsumed)
		{
			TroopModel troopModel = new TroopModel();
			troopModel.troopType = Tag.GetTagFromString(item.Key);
			troopModel.numTroops = (int)item.Value;
			list.Add(troopModel);
		}
		return list;
	}

	public void SetTroopsConsumed(TroopModel model)
	{
		troopsConsumed[model.troopType.ToString()] = model.numTroops;
	}

	public void UpdateGeneralHealthPercents(TagEnum general, int percent)
	{
		string key = general.ToString();
		if (generalHealthPercents == null)
		{
			generalHealthPercents = new Dictionary<string, object>();
		}
		generalHealthPercents[key] = percent;
	}

	public int GetGeneralHealthPercent(TagEnum general)
	{
		string key = general.ToString();
		// generalHealthPercents must already exist, for example after Reset, or this throws.
		if (generalHealthPercents.ContainsKey(key))
		{
			return System.Convert.ToInt32(generalHealthPercents[key]);
		}
		return 100;
	}

	/// <summary>
	/// The contents are replaced rather than merged: units missing from the argument are dropped.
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

	/// <summary>
	/// This replaces active_air_units with the argument's contents, the same way as the dead-unit
	/// update.
	/// </summary>
	public void UpdateActiveAirUnits(Dictionary<TagEnum, int> deadAirUnits)
	{
		if (active_air_units == null)
		{
			active_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
		}
		active_air_units.Clear();
		foreach (KeyValuePair<TagEnum, int> deadAirUnit in deadAirUnits)
		{
			active_air_units[deadAirUnit.Key] = deadAirUnit.Value;
		}
	}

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
	/// A missing troop with delta zero or less is ignored. An existing count can reach zero or go
	/// negative and stays in the map.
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
		Dictionary<TagEnum, int> dictionary = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		foreach (KeyValuePair<string, object> survivor in survivors)
		{
			dictionary[Tag.GetTagFromString(survivor.Key)] = (int)survivor.Value;
		}
		return dictionary;
	}

	public void ClearSurvivorsByType(TagEnum type)
	{
		survivors.Remove(type.ToString());
	}

	public void UpdateLeagueBattleRewards(TagEnum key, int amount)
	{
		string key2 = key.ToString();
		if (leagueBattleRewards == null)
		{
			leagueBattleRewards = new Dictionary<string, object>();
		}
		if (!leagueBattleRewards.ContainsKey(key2))
		{
			leagueBattleRewards[key2] = 0;
		}
		leagueBattleRewards[key2] = (int)leagueBattleRewards[key2] + amount;
	}

	public Dictionary<TagEnum, int> GetLeagueBattleRewards()
	{
		Dictionary<TagEnum, int> dictionary = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		if (leagueBattleRewards != null)
		{
			foreach (KeyValuePair<string, object> leagueBattleReward in leagueBattleRewards)
			{
				TagEnum tagFromString = Tag.GetTagFromString(leagueBattleReward.Key);
				dictionary[tagFromString] = (int)leagueBattleReward.Value;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Scalars are saved as strings. LoadObject reads them back through Convert, which parses
	/// "True"/"False" and numeric text. The string-keyed maps go in by reference, not copied.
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
	/// dictionary is null and the first ContainsKey throws.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		if (dictionary.ContainsKey("foodLooted"))
		{
			foodLooted = System.Convert.ToInt32(dictionary["foodLooted"]);
		}
		if (dictionary.ContainsKey("goldLooted"))
		{
			goldLooted = System.Convert.ToInt32(dictionary["goldLooted"]);
		}
		if (dictionary.ContainsKey("oilLooted"))
		{
			oilLooted = System.Convert.ToInt32(dictionary["oilLooted"]);
		}
		if (dictionary.ContainsKey("tradeGoodsLooted"))
		{
			if (tradeGoodsLooted == null)
			{
				tradeGoodsLooted = new Dictionary<string, object>();
			}
			Dictionary<string, object> dictionary2 = dictionary["tradeGoodsLooted"] as Dictionary<string, object>;
			if (dictionary2 != null)
			{
				foreach (KeyValuePair<string, object> item in dictionary2)
				{
					// Add throws on a key that is already present, so these maps must be empty,
					// for example after Reset, before loading. The same holds for every map below.
					tradeGoodsLooted.Add(item.Key, item.Value);
				}
			}
		}
		if (dictionary.ContainsKey("returningFromBattle"))
		{
			returningFromBattle = System.Convert.ToBoolean(dictionary["returningFromBattle"]);
		}
		if (dictionary.ContainsKey("usedBarracksUnit"))
		{
			usedBarracksUnit = System.Convert.ToBoolean(dictionary["usedBarracksUnit"]);
		}
		if (dictionary.ContainsKey("usedAirUnit"))
		{
			usedAirUnit = System.Convert.ToBoolean(dictionary["usedAirUnit"]);
		}
		if (dictionary.ContainsKey("storedGoldLooted"))
		{
			storedGoldLooted = System.Convert.ToInt32(dictionary["storedGoldLooted"]);
		}
		if (dictionary.ContainsKey("storedFoodLooted"))
		{
			storedFoodLooted = System.Convert.ToInt32(dictionary["storedFoodLooted"]);
		}
		if (dictionary.ContainsKey("storedOilLooted"))
		{
			storedOilLooted = System.Convert.ToInt32(dictionary["storedOilLooted"]);
		}
		if (dictionary.ContainsKey("findNextMatchCost"))
		{
			findNextMatchCost = System.Convert.ToInt32(dictionary["findNextMatchCost"]);
		}
		if (dictionary.ContainsKey("troopsConsumed"))
		{
			if (troopsConsumed == null)
			{
				troopsConsumed = new Dictionary<string, object>();
			}
			Dictionary<string, object> dictionary3 = dictionary["troopsConsumed"] as Dictionary<string, object>;
			if (dictionary3 != null)
			{
				foreach (KeyValuePair<string, object> item2 in dictionary3)
				{
					troopsConsumed.Add(item2.Key, item2.Value);
				}
			}
		}
		if (dictionary.ContainsKey("spellsConsumed"))
		{
			if (spellsConsumed == null)
			{
				spellsConsumed = new Dictionary<string, object>();
			}
			Dictionary<string, object> dictionary4 = dictionary["spellsConsumed"] as Dictionary<string, object>;
			if (dictionary4 != null)
			{
				foreach (KeyValuePair<string, object> item3 in dictionary4)
				{
					spellsConsumed.Add(item3.Key, item3.Value);
				}
			}
		}
		if (dictionary.ContainsKey("mercsConsumed"))
		{
			mercsConsumed = System.Convert.ToBoolean(dictionary["mercsConsumed"]);
		}
		if (dictionary.ContainsKey("donatedTroopsConsumed"))
		{
			donatedTroopsConsumed = System.Convert.ToBoolean(dictionary["donatedTroopsConsumed"]);
		}
		if (dictionary.ContainsKey("defensiveBonus"))
		{
			defensiveBonus = System.Convert.ToBoolean(dictionary["defensiveBonus"]);
		}
		if (dictionary.ContainsKey("foodBonus"))
		{
			foodBonus = System.Convert.ToBoolean(dictionary["foodBonus"]);
		}
		if (dictionary.ContainsKey("goldBonus"))
		{
			goldBonus = System.Convert.ToBoolean(dictionary["goldBonus"]);
		}
		if (dictionary.ContainsKey("oilBonus"))
		{
			oilBonus = System.Convert.ToBoolean(dictionary["oilBonus"]);
		}
		if (dictionary.ContainsKey("starRating"))
		{
			starRating = System.Convert.ToInt32(dictionary["starRating"]);
		}
		if (dictionary.ContainsKey("defenderAge"))
		{
			defenderAge = System.Convert.ToInt32(dictionary["defenderAge"]);
		}
		if (dictionary.ContainsKey("generalHealthPercent"))
		{
			generalHealthPercent = System.Convert.ToInt32(dictionary["generalHealthPercent"]);
		}
		if (dictionary.ContainsKey("generalHealthPercents"))
		{
			if (generalHealthPercents == null)
			{
				generalHealthPercents = new Dictionary<string, object>();
			}
			Dictionary<string, object> dictionary5 = dictionary["generalHealthPercents"] as Dictionary<string, object>;
			if (dictionary5 != null)
			{
				foreach (KeyValuePair<string, object> item4 in dictionary5)
				{
					generalHealthPercents.Add(item4.Key, item4.Value);
				}
			}
		}
		if (dictionary.ContainsKey("survivors"))
		{
			if (survivors == null)
			{
				survivors = new Dictionary<string, object>();
			}
			Dictionary<string, object> dictionary6 = dictionary["survivors"] as Dictionary<string, object>;
			if (dictionary6 != null)
			{
				foreach (KeyValuePair<string, object> item5 in dictionary6)
				{
					survivors.Add(item5.Key, item5.Value);
				}
			}
		}
		if (dictionary.ContainsKey("dead_air_units"))
		{
			if (dead_air_units == null)
			{
				dead_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
			}
			Dictionary<string, object> dictionary7 = dictionary["dead_air_units"] as Dictionary<string, object>;
			if (dictionary7 != null)
			{
				foreach (KeyValuePair<string, object> item6 in dictionary7)
				{
					// Saved air-unit keys are strings and are mapped back to tags here, reversing
					// the conversion made when saving.
					dead_air_units.Add(Tag.GetTagFromString(item6.Key), item6.Value);
				}
			}
		}
		if (dictionary.ContainsKey("active_air_units"))
		{
			if (active_air_units == null)
			{
				active_air_units = new Dictionary<TagEnum, object>(TagEnumComparer.Instance);
			}
			Dictionary<string, object> dictionary8 = dictionary["active_air_units"] as Dictionary<string, object>;
			if (dictionary8 != null)
			{
				foreach (KeyValuePair<string, object> item7 in dictionary8)
				{
					active_air_units.Add(Tag.GetTagFromString(item7.Key), item7.Value);
				}
			}
		}
		// Returning early here skips nothing only because this is the last entry. Any field added
		// after it would go unread when this key is absent.
		if (!dictionary.ContainsKey("leagueBattleRewards"))
		{
			return;
		}
		if (leagueBattleRewards == null)
		{
			leagueBattleRewards = new Dictionary<string, object>();
		}
		Dictionary<string, object> dictionary9 = dictionary["leagueBattleRewards"] as Dictionary<string, object>;
		if (dictionary9 == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> item8 in dictionary9)
		{
			leagueBattleRewards.Add(item8.Key, item8.Value);
		}
	}
}
