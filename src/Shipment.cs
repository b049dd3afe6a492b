/*
 * Describes one shipment recipe: its name, display name, level range, and three tag-amount pairs
 * for cost, reward and contents. The level bounds sit in FuzzedInt fields behind properties that
 * create and read them with the static shipmentCoefficients. ShipmentHelperConfig also uses those
 * coefficients for the pair amounts.
 */
using System.Collections.Generic;

public class Shipment
{
	public Shipment(string name, LocID displayNameID, int minLevel, int maxLevel, KeyValuePair<TagEnum, FuzzedInt> cost, KeyValuePair<TagEnum, FuzzedInt> reward, KeyValuePair<TagEnum, FuzzedInt> contents)
	{
		// Both level wrappers start at 0, and the minLevel and maxLevel setters on the next lines
		// replace them.
		this.fuzzedMinLevel = FuzzedInt.Create(ref Shipment.shipmentCoefficients, 0);
		this.fuzzedMaxLevel = FuzzedInt.Create(ref Shipment.shipmentCoefficients, 0);
		this.name = name;
		this.displayNameID = displayNameID;
		this.minLevel = minLevel;
		this.maxLevel = maxLevel;
		this.cost = cost;
		this.reward = reward;
		this.contents = contents;
	}

	public int minLevel
	{
		get
		{
			return this.fuzzedMinLevel.Get(ref Shipment.shipmentCoefficients);
		}
		set
		{
			// Each assignment creates a new wrapper instead of changing the old one.
			this.fuzzedMinLevel = FuzzedInt.Create(ref Shipment.shipmentCoefficients, value);
		}
	}

	public int maxLevel
	{
		get
		{
			return this.fuzzedMaxLevel.Get(ref Shipment.shipmentCoefficients);
		}
		set
		{
			this.fuzzedMaxLevel = FuzzedInt.Create(ref Shipment.shipmentCoefficients, value);
		}
	}

	public static FuzzingCoefficients shipmentCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 2907574930u,
		xor2 = 1753552027u
	};

	private const int FAKE_RANDOM = 123456789;

	private const uint DELTA_XOR1 = 2907574930u;

	private const uint DELTA_XOR2 = 1753552027u;

	public string name;

	public LocID displayNameID;

	private FuzzedInt fuzzedMinLevel;

	private FuzzedInt fuzzedMaxLevel;

	public KeyValuePair<TagEnum, FuzzedInt> cost;

	public KeyValuePair<TagEnum, FuzzedInt> reward;

	public KeyValuePair<TagEnum, FuzzedInt> contents;
}
