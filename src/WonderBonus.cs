using Modifiers;

/// <summary>
/// One bonus of a wonder. A tech named by techBonusType raises the amount by its stat, in percent.
/// </summary>
public class WonderBonus
{
	public TagEnum key;

	public int level;

	public bool isMax;

	public EModMathType mathType;

	public TagEnum techBonusType;

	public int rewardMin;

	public int rewardMax;

	public double cooldownOverride;

	public EModCategory category;

	// wonder_temp_bonus: what the boost is multiplied by while the bonus runs
	public float bonusMultiplier;

	// wonder_chest: the chest the wonder gives
	public WonderChest wonderChest;

	private FuzzedInt amount;

	public static FuzzingCoefficients wonderBonusCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 1549621387u,
		xor2 = 2887310029u
	};

	public WonderBonus(BXmlNode config)
	{
		string name = Util.BXmlString(config, "key", string.Empty);
		key = Util.BXmlTagEnumNoEdit(config, "key");
		isMax = name.Contains("MAX_");
		level = Util.BXmlInt(config, "level", 0);
		amount = FuzzedInt.Create(ref wonderBonusCoefficients, Util.BXmlInt(config, "amount", 0));
		mathType = ModifierDataConfig.StringToModMathType(Util.BXmlString(config, "mathType", "percent_add"));
		techBonusType = Util.BXmlTagEnum(config, "techBonusType", TagEnum.NULL);
		rewardMin = Util.BXmlInt(config, "rewardMin", 0);
		rewardMax = Util.BXmlInt(config, "rewardMax", 0);
		cooldownOverride = Util.BXmlDouble(config, "cooldownOverride", 0.0);
		category = ModifierDataConfig.StringToModCategory(Util.BXmlString(config, "category", "none"));
		bonusMultiplier = Util.BXmlFloat(config, "bonusMultiplier", 1f);
		BXmlNode chest = config.FindChild("chest");
		if (chest.IsValid)
		{
			wonderChest = WonderChest.GetByXml(chest);
		}
	}

	public int GetAmount()
	{
		return amount.Get(ref wonderBonusCoefficients);
	}

	/// <summary>
	/// What the tech adds to the amount: amount times the tech's stat, in percent.
	/// </summary>
	public int GetAmountOfModifier(PlayerModel pm)
	{
		if (techBonusType == TagEnum.NULL || pm == null)
		{
			return 0;
		}
		return GetAmount() * pm.GetTotalStat(techBonusType) / 100;
	}

	public int GetAmountWithTechModifier(PlayerModel pm)
	{
		return GetAmount() + GetAmountOfModifier(pm);
	}
}
