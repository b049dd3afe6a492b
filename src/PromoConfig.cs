using System;
using System.Collections.Generic;

/// <summary>
/// A sale (by its hash id): what it costs, its packages, and for a charge-up deal the progress that
/// other cash purchases add to it until chargeUpTarget. A sale bought through the store records a
/// purchase id that differs from its hash.
/// </summary>
public class PromoConfig
{
	public string id;

	public string purchaseId;

	public bool isChargeUp;

	public int chargeUpTarget;

	public int chargeUpRate;

	public int chargeUpProgress;

	public List<string> packageIds;

	private TagEnum resourceType;

	private int costAmount;

	public static PromoConfig GetByXml(BXmlNode node)
	{
		PromoConfig promoConfig = new PromoConfig();
		promoConfig.id = Util.BXmlString(node, "id", string.Empty);
		promoConfig.purchaseId = Util.BXmlString(node, "purchaseId", promoConfig.id);
		promoConfig.resourceType = Util.BXmlTagEnum(node, "costType", TagEnum.CASH);
		promoConfig.costAmount = Util.BXmlInt(node, "costAmount", 0);
		promoConfig.isChargeUp = Util.BXmlBool(node, "isChargeUp", false);
		promoConfig.chargeUpTarget = Util.BXmlInt(node, "chargeUpTarget", 0);
		promoConfig.chargeUpRate = Util.BXmlInt(node, "chargeUpRate", 100);
		promoConfig.packageIds = new List<string>();
		foreach (BXmlNode child in node.FindChildren("package"))
		{
			promoConfig.packageIds.Add(Util.BXmlString(child, "id", string.Empty));
		}
		return promoConfig;
	}

	private static IEnumerable<PromoConfig> All()
	{
		foreach (PromoConfig promoConfig in Main.gameConfig.saleConfigs.Values)
		{
			yield return promoConfig;
		}
		foreach (PromoConfig promoConfig in Main.gameConfig.conditionalSaleConfigs.Values)
		{
			yield return promoConfig;
		}
	}

	private static PromoConfig Find(string hash)
	{
		PromoConfig promoConfig;
		if (hash == null)
		{
			return null;
		}
		if (Main.gameConfig.saleConfigs.TryGetValue(hash, out promoConfig) || Main.gameConfig.conditionalSaleConfigs.TryGetValue(hash, out promoConfig))
		{
			return promoConfig;
		}
		return null;
	}

	/// <summary>
	/// The charge-up deal still being filled, if any.
	/// </summary>
	public static PromoConfig GetChargeUpSale()
	{
		foreach (PromoConfig promoConfig in All())
		{
			if (promoConfig.isChargeUp && promoConfig.chargeUpProgress < promoConfig.chargeUpTarget)
			{
				return promoConfig;
			}
		}
		return null;
	}

	public static string GetPurchasedSaleId(string hash)
	{
		PromoConfig promoConfig = Find(hash);
		return promoConfig != null ? promoConfig.purchaseId : hash;
	}

	public static PromoConfig GetPurchasedSaleConfig(string hash)
	{
		PromoConfig promoConfig = Find(hash);
		if (promoConfig != null)
		{
			return promoConfig;
		}
		foreach (PromoConfig sale in All())
		{
			if (sale.purchaseId == hash)
			{
				return sale;
			}
		}
		return null;
	}

	public static bool HasSale(string hash)
	{
		return Find(hash) != null;
	}

	public static bool HasPackage(string packageId)
	{
		foreach (PromoConfig promoConfig in All())
		{
			if (promoConfig.packageIds.Contains(packageId))
			{
				return true;
			}
		}
		return false;
	}

	public static string GetCurrentPackageIdByTargetId(string hash)
	{
		PromoConfig promoConfig = Find(hash);
		return promoConfig != null ? promoConfig.GetPackageId() : string.Empty;
	}

	public static bool IsAgeUpDealActive()
	{
		AgeUpDealConfig ageUpDealConfig = Main.gameConfig.ageUpDealConfig;
		return ageUpDealConfig != null && ageUpDealConfig.endDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime());
	}

	public int NumSalePackages()
	{
		return packageIds.Count;
	}

	public string GetPackageId()
	{
		return packageIds.Count > 0 ? packageIds[0] : string.Empty;
	}

	public TagEnum GetResourceType()
	{
		return resourceType;
	}

	public int GetCostAmount()
	{
		return costAmount;
	}

	/// <summary>
	/// How much a purchase of this cost adds to the charge-up: chargeUpRate percent of it, no more
	/// than what is left to fill.
	/// </summary>
	public int DisplayChargeUpAmountBasedByCost(int cost)
	{
		return Math.Max(0, Math.Min(cost * chargeUpRate / 100, chargeUpTarget - chargeUpProgress));
	}

	public void IncrementChargeUpProgress(int cost)
	{
		chargeUpProgress += DisplayChargeUpAmountBasedByCost(cost);
	}
}
