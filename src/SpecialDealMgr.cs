/// <summary>
/// The special deals offered to the player: whether a deal may still be bought, and a flag the
/// sales windows read to build their deal slots again after the offers changed.
/// </summary>
public class SpecialDealMgr
{
	private static SpecialDealMgr s_instance;

	/// <summary>
	/// Set when the deals on offer changed; the sales window clears it once it rebuilt its slots.
	/// </summary>
	public bool refreshSpecialDealsFlag;

	public static SpecialDealMgr instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new SpecialDealMgr();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// The offers changed (a merchant left, a new deal window began): the deal slots are built again.
	/// </summary>
	public void ResetDeal()
	{
		refreshSpecialDealsFlag = true;
	}

	/// <summary>
	/// The deal exists, is not bought yet (its kill stat is unset) and its time has not run out.
	/// </summary>
	public bool HasMetSpecialDealRequirements(int specialDealId)
	{
		SpecialDealConfig deal = SpecialDealConfig.Get(specialDealId);
		if (deal == null)
		{
			return false;
		}
		PlayerModel pm = Main.GetInstance().pm;
		return pm.GetTotalStat(deal.killStat) < 1 && pm.GetSpecialDealExpireTime() >= Main.getUnwarpedTime();
	}
}
