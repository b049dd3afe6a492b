/*
 * Loads a config with a type, a nation, a level and an amount, plus a defender amount per type.
 * Every amount is stored as a FuzzedInt made with the shared partisanCoefficients. Each amount is
 * read back through Get with those same coefficients.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartisanConfig
{
	/// <summary>
	/// Shared by reference across all instances, both for building values and for reading them.
	/// </summary>
	public static FuzzingCoefficients partisanCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 2660361949u,
		xor2 = 1221684683u
	};

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 2660361949u;

	private const uint XOR2 = 1221684683u;

	public TagEnum type;

	public TagEnum nation;

	public int level;

	private FuzzedInt fuzzedAmount;

	public Dictionary<TagEnum, FuzzedInt> uniqueDefenderAmounts;

	/// <summary>
	/// Reading or assigning this always goes through the FuzzedInt, so the plain int is never kept
	/// in a field.
	/// </summary>
	public int amount
	{
		get
		{
			return fuzzedAmount.Get(ref partisanCoefficients);
		}
		set
		{
			fuzzedAmount = FuzzedInt.Create(ref partisanCoefficients, value);
		}
	}

	public PartisanConfig(BXmlNode config)
	{
		fuzzedAmount = FuzzedInt.Create(ref partisanCoefficients, 0);
		uniqueDefenderAmounts = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
		type = Util.BXmlTagEnumNoEdit(config, "type");
		nation = Util.BXmlTagEnumNoEdit(config, "nation");
		amount = Util.BXmlInt(config, "amount", 0);
		level = Util.BXmlInt(config, "level", 0);
		uniqueDefenderAmounts = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
		// Dictionary.Add throws if two "defenderAmounts" children carry the same type.
		foreach (BXmlNode item in config.FindChildren("defenderAmounts"))
		{
			TagEnum key = Util.BXmlTagEnumNoEdit(item, "type");
			int num = Util.BXmlInt(item, "amount", 0);
			uniqueDefenderAmounts.Add(key, FuzzedInt.Create(ref partisanCoefficients, num));
		}
	}
}
