/// <summary>
/// A store package that gives resourceKey (amount of it, or fillPercent of the free storage) and/or
/// a building, for costAmount of costType; a CASH cost is bought through the store by storeId.
/// </summary>
public class PurchasedResourceHelperConfig
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 2214870361u;

	private const uint XOR2 = 3917734467u;

	/// <summary>
	/// Variable package amounts are kept scrambled with these coefficients.
	/// </summary>
	public static FuzzingCoefficients purchasedResourceCoefficient = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 2214870361u,
		xor2 = 3917734467u
	};

	public TagEnum resourceKey;

	public int amount;

	public bool fillResource;

	public float fillPercent;

	public TagEnum costType;

	public int costAmount;

	public int paidCrownAmount;

	public TagEnum building;

	private int storeId;

	public PurchasedResourceHelperConfig(BXmlNode config)
	{
		resourceKey = Util.BXmlTagEnum(config, "resource", TagEnum.NONE);
		amount = Util.BXmlInt(config, "amount", 0);
		fillResource = Util.BXmlBool(config, "fillResource", false);
		fillPercent = Util.BXmlFloat(config, "fillPercent", 1f);
		costType = Util.BXmlTagEnum(config, "costType", TagEnum.GEMS);
		costAmount = Util.BXmlInt(config, "costAmount", 0);
		paidCrownAmount = Util.BXmlInt(config, "paidCrownAmount", 0);
		building = Util.BXmlTagEnum(config, "building", TagEnum.NONE);
		storeId = Util.BXmlInt(config, "storeId", 0);
	}

	public int GetStoreId()
	{
		return storeId;
	}
}
