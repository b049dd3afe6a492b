/// <summary>
/// The analytics database's names for why currency was spent and what was bought.
/// </summary>
public static class BIGDB
{
	public enum SpentReasons
	{
		instant,
	}

	public enum PurchaseTypes
	{
		tech_track,
	}
}
