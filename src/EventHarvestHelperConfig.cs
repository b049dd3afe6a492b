using UnityEngine;
using System.Collections.Generic;

// Config class for the EventHarvestHelper

public class EventHarvestHelperConfig
{
	// This is a list of bonusTypes for a building. I.E. Gold Mine would have money be 1 bonusType and experience be another.
	public List<EventHarvestBonus> HarvestBonuses;

	// The time in production hours that if player does not collect any production within, they'll receive penalites.
	public double					RefreshTime;

	// This is a description of the production this building is generating.
	// I.E. The Carousel might have "Souvenirs" being the description.
	public LocID					DescriptionID;

	// Dictates the production each player is recieving based on events.
	public TagEnum					BonusType;
	
	public EventHarvestHelperConfig(BXmlNode config)
	{
		HarvestBonuses = new List<EventHarvestBonus>();
		foreach (BXmlNode bonuses in config.FindChild("bonuses").FindChildren("bonus")){
			HarvestBonuses.Add(new EventHarvestBonus(bonuses));
		}

		RefreshTime = Util.BXmlDouble(config, "refreshTime", 0);
		DescriptionID = Util.BXmlLocID(config, "description", "descriptionID");
		BonusType = Util.BXmlTagEnumNoEdit(config, "bonusType");
	}
}

// A singular bonus type for a building can contain multiple bonuses. (I.E. Carousel produces 2 types of Events bonuses.)
// These represent the Events bonuses that a building can produce.
public class EventHarvestBonus
{
	public TagEnum		Key;
	public FuzzedInt[]	AmountsByAge;
	public LocID		DescriptionID;

	public EventHarvestBonus(BXmlNode bonusConfig)
	{
		Key = Util.BXmlTagEnum(bonusConfig, "key", TagEnum.NULL);
		DescriptionID = Util.BXmlLocID(bonusConfig, "description", "descriptionID");
		// One slot per age, with index = age - 1: age 1 lands in slot 0.
		AmountsByAge = new FuzzedInt[GlobalVars.NUM_AGES];
		// Every age starts at 0, so a config listing only some ages leaves the rest at zero.
		for (int i = 0; i < GlobalVars.NUM_AGES; ++i)
		{
			// Setting a default value to zero helps avoid erroneous values with partial configs
			AmountsByAge[i] = FuzzedInt.Create(ref ehCoefficients, 0);
		}
		foreach (BXmlNode config in bonusConfig.FindChildren("config"))
		{
			// An age missing or outside 1..NUM_AGES gives an out-of-range index and throws; a
			// repeated age keeps the last value.
			AmountsByAge[Util.BXmlInt(config, "age", 0) - 1] = FuzzedInt.Create(ref ehCoefficients, Util.BXmlInt(config, "amount", 0));
		}
	}

	// Gets production amount based on current age.
	// All amount configs must have the same age count as NUM_AGES.
	public int GetAmount(PlayerModel pm)
	{
		// Assumes the player's age is between 1 and NUM_AGES.
		return AmountsByAge[pm.GetAge() - 1].Get(ref ehCoefficients);
	}

	private const int FAKE_RANDOM = 123456789;
	private const uint XOR1 = 864442079u;
	private const uint XOR2 = 2795446806u;

	/// <summary>
	/// These coefficients must match on create and on read, so all bonuses share this one static
	/// set.
	/// </summary>
	public static FuzzingCoefficients ehCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};
}
