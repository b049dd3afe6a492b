/*
 * Holds one upgrade level's settings read from XML: time, citizen counts, a time scale and lists
 * of DeltaConfig entries. The numeric settings live in FuzzedInt fields that are created and read
 * with the static citCoefficients. Time is split into whole units and hundredths, and timeScale
 * into whole units and thousandths. GetFromXml sets numCitizens before overrideNumCitizens, which
 * can copy it, then reads four delta groups and splits the two non-persistent ones by isMax.
 */
using System;
using System.Collections.Generic;

public class UpgradeConfig
{
	public UpgradeConfig()
    {
		// Gives every field a wrapper so the properties can be read before any setter runs; the
		// time scale starts as 1 and 0, which reads as 1.0.
		this.fuzzedNumCitizens = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 0);
		this.fuzzedTime = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 0);
		this.fuzzedTimeMantissa = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 0);
		this.fuzzedOverrideNumCitizens = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 0);
		this.fuzzedTimeScaleInteger = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 1);
		this.fuzzedTimeScaleFractional = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, 0);
	}

	public float time
	{
		get
		{
			// Adds the whole part and the hundredths, e.g. stored 2 and 75 read back as 2.75.
			return (float) fuzzedTime.Get(ref UpgradeConfig.citCoefficients) + (float) fuzzedTimeMantissa.Get(ref UpgradeConfig.citCoefficients) / 100f;
		}
		set
		{
			this.fuzzedTime = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, (int)value);
			// The fraction is cut to hundredths, not rounded: 2.756 stores 2 and 75, so the getter
			// returns 2.75.
			this.fuzzedTimeMantissa = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, (int)((value - (float)((int)value)) * 100f));
		}
	}

	public int numCitizens
	{
		get
		{
			return fuzzedNumCitizens.Get(ref UpgradeConfig.citCoefficients);
		}
		set
		{
			this.fuzzedNumCitizens = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, value);
		}
	}

	public int overrideNumCitizens
	{
		get
		{
			return fuzzedOverrideNumCitizens.Get(ref UpgradeConfig.citCoefficients);
		}
		set
		{
            fuzzedOverrideNumCitizens = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, value);
		}
	}

	public double timeScale
	{
		get
		{
			// Adds the whole part and the thousandths, e.g. stored 1 and 250 read as 1.25.
			return (double) fuzzedTimeScaleInteger.Get(ref UpgradeConfig.citCoefficients) + (double) fuzzedTimeScaleFractional.Get(ref UpgradeConfig.citCoefficients) / 1000.0;
		}
		set
		{
			this.fuzzedTimeScaleInteger = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, (int)value);
			// Taking value*1000 mod 1000 keeps the thousandths: 1.25 gives 1250 % 1000 = 250,
			// stored beside the whole part 1.
			this.fuzzedTimeScaleFractional = FuzzedInt.Create(ref UpgradeConfig.citCoefficients, (int)(value * 1000.0 % 1000.0));
		}
	}

	public static UpgradeConfig GetFromXml(BXmlNode config)
	{
		UpgradeConfig upgradeConfig = new UpgradeConfig();
		upgradeConfig.level = Util.BXmlInt(config, "level", 0);
		upgradeConfig.time = Util.BXmlFloat(config, "time", 0f);
		upgradeConfig.numCitizens = Util.BXmlInt(config, "numCitizens", 0);
		// This line depends on numCitizens being set first, since an absent attribute copies it;
		// e.g. numCitizens 4 with no override gives 4.
		upgradeConfig.overrideNumCitizens = Util.BXmlInt(config, "overrideNumCitizens", upgradeConfig.numCitizens);
		// An absent timeScale gives 1.0, matching the constructor's starting value.
		upgradeConfig.timeScale = Util.BXmlDouble(config, "timeScale", 1.0);

		// The persistent cost and player groups keep every entry, isMax or not, in document order.
		BXmlNodeIterator bxmlNodeIterator = config.FindChild("persistentCostDeltas").FindChildren("delta");
		upgradeConfig.persistentCostDeltas = new List<DeltaConfig>(bxmlNodeIterator.Count());
		foreach (BXmlNode config2 in bxmlNodeIterator)
		{
			upgradeConfig.persistentCostDeltas.Add(DeltaConfig.GetFromXml(config2));
		}
		bxmlNodeIterator = config.FindChild("persistentPlayerDeltas").FindChildren("delta");
		upgradeConfig.persistentPlayerDeltas = new List<DeltaConfig>(bxmlNodeIterator.Count());
		foreach (BXmlNode config3 in bxmlNodeIterator)
		{
			upgradeConfig.persistentPlayerDeltas.Add(DeltaConfig.GetFromXml(config3));
		}

		upgradeConfig.nonPersistentPlayerDeltas = new List<DeltaConfig>();
		upgradeConfig.nonPersistentMaxPlayerDeltas = new List<DeltaConfig>();
		// Non-persistent deltas are split by isMax, which DeltaConfig.GetFromXml sets when the
		// name contains MAX_.
		foreach (BXmlNode config4 in config.FindChild("nonPersistentPlayerDeltas").FindChildren("delta"))
		{
			DeltaConfig fromXml = DeltaConfig.GetFromXml(config4);
			if (fromXml.isMax)
			{
				upgradeConfig.nonPersistentMaxPlayerDeltas.Add(fromXml);
			}
			else
			{
				upgradeConfig.nonPersistentPlayerDeltas.Add(fromXml);
			}
		}

		upgradeConfig.nonPersistentItemDeltas = new List<DeltaConfig>();
		upgradeConfig.nonPersistentMaxtItemDeltas = new List<DeltaConfig>();
		foreach (BXmlNode config5 in config.FindChild("nonPersistentItemDeltas").FindChildren("delta"))
		{
			DeltaConfig fromXml2 = DeltaConfig.GetFromXml(config5);
			if (fromXml2.isMax)
			{
				upgradeConfig.nonPersistentMaxtItemDeltas.Add(fromXml2);
			}
			else
			{
				upgradeConfig.nonPersistentItemDeltas.Add(fromXml2);
			}
		}

		return upgradeConfig;
	}

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3499227912u;

	private const uint XOR2 = 1169323785u;

	public static FuzzingCoefficients citCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3499227912u,
		xor2 = 1169323785u
	};

	/// <summary>
	/// The level is stored as a plain int, unlike the other numeric settings.
	/// </summary>
	public int level;

	private FuzzedInt fuzzedTime;

	private FuzzedInt fuzzedTimeMantissa;

	private FuzzedInt fuzzedNumCitizens;

	private FuzzedInt fuzzedOverrideNumCitizens;

	private FuzzedInt fuzzedTimeScaleInteger;

	private FuzzedInt fuzzedTimeScaleFractional;

	public List<DeltaConfig> persistentCostDeltas;

	public List<DeltaConfig> persistentPlayerDeltas;

	public List<DeltaConfig> nonPersistentPlayerDeltas;

	public List<DeltaConfig> nonPersistentMaxPlayerDeltas;

	public List<DeltaConfig> nonPersistentItemDeltas;

	public List<DeltaConfig> nonPersistentMaxtItemDeltas;

	/// <summary>
	/// A static map from TagEnum to UpgradeHelperConfig, shared by all instances and compared with
	/// TagEnumComparer.Instance.
	/// </summary>
	public static Dictionary<TagEnum, UpgradeHelperConfig> upgradeHelperConfigs = new Dictionary<TagEnum, UpgradeHelperConfig>(TagEnumComparer.Instance);
}
