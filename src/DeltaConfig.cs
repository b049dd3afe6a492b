/*
 * Holds one configured change to a tagged value, read from an XML node. Its amount is kept as a
 * FuzzedInt that is created and read through the shared deltaCoefficients. GetFromXml walks the
 * node's attributes and marks a delta as isMax when its name contains "MAX_". GetFromXmlNoMax
 * reads fixed attribute names with explicit defaults and never sets isMax. GetManyByXml applies
 * GetFromXml to each node, and the discount percentage comes from the stored amount and
 * originalAmount.
 */
using System;
using System.Collections.Generic;

public class DeltaConfig
{
	public bool shouldShow = true;

	/// <summary>
	/// Reads the amount back with deltaCoefficients, the same instance that every creation in this
	/// class uses.
	/// </summary>
	public int GetAmount()
	{
		return this.amount.Get(ref DeltaConfig.deltaCoefficients);
	}

	public int GetOriginalAmount()
	{
		return this.originalAmount;
	}

	/// <summary>
	/// Gives the rounded-down discount from originalAmount, e.g. amount 75 and original 100 give
	/// 25. It gives 0 when the amount is not below the original or when originalAmount is 0.
	/// </summary>
	public int GetAmountPercentDiscount()
	{
		if (this.originalAmount != 0 && this.GetAmount() < this.originalAmount)
		{
			// Amount 2 and original 3 give 2/3*100 = 66.67, which the cast cuts to 66, so the
			// result is 34.
			return 100 - (int)((float)this.GetAmount() / (float)this.originalAmount * 100f);
		}
		return 0;
	}

	public void SetAmount(int incoming)
	{
		// Replaces the wrapper with a new one and leaves originalAmount unchanged, so the discount
		// is measured against the earlier original.
		this.amount = FuzzedInt.Create(ref DeltaConfig.deltaCoefficients, incoming);
	}

	/// <summary>
	/// Builds a delta in code with isMax false and originalAmount left at 0, so
	/// GetAmountPercentDiscount gives 0 for it.
	/// </summary>
	public static DeltaConfig Get(TagEnum tag, int amount)
	{
		return new DeltaConfig
		{
			isMax = false,
			tag = tag,
			amount = FuzzedInt.Create(ref DeltaConfig.deltaCoefficients, amount)
		};
	}

	public static List<DeltaConfig> GetManyByXml(BXmlNodeIterator nodes)
	{
		// Sizes the list to the node count up front; the result keeps the iterator's order.
		List<DeltaConfig> list = new List<DeltaConfig>(nodes.Count());
		foreach (BXmlNode config in nodes)
		{
			list.Add(DeltaConfig.GetFromXml(config));
		}
		return list;
	}

	public static DeltaConfig GetFromXmlNoMax(BXmlNode config)
	{
		DeltaConfig deltaConfig = new DeltaConfig();
		deltaConfig.isMax = false;
		deltaConfig.tag = Util.BXmlTagEnumNoEdit(config, "name");
		deltaConfig.amount = FuzzedInt.Create(ref DeltaConfig.deltaCoefficients, Util.BXmlInt(config, "amount", 0));
		// The default is the amount just stored, read back, so an absent originalAmount equals the
		// amount and the discount is 0.
		deltaConfig.originalAmount = Util.BXmlInt(config, "originalAmount", deltaConfig.amount.Get(ref DeltaConfig.deltaCoefficients));
		deltaConfig.isActivation = Util.BXmlBool(config, "isActivation", false);
		deltaConfig.isNegative = Util.BXmlBool(config, "isNegative", false);
		deltaConfig.isPositive = Util.BXmlBool(config, "isPositive", false);
		deltaConfig.isPercent = Util.BXmlBool(config, "isPercent", false);
		deltaConfig.isPerAge = Util.BXmlBool(config, "isPerAge", false);
		deltaConfig.isTime = Util.BXmlBool(config, "isTime", false);
		deltaConfig.type = Util.BXmlTagEnumNoEdit(config, "type");
		deltaConfig.level = Util.BXmlInt(config, "level", 0);
		deltaConfig.isTimeInMinutes = Util.BXmlBool(config, "isTimeInMinutes", false);
		// Here shouldShow defaults to true, the same as the field initializer.
		deltaConfig.shouldShow = Util.BXmlBool(config, "shouldShow", true);
		// An absent category or mathType is passed to the ModifierDataConfig converters as the
		// strings none or percent_add.
		deltaConfig.category = ModifierDataConfig.StringToModCategory(Util.BXmlString(config, "category", "none"));
		deltaConfig.mathType = ModifierDataConfig.StringToModMathType(Util.BXmlString(config, "mathType", "percent_add"));
		return deltaConfig;
	}

