/*
 * Builds one deal package from an XML node. It reads the storeId and ftue values, then five
 * tag-and-amount lists from the resource, troop, spell, stat and entity children through
 * ReadAmounts. It also reads tech children as plain names. Every amount is stored as a FuzzedInt
 * made with one shared set of coefficients.
 */
using System.Collections.Generic;

/// <summary>
/// A special deal package: what it gives (resources, troops, spells, stats, entities, techs) and the
/// store item that sells it.
/// </summary>
public class SpecialDealHelperConfig
{
	/// <summary>
	/// Passed by ref to every FuzzedInt.Create call in ReadAmounts, so all packages use this one
	/// static value.
	/// </summary>
	public static FuzzingCoefficients specialDealCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3321450697u,
		xor2 = 1130572813u
	};

	public List<KeyValuePair<TagEnum, FuzzedInt>> resources;

	public List<KeyValuePair<TagEnum, FuzzedInt>> troops;

	public List<KeyValuePair<TagEnum, FuzzedInt>> spells;

	public List<KeyValuePair<TagEnum, FuzzedInt>> stats;

	public List<KeyValuePair<TagEnum, FuzzedInt>> entities;

	public List<string> techs;

	public string ftue;

	private int storeId;

	public SpecialDealHelperConfig(BXmlNode config)
	{
		storeId = Util.BXmlInt(config, "storeId", 0);
		ftue = Util.BXmlString(config, "ftue", string.Empty);
		resources = ReadAmounts(config.FindChildren("resource"));
		troops = ReadAmounts(config.FindChildren("troop"));
		spells = ReadAmounts(config.FindChildren("spell"));
		stats = ReadAmounts(config.FindChildren("stat"));
		entities = ReadAmounts(config.FindChildren("entity"));
		techs = new List<string>();
		foreach (BXmlNode child in config.FindChildren("tech"))
		{
			// A tech child without a name adds an empty string rather than being skipped.
			techs.Add(Util.BXmlString(child, "name", string.Empty));
		}
	}

	/// <summary>
	/// An absent child kind yields an empty list, not null, so callers can iterate every list
	/// without a check.
	/// </summary>
	private static List<KeyValuePair<TagEnum, FuzzedInt>> ReadAmounts(BXmlNodeIterator nodes)
	{
		List<KeyValuePair<TagEnum, FuzzedInt>> list = new List<KeyValuePair<TagEnum, FuzzedInt>>();
		foreach (BXmlNode child in nodes)
		{
			// A missing amount reads as 0, and the entry is still added.
			list.Add(new KeyValuePair<TagEnum, FuzzedInt>(Util.BXmlTagEnumNoEdit(child, "name"), FuzzedInt.Create(ref specialDealCoefficients, Util.BXmlInt(child, "amount", 0))));
		}
		return list;
	}

	/// <summary>
	/// Returns 0 when the node had no storeId.
	/// </summary>
	public int GetStoreId()
	{
		return storeId;
	}
}
