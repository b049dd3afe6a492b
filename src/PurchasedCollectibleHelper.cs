/// <summary>
/// Sells a random collectible for the entity's configured cost. GiveCollectible first reads the
/// player's current and maximum totals of the cost resource. It subtracts costAmount with no
/// balance check, so callers must make sure the player can pay. It then grants a collectible chosen
/// by Collectible.GiveRandomCollectible and reports the spend to analytics with that collectible's
/// tag and the totals read before payment.
/// </summary>
public class PurchasedCollectibleHelper
{
	private EntityController ec;

	public PurchasedCollectibleHelper(EntityController ec)
	{
		this.ec = ec;
	}
	
	public TagEnum GetCostType()
	{
		return ec.c.purchasedCollectibleHelperConfig.costType;
	}
	
	public int GetCostAmount()
	{
		return ec.c.purchasedCollectibleHelperConfig.costAmount;
	}

	public void GiveCollectible()
	{
		int totalResources = ec.pm.GetTotalStat(ec.c.purchasedCollectibleHelperConfig.costType);
		int totalMaxResources = ec.pm.GetTotalMaxStat(ec.c.purchasedCollectibleHelperConfig.costType);
		
		ec.pm.SimSubtract(ec.c.purchasedCollectibleHelperConfig.costType, ec.c.purchasedCollectibleHelperConfig.costAmount);

		TagEnum collectibleTag = Collectible.GiveRandomCollectible();

		Analytics.Platform.SpendEvent("buy", "rare", Tag.GetStringFromTag(collectibleTag), ec.c.purchasedCollectibleHelperConfig.costType, ec.c.purchasedCollectibleHelperConfig.costAmount, "store", 0, 1, totalResources, totalMaxResources);
	}
}