	public static DeltaConfig GetFromXml(BXmlNode config)
	{
		DeltaConfig deltaConfig = new DeltaConfig();
		// The amount is collected in a local and wrapped only once after the loop, so a repeated
		// amount attribute keeps its last value.
		int amount = 0;
		// Set before the loop so that a node without a mathType attribute keeps percent_add.
		deltaConfig.mathType = Modifiers.EModMathType.percent_add;
		foreach (BXmlAttribute bxmlAttribute in config.Attributes)
		{
			string value = bxmlAttribute.Value;
			string name = bxmlAttribute.Name;
			switch (name)
			{
			case "name":
				// A name containing MAX_ at any position marks the delta isMax, which
				// UpgradeConfig uses to sort non-persistent deltas.
				deltaConfig.isMax = value.Contains("MAX_");
				deltaConfig.tag = Util.ParseTagEnum(value, TagEnum.NULL);
				break;
			case "type":
				deltaConfig.type = Util.ParseTagEnum(value, TagEnum.NULL);
				break;
			case "amount":
				amount = Util.ParseInt(value, 0);
				break;
			// The remaining attribute names go to a second switch, and names that match neither
			// switch are ignored.
			default:
				switch (name)
				{
				case "isPercent":
					deltaConfig.isPercent = Util.ParseBool(value, false);
					break;
				case "isActivation":
					deltaConfig.isActivation = Util.ParseBool(value, false);
					break;
				case "isPositive":
					deltaConfig.isPositive = Util.ParseBool(value, false);
					break;
				case "isNegative":
					deltaConfig.isNegative = Util.ParseBool(value, false);
					break;
				case "isTime":
					deltaConfig.isTime = Util.ParseBool(value, false);
					break;
				case "isTimeInMinutes":
					deltaConfig.isTimeInMinutes = Util.ParseBool(value, false);
					break;
				case "isPerAge":
					deltaConfig.isPerAge = Util.ParseBool(value, false);
					break;
				// A node without a shouldShow attribute keeps the initializer value true.
				case "shouldShow":
					deltaConfig.shouldShow = Util.ParseBool(value, false);
					break;
				// Without this attribute originalAmount stays 0, unlike in GetFromXmlNoMax, and
				// GetAmountPercentDiscount then returns 0.
				case "originalAmount":
					deltaConfig.originalAmount = Util.ParseInt(value, 0);
					break;
				case "category":
					deltaConfig.category = ModifierDataConfig.StringToModCategory(value);
					break;
				case "mathType":
					deltaConfig.mathType = ModifierDataConfig.StringToModMathType(value);
					break;
				}
				break;
			}
		}
		deltaConfig.amount = FuzzedInt.Create(ref DeltaConfig.deltaCoefficients, amount);
		return deltaConfig;
	}

	private const int FAKE_RANDOM = 123456789;

	private const uint DELTA_XOR1 = 899756936u;

	private const uint DELTA_XOR2 = 2942170382u;

	/// <summary>
	/// A static, mutable instance that is passed by ref to every Create and Get call in this class.
	/// </summary>
	public static FuzzingCoefficients deltaCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 899756936u,
		xor2 = 2942170382u
	};

	public bool isMax;

	public TagEnum tag;

	public TagEnum type;

	public string name;

	public object mysteryBoxContent;

	public int level;

	public FuzzedInt amount;

	public int originalAmount;

	public bool isPercent;

	public bool isActivation;

	public bool isPositive;

	public bool isNegative;

	public bool isTime;

	public bool isTimeInMinutes;

	public bool isPerAge;

	public Modifiers.EModCategory category;

	public Modifiers.EModMathType mathType;

	private static Dictionary<string, int> asf;
}
