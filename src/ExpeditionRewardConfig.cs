/// <summary>
/// One reward of an expedition: amount of item (at level, or blessingLevel for a blessing), of the
/// kind named by type (RESOURCE, SPELL, AIR_TROOPS, SHIPMENT, BOOST, INVENTORY, TREATY).
/// </summary>
public class ExpeditionRewardConfig
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 2791548713u;

	private const uint XOR2 = 1475902093u;

	/// <summary>
	/// Expedition reward amounts are kept scrambled with these coefficients.
	/// </summary>
	public static FuzzingCoefficients erCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};

	public TagEnum item;

	public int level;

	public int blessingLevel;

	public string spriteName;

	private string type;

	private FuzzedInt amount;

	private LocID displayNameID;

	public string GetRewardType()
	{
		return type;
	}

	public int GetAmount()
	{
		return amount.Get(ref erCoefficients);
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public static ExpeditionRewardConfig GetByXml(BXmlNode node)
	{
		ExpeditionRewardConfig expeditionRewardConfig = new ExpeditionRewardConfig();
		expeditionRewardConfig.item = Util.BXmlTagEnumNoEdit(node, "item");
		expeditionRewardConfig.level = Util.BXmlInt(node, "level", 0);
		expeditionRewardConfig.blessingLevel = Util.BXmlInt(node, "blessingLevel", 0);
		expeditionRewardConfig.type = Util.BXmlString(node, "type", "RESOURCE");
		expeditionRewardConfig.amount = FuzzedInt.Create(ref erCoefficients, Util.BXmlInt(node, "amount", 0));
		expeditionRewardConfig.spriteName = Util.BXmlString(node, "spriteName", string.Empty);
		expeditionRewardConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		return expeditionRewardConfig;
	}
}
